/*
 * Client connection that throttles replication and monitor requests through a
 * SlidingWindowManager. The constructor puts preprocessors on the base MessageReady and
 * ConnectionClosed. Each matching reply therefore frees a window slot, and a closed connection
 * empties the queue. Only after that are this class's own handlers, which hide the base ones,
 * raised.
 */
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.Transport 
{
	public class SlidingWindowConnection : BBClientConnection
	{
		private SlidingWindowManager _slidingWindowManager;
		private bool _isMonitoringRealtimedata;
		public new MessageReadyHandler MessageReady;

		public bool IsMonitoringRealtimedata
		{
			get
			{
				return _isMonitoringRealtimedata;
			}
			set
			{
				_isMonitoringRealtimedata = value;
			}
		}

		public void ClearSlidingWindowManagerQueue()
		{
			_slidingWindowManager.Clear();
		}

		public SlidingWindowConnection(string host, int port, bool isServerApi, string bbCommPath, int threshhold) : base(host, port, isServerApi, bbCommPath)
		{
			// The sender is bound to the base SendBBmessage, so released requests go straight out
			// instead of re-entering the override and the window.
			_slidingWindowManager = new SlidingWindowManager(new SlidingWindowManager.MessageSender(base.SendBBmessage), threshhold);
			
			MessageReady = null;
			ConnectionClosed = null;
			base.MessageReady = new MessageReadyHandler(MessageReadyPreprocessor);
			base.ConnectionClosed += new Transport.TcpClientConnection.ConnectionClosedHandler(ConnectionClosedPreprocessor);
		}

		public override event Transport.TcpClientConnection.ConnectionClosedHandler ConnectionClosed;
				
		public override void SendBBmessage(Message msg) 
		{
			// only put requests in the sliding window queue
			if (msg.PacketType == PacketTypeCode.BdpReplicationRequest || msg.PacketType == PacketTypeCode.StartMonitorRequest)
			{
				_slidingWindowManager.Submit(msg);
			}
			else
			{
				base.SendBBmessage(msg);
			}
		}

		public void CancelRequest(params uint[] corrIDs) 
		{
			_slidingWindowManager.Cancel(corrIDs);
		}

		private void ConnectionClosedPreprocessor(object state)
		{
			// Clears the queue and the outstanding count before subscribers hear of the close.
			_slidingWindowManager.Clear(); 
			if (ConnectionClosed != null) 
			{
				ConnectionClosed(state);
			}
		}
		
		private void MessageReadyPreprocessor(Message msg) 
		{
			if (msg != null) 
			{
				// Each of these replies frees one slot, which lets the next queued request go out.
				if (msg.PacketType == PacketTypeCode.GenericReplyMessage ||
					msg.PacketType == PacketTypeCode.ReplicationCreditRequest ||
					msg.PacketType == PacketTypeCode.StartMonitorResponse ||
					msg is ServerResponseErrorMessage) 
				{
					_slidingWindowManager.Release();
				}
				if (MessageReady != null) 
				{
					MessageReady(msg);
				}
			}
		}
	}
}
