/*
 * Adds a text layer over PUA: UTF-8 encoding, a line terminator TM, and abstract port settings QE,
 * BE, TE and EE whose defaults come from RUA.QB. QM reads one byte at a time until the delimiter's
 * bytes appear at the end of the data, then strips them. ReadLine passes TM to QM. Write and
 * WriteLine encode the text and send it through the stream.
 */
using System.Collections.Generic;
using System.Text;
namespace A
{
	public abstract class OUA : PUA
	{
		private string _newLine;

		public string TM
		{
			get
			{
				return this._newLine;
			}
			set
			{
				OYA.MB(PYA.QB, value, RTL.BB(2211));
				this._newLine = value;
			}
		}

		private Encoding TextEncoding
		{
			get
			{
				return Encoding.UTF8;
			}
		}

		public abstract int QE
		{
			get;
			set;
		}

		public abstract int BE
		{
			get;
			set;
		}

		public abstract XQL TE
		{
			get;
			set;
		}

		public abstract int EE
		{
			get;
			set;
		}

		public new SUA DE
		{
			get
			{
				return (SUA)base.DE;
			}
		}

		protected OUA(SUA device) : base(device)
		{
			ReadTimeout = ATL.EB(416);
			WriteTimeout = ATL.EB(420);
			this.TM = RTL.BB(2226);
			this.QE = RUA.QB.BB;
			this.BE = RUA.QB.EB;
			this.TE = RUA.QB.MB;
			this.EE = RUA.QB.NB;
		}

		public string QM(string value)
		{
			OYA.MB(PYA.QB, value, RTL.BB(2195));
			List<byte> list = new List<byte>();
			byte[] bytes = this.TextEncoding.GetBytes(value);
			// Counts how many delimiter bytes currently match the end of list.
			int matched = ATL.EB(396);
			bool flag;
			do
			{
				int nextByte = this.ReadByte();
				// At end of stream, null is returned if nothing was read; otherwise the data comes
				// back with matched reset, so a partial delimiter is kept.
				if (nextByte < ATL.EB(400))
				{
					if (list.Count == 0)
					{
						return null;
					}
					matched = 0;
					break;
				}
				list.Add((byte)nextByte);
				if (nextByte == (int)bytes[matched])
				{
					flag = ((matched += ATL.EB(404)) == bytes.Length);
				}
				else
				{
					// On a mismatch, the loop finds the longest end of list that is also a start
					// of the delimiter. For delimiter "aab" after "aa", a third 'a' fails against
					// 'b'; length 2 is tested, "aa" matches, and matched stays 2.
					int previous = matched;
					matched = ATL.EB(408);
					for (int length = previous; length > 0; length--)
					{
						int offset = list.Count - length;
						int i = 0;
						while (i < length && list[offset + i] == bytes[i])
						{
							i++;
						}
						if (i == length)
						{
							matched = length;
							break;
						}
					}
					flag = false;
				}
			}
			while (!flag);
			// Removes the delimiter bytes from the end of the data before decoding.
			list.RemoveRange(list.Count - matched, matched);
			string result = this.TextEncoding.GetString(list.ToArray());
			return result;
		}

		public string ReadLine()
		{
			return this.QM(this.TM);
		}

		public void Write(string s)
		{
			OYA.EB(PYA.QB, s, RTL.BB(2208));
			byte[] bytes = this.TextEncoding.GetBytes(s);
			this.Write(bytes, ATL.EB(412), bytes.Length);
		}

		public void WriteLine(string s)
		{
			OYA.EB(PYA.QB, s, RTL.BB(2208));
			FTL.BB(this, s + this.TM);
		}
	}
}
