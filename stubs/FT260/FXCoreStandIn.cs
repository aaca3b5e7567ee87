// Stand-in for an FXCore DSP as an I2C slave at address 0x30, behind the FT260 stand-in
// (FT260StandIn.cs). It keeps its state, the 12-byte status block (flags, result code, last
// command, program slot bitmap, version, serial) and its run mode, in the file it is given, so
// one run can leave it running from RAM (-re) and a later one return it to run mode (-ee).
// Images are checked as FXCore.FXCoreIC builds them: 4 bytes a word, then the 16-bit sum of
// those bytes, low byte first.
using System;
using System.IO;

namespace HidSharp.Platform
{
    sealed class FXCoreStandIn
    {
        public const byte Address = 0x30;

        // Status flags (block byte 0) and result codes (byte 1).
        const byte CregOk = 0x01, SfrOk = 0x02, MregOk = 0x04, PresetOk = 0x08, ProgramOk = 0x10;
        const byte Ok = 0x00, ChecksumError = 0x80, NotAllowed = 0xFC, OutOfRange = 0xFD, LengthError = 0xFE, Unknown = 0xFF;

        enum Mode : byte { Run, Programming, RamRun }

        readonly string file;
        readonly byte[] block = new byte[12];
        Mode mode;
        byte expectedFlag;
        int expectedWords;

        public FXCoreStandIn(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                byte[] saved = File.ReadAllBytes(file);
                Array.Copy(saved, block, 12);
                mode = (Mode)saved[12];
            }
            else
            {
                // A new chip: production version 1.0 and a serial number of its own.
                BitConverter.GetBytes((ushort)0x0100).CopyTo(block, 6);
                BitConverter.GetBytes((uint)DateTime.UtcNow.Ticks).CopyTo(block, 8);
                Save();
            }
        }

        /// <summary>One I2C write transaction; false when no slave acknowledges the address.</summary>
        public bool Write(byte address, byte[] data)
        {
            if (address != Address) { return false; }
            if (expectedWords > 0)
            {
                Download(data);
            }
            else if (data.Length == 3 && data[0] == 0xA5 && data[1] == 0x5A)
            {
                mode = data[2] == Address ? Mode.Programming : mode;
                Result(0xA55A, data[2] == Address ? Ok : OutOfRange);
                if (mode == Mode.Programming) { block[0] = 0; }
            }
            else if (data.Length == 2)
            {
                Command((ushort)((data[0] << 8) | data[1]));
            }
            else
            {
                Result((ushort)(data.Length > 1 ? (data[0] << 8) | data[1] : 0), LengthError);
            }
            Save();
            return true;
        }

        /// <summary>One I2C read transaction: the status block; null when no slave acknowledges.</summary>
        public byte[] Read(byte address, int length)
        {
            if (address != Address) { return null; }
            byte[] data = new byte[length];
            Array.Copy(block, data, Math.Min(length, block.Length));
            return data;
        }

        void Command(ushort command)
        {
            int count = (command & 0xFF) + 1;
            if (command == 0x5AA5) { mode = Mode.Run; Result(command, Ok); return; }
            if (command == 0x0E00 && mode != Mode.Run) { mode = Mode.Programming; Result(command, Ok); return; }
            if (mode != Mode.Programming) { Result(command, NotAllowed); return; }
            switch (command >> 8)
            {
                case 0x04: Expect(command, MregOk, count, 128); return;
                case 0x01: Expect(command, CregOk, count, 16); return;
                case 0x02: Expect(command, SfrOk, count, 12); return;
                case 0x08: case 0x09: case 0x0A: case 0x0B: Expect(command, ProgramOk, (command & 0x3FF) + 1, 1024); return;
                case 0x0C:
                case 0x0D:
                    if ((command & 0xFF) > ((command >> 8) == 0x0C ? 15 : 0)) { Result(command, OutOfRange); return; }
                    if ((block[0] & ProgramOk) == 0) { Result(command, NotAllowed); return; }
                    if ((command >> 8) == 0x0C) { block[4 + (command & 8) / 8] |= (byte)(1 << (command & 7)); }
                    else { mode = Mode.RamRun; }
                    Result(command, Ok);
                    return;
            }
            Result(command, Unknown);
        }

        void Expect(ushort command, byte flag, int words, int max)
        {
            if (words > max) { Result(command, OutOfRange); return; }
            expectedFlag = flag;
            expectedWords = words;
            block[0] &= (byte)~flag;
            Result(command, Ok);
        }

        /// <summary>The image that follows a download command: its length and checksum decide the flag.</summary>
        void Download(byte[] data)
        {
            int words = expectedWords;
            expectedWords = 0;
            ushort command = (ushort)((block[2] << 8) | block[3]);
            if (data.Length != words * 4 + 2) { Result(command, LengthError); return; }
            ushort sum = 0;
            for (int i = 0; i < data.Length - 2; i++) { sum += data[i]; }
            if (sum != (data[^2] | (data[^1] << 8))) { Result(command, ChecksumError); return; }
            block[0] |= expectedFlag;
            if ((block[0] & (CregOk | SfrOk | MregOk)) != 0) { block[0] |= PresetOk; }
            Result(command, Ok);
        }

        void Result(ushort command, byte code)
        {
            block[1] = code;
            block[2] = (byte)(command >> 8);
            block[3] = (byte)command;
        }

        void Save()
        {
            byte[] saved = new byte[13];
            block.CopyTo(saved, 0);
            saved[12] = (byte)mode;
            File.WriteAllBytes(file, saved);
        }
    }
}
