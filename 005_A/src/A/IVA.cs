/*
 * An abstract named event. LB waits on the WaitHandle the subclass supplies, and signalling,
 * resetting and disposal are left to subclasses.
 */
using System;
using System.Threading;

namespace A
{
  internal abstract class IVA : IDisposable
  {
    private string name;

    public bool LB(int timeout)
    {
      try
      {
        return this.AB.WaitOne(timeout);
      }
      catch (Exception)
      {
        return ATL.EB(3876) != 0;
      }
    }

    public abstract void SB();

    public abstract void IB();

    public abstract void Dispose();

    public abstract bool RB { get; }

    protected IVA(string eventName)
    {
      if (eventName == null)
        throw new ArgumentNullException();
      this.OB = eventName;
    }

    public string OB
    {
      get
      {
        return this.name;
      }
      private set
      {
        this.name = value;
      }
    }

    public abstract WaitHandle AB { get; }
  }
}
