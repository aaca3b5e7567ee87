/*
 * Adapts a JAP.HWP item to MXP: the constructor packs the item's fields into one YQP flags value,
 * the key comes from FN.ON.MN(), and the items are served from NN.
 */
namespace A
{
	internal sealed class DXP : MXP
	{
		public DXP(JAP.HWP item)
		{
			FN = item;
			int baseFlags;
			if (item.EN == 0)
				baseFlags = DSP.ON(3860);
			else
				baseFlags = DSP.ON(3864);
			// For each field, one of two constants is chosen by whether the field is zero, and the
			// choices are ORed onto the base value; the byte casts keep only the low byte.
			flags = (YQP)(byte)((byte)((byte)((byte)((byte)((byte)((byte)(baseFlags | (item.KN != 0 ? DSP.ON(3872) : DSP.ON(3868))) | (item.JN != 0 ? DSP.ON(3880) : DSP.ON(3876))) | (item.LN != 0 ? DSP.ON(3888) : DSP.ON(3884))) | (item.VN != 0 ? DSP.ON(3896) : DSP.ON(3892))) | (item.ZN != 0 ? DSP.ON(3904) : DSP.ON(3900))) | (item.RN != 0 ? DSP.ON(3912) : DSP.ON(3908))) | (item.QN != 0 ? DSP.ON(3920) : DSP.ON(3916)));
		}

		public override OPP[] MN()
		{
			// Returns a shallow copy, so callers cannot replace entries in NN; each call allocates
			// a new array.
			return (OPP[])NN.Clone();
		}

		public override DCP EN
		{
			get
			{
				return FN.ON.MN();
			}
		}

		public override YQP KN
		{
			get
			{
				return flags;
			}
		}

		internal JAP.HWP FN;
		internal MPP[] NN;

		private YQP flags;
	}
}
