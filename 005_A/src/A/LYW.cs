/*
 * Abstract base for an item with a VLW identity (GI), a DNW flag set (XI) and a list of HHW
 * entries (SI). ZI, JI, RI, CI and QI each test whether every bit of one DNW constant is set in
 * XI. DI, TI and MI look up the entry whose AI matches a given VLW through VLW.TI.
 */
using System.Runtime.CompilerServices;

namespace A
{
	public abstract class LYW
	{
		public bool ZI
		{
			[SpecialName]
			get
			{
				return (this.XI & DNW.II) == DNW.II;
			}
		}

		public bool JI
		{
			[SpecialName]
			get
			{
				return (this.XI & DNW.AI) == DNW.AI;
			}
		}

		public bool RI
		{
			[SpecialName]
			get
			{
				return (this.XI & DNW.FI) == DNW.FI;
			}
		}

		public bool CI
		{
			[SpecialName]
			get
			{
				return (this.XI & DNW.SI) == DNW.SI;
			}
		}

		public bool QI
		{
			[SpecialName]
			get
			{
				return (this.XI & DNW.MI) == DNW.MI;
			}
		}

		public abstract HHW[] SI();

		public abstract VLW GI
		{
			[SpecialName]
			get;
		}

		public abstract DNW XI
		{
			[SpecialName]
			get;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", this.GI, this.XI);
		}

		public bool DI(VLW b)
		{
			HHW hhw;
			return this.MI(b, out hhw);
		}

		public HHW TI(VLW b)
		{
			HHW result;
			if (!this.MI(b, out result))
			{
				return null;
			}
			return result;
		}

		public virtual bool MI(VLW b, out HHW c)
		{
			HHW[] array = this.SI();
			// Returns the first match in SI order. SI is fetched once per call.
			for (int i = 0; i < array.Length; i++)
			{
				HHW hhw = array[i];
				if (VLW.TI(hhw.AI, b))
				{
					c = hhw;
					return true;
				}
			}
			c = null;
			return false;
		}
	}
}
