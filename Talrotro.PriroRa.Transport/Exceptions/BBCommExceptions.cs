/*
 * Exception types for the transport layer, all derived from BBCommException; the three session
 * exceptions carry the numeric session id the failure concerns, which stays 0 when their
 * parameterless constructor is used.
 */
using System;

using Talrotro.PriroRa.BBCommProtocol.Exceptions;

namespace Talrotro.PriroRa.Transport.Exceptions
{
    /// <summary>
    /// Only the constructor taking a message and inner exception passes details to the base class;
    /// the parameterless one leaves them at the base defaults.
    /// </summary>
    public class BBCommNotStartedException : BBCommException
    {
        public BBCommNotStartedException() : base() { }

        public BBCommNotStartedException(String Message, Exception ex)
            : base(Message, ex)
        {
        }
    }

    public class DuplicateSessionException : BBCommException
    {
        private uint sessionID;
        public DuplicateSessionException() {}
        public DuplicateSessionException(uint sessionID) { this.sessionID = sessionID; }
        public uint SessionID { get { return sessionID; } }
    }

    public class SessionClosedException : BBCommException
    {
        private uint sessionID;
        public SessionClosedException() {}
        public SessionClosedException(uint sessionID) { this.sessionID = sessionID; }
        public uint SessionID { get { return sessionID; } }
    }

	public class SessionNotFoundException : BBCommException
	{
		private UInt32 _sessionID;
		public SessionNotFoundException() { }
		public SessionNotFoundException(uint sessionID) { _sessionID = sessionID; }
		public uint SessionID { get { return _sessionID; } }
	}
}
