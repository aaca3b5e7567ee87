namespace A
{
    internal sealed class GSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly GSP FN;
    }
}
