/*
 * Derives an integer error code from an exception, first by invoking a HelpLink member through
 * reflection.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace A
{
	[Obsolete("This class is experimental and its functionality may be moved elsewhere in the future. Please do not rely on it.")]
	public static class OYW
	{
		public static int II;

		public static int AI;

		public static int FI;

		public static int SI(Exception b)
		{
			ZYW.FI<Exception>(TYW.II, b);
			try
			{
				return (int)b.GetType().InvokeMember("HelpLink", BindingFlags.InvokeMethod, null, b, new object[0]);
			}
			catch
			{
			}
			// Any failure or non-int result falls back to the exception's HRESULT.
			return Marshal.GetHRForException(b);
		}
	}
}
