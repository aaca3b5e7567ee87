/*
 * Holds one integer value tied to an element and to an index within that element. Its queries pass
 * the value to TGA, or read the element's RT, AT and LT lists at that index. Each query first
 * checks OB, which compares whether the element is null with an ATL constant.
 */
using System.Collections.Generic;
using System.Linq;

namespace A
{
    public struct DGA
    {
        int _value;
        VQL _element;
        int _index;

        public int MB()
        {
            return _value;
        }

        public void NB(int value)
        {
            _value = value;
        }

        /// <summary>
        /// Equivalent to SB with two fixed ATL bounds.
        /// </summary>
        public double HB()
        {
            return SB(ATL.HB(2036), ATL.HB(2044));
        }

        public double SB(double min, double max)
        {
            return TGA.HB(RB, MB(), min, max);
        }

        public double IB()
        {
            return TGA.NB(RB, MB());
        }

        public VQL RB
        {
            get { return _element; }
            set { _element = value; }
        }

        public int AB
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool LB
        {
            get
            {
                // Returns false when OB fails or the element's LE is false, and only otherwise
                // asks TGA about the current value.
                if (OB) 
                {
                    if (RB.LE)
                    {
                        return TGA.IB(RB, MB());
                    }
                    else
                    {
                        return false;
                    }
                }
                else 
                {
                    return false;
                }
            }
        }

        public bool OB
        {
            get { return (RB == null ? 1 : 0) == ATL.EB(2060); }
        }

        public BBL KB
        {
            get { return OB ? RB.BM : null; }
        }

        public IEnumerable<uint> FB
        {
            // When OB fails, RB is never read and an empty sequence is returned instead; UB and CB
            // behave the same way.
            get { return OB ? RB.RT.HB(AB) : Enumerable.Empty<uint>(); }
        }

        public IEnumerable<uint> UB
        {
            get { return OB ? RB.AT.HB(AB) : Enumerable.Empty<uint>(); }
        }

        public IEnumerable<uint> CB
        {
            get { return OB ? RB.LT.HB(AB) : Enumerable.Empty<uint>(); }
        }
    }
}
