/*
 * Serial handshake modes, with None at zero, then XOnXOff and RequestToSend.
 */
namespace HidSharp
{
    public enum SerialHandshake
    {
        None = 0,
        XOnXOff = 1,
        RequestToSend = 2,
    }
}
