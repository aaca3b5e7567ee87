/*
 * A concrete VYA over an LZA item. Eight of the item's fields are packed into the FCA flag byte
 * once, at construction. HB comes from the item's EB.MB(), and MB returns a clone of BB so callers
 * cannot change the stored array.
 */
using GQL;

namespace A
{
  internal sealed class WYA : VYA
  {
    internal LZA QB;
    internal QXA[] BB;
    private FCA flags;

    public WYA(LZA item)
    {
      this.QB = item;
      // Computed once here, so later changes to the item's fields do not show in SB.
      this.flags = (FCA) (byte) ((item.HB == 0 ? ATL.EB(3720) : ATL.EB(3724))
        | (item.SB != 0 ? ATL.EB(3732) : ATL.EB(3728))
        | (item.RB != 0 ? ATL.EB(3740) : ATL.EB(3736))
        | (item.IB != 0 ? ATL.EB(3748) : ATL.EB(3744))
        | (item.LB != 0 ? ATL.EB(3756) : ATL.EB(3752))
        | (item.OB != 0 ? ATL.EB(3764) : ATL.EB(3760))
        | (item.AB != 0 ? ATL.EB(3772) : ATL.EB(3768))
        | (item.KB != 0 ? ATL.EB(3780) : ATL.EB(3776)));
    }

    public override ZGA[] MB()
    {
      return (ZGA[]) this.BB.Clone();
    }

    public override ZXA HB
    {
      get
      {
        return this.QB.EB.MB();
      }
    }

    public override FCA SB
    {
      get
      {
        return this.flags;
      }
    }
  }
}
