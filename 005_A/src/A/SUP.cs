/*
 * Checks whether an MZP device is an RZP and, when expected is not null or empty, whether its
 * get_WO() equals expected; a null or non-RZP device takes the second result.
 */
namespace A
{
	public static class SUP
	{
		public static bool NN(MZP device, string expected = null)
		{
			RZP candidate = device as RZP;
			if (candidate != null)
			{
				if (string.IsNullOrEmpty(expected) || candidate.get_WO() == expected)
					return DSP.ON(3768) != 0;
			}
			return DSP.ON(3772) != 0;
		}
	}
}
