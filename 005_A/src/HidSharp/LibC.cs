/*
 * Declares a set of internal sealed classes, each holding only a static readonly field named
 * Instance whose type is the class itself. It also declares an interface with a read-only Device
 * property. Instance is readonly and static, so only a static initializer or a static constructor
 * of its own class can assign it. None of the non-partial classes here has either one, so in each
 * of them Instance keeps the default value null.
 */
namespace HidSharp
{
    internal sealed class SerialPortCollection
    {
        /// <summary>
        /// Because this class has no static initializer, Instance reads as null, and any caller
        /// must allow for that.
        /// </summary>
        internal static readonly SerialPortCollection Instance;
    }

    internal sealed class HidDeviceCollection
    {
        /// <summary>
        /// The class is sealed, so no derived class can exist, and protected internal reaches no
        /// further than internal.
        /// </summary>
        protected internal static readonly HidDeviceCollection Instance;
    }

    internal sealed class BleDeviceCollection
    {
        protected internal static readonly BleDeviceCollection Instance;
    }

    internal sealed class DeviceNotifier
    {
        internal static readonly DeviceNotifier Instance;
    }

    internal sealed class ReportDescriptorCache
    {
        protected internal static readonly ReportDescriptorCache Instance;
    }

    internal sealed class UsageTable
    {
        protected internal static readonly UsageTable Instance;
    }

    internal sealed class DeviceWatcher
    {
        internal static readonly DeviceWatcher Instance;
    }

    internal sealed class UnitTable
    {
        protected internal static readonly UnitTable Instance;
    }

    internal sealed class EncodingTable
    {
        protected internal static readonly EncodingTable Instance;
    }

    internal sealed class ItemTagTable
    {
        protected internal static readonly ItemTagTable Instance;
    }

    internal sealed class CollectionTable
    {
        protected internal static readonly CollectionTable Instance;
    }

    internal sealed class DataItemTable
    {
        protected internal static readonly DataItemTable Instance;
    }

    internal sealed class ReportTable
    {
        protected internal static readonly ReportTable Instance;
    }

    internal sealed partial class StringTable
    {
        /// <summary>
        /// Being partial, this class may be declared across files; any assignment to Instance must
        /// sit in a static initializer or static constructor in one of those parts.
        /// </summary>
        protected internal static readonly StringTable Instance;
    }

    internal sealed class PlatformDetector
    {
        protected internal static readonly PlatformDetector Instance;
    }

    internal sealed class DeviceEnumerator
    {
        internal static readonly DeviceEnumerator Instance;
    }

    internal sealed class StreamRegistry
    {
        internal static readonly StreamRegistry Instance;
    }

    internal sealed class LogSink
    {
        protected internal static readonly LogSink Instance;
    }

    /// <summary>
    /// Implementers need only supply a getter for Device; the interface asks for no setter.
    /// </summary>
    internal interface ISerialPortStreamLifecycle
    {
        Device Device { get; }
    }
}
