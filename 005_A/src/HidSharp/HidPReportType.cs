/*
 * Numbers the input, output and feature report kinds zero, one and two.
 */
namespace HidSharp
{
    public enum HidPReportType : int
    {
        HidP_Input = 0,
        HidP_Output = 1,
        HidP_Feature = 2,
    }
}
