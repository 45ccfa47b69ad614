using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api.Replies.Server
{
	#region IntradayReply
	/// <summary>
	/// Class <c>IntradayReply</c> extends class <c>MarketReply</c>.  It is the 
	/// base class used to encapsulate replies from BbComm 
	/// that originate as responses to requests for intraday ticks or intraday 
	/// bars from Talrotro market services.
	/// </summary>
    [Serializable]
    internal class IntradayReply : MarketReply
	{
		#region Members ...

		/// <summary>
		/// Left false by every IntradayReply constructor. Only the derived constructors set one of
		/// them, and they are meant to be mutually exclusive.
		/// </summary>
		protected bool  _isBarsReply;
		protected bool  _isRawReply;

		#endregion
		#region Default Constructor ...
		/// <summary>
		/// Default constructor
		/// </summary>
		protected IntradayReply(  )
		{
		}
		#endregion
		#region Two Parameter Constructor (long, bool) ...
		/// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for this reply and indicates if the reply is 
        /// incomplete.
		/// </summary>
		/// <param name="requestID">Identifies the request.</param>
        /// <param name="isIncomplete">Specifies if the reply is complete or 
        /// incomplete.</param>
		protected IntradayReply(long requestID, bool isIncomplete): base(requestID)
		{
			// Runs after MarketReply(requestID) has finished, so the incomplete state is set on a
			// fully initialised reply.
			SetIncomplete(isIncomplete);
		}
		#endregion
		#region Five Parameter Constructor (long,int,int,float,bool) ...
		/// <summary>
        /// Constructor that specifies the asynchronous request key 
        /// (requestID) for the MarketReply and a specified initial capacity 
        /// for securities and fields and a specified loadfactor, and whether 
        /// the reply was complete or incomplete.
		/// </summary>
		/// <param name="requestID">Identifies the request.</param>
        /// <param name="securityCapacity">Initial capacity of security 
        /// container.</param>
        /// <param name="fieldCapacity">Initial capacity for fields container.
        /// </param>
        /// <param name="loadFactor">The load factor of the container.</param>
		/// <param name="isIncomplete">Specifies if the reply is complete or 
		/// incomplete</param>
        protected IntradayReply(long requestID,
            int securityCapacity,
            int fieldCapacity,
            float loadFactor,
            bool isIncomplete)
            : base(requestID,
                   securityCapacity,
                   fieldCapacity,
                   loadFactor)
        {
            // Same as the two-parameter form, applied after the sized containers are created.
            SetIncomplete(isIncomplete);
        }
		#endregion
		#region Public Properties ...
        /// <summary>
        /// Gets the value of RawReply 
        /// </summary>
		public bool IsRawReply
		{
			// True only for replies built by the public IntradayRawReply constructors.
			get { return _isRawReply; }
		}
        /// <summary>
        /// Gets the value of barsReply
        /// </summary>
		public bool IsBarsReply
		{
			// True only for replies built by IntradayBarsReply's public constructors.
			get { return _isBarsReply; }
		}
		#endregion
        
	}
	#endregion
}
