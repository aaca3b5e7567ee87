/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class FFO
	{
		internal static readonly FFO II = new FFO();
	}
}
