/*
 * Abstract base whose text form is the text of its Layout.
 */
namespace HidSharp
{
    public abstract class State
    {
        public override string ToString()
        {
            return Layout.ToString();
        }

        public abstract StateLayout Layout { get; }
    }
}
