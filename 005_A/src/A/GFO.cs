/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class GFO{
		protected internal static readonly GFO II = new GFO();
	}
}
