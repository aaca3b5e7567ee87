/*
 * Provides cross-process events and mutexes on Unix, built on small POSIX shared-memory records
 * guarded by a file lock. Every read or change goes through AccessSharedMemory. It serializes
 * threads on SyncRoot and processes on a byte-range lock of a per-name lock file, then maps the
 * record, lets a delegate edit a copy, and writes the copy back. Open objects stamp their record
 * with tick-count times, and ThreadMain polls them about every 500 ms to refresh those stamps;
 * records not refreshed for 5 seconds count as abandoned. Subclasses supply the native methods and
 * an OS watch that calls InvokeCallback when another process posts a change, so waiters react
 * before the next poll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HidSharp.Platform.SystemEvents
{
    abstract class UnixEventManager : EventManager
    {
        Dictionary<object, Action> _callbacks;
        ManualResetEvent _threadStarted;
        Thread _thread;

        protected abstract PosixNativeMethods CreateNativeMethods();
        protected abstract object CreateWatch();
        protected abstract void StartWatching(object watch, string path, string name);
        protected abstract void StopWatching(object watch);
        protected abstract void Notify(FileStream lockFile, string path, string name);

        /// <summary>
        /// CreateNativeMethods runs from this constructor, before derived constructors, so
        /// overrides must not depend on derived fields.
        /// </summary>
        public UnixEventManager()
        {
            SyncRoot = new object();
            Native = CreateNativeMethods();
        }

        /// <summary>
        /// Creates the callback table and starts the polling thread, returning only once that
        /// thread is running. Derived Start methods create their own maps first and then call this.
        /// </summary>
        internal override void Start()
        {
            _callbacks = new Dictionary<object, Action>();
            _threadStarted = new ManualResetEvent(false);
            _thread = new Thread(ThreadMain);
            _thread.IsBackground = true;
            _thread.Name = StringTable.Get(7939);
            _thread.Start();
            _threadStarted.WaitOne();
        }

        public override SystemEvent CreateEvent(string name)
        {
            return new UnixSystemEvent(this, name);
        }

        public override SystemMutex CreateMutex(string name)
        {
            return new UnixSystemMutex(this, name);
        }

        /// <summary>
        /// Runs update on a managed copy of the size-byte record named by kind and name, writes the
        /// copy back, and calls Notify when update returns true. Directory and permission errors
        /// are ignored, while a failed shm_open or mmap throws InvalidOperationException.
        /// </summary>
        internal void AccessSharedMemory(string kind, string name, int size, Func<byte[], bool> update)
        {
            // Creates each level of the directory chain in turn, parent first.
            foreach (var directory in GetDirectories(kind))
            {
                try { Directory.CreateDirectory(directory); } catch { }
                try { Native.Retry(() => Native.Chmod(directory, 0x1FF)); } catch { }
            }

            string lockPath = GetLockPath(kind, name);
            // SyncRoot serializes this process's threads, including the poller, and is taken
            // before the file lock, which serializes processes.
            lock (SyncRoot)
            using (var lockFile = File.Open(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                int lockHandle = (int)lockFile.SafeFileHandle.DangerousGetHandle();
                try { Native.Retry(() => Native.Fchmod(lockHandle, 0x1B6)); } catch { }

                // Spins with no timeout until byte 0 can be locked, sleeping 10 ms between tries.
                // No explicit Unlock follows; the range stays held until the using block closes
                // lockFile.
                while (true)
                {
                    try
                    {
                        lockFile.Lock(0, 1);
                        break;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(10);
                    }
                }

                string sharedMemoryName = GetSharedMemoryName(kind, name);
                int handle;
                try
                {
                    // A missing native library is turned into the same failure as a negative
                    // handle.
                    handle = Native.Retry(() => Native.ShmOpen(sharedMemoryName, Native.OpenReadWrite | Native.OpenCreate, 0x1B6));
                }
                catch (DllNotFoundException)
                {
                    handle = -1;
                }

                if (handle < 0)
                {
                    throw new InvalidOperationException(string.Format(StringTable.Get(7998), sharedMemoryName, Native.GetLastError()));
                }

                Native.Retry(() => Native.Fchmod(handle, 0x1B6));
                try
                {
                    // Sizes the object to exactly size bytes. A newly created object is
                    // zero-filled, which the state readers treat as an empty record.
                    Native.Retry(() => Native.Ftruncate(handle, size));

                    IntPtr memory = Native.MemoryMap(IntPtr.Zero, (UIntPtr)(ulong)size, Native.ProtRead | Native.ProtWrite, Native.MapShared, handle, 0);
                    if (memory == PosixNativeMethods.MapFailed)
                    {
                        throw new InvalidOperationException(StringTable.Get(8073) + Native.GetLastError().ToString());
                    }

                    try
                    {
                        var buffer = new byte[size];
                        Marshal.Copy(memory, buffer, 0, size);
                        bool changed = update(buffer);
                        // The copy is written back even when update returns false, leaving the
                        // record exactly as update left the buffer.
                        Marshal.Copy(buffer, 0, memory, size);
                        if (changed)
                        {
                            // Notify runs while both locks are held, so a woken process's read
                            // waits until this write is complete.
                            Notify(lockFile, lockPath, sharedMemoryName);
                        }
                    }
                    finally
                    {
                        Native.MemoryUnmap(memory, (UIntPtr)(ulong)size);
                    }
                }
                finally
                {
                    Native.Retry(() => Native.Close(handle));
                }
            }
        }

        /// <summary>
        /// Called by the derived watcher threads while they hold SyncRoot; a watch whose callback
        /// was already removed is ignored.
        /// </summary>
        protected void InvokeCallback(object watch)
        {
            Action callback;
            if (_callbacks.TryGetValue(watch, out callback))
            {
                callback();
            }
        }

        /// <summary>
        /// Registers the callback and the OS watch together under SyncRoot, then pulses so
        /// ThreadMain wakes from an empty-table wait and polls at once.
        /// </summary>
        void AddCallback(Action callback, out object watch, string path, string name)
        {
            watch = CreateWatch();
            lock (SyncRoot)
            {
                _callbacks.Add(watch, callback);
                StartWatching(watch, path, name);
                Monitor.Pulse(SyncRoot);
            }
        }

        /// <summary>
        /// A null watch returns early, so repeated disposal does nothing. The ref parameter lets
        /// this clear the caller's field.
        /// </summary>
        void RemoveCallback(ref object watch)
        {
            lock (SyncRoot)
            {
                if (watch == null) { return; }

                StopWatching(watch);
                _callbacks.Remove(watch);
                Monitor.Pulse(SyncRoot);
                watch = null;
            }
        }

        /// <summary>
        /// Holds SyncRoot except while waiting or sleeping. With no callbacks it waits for a pulse
        /// from AddCallback or RemoveCallback; otherwise it releases the lock for 500 ms. Either
        /// way it then runs every callback once.
        /// </summary>
        void ThreadMain()
        {
            _threadStarted.Set();

            lock (SyncRoot)
            {
                while (true)
                {
                    if (_callbacks.Count == 0)
                    {
                        Monitor.Wait(SyncRoot);
                    }
                    else
                    {
                        Monitor.Exit(SyncRoot);
                        try
                        {
                            Thread.Sleep(500);
                        }
                        finally
                        {
                            Monitor.Enter(SyncRoot);
                        }
                    }

                    // Each registered object polls its shared record here, which refreshes its
                    // heartbeat and re-reads its state.
                    foreach (var callback in _callbacks.Values.ToArray())
                    {
                        callback();
                    }
                }
            }
        }

        static string GetDirectory(string kind)
        {
            // Same path as the last entry of GetDirectories: the temp folder, two fixed
            // subfolders, then kind.
            return Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), StringTable.Get(8118)), StringTable.Get(8135)), kind);
        }

        static string[] GetDirectories(string kind)
        {
            var directories = new string[3];
            directories[0] = Path.Combine(Path.GetTempPath(), StringTable.Get(8118));
            directories[1] = Path.Combine(Path.Combine(Path.GetTempPath(), StringTable.Get(8118)), StringTable.Get(8135));
            directories[2] = Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), StringTable.Get(8118)), StringTable.Get(8135)), kind);
            return directories;
        }

        static string GetLockPath(string kind, string name)
        {
            // Full SHA-256 of the UTF-8 name in Base64, with + and / swapped for - and _ so the
            // result works inside a file name.
            string hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name)))
                .Replace('+', '-').Replace('/', '_').Replace(StringTable.Get(8160), "");
            string directory = GetDirectory(kind);
            return Path.Combine(directory, hash + StringTable.Get(8163));
        }

        static string GetSharedMemoryName(string kind, string name)
        {
            // Keeps only the first 8 Base64 characters of the hash, cut before the character swap,
            // so the segment name has the same short length for any name.
            string hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name)))
                .Substring(0, 8).Replace('+', '-').Replace('/', '_');
            return string.Format(StringTable.Get(8172), kind, hash);
        }

        int GetTime()
        {
            int time = Native.GetTickCount();
            // The state readers treat a Time of 0 as never stamped, so a tick count of exactly 0
            // is reported as 1.
            if (time == 0) { time = 1; }
            return time;
        }

        protected PosixNativeMethods Native
        {
            get;
            private set;
        }

        protected object SyncRoot
        {
            get;
            private set;
        }

        /// <summary>
        /// Event whose 16-byte record holds Time, ReferenceCount, SetCount and ResetCount at
        /// offsets 0, 4, 8 and 12. It is signalled whenever SetCount differs from ResetCount, and
        /// _waitHandle is made to match after every access.
        /// </summary>
        sealed class UnixSystemEvent : SystemEvent
        {
            bool _createdNew;
            ManualResetEvent _waitHandle;
            UnixEventManager _manager;
            object _watch;

            public UnixSystemEvent(UnixEventManager manager, string name)
                : base(name)
            {
                if (manager == null) { throw new ArgumentNullException(); }

                _manager = manager;
                _waitHandle = new ManualResetEvent(false);
                // Joins the shared record before registering the watch, so CreatedNew and the wait
                // handle are set before any callback can run.
                Update(Open, false);
                // Both the lock path and the shared-memory name are passed: the Linux manager
                // watches the path and the macOS manager the name.
                manager.AddCallback(Poll, out _watch,
                                    GetLockPath(StringTable.Get(8195), Name),
                                    GetSharedMemoryName(StringTable.Get(8195), Name));
            }

            public override void Dispose()
            {
                if (_waitHandle != null)
                {
                    // The callback is removed first, so the poller cannot touch the handle after
                    // it is closed.
                    _manager.RemoveCallback(ref _watch);
                    Update(Close, false);
                    _waitHandle.Close();
                    _waitHandle = null;
                }
            }

            void Poll()
            {
                // Runs on each poll and on each change notification. Even when the heartbeat
                // writes nothing, ApplyChange refreshes the wait handle from the record.
                Update(Heartbeat, false);
            }

            public override void Reset()
            {
                Update(ResetState, true);
            }

            public override void Set()
            {
                Update(SetState, true);
            }

            void Access(Func<byte[], bool> update)
            {
                _manager.AccessSharedMemory(StringTable.Get(8195), Name, 16, update);
            }

            void Update(Func<EventState, EventState?> change, bool notify = false)
            {
                Access(buffer => ApplyChange(buffer, change, notify));
            }

            bool ApplyChange(byte[] buffer, Func<EventState, EventState?> change, bool notify)
            {
                int time = _manager.GetTime();

                var state = default(EventState);
                state.Time = BitConverter.ToInt32(buffer, 0);
                state.ReferenceCount = BitConverter.ToInt32(buffer, 4);
                state.SetCount = BitConverter.ToInt32(buffer, 8);
                state.ResetCount = BitConverter.ToInt32(buffer, 12);
                // A record with no live references is treated as empty.
                if (state.ReferenceCount <= 0) { state = default(EventState); }

                // A stamp 5000 ms or more away from now in either direction also empties the
                // record. For example, Time 1000 read at tick 7000 gives age 6000, so the counts
                // restart from zero.
                int age = time - state.Time;
                if (state.Time != 0)
                {
                    if (age >= 5000 || age <= -5000) { state = default(EventState); }
                }

                var newState = change(state);
                // When change declines, the buffer stays as read, so a staleness reset above is
                // not written, and false suppresses Notify.
                if (!newState.HasValue)
                {
                    SetSignaled(state.SetCount != state.ResetCount);
                    return false;
                }

                var result = newState.Value;
                Array.Copy(BitConverter.GetBytes(result.Time), 0, buffer, 0, 4);
                Array.Copy(BitConverter.GetBytes(result.ReferenceCount), 0, buffer, 4, 4);
                Array.Copy(BitConverter.GetBytes(result.SetCount), 0, buffer, 8, 4);
                Array.Copy(BitConverter.GetBytes(result.ResetCount), 0, buffer, 12, 4);
                SetSignaled(result.SetCount != result.ResetCount);
                // Only Set and Reset pass true for notify; Open, Close and Heartbeat write without
                // notifying.
                return notify;
            }

            void SetSignaled(bool signaled)
            {
                if (signaled)
                {
                    _waitHandle.Set();
                    return;
                }

                _waitHandle.Reset();
            }

            public override bool CreatedNew
            {
                get { return _createdNew; }
            }

            public override WaitHandle WaitHandle
            {
                get { return _waitHandle; }
            }

            EventState? Open(EventState state)
            {
                // Seeing no references after the staleness checks means this instance is the first
                // opener.
                if (state.ReferenceCount == 0) { _createdNew = true; }

                var newState = state;
                newState.ReferenceCount = newState.ReferenceCount + 1;
                newState.Time = _manager.GetTime();
                return newState;
            }

            /// <summary>
            /// Decrements without restamping Time; once the count reaches 0, the next reader treats
            /// the record as empty.
            /// </summary>
            static EventState? Close(EventState state)
            {
                var newState = state;
                newState.ReferenceCount = newState.ReferenceCount - 1;
                return newState;
            }

            EventState? Heartbeat(EventState state)
            {
                int time = _manager.GetTime();
                // Writes at most once per 1000 ms. The unsigned compare also treats a clock that
                // went backward as old: Time 5000 at tick 4900 gives 2^32 − 100, so the stamp is
                // rewritten.
                if ((uint)(time - state.Time) < (uint)1000) { return null; }

                var newState = state;
                newState.Time = time;
                return newState;
            }

            EventState? ResetState(EventState state)
            {
                // Reset copies SetCount into ResetCount: counts 4 and 3 become 4 and 4, which is
                // unsignalled.
                if (state.ResetCount == state.SetCount) { return null; }

                var newState = state;
                newState.ResetCount = newState.SetCount;
                newState.Time = _manager.GetTime();
                return newState;
            }

            EventState? SetState(EventState state)
            {
                // Set acts only when unsignalled: counts 3 and 3 become SetCount 4, which is
                // signalled. A second Set sees 4 and 3 and changes nothing.
                if (state.ResetCount != state.SetCount) { return null; }

                var newState = state;
                newState.SetCount = newState.SetCount + 1;
                newState.Time = _manager.GetTime();
                return newState;
            }

            struct EventState
            {
                public int Time;
                public int ReferenceCount;
                public int SetCount;
                public int ResetCount;
            }
        }

        /// <summary>
        /// Mutex whose 28-byte record holds Time, ReferenceCount, OwnerTime and the owner's 16-byte
        /// Guid at offsets 0, 4, 8 and 12. Ownership belongs to an instance through _id, not to a
        /// thread, and the holder keeps it through the poller refreshing OwnerTime.
        /// </summary>
        sealed class UnixSystemMutex : SystemMutex
        {
            bool _createdNew;
            Guid _id;
            UnixEventManager _manager;
            object _watch;

            public UnixSystemMutex(UnixEventManager manager, string name)
                : base(name)
            {
                if (manager == null) { throw new ArgumentNullException(); }

                _id = Guid.NewGuid();
                _manager = manager;
                Update(Open);
                // A null path and name register no OS watch, so this mutex is only polled, which
                // keeps Time and OwnerTime fresh.
                _manager.AddCallback(Poll, out _watch, null, null);
            }

            public override void Dispose()
            {
                // RemoveCallback sets _watch to null, so a second Dispose returns here.
                if (_watch == null) { return; }
                _manager.RemoveCallback(ref _watch);
                Update(Close);
            }

            void Poll()
            {
                Update(Heartbeat);
            }

            /// <summary>
            /// Tries to claim the owner field every 10 ms until timeout milliseconds of tick time
            /// have passed, always making at least one attempt. Under the unsigned compare a
            /// timeout of -1 becomes about 49.7 days of retries. Asking again while already owning
            /// throws instead of recursing.
            /// </summary>
            protected override bool TryLock(int timeout)
            {
                int start = _manager.GetTime();
                int now;

                do
                {
                    bool acquired = false;
                    Update(state =>
                    {
                        if (state.Owner != Guid.Empty)
                        {
                            if (state.Owner == _id) { throw new InvalidOperationException(StringTable.Get(13287)); }
                            return null;
                        }

                        var newState = state;
                        newState.Owner = _id;
                        acquired = true;
                        return newState;
                    });
                    // The lambda sets acquired, since Update reports nothing back.
                    if (acquired) { return true; }

                    Thread.Sleep(10);
                    now = _manager.GetTime();
                }
                while ((uint)(now - start) <= (uint)timeout);

                return false;
            }

            protected override void Unlock()
            {
                Update(Release);
            }

            void Access(Func<byte[], bool> update)
            {
                _manager.AccessSharedMemory(StringTable.Get(8208), Name, 28, update);
            }

            void Update(Func<MutexState, MutexState?> change)
            {
                Access(buffer => ApplyChange(buffer, change));
            }

            bool ApplyChange(byte[] buffer, Func<MutexState, MutexState?> change)
            {
                int time = _manager.GetTime();

                var state = default(MutexState);
                state.Time = BitConverter.ToInt32(buffer, 0);
                state.ReferenceCount = BitConverter.ToInt32(buffer, 4);
                state.OwnerTime = BitConverter.ToInt32(buffer, 8);
                var ownerBytes = new byte[16];
                Array.Copy(buffer, 12, ownerBytes, 0, ownerBytes.Length);
                state.Owner = new Guid(ownerBytes);
                if (state.ReferenceCount <= 0) { state = default(MutexState); }

                int age = time - state.Time;
                if (state.Time != 0)
                {
                    if (age >= 5000 || age <= -5000) { state = default(MutexState); }
                }

                // Ownership expires on its own stamp: an owner whose OwnerTime is 5000 ms or more
                // behind now, or any amount ahead, is cleared. A holder that stops polling
                // therefore loses the lock within about 5 seconds.
                int ownerAge = time - state.OwnerTime;
                if (state.Owner != Guid.Empty || state.OwnerTime != 0)
                {
                    if (ownerAge >= 5000 || ownerAge < 0)
                    {
                        state.Owner = Guid.Empty;
                        state.OwnerTime = 0;
                    }
                }

                var newState = change(state);
                // When change declines, nothing is modified, so the copy-back leaves the record as
                // it was.
                if (!newState.HasValue) { return false; }

                var result = newState.Value;
                // Every accepted change restamps Time, and also OwnerTime while this instance owns
                // the lock.
                result.Time = time;
                if (result.Owner == _id) { result.OwnerTime = time; }

                Array.Copy(BitConverter.GetBytes(result.Time), 0, buffer, 0, 4);
                Array.Copy(BitConverter.GetBytes(result.ReferenceCount), 0, buffer, 4, 4);
                Array.Copy(BitConverter.GetBytes(result.OwnerTime), 0, buffer, 8, 4);
                Array.Copy(result.Owner.ToByteArray(), 0, buffer, 12, 16);
                return true;
            }

            public override bool CreatedNew
            {
                get { return _createdNew; }
            }

            MutexState? Open(MutexState state)
            {
                if (state.ReferenceCount == 0) { _createdNew = true; }

                var newState = state;
                newState.ReferenceCount = newState.ReferenceCount + 1;
                return newState;
            }

            MutexState? Close(MutexState state)
            {
                var newState = state;
                // Closing while owning releases the lock in the same write.
                if (newState.Owner == _id) { newState.Owner = Guid.Empty; }
                newState.ReferenceCount = newState.ReferenceCount - 1;
                return newState;
            }

            MutexState? Heartbeat(MutexState state)
            {
                // Returning the state unchanged still causes a write that ApplyChange stamps with
                // the current time, which is what makes this a heartbeat.
                return state;
            }

            MutexState? Release(MutexState state)
            {
                // Fails if the owner was already cleared, for example after expiry, or if another
                // instance holds the lock.
                if (state.Owner == Guid.Empty) { throw new InvalidOperationException(StringTable.Get(8223)); }
                if (state.Owner != _id) { throw new InvalidOperationException(StringTable.Get(8266)); }

                var newState = state;
                newState.Owner = Guid.Empty;
                return newState;
            }

            struct MutexState
            {
                public int Time;
                public int ReferenceCount;
                public int OwnerTime;
                public Guid Owner;
            }
        }
    }
}
