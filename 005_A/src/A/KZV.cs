/*
 * Packs a Version's Major and Minor into one int and back again, splitting each number by division
 * and remainder into fields at constant shifts.
 */
using System;

namespace A
{
    internal static class KZV
    {
        public static int GF(Version version)
        {
            WHV check = LHV.DF<Version>(WHV.get_GF(), version);
            // Each of Major and Minor becomes a quotient field and a remainder field, and the four
            // fields are ORed into one int.
            return version.Major / YUV.DF(4404) << YUV.DF(4408) | version.Major % YUV.DF(4412) << YUV.DF(4416) | version.Minor / YUV.DF(4420) << YUV.DF(4424) | version.Minor % YUV.DF(4428);
        }
        public static Version FF(int value)
        {
            // A range check on value runs before decoding. Each field is then masked out, and each
            // number is rebuilt as quotient × factor + remainder.
            WHV state = WHV.get_GF(); bool inRange = value >= YUV.DF(4432) ? (value > YUV.DF(4436) ? 1 : 0) == YUV.DF(4440) : YUV.DF(4444) != 0; WHV check = LHV.GF(state, inRange);
            return new Version((value >> YUV.DF(4448) & YUV.DF(4452)) * YUV.DF(4456) + (value >> YUV.DF(4460) & YUV.DF(4464)), (value >> YUV.DF(4468) & YUV.DF(4472)) * YUV.DF(4476) + (value & YUV.DF(4480)));
        }
    }
}
