namespace A
{
    internal sealed class ASP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly ASP FN;
    }
}
