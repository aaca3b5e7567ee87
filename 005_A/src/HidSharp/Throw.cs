using System;
using System.Collections.Generic;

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
        public Throw OutOfRange<T>(IList<T> buffer, int offset, int count)
        {
            Null(buffer, "buffer");
            if (offset < 0 || offset > buffer.Count) { throw new ArgumentOutOfRangeException("offset"); }
            if (count < 0 || count > buffer.Count - offset) { throw new ArgumentOutOfRangeException("count"); }
            return this;
        }

        /// <summary>
        /// The index must lie in 0..count-1.
        /// </summary>
        public Throw OutOfRange(int count, int index, string paramName = null)
        {
            if (index < 0 || index >= count) { throw new ArgumentOutOfRangeException(paramName); }
            return this;
        }

        public Throw Negative(int value, string paramName = null)
        {
            if (value < 0) { throw new ArgumentOutOfRangeException(paramName); }
            return this;
        }

        public Throw False(bool condition, string message = null, string paramName = null)
        {
            if (!condition) { throw new ArgumentException(message, paramName); }
            return this;
        }
    }

    /// <summary>
    /// The same checks in the older spelling some files use.
    /// </summary>
    static class Check
    {
        public static void IsNotNull(object value, string paramName = null)
        {
            Throw.If.Null(value, paramName);
        }

        public static void IsTrue(bool condition)
        {
            Throw.If.False(condition);
        }
    }
}
