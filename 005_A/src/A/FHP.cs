namespace A
{
    internal sealed class FHP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly FHP FN;
    }
}
