/*
 * Exposes Default, one shared VUO built once from a constant.
 */
namespace A
{
    internal static class TNO
    {
        public static readonly VUO Default = new VUO(VIO.EX(5796));
    }
}
