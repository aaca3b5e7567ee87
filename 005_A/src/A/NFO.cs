/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class NFO
	{
		protected internal static readonly NFO II = new NFO();
	}
}
