namespace FXCoreAsm
{
    /// <summary>
    /// One assembled instruction: the first pass fills the names and literal values, the second
    /// resolves the rest, the third the field values and the machine word.
    /// </summary>
    internal class code
    {
        public string mnemonic;
        public uint machine;
        public int pc;
        public int linenum;
        public string rawline;
        public decimal[] paramvals = new decimal[common.maxparams];
        public string[] paramnames = new string[common.maxparams];
        public bool[] resolved = new bool[common.maxparams];
        public paramfield[] pfield = new paramfield[common.maxparams];
        public int[] paramint = new int[common.maxparams];
    }
}
