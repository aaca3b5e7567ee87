/*
 * macOS implementation of EXP, built on Darwin calls. The static constructor loads a library with
 * dlopen, reads a 32-bit value through dlsym for EM, and derives timebaseScale from
 * mach_timebase_info; HN scales mach_absolute_time by that factor. The class also exposes bindings
 * for Mach messaging, notify, poll and read, with matching structs.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	internal sealed class PXP : EXP
	{
		public static int RN;
		public static int VN;
		public static int ZN;
		public static int QN;
		public static int BN;
		public static int PN;
		public static int CN;
		public static short UN;
		public static short XN;
		public static int YN;
		public static int WN;
		public static int TN;
		public static int AN;

		static PXP()
		{
			// Any failure here throws InvalidOperationException; the runtime then raises
			// TypeInitializationException on the first use of PXP, and the type stays unusable for
			// the rest of the process.
			nint library = DlOpen(MSP.NN(8222), DSP.ON(4004));
			if (library == IntPtr.Zero)
				throw new InvalidOperationException(MSP.NN(8271));
			nint symbol = DlSym(library, MSP.NN(8322));
			if (symbol == IntPtr.Zero)
				throw new InvalidOperationException(MSP.NN(8353));
			// The value is read before dlclose, because the symbol's memory may be unmapped once
			// the library is closed.
			symbolValue = (uint)Marshal.ReadInt32(symbol);
			DlClose(library);
			TimebaseInfo timebase;
			MachTimebaseInfo(out timebase);
			// mach_timebase_info gives the ratio that turns absolute-time units into nanoseconds,
			// and dividing by the DSP.EN constant converts that to HN's unit.
			timebaseScale = (double)timebase.Numer / (double)timebase.Denom / DSP.EN(4008);
		}

		[DllImport("libdl", EntryPoint = "dlopen")]
		private static extern nint DlOpen([MarshalAs(UnmanagedType.LPStr)] string fileName, int flags);

		[DllImport("libdl", EntryPoint = "dlsym")]
		private static extern nint DlSym(nint handle, [MarshalAs(UnmanagedType.LPStr)] string symbol);

		[DllImport("libdl", EntryPoint = "dlclose")]
		private static extern int DlClose(nint handle);

		[DllImport("libc", EntryPoint = "mach_absolute_time")]
		private static extern long MachAbsoluteTime();

		[DllImport("libc", EntryPoint = "mach_timebase_info")]
		private static extern void MachTimebaseInfo(out TimebaseInfo info);

		[DllImport("libc", EntryPoint = "mach_msg_overwrite")]
		public static extern int ZM(nint p0, int p1, uint p2, uint p3, uint p4, uint p5, uint p6, nint p7, uint p8);

		[DllImport("libc", EntryPoint = "mach_msg_receive")]
		public static extern int QM(nint p0);

		[DllImport("libc", EntryPoint = "mach_port_allocate")]
		public static extern int BM(uint p0, uint p1, out uint p2);

		[DllImport("libc", EntryPoint = "notify_post")]
		public static extern uint PM([MarshalAs(UnmanagedType.LPStr)] string p0);

		[DllImport("libc", EntryPoint = "notify_register_file_descriptor")]
		public static extern uint CM([MarshalAs(UnmanagedType.LPStr)] string p0, ref int p1, int p2, out int p3);

		[DllImport("libc", EntryPoint = "notify_register_mach_port")]
		public static extern uint UM([MarshalAs(UnmanagedType.LPStr)] string p0, ref uint p1, int p2, out int p3);

		[DllImport("libc", EntryPoint = "notify_cancel")]
		public static extern uint XM(int p0);

		/// <summary>
		/// Takes a single BXP by reference, and BXP has pollfd's layout (int fd, short events,
		/// short revents); the default of -1 makes poll block with no timeout.
		/// </summary>
		[DllImport("libc", EntryPoint = "poll")]
		public static extern int YM(ref BXP p0, uint p1, int p2 = -1);

		[DllImport("libc", EntryPoint = "read")]
		public static extern nint AO(int p0, byte[] p1, nuint p2);

		[DllImport("libc", EntryPoint = "shm_open", SetLastError = true)]
		private static extern int ShmOpen([MarshalAs(UnmanagedType.LPStr)] string name, int flags, int mode);

		[DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
		private static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string path, int mode);

		[DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
		private static extern int Fchmod(int descriptor, int mode);

		/// <summary>
		/// On Darwin off_t is 64-bit, so the plain ftruncate and mmap take the long offset
		/// directly.
		/// </summary>
		[DllImport("libc", EntryPoint = "ftruncate", SetLastError = true)]
		private static extern int Ftruncate(int descriptor, long length);

		[DllImport("libc", EntryPoint = "close", SetLastError = true)]
		private static extern int Close(int descriptor);

		[DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
		private static extern nint Mmap(nint address, nuint length, int protection, int flags, int descriptor, long offset);

		[DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
		private static extern int Munmap(nint address, nuint length);

		public static uint EM()
		{
			return symbolValue;
		}

		public override int HN()
		{
			// Converts to double, scales and rounds, then casts through ulong and uint, which
			// keeps the low 32 bits, so the tick count wraps like JXP's.
			int ticks = (int)(uint)(ulong)Math.Round((ulong)MachAbsoluteTime() * timebaseScale);
			return ticks;
		}

		public override int LO
		{
			get
			{
				return DSP.ON(3980);
			}
		}

		public override int VO
		{
			get
			{
				return DSP.ON(3984);
			}
		}

		public override int ZO
		{
			get
			{
				return DSP.ON(3988);
			}
		}

		public override int JO
		{
			get
			{
				return DSP.ON(3992);
			}
		}

		public override int RO
		{
			get
			{
				return DSP.ON(3996);
			}
		}

		public override int QO
		{
			get
			{
				return DSP.ON(4000);
			}
		}

		public override int FO(string name, int flags, int mode)
		{
			return ShmOpen(name, flags, mode);
		}

		public override int NO(string path, int mode)
		{
			return Chmod(path, mode);
		}

		public override int OO(int descriptor, int mode)
		{
			return Fchmod(descriptor, mode);
		}

		public override int MO(int descriptor, long length)
		{
			return Ftruncate(descriptor, length);
		}

		public override int DO(int descriptor)
		{
			return Close(descriptor);
		}

		public override nint EO(nint address, nuint length, int protection, int flags, int descriptor, long offset)
		{
			return Mmap(address, length, protection, flags, descriptor, offset);
		}

		public override int KO(nint address, nuint length)
		{
			return Munmap(address, length);
		}

		private static uint symbolValue;

		private static double timebaseScale;

		public struct BXP
		{
			public int FN;

			public short NN;

			public short ON;
		}

		/// <summary>
		/// Matches mach_timebase_info_data_t: ticks times Numer divided by Denom gives nanoseconds.
		/// </summary>
		private struct TimebaseInfo
		{
			public uint Numer;

			public uint Denom;
		}

		/// <summary>
		/// Same field types and order as mach_msg_header_t.
		/// </summary>
		public struct RXP
		{
			public uint FN;

			public uint NN;

			public uint ON;

			public uint MN;

			public uint DN;

			public int EN;
		}

		public struct VXP
		{
			public uint FN;

			public uint NN;
		}

		/// <summary>
		/// A message header followed by a trailer, as returned by a Mach receive.
		/// </summary>
		public struct ZXP
		{
			public RXP FN;

			public VXP NN;
		}
	}
}
