/*
 * Implements the file-watch half of SharedFileEventManager with a handle kept in _inotify, one
 * watch descriptor per watched path, and a reader thread that turns descriptor events into
 * callbacks. StartWatching and StopWatching keep _watches, which maps each descriptor to the Watch
 * objects using it. Both run under the base class's SyncRoot, and ReadEvents takes the same lock
 * before it looks up _watches. The handle and the reader thread are created lazily by the first
 * watch that has a file path. Watches without a path are accepted and never receive descriptor
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidSharp.Platform
{
    sealed class InotifyEventManager : SharedFileEventManager
    {
        sealed class Watch
        {
            /// <summary>
            /// Holds the KYW.TF result while the Watch is active and null otherwise. StartWatching
            /// rejects a Watch that already has a value, and StopWatching clears it before any
            /// lookup, so the Watch counts as stopped even if that lookup throws.
            /// </summary>
            internal int? Descriptor;
        }

        /// <summary>
        /// Starting array for a descriptor that has no list yet. StartWatching gives the new entry
        /// its own array through Array.Resize, so this shared static array is never filled in.
        /// </summary>
        static readonly Watch[] NoWatches = new Watch[PAO.FI(4376)];

        int _inotify = -1;
        /// <summary>
        /// Keyed by descriptor, because several Watch objects can be stored under one descriptor
        /// value. Arrays are replaced rather than edited, so a caller holding an old array never
        /// sees it change.
        /// </summary>
        Dictionary<int, Watch[]> _watches;
        Thread _thread;

        /// <summary>
        /// _watches is built before base.LI starts the base callback thread, so it exists before
        /// any Register call can reach StartWatching.
        /// </summary>
        internal override void LI()
        {
            _watches = new Dictionary<int, Watch[]>();
            base.LI();
        }

        protected override object CreateWatch()
        {
            return new Watch();
        }

        protected override void StartWatching(object watch, string filePath, string sharedMemoryName)
        {
            var entry = (Watch)watch;

            if (entry.Descriptor.HasValue) { throw new InvalidOperationException(YAO.AI(8809)); }
            if (filePath != null)
            {
                // Captures whether the reader thread needs starting before any failure below can
                // throw. The thread is started only when this is false, after the watch has been
                // recorded.
                bool started = (_thread == null ? 1 : 0) == PAO.FI(4304);
                // The handle is created on first need and kept for all later watches. A failed
                // creation throws and leaves _inotify below the threshold, so the next call tries
                // again.
                if (_inotify < PAO.FI(4308))
                {
                    _inotify = KYW.DF();
                    if (_inotify < PAO.FI(4308)) { throw new InvalidOperationException(YAO.AI(8876)); }
                }

                int descriptor = KYW.TF(_inotify, filePath, PAO.FI(4312));
                if (descriptor < PAO.FI(4316)) { throw new InvalidOperationException(YAO.AI(8959) + Native.VA().ToString()); }

                Watch[] watches;
                // A descriptor not yet in the map starts from NoWatches. Otherwise the existing
                // array is grown and the new entry goes into its last slots, so earlier watchers
                // on the same descriptor keep receiving events.
                if (!_watches.TryGetValue(descriptor, out watches)) { watches = NoWatches; }
                Array.Resize(ref watches, watches.Length + PAO.FI(4320));
                watches[watches.Length - PAO.FI(4324)] = entry;
                entry.Descriptor = descriptor;
                _watches[descriptor] = watches;

                // The thread reads _inotify once at its start, so it must start only after the
                // handle above exists.
                if (!started)
                {
                    _thread = new Thread(ReadEvents) { IsBackground = PAO.FI(4328) != 0, Name = YAO.AI(9040) };
                    _thread.Start();
                }
            }
        }

        protected override void StopWatching(object watch)
        {
            var entry = (Watch)watch;
            if (entry.Descriptor.HasValue)
            {
                int descriptor = entry.Descriptor.Value;
                entry.Descriptor = null;

                Watch[] watches;
                if (!_watches.TryGetValue(descriptor, out watches)) { throw new InvalidOperationException(YAO.AI(9117)); }

                var removed = new Watch[PAO.FI(4332)];
                removed[PAO.FI(4336)] = entry;
                // Except works as a set difference, so every occurrence of this entry is dropped
                // and the other watchers on the descriptor stay.
                watches = watches.Except(removed).ToArray();

                // The descriptor is handed to KYW.ZF only when its last watcher goes. The map
                // entry is removed first, so the reader thread finds no watchers for it even if ZF
                // then fails.
                if (watches.Length == 0)
                {
                    _watches.Remove(descriptor);
                    if (KYW.ZF(_inotify, descriptor) < PAO.FI(4340)) { throw new InvalidOperationException(YAO.AI(9200)); }
                }
                else
                {
                    _watches[descriptor] = watches;
                }
            }
        }

        protected override void NotifyChanged(FileStream stream, string filePath, string sharedMemoryName)
        {
            // Only filePath is used. The stream and the shared memory name are ignored here.
            Native.YA(() => KYW.XF(filePath, IntPtr.Zero));
        }

        unsafe void ReadEvents()
        {
            // Uses a local copy of the handle, so the loop keeps reading the handle it started
            // with.
            int inotify = _inotify;

            int eventSize = Marshal.SizeOf(typeof(KYW.PYW));
            // The buffer holds one fixed-size record plus extra room for a variable tail. It is on
            // the thread's stack and reused for every read.
            int bufferSize = eventSize + PAO.FI(4348) + PAO.FI(4352);
            byte* buffer = stackalloc byte[bufferSize];
            while (true)
            {
                int length = (int)(long)KYW.AF(inotify, (IntPtr)buffer, (UIntPtr)(ulong)bufferSize);
                // A result below the threshold ends the thread. No further events are delivered
                // after that.
                if (length < PAO.FI(4356)) { return; }

                int offset = PAO.FI(4360);
                // Parses records back to back. Each one is only read while a full fixed-size
                // record still fits before length, so a short tail is skipped.
                while (offset <= length - eventSize)
                {
                    var inotifyEvent = (KYW.PYW)Marshal.PtrToStructure((IntPtr)(buffer + offset), typeof(KYW.PYW));
                    // Each record's size is the fixed part plus its SI tail. checked makes a tail
                    // too large for int throw instead of wrapping the offset.
                    offset += eventSize + checked((int)inotifyEvent.SI);

                    if (((int)inotifyEvent.AI & PAO.FI(4364)) != 0)
                    {
                        // The lock matches the one StartWatching and StopWatching run under, so
                        // _watches and the callback map are not changed while callbacks are looked
                        // up and run.
                        lock (SyncRoot)
                        {
                            Watch[] watches;
                            if (_watches.TryGetValue(inotifyEvent.II, out watches))
                            {
                                for (int index = PAO.FI(4368); index < watches.Length; index += PAO.FI(4372))
                                {
                                    InvokeCallback(watches[index]);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override YYW CreateNative()
        {
            return new KYW();
        }
    }
}
