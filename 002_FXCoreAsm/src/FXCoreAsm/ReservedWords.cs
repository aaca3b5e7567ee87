using System.Linq;

namespace FXCoreAsm
{
    /// <summary>
    /// The assembler's reserved words and their values, from the RES lines of FXCoreChip.txt.
    /// Callers pass upper case.
    /// </summary>
    internal class ReservedWords
    {
        public bool isreserved(string word)
        {
            return value(word) != null;
        }

        public int? value(string word)
        {
            string[] w = Registers.chiplines("RES").FirstOrDefault(l => l[1] == word);
            return w == null ? null : int.Parse(w[2]);
        }
    }
}
