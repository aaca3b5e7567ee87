using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591

namespace A
{
	/// <summary>
	/// Represents a report data fragment.
	/// </summary>
	public sealed class IAP
	{
		public override string ToString()
		{
			switch (YN)
			{
				case VBP.NN: 
					return string.Format(MSP.NN(12340), CN, QN);
				case VBP.ON: 
					return string.Format(MSP.NN(12340), UN, QN);
				case VBP.FN: 
					return string.Format(MSP.NN(12340), XN, QN);
				default: 
					return PN.ToString();
			}
		}

		/// <summary>
		/// Gets a <see cref="IList{T}"/> containing any extended data of this field.
		/// </summary>
		public IList<byte> VN
		{
			get;
			private set;
		}

		/// <summary>
		/// Clears the field.
		/// </summary>
		public void MN()
		{
			VN.Clear();
			PN = (byte)DSP.ON(6080);
			YN = (VBP)(byte)DSP.ON(6084);
		}

		/// <summary>
		/// Gets the data element associated with this data fragment at the specified index. Will return zero
		/// for out-of-bound indices.
		/// </summary>
		private byte DN(int b)
		{
			if (b < DSP.ON(6088) || b >= VN.Count)
			{
				return (byte)DSP.ON(6092);
			}
			return VN[b];
		}

		static byte EN(IList<byte> b
			, ref int c
			, ref int d)
		{
			// Once the byte budget is spent, reads give zero without moving the index; the budget
			// drops even when the index is past the data, so parsing always ends.
			if (d <= DSP.ON(6096))
			{
				return (byte)DSP.ON(6100);
			}
			d -= DSP.ON(6104);
			if (c < DSP.ON(6108) || c >= b.Count)
			{
				return (byte)DSP.ON(6112);
			}
			int e = c;
			c += DSP.ON(6116);
			return b[e];
		}

		/// <summary>
		/// Sets this instance from data.
		/// </summary>
		/// <param name="b">The data.</param>
		/// <param name="c">The index where this element resides.</param>
		/// <param name="d">The number of bytes available to read from the index.</param>
		/// <returns>The number of bytes read.</returns>
		public int KN(IList<byte> b
			, int c
			, int d)
		{
			YUP j = IUP.DN(YUP.FN, b, c, d);

			MN();
			int e = d;
			byte f = EN(b, ref c, ref d);
			// The low bits give the data size code; the top code stands for a four-byte size
			// rather than three.
			int g = f & DSP.ON(6120);
			if (g == DSP.ON(6124))
			{
				g = DSP.ON(6128);
			}
			YN = (VBP)(byte)((f >> DSP.ON(6132)) & DSP.ON(6136));
			PN = (byte)(f >> DSP.ON(6140));
			for (int h = DSP.ON(6144); h < g; h += DSP.ON(6148))
			{
				VN.Add(EN(b, ref c, ref d));
			}
			// The return value is how much of the budget was used, including padding reads that
			// ran past the data.
			return e - d;
		}

		/// <summary>
		/// Parses a sequence of data fragments from the given source.
		/// </summary>
		/// <param name="b">The source data to construct with.</param>
		/// <param name="c">The index into the data at which to start.</param>
		/// <param name="d">The number of bytes available to read from the index.</param>
		/// <returns>An enumerable collection of data fragments.</returns>
		public static IEnumerable<IAP> LN(IList<byte> b
			, int c
			, int d
		)
		{
			YUP j = IUP.DN(YUP.FN, b, c, d);

			int e;
			// Parsing is lazy: each fragment is read only as the sequence is enumerated, and it
			// stops when the byte budget is used up.
			while (d > DSP.ON(7908))
			{
				var f = new IAP();
				e = f.KN(b, c, d);
				c += e;
				d -= e;
				yield return f;
			}
		}

		/// <summary>
		/// Appends a data fragment to the end of a data stream.
		/// </summary>
		public void JN(IList<byte> b)
		{
			YUP i = IUP.ON(YUP.FN, b, MSP.NN(3144));

			if (b == null)
			{
				throw new ArgumentNullException(MSP.NN(3144));
			}
			// Fragments without meaningful data are left out of the output entirely.
			if (!WN)
			{
				return;
			}
			int c = ZN;
			// A four-byte payload is written with the size code the parser reads back as four
			// bytes.
			b.Add((byte)((c == DSP.ON(6156) 
				? DSP.ON(6160) 
				: c)
				| (byte)YN << DSP.ON(6164) 
				| PN << DSP.ON(6168)
			));

			foreach (byte d in VN)
			{
				b.Add(d);
			}
		}

		/// <summary>
		/// Appends data fragments to the end of a data stream.
		/// </summary>
		public static void RN(IEnumerable<IAP> b
			, IList<byte> c
		)
		{
			YUP l = IUP.ON(IUP.ON(YUP.FN, c, MSP.NN(3144))
				, b, MSP.NN(6155));

			foreach (IAP d in b)
			{
				d.JN(c);
			}
		}

		/// <summary>
		/// Gets the number of bytes used to store the data element associated with this instance.
		/// </summary>
		public int ZN
		{
			get
			{
				return WN ? VN.Count : DSP.ON(6172);
			}
		}

		/// <summary>
		/// Gets or sets the unsigned value made up of the data elements of this instance.
		/// </summary>
		public uint QN
		{
			get
			{
				return WN 
					? (uint)(DN(DSP.ON(6180)) 
						| DN(DSP.ON(6184)) << DSP.ON(6188) 
						| DN(DSP.ON(6192)) << DSP.ON(6196))
					| (uint)(DN(DSP.ON(6200)) << DSP.ON(6204))
					: (uint)DSP.ON(6176);
			}
			set
			{
				VN.Clear();
				VN.Add((byte)value);
				// The value takes one, two or four bytes by its size; three bytes is never
				// produced, because a four-byte value must be written whole.
				if (value > (uint)DSP.ON(6208))
				{
					VN.Add((byte)(value >> DSP.ON(6212)));
				}
				if (value > (uint)DSP.ON(6216))
				{
					VN.Add((byte)(value >> DSP.ON(6220)));
					VN.Add((byte)(value >> DSP.ON(6224)));
				}
			}
		}

		/// <summary>
		/// Gets or sets a 32-bit signed int value associated with this instance.
		/// </summary>
		public int BN
		{
			get
			{
				return WN 
					? VN.Count == DSP.ON(6232) 
						? (int)QN 
						: VN.Count == DSP.ON(6236) 
							? (short)QN 
							: VN.Count == DSP.ON(6240) 
								? (sbyte)QN 
								: DSP.ON(6244)
					: DSP.ON(6228);
			}
			set
			{
				if (value == 0)
				{
					QN = (uint)value;
				}
				else if (value >= DSP.ON(6248) && value <= DSP.ON(6252))
				{
					// Negative values are stored in their smallest two's-complement width; extra
					// bytes are added where needed so the size is still a valid one.
					QN = (uint)(byte)value;
					if (value < DSP.ON(6256))
					{
						VN.Add((byte)DSP.ON(6260));
					}
				}
				else if (value >= DSP.ON(6264) && value <= DSP.ON(6268))
				{
					QN = (uint)(ushort)value;
					if (value < DSP.ON(6272))
					{
						VN.Add((byte)DSP.ON(6276));
						VN.Add((byte)DSP.ON(6280));
					}
				}
				else
				{
					QN = (uint)value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a byte value used to classify this item.
		/// </summary>
		public byte PN
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a <see cref="NCP"/> value.
		/// </summary>
		public NCP CN
		{
			get
			{
				return (NCP)PN;
			}
			set
			{
				PN = (byte)value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="JCP"/> value.
		/// </summary>
		public JCP UN
		{
			get
			{
				return (JCP)PN;
			}
			set
			{
				PN = (byte)value;
			}
		}

		/// <summary>
		/// Gets or sets an <see cref="OGP"/> value.
		/// </summary>
		public OGP XN
		{
			get
			{
				return (OGP)PN;
			}
			set
			{
				PN = (byte)value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="VBP"/> value.
		/// </summary>
		public VBP YN
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether the item has meaningful data.
		/// </summary>
		public bool WN
		{
			get
			{
				if (TN)
				{
					return DSP.ON(6300) != 0;
				}
				if (VN.Count == 0 
					|| VN.Count == DSP.ON(6284) 
					|| VN.Count == DSP.ON(6288))
				{
					return DSP.ON(6296) != 0;
				}
				// Only payload sizes of zero, one, two and four bytes count as valid; other sizes
				// give false.
				return VN.Count == DSP.ON(6292);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this item should be optimized away.
		/// </summary>
		public bool TN
		{
			get
			{
				if (PN == DSP.ON(6304) && (byte)YN == DSP.ON(6308))
				{
					return (VN.Count < DSP.ON(6312) ? 1 : 0) == DSP.ON(6316);
				}
				return DSP.ON(6320) != 0;
			}
		}

		public IAP()
		{
			VN = new List<byte>();
		}
	}
}
