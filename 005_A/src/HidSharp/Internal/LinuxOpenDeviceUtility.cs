/*
 * Runs a worker as soon as its lock file changes, rather than waiting for the base class's 50 ms
 * poll. A worker gives a lock-file path, that path gets an inotify watch, and one background
 * thread reads inotify events and runs the matching worker. NotifyChange touches the lock file's
 * times, which is how a change is passed to the watches set up here. The inotify descriptor and
 * the reader thread are created on the first watched path. _Watches maps watch descriptors to
 * handles and is updated and read under the base Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Internal
{
    sealed class LinuxOpenDeviceUtility : OpenDeviceUtility
    {
        /// <summary>
        /// _Watches is created before base.Initialize starts the base polling thread, so the map
        /// exists before any worker can be added.
        /// </summary>
        internal override void Initialize()
        {
            _Watches = new Dictionary<int, WatchHandle>();
            base.Initialize();
        }

        protected override object CreateHandle()
        {
            return new WatchHandle();
        }

        /// <summary>
        /// AddWorker calls this with Lock held. A null lockPath, which SharedMutex passes, leaves
        /// the handle without a watch, so its worker runs only from the base poll.
        /// </summary>
        protected override void StartWatching(object handle, string lockPath, string memoryName)
        {
            var watchHandle = (WatchHandle)handle;
            if (lockPath != null)
            {
                // The thread's existence also means the inotify descriptor already exists; that
                // one descriptor is shared by every watch.
                bool started = _WatchThread != null;
                if (!started && _NotifyHandle < 0)
                {
                    _NotifyHandle = LinuxLibrary.InotifyInit();
                    if (_NotifyHandle < 0)
                    {
                        throw new InvalidOperationException("Failed to initialize file change notification.");
                    }
                }

                // Mask 4 is the same bit WatchLockFiles tests before running a worker.
                int watch = LinuxLibrary.InotifyAddWatch(_NotifyHandle, lockPath, 4);
                if (watch < 0)
                {
                    throw new InvalidOperationException("Failed to watch lock file, error code " + OSLibrary.GetErrorCode().ToString());
                }

                _Watches.Add(watch, watchHandle);
                watchHandle.WatchDescriptor = watch;

                if (!started)
                {
                    var thread = new Thread(WatchLockFiles);
                    thread.IsBackground = true;
                    thread.Name = "HidSharp OpenDevice Watcher";
                    _WatchThread = thread;
                    _WatchThread.Start();
                }
            }
        }

        /// <summary>
        /// RemoveWorker calls this with Lock held. Handles that never got a watch have no
        /// descriptor and are passed over.
        /// </summary>
        protected override void StopWatching(object handle)
        {
            var watchHandle = (WatchHandle)handle;
            if (watchHandle.WatchDescriptor.HasValue)
            {
                int watch = watchHandle.WatchDescriptor.Value;
                if (LinuxLibrary.InotifyRemoveWatch(_NotifyHandle, watch) < 0)
                {
                    throw new InvalidOperationException("Failed to stop watching lock file.");
                }

                watchHandle.WatchDescriptor = null;
                _Watches.Remove(watch);
            }
        }

        /// <summary>
        /// utime with a null times pointer sets the lock file's access and modification times to
        /// now; touching the file is how a change reaches the watches added in StartWatching.
        /// </summary>
        protected override void NotifyChange(FileStream stream, string lockPath, string memoryName)
        {
            OSLibrary.Retry(() => LinuxLibrary.Utime(lockPath, IntPtr.Zero));
        }

        /// <summary>
        /// Runs on a background thread and returns only when read returns 0 or an error.
        /// </summary>
        unsafe void WatchLockFiles()
        {
            int notifyHandle = _NotifyHandle;
            int eventSize = Marshal.SizeOf(typeof(LinuxLibrary.InotifyEvent));
            // Room for one event header plus 4096 name bytes and 16 spare bytes. Each event takes
            // eventSize plus its Length of trailing name bytes. For example, with a 16-byte header
            // and a Length of 16, the next event starts 32 bytes on.
            int bufferSize = eventSize + 4096 + 16;
            byte* readBuffer = stackalloc byte[bufferSize];

            while (true)
            {
                int bytesRead = (int)(long)LinuxLibrary.Read(notifyHandle, (IntPtr)readBuffer, (UIntPtr)(ulong)bufferSize);
                if (bytesRead <= 0) { return; }

                int readBufferPos = 0;
                // Only whole headers are parsed; a trailing partial header ends the inner loop.
                while (readBufferPos <= bytesRead - eventSize)
                {
                    var info = (LinuxLibrary.InotifyEvent)Marshal.PtrToStructure(
                        (IntPtr)(&readBuffer[readBufferPos]), typeof(LinuxLibrary.InotifyEvent));
                    readBufferPos += eventSize + checked((int)info.Length);

                    // Events without bit 4 are skipped. A matching event runs its worker under
                    // Lock, as the poll thread does, and a descriptor already removed by
                    // StopWatching finds no entry and is ignored.
                    if (((int)info.Mask & 4) != 0)
                    {
                        lock (Lock)
                        {
                            WatchHandle watchHandle;
                            if (_Watches.TryGetValue(info.WatchDescriptor, out watchHandle))
                            {
                                RunWorker(watchHandle);
                            }
                        }
                    }
                }
            }
        }

        protected override UnixLibrary CreateOSLibrary()
        {
            return new LinuxLibrary();
        }

        /// <summary>
        /// Key for the base _Workers map. WatchDescriptor is null until a watch is added and again
        /// after StopWatching.
        /// </summary>
        sealed class WatchHandle
        {
            internal int? WatchDescriptor;
        }

        int _NotifyHandle = -1;
        Dictionary<int, WatchHandle> _Watches;
        Thread _WatchThread;
    }
}
