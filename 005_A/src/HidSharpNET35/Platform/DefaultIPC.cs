/*
 * Provides named events and mutexes that work across processes, backed by small shared files under
 * the temp folder. Every state change goes through IPCWrite. It serialises callers inside the
 * process with Lock and across processes with a byte-range lock on a hashed .lock file, then maps
 * a second hashed file and lets a callback rewrite its bytes. Start must run before any event or
 * mutex is created, because it builds the registration table and the polling thread that calls
 * each registered action about every 100 ms. Records carry tick-count stamps, and a record
 * untouched for 10 seconds counts as abandoned and is zeroed, so live instances keep restamping
 * theirs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HidSharpNET35.Platform
{
    // File-based IPC shared by the platform implementations.
    abstract class DefaultIPC : SystemEvents
    {
        const string tempFolderName = "HidSharp";
        const string tempSubfolderName = "IPC";
        const string eventFolderName = "Event";
        const string mutexFolderName = "Mutex";

        /// <summary>
        /// Platform hooks. CreateLock makes the key object for one registration, IPC_Register and
        /// IPC_Unregister attach or detach change notification for that key, and IPC_Signal runs
        /// after a write that other processes should notice.
        /// </summary>
        protected abstract NativeMethods CreateNative();
        protected abstract object CreateLock();
        protected abstract void IPC_Register(object info, string mutexName, string eventName);
        protected abstract void IPC_Unregister(object info);
        protected abstract void IPC_Signal(FileStream stream, string path, string name);

        public DefaultIPC()
        {
            // Lock is both the Monitor the polling thread waits on and the in-process guard in
            // IPCWrite; Monitor is reentrant, so actions run by the polling thread while it holds
            // Lock can still call IPCWrite.
            Lock = new object();
            Native = CreateNative();
        }

        /// <summary>
        /// Maps each registration key from CreateLock to the action called for it; it is created in
        /// Start and is guarded by Lock.
        /// </summary>
        Dictionary<object, Action> eventDictionary;
        ManualResetEvent threadStarting;
        Thread workingThread;

        protected NativeMethods Native { get; private set; }
        protected object Lock { get; private set; }

        internal override void Start()
        {
            eventDictionary = new Dictionary<object, Action>();
            threadStarting = new ManualResetEvent(false);
            workingThread = new Thread(ThreadJob);
            workingThread.IsBackground = true;
            workingThread.Name = "HidSharp IPC Thread";
            workingThread.Start();
            threadStarting.WaitOne(); // Let's ensure that this thread is running before returning.
        }

        public override SystemEvent CreateEvent(string name)
        {
            return new DefaultEvent(this, name);
        }

        public override SystemMutex CreateMutex(string name)
        {
            return new DefaultMutex(this, name);
        }

        /// <summary>
        /// The callback gets a copy of the current shared bytes, zero-filled where the file is new
        /// or grown, and edits it in place. The edited bytes are copied back whatever it returns;
        /// its result only decides whether IPC_Signal runs. Events pass a length of 16 and mutexes
        /// 28.
        /// </summary>
        internal void IPCWrite(string directoryName, string name, int length, Func<byte[], bool> callback)
        {
            NativeMethods native = Native;
            // Each level of the folder path is created and given mode 0777 so that processes of
            // other users can share it; failures are swallowed here and only show up if opening
            // the file fails.
            foreach (string directory in BuildTempDirectoryPaths(directoryName))
            {
                try { Directory.CreateDirectory(directory); }
                catch { }
                try { native.Retry(() => native.chmod(directory, (7 << 6) | (7 << 3) | (7 << 0))); }
                catch { }
            }

            string path = BuildFilePathNormal(directoryName, name);
            lock (Lock)
            using (FileStream fileStream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // The raw descriptor is needed for fchmod, which sets mode 0666 on the file so
                // every user can open it whatever the umask.
                int fd = (int)fileStream.SafeFileHandle.DangerousGetHandle();
                try { native.Retry(() => native.fchmod(fd, (6 << 6) | (6 << 3) | (6 << 0))); }
                catch { }

                // Spins until the first byte of the .lock file is locked. This excludes other
                // processes, while lock (Lock) already excludes other threads of this one, and the
                // hold ends when the stream is closed at the end of the using block.
                while (true)
                {
                    try { fileStream.Lock(0, 1); break; }
                    catch (IOException) { Thread.Sleep(0); }
                }

                // The mapped data lives in a second file in the same IPC folder, named from the
                // same hash. Only this file is truncated and mapped.
                string sharedName = BuildFilePathFailsafe(directoryName, name);
                int sharedFd;
                // A missing native library is routed to the same error path as a failed open, so
                // it surfaces as an InvalidOperationException naming the file.
                try { sharedFd = native.Retry(() => native.open(sharedName, native.O_RDWR | native.O_CREAT, (6 << 6) | (6 << 3) | (6 << 0))); }
                catch (DllNotFoundException) { sharedFd = -1; }
                if (sharedFd < 0)
                {
                    throw new InvalidOperationException(string.Format("Error opening file {0} for shared lock. errno: {1}", sharedName, native.GetErrno()));
                }

                try { native.Retry(() => native.fchmod(sharedFd, (6 << 6) | (6 << 3) | (6 << 0))); }
                catch { }
                try
                {
                    // Sizes the file to exactly length bytes; a new file becomes all zeroes, which
                    // both layouts read as an empty record.
                    native.Retry(() => native.ftruncate(sharedFd, length));

                    // Map file into memory so that we may manipulate it.
                    IntPtr pBytes = native.mmap(IntPtr.Zero, (UIntPtr)(ulong)length,
                        native.PROT_READ | native.PROT_WRITE, native.MAP_SHARED, sharedFd, 0);
                    if (pBytes == NativeMethods.MAP_FAILED) { throw new InvalidOperationException("Error mapping file for shared lock. errno: " + native.GetErrno().ToString()); }
                    try
                    {
                        byte[] bytes = new byte[length];
                        // Copying out, running the callback and copying back all happen under both
                        // locks, so each read-modify-write is atomic for every user of the same
                        // name.
                        Marshal.Copy(pBytes, bytes, 0, length);
                        bool update = callback(bytes);
                        Marshal.Copy(bytes, 0, pBytes, length);
                        // Signalling happens after the bytes are back in the mapping, so a woken
                        // process reads the new state.
                        if (update) { IPC_Signal(fileStream, path, sharedName); }
                    }
                    finally { native.munmap(pBytes, (UIntPtr)(ulong)length); }
                }
                finally
                {
                    native.Retry(() => native.close(sharedFd));
                }
            }
        }

        /// <summary>
        /// Runs the action registered under id and ignores ids that are no longer registered; the
        /// shown callers hold Lock.
        /// </summary>
        protected void IPCEvent(object id)
        {
            Action action;
            if (eventDictionary.TryGetValue(id, out action)) { action(); }
        }

        /// <summary>
        /// The key is made before taking Lock. Pulse wakes ThreadJob if it was waiting because the
        /// table was empty.
        /// </summary>
        void Register(Action action, out object id, string mutexName, string eventName)
        {
            id = CreateLock();

            object lockObject; Monitor.Enter(lockObject = Lock);
            try
            {
                eventDictionary.Add(id, action);
                IPC_Register(id, mutexName, eventName);
                Monitor.Pulse(Lock);
            }
            finally { Monitor.Exit(lockObject); }
        }

        /// <summary>
        /// id is cleared through ref, so a second call for the same object returns early without
        /// touching the table.
        /// </summary>
        void Unregister(ref object id)
        {
            object lockObject; Monitor.Enter(lockObject = Lock);
            try
            {
                if (id == null) { return; }
                IPC_Unregister(id);
                bool removed = eventDictionary.Remove(id);
                Monitor.Pulse(Lock);
                id = null;
            }
            finally { Monitor.Exit(lockObject); }
        }

        /// <summary>
        /// Holds Lock except while sleeping. With nothing registered it waits for a Pulse from
        /// Register or Unregister; otherwise it sleeps 100 ms between rounds. Each round calls
        /// every action present at that moment, with Lock held.
        /// </summary>
        void ThreadJob()
        {
            threadStarting.Set();

            object lockObject; Monitor.Enter(lockObject = Lock);
            try
            {
                while (true)
                {
                    // There's no point in monitoring events if no events are loaded.
                    if (eventDictionary.Count == 0) { Monitor.Wait(Lock); }
                    else
                    {
                        // Lock is released for the sleep so that Register, Unregister and IPCWrite
                        // on other threads can proceed.
                        Monitor.Exit(Lock);
                        try { Thread.Sleep(100); }
                        finally { Monitor.Enter(Lock); }
                    }

                    Action[] copy = eventDictionary.Values.ToArray();
                    foreach (Action action in copy) { action(); }
                }
            }
            finally { Monitor.Exit(lockObject); }
        }

        // Similar as Path.Combine(Path.GetTempPath(), tempFolderName, tempSubfolderName, filename).
        static string BuildFilePath(string filename)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), tempFolderName), tempSubfolderName), filename);
        }

        /// <summary>
        /// Returns the HidSharp temp folder, its IPC subfolder and the per-kind folder below that,
        /// in creation order; the argument is a folder name such as the Event or Mutex constant.
        /// </summary>
        static string[] BuildTempDirectoryPaths(string filename)
        {
            string[] result = new string[3];
            result[0] = Path.Combine(Path.GetTempPath(), tempFolderName);
            result[1] = Path.Combine(Path.Combine(Path.GetTempPath(), tempFolderName), tempSubfolderName);
            result[2] = Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), tempFolderName), tempSubfolderName), filename);
            return result;
        }

        static string BuildFilePathNormal(string directory, string lockName)
        {
            // Hashes the UTF-8 name with SHA-256 and Base64-encodes it with '/' turned into '_',
            // '+' into '-' and '=' removed. The 32 bytes give 44 characters ending in one '=', so
            // the name is 43 characters plus ".lock", placed in the per-kind folder.
            string sha256 = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(lockName))).
                Replace('/', '_').Replace('+', '-').Replace("=", "");
            string path = BuildFilePath(directory);
            string filePath = Path.Combine(path, sha256 + ".lock");
            return filePath;
        }

        /// <summary>
        /// Returns the full path, in the IPC folder, of a file named deterministically from the
        /// lock name.
        /// </summary>
        static string BuildFilePathFailsafe(string directory, string lockName)
        {
            // Takes characters 6 to 25 of the same Base64 text, which lie before the trailing '=',
            // and builds a hidden name such as ".Event.<20 chars>.lock" beside the normal .lock
            // file.
            string sha256 = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(lockName))).
                Substring(6, 20).Replace('/', '_').Replace('+', '-');
            string filename = string.Format(".{0}.{1}.lock", directory, sha256);
            return Path.Combine(BuildFilePath(directory), filename);
        }

        /// <summary>
        /// A Time of 0 in a layout means "never stamped" and skips the staleness test, so a real
        /// tick of 0 is moved to 1. Times are compared by subtraction, which stays correct when the
        /// counter wraps.
        /// </summary>
        int ComputeTime()
        {
            int time = Native.GetTickCount();
            if (time == 0) { time = 1; }
            return time;
        }

        /// <summary>
        /// A manual-reset event whose state lives in a 16-byte shared record; the local
        /// ManualResetEvent is brought in line with that record on every Update.
        /// </summary>
        sealed class DefaultEvent : SystemEvent
        {
            bool isFirstInstance; ManualResetEvent @event; DefaultIPC defaultIPC; object eventObject;

            public DefaultEvent(DefaultIPC defaultIPC, string name) : base(name)
            {
                if (defaultIPC == null) { throw new ArgumentNullException(); }
                this.defaultIPC = defaultIPC;
                this.@event = new ManualResetEvent(false);
                // The reference is added before registering, so the first poll or notification
                // already finds a live record.
                Update(AddReference, false);
                defaultIPC.Register(new Action(IPCNotification), out eventObject,
                    BuildFilePathNormal(eventFolderName, Name), BuildFilePathFailsafe(eventFolderName, Name));
            }

            public override void Dispose()
            {
                // @event doubles as the disposed flag. Unregistering first stops further
                // IPCNotification calls before the reference is dropped and the handle closed.
                if (@event != null)
                {
                    defaultIPC.Unregister(ref eventObject);
                    Update(RemoveReference, false);
                    @event.Close();
                    @event = null;
                }
            }

            /// <summary>
            /// Runs from the polling thread and, on Linux, when the file's watch fires. Even when
            /// Heartbeat declines to write, Update copies the shared set state into the local
            /// handle, which is how a Set or Reset from another process reaches WaitHandle.
            /// </summary>
            void IPCNotification()
            {
                Update(Heartbeat, false);
            }

            public override void Set()
            {
                // Only Set and Reset pass signal as true, and a signal is sent only when the
                // change actually rewrote the record.
                Update(MarkSet, true);
            }

            public override void Reset()
            {
                Update(MarkReset, true);
            }

            void Write(Func<byte[], bool> callback)
            {
                defaultIPC.IPCWrite(eventFolderName, Name, 16, callback);
            }

            /// <summary>
            /// Decodes Time, References, Generation and SetGeneration from offsets 0, 4, 8 and 12.
            /// It zeroes the record when no references remain or its stamp is 10 s or more away in
            /// either direction. Example: now 25000 and Time 14000 give age 11000, so the record is
            /// reset and counting restarts from 0.
            /// </summary>
            void Update(Func<EventLayout, EventLayout?> change, bool signal = false)
            {
                Write(bytes =>
                {
                    int time = defaultIPC.ComputeTime();
                    EventLayout layout = default(EventLayout);
                    layout.Time = BitConverter.ToInt32(bytes, 0);
                    layout.References = BitConverter.ToInt32(bytes, 4);
                    layout.Generation = BitConverter.ToInt32(bytes, 8);
                    layout.SetGeneration = BitConverter.ToInt32(bytes, 12);
                    if (layout.References <= 0) { layout = default(EventLayout); }

                    int age = time - layout.Time;
                    if (layout.Time != 0)
                    {
                        if (age >= 10000 || age <= -10000) { layout = default(EventLayout); }
                    }

                    EventLayout? newLayout = change(layout);
                    if (!newLayout.HasValue)
                    {
                        // When change declines, nothing new is stored, yet the local handle still
                        // follows the state just read.
                        SetLocalState(layout.Generation == layout.SetGeneration);
                        return false;
                    }

                    EventLayout value = newLayout.Value;
                    Array.Copy(BitConverter.GetBytes(value.Time), 0, bytes, 0, 4);
                    Array.Copy(BitConverter.GetBytes(value.References), 0, bytes, 4, 4);
                    Array.Copy(BitConverter.GetBytes(value.Generation), 0, bytes, 8, 4);
                    Array.Copy(BitConverter.GetBytes(value.SetGeneration), 0, bytes, 12, 4);
                    // The event is set when Generation equals SetGeneration, so a zeroed record,
                    // with both at 0, reads as set.
                    SetLocalState(value.Generation == value.SetGeneration);
                    return signal;
                });
            }

            void SetLocalState(bool isSet)
            {
                if (isSet)
                {
                    @event.Set();
                    return;
                }
                @event.Reset();
            }

            public override bool IsFirstInstance
            {
                get { return isFirstInstance; }
            }

            public override WaitHandle WaitHandle
            {
                get { return @event; }
            }

            /// <summary>
            /// This is the first instance when the count was 0 before the increment, including a
            /// record just discarded as stale.
            /// </summary>
            EventLayout? AddReference(EventLayout layout)
            {
                if (layout.References == 0) { isFirstInstance = true; }
                layout.References += 1;
                layout.Time = defaultIPC.ComputeTime();
                return layout;
            }

            /// <summary>
            /// Time is not restamped here. Once the count reaches 0, the next reader treats the
            /// record as empty.
            /// </summary>
            static EventLayout? RemoveReference(EventLayout layout)
            {
                layout.References -= 1;
                return layout;
            }

            /// <summary>
            /// The elapsed time is compared unsigned, so a stamp ahead of the current tick counts
            /// as old. Example: Time 4500 and now 5000 give 500 &lt; 1000, so nothing is written;
            /// at 5600 it is restamped. Polling every 100 ms thus renews the stamp about once a
            /// second, well inside the 10 s limit.
            /// </summary>
            EventLayout? Heartbeat(EventLayout layout)
            {
                int time = defaultIPC.ComputeTime();
                if ((uint)(time - layout.Time) < (uint)1000) { return null; }
                layout.Time = time;
                return layout;
            }

            /// <summary>
            /// Catches SetGeneration up to Generation, and returns null when it is already set so
            /// no write or signal occurs. Example: {Generation 4, SetGeneration 3} becomes {4, 4}.
            /// </summary>
            EventLayout? MarkSet(EventLayout layout)
            {
                if (layout.SetGeneration == layout.Generation) { return null; }
                layout.SetGeneration = layout.Generation;
                layout.Time = defaultIPC.ComputeTime();
                return layout;
            }

            /// <summary>
            /// Starts a new generation so the two counters differ; {3, 3} becomes {4, 3}, which
            /// reads as reset. It returns null when the event is already reset.
            /// </summary>
            EventLayout? MarkReset(EventLayout layout)
            {
                if (layout.SetGeneration != layout.Generation) { return null; }
                layout.Generation += 1;
                layout.Time = defaultIPC.ComputeTime();
                return layout;
            }

            struct EventLayout
            {
                public int Time;
                public int References;
                public int Generation;
                public int SetGeneration;
            }
        }

        /// <summary>
        /// A cross-process lock kept in a 28-byte record. The holder is identified by a Guid made
        /// per instance, and writes never signal, so waiters find a release by polling.
        /// </summary>
        sealed class DefaultMutex : SystemMutex
        {
            bool isFirstInstance; Guid thisOwner; DefaultIPC defaultIPC; object eventObject;

            public DefaultMutex(DefaultIPC defaultIPC, string name) : base(name)
            {
                if (defaultIPC == null) { throw new ArgumentNullException(); }
                this.thisOwner = Guid.NewGuid();
                this.defaultIPC = defaultIPC;
                Update(AddReference);
                // Null names mean no platform watch is added; the polling thread alone keeps this
                // record fresh.
                defaultIPC.Register(new Action(IPCNotification), out eventObject, null, null);
            }

            public override void Dispose()
            {
                // Unregister nulls eventObject, so a repeated Dispose does nothing.
                if (eventObject == null) { return; }
                defaultIPC.Unregister(ref eventObject);
                Update(RemoveReference);
            }

            /// <summary>
            /// Refresh changes nothing, but Update still writes the current Time, and OwnerTime too
            /// if this instance holds the lock, which keeps both the record and the ownership from
            /// being judged stale.
            /// </summary>
            void IPCNotification()
            {
                Update(Refresh);
            }

            /// <summary>
            /// Tries once, then again after each 100 ms sleep. Elapsed time and timeout are
            /// compared unsigned, so a negative timeout such as -1 never expires and a timeout of 0
            /// still gets one try. Example: start 1000 and timeout 250 give attempts near 1000,
            /// 1100 and 1200; at 1300 the elapsed 300 exceeds 250 and it returns false.
            /// </summary>
            protected override bool TryLockImpl(int timeout)
            {
                int startTime = defaultIPC.ComputeTime();
                int time;
                do
                {
                    bool acquired = false;
                    Update(layout =>
                    {
                        if (layout.Owner != Guid.Empty)
                        {
                            // Asking again for a lock this same instance already holds throws
                            // instead of waiting on itself.
                            if (layout.Owner == thisOwner) { throw new InvalidOperationException("Attempted to wait on our own lock signal."); }
                            return null; // Somebody else has it.
                        }

                        layout.Owner = thisOwner;
                        acquired = true;
                        return layout;
                    });
                    if (acquired) { return true; }

                    Thread.Sleep(100);
                    time = defaultIPC.ComputeTime();
                }
                while ((uint)(time - startTime) <= (uint)timeout);
                return false;
            }

            protected override void UnlockImpl()
            {
                Update(Release);
            }

            void Write(Func<byte[], bool> callback)
            {
                defaultIPC.IPCWrite(mutexFolderName, Name, 28, callback);
            }

            /// <summary>
            /// Decodes Time, References, OwnerTime and the owner Guid from offsets 0, 4, 8 and 12
            /// to 27, and zeroes a record without references or stale by 10 s. A holder whose
            /// OwnerTime is 10 s old loses ownership before change runs. Every write then stamps
            /// Time, and OwnerTime when this instance owns the lock. It always returns false, so no
            /// signal is sent.
            /// </summary>
            void Update(Func<MutexLayout, MutexLayout?> change)
            {
                Write(bytes =>
                {
                    int time = defaultIPC.ComputeTime();
                    MutexLayout layout = default(MutexLayout);
                    layout.Time = BitConverter.ToInt32(bytes, 0);
                    layout.References = BitConverter.ToInt32(bytes, 4);
                    layout.OwnerTime = BitConverter.ToInt32(bytes, 8);
                    byte[] ownerBytes = new byte[16];
                    Array.Copy(bytes, 12, ownerBytes, 0, ownerBytes.Length);
                    layout.Owner = new Guid(ownerBytes);
                    if (layout.References <= 0) { layout = default(MutexLayout); }

                    int age = time - layout.Time;
                    if (layout.Time != 0)
                    {
                        if (age >= 10000 || age <= -10000) { layout = default(MutexLayout); }
                    }

                    // If someone has it but that owner is gone, release it.
                    int ownerAge = time - layout.OwnerTime;
                    // Example: OwnerTime 3000 and now 14000 give ownerAge 11000, so the owner is
                    // cleared and any instance may take the lock.
                    if (layout.Owner != Guid.Empty || layout.OwnerTime != 0)
                    {
                        if (ownerAge >= 10000 || ownerAge < -10000)
                        {
                            layout.Owner = Guid.Empty;
                            layout.OwnerTime = 0;
                        }
                    }

                    MutexLayout? newLayout = change(layout);
                    if (!newLayout.HasValue) { return false; }

                    MutexLayout value = newLayout.Value;
                    value.Time = time;
                    // Only the owning instance renews OwnerTime, so its own polling is what keeps
                    // its hold alive.
                    if (value.Owner == thisOwner) { value.OwnerTime = time; }

                    Array.Copy(BitConverter.GetBytes(value.Time), 0, bytes, 0, 4);
                    Array.Copy(BitConverter.GetBytes(value.References), 0, bytes, 4, 4);
                    Array.Copy(BitConverter.GetBytes(value.OwnerTime), 0, bytes, 8, 4);
                    Array.Copy(value.Owner.ToByteArray(), 0, bytes, 12, 16);
                    return false;
                });
            }

            public override bool IsFirstInstance
            {
                get { return isFirstInstance; }
            }

            MutexLayout? AddReference(MutexLayout layout)
            {
                if (layout.References == 0) { isFirstInstance = true; }
                layout.References += 1;
                return layout;
            }

            /// <summary>
            /// Dropping this instance's reference while it holds the lock also releases the lock.
            /// </summary>
            MutexLayout? RemoveReference(MutexLayout layout)
            {
                if (layout.Owner == thisOwner) { layout.Owner = Guid.Empty; }
                layout.References -= 1;
                return layout;
            }

            static MutexLayout? Refresh(MutexLayout layout)
            {
                return layout;
            }

            /// <summary>
            /// Unlocking throws when nobody holds the lock or another instance holds it, for
            /// example after this owner went stale and someone else took over.
            /// </summary>
            MutexLayout? Release(MutexLayout layout)
            {
                if (layout.Owner == Guid.Empty) { throw new InvalidOperationException("HidSharp IPC lock ownership handoff was not performed correctly. This is a bug, please report it."); }
                if (layout.Owner != thisOwner) { throw new InvalidOperationException("HidSharp IPC lock ownership handoff was not performed as expected. This is a bug, please report it."); }
                layout.Owner = Guid.Empty;
                return layout;
            }

            struct MutexLayout
            {
                public int Time;
                public int References;
                public int OwnerTime;
                public Guid Owner;
            }
        }
    }
}
