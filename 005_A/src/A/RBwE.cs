/*
 * Defines an enumeration running from minus two to three, and a three-bit flag set.
 */
using System;

namespace A { 
	public enum RBW
	{
		II = -2,
        AI,
        FI,
        SI,
        MI,
        GI
	}
            [Flags]
    public enum WBW
    {
        II = 1,
        AI = 2,
        FI = 4
    }
}
