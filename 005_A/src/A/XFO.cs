/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class XFO
	{
		internal static readonly XFO II = new XFO();
	}
}
