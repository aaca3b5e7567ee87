/*
 * Tracks two snapshots of values for the usable elements of every group in a WGA descriptor, and
 * reports which entries changed after each parsed report. The constructor flattens groups and
 * elements into one array and records start offsets per group and per element. AB copies a group's
 * current values to the old array, resets that slice, lets the report fill it through a callback,
 * then queues the indices whose integer value changed. KB drains that queue one index at a time,
 * and both methods lock the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    public sealed class GGA
    {
        WGA _descriptor;
        DGA[] _oldValues;
        DGA[] _newValues;
        System.Collections.Generic.Queue<int> _updatedIndices;
        int[][] _elementStarts;
        int[] _groupStarts;
        System.Collections.Generic.Dictionary<byte, int> _groupIndices;
        object _syncRoot;

        public GGA(WGA descriptor)
        {
            OYA.EB<WGA>(PYA.QB, descriptor);

            _descriptor = descriptor;
            _updatedIndices = new System.Collections.Generic.Queue<int>();
            _groupIndices = new System.Collections.Generic.Dictionary<byte, int>();

            // index counts the slots added so far and becomes each element's end offset.
            // groupStartsList starts with one entry and gains one after each group, so it has one
            // more entry than there are groups, and AB can read a group's start and the boundary
            // after it.
            int index = ATL.EB(1976);

            var elementStartsList = new System.Collections.Generic.List<int[]>();
            var groupStartsList = new System.Collections.Generic.List<int> { ATL.EB(1980) };
            int groupIndex = ATL.EB(1984);
            var valueList = new System.Collections.Generic.List<DGA>();
            foreach (var group in descriptor.FT)
            {
                // Keyed by the group's CB byte; a later group with the same CB overwrites the
                // mapping.
                _groupIndices[group.CB] = groupIndex;

                var elementStarts = new System.Collections.Generic.List<int> { ATL.EB(1988) };
                foreach (var element in group.FB)
                {
                    int reportCount = element.NE;
                    int usageCount = element.LT.SB;

                    bool matches;
                    // An element gets slots only when its usage count matches its XE minus GE
                    // range (if AE is set) or its NE count. Otherwise it adds no slots, its start
                    // and end offsets are equal, and AB skips it.
                    if (element.AE) matches = element.XE - element.GE + ATL.EB(1996) == usageCount;
                    else matches = reportCount == usageCount;

                    if (matches)
                    {
                        for (int i = ATL.EB(2000); i < usageCount; i += ATL.EB(2008))
                        {
                            DGA value = default(DGA);
                            value.RB = element;
                            value.AB = i;
                            ResetValue(ref value);
                            valueList.Add(value);

                            index += ATL.EB(2004);
                        }
                    }

                    // Added even for an element with no slots, so there is one boundary per
                    // element plus the initial one, matching the element indices the report
                    // callback passes.
                    elementStarts.Add(index);
                }

                groupIndex += ATL.EB(2016);

                elementStartsList.Add(elementStarts.ToArray());
                groupStartsList.Add(index);
            }

            // ToArray is called twice, so the old and new arrays are distinct. Because DGA is a
            // struct, each array holds its own copies.
            _oldValues = valueList.ToArray();
            _newValues = valueList.ToArray();
            _elementStarts = elementStartsList.ToArray();
            _groupStarts = groupStartsList.ToArray();
            _syncRoot = new object();
        }

        private void ResetValue(ref DGA value)
        {
            int resetValue;
            // Non-AE elements reset to XE plus an ATL constant, and AE elements to a fixed ATL
            // constant. AB resets each slot before parsing, so a slot the report doesn't write
            // ends at this value.
            if (!value.RB.AE) resetValue = value.RB.XE + ATL.EB(1940);
            else resetValue = ATL.EB(1944);

            value.NB(resetValue);
        }

        public bool AB(byte[] buffer, int offset, BBL report)
        {
            OYA.NB<byte>(OYA.EB<BBL>(OYA.EB<byte[]>(PYA.QB, buffer), report), (System.Collections.Generic.IList<byte>)buffer, offset, report.UB);

            lock (_syncRoot)
            {
                int groupIndex;
                // A report whose CB matches no group returns false and leaves both arrays and the
                // pending queue untouched.
                if (!_groupIndices.TryGetValue(report.CB, out groupIndex)) return false;

                int first = _groupStarts[groupIndex];
                int last = _groupStarts[groupIndex + ATL.EB(1952)];
                int length = last - first;

                // Copies only this group's slice, so for this group the old array holds the values
                // from before this report.
                System.Array.Copy(_newValues, first, _oldValues, first, length);

                for (int d = first; d < last; d += ATL.EB(1956))
                    ResetValue(ref _newValues[d]);

                int[] elementStarts = _elementStarts[groupIndex];

                report.RB(buffer, offset, (data, dataOffset, element, elementIndex) =>
                {
                    int start = elementStarts[elementIndex];
                    int end = elementStarts[elementIndex + ATL.EB(6924)];
                    // Elements with no slots are skipped. Each write lands at the element's start
                    // plus the AB index that ZT returns, so that index picks the slot within the
                    // element.
                    if (start == end) return;

                    int itemCount = element.NE;
                    for (int i = ATL.EB(6928); i < itemCount; i += ATL.EB(6932))
                    {
                        DGA newValue;
                        if (element.ZT(data, dataOffset, i, out newValue))
                        {
                            _newValues[start + newValue.AB] = newValue;
                        }
                    }
                });

                // Drops any indices from an earlier report that were never drained, so KB reflects
                // only the latest successful AB call.
                _updatedIndices.Clear();

                for (int d = first; d < last; d += ATL.EB(1960))
                {
                    DGA oldValue = _oldValues[d];
                    DGA newValue = _newValues[d];
                    // Compares only the integer values; a change of element or index alone queues
                    // nothing.
                    if (oldValue.MB() != newValue.MB())
                    {
                        _updatedIndices.Enqueue(d);
                    }
                }

                return true;
            }
        }

        public DGA LB(int index)
        {
            // Returns the value from before the last report for this index's group; OB returns the
            // current one.
            return _oldValues[index];
        }

        public DGA OB(int index)
        {
            return _newValues[index];
        }

        public int KB()
        {
            int result;
            lock (_syncRoot)
            {
                // With nothing pending it returns an ATL sentinel, because Dequeue on an empty
                // queue would throw.
                if (!CB) result = ATL.EB(1968);
                else result = _updatedIndices.Dequeue();
            }
            return result;
        }

        public WGA FB { get { return _descriptor; } }
        public int UB { get { return _newValues.Length; } }
        public bool CB { get { return _updatedIndices.Count > ATL.EB(1972); } }
    }
}
