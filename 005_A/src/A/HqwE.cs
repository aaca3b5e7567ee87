/*
 * Defines several enumerations, most stored as single bytes, plus a ushort-backed flag set.
 */
using System;

namespace A { 
	public enum HQW : byte
	{
		II,
		AI,
FI,
SI,
MI,
		GI,
XI
	}
	public enum ELW : byte
	{
		II,
		AI,
FI,
SI,
MI,
		GI,
/// <summary>
/// Value 6 is skipped, so DI through ZI are 8, 9 and 10.
/// </summary>
XI = 7,
DI,
TI,
ZI
	}
				public enum NLW : byte
		{
			II,
		AI,
FI,
SI,
MI,
		GI,
XI,
DI,
TI,
ZI,
JI,
RI
		}
						public enum TLW
						{
							II,
		AI
						}
						/// <summary>
						/// II is zero, meaning no flags set, while AI and FI are 1 and 2.
						/// </summary>
						[Flags]
	public enum YLW : ushort
	{
		II,
		AI,
		FI
	}
}
