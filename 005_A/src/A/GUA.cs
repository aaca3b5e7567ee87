/*
 * A COM-visible stream base for MUA devices that adds whole-buffer helpers. The SE and IE
 * overloads pass the entire buffer to their abstract three-argument forms, while PM(byte[]) and OM
 * go to Stream Read and Write. PM() sizes its buffer from the device's FT and trims it to the byte
 * count read. Flush does nothing here.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
	[Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2"), ComVisible(true)]
	public abstract class GUA : PUA
	{
		public new MUA DE
		{
			get
			{
				return (MUA)base.DE;
			}
		}

		protected GUA(MUA device) : base(device)
		{
			ReadTimeout = ATL.EB(628);
			WriteTimeout = ATL.EB(632);
		}

		public override void Flush()
		{
		}

		public abstract void SE(byte[] p0, int p1, int p2);

		public void SE(byte[] buffer)
		{
			// The buffer is checked before its Length is used.
			OYA.EB(PYA.QB, buffer, RTL.BB(2647));
			this.SE(buffer, ATL.EB(612), buffer.Length);
		}

		public byte[] PM()
		{
			byte[] array = new byte[this.DE.FT()];
			int count = this.PM(array);
			// For example, when FT gives 64 and Read returns 10, the caller gets a 10-byte array.
			Array.Resize<byte>(ref array, count);
			return array;
		}

		public int PM(byte[] buffer)
		{
			OYA.EB(PYA.QB, buffer, RTL.BB(2647));
			return this.Read(buffer, ATL.EB(616), buffer.Length);
		}

		public abstract void IE(byte[] p0, int p1, int p2);

		public void IE(byte[] buffer)
		{
			OYA.EB(PYA.QB, buffer, RTL.BB(2647));
			this.IE(buffer, ATL.EB(620), buffer.Length);
		}

		public void OM(byte[] buffer)
		{
			OYA.EB(PYA.QB, buffer, RTL.BB(2647));
			this.Write(buffer, ATL.EB(624), buffer.Length);
		}
	}
}
