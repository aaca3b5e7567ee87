/*
 * Base node of a tree of length-described items. It holds a link to its parent VWB and three
 * optional WYB lengths (actual, presented and header). Each length getter returns WYB.get_H() when
 * the value was never set or was set to null. A plain node has no children: get_J returns one
 * static list shared by every instance.
 */
using System.Collections.Generic;

namespace A
{
    public class UWB
    {
        private WYB _actualLength;

        private WYB _presentedLength;

        private WYB _headerLength;

        private VWB _parent;

        private static readonly IList<UWB> _noChildren = FTN.J(new UWB[OJN.J(1704)]);

        public UWB()
        {
        }

        public virtual IList<UWB> get_J()
        {
            return _noChildren;
        }

        public VWB get_K()
        {
            return _parent;
        }

        /// <summary>
        /// Internal, so that only code in this assembly, such as VWB's child collection, can
        /// reassign the parent.
        /// </summary>
        internal void set_K(VWB value)
        {
            _parent = value;
        }

        public WYB ActualLength
        {
            get
            {
                WYB length = _actualLength;
                if (length == null)
                {
                    length = WYB.get_H();
                }
                return length;
            }
            set
            {
                _actualLength = value;
            }
        }

        public WYB get_L()
        {
            WYB length = _presentedLength;
            if (length == null)
            {
                length = WYB.get_H();
            }
            return length;
        }

        public void set_L(WYB value)
        {
            _presentedLength = value;
        }

        public WYB get_H()
        {
            WYB length = _headerLength;
            if (length == null)
            {
                length = WYB.get_H();
            }
            return length;
        }

        public void set_H(WYB value)
        {
            _headerLength = value;
        }
    }
}
