/*
 * Defines an enumeration numbered from one, so SI equals four.
 */
namespace A
{
    public enum THW
    {
		II = 1,
		AI,
        FI,
        SI
    }
}
