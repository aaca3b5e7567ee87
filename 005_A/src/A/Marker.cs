namespace A
{
    /// <summary>
    /// It carries no state. Only its type identity is available to use.
    /// </summary>
    internal sealed class Marker
    {
        public Marker()
        {
        }
    }
}
