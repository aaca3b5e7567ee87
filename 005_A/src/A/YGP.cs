using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace A
{
    internal sealed partial class YGP : TYP
    {
        private static int _sharedCounter;
        private nint _handle;
        private nint _closeEvent;
        private nint _notificationHandle;
        private nint _reportEvent;
        private JAP.BTP _notificationCallback;

        private Queue<PGP> _stashedReports;
        private Dictionary<ushort, MXP> _reportLookup;
        private int _readTimeout, _writeTimeout;
        private object _readSync = new object();
        private object _writeSync = new object();
        private object _stashSync = new object();

        internal YGP(XQP handle, WZP create) : base(handle, create)
        {
            _closeEvent = JAP.JD();
            _reportEvent = JAP.JD();

            _stashedReports = new Queue<PGP>();
            _reportLookup = new Dictionary<ushort, MXP>();
        }

        /// <summary>
        /// The finalizer closes the stream and then releases the close event.
        /// </summary>
        ~YGP()
        {
            Close();
            bool ignore = JAP.LL(_closeEvent);
        }

        internal unsafe void BD(string path)
        {
            nint fileHandle = JAP.KL(path, (JAP.VIP)DSP.ON(6852), (JAP.ZIP)DSP.ON(6856));
            if (fileHandle == (nint)DSP.ON(6860))
            {
                throw XPP.FN((MZP)ND, MSP.NN(13519) + path + MSP.NN(2623));
            }

            _handle = fileHandle;

            LD();

            var ourReports = new System.Collections.Generic.List<DXP>();
            MXP[] reports = KE.DN();
            for (int i = DSP.ON(6864); i < reports.Length; i += DSP.ON(6868))
            {
                var report = reports[i];
                // Only reports flagged by QN or BN are registered for notification.
                if (!report.QN && !report.BN) { continue; }
                ourReports.Add((DXP)report);
            }

            if (ourReports.Count > DSP.ON(6872))
            {
                // The buffer holds a header plus one fixed-size entry per report; the checked
                // multiply throws instead of overflowing.
                byte* ntp = stackalloc byte[checked(DSP.ON(6876) + DSP.ON(6880) * ourReports.Count)];
                JAP.NTP* information = (JAP.NTP*)ntp;
                (*information).NN = (ushort)ourReports.Count;
                ntp += DSP.ON(6884);

                for (int i = DSP.ON(6888); i < ourReports.Count; i += DSP.ON(6900))
                {
                    var component = ourReports[i];
                    System.Runtime.InteropServices.Marshal.StructureToPtr(component.FN, (System.IntPtr)ntp, DSP.ON(6892) != 0);
                    ntp += DSP.ON(6896);
                    _reportLookup[component.FN.MN] = (MXP)component;
                }

                // The callback is kept in a field so the delegate stays alive while native code
                // can still call it.
                _notificationCallback = ZE;
                int error = JAP.LJ(fileHandle, (JAP.QTP)DSP.ON(6904), information, _notificationCallback,
                    System.IntPtr.Zero, out _notificationHandle, DSP.ON(6908));
                // A nonzero error leaves the stream open, but no notifications are delivered.
                if (error != 0) { _notificationHandle = System.IntPtr.Zero; }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!JD()) { return; }

            // Notifications are unregistered before the close event is set, so no callback runs
            // against a closing stream.
            if (_notificationHandle != System.IntPtr.Zero) { int ignore = JAP.JJ(_notificationHandle, DSP.ON(6912)); }

            bool success = JAP.GL(_closeEvent);

            ZD();

            VSP.NN(this, disposing);
        }

        internal override void JM()
        {
            bool ignore = JAP.LL(ref _handle);
            bool ignore2 = JAP.LL(ref _closeEvent);
            bool ignore3 = JAP.LL(ref _reportEvent);
        }

        public override void QM(MXP reportInfo, byte[] data, int offset, int count, BGP options)
        {
            YUP guard = IUP.ON(YUP.FN, reportInfo, MSP.NN(9656));
            ZAP.ON(reportInfo.VN, MSP.NN(13718));
            JAP.PTP realOptions = ConvertOptions(options);
            QM(reportInfo, data, offset, count, realOptions);
        }

        public override void BM(MXP reportInfo, byte[] data, int offset, int count, BGP options)
        {
            YUP guard = IUP.ON(YUP.FN, reportInfo, MSP.NN(9656));
            ZAP.ON(reportInfo.ZN, MSP.NN(13793));
            JAP.PTP realOptions = ConvertOptions(options);
            // BM differs from QM only by this extra option bit.
            QM(reportInfo, data, offset, count, realOptions | (JAP.PTP)DSP.ON(6952));
        }

        public override bool YM() { lock (_stashSync) { return _stashedReports.Count > DSP.ON(7164); } }

        public override unsafe PGP IM()
        {
            VD();
            nint* wait;
            uint result;
            try
            {
                for (;;)
                {
                    wait = stackalloc nint[DSP.ON(7168)];
                    *wait = _reportEvent;
                    wait[1] = _closeEvent;
                    // Waits for either a report or the close signal, with ReadTimeout as the
                    // limit.
                    result = JAP.SL((uint)DSP.ON(7172), wait, DSP.ON(7176) != 0, JAP.HL(ReadTimeout));
                    switch (result)
                    {
                    // Index 1 is the close event, so a closed stream ends the read with an
                    // exception.
                    case 1: throw YPP.FN();
                    default: throw new System.TimeoutException();
                    case 0:
                        lock (_stashSync)
                        {
                            // The event can be signalled while the queue is empty; it is reset and
                            // the wait starts again.
                            if (_stashedReports.Count == 0)
                            {
                                bool ignore = JAP.AL(_reportEvent);
                                continue;
                            }

                            var report = _stashedReports.Dequeue();
                            // The event is reset once the queue empties, so the next wait blocks
                            // until a new report arrives.
                            if (_stashedReports.Count == 0) { bool ignore2 = JAP.AL(_reportEvent); }
                            return report;
                        }
                    }
                }
            }
            finally
            {
                ZD();
            }
        }

        /// <summary>
        /// Only two option bits are mapped; all other bits in options are dropped.
        /// </summary>
        private static JAP.PTP ConvertOptions(BGP options)
        {
            JAP.PTP realOptions = (JAP.PTP)DSP.ON(7180);
            if (((int)options & DSP.ON(7184)) != 0) { realOptions |= (JAP.PTP)DSP.ON(7188); }
            if (((int)options & DSP.ON(7192)) != 0) { realOptions |= (JAP.PTP)DSP.ON(7196); }
            return realOptions;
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
