namespace A
{
    internal sealed class CSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        internal static readonly CSP FN;
    }
}
