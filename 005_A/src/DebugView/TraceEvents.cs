/*
 * Exposes one shared TraceEvents object, which the static initializer creates once.
 */
namespace DebugView
{
    internal sealed class TraceEvents
    {
        protected internal static readonly TraceEvents Instance = new TraceEvents();
    }
}
