/*
 * Both peers must build the same session input from one exchange, so it hashes the server's and
 * the client's negotiation bytes with SHA-256 and joins them server-first into 64 bytes.
 * Subclasses give the role and build the session from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace HidSharp.Net.Authentication {
    internal abstract class SharedSecretAuthenticationMethod : INetAuthenticationMethod {
        protected abstract INetAuthenticationSession CreateSession(IRemoteIdentity identity, byte[] negotiationHash);

        protected abstract bool IsServer { get; }

        public INetAuthenticationSession CreateSession(IRemoteIdentity identity, IList<byte> sentNegotiation, IList<byte> receivedNegotiation) {
            // Picking buffers by role means both sides put the same two hashes in the same order.
            var serverNegotiation = IsServer ? receivedNegotiation : sentNegotiation;
            var clientNegotiation = IsServer ? sentNegotiation     : receivedNegotiation;
            var serverNegotiationHash = new SHA256Managed().ComputeHash(serverNegotiation.ToArray());
            var clientNegotiationHash = new SHA256Managed().ComputeHash(clientNegotiation.ToArray());
            return CreateSession(identity, serverNegotiationHash.Concat(clientNegotiationHash).ToArray()); // hash depends on role also
        }
        /// <summary>
        /// The GUID lives in the base class, so client and server subclasses report the same value.
        /// </summary>
        public Guid MethodGuid { get { return new Guid("{41356C3B-7085-4011-B8DF-202086A02341}"); } }
    }
}
