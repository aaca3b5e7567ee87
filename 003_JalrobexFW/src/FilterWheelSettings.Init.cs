using System.Linq;
using Avalonia.Controls;

namespace Jalrobex.FW
{
    public partial class FilterWheelSettings
    {
        /// <summary>
        /// Shows the serial number and firmware and lists the wheel IDs; selecting the current ID
        /// loads its names through WheelIDCB_SelectionChanged.
        /// </summary>
        private void InitWheelData()
        {
            SerialNumber.Content = "Serial Number: " + FilterWheel.SerialNumber;
            FirmwareVersion.Content = "Firmware: " + FilterWheel.FirmwareVersion;
            var ids = WheelSettings.Children.OfType<ComboBox>().First();
            ids.ItemsSource = FilterWheel.WheelIDs.ToList();
            ids.SelectedItem = FilterWheel.WheelID.ToString();
        }
    }
}
