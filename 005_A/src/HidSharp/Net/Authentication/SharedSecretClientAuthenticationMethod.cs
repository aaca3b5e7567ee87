/*
 * Builds client-side shared-secret sessions, keeping the password and login parameters given at
 * construction and marking the role as client so the base class orders the negotiation hashes
 * correctly.
 */
using HidSharp.Utility;

namespace HidSharp.Net.Authentication {
    internal sealed class SharedSecretClientAuthenticationMethod : SharedSecretAuthenticationMethod {
        private byte[]          _password;
        private LoginParameters _parameters;

        public SharedSecretClientAuthenticationMethod(byte[] password, LoginParameters parameters) {
            Throw.If.Null(password, "password");
            Throw.If.Null(parameters, "parameters");

            // Cloning the array means later changes to the caller's password bytes do not reach
            // new sessions.
            _password   = (byte[])password.Clone();
            _parameters = parameters.Clone();
        }

        protected override INetAuthenticationSession CreateSession(IRemoteIdentity identity, byte[] negotiationHash) {
            // Every session created here gets the same stored password and parameters.
            return new SharedSecretClientAuthenticationSession(_password, _parameters, negotiationHash);
        }
        protected override bool IsServer { get { return false; } }
    }
}
