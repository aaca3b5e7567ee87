/*
 * Linux back end that lets processes wake each other by touching a file's timestamps and listening
 * for that with inotify. StartWatching opens one inotify instance on first use, adds a watch per
 * lock-file path, and keeps the returned watch descriptor in both the Watch object and _watches.
 * The first successful registration also starts a single background reader thread. That thread
 * decodes events and, under SyncRoot, runs the callback the base class mapped to the descriptor. A
 * null path, as the mutex passes, registers nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform.SystemEvents
{
    sealed class LinuxEventManager : UnixEventManager
    {
        int _inotify = -1;
        /// <summary>
        /// Maps inotify watch descriptors to Watch keys. It is created in Start before base.Start,
        /// and it is read and changed only under SyncRoot.
        /// </summary>
        Dictionary<int, Watch> _watches;
        Thread _thread;

        internal override void Start()
        {
            _watches = new Dictionary<int, Watch>();
            base.Start();
        }

        protected override object CreateWatch()
        {
            return new Watch();
        }

        protected override void StartWatching(object key, string path, string name)
        {
            var watch = (Watch)key;
            if (path != null)
            {
                // Captured before any setup, so only the first successful registration starts the
                // reader. If adding the watch throws, _thread stays null and a later call starts
                // it.
                bool started = _thread != null;
                if (_inotify < 0)
                {
                    _inotify = LinuxNativeMethods.InotifyInit();
                    if (_inotify < 0) { throw new InvalidOperationException(StringTable.Get(8317)); }
                }

                // Mask bit 4 is the same bit NotifyThread tests, so only events carrying it reach
                // a callback.
                int descriptor = LinuxNativeMethods.InotifyAddWatch(_inotify, path, 4);
                if (descriptor < 0)
                {
                    throw new InvalidOperationException(StringTable.Get(8400) + Native.GetLastError().ToString());
                }

                _watches.Add(descriptor, watch);
                watch.Descriptor = descriptor;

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
            if (watch.Descriptor.HasValue)
            {
                int descriptor = watch.Descriptor.Value;
                // Descriptor and map entry are cleared only after removal succeeds, so a failed
                // removal leaves the watch as it was.
                if (LinuxNativeMethods.InotifyRemoveWatch(_inotify, descriptor) < 0)
                {
                    throw new InvalidOperationException(StringTable.Get(8558));
                }

                watch.Descriptor = null;
                _watches.Remove(descriptor);
            }
        }

        protected override void Notify(FileStream lockFile, string path, string name)
        {
            // Touching the lock path with a null times argument sets its timestamps to now, which
            // raises an event in every process watching that path. lockFile and name are unused
            // here.
            Native.Retry(() => LinuxNativeMethods.Utime(path, IntPtr.Zero));
        }

        unsafe void NotifyThread()
        {
            // Reads always use the descriptor captured when the thread started.
            int inotify = _inotify;
            int eventSize = Marshal.SizeOf(typeof(LinuxNativeMethods.InotifyEvent));
            // Room for one event header plus a name of up to 255 bytes and its terminator. For
            // example, an eventSize of 16 gives a 272-byte buffer.
            int bufferSize = eventSize + 255 + 1;
            byte* buffer = stackalloc byte[bufferSize];

            while (true)
            {
                int length = (int)(long)LinuxNativeMethods.Read(inotify, (IntPtr)buffer, (UIntPtr)(ulong)bufferSize);
                // A negative read result ends the thread, and because _thread stays set,
                // StartWatching will not start another.
                if (length < 0) { return; }

                int offset = 0;
                // Parses only while a whole header still fits in the bytes read, so a partial tail
                // is skipped.
                while (offset <= length - eventSize)
                {
                    var inotifyEvent = (LinuxNativeMethods.InotifyEvent)Marshal.PtrToStructure((IntPtr)(&buffer[offset]), typeof(LinuxNativeMethods.InotifyEvent));
                    // Steps past the header and its variable-length name; checked makes an
                    // oversized Length throw instead of wrapping.
                    offset += eventSize + checked((int)inotifyEvent.Length);

                    if (((int)inotifyEvent.Mask & 4) != 0)
                    {
                        // AddCallback and RemoveCallback change _watches under SyncRoot, so the
                        // lookup and the callback run under the same lock. Events for descriptors
                        // already removed are dropped.
                        lock (SyncRoot)
                        {
                            Watch watch;
                            if (_watches.TryGetValue(inotifyEvent.Descriptor, out watch))
                            {
                                InvokeCallback(watch);
                            }
                        }
                    }
                }
            }
        }

        protected override PosixNativeMethods CreateNativeMethods()
        {
            return new LinuxNativeMethods();
        }

        sealed class Watch
        {
            internal int? Descriptor;
        }
    }
}
