using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Security;

#pragma warning disable 1591

namespace A
{
	/// <summary>
	/// Represents a physical Item.
	/// </summary>
	public sealed class QAP : ABP
	{
		public int YO(byte[] b, int c
			, int d)
		{
			uint e = WO(b, c, d);
			if (PM) { return EBP.ON(this, e); }
			return (int)e;
		}

		// Reads an item element from a bit field.
		public uint WO(byte[] b, int c
			, int d)
		{
			// Checks the buffer and that the element index lies within the report count before any
			// bits are read.
			YUP m = IUP.DN(IUP.ON(YUP.FN, b)
				, NM, d, DSP.ON(5796));

			uint e = (uint)DSP.ON(5800);
			// At most a fixed number of bits is gathered, so a report size wider than the result
			// type is cut off rather than overflowing.
			int f = Math.Min(OM, DSP.ON(5804));
			// The element's bits start after d whole elements, each OM bits wide, counted from bit
			// offset c.
			c += d * OM;
			for (int g = DSP.ON(5808); g < f; g += DSP.ON(5840))
			{
				// Splits the running bit offset into a byte index and a mask for the bit within
				// that byte, reading least significant bit first.
				int h = c >> DSP.ON(5812);
				var i = (byte)(DSP.ON(5816) << (c & DSP.ON(5820) & DSP.ON(5824)));
				e |= (uint)((b[h] & i) != 0 ? DSP.ON(5832) << (g & DSP.ON(5836)) : DSP.ON(5828));
				c += DSP.ON(5844);
			}
			return e;
		}

		/// <summary>
		/// Attempts to retrieve a dynamic value from a bit field.
		/// </summary>
		public bool TO(byte[] b, int c
			, int d, out NPP e)
		{
			// The output is reset first so a false return never leaves stale data in it.
			e = default(NPP);
			int f = YO(b, c, d);
			if (!LM)
			{
				e.JN = this;
				e.RN = d;
				e.DN(f);
			}
			else
			{
				// For array items the read value selects an entry; a negative result means no
				// entry, so nothing is reported.
				int g = EBP.MN(this, f);
				if (g < DSP.ON(5848))
				{
					return DSP.ON(5852) != 0;
				}
				e.JN = this;
				e.RN = g;
				e.DN(DSP.ON(5856));
			}
			return DSP.ON(5860) != 0;
		}

		/// <summary>
		/// Sets an item element in a bit field.
		/// </summary>
		public void AO(byte[] b, int c
			, int d, int e)
		{
			// Signed items are converted back to raw bits before writing, so YO and AO round-trip
			// the same value.
			GO(b, c, d, PM
				? (uint)EBP.KN(this, e)
				: (uint)e
			);
		}

		public void GO(byte[] b, int c
			, int d, uint e)
		{
			YUP g = IUP.DN(IUP.ON(YUP.FN, b)
				, NM
				, d
				, DSP.ON(5864)
			);

			int f = Math.Min(OM, DSP.ON(5868));
			c += d * OM;
			for (int h = DSP.ON(5872); h < f; h += DSP.ON(5904))
			{
				int i = c >> DSP.ON(5876);
				uint k = (uint)(DSP.ON(5880) << (c & DSP.ON(5884) & DSP.ON(5888)));
				// Each source bit either sets or clears its target bit, so neighbouring fields in
				// the same byte keep their bits.
				if ((e & DSP.ON(5892) << (h & DSP.ON(5896))) != DSP.ON(5900))
				{
					b[i] |= (byte)k;
				}
				else
				{
					b[i] &= (byte)~k;
				}
				c += DSP.ON(5908);
			}
		}

		private void SO()
		{
			// The total bit size is recomputed and the owning report is told its cached byte
			// length is stale.
			UN = NM * OM;

			if (SM != null)
			{
				SM.VN();
			}
		}

		private void HO()
		{
			// The scale factor is ten raised to the unit exponent, and the physical limits and
			// range are stored already scaled; for example, a minimum of 5 with exponent -2 gives
			// 0.05.
			XN = Math.Pow(DSP.EN(5912), FD);
			YN = AM - TM;

			WN = TM * ND;
			TN = AM * ND;
			AN = IM - YM;
		}

		/// <summary>
		/// Gets the total size of the input needed for this physical Item, in bits.
		/// </summary>
		public int FM
		{
			get
			{
				return UN;
			}
		}

		/// <summary>
		/// Gets or sets the number of times this physical Item is reported consecutively, specified by 
		/// the <c>ReportCount</c> directive.
		/// </summary>
		public int NM
		{
			get
			{
				return ZN;
			}
			set
			{
				// Report count and report size are both checked before storing, and each change
				// invalidates the cached size.
				YUP f = IUP.NN(YUP.FN, value, MSP.NN(3917));
				ZN = value;
				SO();
			}
		}

		/// <summary>
		/// Gets or sets the number of bits that the physical Item occupies, specified by the <c>ReportSize</c> 
		/// directive.
		/// </summary>
		public int OM
		{
			get
			{
				return QN;
			}
			set
			{
				YUP f = IUP.NN(YUP.FN, value, MSP.NN(3917));
				QN = value;
				SO();
			}
		}

		/// <summary>
		/// Gets or sets the flags associated with this physical Item.
		/// </summary>
		public KUP MM
		{
			get
			{
				return GN;
			}
			set
			{
				GN = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value data is constant or variable.
		/// </summary>
		public bool EM
		{
			get
			{
				return (DSP.ON(5920) == ((int)MM & DSP.ON(5924)) ? 1 : 0) == DSP.ON(5928);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value data changes in a relative fashion.
		/// </summary>
		public bool KM
		{
			get
			{
				return (DSP.ON(5932) == ((int)MM & DSP.ON(5936)));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the item data is an array rather than a variable value.
		/// </summary>
		public bool LM
		{
			get
			{
				return (JM ? 1 : 0) == DSP.ON(5940);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the item data is a variable value.
		/// </summary>
		public bool JM
		{
			get
			{
				return (DSP.ON(5944) == ((int)MM & DSP.ON(5948)) ? 1 : 0) == DSP.ON(5952);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the physical Item is treated as a single-bit or array field.
		/// </summary>
		public bool RM
		{
			get
			{
				// A one-bit item is always treated as a single-bit field, whatever its array or
				// variable flags say.
				return OM == DSP.ON(5956) ? DSP.ON(5960) != 0 : LM;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value data represents data or preferred state or no state.
		/// </summary>
		public bool VM
		{
			get
			{
				return (DSP.ON(5964) == ((int)MM & DSP.ON(5968)) ? 1 : 0) == DSP.ON(5972);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the numerical data is a range.
		/// </summary>
		public bool ZM
		{
			get
			{
				return (QM ? 1 : 0) == DSP.ON(5976);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the range limits are dynamic.
		/// </summary>
		public bool QM
		{
			get
			{
				return (DSP.ON(5980) == ((int)MM & DSP.ON(5984)) ? 1 : 0) == DSP.ON(5988);
			}
		}

		/// <summary>
		/// Gets the datatype of this physical Item as determined by the directives applied to it.
		/// </summary>
		public IBP BM
		{
			get
			{
				if (!VM)
				{
					if (RM)
					{
						if (ZM && KM)
						{
							return (IBP)DSP.ON(5992);
						}
						if (ZM && !KM)
						{
							return (IBP)DSP.ON(5996);
						}
						if (QM && KM)
						{
							return (IBP)DSP.ON(6000);
						}
					}
					else if (JM)
					{
						// A variable item maps to this type only when its flags, bit size and a
						// symmetric logical range around zero all match; otherwise the default
						// type is returned.
						if (QM && KM && OM >= DSP.ON(6004) 
							&& -CM == UM && UM >= DSP.ON(6008) 
							&& UM == DSP.ON(6012))
						{
							return (IBP)DSP.ON(6016);
						}
					}
				}
				return (IBP)DSP.ON(6020);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use a 32-bit signed type.
		/// </summary>
		public bool PM
		{
			get
			{
				return SN;
			}
			set
			{
				SN = value;
			}
		}

		/// <summary>
		/// Gets or sets the logical minimum.
		/// </summary>
		public int CM
		{
			get
			{
				return HN;
			}
			set
			{
				HN = value;
			}
		}

		/// <summary>
		/// Gets or sets the logical maximum.
		/// </summary>
		public int UM
		{
			get
			{
				return FO;
			}
			set
			{
				FO = value;
			}
		}

		/// <summary>
		/// Gets the logical range, namely logical maximum - logical minimum.
		/// </summary>
		public int XM
		{
			get
			{
				return UM - CM;
			}
		}

		/// <summary>Gets the physical minimum.</summary>
		public double YM
		{
			get
			{
				return WN;
			}
		}

		/// <summary>Gets the physical maximum.</summary>
		public double IM
		{
			get
			{
				return TN;
			}
		}

		/// <summary>Gets the physical range.</summary>
		public double WM
		{
			get
			{
				return AN;
			}
		}

		/// <summary>
		/// Gets or sets the physical minimum.
		/// </summary>
		public int TM
		{
			get
			{
				return BN;
			}
			set
			{
				BN = value;
				HO();
			}
		}
		/// <summary>
		/// Gets or sets the physical maximum.
		/// </summary>
		public int AM
		{
			get
			{
				return PN;
			}
			set
			{
				PN = value;
				HO();
			}
		}

		/// <summary>
		/// Gets or sets the unit exponent used to scale the physical minimum and maximum.
		/// </summary>
		public int FD
		{
			get
			{
				return CN;
			}
			set
			{
				CN = value;
				HO();
			}
		}
		public int GM
		{
			get
			{
				return YN;
			}
		}

		/// <summary>
		/// Gets the report associated with this item.
		/// </summary>
		public XAP SM
		{
			get
			{
				return NO;
			}
			internal set
			{
				NO = value;
			}
		}

		/// <summary>
		/// Gets or sets the optional grouping of the physical item.
		/// </summary>
		public ZQP HM
		{
			get
			{
				return OO;
			}
			set
			{
				OO = value;
			}
		}

		double ND { get { return XN; } }

		int ZN;
		int QN;
		int BN;
		int PN;
		int CN;

		int UN;
		double XN;
		int YN;
		double WN;
		double TN;
		double AN;
		KUP GN;
		bool SN;
		int HN;
		int FO;
		XAP NO;
		ZQP OO;

		public QAP()
		{
			// Setting the exponent through its property runs HO, so the derived physical values
			// are valid from construction.
			FD = DSP.ON(6024);
		}
	}

	/// <summary>
	/// Represents a HID device report, either input, output, or feature.
	/// </summary>
	public sealed class XAP
	{
		public IEnumerable<uint> LN()
		{
			return BN.SelectMany(b => b.LO.JN());
		}

		public void JN(byte[] b, int c
			, BAP d)
		{
			YUP m = IUP.ON(IUP.DN(IUP.ON(YUP.FN, b), b, c, PN)
				, d
			);

			// The first byte must already hold this report's ID; a mismatch throws instead of
			// filling a different report.
			if (b[c] != CN)
			{
				throw new ArgumentException(MSP.NN(12283)
					, MSP.NN(3144)
				);
			}
			// Item data starts one byte after the ID, so the bit offset is that byte position
			// times eight.
			int e = c + DSP.ON(6028);
			int f = e * DSP.ON(6032);
			IList<QAP> g = BN;
			for (int h = g.Count, i = DSP.ON(6036); i < h; i += DSP.ON(6040))
			{
				QAP k = g[i];
				YSP.NN(d, b, f, k, i);
				// Items lie back to back in list order, each taking its full FM bits.
				f += k.FM;
			}
		}

		/// <summary>
		/// Gets the collection associated with this report.
		/// </summary>
		public FPP QN
		{
			get
			{
				return ON;
			}
			internal set
			{
				ON = value;
			}
		}

		internal void VN()
		{
			FN = DSP.ON(6056) != 0;
		}

		void ZN()
		{
			if (FN) { return; }

			int b = DSP.ON(6060);
			{
				foreach (var c in BN)
				{
					b += c.FM;
				}
			}
			// The length is total bits rounded up to whole bytes plus the ID byte; for example, 13
			// bits gives 2 + 1 = 3 bytes.
			NN = (b + DSP.ON(6064)) / DSP.ON(6068) + DSP.ON(6072);
			FN = DSP.ON(6076) != 0;
		}

		public void JN(byte[] b, int c
			, PAP d)
		{
			JN(b, c, (e, f, g, h) =>
			{
				for (int i = g.NM, k = DSP.ON(7872); k < i; k += DSP.ON(7876))
				{
					NPP l;
					if (g.TO(e, f, k, out l))
					{
						SSP.NN(d, l);
					}
				}
			});
		}

		/// <summary>
		/// Creates an array the size of this report in bytes, with the report ID set and the data filled in.
		/// </summary>
		public byte[] RN(BAP b)
		{
			var c = new byte[PN];
			RN(c, DSP.ON(6044), b);
			return c;
		}

		public void RN(byte[] b, int c
			, BAP d)
		{
			YUP i = IUP.DN(YUP.FN, b, c, PN);

			// The ID is written and the rest of the report zeroed before items are filled, so bits
			// no item covers read as zero.
			b[c] = CN;
			Array.Clear(b, c + DSP.ON(6048), PN - DSP.ON(6052));

			JN(b, c, d);
		}

		/// <summary>
		/// Gets the collection of physical items in this report.
		/// </summary>
		public IList<QAP> BN { get; private set; }

		public int PN
		{
			get
			{
				ZN();
				return NN;
			}
		}

		/// <summary>
		/// Gets or sets the byte occupying the first location in the report used to distinguish the type of the report: 
		/// although a value of zero is allowed, presence of resulting reports may be ambiguous.
		/// </summary>
		public byte CN { get; set; }

		/// <summary>
		/// Gets or sets the type of report that these physical items represent.
		/// </summary>
		public RBP UN { get; set; }

		FPP ON;
		bool FN;
		int NN;

		sealed class CAP : System.Collections.ObjectModel.Collection<QAP>
		{
			protected override void ClearItems()
			{
				foreach (var b in this)
				{
					b.SM = null;
				}

				base.ClearItems();
				FN.VN();
			}

			protected override void InsertItem(int index, QAP item)
			{
				// An item may belong to only one report at a time; adding one that is still owned
				// fails.
				YUP e = IUP.FN(IUP.ON(YUP.FN, item), item.SM == null);
				item.SM = FN;

				base.InsertItem(index, item);
				FN.VN();
			}

			protected override void RemoveItem(int index)
			{
				this[index].SM = null;

				base.RemoveItem(index);
				FN.VN();
			}

			protected override void SetItem(int index, QAP item)
			{
				// Replacing by index is refused, so ownership changes only through insert and
				// remove.
				throw new NotSupportedException();
			}

			public CAP(XAP b)
			{
				FN = b;
			}

			XAP FN;
		}

		public XAP()
		{
			BN = new CAP(this);
		}
	}
}
