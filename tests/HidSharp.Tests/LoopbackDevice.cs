using HidSharp.IO;
using HidSharp.Platform;

namespace HidSharp.Tests;

// Test helper: a HID device whose stream runs on the library's queue logic (SysHidStream) and
// echoes each output report back as an input report; feature reports are kept and read back.
sealed class LoopbackDevice : HidDevice
{
    public const int ReportLength = 8;

    protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => new LoopbackStream(this);
    public override string DevicePath => "loopback:1.0/";
    public override string GetFileSystemName() => null;
    public override string GetManufacturer() => null;
    public override string GetProductName() => null;
    public override string GetSerialNumber() => null;
    public override int GetMaxInputReportLength() => ReportLength;
    public override int GetMaxOutputReportLength() => ReportLength;
    public override int GetMaxFeatureReportLength() => ReportLength;
    public override byte[] GetRawReportDescriptor() => null;
    public override int VendorID => 0x0403;
    public override int ProductID => 0x71D8;
    public override int ReleaseNumberBcd => 0;

    sealed class LoopbackStream : SysHidStream
    {
        readonly Queue<byte[]> _input = new();
        readonly Queue<CommonOutputReport> _output = new();
        byte[] _feature = new byte[0];

        public LoopbackStream(HidDevice device) : base(device)
        {
            HandleInitAndOpen();
            ReadTimeout = WriteTimeout = 200;
            new Thread(Worker) { IsBackground = true }.Start();
        }

        void Worker()
        {
            while (true)
            {
                lock (_output)
                {
                    while (_output.Count == 0) { Monitor.Wait(_output); }
                    var report = _output.Dequeue();
                    if (report.Feature) { _feature = report.Bytes; }
                    else { lock (_input) { _input.Enqueue(report.Bytes); Monitor.PulseAll(_input); } }
                    report.DoneOK = true;
                    report.Done = true;
                    Monitor.PulseAll(_output);
                }
            }
        }

        internal override void HandleFree() { }

        protected override void Dispose(bool disposing)
        {
            if (HandleClose()) { SignalReadClosed(_input); HandleRelease(); }
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => CommonRead(buffer, offset, count, _input);
        public override void Write(byte[] buffer, int offset, int count) => CommonWrite(buffer, offset, count, _output, false, ReportLength);
        public override void SetFeature(byte[] buffer, int offset, int count) => CommonWrite(buffer, offset, count, _output, true, ReportLength);
        public override void GetFeature(byte[] buffer, int offset, int count) => Array.Copy(_feature, 0, buffer, offset, Math.Min(count, _feature.Length));
    }
}
