/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class HFO
	{
		protected internal static readonly HFO II = new HFO();
	}
}
