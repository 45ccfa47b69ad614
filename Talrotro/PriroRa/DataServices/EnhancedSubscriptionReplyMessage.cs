using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.DataServices
{
  /// <summary>
  /// The message container for an EnhancedSubscriptionReply message from the server.
  /// </summary>
  [ServiceCode((int) BBCommProtocol.eServiceCodes.SC_SUBSCRIPTION_ENHANCED_REPLY)]
  sealed class EnhancedSubscriptionReplyMessage : SubscriptionReplyMessage
  {
    /// <summary>
    /// Creates a new instance of the EnhanceSubscriptionReplyMessage.
    /// </summary>
    public EnhancedSubscriptionReplyMessage()
    {}
  }
}
