/*
 * Lists devices of three kinds and keeps one cache of created device objects per kind. Each kind
 * pairs an abstract key-listing method with an abstract factory. GetDevices compares the listed
 * keys against the cache, creates the new ones in parallel on the thread pool, drops the ones that
 * have gone and returns a snapshot array. UT picks kinds by bit flags and chains their results.
 * FGA provides the kinds through BUA native calls and wraps QT so that device changes call into
 * YJA while the action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace A
{
    abstract class KGA
    {
        protected KGA()
        {
            // Each kind gets its own gate and dictionary, so refreshing one kind never blocks
            // another.
            _primaryDevices = new DeviceTypeInfo()
            {
                GetDeviceKeys = ET,
                TryCreateDevice = ST,
            };

            _secondaryDevices = new DeviceTypeInfo()
            {
                GetDeviceKeys = NT,
                TryCreateDevice = IT,
            };

            _tertiaryDevices = new DeviceTypeInfo()
            {
                GetDeviceKeys = HT,
                TryCreateDevice = RT,
            };
        }

        internal void OT()
        {
            // Calling OT again replaces GT with a new object from ZB; the previous one is not
            // touched here.
            GT = ZB();
            GT.CB();
        }

        protected virtual LVA ZB()
        {
            return new MWA();
        }

        /// <summary>
        /// The base version runs the action directly; FGA overrides it to run the action between
        /// native setup and teardown.
        /// </summary>
        protected virtual void QT(Action action) { action(); }

        /// <summary>
        /// The handle must be a ManualResetEvent or the cast throws. It is set inside QT, after any
        /// setup that an override performs.
        /// </summary>
        internal void KT(object waitHandle)
            { QT(() => { ((ManualResetEvent)waitHandle).Set(); }); }

        protected static void FT(bool condition, string message)
            { if (!condition) throw new InvalidOperationException(message); }

        public virtual NGA TT()
            { throw new NotSupportedException(); }

        private IEnumerable<EUA> GetDevices(DeviceTypeInfo type)
        {
            EUA[] devices;

            var created = type.Devices;
            var tryCreate = type.TryCreateDevice;
            object gate = type.Gate;
            var getDeviceKeys = type.GetDeviceKeys;
            // The gate serializes refreshes of one kind, so two callers can't create the same key
            // twice.
            lock (gate)
            {
                var keys = getDeviceKeys();
                // Keys are compared with the default equality comparer, so a key must compare
                // equal across calls to be recognised as already created.
                var addedKeys = keys.Except(created.Keys).ToArray();
                var removedKeys = created.Keys.Except(keys).ToArray();

                if (addedKeys.Length > ATL.EB(1840))
                {
                    int completed = ATL.EB(1844);

                    // Runs on pool threads. Every dictionary write and every counter change happen
                    // under lock(created). The counter is bumped even when tryCreate returns
                    // false, so the waiting thread is still woken.
                    WaitCallback createDevice = key =>
                    {
                        EUA newDevice;
                        if (tryCreate(key, out newDevice))
                        {
                            lock (created)
                            {
                                created.Add(key, newDevice);
                                YQL.MB(RTL.BB(12577), key);
                            }
                        }

                        lock (created)
                        {
                            completed += ATL.EB(6920);
                            Monitor.Pulse(created);
                        }
                    };

                    for (int i = ATL.EB(1848); i < addedKeys.Length; i += ATL.EB(1852))
                    {
                        ThreadPool.QueueUserWorkItem(createDevice, addedKeys[i]);
                    }

                    // Waits until each queued key has reported back; Monitor.Wait releases the
                    // lock so the workers can take it.
                    lock (created)
                        while (completed != addedKeys.Length)
                            Monitor.Wait(created);
                }

                // Runs only after all creation work has finished, so no worker is writing to the
                // dictionary at this point.
                for (int i = ATL.EB(1856); i < removedKeys.Length; i += ATL.EB(1860))
                {
                    object key = removedKeys[i];
                    created.Remove(key);
                    YQL.MB(RTL.BB(4467), key);
                }

                // The snapshot is taken inside the gate, so the caller gets a fixed array that
                // later refreshes don't change.
                devices = created.Values.ToArray();
            }
            return devices;
        }

        public IEnumerable<EUA> UT(OWA types)
        {
            var devices = Enumerable.Empty<EUA>();

            // GetDevices is called right away for each matching bit, so every refresh happens
            // during UT. Results are chained in the order secondary, tertiary, primary.
            if (((int)types & ATL.EB(1864)) != 0) { devices = devices.Concat(GetDevices(_secondaryDevices)); }
            if (((int)types & ATL.EB(1868)) != 0) { devices = devices.Concat(GetDevices(_tertiaryDevices)); }
            if (((int)types & ATL.EB(1872)) != 0) { devices = devices.Concat(GetDevices(_primaryDevices)); }

            return devices;
        }

        public virtual bool AT { get { return false; } }

        /// <summary>
        /// Bundles one kind's callbacks with its gate and its cache; the cache object also serves
        /// as the monitor between workers and the refreshing thread.
        /// </summary>
        private sealed class DeviceTypeInfo
        {
            public delegate object[] GetDeviceKeysCallback();
            public delegate bool TryCreateDeviceCallback(object key, out EUA device);

            public GetDeviceKeysCallback GetDeviceKeys;
            public TryCreateDeviceCallback TryCreateDevice;
            public object Gate = new object();
            public Dictionary<object, EUA> Devices = new Dictionary<object, EUA>();
        }

        public LVA GT { get; private set; }

        DeviceTypeInfo _primaryDevices;
        DeviceTypeInfo _secondaryDevices;
        DeviceTypeInfo _tertiaryDevices;

        protected abstract object[] ET();
        protected abstract object[] NT();
        protected abstract object[] HT();
        protected abstract bool ST(object key, out EUA device);
        protected abstract bool IT(object key, out EUA device);
        protected abstract bool RT(object key, out EUA device);
        public abstract string LT { get; }
        public abstract bool PT { get; }
    }

    sealed class FGA : KGA
    {
        public FGA()
        {
        }

        protected override LVA ZB()
        {
            return new BWA();
        }

        protected override void QT(Action action)
        {
            // Creates a native manager and a matching object and throws InvalidOperationException
            // if either is invalid. It registers DeviceChanged for both notifications and
            // schedules the manager on the run loop from BUA.ZE. The action runs first, then
            // BUA.DE, and the finally block unschedules the manager whatever happens.
            using (BUA.QUA manager = BUA.NE(BUA.XM(IntPtr.Zero, (BUA.FFA)ATL.EB(1880))))
            {
                FT(manager.MB, RTL.BB(4528));

                using (BUA.QUA matching = BUA.NE(BUA.KN(RTL.BB(4599))))
                {
                    FT(matching.MB, RTL.BB(4622));
                    var callback = new BUA.AFA(DeviceChanged);

                    BUA.JM(manager.EB, matching.EB);

                    BUA.YM(manager.EB, callback, IntPtr.Zero);
                    BUA.VM(manager.EB, callback, IntPtr.Zero);

                    IntPtr runLoop = BUA.ZE();
                    BUA.MM(runLoop);
                    BUA.WM(BUA.QUA.NB(manager), runLoop, BUA.LT);

                    try
                    {
                        action();
                        BUA.DE();
                    }
                    finally
                    {
                        BUA.ZM(BUA.QUA.NB(manager), runLoop, BUA.LT);
                        BUA.EM(runLoop);
                    }

                    // Keeps the callback delegate reachable until after teardown, so native code
                    // doesn't call back into a collected delegate.
                    GC.KeepAlive(callback);
                }
            }
        }

        /// <summary>
        /// Ignores every argument and only calls DB on YJA.ZB, so any notification leads to the
        /// same handling.
        /// </summary>
        private static void DeviceChanged(IntPtr context, BUA.GFA result, IntPtr sender, IntPtr device)
        {
            YJA.ZB.DB();
        }

        private object[] QueryDevices(string className)
        {
            var devices = new List<BUA.XFA>();

            // Collects one XFA for each matched service that BUA.LN accepts with a zero result. An
            // invalid matching object or a nonzero ON result gives an empty array rather than an
            // error.
            BUA.QUA matching = BUA.NE(BUA.KN(className));
            if (matching.MB)
            {
                int iterator;
                if (BUA.ON(ATL.EB(1884), BUA.QUA.NB(matching), out iterator) == 0)
                {
                    using (BUA.ZFA servIter = BUA.HE(iterator))
                    {
                        // Loops until the iterator yields an invalid service; each service is
                        // disposed at the end of its pass, including the final invalid one.
                        while (true)
                        using (BUA.ZFA service = BUA.HE(BUA.TN(BUA.ZFA.NB(servIter))))
                        {
                            if (!service.MB) break;

                            BUA.XFA iDevice;
                            if (BUA.LN(BUA.ZFA.NB(service), RTL.BB(4691), out iDevice) == 0)
                            {
                                devices.Add(iDevice);
                            }
                        }
                    }
                }
            }

            return devices.Cast<object>().ToArray();
        }

        protected override object[] ET()
        {
            // Returns a new array of ATL length filled with nulls, and ST refuses every key, so no
            // device of this kind is ever created.
            return new object[ATL.EB(1888)];
        }

        protected override object[] NT()
        {
            return QueryDevices(RTL.BB(4599));
        }

        protected override object[] HT()
        {
            return QueryDevices(RTL.BB(4710));
        }

        protected override bool ST(object key, out EUA device)
        {
            device = null;
            return false;
        }

        protected override bool IT(object key, out EUA device)
        {
            device = CXA.CE((BUA.XFA)key);
            // Success is decided by comparing whether CE returned null with an ATL constant; RT
            // does the same with MGA.CE.
            return (device == null ? 1 : 0) == ATL.EB(1892);
        }

        protected override bool RT(object key, out EUA device)
        {
            device = MGA.CE((BUA.XFA)key);
            return (device == null ? 1 : 0) == ATL.EB(1896);
        }

        public override string LT { get { return RTL.BB(4745); } }

        public override bool PT
        {
            get
            {
                // Checks the platform and two version values from BUA.SE. Any exception or nonzero
                // result falls through to a fixed ATL answer.
                if ((int)Environment.OSVersion.Platform == ATL.EB(1900))
                {
                    try
                    {
                        IntPtr numVersion;
                        var result1 = BUA.SE((BUA.KFA)ATL.EB(1904), out numVersion);
                        IntPtr strVersion;
                        var result2 = BUA.SE((BUA.KFA)ATL.EB(1908), out strVersion);

                        if (result1 == 0 && result2 == 0)
                        {
                            long version = (long)numVersion;
                            return (version >= ATL.EB(1912) ? ATL.EB(1932)
                                : version != ATL.EB(1916) ? ATL.EB(1928)
                                : ((long)strVersion < ATL.EB(1920) ? 1 : 0) == ATL.EB(1924) ? 1 : 0) != 0;
                        }
                    }
                    catch { }
                }
                return ATL.EB(1936) != 0;
            }
        }
    }
}
