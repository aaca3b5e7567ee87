/*
 * Frames packets over a connection's receive and send buffers, using the current authentication
 * session for each packet read or written.
 */
using System;
using HidSharp.Net.Authentication;

namespace HidSharp.Net {
    internal sealed class NetPacketConnection : IDisposable {
        public NetPacketConnection(NetConnection connection) {
            Throw.If.Null(connection, "connection");
            Connection = connection;
        }

        public void Dispose() {
            Connection.Dispose();
        }

        public NetPacket TryReceivePacket() {
            var reader = new NetReader(Connection.RecvBuffer);
            var packet = NetPacket.TryRead(reader, 65535, Authentication);
            // On null nothing is removed, so the buffered bytes stay for a later call.
            if (packet == null) { return null; }
            // Only the bytes the reader consumed are dropped, keeping any following packet's data.
            Connection.RecvBuffer.RemoveRange(0, reader.Cursor);
            return packet;
        }

        public void SendPacket(NetPacket packet) {
            var writer = new NetWriter(Connection.SendBuffer);
            packet.Write(writer, Authentication);
            // Notify runs only after the packet is appended to the send buffer.
            Connection.Notify();
        }

        public INetAuthenticationSession Authentication { get; set; }
        public NetConnection Connection { get; private set; }
    }
}
