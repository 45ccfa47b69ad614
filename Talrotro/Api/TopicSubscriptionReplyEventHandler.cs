/*
 * Callback signature that delivers a state object together with one IDataPoint.
 */
namespace Talrotro.Api
{
	public delegate void TopicSubscriptionReplyEventHandler (object state, IDataPoint dataPoint);
}
