/*
 * Provides cross-process events and mutexes, each backed by a small shared memory block that is
 * guarded by a byte-range lock on a file in a fixed directory tree under the temp path. EM is the
 * one path into a block: it keeps threads apart with FN and processes apart with the file lock,
 * copies the block into a byte array, lets a callback edit it, and writes it back. SharedEvent and
 * SharedMutex keep their state in such blocks and register Refresh callbacks. A background thread
 * started by PM calls those callbacks periodically, so their tick stamps stay current. Subclasses
 * supply the native helper through CM, and per-registration change notifications through WM, YM,
 * IM and XM.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace A
{
    internal abstract class DOB : SEF
    {
        /// <summary>
        /// Maps each registration token made by WM to the callback it runs; entries are added,
        /// removed and read while FN is held.
        /// </summary>
        private Dictionary<object, Action> _callbacks;

        /// <summary>
        /// Lets PM block until NotificationThread has actually started.
        /// </summary>
        private ManualResetEvent _threadStarted;

        private Thread _thread;

        protected abstract BEF CM();

        /// <summary>
        /// CM is a virtual call made from the base constructor, so an override runs before any
        /// subclass constructor body; ROB and TOB only return a new object there.
        /// </summary>
        public DOB()
        {
            FN = new object();
            DN = CM();
        }

        protected BEF DN
        {
            get;
            private set;
        }

        /// <summary>
        /// Lock object shared with the subclasses: it guards _callbacks, the subclass registration
        /// tables and the in-process side of EM, and NotificationThread also uses it as the monitor
        /// for Wait and Pulse.
        /// </summary>
        protected object FN
        {
            get;
            private set;
        }

        /// <summary>
        /// Must run before AM, HM or any registration, because Register and Unregister use
        /// _callbacks; the subclass overrides create their own tables before calling this.
        /// </summary>
        internal override void PM()
        {
            _callbacks = new Dictionary<object, Action>();
			_threadStarted = new ManualResetEvent(initialState: false);
            _thread = new Thread(NotificationThread)
            {
                IsBackground = true,
                Name = "Device Notification"
            };
            _thread.Start();
            // PM returns only after the new thread has set _threadStarted.
            var v = _threadStarted.WaitOne();
        }

        protected abstract object WM();
        protected abstract void YM(object state, string filePath, string name);
        protected abstract void IM(object state);

        public override YEF AM(string name)
        {
            return new SharedEvent(this, name);
        }

        public override XEF HM(string name)
        {
            return new SharedMutex(this, name);
        }

        /// <summary>
        /// Called by EM with the open file, its path and the shared memory name when the callback
        /// returns true.
        /// </summary>
        protected abstract void XM(FileStream fs, string filePath, string name);

        /// <summary>
        /// Runs callback on a copy of the size-byte block chosen by name and key. The three
        /// directories are tried outermost first, and each also goes through DN.MN. Failures there
        /// are ignored; if a directory is really missing, File.Open below throws.
        /// </summary>
        internal void EM(string name, string key, int size, Func<byte[], bool> callback)
        {
            foreach (var directory in GetDirectories(name))
            {
                try
                {
                    var v = Directory.CreateDirectory(directory);
                }
                catch
                {

                }
                try
                {
                    var v = DN.TN(() => DN.MN(directory, 511));
                }
                catch
                {

                }
            }
            var filePath = GetFilePath(name, key);
            // FN keeps threads of this process apart, and the byte-range lock taken below keeps
            // out other processes using the same file.
            lock (this.FN)
            using (var fs = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read | FileAccess.Write, FileShare.Read | FileShare.Write))
            {
                int fileHandle = (int)fs.SafeFileHandle.DangerousGetHandle();
                try
                {
                    var v = DN.TN(() => DN.NN(fileHandle, MKB.NM(7296)));
                }
                catch
                {

                }
                // Retries every 1 ms with no limit until the first 4 bytes can be locked; no
                // Unlock call follows, so the lock lasts until the stream is disposed at the end
                // of the using block.
                while (true)
                {
                    try
                    {
                        fs.Lock(0, 4);
                        break;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(1);
                    }
                }
                // The name depends only on name and key, so every process using the same pair
                // opens the same block.
                string shmName = GetSharedMemoryName(name, key);
                int shmHandle;
                try
                {
                    shmHandle = DN.TN(() => DN.ON(shmName, DN.DN | DN.UN, MKB.NM(7300)));
                }
                catch (DllNotFoundException)
                {
                    // A missing native library is passed on to the caller, since no shared
                    // memory handle can be opened without it.
                    throw;
                }
                // A negative handle is treated as failure; DN.LN is added to the message.
                if (shmHandle < 0)
                {
                    throw new InvalidOperationException(string.Format("Kode Error Sistem Operasi = {0}, Kode Error Wine = {1}", shmName, DN.LN()));
                }
                var v2 = DN.TN(() => DN.NN(shmHandle, MKB.NM(7304)));
                try
                {
                    // The block is sized to size before mapping, so that the view below can cover
                    // all size bytes.
                    var v3 = DN.TN(() => DN.GN(shmHandle, size));
                    var view = DN.ZN(IntPtr.Zero, (UIntPtr)(ulong)size, DN.FN | DN.BN, DN.QN, shmHandle, 0);
                    if (view == BEF.OM)
                    {
                        throw new InvalidOperationException("Error Sistem Operasi = " + DN.LN().ToString());
                    }
                    try
                    {
                        // The callback edits a managed copy. The whole buffer is copied back even
                        // when nothing changed, and XM runs only when the callback returns true.
                        var buffer = new byte[size];
                        Marshal.Copy(view, buffer, 0, size);
                        var flush = callback(buffer);
                        Marshal.Copy(buffer, 0, view, size);
                        if (flush)
                        {
                            XM(fs, filePath, shmName);
                        }
                    }
                    finally
                    {
                        // The view is unmapped in this finally and the handle is closed in the
                        // outer one, so both are released even when the callback throws.
                        var v4 = DN.KN(view, (UIntPtr)(ulong)size);
                    }
                }
                finally
                {
                    var v5 = DN.TN(() => DN.VN(shmHandle));
                }
            }
        }

        /// <summary>
        /// Runs the callback registered under state, if there is one; subclass reader threads call
        /// this while holding FN, and a token that is no longer registered is ignored.
        /// </summary>
        protected void ON(object state)
        {
            Action callback;
            if (_callbacks.TryGetValue(state, out callback))
            {
                callback();
            }
        }

        /// <summary>
        /// WM returns a fresh token, so each registration gets its own entry, and Add would throw
        /// on a repeated key. YM runs under FN so that subclasses can update their tables. The
        /// pulse wakes NotificationThread if it was waiting on an empty table.
        /// </summary>
        private void Register(Action callback, out object state, string filePath, string name)
        {
            state = WM();
            object thisLock;
            Monitor.Enter(thisLock = FN);
            try
            {
                _callbacks.Add(state, callback);
                YM(state, filePath, name);
                Monitor.Pulse(FN);
            }
            finally
            {
                Monitor.Exit(thisLock);
            }
        }

        /// <summary>
        /// IM runs before the entry is removed, under the same lock. The caller's token is then
        /// nulled, so a second call returns early.
        /// </summary>
        private void Unregister(ref object state)
        {
            object thisLock;
            Monitor.Enter(thisLock = FN);
            try
            {
                if (state == null)
                {
                    return;
                }
                IM(state);
                _callbacks.Remove(state);
                Monitor.Pulse(FN);
                state = null;
            }
            finally
            {
                Monitor.Exit(thisLock);
            }
        }

        /// <summary>
        /// Holds FN except while sleeping. With no registrations it waits for a pulse from Register
        /// or Unregister and then runs the callbacks at once. Otherwise it releases FN, sleeps
        /// MKB.NM(4000), takes FN back and calls every registered callback. The loop never ends;
        /// the thread is marked as a background thread.
        /// </summary>
        private void NotificationThread()
        {
            _threadStarted.Set();
            object thisLock;
            Monitor.Enter(thisLock = FN);
            try
            {
                while (true)
                {
                    if (_callbacks.Count == 0)
                    {
                        Monitor.Wait(FN);
                    }
                    else
                    {
                        Monitor.Exit(FN);
                        try
                        {
                            Thread.Sleep(MKB.NM(4000));
                        }
                        finally
                        {
                            Monitor.Enter(FN);
                        }
                    }
                    // Runs the callbacks from a copy of the values, so the loop doesn't walk the
                    // live dictionary while they run.
                    foreach (var callback in _callbacks.Values.ToArray())
                    {
                        callback();
                    }
                }
            }
            finally
            {
                Monitor.Exit(thisLock);
            }
        }

        /// <summary>
        /// Returns the innermost entry of GetDirectories, which is where GetFilePath puts the data
        /// files.
        /// </summary>
        private static string GetDirectory(string name)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), OKB.MM(7470)), OKB.MM(7487)), name);
        }

        /// <summary>
        /// Ordered outermost first, matching the creation loop in EM.
        /// </summary>
        private static string[] GetDirectories(string name)
        {
            return new string[]
            {
                Path.Combine(Path.GetTempPath(), OKB.MM(7470)),
                Path.Combine(Path.Combine(Path.GetTempPath(), OKB.MM(7470)), OKB.MM(7487)),
                Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), OKB.MM(7470)), OKB.MM(7487)), name)
            };
        }

        /// <summary>
        /// Hashes key with SHA-256, Base64-encodes the hash, then swaps or removes some characters.
        /// The same key always gives the same file name, so every process agrees on the path.
        /// </summary>
        private static string GetFilePath(string name, string key)
        {
            string hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(key)))
                .Replace((char)MKB.NM(4028), (char)MKB.NM(4032))
                .Replace((char)MKB.NM(4036), (char)MKB.NM(4040))
                .Replace(OKB.MM(7512), "");
            string directory = GetDirectory(name);
            return Path.Combine(directory, hash + OKB.MM(7515));
        }

        /// <summary>
        /// Takes a slice of the same Base64 hash, with its own character swaps, and formats it
        /// together with name into the shared memory name.
        /// </summary>
        private static string GetSharedMemoryName(string name, string key)
        {
            string hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(key)))
                .Substring(MKB.NM(4044), MKB.NM(4048))
                .Replace((char)MKB.NM(4052), (char)MKB.NM(4056))
                .Replace((char)MKB.NM(4060), (char)MKB.NM(4064));
            return string.Format(OKB.MM(7524), name, hash);
        }

        /// <summary>
        /// Reads the tick from DN.EM and swaps a 0 for MKB.NM(4068); in both Update methods a
        /// stored Tick of 0 skips the staleness test.
        /// </summary>
        private int GetTick()
        {
            int tick = DN.EM();
            if (tick == 0)
            {
                tick = MKB.NM(4068);
            }
            return tick;
        }

        /// <summary>
        /// Manual-reset event shared between processes through a block whose first 16 bytes hold
        /// Tick, RefCount, Generation and Acknowledged. The local wait handle is set when
        /// Generation equals Acknowledged. QM moves Generation ahead, which resets the handle, and
        /// KM catches Acknowledged up, which sets it.
        /// </summary>
        private sealed class SharedEvent : YEF
        {
            public SharedEvent(DOB owner, string key)
                : base(key)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException();
                }
                this._owner = owner;
                this._event = new ManualResetEvent(false);
                // The reference is counted first. Register then hooks Refresh to the periodic
                // thread and to change notifications for this key's file path and shared memory
                // name.
                this.Update(this.AddReference, false);
                owner.Register(this.Refresh, out this._registration, GetFilePath(OKB.MM(7547), this.RM), GetSharedMemoryName(OKB.MM(7547), this.RM));
            }

            /// <summary>
            /// _event doubles as the disposed flag. Unregister runs first so that no later Refresh
            /// reaches SetState on a closed event, and then the shared reference count is
            /// decremented.
            /// </summary>
            public override void Dispose()
            {
                if (this._event != null)
                {
                    this._owner.Unregister(ref this._registration);
                    this.Update(RemoveReference, false);
                    this._event.Close();
                    this._event = null;
                }
            }

            /// <summary>
            /// Called by NotificationThread and, through ON, by subclass reader threads. Each call
            /// re-reads the block and sets the local handle, even when no tick write is needed,
            /// which is how a change made by another process reaches this process's wait handle.
            /// </summary>
            private void Refresh()
            {
                this.Update(new Func<State, State?>(this.Heartbeat), false);
            }

            public override void KM()
            {
                this.Update(new Func<State, State?>(this.MatchGeneration), false);
            }

            public override void QM()
            {
                this.Update(new Func<State, State?>(this.AdvanceGeneration), false);
            }

            private void WithSharedMemory(Func<byte[], bool> callback)
            {
                this._owner.EM(OKB.MM(7547), this.RM, MKB.NM(4088), callback);
            }

            /// <summary>
            /// Reads the four fields and starts from an all-zero state when RefCount is not
            /// positive, or when a nonzero Tick is 3000 or more away from now in either direction.
            /// Example: stored Tick 10000 and current tick 13500 give a difference of 3500, so the
            /// state is reset and AddReference would report a new event.
            /// </summary>
            private void Update(Func<State, State?> change, bool flush = false)
            {
                this.WithSharedMemory(delegate (byte[] data)
                {
                    int tick = this._owner.GetTick();
                    State value = default(State);
                    value.Tick = BitConverter.ToInt32(data, 0);
                    value.RefCount = BitConverter.ToInt32(data, 4);
                    value.Generation = BitConverter.ToInt32(data, 8);
                    value.Acknowledged = BitConverter.ToInt32(data, 12);
                    if (value.RefCount <= 0)
                    {
                        value = default(State);
                    }
                    var selisih = tick - value.Tick;
                    if (value.Tick != 0)
                    {
                        if (selisih >= 3000 || selisih <= -3000)
                        {
                            value = default(State);
                        }
                    }
                    State? nullable = change(value);
                    // A null from change means nothing is written, but the local handle is still
                    // synced from what was read.
                    if (!nullable.HasValue)
                    {
                        this.SetState(value.Generation == value.Acknowledged);
                        return false;
                    }
                    State value2 = nullable.Value;
                    Array.Copy(BitConverter.GetBytes(value2.Tick), 0, data, 0, 4);
                    Array.Copy(BitConverter.GetBytes(value2.RefCount), 0, data, 4, 4);
                    Array.Copy(BitConverter.GetBytes(value2.Generation), 0, data, 8, 4);
                    Array.Copy(BitConverter.GetBytes(value2.Acknowledged), 0, data, 12, 4);
                    this.SetState(value2.Generation == value2.Acknowledged);
                    // EM calls XM only when this is true.
                    return flush;
                });
            }

            private void SetState(bool status)
            {
                if (status)
                {
                    var success = this._event.Set();
                }
                else
                {
                    var success = this._event.Reset();
                }
            }

            public override bool UM
            {
                get
                {
                    return this._createdNew;
                }
            }

            public override WaitHandle FM
            {
                get
                {
                    return this._event;
                }
            }

            /// <summary>
            /// A count of 0, including a block just reset as stale, marks this handle as the one
            /// that created the event.
            /// </summary>
            private State? AddReference(State a)
            {
                if (a.RefCount == 0)
                {
                    this._createdNew = true;
                }
                a.RefCount++;
                a.Tick = this._owner.GetTick();
                return a;
            }

            /// <summary>
            /// There is no lower bound here; once the count is zero or below, the next Update
            /// starts from an empty state.
            /// </summary>
            private static State? RemoveReference(State a)
            {
                a.RefCount--;
                return a;
            }

            /// <summary>
            /// Writes whenever the tick has moved on, so the stamp is renewed before the block is
            /// treated as stale.
            /// </summary>
            private State? Heartbeat(State a)
            {
                int tick = this._owner.GetTick();
                // Returning null skips the write, and Update still re-syncs the handle.
                if (a.Tick == tick)
                {
                    return null;
                }
                a.Tick = tick;
                return a;
            }

            /// <summary>
            /// Does nothing when the generations already match; otherwise it acknowledges the
            /// current generation, which sets the handle.
            /// </summary>
            private State? MatchGeneration(State a)
            {
                if (a.Acknowledged == a.Generation)
                {
                    return null;
                }
                a.Acknowledged = a.Generation;
                a.Tick = this._owner.GetTick();
                return a;
            }

            /// <summary>
            /// Advances only after the last generation was acknowledged, so repeated QM calls
            /// before a KM leave Generation at most one ahead.
            /// </summary>
            private State? AdvanceGeneration(State a)
            {
                if (a.Acknowledged != a.Generation)
                {
                    return null;
                }
                a.Generation++;
                a.Tick = this._owner.GetTick();
                return a;
            }

            private struct State
            {
                public int Tick;

                public int RefCount;

                public int Generation;

                public int Acknowledged;
            }

            /// <summary>
            /// True when this handle found a reference count of 0 during construction; exposed as
            /// UM.
            /// </summary>
            private bool _createdNew;

            private ManualResetEvent _event;

            private DOB _owner;

            private object _registration;
        }

        /// <summary>
        /// Cross-process lock whose block holds Tick, RefCount and LockTick, followed by the
        /// owner's Guid in bytes 12 to 27. Each instance gets its own Guid, so ownership belongs to
        /// an instance, not to a thread or process.
        /// </summary>
        private sealed class SharedMutex : XEF
        {
            public SharedMutex(DOB owner, string key)
                : base(key)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException();
                }
                this._id = Guid.NewGuid();
                this._owner = owner;
                this.Update(delegate (State f)
                {
                    if (f.RefCount == 0)
                    {
                        this._createdNew = true;
                    }
                    f.RefCount = f.RefCount + 1;
                    return f;
                });
                // A null file path and name make both subclass YM overrides skip change
                // notifications, so this instance is refreshed only by the periodic thread.
                this._owner.Register(this.Refresh, out this._registration, null, null);
            }

            /// <summary>
            /// _registration doubles as the disposed flag; a lock held by this instance is given up
            /// before the reference is dropped.
            /// </summary>
            public override void Dispose()
            {
                if (this._registration == null)
                {
                    return;
                }
                this._owner.Unregister(ref this._registration);
                this.Update(delegate (State f)
                {
                    if (f.Owner == this._id)
                    {
                        f.Owner = Guid.Empty;
                    }
                    f.RefCount = f.RefCount - 1;
                    return f;
                });
            }

            /// <summary>
            /// Any non-null result causes a write, and Update renews LockTick whenever this
            /// instance is the owner, so the periodic refresh is what keeps a held lock from
            /// expiring.
            /// </summary>
            private void Refresh()
            {
                this.Update(delegate (State f)
                {
                    f.Tick = this._owner.GetTick();
                    return f;
                });
            }
			
            /// <summary>
            /// Tries to claim the block every 50 ms. Elapsed time is compared as unsigned: a
            /// timeout of -1 becomes the largest uint and waits with no limit, and a tick that goes
            /// backwards gives a huge elapsed value that ends the loop. Example: with start 1000
            /// and timeout 200, attempts continue while the tick is at most 1200. Claiming again
            /// while already the owner throws.
            /// </summary>
            protected override bool UM(int timeout)
            {
                var start = _owner.GetTick();
                do
                {
                    bool success = false;
                    this.Update(delegate (State f)
                    {
                        if (f.Owner != Guid.Empty)
                        {
                            if (f.Owner == this._id)
                            {
                                throw new InvalidOperationException("Sudah ada proses lain yang sedang mengakses.");
                            }
                            return default(State?);
                        }
                        f.Owner = this._id;
                        success = true;
                        return f;
                    });
                    if (success)
                    {
                        return true;
                    }
                    Thread.Sleep(50);
                }
                while ((uint)(_owner.GetTick() - start) <= (uint)timeout);
                return false;
            }

            /// <summary>
            /// Releases only when this instance owns the lock; releasing an unowned lock or another
            /// instance's lock throws.
            /// </summary>
            protected override void FM()
            {
                this.Update(delegate (State f)
                {
                    if (f.Owner == Guid.Empty)
                    {
                        throw new InvalidOperationException("Lock belum di-acquire.");
                    }
                    if (f.Owner != this._id)
                    {
                        throw new InvalidOperationException("QUA");
                    }
                    f.Owner = Guid.Empty;
                    return f;
                });
            }

            private void WithSharedMemory(Func<byte[], bool> callback)
            {
                this._owner.EM(OKB.MM(7560), base.AM, MKB.NM(4136), callback);
            }

            /// <summary>
            /// Uses the same staleness rule as SharedEvent for the whole block, plus one for the
            /// lock: an owner whose LockTick is 3000 or more behind the current tick, or ahead of
            /// it, loses the lock. Every write restamps Tick, and also LockTick when this instance
            /// is the owner. It always returns false, so EM never calls XM for a mutex.
            /// </summary>
            private void Update(Func<State, State?> change)
            {
                this.WithSharedMemory(delegate (byte[] data)
                {
                    int tick = _owner.GetTick();
                    State value = new State
                    {
                        Tick = BitConverter.ToInt32(data, 0),
                        RefCount = BitConverter.ToInt32(data, 4),
                        LockTick = BitConverter.ToInt32(data, 8)
                    };
                    var buf = new byte[16];
                    Array.Copy(data, 12, buf, 0, buf.Length);
                    value.Owner = new Guid(buf);
                    if (value.RefCount <= 0)
                    {
                        value = new State();
                    }
                    var selisih = tick - value.Tick;
                    if (value.Tick != 0)
                    {
                        if (selisih >= 3000 || selisih <= -3000)
                        {
                            value = new State();
                        }
                    }
                    var selisihLock = tick - value.LockTick;
                    // Example: LockTick 5000 and current tick 8200 give 3200, so Owner and
                    // LockTick are cleared before change runs.
                    if (value.Owner != Guid.Empty || value.LockTick != 0)
                    {
                        if (selisihLock >= 3000 || selisihLock < 0)
                        {
                            value.Owner = Guid.Empty;
                            value.LockTick = 0;
                        }
                    }
                    State? nullable = change(value);
                    if (!nullable.HasValue)
                    {
                        return false;
                    }
                    State value2 = nullable.Value;
                    value2.Tick = tick;
                    if (value2.Owner == _id)
                    {
                        value2.LockTick = tick;
                    }
                    Array.Copy(BitConverter.GetBytes(value2.Tick), 0, data, 0, 4);
                    Array.Copy(BitConverter.GetBytes(value2.RefCount), 0, data, 4, 4);
                    Array.Copy(BitConverter.GetBytes(value2.LockTick), 0, data, 8, 4);
                    Array.Copy(value2.Owner.ToByteArray(), 0, data, 12, 16);
                    return false;
                });
            }

            public override bool BM
            {
                get
                {
                    return this._createdNew;
                }
            }

            private Guid _id;

            private DOB _owner;

            private object _registration;

            private bool _createdNew;

            private struct State
            {
                public int Tick;

                public int RefCount;

                public int LockTick;

                public Guid Owner;
            }
        }
    }
}
