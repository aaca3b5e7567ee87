/*
 * Base for a named wait object: subclasses supply the WaitHandle (VN), LN, JN, RN and Dispose, and
 * the base keeps the name, which must not be null, and waits on the handle in ZN.
 */
using System;
using System.Threading;

namespace A
{
	internal abstract class CXP : IDisposable
	{
		protected CXP(string name)
		{
			if (name == null)
				throw new ArgumentNullException();
			SetName(name);
		}

		/// <summary>
		/// Any exception from WaitOne, such as an abandoned mutex or a disposed handle, is turned
		/// into the fallback result instead of being propagated.
		/// </summary>
		public bool ZN(int timeout)
		{
			try
			{
				return VN.WaitOne(timeout);
			}
			catch (Exception)
			{
				return DSP.ON(4016) != 0;
			}
		}

		public abstract void Dispose();
		public abstract void LN();
		public abstract void JN();

		[System.Runtime.CompilerServices.SpecialName]
		public string get_QN()
		{
			return name;
		}

		private void SetName(string value)
		{
			name = value;
		}

		public abstract bool RN
		{
			get;
		}

		public abstract WaitHandle VN
		{
			get;
		}

		private string name;
	}
}
