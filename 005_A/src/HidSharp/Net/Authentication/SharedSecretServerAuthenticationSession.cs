/*
 * Runs the server's side of a shared-secret login as a two-step exchange. `_phase` counts the
 * steps that have succeeded. The first message carries the client's encrypted exchange value and
 * login parameters. The server checks the credentials for the remote identity, passes the result
 * to the base class, and answers with its own exchange. The second message must hold the client's
 * proof; if it checks out, the server sends its own proof and marks the session authenticated.
 */
using System;

namespace HidSharp.Net.Authentication
{
    sealed class SharedSecretServerAuthenticationSession : SharedSecretAuthenticationSession
    {
        byte[] _localParameter;
        byte[] _remoteParameter;
        IRemoteIdentity _identity;
        ILoginMethod _credentials;

        /// <summary>
        /// Is 0 before the exchange and 1 after it; any later call throws.
        /// </summary>
        int _phase;

        public SharedSecretServerAuthenticationSession(
            IRemoteIdentity identity, ILoginMethod credentials, byte[] negotiationHash)
            : base(negotiationHash)
        {
            _identity = identity;
            _credentials = credentials;
        }

        protected override void PerformAuthenticationCore(byte[] receivedData, out byte[] dataToSend)
        {
            dataToSend = null;

            switch (_phase)
            {
            case 0:
                byte[] encryptedParameter;
                if (!TryParseRemoteExchange(receivedData, out encryptedParameter, out _remoteParameter))
                {
                    AuthenticationFailed();
                    return;
                }

                var loginParameters = new LoginParameters();
                loginParameters.Read(_remoteParameter);
                loginParameters.Freeze();

                byte[] exchangeLoginCredentials;
                if (!_credentials.TryLogin(_identity, loginParameters, out exchangeLoginCredentials))
                { exchangeLoginCredentials = null; }
                SetExchangeLoginCredentials(exchangeLoginCredentials);

                ProcessRemoteExchange(encryptedParameter);
                // The server's own parameters are `LoginParameters.None`; the same bytes are kept
                // for both proof steps.
                _localParameter = LoginParameters.None.Write();
                dataToSend = GenerateLocalExchange(_localParameter);
                break;

            case 1:
                if (!TryReceiveRemoteProof(receivedData, _localParameter, _remoteParameter))
                {
                    AuthenticationFailed();
                    // A failed proof returns before `_phase` advances.
                    return;
                }

                dataToSend = GenerateLocalProof(_localParameter, _remoteParameter);
                Authenticated();
                return;

            default:
                throw new InvalidOperationException();
            }

            // Reached only from phase 0; phase 1 returns after authenticating.
            _phase++;
        }

        protected override bool IsServer
        {
            get { return true; }
        }
    }
}
