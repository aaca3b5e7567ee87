/*
 * Defines a flag set where II means none and AI is one.
 */
using System;

namespace A{
	[Flags]
	public enum SAO
	{
		II,
		AI
    }
}
