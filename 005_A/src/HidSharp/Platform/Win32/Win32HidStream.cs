/*
 * Opens a Windows HID device handle with CreateFile, sets its input buffer count and hands the
 * handle to the shared SysHidStream logic. Each stream owns a manual-reset event, created when the
 * stream is constructed. Dispose signals that event before releasing the handle, and NativeClose
 * closes both the device handle and the event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace HidSharp.Platform.Win32
{
    sealed class Win32HidStream : SysHidStream
    {
        object _readSync = new object();
        object _writeSync = new object();
        IntPtr _handle;
        IntPtr _closeEventHandle = NativeMethods.CreateManualResetEventOrThrow();

        internal Win32HidStream(Win32HidDevice device)
            : base(device)
        {
        }

        ~Win32HidStream()
        {
            Close();
            bool closed = NativeMethods.CloseHandle(_closeEventHandle);
        }

        internal void NativeInit(string path)
        {
            IntPtr handle = NativeMethods.CreateFile(path, (NativeMethods.AccessRights)(uint)Numbers.Get(2532), (NativeMethods.FileShareMode)(uint)Numbers.Get(2536));
            // CreateFile reports failure by returning the invalid-handle value, not zero.
            if (handle == (IntPtr)Numbers.Get(2540))
            {
                throw DeviceException.CreateIOException(Device, Texts.Get(6166) + path + "'.", Marshal.GetHRForLastWin32Error());
            }

            // The input buffer count is chosen by comparing the running Windows version against a
            // fixed version.
            int inputBuffers = Environment.OSVersion.Version >= new Version(Numbers.Get(2544), Numbers.Get(2548))
                ? Numbers.Get(2556) : Numbers.Get(2552);
            if (!NativeMethods.HidD_SetNumInputBuffers(handle, inputBuffers))
            {
                // The handle is closed before throwing, so a failed setup never stores or leaks
                // it.
                bool closed = NativeMethods.CloseHandle(handle);
                throw new IOException(Texts.Get(6233), new Win32Exception());
            }

            _handle = handle;
            base.NativeInit();
        }

        protected override void Dispose(bool disposing)
        {
            if (!HandleClose()) { return; }

            // Setting the close event wakes any wait on it before HandleRelease runs.
            bool set = NativeMethods.SetEvent(_closeEventHandle);
            HandleRelease();

            DisposeHelper.DisposeBase(this, disposing);
        }

        internal override void NativeClose()
        {
            bool closed = NativeMethods.CloseHandle(ref _handle);
            bool closedEvent = NativeMethods.CloseHandle(ref _closeEventHandle);
        }
    }
}
