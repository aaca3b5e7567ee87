/*
 * Implements the Linux side of PosixEventManager with inotify. Register adds a watch on a file
 * path to one shared inotify descriptor, Notify updates that file's timestamps, and a receiver
 * thread reads events and raises the callback whose watch descriptor matches. Handles registered
 * without a path only take part in the heartbeat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp
{
    sealed class LinuxEventManager : PosixEventManager
    {
        /// <summary>
        /// Stays -1 until the first path registration creates the inotify descriptor, which every
        /// later watch shares.
        /// </summary>
        int _fd = -1;
        Dictionary<int, Registration> _registrations;
        Thread _thread;

        public LinuxEventManager()
        {
        }

        internal override void Start()
        {
            _registrations = new Dictionary<int, Registration>();
            base.Start();
        }

        protected override object CreateHandle()
        {
            return new Registration();
        }

        protected override void Register(object handle, string path, string name)
        {
            var registration = (Registration)handle;
            // A null path, as the mutex passes, registers nothing.
            if (path != null)
            {
                bool started = _thread != null;

                if (_fd < 0)
                {
                    _fd = LinuxNativeMethods.inotify_init();
                    if (_fd < 0)
                        throw new InvalidOperationException(@"Could not create a netlink datagram socket.");
                }

                // The mask given here is the same bit RunReceiver tests on incoming events.
                int watch = LinuxNativeMethods.inotify_add_watch(_fd, path, 4);
                if (watch < 0)
                    throw new InvalidOperationException(@"Could not bind a netlink datagram socket. The error code was " + Native.GetErrno().ToString());

                // Runs under SyncRoot, the lock RunReceiver takes for its lookups.
                _registrations.Add(watch, registration);
                registration.Watch = watch;

                // The receiver starts once, after _fd exists, because it copies the descriptor
                // when it starts.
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
            if (registration.Watch.HasValue)
            {
                int watch = registration.Watch.Value;
                if (LinuxNativeMethods.inotify_rm_watch(_fd, watch) < 0)
                    throw new InvalidOperationException(@"Could not shutdown the socket.");

                registration.Watch = null;
                _registrations.Remove(watch);
            }
        }

        protected override void Notify(FileStream stream, string path, string name)
        {
            // Setting the file's times to now (null times argument) raises the watched event in
            // every process watching this path.
            Native.Retry(() => LinuxNativeMethods.utime(path, IntPtr.Zero));
        }

        unsafe void RunReceiver()
        {
            int fd = _fd;
            int eventSize = Marshal.SizeOf(typeof(LinuxNativeMethods.inotify_event));
            // Holds one event header plus a name of up to 255 bytes and its terminator.
            int bufferSize = eventSize + 255 + 1;
            byte* buffer = stackalloc byte[bufferSize];

            while (true)
            {
                int count = (int)(long)LinuxNativeMethods.read(fd, (IntPtr)buffer, (UIntPtr)(ulong)bufferSize);
                // A failed read ends the thread.
                if (count < 0)
                    return;

                int offset = 0;
                // Walks each event in the read. The next event starts after the fixed header and
                // the len name bytes that follow it, so an event with len 0 advances by exactly
                // eventSize.
                while (offset <= count - eventSize)
                {
                    var inotifyEvent = (LinuxNativeMethods.inotify_event)Marshal.PtrToStructure((IntPtr)(&buffer[offset]), typeof(LinuxNativeMethods.inotify_event));
                    offset += eventSize + checked((int)inotifyEvent.len);

                    if ((inotifyEvent.mask & 4) != 0)
                    {
                        Registration registration;
                        lock (SyncRoot)
                        {
                            if (_registrations.TryGetValue(inotifyEvent.wd, out registration))
                                RaiseCallback(registration);
                        }
                    }
                }
            }
        }

        protected override PosixNativeMethods CreateNativeMethods()
        {
            return new LinuxNativeMethods();
        }

        sealed class Registration
        {
            internal int? Watch;
        }
    }
}
