/*
 * Linux implementation of EXP. It binds libc, plus librt.so.1 for shm_open, uses the 64-bit
 * ftruncate64 and mmap64 entry points, and returns its platform constants from DSP.ON. HN is built
 * from clock_gettime. The class also exposes raw read, utime and inotify bindings.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	internal sealed class JXP : EXP
	{
		public static int MN;
		public static int DN;
		public static int EN;
		public static int KN;
		public static int LN;

		[DllImport("libc", EntryPoint = "clock_gettime", SetLastError = true)]
		private static extern int ClockGetTime(int clock, out LXP time);

		[DllImport("librt.so.1", EntryPoint = "shm_open", SetLastError = true)]
		private static extern int ShmOpen([MarshalAs(UnmanagedType.LPStr)] string name, int flags, int mode);

		[DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
		private static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string path, int mode);

		[DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
		private static extern int Fchmod(int descriptor, int mode);

		[DllImport("libc", EntryPoint = "ftruncate64", SetLastError = true)]
		private static extern int Ftruncate64(int descriptor, long length);

		/// <summary>
		/// Returns ssize_t as nint, so a failure arrives as a negative value with errno captured.
		/// </summary>
		[DllImport("libc", EntryPoint = "read", SetLastError = true)]
		public static extern nint AO(int p0, nint p1, nuint p2);

		[DllImport("libc", EntryPoint = "close", SetLastError = true)]
		private static extern int Close(int descriptor);

		[DllImport("libc", EntryPoint = "mmap64", SetLastError = true)]
		private static extern nint Mmap64(nint address, nuint length, int protection, int flags, int descriptor, long offset);

		[DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
		private static extern int Munmap(nint address, nuint length);

		[DllImport("libc", EntryPoint = "utime", SetLastError = true)]
		public static extern int FM([MarshalAs(UnmanagedType.LPStr)] string p0, nint p1);

		[DllImport("libc", EntryPoint = "inotify_init", SetLastError = true)]
		public static extern int NM();

		[DllImport("libc", EntryPoint = "inotify_add_watch", SetLastError = true)]
		public static extern int OM(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("libc", EntryPoint = "inotify_rm_watch", SetLastError = true)]
		public static extern int MM(int p0, int p1);

		public override int HN()
		{
			LXP time;
			// When clock_gettime reports failure, this throws instead of returning a meaningless
			// tick count.
			if (ClockGetTime(DSP.ON(3940), out time) < DSP.ON(3944))
				throw new InvalidOperationException();
			// LXP follows struct timespec, so FN holds seconds and NN holds nanoseconds; seconds
			// are scaled up, nanoseconds scaled down, and the (uint) then (int) casts keep the low
			// 32 bits, so the result wraps around.
			return (int)(uint)((long)time.FN * DSP.ON(3948) + (long)time.NN / DSP.ON(3952));
		}

		public override int LO
		{
			get
			{
				return DSP.ON(3956);
			}
		}

		public override int VO
		{
			get
			{
				return DSP.ON(3960);
			}
		}

		public override int ZO
		{
			get
			{
				return DSP.ON(3964);
			}
		}

		public override int JO
		{
			get
			{
				return DSP.ON(3968);
			}
		}

		public override int RO
		{
			get
			{
				return DSP.ON(3972);
			}
		}

		public override int QO
		{
			get
			{
				return DSP.ON(3976);
			}
		}

		/// <summary>
		/// The wrappers below pass both results and errno through unchanged; callers check them
		/// through PO and BO.
		/// </summary>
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
			return Ftruncate64(descriptor, length);
		}

		public override int DO(int descriptor)
		{
			return Close(descriptor);
		}

		public override nint EO(nint address, nuint length, int protection, int flags, int descriptor, long offset)
		{
			return Mmap64(address, length, protection, flags, descriptor, offset);
		}

		public override int KO(nint address, nuint length)
		{
			return Munmap(address, length);
		}

		/// <summary>
		/// Has the same field types and order as the fixed header of inotify_event.
		/// </summary>
		public struct KXP
		{
			public int FN;

			public uint NN;

			public uint ON;

			public uint MN;
		}

		/// <summary>
		/// Native-width fields, so the layout matches timespec on both 32-bit and 64-bit processes.
		/// </summary>
		public struct LXP
		{
			public nint FN;

			public nint NN;
		}
	}
}
