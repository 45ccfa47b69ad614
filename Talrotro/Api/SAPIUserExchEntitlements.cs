/*
 * Holds a user verification result and an array of security entitlement records, both set once by
 * code in the same assembly and exposed read-only.
 */
namespace Talrotro.Api
{
    public class SAPIUserExchEntitlements
    {
        public enum UserVerificationError
        {
            /// <summary>
            /// Zero means success, so an unset field of this enum reads as success.
            /// </summary>
            UserVerificationSuccess = 0,
            InvalidUuid = 1,
            InvalidSid = 2,
            FirmMismatch = 3,
            SidUuidMismatch = 4,
            UserEidsFailure = 5
        }
        
        private readonly UserVerificationError _userVerificationError; 
        private readonly ServerApiSecurityEntitlements[] _sapiSecurityEntitlements;

        /// <summary>
        /// Leaves the result at success and the array null.
        /// </summary>
        private SAPIUserExchEntitlements()
        { }

        internal SAPIUserExchEntitlements(
                UserVerificationError userVerificationError,
                ServerApiSecurityEntitlements[] sapiSecurityEntitlements)
        {
            _userVerificationError              = userVerificationError;
            _sapiSecurityEntitlements           = sapiSecurityEntitlements;
        }

        public UserVerificationError VerificationError
        {
            get { return _userVerificationError; }
        }

        public ServerApiSecurityEntitlements[] SecurityEntitlements
        {
            // Returns the stored array itself rather than a copy.
            get { return _sapiSecurityEntitlements; }
        }
    }
}
