/*
 * Logs a message through AIO.SI and then passes it, with its XAO type, to the handler set by MI,
 * if there is one; FI and SI log with two fixed types.
 */
namespace A {
public sealed class TAO
{
    private DAO II;
    
    public TAO()
    {
    }
    
    public void AI(XAO logType, string message)
    {
        object var_1 = ZYW.FI(TYW.II, message);
        
        AIO.SI(message);
        
        DAO delegate1 = II;
        if (delegate1 != null)
        {
            RFO.AI(delegate1, logType, message);
        }
    }
    
    
    public void FI(string message)
    {
        AI(XAO.AI, message);
    }
    
    public void SI(string message)
    {
        AI(XAO.II, message);
    }
    
    public void MI(DAO logMessageHandler)
    {
        II = logMessageHandler;
    }
}
}
