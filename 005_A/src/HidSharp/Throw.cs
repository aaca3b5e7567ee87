using System;

namespace HidSharp
{
    /// <summary>
    /// Argument checks: <c>Throw.If.Null(x, "x").OutOfRange(buffer, offset, count)</c>. Each check
    /// throws at once or returns the same object, so checks can be chained.
    /// </summary>
    sealed class Throw
    {
        static readonly Throw _if = new Throw();

        Throw()
        {
        }

        public static Throw If
        {
            get { return _if; }
        }

        public Throw Null<T>(T value, string paramName = null)
        {
            if (value == null) { throw new ArgumentNullException(paramName); }
            return this;
        }

        /// <summary>
        /// The buffer must not be null and offset..offset+count must lie inside it.
        /// </summary>
        public Throw OutOfRange<T>(T[] buffer, int offset, int count)
        {
            Null(buffer, "buffer");
            if (offset < 0 || offset > buffer.Length) { throw new ArgumentOutOfRangeException("offset"); }
            if (count < 0 || count > buffer.Length - offset) { throw new ArgumentOutOfRangeException("count"); }
            return this;
        }
    }
}
