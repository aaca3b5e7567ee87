namespace A
{
    internal sealed class RSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        internal static readonly RSP FN;
    }
}
