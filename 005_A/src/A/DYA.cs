/*
 * A platform layer for the POSIX calls behind shared memory. Subclasses supply the raw calls and
 * the platform's constants. This base adds last-error reading and retry loops that rerun a call
 * while it fails with the error reported by UT.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
  internal abstract class DYA
  {
    /// <summary>
    /// The failure sentinel for pointer-returning calls; it is built for the process's pointer size
    /// so the compare in XT works on both 32- and 64-bit.
    /// </summary>
    public static readonly IntPtr QB = IntPtr.Size == ATL.EB(3788) ? new IntPtr((long) ATL.EB(3796)) : new IntPtr(ATL.EB(3792));

    protected DYA()
    {
    }

    public int GT()
    {
      return Marshal.GetLastWin32Error();
    }

    public int XT(Func<int> call)
    {
      int result;
      int error;
      int retryError;
      do
      {
        result = call();
        // Only the failure result leads to an error check; any other result returns at once.
        if (result != ATL.EB(3784))
          break;
        error = this.GT();
        retryError = this.UT;
      }
      while (error == retryError);
      return result;
    }

    public IntPtr XT(Func<IntPtr> call)
    {
      IntPtr intPtr;
      int error;
      int retryError;
      do
      {
        intPtr = call();
        // Compared as long, so the check holds whatever the pointer width.
        if ((long) intPtr != (long) DYA.QB)
          break;
        error = this.GT();
        retryError = this.UT;
      }
      while (error == retryError);
      return intPtr;
    }

    public abstract int TT();

    public abstract int LT { get; }

    public abstract int KT { get; }

    public abstract int FT { get; }

    public abstract int PT { get; }

    public abstract int OT { get; }

    public abstract int UT { get; }

    public abstract int ET(string name, int flags, int mode);

    public abstract int NT(string path, int mode);

    public abstract int HT(int fd, int mode);

    public abstract int ST(int fd, long length);

    public abstract int IT(int fd);

    public abstract IntPtr RT(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset);

    public abstract int AT(IntPtr address, UIntPtr length);
  }
}
