/*
 * Two-state enums for buttons and LEDs, with zero meaning Released or Off.
 */
namespace HidSharp.Reports
{
    public enum ButtonState
    {
        Released = 0,
        Pressed = 1,
    }

    public enum LedState
    {
        Off = 0,
        On = 1,
    }
}
