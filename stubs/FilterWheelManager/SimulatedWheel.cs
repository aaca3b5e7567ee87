// Stand-in for the wheel behaviour of the FilterWheelManager library (see FilterWheelManager.cs):
// a simulated wheel with 0-based positions, timed moves (Position reads -1 while moving), homing,
// an error state while not homed, and wheel and filter names kept per wheel ID in an XML file per
// wheel under <ApplicationData>/FilterWheelManager/Simulator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ASCOM.Tools;

namespace FilterWheelManager
{
    public abstract class SimulatedWheel : IFilterWheelExtensions
    {
        private const int MoveMsPerSlot = 100;
        private const int HomeMs = 300;
        private static readonly string[] Ids = { "A", "B", "C", "D", "E", "F", "G", "H" };

        private readonly object sync = new();
        private readonly XMLProfile store;
        private bool connected, homed;
        private short position, target;
        private DateTime arrival;

        protected SimulatedWheel(string serialNumber, char wheelId)
        {
            SerialNumber = serialNumber;
            WheelID = wheelId;
            store = new XMLProfile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "FilterWheelManager", "Simulator", serialNumber.Replace('/', '_') + ".xml"));
        }

        protected virtual void Open() { }
        protected virtual void Close() { }

        public string SerialNumber { get; }
        public string FirmwareVersion => "SIM 1.0";
        public char WheelID { get; }
        public IEnumerable<string> WheelIDs => Ids;

        public bool Connected
        {
            get { lock (sync) return connected; }
            set
            {
                lock (sync)
                {
                    if (value == connected) return;
                    if (value)
                    {
                        Open();
                        homed = Environment.GetEnvironmentVariable("JALROBEX_FW_SIM_UNHOMED") != "1";
                        position = target = 0;
                        arrival = DateTime.UtcNow;
                    }
                    else Close();
                    connected = value;
                }
            }
        }

        public bool IsHomed { get { lock (sync) return connected && homed; } }

        public string GetErrorMessage() => IsHomed ? "" : "Wheel not homed";

        public short Position
        {
            get
            {
                lock (sync)
                {
                    CheckReady();
                    if (DateTime.UtcNow < arrival) return -1;
                    return position = target;
                }
            }
            set
            {
                lock (sync)
                {
                    CheckReady();
                    if (value < 0 || value >= Names.Length)
                        throw new ArgumentOutOfRangeException(nameof(Position), $"Position {value} is not on this wheel.");
                    var from = DateTime.UtcNow < arrival ? position : target;
                    position = from;
                    target = value;
                    arrival = DateTime.UtcNow.AddMilliseconds(Math.Abs(value - from) * MoveMsPerSlot);
                }
            }
        }

        public async Task GoTo(short newPosition)
        {
            Position = newPosition;
            while (Position != newPosition) await Task.Delay(20);
        }

        public void Home()
        {
            lock (sync)
                if (!connected) throw new InvalidOperationException("The wheel is not connected.");
            Thread.Sleep(HomeMs);
            lock (sync)
            {
                homed = true;
                position = target = 0;
                arrival = DateTime.UtcNow;
            }
        }

        private void CheckReady()
        {
            if (!connected) throw new InvalidOperationException("The wheel is not connected.");
            if (!homed) throw new InvalidOperationException("Wheel not homed");
        }

        public string WheelName => GetWheelName(WheelID);
        public string[] Names => GetFilterNames(WheelID).ToArray();

        public string GetWheelName(char wheelId) => store.GetValue($"WheelName-{wheelId}", $"Wheel {wheelId}");

        // IDs A-E are 5-position wheels, F-H 8-position wheels.
        public IEnumerable<string> GetFilterNames(char wheelId) =>
            Enumerable.Range(0, wheelId >= 'F' ? 8 : 5).Select(i => store.GetValue($"FilterName-{wheelId}-{i}", $"Filter {i + 1}")).ToList();

        public void SaveFilterNames(char wheelId, Dictionary<int, string> names)
        {
            foreach (var kv in names) store.WriteValue($"FilterName-{wheelId}-{kv.Key}", kv.Value);
        }

        public void SaveWheelName(char wheelId, string name) => store.WriteValue($"WheelName-{wheelId}", name);

        public void ResetNames() => store.Clear();

        public void Dispose() => Connected = false;
    }
}
