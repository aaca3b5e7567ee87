/*
 * macOS implementation of YYW, binding libc entry points for shared memory, mapping, poll, read,
 * and the notify and Mach messaging calls. The static constructor runs once before first use. It
 * reads the process's Mach task port from the mach_task_self_ symbol and precomputes the factor
 * that turns mach_absolute_time ticks into the milliseconds UA returns. The YYW overrides forward
 * IA, SA, XA, ZA, JA, RA and CA to shm_open, chmod, fchmod, ftruncate, close, mmap and munmap. The
 * constant properties return this platform's values, and several of them differ from KYW's.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace A
{
	internal sealed class SPW : YYW
	{
		public struct EYW
		{
			public uint II;

			public uint AI;

			public uint FI;

			public uint SI;

			public uint MI;

			public int GI;
		}

		public struct FPW
		{
			/// <summary>
			/// Laid out as poll's struct pollfd: descriptor, requested events, returned events. EF
			/// passes it by reference.
			/// </summary>
			public int II;

			public short AI;

			public short FI;
		}

		public struct UPW
		{
			public uint II;

			public uint AI;
		}

		public struct IPW
		{
			public EYW II;

			public UPW AI;
		}

		private struct TimebaseInfo
		{
			public uint Numer;

			public uint Denom;
		}

		private static string libSystemName = "libSystem.dylib";

		private static string libcName = "libSystem.dylib";

		public static int ZI = 1;

		public static int JI = 2;

		public static int RI = 4;

		public static int CI = 12;

		public static int QI = 16;

		public static int WI = 256;

		public static int OI = 512;

		public static short NI = 1;

		public static short HI = 32;

		public static int LI = 1;

		public static int VI = 5;

		public static int YI = 6;

		public static int BI = 16;

		private static uint taskSelf;

		private static double ticksToMilliseconds;

		[DllImport("libdl", EntryPoint = "dlopen")]
		private static extern IntPtr DlOpen([MarshalAs(UnmanagedType.LPStr)] string p0, int p1);

		[DllImport("libdl", EntryPoint = "dlsym")]
		private static extern IntPtr DlSym(IntPtr p0, [MarshalAs(UnmanagedType.LPStr)] string p1);

		[DllImport("libdl", EntryPoint = "dlclose")]
		private static extern int DlClose(IntPtr p0);

		[DllImport("libc", EntryPoint = "mach_absolute_time")]
		private static extern long MachAbsoluteTime();

		[DllImport("libc", EntryPoint = "mach_timebase_info")]
		private static extern void MachTimebaseInfo(out SPW.TimebaseInfo p0);

		[DllImport("libc", EntryPoint = "mach_msg_overwrite")]
		public static extern int NF(IntPtr p0, int p1, uint p2, uint p3, uint p4, uint p5, uint p6, IntPtr p7, uint p8);

		[DllImport("libc", EntryPoint = "mach_msg_receive")]
		public static extern int HF(IntPtr p0);

		[DllImport("libc", EntryPoint = "mach_port_allocate")]
		public static extern int LF(uint p0, uint p1, out uint p2);

		[DllImport("libc", EntryPoint = "notify_post")]
		public static extern uint VF([MarshalAs(UnmanagedType.LPStr)] string p0);

		[DllImport("libc", EntryPoint = "notify_register_file_descriptor")]
		public static extern uint PF([MarshalAs(UnmanagedType.LPStr)] string p0, ref int p1, int p2, out int p3);

		[DllImport("libc", EntryPoint = "notify_register_mach_port")]
		public static extern uint BF([MarshalAs(UnmanagedType.LPStr)] string p0, ref uint p1, int p2, out int p3);

		[DllImport("libc", EntryPoint = "notify_cancel")]
		public static extern uint KF(int p0);

		/// <summary>
		/// A timeout of -1 makes poll wait with no limit. p1 is the number of FPW entries starting
		/// at p0.
		/// </summary>
		[DllImport("libc", EntryPoint = "poll")]
		public static extern int EF(ref SPW.FPW p0, uint p1, int p2 = -1);

		[DllImport("libc", EntryPoint = "read")]
		public static extern IntPtr AF(int p0, byte[] p1, UIntPtr p2);

		/// <summary>
		/// Only the shared-memory, mode, size, close and map imports set SetLastError, so VA
		/// reports errno only after those calls.
		/// </summary>
		[DllImport("libc", EntryPoint = "shm_open", SetLastError = true)]
		private static extern int ShmOpen([MarshalAs(UnmanagedType.LPStr)] string p0, int p1, int p2);

		[DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
		private static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string p0, int p1);

		[DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
		private static extern int Fchmod(int p0, int p1);

		[DllImport("libc", EntryPoint = "ftruncate", SetLastError = true)]
		private static extern int Ftruncate(int p0, long p1);

		[DllImport("libc", EntryPoint = "close", SetLastError = true)]
		private static extern int Close(int p0);

		[DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
		private static extern IntPtr Mmap(IntPtr p0, UIntPtr p1, int p2, int p3, int p4, long p5);

		[DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
		private static extern int Munmap(IntPtr p0, UIntPtr p1);

		static SPW()
		{
			// A failure here throws from the type initializer, so any later use of SPW fails with
			// TypeInitializationException.
			IntPtr libHandle = SPW.DlOpen(SPW.libSystemName, 2);
			if (libHandle == IntPtr.Zero)
			{
				throw new InvalidOperationException("Unable to dlopen '" + SPW.libSystemName + "'.");
			}
			IntPtr symbol = SPW.DlSym(libHandle, "mach_task_self_");
			if (symbol == IntPtr.Zero)
			{
				throw new InvalidOperationException("Unable to dlsym 'mach_task_self_'.");
			}
			// mach_task_self_ is a variable, so its 32-bit value is read from the symbol's
			// address. The library handle is closed once the value is cached.
			SPW.taskSelf = (uint)Marshal.ReadInt32(symbol);
			SPW.DlClose(libHandle);
			SPW.TimebaseInfo timebase;
			SPW.MachTimebaseInfo(out timebase);
			// Numer divided by Denom gives nanoseconds per tick, and dividing by 1,000,000 gives
			// milliseconds. With 125 and 3, each tick is about 41.67 ns, so 24,000,000 ticks come
			// to 1000 ms.
			SPW.ticksToMilliseconds = (double)timebase.Numer / (double)timebase.Denom / 1000000.0;
		}

		public SPW()
		{
		}

		/// <summary>
		/// Returns the task port cached by the static constructor, with no system call.
		/// </summary>
		public static uint JF()
		{
			return SPW.taskSelf;
		}

		public override int UA()
		{
			// The rounded millisecond count is cut to 32 bits and read as an int. So 3,000,000,000
			// ms becomes -1,294,967,296, and the value wraps over long uptimes.
			return (int)(uint)(ulong)Math.Round((ulong)SPW.MachAbsoluteTime() * SPW.ticksToMilliseconds);
		}

		public override int QA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				return 0;
			}
		}

		public override int NA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				return 1;
			}
		}

		public override int HA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				return 2;
			}
		}

		public override int WA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				return 16384;
			}
		}

		public override int OA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				return 32768;
			}
		}

		public override int LA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				// YA retries a failed call while errno equals this value.
				return 35;
			}
		}

		public override int IA(string b, int c, int d)
		{
			return SPW.ShmOpen(b, c, d);
		}

		public override int SA(string b, int c)
		{
			return SPW.Chmod(b, c);
		}

		public override int XA(int b, int c)
		{
			return SPW.Fchmod(b, c);
		}

		public override int ZA(int b, long c)
		{
			return SPW.Ftruncate(b, c);
		}

		public override int JA(int b)
		{
			return SPW.Close(b);
		}

		public override IntPtr RA(IntPtr b, UIntPtr c, int d, int e, int f, long g)
		{
			return SPW.Mmap(b, c, d, e, f, g);
		}

		public override int CA(IntPtr b, UIntPtr c)
		{
			return SPW.Munmap(b, c);
		}
	}
}
