/*
 * A macOS DYA that binds the same libc shared-memory calls as BVA, plus Mach messaging, notify_*
 * and poll entry points. The static constructor runs once before first use. It opens a library
 * through dlopen, copies a 32-bit value out of an exported symbol and closes the handle. It then
 * derives the tick scale from mach_timebase_info. If the library or symbol is not found, type
 * initialization fails and every later use of SVA throws TypeInitializationException. TT scales
 * mach_absolute_time into a wrapping int tick count.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
  internal sealed class SVA : DYA
  {
    [StructLayout(LayoutKind.Sequential)]
    public struct EVA
    {
      public uint QB;
      public uint BB;
    }

    /// <summary>
    /// Matches struct pollfd for poll: an int descriptor, then the requested and returned event
    /// masks as shorts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HVA
    {
      public int QB;
      public short BB;
      public short EB;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MVA
    {
      public SVA.TVA QB;
      public SVA.EVA BB;
    }

    /// <summary>
    /// Mirrors mach_timebase_info_data_t: absolute-time units times Numerator over Denominator give
    /// nanoseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct TimebaseInfo
    {
      public uint Numerator;
      public uint Denominator;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TVA
    {
      public uint QB;
      public uint BB;
      public uint EB;
      public uint MB;
      public uint NB;
      public int HB;
    }

    private static string BB;
    private static string RB;
    public static int AB;
    public static int LB;
    public static int OB;
    public static int KB;
    public static int FB;
    public static int UB;
    public static int CB;
    public static short GB;
    public static short XB;
    public static int JB;
    public static int YB;
    public static int WB;
    public static int DB;
    /// <summary>
    /// Copied once in the static constructor and returned by IE; nothing reads the symbol after
    /// that.
    /// </summary>
    private static uint symbolValue;
    /// <summary>
    /// The multiplier from mach_absolute_time units to the units TT returns.
    /// </summary>
    private static double tickScale;

    /// <summary>
    /// These imports lack SetLastError, so GT does not report their errno.
    /// </summary>
    [DllImport("libdl", EntryPoint = "dlopen")]
    private static extern IntPtr DlOpen([MarshalAs(UnmanagedType.LPStr)] string path, int mode);

    [DllImport("libdl", EntryPoint = "dlsym")]
    private static extern IntPtr DlSym(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string symbol);

    [DllImport("libdl", EntryPoint = "dlclose")]
    private static extern int DlClose(IntPtr handle);

    [DllImport("libc", EntryPoint = "mach_absolute_time")]
    private static extern long MachAbsoluteTime();

    [DllImport("libc", EntryPoint = "mach_timebase_info")]
    private static extern void MachTimebaseInfo(out SVA.TimebaseInfo info);

    [DllImport("libc", EntryPoint = "mach_msg_overwrite")]
    public static extern int KE(IntPtr message, int option, uint sendSize, uint receiveLimit, uint receiveName, uint timeout, uint notify, IntPtr receiveMessage, uint receiveMessageSize);

    [DllImport("libc", EntryPoint = "mach_port_allocate")]
    public static extern int FE(uint task, uint right, out uint name);

    [DllImport("libc", EntryPoint = "notify_post")]
    public static extern uint UE([MarshalAs(UnmanagedType.LPStr)] string name);

    [DllImport("libc", EntryPoint = "notify_register_file_descriptor")]
    public static extern uint CE([MarshalAs(UnmanagedType.LPStr)] string name, ref int fd, int flags, out int token);

    [DllImport("libc", EntryPoint = "notify_register_mach_port")]
    public static extern uint GE([MarshalAs(UnmanagedType.LPStr)] string name, ref uint port, int flags, out int token);

    [DllImport("libc", EntryPoint = "notify_cancel")]
    public static extern uint XE(int token);

    /// <summary>
    /// A timeout of -1 makes poll wait until a descriptor is ready.
    /// </summary>
    [DllImport("libc", EntryPoint = "poll")]
    public static extern int JE(ref SVA.HVA fds, uint count, int timeout = -1);

    [DllImport("libc", EntryPoint = "read")]
    public static extern IntPtr QE(int fd, byte[] buffer, UIntPtr count);

    [DllImport("libc", EntryPoint = "shm_open", SetLastError = true)]
    private static extern int ShmOpen([MarshalAs(UnmanagedType.LPStr)] string name, int flags, int mode);

    [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
    private static extern int Chmod([MarshalAs(UnmanagedType.LPStr)] string path, int mode);

    [DllImport("libc", EntryPoint = "fchmod", SetLastError = true)]
    private static extern int Fchmod(int fd, int mode);

    [DllImport("libc", EntryPoint = "ftruncate", SetLastError = true)]
    private static extern int Ftruncate(int fd, long length);

    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    private static extern int Close(int fd);

    [DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
    private static extern IntPtr Mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset);

    [DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
    private static extern int Munmap(IntPtr address, UIntPtr length);

    static SVA()
    {
      IntPtr library = SVA.DlOpen(RTL.BB(7099), ATL.EB(3864));
      if (library == IntPtr.Zero)
        throw new InvalidOperationException(RTL.BB(7148));
      IntPtr symbol = SVA.DlSym(library, RTL.BB(7199));
      if (symbol == IntPtr.Zero)
        throw new InvalidOperationException(RTL.BB(7230));
      // Reads the 32-bit value stored at the symbol's address, not the address itself; only that
      // copy outlives the dlclose below.
      SVA.symbolValue = (uint) Marshal.ReadInt32(symbol);
      int closeResult = SVA.DlClose(library);
      SVA.TimebaseInfo info;
      SVA.MachTimebaseInfo(out info);
      // With a timebase of 125/3, one absolute-time unit is 41.666… ns before the final division
      // by the ATL.HB factor.
      SVA.tickScale = (double) info.Numerator / (double) info.Denominator / (double) ATL.HB(3868);
    }

    public static uint IE()
    {
      return SVA.symbolValue;
    }

    public override int TT()
    {
      // The reading is scaled as a double and rounded. It is then narrowed through ulong and uint
      // to int, so like BVA.TT it wraps and only differences stay meaningful.
      int num = (int) (uint) (ulong) Math.Round((ulong) SVA.MachAbsoluteTime() * SVA.tickScale);
      return num;
    }

    /// <summary>
    /// Constants for this platform come from ATL entries separate from BVA's.
    /// </summary>
    public override int LT
    {
      get
      {
        return ATL.EB(3840);
      }
    }

    public override int KT
    {
      get
      {
        return ATL.EB(3844);
      }
    }

    public override int FT
    {
      get
      {
        return ATL.EB(3848);
      }
    }

    public override int PT
    {
      get
      {
        return ATL.EB(3852);
      }
    }

    public override int OT
    {
      get
      {
        return ATL.EB(3856);
      }
    }

    public override int UT
    {
      get
      {
        return ATL.EB(3860);
      }
    }

    public override int ET(string name, int flags, int mode)
    {
      return SVA.ShmOpen(name, flags, mode);
    }

    public override int NT(string path, int mode)
    {
      return SVA.Chmod(path, mode);
    }

    public override int HT(int fd, int mode)
    {
      return SVA.Fchmod(fd, mode);
    }

    public override int ST(int fd, long length)
    {
      // On this platform off_t is 64-bit, so plain ftruncate and mmap already take 64-bit lengths
      // and offsets.
      return SVA.Ftruncate(fd, length);
    }

    public override int IT(int fd)
    {
      return SVA.Close(fd);
    }

    public override IntPtr RT(IntPtr address, UIntPtr length, int protection, int flags, int fd, long offset)
    {
      return SVA.Mmap(address, length, protection, flags, fd, offset);
    }

    public override int AT(IntPtr address, UIntPtr length)
    {
      return SVA.Munmap(address, length);
    }
  }
}
