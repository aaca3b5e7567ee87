/*
 * macOS back end built on the system notify facility: posting a name wakes every process that
 * registered that name on a Mach port. StartWatching allocates one port on first use, registers
 * the shared-memory name on it, and maps the returned token to the Watch. The first registration
 * starts a single background receiver. The receiver reads messages from the port and, under
 * SyncRoot, invokes the callback whose token matches the message header id. Unlike the Linux
 * manager it keys on name rather than path, and a null name registers nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.SystemEvents
{
    sealed class MacOSEventManager : UnixEventManager
    {
        uint _port;
        Dictionary<int, Watch> _watches;
        Thread _thread;

        internal override void Start()
        {
            _watches = new Dictionary<int, Watch>();
            base.Start();
        }

        protected override PosixNativeMethods CreateNativeMethods()
        {
            return new MacOSNativeMethods();
        }

        protected override object CreateWatch()
        {
            return new Watch();
        }

        protected override void StartWatching(object key, string path, string name)
        {
            var watch = (Watch)key;
            if (name != null)
            {
                bool started = _thread != null;
                // A port of 0 means none has been allocated yet; every registration shares the one
                // port.
                if (_port == 0)
                {
                    if (MacOSNativeMethods.MachPortAllocate(MacOSNativeMethods.MachTaskSelf(), 1, out _port) != 0)
                    {
                        throw new InvalidOperationException(StringTable.Get(8643));
                    }
                }

                int token;
                // The token returned here is what later arrives as the message header id in
                // NotifyThread.
                uint result = MacOSNativeMethods.NotifyRegisterMachPort(name, ref _port, 1, out token);
                if (result != 0)
                {
                    throw new InvalidOperationException(StringTable.Get(8698) + result.ToString());
                }

                _watches.Add(token, watch);
                watch.Token = token;

                if (!started)
                {
                    _thread = new Thread(NotifyThread);
                    _thread.IsBackground = true;
                    _thread.Name = StringTable.Get(8481);
                    _thread.Start();
                }
            }
        }

        protected override void StopWatching(object key)
        {
            var watch = (Watch)key;
            if (watch.Token.HasValue)
            {
                int token = watch.Token.Value;
                // Token and map entry are dropped only after the cancel succeeds.
                if (MacOSNativeMethods.NotifyCancel(token) != 0)
                {
                    throw new InvalidOperationException(StringTable.Get(8785));
                }

                watch.Token = null;
                _watches.Remove(token);
            }
        }

        protected override void Notify(FileStream lockFile, string path, string name)
        {
            // Only the notification name matters here; lockFile and path are unused.
            MacOSNativeMethods.NotifyPost(name);
        }

        unsafe void NotifyThread()
        {
            // Always receives on the port captured when the thread started.
            uint port = _port;
            int messageSize = Marshal.SizeOf(typeof(MacOSNativeMethods.NotifyMessage));

            while (true)
            {
                // A fresh zeroed message for each receive.
                var message = default(MacOSNativeMethods.NotifyMessage);
                int result = MacOSNativeMethods.MachMsgOverwrite(IntPtr.Zero, 2, 0, (uint)messageSize, port, 0, 0, (IntPtr)(&message), 0);
                // Nonzero results are ignored and the loop receives again; this thread never
                // exits.
                if (result == 0)
                {
                    int token = message.Header.Id;
                    // Same lock as registration, so the token map is never read mid-change;
                    // unknown or cancelled tokens are ignored.
                    lock (SyncRoot)
                    {
                        Watch watch;
                        if (_watches.TryGetValue(token, out watch))
                        {
                            InvokeCallback(watch);
                        }
                    }
                }
            }
        }

        sealed class Watch
        {
            internal int? Token;
        }
    }
}
