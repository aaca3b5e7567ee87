using System.Collections.Generic;
using System.Linq;
using FXCoreAsm;

namespace FXCore
{
    /// <summary>
    /// Builds the FXCore download images: MREG (128 words), CREG (16), the 12 presettable SFRs
    /// and the program. Each image is 4 bytes a word in the WORDORDER of FXCoreChip.txt, then the
    /// CHECKSUM of those bytes, low byte first. Each fills the buffer from index 0 and returns
    /// the byte count.
    /// </summary>
    internal class FXCoreIC
    {
        public int buildmreg(ref SymbolTable table, ref byte[] buf)
        {
            return build(table.checkreg.mreg.Values.Select(r => (uint)r.resolvedvalue), buf);
        }

        public int buildcreg(ref SymbolTable table, ref byte[] buf)
        {
            return build(table.checkreg.creg.Values.Select(r => (uint)r.resolvedvalue), buf);
        }

        public int buildsfr(ref SymbolTable table, ref byte[] buf)
        {
            return build(table.checkreg.sreg.Values.Where(r => r.setable).Select(r => (uint)r.resolvedvalue), buf);
        }

        public int buildprg(ref Assembler asm, ref byte[] buf)
        {
            return build(asm.program.Select(c => c.machine), buf);
        }

        private static int build(IEnumerable<uint> words, byte[] buf)
        {
            bool msbfirst = Registers.chiplines("WORDORDER").First()[1] == "MSB";
            int n = 0;
            foreach (uint w in words)
            {
                for (int b = 0; b < 4; b++)
                {
                    buf[n++] = (byte)(w >> (8 * (msbfirst ? 3 - b : b)));
                }
            }
            // CHECKSUM SUM16: the 16-bit sum of the image bytes.
            ushort sum = 0;
            for (int i = 0; i < n; i++) { sum += buf[i]; }
            buf[n++] = (byte)sum;
            buf[n++] = (byte)(sum >> 8);
            return n;
        }
    }
}
