/*
 * Frames packets as a 4-byte length, a flags byte, a channel byte, a 16-bit command, the payload,
 * and a trailing hash when the session is Ready. TryRead returns null when too few bytes are
 * buffered. It throws BadImageFormatException on a bad length or a hash that fails verification.
 * Write emits the same layout and hashes the bytes of the packet it just wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using HidSharp.Net.Authentication;

namespace HidSharp.Net
{
    sealed class NetPacket
    {
        public NetPacket()
        {
        }

        public static NetPacket TryRead(NetReader reader, int maxBytes = 65535, INetAuthenticationSession auth = null)
        {
            Throw.If.Null(reader, "reader");
            Throw.If.Negative(maxBytes, "maxBytes");

            // Eight bytes cover the length field plus flags, channel and command. Null here tells
            // the caller to wait for more data.
            if (reader.BytesLeft < 8)   { return null; }
            uint length = reader.ReadUInt32();
            // The length counts everything after the length field. An unsigned packet with a
            // 10-byte payload stores 14.
            if (length < 4 || length > maxBytes) { throw new BadImageFormatException(); }
            length -= 4;
            NetPacketFlags flags = (NetPacketFlags)reader.ReadByte();
            byte channelNumber = reader.ReadByte();
            NetPacketCommand command = (NetPacketCommand)reader.ReadUInt16();
            // Length now covers payload plus any hash, so the whole remainder must be present
            // before reading.
            if (reader.BytesLeft < length) { return null; }

            bool isSigned = auth != null && auth.State == NetAuthenticationState.Ready;
            if (isSigned)
            {
                // The hash sits inside the counted length, so a length shorter than the hash
                // cannot be valid.
                if (length < auth.HashLength) { throw new BadImageFormatException(); }
                length -= (uint)auth.HashLength;
            }

            byte[] buffer = reader.ReadRaw((int)length);

            if (isSigned)
            {
                // The verified input is every reader buffer byte from its start up to the cursor,
                // which ends just before the hash.
                var received = reader.Buffer.Take(reader.Cursor);
                var hash = reader.ReadRaw(auth.HashLength);
                if (!auth.VerifyIncomingHash(received, hash)) { throw new BadImageFormatException(); }
            }

            return new NetPacket { Command = command, ChannelNumber = channelNumber, Flags = flags, Buffer = buffer };
        }

        public void Write(NetWriter writer, INetAuthenticationSession auth = null)
        {
            bool isSigned = auth != null && auth.State == NetAuthenticationState.Ready;

            // Marks where this packet starts in the writer, so the hash covers only its own bytes.
            int outputCountHint = writer.Buffer.Count;
            int length = Buffer.Count;
            // Example: a 10-byte payload gives 14, or 46 if HashLength were 32.
            length += 4; // Command + Channel Number + Flags.
            if (isSigned) { length += auth.HashLength; }

            Throw.If.Null(writer, "writer");
            writer.WriteUInt32((uint)length);
            writer.WriteByte((byte)Flags);
            writer.WriteByte(ChannelNumber);
            writer.WriteUInt16((ushort)Command);
            writer.WriteRaw(Buffer);

            if (isSigned)
            {
                // Hashes from the length field through the payload, then appends the hash as the
                // final bytes.
                writer.WriteRaw(auth.CreateOutgoingHash(writer.Buffer.Skip(outputCountHint)));
            }
        }

        public NetPacketCommand Command { get; set; }
        public byte ChannelNumber { get; set; }
        public NetPacketFlags Flags { get; set; }
        public IList<byte> Buffer { get; set; }
    }
}
