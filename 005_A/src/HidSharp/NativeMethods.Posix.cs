/*
 * Declares Linux libc entry points and the constants and structures needed to open, read, write
 * and poll device files. It also covers querying hidraw report descriptors and feature reports,
 * and configuring serial ports through termios2. The ioctl request codes are built by helpers that
 * pack direction, type, number and argument size into one word, so feature request codes are
 * computed per buffer length. Retry reruns a libc call while it fails with EINTR, reading errno
 * captured through SetLastError. Kernel information is read by reflection through Mono.Posix, and
 * the termios helpers edit a termios2 in memory before tcsetattr applies it.
 */
namespace HidSharp
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;

    internal static partial class NativeMethods
    {
        /// <summary>
        /// These c_iflag bits are cleared by cfmakeraw to stop break, parity, stripping, CR/NL
        /// translation and XON/XOFF handling on input.
        /// </summary>
        public const uint IGNBRK = 0x1;
        public const uint BRKINT = 0x2;
        public const uint PARMRK = 0x8;
        public const uint ISTRIP = 0x20;
        public const uint INLCR = 0x40;
        public const uint IGNCR = 0x80;
        public const uint ICRNL = 0x100;
        public const uint IXON = 0x400;

        /// <summary>
        /// This c_oflag bit enables output post-processing and is cleared for raw mode.
        /// </summary>
        public const uint OPOST = 0x1;

        /// <summary>
        /// These c_lflag bits control signals, canonical line mode, echo and extended input
        /// processing. All of them are cleared for raw mode.
        /// </summary>
        public const uint ISIG = 0x1;
        public const uint ICANON = 0x2;
        public const uint ECHO = 0x8;
        public const uint ECHONL = 0x40;
        public const uint IEXTEN = 0x8000;

        /// <summary>
        /// CSIZE and CS8 share the value 0x30, so clearing CSIZE and then setting CS8 selects 8-bit
        /// characters.
        /// </summary>
        public const uint CSIZE = 0x30;
        public const uint CS8 = 0x30;
        public const uint CSTOPB = 0x40;
        public const uint CREAD = 0x80;
        public const uint PARENB = 0x100;
        public const uint PARODD = 0x200;
        public const uint CLOCAL = 0x800;
        /// <summary>
        /// CBAUD covers the fixed baud-rate code. Setting BOTHER in its place makes the kernel use
        /// c_ispeed and c_ospeed.
        /// </summary>
        public const uint CBAUD = 0x100F;
        public const uint BOTHER = 0x1000;

        #region libc
        /// <summary>
        /// SetLastError lets Retry and callers read errno through Marshal.GetLastWin32Error after
        /// each call.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int open(string pathname, OpenFlags flags);

        [DllImport("libc", SetLastError = true)]
        public static extern int close(int fd);

        /// <summary>
        /// read and write return ssize_t, hence IntPtr. A negative result means failure.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern IntPtr read(int fd, IntPtr buf, UIntPtr count);

        [DllImport("libc", SetLastError = true)]
        public static extern IntPtr write(int fd, IntPtr buf, UIntPtr count);

        [DllImport("libc", SetLastError = true)]
        public static extern int poll(pollfd[] fds, IntPtr nfds, int timeout);

        /// <summary>
        /// This form passes a single pollfd by reference, so no array is needed.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int poll(ref pollfd fds, IntPtr nfds, int timeout);
        #endregion

        /// <summary>
        /// The ioctl overloads differ only in how the third argument is marshalled: an out uint, a
        /// descriptor struct, a raw pointer, a termios2, or none.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, UIntPtr request, out uint data);

        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, UIntPtr request, ref hidraw_report_descriptor data);

        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, UIntPtr request, IntPtr data);

        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, UIntPtr request, ref termios2 data);

        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int fd, UIntPtr request);

        [DllImport("libc", SetLastError = true)]
        public static extern int tcdrain(int fd);

        [DllImport("libc", SetLastError = true)]
        public static extern int tcflush(int fd, int queue_selector);

        /// <summary>
        /// With 'H' as 0x48, read direction 2 &lt;&lt; 30 gives 0x80000000, size 4 &lt;&lt; 16
        /// gives 0x40000, type gives 0x4800 and number gives 1. So HIDIOCGRDESCSIZE is 0x80044801.
        /// </summary>
        public static readonly UIntPtr HIDIOCGRDESCSIZE = _IOR('H', 0x01, 4);
        public static readonly UIntPtr HIDIOCGRDESC = _IOR('H', 0x02, Marshal.SizeOf(typeof(hidraw_report_descriptor)));
        /// <summary>
        /// The break-control codes are fixed values rather than built with _IOC.
        /// </summary>
        public static readonly UIntPtr TIOCSBRK = new UIntPtr(0x5427u);
        public static readonly UIntPtr TIOCCBRK = new UIntPtr(0x5428u);
        public static readonly UIntPtr TCGETS2 = _IOR('T', 0x2A, Marshal.SizeOf(typeof(termios2)));
        public static readonly UIntPtr TCSETS2 = _IOW('T', 0x2B, Marshal.SizeOf(typeof(termios2)));
        public static readonly UIntPtr TCSETSW2 = _IOW('T', 0x2C, Marshal.SizeOf(typeof(termios2)));
        public static readonly UIntPtr TCSETSF2 = _IOW('T', 0x2D, Marshal.SizeOf(typeof(termios2)));

        /// <summary>
        /// Calls func again only when it returned a negative result and errno is EINTR. Any success
        /// or other error goes back to the caller.
        /// </summary>
        public static int Retry(Func<int> func)
        {
            while (true)
            {
                var ret = func();
                // errno is read immediately after the call, before anything else can overwrite it.
                var err = (CErr)Marshal.GetLastWin32Error();

                if (ret >= 0 || err != CErr.EINTR)
                    return ret;
            }
        }

        public static IntPtr Retry(Func<IntPtr> func)
        {
            while (true)
            {
                var ret = func();
                var err = (CErr)Marshal.GetLastWin32Error();

                if (ret.ToInt64() >= 0 || err != CErr.EINTR)
                    return ret;
            }
        }

        public static bool TryParseVersion(out string kernel, out Version semver, out string description)
        {
            semver = null;

            string release;
            if (!TryGetKernelInfo(out kernel, out release, out description))
                return false;

            // Only the leading run of digits and dots is kept, so text after the numeric part is
            // dropped. Version.Parse throws if what remains is not a valid version, such as a lone
            // number or an empty string.
            var part = ParsingTools.TrimNonNumeric(release);

            Func<char, bool> func = c => (c >= '0' && c <= '9') || c == '.';
            part = new string(part.TakeWhile(func).ToArray());

            semver = Version.Parse(part);
            return true;
        }

        public static bool TryGetKernelInfo(out string sysname, out string release, out string version)
        {
            sysname = null;
            release = null;
            version = null;

            // Late binding lets the code load without Mono.Posix. A missing assembly or a negative
            // uname result returns false with all outputs null.
            var ty = Type.GetType("Mono.Unix.Native.Stdlib, Mono.Posix");
            if (ty == null)
                return false;

            var arg = new object[1];
            var ret = (int)ty.InvokeMember("uname", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, arg, CultureInfo.InvariantCulture);
            if (ret < 0)
                return false;

            // Reflection writes the out argument back into arg, so arg[0] now holds the utsname
            // structure whose fields are read by name.
            var utsname = arg[0];
            Func<string, string> getField = name => (string)utsname.GetType().InvokeMember(name, BindingFlags.GetField | BindingFlags.Public | BindingFlags.Instance, null, utsname, new object[0], CultureInfo.InvariantCulture);
            sysname = getField("sysname");
            release = getField("release");
            version = getField("version");
            return true;
        }

        public static bool TryParseInt(string value, out int result)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// "8:3" gives 8 and 3. Splitting into at most two parts makes "1:2:3" fail, because "2:3"
        /// is not an integer. Null or a missing colon returns false.
        /// </summary>
        public static bool TryParseMajorMinor(string value, out int major, out int minor)
        {
            major = 0;
            minor = 0;
            if (value == null)
                return false;

            var parts = value.Split(new[] { ':' }, 2);
            if (parts.Length != 2)
                return false;

            return TryParseInt(parts[0], out major) && TryParseInt(parts[1], out minor);
        }

        public static UIntPtr _IOC(int dir, int type, int nr, int size)
        {
            // The bit layout places direction in bits 30-31, size in bits 16-29, type in bits 8-15
            // and number in bits 0-7.
            var request = (uint)((dir << 30) | (type << 8) | nr | (size << 16));
            return new UIntPtr(request);
        }

        public static UIntPtr _IOW(int type, int nr, int size)
        {
            return _IOC(1, type, nr, size);
        }

        public static UIntPtr _IOR(int type, int nr, int size)
        {
            return _IOC(2, type, nr, size);
        }

        public static UIntPtr _IOWR(int type, int nr, int size)
        {
            return _IOC(3, type, nr, size);
        }

        /// <summary>
        /// The buffer length is part of the request, so each length needs its own code. Length 65
        /// gives 0xC0000000 | 0x410000 | 0x4800 | 0x06 = 0xC0414806.
        /// </summary>
        public static UIntPtr HIDIOCSFEATURE(int length)
        {
            return _IOWR('H', 0x06, length);
        }

        public static UIntPtr HIDIOCGFEATURE(int length)
        {
            return _IOWR('H', 0x07, length);
        }

        /// <summary>
        /// Works on the in-memory struct only; the caller must pass it to tcsetattr for it to take
        /// effect.
        /// </summary>
        public static void cfmakeraw(ref termios2 termios)
        {
            termios.c_iflag &= ~(IGNBRK | BRKINT | PARMRK | ISTRIP | INLCR | IGNCR | ICRNL | IXON);
            termios.c_oflag &= ~OPOST;
            termios.c_lflag &= ~(ECHO | ECHONL | ICANON | ISIG | IEXTEN);
            termios.c_cflag &= ~(CSIZE | PARENB);
            termios.c_cflag |= CS8;
        }

        /// <summary>
        /// Always returns 0. The speed applies only once the struct is written back with tcsetattr.
        /// </summary>
        public static int cfsetspeed(ref termios2 termios, uint speed)
        {
            termios.c_cflag &= ~CBAUD;
            termios.c_cflag |= BOTHER;
            termios.c_ispeed = speed;
            termios.c_ospeed = speed;
            return 0;
        }

        public static int tcgetattr(int fd, out termios2 termios)
        {
            termios = default(termios2);
            return ioctl(fd, TCGETS2, ref termios);
        }

        /// <summary>
        /// optionalActions is not consulted; the request is always TCSETS2.
        /// </summary>
        public static int tcsetattr(int fd, int optionalActions, ref termios2 termios)
        {
            return ioctl(fd, TCSETS2, ref termios);
        }

        /// <summary>
        /// Declared as short to match the events and revents fields of pollfd.
        /// </summary>
        [Flags]
        public enum pollev : short
        {
            IN = 1,
            PRI = 2,
            OUT = 4,
            ERR = 8,
            HUP = 16,
            NVAL = 32,
        }

        /// <summary>
        /// Linux errno numbers for the errors this code compares against.
        /// </summary>
        public enum CErr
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
        /// Field order and sizes follow the C pollfd layout: an int followed by two shorts.
        /// </summary>
        public struct pollfd
        {
            public int fd;
            public pollev events;
            public pollev revents;
        }

        /// <summary>
        /// Linux open flag values. The access modes 0, 1 and 2 are alternatives, not bits to
        /// combine.
        /// </summary>
        [Flags]
        public enum OpenFlags
        {
            O_RDONLY = 0,
            O_WRONLY = 1,
            O_RDWR = 2,
            O_CREAT = 64,
            O_EXCL = 128,
            O_NOCTTY = 256,
            O_TRUNC = 512,
            O_APPEND = 1024,
            O_NONBLOCK = 2048,
        }

        /// <summary>
        /// Mirrors the kernel termios2 layout. The fixed c_cc buffer is why the struct is unsafe,
        /// and its marshalled size feeds the TCGETS2 and TCSETS* request codes.
        /// </summary>
        public unsafe struct termios2
        {
            public uint c_iflag;
            public uint c_oflag;
            public uint c_cflag;
            public uint c_lflag;
            public byte c_line;
            public fixed byte c_cc[19];
            public uint c_ispeed;
            public uint c_ospeed;
        }

        /// <summary>
        /// Marshalled as a size plus an inline 4096-byte array, and that marshalled size is encoded
        /// in HIDIOCGRDESC.
        /// </summary>
        public struct hidraw_report_descriptor
        {
            public uint size;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
            public byte[] value;
        }
    }
}
