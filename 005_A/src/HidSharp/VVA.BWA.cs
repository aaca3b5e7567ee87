/*
 * Implements the macOS side of PosixEventManager with named notifications. Register subscribes a
 * name to one shared Mach port, Notify posts that name, and a receiver thread reads messages from
 * the port and raises the matching callback. Registrations are keyed by the token the subscription
 * returns, which comes back as the message id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp
{
    sealed class MacEventManager : PosixEventManager
    {
        /// <summary>
        /// Allocated on the first named registration and shared by all later ones; 0 means not yet
        /// allocated.
        /// </summary>
        uint _port;
        Dictionary<int, Registration> _registrations;
        Thread _thread;

        public MacEventManager()
        {
        }

        internal override void Start()
        {
            // The table must exist before any callback can be registered, which only happens after
            // Start.
            _registrations = new Dictionary<int, Registration>();
            base.Start();
        }

        protected override PosixNativeMethods CreateNativeMethods()
        {
            return new MacNativeMethods();
        }

        protected override object CreateHandle()
        {
            return new Registration();
        }

        protected override void Register(object handle, string path, string name)
        {
            var registration = (Registration)handle;
            // A null name, as the mutex passes, subscribes nothing, and the handle then only takes
            // part in the heartbeat.
            if (name != null)
            {
                bool started = _thread != null;

                if (_port == 0)
                {
                    if (MacNativeMethods.mach_port_allocate(MacNativeMethods.mach_task_self(), 1, out _port) != 0)
                        throw new InvalidOperationException(@"Could not create a USB monitoring connection to IOKit, and the error code was unavailable.");
                }

                int token;
                uint error = MacNativeMethods.notify_register_mach_port(name, ref _port, 1, out token);
                if (error != 0)
                    throw new InvalidOperationException(@"Could not create a USB matching notification port. The error code was " + error.ToString());

                // Register runs under SyncRoot, the same lock RunReceiver takes before looking
                // tokens up.
                _registrations.Add(token, registration);
                registration.Token = token;

                // The receiver thread starts once, after the port exists, because it copies the
                // port value when it starts.
                if (!started)
                {
                    _thread = new Thread(RunReceiver)
                    {
                        IsBackground = true,
                        Name = @"HidSharp.Netlink.Receiver",
                    };
                    _thread.Start();
                }
            }
        }

        protected override void Unregister(object handle)
        {
            var registration = (Registration)handle;
            // Handles that never subscribed have no token, so Unregister does nothing for them.
            if (registration.Token.HasValue)
            {
                int token = registration.Token.Value;
                if (MacNativeMethods.notify_cancel(token) != 0)
                    throw new InvalidOperationException(@"Could not remove the cancel signal association for the USB matching port.");
                registration.Token = null;
                _registrations.Remove(token);
            }
        }

        protected override void Notify(FileStream stream, string path, string name)
        {
            MacNativeMethods.notify_post(name);
        }

        unsafe void RunReceiver()
        {
            uint port = _port;
            int messageSize = Marshal.SizeOf(typeof(MacNativeMethods.NotificationMessage));
            while (true)
            {
                MacNativeMethods.NotificationMessage message;
                message = new MacNativeMethods.NotificationMessage();

                // Blocks for the next message on the port; on an error the loop just tries again.
                int error = MacNativeMethods.mach_msg_overwrite(IntPtr.Zero, 2, 0, (uint)messageSize, port, 0, 0, (IntPtr)(&message), 0);
                if (error == 0)
                {
                    // The header id carries the token from registration, which maps the message
                    // back to its callback.
                    int token = message.header.msgh_id;
                    Registration registration;
                    lock (SyncRoot)
                    {
                        if (_registrations.TryGetValue(token, out registration))
                            RaiseCallback(registration);
                    }
                }
            }
        }

        sealed class Registration
        {
            internal int? Token;
        }
    }
}
