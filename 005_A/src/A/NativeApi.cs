/*
 * Abstracts the native calls and constants used for shared memory, file modes and memory mapping.
 * It adds Retry helpers that repeat a call while it fails with the concrete platform's interrupted
 * error code.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	internal abstract class NativeApi
	{
		public abstract int GetTimeMilliseconds();

		public abstract int SharedMemoryOpen(string name, int flags, int mode);

		public abstract int ChangeMode(string path, int mode);

		public abstract int ChangeModeOfHandle(int fd, int mode);

		public abstract int Truncate(int fd, long length);

		public abstract int CloseDescriptor(int fd);

		public abstract IntPtr MapMemory(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset);

		public abstract int UnmapMemory(IntPtr address, UIntPtr length);

		public abstract int ValueA { get; }
		public abstract int ValueB { get; }
		public abstract int ValueC { get; }
		public abstract int ValueD { get; }
		public abstract int ValueE { get; }
		public abstract int InterruptedErrorCode { get; }

		/// <summary>
		/// All bits set, which is the pointer form of -1 that mmap returns on failure.
		/// </summary>
		public static readonly IntPtr MapFailed = (IntPtr.Size == 4 ? new IntPtr(unchecked((int)0xffffffff)) : new IntPtr(unchecked((long)0xffffffffffffffff)));
			
		/// <summary>
		/// Reads the error number saved by imports declared with SetLastError.
		/// </summary>
		public int GetLastError() { return Marshal.GetLastWin32Error(); }

		/// <summary>
		/// Example: a call that returns -1 with the interrupted code runs again. A -1 with any
		/// other code, or any other result, is returned as is.
		/// </summary>
		public int Retry(Func<int> action)
		{
			int result;
			do
			{
				result = action();
				if (result != -1) { break; }
			}
			while (GetLastError() == InterruptedErrorCode);
			return result;
		}

		public IntPtr Retry(Func<IntPtr> action)
		{
			IntPtr result;
			do
			{
				result = action();
				if (result != MapFailed) { break; }
			}
			while (GetLastError() == InterruptedErrorCode);
			return result;
		}
	}
}
