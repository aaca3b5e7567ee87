/*
 * Factory for named CXP (WN) and XXP (TN) objects. NO opens a temporary XXP for a name, compares
 * its QN against a constant and disposes it.
 */
using System;

namespace A
{
	internal abstract class YXP
	{
		public bool NO(string name)
		{
			XXP mutex = TN(name);
			try
			{
				return (mutex.QN ? 1 : 0) == DSP.ON(4068);
			}
			finally
			{
				// The mutex is disposed even when reading QN throws.
				if (mutex != null)
				{
					((IDisposable)mutex).Dispose();
				}
			}
		}

		protected YXP()
		{
		}

		internal abstract void YN();
		public abstract CXP WN(string name);
		public abstract XXP TN(string name);
	}
}
