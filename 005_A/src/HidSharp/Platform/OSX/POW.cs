/*
 * Describes one device by a filesystem path. WS lists candidate paths in a directory, filtered by
 * HS. ZS looks the path up through the CLW helper and reads three strings and two numbers into the
 * new object. AF, FF and MF return those strings or throw when a string is missing. PA opens the
 * device as an FAO stream.
 */
using System;
using System.IO;
using System.Linq;

namespace HidSharp.Platform.OSX
{
    sealed class POW : KWW
    {
        string BI;
        string GI;
        string XI;
        string DI;
        int ZI;
        int JI;

        static Func<string, bool> KI;

        public POW()
        {
        }

        protected override SOW PA(VHW b)
        {
            return (SOW)(new FAO(this));
        }

        /// <summary>
        /// Lists the directory, keeping only names that pass HS. The filter delegate is created on
        /// first use and cached in KI.
        /// </summary>
        static internal object[] WS()
        {
            try
            {
                string[] d = Directory.GetFiles(YAO.AI(3854));
                if (KI == null)
                {
                    KI = HS;
                }
                return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<object>(System.Linq.Enumerable.Where(d, KI)));
            }
            catch
            {
                // Any failure while listing gives a freshly allocated array instead of an
                // exception.
                return new object[PAO.FI(1032)];
            }
        }

        /// <summary>
        /// Strips the directory prefix and looks the rest of the name up under h. A path outside
        /// that directory gives IntPtr.Zero.
        /// </summary>
        static internal IntPtr NS(IntPtr b, string c)
        {
            if (c.StartsWith(YAO.AI(3854)))
            {
                string d = c.Substring(YAO.AI(3854).Length);
                IntPtr e = CLW.get_CA().KI(b, YAO.AI(1103), d);
                return e;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Every property lookup is optional, so a device is still returned with null strings and
        /// the default numbers if any step fails.
        /// </summary>
        static internal POW ZS(string b)
        {
            string c = null;
            string d = null;
            string e = null;
            int f = PAO.FI(1036);
            int g = PAO.FI(1040);
            IntPtr h = CLW.get_CA().SI();
            if (IntPtr.Zero != h)
            {
                try
                {
                    IntPtr i = NS(h, b);
                    if (i != IntPtr.Zero)
                    {
                        try
                        {
                            // Properties are read only when the RA check on the entry passes.
                            if (CLW.get_CA().RA(i) > PAO.FI(1044))
                            {
                                IntPtr j = CLW.get_CA().ZA(i, YAO.AI(922), YAO.AI(929));
                                if (IntPtr.Zero != j)
                                {
                                    c = CLW.get_CA().JA(j, YAO.AI(950));
                                    d = CLW.get_CA().JA(j, YAO.AI(975));
                                    e = CLW.get_CA().JA(j, YAO.AI(990));
                                    string k = CLW.get_CA().JA(j, YAO.AI(1003));
                                    string l = CLW.get_CA().JA(j, YAO.AI(1020));
                                    int m;
                                    // Both numbers are assigned only if both parse, so the object
                                    // never mixes one parsed value with one default.
                                    if (VNW.HF(k, out m))
                                    {
                                        int n;
                                        if (VNW.HF(l, out n))
                                        {
                                            f = m;
                                            g = n;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Handles are released in reverse order of acquisition, each in its
                            // own finally block, so an exception during the reads does not leak
                            // them.
                            CLW.get_CA().UA(i);
                        }
                    }
                }
                finally
                {
                    CLW.get_CA().GI(h);
                }
            }
            POW o = new POW();
            o.BI = b;
            o.GI = c;
            o.XI = d;
            o.DI = e;
            o.ZI = f;
            o.JI = g;
            return o;
        }

        public override string KA()
        {
            return BI;
        }

        /// <summary>
        /// Accepts every Guid that the base accepts, plus the one returned by QLW.get_ZI.
        /// </summary>
        public override bool GF(Guid b)
        {
            if (!base.GF(b))
            {
                return (b == QLW.get_ZI());
            }
            return PAO.FI(1048) != 0;
        }

        /// <summary>
        /// Throws instead of returning null when ZS could not read this string.
        /// </summary>
        public override string AF(SAO b)
        {
            if (GI == null)
            {
                throw XLW.II((HWW)this, YAO.AI(1110));
            }
            return GI;
        }

        public override string FF(SAO b)
        {
            if (XI == null)
            {
                throw XLW.II((HWW)this, YAO.AI(1153));
            }
            return XI;
        }

        public override string MF(SAO b)
        {
            if (DI == null)
            {
                throw XLW.II((HWW)this, YAO.AI(1186));
            }
            return DI;
        }

        public override string EA
        {
            get
            {
                return BI;
            }
        }

        public override int OF
        {
            get
            {
                return ZI;
            }
        }

        public override int CF
        {
            get
            {
                return JI;
            }
        }

        /// <summary>
        /// Accepts a name that starts with either of two prefixes.
        /// </summary>
        static bool HS(string b)
        {
            if (!b.StartsWith(YAO.AI(3865)))
            {
                return b.StartsWith(YAO.AI(3888));
            }
            return PAO.FI(1052) != 0;
        }
    }
}
