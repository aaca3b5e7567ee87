/*
 * A Linux DYA that binds libc and librt through P/Invoke: shm_open, ftruncate64, mmap64, munmap,
 * chmod, fchmod and close. It also exposes read, utime and the inotify calls as public statics.
 * Each override forwards its arguments straight to one native call and returns the raw result.
 * SetLastError on every import lets DYA.GT read errno after a failure, and DYA.XT can retry on it.
 * TT turns a clock_gettime reading into a wrapping int tick count, and the constant properties
 * return this platform's values from ATL.EB.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
  internal sealed class BVA : DYA
  {
    /// <summary>
    /// Matches struct timespec as filled by clock_gettime: QB is whole seconds and BB is
    /// nanoseconds, each pointer-sized.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct QVA
    {
      public IntPtr QB;
      public IntPtr BB;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ZYA
    {
      public int QB;
      public uint BB;
      public uint EB;
      public uint MB;
    }

    private static string BB;
    private static string EB;
    public static int MB;
    public static int NB;
    public static int HB;
    public static int SB;
    public static int IB;

    [DllImport("libc", EntryPoint = "clock_gettime", SetLastError = true)]
    private static extern int ClockGetTime(int clock, out BVA.QVA time);

    [DllImport("librt.so.1", EntryPoint = "shm_open", SetLastError = true)]
    private static extern int ShmOpen([MarshalAs(UnmanagedType.LPStr)] string name, int flags, int mode);

    [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
    private static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string path, int mode);

    [DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
    private static extern int Fchmod(int fd, int mode);

    [DllImport("libc", EntryPoint = "ftruncate64", SetLastError = true)]
    private static extern int Ftruncate64(int fd, long length);

    [DllImport("libc", EntryPoint = "read", SetLastError = true)]
    public static extern IntPtr QE(int fd, IntPtr buffer, UIntPtr count);

    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    private static extern int Close(int fd);

    [DllImport("libc", EntryPoint = "mmap64", SetLastError = true)]
    private static extern IntPtr Mmap64(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset);

    [DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
    private static extern int Munmap(IntPtr address, UIntPtr length);

    [DllImport("libc", EntryPoint = "utime", SetLastError = true)]
    public static extern int ME([MarshalAs(UnmanagedType.LPStr)] string path, IntPtr times);

    [DllImport("libc", EntryPoint = "inotify_init", SetLastError = true)]
    public static extern int NE();

    [DllImport("libc", EntryPoint = "inotify_add_watch", SetLastError = true)]
    public static extern int HE(int fd, [MarshalAs(UnmanagedType.LPStr)] string path, int mask);

    [DllImport("libc", EntryPoint = "inotify_rm_watch", SetLastError = true)]
    public static extern int SE(int fd, int watch);

    public override int TT()
    {
      BVA.QVA qva;
      // A return below the ATL.EB threshold counts as failure and raises InvalidOperationException
      // instead of returning a bogus time.
      if (BVA.ClockGetTime(ATL.EB(3800), out qva) < ATL.EB(3804))
        throw new InvalidOperationException();
      // Seconds are scaled by one table factor and nanoseconds divided by another, then added as a
      // long. The cast through uint keeps the low 32 bits, so a sum of 2^32 + 5 becomes 5. Once
      // the count wraps, only the difference between two readings stays meaningful.
      return (int) (uint) ((long) qva.QB * ATL.EB(3808) + (long) qva.BB / ATL.EB(3812));
    }

    /// <summary>
    /// This and the following properties give this platform's constants from ATL entries; UT is the
    /// error value that DYA.XT retries on.
    /// </summary>
    public override int LT
    {
      get
      {
        return ATL.EB(3816);
      }
    }

    public override int KT
    {
      get
      {
        return ATL.EB(3820);
      }
    }

    public override int FT
    {
      get
      {
        return ATL.EB(3824);
      }
    }

    public override int PT
    {
      get
      {
        return ATL.EB(3828);
      }
    }

    public override int OT
    {
      get
      {
        return ATL.EB(3832);
      }
    }

    public override int UT
    {
      get
      {
        return ATL.EB(3836);
      }
    }

    /// <summary>
    /// The wrappers below do no checking; a failure shows up as the libc return value, with errno
    /// read through GT.
    /// </summary>
    public override int ET(string name, int flags, int mode)
    {
      return BVA.ShmOpen(name, flags, mode);
    }

    public override int NT(string path, int mode)
    {
      return BVA.Chmod(path, mode);
    }

    public override int HT(int fd, int mode)
    {
      return BVA.Fchmod(fd, mode);
    }

    public override int ST(int fd, long length)
    {
      // ftruncate64 takes a 64-bit length, so shared regions can be sized past 2 GB even in a
      // 32-bit process.
      return BVA.Ftruncate64(fd, length);
    }

    public override int IT(int fd)
    {
      return BVA.Close(fd);
    }

    public override IntPtr RT(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset)
    {
      return BVA.Mmap64(address, length, protection, flags, fd, offset);
    }

    public override int AT(IntPtr address, UIntPtr length)
    {
      return BVA.Munmap(address, length);
    }
  }
}
