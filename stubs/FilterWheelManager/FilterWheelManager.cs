// Stand-in for the FilterWheelManager driver library of the HSFW (USB HID) and IFW (serial port)
// filter wheels: the library and the wheels can't be had here, and their wire protocols are unknown.
// It simulates the wheels: JALROBEX_FW_SIM_WHEELS (default 1) sets how many USB wheels are listed,
// JALROBEX_FW_SIM_UNHOMED=1 makes wheels connect un-homed (error state until Home).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ASCOM.Common.DeviceInterfaces;

namespace FilterWheelManager
{
    public enum ConnectionModes { USB, Serial }

    /// <summary>The calls the app makes on either kind of wheel. Positions are 0-based.</summary>
    public interface IFilterWheelExtensions : IFilterWheelV2
    {
        bool IsHomed { get; }
        string GetErrorMessage();
        string WheelName { get; }
        char WheelID { get; }
        string SerialNumber { get; }
        string FirmwareVersion { get; }
        IEnumerable<string> WheelIDs { get; }
        Task GoTo(short position);
        void Home();
        string GetWheelName(char wheelId);
        IEnumerable<string> GetFilterNames(char wheelId);
        void SaveFilterNames(char wheelId, Dictionary<int, string> names);
        void SaveWheelName(char wheelId, string name);
        void ResetNames();
    }

    /// <summary>Lists the USB wheels found (here: the simulated ones).</summary>
    public static class HSFWManager
    {
        private static List<string> serials = new();

        public static IEnumerable<string> SerialNumbers => serials;

        public static class FilterWheels
        {
            public static void RefreshDevices()
            {
                if (!int.TryParse(Environment.GetEnvironmentVariable("JALROBEX_FW_SIM_WHEELS"), out int n)) n = 1;
                serials = Enumerable.Range(1, Math.Max(n, 0)).Select(i => $"SIM{i:D5}").ToList();
            }
        }
    }

    /// <summary>USB wheel, opened by serial number.</summary>
    public class HSFW : SimulatedWheel
    {
        // Odd wheels carry a 5-position wheel (ID A), even ones an 8-position wheel (ID F).
        public HSFW(string serialNumber)
            : base(serialNumber, int.TryParse(serialNumber.TrimStart('S', 'I', 'M'), out int k) && k % 2 == 0 ? 'F' : 'A') { }

        protected override void Open()
        {
            if (!HSFWManager.SerialNumbers.Contains(SerialNumber))
                throw new InvalidOperationException($"No filter wheel with serial number {SerialNumber} found.");
        }
    }
}
