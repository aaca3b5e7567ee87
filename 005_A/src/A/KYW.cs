/*
 * Linux implementation of YYW that forwards each abstract call to libc or librt: IA to shm_open,
 * SA to chmod, XA to fchmod, ZA to ftruncate64, JA to close, RA to mmap64 and CA to munmap. The
 * 64-bit variants pass sizes and map offsets as 64-bit values in a process of either width. UA
 * reads clock 1 through clock_gettime. The externs for read, utime and the inotify calls are
 * public so other classes can call them directly. Every import sets SetLastError, so YYW.VA can
 * read errno after a failed call.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	internal sealed class KYW : YYW
	{
		/// <summary>
		/// Receives the timespec from clock_gettime, with seconds in II and nanoseconds in AI. Both
		/// are pointer-sized to match the native field widths.
		/// </summary>
		public struct BYW
		{
			public IntPtr II;

			public IntPtr AI;
		}

		public struct PYW
		{
			public int II;

			public uint AI;

			public uint FI;

			public uint SI;
		}

		private static string libcName = "libc";

		private static string librtName = "librt.so.1";

		public static int SI = 1;

		public static int MI = 2;

		public static int GI = 4;

		public static int XI = 64;

		public static int DI = 12;

		[DllImport("libc", EntryPoint = "clock_gettime", SetLastError = true)]
		private static extern int ClockGetTime(int p0, out KYW.BYW p1);

		[DllImport("librt.so.1", EntryPoint = "shm_open", SetLastError = true)]
		private static extern int ShmOpen([MarshalAs(UnmanagedType.LPStr)] string p0, int p1, int p2);

		[DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
		private static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string p0, int p1);

		[DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
		private static extern int Fchmod(int p0, int p1);

		[DllImport("libc", EntryPoint = "ftruncate64", SetLastError = true)]
		private static extern int Ftruncate64(int p0, long p1);

		[DllImport("libc", EntryPoint = "read", SetLastError = true)]
		public static extern IntPtr AF(int p0, IntPtr p1, UIntPtr p2);

		[DllImport("libc", EntryPoint = "close", SetLastError = true)]
		private static extern int Close(int p0);

		[DllImport("libc", EntryPoint = "mmap64", SetLastError = true)]
		private static extern IntPtr Mmap64(IntPtr p0, UIntPtr p1, int p2, int p3, int p4, long p5);

		[DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
		private static extern int Munmap(IntPtr p0, UIntPtr p1);

		[DllImport("libc", EntryPoint = "utime", SetLastError = true)]
		public static extern int XF([MarshalAs(UnmanagedType.LPStr)] string p0, IntPtr p1);

		[DllImport("libc", EntryPoint = "inotify_init", SetLastError = true)]
		public static extern int DF();

		[DllImport("libc", EntryPoint = "inotify_add_watch", SetLastError = true)]
		public static extern int TF(int p0, [MarshalAs(UnmanagedType.LPStr)] string p1, int p2);

		[DllImport("libc", EntryPoint = "inotify_rm_watch", SetLastError = true)]
		public static extern int ZF(int p0, int p1);

		public KYW()
		{
		}

		public override int UA()
		{
			KYW.BYW bYW;
			// A negative result means the clock call failed, and no error detail is passed on.
			if (KYW.ClockGetTime(1, out bYW) < 0)
			{
				throw new InvalidOperationException();
			}
			// Seconds are scaled up to milliseconds, nanoseconds are divided down, and the sum is
			// cut to int. For example, 5 s and 250,000,000 ns give 5250. Long uptimes wrap into
			// negative values.
			return (int)((long)bYW.II * 1000 + (long)bYW.AI / 1000000);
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
				return 16448;
			}
		}

		public override int LA
		{
			[System.Runtime.CompilerServices.SpecialName]
			get
			{
				// YA retries a failed call while errno equals this value.
				return 22;
			}
		}

		public override int IA(string b, int c, int d)
		{
			return KYW.ShmOpen(b, c, d);
		}

		public override int SA(string b, int c)
		{
			return KYW.Chmod(b, c);
		}

		public override int XA(int b, int c)
		{
			return KYW.Fchmod(b, c);
		}

		public override int ZA(int b, long c)
		{
			return KYW.Ftruncate64(b, c);
		}

		public override int JA(int b)
		{
			return KYW.Close(b);
		}

		public override IntPtr RA(IntPtr b, UIntPtr c, int d, int e, int f, long g)
		{
			return KYW.Mmap64(b, c, d, e, f, g);
		}

		public override int CA(IntPtr b, UIntPtr c)
		{
			return KYW.Munmap(b, c);
		}
	}
}
