/*
 * Turns raw input reports into a flat array of FSH values, generated for each data item whose
 * usage count matches its shape, and records which entries changed between two successive reports.
 * The constructor walks the descriptor's input reports once and builds a report-ID map, plus
 * per-report and per-item offset tables into that array. Next keeps the previous values of one
 * report in _attrs, refills _nextAttrs from the buffer and queues the indices whose logical value
 * differs. Callers then call Dequeue until HasChanged is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    public sealed class ESH
    {
        private ASH _device;
        private FSH[] _attrs;
        private FSH[] _nextAttrs;
        private Queue<int> _changedIndices;
        /// <summary>
        /// For each report, this holds the running attribute total recorded after each of its data
        /// items. Next reads an item's range of slots from two entries of it.
        /// </summary>
        private int[][] _childAttrIndices;
        /// <summary>
        /// This holds the running attribute total after each report. Next reads the slice of both
        /// arrays that belongs to one report from it.
        /// </summary>
        private int[] _startIndices;
        private Dictionary<byte, int> _reportIDMap;
        private object _lock;

        public ESH(ASH device)
        {
            GUH.XE<ASH>(DNH.GE, device);
            _device = device;
            _changedIndices = new Queue<int>();

            _reportIDMap = new Dictionary<byte, int>();

            int totalAttrCount = TXI.XE(2152);

            // The form here is: Each report has one array. Each array has one entry per data item, which has the child attribute indices.
            List<int[]> perCollectionAttrIndices = new List<int[]>();

            List<int> startIndices = new List<int>() { TXI.XE(2156) };

            int reportIndex = TXI.XE(2160);

            var generatedCollections = new List<FSH>();

            foreach (var reportItem in device.InputReports)
            {
                // If two input reports share the same HE, the later one overwrites the earlier
                // mapping.
                _reportIDMap[reportItem.HE] = reportIndex;

                List<int> attrIndices = new List<int>() { TXI.XE(2164) };

                foreach (var collectionItem in reportItem.WE)
                {
                    int elementCount;
                    PIH usages;
                    int usagesCount;

                    elementCount = collectionItem.EM;
                    usages = collectionItem.Usages;
                    usagesCount = usages.AE;

                    // Attributes are generated only when the usage count fits the item. For AM
                    // items it is compared with a span derived from HM and YM, and otherwise with
                    // the element count EM. Items that fail this get no entries but still add a
                    // boundary below.
                    if ((collectionItem.AM && collectionItem.HM - collectionItem.YM + TXI.XE(2172) == usagesCount)
                        || (!collectionItem.AM && elementCount == usagesCount))
                    {
                        for (int index = TXI.XE(2176); index < usagesCount; index += TXI.XE(2184))
                        {
                            var _attr = new FSH
                            {
                                Collection = collectionItem,
                                Offset = index
                            };
                            Normalize(ref _attr);
                            generatedCollections.Add(_attr);
                            totalAttrCount += TXI.XE(2180);
                        }
                    }
                    attrIndices.Add(totalAttrCount);
                }
                reportIndex += TXI.XE(2192);
                perCollectionAttrIndices.Add(attrIndices.ToArray());
                startIndices.Add(totalAttrCount);
            }

            _attrs = generatedCollections.ToArray();
            // A second ToArray gives a separate array. Since FSH is a struct, changes to the
            // elements of one array do not reach the other.
            _nextAttrs = generatedCollections.ToArray();

            _childAttrIndices = perCollectionAttrIndices.ToArray();
            _startIndices = startIndices.ToArray();

            _lock = new object();

        }

        /// <summary>
        /// The element is taken by ref because FSH is a struct. Next resets _nextAttrs entries in
        /// place, and without ref only a copy would change. The baseline value depends on
        /// Collection.AM.
        /// </summary>
        void Normalize(ref FSH attr)
        {
            attr.SetLogicalValue(attr.Collection.AM ? TXI.XE(2120) : attr.Collection.HM + TXI.XE(2116));
        }

        public bool Next(byte[] buffer, int offset, RGI report)
        {
            GUH.LE<byte>(GUH.XE<RGI>(GUH.XE<byte[]>(DNH.GE, buffer), report), buffer, offset, report.YE);

            lock (_lock)
            {
                int dataIndex;

                if (!_reportIDMap.TryGetValue(report.HE, out dataIndex))
                {
                    // Reports this parser was not built with return here before any array is
                    // touched, and the change queue is left as it was.
                    return TXI.XE(2124) != 0; // Not for us.
                }

                int start, stop;

                start = _startIndices[dataIndex];
                stop = _startIndices[dataIndex + TXI.XE(2128)];

                int length = (stop - start);
                // The values parsed last time become the previous state before this report's slice
                // of _nextAttrs is reset and refilled.
                Array.Copy(_nextAttrs, start, _attrs, start, length);

                for (int i = start; i < stop; i += TXI.XE(2132))
                {
                    Normalize(ref _nextAttrs[i]);
                }

                // Parse and set values for each data item.

                var indices = _childAttrIndices[dataIndex];

                // BE calls back once per data item, and indices[itemIndex] is the item's first
                // slot. An attribute with Offset 2 in an item whose first slot is 4 lands in
                // _nextAttrs[6]. Elements that NX does not decode leave their slot at the
                // baseline.
                report.BE(buffer, offset, (itemBuffer, itemOffset, item, itemIndex) =>
                {
                    int count = indices[itemIndex];
                    int maxCount = indices[itemIndex + TXI.XE(7344)];
                    if (count == maxCount)
                    {
                        return; // No attributes were generated for this data item.
                    }

                    for (int elementCount = item.EM, elementIndex = TXI.XE(7348); elementIndex < elementCount; elementIndex += TXI.XE(7352))
                    {
                        FSH attr;
                        if (item.NX(itemBuffer, itemOffset, elementIndex, out attr))
                        {
                            int index = count + attr.Offset;
                            _nextAttrs[index] = attr;
                        }
                    }
                });

                // Only changes from this report are kept, so indices not dequeued since the
                // previous Next are dropped.
                _changedIndices.Clear();

                for (int i = start; i < stop; i += TXI.XE(2136))
                {
                    FSH curAttr;
                    FSH nextAttr;

                    curAttr = _attrs[i];
                    nextAttr = _nextAttrs[i];

                    if (curAttr.GetLogicalValue() != nextAttr.GetLogicalValue())
                    {
                        _changedIndices.Enqueue(i);
                    }
                }

                return TXI.XE(2140) != 0;
            }
        }

        public FSH Get(int attrIndex)
        {
            return _attrs[attrIndex];
        }

        public FSH GetNext(int attrIndex)
        {
            return _nextAttrs[attrIndex];
        }

        public int Dequeue()
        {
            lock (_lock)
            {
                // The check and the dequeue share Next's lock, so a concurrent Next cannot clear
                // the queue in between. When nothing is queued, a TXI value is returned instead of
                // throwing.
                return HasChanged ? _changedIndices.Dequeue() : TXI.XE(2144);
            }
        }

        public ASH Device
        {
            get { return _device; }
        }

        public int AttrCount
        {
            get { return _nextAttrs.Length; }
        }

        public bool HasChanged
        {
            get { return _changedIndices.Count > TXI.XE(2148); }
        }
    }
}
