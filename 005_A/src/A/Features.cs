using System;

namespace A
{
    /// <summary>
    /// Values run from -2 to 3, so code that stores these in an unsigned or byte field cannot hold
    /// the two negative members.
    /// </summary>
    public enum AYP : int
    {
        FN = -2,
        NN = -1,
        ON = 0,
        MN = 1,
        DN = 2,
        EN = 3
    }

    public enum RAP : int
    {
        FN = 0,
        NN = 1,
        ON = 2
    }

    public enum LCP : int
    {
        FN = 0,
        NN = 1
    }

    public enum EUP : int
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 3,
        DN = 4
    }

    public enum VBP : byte
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 3
    }

    public enum KCP : int
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 3,
        DN = 4
    }

    public enum RBP : int
    {
        FN = 0,
        NN = 1,
        ON = 2
    }

    public enum IQP : int
    {
        FN = 0,
        NN = 1
    }

    public enum LQP : int
    {
        FN = 0,
        NN = 1,
        ON = 2
    }

    public enum IPP : int
    {
        FN = 0,
        NN = 1
    }

    /// <summary>
    /// Numbering starts at 1, so default(IBP) is 0 and matches none of the named members.
    /// </summary>
    public enum IBP : int
    {
        FN = 1,
        NN = 2,
        ON = 3,
        MN = 4
    }

    public enum NXP : int
    {
        FN = 0,
        NN = 1,
        ON = 2
    }

    /// <summary>
    /// Flags enum: FN is the empty set and NN, ON and MN are single bits that may be combined.
    /// </summary>
    [Flags]
    public enum BGP : int
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 4
    }

    [Flags]
    public enum YQP : byte
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 4,
        DN = 8,
        EN = 16,
        KN = 32,
        LN = 64,
        JN = 128
    }

    [Flags]
    public enum HYP : int
    {
        FN = 1,
        NN = 2,
        ON = 4
    }

    /// <summary>
    /// Each member after FN is one distinct bit, so up to nine independent options fit in the uint.
    /// </summary>
    [Flags]
    public enum KUP : uint
    {
        FN = 0u,
        NN = 1u,
        ON = 2u,
        MN = 4u,
        DN = 8u,
        EN = 16u,
        KN = 32u,
        LN = 64u,
        JN = 128u,
        RN = 256u
    }

    [Flags]
    public enum ECP : ushort
    {
        FN = 0,
        NN = 1,
        ON = 2
    }

    /// <summary>
    /// Every value packs a 16-bit page in the high half and a 16-bit id in the low half; 458756 is
    /// 7 * 65536 + 4.
    /// </summary>
    public enum OXP : uint
    {
        FN = 65537u,
        NN = 65538u,
        ON = 65540u,
        MN = 65541u,
        DN = 65542u,
        EN = 65543u,
        KN = 65544u,
        LN = 65584u,
        JN = 65585u,
        RN = 65586u,
        VN = 65587u,
        ZN = 65588u,
        QN = 65589u,
        BN = 65590u,
        PN = 65591u,
        CN = 65592u,
        UN = 65593u,
        XN = 65597u,
        YN = 65598u,
        WN = 65664u,
        TN = 65680u,
        AN = 65681u,
        GN = 65682u,
        SN = 65683u,
        HN = 458756u,
        FO = 458757u,
        NO = 458758u,
        OO = 458759u,
        MO = 458760u,
        DO = 458761u,
        EO = 458762u,
        KO = 458763u,
        LO = 458764u,
        JO = 458765u,
        RO = 458766u,
        VO = 458767u,
        ZO = 458768u,
        QO = 458769u,
        BO = 458770u,
        PO = 458771u,
        UO = 458772u,
        XO = 458773u,
        YO = 458774u,
        WO = 458775u,
        TO = 458776u,
        AO = 458777u,
        GO = 458778u,
        SO = 458779u,
        HO = 458780u,
        FM = 458781u,
        NM = 458782u,
        OM = 458783u,
        MM = 458784u,
        EM = 458785u,
        KM = 458786u,
        LM = 458787u,
        JM = 458788u,
        RM = 458789u,
        VM = 458790u,
        ZM = 458791u,
        QM = 458792u,
        BM = 458793u,
        PM = 458794u,
        CM = 458795u,
        UM = 458796u,
        XM = 458810u,
        YM = 458811u,
        IM = 458812u,
        WM = 458813u,
        TM = 458814u,
        AM = 458815u,
        GM = 458816u,
        SM = 458817u,
        HM = 458818u,
        FD = 458819u,
        ND = 458820u,
        OD = 458821u,
        DD = 458828u,
        ED = 458840u,
        KD = 458841u,
        LD = 458842u,
        JD = 458843u,
        RD = 458844u,
        VD = 458845u,
        ZD = 458846u,
        QD = 458847u,
        BD = 458848u,
        PD = 458849u,
        CD = 458850u,
        XD = 458976u,
        YD = 458977u,
        TD = 458978u,
        AD = 458979u,
        GD = 458980u,
        SD = 458981u,
        HD = 458982u,
        FE = 458983u,
        NE = 524289u,
        OE = 524290u,
        ME = 524291u,
        DE = 524292u,
        EE = 524293u,
        KE = 589825u,
        LE = 589826u,
        JE = 589827u,
        RE = 589828u,
        VE = 589829u,
        ZE = 589830u,
        QE = 589831u,
        BE = 589832u,
        PE = 589833u,
        CE = 589834u,
        UE = 589835u,
        XE = 589836u,
        YE = 589837u,
        IE = 589838u,
        WE = 589839u,
        TE = 589840u,
        AE = 589841u,
        GE = 589842u,
        SE = 589843u,
        HE = 589844u,
        NK = 589845u,
        MK = 589846u,
        DK = 589847u,
        EK = 589848u,
        KK = 589849u,
        LK = 589850u,
        JK = 589851u,
        RK = 589852u,
        VK = 589853u,
        ZK = 589854u,
        QK = 589855u,
        BK = 786433u,
        PK = 786434u,
        CK = 786435u,
        UK = 786436u,
        XK = 786486u,
        YK = 786613u,
        IK = 786614u,
        WK = 786637u,
        TK = 786658u,
        AK = 786665u,
        GK = 786666u,
        SK = 786834u,
        HK = 9240577u,
        FL = 9240640u,
        NL = 9240641u,
        OL = 9240656u,
        ML = 9240657u,
        DL = 9240658u,
        EL = 9240659u,
        KL = 9240667u,
        LL = 9240668u,
        JL = 9240688u,
        RL = 9240689u,
        VL = 9240690u,
        ZL = 9240691u,
        QL = 9240692u,
        PL = 9240693u,
        CL = 9240694u,
        XL = 9240695u,
        YL = 9240696u,
        IL = 9240704u,
    }

    public enum NCP : byte
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 3,
        DN = 4,
        EN = 5,
        KN = 6,
        LN = 7,
        JN = 8,
        RN = 9,
        VN = 10,
        ZN = 11,
    }

    /// <summary>
    /// Numbering skips 6, so a cast from 6 yields an unnamed value.
    /// </summary>
    public enum JCP : byte
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 3,
        DN = 4,
        EN = 5,
        KN = 7,
        LN = 8,
        JN = 9,
        RN = 10,
    }

    public enum EVP : byte
    {
        FN = 0,
        NN = 1,
        ON = 2,
        MN = 3,
        DN = 4,
        EN = 5,
        KN = 6,
    }

    /// <summary>
    /// The offset is counted in bits, not bytes, into the buffer.
    /// </summary>
    public delegate void BAP(byte[] buffer, int bitOffset, QAP dataItem, int indexOfDataItem);
    public delegate void PAP(NPP dataValue);
    public delegate object EPP(byte[] buffer);
    public delegate bool GUP(MZP device);
    public delegate byte[] KPP(object value);

    internal interface VQP
    {
        MZP NN { get; }
    }
}
