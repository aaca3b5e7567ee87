/*
 * Flattens every input report of a descriptor into one array of CompiledResult slots, one per
 * usage, then decodes raw report buffers into those slots and records which ones changed. The
 * constructor builds two boundary tables, one per report and one per data item, so that Compile
 * can find a report's slot range by its ID and each item's slice within it. Compile snapshots the
 * report's old values, resets and refills them from the buffer, and queues the indexes whose raw
 * value differs. DequeueChangedResult then hands those indexes out one at a time under the same
 * lock.
 */
namespace HidSharp
{
    public sealed class CompiledState
    {
        ReportDescriptorWithSubElements _orginalState;
        /// <summary>
        /// Receives the values a report held before its most recent Compile; GetResultAfterCompile
        /// reads from here.
        /// </summary>
        CompiledResult[] _resultsAfterCompile;
        /// <summary>
        /// Holds the values decoded by the most recent Compile, or the reset values before any
        /// Compile; GetResultBeforeCompile reads from here.
        /// </summary>
        CompiledResult[] _cachedResults;
        System.Collections.Generic.Queue<int> _changedItems;
        /// <summary>
        /// For each input report, the result index where each data item begins, plus a final end
        /// entry, so item k spans entries k to k+1.
        /// </summary>
        int[][] _collectionItems;
        /// <summary>
        /// Starts with 0 and gains one entry per input report, so report i spans entries i to i+1.
        /// For example, three reports giving 4, 0 and 2 results produce 0, 4, 4, 6.
        /// </summary>
        int[] _reportTypeBounds;
        /// <summary>
        /// Maps a report ID to its position among the input reports only; if two input reports
        /// share an ID, the later one wins.
        /// </summary>
        System.Collections.Generic.Dictionary<byte, int> _reportIdToIndex;
        object _changeLock;
        
        public CompiledState(ReportDescriptorWithSubElements orginalState)
        {
            Check.IsNotNull(orginalState);
            _orginalState        = orginalState;
            _changedItems        = new System.Collections.Generic.Queue<int>();
            _reportIdToIndex     = new System.Collections.Generic.Dictionary<byte, int>();

            var resultIndex                 = 0;
            
            var collectionItems             = new System.Collections.Generic.List<int[]>();
            var reportTypeBounds            = new System.Collections.Generic.List<int> { 0 };
            var compiledResults             = new System.Collections.Generic.List<CompiledResult>();
            
            var reportIndex                 = 0;
            foreach (var report in orginalState.InputReports)
            {
                _reportIdToIndex[report.ReportId] = reportIndex;
                var reportItems             = new System.Collections.Generic.List<int> { resultIndex };
                foreach (var item in report.DataItems)
                {
                    var elementCount        = item.ElementCount;
                    var usageCount          = item.Usages.Count;

                    // Slots are created only when usages line up one-to-one: for arrays with the
                    // count of values in the logical range (minimum 1 to maximum 3 needs 3
                    // usages), for variables with the element count. Otherwise the item gets no
                    // slots but still gets a boundary.
                    if (item.IsArray ? item.LogicalMaximum - item.LogicalMinimum + 1 == usageCount : elementCount == usageCount)
                    {
                        for (var i = 0; i < usageCount; i += 1)
                        {
                            var result      = new CompiledResult { DataItem = item, BitOffset = i };
                            
                            ResetValue(ref result);
                            compiledResults.Add(result);

                            resultIndex    += 1;
                        }
                    }
                    
                    // Added even when no slots were created, which leaves an empty range that
                    // Compile skips.
                    reportItems   .Add(resultIndex);
                }

                collectionItems   .Add(reportItems.ToArray());
                reportTypeBounds  .Add(resultIndex);

                ++reportIndex;
            }
            
            // CompiledResult is a struct, so the two ToArray calls give independent copies of
            // every slot.
            _resultsAfterCompile     = compiledResults.ToArray();
            _cachedResults           = compiledResults.ToArray();
            _collectionItems         = collectionItems.ToArray();
            _reportTypeBounds        = reportTypeBounds.ToArray();
            _changeLock              = new object();
        }

        void ResetValue(ref CompiledResult result)
        {
            // One past LogicalMaximum lies outside the item's logical range, so an unread variable
            // slot keeps a value that a reading inside that range cannot equal.
            result.SetPreExecute(result.DataItem.IsArray ? 0 : result.DataItem.LogicalMaximum + 1);
        }

        /// <summary>
        /// Returns false, leaving all state including the change queue untouched, when the
        /// descriptor's ReportId is not among the input reports.
        /// </summary>
        public bool Compile(byte[] reportBuffer, int offset, ReportDescriptor descriptor)
        {
            Check.IsNotNull(reportBuffer);
            Check.IsNotNull(descriptor);
            Check.IsInRange(reportBuffer, offset, descriptor.Length);
            
            int index;
            bool result;
            
            lock (_changeLock)
            {
                if (!_reportIdToIndex.TryGetValue(descriptor.ReportId, out index))
                {
                    result               = false;
                }
                else
                {
                    var start            = _reportTypeBounds[index];
                    var end              = _reportTypeBounds[index + 1];
                    var reportLength     = end - start;
                    
                    // Only this report's range is copied, so other reports keep their own earlier
                    // values.
                    System.Array.Copy(_cachedResults, start, _resultsAfterCompile, start, reportLength);

                    for (var i = start; i < end; i += 1)
                    {
                        // Resetting first means that elements the buffer does not supply end at
                        // their reset value instead of a stale one.
                        ResetValue(ref _cachedResults[i]);
                    }

                    var items            = _collectionItems[index];
                    descriptor.ForEachDataItem(reportBuffer, offset, (buffer, bufferOffset, dataItem, dataItemIndex) =>
                    {
                        var itemStart    = items[dataItemIndex];
                        var itemEnd      = items[dataItemIndex + 1];
                        if (itemStart == itemEnd)
                        {
                            return;
                        }

                        for (int elementCount = dataItem.ElementCount, j = 0; j < elementCount; j += 1)
                        {
                            CompiledResult value;
                            if (dataItem.TryReadValue(buffer, bufferOffset, j, out value))
                            {
                                // The slot is chosen by the BitOffset that TryReadValue puts in
                                // the value, not by the element index j.
                                _cachedResults[itemStart + value.BitOffset] = value;
                            }
                        }
                    });

                    // Changes queued by an earlier Compile and not yet dequeued are discarded
                    // here.
                    _changedItems.Clear();
                    for (var i = start; i < end; i += 1)
                    {
                        var a            = _resultsAfterCompile[i];
                        var b            = _cachedResults   [i];
                        
                        // Only raw values are compared, and each index is queued at most once per
                        // Compile.
                        if (a.PreExecute() != b.PreExecute())
                        {
                            _changedItems.Enqueue(i);
                        }
                    }

                    result               = true;
                }
            }
            
            return result;
        }
        
        public CompiledResult GetResultAfterCompile(int index)
        {
            return _resultsAfterCompile[index];
        }

        public CompiledResult GetResultBeforeCompile(int index)
        {
            return _cachedResults[index];
        }

        /// <summary>
        /// Returns -1 when the queue is empty.
        /// </summary>
        public int DequeueChangedResult()
        {
            lock (_changeLock)
            {
                if (!HasChanged)
                {
                    return -1;
                }

                return _changedItems.Dequeue();
            }
        }

        public ReportDescriptorWithSubElements OriginalState
        {
            get
            {
                return _orginalState;
            }
        }
        
        /// <summary>
        /// Total slot count across all input reports; indexes passed to the Get methods run from 0
        /// to Count - 1.
        /// </summary>
        public int Count
        {
            get
            {
                return _cachedResults.Length;
            }
        }
        
        public bool HasChanged
        {
            get
            {
                return _changedItems.Count > 0;
            }
        }
    }
}
