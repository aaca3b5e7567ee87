/*
 * Three kinds of lookup; Undefined takes the implicit value 0 and is therefore the default.
 */
namespace HidSharp
{
    public enum LookupType
    {
        Undefined,
        Desired,
        VarArrayElement,
    }
}
