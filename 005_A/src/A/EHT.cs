/*
 * Subclass of CHT. Its static constructor loads a native library, reads a 32-bit value from one of
 * its symbols and computes a tick scale from a timebase structure. YY converts the counter from
 * ahg with that scale. The constant properties return values from the CUT table. The remaining
 * overrides pass their arguments unchanged to the partial class's BY and GY overloads.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
    sealed partial class EHT : CHT
    {
        static uint nativeValue;
        static double tickScale;

        /// <summary>
        /// Runs once before first use. A missing library or symbol throws
        /// InvalidOperationException, and a type whose static constructor fails cannot be used
        /// afterwards.
        /// </summary>
        static EHT()
        {
            IntPtr library = BY(PUT.YY(8239), CUT.YY(4024));
            if (library == IntPtr.Zero)
                throw new InvalidOperationException(PUT.YY(8288));
            IntPtr symbol = BY(library, PUT.YY(8339));
            if (symbol == IntPtr.Zero)
                throw new InvalidOperationException(PUT.YY(8370));
            // Only the 32 bits at the symbol's address are kept, and the static BY returns this
            // copy.
            nativeValue = (uint)Marshal.ReadInt32(symbol);
            BY(library);
            SHT timebase;
            BY(out timebase);
            // The scale is the timebase's YY divided by its PY, then by a CUT constant. For
            // example, with YY 125, PY 3 and a divisor of 1000, each raw tick scales by about
            // 0.0417.
            tickScale = (double)timebase.YY / (double)timebase.PY / CUT.ael(4028);
        }

        public EHT()
        {
        }

        public static uint BY()
        {
            return nativeValue;
        }

        public override int YY()
        {
            // The scaled count is rounded, then narrowed through ulong and uint, so in an
            // unchecked context a large value wraps rather than throws. For example, 3000000000
            // becomes -1294967296.
            int time = (int)(uint)(ulong)Math.Round((ulong)ahg() * tickScale);
            return time;
        }

        public override int RY
        {
            get { return CUT.YY(4000); }
        }

        public override int EY
        {
            get { return CUT.YY(4004); }
        }

        public override int FY
        {
            get { return CUT.YY(4008); }
        }

        public override int SY
        {
            get { return CUT.YY(4012); }
        }

        public override int VY
        {
            get { return CUT.YY(4016); }
        }

        public override int HY
        {
            get { return CUT.YY(4020); }
        }

        public override int PY(string name, int flags, int mode)
        {
            return BY(name, flags, mode);
        }

        public override int CY(string name, int flags)
        {
            return GY(name, flags);
        }

        public override int TY(int handle, int value)
        {
            return BY(handle, value);
        }

        public override int KY(int handle, long value)
        {
            return GY(handle, value);
        }

        public override int MY(int handle)
        {
            return GY(handle);
        }

        public override IntPtr WY(IntPtr address, UIntPtr length, int protection, int flags, int handle, long offset)
        {
            return BY(address, length, protection, flags, handle, offset);
        }

        public override int ZY(IntPtr address, UIntPtr length)
        {
            return BY(address, length);
        }
    }
}
