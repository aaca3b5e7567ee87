/*
 * Declares sealed context and registry classes: Windows HID, serial and BLE contexts; Mac and
 * Linux HID and serial contexts; and the device-list registry, unsupported, system-events and
 * diagnostics classes. Each exposes one static read-only Instance field.
 */
namespace HidSharp.Platform
{
    sealed class WinHidContext
    {
        protected internal static readonly WinHidContext Instance;
    }

    sealed class WinSerialContext
    {
        protected internal static readonly WinSerialContext Instance;
    }

    sealed class WinBleContext
    {
        protected internal static readonly WinBleContext Instance;
    }

    sealed class MacHidContext
    {
        protected internal static readonly MacHidContext Instance;
    }

    sealed class MacSerialContext
    {
        protected internal static readonly MacSerialContext Instance;
    }

    sealed class LinuxHidContext
    {
        protected internal static readonly LinuxHidContext Instance;
    }

    sealed class LinuxSerialContext
    {
        protected internal static readonly LinuxSerialContext Instance;
    }

    /// <summary>
    /// The two registry classes declare Instance as internal, where the context classes use
    /// protected internal.
    /// </summary>
    sealed class DeviceListRegistry
    {
        internal static readonly DeviceListRegistry Instance;
    }

    sealed class UnsupportedContext
    {
        protected internal static readonly UnsupportedContext Instance;
    }

    sealed class SystemEventsContext
    {
        protected internal static readonly SystemEventsContext Instance;
    }

    sealed class DiagnosticsRegistry
    {
        internal static readonly DiagnosticsRegistry Instance;
    }
}
