namespace A
{
    internal sealed class SSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly SSP FN;
    }
}
