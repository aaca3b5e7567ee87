/*
 * An abstract named lock that pairs a native lock with a process-wide set of held names. The
 * native lock comes from subclasses through RB (wait) and AB (release). OB tries to acquire within
 * a timeout and, on success, returns a Releaser. Disposing the Releaser removes the name from the
 * set and releases the native lock. A second instance with the same name in this process is turned
 * away even after its own native wait succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace A
{
  internal abstract class AVA : IDisposable
  {
    /// <summary>
    /// The thread that took the native lock, set in TryAcquireNative and cleared in ReleaseNative;
    /// a release from any other thread throws.
    /// </summary>
    private Thread owner;
    private string name;
    /// <summary>
    /// Shared by every instance in the process, and also the monitor that guards both the name
    /// check and the release.
    /// </summary>
    private static HashSet<string> heldNames = new HashSet<string>();

    public bool OB(out IDisposable releaser)
    {
      return this.OB(ATL.EB(3880), out releaser);
    }

    public bool OB(int timeout, out IDisposable releaser)
    {
      // Cleared first, so every failed path leaves the caller with a null releaser.
      releaser = (IDisposable) null;
      try
      {
        if (!this.TryAcquire(timeout))
          return ATL.EB(3884) != 0;
      }
      catch (AbandonedMutexException)
      {
        return ATL.EB(3888) != 0;
      }
      // The releaser keeps a reference back to this lock, and its Dispose calls Release.
      releaser = (IDisposable) new AVA.Releaser()
      {
        Lock = this
      };
      return ATL.EB(3892) != 0;
    }

    private bool TryAcquire(int timeout)
    {
      if (!this.TryAcquireNative(timeout))
        return ATL.EB(3896) != 0;
      // The native lock is taken before the name check. If the name is already held in this
      // process, the native lock just taken is given back so the earlier holder keeps sole
      // ownership.
      lock (AVA.heldNames)
      {
        if (AVA.heldNames.Contains(this.GB))
        {
          this.ReleaseNative();
          return ATL.EB(3900) != 0;
        }
        bool flag = AVA.heldNames.Add(this.GB);
      }
      return ATL.EB(3904) != 0;
    }

    private bool TryAcquireNative(int timeout)
    {
      try
      {
        if (!this.RB(timeout))
          return ATL.EB(3908) != 0;
      }
      catch (AbandonedMutexException)
      {
        // The wait still took ownership of the abandoned native lock, so it is given back.
        this.AB();
        return ATL.EB(3912) != 0;
      }
      catch (Exception)
      {
        return ATL.EB(3912) != 0;
      }
      // An owner that is already set means this instance holds the native lock, so reentry throws
      // instead of nesting.
      if (this.owner != null)
        throw new InvalidOperationException();
      this.owner = Thread.CurrentThread;
      return ATL.EB(3916) != 0;
    }

    private void Release()
    {
      // Name removal and native release run under the same monitor as TryAcquire's check, so a
      // concurrent acquire never sees only half of the release.
      lock (AVA.heldNames)
      {
        bool flag = AVA.heldNames.Remove(this.GB);
        this.ReleaseNative();
      }
    }

    private void ReleaseNative()
    {
      if (this.owner != Thread.CurrentThread)
        throw new InvalidOperationException();
      this.AB();
      this.owner = (Thread) null;
    }

    public abstract void Dispose();

    public abstract bool LB { get; }

    protected abstract bool RB(int timeout);

    protected abstract void AB();

    protected AVA(string lockName)
    {
      if (lockName == null)
        throw new ArgumentNullException();
      this.GB = lockName;
    }

    public string GB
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

    private sealed class Releaser : IDisposable
    {
      private int disposed;
      internal AVA Lock;

      public void Dispose()
      {
        // Only a call that finds disposed still zero goes on to Release, so disposing twice does
        // nothing more.
        if (Interlocked.CompareExchange(ref this.disposed, ATL.EB(3920), ATL.EB(3924)) != 0)
          return;
        try
        {
          // Exceptions such as the wrong-thread InvalidOperationException are swallowed, so
          // Dispose does not throw.
          this.Lock.Release();
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
