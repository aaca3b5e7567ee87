/*
 * Loads a two-level list of descriptors once and hands out copies. MI locks SI and, while the
 * cache AI is empty, asks FI.VS to run JI. JI reads the top-level entries and the nested entries
 * of each through EUO, then fills AI. MI throws if the load fails and returns a clone, so callers
 * cannot alter the cache.
 */
using System;
using System.Collections.Generic;

namespace HidSharp.Platform.OSX
{
    sealed class ZOW : TOW
    {
        internal EUO.WEW II;

        /// <summary>
        /// Cache filled by JI, and left null until a load completes.
        /// </summary>
        VYW[] AI;

        XNW FI;

        object SI;

        public ZOW(XNW b, EUO.WEW c)
        {
            FI = b;
            II = c;
            SI = new object();
        }

        public override LYW[] MI()
        {
            Func<IntPtr, bool> b = null;
            object c;
            System.Threading.Monitor.Enter(c = SI);
            try
            {
                if (AI == null)
                {
                    XNW e = FI;
                    if (b == null)
                    {
                        b = JI;
                    }
                    if (!e.VS(b))
                    {
                        throw XLW.II((HWW)FI, YAO.AI(3066));
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(c);
            }
            // Cloning copies only the array, so the VYW elements are shared with the cache.
            return (LYW[])AI.Clone();
        }

        public override GNW DI
        {
            get
            {
                return FI;
            }
        }

        public override VLW TI
        {
            get
            {
                return II.II.SI();
            }
        }

        /// <summary>
        /// Assigns AI only after every entry and every nested array has been read. An early return
        /// on a null result leaves AI null, so a later MI call attempts the load again.
        /// </summary>
        bool JI(IntPtr b)
        {
            EUO.OEW[] c = EUO.RD(b, ref II);
            if (c == null)
            {
                return PAO.FI(696) != 0;
            }
            List<VYW> d = new List<VYW>();
            EUO.OEW[] array = c;
            for (int m = PAO.FI(700); m < array.Length; m += PAO.FI(716))
            {
                EUO.OEW e = array[m];
                VYW f = new VYW(e);
                d.Add(f);
                // The nested lookup gets the new VYW's II by reference, so EUO.CD can update it in
                // place.
                EUO.YEW[] g = EUO.CD(b, ref f.II);
                if (g == null)
                {
                    return PAO.FI(704) != 0;
                }
                List<LHW> h = new List<LHW>();
                EUO.YEW[] array2 = g;
                for (int o = PAO.FI(708); o < array2.Length; o += PAO.FI(712))
                {
                    EUO.YEW i = array2[o];
                    LHW j = new LHW(i);
                    h.Add(j);
                }
                f.AI = h.ToArray();
            }
            AI = d.ToArray();
            return PAO.FI(720) != 0;
        }
    }
}
