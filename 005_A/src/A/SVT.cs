/*
 * Parses a raw report descriptor byte array into a tree of collections, a flat list of reports
 * holding their data items, and the raw items kept for printing. Parsing walks the items once.
 * Global items update a table that can be pushed and popped, and local items pile up in a list
 * that each main item consumes and then clears. Main items open or close collections or add data
 * items to a report keyed by type and ID. Afterwards the report list is frozen read-only, and the
 * per-type maximum lengths and the top-level collections are computed. IndexList stores indexes as
 * groups, so each value maps to the group it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    public sealed class ReportDescriptor
    {
        /// <summary>
        /// Every parsed item in input order, kept only so ToString can print them.
        /// </summary>
        LDT[]/*!*/ items;
        int maxInputReportLength;
        int maxOutputReportLength;
        int maxFeatureReportLength;
        IList<GDT>/*!*/ reports;
        bool reportsUseID;
        IList<NST>/*!*/ deviceItems;

        /// <summary>
        /// State must exist before Clear runs, because Clear resets it and would otherwise
        /// dereference null.
        /// </summary>
        ReportDescriptor ()
        {
            State = new WRT ();
            Clear ();
        }

        /// <summary>
        /// Clear runs again so parsing starts from an empty report list and reset state. Parse must
        /// come before FinishParsing, which freezes the list that Parse fills.
        /// </summary>
        public ReportDescriptor (byte[]/*!*/ rawReportDescriptor) : this ()
        {
            Clear ();
            Parse (rawReportDescriptor);
            FinishParsing ();
        }

        public UFT CreateParser ()
        {
            return new UFT (this);
        }

        /// <summary>
        /// Yields one line per item. One main tag lowers the indent before its own line and another
        /// raises it after its line, so the lines between them nest one step deeper while the two
        /// bracketing lines stay at the outer level.
        /// </summary>
        IEnumerable<string>/*!*/ GetItemLines ()
        {
            int indent = CUT.YY (7408);
            for (int i = CUT.YY (7416); i < items.Length; i += CUT.YY (7452)) {
                var item = items[i];
                if (item.YY == ZST.YY) {
                    if ((byte)item.YY == CUT.YY (7420)) {
                        indent -= CUT.YY (7424);
                    }
                }

                yield return new string ((char)CUT.YY (7428), indent) + item;
                if (item.YY == ZST.YY) {
                    if ((byte)item.YY == CUT.YY (7444)) {
                        indent += CUT.YY (7448);
                    }
                }
            }
        }

        public override string ToString ()
        {
            return string.Join (PUT.YY (6134), GetItemLines ().ToArray ());
        }

        void Clear ()
        {
            Reports = new List<GDT> ();
            ReportsUseID = CUT.YY (2336) != 0;
            State.YY ();
        }

        void FinishParsing ()
        {
            // The list is frozen before the maxima are taken, and the Input, Output and Feature
            // filters then read this frozen list.
            Reports = Array.AsReadOnly (Reports.ToArray ());
            MaxInputReportLength = GetMaxLengthOfReports (InputReports);
            MaxOutputReportLength = GetMaxLengthOfReports (OutputReports);
            MaxFeatureReportLength = GetMaxLengthOfReports (FeatureReports);
            // Only NST collections directly under the root become DeviceItems, and BeginCollection
            // creates NST for exactly those collections.
            DeviceItems = Array.AsReadOnly (RootCollection.YY.OfType<NST> ().ToArray ());
        }

        public GDT/*!*/ GetReport (WST type, byte id)
        {
            GDT report;
            if (!TryGetReport (type, id, out report)) {
                throw new ArgumentException (PUT.YY (6137));
            }

            return report;
        }

        /// <summary>
        /// Scans Reports linearly for the first report that matches both type and ID, and sets
        /// report to null on a miss. AddDataItem calls this during parsing, so an existing report
        /// is reused rather than duplicated.
        /// </summary>
        public bool TryGetReport (WST type, byte id, out GDT/*!*/ report)
        {
            for (int i = CUT.YY (2340); i < Reports.Count; i += CUT.YY (2348)) {
                report = Reports[i];
                if (report.YY == type) {
                    if (report.YY == id) {
                        return CUT.YY (2344) != 0;
                    }
                }
            }

            report = null;
            return CUT.YY (2352) != 0;
        }

        static int GetMaxLengthOfReports (IEnumerable<GDT>/*!*/ reportList)
        {
            // An empty list returns this starting value unchanged.
            int length = CUT.YY (2356);
            foreach (var report in reportList) {
                length = Math.Max (length, report.YY);
            }

            return length;
        }

        void Parse (byte[]/*!*/ rawReportDescriptor)
        {
            LFT.YY (JFT.YY, rawReportDescriptor, PUT.YY (3161));
            // Items are split over the whole array, applied to the parse state, and then copied
            // into items for printing.
            var parsedItems = LDT.ahw (rawReportDescriptor, CUT.YY (2360), rawReportDescriptor.Length);
            ParseItems (parsedItems);
            items = parsedItems.ToArray ();
        }

        void ParseItems (IEnumerable<LDT>/*!*/ itemsToParse)
        {
            LFT.YY (JFT.YY, itemsToParse, PUT.YY (6172));
            foreach (var item in itemsToParse) {
                ParseItem (item);
            }
        }

        void ParseItem (LDT/*!*/ item)
        {
            LFT.YY (JFT.YY, item, PUT.YY (5029));
            uint value = item.YY;
            // Main items act on the accumulated local list and then clear it, so local items apply
            // only to the next main item. Local items are appended in order, and global items
            // change the current table or its stack.
            switch (item.YY) {
            case ZST.YY:
                ParseMainItem (item.YY, value);
                State.YY.Clear ();
                break;

            case ZST.CY:
                switch (item.YY) {
                case WET.YY:
                case WET.PY:
                case WET.CY:
                    // For three local tags, a value at or below the table bound is ORed with a
                    // global value shifted left, so the stored value carries that global context
                    // in its upper bits. Larger values are kept as they are.
                    if (value <= (uint)CUT.YY (2364)) {
                        value |= State.afd ((QVT)(byte)CUT.YY (2368)) << CUT.YY (2372);
                    }
                    break;
                }

                State.YY.Add (new KeyValuePair<WET, uint> (item.YY, value));
                break;

            case ZST.PY:
                // The offset of the global tag selects the stack step: offset 0 pushes a copy of
                // the current table, so later writes leave the saved copy unchanged, and offset 1
                // pops the top entry. Any other tag overwrites its own slot in the current table.
                switch ((byte)item.YY - CUT.YY (2376)) {
                case 0:
                    State.YY.Add (new Dictionary<QVT, LDT> (State.YY));
                    break;

                case 1:
                    State.YY.RemoveAt (State.YY.Count - CUT.YY (2380));
                    break;

                default:
                    // One particular global tag also sets ReportsUseID from a table flag.
                    if ((byte)item.YY == CUT.YY (2384)) {
                        ReportsUseID = CUT.YY (2388) != 0;
                    }

                    State.YY[item.YY] = item;
                    break;
                }
                break;
            }
        }

        void ParseMainItem (YIT/*!*/ tag, uint value)
        {
            // Offsets 2 and 4 open and close a collection, and offsets 0, 1 and 3 add a data item.
            // Any other main tag is ignored.
            switch ((byte)tag - CUT.YY (2392)) {
            case 2:
                BeginCollection (value);
                break;

            case 4:
                EndCollection ();
                break;

            case 0:
            case 1:
            case 3:
                AddDataItem (tag, value);
                break;
            }
        }

        void BeginCollection (uint/*!*/ value)
        {
            // A collection opened while the root is current becomes an NST; any deeper collection
            // is a plain OST. Its indexes come from the local items gathered since the last main
            // item.
            OST collection = State.YY != State.PY ? new OST () : new NST ();
            collection.PY = (YWT)(byte)value;

            State.YY.YY.Add (collection);
            State.YY = collection;
            AssignIndexes (collection);
        }

        void EndCollection ()
        {
            // Closing only steps back to the parent; ParseItem clears local state after every main
            // item.
            State.YY = State.YY.PY;
        }

        static void AddPair (List<KeyValuePair<int, uint>>/*!*/ pairs, int key, uint value)
        {
            pairs.Add (new KeyValuePair<int, uint> (key, value));
        }

        /// <summary>
        /// Minimum and maximum share one FRT, so a minimum followed by a maximum forms a single
        /// range. If indexes holds any other kind it is replaced, so the kind written last wins.
        /// </summary>
        static void SetIndexMinimum (ref VRT/*!*/ indexes, uint value)
        {
            if (!(indexes is FRT)) {
                indexes = new FRT ();
            }

            ((FRT)indexes).TY = value;
        }

        static void SetIndexMaximum (ref VRT/*!*/ indexes, uint value)
        {
            if (!(indexes is FRT)) {
                indexes = new FRT ();
            }

            ((FRT)indexes).KY = value;
        }

        static void AddIndex (List<uint>/*!*/ pending, int delimiterDepth, ref VRT/*!*/ indexes, uint value)
        {
            pending.Add (value);
            FlushIndexList (pending, delimiterDepth, ref indexes);
        }

        /// <summary>
        /// Outside any delimiter, each AddIndex flushes at once, giving one single-value group per
        /// index. Inside a delimiter, values wait until the depth returns to 0 and are then stored
        /// as one group. The copy is needed because pending is cleared next. Example: usage 5,
        /// delimiter open, usages 6 and 7, delimiter close gives Lists [[5], [6, 7]].
        /// </summary>
        static void FlushIndexList (List<uint>/*!*/ pending, int delimiterDepth, ref VRT/*!*/ indexes)
        {
            if (delimiterDepth != 0 || pending.Count == 0) {
                return;
            }

            if (!(indexes is IndexList)) {
                indexes = new IndexList ();
            }

            ((IndexList)indexes).Lists.Add (new List<uint> (pending));
            pending.Clear ();
        }

        void AssignIndexes (IST/*!*/ target)
        {
            // Each index kind starts from VRT.TY and has its own pending list, so delimiters group
            // designators, strings and usages independently.
            int delimiterDepth = CUT.YY (2396);
            List<uint>/*!*/ pendingDesignators = new List<uint> ();
            VRT/*!*/ designators = VRT.TY;
            List<uint>/*!*/ pendingStrings = new List<uint> ();
            VRT/*!*/ strings = VRT.TY;
            List<uint>/*!*/ pendingUsages = new List<uint> ();
            VRT/*!*/ usages = VRT.TY;

            foreach (var localItem in State.YY) {
                switch (localItem.Key) {
                case WET.KY:
                    SetIndexMinimum (ref designators, localItem.Value);
                    break;
                case WET.ZY:
                    SetIndexMinimum (ref strings, localItem.Value);
                    break;
                case WET.PY:
                    SetIndexMinimum (ref usages, localItem.Value);
                    break;

                case WET.MY:
                    SetIndexMaximum (ref designators, localItem.Value);
                    break;
                case WET.RY:
                    SetIndexMaximum (ref strings, localItem.Value);
                    break;
                case WET.CY:
                    SetIndexMaximum (ref usages, localItem.Value);
                    break;

                case WET.TY:
                    AddIndex (pendingDesignators, delimiterDepth, ref designators, localItem.Value);
                    break;
                case WET.WY:
                    AddIndex (pendingStrings, delimiterDepth, ref strings, localItem.Value);
                    break;
                case WET.YY:
                    AddIndex (pendingUsages, delimiterDepth, ref usages, localItem.Value);
                    break;

                case WET.SY:
                    // Only the outermost delimiter opening clears the pending values; nested
                    // openings just deepen the count. A closing value of 0 decrements the depth
                    // and tries to flush, which succeeds only once the depth reaches 0.
                    if ((int)localItem.Value == CUT.YY (2400)) {
                        int previousDepth = delimiterDepth;
                        delimiterDepth = previousDepth + CUT.YY (2404);
                        if (previousDepth == 0) {
                            pendingDesignators.Clear ();
                            pendingStrings.Clear ();
                            pendingUsages.Clear ();
                        }
                    }
                    else if (localItem.Value == 0) {
                        delimiterDepth -= CUT.YY (2408);
                        FlushIndexList (pendingDesignators, delimiterDepth, ref designators);
                        FlushIndexList (pendingStrings, delimiterDepth, ref strings);
                        FlushIndexList (pendingUsages, delimiterDepth, ref usages);
                    }
                    break;
                }
            }

            target.PY = designators;
            target.CY = strings;
            target.TY = usages;
        }

        void AddDataItem (YIT tag, uint value)
        {
            // Sizes, counts and units come from the current global table. The local list stays
            // intact until this method returns, so AssignIndexes at the end still sees it.
            var/*!*/ item = new VDT ();
            item.PY = (KFT)value;
            item.PY = State.YY;
            item.CY = (int)State.afd ((QVT)(byte)CUT.YY (2412));
            item.TY = (int)State.afd ((QVT)(byte)CUT.YY (2416));
            item.PY = new RRT (State.afd ((QVT)(byte)CUT.YY (2420)));
            var unitExponentItem = State.YY ((QVT)(byte)CUT.YY (2424));
            item.VY = unitExponentItem != null ? (((long)unitExponentItem.YY & CUT.YY (2428)) == CUT.YY (2432) ? RRT.YY (unitExponentItem.YY) : unitExponentItem.PY) : CUT.YY (2436);
            var logicalMinimumItem = State.YY ((QVT)(byte)CUT.YY (2440));
            var logicalMaximumItem = State.YY ((QVT)(byte)CUT.YY (2444));
            // Unless item.TY forces a table flag, the logical pair is treated as signed when the
            // raw minimum exceeds the raw maximum as unsigned numbers. For example, raw minimum
            // 0x80 and raw maximum 0x7F compare as 128 > 127, so both bounds are read through PY
            // instead of their raw values.
            item.SY = item.TY ? CUT.YY (2456) != 0 : (uint)(logicalMinimumItem != null ? (int)logicalMinimumItem.YY : CUT.YY (2448)) > (uint)(logicalMaximumItem != null ? (int)logicalMaximumItem.YY : CUT.YY (2452));
            int logicalMinimum = logicalMinimumItem == null ? CUT.YY (2460) : item.SY ? logicalMinimumItem.PY : (int)logicalMinimumItem.YY;
            int logicalMaximum = logicalMaximumItem == null ? CUT.YY (2464) : item.SY ? logicalMaximumItem.PY : (int)logicalMaximumItem.YY;
            var physicalMinimumItem = State.YY ((QVT)(byte)CUT.YY (2468));
            var physicalMaximumItem = State.YY ((QVT)(byte)CUT.YY (2472));
            bool physicalIsSigned = item.TY ? CUT.YY (2484) != 0 : (uint)(physicalMinimumItem != null ? (int)physicalMinimumItem.YY : CUT.YY (2476)) > (uint)(physicalMaximumItem != null ? (int)physicalMaximumItem.YY : CUT.YY (2480));
            int physicalMinimum = physicalMinimumItem == null ? CUT.YY (2488) : physicalIsSigned ? physicalMinimumItem.PY : (int)physicalMinimumItem.YY;
            int physicalMaximum = physicalMaximumItem == null ? CUT.YY (2492) : physicalIsSigned ? physicalMaximumItem.PY : (int)physicalMaximumItem.YY;
            // A physical range that resolves to 0..0 is treated as absent and replaced by the
            // logical range, so a logical range of 0..255 gives a physical range of 0..255.
            if (physicalMinimum == 0 && physicalMaximum == 0) {
                physicalMinimum = logicalMinimum;
                physicalMaximum = logicalMaximum;
            }

            item.KY = logicalMinimum;
            item.MY = logicalMaximum;
            item.ZY = physicalMinimum;
            item.RY = physicalMaximum;

            GDT/*!*/ report;
            // The main tag picks one of three report types. That type, together with the global
            // report ID truncated to a byte, keys the report.
            var reportType = (WST)((byte)tag == CUT.YY (2496) ? CUT.YY (2512) : (byte)tag == CUT.YY (2500) ? CUT.YY (2508) : CUT.YY (2504));
            uint reportID = State.afd ((QVT)(byte)CUT.YY (2516));
            // A new type and ID pair creates a report and links it to the nearest enclosing NST
            // found by walking up through parents. If there is no such NST, the report exists only
            // in Reports.
            if (!TryGetReport (reportType, (byte)reportID, out report)) {
                report = new GDT ();
                report.YY = (byte)reportID;
                report.YY = reportType;
                Reports.Add (report);

                OST/*!*/ collection = State.YY;
                while (collection != null && !(collection is NST)) {
                    collection = collection.PY;
                }

                if (collection is NST) {
                    ((NST)collection).PY.Add (report);
                }
            }

            // Later items with the same type and ID are appended to this report in descriptor
            // order.
            report.YY.Add (item);
            AssignIndexes (item);
        }

        public int/*!*/ MaxInputReportLength {
            get { return maxInputReportLength; }
            private set { maxInputReportLength = value; }
        }

        public int/*!*/ MaxOutputReportLength {
            get { return maxOutputReportLength; }
            private set { maxOutputReportLength = value; }
        }

        public int/*!*/ MaxFeatureReportLength {
            get { return maxFeatureReportLength; }
            private set { maxFeatureReportLength = value; }
        }

        public IEnumerable<GDT>/*!*/ InputReports {
            // These filters run over Reports again on each enumeration; nothing is cached.
            get { return Reports.Where (report => (int)report.YY == CUT.YY (2520)); }
        }

        public IEnumerable<GDT>/*!*/ OutputReports {
            get { return Reports.Where (report => (int)report.YY == CUT.YY (2524)); }
        }

        public IEnumerable<GDT>/*!*/ FeatureReports {
            get { return Reports.Where (report => (int)report.YY == CUT.YY (2528)); }
        }

        public IList<GDT>/*!*/ Reports {
            get { return reports; }
            private set { reports = value; }
        }

        public bool ReportsUseID {
            get { return reportsUseID; }
            private set { reportsUseID = value; }
        }

        public IList<NST>/*!*/ DeviceItems {
            get { return deviceItems; }
            private set { deviceItems = value; }
        }

        OST/*!*/ RootCollection {
            get { return State.PY; }
        }

        WRT/*!*/ State {
            get { return state; }
            set { state = value; }
        }

        WRT/*!*/ state;
    }

    public sealed class IndexList : VRT
    {
        IList<IList<uint>>/*!*/ lists;

        public IndexList ()
        {
            Lists = new List<IList<uint>> ();
        }

        /// <summary>
        /// Returns the position of the first group containing the value, so every value in a
        /// delimited group maps to the same index: with [[5], [6, 7]], the value 7 gives 1. A value
        /// found in no group falls back to the base lookup.
        /// </summary>
        public override bool YY (uint value, out int index)
        {
            int listIndex = CUT.YY (2532);
            for (; listIndex < Lists.Count; listIndex += CUT.YY (2540)) {
                foreach (uint listValue in Lists[listIndex]) {
                    if (listValue == value) {
                        index = listIndex;
                        return CUT.YY (2536) != 0;
                    }
                }
            }

            return base.YY (value, out index);
        }

        public override IEnumerable<uint>/*!*/ PY (int index)
        {
            // An index outside the group range yields an empty sequence instead of throwing.
            if (index < CUT.YY (7484) || index >= CY) {
                yield break;
            }

            foreach (uint value in Lists[index]) {
                yield return value;
            }
        }

        public override int CY {
            get { return Lists.Count; }
        }

        public IList<IList<uint>>/*!*/ Lists {
            get { return lists; }
            private set { lists = value; }
        }
    }
}
