/*
 * XHV implementation that forwards each member to the shared RTV.GF object: filtered enumeration,
 * the ZF call, the name string and the two flags.
 */
using System.Collections.Generic;

namespace A
{
    internal sealed class MZV : XHV
    {
        public MZV()
        {
        }
        public override IEnumerable<AJV> HF(LZV filter)
        {
            return RTV.GF.ZD(filter);
        }
        public override IEnumerable<AJV> AF()
        {
            // Unfiltered enumeration is HF called with a constant LZV value.
            return HF((LZV)YUV.DF(4484));
        }
        public override void ZF(int first, int second, HUV handler)
        {
            RTV.GF.ND(first, second, handler);
        }
        public override string ToString()
        {
            return RTV.GF.CD;
        }
        public override bool RF
        {
            get { return RTV.GF.JD; }
        }
        public override bool OF
        {
            get { return RTV.GF.TD; }
        }
    }
}
