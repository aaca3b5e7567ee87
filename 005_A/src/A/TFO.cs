/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class TFO
	{
		protected internal static readonly TFO II = new TFO();
	}
}
