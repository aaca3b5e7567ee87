/*
 * Runs a watcher loop that reports device changes and supplies device lists and open attempts to
 * the MZR base class. XX builds the native objects, registers OnDevicesChanged twice on them, and
 * publishes the loop handle in the shared static _runLoop under _syncRoot. It then runs the
 * caller's action. StopRunLoop reads that handle under the same lock to end the loop, whether it
 * is reached through LX, process exit or domain unload. GetDeviceKeys enumerates entries matching
 * a kind string, and RX and JX call it with two different kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    internal sealed class MacHidManager : MZR
    {
        /// <summary>
        /// Static, so all instances share one handle. It is zero whenever no loop is running, and
        /// StopRunLoop relies on that.
        /// </summary>
        private static IntPtr _runLoop;
        static object _syncRoot = new object();

        protected override KVR FX()
        {
            return new UDR();
        }

        /// <summary>
        /// Has the EventHandler shape so it can subscribe to ProcessExit and DomainUnload, and LX
        /// calls it directly with nulls. The lock stops XX's finally from clearing and releasing
        /// the handle while JGR.OX is using it.
        /// </summary>
        static void StopRunLoop(object sender, EventArgs e)
        {
            var runLoop = default(IntPtr);
            lock (_syncRoot)
            {
                runLoop = _runLoop;
                if (runLoop == IntPtr.Zero)
                {
                    return;
                }
                JGR.OX(runLoop);
            }
        }

        public override void LX()
        {
            StopRunLoop(null, null);
        }

        protected override void XX(Action run)
        {
            using (var eventPair = JGR.FX(JGR.aef(IntPtr.Zero, (JGR.WPR)LMR.FX(2056))))
            {
                // MZR.DX gets each freshly created object's XX flag together with a message string
                // from GMR. The same check is repeated at 44 for the second object.
                MZR.DX(eventPair.@XX, GMR.FX(5099));
                using (var terminationPending = JGR.FX(JGR.CX(GMR.FX(5170))))
                {
                    MZR.DX(terminationPending.@XX, GMR.FX(5193));

                    // The delegate is kept in a local so the native side can call it through the
                    // loop. GC.KeepAlive at the end keeps it reachable until the teardown in
                    // finally has run.
                    var handler = new JGR.SPR(OnDevicesChanged);
                    JGR.XX(eventPair.@XX, terminationPending.@XX);
                    JGR.FX(eventPair.@XX, handler, IntPtr.Zero);
                    JGR.XX(eventPair.@XX, handler, IntPtr.Zero);
                    var completion = JGR.adz();
                    // The handle goes through JGR.PX and is published under the lock. StopRunLoop
                    // therefore sees either zero or a handle that is ready to use.
                    lock (_syncRoot)
                    {
                        JGR.PX(completion);
                        _runLoop = completion;
                    }
                    JGR.ZX(JGR.OGR.XX(eventPair), completion, JGR.ag);
                    try
                    {
                        // ProcessExit is raised only in the default AppDomain. Other domains get
                        // DomainUnload instead, so shutdown still reaches StopRunLoop.
                        if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                        {
                            AppDomain.CurrentDomain.ProcessExit += StopRunLoop; // For console apps.
                        }
                        else
                        {
                            AppDomain.CurrentDomain.DomainUnload += StopRunLoop;
                        }

                        run();
                        JGR.adx();
                    }
                    finally
                    {
                        // Undoes the registration from 56. _runLoop is reset to zero before JGR.BX
                        // releases the handle, and both happen under the lock, so a late
                        // StopRunLoop finds zero and returns.
                        JGR.YX(JGR.OGR.XX(eventPair), completion, JGR.ag);
                        lock (_syncRoot)
                        {
                            _runLoop = IntPtr.Zero;
                            JGR.BX(completion);
                        }
                    }

                    GC.KeepAlive(handler);
                }
            }
        }

        static void OnDevicesChanged(IntPtr context, JGR.MPR result, IntPtr sender, IntPtr device)
        {
            BSR.JX.agk();
        }

        /// <summary>
        /// Returns an empty array if the matching object's XX flag is false or if the enumeration
        /// call returns nonzero. Otherwise it reads items until one has a false XX flag and keeps
        /// only the keys whose query returns 0. The keys are boxed into an object array.
        /// </summary>
        object[] GetDeviceKeys(string kind)
        {
            var keys = new List<JGR.KPR>();
            var matching = JGR.FX(JGR.CX(kind));
            if (matching.@XX)
            {
                var iterator = default(int);
                var result = JGR.FX(LMR.FX(2060), JGR.OGR.XX(matching), out iterator);
                if (result == 0)
                {
                    using (var deviceInterfaceDetail = JGR.FX(iterator))
                    {
                        while (true)
                        {
                            // Each item is disposed at the end of its own pass, including the last
                            // one that ends the loop.
                            using (var deviceInterfaceData = JGR.FX(JGR.JX(JGR.CGR.XX(deviceInterfaceDetail))))
                            {
                                if (!deviceInterfaceData.@XX)
                                {
                                    break;
                                }

                                var detailData = default(JGR.KPR);
                                if (JGR.FX(JGR.CGR.XX(deviceInterfaceData), GMR.FX(5262), out detailData) == 0)
                                {
                                    keys.Add(detailData);
                                }
                            }
                        }
                    }
                }
            }

            return keys.Cast<object>().ToArray();
        }

        protected override object[] OX()
        {
            // The array length comes from LMR, and every element is null.
            return new object[LMR.FX(2064)];
        }

        protected override object[] RX()
        {
            return this.GetDeviceKeys(GMR.FX(5170));
        }

        protected override object[] JX()
        {
            return this.GetDeviceKeys(GMR.FX(5281));
        }

        /// <summary>
        /// Casting the key to JGR.KPR throws for any other type. The result compares whether IYR.OC
        /// returned null against an LMR constant. GX at 147 does the same with YZR.OC.
        /// </summary>
        protected override bool PX(object key, out PGR device)
        {
            device = IYR.OC((JGR.KPR)key);
            return (device == null ? 1 : 0) == LMR.FX(2068);
        }

        protected override bool GX(object key, out PGR device)
        {
            device = YZR.OC((JGR.KPR)key);
            return (device == null ? 1 : 0) == LMR.FX(2072);
        }

        public override string SX
        {
            get
            {
                return GMR.FX(5316);
            }
        }

        public override bool VX
        {
            get
            {
                // The version queries run only on the platform selected by LMR.FX(2076). Any
                // exception or nonzero query result falls through to the constant at 188.
                if ((int)Environment.OSVersion.Platform == LMR.FX(2076))
                {
                    try
                    {
                        var vmaj = default(IntPtr);
                        var r1 = JGR.FX((JGR.NPR)LMR.FX(2080), out vmaj);

                        var vmin = default(IntPtr);
                        var r2 = JGR.FX((JGR.NPR)LMR.FX(2084), out vmin);

                        if (r1 == 0 && r2 == 0)
                        {
                            // If the major value is at or above the first threshold, one constant
                            // is returned. If it differs from a second value, another constant is
                            // returned. Otherwise the result depends on comparing the minor value.
                            return
                                (vmaj.ToInt64() >= LMR.FX(2088)) ? LMR.FX(2108) != 0 :
                                (vmaj.ToInt64() != LMR.FX(2092)) ? LMR.FX(2104) != 0 :
                                (vmin.ToInt64() < LMR.FX(2096) ? 1 : 0) == LMR.FX(2100);
                        }
                    }
                    catch
                    {
                        // Fail safe.
                    }
                }
                return LMR.FX(2112) != 0;
            }
        }
    }
}
