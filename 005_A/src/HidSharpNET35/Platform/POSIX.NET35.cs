/*
 * Linux back end for the file-based IPC, adding inotify change notification on top of the base
 * class's polling. Each registration given a path gets a watch on one shared inotify descriptor. A
 * background thread reads events from it and, under the shared Lock, runs the base action for
 * every registration on the reporting watch. A signalling write touches the .lock file's times
 * with utime, which is the change those watches report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharpNET35.Platform
{
    sealed class LinuxIPC : DefaultIPC
    {
        static readonly Registration[] EmptyRegistrations = new Registration[0];

        int inotifyFD = -1;
        /// <summary>
        /// Maps a watch descriptor to every registration on it. inotify returns the same descriptor
        /// when one instance watches a path again, so registrations for one name share an entry and
        /// each event fans out to all of them.
        /// </summary>
        Dictionary<int, Registration[]> watches;
        Thread notifyThread;

        internal override void Start()
        {
            watches = new Dictionary<int, Registration[]>();
            base.Start();
        }

        protected override object CreateLock()
        {
            return new Registration();
        }

        protected override void IPC_Register(object info, string mutexName, string eventName)
        {
            Registration registration = (Registration)info;
            if (registration.WatchDescriptor.HasValue) { throw new InvalidOperationException("Already registered."); }

            // Only a non-null path gets a watch; mutexes pass null and rely on polling alone.
            if (mutexName != null)
            {
                // The inotify descriptor is created on the first watched name and kept if adding
                // that watch fails; the reader thread starts on the first added watch. Callers
                // hold Lock here, so this cannot race.
                bool started = notifyThread != null;
                if (inotifyFD < 0)
                {
                    inotifyFD = LinuxNativeMethods.inotify_init();
                    if (inotifyFD < 0) { throw new InvalidOperationException("Failed to initialize inotify."); }
                }

                // The mask passed here is the same bit NotifyThread tests before running
                // callbacks.
                int watch = LinuxNativeMethods.inotify_add_watch(inotifyFD, mutexName, 4);
                if (watch < 0) { throw new InvalidOperationException("Failed to add inotify watch. errno: " + Native.GetErrno().ToString()); }

                Registration[] registrations;
                if (!watches.TryGetValue(watch, out registrations)) { registrations = EmptyRegistrations; }
                // Array.Resize allocates a new array, so the shared EmptyRegistrations is never
                // changed.
                Array.Resize(ref registrations, registrations.Length + 1);
                registrations[registrations.Length - 1] = registration;
                registration.WatchDescriptor = watch;
                watches[watch] = registrations;

                if (!started)
                {
                    notifyThread = new Thread(NotifyThread);
                    notifyThread.IsBackground = true;
                    notifyThread.Name = "HidSharp IPC Notify Thread";
                    notifyThread.Start();
                }
            }
        }

        protected override void IPC_Unregister(object info)
        {
            Registration registration = (Registration)info;
            if (registration.WatchDescriptor.HasValue)
            {
                int watch = registration.WatchDescriptor.Value;
                registration.WatchDescriptor = null;

                Registration[] registrations;
                if (!watches.TryGetValue(watch, out registrations)) { throw new InvalidOperationException("Watch is not registered."); }

                // Registrations match by reference. Removing the last one drops both the table
                // entry and the kernel watch.
                registrations = registrations.Except(new[] { registration }).ToArray();
                if (registrations.Length == 0)
                {
                    watches.Remove(watch);
                    if (LinuxNativeMethods.inotify_rm_watch(inotifyFD, watch) < 0) { throw new InvalidOperationException("Failed to remove inotify watch."); }
                }
                else
                {
                    watches[watch] = registrations;
                }
            }
        }

        protected override void IPC_Signal(FileStream stream, string path, string name)
        {
            // A null times pointer makes utime set the file's times to now; path is the normal
            // .lock file, which is the path events watch.
            Native.Retry(() => LinuxNativeMethods.utime(path, IntPtr.Zero));
        }

        /// <summary>
        /// The buffer holds one event header plus a 255-byte name and its terminator. One read may
        /// return several events, so the inner loop steps by header size plus each event's name
        /// length. A failed read ends the thread.
        /// </summary>
        unsafe void NotifyThread()
        {
            int fd = inotifyFD;
            int eventSize = Marshal.SizeOf(typeof(LinuxNativeMethods.inotify_event));
            int bufferSize = eventSize + 255 + 1;
            byte* buffer = stackalloc byte[bufferSize];

            while (true)
            {
                int length = (int)(long)LinuxNativeMethods.read(fd, (IntPtr)buffer, (UIntPtr)(ulong)bufferSize);
                if (length < 0) { return; }

                int offset = 0;
                while (offset <= length - eventSize)
                {
                    LinuxNativeMethods.inotify_event ev = (LinuxNativeMethods.inotify_event)Marshal.PtrToStructure((IntPtr)(&buffer[offset]), typeof(LinuxNativeMethods.inotify_event));
                    offset += eventSize + checked((int)ev.len);

                    if (((int)ev.mask & 4) != 0)
                    {
                        // Callbacks run under Lock, so they never overlap ThreadJob rounds or
                        // another IPCWrite in this process.
                        lock (Lock)
                        {
                            Registration[] registrations;
                            if (watches.TryGetValue(ev.wd, out registrations))
                            {
                                foreach (Registration registration in registrations)
                                {
                                    IPCEvent(registration);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override NativeMethods CreateNative()
        {
            return new LinuxNativeMethods();
        }

        /// <summary>
        /// Registration key object; WatchDescriptor is null when no watch is attached.
        /// </summary>
        sealed class Registration
        {
            internal int? WatchDescriptor;
        }
    }
}
