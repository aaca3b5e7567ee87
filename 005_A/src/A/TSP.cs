namespace A
{
    internal sealed class TSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly TSP FN;
    }
}
