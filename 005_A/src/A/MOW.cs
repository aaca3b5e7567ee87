using System.Collections.Generic;
using System.Text;

namespace A
{
	public abstract class MOW : SOW
	{
		protected MOW(KWW device) : base(device)
		{
			this.ReadTimeout = 5000;
			this.WriteTimeout = 5000;
			this.WS = Encoding.UTF8;
			this.NS = YAO.AI(2574);
			this.DF = UOW.II.AI;
			this.TF = UOW.II.FI;
			this.ZF = UOW.II.SI;
			this.JF = UOW.II.MI;
		}

		/// <summary>
		/// Reads byte by byte until the separator has been matched or the stream has ended. The
		/// separator is removed from the result.
		/// </summary>
		public string QS(string separator)
		{
			ZYW.SI(TYW.II, separator, YAO.AI(2526));
			List<byte> list = new List<byte>();
			byte[] bytes = this.WS.GetBytes(separator);
			int matched = 0;
			for (;;)
			{
				int value = this.ReadByte();
				if (value < 0)
				{
					if (list.Count == 0)
					{
						return null;
					}
					matched = 0;
					break;
				}
				list.Add((byte)value);
				if (value == (int)bytes[matched])
				{
					if (++matched != bytes.Length)
					{
						continue;
					}
					break;
				}
				// On a mismatch the match restarts from the longest tail of the bytes read, this
				// byte included, that is a prefix of the separator.
				int previous = matched;
				matched = 0;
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
			}
			// At end of stream, a partial separator match at the tail is kept.
			list.RemoveRange(list.Count - matched, matched);
			return this.WS.GetString(list.ToArray());
		}

		public string ReadLine()
		{
			return this.QS(this.NS);
		}

		public void Write(string s)
		{
			ZYW.FI<string>(TYW.II, s, YAO.AI(2539));
			byte[] bytes = this.WS.GetBytes(s);
			this.Write(bytes, 0, bytes.Length);
		}

		public void WriteLine(string s)
		{
			ZYW.FI<string>(TYW.II, s, YAO.AI(2539));
			// The line is written with this stream's NS, which defaults to the text set in the
			// constructor rather than the environment's.
			IFO.AI(this, s + this.NS);
		}

		public Encoding WS
		{
			get
			{
				return this.encoding;
			}
			set
			{
				ZYW.FI<Encoding>(TYW.II, value, YAO.AI(2542));
				this.encoding = value;
			}
		}

		public string NS
		{
			get
			{
				return this.newLine;
			}
			set
			{
				ZYW.SI(TYW.II, value, YAO.AI(2559));
				this.newLine = value;
			}
		}

		public KWW RS
		{
			get
			{
				return (KWW)base.RS;
			}
		}

		public abstract int DF { get; set; }

		public abstract int TF { get; set; }

		public abstract UIO ZF { get; set; }

		public abstract int JF { get; set; }

		private Encoding encoding;

		private string newLine;
	}
}
