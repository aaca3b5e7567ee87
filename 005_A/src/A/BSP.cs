namespace A
{
    internal sealed class BSP
    {
        /// <summary>
        /// The field has no initializer, so it stays null.
        /// </summary>
        protected internal static readonly BSP FN;
    }
}
