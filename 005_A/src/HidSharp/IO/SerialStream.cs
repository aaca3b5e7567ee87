using System.Collections.Generic;
using System.Text;
using HidSharp.Reports.Encodings;

namespace HidSharp.IO
{
    public abstract class SerialStream : DeviceStream
    {
        private Encoding _Encoding;
        private string _NewLine;

        public abstract int BaudRate
        {
            get;
            set;
        }

        public abstract int DataBits
        {
            get;
            set;
        }

        public abstract VHR Parity
        {
            get;
            set;
        }

        public abstract int StopBits
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual abstract setters are called from the constructor, so derived overrides run
        /// before their own constructors have finished.
        /// </summary>
        protected SerialStream(SGR device) : base(device)
        {
            ReadTimeout = LMR.FX(492);
            WriteTimeout = LMR.FX(496);

            Encoding = Encoding.UTF8;
            NewLine = GMR.FX(2574);
            BaudRate = SerialSettings.Default.BaudRate;
            DataBits = SerialSettings.Default.DataBits;
            Parity = SerialSettings.Default.Parity;
            StopBits = SerialSettings.Default.StopBits;
        }

        /// <summary>
        /// Reads byte by byte until the encoded terminator appears or the stream ends, and returns
        /// the text without the terminator.
        /// </summary>
        public string ReadTo(string ending)
        {
            ISR.FX(ESR.FX, ending, GMR.FX(2526));

            List<byte> bytes = new List<byte>();
            byte[] endingBytes = Encoding.GetBytes(ending);
            int matched = LMR.FX(472);
            while (true)
            {
                int value = ReadByte();
                // A negative value means end of stream; the bytes read so far are returned, minus
                // any partial terminator match.
                if (value < LMR.FX(476)) { break; }

                bytes.Add((byte)value);
                if (value == endingBytes[matched])
                {
                    if ((matched = matched + LMR.FX(480)) != endingBytes.Length)
                    {
                        continue;
                    }
                    break;
                }
                // On a mismatch the match restarts from the longest tail of the bytes read, this
                // byte included, that is a prefix of the terminator.
                int previous = matched;
                matched = LMR.FX(484);
                for (int length = previous; length > 0; length--)
                {
                    int offset = bytes.Count - length;
                    int i = 0;
                    while (i < length && bytes[offset + i] == endingBytes[i]) { i++; }
                    if (i == length) { matched = length; break; }
                }
            }
            // Removes the matched terminator bytes; for ending "\r\n" and input "ok\r\n", 4 bytes
            // are read and 2 removed, leaving "ok".
            bytes.RemoveRange(bytes.Count - matched, matched);
            return Encoding.GetString(bytes.ToArray());
        }

        public string ReadLine()
        {
            return ReadTo(NewLine);
        }

        public void Write(string value)
        {
            ISR.FX<string>(ESR.FX, value, GMR.FX(2539));
            byte[] bytes = Encoding.GetBytes(value);
            Write(bytes, LMR.FX(488), bytes.Length);
        }

        public void WriteLine(string value)
        {
            ISR.FX<string>(ESR.FX, value, GMR.FX(2539));
            // The newline is appended before encoding, so text and terminator go out in one write.
            VMR.FX(this, value + NewLine);
        }

        public Encoding Encoding
        {
            get { return _Encoding; }
            set
            {
                ISR.FX<Encoding>(ESR.FX, value, GMR.FX(2542));
                _Encoding = value;
            }
        }

        public string NewLine
        {
            get { return _NewLine; }
            set
            {
                ISR.FX(ESR.FX, value, GMR.FX(2559));
                _NewLine = value;
            }
        }

        public new SGR Device
        {
            get { return (SGR)base.Device; }
        }
    }
}
