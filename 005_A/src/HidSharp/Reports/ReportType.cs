/*
 * Report kinds, numbered in order: Input 0, Output 1, Feature 2.
 */
namespace HidSharp.Reports
{
    public enum ReportType
    {
        Input = 0,
        Output = 1,
        Feature = 2,
    }
}
