/*
 * Keeps mutable state: a current and a root EBC, a list of WUC-to-RTW dictionaries, and a list of
 * KUC/uint pairs. The constructor creates these containers once, and VY puts them back to a start
 * state in place. After VY, current points at root, root's ST is empty, the dictionary list holds
 * one fresh empty dictionary and the pair list is empty. The lookups QY, HY and PY all read the
 * single dictionary that get_FY picks from that list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace A
{
    internal sealed class BIC
    {
        private EBC _currentCollection;

        private EBC _rootCollection;

        private IList<IDictionary<WUC, RTW>> _globalStateStack;

        private IList<KeyValuePair<KUC, uint>> _localState;

        [SpecialName]
        public EBC get_ZY()
        {
            return _currentCollection;
        }

        [SpecialName]
        public void set_ZY(EBC value)
        {
            _currentCollection = value;
        }

        [SpecialName]
        public EBC get_EY()
        {
            return _rootCollection;
        }

        [SpecialName]
        private void set_EY(EBC value)
        {
            _rootCollection = value;
        }

        [SpecialName]
        public IDictionary<WUC, RTW> get_FY()
        {
            // The index is the list's Count minus ZVW.TY(956), so the dictionary chosen shifts as
            // entries are added to or removed from the list. An index outside the list throws.
            return get_CY()[get_CY().Count - ZVW.TY(956)];
        }

        [SpecialName]
        public IList<IDictionary<WUC, RTW>> get_CY()
        {
            return _globalStateStack;
        }

        [SpecialName]
        private void set_CY(IList<IDictionary<WUC, RTW>> value)
        {
            _globalStateStack = value;
        }

        [SpecialName]
        public IList<KeyValuePair<KUC, uint>> get_WY()
        {
            return _localState;
        }

        [SpecialName]
        private void set_WY(IList<KeyValuePair<KUC, uint>> value)
        {
            _localState = value;
        }

        public BIC()
        {
            set_EY(new EBC());
            set_CY(new List<IDictionary<WUC, RTW>>());
            set_WY(new List<KeyValuePair<KUC, uint>>());
            // Calling VY here means a new instance already holds the one dictionary that get_FY
            // indexes into.
            VY();
        }

        public void VY()
        {
            // Resetting current to root drops any collection set earlier through set_ZY.
            set_ZY(get_EY());
            get_EY().get_ST().Clear();
            get_EY().set_ZT((KNC)(byte)ZVW.TY(948));
            get_CY().Clear();
            // After the Clear, this dictionary is the list's only entry, so get_FY has something
            // to index.
            get_CY().Add(new Dictionary<WUC, RTW>());
            get_WY().Clear();
        }

        public RTW QY(WUC tag)
        {
            RTW value;
            // The TryGetValue result is ignored; a missing tag leaves value at its default.
            get_FY().TryGetValue(tag, out value);
            return value;
        }

        public uint HY(WUC tag)
        {
            RTW item = QY(tag);
            if (item != null)
            {
                return item.get_WY();
            }
            // Used both when the tag is absent and when it maps to null.
            return (uint)ZVW.TY(952);
        }

        public bool PY(WUC tag)
        {
            return get_FY().ContainsKey(tag);
        }
    }
}
