namespace A
{
    internal sealed class USP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly USP FN;
    }
}
