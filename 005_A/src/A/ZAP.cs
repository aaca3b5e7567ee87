using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591

namespace A
{
	public static class ZAP
	{
		static ZAP()
		{
			// The enabled flag is fixed once, when the type is first touched, from a configured
			// constant; later writes to EN replace it.
			EN = DSP.ON(5792) != 0;
		}

		/// <summary>
		/// Asserts whether an internal contract was honored by its caller, state is correct, or an input argument was correct.
		/// </summary>
		/// <param name="b">The indication of success or failure.</param>
		/// <param name="c">The message showed upon failure.</param>
		internal static void ON(bool b, string c)
		{
			// A failed check appends a fixed suffix to the message and throws
			// InvalidOperationException rather than asserting, so it also fires in release builds.
			if (b != true)
			{
				c += MSP.NN(12117);
				throw new InvalidOperationException(c);
			}
		}

		internal static void MN(string b)
		{
			// Each overload returns before formatting when tracing is off, so disabled tracing
			// costs no string work.
			if (!DN) { return; }
			Trace.WriteLine(b, MSP.NN(8593));
		}

		internal static void MN(string b, object c)
		{
			if (!DN) { return; }
			MN(string.Format(b, c));
		}

		internal static void MN(string b, params object[] c)
		{
			if (!DN) { return; }
			MN(string.Format(b, c));
		}

		static bool FN;
		static bool NN;

		public static bool DN
		{
			get
			{
				return FN;
			}
			set
			{
				FN = value;
			}
		}

		public static bool EN
		{
			get
			{
				return NN;
			}
			set
			{
				NN = value;
			}
		}
	}

	internal static class VAP
	{
		public static readonly DCP FN = new DCP(DSP.ON(5788));
	}
}
