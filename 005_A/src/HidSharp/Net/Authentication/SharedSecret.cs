/*
 * Runs the shared-secret handshake for both sides. The server method keeps one set of login
 * credentials and builds a new server session for each negotiation. The client session advances
 * through three phases, one per call. First it sends its local exchange. Next it parses the remote
 * exchange and parameter and sends a proof. Last it checks the remote proof. A parse or proof
 * failure reports failure and stops without moving to the next phase.
 */
using System.Security.Cryptography;

namespace HidSharp.Net.Authentication
{
    sealed class SharedSecretServerAuthenticationMethod : SharedSecretAuthenticationMethod
    {
        /// <summary>
        /// Held for the method's lifetime and handed to every session it creates, so all server
        /// sessions check against the same login store.
        /// </summary>
        ILoginMethod _credentials;

        public SharedSecretServerAuthenticationMethod(ILoginMethod credentials)
        {
            Throw.If.Null(credentials, "credentials");
            _credentials = credentials;
        }

        /// <summary>
        /// Each negotiation gets its own session, bound to that connection's negotiation hash.
        /// </summary>
        protected override INetAuthenticationSession CreateSession(IRemoteIdentity identity, byte[] negotiationHash)
        {
            return new SharedSecretServerAuthenticationSession(identity, _credentials, negotiationHash);
        }

        protected override bool IsServer { get { return true; } }
    }

    sealed class SharedSecretClientAuthenticationSession : SharedSecretAuthenticationSession
    {
        byte[] _localParameter;
        byte[] _remoteParameter;

        /// <summary>
        /// Counts completed steps: 0 sends the exchange, 1 answers it, 2 checks the proof. It only
        /// increments at the bottom of the switch, so phase 2 and any failure leave it unchanged.
        /// </summary>
        int _phase;

        public SharedSecretClientAuthenticationSession(byte[] password, LoginParameters parameters, byte[] negotiationHash) : base(negotiationHash)
        {
            // Serialized once because the same bytes must feed both proof generation and proof
            // verification.
            _localParameter = parameters.Write();
            SetExchangeLoginCredentials(password);
        }

        protected override void PerformAuthenticationCore(byte[] receivedData, out byte[] dataToSend)
        {
            dataToSend = null;

            switch (_phase)
            {
                case 0:
                    dataToSend = GenerateLocalExchange(_localParameter);
                    break;

                case 1:
                    byte[] remoteExchange;
                    // On a malformed reply this returns before _phase++, leaving dataToSend null.
                    if (!TryParseRemoteExchange(receivedData, out remoteExchange, out _remoteParameter))
                    {
                        AuthenticationFailed();
                        return;
                    }
                    ProcessRemoteExchange(remoteExchange);

                    // The proof covers both parameter blocks, so both sides must agree on each
                    // other's parameters.
                    dataToSend = GenerateLocalProof(_localParameter, _remoteParameter);
                    break;

                case 2:
                    if (!TryReceiveRemoteProof(receivedData, _localParameter, _remoteParameter))
                    {
                        AuthenticationFailed();
                        return;
                    }

                    Authenticated();
                    return;

                default:
                    throw new System.NotImplementedException();
            }

            _phase++;
        }

        protected override bool IsServer { get { return false; } }
    }
}
