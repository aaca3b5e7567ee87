/*
 * Enumeration stored as uint whose member values fall into separate numeric ranges, one range per
 * source line: 65537–65683, 458756–458983, 524289–524293, 589825–589855, 786433–786834 and
 * 9240577–9240704. A member without an explicit value takes the previous value plus one. For
 * example, II becomes 65538, and QI, WI and KI after BI = 65540 become 65541, 65542 and 65543. The
 * values are not one contiguous run: in the second range, EQ = 458796 is followed directly by HQ =
 * 458810. Casting any uint to CSZ compiles even when no member has that value.
 */
namespace A
{
    public enum CSZ : uint
    {
        /// <summary>
        /// The implicit values here stay below the next explicit one, so no two members share a
        /// value, for example CI = 65598 before YI = 65664.
        /// </summary>
        RI = 65537u, II, BI = 65540u, QI, WI, KI, OI, NI = 65584u, GI, XI, AI = 65587u, JI, ZI = 65589u, TI, FI, EI, HI, SI = 65597u, CI, YI = 65664u, DI = 65680u, LI = 65681u, VI, MI,
        RB = 458756u, IB, BB, QB, WB, KB, OB, UB = 458763u, NB, GB = 458765u, XB, AB = 458767u, JB, ZB = 458769u, FB, EB, HB, SB = 458773u, CB, YB, DB = 458776u, LB = 458777u, MB, RQ = 458779u, IQ, BQ = 458781u, QQ, WQ, KQ = 458784u, OQ = 458785u, UQ = 458786u, NQ = 458787u, GQ, XQ = 458789u, AQ, JQ = 458791u, PQ = 458792u, ZQ = 458793u, TQ = 458794u, FQ = 458795u, EQ = 458796u, HQ = 458810u, SQ = 458811u, CQ = 458812u, YQ = 458813u, DQ = 458814u, VQ = 458815u, MQ = 458816u, RW = 458817u, IW, BW, QW, WW, KW = 458828u, OW = 458840u, UW, NW, GW = 458843u, XW, AW = 458845u, JW = 458846u, PW = 458847u, ZW = 458848u, TW = 458849u, FW = 458850u, EW = 458976u, HW = 458977u, SW = 458978u, CW = 458979u, YW = 458980u, DW = 458981u, LW = 458982u, VW = 458983u,
        MW = 524289u, RK = 524290u, IK = 524291u, BK = 524292u, QK = 524293u,
        WK = 589825u, KK = 589826u, UK = 589827u, NK = 589828u, GK = 589829u, XK = 589830u, AK = 589831u, JK = 589832u, PK = 589833u, ZK = 589834u, TK = 589835u, EK = 589836u, HK = 589837u, SK = 589838u, CK = 589839u, YK = 589840u, DK = 589841u, LK = 589842u, VK = 589843u, MK = 589844u,
        RO = 589845u, BO = 589846u, QO = 589847u, WO = 589848u, KO = 589849u, OO = 589850u, UO = 589851u, NO = 589852u, GO = 589853u, XO = 589854u, AO = 589855u,
        JO = 786433u, PO = 786434u, ZO = 786435u, TO = 786436u, FO = 786486u, EO = 786613u, HO = 786614u, SO = 786637u, YO = 786658u, DO = 786665u, LO = 786666u, VO = 786834u,
        MO = 9240577u,
        RU = 9240640u, IU = 9240641u, BU = 9240656u, QU = 9240657u, WU = 9240658u, KU = 9240659u, OU = 9240667u, UU = 9240668u, NU = 9240688u, GU = 9240689u, XU = 9240690u, AU = 9240691u, JU = 9240692u, PU = 9240693u, ZU = 9240694u, TU = 9240695u, FU = 9240696u, EU = 9240704u
    }
}
