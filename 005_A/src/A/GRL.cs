/*
 * Abstract layer over BRL that passes most calls to a private inner object and lets subclasses
 * supply NK.
 */
namespace A
{
  internal abstract class GRL : BRL
  {
    internal abstract void NK();

    internal GRL(TBL owner, ZNL context) : base(owner, context)
    {
    }

    internal void UK()
    {
      this.inner.KK();
    }

    internal bool ahn()
    {
      return this.inner.ahj();
    }

    internal bool HK()
    {
      return this.inner.CK();
    }

    internal void aho()
    {
      this.inner.ahl();
    }

    internal void PK()
    {
      if (!this.inner.SK())
      {
        return;
      }
      // Reached only when SK returns true; the subclass's NK runs first, then AK, which this class
      // does not declare.
      this.NK();
      this.AK();
    }

    private TRL inner;
  }
}
