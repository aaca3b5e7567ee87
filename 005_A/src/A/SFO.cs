/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class SFO
	{
		protected internal static readonly SFO II = new SFO();
	}
}
