/*
 * KVJ is one variable-length item: a prefix byte packing a size code, a type FS and a tag GS,
 * followed by data bytes in QS. RS parses one item from a byte range and returns how many bytes it
 * used, and CS repeats RS to yield items lazily. XS and KS do the reverse and append the prefix
 * and data bytes to a list. IS and HS read and write the data bytes as unsigned and signed
 * numbers, and MS decides whether an item is written at all.
 */
namespace A {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public sealed class KVJ {
		private IList<byte> _data;
		private byte _tag;
		private HDJ _type;

		public KVJ() {
			this.QS = new List<byte>();
		}

		public override string ToString() {
			// The three typed views VS, PS and ES all reinterpret the same tag byte GS; FS picks
			// which view is printed next to IS.
			switch (this.FS) {
				case HDJ.SS:
					return string.Format("{0}/{1}", this.VS, this.IS);
				case HDJ.TS:
					return string.Format("{0}/{1}", this.PS, this.IS);
				case HDJ.NS:
					return string.Format("{0}/{1}", this.ES, this.IS);
				default:
					return this.GS.ToString();
			}
		}

		/// <summary>
		/// RS calls this first, so parsing into a reused instance leaves no data, tag or type from
		/// the previous item.
		/// </summary>
		public void AS() {
			this.QS.Clear();
			this.GS = (byte)BPJ.TS(5736);
			this.FS = (HDJ)(byte)BPJ.TS(5740);
		}

		private byte GetDataByte(int index) {
			// Indexes outside the data return a constant byte, so IS can read items shorter than
			// its widest form.
			if (index < BPJ.TS(5744) || index >= this.QS.Count) {
				return (byte)BPJ.TS(5748);
			}

			return this.QS[index];
		}

		private static byte ReadByte(IList<byte> bytes, ref int offset, ref int count) {
			if (count <= BPJ.TS(5752)) {
				return (byte)BPJ.TS(5756);
			}

			// The count is reduced even when the offset is out of range, so RS reports the
			// declared size as consumed even on short input.
			count -= BPJ.TS(5760);

			if (offset < BPJ.TS(5764) || offset >= bytes.Count) {
				return (byte)BPJ.TS(5768);
			}

			int index = offset;
			offset += BPJ.TS(5772);
			return bytes[index];
		}

		public int RS(IList<byte> bytes, int offset, int count) {
			MQJ.ZS<byte>(FQJ.NS, bytes, offset, count);

			this.AS();

			int startCount = count;

			int prefix = ReadByte(bytes, ref offset, ref count);
			int size = prefix & BPJ.TS(5776);

			// One size code is remapped to a different byte count; XS maps that count back when it
			// writes the prefix.
			if (size == BPJ.TS(5780)) {
				size = BPJ.TS(5784);
			}

			this.FS = (HDJ)(byte)((prefix >> BPJ.TS(5788)) & BPJ.TS(5792));
			this.GS = (byte)(prefix >> BPJ.TS(5796));

			for (int index = BPJ.TS(5800); index < size; index += BPJ.TS(5804)) {
				this.QS.Add(ReadByte(bytes, ref offset, ref count));
			}

			// The bytes used are the drop in the remaining count, that is, the prefix plus the
			// declared data size.
			return startCount - count;
		}

		public static IEnumerable<KVJ> CS(IList<byte> bytes, int offset, int count) {
			MQJ.ZS<byte>(FQJ.NS, bytes, offset, count);

			// Each pass moves offset and count on by the length RS returns; items are built only
			// when the sequence is enumerated.
			while (count > BPJ.TS(7552)) {
				KVJ item = new KVJ();
				int length = item.RS(bytes, offset, count);
				offset += length;
				count -= length;
				yield return item;
			}
		}

		public void XS(IList<byte> buffer) {
			MQJ.TS<IList<byte>>(FQJ.NS, buffer, MPJ.SS(2647));
			if (buffer == null) {
				throw new ArgumentNullException(MPJ.SS(2647));
			}

			// Items for which MS is false write nothing, not even a prefix.
			if (!this.MS) {
				return;
			}

			int size = this.WS;

			// Writes the counterpart of the prefix RS reads: the size field, FS and GS each go to
			// the bit position RS reads them from.
			buffer.Add((byte)(((size == BPJ.TS(5812)) ? BPJ.TS(5816) : size) | (byte)this.FS << BPJ.TS(5820) | this.GS << BPJ.TS(5824)));

			foreach (byte value in this.QS) {
				buffer.Add(value);
			}
		}

		public static void KS(IEnumerable<KVJ> items, IList<byte> buffer) {
			MQJ.TS<IEnumerable<KVJ>>(MQJ.TS<IList<byte>>(FQJ.NS, buffer, MPJ.SS(2647)), items, MPJ.SS(5601));

			foreach (KVJ item in items) {
				item.XS(buffer);
			}
		}

		public IList<byte> QS {
			get {
				return _data;
			}

			private set {
				_data = value;
			}
		}

		public int WS {
			get {
				return this.MS ? this.QS.Count : BPJ.TS(5828);
			}
		}

		public uint IS {
			get {
				// Combines data bytes at increasing shifts into one unsigned value; missing bytes
				// come from GetDataByte's default, and an item for which MS is false yields a
				// constant.
				return this.MS ? (uint)(this.GetDataByte(BPJ.TS(5836)) | this.GetDataByte(BPJ.TS(5840)) << BPJ.TS(5844) | this.GetDataByte(BPJ.TS(5848)) << BPJ.TS(5852)) | (uint)this.GetDataByte(BPJ.TS(5856)) << BPJ.TS(5860) : (uint)BPJ.TS(5832);
			}

			set {
				this.QS.Clear();
				// The low byte is always stored; one more byte is added above the first threshold
				// and two more above the second, so the length follows the value's size.
				this.QS.Add((byte)value);

				if (value > (uint)BPJ.TS(5864)) {
					this.QS.Add((byte)(value >> BPJ.TS(5868)));
				}

				if (value > (uint)BPJ.TS(5872)) {
					this.QS.Add((byte)(value >> BPJ.TS(5876)));
					this.QS.Add((byte)(value >> BPJ.TS(5880)));
				}
			}
		}

		public int HS {
			get {
				if (!this.MS) {
					return BPJ.TS(5884);
				}

				// The data length picks the cast, so the same bytes come back sign-extended at a
				// width matching their count.
				if (this.QS.Count == BPJ.TS(5888)) {
					return (int)this.IS;
				}

				if (this.QS.Count == BPJ.TS(5892)) {
					return (short)this.IS;
				}

				if (this.QS.Count == BPJ.TS(5896)) {
					return (sbyte)this.IS;
				}

				return BPJ.TS(5900);
			}

			set {
				if (value == 0) {
					this.IS = (uint)value;
					return;
				}

				if (value >= BPJ.TS(5904) && value <= BPJ.TS(5908)) {
					this.IS = (uint)(byte)value;

					// Inside a range, values below a bound get constant bytes appended, which
					// changes the length and so the cast the getter uses.
					if (value < BPJ.TS(5912)) {
						this.QS.Add((byte)BPJ.TS(5916));
					}

					return;
				}

				if (value >= BPJ.TS(5920) && value <= BPJ.TS(5924)) {
					this.IS = (uint)(ushort)value;

					if (value < BPJ.TS(5928)) {
						this.QS.Add((byte)BPJ.TS(5932));
						this.QS.Add((byte)BPJ.TS(5936));
					}

					return;
				}

				this.IS = (uint)value;
			}
		}

		public byte GS {
			get {
				return _tag;
			}

			set {
				_tag = value;
			}
		}

		public YKJ VS {
			get {
				return (YKJ)this.GS;
			}

			set {
				this.GS = (byte)value;
			}
		}

		public QKJ PS {
			get {
				return (QKJ)this.GS;
			}

			set {
				this.GS = (byte)value;
			}
		}

		public EVJ ES {
			get {
				return (EVJ)this.GS;
			}

			set {
				this.GS = (byte)value;
			}
		}

		public HDJ FS {
			get {
				return _type;
			}

			set {
				_type = value;
			}
		}

		public bool MS {
			get {
				// When BS holds, the result is a constant and the data length is not checked.
				if (this.BS) {
					return BPJ.TS(5956) != 0;
				}

				if (this.QS.Count == 0 || this.QS.Count == BPJ.TS(5940) || this.QS.Count == BPJ.TS(5944)) {
					return BPJ.TS(5952) != 0;
				}

				return this.QS.Count == BPJ.TS(5948);
			}
		}

		public bool BS {
			get {
				// Applies only when both the tag and the type equal specific constants; then the
				// result depends on the data length alone.
				if (this.GS == BPJ.TS(5960) && (byte)this.FS == BPJ.TS(5964)) {
					return (this.QS.Count < BPJ.TS(5968) ? 1 : 0) == BPJ.TS(5972);
				}

				return BPJ.TS(5976) != 0;
			}
		}
	}
}
