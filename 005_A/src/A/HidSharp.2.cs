/*
 * Declares shared small types for namespace A: plain and [Flags] enums whose underlying types fix
 * their storage size, delegate signatures for callbacks over buffers, devices and log messages,
 * and one interface with a read-only device property. Each sealed class here declares only a
 * single static field of its own type. No methods or behavior are defined.
 */
using System;
namespace A
{
	/// <summary>
	/// Backed by uint with sparse values, so casting an arbitrary uint can yield a value that
	/// matches no member, which Enum.IsDefined then rejects.
	/// </summary>
	public enum BUH : uint
	{
		GE = 65537u,
		EE = 65538u,
		XE = 65540u,
		ME = 65541u,
		LE = 65542u,
		VE = 65543u,
		AE = 65544u,
		FE = 65584u,
		BE = 65585u,
		OE = 65586u,
		CE = 65587u,
		TE = 65588u,
		QE = 65589u,
		WE = 65590u,
		YE = 65591u,
		HE = 65592u,
		IE = 65593u,
		KE = 65597u,
		SE = 65598u,
		PE = 65664u,
		NE = 65680u,
		UE = 65681u,
		ZE = 65682u,
		JE = 65683u,
		RE = 458756u,
		DE = 458757u,
		GX = 458758u,
		EX = 458759u,
		XX = 458760u,
		LX = 458761u,
		VX = 458762u,
		AX = 458763u,
		FX = 458764u,
		BX = 458765u,
		OX = 458766u,
		CX = 458767u,
		QX = 458768u,
		WX = 458769u,
		YX = 458770u,
		HX = 458771u,
		IX = 458772u,
		KX = 458773u,
		SX = 458774u,
		PX = 458775u,
		NX = 458776u,
		UX = 458777u,
		ZX = 458778u,
		JX = 458779u,
		DX = 458780u,
		GM = 458781u,
		EM = 458782u,
		XM = 458783u,
		MM = 458784u,
		LM = 458785u,
		VM = 458786u,
		AM = 458787u,
		FM = 458788u,
		BM = 458789u,
		OM = 458790u,
		CM = 458791u,
		TM = 458792u,
		QM = 458793u,
		WM = 458794u,
		YM = 458795u,
		HM = 458796u,
		IM = 458810u,
		KM = 458811u,
		SM = 458812u,
		PM = 458813u,
		NM = 458814u,
		UM = 458815u,
		ZM = 458816u,
		JM = 458817u,
		RM = 458818u,
		GL = 458819u,
		EL = 458820u,
		XL = 458821u,
		ML = 458828u,
		LL = 458840u,
		VL = 458841u,
		AL = 458842u,
		FL = 458843u,
		OL = 458844u,
		CL = 458845u,
		TL = 458846u,
		QL = 458847u,
		WL = 458848u,
		YL = 458849u,
		HL = 458850u,
		IL = 458976u,
		KL = 458977u,
		SL = 458978u,
		PL = 458979u,
		NL = 458980u,
		ZL = 458981u,
		JL = 458982u,
		RL = 458983u,
		GV = 524289u,
		EV = 524290u,
		XV = 524291u,
		MV = 524292u,
		LV = 524293u,
		VV = 589825u,
		AV = 589826u,
		FV = 589827u,
		BV = 589828u,
		OV = 589829u,
		CV = 589830u,
		TV = 589831u,
		QV = 589832u,
		WV = 589833u,
		YV = 589834u,
		HV = 589835u,
		IV = 589836u,
		KV = 589837u,
		SV = 589838u,
		NV = 589839u,
		UV = 589840u,
		ZV = 589841u,
		JV = 589842u,
		RV = 589843u,
		DV = 589844u,
		EA = 589845u,
		XA = 589846u,
		LA = 589847u,
		VA = 589848u,
		BA = 589849u,
		OA = 589850u,
		CA = 589851u,
		QA = 589852u,
		WA = 589853u,
		YA = 589854u,
		HA = 589855u,
		IA = 786433u,
		KA = 786434u,
		SA = 786435u,
		PA = 786436u,
		NA = 786486u,
		UA = 786613u,
		ZA = 786614u,
		JA = 786637u,
		RA = 786658u,
		GF = 786665u,
		EF = 786666u,
		XF = 786834u,
		MF = 9240577u,
		LF = 9240640u,
		VF = 9240641u,
		AF = 9240656u,
		FF = 9240657u,
		BF = 9240658u,
		OF = 9240659u,
		CF = 9240667u,
		TF = 9240668u,
		QF = 9240688u,
		WF = 9240689u,
		HF = 9240690u,
		KF = 9240691u,
		PF = 9240692u,
		NF = 9240693u,
		UF = 9240694u,
		ZF = 9240695u,
		JF = 9240696u,
		RF = 9240704u
	}
	/// <summary>
	/// Numbering starts at 1, so EE through VE are 2 to 6, and default(CEI), which is 0, matches no
	/// member.
	/// </summary>
	public enum CEI
	{
		GE = 1,
		EE,
		XE,
		ME,
		LE,
		VE
	}
	public enum DIH
	{
		GE,
		EE
	}
	public enum DKH
	{
		GE = 1,
		EE,
		XE,
		ME
	}
	public enum DSH
	{
		GE,
		EE
	}
	internal sealed class DXI
	{
		protected internal static readonly DXI GE;
	}
	internal sealed class EMI
	{
		protected internal static readonly EMI GE;
	}
	/// <summary>
	/// Backed by byte, so its twelve members, 0 to 11, each fit in a single byte.
	/// </summary>
	public enum FPH : byte
	{
		GE,
		EE,
		XE,
		ME,
		LE,
		VE,
		AE,
		FE,
		BE,
		OE,
		CE,
		TE
	}
	public enum FUH
	{
		GE,
		EE,
		XE
	}
	internal sealed class GMI
	{
		internal static readonly GMI GE;
	}
	public enum HKH
	{
		GE,
		EE,
		XE
	}
	/// <summary>
	/// Values run 0 to 5, then AE is pinned to 7, so 6 has no name and FE, BE, OE continue at 8, 9,
	/// 10.
	/// </summary>
	public enum HPH : byte
	{
		GE,
		EE,
		XE,
		ME,
		LE,
		VE,
		AE = 7,
		FE,
		BE,
		OE
	}
	public enum IGI
	{
		GE,
		EE,
		XE
	}
	/// <summary>
	/// Lets internal code reach an OHH through the get-only EE property without knowing the
	/// implementing type.
	/// </summary>
	internal interface IIH
	{
		OHH EE
		{
			get;
		}
	}
	public enum IKH : byte
	{
		GE,
		EE,
		XE,
		ME
	}
	internal sealed class IXI
	{
		internal static readonly IXI GE;
	}
	/// <summary>
	/// Receives a ZEI category along with each message string.
	/// </summary>
	public delegate void JEI(ZEI logType, string message);
	internal sealed class JXI
	{
		protected internal static readonly JXI GE;
	}
	internal sealed class KXI
	{
		internal static readonly KXI GE;
	}
	internal sealed class LMI
	{
		protected internal static readonly LMI GE;
	}
	/// <summary>
	/// Takes one OHH and returns a bool, the shape of a predicate over devices.
	/// </summary>
	public delegate bool LUH(OHH device);
	internal sealed class MMI
	{
		protected internal static readonly MMI GE;
	}
	/// <summary>
	/// GE is 0, the empty set, and EE, XE, ME are single bits that can be OR-ed together, for
	/// example EE | ME is 5.
	/// </summary>
	[Flags]
	public enum NEI
	{
		GE = 0,
		EE = 1,
		XE = 2,
		ME = 4
	}
	public delegate void NGI(byte[] buffer, int bitOffset, PGI dataItem, int indexOfDataItem);
	internal sealed class NXI
	{
		protected internal static readonly NXI GE;
	}
	/// <summary>
	/// Starts at 8, so EE to LE are 9 to 12, all within the byte range.
	/// </summary>
	public enum OEI : byte
	{
		GE = 8,
		EE,
		XE,
		ME,
		LE
	}
	internal sealed class OMI
	{
		protected internal static readonly OMI GE;
	}
	public enum OYH : byte
	{
		GE,
		EE,
		XE,
		ME,
		LE,
		VE,
		AE
	}
	[Flags]
	public enum PEI
	{
		GE = 0,
		EE = 1
	}
	internal sealed class PXI
	{
		protected internal static readonly PXI GE;
	}
	public enum QNH
	{
		GE,
		EE,
		XE,
		ME,
		LE
	}
	/// <summary>
	/// Its signature mirrors TSH below: this one maps an object to a byte array, and TSH maps a
	/// byte array back to an object.
	/// </summary>
	public delegate byte[] QSH(object value);
	/// <summary>
	/// Byte-backed flags using all eight bits, so BE is 0x80 and OR-ing every member gives 0xFF,
	/// the full byte.
	/// </summary>
	[Flags]
	public enum RIH : byte
	{
		GE = 0,
		EE = 1,
		XE = 2,
		ME = 4,
		LE = 8,
		VE = 0x10,
		AE = 0x20,
		FE = 0x40,
		BE = 0x80
	}
	internal sealed class RXI
	{
		protected internal static readonly RXI GE;
	}
	internal sealed class SXI
	{
		internal static readonly SXI GE;
	}
	/// <summary>
	/// Ushort-backed flags whose largest combination, EE | XE, is 3.
	/// </summary>
	[Flags]
	public enum TPH : ushort
	{
		GE = 0,
		EE = 1,
		XE = 2
	}
	public delegate object TSH(byte[] buffer);
	public delegate void UGI(FSH dataValue);
	internal sealed class UXI
	{
		protected internal static readonly UXI GE;
	}
	/// <summary>
	/// Flags with no zero member, so default(VJH) or a fully cleared mask formats as 0 rather than
	/// as a name.
	/// </summary>
	[Flags]
	public enum VJH
	{
		GE = 1,
		EE = 2,
		XE = 4
	}
	internal sealed class VMI
	{
		protected internal static readonly VMI GE;
	}
	public enum WIH
	{
		GE,
		EE,
		XE
	}
	/// <summary>
	/// Nine single-bit members up to 0x100, so combining them all gives 0x1FF, well inside the uint
	/// range.
	/// </summary>
	[Flags]
	public enum WNH : uint
	{
		GE = 0u,
		EE = 1u,
		XE = 2u,
		ME = 0x4u,
		LE = 0x8u,
		VE = 0x10u,
		AE = 0x20u,
		FE = 0x40u,
		BE = 0x80u,
		OE = 0x100u
	}
	public enum WPH
	{
		GE,
		EE,
		XE,
		ME,
		LE
	}
	/// <summary>
	/// Starts at -2, so EE is -1, XE is 0 and therefore default(XJH), then ME is 1, LE is 2 and VE
	/// is 3.
	/// </summary>
	public enum XJH
	{
		GE = -2,
		EE,
		XE,
		ME,
		LE,
		VE
	}
	internal sealed class XMI
	{
		protected internal static readonly XMI GE;
	}
	public enum YPH
	{
		GE,
		EE
	}
	public enum ZEI
	{
		GE,
		EE
	}
	internal sealed class ZXI
	{
		internal static readonly ZXI GE;
	}
}
