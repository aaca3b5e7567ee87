/*
 * Keeps a property bag keyed by MXA. A key with no stored entry reads as that key's own LT value.
 * Storing null deletes the entry, so later reads fall back to LT again.
 */
using System;
using System.Collections.Generic;

namespace A
{
    public sealed class BXA : ICloneable
    {
        Dictionary<MXA, object> _properties;

        public BXA()
        {
            _properties = new System.Collections.Generic.Dictionary<MXA, object>();
        }

        BXA(System.Collections.Generic.Dictionary<MXA, object> properties)
        {
            _properties = new System.Collections.Generic.Dictionary<MXA, object>(properties);
        }

        /// <summary>
        /// Copies the dictionary into a new instance, so later SB calls on either copy leave the
        /// other alone; the stored values themselves are shared references.
        /// </summary>
        public BXA EB()
        {
            return new BXA(_properties);
        }

        object ICloneable.Clone()
        {
            return EB();
        }

        public object MB(MXA key)
        {
            OYA.EB<MXA>(PYA.QB, key, RTL.BB(4766));

            object result;
            if (!_properties.TryGetValue(key, out result))
            {
                return key.LT;
            }
            return result;
        }

        public IEnumerable<MXA> NB()
        {
            // Returns the dictionary's live key view, so it changes with later SB calls, and
            // enumerating it while SB runs throws.
            return _properties.Keys;
        }

        public bool HB(MXA key)
        {
            OYA.EB<MXA>(PYA.QB, key, RTL.BB(4766));

            return _properties.ContainsKey(key);
        }

        public void SB(MXA key, object value)
        {
            OYA.EB<MXA>(PYA.QB, key, RTL.BB(4766));

            if (value != null)
                _properties[key] = value;
            else
                _properties.Remove(key);
        }
    }
}
