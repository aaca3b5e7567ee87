/*
 * Holds a set of LYW items supplied by MI and finds one by its VLW key. XI does the search, and ZI
 * and GI wrap it as a nullable result and as a yes or no answer.
 */
namespace HidSharp.Platform.OSX
{
    public abstract class TOW
    {
        abstract public LYW[] MI();

        abstract public GNW DI
        {
            get;
        }

        abstract public VLW TI
        {
            get;
        }

        public override string ToString()
        {
            return TI.ToString();
        }

        public LYW ZI(VLW b)
        {
            LYW c;
            if (!XI(b, out c))
            {
                return null;
            }
            return c;
        }

        public virtual bool GI(VLW b)
        {
            LYW c;
            return XI(b, out c);
        }

        /// <summary>
        /// Linear scan in array order, so the first item whose key compares equal through VLW.TI
        /// wins. MI is called on every search.
        /// </summary>
        public virtual bool XI(VLW b, out LYW c)
        {
            LYW[] d = MI();
            for (int e = PAO.FI(680); e < d.Length; e += PAO.FI(688))
            {
                LYW f = d[e];
                if (VLW.TI(f.get_GI(), b))
                {
                    c = f;
                    return PAO.FI(684) != 0;
                }
            }
            c =null;
            return PAO.FI(692) != 0;
        }
    }
}
