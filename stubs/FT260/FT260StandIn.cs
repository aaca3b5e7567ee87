// Stand-in for an FT260 USB-HID-to-I2C bridge (USB 0x0403/0x71D8, HID interface 0) with an
// FXCore DSP on its I2C bus (FXCoreStandIn.cs). No such device, hidraw or uhid node can be had
// here. It is compiled into the HidSharp library and listed by DeviceList.Local.GetHidDevices
// only when the environment variable FXCORE_STANDIN is set; its value names the file in which the
// chip keeps its state between runs. It answers the reports 002_FXCoreAsm sends: I2C master
// init (feature 0xA1), I2C status (feature 0xC0), I2C write (0xD0-0xDE), I2C read (0xC2 and the
// input report that follows).
using System;
using System.Collections.Generic;
using System.IO;
using HidSharp.IO;

namespace HidSharp.Platform
{
    sealed class FT260StandInManager : HidManager
    {
        public override IEnumerable<HidDevice> GetHidDevices()
        {
            return new HidDevice[] { new FT260StandInDevice() };
        }

        public override bool IsSupported
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FXCORE_STANDIN")); }
        }
    }

    sealed class FT260StandInDevice : HidDevice
    {
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new FT260StandInStream(this, new FXCoreStandIn(Environment.GetEnvironmentVariable("FXCORE_STANDIN")));
        }

        // The interface-0 marker of each platform's path: Linux sysfs ":1.0/", Windows "mi_00", macOS "Interface@0".
        public override string DevicePath { get { return "stubs/FT260/usb1/1-1/1-1:1.0/mi_00/Interface@0"; } }
        public override string GetFileSystemName() { return null; }
        public override string GetManufacturer() { return "FT260 stand-in"; }
        public override string GetProductName() { return "FT260 stand-in"; }
        public override string GetSerialNumber() { return null; }
        public override int GetMaxInputReportLength() { return 64; }
        public override int GetMaxOutputReportLength() { return 64; }
        public override int GetMaxFeatureReportLength() { return 64; }
        public override byte[] GetRawReportDescriptor() { return null; }
        public override int VendorID { get { return 0x0403; } }
        public override int ProductID { get { return 0x71D8; } }
        public override int ReleaseNumberBcd { get { return 0; } }
    }

    sealed class FT260StandInStream : HidStream
    {
        const byte Error = 0x02, AddressNack = 0x04, Idle = 0x20;

        readonly FXCoreStandIn chip;
        readonly Queue<byte[]> input = new Queue<byte[]>();
        readonly List<byte> transaction = new List<byte>();
        bool i2cEnabled;
        int speed;
        byte status = Idle;

        public FT260StandInStream(HidDevice device, FXCoreStandIn chip) : base(device)
        {
            this.chip = chip;
        }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        /// <summary>0xA1 system setting: 0x20 enables the I2C master, 0x22 sets its speed in kHz (LSB first).</summary>
        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            if (buffer[offset] != 0xA1) { throw new IOException("Unknown feature report " + buffer[offset].ToString("X2")); }
            if (buffer[offset + 1] == 0x20) { i2cEnabled = true; }
            if (buffer[offset + 1] == 0x22) { speed = buffer[offset + 2] | (buffer[offset + 3] << 8); }
        }

        /// <summary>
        /// 0xC0 I2C status: [0xC0, status, speed LSB, speed MSB]. It is laid out as the library's own
        /// stream for this platform lays out a feature report: on Linux the caller's report ID stays
        /// at [0] and the report follows from [1] (HidrawStream.GetFeature), elsewhere the report
        /// starts at [0].
        /// </summary>
        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            if (buffer[offset] != 0xC0) { throw new IOException("Unknown feature report " + buffer[offset].ToString("X2")); }
            byte[] report = { 0xC0, status, (byte)speed, (byte)(speed >> 8) };
            int at = OperatingSystem.IsLinux() ? 1 : 0;
            Array.Copy(report, 0, buffer, offset + at, Math.Min(report.Length, count - at));
        }

        /// <summary>
        /// 0xD0-0xDE: I2C write [id, address, flag, length, data]; START opens a transaction, STOP
        /// hands it to the addressed slave. 0xC2: I2C read request [id, address, flag, length];
        /// the answer is queued as the input report [id, length, data].
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte id = buffer[offset], address = buffer[offset + 1], flag = buffer[offset + 2], length = buffer[offset + 3];
            if (!i2cEnabled) { throw new IOException("I2C master not initialised"); }
            if (id >= 0xD0 && id <= 0xDE)
            {
                if (length > (id - 0xD0 + 1) * 4 || length > count - 4) { throw new IOException("I2C write report too short for its length"); }
                if ((flag & 0x02) != 0) { transaction.Clear(); }
                for (int i = 0; i < length; i++) { transaction.Add(buffer[offset + 4 + i]); }
                if ((flag & 0x04) != 0) { status = chip.Write(address, transaction.ToArray()) ? Idle : (byte)(Idle | Error | AddressNack); }
            }
            else if (id == 0xC2)
            {
                byte[] data = chip.Read(address, length);
                status = data != null ? Idle : (byte)(Idle | Error | AddressNack);
                if (data == null) { return; }
                byte[] report = new byte[64];
                report[0] = (byte)(0xD0 + (length - 1) / 4);
                report[1] = length;
                Array.Copy(data, 0, report, 2, length);
                input.Enqueue(report);
            }
            else { throw new IOException("Unknown output report " + id.ToString("X2")); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (input.Count == 0) { throw new TimeoutException("No input report."); }
            byte[] report = input.Dequeue();
            int n = Math.Min(report.Length, count);
            Array.Copy(report, 0, buffer, offset, n);
            return n;
        }
    }
}
