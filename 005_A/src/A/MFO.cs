/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class MFO
	{
		protected internal static readonly MFO II = new MFO();
	}
}
