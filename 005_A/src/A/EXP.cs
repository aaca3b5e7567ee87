/*
 * Abstracts the POSIX calls used for shared memory and timing (shm_open, chmod, fchmod, ftruncate,
 * close, mmap, munmap) plus platform constants and the tick source HN; JXP and PXP implement it.
 * PO retries a call while it fails with the error that QO names.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	internal abstract class EXP
	{
		public abstract int HN();
		public abstract int FO(string name, int flags, int mode);
		public abstract int NO(string path, int mode);
		public abstract int OO(int descriptor, int mode);
		public abstract int MO(int descriptor, long length);
		public abstract int DO(int descriptor);
		public abstract nint EO(nint address, nuint length, int protection, int flags, int descriptor, long offset);
		public abstract int KO(nint address, nuint length);
		/// <summary>
		/// The failure sentinel that the nint overload of PO compares results against; which
		/// constant it uses depends on the pointer size.
		/// </summary>
		public static readonly nint FN = IntPtr.Size == DSP.ON(3928) ? new IntPtr((long)DSP.ON(3936)) : new IntPtr(DSP.ON(3932));

		public int BO()
		{
			// Returns the error captured from the last native call, which holds only for imports
			// declared with SetLastError = true.
			return Marshal.GetLastWin32Error();
		}

		/// <summary>
		/// Calls again only while the result equals the failure value and the last error equals QO;
		/// any other result or error returns at once. For example, two failures with the QO error
		/// followed by a success run the call three times.
		/// </summary>
		public int PO(Func<int> call)
		{
			int result, error, retryError;
			do
			{
				result = call();
				if (result != DSP.ON(3924))
					break;
				error = BO();
				retryError = QO;
			}
			while (error == retryError);
			return result;
		}

		public nint PO(Func<nint> call)
		{
			IntPtr result;
			int error, retryError;
			do
			{
				result = call();
				if (result != FN)
					break;
				error = BO();
				retryError = QO;
			}
			while (error == retryError);
			return result;
		}

		public abstract int LO
		{
			get;
		}

		public abstract int JO
		{
			get;
		}

		public abstract int RO
		{
			get;
		}

		public abstract int VO
		{
			get;
		}

		public abstract int ZO
		{
			get;
		}

		public abstract int QO
		{
			get;
		}

		protected EXP()
		{
		}
	}
}
