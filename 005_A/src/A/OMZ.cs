/*
 * Delegate that takes one CFZ argument and returns nothing.
 */
namespace A
{
    public delegate void OMZ(CFZ dataValue);
}
