using System;
using Talrotro.Api.DataTypes;
namespace Talrotro.Api.Replies.Server
{
	#region IntradayBarsReply
	/// <summary>
	/// Class <c>IntradayBarsReply</c> extends class <c>IntradayReply</c>. 
	/// It is a concrete class used to encapsulate replies from BbComm that 
	/// originate as responses to requests for intraday bars from Talrotro 
	/// market services.
	/// </summary>
    [Serializable]
	internal sealed class IntradayBarsReply : IntradayReply
	{
		#region Members ...

		/// <summary>
		/// Aspects the bars were requested for, stored as given. It may be null because neither
		/// constructor checks it.
		/// </summary>
		internal AspectField[] _aspectFields;
		
		/// <summary>
		/// Parameterless path that sets only the reply kind. Both flags keep their default false,
		/// and no request ID or aspects are stored.
		/// </summary>
		private IntradayBarsReply(  )
		{
			_replyType = Talrotro.Api.ReplyType.IntradayBarsReply;
		}

		#endregion
		#region Two Parameter Constructor (long, AspectField[]) ...
		/// <summary>
		/// Constructor that specifies the asynchronous request key  (requestID)
        /// for this reply and the aspects associated with the reply.
		/// </summary>
		/// <param name="requestID">Identifies the request</param>
		/// <param name="aspectFields">Aspects for request</param>
		public IntradayBarsReply(long requestID, AspectField[] aspectFields):
										base(requestID, false)
		{
			// The base is always given isIncomplete false, so a bars reply is never marked
			// incomplete. Exactly one of the two flags is true.
			_isBarsReply   = true;
			_isRawReply = false;
            _aspectFields = aspectFields;
			_replyType = Talrotro.Api.ReplyType.IntradayBarsReply;
		}
		#endregion
		#region Five Parameter Constructor (long, AspectField[], int, int, float) ...
        /// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply, the aspects associated with the 
        /// reply, along with a specified initial capacity for securities and 
        /// fields and a specified loadfactor.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
        /// <param name="aspectFields">Aspects associated with the reply.</param>
        /// <param name="securityCapacity">Initial capacity of security 
        /// container.</param>
        /// <param name="fieldCapacity">Initial capacity for fields container.
        /// </param>
        /// <param name="loadFactor">The load factor of the container.</param>
        public IntradayBarsReply(long requestID,
               AspectField[] aspectFields,
               int securityCapacity,
               int fieldCapacity,
               float loadFactor)
            : base(requestID,
                   securityCapacity,
                   fieldCapacity,
                   loadFactor,
                   false)
        {
            // Same state as the two-parameter constructor, with the container sizing passed
            // through. The base again gets false for isIncomplete.
            _isBarsReply = true;
            _isRawReply = false;
            _aspectFields = aspectFields;
            _replyType = Talrotro.Api.ReplyType.IntradayBarsReply;
        }

		#endregion
	}
	#endregion
}
