/*
 * Three scale modes numbered 0 to 2; Zero is the default value.
 */
namespace HidSharp
{
    public enum ReportScale
    {
        Zero = 0,
        Zero_Max = 1,
        Zero_Max1 = 2,
    }
}
