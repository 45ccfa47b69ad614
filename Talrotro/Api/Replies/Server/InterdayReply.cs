using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api.Replies.Server
{
	#region InterdayReply
	/// <summary>
	/// Class <c>InterdayReply</c> extends class <c>MarketReply</c>.  It is a 
	/// concrete class used to encapsulate replies from BbComm that originate 
	/// as responses from Talrotro market services and are of interday type.
	/// </summary>
    [Serializable]
	internal sealed class InterdayReply : MarketReply
	{
		#region Default Constructor ...		
		/// <summary>
		/// Constructor that specifies that the object will not include an 
        /// asynchronous request key.
		/// </summary>
		public InterdayReply()
		{
			// Every constructor sets the reply kind, so an InterdayReply is recognised however it
			// was built.
			_replyType = Talrotro.Api.ReplyType.InterdayReply;
		}
		#endregion
		#region Single Parameter Constructor (long) ...
        /// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
		public InterdayReply(long requestID):base(requestID)
		{
			// Assigned after base(requestID) runs, so it overrides any kind the base constructor
			// may have set.
			_replyType = Talrotro.Api.ReplyType.InterdayReply;
		}
		#endregion
		#region Four Parameter Constructor (int,int,int,float) ...
        /// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply along with a specified initial capacity 
        /// for securities and fields and a specified loadfactor.
        /// </summary>
        /// <param name="requestID">Identifies the request.</param>
        /// <param name="securityCapacity">Initial capacity of security 
        /// container.</param>
        /// <param name="fieldCapacity">Initial capacity for fields container.
        /// </param>
        /// <param name="loadFactor">The load factor of the container.</param>
        public InterdayReply(long requestID,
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
            _replyType = Talrotro.Api.ReplyType.InterdayReply;
        }
		#endregion
	}
	#endregion
}
