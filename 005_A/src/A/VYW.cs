/*
 * LYW built from an EUO.OEW record. GI is read through the record's FI. XI holds flag bits
 * computed once in the constructor from which of the record's fields are zero. SI returns the AI
 * array.
 */
using System.Runtime.CompilerServices;

namespace A
{
	internal sealed class VYW : LYW
	{
		internal EUO.OEW II;

		internal LHW[] AI;

		private DNW flags;

		public VYW(EUO.OEW b)
		{
			this.II = b;
			int num;
			if (b.GI == 0)
			{
				num = 0;
			}
			else
			{
				num = 1;
			}
			this.flags = (DNW)(byte)((int)((byte)((int)((byte)((int)((byte)((int)((byte)((int)((byte)((int)((byte)(num | ((b.XI != 0) ? 8 : 4)) | ((b.TI != 0) ? 32 : 16))) | ((b.DI != 0) ? 128 : 64))) | ((b.JI != 0) ? 512 : 256))) | ((b.RI != 0) ? 2048 : 1024))) | ((b.ZI != 0) ? 8192 : 4096))) | ((b.CI != 0) ? 32768 : 16384)));
		}

		public override HHW[] SI()
		{
			// Returns a clone, so callers cannot replace entries in AI.
			return (HHW[])this.AI.Clone();
		}

		public override VLW GI
		{
			[SpecialName]
			get
			{
				return this.II.FI.SI();
			}
		}

		public override DNW XI
		{
			[SpecialName]
			get
			{
				return this.flags;
			}
		}
	}
}
