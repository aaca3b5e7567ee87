/*
 * A public abstract view of an item identified by HB, with a flag byte SB. NB searches the array
 * from MB in order for the first element whose BB equals the key under ZXA.RB. IB reports whether
 * any match exists, and RB returns the match or null. Each bool property masks SB with its own
 * table value and compares the result. ToString formats HB and SB through a format string.
 */
namespace A
{
  public abstract class VYA
  {
    protected VYA()
    {
    }

    public override string ToString()
    {
      return string.Format(RTL.BB(7056), (object) this.HB, (object) this.SB);
    }

    public bool IB(ZXA key)
    {
      ZGA match;
      return this.NB(key, out match);
    }

    public ZGA RB(ZXA key)
    {
      ZGA match;
      if (!this.NB(key, out match))
        return (ZGA) null;
      return match;
    }

    public virtual bool NB(ZXA key, out ZGA match)
    {
      // In WYA, MB returns a clone, so the search runs over a snapshot and each call allocates.
      ZGA[] zgaArray = this.MB();
      for (int index = ATL.EB(3644); index < zgaArray.Length; index += ATL.EB(3652))
      {
        ZGA zga = zgaArray[index];
        // The first match wins, so a later duplicate is never returned.
        if (ZXA.RB(zga.BB, key))
        {
          match = zga;
          return ATL.EB(3648) != 0;
        }
      }
      // Set to null on a miss so the out parameter is always assigned.
      match = (ZGA) null;
      return ATL.EB(3656) != 0;
    }

    public bool AB
    {
      get
      {
        // Each flag property masks the byte form of SB and compares it with table values; the
        // properties differ only in the ATL entries they use.
        return ((byte) ((byte) this.SB & ATL.EB(3660)) == ATL.EB(3664) ? 1 : 0) == ATL.EB(3668);
      }
    }

    public bool LB
    {
      get
      {
        return ((byte) ((byte) this.SB & ATL.EB(3672)) == ATL.EB(3676) ? 1 : 0) == ATL.EB(3680);
      }
    }

    public bool OB
    {
      get
      {
        return ((byte) ((byte) this.SB & ATL.EB(3684)) == ATL.EB(3688) ? 1 : 0) == ATL.EB(3692);
      }
    }

    public bool KB
    {
      get
      {
        return ((byte) ((byte) this.SB & ATL.EB(3696)) == ATL.EB(3700) ? 1 : 0) == ATL.EB(3704);
      }
    }

    public bool FB
    {
      get
      {
        return ((byte) ((byte) this.SB & ATL.EB(3708)) == ATL.EB(3712) ? 1 : 0) == ATL.EB(3716);
      }
    }

    public abstract ZXA HB { get; }

    public abstract FCA SB { get; }

    public abstract ZGA[] MB();
  }
}
