using System;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies.RulesEngine;

namespace Talrotro.Api.Replies.Server
{
	#region IntradayRawReply
	/// <summary>
	/// Class <c>IntradayRawReply</c> extends class <c>IntradayReply</c>. 
	/// It is a concrete class used to encapsulate replies from BbComm that 
	/// originate as responses to requests for intraday ticks from Talrotro 
	/// market services.
	/// </summary>
    [Serializable]
	internal sealed class IntradayRawReply : IntradayReply
	{
		#region Members ...
		
		/// <summary>
		/// Parameterless path that sets only the reply kind. IsRawReply stays false here, unlike
		/// the public constructors.
		/// </summary>
		private IntradayRawReply(  )
		{
			_replyType = Talrotro.Api.ReplyType.IntradayRawReply;
		}

		#endregion
		#region Two Parameter Constructor (long,bool) ...
        /// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply and indicates if it is incomplete.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
        /// <param name="isIncomplete">Specifies if the reply is complete 
        /// or incomplete.</param>
		public IntradayRawReply(long requestID, bool isIncomplete): base(requestID, isIncomplete)
		{
			// Raw tick replies set IsRawReply and clear IsBarsReply. ReplyUtil relies on the
			// runtime type instead of these flags to choose how to reverse.
			_isBarsReply   = false;
			_isRawReply    = true;
			_replyType = Talrotro.Api.ReplyType.IntradayRawReply;
		}


		#endregion
		#region Five Parameter Constructor (long,int,int,float,bool) ...
        /// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply, a specified initial capacity for 
        /// securities and fields and a specified loadfactor, and whether the 
        /// reply is complete or incomplete.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
        /// <param name="securityCapacity">Initial capacity of security 
        /// container.</param>
        /// <param name="fieldCapacity">Initial capacity for fields container.
        /// </param>
        /// <param name="loadFactor">The load factor of the container.</param>
        /// <param name="isIncomplete">Specifies if the reply is complete or 
        /// incomplete.</param>
        public IntradayRawReply(long requestID,
               int securityCapacity,
               int fieldCapacity,
               float loadFactor,
               bool isIncomplete)
            : base(requestID,
                   securityCapacity,
                   fieldCapacity,
                   loadFactor,
                   isIncomplete)
        {
            // Same flag and kind setup as the two-parameter constructor. The caller's isIncomplete
            // value is forwarded to the base.
            _isBarsReply = false;
            _isRawReply = true;
            _replyType = Talrotro.Api.ReplyType.IntradayRawReply;
        }

		#endregion
	}
	#endregion
}
