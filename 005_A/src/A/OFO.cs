/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class OFO
	{
		protected internal static readonly OFO II = new OFO();
	}
}
