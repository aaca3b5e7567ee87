/*
 * Pairs a logical value with the PGI data item it belongs to and its Offset within that item. It
 * derives physical values, usage availability and the usage, string and designator ranges from
 * that pair.
 */
using System.Collections.Generic;
using System.Linq;
namespace A
{
    /// <summary>
    /// As a struct it is copied on each read from an array or property, so calling SetLogicalValue
    /// on such a copy leaves the stored element unchanged.
    /// </summary>
    public struct FSH
    {
        public int GetLogicalValue()
        {
            return _logicalValue;
        }

        public void SetLogicalValue(int value)
        {
            _logicalValue = value;
        }

        public double GetPhysicalValue()
        {
            // This overload uses a fixed user range taken from TXI.VE. The overload below scales
            // through TKH with any range the caller passes.
            return GetPhysicalValue(TXI.VE(2212), TXI.VE(2220));
        }

        public double GetPhysicalValue(double userMin, double userMax)
        {
            return TKH.VE(Collection, GetLogicalValue(), userMin, userMax);
        }

        public double GetRawPhysicalValue()
        {
            return TKH.LE(Collection, GetLogicalValue());
        }
        public PGI Collection { get { return _Collection; } set { _Collection = value; } }
        public int Offset { get { return _Offset; } set { _Offset = value; } }

        public bool UsageAvailable
        {
            get
            {
                // When Collection.FM is set, availability depends on the current logical value
                // through TKH.FE. Otherwise a fixed result applies.
                if (IsValid)
                {
                    if (Collection.FM)
                    {
                        return TKH.FE(Collection, GetLogicalValue());
                    }
                    return TXI.XE(2228) != 0;
                }
                return TXI.XE(2232) != 0;
            }
        }

        public RGI Report
        {
            get
            {
                if (!IsValid)
                {
                    return null;
                }
                return Collection.JM;
            }
        }

        public IEnumerable<uint> DesignatorsRange
        {
            get
            {
                if (!IsValid)
                {
                    return Enumerable.Empty<uint>();
                }
                return Collection.Designators.VE(Offset);
            }
        }

        public IEnumerable<uint> StringsRange
        {
            get
            {
                if (!IsValid)
                {
                    return Enumerable.Empty<uint>();
                }
                return Collection.Strings.VE(Offset);
            }
        }

        public IEnumerable<uint> UsagesRange
        {
            get
            {
                if (!IsValid)
                {
                    return Enumerable.Empty<uint>();
                }

                return Collection.Usages.VE(Offset);
            }
        }

        #region Utility

        int _logicalValue;
        PGI _Collection;
        int _Offset;

        public bool IsValid
        {
            get
            {
                // A default FSH has no Collection. This compares the null test, as 0 or 1, with a
                // TXI value, and Report and the ranges above return null or empty when it fails.
                return (Collection == null ? 1 : 0) == TXI.XE(2236);
            }
        }

        #endregion
    }
}
