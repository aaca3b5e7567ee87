/*
 * Holds one shared instance of this sealed class, created when the type initializes.
 */
namespace A { 
	internal sealed class JFO
	{
		internal static readonly JFO II = new JFO();
	}
}
