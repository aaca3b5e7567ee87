using System;

namespace HidSharp.Reports.Encodings
{
    struct SerialSettings
    {
        public static readonly SerialSettings Default;
        static SerialSettings()
        {
            Default = new SerialSettings();
            Default.BaudRate = LMR.FX(440);
            Default.DataBits = LMR.FX(444);
            Default.Parity = (VHR)LMR.FX(448);
            Default.StopBits = LMR.FX(452);
        }

        public int BaudRate;
        public int DataBits;
        public VHR Parity;
        public int StopBits;

        /// <summary>
        /// Validation runs before the lock, so a rejected value never changes state; changed is
        /// only written when the value actually differs, so callers should initialize it
        /// themselves.
        /// </summary>
        public void SetBaudRate(int value, object syncRoot, ref bool changed)
        {
            if (value < LMR.FX(404)) { throw new NotSupportedException(); }

            lock (syncRoot)
            {
                if (BaudRate == value) { return; }
                BaudRate = value;
                changed = LMR.FX(408) != 0;
            }
        }

        public void SetDataBits(int value, object syncRoot, ref bool changed)
        {
            // Data bits must lie within a fixed inclusive range, otherwise NotSupportedException
            // is thrown.
            if (value < LMR.FX(412) || value > LMR.FX(416)) { throw new NotSupportedException(); }

            lock (syncRoot)
            {
                if (DataBits == value) { return; }
                DataBits = value;
                changed = LMR.FX(420) != 0;
            }
        }

        public void SetParity(VHR value, object syncRoot, ref bool changed)
        {
            lock (syncRoot)
            {
                if (Parity == value) { return; }
                Parity = value;
                changed = LMR.FX(424) != 0;
            }
        }

        public void SetStopBits(int value, object syncRoot, ref bool changed)
        {
            if (value < LMR.FX(428) || value > LMR.FX(432)) { throw new NotSupportedException(); }

            lock (syncRoot)
            {
                if (StopBits == value) { return; }
                StopBits = value;
                changed = LMR.FX(436) != 0;
            }
        }
    }
}
