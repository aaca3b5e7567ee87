namespace A
{
    internal sealed class ISP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        internal static readonly ISP FN;
    }
}
