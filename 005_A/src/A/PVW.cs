/*
 * Defines an enumeration of five values, numbered zero through four.
 */
namespace A { 
	public enum PVW
	{
    II,
        AI,
        FI,
        SI,
        MI
	}
}
