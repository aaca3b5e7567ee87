namespace HidSharp.DeviceItems
{
    public abstract class DeviceItem
    {
        public abstract PVR[] GetReports();

        public abstract TLR Device
        {
            get;
        }

        public abstract GUR ReportDescriptor
        {
            get;
        }

        public override string ToString()
        {
            return ReportDescriptor.ToString();
        }

        /// <summary>
        /// Returns null rather than throwing when no report matches the requested type.
        /// </summary>
        public PVR GetReport(GUR type)
        {
            PVR item;
            if (!TryGetReport(type, out item)) { return null; }
            return item;
        }

        public virtual bool CanGetInputOutput(GUR type)
        {
            PVR item; return TryGetReport(type, out item);
        }

        /// <summary>
        /// Scans linearly and returns the first report whose type matches; later duplicates are
        /// ignored.
        /// </summary>
        public virtual bool TryGetReport(GUR type, out PVR item)
        {
            PVR[] allItems = GetReports();
            for (int i = LMR.FX(680); i < allItems.Length; i += LMR.FX(688))
            {
                PVR v = allItems[i];
                if (GUR.XX(v.CX, type)) { item = v; return LMR.FX(684) != 0; }
            }
            item = null; return LMR.FX(692) != 0;
        }
    }
}
