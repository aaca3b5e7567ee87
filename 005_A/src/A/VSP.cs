namespace A
{
    internal sealed class VSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        internal static readonly VSP FN;
    }
}
