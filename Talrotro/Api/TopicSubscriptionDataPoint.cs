/*
 * A data point carrying one value of type TValue and, optionally, an array of child data points of
 * the same type. Each constructor hands the reply error and either a timestamp or a sequence
 * number to the base DataPoint, always passing null as the base's second argument.
 */
using System;

namespace Talrotro.Api
{
    /// <summary>
    /// Represents a single server-side interval of market data responses.
    /// </summary>
    /// <typeparam name="TValue">Data type for contained value.</typeparam>
    public class TopicSubscriptionDataPoint<TValue> : DataPoint
    {
        /// <summary>
        /// Null unless one of the constructors that take dataPoints sets it. The caller's array
        /// reference is kept as is, so later changes to that array show here.
        /// </summary>
        private readonly TopicSubscriptionDataPoint<TValue>[] _dataPoints = null;

        /// <summary>
        /// Contained value.
        /// </summary>
        private readonly TValue _value;

        internal TopicSubscriptionDataPoint(ReplyError replyError, TValue val, DateTime time)
            : base(replyError, null, time)
        {
            _value = val;
        }

        internal TopicSubscriptionDataPoint(ReplyError replyError, TValue val, long sequence)
            : base(replyError, null, sequence)
        {
            _value = val;
        }

        internal TopicSubscriptionDataPoint(ReplyError replyError, TValue val, DateTime time,
                                            TopicSubscriptionDataPoint<TValue>[] dataPoints)
            : base(replyError, null, time)
        {
            _value = val;
            _dataPoints = dataPoints;
        }

        internal TopicSubscriptionDataPoint(ReplyError replyError, TValue val, long sequence,
                                            TopicSubscriptionDataPoint<TValue>[] dataPoints)
            : base(replyError, null, sequence)
        {
            _value = val;
            _dataPoints = dataPoints;
        }
    }
}
