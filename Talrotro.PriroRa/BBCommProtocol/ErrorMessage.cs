using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// An error the communication layer returns for a request: the short header's service code
	/// holds the error code.
	/// </summary>
	public class ErrorMessage : ShortHeaderMessage
	{
		public enum ErrorCode : int
		{
			NoError = 0,
			InvalidService = 1,
			NameService = 2,
			ConnectionFault = 3,
			Socket = 4,
			ServiceUnavailable = 5,
			ServiceHungUp = 6,
			InvalidRequest = 7,
			Timeout = 8,
			NotAuthorized = 9,
			SystemFault = 127,
		}

		protected internal ErrorMessage() : base()
		{
			PacketType = PacketTypeCode.ErrorCom;
			RequiresTails = false;
		}

		public ErrorMessage(uint correlationID, ErrorCode error) : this()
		{
			CorrelationID = correlationID;
			PacketServiceCode = (int)error;
		}

		public ErrorCode Error
		{
			get { return (ErrorCode)PacketServiceCode; }
		}
	}
}
