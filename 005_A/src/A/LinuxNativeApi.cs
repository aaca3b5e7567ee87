/*
 * Supplies the Linux implementation of NativeApi by forwarding each override to a libc or librt
 * function through P/Invoke and returning its raw result. Failures come back as -1, and
 * SetLastError captures the error number for GetLastError. It also fixes the platform constants
 * that NativeApi exposes, and it declares further imports and structures for reading and watching
 * files that callers use directly.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	sealed class LinuxNativeApi : NativeApi
	{
		public static int Option1;
		public static int Option2;
		public static int Option3;
		public static int Option4;
		public static int Option5;

		[DllImport("libc", EntryPoint = "clock_gettime", SetLastError = true)]
		static extern int ClockGetTime(int clockId, out Timespec time);

		/// <summary>
		/// The pointer-sized fields follow the native word size, so the struct matches timespec in
		/// both 32-bit and 64-bit processes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Timespec
		{
			public IntPtr Seconds; // Seconds
			public IntPtr Nanoseconds; // Nanoseconds
		}

		/// <summary>
		/// Bound to librt rather than libc.
		/// </summary>
		[DllImport("librt.so.1", EntryPoint = "shm_open", SetLastError = true)]
		static extern int ShmOpen([MarshalAs (UnmanagedType.LPStr)] string name, int flags, int mode);

		[DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
		static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string path, int mode);

		[DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
		static extern int Fchmod(int fd, int mode);

		/// <summary>
		/// The 64-bit variants pass a long length or offset through unchanged, even in 32-bit
		/// processes.
		/// </summary>
		[DllImport("libc", EntryPoint = "ftruncate64", SetLastError = true)]
		static extern int Ftruncate(int fd, long length);
		
		/// <summary>
		/// Returns ssize_t as IntPtr, where -1 signals failure.
		/// </summary>
		[DllImport("libc", EntryPoint = "read", SetLastError = true)]
		public static extern IntPtr Read(int fd, IntPtr buffer, UIntPtr count);
		
		[DllImport("libc", EntryPoint = "close", SetLastError = true)]
		static extern int Close(int fd);

		[DllImport("libc", EntryPoint = "mmap64", SetLastError = true)]
		static extern IntPtr Mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset);
		
		[DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
		static extern int Munmap(IntPtr address, UIntPtr length);

		[DllImport("libc", EntryPoint = "utime", SetLastError = true)]
		public static extern int Utime([MarshalAs(UnmanagedType.LPStr)] string path, IntPtr times);

		public override int GetTimeMilliseconds()
		{
			Timespec ts;
			if (ClockGetTime(1, out ts) < 0) { throw new InvalidOperationException(); }
			// Converts seconds and nanoseconds to milliseconds, cut to 32 bits. For example, 5000
			// s and 250,000,000 ns give 5,000,250. The uint cast wraps, so only differences
			// between readings are meaningful.
			return (int)(uint)(((long)ts.Seconds * 1000 + (long)ts.Nanoseconds / 1000000));
		}

		public override int SharedMemoryOpen(string name, int flags, int mode)
		{
			return ShmOpen(name, flags, mode);
		}

		public override int ChangeMode(string path, int mode)
		{
			return Chmod(path, mode);
		}

		public override int ChangeModeOfHandle(int fd, int mode)
		{
			return Fchmod(fd, mode);
		}

		public override int Truncate(int fd, long length)
		{
			return Ftruncate(fd, length);
		}

		public override int CloseDescriptor(int fd)
		{
			return Close(fd);
		}

		public override int ValueA { get { return 0x08; } }
		public override int ValueD { get { return 0x0800; } }
		public override int ValueE { get { return 0x0400; } }
		public override int ValueB { get { return 0x10000; } }

		public override int ValueC { get { return 2048; } }
		/// <summary>
		/// NativeApi.Retry compares this against the last error to decide whether to repeat a
		/// failed call.
		/// </summary>
		public override int InterruptedErrorCode { get { return 4; } }

		public override IntPtr MapMemory(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset)
		{
			return Mmap(address, length, protection, flags, fd, offset);
		}

		public override int UnmapMemory(IntPtr address, UIntPtr length)
		{
			return Munmap(address, length);
		}

		[DllImport("libc", EntryPoint = "inotify_init", SetLastError = true)]
		public static extern int InotifyInit();

		[DllImport("libc", EntryPoint = "inotify_add_watch", SetLastError = true)]
		public static extern int InotifyAddWatch(int fd, [MarshalAs(UnmanagedType.LPStr)] string path, int mask);

		[DllImport("libc", EntryPoint = "inotify_rm_watch", SetLastError = true)]
		public static extern int InotifyRmWatch(int fd, int watchDescriptor);

		/// <summary>
		/// Fixed header of each inotify record. Length bytes of name follow it in the data read
		/// from the inotify descriptor.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct InotifyEvent
		{
			public int WatchDescriptor;
			public uint Mask;
			public uint Cookie;
			public uint Length;
		}
	}
}
