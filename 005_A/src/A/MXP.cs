/*
 * Base for a keyed set of items: subclasses supply the items (MN), a key (EN) and a flags value
 * (KN). DN finds the first item whose get_NN() matches a key under DCP.JN, LN and JN wrap it, and
 * the get_ properties test single bits of KN.
 */
namespace A
{
	public abstract class MXP
	{
		public bool LN(DCP key)
		{
			OPP item;
			return DN(key, out item);
		}

		public OPP JN(DCP key)
		{
			OPP item;
			if (!DN(key, out item))
				return null;
			return item;
		}

		public virtual bool DN(DCP key, out OPP match)
		{
			OPP item;
			bool found;
			OPP[] items = MN();
			// A linear scan over a fresh MN() result, which in DXP is a new copy on every call;
			// the first match wins.
			for (int i = DSP.ON(3784); i < items.Length; i += DSP.ON(3792))
			{
				item = items[i];
				if (DCP.JN(item.get_NN(), key))
				{
					match = item;
					found = DSP.ON(3788) != 0;
					return found;
				}
			}
			// With no match, match is set to null before returning, as an out parameter must be.
			match = null;
			return DSP.ON(3796) != 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_RN()
		{
			// Masks KN with one constant and compares the result with another; the ?: and the
			// final equality turn that into a bool.
			return ((byte)((byte)KN & DSP.ON(3800)) == DSP.ON(3804) ? 1 : 0) == DSP.ON(3808);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_VN()
		{
			return ((byte)((byte)KN & DSP.ON(3812)) == DSP.ON(3816) ? 1 : 0) == DSP.ON(3820);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_ZN()
		{
			return ((byte)((byte)KN & DSP.ON(3824)) == DSP.ON(3828) ? 1 : 0) == DSP.ON(3832);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_QN()
		{
			return ((byte)((byte)KN & DSP.ON(3836)) == DSP.ON(3840) ? 1 : 0) == DSP.ON(3844);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool get_BN()
		{
			return ((byte)((byte)KN & DSP.ON(3848)) == DSP.ON(3852) ? 1 : 0) == DSP.ON(3856);
		}

		protected MXP()
		{
		}

		public abstract OPP[] MN();

		public override string ToString()
		{
			// Formats the key and the flags with a format string from MSP.
			return string.Format(MSP.NN(8179), EN, KN);
		}

		public abstract DCP EN
		{
			get;
		}

		public abstract YQP KN
		{
			get;
		}
	}
}
