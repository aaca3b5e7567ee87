/*
 * Defines a two-value enumeration, with II as zero and AI as one.
 */
namespace A{
	public enum KLW{
		II,
		AI
	}
}
