/*
 * Sends requests, binds reply handlers to them, and cancels them by the Guid ids that sending
 * returns.
 */
using System;

using Talrotro.Api;

namespace Talrotro.Rtd.Framework.MarketData
{
    public interface IDataRequestService
    {
        void BindReplyHandler(Request request, TopicSubscriptionReplyEventHandler replyHandler);
        Guid[] SendRequest(IRequestBase[] requests);
        void CancelRequest(Guid requestId);
    }
}
