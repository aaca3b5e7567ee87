/*
 * Named 32-bit HID usages, each packing a usage page into the upper 16 bits and a usage ID into
 * the lower 16, so one value names a control together with its page. Members are grouped by page:
 * Generic Desktop (0x0001), Keyboard/Keypad (0x0007), LED (0x0008), Button (0x0009), Consumer
 * (0x000C) and Scale (0x008D). Split a value with (uint)u >> 16 for the page and (uint)u & 0xFFFF
 * for the ID; for example, GenericDesktopX, 0x00010030, gives page 0x0001 and ID 0x0030. Other
 * usages can still be held by casting a uint, because the enum is a plain uint.
 */
namespace HidSharp
{
    public enum Usage : uint
    {
        /// <summary>
        /// IDs 0x01 to 0x08 on page 0x0001 name kinds of device, such as pointer, mouse, joystick
        /// and keyboard, while the members that follow name single controls.
        /// </summary>
        GenericDesktopPointer               = 0x00010001,
        GenericDesktopMouse                 = 0x00010002,
        GenericDesktopJoystick              = 0x00010004,
        GenericDesktopGamepad               = 0x00010005,
        GenericDesktopKeyboard              = 0x00010006,
        GenericDesktopKeypad                = 0x00010007,
        GenericDesktopMultiaxisController   = 0x00010008,
        /// <summary>
        /// The axes X, Y and Z and the rotations Rx, Ry and Rz run consecutively from ID 0x30 to
        /// 0x35, so the axis index is ID - 0x30; for Rz, 0x35 - 0x30 = 5.
        /// </summary>
        GenericDesktopX                     = 0x00010030,
        GenericDesktopY                     = 0x00010031,
        GenericDesktopZ                     = 0x00010032,
        GenericDesktopRx                    = 0x00010033,
        GenericDesktopRy                    = 0x00010034,
        GenericDesktopRz                    = 0x00010035,
        GenericDesktopSlider                = 0x00010036,
        GenericDesktopDial                  = 0x00010037,
        GenericDesktopWheel                 = 0x00010038,
        GenericDesktopHatSwitch             = 0x00010039,
        GenericDesktopStart                 = 0x0001003D,
        GenericDesktopSelect                = 0x0001003E,
        GenericDesktopSystemControl         = 0x00010080,
        /// <summary>
        /// The D-pad IDs 0x90 to 0x93 run in the order Up, Down, Right, Left, not clockwise, so any
        /// mapping by offset must follow this order.
        /// </summary>
        GenericDesktopDpadUp                = 0x00010090,
        GenericDesktopDpadDown              = 0x00010091,
        GenericDesktopDpadRight             = 0x00010092,
        GenericDesktopDpadLeft              = 0x00010093,

        /// <summary>
        /// Letters A to Z run consecutively from ID 0x04 to 0x1D, so the letter index is ID - 4;
        /// for example, KeyboardM gives 0x10 - 4 = 12, which is the thirteenth letter.
        /// </summary>
        KeyboardA                           = 0x00070004,
        KeyboardB                           = 0x00070005,
        KeyboardC                           = 0x00070006,
        KeyboardD                           = 0x00070007,
        KeyboardE                           = 0x00070008,
        KeyboardF                           = 0x00070009,
        KeyboardG                           = 0x0007000A,
        KeyboardH                           = 0x0007000B,
        KeyboardI                           = 0x0007000C,
        KeyboardJ                           = 0x0007000D,
        KeyboardK                           = 0x0007000E,
        KeyboardL                           = 0x0007000F,
        KeyboardM                           = 0x00070010,
        KeyboardN                           = 0x00070011,
        KeyboardO                           = 0x00070012,
        KeyboardP                           = 0x00070013,
        KeyboardQ                           = 0x00070014,
        KeyboardR                           = 0x00070015,
        KeyboardS                           = 0x00070016,
        KeyboardT                           = 0x00070017,
        KeyboardU                           = 0x00070018,
        KeyboardV                           = 0x00070019,
        KeyboardW                           = 0x0007001A,
        KeyboardX                           = 0x0007001B,
        KeyboardY                           = 0x0007001C,
        KeyboardZ                           = 0x0007001D,
        /// <summary>
        /// The digit row puts 1 to 9 at 0x1E to 0x26 and 0 last at 0x27. For 1 to 9 the digit is ID
        /// - 0x1D, while 0x27 means 0, not 10.
        /// </summary>
        Keyboard1                           = 0x0007001E,
        Keyboard2                           = 0x0007001F,
        Keyboard3                           = 0x00070020,
        Keyboard4                           = 0x00070021,
        Keyboard5                           = 0x00070022,
        Keyboard6                           = 0x00070023,
        Keyboard7                           = 0x00070024,
        Keyboard8                           = 0x00070025,
        Keyboard9                           = 0x00070026,
        Keyboard0                           = 0x00070027,
        /// <summary>
        /// Enter, Escape, Backspace, Tab and Spacebar sit consecutively at IDs 0x28 to 0x2C.
        /// </summary>
        KeyboardEnter                       = 0x00070028,
        KeyboardEscape                      = 0x00070029,
        KeyboardBackspace                   = 0x0007002A,
        KeyboardTab                         = 0x0007002B,
        KeyboardSpacebar                    = 0x0007002C,
        /// <summary>
        /// F1 to F12 run consecutively from 0x3A to 0x45, so the function number is ID - 0x39; for
        /// F10, 0x43 - 0x39 = 10.
        /// </summary>
        KeyboardF1                          = 0x0007003A,
        KeyboardF2                          = 0x0007003B,
        KeyboardF3                          = 0x0007003C,
        KeyboardF4                          = 0x0007003D,
        KeyboardF5                          = 0x0007003E,
        KeyboardF6                          = 0x0007003F,
        KeyboardF7                          = 0x00070040,
        KeyboardF8                          = 0x00070041,
        KeyboardF9                          = 0x00070042,
        KeyboardF10                         = 0x00070043,
        KeyboardF11                         = 0x00070044,
        KeyboardF12                         = 0x00070045,
        KeyboardDeleteForward               = 0x0007004C,
        /// <summary>
        /// KeypadEnter at 0x58 comes just before the keypad digits. Keypad1 to Keypad9 are 0x59 to
        /// 0x61, and Keypad0 follows at 0x62, matching the layout of the main digit row.
        /// </summary>
        KeypadEnter                         = 0x00070058,
        Keypad1                             = 0x00070059,
        Keypad2                             = 0x0007005A,
        Keypad3                             = 0x0007005B,
        Keypad4                             = 0x0007005C,
        Keypad5                             = 0x0007005D,
        Keypad6                             = 0x0007005E,
        Keypad7                             = 0x0007005F,
        Keypad8                             = 0x00070060,
        Keypad9                             = 0x00070061,
        Keypad0                             = 0x00070062,
        /// <summary>
        /// The eight modifier usages at 0xE0 to 0xE7 are in the same order as the KeyboardModifiers
        /// bits, so the bit is ID - 0xE0; for example, KeyboardRightShift at 0xE5 gives bit 5,
        /// which is KeyboardModifiers.RightShift (1 &lt;&lt; 5 = 32).
        /// </summary>
        KeyboardLeftControl                 = 0x000700E0,
        KeyboardLeftShift                   = 0x000700E1,
        KeyboardLeftAlt                     = 0x000700E2,
        KeyboardLeftGui                     = 0x000700E3,
        KeyboardRightControl                = 0x000700E4,
        KeyboardRightShift                  = 0x000700E5,
        KeyboardRightAlt                    = 0x000700E6,
        KeyboardRightGui                    = 0x000700E7,

        /// <summary>
        /// The LED usages on page 0x0008 run consecutively from 0x01 to 0x05: NumLock, CapsLock,
        /// ScrollLock, Compose, Kana.
        /// </summary>
        LedNumLock                          = 0x00080001,
        LedCapsLock                         = 0x00080002,
        LedScrollLock                       = 0x00080003,
        LedCompose                          = 0x00080004,
        LedKana                             = 0x00080005,

        /// <summary>
        /// The Button page uses the button number itself as the ID, so Button n is 0x00090000 + n;
        /// for example, Button12 is 0x0009000C. The named members run from 1 to 31, and ID 0
        /// matches none of them.
        /// </summary>
        Button1                             = 0x00090001,
        Button2                             = 0x00090002,
        Button3                             = 0x00090003,
        Button4                             = 0x00090004,
        Button5                             = 0x00090005,
        Button6                             = 0x00090006,
        Button7                             = 0x00090007,
        Button8                             = 0x00090008,
        Button9                             = 0x00090009,
        Button10                            = 0x0009000A,
        Button11                            = 0x0009000B,
        Button12                            = 0x0009000C,
        Button13                            = 0x0009000D,
        Button14                            = 0x0009000E,
        Button15                            = 0x0009000F,
        Button16                            = 0x00090010,
        Button17                            = 0x00090011,
        Button18                            = 0x00090012,
        Button19                            = 0x00090013,
        Button20                            = 0x00090014,
        Button21                            = 0x00090015,
        Button22                            = 0x00090016,
        Button23                            = 0x00090017,
        Button24                            = 0x00090018,
        Button25                            = 0x00090019,
        Button26                            = 0x0009001A,
        Button27                            = 0x0009001B,
        Button28                            = 0x0009001C,
        Button29                            = 0x0009001D,
        Button30                            = 0x0009001E,
        Button31                            = 0x0009001F,

        /// <summary>
        /// On the Consumer page, the first four usages take IDs 0x01 to 0x04, and function buttons
        /// and media controls follow at spaced-out IDs.
        /// </summary>
        ConsumerControl                     = 0x000C0001,
        ConsumerNumericKeyPad               = 0x000C0002,
        ConsumerProgrammableButtons         = 0x000C0003,
        ConsumerMicrophone                  = 0x000C0004,
        ConsumerFunctionButtons             = 0x000C0036,
        /// <summary>
        /// The media and volume IDs are not contiguous (0xB5, 0xB6, 0xCD, 0xE2, 0xE9, 0xEA), so
        /// each one must be matched on its own rather than by range.
        /// </summary>
        ConsumerScanNextTrack               = 0x000C00B5,
        ConsumerScanPreviousTrack           = 0x000C00B6,
        ConsumerPlayPause                   = 0x000C00CD,
        ConsumerMute                        = 0x000C00E2,
        ConsumerVolumeIncrement             = 0x000C00E9,
        ConsumerVolumeDecrement             = 0x000C00EA,
        /// <summary>
        /// This ID, 0x0192, is wider than one byte, so the full 16-bit low half must be kept when
        /// the usage is split.
        /// </summary>
        ConsumerALCalculator                = 0x000C0192,

        /// <summary>
        /// On the Scale page, the device usage sits at 0x01, and the data, unit, status and
        /// zero-scale usages are grouped by the upper hex digit of the ID (0x4_, 0x5_, 0x7_, 0x8_).
        /// </summary>
        ScaleWeighingDevice                 = 0x008D0001,
        ScaleDataWeight                     = 0x008D0040,
        ScaleDataScaling                    = 0x008D0041,
        /// <summary>
        /// ScaleWeightUnit at 0x50 heads the unit group. The units follow at 0x51 to 0x53 and at
        /// 0x5B to 0x5C, so a unit cannot be found by adding an offset to one base.
        /// </summary>
        ScaleWeightUnit                     = 0x008D0050,
        ScaleWeightUnitMilligram            = 0x008D0051,
        ScaleWeightUnitGram                 = 0x008D0052,
        ScaleWeightUnitKilogram             = 0x008D0053,
        ScaleWeightUnitOunce                = 0x008D005B,
        ScaleWeightUnitPound                = 0x008D005C,
        /// <summary>
        /// ScaleStatus at 0x70 heads the status values 0x71 to 0x78, which are consecutive, so the
        /// status index is ID - 0x70; for example, ScaleStatusInMotion at 0x73 gives 3.
        /// </summary>
        ScaleStatus                         = 0x008D0070,
        ScaleStatusFault                    = 0x008D0071,
        ScaleStatusStableAtCenterOfZero     = 0x008D0072,
        ScaleStatusInMotion                 = 0x008D0073,
        ScaleStatusWeightStable             = 0x008D0074,
        ScaleStatusUnderZero                = 0x008D0075,
        ScaleStatusOverWeightLimit          = 0x008D0076,
        ScaleStatusRequiresCalibration      = 0x008D0077,
        ScaleStatusRequiresRezeroing        = 0x008D0078,
        ScaleZeroScale                      = 0x008D0080,
    }
}
