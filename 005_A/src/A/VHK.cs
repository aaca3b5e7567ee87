using System;
using System.Collections.Generic;
using System.Text;

namespace A
{
    public abstract class VHK : UHK
    {
        string newLine;

        #region Constructor

        /// <summary>
        /// Base stream timeouts are 100 and the line separator is CRLF. Port settings start from
        /// the WHK defaults.
        /// </summary>
        protected VHK(LHK device) : base(device)
        {
            ReadTimeout = 100;
            WriteTimeout = 100;

            NewLine = "\r\n";

            DL = WHK.cr.cs;
            LL = WHK.cr.ct;
            IL = WHK.cr.cu;
            WL = WHK.cr.cv;
        }

        #endregion

        #region Settings

        public abstract int DL { get; set; }
        public abstract int LL { get; set; }
        public abstract DSK IL { get; set; }
        public abstract int WL { get; set; }

        #endregion

        #region String I/O

        /// <summary>
        /// Reads bytes until the UTF-8 bytes of separator appear in a row or the stream ends, and
        /// returns the text without the separator. For "ab\r\n" and "\r\n" it returns "ab".
        /// </summary>
        public string ZL(string separator)
        {
            PFK.DL(FFK.DL, separator, NEK.DL(2526));

            List<byte> readBytes = new List<byte>();
            byte[] lineSeparator = TextEncoding.GetBytes(separator);

            int matched = 0;

            int value;
            while ((value = ReadByte()) >= 0)
            {
                readBytes.Add((byte)value);
                // matched counts how many separator bytes end the bytes read; on a mismatch it
                // falls back to the longest tail, this byte included, that starts the separator.
                if (value == lineSeparator[matched])
                {
                    if (++matched == lineSeparator.Length)
                    {
                        break;
                    }
                }
                else
                {
                    int previous = matched;
                    matched = 0;
                    for (int length = previous; length > 0; length--)
                    {
                        int offset = readBytes.Count - length;
                        int i = 0;
                        while (i < length && readBytes[offset + i] == lineSeparator[i])
                        {
                            i++;
                        }
                        if (i == length)
                        {
                            matched = length;
                            break;
                        }
                    }
                }
            }

            if (value < 0)
            {
                if (readBytes.Count == 0)
                {
                    return null;
                }
                matched = 0;
            }

            // Drops the matched separator bytes; a partial match left at end of stream is kept.
            readBytes.RemoveRange(readBytes.Count - matched, matched);
            return TextEncoding.GetString(readBytes.ToArray());
        }

        public string ReadLine()
        {
            return ZL(NewLine);
        }

        public void Write(string text)
        {
            PFK.DL<string>(FFK.DL, text, NEK.DL(2539));

            var writeBytes = TextEncoding.GetBytes(text);
            Write(writeBytes, 0, writeBytes.Length);
        }

        public void WriteLine(string text)
        {
            PFK.DL<string>(FFK.DL, text, NEK.DL(2539));

            // The line separator is the current NewLine, so WriteLine("x") with the default writes
            // "x\r\n".
            Write(text + NewLine);
        }

        System.Text.Encoding TextEncoding { get { return System.Text.Encoding.UTF8; } }

        /// <summary>
        /// Null is rejected, so ReadLine always has a separator to match.
        /// </summary>
        public string NewLine
        {
            get { return newLine; }
            set
            {
                PFK.DL(FFK.DL, value, NEK.DL(2542));
                newLine = value;
            }
        }

        public new LHK Device { get { return (LHK)base.Device; } }

        #endregion
    }
}
