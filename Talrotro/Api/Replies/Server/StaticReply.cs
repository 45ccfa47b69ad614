using System;

namespace Talrotro.Api.Replies.Server
{
	#region StaticReply
	/// <summary>
	/// Class <c>StaticReply</c> extends class <c>MarketReply</c>.  It is a 
	/// concrete class used to encapsulate replies from BbComm that originate 
	/// as responses from Talrotro market services and are of type "static".
	/// </summary>
    [Serializable]
	internal sealed class StaticReply : MarketReply
	{
		#region Default Constructor ...		
		/// <summary>
		/// Constructor that specifies that the object will not include an 
        /// asynchronous request key.
		/// </summary>
		public StaticReply()
		{
			// Marks the reply kind. It must be set in every constructor because the base
			// constructors do not know the subtype.
			_replyType = Talrotro.Api.ReplyType.StaticReply;
		}
		#endregion
		#region Single Parameter Constructor (long) ...
        /// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
		public StaticReply(long requestID) : base(requestID)
		{
			// Assigned after base(requestID) runs, so it overrides any kind the base constructor
			// may have set.
			_replyType = Talrotro.Api.ReplyType.StaticReply;
		}
		#endregion
		#region Four Parameter Constructor (int,int,int,float) ...
        /// <summary>
        /// Constructor that specifies the asynchronous 
        /// request key (requestID) for this reply, along with a specified 
        /// initial capacity for securities and fields and a specified 
        /// loadfactor.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
        /// <param name="securityCapacity">Initial capacity of security 
        /// container.</param>
        /// <param name="fieldCapacity">Initial capacity for fields container.
        /// </param>
        /// <param name="loadFactor">The load factor of the container.</param>
        public StaticReply(long requestID,
            int securityCapacity,
            int fieldCapacity,
            float loadFactor)
            : base(requestID,
                   securityCapacity,
                   fieldCapacity,
                   loadFactor)
        {
            // Capacities and load factor pass through to MarketReply unchecked. Only the reply
            // kind is specific to this class.
            _replyType = Talrotro.Api.ReplyType.StaticReply;
        }
		#endregion
	}
	#endregion
}
