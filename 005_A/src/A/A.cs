/*
 * Declares the shared vocabulary for namespace A: plain and [Flags] enums, delegate signatures, a
 * one-property interface and a set of sealed classes, with no executable logic. Enum values come
 * from explicit initializers plus C#'s rule that an uninitialized member is the previous value
 * plus one, so the gaps between runs are deliberate. Each sealed class holds a static readonly
 * field of its own type that nothing here assigns, so it stays null. The delegates fix the
 * callback shapes that other code passes around.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Versioning;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.IO.Ports;
using System.Net.Sockets;
using Microsoft;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace A
{
    /// <summary>
    /// Uninitialized members count up from the last explicit one, so FF is 65538, and TF through NF
    /// are 65541 to 65544 after RF = 65540. Numbers skipped between runs, such as 65539, have no
    /// name, and casting such a uint still produces an unnamed BBU rather than failing.
    /// </summary>
    public enum BBU : uint
    {
        HF = 65537u,
        FF,
        RF = 65540u,
        TF,
        BF,
        DF,
        NF,
        AF = 65584u,
        KF,
        WF,
        VF,
        QF,
        PF,
        UF,
        OF,
        ZF,
        GF,
        JF = 65597u,
        EF,
        LF = 65664u,
        MF = 65680u,
        CF,
        XF,
        HR,
        /// <summary>
        /// The 41 implicit members from FR through ET climb from 458756 to 458796, then LT jumps to
        /// 458810.
        /// </summary>
        FR = 458756u,
        RR,
        TR,
        BR,
        NR,
        SR,
        KR,
        WR,
        VR,
        QR,
        PR,
        YR,
        OR,
        ZR,
        GR,
        IR,
        JR,
        ER,
        LR,
        MR,
        CR,
        XR,
        HT,
        FT,
        RT,
        TT,
        NT,
        AT,
        ST,
        KT,
        WT,
        VT,
        QT,
        PT,
        UT,
        OT,
        ZT,
        GT,
        IT,
        JT,
        ET,
        LT = 458810u,
        XT,
        HB,
        FB,
        RB,
        BB,
        DB,
        NB,
        AB,
        SB,
        KB,
        WB,
        QB = 458828u,
        YB = 458840u,
        UB,
        OB,
        ZB,
        GB,
        IB,
        JB,
        EB,
        LB,
        MB,
        CB,
        XB = 458976u,
        HD,
        FD,
        RD,
        TD,
        BD,
        DD,
        ND,
        AD = 524289u,
        SD,
        KD,
        VD = 524292u,
        QD,
        PD = 589825u,
        YD,
        OD,
        ZD,
        GD,
        JD,
        ED,
        LD,
        CD,
        XD,
        HN,
        FN,
        RN,
        TN,
        BN,
        DN,
        NN,
        AN,
        SN,
        KN,
        WN,
        VN,
        QN,
        PN,
        YN,
        UN,
        ON,
        ZN,
        GN,
        JN,
        EN,
        LN = 786433u,
        MN,
        CN,
        XN,
        HA = 786486u,
        RA = 786613u,
        BA,
        NA = 786637u,
        SA = 786658u,
        KA = 786665u,
        WA,
        VA = 786834u,
        QA = 9240577u,
        PA = 9240640u,
        YA,
        UA = 9240656u,
        OA,
        ZA,
        IA,
        JA = 9240667u,
        EA,
        LA = 9240688u,
        CA,
        XA,
        HS,
        FS,
        RS,
        TS,
        BS,
        NS,
        AS = 9240704u
    }

    /// <summary>
    /// HF has no initializer and there is no static constructor, so it is always null. Every sealed
    /// class in this file follows the same pattern.
    /// </summary>
    internal sealed class BQU
    {
        protected internal static readonly BQU HF;
    }

    /// <summary>
    /// The twelve members run from HF = 0 to QF = 11, all of which fit the byte storage.
    /// </summary>
    public enum BRU : byte
    {
        HF,
        FF,
        RF,
        TF,
        BF,
        DF,
        NF,
        AF,
        KF,
        WF,
        VF,
        QF
    }

    /// <summary>
    /// RF is pinned at 0, so default(CDU) is RF, with TF = 1, BF = 2 and DF = 3 following it and
    /// two negative members before it.
    /// </summary>
    public enum CDU : int
    {
        HF = -2,
        FF = -1,
        RF = 0,
        TF,
        BF,
        DF
    }

    internal sealed class CVU
    {
        protected internal static readonly CVU HF;
    }

    internal sealed class DQU
    {
        protected internal static readonly DQU HF;
    }

    public enum DWU : byte
    {
        /// <summary>
        /// The count starts at 8, so BF is 12, and default(DWU), which is 0, has no name.
        /// </summary>
        HF = 8,
        FF,
        RF,
        TF,
        BF
    }

    internal sealed class EVU
    {
        protected internal static readonly EVU HF;
    }

    /// <summary>
    /// Each member is a single bit of the byte and KF = 128 is the top one, so ORing them all gives
    /// 255. Every byte value is therefore a valid combination, and HF = 0 is the empty set.
    /// </summary>
    [Flags]
    public enum EXY : byte
    {
        HF = 0,
        FF = 1,
        RF = 2,
        TF = 4,
        BF = 8,
        DF = 16,
        NF = 32,
        AF = 64,
        KF = 128
    }

    /// <summary>
    /// There is no zero member, so default(FNU) or a mask with every flag cleared shows as 0 rather
    /// than a name.
    /// </summary>
    [Flags]
    public enum FNU : int
    {
        HF = 1,
        FF = 2,
        RF = 4
    }

    internal sealed class FQU
    {
        protected internal static readonly FQU HF;
    }

    internal sealed class GVU
    {
        protected internal static readonly GVU HF;
    }

    public enum GWU : int
    {
        HF,
        FF
    }

    /// <summary>
    /// A predicate that receives a device and returns true or false for it.
    /// </summary>
    public delegate bool HBU(NCY device);

    internal sealed class HQU
    {
        protected internal static readonly HQU HF;
    }

    internal sealed class IVU
    {
        internal static readonly IVU HF;
    }

    /// <summary>
    /// A callback that receives a GWU category and the text to log.
    /// </summary>
    public delegate void IWU(GWU logType, string message);

    internal sealed class JVU
    {
        protected internal static readonly JVU HF;
    }

    /// <summary>
    /// Turns an object into bytes, the opposite of SFU.
    /// </summary>
    public delegate byte[] KFU(object value);

    public enum KRU : int
    {
        HF,
        FF,
        RF,
        TF,
        BF
    }

    /// <summary>
    /// HF = 0 is the empty mask, and WF = 256 sits above byte range, which the uint storage allows.
    /// </summary>
    [Flags]
    public enum KTU : uint
    {
        HF = 0u,
        FF = 1u,
        RF = 2u,
        TF = 4u,
        BF = 8u,
        DF = 16u,
        NF = 32u,
        AF = 64u,
        KF = 128u,
        WF = 256u
    }

    public enum LFU : int
    {
        HF,
        FF
    }

    public enum LHU : int
    {
        /// <summary>
        /// Counting starts at 1, so TF is 4 and 0 has no name.
        /// </summary>
        HF = 1,
        FF,
        RF,
        TF
    }

    internal sealed class LVU
    {
        protected internal static readonly LVU HF;
    }

    public enum LXY : int
    {
        HF,
        FF
    }

    internal sealed class MVU
    {
        internal static readonly MVU HF;
    }

    public enum NMY : byte
    {
        HF,
        FF,
        RF,
        TF,
        BF,
        DF,
        NF
    }

    /// <summary>
    /// The values run from 1 to 6, and 0 has no name.
    /// </summary>
    public enum NWU : int
    {
        HF = 1,
        FF,
        RF,
        TF,
        BF,
        DF
    }

    /// <summary>
    /// The offset is measured in bits, not bytes, and indexOfDataItem identifies which UKU item is
    /// being handled.
    /// </summary>
    public delegate void OKU(byte[] buffer, int bitOffset, UKU dataItem, int indexOfDataItem);

    internal sealed class OVU
    {
        protected internal static readonly OVU HF;
    }

    [Flags]
    public enum OWU : int
    {
        HF = 0,
        FF = 1,
        RF = 2,
        TF = 4
    }

    public enum PHU : byte
    {
        HF,
        FF,
        RF,
        TF
    }

    internal sealed class PVU
    {
        internal static readonly PVU HF;
    }

    /// <summary>
    /// Implementers only need to expose FF for reading.
    /// </summary>
    internal interface PXY
    {
        NCY FF
        {
            get;
        }
    }

    public enum QHU : int
    {
        HF,
        FF,
        RF
    }

    public enum QKU : int
    {
        HF,
        FF,
        RF
    }

    internal sealed class RQU
    {
        protected internal static readonly RQU HF;
    }

    /// <summary>
    /// Turns bytes back into an object, the opposite of KFU.
    /// </summary>
    public delegate object SFU(byte[] buffer);

    [Flags]
    public enum SRU : ushort
    {
        HF = 0,
        FF = 1,
        RF = 2
    }

    public enum STU : int
    {
        HF,
        FF,
        RF,
        TF,
        BF
    }

    public enum TBU : int
    {
        HF,
        FF,
        RF
    }

    internal sealed class TQU
    {
        protected internal static readonly TQU HF;
    }

    internal sealed class UVU
    {
        internal static readonly UVU HF;
    }

    [Flags]
    public enum UWU : int
    {
        HF = 0,
        FF = 1
    }

    public enum VRU : byte
    {
        HF,
        FF,
        RF,
        TF,
        BF,
        DF,
        /// <summary>
        /// NF = 7 skips 6, so AF = 8, KF = 9 and WF = 10.
        /// </summary>
        NF = 7,
        AF,
        KF,
        WF
    }

    public enum WRU : int
    {
        HF,
        FF
    }

    public enum WXY : int
    {
        HF,
        FF,
        RF
    }

    internal sealed class XVU
    {
        protected internal static readonly XVU HF;
    }

    internal sealed class YVU
    {
        internal static readonly YVU HF;
    }

    /// <summary>
    /// A callback that receives a single BFU value.
    /// </summary>
    public delegate void ZKU(BFU dataValue);

    internal sealed class ZVU
    {
        protected internal static readonly ZVU HF;
    }
}
