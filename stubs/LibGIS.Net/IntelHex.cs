// Stand-in for the LibGIS.Net Intel HEX library (its IntelHex and IntelHexStructure classes),
// which no registry serves here. Written from 002_FXCoreAsm's calls only: it builds, writes and
// reads real Intel HEX records (":LLAAAATT<data>CC", CC the two's complement of the byte sum).
using System;
using System.Globalization;
using System.IO;

namespace LibGIS.Net
{
    public class IntelHexStructure
    {
        public ushort address;
        public byte[] data;
        public int dataLen;
        public int type;
    }

    public class IntelHex
    {
        private IntelHexStructure record = new IntelHexStructure();

        /// <summary>Outcome of the last Read: "OK" or what was wrong with the record.</summary>
        public string Status = "OK";

        /// <summary>Makes a record of the given type, address and first dataLen bytes the current one.</summary>
        public IntelHexStructure NewRecord(int type, ushort address, byte[] data, int dataLen)
        {
            record = new IntelHexStructure { type = type, address = address, dataLen = dataLen, data = new byte[dataLen] };
            if (dataLen > 0) { Array.Copy(data, record.data, dataLen); }
            return record;
        }

        /// <summary>Writes the current record as one line.</summary>
        public void Write(TextWriter writer)
        {
            byte[] bytes = new byte[record.dataLen + 5];
            bytes[0] = (byte)record.dataLen;
            bytes[1] = (byte)(record.address >> 8);
            bytes[2] = (byte)record.address;
            bytes[3] = (byte)record.type;
            Array.Copy(record.data, 0, bytes, 4, record.dataLen);
            byte sum = 0;
            for (int i = 0; i < bytes.Length - 1; i++) { sum += bytes[i]; }
            bytes[bytes.Length - 1] = (byte)-sum;
            writer.WriteLine(":" + Convert.ToHexString(bytes));
        }

        /// <summary>Reads the next record; null, with Status telling why, when it is not a valid record.</summary>
        public IntelHexStructure Read(TextReader reader)
        {
            string line = reader.ReadLine();
            if (line == null || !line.StartsWith(":")) { Status = "no record start code"; return null; }
            byte[] bytes;
            try
            {
                bytes = Convert.FromHexString(line.Substring(1).Trim());
            }
            catch (FormatException)
            {
                Status = "invalid hex digit or record length"; return null;
            }
            if (bytes.Length < 5 || bytes.Length != bytes[0] + 5) { Status = "record length mismatch"; return null; }
            byte sum = 0;
            foreach (byte b in bytes) { sum += b; }
            if (sum != 0) { Status = "checksum error"; return null; }
            Status = "OK";
            NewRecord(bytes[3], (ushort)((bytes[1] << 8) | bytes[2]), bytes[4..], bytes[0]);
            return record;
        }
    }
}
