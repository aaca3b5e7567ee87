/*
 * Keeps a flat table of KFB entries built from a JFB descriptor, grouped per language (CIB) and,
 * within a language, per interface (EIB), along with a second table that J(byte[], int, CIB)
 * refreshes from incoming descriptor data. The constructor records where each language's entries
 * start in _languageOffsets and the per-interface boundary offsets in _ranges. It also maps each
 * language's byte key to its index. A refresh resets one language's slice of the second table and
 * lets the descriptor report entries through a callback. It then queues every index whose value
 * differs between the two tables; J() hands those indices out under the same lock.
 */
using System.Collections.Generic;

namespace A
{
    public sealed class MWB
    {
        private JFB _parent;

        private KFB[] _entries;

        private KFB[] _updatedEntries;

        private Queue<int> _updatedIndices;

        /// <summary>
        /// Per language, the running entry offsets recorded after each interface, following an
        /// initial value; interface i's entries lie between ranges[i] and the next element, so an
        /// interface that added no entries has equal bounds.
        /// </summary>
        private int[][] _ranges;

        /// <summary>
        /// An initial value followed by the running entry offset after each language; a refresh
        /// reads a language's start and end positions from it by index.
        /// </summary>
        private int[] _languageOffsets;

        /// <summary>
        /// Maps a language's byte key (CIB.get_J) to its position in _languageOffsets and _ranges;
        /// keys are added only in the constructor.
        /// </summary>
        private Dictionary<byte, int> _languageIndices;

        // Synchronizes access.
        private object _syncRoot;

        public MWB(JFB descriptor)
        {
            DUB check = HUB.J<JFB>(DUB.get_J(), descriptor);
            _parent = descriptor;
            _updatedIndices = new Queue<int>();
            _languageIndices = new Dictionary<byte, int>();
            int offset = OJN.J(1660);
            List<int[]> ranges = new List<int[]>();
            List<int> languageOffsets = new List<int>();
            PTN.J(languageOffsets, OJN.J(1664));
            int languageIndex = OJN.J(1668);
            List<KFB> entries = new List<KFB>();
            foreach (CIB language in descriptor.get_K())
            {
                ATN.J(_languageIndices, language.get_J(), languageIndex);
                List<int> interfaceOffsets = new List<int>();
                PTN.J(interfaceOffsets, OJN.J(1672));
                foreach (EIB descriptorInterface in language.get_J())
                {
                    int count = descriptorInterface.get_L();
                    WYB header = ((UWB)descriptorInterface).get_H();
                    int headerLength = header.get_L();
                    // An interface contributes entries only when its header length matches. For
                    // interfaces with get_H set, the span get_G() - get_T() plus a constant must
                    // match; for the rest, the count get_L() must match. A mismatched interface
                    // adds no entries but still records a boundary offset, so its range stays
                    // empty.
                    if ((descriptorInterface.get_H() && descriptorInterface.get_G() - descriptorInterface.get_T() + OJN.J(1680) == headerLength)
                        || (!descriptorInterface.get_H() && count == headerLength))
                    {
                        for (int k = OJN.J(1684); k < headerLength; k += OJN.J(1692))
                        {
                            KFB item = default(KFB);
                            item.set_J(descriptorInterface);
                            item.set_K(k);
                            // Each entry's value is seeded by the same rule that a refresh uses
                            // when it resets the slice.
                            InitializeEntry(ref item);
                            NTN.J(entries, item);
                            offset += OJN.J(1688);
                        }
                    }
                    PTN.J(interfaceOffsets, offset);
                }
                languageIndex += OJN.J(1700);
                // After each language, its interface boundaries go into _ranges and the running
                // offset into _languageOffsets, keeping both aligned with languageIndex.
                BTN.J(ranges, LTN.J(interfaceOffsets));
                PTN.J(languageOffsets, offset);
            }
            _entries = HTN.J(entries);
            _updatedEntries = HTN.J(entries);
            _ranges = DTN.J(ranges);
            _languageOffsets = LTN.J(languageOffsets);
            _syncRoot = new object();
        }

        /// <summary>
        /// Sets the entry's value. For interfaces without the get_H flag, the value is derived from
        /// get_G() plus a constant; for the others, it is a fixed constant.
        /// </summary>
        private void InitializeEntry(ref KFB entry)
        {
            int value;
            if (!entry.get_J().get_H())
            {
                value = entry.get_J().get_G() + OJN.J(1624);
            }
            else
            {
                value = OJN.J(1628);
            }
            entry.J(value);
        }

        /// <summary>
        /// Applies one descriptor's data to the matching language under _syncRoot; when the
        /// language key is not in _languageIndices, neither table nor the queue is touched.
        /// </summary>
        public bool J(byte[] descriptorData, int offset, CIB descriptor)
        {
            int languageIndex = default(int);
            DUB check = HUB.J<byte>(HUB.J<CIB>(HUB.J<byte[]>(DUB.get_J(), descriptorData), descriptor), descriptorData, offset, descriptor.get_J());
            bool result;
            object syncRoot;
            OKN.J(syncRoot = _syncRoot);
            try
            {
                if (!XTN.J(_languageIndices, descriptor.get_J(), ref languageIndex))
                {
                    result = OJN.J(1632) != 0;
                }
                else
                {
                    int start = _languageOffsets[languageIndex];
                    int end = _languageOffsets[languageIndex + OJN.J(1636)];
                    int count = end - start;
                    // Copies this language's slice between the two tables through VLN.J, then
                    // resets every entry in _updatedEntries for the slice, so entries the
                    // descriptor does not report fall back to their initial value.
                    VLN.J(_updatedEntries, start, _entries, start, count);
                    for (int i = start; i < end; i += OJN.J(1640))
                    {
                        InitializeEntry(ref _updatedEntries[i]);
                    }
                    int[] ranges = _ranges[languageIndex];
                    // The descriptor parses the data and invokes this callback per interface.
                    // Interfaces with an empty range are skipped. Each entry the interface decodes
                    // through K is stored at the interface's base offset plus the entry's own
                    // index.
                    descriptor.J(descriptorData, offset, new AIB((data, dataOffset, descriptorInterface, interfaceIndex) =>
                    {
                        int first = ranges[interfaceIndex];
                        int last = ranges[interfaceIndex + OJN.J(5228)];
                        if (first == last)
                        {
                            return;
                        }
                        int entryCount = descriptorInterface.get_L();
                        for (int e = OJN.J(5232); e < entryCount; e += OJN.J(5236))
                        {
                            KFB entry;
                            if (descriptorInterface.K(data, dataOffset, e, out entry))
                            {
                                _updatedEntries[first + entry.get_K()] = entry;
                            }
                        }
                    }));
                    // Only positions inside this language's slice are queued, in ascending order,
                    // and only when the two tables' values differ.
                    CTN.J(_updatedIndices);
                    for (int j = start; j < end; j += OJN.J(1644))
                    {
                        KFB previous = _entries[j];
                        KFB updated = _updatedEntries[j];
                        if (previous.J() != updated.J())
                        {
                            RTN.J(_updatedIndices, j);
                        }
                    }
                    result = OJN.J(1648) != 0;
                }
            }
            finally
            {
                UKN.J(syncRoot);
            }
            return result;
        }

        /// <summary>
        /// Reads without taking _syncRoot; index is an absolute position across all languages.
        /// </summary>
        public KFB J(int index)
        {
            return _entries[index];
        }

        public KFB K(int index)
        {
            return _updatedEntries[index];
        }

        /// <summary>
        /// Returns the next queued changed index under the lock, or a constant when the queue is
        /// empty.
        /// </summary>
        public int J()
        {
            int result;
            object syncRoot;
            OKN.J(syncRoot = _syncRoot);
            try
            {
                int index;
                if (!HasUpdates)
                {
                    index = OJN.J(1652);
                }
                else
                {
                    index = YTN.J(_updatedIndices);
                }
                result = index;
            }
            finally
            {
                UKN.J(syncRoot);
            }
            return result;
        }

        public JFB get_J()
        {
            return _parent;
        }

        /// <summary>
        /// Total number of entries across all languages.
        /// </summary>
        public int get_K()
        {
            return _updatedEntries.Length;
        }

        public bool HasUpdates
        {
            get
            {
                return WTN.J(_updatedIndices) > OJN.J(1656);
            }
        }
    }
}
