/*
 * Declares an internal contract exposing a read-only HWW through property AI.
 */
namespace A { 
	internal interface UNW
	{
		HWW AI { get; }
	}
}
