namespace A
{
    internal sealed class XSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly XSP FN;
    }
}
