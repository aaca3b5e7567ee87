using System;
using System.Globalization;
using System.Linq;

namespace FXCoreAsm
{
    /// <summary>
    /// The instruction table, from the INS lines of FXCoreChip.txt: opcode, clocks, core use and,
    /// per operand slot, its kind, field and access.
    /// </summary>
    internal class mnemonic
    {
        /// <summary>Length of the longest mnemonic, for padding the listing.</summary>
        public int mnemax = Registers.chiplines("INS").Max(w => w[1].Length);

        public bool ismnemonic(string name)
        {
            return Registers.chiplines("INS").Any(w => w[1] == name.ToUpper());
        }

        public asminfo value(string name)
        {
            string[] w = Registers.chiplines("INS").First(l => l[1] == name.ToUpper());
            asminfo info = new asminfo();
            info.xlat = w[1];
            info.instbase = uint.Parse(w[2].Substring(2), NumberStyles.HexNumber);
            info.clks = int.Parse(w[3]);
            info.coreu = int.Parse(w[4]);
            for (int k = 0; k < common.maxparams; k++)
            {
                info.theparams[k] = (paramtypes)Enum.Parse(typeof(paramtypes), w[5 + 3 * k]);
                info.field[k] = (paramfield)Enum.Parse(typeof(paramfield), w[6 + 3 * k]);
                info.paramrw[k] = (readwrite)Enum.Parse(typeof(readwrite), w[7 + 3 * k]);
                if (info.theparams[k] != paramtypes.none) { info.numparam++; }
            }
            return info;
        }
    }
}
