/*
 * SA opens the XPW for name b through YI, reads its CI, and disposes it even if that read throws.
 */
using System;

namespace A
{
	internal abstract class DPW
	{
		internal abstract void LI();

		public abstract MPW VI(string p0);

		public abstract XPW YI(string p0);

		public bool SA(string b)
		{
			XPW xpw = this.YI(b);
			bool cI;
			try
			{
				cI = xpw.CI;
			}
			finally
			{
				if (xpw != null)
				{
					((IDisposable)xpw).Dispose();
				}
			}
			return cI;
		}
	}
}
