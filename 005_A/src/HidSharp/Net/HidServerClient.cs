/*
 * Serves one remote client connection of the HID server: it authenticates the client, then answers
 * requests about devices and the device streams it opens. Run loops by receiving data, decoding
 * packets and dispatching each one to a handler, then sending queued output and waiting for more.
 * Handlers reply through SendResponse on the request's channel. Asynchronous stream reads and
 * writes finish on other threads, so their replies are queued in OnCompletion and run later by Run
 * under SyncRoot. SyncRoot also guards the connection against device-list notifications. When the
 * loop ends, every open stream is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using HidSharp.Net.Authentication;
using HidSharp.Net.Events;

namespace HidSharp.Net
{
    sealed class HidServerClient : IHidServerClient, IRemoteIdentity
    {
        /// <summary>
        /// Stream IDs are the lowest free number from 0 to 255, so at most 256 streams can be open
        /// at once.
        /// </summary>
        const int MaxStreams = 256;

        public event EventHandler<HidServerStreamOpenedEventArgs> StreamOpened;
        public event EventHandler<HidServerStreamEventArgs> StreamClosed;

        public NetPacketConnection Connection;
        HidServer Server;
        /// <summary>
        /// Holds replies from asynchronous stream callbacks; Run executes them inside its locked
        /// loop, so only that loop builds responses from them.
        /// </summary>
        Queue<Action> OnCompletion;
        /// <summary>
        /// Open streams, keyed by the ID sent to the client in the StreamOpen reply.
        /// </summary>
        Dictionary<int, HidStreamBase> Streams;
        /// <summary>
        /// Guards Connection and OnCompletion between Run, stream callbacks, device-list
        /// notifications and Dispose.
        /// </summary>
        object SyncRoot;
        public Thread Thread;

        /// <summary>
        /// Rejects null arguments and wraps the socket in a packet connection straight away.
        /// </summary>
        public HidServerClient(HidServer server, System.Net.Sockets.Socket socket, Thread thread)
        {
            Throw.If.Null(server, "server");
            Throw.If.Null(socket, "socket");
            Throw.If.Null(thread, "thread");

            Connection = new NetPacketConnection(new NetConnection(socket));
            OnCompletion = new Queue<Action>();
            RemoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
            Server = server;
            Streams = new Dictionary<int, HidStreamBase>();
            SyncRoot = new object();
            Thread = thread;
        }

        /// <summary>
        /// Disposes the connection under SyncRoot, so it never happens during a locked receive,
        /// dispatch or send in Run.
        /// </summary>
        public void Dispose()
        {
            var conn = Connection;
            if (conn != null) { lock (SyncRoot) { conn.Dispose(); } }
            Connection = null;
        }

        public void Run()
        {
            // Subscribed for the lifetime of the loop and removed in the finally block.
            Server.DeviceList.Changed += HandleDeviceListChanged;

            // Kept locally so the finally block can still dispose it after Dispose has cleared the
            // field.
            var connection = Connection;
            bool disconnect = false;
            try
            {
                while (true)
                {
                    // Pulls pending socket data into the connection; false ends the session.
                    lock (SyncRoot) { if (!Connection.Connection.TryReceiveData()) { break; } }

                    while (true)
                    {
                        lock (SyncRoot)
                        {
                            // Queued completions are sent before new packets are read, in the
                            // order they were queued.
                            while (OnCompletion.Count > 0) { var completion = OnCompletion.Dequeue(); completion(); }

                            var packetIn = Connection.TryReceivePacket();
                            if (packetIn == null) { break; }

                            // Before authentication, only channelized negotiation and
                            // authentication packets are accepted; afterwards, only the request
                            // commands below. Each continue moves on to the next packet, and a
                            // packet that matches nothing falls through to a disconnect.
                            if (IsAuthenticated)
                            {
                                if ((packetIn.Flags & NetPacketFlags.Channelized) != 0)
                                {
                                    switch (packetIn.Command)
                                    {
                                    case NetPacketCommand.GetDeviceList: HandleGetDeviceList(packetIn); continue;
                                    case NetPacketCommand.GetDeviceDetails: HandleGetDeviceDetails(packetIn); continue;
                                    case NetPacketCommand.GetDriverInstallationState: HandleGetDriverInstallationState(packetIn); continue;
                                    case NetPacketCommand.GetHidDeviceReportDescriptor: HandleGetHidDeviceReportDescriptor(packetIn); continue;
                                    case NetPacketCommand.GetHidDeviceSerialPorts: HandleGetHidDeviceSerialPorts(packetIn); continue;
                                    case NetPacketCommand.StreamOpen: HandleStreamOpen(packetIn); continue;
                                    case NetPacketCommand.StreamRead: HandleStreamRead(packetIn); continue;
                                    case NetPacketCommand.StreamWrite: HandleStreamWrite(packetIn); continue;
                                    case NetPacketCommand.StreamFlush: HandleStreamFlush(packetIn); continue;
                                    case NetPacketCommand.HidStreamGetFeature: HandleHidStreamGetFeature(packetIn); continue;
                                    case NetPacketCommand.HidStreamSetFeature: HandleHidStreamSetFeature(packetIn); continue;
                                    case NetPacketCommand.StreamClose: HandleStreamClose(packetIn); continue;
                                    }
                                }

                                // These two are accepted with or without the Channelized flag and
                                // get no reply.
                                switch (packetIn.Command)
                                {
                                case NetPacketCommand.StreamSetTimeouts: HandleStreamSetTimeouts(packetIn); continue;
                                case NetPacketCommand.SerialStreamSetBaudRate: HandleSerialStreamSetBaudRate(packetIn); continue;
                                }
                            }
                            else
                            {
                                if ((packetIn.Flags & NetPacketFlags.Channelized) != 0)
                                {
                                    switch (packetIn.Command)
                                    {
                                    case NetPacketCommand.NegotiateAuthenticationMethod: HandleNegotiateAuthenticationMethod(packetIn); continue;
                                    case NetPacketCommand.PerformAuthentication: HandlePerformAuthentication(packetIn); continue;
                                    }
                                }
                            }
                        }

                        // Any unrecognized packet, or one that doesn't fit the authentication
                        // state, drops the client.
                        disconnect = true;
                        break;
                    }

                    if (disconnect) { break; }

                    // Writes queued packets, including the replies produced above; false ends the
                    // session.
                    lock (SyncRoot) { if (!Connection.Connection.TrySendData()) { break; } }

                    // Returns when data arrives, when OnCompletionEnqueue notifies, or after the
                    // 1000 timeout.
                    Connection.Connection.WaitForNewData(1000);
                }
            }
            catch (BadImageFormatException)
            {

            }
            finally
            {
                if (connection != null) { connection.Dispose(); }

                Server.DeviceList.Changed -= HandleDeviceListChanged;

                // CloseStream removes each entry, so this loop drains Streams; each close still
                // raises StreamClosed.
                while (Streams.Count > 0)
                {
                    var kv = Streams.First();
                    CloseStream(kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// On first negotiation the request is a leading byte, then a nested list of the client's
        /// method GUIDs. The reply is byte 0 and a nested list of every server method GUID. The
        /// session comes from the first server method, in server order, that the client listed, and
        /// both raw buffers go to CreateSession. If none match, an InvalidAuthenticationSession is
        /// installed, so any later negotiation gets an error reply.
        /// </summary>
        void HandleNegotiateAuthenticationMethod(NetPacket packetIn)
        {
            var session = Connection.Authentication;
            if (session == null)
            {
                var methods = Server.AuthenticationMethods.ToList();

                var clientMethods = new HashSet<Guid>();
                var reader = new NetReader(packetIn.Buffer); reader.ReadByte();
                var nestedReader = reader.ReadNetReader();
                while (nestedReader.BytesLeft > 0) { clientMethods.Add(nestedReader.ReadGuid()); }

                var supportedMethods = new NetWriter();
                foreach (var method in methods) { supportedMethods.WriteGuid(method.MethodGuid); }

                var writer = new NetWriter();
                writer.WriteByte(0);
                writer.WriteNetWriter(supportedMethods);

                SendResponse(packetIn, writer, false);

                foreach (var method in methods)
                {
                    if (clientMethods.Contains(method.MethodGuid))
                    {
                        session = method.CreateSession(this, writer.Buffer, reader.Buffer);
                        break;
                    }
                }

                Connection.Authentication = session ?? new InvalidAuthenticationSession();
            }
            else
            {
                // Repeat.
                var writer = new NetWriter();
                SendResponse(packetIn, writer, true);
            }
        }

        /// <summary>
        /// Passes the request's byte array to the session. A non-null answer is sent first, then
        /// CompleteAuthentication is called. With no session, or a null answer (as the
        /// shared-secret server gives on a failed parse or proof), the client gets an empty error
        /// reply.
        /// </summary>
        void HandlePerformAuthentication(NetPacket packetIn)
        {
            var session = Connection.Authentication;
            if (session != null)
            {
                var reader = new NetReader(packetIn.Buffer);
                var data = reader.ReadByteArray();

                byte[] dataToSend;
                session.PerformAuthentication(data, out dataToSend);

                if (dataToSend != null)
                {
                    var writer = new NetWriter();
                    writer.WriteByteArray(dataToSend);

                    SendResponse(packetIn, writer, false);
                    session.CompleteAuthentication();
                    return;
                }
            }

            {
                // Repeat.
                var writer = new NetWriter();
                SendResponse(packetIn, writer, true);
            }
        }

        /// <summary>
        /// Only HID and serial devices can be named over the network; other types give null and are
        /// left out of lists and lookups.
        /// </summary>
        static NetDeviceType? GetNetDeviceType(HidDeviceBase device)
        {
            if (device is HidDevice) { return NetDeviceType.Hid; }
            if (device is SerialDevice) { return NetDeviceType.Serial; }
            return null;
        }

        IEnumerable<HidDeviceBase> GetAllDevices()
        {
            return Server.DeviceList.GetAllDevices();
        }

        /// <summary>
        /// The reply holds one nested entry per device: a type byte and a path, then for HID
        /// devices the vendor ID, product ID and version as 16-bit values. For example, three HID
        /// devices and one serial device give four entries, and the serial entry holds only the
        /// type and path.
        /// </summary>
        void HandleGetDeviceList(NetPacket packetIn)
        {
            var devices = GetAllDevices().ToArray();

            var writer = new NetWriter();
            foreach (var device in devices)
            {
                var deviceWriter = new NetWriter();
                if (TryWriteDevicePath(deviceWriter, device))
                {
                    if (device is HidDevice)
                    {
                        var hidDevice = (HidDevice)device;
                        deviceWriter.WriteUInt16((UInt16)hidDevice.VendorID);
                        deviceWriter.WriteUInt16((UInt16)hidDevice.ProductID);
                        deviceWriter.WriteUInt16((UInt16)hidDevice.ProductVersion);
                    }
                    else if (device is SerialDevice)
                    {

                    }
                    else { continue; }

                    writer.WriteNetWriter(deviceWriter);
                }
            }

            SendResponse(packetIn, writer, false);
        }

        /// <summary>
        /// Reads a type byte and a path and finds the device in the current list that matches both;
        /// returns null if the device is gone or the type differs.
        /// </summary>
        HidDeviceBase ReadDevicePath(NetReader reader)
        {
            var deviceType = (NetDeviceType)reader.ReadByte();
            var devicePath = reader.ReadString();
            return GetAllDevices().FirstOrDefault(d => d.DevicePath == devicePath && GetNetDeviceType(d) == deviceType);
        }

        bool TryWriteDevicePath(NetWriter writer, HidDeviceBase device)
        {
            var deviceType = GetNetDeviceType(device);
            if (deviceType == null) { return false; }

            writer.WriteByte((byte)deviceType);
            writer.WriteString(device.DevicePath);
            return true;
        }

        /// <summary>
        /// A path that matches no device, or any exception while reading properties, gives an empty
        /// error reply. HID devices send serial number, manufacturer, product, the three maximum
        /// report lengths as 16-bit values, then friendly name. Serial devices send file-system
        /// name and friendly name.
        /// </summary>
        void HandleGetDeviceDetails(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var device = ReadDevicePath(reader);
            bool ok = false;

            var writer = new NetWriter();
            if (device is HidDevice)
            {
                string serialNumber = null, manufacturer = null, product = null, friendlyName = null;
                int maxInputReportLength = 0, maxOutputReportLength = 0, maxFeatureReportLength = 0;
                try
                {
                    var hidDevice = (HidDevice)device;
                    serialNumber = hidDevice.GetSerialNumber();
                    manufacturer = hidDevice.GetManufacturer();
                    product = hidDevice.GetProductName();
                    maxInputReportLength = hidDevice.GetMaxInputReportLength();
                    maxOutputReportLength = hidDevice.GetMaxOutputReportLength();
                    maxFeatureReportLength = hidDevice.GetMaxFeatureReportLength();
                    friendlyName = hidDevice.GetFriendlyName();
                    ok = true;
                }
                catch { }

                if (ok)
                {
                    writer.WriteString(serialNumber);
                    writer.WriteString(manufacturer);
                    writer.WriteString(product);
                    writer.WriteUInt16((UInt16)maxInputReportLength);
                    writer.WriteUInt16((UInt16)maxOutputReportLength);
                    writer.WriteUInt16((UInt16)maxFeatureReportLength);
                    writer.WriteString(friendlyName);
                }
            }
            else if (device is SerialDevice)
            {
                string fileSystemName = null, friendlyName = null;
                try
                {
                    var serialDevice = (SerialDevice)device;
                    fileSystemName = serialDevice.GetFileSystemName();
                    friendlyName = serialDevice.GetFriendlyName();
                    ok = true;
                }
                catch { }

                if (ok)
                {
                    writer.WriteString(fileSystemName);
                    writer.WriteString(friendlyName);
                }
            }

            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// One byte: 1 while drivers are being installed, otherwise 0.
        /// </summary>
        void HandleGetDriverInstallationState(NetPacket packetIn)
        {
            byte state = (byte)(Server.DeviceList.AreDriversBeingInstalled ? 1 : 0);

            var writer = new NetWriter();
            writer.WriteByte(state);
            SendResponse(packetIn, writer, false);
        }

        /// <summary>
        /// Gives an error reply if the device can't be found, is not a HID device, or its
        /// descriptor can't be read.
        /// </summary>
        void HandleGetHidDeviceReportDescriptor(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var device = ReadDevicePath(reader) as HidDevice;

            byte[] data = null;
            if (device != null)
            {
                try { data = device.GetReportDescriptor(); }
                catch { }
            }

            var writer = new NetWriter();
            var ok = data != null;
            if (ok) { writer.WriteByteArray(data); }
            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// A success reply lists the port names one after another with no count, so an empty array
        /// gives an empty success reply.
        /// </summary>
        void HandleGetHidDeviceSerialPorts(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var device = ReadDevicePath(reader) as HidDevice;

            string[] ports = null;
            if (device != null)
            {
                try { ports = device.GetSerialPorts(); }
                catch { }
            }

            var writer = new NetWriter();
            var ok = ports != null;
            if (ok) { foreach (var port in ports) { writer.WriteString(port); } }
            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// The request holds a device type and path, then a nested list of options, each a nested
        /// GUID plus a serialized value. Options with unknown GUIDs are skipped. A success reply
        /// carries the new stream ID; no device, no free ID or a failed open gives an empty error
        /// reply.
        /// </summary>
        void HandleStreamOpen(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var device = ReadDevicePath(reader);
            bool ok = false;
            int streamID = -1;

            if (device != null)
            {
                // With IDs 0, 1 and 3 in use, this picks 2.
                for (int i = 0; i < MaxStreams; i++) if (!Streams.ContainsKey(i)) { streamID = i; break; }

                if (streamID >= 0)
                {
                    var openConfiguration = new OpenConfiguration();
                    var configReader = reader.ReadNetReader();
                    while (configReader.BytesLeft > 0)
                    {
                        var optionReader = configReader.ReadNetReader();
                        var guid = optionReader.ReadGuid();
                        var data = optionReader.ReadByteArray();
                        var option = OpenOption.FromGuid(guid);
                        if (option != null)
                        {
                            var value = option.Deserialize(data);
                            openConfiguration.SetOption(option, value);
                        }
                    }

                    HidStreamBase stream;
                    if (device.TryOpen(openConfiguration, out stream))
                    {
                        OpenStream(streamID, stream, device);
                        ok = true;
                    }
                }
            }

            var writer = new NetWriter();
            if (ok) { writer.WriteInt32(streamID); }
            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// Called from stream callback threads. Notify wakes WaitForNewData so Run sends the reply
        /// without waiting out the timeout.
        /// </summary>
        void OnCompletionEnqueue(Action action)
        {
            lock (SyncRoot) { OnCompletion.Enqueue(action); Connection.Connection.Notify(); }
        }

        /// <summary>
        /// The request holds a stream ID and a 16-bit length, so one read asks for at most 65535
        /// bytes. The reply, sent later from the Run loop, carries only the bytes actually read. An
        /// unknown ID or a throwing BeginRead gets an error reply at once.
        /// </summary>
        void HandleStreamRead(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();
            var length = reader.ReadUInt16();

            HidStreamBase stream;
            if (!Streams.TryGetValue(streamID, out stream))
            {
                HandleStreamReadCompletion(packetIn, false);
                return;
            }

            var buffer = new byte[length];
            // Runs on whatever thread completes the read, so it only queues the reply and never
            // touches the connection.
            AsyncCallback callback = ar =>
            {
                Action fail = () => HandleStreamReadCompletion(packetIn, false);
                int bytesRead;
                try { bytesRead = stream.EndRead(ar); }
                catch { OnCompletionEnqueue(fail); return; }
                OnCompletionEnqueue(() => HandleStreamReadCompletion(packetIn, true, buffer, bytesRead));
            };
            try { stream.BeginRead(buffer, 0, buffer.Length, callback, null); }
            catch { HandleStreamReadCompletion(packetIn, false); return; }
        }

        void HandleStreamReadCompletion(NetPacket packetIn, bool ok, byte[] buffer = null, int count = 0)
        {
            var writer = new NetWriter();
            if (ok) { writer.WriteByteArray(buffer, 0, count); }
            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// The request holds a stream ID, then the data. The reply is empty and is marked as an
        /// error if the ID is unknown or the write fails. As with reads, it is sent from the Run
        /// loop once the callback queues it.
        /// </summary>
        void HandleStreamWrite(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();

            HidStreamBase stream;
            if (!Streams.TryGetValue(streamID, out stream))
            {
                HandleStreamWriteCompletion(packetIn, false);
                return;
            }

            AsyncCallback callback = ar =>
            {
                Action fail = () => HandleStreamWriteCompletion(packetIn, false);
                try { stream.EndWrite(ar); }
                catch { OnCompletionEnqueue(fail); return; }
                OnCompletionEnqueue(() => HandleStreamWriteCompletion(packetIn, true));
            };
            var buffer = reader.ReadByteArray();
            try { stream.BeginWrite(buffer, 0, buffer.Length, callback, null); }
            catch { HandleStreamWriteCompletion(packetIn, false); return; }
        }

        void HandleStreamWriteCompletion(NetPacket packetIn, bool ok)
        {
            var writer = new NetWriter();
            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// Flushes synchronously and answers with the same empty reply as a write.
        /// </summary>
        void HandleStreamFlush(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();

            HidStreamBase stream;
            if (!Streams.TryGetValue(streamID, out stream))
            {
                HandleStreamWriteCompletion(packetIn, false);
                return;
            }

            try { stream.Flush(); }
            catch { HandleStreamWriteCompletion(packetIn, false); return; }
            HandleStreamWriteCompletion(packetIn, true);
        }

        /// <summary>
        /// Sends no reply; unknown IDs and errors from setting the timeouts are ignored.
        /// </summary>
        void HandleStreamSetTimeouts(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();
            var readTimeout = reader.ReadInt32();
            var writeTimeout = reader.ReadInt32();

            HidStreamBase stream;
            if (Streams.TryGetValue(streamID, out stream))
            {
                try
                {
                    stream.ReadTimeout = readTimeout;
                    stream.WriteTimeout = writeTimeout;
                }
                catch { }
            }
        }

        /// <summary>
        /// The request holds a stream ID, a 16-bit buffer length and a report ID. The length must
        /// be at least 1 because byte 0 holds the report ID. For example, length 9 and report ID 3
        /// give a buffer starting [3, 0, ...], and all 9 bytes are returned after GetFeature fills
        /// it.
        /// </summary>
        void HandleHidStreamGetFeature(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();
            var length = reader.ReadUInt16();
            var reportID = reader.ReadByte();

            HidStreamBase streamBase;
            if (!Streams.TryGetValue(streamID, out streamBase) ||
                length < 1 || !(streamBase is HidStream))
            {
                HandleStreamReadCompletion(packetIn, false);
                return;
            }
            var buffer = new byte[length]; buffer[0] = reportID;

            try
            {
                var stream = (HidStream)streamBase;
                stream.GetFeature(buffer);
            }
            catch { HandleStreamReadCompletion(packetIn, false); return; }
            HandleStreamReadCompletion(packetIn, true, buffer, length);
        }

        /// <summary>
        /// Passes the request's byte array to SetFeature unchanged. The reply is empty, and an
        /// error if the ID is unknown, the stream is not a HID stream, or SetFeature throws.
        /// </summary>
        void HandleHidStreamSetFeature(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();

            HidStreamBase streamBase;
            if (!Streams.TryGetValue(streamID, out streamBase) ||
                !(streamBase is HidStream))
            {
                HandleStreamWriteCompletion(packetIn, false);
                return;
            }

            var buffer = reader.ReadByteArray();
            try
            {
                var stream = (HidStream)streamBase;
                stream.SetFeature(buffer);
            }
            catch { HandleStreamWriteCompletion(packetIn, false); return; }
            HandleStreamWriteCompletion(packetIn, true);
        }

        /// <summary>
        /// Sends no reply; unknown IDs and non-serial streams are ignored.
        /// </summary>
        void HandleSerialStreamSetBaudRate(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();
            var baudRate = reader.ReadInt32();

            HidStreamBase streamBase;
            if (Streams.TryGetValue(streamID, out streamBase) &&
                streamBase is SerialStream)
            {
                var stream = (SerialStream)streamBase;
                stream.BaudRate = baudRate;
            }
        }

        void RaiseStreamOpened(HidServerStreamOpenedEventArgs e)
        {
            var handler = StreamOpened;
            if (handler != null) { handler(this, e); }
        }

        void RaiseStreamClosed(HidServerStreamEventArgs e)
        {
            var handler = StreamClosed;
            if (handler != null) { handler(this, e); }
        }

        /// <summary>
        /// When called while handling a packet, SyncRoot is held while StreamOpened handlers run.
        /// </summary>
        void OpenStream(int streamID, HidStreamBase stream, HidDeviceBase device)
        {
            Streams.Add(streamID, stream);
            RaiseStreamOpened(new HidServerStreamOpenedEventArgs(stream, device));
        }

        /// <summary>
        /// Removes the entry before closing and swallows errors from Close, so the entry is always
        /// gone and StreamClosed always fires.
        /// </summary>
        void CloseStream(int streamID, System.IO.Stream stream)
        {
            Streams.Remove(streamID);
            try { stream.Close(); } catch { }
            RaiseStreamClosed(new HidServerStreamEventArgs(stream));
        }

        /// <summary>
        /// Empty reply, marked as an error if no stream has that ID.
        /// </summary>
        void HandleStreamClose(NetPacket packetIn)
        {
            var reader = new NetReader(packetIn.Buffer);
            var streamID = reader.ReadInt32();

            var ok = false;
            HidStreamBase stream;
            if (Streams.TryGetValue(streamID, out stream)) { CloseStream(streamID, stream); ok = true; }

            var writer = new NetWriter();
            SendResponse(packetIn, writer, !ok);
        }

        /// <summary>
        /// Can be called from the device list's thread, hence the lock around the send.
        /// Unauthenticated clients get nothing, and the notification body is empty.
        /// </summary>
        void HandleDeviceListChanged(object sender, HidDeviceListChangedEventArgs e)
        {
            lock (SyncRoot)
            {
                if (!IsAuthenticated) { return; }
                var writer = new NetWriter();
                SendNotification(NetPacketCommand.DeviceListChanged, writer);
            }
        }

        /// <summary>
        /// Unlike responses, notifications carry no flags or channel number.
        /// </summary>
        void SendNotification(NetPacketCommand command, NetWriter dataOut)
        {
            var packet = new NetPacket();
            packet.Command = command;
            packet.Buffer = dataOut.Buffer;
            SendPacket(packet);
        }

        /// <summary>
        /// Echoes the request's channel number and command, which ties the reply to its request.
        /// Sets the Channelized flag, plus Error when error is true.
        /// </summary>
        void SendResponse(NetPacket packetIn, NetWriter dataOut, bool error)
        {
            var flags = NetPacketFlags.Channelized;
            if (error) { flags |= NetPacketFlags.Error; }

            var packet = new NetPacket();
            packet.Flags = flags;
            packet.ChannelNumber = packetIn.ChannelNumber;
            packet.Command = packetIn.Command;
            packet.Buffer = dataOut.Buffer;
            SendPacket(packet);
        }

        void SendPacket(NetPacket packet)
        {
            Connection.SendPacket(packet);
        }

        /// <summary>
        /// True only once a session exists and reports Ready.
        /// </summary>
        bool IsAuthenticated
        {
            get {
                var session = Connection.Authentication;
                return session != null && session.State == NetAuthenticationState.Ready; }
        }

        /// <summary>
        /// Captured from the socket at construction.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get;
            private set;
        }

        public object Tag
        {
            get;
            set;
        }
    }
}
