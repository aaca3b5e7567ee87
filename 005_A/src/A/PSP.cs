namespace A
{
    internal sealed class PSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly PSP FN;
    }
}
