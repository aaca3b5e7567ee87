namespace A
{
    internal sealed class QSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly QSP FN;
    }
}
