// Stand-in for the obfuscator's hidden-value tables (ConstantTable, StringTable, LMR/GMR, CUT/PUT).
// The real tables are not in the repository and are not decoded: every lookup gives the type's
// empty value (0 or an empty string), so paths whose result rests on a hidden value cannot give
// the real result.
namespace HidSharp
{
    static class ConstantTable
    {
        internal static int Get(int index) { return 0; }
    }

    partial class StringTable
    {
        internal static string Get(int index) { return string.Empty; }
    }

    static class LMR
    {
        internal static int FX(int index) { return 0; }
    }

    static class GMR
    {
        internal static string FX(int index) { return string.Empty; }
    }

    static class CUT
    {
        internal static int YY(int index) { return 0; }
    }

    static class PUT
    {
        internal static string YY(int index) { return string.Empty; }
    }
}
