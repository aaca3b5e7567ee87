namespace A
{
    internal sealed class WSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly WSP FN;
    }
}
