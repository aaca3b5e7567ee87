using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

static partial class PosixNative
{
    /// <summary>
    /// These request values are given as raw numbers instead of being built by the helpers below.
    /// </summary>
    public static readonly UIntPtr
        IoctlTtyRequestLow = ToNuintFromUlong(21516ul),
        IoctlTtyRequestHigh = ToNuintFromUlong(21517ul);

        /// <summary>
        /// The type and size are part of the code, so every code that uses Marshal.SizeOf changes
        /// if the struct layout changes.
        /// </summary>
        public static readonly UIntPtr IoctlQueryInt = MakeRequestCode(72, 1, 4);
        public static readonly UIntPtr IoctlSetTermiosDrain = MakeDirectionalCode(84, 44, Marshal.SizeOf(typeof(TerminalSettings)));
        public static readonly UIntPtr IoctlSetTermiosFlush = MakeDirectionalCode(84, 45, Marshal.SizeOf(typeof(TerminalSettings)));
        public static readonly UIntPtr IoctlGetTermios = MakeRequestCode(84, 42, Marshal.SizeOf(typeof(TerminalSettings)));
        public static readonly UIntPtr IoctlSetTermios = MakeDirectionalCode(84, 43, Marshal.SizeOf(typeof(TerminalSettings)));
        public static readonly UIntPtr IoctlQueryBuffer = MakeReadCode(72, 2, Marshal.SizeOf(typeof(StatusBuffer)));

    /// <summary>
    /// Opens a file and returns a file descriptor.
    /// </summary>
    /// <param name="pathname">The path.</param>
    /// <param name="flags">The open flags.</param>
    /// <returns>Returns a file descriptor, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "open", SetLastError = true)]
    public static extern Int32 Open([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "I9fFH34seYjkHgsiyv.Ym09QaWAfW5A35CvfE")]String pathname, OpenFlags flags);

    /// <summary>
    /// Closes a file descriptor.
    /// </summary>
    /// <param name="fd">The file descriptor.</param>
    /// <returns>Returns 0, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    public static extern Int32 Close(Int32 fd);

    /// <summary>
    /// Reads data from a file descriptor.
    /// </summary>
    /// <param name="fd">The file descriptor.</param>
    /// <param name="buf">The buffer to read the data into.</param>
    /// <param name="count">The maximum amount of bytes to read.</param>
    /// <returns>Returns the amount of bytes read, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "read", SetLastError = true)]
    public static extern IntPtr Read(Int32 fd, IntPtr buf, UIntPtr count);

    /// <summary>
    /// Writes data to a file descriptor.
    /// </summary>
    /// <param name="fd">The file descriptor.</param>
    /// <param name="buf">The buffer to read the data from.</param>
    /// <param name="count">The maximum amount of bytes to write.</param>
    /// <returns>Returns the amount of bytes written, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "write", SetLastError = true)]
    public static extern IntPtr Write(Int32 fd, IntPtr buf, UIntPtr count);

    /// <summary>
    /// Waits for events on file descriptors.
    /// </summary>
    /// <param name="fds">The array of file descriptors to poll.</param>
    /// <param name="nfds">The amount of file descriptors to poll.</param>
    /// <param name="timeout">How long to poll for; -1 means forever, 0 means don't block.</param>
    /// <returns>Returns the amount of file descriptors poll found events on, or 0 for no events, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
    public static extern Int32 Poll(PollDescriptor[] fds, IntPtr nfds, Int32 timeout);

    /// <summary>
    /// Waits for events on a file descriptor.
    /// </summary>
    /// <param name="fds">The file descriptor to poll.</param>
    /// <param name="nfds">One.</param>
    /// <param name="timeout">How long to poll for; -1 means forever, 0 means don't block.</param>
    /// <returns>Returns the amount of file descriptors poll found events on, or 0 for no events, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
    public static extern Int32 Poll(ref PollDescriptor fds, IntPtr nfds, Int32 timeout);

    /// <summary>
    /// Performs an I/O control operation on a special file descriptor.
    /// </summary>
    /// <param name="d">The file descriptor.</param>
    /// <param name="request">The device-specific request.</param>
    /// <param name="value">A value to receive.</param>
    /// <returns>Returns a device-specific response which is often 0.</returns>
    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    public static extern Int32 Ioctl(Int32 d, UIntPtr request, out UInt32 value);

    /// <summary>
    /// Performs an I/O control operation on a special file descriptor.
    /// </summary>
    /// <param name="d">The file descriptor.</param>
    /// <param name="request">The device-specific request.</param>
    /// <param name="value">A value to send or receive.</param>
    /// <returns>Returns a device-specific response which is often 0.</returns>
    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    public static extern Int32 Ioctl(Int32 d, UIntPtr request, ref StatusBuffer value);

    /// <summary>
    /// Performs an I/O control operation on a special file descriptor.
    /// </summary>
    /// <param name="d">The file descriptor.</param>
    /// <param name="request">The device-specific request.</param>
    /// <param name="value">A value to send.</param>
    /// <returns>Returns a device-specific response which is often 0.</returns>
    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    public static extern Int32 Ioctl(Int32 d, UIntPtr request, IntPtr value);

        /// <summary>
        /// The struct is passed by reference, so the same overload serves both get and set
        /// requests.
        /// </summary>
        [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
        public static extern Int32 Ioctl(System.Int32 d, UIntPtr request, ref TerminalSettings value);

    /// <summary>
    /// Performs an I/O control operation on a special file descriptor.
    /// </summary>
    /// <param name="d">The file descriptor.</param>
    /// <param name="request">The device-specific request.</param>
    /// <returns>Returns a device-specific response which is often 0.</returns>
    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    public static extern Int32 Ioctl(Int32 d, UIntPtr request);

    /// <summary>
    /// Waits for output to drain on a serial device.
    /// </summary>
    /// <param name="fd">The file descriptor.</param>
    /// <returns>Returns 0 on success, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "tcdrain", SetLastError = true)]
    public static extern Int32 Drain(Int32 fd);

    /// <summary>
    /// Flushes a serial device.
    /// </summary>
    /// <param name="fd">The file descriptor.</param>
    /// <param name="queue_selector">TCIFLUSH, TCOFLUSH, or TCIOFLUSH.</param>
    /// <returns>Returns 0 on success, or a negative value on error.</returns>
    [DllImport("libc", EntryPoint = "tcflush", SetLastError = true)]
    public static extern Int32 Flush(Int32 fd, Int32 queue_selector);

    #region Helpers

    /// <summary>
    /// Calls o again only while it returns a negative value and errno is EINTR. Any other failure
    /// is returned at once, and errno stays readable by the caller. This works only when o wraps
    /// one of the imports with SetLastError = true.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Int32 RetryOnInterrupt(Func<Int32> o)
    {
        while (true)
        {
            Int32 returnValue = o();
            // errno must be read right after o returns, before any other interop call can
            // overwrite it.
            ErrorCode errno = (ErrorCode)Marshal.GetLastWin32Error();
            if (returnValue >= 0 || errno != ErrorCode.EINTR) { return returnValue; }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IntPtr RetryOnInterruptPointer(Func<IntPtr> o)
    {
        while (true)
        {
            IntPtr returnValue = o();
            ErrorCode errno = (ErrorCode)Marshal.GetLastWin32Error();
            // The result is widened to Int64 so a negative pointer-sized count compares as
            // negative on both 32-bit and 64-bit processes.
            if ((Int64)returnValue >= 0 || errno != ErrorCode.EINTR) { return returnValue; }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Boolean uname(out String sysname, out Version release)
    {
        String releaseString;
        Boolean res = uname(out sysname, out releaseString);

        // release stays null whenever the string lookup fails.
        release = null;
        if (res)
        {
            // Cut off any suffix.
            releaseString = new String(((String)TrimString(releaseString)).TakeWhile(c => '0' <= c && c <= '9' || c == '.').ToArray());
            release = new Version(releaseString);
        }
        return res;
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool uname(out string sysname, out string release)
    {
        // The first source is a type resolved by name at run time. If that type is absent, or its
        // call returns a negative value, the file-based lookup below is tried.
        Type internal_syscallType = Type.GetType((string)GetResourceString(11314));
        if (internal_syscallType != null)
        {
            object[] unameParameters = new object[1];
            int ret = (int)internal_syscallType.InvokeMember((string)GetResourceString(11456), BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, unameParameters, (CultureInfo)GetInvariantCulture());
            if (ret >= 0)
            {
                object utsname = unameParameters[0];
                Func<string, string> readField = fieldName => (string)utsname.GetType().InvokeMember(fieldName, BindingFlags.GetField, null, utsname, new object[0], (CultureInfo)GetInvariantCulture());
                sysname = readField((string)GetResourceString(11470));
                release = readField((string)GetResourceString(11488));
                return true;
            }
        }

        // Any exception while checking or reading the files is swallowed, and the method returns
        // false with both outputs null.
        try
        {
            if (FileExists(GetResourceString(11506)) && FileExists(GetResourceString(11556)))
            {
                // Only trailing newlines are removed here. Other whitespace is kept until the
                // Version overload trims the release string.
                sysname = (string)TrimEndChars(ReadAllText(GetResourceString(11506)), new char[] { '\n' });
                release = (string)TrimEndChars(ReadAllText(GetResourceString(11556)), new char[] { '\n' });
                // An empty file counts as failure, so both values must be non-empty to return
                // true.
                if (sysname != "" && release != "")
                {
                    return true;
                }
            }
        }
        catch
        {
        }
        // Fall through.

        sysname = null; release = null; return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Boolean TryParseHex(Object o, out Int32 s)
    {
        // HexNumber does not accept a "0x" prefix, so "1A2B" parses but "0x1A2B" does not. The
        // invariant culture keeps the result the same on every locale.
        return Int32.TryParse((String)o, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out s);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Boolean TryParseVersion(Object o, out Int32 major, out Int32 minor)
    {
        // Both outputs are zero whenever the method returns false, including for null input. If
        // the first part parses and the second does not, major may keep the parsed value.
        major = 0; minor = 0;
        var passed = false;
        if (o == null)
        {
            return passed;
        }
        // Splitting into at most two parts means "3.10.1" yields "3" and "10.1". The second part
        // then fails to parse, so the whole call returns false. Only an input with exactly one dot
        // can pass.
        var versionParts = (String[])((String)o).Split(new Char[] { '.' }, 2);
        if (versionParts.Length == 2)
        {
            passed = Int32.TryParse((String)versionParts[0], out major) ? Int32.TryParse((String)versionParts[1], out minor) : false;
        }
        return passed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UIntPtr BuildIoctlCode(Int32 direction, Int32 t, Int32 nr, Int32 size)
    {
        // Packs a Linux ioctl request code: direction in bits 30-31, size in bits 16-29, type in
        // bits 8-15 and number in bits 0-7. For example, direction 2, type 72, number 1 and size 4
        // give 0x80000000 | 0x40000 | 0x4800 | 1 = 0x80044801. A size above 0x3FFF spills into the
        // direction bits, and the unchecked cast keeps a set top bit from throwing.
        uint request = unchecked((UInt32)(direction << 30 | t << 8 | nr | size << 16));
        return ToNuint(request);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UIntPtr MakeWriteCode(Int32 t, Int32 code, Int32 size) // _IOW
    {
        return ForwardIoctlCode(1, t, code, size);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UIntPtr MakeReadCode(Int32 t, Int32 code, Int32 size) // _IOR
    {
        return ForwardIoctlCode(2, t, code, size);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UIntPtr MakeReadWriteCode(Int32 t, Int32 code, Int32 size) // _IOWR
    {
        return ForwardIoctlCode(3, t, code, size);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UIntPtr MakeTypeSixCode(Int32 size)
    {
        return ForwardTypedCode(72, 6, size);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UIntPtr MakeTypeSevenCode(Int32 size)
    {
        return ForwardTypedCode(72, 7, size);
    }

    /// <summary>
    /// Changes only the struct in memory. The caller must pass it to SetTerminalSettings for the
    /// change to take effect.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ApplyRawMode(ref TerminalSettings termios)
    {
        // cfmakeraw
        termios.InputFlags    &= ~(UInt32)0x5EB;
        termios.LocalFlags    &= ~(UInt32)0x1;
        termios.OutputFlags   &= ~(UInt32)0x804B;
        termios.ControlFlags  &= ~(UInt32)0x130;
        // Bit 0x100 was cleared just above and stays clear, while 0x30 is always set.
        termios.ControlFlags  |= 0x30;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Int32 SetSpeeds(ref TerminalSettings termios, UInt32 speed)
    {
        // Clears the bits in mask 0x100F and then sets 0x1000, so the speed is taken from the two
        // speed fields below, not from the control flags. The speed value is stored as given, and
        // the method always returns 0.
        termios.ControlFlags &= ~(UInt32)0x100F;
        termios.ControlFlags |= 0x1000;
        termios.InputSpeed = speed;
        termios.OutputSpeed = speed;

        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Int32 GetTerminalSettings(Int32 fd, out TerminalSettings termios)
    {
        // The struct is zeroed before the call, so the caller gets zeros in any field the ioctl
        // does not fill, including on failure.
        termios = new TerminalSettings { }; return Ioctl(fd, IoctlGetTermios, ref termios);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Int32 SetTerminalSettings(Int32 fd, Int32 optional_actions, ref TerminalSettings termios)
    {
        // Only optional_actions 0 is supported. The check runs only in debug builds, and the set
        // request is always the one used, whatever value is passed.
        AssertTrue(optional_actions == 0); return Ioctl(fd, IoctlSetTermios, ref termios);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object TrimString(object o) => ((string)o).Trim();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetResourceString(int o)
    {
        return vnDUKy0VmArChD8g74S.fXKcPT08pL3ljLAqvvT.nsqeMT4xJ7(o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static Type GetTypeByName(object o)
    {
        return Type.GetType((string)o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool AreTypesDifferent(Type o, Type s)
    {
        return o != s;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetInvariantCulture()
    {
        return System.Globalization.CultureInfo.InvariantCulture;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool FileExists(object o)
    {
        return System.IO.File.Exists((string)o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ReadAllText(object o)
    {
        return System.IO.File.ReadAllText((string)o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object TrimEndChars(object o, object s) => ((string)o).TrimEnd((char[])s);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool IsNotEqualString(object o, object s)
    {
        return (string)o != (string)s;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object SplitString(object o, object s, int x) => ((string)o).Split((char[])s, x);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static UIntPtr ToNuint(uint o)
    {
        return (UIntPtr)o;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static UIntPtr ForwardIoctlCode(int o, int s, int x, int y)
    {
        return BuildIoctlCode(o, s, x, y);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static UIntPtr ForwardTypedCode(int o, int s, int x)
    {
        return MakeReadWriteCode(o, s, x);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AssertTrue(bool o)
    {
        System.Diagnostics.Debug.Assert(o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static UIntPtr MakeRequestCode(int o, int s, int x)
    {
        return MakeReadCode(o, s, x);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static Type GetTypeFromHandle(RuntimeTypeHandle o)
    {
        return Type.GetTypeFromHandle(o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int GetMarshalSize(Type o)
    {
        return Marshal.SizeOf(o);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static UIntPtr ToNuintFromUlong(ulong o)
    {
        return (UIntPtr)o;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static UIntPtr MakeDirectionalCode(int o, int s, int x)
    {
        return MakeWriteCode(o, s, x);
    }

    #endregion

    /// <summary>
    /// The field order and sizes must match the native struct exactly. Its marshalled size is
    /// encoded into the termios request codes, and the ioctl writes into it directly.
    /// </summary>
    public unsafe struct TerminalSettings
    {
        public uint InputFlags;
        public uint LocalFlags;
        public uint ControlFlags;
        public uint OutputFlags;
        public byte LineDiscipline;
        public fixed byte ControlChars[19];
        public uint InputSpeed;
        public uint OutputSpeed;
    }

    /// <summary>
    /// POSIX errnos.
    /// </summary>
    public enum ErrorCode : int
    {
        OK = 0,
        EPERM = 1,
        EINTR = 4,
        EIO = 5,
        ENXIO = 6,
        EBADF = 9,
        EAGAIN = 11,
        EACCES = 13,
        EBUSY = 16,
        ENODEV = 19,
        EINVAL = 22,
    }

    /// <summary>
    /// The 4096-byte payload is fixed. Its marshalled size is part of IoctlQueryBuffer, so resizing
    /// it changes the request code.
    /// </summary>
    public struct StatusBuffer
    {
        public uint Status;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public Byte[] Payload;
    }

    /// <summary>
    /// Represents an input file descriptor for the poll method.
    /// </summary>
    public struct PollDescriptor
    {
        /// <summary>The file descriptor.</summary>
        public int FileDescriptor;
        /// <summary>The events to poll for.</summary>
        public PollEvents RequestedEvents;
        /// <summary>The events that occurred.</summary>
        public PollEvents ReturnedEvents;
    }
}
