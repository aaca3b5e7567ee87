namespace A
{
    internal sealed class ZSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        internal static readonly ZSP FN;
    }
}
