/*
 * Defines a flag set: II is zero, and AI, FI, SI are 1, 2, 4.
 */
using System;

namespace A{
	[Flags]
	public enum MAO
	{
		II,
		AI,
		FI,
		SI = 4
    }
}
