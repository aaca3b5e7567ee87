/*
 * Defines an enumeration of three values, numbered zero through two.
 */
namespace A{
	public enum NYW{
		II,
		AI,
		FI
	}
}
