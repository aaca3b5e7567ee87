/*
 * Provides named events and mutexes shared between processes. Each name maps to a small named
 * shared-memory record, which is read, changed and written back only while holding a byte lock on
 * a per-name lock file under the temp directory. Each SharedEvent and SharedMutex instance
 * attaches to its record, then registers a Refresh worker. A background thread runs all workers
 * every 50 ms while any exist, keeping timestamps fresh so that records, and mutex owners, left
 * unrefreshed for 5 seconds are treated as abandoned. Subclasses supply the OS library and may
 * watch lock files to run a worker sooner through RunWorker; Initialize must run before any event
 * or mutex is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HidSharp.Internal
{
    abstract class OpenDeviceUtility : SystemEvents
    {
        public OpenDeviceUtility()
        {
            _Lock = new object();
            _OSLibrary = CreateOSLibrary();
        }

        /// <summary>
        /// Blocks until the worker thread has started and set _TriggerEvent, so the thread is
        /// running when Initialize returns.
        /// </summary>
        internal override void Initialize()
        {
            _Workers = new Dictionary<object, Action>();
            _TriggerEvent = new ManualResetEvent(false);

            _Thread = new Thread(Start);
            _Thread.IsBackground = true;
            _Thread.Name = "HidSharp OpenDevice";
            _Thread.Start();

            bool success = _TriggerEvent.WaitOne();
            Contract.Assume(success);
        }

        public override SystemEvent CreateEvent(string name)
        {
            return new SharedEvent(this, name);
        }

        public override SystemMutex CreateMutex(string name)
        {
            return new SharedMutex(this, name);
        }

        /// <summary>
        /// Runs callback on a private copy of the size-byte record while the lock file's byte is
        /// locked, so each read-modify-write is atomic across processes using the same name. The
        /// buffer is always copied back, even when callback returns false; a true result also calls
        /// NotifyChange while the lock is still held. Failures to open or map throw
        /// InvalidOperationException.
        /// </summary>
        internal void AccessSharedMemory(string kind, string name, int size, Func<byte[], bool> callback)
        {
            // Directories are created and set to mode 511 (octal 777) so any user can share them;
            // errors are swallowed here and would surface at File.Open.
            foreach (string directoryName in GenerateDirectoryNames(kind))
            {
                try { Directory.CreateDirectory(directoryName); } catch { }
                try { OSLibrary.Retry(() => OSLibrary.ChangeMode(directoryName, 511)); } catch { }
            }

            string lockPath = GenerateLockPath(kind, name);
            var lockStream = File.Open(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                int lockHandle = (int)lockStream.SafeFileHandle.DangerousGetHandle();
                // Mode 438 (octal 666) lets other users open the same lock file.
                try { OSLibrary.Retry(() => OSLibrary.ChangeMode(lockHandle, 438)); } catch { }

                // Only byte 0 is locked. While another holder has it, Lock throws IOException, so
                // this retries every 25 ms with no timeout.
                while (true)
                {
                    try { lockStream.Lock(0, 1); break; }
                    catch (IOException) { Thread.Sleep(25); }
                }

                string memoryName = GenerateMemoryName(kind, name);
                int memoryHandle;
                try
                {
                    // A missing native library is reported the same way as a failed open.
                    memoryHandle = OSLibrary.Retry(() => OSLibrary.OpenSharedMemory(memoryName,
                        OSLibrary.OpenReadWrite | OSLibrary.OpenCreate, 438));
                }
                catch (DllNotFoundException)
                {
                    memoryHandle = -1;
                }

                if (memoryHandle < 0)
                {
                    throw new InvalidOperationException(string.Format(@"Failed to open/create shared memory ""{0}"" (error code {1}).", memoryName, OSLibrary.GetErrorCode()));
                }

                OSLibrary.Retry(() => OSLibrary.ChangeMode(memoryHandle, 438));
                try
                {
                    // Gives the object exactly size bytes; a newly created object reads as zeros,
                    // which Update treats as an empty record with Count 0.
                    OSLibrary.Retry(() => OSLibrary.Truncate(memoryHandle, size));

                    IntPtr memory = OSLibrary.MapMemory(IntPtr.Zero, (UIntPtr)(ulong)size,
                        OSLibrary.ProtectRead | OSLibrary.ProtectWrite, OSLibrary.MapShared, memoryHandle, 0);
                    if (memory == UnixLibrary.MapFailed)
                    {
                        throw new InvalidOperationException("Failed to map shared memory, error code " + OSLibrary.GetErrorCode().ToString());
                    }

                    try
                    {
                        var buffer = new byte[size];
                        Marshal.Copy(memory, buffer, 0, size);
                        bool changed = callback(buffer);
                        Marshal.Copy(buffer, 0, memory, size);
                        if (changed)
                        {
                            NotifyChange(lockStream, lockPath, memoryName);
                        }
                    }
                    finally { OSLibrary.UnmapMemory(memory, (UIntPtr)(ulong)size); }
                }
                finally
                {
                    OSLibrary.Retry(() => OSLibrary.Close(memoryHandle));
                }
            }
            finally
            {
                // Closing the stream ends the byte lock with the file; it comes last so the lock
                // covers the whole access.
                lockStream.Dispose();
            }
        }

        /// <summary>
        /// LinuxOpenDeviceUtility calls this with Lock held, the same as the poll thread, so
        /// workers never run at the same time. A handle already removed does nothing.
        /// </summary>
        protected void RunWorker(object handle)
        {
            Action action;
            if (_Workers.TryGetValue(handle, out action)) { action(); }
        }

        /// <summary>
        /// The Pulse wakes the poll thread if it is waiting on an empty worker set.
        /// </summary>
        private void AddWorker(Action action, out object handle, string path, string identity)
        {
            handle = CreateHandle();
            lock (Lock)
            {
                _Workers.Add(handle, action);
                StartWatching(handle, path, identity);
                Monitor.Pulse(Lock);
            }
        }

        /// <summary>
        /// The ref handle is set to null, so a second call returns at once; SharedMutex.Dispose
        /// relies on this.
        /// </summary>
        private void RemoveWorker(ref object handle)
        {
            lock (Lock)
            {
                if (handle == null) { return; }
                StopWatching(handle);

                bool removed = _Workers.Remove(handle);
                Contract.Assume(removed);

                Monitor.Pulse(Lock);
                handle = null;
            }
        }

        /// <summary>
        /// Holds Lock except while waiting or sleeping, so AddWorker, RemoveWorker and RunWorker
        /// only get in during those gaps. With no workers it waits for a Pulse. Otherwise it sleeps
        /// 50 ms with the lock released, then runs a snapshot of every action under the lock.
        /// </summary>
        void Start()
        {
            bool success = _TriggerEvent.Set();
            Contract.Assume(success);

            lock (Lock)
            {
                while (true)
                {
                    if (_Workers.Count == 0)
                    {
                        // After a Pulse the loop runs the current worker set, which may be empty,
                        // once before checking again.
                        Monitor.Wait(Lock);
                    }
                    else
                    {
                        // Exit and Enter give a fixed 50 ms sleep without holding the lock; the
                        // finally re-enters so the enclosing lock statement's release stays
                        // balanced.
                        Monitor.Exit(Lock);
                        try { Thread.Sleep(50); }
                        finally { Monitor.Enter(Lock); }
                    }

                    Action[] actions = _Workers.Values.ToArray();
                    for (int i = 0; i < actions.Length; i++)
                    {
                        var action = actions[i];
                        action();
                    }
                }
            }
        }

        private static string GetDirectoryPath(string kind)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), "HidSharp"), "SystemEvents"), kind);
        }

        private static string[] GenerateDirectoryNames(string kind)
        {
            var directoryNames = new string[3];
            directoryNames[0] = Path.Combine(Path.GetTempPath(), "HidSharp");
            directoryNames[1] = Path.Combine(Path.Combine(Path.GetTempPath(), "HidSharp"), "SystemEvents");
            directoryNames[2] = Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), "HidSharp"), "SystemEvents"), kind);
            return directoryNames;
        }

        /// <summary>
        /// Any name gives a fixed-length file name. SHA-256's 32 bytes encode to 43 Base64
        /// characters plus one '=', which is dropped, and '/' and '+' are replaced so no path
        /// separator appears. The result is "&lt;43 chars&gt;.lock" under
        /// temp/HidSharp/SystemEvents/kind.
        /// </summary>
        private static string GenerateLockPath(string kind, string name)
        {
            string hash = Convert.ToBase64String(
                new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name))
                ).Replace('/', '@').Replace('+', '#').Replace("=", "");

            string path = GetDirectoryPath(kind);
            string lockPath = Path.Combine(path, hash + ".lock");
            return lockPath;
        }

        /// <summary>
        /// Uses the first 22 Base64 characters (132 bits) of the same hash; for kind "mutex" the
        /// name is "HidSharp-mutex-" followed by those 22 characters. Every process that agrees on
        /// kind and name therefore meets at the same lock file and memory.
        /// </summary>
        private static string GenerateMemoryName(string kind, string name)
        {
            string memoryName = string.Format(@"HidSharp-{0}-{1}", kind,
                Convert.ToBase64String(
                    new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name))
                    ).Substring(0, 22).Replace('/', '@').Replace('+', '#')
                );

            return memoryName;
        }

        /// <summary>
        /// A Time of 0 means "no timestamp" in the records, because the staleness checks skip it,
        /// so a real tick of 0 is replaced by a fixed nonzero value.
        /// </summary>
        private int GetTickCount()
        {
            int magic = OSLibrary.GetTickCount();
            if (magic == 0) { magic = 12345678; }
            return magic;
        }

        protected UnixLibrary OSLibrary
        {
            get { return _OSLibrary; }
        }

        protected abstract UnixLibrary CreateOSLibrary();

        protected object Lock
        {
            get { return _Lock; }
        }

        /// <summary>
        /// The last three hooks run inside AddWorker and RemoveWorker with Lock held. CreateHandle
        /// runs outside the lock and must return a new key each time, since Dictionary.Add throws
        /// on a duplicate.
        /// </summary>
        protected abstract object CreateHandle();
        protected abstract void StartWatching(object handle, string lockPath, string memoryName);
        protected abstract void StopWatching(object handle);
        protected abstract void NotifyChange(FileStream stream, string lockPath, string memoryName);

        Dictionary<object, Action> _Workers;
        ManualResetEvent _TriggerEvent;

        Thread _Thread;

        UnixLibrary _OSLibrary;
        object _Lock;

        /// <summary>
        /// The 16-byte record holds Time, Count, SetCount and ResetCount as Int32s in BitConverter
        /// order. The event is signaled whenever SetCount differs from ResetCount. The local
        /// ManualResetEvent mirrors that after every Update, including each Refresh, so local
        /// waiters see other processes' Set and Reset within a poll, or sooner when a lock-file
        /// change runs the worker.
        /// </summary>
        sealed class SharedEvent : SystemEvent
        {
            public SharedEvent(OpenDeviceUtility owner, string name)
                : base(name)
            {
                if (owner == null) { throw new ArgumentNullException(); }

                _Owner = owner;
                _WaitHandle = new ManualResetEvent(false);
                // Attach runs before the worker is registered, so the record counts this instance
                // before the first Refresh, and CreatedNew is decided here.
                Update(Attach);
                owner.AddWorker(Refresh, out _WorkerHandle,
                    GenerateLockPath("event", Name), GenerateMemoryName("event", Name));
            }

            /// <summary>
            /// _WaitHandle serves as the disposed flag. The worker is removed first, so no Refresh
            /// touches the handle after it is closed.
            /// </summary>
            public override void Dispose()
            {
                if (_WaitHandle != null)
                {
                    _Owner.RemoveWorker(ref _WorkerHandle);
                    Update(Detach);
                    _WaitHandle.Close();
                    _WaitHandle = null;
                }
            }

            void Refresh()
            {
                Update(RefreshState);
            }

            public override void Reset()
            {
                Update(ResetState, true);
            }

            public override void Set()
            {
                Update(SetState, true);
            }

            void Access(Func<byte[], bool> callback)
            {
                _Owner.AccessSharedMemory("event", Name, 16, callback);
            }

            /// <summary>
            /// The record is rebuilt as empty when Count ≤ 0 or when Time is 5000 ms or more from
            /// now in either direction. For example, Time 10000 and now 16000 give an elapsed of
            /// 6000, so a dead process's signal is dropped. A null from update changes nothing and
            /// returns false; otherwise the new fields are written and notify is returned, which
            /// only Set and Reset pass as true.
            /// </summary>
            void Update(Func<EventState, EventState?> update, bool notify = false)
            {
                Access(buffer =>
                {
                    int time = _Owner.GetTickCount();

                    var state = new EventState();
                    state.Time = BitConverter.ToInt32(buffer, 0);
                    state.Count = BitConverter.ToInt32(buffer, 4);
                    state.SetCount = BitConverter.ToInt32(buffer, 8);
                    state.ResetCount = BitConverter.ToInt32(buffer, 12);
                    if (state.Count <= 0)
                    {
                        state = new EventState();
                    }

                    int elapsed = time - state.Time;
                    if (state.Time != 0)
                    {
                        if (elapsed >= 5000 || elapsed <= -5000)
                        {
                            state = new EventState();
                        }
                    }

                    EventState? newState = update(state);
                    if (!newState.HasValue)
                    {
                        SetSignaled(state.SetCount != state.ResetCount);
                        return false;
                    }

                    EventState result = newState.Value;
                    Array.Copy(BitConverter.GetBytes(result.Time), 0, buffer, 0, 4);
                    Array.Copy(BitConverter.GetBytes(result.Count), 0, buffer, 4, 4);
                    Array.Copy(BitConverter.GetBytes(result.SetCount), 0, buffer, 8, 4);
                    Array.Copy(BitConverter.GetBytes(result.ResetCount), 0, buffer, 12, 4);
                    SetSignaled(result.SetCount != result.ResetCount);
                    return notify;
                });
            }

            void SetSignaled(bool signaled)
            {
                if (signaled)
                {
                    _WaitHandle.Set();
                    return;
                }

                _WaitHandle.Reset();
            }

            public override bool CreatedNew
            {
                get { return _CreatedNew; }
            }

            public override WaitHandle WaitHandle
            {
                get { return _WaitHandle; }
            }

            /// <summary>
            /// Count 0 covers both a new record and one just discarded as stale.
            /// </summary>
            EventState? Attach(EventState state)
            {
                if (state.Count == 0)
                {
                    _CreatedNew = true;
                }

                state.Count = state.Count + 1;
                state.Time = _Owner.GetTickCount();
                return state;
            }

            /// <summary>
            /// Count may reach 0; the next reader then rebuilds the record as empty.
            /// </summary>
            static EventState? Detach(EventState state)
            {
                state.Count = state.Count - 1;
                return state;
            }

            /// <summary>
            /// The unsigned difference survives tick wraparound. Time is rewritten only after 1000
            /// ms: with Time 4000, now 4600 gives 600, so null is returned and nothing changes,
            /// though the wait handle is still synced. At now 5200, Time becomes 5200, which stays
            /// well inside the 5000 ms stale window.
            /// </summary>
            EventState? RefreshState(EventState state)
            {
                int time = _Owner.GetTickCount();
                if ((uint)(time - state.Time) < (uint)1000)
                {
                    return null;
                }

                state.Time = time;
                return state;
            }

            /// <summary>
            /// Resetting an unsignaled event returns null, so nothing is written or notified.
            /// </summary>
            EventState? ResetState(EventState state)
            {
                if (state.ResetCount == state.SetCount)
                {
                    return null;
                }

                state.ResetCount = state.SetCount;
                state.Time = _Owner.GetTickCount();
                return state;
            }

            /// <summary>
            /// With SetCount 3 and ResetCount 3, Set makes SetCount 4 and the event signaled. A
            /// second Set returns null; Reset then copies 4 into ResetCount.
            /// </summary>
            EventState? SetState(EventState state)
            {
                if (state.ResetCount != state.SetCount)
                {
                    return null;
                }

                state.SetCount = state.SetCount + 1;
                state.Time = _Owner.GetTickCount();
                return state;
            }

            struct EventState
            {
                public int Time;
                public int Count;
                public int SetCount;
                public int ResetCount;
            }

            bool _CreatedNew;
            ManualResetEvent _WaitHandle;
            OpenDeviceUtility _Owner;
            object _WorkerHandle;
        }

        /// <summary>
        /// The 28-byte record holds Time, Count and OwnerTime as Int32s, with the owner Guid in
        /// bytes 12–27; Guid.Empty means unlocked. Ownership belongs to this instance's fresh _Id,
        /// not to a thread or process. Refresh stamps the times every poll, so a holder that stops
        /// refreshing for 5000 ms loses the lock at the next Update in any process.
        /// </summary>
        sealed class SharedMutex : SystemMutex
        {
            public SharedMutex(OpenDeviceUtility owner, string name)
                : base(name)
            {
                if (owner == null) { throw new ArgumentNullException(); }

                _Id = Guid.NewGuid();
                _Owner = owner;
                Update(Attach);
                // Null paths mean no lock-file watch, so this worker runs only from the 50 ms
                // poll.
                _Owner.AddWorker(Refresh, out _WorkerHandle, null, null);
            }

            /// <summary>
            /// RemoveWorker nulls _WorkerHandle, so repeat calls return early; Detach also releases
            /// the lock if this instance holds it.
            /// </summary>
            public override void Dispose()
            {
                if (_WorkerHandle == null) { return; }
                _Owner.RemoveWorker(ref _WorkerHandle);
                Update(Detach);
            }

            void Refresh()
            {
                Update(RefreshState);
            }

            /// <summary>
            /// Claims an empty owner slot, sleeping 50 ms between tries, until the unsigned elapsed
            /// ticks exceed timeout. A timeout of 0 gives one try, a 50 ms sleep, then false; -1
            /// becomes uint.MaxValue, so the loop never gives up. Locking again from the same
            /// instance throws.
            /// </summary>
            protected override bool TryLockCore(int timeout)
            {
                int startTime = _Owner.GetTickCount();
                int time;

                do
                {
                    bool acquired = false;
                    Update(state =>
                    {
                        if (state.Owner != Guid.Empty)
                        {
                            if (state.Owner == _Id)
                            {
                                throw new InvalidOperationException("The mutex is already locked by this instance.");
                            }

                            return null;
                        }

                        state.Owner = _Id;
                        acquired = true;
                        return state;
                    });

                    if (acquired)
                    {
                        return true;
                    }

                    Thread.Sleep(50);
                    time = _Owner.GetTickCount();
                }
                while ((uint)(time - startTime) <= (uint)timeout);

                return false;
            }

            protected override void UnlockCore()
            {
                Update(ReleaseState);
            }

            void Access(Func<byte[], bool> callback)
            {
                _Owner.AccessSharedMemory("mutex", Name, 28, callback);
            }

            /// <summary>
            /// Uses the event's staleness rules, and also clears the owner when OwnerTime is 5000
            /// ms or more from now. A non-null result is stamped with now, plus OwnerTime if this
            /// instance owns it, then written and notified; a null result changes nothing.
            /// </summary>
            void Update(Func<MutexState, MutexState?> update)
            {
                Access(buffer =>
                {
                    int time = _Owner.GetTickCount();

                    var state = new MutexState();
                    state.Time = BitConverter.ToInt32(buffer, 0);
                    state.Count = BitConverter.ToInt32(buffer, 4);
                    state.OwnerTime = BitConverter.ToInt32(buffer, 8);
                    byte[] ownerBytes = new byte[16];
                    Array.Copy(buffer, 12, ownerBytes, 0, ownerBytes.Length);
                    state.Owner = new Guid(ownerBytes);
                    if (state.Count <= 0)
                    {
                        state = new MutexState();
                    }

                    int elapsed = time - state.Time;
                    if (state.Time != 0)
                    {
                        if (elapsed >= 5000 || elapsed <= -5000)
                        {
                            state = new MutexState();
                        }
                    }

                    int ownerElapsed = time - state.OwnerTime;
                    if (state.Owner != Guid.Empty || state.OwnerTime != 0)
                    {
                        if (ownerElapsed >= 5000 || ownerElapsed < -5000)
                        {
                            state.Owner = Guid.Empty;
                            state.OwnerTime = 0;
                        }
                    }

                    MutexState? newState = update(state);
                    if (!newState.HasValue)
                    {
                        return false;
                    }

                    MutexState result = newState.Value;
                    result.Time = time;
                    if (result.Owner == _Id)
                    {
                        result.OwnerTime = time;
                    }

                    Array.Copy(BitConverter.GetBytes(result.Time), 0, buffer, 0, 4);
                    Array.Copy(BitConverter.GetBytes(result.Count), 0, buffer, 4, 4);
                    Array.Copy(BitConverter.GetBytes(result.OwnerTime), 0, buffer, 8, 4);
                    Array.Copy(result.Owner.ToByteArray(), 0, buffer, 12, 16);
                    return true;
                });
            }

            public override bool CreatedNew
            {
                get { return _CreatedNew; }
            }

            MutexState? Attach(MutexState state)
            {
                if (state.Count == 0)
                {
                    _CreatedNew = true;
                }

                state.Count = state.Count + 1;
                return state;
            }

            MutexState? Detach(MutexState state)
            {
                if (state.Owner == _Id)
                {
                    state.Owner = Guid.Empty;
                }

                state.Count = state.Count - 1;
                return state;
            }

            /// <summary>
            /// Returns the state unchanged but not null, so Update stamps fresh times; this
            /// heartbeat keeps the record and this instance's ownership from expiring.
            /// </summary>
            MutexState? RefreshState(MutexState state)
            {
                int time = _Owner.GetTickCount();
                return state;
            }

            /// <summary>
            /// Throws when the mutex is unlocked or held by another instance. The old OwnerTime
            /// stays until it ages out or a new owner overwrites it.
            /// </summary>
            MutexState? ReleaseState(MutexState state)
            {
                if (state.Owner == Guid.Empty)
                {
                    throw new InvalidOperationException("The mutex is not locked.");
                }

                if (state.Owner != _Id)
                {
                    throw new InvalidOperationException("The mutex is locked by another instance.");
                }

                state.Owner = Guid.Empty;
                return state;
            }

            struct MutexState
            {
                public int Time;
                public int Count;
                public int OwnerTime;
                public Guid Owner;
            }

            bool _CreatedNew;
            Guid _Id;
            OpenDeviceUtility _Owner;
            object _WorkerHandle;
        }
    }
}
