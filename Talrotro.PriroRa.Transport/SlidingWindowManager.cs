/*
 * Limits how many requests are in flight at once. Submit sends while fewer than the threshold are
 * outstanding and queues the rest. Release frees one slot and drains the queue, and Cancel drops
 * queued requests by correlation ID. Every state change happens under lock(this), and messages are
 * sent while the lock is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport
{
	public class SlidingWindowManager
	{
		private int _numOutstandingRequests;
		private int _outstandingRequestsThreshhold;
		private Queue _requestQueue = new Queue();
		private MessageSender _sendMessage;

		public delegate void MessageSender(Message message);

		public SlidingWindowManager(MessageSender sendMessage, int outstandingRequestsThreshhold)
		{
			_sendMessage = sendMessage;
			_numOutstandingRequests = 0;
			// A threshold of zero or less is treated as 1.
			if (outstandingRequestsThreshhold <= 0)
				_outstandingRequestsThreshhold = 1;
			else
				_outstandingRequestsThreshhold = outstandingRequestsThreshhold;
		}

		public void Clear()
		{
			lock (this)
			{
				_requestQueue.Clear();
				_numOutstandingRequests = 0;
			}
		}

		public void Submit(Message message)
		{
			lock (this)
			{
				if (message != null)
				{
					if (_numOutstandingRequests < _outstandingRequestsThreshhold)
					{
						// With no sender the message is dropped and not counted.
						if (_sendMessage != null)
						{
							_numOutstandingRequests++;
							_sendMessage(message);
						}
					}
					else
					{
						_requestQueue.Enqueue(message);
					}
				}
			}
		}

		public void Cancel(params uint[] corrIDs)
		{
			lock (this)
			{
				// Only queued, unsent requests can be cancelled. The queue is rebuilt with the
				// remaining requests kept in their original order.
				if (_requestQueue.Count > 0 && corrIDs.Length != 0)
				{
					// check for request in queue
					List<uint> corrList = new List<uint>(corrIDs);
					List<Message> messagesToKeep = new List<Message>(this._requestQueue.Count);

					foreach (Message message in _requestQueue)
					{
						if (!corrList.Contains(message.CorrelationID))
						{
							messagesToKeep.Add(message);
						}
					}

					_requestQueue.Clear();
					foreach (Message message in messagesToKeep)
					{
						_requestQueue.Enqueue(message);
					}
				}
			}
		}

		public void Release()
		{
			lock (this)
			{
				if (_numOutstandingRequests > 0)
					_numOutstandingRequests--;

				// Example: with threshold 2, two requests in flight and one queued, a reply drops
				// the count to 1. The loop then sends the queued request, bringing the count back
				// to 2.
				while (_numOutstandingRequests < _outstandingRequestsThreshhold && _requestQueue.Count > 0)
				{
					Message message = (Message)_requestQueue.Dequeue();
					if (message != null)
					{
						_numOutstandingRequests++;
						_sendMessage(message);
					}
				}
			}
		}
	}
}
