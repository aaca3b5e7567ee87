/*
 * Looks up a service's characteristics by uuid. SB scans the array from NB and returns the first
 * entry whose HB matches under ZXA.RB. AB turns a miss into null, and HB reports only whether a
 * match exists.
 */
namespace A
{
	public abstract class UUA
	{
		public abstract VYA[] NB();

		public abstract OCA IB
		{
			get;
		}

		public abstract ZXA RB
		{
			get;
		}

		public override string ToString()
		{
			return this.RB.ToString();
		}

		public VYA AB(ZXA uuid)
		{
			VYA result;
			if (!this.SB(uuid, out result))
			{
				return null;
			}
			return result;
		}

		public virtual bool HB(ZXA uuid)
		{
			VYA characteristic;
			return this.SB(uuid, out characteristic);
		}

		public virtual bool SB(ZXA uuid, out VYA characteristic)
		{
			// Every lookup calls NB again; in CUA that makes a fresh copy of the array each time.
			VYA[] array = this.NB();
			for (int i = ATL.EB(568); i < array.Length; i += ATL.EB(576))
			{
				VYA candidate = array[i];
				if (ZXA.RB(candidate.HB, uuid))
				{
					characteristic = candidate;
					return ATL.EB(572) != 0;
				}
			}
			characteristic = null;
			return ATL.EB(580) != 0;
		}
	}
}
