/*
 * Sealed FLU that forwards XK(), ToString and KK to the shared NJU.XK instance's yj, get_GK and
 * get_UK.
 */
namespace A
{
	internal sealed class HDU : FLU
	{
		public HDU()
		{
		}

		public override System.Collections.Generic.IEnumerable<GCU> XK()
		{
			return NJU.XK.yj();
		}

		public override string ToString()
		{
			return NJU.XK.get_GK();
		}

		public override bool KK
		{
			get
			{
				return NJU.XK.get_UK();
			}
		}
	}
}
