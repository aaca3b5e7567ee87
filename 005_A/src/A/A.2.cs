/*
 * Declares the shared enumerations, the single-field holder classes, an item-provider interface
 * and two callback delegates used across the namespace. The Usage enumeration packs a HID usage
 * page and a usage ID into one 32-bit value. The small option, mode and code enumerations give
 * numbered choices, and two of them are bit flags that can be combined. The delegates fix the
 * signatures for per-item and per-value notifications.
 */
using System;

namespace A
{
    /// <summary>
    /// Sealed holder whose only member is a static readonly Instance field. Being readonly, the
    /// field can be assigned only by a static initializer or a static constructor of this class.
    /// </summary>
    internal sealed class PlatformInstance
    {
        protected internal static readonly PlatformInstance Instance;
    }
    /// <summary>
    /// Each value is (usage page &lt;&lt; 16) | usage ID, as in the USB HID usage tables. The page
    /// is therefore value &gt;&gt; 16 and the ID is value &amp; 0xFFFF. For example, KeyboardA =
    /// 0x070004 gives page 0x07 and ID 0x04.
    /// </summary>
    public enum Usage : uint
    {
        GenericDesktopPointer = 0x010001u,
        GenericDesktopMouse = 0x010002u,
        GenericDesktopJoystick = 0x010004u,
        GenericDesktopGamePad = 0x010005u,
        GenericDesktopKeyboard = 0x010006u,
        GenericDesktopKeypad = 0x010007u,
        GenericDesktopMultiaxisController = 0x010008u,
        GenericDesktopX = 0x010030u,
        GenericDesktopY = 0x010031u,
        GenericDesktopZ = 0x010032u,
        GenericDesktopRx = 0x010033u,
        GenericDesktopRy = 0x010034u,
        GenericDesktopRz = 0x010035u,
        GenericDesktopSlider = 0x010036u,
        GenericDesktopDial = 0x010037u,
        GenericDesktopWheel = 0x010038u,
        GenericDesktopHatSwitch = 0x010039u,
        GenericDesktopStart = 0x01003Du,
        GenericDesktopSelect = 0x01003Eu,
        GenericDesktopSystemControl = 0x010080u,
        GenericDesktopDpadUp = 0x010090u,
        GenericDesktopDpadDown = 0x010091u,
        GenericDesktopDpadRight = 0x010092u,
        GenericDesktopDpadLeft = 0x010093u,

        /// <summary>
        /// The letter IDs are contiguous, from A at 0x04 to Z at 0x1D, so a letter's position is
        /// value - KeyboardA. The digits follow with 0 placed after 9, at 0x27 rather than before
        /// 1.
        /// </summary>
        KeyboardA = 0x070004u,
        KeyboardB = 0x070005u,
        KeyboardC = 0x070006u,
        KeyboardD = 0x070007u,
        KeyboardE = 0x070008u,
        KeyboardF = 0x070009u,
        KeyboardG = 0x07000Au,
        KeyboardH = 0x07000Bu,
        KeyboardI = 0x07000Cu,
        KeyboardJ = 0x07000Du,
        KeyboardK = 0x07000Eu,
        KeyboardL = 0x07000Fu,
        KeyboardM = 0x070010u,
        KeyboardN = 0x070011u,
        KeyboardO = 0x070012u,
        KeyboardP = 0x070013u,
        KeyboardQ = 0x070014u,
        KeyboardR = 0x070015u,
        KeyboardS = 0x070016u,
        KeyboardT = 0x070017u,
        KeyboardU = 0x070018u,
        KeyboardV = 0x070019u,
        KeyboardW = 0x07001Au,
        KeyboardX = 0x07001Bu,
        KeyboardY = 0x07001Cu,
        KeyboardZ = 0x07001Du,
        Keyboard1 = 0x07001Eu,
        Keyboard2 = 0x07001Fu,
        Keyboard3 = 0x070020u,
        Keyboard4 = 0x070021u,
        Keyboard5 = 0x070022u,
        Keyboard6 = 0x070023u,
        Keyboard7 = 0x070024u,
        Keyboard8 = 0x070025u,
        Keyboard9 = 0x070026u,
        Keyboard0 = 0x070027u,
        KeyboardEnter = 0x070028u,
        KeyboardEscape = 0x070029u,
        KeyboardBackspace = 0x07002Au,
        KeyboardTab = 0x07002Bu,
        KeyboardSpacebar = 0x07002Cu,
        KeyboardF1 = 0x07003Au,
        KeyboardF2 = 0x07003Bu,
        KeyboardF3 = 0x07003Cu,
        KeyboardF4 = 0x07003Du,
        KeyboardF5 = 0x07003Eu,
        KeyboardF6 = 0x07003Fu,
        KeyboardF7 = 0x070040u,
        KeyboardF8 = 0x070041u,
        KeyboardF9 = 0x070042u,
        KeyboardF10 = 0x070043u,
        KeyboardF11 = 0x070044u,
        KeyboardF12 = 0x070045u,
        KeyboardDelete = 0x07004Cu,
        /// <summary>
        /// Keypad digits follow the same layout as the main row: 1 through 9 run from 0x59 to 0x61
        /// and 0 comes last at 0x62.
        /// </summary>
        KeypadEnter = 0x070058u,
        Keypad1 = 0x070059u,
        Keypad2 = 0x07005Au,
        Keypad3 = 0x07005Bu,
        Keypad4 = 0x07005Cu,
        Keypad5 = 0x07005Du,
        Keypad6 = 0x07005Eu,
        Keypad7 = 0x07005Fu,
        Keypad8 = 0x070060u,
        Keypad9 = 0x070061u,
        Keypad0 = 0x070062u,
        KeyboardLeftControl = 0x0700E0u,
        KeyboardLeftShift = 0x0700E1u,
        KeyboardLeftAlt = 0x0700E2u,
        KeyboardLeftGui = 0x0700E3u,
        KeyboardRightControl = 0x0700E4u,
        KeyboardRightShift = 0x0700E5u,
        KeyboardRightAlt = 0x0700E6u,
        KeyboardRightGui = 0x0700E7u,

        LedNumLock = 0x080001u,
        LedCapsLock = 0x080002u,
        LedScrollLock = 0x080003u,
        LedCompose = 0x080004u,
        LedKana = 0x080005u,

        /// <summary>
        /// In the button page each ButtonN carries ID N. For example, Button10 is 0x09000A, which
        /// is page 0x09 and ID 10.
        /// </summary>
        Button1 = 0x090001u,
        Button2 = 0x090002u,
        Button3 = 0x090003u,
        Button4 = 0x090004u,
        Button5 = 0x090005u,
        Button6 = 0x090006u,
        Button7 = 0x090007u,
        Button8 = 0x090008u,
        Button9 = 0x090009u,
        Button10 = 0x09000Au,
        Button11 = 0x09000Bu,
        Button12 = 0x09000Cu,
        Button13 = 0x09000Du,
        Button14 = 0x09000Eu,
        Button15 = 0x09000Fu,
        Button16 = 0x090010u,
        Button17 = 0x090011u,
        Button18 = 0x090012u,
        Button19 = 0x090013u,
        Button20 = 0x090014u,
        Button21 = 0x090015u,
        Button22 = 0x090016u,
        Button23 = 0x090017u,
        Button24 = 0x090018u,
        Button25 = 0x090019u,
        Button26 = 0x09001Au,
        Button27 = 0x09001Bu,
        Button28 = 0x09001Cu,
        Button29 = 0x09001Du,
        Button30 = 0x09001Eu,
        Button31 = 0x09001Fu,

        /// <summary>
        /// These literals have no u suffix. As non-negative int constants they convert implicitly
        /// to the uint underlying type, so they still compare equal to values built by shifting the
        /// page.
        /// </summary>
        ConsumerControl = 0x0c0001,
        ConsumerNumericKeyPad = 0x0c0002,
        ConsumerProgrammableButtons = 0x0c0003,
        ConsumerMicrophone = 0x0c0004,
        ConsumerFunctionButtons = 0x0c0036,
        ConsumerScanNextTrack = 0x0c00b5,
        ConsumerScanPreviousTrack = 0x0c00b6,
        ConsumerPlayPause = 0x0c00cd,
        ConsumerMute = 0x0c00e2,
        ConsumerVolumeIncrement = 0x0c00e9,
        ConsumerVolumeDecrement = 0x0c00ea,
        ConsumerCalculator = 0x0c0192,

        /// <summary>
        /// Page 0x8C members are named only by their usage ID in hex. For example, BarCodeScanner5B
        /// carries ID 0x5B.
        /// </summary>
        BarCodeScanner01 = 0x8c0001,
        BarCodeScanner40 = 0x8c0040,
        BarCodeScanner41 = 0x8c0041,
        BarCodeScanner50 = 0x8c0050,
        BarCodeScanner51 = 0x8c0051,
        BarCodeScanner52 = 0x8c0052,
        BarCodeScanner53 = 0x8c0053,
        BarCodeScanner5B = 0x8c005b,
        BarCodeScanner5C = 0x8c005c,
        BarCodeScanner70 = 0x8c0070,
        BarCodeScanner71 = 0x8c0071,
        BarCodeScanner72 = 0x8c0072,
        BarCodeScanner73 = 0x8c0073,
        BarCodeScanner74 = 0x8c0074,
        BarCodeScanner75 = 0x8c0075,
        BarCodeScanner76 = 0x8c0076,
        BarCodeScanner77 = 0x8c0077,
        BarCodeScanner78 = 0x8c0078,
        BarCodeScanner80 = 0x8c0080,
    }
    /// <summary>
    /// Values are implicit, so First is 0 and is also what default(DualOption) yields.
    /// </summary>
    public enum DualOption
    {
        First,
        Second,
    }
    public enum QuintupleOption
    {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
    }
    public enum TripleOption
    {
        First,
        Second,
        Third,
    }
    /// <summary>
    /// There is no zero member, so default(OptionFlags) has no name and prints as "0". Members
    /// combine bitwise; for example, First | Third is 5.
    /// </summary>
    [Flags]
    public enum OptionFlags
    {
        First = 1,
        Second = 2,
        Third = 4,
    }
    public enum QuintupleMode
    {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
    }
    public enum TripleMode
    {
        First,
        Second,
        Third,
    }
    /// <summary>
    /// Byte-backed with implicit values, so each CodeN equals N, from 0 to 11, and every member
    /// fits in one byte.
    /// </summary>
    public enum ByteCode : byte
    {
        Code0,
        Code1,
        Code2,
        Code3,
        Code4,
        Code5,
        Code6,
        Code7,
        Code8,
        Code9,
        Code10,
        Code11,
    }
    /// <summary>
    /// Numbering starts at 1, with Second to Fourth taking 2 to 4. An uninitialized field therefore
    /// holds 0, which is not a defined member and makes Enum.IsDefined return false.
    /// </summary>
    public enum QuadrupleOption
    {
        First = 1,
        Second,
        Third,
        Fourth,
    }
    /// <summary>
    /// Only 8 to 12 are named. The default value 0, or any byte outside that span, is not a defined
    /// member.
    /// </summary>
    public enum ByteRangeCode : byte
    {
        Code8 = 8,
        Code9 = 9,
        Code10 = 10,
        Code11 = 11,
        Code12 = 12,
    }
    internal sealed class PrimarySelector
    {
        internal static readonly PrimarySelector Instance;
    }
    internal sealed class PrimaryManager
    {
        internal static readonly PrimaryManager Instance;
    }
    internal sealed class SecondarySelector
    {
        internal static readonly SecondarySelector Instance;
    }
    internal sealed class SecondaryManager
    {
        protected internal static readonly SecondaryManager Instance;
    }
    internal sealed class TertiarySelector
    {
        protected internal static readonly TertiarySelector Instance;
    }
    /// <summary>
    /// None names the empty set at 0. Note that HasFlag(None) returns true for every value, so a
    /// test for no flags must compare with None directly.
    /// </summary>
    [Flags]
    public enum ModeFlags
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 4,
    }
    /// <summary>
    /// Explicit values 1 to 6 leave 0, the default, undefined, as in QuadrupleOption.
    /// </summary>
    public enum SextupleOption
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5,
        Sixth = 6,
    }
    /// <summary>
    /// Implementers expose a read-only Item of type KZF; the interface itself places no other
    /// requirement on them.
    /// </summary>
    internal interface IItemProvider
    {
        KZF Item { get; }
    }
    internal sealed class TertiaryManager
    {
        protected internal static readonly TertiaryManager Instance;
    }
    internal sealed class QuaternarySelector
    {
        internal static readonly QuaternarySelector Instance;
    }
    internal sealed class QuaternaryManager
    {
        protected internal static readonly QuaternaryManager Instance;
    }
    /// <summary>
    /// The parameters are the raw byte buffer, an offset into it, the NOF item being reported, and
    /// that item's index, in that order.
    /// </summary>
    public delegate void DataItemCallback(Byte[] buffer, Int32 bitOffset, NOF dataItem, Int32 indexOfDataItem);
    /// <summary>
    /// Receives one EVF value per call; nothing else is passed, so any context has to come from the
    /// handler itself.
    /// </summary>
    public delegate void DataValueCallback(EVF dataValue);
}
