/*
 * Compares byte arrays so that the time taken depends on the supplied length, not on where the
 * first mismatch lies. The method attributes stop optimization or inlining from adding an early
 * exit.
 */
using System.Runtime.CompilerServices;

namespace HidSharp.Net
{
    static class SecureComparison
    {
        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        public static bool Equals(byte[] potentialAttackerSuppliedBytes, byte[] referenceBytes)
        {
            Throw.If.Null(potentialAttackerSuppliedBytes, "potentialAttackerSuppliedBytes");
            Throw.If.Null(referenceBytes, "referenceBytes");

            // Handles an empty reference first, because the modulo below would divide by zero.
            if (referenceBytes.Length == 0) { return potentialAttackerSuppliedBytes.Length == 0; }

            // A length mismatch seeds a nonzero value. For example, lengths 5 and 4 give 1, so the
            // result is false. The modulo keeps indexing in range.
            int inequality = potentialAttackerSuppliedBytes.Length ^ referenceBytes.Length;
            for (int i = 0; i < potentialAttackerSuppliedBytes.Length; i++)
            {
                // No logical operators are used because we want to avoid branching.
                inequality |= potentialAttackerSuppliedBytes[i] ^ referenceBytes[i % referenceBytes.Length];
            }

            return inequality == 0;
        }
    }
}
