using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace A
{
    internal sealed partial class ZGP : CZP
    {
        private object _configSyncRoot = new object();
        private DBP.OBP _parameters;
        private DBP.OBP _configPointer;
        private ZZP _configCache = ZZP.FN;
        /// <summary>
        /// Starts as a flag that the settings still need writing, so the constructor's UpdateConfig
        /// call applies them once.
        /// </summary>
        private bool _wasConfigured = DSP.ON(6824) != 0;

        private int _handle;
        private int _readTimeout, _writeTimeout;

        internal ZGP(KQP device) : base(device)
        {
            string path = device.YO();
            // The open runs through DBP.MM, the same wrapper used for every native call in this
            // class.
            int handle = DBP.MM(() => DBP.KM(path, (DBP.GQP)DSP.ON(7920)));
            if (handle < DSP.ON(6828))
            {
                DBP.AQP lastError = (DBP.AQP)Marshal.GetLastWin32Error();
                // One specific error code gets its own exception path; every other failure is
                // reported with the error name.
                if ((int)lastError == DSP.ON(6832))
                {
                    throw XPP.ON(device, MSP.NN(3601) + path + MSP.NN(3680));
                }

                throw XPP.FN((MZP)device, MSP.NN(2562) + lastError.ToString() + MSP.NN(2623));
            }

            int status;

            status = DBP.MM(() => DBP.IM(handle, DBP.TO));
            if (status < DSP.ON(6836))
            {
                // Each failure path releases exactly what was acquired before it, in reverse
                // order.
                DBP.MM(() => DBP.LM(handle));
                throw new System.IO.IOException(MSP.NN(3683));
            }

            status = DBP.MM(() => DBP.AM(handle, out _parameters));
            if (status < DSP.ON(6840))
            {
                DBP.MM(() => DBP.IM(handle, DBP.AO));
                DBP.MM(() => DBP.LM(handle));
                throw new System.IO.IOException(MSP.NN(3766));
            }

            // Keeps the original parameters in _parameters so Dispose can write them back; only
            // the copy is edited.
            _configPointer = _parameters;
            DBP.WM(ref _configPointer);

            // The handle is stored before HD and UpdateConfig run, so Dispose can release it if
            // either of them fails.
            _handle = handle;
            try
            {
                HD();
                UpdateConfig();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the call that swaps out a valid handle closes it, so repeated Dispose runs KM
            // at most once.
            bool isFirstClosure = DSP.ON(6580) != 0;
            try
            {
                lock (_configSyncRoot)
                {
                    // The exchange and the lock together make concurrent Dispose and UpdateConfig
                    // calls see one consistent handle.
                    int handle = Interlocked.Exchange(ref _handle, DSP.ON(6584));
                    if (handle >= DSP.ON(6588))
                    {
                        DBP.MM(() => DBP.GM(handle, DSP.ON(7924), ref _parameters));
                        DBP.MM(() => DBP.IM(handle, DBP.AO));
                        DBP.MM(() => DBP.LM(handle));

                        isFirstClosure = DSP.ON(6592) != 0;
                    }
                }
            }
            catch
            {
            }

            if (isFirstClosure)
            {
                KM();
            }

            VSP.NN(this, disposing);
        }

        public override void Flush()
        {
            int handle = _handle;
            if (handle >= DSP.ON(6596))
            {
                DBP.MM(() => DBP.SM(handle));
            }
        }

        /// <summary>
        /// A negative timeout means no deadline; otherwise the rest of the budget is capped and a
        /// timeout is thrown once it runs out.
        /// </summary>
        private static int CalculateTimeout(int timeoutStart, int timeout)
        {
            int newTimeout;
            if (timeout < DSP.ON(6600))
            {
                newTimeout = DSP.ON(6604);
            }
            else
            {
                // Example: start 1000, timeout 500, now 1300 gives 200 remaining before the cap
                // applies.
                newTimeout = System.Math.Min(DSP.ON(6608), (timeoutStart + timeout) - System.Environment.TickCount);
                if (newTimeout < DSP.ON(6612))
                {
                    throw new TimeoutException(MSP.NN(3243));
                }
            }
            return newTimeout;
        }

        private void UpdateConfig()
        {
            lock (_configSyncRoot)
            {
                int handle = _handle;
                if (handle >= DSP.ON(6756))
                {
                    if (_wasConfigured)
                    {
                        int timeout = _configCache.NN;
                        int readMode = _configCache.ON;
                        RAP waitMode = _configCache.MN;
                        int flags = _configCache.DN;

                        // The timeout is raised to a floor value before being passed to the native
                        // call.
                        int result = DBP.MM(() => DBP.TM(ref _configPointer, (uint)System.Math.Max(DSP.ON(7936), timeout)));
                        if (result < DSP.ON(6760))
                        {
                            throw new System.IO.IOException(MSP.NN(3498));
                        }

                        uint v = _configPointer.ON;

                        // Each mask clears one field before its new value is ORed in, so an old
                        // setting never survives.
                        v &= (uint)DSP.ON(6764);
                        if (readMode == DSP.ON(6768)) { v |= (uint)DSP.ON(6772); } else { v |= (uint)DSP.ON(6776); }

                        v &= (uint)DSP.ON(6780);
                        if ((int)waitMode == DSP.ON(6784)) { v |= (uint)DSP.ON(6788); }
                        else if ((int)waitMode == DSP.ON(6792)) { v |= (uint)DSP.ON(6796); }

                        v &= (uint)DSP.ON(6800);
                        if (flags == DSP.ON(6804)) { v |= (uint)DSP.ON(6808); }

                        _configPointer.ON = v;

                        result = DBP.MM(() => DBP.GM(handle, DSP.ON(7928), ref _configPointer));
                        if (result < DSP.ON(6812))
                        {
                            throw new System.IO.IOException(MSP.NN(3535));
                        }

                        // The settings are written and then applied; if either step fails the flag
                        // stays set and the next call retries.
                        result = DBP.MM(() => DBP.HM(handle, DSP.ON(7932)));
                        if (result < DSP.ON(6816))
                        {
                            throw new System.IO.IOException(MSP.NN(3570));
                        }

                        _wasConfigured = DSP.ON(6820) != 0;
                    }
                }
            }
        }

        public sealed override int FM
        {
            get { return _configCache.NN; }
            // Setters only change the cache and raise the flag; nothing reaches the device until
            // UpdateConfig runs.
            set { _configCache.EN(value, _configSyncRoot, ref _wasConfigured); }
        }

        public sealed override int NM
        {
            get { return _configCache.ON; }
            set { _configCache.KN(value, _configSyncRoot, ref _wasConfigured); }
        }

        public sealed override RAP OM
        {
            get { return _configCache.MN; }
            set { _configCache.LN(value, _configSyncRoot, ref _wasConfigured); }
        }

        public sealed override int MM
        {
            get { return _configCache.DN; }
            set { _configCache.JN(value, _configSyncRoot, ref _wasConfigured); }
        }

        public sealed override int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public sealed override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }
    }
}
