/*
 * Defines four enumerations; LIO and VIO start above zero instead of at it.
 */
namespace A {
    public enum UHW : byte
    {
        II,
        AI,
        FI,
        SI
    }
    		public enum UIO
		{
			II,
			AI,
			FI

		}
    public enum LIO : byte
    {
        /// <summary>
        /// Numbering starts at 8, so MI equals 12.
        /// </summary>
        II = 8,
        AI,
        FI,
        SI,
        MI
    }
    public enum VIO
    {
        II = 1,
        AI,
        FI,
        SI,
        MI,
        GI
    }
}
