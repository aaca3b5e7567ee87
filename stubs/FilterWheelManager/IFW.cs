// Stand-in for the IFW serial-port filter wheel of the FilterWheelManager library (see
// FilterWheelManager.cs). The port is really opened on connect and released on disconnect; the
// wheel behind it is simulated, since its command set is unknown.
using System.IO.Ports;

namespace FilterWheelManager
{
    public class IFW : SimulatedWheel
    {
        private SerialPort port;

        public IFW(string portName) : base(portName, 'A') { }

        protected override void Open()
        {
            if (port != null) return;
            var p = new SerialPort(SerialNumber, 19200);
            p.Open();
            port = p;
        }

        protected override void Close()
        {
            port?.Dispose();
            port = null;
        }
    }
}
