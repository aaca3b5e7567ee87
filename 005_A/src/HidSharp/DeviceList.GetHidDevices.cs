using System.Collections.Generic;
using System.Linq;
using HidSharp.Platform;

namespace HidSharp
{
    public sealed partial class DeviceList
    {
        /// <summary>
        /// The HID devices the platform backend lists now, filtered by vendor and product ID where
        /// given. With no backend or no devices the list is empty.
        /// </summary>
        public IEnumerable<HidDevice> GetHidDevices(int? vendorID = null, int? productID = null)
        {
            return HidSelector.Instance.GetHidDevices()
                .Where(device => (vendorID == null || device.VendorID == vendorID) &&
                                 (productID == null || device.ProductID == productID))
                .ToList();
        }
    }
}
