/*
 * DVJ holds an ordered list of ZVJ items, a leading byte VS and a cached byte length GS built from
 * the items' bit sizes. Both XS overloads walk a buffer that starts with VS, handing each item its
 * running bit offset to a callback. KS allocates or prepares such a buffer and then runs the same
 * walk. The nested ItemList links each item back to its DVJ through ZA and calls QS after every
 * change.
 */
namespace A {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	public sealed class DVJ {
		private bool _lengthValid;
		private int _length;
		private RJJ _owner;
		private IList<ZVJ> _items;
		private byte _reportId;
		private IDJ _kind;

		public DVJ() {
			this.HS = new ItemList(this);
		}

		/// <summary>
		/// Flattens every item's JU.XS() sequence in list order; the result is lazy, so it reflects
		/// the list as it is when enumerated.
		/// </summary>
		public IEnumerable<uint> CS() {
			IList<ZVJ> items = this.HS;
			return items.SelectMany((ZVJ item) => item.JU.XS());
		}

		public void XS(byte[] buffer, int offset, YVJ callback) {
			MQJ.TS<YVJ>(MQJ.ZS<byte>(MQJ.TS<byte[]>(FQJ.NS, buffer), buffer, offset, this.GS), callback);

			// A buffer whose first byte is not VS is rejected before any item is visited.
			if (buffer[offset] != this.VS) {
				throw new ArgumentException(MPJ.SS(10627), MPJ.SS(2647));
			}

			int bitOffset = (offset + BPJ.TS(5684)) * BPJ.TS(5688);
			IList<ZVJ> items = this.HS;
			int count = items.Count;
			for (int index = BPJ.TS(5692); index < count; index += BPJ.TS(5696)) {
				ZVJ item = items[index];
				JEJ.SS(callback, buffer, bitOffset, item, index);
				// Items sit back to back, so each item's bit width UT moves the offset to where
				// the next item starts.
				bitOffset += item.UT;
			}
		}

		public void XS(byte[] buffer, int offset, RVJ callback) {
			// Adapts an RVJ callback: for each item, every value index below TT is tried with MU,
			// and only values MU reports as found reach the callback.
			this.XS(buffer, offset, (data, bitOffset, item, index) => {
				for (int count = item.TT, valueIndex = BPJ.TS(7516); valueIndex < count; valueIndex += BPJ.TS(7520)) {
					CJJ value;
					if (item.MU(data, bitOffset, valueIndex, out value)) {
						HEJ.SS(callback, value);
					}
				}
			});
		}

		public byte[] KS(YVJ callback) {
			byte[] buffer = new byte[this.GS];
			this.KS(buffer, BPJ.TS(5700), callback);
			return buffer;
		}

		public void KS(byte[] buffer, int offset, YVJ callback) {
			MQJ.ZS<byte>(FQJ.NS, buffer, offset, this.GS);
			buffer[offset] = this.VS;
			// Part of the span is zeroed after VS is written, so bits that no callback writes come
			// out as zero.
			Array.Clear(buffer, offset + BPJ.TS(5704), this.GS - BPJ.TS(5708));
			// VS is written first so the check in the read walk passes on this buffer.
			this.XS(buffer, offset, callback);
		}

		internal void QS() {
			// ItemList calls this after every change, so the flag UpdateLength tests is reassigned
			// and GS is recomputed on its next read.
			this._lengthValid = BPJ.TS(5712) != 0;
		}

		private void UpdateLength() {
			if (this._lengthValid) {
				return;
			}

			int bits = BPJ.TS(5716);
			foreach (ZVJ item in this.HS) {
				bits += item.UT;
			}

			// Turns the summed item bits into a byte count using constants; the result stays
			// cached until QS runs again.
			this._length = (bits + BPJ.TS(5720)) / BPJ.TS(5724) + BPJ.TS(5728);
			this._lengthValid = BPJ.TS(5732) != 0;
		}

		public RJJ IS {
			get {
				return _owner;
			}

			internal set {
				_owner = value;
			}
		}

		public IList<ZVJ> HS {
			get {
				return _items;
			}

			private set {
				_items = value;
			}
		}

		public int GS {
			get {
				this.UpdateLength();
				return _length;
			}
		}

		public byte VS {
			get {
				return _reportId;
			}

			set {
				_reportId = value;
			}
		}

		public IDJ PS {
			get {
				return _kind;
			}

			set {
				_kind = value;
			}
		}

		private sealed class ItemList: Collection<ZVJ> {
			private readonly DVJ _report;

			public ItemList(DVJ report) {
				this._report = report;
			}

			protected override void ClearItems() {
				foreach (ZVJ item in this) {
					item.ZA = null;
				}

				base.ClearItems();
				this._report.QS();
			}

			protected override void InsertItem(int index, ZVJ item) {
				// The condition passed with the item is item.ZA == null, the same rule SetItem
				// applies.
				MQJ.NS(MQJ.TS<ZVJ>(FQJ.NS, item), item.ZA == null);

				item.ZA = this._report;
				base.InsertItem(index, item);
				this._report.QS();
			}

			protected override void RemoveItem(int index) {
				this[index].ZA = null;
				base.RemoveItem(index);
				this._report.QS();
			}

			protected override void SetItem(int index, ZVJ item) {
				// The same checks as an insert apply, except that an item may replace itself.
				MQJ.NS(MQJ.TS<ZVJ>(FQJ.NS, item), item.ZA == null || this[index] == item);

				// The old item is detached before the new one is attached, so when an item
				// replaces itself it still ends up pointing at this list's DVJ.
				this[index].ZA = null;
				item.ZA = this._report;
				base.SetItem(index, item);
				this._report.QS();
			}
		}
	}
}
