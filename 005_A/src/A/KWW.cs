using System;

namespace A
{
	/// <summary>
	/// Typed layer over HWW that narrows the returned streams to MOW.
	/// </summary>
	public abstract class KWW : HWW
	{
		protected KWW()
		{
		}

		public MOW MS()
		{
			return this.MS(null);
		}

		public MOW MS(VHW configuration)
		{
			// This cast assumes the base class creates MOW instances for this device type and
			// throws InvalidCastException otherwise.
			return (MOW)base.MS(configuration);
		}

		public bool GS(out MOW stream)
		{
			return this.GS(null, out stream);
		}

		public bool GS(VHW configuration, out MOW stream)
		{
			SOW baseStream;
			bool result = base.GS(configuration, out baseStream);
			// The cast runs even when opening failed, so a null base stream gives a null stream.
			stream = (MOW)baseStream;
			return result;
		}

		public override string BA()
		{
			return this.KA();
		}

		public override bool GF(Guid guid)
		{
			// A device also answers to the QLW.CI guid on top of whatever the base class accepts.
			return base.GF(guid) || guid == QLW.CI;
		}

		/// <summary>
		/// Each property read is guarded so that the device can be described even when it is not
		/// accessible. An access denial gets its own placeholder, and any other error keeps the
		/// default text.
		/// </summary>
		public override string ToString()
		{
			string first = YAO.AI(483);
			try
			{
				first = this.AF();
			}
			catch (UnauthorizedAccessException)
			{
				first = YAO.AI(528);
			}
			catch
			{
			}
			string second = YAO.AI(609);
			try
			{
				second = this.FF();
			}
			catch (UnauthorizedAccessException)
			{
				second = YAO.AI(644);
			}
			catch
			{
			}
			string third = YAO.AI(715);
			try
			{
				third = this.MF();
			}
			catch (UnauthorizedAccessException)
			{
				third = YAO.AI(752);
			}
			catch
			{
			}
			string description = YAO.AI(1313);
			try
			{
				description = this.KA();
			}
			catch
			{
			}
			string format = YAO.AI(1364);
			object[] array = new object[7];
			array[0] = description;
			array[1] = this.EA;
			array[2] = first;
			array[3] = second;
			array[4] = third;
			array[5] = this.OF;
			array[6] = this.CF;
			return string.Format(format, array);
		}

		public virtual int OF
		{
			get
			{
				return PAO.FI(312);
			}
		}

		public virtual int CF
		{
			get
			{
				return PAO.FI(316);
			}
		}
	}
}
