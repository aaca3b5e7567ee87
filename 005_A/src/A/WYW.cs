/*
 * True only when b is a KWW and c is null, empty or equal to its EA.
 */
namespace A
{
	public static class WYW
	{
		public static bool AI(HWW b, string c = null)
		{
			KWW kww = b as KWW;
			return kww != null && (string.IsNullOrEmpty(c) || kww.EA == c);
		}
	}
}
