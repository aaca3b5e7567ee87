/*
 * Provides named events and mutexes shared between processes. Each one's state is kept in a small
 * named shared memory block, guarded by a lock on a per-name file under the temporary directory.
 * UpdateSharedState takes SyncRoot and the file lock, maps the block, lets a caller edit a byte
 * copy, writes it back and, when the edit reports a change, calls the derived class's
 * NotifyChanged. A background thread started by LI calls every registered callback at a fixed
 * interval, and derived watchers may also fire single callbacks through InvokeCallback. SyncRoot
 * guards _callbacks and all derived watch state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HidSharp.Platform
{
    abstract class SharedFileEventManager : DPW
    {
        /// <summary>
        /// Maps each watch object to the callback it triggers. It is only read or changed while
        /// SyncRoot is held.
        /// </summary>
        Dictionary<object, Action> _callbacks;
        ManualResetEvent _threadStarted;
        Thread _thread;

        protected YYW Native { get; private set; }
        protected object SyncRoot { get; private set; }

        /// <summary>
        /// CreateNative is a virtual call made from the base constructor. The derived override runs
        /// before the derived constructor body, so it must not depend on derived fields.
        /// </summary>
        public SharedFileEventManager()
        {
            SyncRoot = new object();
            Native = CreateNative();
        }

        protected abstract YYW CreateNative();
        protected abstract object CreateWatch();
        protected abstract void StartWatching(object watch, string filePath, string sharedMemoryName);
        protected abstract void StopWatching(object watch);
        protected abstract void NotifyChanged(FileStream stream, string filePath, string sharedMemoryName);

        /// <summary>
        /// Waits on _threadStarted so LI returns only after RunCallbacks has begun, which is before
        /// any Register can pulse it.
        /// </summary>
        internal override void LI()
        {
            _callbacks = new Dictionary<object, Action>();

            _threadStarted = new ManualResetEvent(PAO.FI(4092) != 0);
            _thread = new Thread(RunCallbacks) { IsBackground = PAO.FI(4096) != 0, Name = YAO.AI(8431) };
            _thread.Start();

            _threadStarted.WaitOne();
        }

        public override MPW VI(string name)
        {
            return new SharedEvent(this, name);
        }

        public override XPW YI(string name)
        {
            return new SharedMutex(this, name);
        }

        internal void UpdateSharedState(string kind, string name, int size, Func<byte[], bool> update)
        {
            // Each directory level is created in turn and each gets Native.SA. Failures are
            // swallowed, so a level that already exists or belongs to another user does not stop
            // the update. File.Open below still fails if the final directory is missing.
            string[] directories = GetDirectories(kind);
            for (int index = PAO.FI(4100); index < directories.Length; index += PAO.FI(4104))
            {
                string directory = directories[index];
                try { Directory.CreateDirectory(directory); }
                catch { }

                try { Native.YA(() => Native.SA(directory, PAO.FI(7620))); }
                catch { }
            }

            string filePath = GetFilePath(kind, name);
            // SyncRoot serialises threads of this process, and the file lock taken below
            // serialises processes. Both are held for the whole read, edit and write.
            lock (SyncRoot)
            using (var stream = File.Open(filePath, (FileMode)PAO.FI(4108), (FileAccess)PAO.FI(4112), (FileShare)PAO.FI(4116)))
            {
                int fileHandle = (int)stream.SafeFileHandle.DangerousGetHandle();

                try { Native.YA(() => Native.XA(fileHandle, PAO.FI(7624))); }
                catch { }

                // Retries without limit, sleeping after each IOException, so the call blocks until
                // the file lock is obtained.
                while (true)
                {
                    try { stream.Lock(PAO.FI(4120), PAO.FI(4124)); break; }
                    catch (IOException) { Thread.Sleep(PAO.FI(4128)); }
                }

                string sharedMemoryName = GetSharedMemoryName(kind, name);

                int sharedMemoryHandle;
                // When the native library is missing, a fixed handle value is substituted, and the
                // check below then decides whether that raises the error.
                try { sharedMemoryHandle = Native.YA(() => Native.IA(sharedMemoryName, Native.OA | Native.WA, PAO.FI(7628))); }
                catch (DllNotFoundException) { sharedMemoryHandle = PAO.FI(4132); }
                if (sharedMemoryHandle < PAO.FI(4136)) { throw new InvalidOperationException(string.Format(YAO.AI(8490), sharedMemoryName, Native.VA())); }

                Native.YA(() => Native.XA(sharedMemoryHandle, PAO.FI(7632)));
                try
                {
                    // The block is sized to size on every call, so all users of one name must pass
                    // the same size, and the buffer layout depends on it.
                    Native.YA(() => Native.ZA(sharedMemoryHandle, size));

                    IntPtr memory = Native.RA(IntPtr.Zero, (UIntPtr)(ulong)size, Native.NA | Native.HA, Native.QA, sharedMemoryHandle, PAO.FI(4140));
                    if (memory == YYW.II) { throw new InvalidOperationException(YAO.AI(8565) + Native.VA().ToString()); }

                    try
                    {
                        var buffer = new byte[size];
                        // The update runs on a managed copy. The copy is always written back, even
                        // when update reports no change, and NotifyChanged runs only for a
                        // reported change. If update throws, nothing is written, and the unmap and
                        // close still run.
                        Marshal.Copy(memory, buffer, PAO.FI(4144), size);

                        bool changed = update(buffer);
                        Marshal.Copy(buffer, PAO.FI(4148), memory, size);

                        if (changed) { NotifyChanged(stream, filePath, sharedMemoryName); }
                    }
                    finally
                    {
                        Native.CA(memory, (UIntPtr)(ulong)size);
                    }
                }
                finally
                {
                    Native.YA(() => Native.JA(sharedMemoryHandle));
                }
            }
        }

        /// <summary>
        /// The callback is found and run by the caller, which must hold SyncRoot. A watch that has
        /// already been unregistered is ignored.
        /// </summary>
        protected void InvokeCallback(object watch)
        {
            Action callback;
            if (_callbacks.TryGetValue(watch, out callback)) { callback(); }
        }

        /// <summary>
        /// The watch is added to the map before StartWatching, so an event arriving as soon as the
        /// watch is active can find its callback. The pulse wakes RunCallbacks if it is waiting on
        /// an empty map.
        /// </summary>
        void Register(Action callback, out object watch, string filePath, string sharedMemoryName)
        {
            watch = CreateWatch();
            lock (SyncRoot)
            {
                _callbacks.Add(watch, callback);
                StartWatching(watch, filePath, sharedMemoryName);
                Monitor.Pulse(SyncRoot);
            }
        }

        void Unregister(ref object watch)
        {
            lock (SyncRoot)
            {
                // The null check is under the lock, and watch is cleared at the end, so repeated
                // or concurrent calls with the same field stop it only once.
                if (watch == null) { return; }

                StopWatching(watch);
                _callbacks.Remove(watch);
                Monitor.Pulse(SyncRoot);

                watch = null;
            }
        }

        /// <summary>
        /// Holds SyncRoot except while waiting or sleeping. With no callbacks it waits for a pulse,
        /// otherwise it sleeps a fixed interval with the lock released. It then runs a snapshot of
        /// all callbacks with the lock held, so callbacks may register or unregister without
        /// breaking the loop. Monitor locks are reentrant, so callbacks can call UpdateSharedState
        /// on this thread.
        /// </summary>
        void RunCallbacks()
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
                        try { Thread.Sleep(PAO.FI(4152)); }
                        finally { Monitor.Enter(SyncRoot); }
                    }

                    var callbacks = _callbacks.Values.ToArray();
                    for (int index = PAO.FI(4156); index < callbacks.Length; index += PAO.FI(4160))
                    {
                        callbacks[index]();
                    }
                }
            }
        }

        static string GetDirectory(string kind)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), YAO.AI(8610)), YAO.AI(8627)), kind);
        }

        /// <summary>
        /// Returns the chain from the outer folder down to the kind folder, so UpdateSharedState
        /// can create and set up each level in order.
        /// </summary>
        static string[] GetDirectories(string kind)
        {
            var directories = new string[PAO.FI(4164)];
            directories[PAO.FI(4168)] = Path.Combine(Path.GetTempPath(), YAO.AI(8610));
            directories[PAO.FI(4172)] = Path.Combine(Path.Combine(Path.GetTempPath(), YAO.AI(8610)), YAO.AI(8627));
            directories[PAO.FI(4176)] = GetDirectory(kind);
            return directories;
        }

        static string GetFilePath(string kind, string name)
        {
            // SHA-256 of the UTF-8 name makes the path depend only on kind and name, so every
            // process opening the same name locks the same file. The Base64 text is changed by two
            // character substitutions and one removal before the suffix is added.
            string hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name)))
                .Replace((char)PAO.FI(4180), (char)PAO.FI(4184))
                .Replace((char)PAO.FI(4188), (char)PAO.FI(4192))
                .Replace(YAO.AI(8652), "");
            return Path.Combine(GetDirectory(kind), hash + YAO.AI(8655));
        }

        static string GetSharedMemoryName(string kind, string name)
        {
            // Uses only a substring of the 44-character Base64 hash. Two names whose hashes share
            // that substring would share one block.
            string hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(name)))
                .Substring(PAO.FI(4196), PAO.FI(4200))
                .Replace((char)PAO.FI(4204), (char)PAO.FI(4208))
                .Replace((char)PAO.FI(4212), (char)PAO.FI(4216));
            return string.Format(YAO.AI(8664), kind, hash);
        }

        int GetTickCount()
        {
            int ticks = Native.UA();
            // Apply treats a stored Timestamp of 0 as unset and skips its age check, so a raw
            // reading of 0 is replaced with a fixed value.
            if (ticks == 0) { ticks = PAO.FI(4220); }
            return ticks;
        }

        /// <summary>
        /// The shared record holds a reference count, a Counter and a MatchedCounter, and the local
        /// ManualResetEvent is set or reset from whether the two counters match. TI advances
        /// Counter only when they match, and DI makes them match again.
        /// </summary>
        sealed class SharedEvent : MPW
        {
            bool _created;
            ManualResetEvent _event;
            SharedFileEventManager _manager;
            object _watch;

            public SharedEvent(SharedFileEventManager manager, string name)
                : base(name)
            {
                if (manager == null) { throw new ArgumentNullException(); }

                _manager = manager;
                _event = new ManualResetEvent(PAO.FI(4264) != 0);
                Update(AddReference, PAO.FI(4268) != 0);
                // The watch is registered after the reference is added, so the record already
                // exists when OnChanged first runs.
                manager.Register(OnChanged, out _watch, GetFilePath(YAO.AI(8687), CI), GetSharedMemoryName(YAO.AI(8687), CI));
            }

            public override void Dispose()
            {
                // _event doubles as the disposed marker. Unregistering first stops OnChanged from
                // updating the record while the reference is removed.
                if (_event != null)
                {
                    _manager.Unregister(ref _watch);
                    Update(RemoveReference, PAO.FI(4224) != 0);
                    _event.Close();
                    _event = null;
                }
            }

            void OnChanged()
            {
                // Refresh returns null when nothing is due. Apply still syncs the local event from
                // the shared counters in that case, so each callback keeps the event in step with
                // other processes.
                Update(Refresh, PAO.FI(4228) != 0);
            }

            public override void DI()
            {
                Update(MatchCounters, PAO.FI(4232) != 0);
            }

            public override void TI()
            {
                Update(AdvanceCounter, PAO.FI(4236) != 0);
            }

            void Access(Func<byte[], bool> update)
            {
                _manager.UpdateSharedState(YAO.AI(8687), CI, PAO.FI(4240), update);
            }

            void Update(Func<EventState, EventState?> change, bool notify = false)
            {
                Access(buffer => Apply(buffer, change, notify));
            }

            bool Apply(byte[] buffer, Func<EventState, EventState?> change, bool notify)
            {
                int now = _manager.GetTickCount();

                var state = new EventState
                {
                    Timestamp = BitConverter.ToInt32(buffer, PAO.FI(7636)),
                    ReferenceCount = BitConverter.ToInt32(buffer, PAO.FI(7640)),
                    Counter = BitConverter.ToInt32(buffer, PAO.FI(7644)),
                    MatchedCounter = BitConverter.ToInt32(buffer, PAO.FI(7648))
                };
                // A record with a non-positive reference count, or one whose age is outside the
                // allowed range, is treated as all zero. This makes a stale or abandoned record
                // start fresh. The int subtraction wraps, so a tick counter rollover still gives a
                // small age.
                if (state.ReferenceCount <= PAO.FI(7652)) { state = default(EventState); }

                int age = now - state.Timestamp;
                if (state.Timestamp != 0)
                {
                    if (age >= PAO.FI(7656) || age <= PAO.FI(7660)) { state = default(EventState); }
                }

                EventState? newState = change(state);
                // No change means nothing is written back. Apply then reports no change, so
                // NotifyChanged is not called.
                if (!newState.HasValue)
                {
                    SetSignaled((state.Counter == state.MatchedCounter ? 1 : 0) == PAO.FI(7664));
                    return PAO.FI(7668) != 0;
                }

                EventState value = newState.Value;
                Array.Copy(BitConverter.GetBytes(value.Timestamp), PAO.FI(7672), buffer, PAO.FI(7676), PAO.FI(7680));
                Array.Copy(BitConverter.GetBytes(value.ReferenceCount), PAO.FI(7684), buffer, PAO.FI(7688), PAO.FI(7692));
                Array.Copy(BitConverter.GetBytes(value.Counter), PAO.FI(7696), buffer, PAO.FI(7700), PAO.FI(7704));
                Array.Copy(BitConverter.GetBytes(value.MatchedCounter), PAO.FI(7708), buffer, PAO.FI(7712), PAO.FI(7716));
                // Compares the new Counter with the new MatchedCounter, so the local event
                // follows whether the counters in the written record match.
                SetSignaled((value.Counter == value.MatchedCounter ? 1 : 0) == PAO.FI(7720));
                return notify;
            }

            void SetSignaled(bool signaled)
            {
                if (signaled) { _event.Set(); }
                else { _event.Reset(); }
            }

            public override bool ZI
            {
                get { return _created; }
            }

            public override WaitHandle JI
            {
                get { return _event; }
            }

            EventState? AddReference(EventState state)
            {
                // A reference count of 0 here includes records Apply just reset as stale, so the
                // first opener after such a reset also reports ZI as true.
                if (state.ReferenceCount == 0) { _created = PAO.FI(4244) != 0; }
                state.ReferenceCount += PAO.FI(4248);
                state.Timestamp = _manager.GetTickCount();
                return state;
            }

            /// <summary>
            /// Does not touch Timestamp, so removing a reference does not renew the record's age.
            /// </summary>
            static EventState? RemoveReference(EventState state)
            {
                state.ReferenceCount -= PAO.FI(4252);
                return state;
            }

            EventState? Refresh(EventState state)
            {
                int now = _manager.GetTickCount();
                // The unsigned compare handles a clock that is behind the stored stamp. For
                // example, now 5 and Timestamp 10 gives 4294967291, which is not below the
                // interval, so the stamp is rewritten.
                if ((uint)(now - state.Timestamp) < (uint)PAO.FI(4256)) { return null; }
                state.Timestamp = now;
                return state;
            }

            EventState? MatchCounters(EventState state)
            {
                if (state.MatchedCounter == state.Counter) { return null; }
                state.MatchedCounter = state.Counter;
                state.Timestamp = _manager.GetTickCount();
                return state;
            }

            EventState? AdvanceCounter(EventState state)
            {
                // Counter is only advanced when it equals MatchedCounter, so repeated TI calls
                // before a DI add at most one step.
                if (state.MatchedCounter != state.Counter) { return null; }
                state.Counter += PAO.FI(4260);
                state.Timestamp = _manager.GetTickCount();
                return state;
            }

            struct EventState
            {
                public int Timestamp;
                public int ReferenceCount;
                public int Counter;
                public int MatchedCounter;
            }
        }

        /// <summary>
        /// Ownership is a Guid in the shared record. _id is random per instance, so two handles on
        /// the same name, even in one process, are distinct owners. Ownership lapses when
        /// OwnerTimestamp ages out, so the holder must keep stamping it.
        /// </summary>
        sealed class SharedMutex : XPW
        {
            bool _created;
            Guid _id;
            SharedFileEventManager _manager;
            object _watch;

            public SharedMutex(SharedFileEventManager manager, string name)
                : base(name)
            {
                if (manager == null) { throw new ArgumentNullException(); }

                _id = Guid.NewGuid();
                _manager = manager;
                Update(AddReference);
                // Registered with no file path, so OnChanged runs only from the periodic
                // RunCallbacks pass.
                _manager.Register(OnChanged, out _watch, null, null);
            }

            public override void Dispose()
            {
                // Unregister sets _watch to null, so a second Dispose returns here without
                // removing another reference.
                if (_watch == null) { return; }
                _manager.Unregister(ref _watch);
                Update(RemoveReference);
            }

            void OnChanged()
            {
                // Heartbeat returns the state unchanged but non-null, so Apply still writes it
                // with Timestamp set to now, and with OwnerTimestamp set to now while this
                // instance owns the mutex.
                Update(Heartbeat);
            }

            protected override bool JI(int timeout)
            {
                int start = _manager.GetTickCount();
                int now;
                // Tries at least once even for a timeout of 0. The elapsed time is compared
                // unsigned, so a timeout of -1 becomes 4294967295 and the loop runs until the
                // mutex is acquired.
                do
                {
                    bool acquired = PAO.FI(4272) != 0;
                    Update(state =>
                    {
                        if (state.Owner != Guid.Empty)
                        {
                            // Acquiring again from the same instance throws rather than nesting.
                            if (state.Owner == _id) { throw new InvalidOperationException(YAO.AI(14520)); }
                            return null;
                        }

                        state.Owner = _id;
                        acquired = PAO.FI(7724) != 0;
                        return state;
                    });
                    if (acquired) { return PAO.FI(4276) != 0; }

                    Thread.Sleep(PAO.FI(4280));
                    now = _manager.GetTickCount();
                }
                while ((uint)(now - start) <= (uint)timeout);

                return PAO.FI(4284) != 0;
            }

            protected override void RI()
            {
                Update(Release);
            }

            void Access(Func<byte[], bool> update)
            {
                _manager.UpdateSharedState(YAO.AI(8700), LI, PAO.FI(4288), update);
            }

            void Update(Func<MutexState, MutexState?> change)
            {
                Access(buffer => Apply(buffer, change));
            }

            bool Apply(byte[] buffer, Func<MutexState, MutexState?> change)
            {
                int now = _manager.GetTickCount();

                var state = new MutexState
                {
                    Timestamp = BitConverter.ToInt32(buffer, PAO.FI(7728)),
                    ReferenceCount = BitConverter.ToInt32(buffer, PAO.FI(7732)),
                    OwnerTimestamp = BitConverter.ToInt32(buffer, PAO.FI(7736))
                };
                var ownerBytes = new byte[PAO.FI(7740)];
                Array.Copy(buffer, PAO.FI(7744), ownerBytes, PAO.FI(7748), ownerBytes.Length);
                state.Owner = new Guid(ownerBytes);
                // A record with a non-positive reference count, or one whose age is outside the
                // allowed range, is reset to all zero. An owner whose OwnerTimestamp is too old,
                // or is ahead of now, is cleared, so a holder that stops heartbeating loses the
                // mutex.
                if (state.ReferenceCount <= PAO.FI(7752)) { state = default(MutexState); }

                int age = now - state.Timestamp;
                if (state.Timestamp != 0)
                {
                    if (age >= PAO.FI(7756) || age <= PAO.FI(7760)) { state = default(MutexState); }
                }

                int ownerAge = now - state.OwnerTimestamp;
                if (state.Owner != Guid.Empty || state.OwnerTimestamp != 0)
                {
                    if (ownerAge >= PAO.FI(7764) || ownerAge < PAO.FI(7768))
                    {
                        state.Owner = Guid.Empty;
                        state.OwnerTimestamp = PAO.FI(7772);
                    }
                }

                MutexState? newState = change(state);
                if (!newState.HasValue) { return PAO.FI(7776) != 0; }

                MutexState value = newState.Value;
                // Every write renews Timestamp, and renews OwnerTimestamp only when this instance
                // owns the mutex, so another handle's writes do not keep this owner alive.
                value.Timestamp = now;
                if (value.Owner == _id) { value.OwnerTimestamp = now; }

                Array.Copy(BitConverter.GetBytes(value.Timestamp), PAO.FI(7780), buffer, PAO.FI(7784), PAO.FI(7788));
                Array.Copy(BitConverter.GetBytes(value.ReferenceCount), PAO.FI(7792), buffer, PAO.FI(7796), PAO.FI(7800));
                Array.Copy(BitConverter.GetBytes(value.OwnerTimestamp), PAO.FI(7804), buffer, PAO.FI(7808), PAO.FI(7812));
                Array.Copy(value.Owner.ToByteArray(), PAO.FI(7816), buffer, PAO.FI(7820), PAO.FI(7824));
                return PAO.FI(7828) != 0;
            }

            public override bool CI
            {
                get { return _created; }
            }

            MutexState? AddReference(MutexState state)
            {
                if (state.ReferenceCount == 0) { _created = PAO.FI(4292) != 0; }
                state.ReferenceCount += PAO.FI(4296);
                return state;
            }

            MutexState? RemoveReference(MutexState state)
            {
                // Disposing while holding the mutex gives it up.
                if (state.Owner == _id) { state.Owner = Guid.Empty; }
                state.ReferenceCount -= PAO.FI(4300);
                return state;
            }

            MutexState? Heartbeat(MutexState state)
            {
                return state;
            }

            MutexState? Release(MutexState state)
            {
                // Releasing a free mutex or one held by another instance throws inside the shared
                // update, so nothing is written.
                if (state.Owner == Guid.Empty) { throw new InvalidOperationException(YAO.AI(8715)); }
                if (state.Owner != _id) { throw new InvalidOperationException(YAO.AI(8758)); }
                state.Owner = Guid.Empty;
                return state;
            }

            /// <summary>
            /// Fields are read from and written to the buffer at fixed offsets in Apply: three ints
            /// followed by the owner Guid bytes.
            /// </summary>
            struct MutexState
            {
                public int Timestamp;
                public int ReferenceCount;
                public int OwnerTimestamp;
                public Guid Owner;
            }
        }
    }
}
