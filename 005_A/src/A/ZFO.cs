/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class ZFO
	{
		protected internal static readonly ZFO II = new ZFO();
	}
}
