using System.Collections.Generic;

namespace HidSharp
{
    /// <summary>
    /// Reads a raw HID report descriptor far enough to size the reports: the longest input, output
    /// and feature report in bytes (the report ID byte at [0] included, also when the device uses
    /// no IDs) and whether the device numbers its reports.
    /// </summary>
    public sealed class ReportDescriptor
    {
        public ReportDescriptor(byte[] descriptor)
        {
            // Bits per (main item kind, report ID).
            var bits = new Dictionary<int, int>();
            var stack = new Stack<int[]>();
            int reportSize = 0, reportCount = 0, reportID = 0;

            int i = 0;
            while (i < descriptor.Length)
            {
                byte prefix = descriptor[i];
                if (prefix == 0xFE)
                {
                    // Long item: skip its data.
                    if (i + 1 >= descriptor.Length) { break; }
                    i += 3 + descriptor[i + 1];
                    continue;
                }

                int size = prefix & 3; if (size == 3) { size = 4; }
                uint value = 0;
                for (int j = 0; j < size && i + 1 + j < descriptor.Length; j++)
                {
                    value |= (uint)descriptor[i + 1 + j] << (8 * j);
                }
                i += 1 + size;

                int type = (prefix >> 2) & 3, tag = prefix >> 4;
                if (type == 0 && (tag == 0x8 || tag == 0x9 || tag == 0xB))
                {
                    // Input, Output, Feature.
                    int key = (tag << 8) | reportID;
                    int total;
                    bits.TryGetValue(key, out total);
                    bits[key] = total + reportSize * reportCount;
                }
                else if (type == 1)
                {
                    switch (tag)
                    {
                        case 0x7: reportSize = (int)value; break;
                        case 0x8: reportID = (int)(value & 0xFF); ReportsUseID = true; break;
                        case 0x9: reportCount = (int)value; break;
                        case 0xA: stack.Push(new[] { reportSize, reportCount, reportID }); break;
                        case 0xB:
                            if (stack.Count > 0)
                            {
                                int[] state = stack.Pop();
                                reportSize = state[0]; reportCount = state[1]; reportID = state[2];
                            }
                            break;
                    }
                }
            }

            foreach (var pair in bits)
            {
                int length = 1 + (pair.Value + 7) / 8;
                switch (pair.Key >> 8)
                {
                    case 0x8: if (length > MaxInputReportLength) { MaxInputReportLength = length; } break;
                    case 0x9: if (length > MaxOutputReportLength) { MaxOutputReportLength = length; } break;
                    case 0xB: if (length > MaxFeatureReportLength) { MaxFeatureReportLength = length; } break;
                }
            }
        }

        public int MaxInputReportLength { get; private set; }

        public int MaxOutputReportLength { get; private set; }

        public int MaxFeatureReportLength { get; private set; }

        public bool ReportsUseID { get; private set; }
    }
}
