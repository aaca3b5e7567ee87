// Stand-in for the DudesCab board links (HID, and serial for debugging): the board is a device
// that can't be had here, and this part only constructs the two links. No device is opened.
using DudesCabConfig.Interfaces;

namespace DudesCabConfig.Desktop.InterfacesImpl;

internal class CardCommunicationHID : ICardCommunication
{
}

internal class CardCommunicationSerial : ICardCommunication
{
}
