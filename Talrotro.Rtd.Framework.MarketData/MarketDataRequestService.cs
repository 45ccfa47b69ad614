/*
 * Implements IDataRequestService by handing sending and cancelling to the static
 * MarketDataAdapter, and marks a request as a topic subscription when a reply handler is bound to
 * it.
 */
using Talrotro.Api;
using System;

namespace Talrotro.Rtd.Framework.MarketData
{
    public class MarketDataRequestService : IDataRequestService
    {
        public void BindReplyHandler(Request request, TopicSubscriptionReplyEventHandler replyHandler)
        {
            request.IsTopicSubscriptionRequest = true;
            // Handlers are attached with +=, so binding the same handler twice makes it run twice
            // per reply.
            request.TopicSubscriptionReplyEvent += replyHandler;
        }

        public Guid[] SendRequest(IRequestBase[] requests)
        {
            return MarketDataAdapter.SendRequest(requests);
        }

        public void CancelRequest(Guid requestId)
        {
            MarketDataAdapter.CancelRequest(requestId);
        }
    }
}
