using System;
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Summary description for ServerResponseErrorMessage.
	/// </summary>
	public class ServerResponseErrorMessage : ServerResponse
	{
		public enum ServerErrorCode
		{
			/// <summary>
			/// Unknown service 
			/// </summary>
			InvalidService  = 1,
			/// <summary>
			/// error involving Name Service operation 
			/// </summary>
			NameService     = 2,
			/// <summary>
			/// connection failure 
			/// </summary>
			ConnectionFault = 3,
			/// <summary>
			/// Error involving socket/comm. channel operation 
			/// </summary>
			Socket          = 4,
			/// <summary>
			/// service closed connection 
			/// </summary>
			ServiceHungUp   = 6,
			/// <summary>
			/// general system fault 
			/// </summary>
			SystemFault     = 127,
			/// <summary>
			/// Cancelled by numerus causes.
			/// </summary>
			Close = 7001,
			/// <summary>
			/// Server fault occured.
			/// </summary>
			ServerFault = 9001,
		}

		private ServerErrorCode _errorCode;
		private int _nodeId;
		private int _serviceId;

		public override void Deserialize(HostOrderReader reader)
		{
			base.Deserialize (reader);
		
			int errorCode;
			// PacketMisc packs several fields in decimal digits: the node id is in the last four
			// digits, the error code starts at the fifth digit, and the service id starts at the
			// eighth.
			if (this.PacketMisc < 0)
			{
				// A negative value up to 10000 in size is the error code itself, for example -4
				// gives Socket. A larger one is divided, so -30012 gives an error of -3 and a node
				// of -12.
				if (Math.Abs(this.PacketMisc) > 10000)
				{
					errorCode = this.PacketMisc / 10000;
				}
				else
				{
					errorCode = this.PacketMisc;
				}
				
				this.NodeID = this.PacketMisc % 10000;
			}
			else
			{
				this.NodeID = this.PacketMisc % 10000;
				// Example: 23090015 gives node 15 and error 309; the service id below is 2.
				errorCode = (this.PacketMisc % 10000000) / 10000;
				errorCode = DidClientSignAddendum(errorCode);
			}

			this.ServiceId = (this.PacketMisc % 1000000000) / 10000000;
			// The cast keeps values that are not named in ServerErrorCode, so Error may hold an
			// unnamed number.
			this.Error = (ServerErrorCode)errorCode;
		}

		private int DidClientSignAddendum(int error)
		{
			// Digits five to eight are read as one value; a value of exactly 9000 replaces the
			// error, so 9000 followed by any node digits becomes error 9000.
			int addendum = (PacketMisc % 100000000) / 10000;

			if (addendum == 9000) { // Then the client HAS signed the message
				return addendum;
			}
			else { // The client HAS NOT signed the message, so ignore the addendum
				return error;
			}
		}
		
		/// <summary>
		/// The error code returned from the server.
		/// </summary>
		public ServerErrorCode Error
		{
			get
			{
				return _errorCode;
			}

			set
			{
				_errorCode = value;
			}
		}

		public int NodeID
		{
			get
			{
				return this._nodeId;
			}

			set
			{
				this._nodeId = value;
			}
		}

		public int ServiceId
		{
			get
			{
				return this._serviceId;
			}

			set
			{
				this._serviceId = value;
			}
		}

    public ServerResponseErrorMessage()
    	:base()
    {}
	}
}
