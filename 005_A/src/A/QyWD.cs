/*
 * Declares a predicate that takes an HWW device and returns true or false.
 */
namespace A { 
	public delegate bool QYW(HWW device);
}
