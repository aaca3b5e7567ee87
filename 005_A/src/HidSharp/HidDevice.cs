namespace HidSharp
{
    /// <summary>
    /// A HID device: its USB IDs, strings, report lengths and descriptor, and a <see cref="HidStream"/> to it.
    /// </summary>
    public abstract class HidDevice : Device
    {
        public new HidStream Open()
        {
            return (HidStream)base.Open();
        }

        public new HidStream Open(OpenConfiguration openConfig)
        {
            return (HidStream)base.Open(openConfig);
        }

        public abstract string GetManufacturer();

        public abstract string GetProductName();

        public abstract string GetSerialNumber();

        /// <summary>
        /// Report lengths count the report ID byte at [0].
        /// </summary>
        public abstract int GetMaxInputReportLength();

        public abstract int GetMaxOutputReportLength();

        public abstract int GetMaxFeatureReportLength();

        public abstract byte[] GetRawReportDescriptor();

        public abstract int VendorID { get; }

        public abstract int ProductID { get; }

        public abstract int ReleaseNumberBcd { get; }
    }
}
