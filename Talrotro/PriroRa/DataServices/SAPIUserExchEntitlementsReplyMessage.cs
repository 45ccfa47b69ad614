using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.DataServices
{
    /// <summary>
    /// Reply to SAPIUserExchEntitlementsRequestMessage: per security, its status and entitlement
    /// ids, laid out as in ServerApiSecurityEntitlementsReplyMessage. PacketMisc holds the user
    /// verification error.
    /// </summary>
    [ServiceCode((int)BBCommMessageValue.BBCOMM_SAPI_USER_EXCH_ENTITLEMENTS_QUERY)]
    internal sealed class SAPIUserExchEntitlementsReplyMessage : ServerApiSecurityEntitlementsReplyMessage
    {
        public ServerApiSecurityEntitlementsElement[] UserEntitlements
        {
            get { return SecurityEntitlements; }
        }
    }
}
