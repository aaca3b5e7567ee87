/*
 * Factory for named locks and events; QT builds a lock for a name, reads its LB flag and disposes
 * it in a finally block.
 */
namespace A
{
  internal abstract class LVA
  {
    public bool QT(string name)
    {
      AVA lockObject = this.XB(name);
      try
      {
        return (lockObject.LB ? 1 : 0) == ATL.EB(3928);
      }
      finally
      {
        lockObject?.Dispose();
      }
    }

    public abstract IVA GB(string name);

    public abstract AVA XB(string name);

    internal abstract void CB();
  }
}
