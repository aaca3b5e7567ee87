/*
 * Platform abstraction over the POSIX calls used for shared memory, implemented by KYW and SPW.
 * Subclasses supply the calls and constants. The base adds VA, which reads the error saved by
 * imports declared with SetLastError, and YA, which retries a failed call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace A
{
	internal abstract class YYW
	{
		/// <summary>
		/// -1 as a pointer, the failure value mmap returns. YA(Func&lt;IntPtr&gt;) tests results
		/// against it.
		/// </summary>
		public static readonly IntPtr II = (IntPtr.Size != 4) ? new IntPtr(-1L) : new IntPtr(-1);

		public abstract int UA();

		public abstract int IA(string p0, int p1, int p2);

		public abstract int SA(string p0, int p1);

		public abstract int XA(int p0, int p1);

		public abstract int ZA(int p0, long p1);

		public abstract int JA(int p0);

		public abstract IntPtr RA(IntPtr p0, UIntPtr p1, int p2, int p3, int p4, long p5);

		public abstract int CA(IntPtr p0, UIntPtr p1);

		public abstract int QA
		{
			[SpecialName]
			get;
		}

		public abstract int WA
		{
			[SpecialName]
			get;
		}

		public abstract int OA
		{
			[SpecialName]
			get;
		}

		public abstract int NA
		{
			[SpecialName]
			get;
		}

		public abstract int HA
		{
			[SpecialName]
			get;
		}

		public abstract int LA
		{
			[SpecialName]
			get;
		}

		public int VA()
		{
			return Marshal.GetLastWin32Error();
		}

		public int YA(Func<int> b)
		{
			int result;
			int error;
			int la;
			do
			{
				result = b();
				// Any result other than -1 is returned at once. On -1 the call repeats only while
				// the error equals LA; otherwise -1 goes back to the caller.
				if (result != -1)
				{
					break;
				}
				error = this.VA();
				la = this.LA;
			}
			while (error == la);
			return result;
		}

		public IntPtr YA(Func<IntPtr> b)
		{
			IntPtr result;
			int error;
			int la;
			do
			{
				result = b();
				if (result != YYW.II)
				{
					break;
				}
				error = this.VA();
				la = this.LA;
			}
			while (error == la);
			return result;
		}
	}
}
