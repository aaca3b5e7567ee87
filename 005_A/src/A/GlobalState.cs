/*
 * Holds a single shared PET instance created once per process.
 */
namespace A
{
    internal static class GlobalState
    {
        public static readonly PET Instance = new PET(CUT.YY(5864));
    }
}
