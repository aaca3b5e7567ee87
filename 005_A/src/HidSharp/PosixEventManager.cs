/*
 * Coordinates named events and mutexes between processes on POSIX systems through small
 * shared-memory records guarded by a lock file. UpdateSharedMemory is the single read-modify-write
 * path. It takes an exclusive byte lock on a per-name file, maps the named segment and hands a
 * copy of its bytes to a callback. It then writes the result back and, if asked, calls the
 * platform Notify hook. A background thread started by Start runs every registered callback about
 * once a second, and subclasses raise single callbacks from their own receivers through
 * RaiseCallback. SyncRoot guards the callback table and is held around RaiseCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HidSharp
{
    abstract partial class PosixEventManager : EventManager
    {
        /// <summary>
        /// Maps each handle from CreateHandle to its callback; it is created in Start, so callbacks
        /// can only be added after Start.
        /// </summary>
        Dictionary<object, Action> _callbacks;
        ManualResetEvent _threadStarted;
        Thread _thread;
        PosixNativeMethods _native;
        object _syncRoot;

        public PosixEventManager()
        {
            SyncRoot = new object();
            Native = CreateNativeMethods();
        }

        protected abstract PosixNativeMethods CreateNativeMethods();
        protected abstract object CreateHandle();
        /// <summary>
        /// Register and Unregister are only called from AddCallback and RemoveCallback while
        /// SyncRoot is held; path and name may be null.
        /// </summary>
        protected abstract void Register(object handle, string path, string name);
        protected abstract void Unregister(object handle);
        /// <summary>
        /// Called by UpdateSharedMemory while the lock file is still locked, with the lock file
        /// path and shared memory name for that prefix and name.
        /// </summary>
        protected abstract void Notify(FileStream stream, string path, string name);

        internal override void Start()
        {
            _callbacks = new Dictionary<object, Action>();
            _threadStarted = new ManualResetEvent(false);
            _thread = new Thread(RunThread)
            {
                IsBackground = true,
                Name = @"HidSharp Event Manager",
            };

            _thread.Start();
            // Blocks until RunThread has begun, so the thread is running before Start returns.
            _threadStarted.WaitOne();
        }

        public override SystemEvent CreateSystemEvent(string name)
        {
            return new PosixSystemEvent(this, name);
        }

        public override SystemMutex CreateSystemMutex(string name)
        {
            return new PosixSystemMutex(this, name);
        }

        internal void UpdateSharedMemory(string prefix, string name, int size, Func<byte[], bool> callback)
        {
            string[] directories = GetDirectories(prefix);
            string directory = null;
            for (int i = 0; i < directories.Length; i++)
            {
                directory = directories[i];

                // Each folder from the outermost inward is created in turn; failures are ignored
                // here, and a real problem surfaces when File.Open below fails.
                try { Directory.CreateDirectory(directory); } catch { }

                // Permission changes are best effort and are also ignored on failure.
                try { Native.Retry(() => Native.chmod(directory, 0x1ff)); } catch { }
            }

            string path = GetLockFilePath(prefix, name);
            // OpenOrCreate with ReadWrite sharing lets every process open the same lock file at
            // once; exclusion comes from the byte lock below, not from the open.
            FileStream stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                int fileHandle = (int)stream.SafeFileHandle.DangerousGetHandle();
                try { Native.Retry(() => Native.fchmod(fileHandle, 0x1b6)); } catch { }

                // Retries with 1 ms sleeps until the first byte is locked, because FileStream.Lock
                // throws IOException while another holder has it. The lock lasts until the stream
                // is disposed in the outer finally, so the whole read-modify-write and Notify run
                // under it.
                while (true)
                {
                    try { stream.Lock(0, 1); break; }
                    catch (IOException) { Thread.Sleep(1); }
                }

                string sharedMemoryName = GetSharedMemoryName(prefix, name);

                int sharedMemoryHandle;
                // A missing native library is turned into the same -1 as a failed shm_open, so
                // both end in the exception below.
                try { sharedMemoryHandle = Native.Retry(() => Native.shm_open(sharedMemoryName, Native.O_CREAT | Native.O_RDWR, 0x1b6)); }
                catch (DllNotFoundException) { sharedMemoryHandle = -1; }
                if (sharedMemoryHandle < 0) { throw new InvalidOperationException(string.Format(@"Failed to create or open a named mutex for initializing a HID device at ""{0}"". The last error code was {1}.", sharedMemoryName, Native.GetErrno())); }

                Native.Retry(() => Native.fchmod(sharedMemoryHandle, 0x1b6));

                try
                {
                    // Sizes the segment to the record length; growing it with ftruncate
                    // zero-fills, so a brand-new record reads as all zeros.
                    Native.Retry(() => Native.ftruncate(sharedMemoryHandle, size));

                    IntPtr address = Native.mmap(IntPtr.Zero, (UIntPtr)(ulong)size, Native.PROT_READ | Native.PROT_WRITE, Native.MAP_SHARED, sharedMemoryHandle, 0);
                    if (address == PosixNativeMethods.MAP_FAILED) { throw new InvalidOperationException(@"Failed to open the section for initializing a HID device. The error code was " + Native.GetErrno().ToString()); }
                    try
                    {
                        // The callback works on a managed copy, and the copy is always written
                        // back, so a callback that declines a change must leave the bytes as read.
                        byte[] buffer = new byte[size];
                        Marshal.Copy(address, buffer, 0, size);

                        bool notify = callback(buffer);

                        Marshal.Copy(buffer, 0, address, size);

                        // Notify runs only when the callback asks for it and while the file lock
                        // is still held, so listeners that re-read see the finished write.
                        if (notify)
                            Notify(stream, path, sharedMemoryName);
                    }
                    finally { Native.munmap(address, (UIntPtr)(ulong)size); }
                }
                finally { Native.Retry(() => Native.close(sharedMemoryHandle)); }
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Runs the callback for a handle and ignores unknown handles; it takes no lock itself, and
        /// the receiver threads call it while holding SyncRoot.
        /// </summary>
        protected void RaiseCallback(object handle)
        {
            Action callback;

            if (_callbacks.TryGetValue(handle, out callback))
                callback();
        }

        private void AddCallback(Action callback, out object handle, string path, string name)
        {
            // The handle is created outside the lock; the table entry and the registration are
            // added together under SyncRoot, and the pulse wakes RunThread if it waits on an empty
            // table.
            handle = CreateHandle();

            lock (SyncRoot)
            {
                _callbacks.Add(handle, callback);
                Register(handle, path, name);

                Monitor.Pulse(SyncRoot);
            }
        }

        private void RemoveCallback(ref object handle)
        {
            lock (SyncRoot)
            {
                // A null handle means the callback was already removed, so repeated calls do
                // nothing; clearing the handle at the end makes that hold.
                if (handle == null)
                    return;

                Unregister(handle);

                _callbacks.Remove(handle);

                Monitor.Pulse(SyncRoot);

                handle = null;
            }
        }

        private void RunThread()
        {
            _threadStarted.Set();

            Action callback;

            lock (SyncRoot)
            {
                while (true)
                {
                    // With no callbacks the thread parks until a pulse. Otherwise it releases
                    // SyncRoot for the one-second sleep, so registrations and receivers can take
                    // the lock in between.
                    if (_callbacks.Count == 0)
                        Monitor.Wait(SyncRoot);
                    else
                    {
                        Monitor.Exit(SyncRoot);
                        try { Thread.Sleep(1000); } finally { Monitor.Enter(SyncRoot); }
                    }

                    // Callbacks run on a snapshot while SyncRoot is held, so the loop never
                    // enumerates the live dictionary.
                    Action[] callbacks = _callbacks.Values.ToArray();
                    for (int i = 0; i < callbacks.Length; i++)
                    {
                        callback = callbacks[i];
                        callback();
                    }
                }
            }
        }

        private static string GetPrefixDirectory(string prefix)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), @"HidSharp"), @"Initialization"), prefix);
        }

        /// <summary>
        /// Returns the three nested folders from the outermost inward, the order UpdateSharedMemory
        /// needs to create them one by one.
        /// </summary>
        private static string[] GetDirectories(string prefix)
        {
            string[] directories = new string[3];
            directories[0] = Path.Combine(Path.GetTempPath(), @"HidSharp");
            directories[1] = Path.Combine(Path.Combine(Path.GetTempPath(), @"HidSharp"), @"Initialization");
            directories[2] = Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), @"HidSharp"), @"Initialization"), prefix);
            return directories;
        }

        private static string GetLockFilePath(string prefix, string name)
        {
            // A SHA-256 digest is 32 bytes, which Base64 writes as 44 characters ending in one
            // '='. Swapping '/' and '+' and dropping the '=' leaves 43 characters usable in a file
            // name.
            var hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name))).Replace('/', '_').Replace('+', '-').Replace("=", "");

            string directory = GetPrefixDirectory(prefix);
            string path = Path.Combine(directory, hash + @".HidSharp.lock");
            return path;
        }

        private static string GetSharedMemoryName(string prefix, string name)
        {
            // Keeps only the first 32 of the 44 Base64 characters, so the name is "Local\", the
            // prefix, a hyphen and 32 characters with '/' and '+' swapped.
            var sharedMemoryName = string.Format(@"Local\{0}-{1}",
                                      prefix,
                                      Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name))).Substring(0, 32).Replace('/', '_').Replace('+', '-'));

            return sharedMemoryName;
        }

        private int GetTime()
        {
            // Zero marks "never seen" or "not locked" in the shared records, so a tick count of 0
            // is reported as 1.
            int time = Native.GetTickCount();
            if (time == 0) time = 1;
            return time;
        }

        /// <summary>
        /// Set once, from CreateNativeMethods in the constructor.
        /// </summary>
        protected PosixNativeMethods Native { get { return _native; } private set { _native = value; } }
        protected object SyncRoot { get { return _syncRoot; } private set { _syncRoot = value; } }
    }
}
