/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class RFO
	{
		protected internal static readonly RFO II = new RFO();
	}
}
