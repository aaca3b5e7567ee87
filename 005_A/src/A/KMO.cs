/*
 * Models one report as a leading report-id byte followed by an ordered list of BNO items packed
 * bit by bit. The private XMO list keeps each item's Report pointing at the owning KMO and calls
 * Invalidate on every change. Length is then recomputed lazily from the items' TotalBits the next
 * time it is read. Visit walks the items in order and hands each one its starting bit offset
 * through a DNO. Read is built on Visit. Write stamps ReportId, clears the region after it and
 * then runs Visit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace A
{
    public sealed class KMO
    {
        private sealed class XMO : Collection<BNO>
        {
            private KMO report;

            public XMO(KMO report)
            {
                this.report = report;
            }

            /// <summary>
            /// Report is cleared on every item before the base clear, because afterwards the items
            /// can no longer be enumerated.
            /// </summary>
            protected override void ClearItems()
            {
                var enumerator = GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        var item = enumerator.Current;
                        item.Report = null;
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
                base.ClearItems();
                report.Invalidate();
            }

            protected override void InsertItem(int index, BNO item)
            {
                // The condition item.Report == null goes to RQO.EX along with the item. Report is
                // set before insertion, and Invalidate follows so the next Length read counts the
                // new item.
                RQO.EX(RQO.EX<BNO>(ZQO.EX, item), item.Report == null);
                item.Report = report;
                base.InsertItem(index, item);
                report.Invalidate();
            }

            protected override void RemoveItem(int index)
            {
                // The item is detached while base[index] still refers to it.
                base[index].Report = null;
                base.RemoveItem(index);
                report.Invalidate();
            }

            protected override void SetItem(int index, BNO item)
            {
                // Putting an item back into its own slot is allowed through the item ==
                // base[index] clause. The old item is detached first, so when it is the same item
                // it ends up attached again.
                RQO.EX(RQO.EX<BNO>(ZQO.EX, item), item.Report == null || item == base[index]);
                base[index].Report = null;
                item.Report = report;
                base.SetItem(index, item);
                report.Invalidate();
            }
        }

        private bool lengthValid;

        private int length;

        private QGO owner;

        private IList<BNO> items;

        private byte reportId;

        private THO kind;

        public KMO()
        {
            items = new XMO(this);
        }

        /// <summary>
        /// Concatenates, in list order, the uint sequences that each item yields as HGO through
        /// KX.KX(). SelectMany is lazy, so later list changes show up when the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<uint> GetAllValues()
        {
            var dataItems = items;
            return dataItems.SelectMany<BNO, uint>(item => ((HGO)item).KX.KX());
        }

        /// <summary>
        /// The first bit offset is derived from offset with two constants. Each item then receives
        /// the running offset, which advances by that item's TotalBits, so items of 8, 4 and 12
        /// bits start at b, b+8 and b+12.
        /// </summary>
        public void Visit(byte[] buffer, int offset, DNO visitor)
        {
            RQO.EX<DNO>(RQO.EX<byte>(RQO.EX<byte[]>(ZQO.EX, buffer), (IList<byte>)buffer, offset, Length), visitor);
            // A buffer whose first byte differs from ReportId is rejected before any item is
            // visited.
            if (buffer[offset] != ReportId)
            {
                throw new ArgumentException(YIO.EX(12336), YIO.EX(3161));
            }
            var bitOffset = (offset + VIO.EX(6036)) * VIO.EX(6040);
            var dataItems = items;
            for (int count = dataItems.Count, index = VIO.EX(6044); index < count; index += VIO.EX(6048))
            {
                var item = dataItems[index];
                ZLO.EX(visitor, buffer, bitOffset, item, index);
                bitOffset += item.TotalBits;
            }
        }

        public void Read(byte[] buffer, int offset, EMO handler)
        {
            Visit(buffer, offset, new DNO((data, bitOffset, item, itemIndex) =>
            {
                // Every element index of every item is tried, and only values for which
                // TryReadValue returns true reach handler through ULO.EX.
                for (int count = item.ElementCount, index = VIO.EX(7880); index < count; index += VIO.EX(7884))
                {
                    FGO value;
                    if (item.TryReadValue(data, bitOffset, index, out value))
                    {
                        ULO.EX(handler, value);
                    }
                }
            }));
        }

        public byte[] Write(DNO writer)
        {
            // The array is sized from Length, so it always matches the items' current total size.
            var buffer = new byte[Length];
            Write(buffer, VIO.EX(6052), writer);
            return buffer;
        }

        public void Write(byte[] buffer, int offset, DNO writer)
        {
            RQO.EX<byte>(ZQO.EX, (IList<byte>)buffer, offset, Length);
            // ReportId must be written before Visit runs, because Visit compares buffer[offset]
            // with it and throws on a mismatch.
            buffer[offset] = ReportId;
            // Clearing first means bits the writer does not touch read as zero rather than as
            // earlier contents.
            Array.Clear(buffer, offset + VIO.EX(6056), Length - VIO.EX(6060));
            Visit(buffer, offset, writer);
        }

        /// <summary>
        /// Only resets the flag; the summing is deferred to UpdateLength on the next Length read.
        /// </summary>
        internal void Invalidate()
        {
            lengthValid = VIO.EX(6064) != 0;
        }

        private void UpdateLength()
        {
            if (lengthValid)
            {
                return;
            }
            var bits = VIO.EX(6068);
            IEnumerator<BNO> enumerator = items.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    bits += item.TotalBits;
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            // The byte length is derived from the summed bits with constants and cached until the
            // next Invalidate.
            length = (bits + VIO.EX(6072)) / VIO.EX(6076) + VIO.EX(6080);
            lengthValid = VIO.EX(6084) != 0;
        }

        public QGO Owner
        {
            get
            {
                return owner;
            }
            [DebuggerStepThrough]
            internal set
            {
                owner = value;
            }
        }

        /// <summary>
        /// Returns the XMO itself, so outside adds, removals and replacements still pass through
        /// its attach and invalidate hooks.
        /// </summary>
        public IList<BNO> DataItems
        {
            [DebuggerStepThrough]
            get
            {
                return items;
            }
            [DebuggerStepThrough]
            private set
            {
                items = value;
            }
        }

        public int Length
        {
            get
            {
                UpdateLength();
                return length;
            }
        }

        public byte ReportId
        {
            [DebuggerStepThrough]
            get
            {
                return reportId;
            }
            [DebuggerStepThrough]
            set
            {
                reportId = value;
            }
        }

        public THO Kind
        {
            [DebuggerStepThrough]
            get
            {
                return kind;
            }
            [DebuggerStepThrough]
            set
            {
                kind = value;
            }
        }
    }
}
