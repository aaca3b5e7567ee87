/*
 * Connects over TCP to a remote device server, authenticates, and then presents the server's HID
 * and serial devices as local device and stream objects whose operations become network requests.
 * A background thread owns the receive and send loop. It reads packets, hands each channelized
 * reply to the callback registered under its channel number, and forwards device-list-change
 * notifications. Callers use SendRequest, which takes a free channel number from 1 to 255 under
 * _syncRoot, sends the packet, and blocks until the thread delivers the reply or the connection
 * ends. The nested device, stream and list classes all go through the owning client's SendRequest
 * and SendNotification and share its _syncRoot, _requests and _openStreams. Connect must succeed
 * before any of them are used, and Close ends the thread, fails every pending request and closes
 * every open stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HidSharp.Net.Authentication;
using HidSharp.Net.Exceptions;

namespace HidSharp.Net
{
    public class HidClient : IDisposable, IRemoteIdentity
    {
        /// <summary>
        /// Channel numbers travel in a byte field of the packet and zero is never handed out, so at
        /// most 255 requests can be waiting at once.
        /// </summary>
        private const int ChannelNumberMin = 1;
        private const int ChannelNumberMax = 255;

        /// <summary>
        /// Identifies a remote device by all five fields, and two refs are equal only when every
        /// field matches. As a result, the device list treats a device whose path, type or IDs
        /// change as one device removed and another added.
        /// </summary>
        private struct HidClientDeviceRef : IEquatable<HidClientDeviceRef>
        {
            public NetDeviceType DeviceType;
            public string DevicePath;
            public int VendorID;
            public int ProductID;
            public int ProductVersion;

            public override bool Equals(object obj)
            {
                return (obj is HidClientDeviceRef) && Equals((HidClientDeviceRef)obj);
            }

            public bool Equals(HidClientDeviceRef other)
            {
                return DeviceType == other.DeviceType && DevicePath == other.DevicePath &&
                       VendorID == other.VendorID && ProductID == other.ProductID && ProductVersion == other.ProductVersion;
            }

            /// <summary>
            /// Uses only VendorID and ProductID, which agrees with Equals because equal refs share
            /// both. Serial refs leave both at zero, so they all hash alike and rely on Equals to
            /// tell them apart.
            /// </summary>
            public override int GetHashCode()
            {
                return VendorID ^ ProductID;
            }
        }

        private INetAuthenticationMethod[] _authMethods;

        private NetPacketConnection _connection;
        private HidClientDeviceList _deviceList;
        /// <summary>
        /// Holds the streams opened through this client, keyed by the server's stream ID.
        /// ClientThread closes whatever remains here when the connection ends.
        /// </summary>
        private Dictionary<int, HidStreamBase> _openStreams;
        /// <summary>
        /// Holds completion callbacks for requests still awaiting a reply, keyed by channel number.
        /// An entry exists exactly while its channel is in use, which is how GetSequenceNumber
        /// finds a free one.
        /// </summary>
        private Dictionary<int, Action<NetPacket>> _requests;

        /// <summary>
        /// Guards _connection, _requests and _openStreams, and also serves as the monitor
        /// GetSequenceNumber waits on until a channel frees up.
        /// </summary>
        private object _syncRoot;
        private Thread _thread;

        public HidClient()
        {
            _deviceList = new HidClientDeviceList(this);
            _openStreams = new Dictionary<int, HidStreamBase>();
            _requests = new Dictionary<int, Action<NetPacket>>();

            _syncRoot = new object();

            // Starts with an empty password and no login parameters, so Connect always has at
            // least one method to offer.
            UseAnonymousLogin();
        }

        public void Connect(IPEndPoint remoteEP)
        {
            Throw.If.Null(remoteEP, "remoteEP");
            Connect(socket => socket.Connect(remoteEP));
        }

        public void Connect(string host, int port)
        {
            Throw.If.Null(host, "host").Negative(port, "port");
            Connect(socket => socket.Connect(host, port));
        }

        void Connect(Action<Socket> connectAction)
        {
            // A client holds one connection at a time, and Close must clear _thread before Connect
            // can run again.
            if (_thread != null)
            {
                throw new InvalidOperationException();
            }

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // If connecting fails, the socket is closed and the exception propagates before any
            // client state has changed.
            try { connectAction(socket); } catch { socket.Close(); throw; }
            // Disables Nagle's algorithm so that small request packets go out at once instead of
            // waiting to be coalesced.
            socket.NoDelay = true;

            _connection = new NetPacketConnection(new NetConnection(socket));

            // The thread must be running before authentication starts, because every SendRequest
            // below blocks until ClientThread delivers the reply.
            _thread = new Thread(ClientThread) { IsBackground = true, Name = "HID Network Client" };
            _thread.Start();


            // Authenticate:
            {
                // Takes a snapshot of the configured methods, so credentials set while this runs
                // do not change the session being built.
                var availableMethods = AuthenticationMethods.ToList();
                INetAuthenticationMethod selectedMethod = null;
                NetReader serverMethodData = null;

                // The client's method GUIDs go into their own nested block, and the server's reply
                // carries its GUIDs in the same nested form.
                var clientMethods = new NetWriter();
                foreach (var method in availableMethods)
                {
                    clientMethods.WriteGuid(method.MethodGuid);
                }

                var selectWriter = new NetWriter();
                selectWriter.WriteByte((byte)NetPacketAuthenticationCommand.SelectMethod);
                selectWriter.WriteNetWriter(clientMethods);
                // The reply holds a command byte and then a nested list of the server's GUIDs. The
                // first server GUID that matches a client method wins, so the server's order sets
                // the preference. An error, a different command or no match leaves selectedMethod
                // null.
                SendRequest(NetPacketCommand.Authenticate, selectWriter, (reader, error) =>
                {
                    if (!error)
                    {
                        var command = (NetPacketAuthenticationCommand)reader.ReadByte();
                        if (command == NetPacketAuthenticationCommand.SelectMethod)
                        {
                            var serverMethods = reader.ReadNetReader(65535);
                            while (serverMethods.BytesLeft > 0)
                            {
                                var serverMethodGuid = serverMethods.ReadGuid();
                                foreach (var method in availableMethods)
                                {
                                    if (method.MethodGuid == serverMethodGuid)
                                    {
                                        selectedMethod = method;
                                        // The reader is kept after its nested list has been
                                        // consumed, and its buffer is later passed to the session
                                        // as the server's method data.
                                        serverMethodData = reader;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                });

                // Close stops the thread and tears down the connection before the failure is
                // reported, so the client can be connected again.
                if (selectedMethod == null) { Close(); throw new LoginException("No supported authentication methods."); }

                // The session receives both the exact bytes this client sent in its selection
                // request and the server's reply.
                _connection.Authentication = selectedMethod.CreateSession(this, selectWriter.Buffer, serverMethodData.Buffer);

                {
                    // Each round feeds the previous reply into PerformAuthentication and sends
                    // whatever it produces. The first round passes null because nothing has been
                    // received yet.
                    byte[] receivedData = null, sendData;
                    // The loop ends when the session leaves the Authenticating state, when it has
                    // nothing to send, when the connection is lost, or when a failed round clears
                    // the session.
                    while (_connection != null && _connection.Authentication != null &&
                           _connection.Authentication.State == NetAuthenticationState.Authenticating)
                    {
                        _connection.Authentication.PerformAuthentication(receivedData, out sendData);
                        // Reset before each send so that receivedData only ever holds the reply to
                        // the current round.
                        receivedData = null;
                        if (sendData == null) { break; }

                        var writer = new NetWriter();
                        writer.WriteByteArray(sendData);
                        SendRequest(NetPacketCommand.AuthenticateData, writer, (reader, error) =>
                        {
                            if (!error)
                            {
                                receivedData = reader.ReadByteArray(65535);
                            }
                            else
                            {
                                // An error reply or a lost connection drops the session, which
                                // ends the loop and is reported below as a login failure.
                                var connection = _connection;
                                if (connection != null) { connection.Authentication = null; }
                            }
                        });
                    }
                }
            }

            // A lost connection is told apart from rejected credentials by whether Disconnect has
            // already cleared _connection.
            if (_connection == null) { Close(); throw new LoginException("Connection lost."); }
            // Any state other than Authenticated after the exchange counts as bad credentials,
            // including a session cleared by an error reply.
            if (_connection.Authentication == null || _connection.Authentication.State != NetAuthenticationState.Authenticated)
            {
                Close();
                throw new LoginException("Invalid username or password.");
            }

            // Reached only when the session reports Authenticated.
            _connection.Authentication.CompleteAuthentication();
        }

        public void Close()
        {
            // Close requires a prior Connect, so calling it twice, or disposing a client that was
            // never connected, throws.
            if (_thread == null)
            {
                throw new InvalidOperationException();
            }

            // Clearing _connection is what makes ClientThread leave its loop, which lets Join
            // return.
            Disconnect();
            _thread.Join();
            // Clearing the thread reference lets Connect be called again.
            _thread = null;
        }

        private void Disconnect()
        {
            // Exceptions while disposing the connection are swallowed, so shutdown still goes on
            // to join the thread and fail pending work.
            try
            {
                lock (_syncRoot)
                {
                    var connection = _connection;
                    if (connection != null)
                    {
                        // The field is cleared before disposing, so any thread that checks
                        // _connection under the lock sees the connection as gone instead of using
                        // a disposed one.
                        _connection = null;
                        connection.Dispose();
                    }
                }
            }
            catch { }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Close();
        }

        #endregion

        /// <summary>
        /// Runs for the life of one connection. Each pass reads available data, dispatches every
        /// complete packet, flushes pending outgoing data and then waits for more input. A failed
        /// receive or send, a cleared connection or an unexpected packet ends the loop.
        /// </summary>
        private void ClientThread()
        {
            // Captured so the finally block disposes the connection this thread started with, even
            // after Disconnect has cleared the field.
            var connection = _connection;
            try
            {
                while (true)
                {
                    lock (_syncRoot)
                    {
                        if (_connection == null) { break; }
                        if (!_connection.Connection.TryReceiveData()) { break; }
                    }

                    bool unexpectedPacket = false;
                    while (true)
                    {
                        NetPacket packet;
                        lock (_syncRoot)
                        {
                            if (_connection == null) { break; }
                            packet = _connection.TryReceivePacket();
                            if (packet == null) { break; } // Some data left over that isn't a whole packet.
                        }

                        if ((packet.Flags & NetPacketFlags.Channelized) != 0)
                        {
                            Action<NetPacket> requestCompletion;
                            lock (_syncRoot)
                            {
                                // A reply is matched by its channel number. A reply on a channel
                                // with no waiting request counts as unexpected and ends the
                                // connection.
                                if (!_requests.TryGetValue((int)packet.ChannelNumber, out requestCompletion))
                                {
                                    unexpectedPacket = true;
                                    break;
                                }
                                // The channel is freed before the callback runs, so a thread
                                // waiting in GetSequenceNumber can reuse it at once.
                                FreeSequenceNumber(packet.ChannelNumber);
                            }
                            // Runs on this thread without the lock held. The callback must not
                            // send a request itself, because only this thread could deliver the
                            // reply it would wait for.
                            requestCompletion(packet);
                        }
                        else
                        {
                            var command = packet.Command;
                            // Device-list notifications are accepted only once the session reports
                            // Ready. Before that, and for any other unsolicited command, the
                            // connection is dropped.
                            if (command == NetPacketCommand.DeviceListChanged && IsAuthenticated)
                            {
                                HandleDeviceListChanged();
                            }
                            else
                            {
                                unexpectedPacket = true;
                                break;
                            }
                        }
                    }
                    if (unexpectedPacket) { break; }

                    lock (_syncRoot)
                    {
                        if (_connection == null) { break; }
                        if (!_connection.Connection.TrySendData()) { break; }
                    }

                    // Read once into a local because the lock is not held while waiting, and
                    // another thread may clear the field in the meantime.
                    var localConnection = _connection;
                    if (localConnection == null) { break; }

                    // Waiting without the lock lets other threads queue packets while this thread
                    // sleeps.
                    localConnection.Connection.WaitForNewData(1000);
                }
            }
            finally
            {
                ((IDisposable)connection)?.Dispose();
            }

            // Makes sure _connection is null from here on, so requests sent during the cleanup
            // below fail at once instead of waiting.
            Disconnect();

            // Each request still waiting is given a null packet. SendRequest reports that to its
            // callback as an error, which also unblocks the caller.
            while (true)
            {
                Action<NetPacket> requestCompletion;
                lock (_syncRoot)
                {
                    if (_requests.Count == 0) { break; }
                    requestCompletion = _requests.First().Value;
                    FreeSequenceNumber(_requests.First().Key);
                }
                requestCompletion(null);
            }

            // Each remaining stream is removed before Close is called on it. Its close request
            // fails at once because _connection is already null, so this thread never waits on
            // itself.
            while (true)
            {
                HidStreamBase stream;
                lock (_syncRoot)
                {
                    if (_openStreams.Count == 0) { break; }
                    var kv = _openStreams.First();
                    stream = kv.Value;
                    _openStreams.Remove(kv.Key);
                }
                stream.Close();
            }
        }

        // Needs lock(_syncRoot).
        private void FreeSequenceNumber(int sequenceNumber)
        {
            // Removing the entry is what marks the channel free for GetSequenceNumber.
            _requests.Remove(sequenceNumber);
            Monitor.PulseAll(_syncRoot); // Required if we're waiting for a sequence number.
        }

        // Needs lock(_syncRoot).
        private int GetSequenceNumber()
        {
            // Returns the lowest free channel; for example, with channels 1 and 2 in use it
            // returns 3. When all 255 are taken, Monitor.Wait releases _syncRoot until
            // FreeSequenceNumber pulses, and then the scan repeats.
            while (true)
            {
                for (int i = ChannelNumberMin; i <= ChannelNumberMax; i++)
                {
                    if (!_requests.ContainsKey(i))
                    {
                        return i;
                    }
                }
                Monitor.Wait(_syncRoot);
            }
        }


        // Sends a channelized request and blocks until a response is received.
        // If an error occurs, error is set to true.
        private void SendRequest(NetPacketCommand command, NetWriter dataOut, RequestCompleteCallback callback)
        {
            // Each request gets its own monitor and flag, so a reply wakes only the thread that
            // sent it.
            var completionObject = new object();
            bool complete = false;
            // A null packet from a lost connection gives a null reader with error set, while a
            // packet with the Error flag gives a reader with error set. Callbacks therefore read
            // only when error is false.
            Action<NetPacket> adaptedCallback = packet =>
            {
                var reader = packet != null ? new NetReader(packet.Buffer) : null;
                callback(reader, packet == null || (packet.Flags & NetPacketFlags.Error) != 0);
                // Because complete is set after the callback returns, every value the callback
                // captured has been written before SendRequest returns.
                lock (completionObject) { complete = true; Monitor.Pulse(completionObject); }
            };

            int sequenceNumber;
            NetPacket packetOut;
            lock (_syncRoot)
            {
                // With no connection, the lock is released so the callback runs without holding
                // _syncRoot. It is then reacquired so the enclosing lock statement's exit stays
                // balanced, and the caller sees the request fail at once.
                if (_connection == null) { Monitor.Exit(_syncRoot); try { adaptedCallback(null); } finally { Monitor.Enter(_syncRoot); } return; }

                // May block here, with _syncRoot released, until a channel frees.
                sequenceNumber = GetSequenceNumber();

                packetOut = new NetPacket
                {
                    Command = command,
                    ChannelNumber = (byte)sequenceNumber,
                    Flags = NetPacketFlags.Channelized,
                    Buffer = dataOut.Buffer
                };

                // Sending and registering both happen under _syncRoot, and ClientThread looks
                // replies up under the same lock, so a reply cannot arrive to find no entry.
                SendPacket(packetOut);

                _requests.Add(sequenceNumber, adaptedCallback);
            }

            lock (completionObject)
            {
                // Loops because Monitor.Wait can return before the flag is set. If the callback
                // already finished before this thread got here, no wait happens.
                while (!complete) { Monitor.Wait(completionObject); }
            }
        }

        // Sends a non-channelized notification.
        private void SendNotification(NetPacketCommand command, NetWriter dataOut)
        {
            // A notification carries no channel number and registers no callback, so no reply is
            // expected and the call does not block.
            var packetOut = new NetPacket
            {
                Command = command,
                Buffer = dataOut.Buffer
            };

            SendPacket(packetOut);
        }

        private void SendPacket(NetPacket packet)
        {
            lock (_syncRoot)
            {
                // Packets sent after Disconnect are discarded without error.
                if (_connection == null) { return; }
                _connection.SendPacket(packet);
            }
        }

        private delegate void RequestCompleteCallback(NetReader reader, bool error);

        private void HandleDeviceListChanged()
        {
            // Raised on the thread pool because handlers may call GetAllDevices, which blocks in
            // SendRequest until ClientThread delivers the reply. Running the handlers on
            // ClientThread would stall that loop.
            ThreadPool.QueueUserWorkItem(_ => _deviceList.RaiseChanged());
        }

        // Notes on credentials:
        //
        // Credentials can be asynchronously set. Setting credentials after connecting
        // will not affect an existing authentication session.

        public void UseAnonymousLogin()
        {
            // An empty password with no parameters yields a shared-secret method that uses
            // LoginParameters.None.
            SetLoginCredentials("", (LoginParameters)null);
        }

        public void SetLoginCredentials(string username, string password)
        {
            Throw.If.Null(username, "username").Null(password, "password");
            LoginParameters parameters = null;
            // An empty username means no parameters at all, not an empty Username entry.
            if (username != "")
            {
                parameters = new LoginParameters();
                parameters.SetString(LoginParameters.Username, username);
            }
            SetLoginCredentials(password, parameters);
        }

        public void SetLoginCredentials(string password, LoginParameters parameters = null)
        {
            Throw.If.Null(password, "password");
            // The password is encoded as UTF-8 and passed on through the byte overload.
            SetLoginCredentials(Encoding.UTF8.GetBytes(password), parameters);
        }

        public void SetLoginCredentials(byte[] password, LoginParameters parameters = null)
        {
            Throw.If.Null(password, "password");
            // Replaces all methods with a single shared-secret method. A connection already made
            // keeps the method list it copied during Connect.
            AuthenticationMethods = new[] { new SharedSecretClientAuthenticationMethod(password, parameters ?? LoginParameters.None) };
        }

        internal IEnumerable<INetAuthenticationMethod> AuthenticationMethods { get; private set; }
        public HidDeviceList DeviceList { get { return _deviceList; } }

        /// <summary>
        /// True only when the session reports Ready. ClientThread uses this to decide whether
        /// DeviceListChanged notifications are allowed yet.
        /// </summary>
        private bool IsAuthenticated
        {
            get
            {
                var connection = _connection;
                if (connection == null) { return false; }
                var session = connection.Authentication;
                return session != null && session.State == NetAuthenticationState.Ready;
            }
        }
        /// <summary>
        /// Reads through the current connection, so it needs a connected client.
        /// </summary>
        public IPEndPoint RemoteEndPoint { get { return (IPEndPoint)_connection.Connection.Socket.RemoteEndPoint; } }

        /// <summary>
        /// Ties a device ref to its client and performs the requests shared by HID and serial
        /// devices: opening a stream and writing the ref that identifies the device to the server.
        /// </summary>
        sealed class HidClientDeviceComm
        {
            public HidClientDeviceComm(HidClient client, HidClientDeviceRef deviceRef)
            {
                Client = client;
                DeviceRef = deviceRef;
            }

            public T OpenDevice<T>(OpenConfiguration openConfig, Func<int, T> createStreamFromStreamID) where T : HidStreamBase
            {
                // Each option the configuration lists is serialized, and options whose serializer
                // returns null are left out. Each kept option becomes a nested record of its GUID
                // and data bytes.
                var optionsOut = new NetWriter();
                foreach (var option in openConfig.GetOptionsList())
                {
                    var data = option.Serialize(openConfig.GetOption(option));
                    if (data != null)
                    {
                        var optionOut = new NetWriter();
                        optionOut.WriteGuid(option.Guid);
                        optionOut.WriteByteArray(data);
                        optionsOut.WriteNetWriter(optionOut);
                    }
                }

                var writer = new NetWriter();
                // The request consists of the device ref followed by the nested options block.
                WriteDeviceRef(writer);
                writer.WriteNetWriter(optionsOut);

                // Stays -1 on an error reply, which the check below turns into an IOException.
                int streamID = -1;
                Client.SendRequest(NetPacketCommand.StreamOpen, writer, (deviceIn, error) =>
                {
                    if (!error)
                    {
                        streamID = deviceIn.ReadInt32();
                    }
                });

                if (streamID < 0)
                {
                    throw new System.IO.IOException("Unable to open device.");
                }

                // Registration happens under the client's lock so that ClientThread sees the
                // stream and closes it if the connection drops.
                lock (Client._syncRoot)
                {
                    if (Client._openStreams.ContainsKey(streamID))
                    {
                        // A duplicate ID is rejected before createStreamFromStreamID runs, so no
                        // stream object is created for it.
                        throw new System.IO.IOException("The server sent a stream ID that is already in use.");
                    }

                    var stream = createStreamFromStreamID(streamID);
                    Client._openStreams.Add(streamID, stream);
                    return stream;
                }
            }

            /// <summary>
            /// Only the type and path identify a device to the server; the vendor, product and
            /// version fields are not sent.
            /// </summary>
            public void WriteDeviceRef(NetWriter writer)
            {
                writer.WriteByte((byte)DeviceRef.DeviceType); // Device type.
                writer.WriteString(DeviceRef.DevicePath); // DevicePath.
            }

            public HidClient Client { get; private set; }
            public HidClientDeviceRef DeviceRef { get; private set; }
        }

        /// <summary>
        /// Holds one open stream's server-side ID and turns read, write, flush and close into
        /// requests tagged with that ID. An ID of -1 marks the stream as closed.
        /// </summary>
        sealed class HidClientStreamComm
        {
            public HidClientStreamComm(HidClient client, HidStreamBase stream, int streamID)
            {
                Client = client;
                SyncRoot = new object();
                _stream = stream;
                _streamID = streamID;
            }

            public void Close()
            {
                try
                {
                    int localStreamID;
                    // Swapping the ID to -1 under SyncRoot lets only the first Close send
                    // StreamClose. Later calls find -1 and do nothing.
                    lock (SyncRoot)
                    {
                        localStreamID = _streamID;
                        _streamID = -1;
                    }
                    if (localStreamID >= 0)
                    {
                        lock (Client._syncRoot)
                        {
                            // The stream is unregistered before the close request, so ClientThread
                            // no longer tries to close it.
                            Client._openStreams.Remove(localStreamID);
                        }

                        var writer = new NetWriter();
                        writer.WriteInt32(localStreamID);
                        // The reply, success or error, is ignored; only the wait for it matters.
                        Client.SendRequest(NetPacketCommand.StreamClose, writer, (dataIn, error) => { });
                    }
                }
                catch
                {
                }
            }

            public void Flush()
            {
                // Throws ObjectDisposedException once the stream has been closed.
                int localStreamID = GetStreamID();
                var writer = new NetWriter();
                writer.WriteInt32(localStreamID);
                bool ok = false;
                Client.SendRequest(NetPacketCommand.StreamFlush, writer, (dataIn, error) =>
                {
                    ok = !error;
                });

                // An error reply and a lost connection both leave ok false.
                if (!ok)
                {
                    throw new System.IO.IOException("Flush failed.");
                }
            }

            /// <summary>
            /// Sends the stream's current timeouts only when they differ from the last ones sent.
            /// The cached values start as null, so the first read or write always sends them. This
            /// is a notification, so no reply is awaited.
            /// </summary>
            private void SetTimeouts(int streamID)
            {
                int readTimeout, writeTimeout;
                lock (SyncRoot)
                {
                    readTimeout = _stream.ReadTimeout;
                    writeTimeout = _stream.WriteTimeout;
                    if (_serverReadTimeout == readTimeout && _serverWriteTimeout == writeTimeout) { return; }

                    _serverReadTimeout = readTimeout;
                    _serverWriteTimeout = writeTimeout;

                    var writer = new NetWriter();
                    writer.WriteInt32(streamID);
                    writer.WriteInt32(readTimeout);
                    writer.WriteInt32(writeTimeout);
                    Client.SendNotification(NetPacketCommand.StreamSetTimeouts, writer);
                }
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                int localStreamID = GetStreamID();
                SetTimeouts(localStreamID);

                var writer = new NetWriter();
                writer.WriteInt32(localStreamID);
                // The count is sent as a 16-bit value, and the reply is read with count as its
                // length limit.
                writer.WriteUInt16((ushort)count);
                bool ok = false;
                byte[] result = null;
                Client.SendRequest(NetPacketCommand.StreamRead, writer, (dataIn, error) =>
                {
                    ok = !error;
                    if (ok)
                    {
                        result = dataIn.ReadByteArray(count);
                    }
                });

                if (!ok)
                {
                    throw new System.IO.IOException("Read failed.");
                }

                // Copies only as many bytes as the server returned, which may be fewer than count,
                // and returns that number.
                Array.Copy(result, 0, buffer, offset, result.Length);
                return result.Length;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                int localStreamID = GetStreamID();
                SetTimeouts(localStreamID);

                var writer = new NetWriter();
                writer.WriteInt32(localStreamID);
                // Only the requested slice of buffer goes into the request.
                writer.WriteByteArray(buffer, offset, count);
                bool ok = false;
                Client.SendRequest(NetPacketCommand.StreamWrite, writer, (dataIn, error) =>
                {
                    ok = !error;
                });

                if (!ok)
                {
                    throw new System.IO.IOException("Write failed.");
                }
            }

            public int GetStreamID()
            {
                // Reads the field once so the check and the returned value agree even if Close
                // runs meanwhile.
                int localStreamID = _streamID;
                if (localStreamID < 0) { throw new ObjectDisposedException(null); }
                return localStreamID;
            }

            public HidClient Client { get; private set; }
            public object SyncRoot { get; private set; }

            int? _serverReadTimeout, _serverWriteTimeout;
            HidStreamBase _stream;
            int _streamID;
        }

        /// <summary>
        /// A remote HID device whose IDs and path come from the ref the list received. Its
        /// descriptor, serial ports and details are fetched from the server on demand.
        /// </summary>
        sealed class HidClientDevice : HidDevice
        {
            public override string DevicePath { get { return _comm.DeviceRef.DevicePath; } }
            public override int VendorID { get { return _comm.DeviceRef.VendorID; } }
            public override int ProductID { get { return _comm.DeviceRef.ProductID; } }
            public override int ProductVersion { get { return _comm.DeviceRef.ProductVersion; } }

            internal void Init(HidClientDeviceComm comm)
            {
                _comm = comm;
            }

            protected override HidStreamBase OpenDeviceAndRestrictAccess(OpenConfiguration openConfig)
            {
                // The new stream is linked to both its comm object and this device before
                // OpenDevice registers it.
                return _comm.OpenDevice(openConfig, streamID =>
                {
                    var stream = new HidClientStream();
                    var streamComm = new HidClientStreamComm(_comm.Client, stream, streamID);
                    stream.Init(streamComm, this);
                    return stream;
                });
            }

            protected override HidStreamBase OpenDeviceDirectly(OpenConfiguration openConfig)
            {
                // Only OpenDeviceAndRestrictAccess is supported for remote devices.
                throw new NotSupportedException();
            }

            public override byte[] GetReportDescriptor()
            {
                var writer = new NetWriter();
                _comm.WriteDeviceRef(writer);

                byte[] descriptor = null;
                // The descriptor reply is limited to 65535 bytes, and an error leaves descriptor
                // null.
                _comm.Client.SendRequest(NetPacketCommand.GetHidDeviceReportDescriptor, writer, (descriptorIn, error) =>
                {
                    if (!error)
                    {
                        descriptor = descriptorIn.ReadByteArray(65535);
                    }
                });

                if (descriptor == null)
                {
                    throw new System.IO.IOException("Failed to get report descriptor.");
                }

                return descriptor;
            }

            public override string[] GetSerialPorts()
            {
                var writer = new NetWriter();
                _comm.WriteDeviceRef(writer);

                List<string> serialPorts = null;
                // The reply is a run of strings read until it is exhausted. An empty reply gives
                // an empty array, while an error leaves the list null and throws below.
                _comm.Client.SendRequest(NetPacketCommand.GetHidDeviceSerialPorts, writer, (serialPortsIn, error) =>
                {
                    if (!error)
                    {
                        serialPorts = new List<string>();
                        while (serialPortsIn.BytesLeft > 0)
                        {
                            string serialPort = serialPortsIn.ReadString(maxLength: 65535);
                            serialPorts.Add(serialPort);
                        }
                    }
                });

                if (serialPorts == null)
                {
                    throw new System.IO.IOException("Failed to get serial ports.");
                }

                return serialPorts.ToArray();
            }

            public override int GetMaxInputReportLength() { RequiresDetails(); return _maxInput; }
            public override int GetMaxOutputReportLength() { RequiresDetails(); return _maxOutput; }
            public override int GetMaxFeatureReportLength() { RequiresDetails(); return _maxFeature; }
            public override string GetFriendlyName() { RequiresDetails(); return _friendlyName; }
            public override string GetManufacturer() { RequiresDetails(); return _manufacturer; }
            public override string GetProductName() { RequiresDetails(); return _productName; }
            public override string GetSerialNumber() { RequiresDetails(); return _serialNumber; }

            /// <summary>
            /// The first time any getter needs a detail, all details are fetched in one
            /// GetDeviceDetails request and then served from the cache. A failed fetch throws and
            /// is retried on the next call.
            /// </summary>
            private void RequiresDetails()
            {

                if (_hasDetails) { return; }

                var writer = new NetWriter();
                _comm.WriteDeviceRef(writer);

                _comm.Client.SendRequest(NetPacketCommand.GetDeviceDetails, writer, (detailsIn, error) =>
                {
                    lock (_getDetailsLock)
                    {
                        if (!error)
                        {
                            // Fields arrive in this order: serial number, manufacturer, product
                            // name, the three maximum report lengths as 16-bit values, and then
                            // friendly name.
                            _serialNumber = detailsIn.ReadString(maxLength: 65535);
                            _manufacturer = detailsIn.ReadString(maxLength: 65535);
                            _productName = detailsIn.ReadString(maxLength: 65535);
                            _maxInput = detailsIn.ReadUInt16();
                            _maxOutput = detailsIn.ReadUInt16();
                            _maxFeature = detailsIn.ReadUInt16();
                            _friendlyName = detailsIn.ReadString(maxLength: 65535);
                            _hasDetails = true;
                        }
                    }
                });

                // The flag is already set when SendRequest returns, because the callback completes
                // first.
                if (!_hasDetails)
                {
                    throw new System.IO.IOException("Failed to get device info.");
                }
            }

            HidClientDeviceComm _comm;

            bool _hasDetails;
            int _maxInput, _maxOutput, _maxFeature;
            string _manufacturer, _productName, _serialNumber;
            string _friendlyName;
            object _getDetailsLock = new object();
        }

        /// <summary>
        /// A HID stream whose reads, writes and feature reports go to the server through its comm
        /// object. The timeouts are plain properties that HidClientStreamComm sends before each
        /// read or write.
        /// </summary>
        sealed class HidClientStream : HidStream
        {
            public override HidDevice Device { get { return _device; } }
            public sealed override int ReadTimeout { get; set; }
            public sealed override int WriteTimeout { get; set; }

            internal void Init(HidClientStreamComm comm, HidDevice device)
            {
                _comm = comm;
                _device = device;
            }

            protected override void Dispose(bool disposing)
            {
                // Close errors are swallowed so that the base dispose always runs.
                try { _comm.Close(); } catch { }
                base.Dispose(disposing);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _comm.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _comm.Write(buffer, offset, count);
            }

            public override void GetFeature(byte[] buffer, int offset, int count)
            {
                // The request carries the stream ID, the requested length as 16 bits and the
                // leading byte of buffer at offset. The reply is copied back over the buffer
                // starting at offset.
                var streamID = _comm.GetStreamID();
                var writer = new NetWriter();
                writer.WriteInt32(streamID);
                writer.WriteUInt16((ushort)count);
                writer.WriteByte(buffer[offset]);

                bool ok = false;
                byte[] result = null;
                _comm.Client.SendRequest(NetPacketCommand.HidStreamGetFeature, writer, (dataIn, error) =>
                {
                    ok = !error;
                    if (ok)
                    {
                        result = dataIn.ReadByteArray(count);
                    }
                });

                if (!ok)
                {
                    throw new System.IO.IOException("GetFeature failed.");
                }

                Array.Copy(result, 0, buffer, offset, result.Length);
            }

            public override void SetFeature(byte[] buffer, int offset, int count)
            {
                var streamID = _comm.GetStreamID();
                var writer = new NetWriter();
                writer.WriteInt32(streamID);
                // SetFeature sends the whole slice, leading byte included, and expects only
                // success or error back.
                writer.WriteByteArray(buffer, offset, count);

                bool ok = false;
                _comm.Client.SendRequest(NetPacketCommand.HidStreamSetFeature, writer, (dataIn, error) =>
                {
                    ok = !error;
                });

                if (!ok)
                {
                    throw new System.IO.IOException("SetFeature failed.");
                }
            }

            HidClientStreamComm _comm;
            HidDevice _device;
        }

        /// <summary>
        /// A remote serial device that exposes only its path, file-system name and friendly name;
        /// the last two are fetched once from the server.
        /// </summary>
        sealed class SerialClientDevice : SerialDevice
        {
            public override string DevicePath { get { return _comm.DeviceRef.DevicePath; } }

            internal void Init(HidClientDeviceComm comm)
            {
                _comm = comm;
            }

            protected override HidStreamBase OpenDeviceAndRestrictAccess(OpenConfiguration openConfig)
            {
                return _comm.OpenDevice(openConfig, streamID =>
                {
                    var stream = new SerialClientStream();
                    var streamComm = new HidClientStreamComm(_comm.Client, stream, streamID);
                    stream.Init(streamComm);
                    return stream;
                });
            }

            protected override HidStreamBase OpenDeviceDirectly(OpenConfiguration openConfig)
            {
                throw new NotSupportedException();
            }

            public override string GetFileSystemName() { RequiresDetails(); return _fileSystemName; }
            public override string GetFriendlyName() { RequiresDetails(); return _friendlyName; }

            /// <summary>
            /// Follows the same lazy pattern as the HID device, but the details reply holds only
            /// the file-system name and the friendly name.
            /// </summary>
            private void RequiresDetails()
            {

                if (_hasDetails) { return; }

                var writer = new NetWriter();
                _comm.WriteDeviceRef(writer);

                _comm.Client.SendRequest(NetPacketCommand.GetDeviceDetails, writer, (detailsIn, error) =>
                {
                    lock (_getDetailsLock)
                    {
                        if (!error)
                        {
                            _fileSystemName = detailsIn.ReadString(maxLength: 65535);
                            _friendlyName = detailsIn.ReadString(maxLength: 65535);
                            _hasDetails = true;
                        }
                    }
                });

                if (!_hasDetails)
                {
                    throw new System.IO.IOException("Failed to get device info.");
                }
            }

            HidClientDeviceComm _comm;

            bool _hasDetails;
            string _fileSystemName, _friendlyName;
            object _getDetailsLock = new object();
        }

        /// <summary>
        /// A serial stream whose baud rate and timeouts are local properties pushed to the server
        /// before each read or write.
        /// </summary>
        sealed class SerialClientStream : SerialStream
        {
            public sealed override int BaudRate { get; set; }
            public sealed override int ReadTimeout { get; set; }
            public sealed override int WriteTimeout { get; set; }

            HidClientStreamComm _comm;
            /// <summary>
            /// The last baud rate sent. It starts as null, so the first read or write always sends
            /// it.
            /// </summary>
            int? _serverBaudRate;

            internal void Init(HidClientStreamComm comm)
            {
                _comm = comm;
            }

            protected override void Dispose(bool disposing)
            {
                try { _comm.Close(); } catch { }
                base.Dispose(disposing);
            }

            public override void Flush()
            {
                // Flush is a request and blocks until the server replies.
                _comm.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var streamID = _comm.GetStreamID();
                // The baud rate notification is queued on the connection before the read request;
                // HidClientStreamComm then sends the timeouts.
                UpdateSettings(streamID);
                return _comm.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                var streamID = _comm.GetStreamID();
                UpdateSettings(streamID);
                _comm.Write(buffer, offset, count);
            }

            /// <summary>
            /// Runs under the comm's SyncRoot, the same lock SetTimeouts uses, so two threads
            /// cannot both decide a change is needed and send it twice.
            /// </summary>
            private void UpdateSettings(int streamID)
            {
                int baudRate;
                lock (_comm.SyncRoot)
                {
                    baudRate = BaudRate;
                    if (baudRate != _serverBaudRate)
                    {
                        var writer = new NetWriter();
                        writer.WriteInt32(streamID);
                        writer.WriteInt32(baudRate);
                        _comm.Client.SendNotification(NetPacketCommand.SerialStreamSetBaudRate, writer);
                        _serverBaudRate = baudRate;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one device object per remote device ref, so repeated listings return the same
        /// objects for devices that are still present.
        /// </summary>
        sealed class HidClientDeviceList : HidDeviceList
        {
            public HidClientDeviceList(HidClient client)
            {
                _client = client;
                _devices = new Dictionary<HidClientDeviceRef, HidDeviceBase>();
                _syncRoot = new object();
            }

            public override IEnumerable<HidDeviceBase> GetAllDevices()
            {
                IEnumerable<HidDeviceBase> devices = null;
                var writer = new NetWriter();

                // The reply is a run of nested records. Each holds a type byte and a path,
                // followed by vendor, product and version for HID devices.
                _client.SendRequest(NetPacketCommand.GetDeviceList, writer, (deviceListIn, error) =>
                {
                    lock (_syncRoot)
                    {
                        var refs = new List<HidClientDeviceRef>();
                        var existingDevices = _devices.Keys.ToList();

                        if (!error)
                        {
                            while (deviceListIn.BytesLeft > 0)
                            {
                                var deviceIn = deviceListIn.ReadNetReader(maxLength: 65535);
                                var deviceRef = new HidClientDeviceRef
                                {
                                    DeviceType = (NetDeviceType)deviceIn.ReadByte(),
                                    DevicePath = deviceIn.ReadString(maxLength: 65535),
                                };
                                switch (deviceRef.DeviceType)
                                {
                                    case NetDeviceType.Hid:
                                        deviceRef.VendorID = deviceIn.ReadUInt16();
                                        deviceRef.ProductID = deviceIn.ReadUInt16();
                                        deviceRef.ProductVersion = deviceIn.ReadUInt16();
                                        break;

                                    case NetDeviceType.Serial:
                                        break;

                                    default:
                                        // Moves on to the next record, so records of unknown type
                                        // never reach refs.
                                        continue;
                                }

                                refs.Add(deviceRef);
                            }
                        }

                        // Refs that are new since the last listing get a device object, while refs
                        // already cached keep their existing object.
                        foreach (var deviceRef in refs.Except(existingDevices))
                        {
                            HidDeviceBase device;
                            switch (deviceRef.DeviceType)
                            {
                                case NetDeviceType.Hid:
                                    var hidDevice = new HidClientDevice();
                                    hidDevice.Init(new HidClientDeviceComm(_client, deviceRef));
                                    device = hidDevice;
                                    break;

                                case NetDeviceType.Serial:
                                    var serialDevice = new SerialClientDevice();
                                    serialDevice.Init(new HidClientDeviceComm(_client, deviceRef));
                                    device = serialDevice;
                                    break;

                                default:
                                    // Cannot be reached, because only HID and serial refs are ever
                                    // added to refs.
                                    throw new InvalidOperationException();
                            }

                            _devices.Add(deviceRef, device);
                        }

                        // Devices no longer reported are dropped. After an error reply refs stays
                        // empty, so every cached device is dropped and the listing comes back
                        // empty.
                        foreach (var deviceRef in existingDevices.Except(refs))
                        {
                            _devices.Remove(deviceRef);
                        }

                        // An array copy, so callers are unaffected when later listings change
                        // _devices.
                        devices = _devices.Values.ToArray();
                    }
                });

                // Set by the callback before SendRequest returns.
                return devices;
            }

            public override bool AreDriversBeingInstalled
            {
                get
                {
                    var writer = new NetWriter();
                    var installing = false;

                    // Reports false on an error reply or a lost connection, as well as when the
                    // Installing flag is clear.
                    _client.SendRequest(NetPacketCommand.GetDriverInstallationState, writer, (stateIn, error) =>
                    {
                        if (!error)
                        {
                            var state = (NetDriverInstallationStateFlags)stateIn.ReadByte();
                            if ((state & NetDriverInstallationStateFlags.Installing) != 0) { installing = true; }
                        }
                    });

                    return installing;
                }
            }

            HidClient _client;
            Dictionary<HidClientDeviceRef, HidDeviceBase> _devices;

            object _syncRoot;
        }
    }
}
