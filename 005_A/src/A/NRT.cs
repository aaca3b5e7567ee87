/*
 * Delegate that receives a URT value together with a message string.
 */
namespace A
{
    public delegate void NRT(URT logType, string message);
}
