/*
 * Merges devices from other YJA sources and from direct adds into one list. A count per device
 * means a device reported by several sources shows once and leaves only when every holder drops
 * it. Each added source is re-snapshotted through its filter whenever it raises BB. The new
 * snapshot is counted and the old one released under the refCounts monitor. AddRef and Release
 * mark changeState when the key set changes, and RaiseIfChanged uses a compare-exchange on it to
 * decide whether to call DB. FB is true when any added source reports FB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace A
{
  public sealed class WJA : YJA
  {
    /// <summary>
    /// Written by AddRef and Release under the refCounts monitor, and tested and reset with
    /// Interlocked outside it.
    /// </summary>
    private int changeState;
    private List<Func<bool>> sourceChecks;
    /// <summary>
    /// The keys are the devices KB reports; the values count how many adds currently hold each one.
    /// </summary>
    private Dictionary<EUA, int> refCounts;
    private static CYA acceptAllFilter;
    private static Func<Func<bool>, bool> runCheckDelegate;

    public WJA()
    {
      this.sourceChecks = new List<Func<bool>>();
      this.refCounts = new Dictionary<EUA, int>();
    }

    public void QT(EUA device)
    {
      OYA.EB<EUA>(PYA.QB, device, RTL.BB(6823));
      Monitor.Enter((object) this.refCounts);
      try
      {
        this.AddRef(device);
      }
      finally
      {
        Monitor.Exit((object) this.refCounts);
      }
      // Called after the monitor is released, so DB runs without refCounts held.
      this.RaiseIfChanged();
    }

    public void QT(YJA source)
    {
      if (WJA.acceptAllFilter == null)
        WJA.acceptAllFilter = new CYA(WJA.AcceptAll);
      this.QT(source, WJA.acceptAllFilter);
    }

    public void QT(YJA source, CYA filter)
    {
      OYA.EB<CYA>(OYA.EB<YJA>(PYA.QB, source, RTL.BB(6836)), filter, RTL.BB(6810));
      // Holds the snapshot counted by the last refresh; each source's closure captures its own
      // copy.
      EUA[] previous = new EUA[ATL.EB(3444)];
      Action refresh = () =>
      {
        EUA[] current = Enumerable.ToArray<EUA>(source.KB(filter));
        Monitor.Enter((object) this.refCounts);
        try
        {
          // Adding before releasing keeps a device in both snapshots off zero. If d has count 1,
          // AddRef makes it 2 and Release brings it back to 1, so d is never removed and re-added
          // and no change is flagged.
          for (int index = ATL.EB(7156); index < current.Length; index += ATL.EB(7160))
            this.AddRef(current[index]);
          for (int index = ATL.EB(7164); index < previous.Length; index += ATL.EB(7168))
            this.Release(previous[index]);
          // The new snapshot becomes the baseline only after its references are counted, and under
          // the same lock, so the next refresh releases exactly what this one added.
          previous = current;
        }
        finally
        {
          Monitor.Exit((object) this.refCounts);
        }
        this.RaiseIfChanged();
      };
      // Each source adds one check, which FB polls.
      this.sourceChecks.Add(() => source.FB);
      source.BB += (sender, e) => refresh();
      // The first refresh counts the source's current devices before any event arrives.
      refresh();
    }

    public override IEnumerable<EUA> KB()
    {
      Monitor.Enter((object) this.refCounts);
      IEnumerable<EUA> euas;
      try
      {
        // Copied to a list under the monitor, so callers iterate a snapshot that later changes do
        // not touch.
        euas = (IEnumerable<EUA>) Enumerable.ToList<EUA>((IEnumerable<EUA>) this.refCounts.Keys);
      }
      finally
      {
        Monitor.Exit((object) this.refCounts);
      }
      return euas;
    }

    private void AddRef(EUA device)
    {
      if (this.refCounts.ContainsKey(device))
      {
        // A device already present only gets a higher count; the key set is unchanged, so no
        // change is flagged.
        this.refCounts[device] = this.refCounts[device] + ATL.EB(3448);
      }
      else
      {
        this.refCounts[device] = ATL.EB(3452);
        this.changeState = ATL.EB(3456);
      }
    }

    private void Release(EUA device)
    {
      // The device must already be a key, or the indexer throws KeyNotFoundException. The key is
      // removed and a change flagged only once the count reaches zero.
      if ((this.refCounts[device] = this.refCounts[device] - ATL.EB(3460)) != 0)
        return;
      bool flag = this.refCounts.Remove(device);
      this.changeState = ATL.EB(3464);
    }

    private void RaiseIfChanged()
    {
      if (ATL.EB(3468) != Interlocked.CompareExchange(ref this.changeState, ATL.EB(3472), ATL.EB(3476)))
        return;
      this.DB();
    }

    public override bool FB
    {
      get
      {
        List<Func<bool>> checks = this.sourceChecks;
        if (WJA.runCheckDelegate == null)
          WJA.runCheckDelegate = new Func<Func<bool>, bool>(WJA.RunCheck);
        // Any stops at the first source check that returns true.
        return Enumerable.Any<Func<bool>>((IEnumerable<Func<bool>>) checks, WJA.runCheckDelegate);
      }
    }

    private static bool AcceptAll(EUA device)
    {
      return ATL.EB(3480) != 0;
    }

    private static bool RunCheck(Func<bool> check)
    {
      return check();
    }
  }
}
