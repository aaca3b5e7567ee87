/*
 * Opens a Windows HID device file, configures the handle with an option picked by OS version, and
 * stores it. Dispose sets a manual-reset close event before releasing the handle, so anything
 * waiting on that event can stop. HandleFree closes both the device handle and the event. The
 * finalizer closes the stream if it was never disposed.
 */
namespace HidSharp
{
    using System;

    internal sealed partial class WinHidStream : SysHidStream 
    {
        internal WinHidStream(WinHidDevice device) : base(device) 
        {
            _readSync = new object();
            _writeSync = new object();
            _closeEventHandle = WinNativeMethods.CreateManualResetEventOrThrow();
        }

        ~WinHidStream() 
        {
            Close();
            WinNativeMethods.CloseHandle(_closeEventHandle);
        }

        internal void Init(string path) 
        {
            IntPtr handle = WinNativeMethods.CreateFileFromDevice(path, (WinNativeMethods.EFileAccess)ConstantTable.Get(2548), (WinNativeMethods.EFileAttributes)ConstantTable.Get(2552));
            // The open result is compared to a table sentinel. On failure, the IO exception
            // carries the HRESULT of the last Win32 error.
            if (handle == (IntPtr)ConstantTable.Get(2556))
            {
                throw DeviceException.CreateIOException(Device, string.Concat(StringTable.Get(6183), path, StringTable.Get(2640)), System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error());
            }

            int option;
            // The configuration option depends on whether the OS version is at least a table-given
            // version.
            if (Environment.OSVersion.Version >= new Version(ConstantTable.Get(2560), ConstantTable.Get(2564))) 
            {
                option = ConstantTable.Get(2572);
            }
            else 
            {
                option = ConstantTable.Get(2568);
            }

            if (!WinNativeMethods.ConfigureDeviceHandle(handle, option)) 
            {
                // The raw handle is closed before throwing, because it has not yet been stored in
                // _handle for HandleFree to close.
                WinNativeMethods.CloseHandle(handle);
                throw new System.IO.IOException(StringTable.Get(6250), new System.ComponentModel.Win32Exception());
            }

            _handle = handle;
            HandleInitAndOpen();
        }

        protected override void Dispose(bool disposing) 
        {
            if (!HandleClose()) 
            {
                return;
            }

            // The event is set before HandleRelease, so waiters wake before the handle can be
            // freed.
            WinNativeMethods.SetEvent(_closeEventHandle);
            HandleRelease();
            DisposeHelper.Finish(this, disposing);
        }

        internal override void HandleFree() 
        {
            WinNativeMethods.CloseHandle(ref _handle);
            WinNativeMethods.CloseHandle(ref _closeEventHandle);
        }
    }
}
