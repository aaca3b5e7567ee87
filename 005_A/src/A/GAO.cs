/*
 * Pairs an LYW item with a report byte array, exposed read-only as FI and SI; the array reference
 * is kept as passed.
 */
namespace A {
public struct GAO
{
    private LYW II;
    
    private byte[] AI;
    
    public GAO(LYW item, byte[] report)
    {
        II = item;
        AI = report;
    }
    
    public LYW FI
    {
        get
        {
            return II;
        }
    }
    
    public byte[] SI
    {
        get
        {
            return AI;
        }
    }
}
}
