namespace A
{
    internal sealed class YSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly YSP FN;
    }
}
