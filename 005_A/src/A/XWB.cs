/*
 * Abstract enumerator that reconciles native devices and interconnects with a cache of QXB
 * wrappers. Subclasses list native objects through L and H and wrap a single one through T or G.
 * all() compares the current native list with the cached keys, wraps new ones in parallel on pool
 * threads, drops vanished ones and returns a snapshot of the cache. F() creates the helper that
 * get_F returns, and K runs an action on the enumerator thread; subclasses may replace both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace A
{
    internal abstract class XWB
    {
        private enum ItemKind
        {
            // The device.
            Device,
            // The interconnect.
            Interconnect
        }

        /// <summary>
        /// Cache key pairing a native object with its kind. Equality needs both to match, while the
        /// hash uses only the object, so one object listed under both kinds shares a hash value but
        /// stays two keys.
        /// </summary>
        private struct ItemKey : IEquatable<ItemKey>
        {
            private ItemKind _kind;

            private object _item;

            public override bool Equals(object obj)
            {
                if (obj is ItemKey)
                {
                    return UHN.J(ref this, (ItemKey)obj);
                }
                return OJN.J(1560) != 0;
            }

            public bool Equals(ItemKey other)
            {
                if (Kind == other.Kind)
                {
                    return OHN.J(Item, other.Item);
                }
                return OJN.J(1564) != 0;
            }

            public override int GetHashCode()
            {
                return VHN.J(Item);
            }

            public ItemKind Kind
            {
                get
                {
                    return _kind;
                }
                set
                {
                    _kind = value;
                }
            }

            public object Item
            {
                get
                {
                    return _item;
                }
                set
                {
                    _item = value;
                }
            }
        }

        /// <summary>
        /// Maps each key to its wrapper. Besides caching, it is the object that pool workers in
        /// all() lock on to publish results and to update the shared counter.
        /// </summary>
        private Dictionary<ItemKey, QXB> _items;

        // Synchronizes access.
        private object _syncRoot;

        private JOB _helper;

        protected XWB()
        {
            _items = new Dictionary<ItemKey, QXB>();
            _syncRoot = new object();
        }

        /// <summary>
        /// Creates the helper through the overridable factory J() first, because get_F().J() then
        /// calls into it.
        /// </summary>
        internal void F()
        {
            SetHelper(J());
            get_F().J();
        }

        protected virtual JOB J()
        {
            return new WOB();
        }

        // Executes a function on the enumerator thread.
        protected virtual void K(Action action)
        {
            CHN.J(action);
        }

        /// <summary>
        /// The signal must be a ManualResetEvent; the cast happens inside the action, so a wrong
        /// type fails on the thread that runs it.
        /// </summary>
        internal void F(object signal)
        {
            K(() => AZN.J((ManualResetEvent)signal));
        }

        /// <summary>
        /// Throws the exception built by XHN.J from message when assertion is false.
        /// </summary>
        protected static void F(bool assertion, string message)
        {
            if (!assertion)
            {
                throw XHN.J(message);
            }
        }

        public IEnumerable<QXB> all()
        {
            QXB[] result;
            object syncRoot;
            OKN.J(syncRoot = _syncRoot);
            try
            {
                ItemKey[] current = GetRawItems();
                // Set differences by ItemKey equality: added holds native objects with no cached
                // wrapper, and removed holds cached keys that are no longer reported.
                ItemKey[] added = Enumerable.ToArray<ItemKey>(Enumerable.Except<ItemKey>(current, MHN.J(_items)));
                ItemKey[] removed = Enumerable.ToArray<ItemKey>(Enumerable.Except<ItemKey>(MHN.J(_items), current));
                if (added.Length > OJN.J(1524))
                {
                    int completed = OJN.J(1528);
                    for (int i = OJN.J(1532); i < added.Length; i += OJN.J(1536))
                    {
                        ItemKey key = added[i];
                        // Each new key is wrapped on a pool thread through FHN.J. A key whose
                        // factory reports false is never cached, but the counter still advances
                        // for it.
                        FHN.J(new WaitCallback(state =>
                        {
                            ItemKey pending = (ItemKey)state;
                            QXB item = null;
                            bool created;
                            switch (pending.Kind)
                            {
                                case ItemKind.Device:
                                    created = T(pending.Item, out item);
                                    break;
                                case ItemKind.Interconnect:
                                    created = G(pending.Item, out item);
                                    break;
                                default:
                                    created = OJN.J(5220) != 0;
                                    break;
                            }

                            if (created)
                            {
                                Dictionary<ItemKey, QXB> addLock;
                                OKN.J(addLock = _items);
                                try
                                {
                                    // Writes to _items happen under its own lock because several
                                    // workers can finish at the same time.
                                    RQN.J(_items, pending, item);
                                }
                                finally
                                {
                                    UKN.J(addLock);
                                }
                            }

                            Dictionary<ItemKey, QXB> countLock;
                            OKN.J(countLock = _items);
                            try
                            {
                                // completed is a local captured by every worker and changed only
                                // while the _items lock is held; QEN.J on _items follows each
                                // increment.
                                completed += OJN.J(5224);
                                QEN.J(_items);
                            }
                            finally
                            {
                                UKN.J(countLock);
                            }
                        }), key);
                    }

                    Dictionary<ItemKey, QXB> waitLock;
                    OKN.J(waitLock = _items);
                    try
                    {
                        // Repeats HHN.J on _items until the counter equals the number of added
                        // keys, which happens once every worker has run, whether or not it
                        // produced a wrapper.
                        while (completed != added.Length)
                        {
                            HHN.J(_items);
                        }
                    }
                    finally
                    {
                        UKN.J(waitLock);
                    }
                }

                // Removals follow the additions, all while _syncRoot is held, so two calls to
                // all() do not interleave their updates.
                for (int j = OJN.J(1540); j < removed.Length; j += OJN.J(1544))
                {
                    ItemKey item = removed[j];
                    WHN.J(_items, item);
                }

                // Enumerable.ToArray builds a new array, so the returned snapshot does not change
                // when later calls update the cache.
                result = Enumerable.ToArray<QXB>(YHN.J(_items));
            }
            finally
            {
                UKN.J(syncRoot);
            }
            return result;
        }

        /// <summary>
        /// Builds keys for the current native lists, tagging L() results as devices and H() results
        /// as interconnects, so all() dispatches them to T or G.
        /// </summary>
        private ItemKey[] GetRawItems()
        {
            object[] devices = L();
            IEnumerable<ItemKey> deviceKeys = Enumerable.Select<object, ItemKey>(devices, device =>
            {
                ItemKey key = default(ItemKey);
                key.Item = device;
                key.Kind = ItemKind.Device;
                return key;
            });
            object[] interconnects = H();
            return Enumerable.ToArray<ItemKey>(Enumerable.Concat<ItemKey>(deviceKeys, Enumerable.Select<object, ItemKey>(interconnects, interconnect =>
            {
                ItemKey key = default(ItemKey);
                key.Item = interconnect;
                key.Kind = ItemKind.Interconnect;
                return key;
            })));
        }

        public virtual bool E
        {
            get
            {
                return OJN.J(1548) != 0;
            }
        }

        public JOB get_F()
        {
            return _helper;
        }

        private void SetHelper(JOB value)
        {
            _helper = value;
        }

        /// <summary>
        /// Subclass hooks: L and H list native objects, and T and G wrap one, reporting whether a
        /// wrapper was made.
        /// </summary>
        protected abstract object[] L();
        protected abstract object[] H();
        protected abstract bool T(object native, out QXB device);
        protected abstract bool G(object native, out QXB interconnect);
        public abstract string Q
        {
            get;
        }
        public abstract bool R
        {
            get;
        }
    }
}
