/*
 * Declares the internal sealed Disposable class with one static read-only Instance field.
 */
namespace HidSharp
{
    sealed class Disposable
    {
        internal static readonly Disposable Instance;
    }
}
