using System;
using System.Threading;

namespace A
{
	internal struct UOW
	{
		/// <summary>
		/// Negative values are rejected. The changed flag is set only on a real change and never
		/// cleared here, so callers can combine several setters.
		/// </summary>
		public void GI(int value, object syncRoot, ref bool changed)
		{
			if (value < 0)
			{
				throw new NotSupportedException();
			}
			object sync;
			Monitor.Enter(sync = syncRoot);
			try
			{
				if (this.AI == value)
				{
					return;
				}
				this.AI = value;
				changed = true;
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Accepts only values from 0 to 10 inclusive.
		/// </summary>
		public void XI(int value, object syncRoot, ref bool changed)
		{
			if (value < 0 || value > 10)
			{
				throw new NotSupportedException();
			}
			object sync;
			Monitor.Enter(sync = syncRoot);
			try
			{
				if (this.FI == value)
				{
					return;
				}
				this.FI = value;
				changed = true;
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		public void DI(UIO value, object syncRoot, ref bool changed)
		{
			object sync;
			Monitor.Enter(sync = syncRoot);
			try
			{
				if (this.SI == value)
				{
					return;
				}
				this.SI = value;
				changed = true;
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		public void TI(int value, object syncRoot, ref bool changed)
		{
			if (value < 0 || value > 10)
			{
				throw new NotSupportedException();
			}
			object sync;
			Monitor.Enter(sync = syncRoot);
			try
			{
				if (this.MI == value)
				{
					return;
				}
				this.MI = value;
				changed = true;
			}
			finally
			{
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Defaults that every new MOW copies in its constructor.
		/// </summary>
		public static readonly UOW II = new UOW
		{
			AI = PAO.FI(440),
			FI = PAO.FI(444),
			SI = UIO.ZI,
			MI = PAO.FI(452)
		};

		public int AI;

		public int FI;

		public UIO SI;

		public int MI;
	}
}
