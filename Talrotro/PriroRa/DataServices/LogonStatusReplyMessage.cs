/*
 * Decodes a logon status reply. The request id comes from the message's correlation ID, the body's
 * first 32-bit value is mapped to a RemoteLogonUpdate status, and any trailing bytes are read and
 * discarded. The second constructor builds an instance from a given status and id without parsing
 * anything.
 */
using System;

using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;
using Talrotro.Api;

using System.Diagnostics;

namespace Talrotro.PriroRa.DataServices
{
	[ServiceCode(74)]
	internal sealed class LogonStatusReplyMessage : ServerResponse
	{
		public RemoteLogonUpdate.UpdateStatus Status
		{
			get { return _status; }
		}

		public Int32 RequestId
		{
			get { return _requestId; }
		}

		/// <summary>
		/// These are the codes the server sends in the status field; any other value maps to
		/// UNKOWN_ERROR.
		/// </summary>
		private const Int32 PRILARIA_USER_LOGGED_OFF = -2;
		private const Int32 PRILARIA_LOGON_VALIDATION_FAILED = -1;
		private const Int32 PRILARIA_LOGON_VALIDATION_SUCCEEDED = 0;

		private RemoteLogonUpdate.UpdateStatus _status;
		private Int32 _requestId;

		// Empty constructor needed for invoke to work
		public LogonStatusReplyMessage() : base()
		{
			// Stays REQUEST_NOT_MADE until a body is parsed.
			_status = RemoteLogonUpdate.UpdateStatus.REQUEST_NOT_MADE;
		}

		public LogonStatusReplyMessage(RemoteLogonUpdate.UpdateStatus status, Int32 requestId)
		{
			_status = status;
			_requestId = requestId;
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, Int32 bodyLen)
		{
			if (bodyLen < 4)
			{
                throw new ProtocolException(string.Format("LogonStatusReplyMessage body length {0} shorter than minimum size: 4 bytes", bodyLen));
			}
			
			// If CorrelationID is a wider integer type, the unchecked cast keeps its low 32 bits
			// instead of throwing.
			_requestId = unchecked((Int32)CorrelationID);
			// Remove status field
			bodyLen -= 4;

			Int32 status = reader.ReadInt32();

			switch (status)
			{
				case PRILARIA_USER_LOGGED_OFF:
					_status = RemoteLogonUpdate.UpdateStatus.USER_LOGGED_OFF;
					break;
				case PRILARIA_LOGON_VALIDATION_FAILED:
					_status = RemoteLogonUpdate.UpdateStatus.USER_IDENTITY_INVALID;
					break;
				case PRILARIA_LOGON_VALIDATION_SUCCEEDED:
					_status = RemoteLogonUpdate.UpdateStatus.USER_LOGGED_ON;
					break;
				default:
					_status = RemoteLogonUpdate.UpdateStatus.UNKOWN_ERROR;
					break;
			}

			// Consume any remaining bytes to advance the reader stream
			if (bodyLen > 0)
			{
                Logger.WriteLineIf(TraceLevel.Warning, "{0} bytes remaining LogonStatusReplyMessage method - will consume", bodyLen);
				// Reading the surplus leaves the stream at the end of this body. With bodyLen 12,
				// the status takes 4 bytes and the remaining 8 are skipped.
				reader.ReadBytes(bodyLen);
			}
		}
	}
}
