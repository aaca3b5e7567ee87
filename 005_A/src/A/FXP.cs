/*
 * Gets an integer error code for an exception: it reads a member through reflection and falls back
 * to Marshal.GetHRForException.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace A
{
	[Obsolete("This class is experimental and its functionality may be moved elsewhere in the future. Please do not rely on it.")]
	public static class FXP
	{
		public static int FN;
		public static int NN;

		public static int ON;

		public static int MN(Exception exception)
		{
			YUP check = IUP.ON(YUP.get_FN(), exception);
			try
			{
				// A missing member, an access failure or a failed cast all fall through to the
				// catch.
				return (int)exception.GetType().InvokeMember(MSP.NN(8164), (BindingFlags)DSP.ON(3776), null, exception, new object[DSP.ON(3780)]);
			}
			catch
			{
				return Marshal.GetHRForException(exception);
			}
		}
	}
}
