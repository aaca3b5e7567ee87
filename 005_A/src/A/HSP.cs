namespace A
{
    internal sealed class HSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly HSP FN;
    }
}
