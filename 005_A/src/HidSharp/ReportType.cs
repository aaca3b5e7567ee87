/*
 * Report kinds as single bits, so a single value can combine several kinds.
 */
using System;
namespace HidSharp
{
    [Flags]
    public enum ReportType
    {
        Input      = 1 << 0,
        Output     = 1 << 1,
        Feature    = 1 << 2,
    }
}
