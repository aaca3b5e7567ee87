// STAND-IN, recovers nothing. Stands in for the obfuscator's hidden-value tables (number tables and
// string tables keyed by an int) that the built files of 005_A/src/A read and that no file defines;
// only the tables and members those files call are here.
// Every lookup returns the type's empty value (0, 0.0, ""): no hidden value is decoded or written here,
// so code whose result depends on a table value cannot give the real result (accepted; see README).

namespace A
{
	internal static class ATL
	{
		internal static int EB(int index) => 0;
		internal static double HB(int index) => 0.0;
	}

	internal static class CUT
	{
		internal static int YY(int index) => 0;
	}

	internal static class DSP
	{
		internal static int ON(int index) => 0;
		internal static double EN(int index) => 0.0;
	}

	internal static class NVL
	{
		internal static int V(int index) => 0;
	}

	internal static class ZVW
	{
		internal static int TY(int index) => 0;
	}

	internal static class MSP
	{
		internal static string NN(int index) => string.Empty;
	}

	internal static class PUT
	{
		internal static string YY(int index) => string.Empty;
	}

	internal static class RTL
	{
		internal static string BB(int index) => string.Empty;
	}
}
