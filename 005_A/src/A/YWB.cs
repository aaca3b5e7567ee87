/*
 * Enumerator backed by the native EXB service layer. It lists registered services of two classes
 * and turns them into CFB devices and GWB interconnects; J() supplies COB as its helper. K creates
 * a notification port and a matching dictionary, registers OnServicesChanged twice, attaches the
 * port to the current run loop, runs the action and then EXB.aka(), and detaches afterwards. R
 * reads major and minor version numbers to decide support.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
    internal sealed class YWB : XWB
    {
        public YWB()
        {
        }

        protected override JOB J()
        {
            return new COB();
        }

        // Executes a function on the enumerator thread.
        protected override void K(Action action)
        {
            // The port and the matching dictionary are disposed by using blocks; XWB.F throws with
            // the given message when either handle's get_K() is false.
            using (EXB.GXB port = EXB.J(EXB.aki(IntPtr.Zero, (EXB.ICB)OJN.J(1568))))
            {
                XWB.F(port.get_K(), UJN.J(2958));
                using (EXB.GXB matching = EXB.J(EXB.L(UJN.J(3029))))
                {
                    XWB.F(matching.get_K(), UJN.J(3052));
                    EXB.K(port.get_K(), matching.get_K());
                    // Both registrations use the same handler with a zero context; the handler
                    // only calls QMB.get_L().amj().
                    EXB.J(port.get_K(), new EXB.FCB(OnServicesChanged), IntPtr.Zero);
                    EXB.K(port.get_K(), new EXB.FCB(OnServicesChanged), IntPtr.Zero);
                    IntPtr runLoop = EXB.akc();
                    EXB.G(runLoop);
                    EXB.R(EXB.GXB.K(port), runLoop, EXB.u);
                    try
                    {
                        // The action runs after the port is attached and before EXB.aka(). The
                        // finally detaches the port from the run loop and calls EXB.T on it even
                        // if the action or aka throws.
                        CHN.J(action);
                        EXB.aka();
                    }
                    finally
                    {
                        EXB.F(EXB.GXB.K(port), runLoop, EXB.u);
                        EXB.T(runLoop);
                    }
                }
            }
        }

        private static void OnServicesChanged(IntPtr context, EXB.ZXB notification, IntPtr argument, IntPtr data)
        {
            QMB.get_L().amj();
        }

        /// <summary>
        /// Collects services matching a class name. It builds a matching dictionary, obtains an
        /// iterator, and keeps each entry whose EXB.J lookup returns zero, skipping the rest. An
        /// invalid dictionary or a nonzero iterator status yields an empty array.
        /// </summary>
        private object[] GetServices(string className)
        {
            List<EXB.LXB> services = JTN.J();
            EXB.GXB matching = EXB.J(EXB.L(className));
            if (matching.get_K())
            {
                int iteratorHandle;
                if (EXB.J(OJN.J(1572), EXB.GXB.K(matching), out iteratorHandle) == 0)
                {
                    using (EXB.NXB iterator = EXB.J(iteratorHandle))
                    {
                        while (true)
                        {
                            // Each entry reference is disposed at the end of its pass; the loop
                            // ends when the iterator returns an invalid entry.
                            using (EXB.NXB entry = EXB.J(EXB.G(EXB.NXB.K(iterator))))
                            {
                                if (!entry.get_K())
                                {
                                    break;
                                }
                                EXB.LXB service;
                                if (EXB.J(EXB.NXB.K(entry), UJN.J(3121), out service) == 0)
                                {
                                    IHN.J(services, service);
                                }
                            }
                        }
                    }
                }
            }
            return Enumerable.ToArray<object>(Enumerable.Cast<object>(services));
        }

        protected override object[] L()
        {
            return GetServices(UJN.J(3029));
        }

        protected override object[] H()
        {
            return GetServices(UJN.J(3140));
        }

        protected override bool T(object native, out QXB device)
        {
            device = CFB.GK((EXB.LXB)native);
            // The result compares the null flag with a constant, so the meaning of a missing
            // wrapper rests on OJN.J(1576).
            return (device == null ? 1 : 0) == OJN.J(1576);
        }

        protected override bool G(object native, out QXB interconnect)
        {
            interconnect = GWB.GK((EXB.LXB)native);
            return (interconnect == null ? 1 : 0) == OJN.J(1580);
        }

        public override string Q
        {
            get
            {
                return UJN.J(3175);
            }
        }

        public override bool R
        {
            get
            {
                // Version numbers are read only when the platform check KTN.J(ZTN.J()) equals a
                // constant, and they are used only if both reads return a zero status.
                if ((int)KTN.J(ZTN.J()) == OJN.J(1584))
                {
                    try
                    {
                        IntPtr major;
                        EXB.OCB majorStatus = EXB.J((EXB.VCB)(uint)OJN.J(1588), out major);
                        IntPtr minor;
                        EXB.OCB minorStatus = EXB.J((EXB.VCB)(uint)OJN.J(1592), out minor);
                        if (majorStatus == 0 && minorStatus == 0)
                        {
                            int supported;
                            // A major value at or above one threshold selects one result, and a
                            // major value other than a second constant selects another. Only for
                            // that exact major value does the minor number decide.
                            if (AKN.J(major) >= OJN.J(1596))
                            {
                                supported = OJN.J(1616);
                            }
                            else if (AKN.J(major) != OJN.J(1600))
                            {
                                supported = OJN.J(1612);
                            }
                            else
                            {
                                supported = (AKN.J(minor) < OJN.J(1604) ? 1 : 0) == OJN.J(1608) ? 1 : 0;
                            }
                            return supported != 0;
                        }
                    }
                    catch
                    {
                    }
                }
                // Reached on a different platform, after a failed version read, or after an
                // exception during the reads.
                return OJN.J(1620) != 0;
            }
        }
    }
}
