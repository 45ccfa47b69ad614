using System;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Option types
	/// </summary>
	public enum OptionType: int
	{
		/// <summary>
		/// Range bounds are inclusive and share values with real options. Start equals AddrPair, so
		/// a value of 1 prints under either name.
		/// </summary>
		ProtocolOptionTypeStart		= 0x00000001,		// protocol option range start
		ProtocolOptionAddrPair		= 0x00000001,		//local address pair
		ProtocolOptionTimeout		= 0x00000002,		//time out option
		ProtocolOptionServiceKey	= 0x00000003,		//service key option

		ProtocolOptionTypeEnd		= 0x00000400,		// protocol option range end

		// these are tail options
		TailOptionTypeStart			= 0x00000401,		// Tail option range start
		/// <summary>
		/// Tail options take 0x401 through 0x800, directly after the protocol range's 0x400 end.
		/// </summary>
		TailOptionTypeEnd			= 0x00000800,		// Tail option range end

		// and now for application voltail header options
		AppVohdrOptionTypeStart				= 0x00000801,	//Application voltail header option range start
		AppVohdrOptionTypeMiscValue			= 0x00000801,	//miscellaneous value....to be assigned at runtime
		AppVohdrOptionTypeCpuserId1			= 0x00000802,
		AppVohrMiscFlags					= 0x00000803,
		/// <summary>
		/// Values 0xC01 through 0x1000 fall in no named range.
		/// </summary>
		AppVohdrOptionTypeEnd				= 0x00000C00,

        /// <summary>
        /// Has no End member, so application options are open-ended upward from 0x1001.
        /// </summary>
        AppOptionTypeStart = 0x00001001
		//For SetOption/GetOption
	}

	/// <summary>
	/// Packet Type; actually services
	/// </summary>
	public enum PacketTypeCode: int
	{
		ClientRequest		= 950,
		ConnectAsk			= 951,
		ConnectAccept		= 952,
		Disconnect			= 953,
		ErrorCom			= 956,
		ServerResponse		= 962,
		TickData			= 965,
		Heartbeat			= 984,
		//Service control
		ControlRequestMessage       = 1055,
		//UPDN
		DownstreamSessionMessage    = 1058,
		UpstreamSessionMessage      = 1059,
		UpstreamSessionDownMessage  = 1060,
		ClientSessionLostMessage    = 1061,
		Return2ServerSessionMessage = 1062,
		Return2ClientSessionMessage = 1063,
		UpstreamSessionUpMessage    = 1064,

		ResolveRequest              = 1206,
		ResolveResponse             = 1207,
		SubscriptionRequest         = 1208,
		SubscriptionResponse        = 1209,
		DesubscriptionRequest       = 1210,
		DesubscriptionResponse      = 1211, 
		SubscriptionLost            = 1212, 
		SubscriptionData            = 1213,

		// Codes that the shipment names but gives no value for. They are chosen here, once,
		// distinct from the codes above and inside the range the state machine accepts (900-1999).
		//Older session flow
		DEPRECATED_UpstreamSessionMessage   = 1100,
		DEPRECATED_DownstreamSessionMessage = 1101,
		DEPRECATED_ClientSessionLostMessage = 1102,
		DEPRECATED_AckClientSession         = 1103,
		DEPRECATED_ControlRequest           = 1104,
		DEPRECATED_GenericReplyMessage      = 1105,
		DEPRECATED_EchoSessionMessage       = 1106,
		DEPRECATED_EchoSessionMessage1      = 1107,
		SessionRoutingMessage               = 1108,
		SessionRoutingMessage1              = 1109,
		ControlRequest1                     = 1110,
		//Windowed requests and the replies that release their slot
		BdpReplicationRequest               = 1120,
		StartMonitorRequest                 = 1121,
		GenericReplyMessage                 = 1122,
		ReplicationCreditRequest            = 1123,
		StartMonitorResponse                = 1124,
		//Atomic subscription (V1) requests
		DATA_REQUEST_TYPE                   = SubscriptionRequest,
		PKT_TYPE_DESUBSCRIBE_REQUEST        = DesubscriptionRequest
	}

	/// <summary>
	/// Available Service Codes for the 950 packet.
	/// </summary>
	public enum ServiceCode: int
	{
		ControlCCSRoute						= 1,
		ControlCancelCommand				= 2,
		ControlCancelRequest				= 3,
		ControlCancelAck					= 4,
		ServiceStatus						= 9,
		/// <summary>
		/// Shares value 3 with ControlCancelRequest, as TickDataReply shares 4 with
		/// ControlCancelAck and HeartBeatReply shares 9 with ServiceStatus. A switch cannot list
		/// both names, and ToString may give either.
		/// </summary>
		TimezoneRequest						= 3,
		TickDataReply						= 4,
		HeartBeatReply						= 9,
		IntradayRequest						= 30,
		StaticRequest						= 37,
		HeaderRequest						= 39,
		SubscriptionRequest					= 49,
		InterdayRequest						= 61,
		/// <summary>
		/// The only negative code.
		/// </summary>
		HandshakeRequest					= -1,
		TickMonitorVWAP						= 76,
		StopMonitorVWAP						= 77,
		SubscriptionData					= 78,
		/// <summary>
		/// The timezone reply answers the TimezoneRequest code.
		/// </summary>
		SECURITY_DATA						= TimezoneRequest,
		EMPTY								= 89,
		/// <summary>
		/// Atomic subscription requests go to the service that TickMonitorVWAP names.
		/// </summary>
		PRIVATE_SERVICE						= TickMonitorVWAP
	}

	/// <summary>
	/// Used to specify the voltail encoding. This is now Client App Version?Encoding Ver
	/// </summary>
	public enum PayloadEncodingType : int
	{ 
		Raw = 0,
		Xml = 1,	//XML with just 1 level
		Ber = 2
	}

	public enum ClientReportRequestIDs : int
	{
		ReportNotificationAck				= 0,					// ACK
		/// <summary>
		/// One below int.MaxValue, while ReportVersionInfo is int.MaxValue itself.
		/// </summary>
		ReportAppSessIdInfo					= 0x7ffffffe,			// Applcation4 Session ID
		ReportVersionInfo					= 0x7fffffff,			// Version Info
	}

	public enum AtomicSubscriptionResultCode : int
	{
		/// <summary>
		/// Only zero means success; every other value is a failure reason.
		/// </summary>
		Success                         = 0,
		ServiceNotAvailable             = 1,
		UnknownSecurityIdentifier       = 2,
		InvalidTopicString              = 3,
		InvalidOverridesOrOptions       = 4,
		InvalidUTS                      = 5,
		RealtimeLimitsReached           = 6,
		NotAuthorized                   = 7,
		ServiceTimedOut                 = 8,
		InvalidSubscription             = 9,
		DelayedUser                     = 10,
		InternalError                   = 11,
		NotRealtimeSecurity             = 12,
		InvalidRealtimeField            = 13,

		// The names an older table of these results gave them, which the API's error mapping
		// reads; the two with no counterpart above get values of their own.
		ASRC_REQUESTACCEPTED            = Success,
		ASRC_INVALIDSECURITY            = UnknownSecurityIdentifier,
		ASRC_INVALIDSECURITYFIELD       = InvalidTopicString,
		ASRC_INVALIDOVERRIDE            = InvalidOverridesOrOptions,
		ASRC_OVERLIMIT                  = RealtimeLimitsReached,
		ASRC_NOPERMISSION               = NotAuthorized,
		ASRC_TIMEOUT                    = ServiceTimedOut,
		ASRC_INVALIDREQUEST             = InvalidSubscription,
		ASRC_UNAUTHORIZEDSOURCE         = DelayedUser,
		ASRC_UNSUPPORTEDSECTYPE         = NotRealtimeSecurity,
		ASRC_INVALIDFIELDID             = InvalidRealtimeField,
		ASRC_NOVALIDVWAP                = 14,
		ASRC_NOVALIDQUOTENORANGE        = 15,
	}

	/// <summary>
	/// Service codes of the data service replies that the BBComm layer carries; each is the code
	/// of its request.
	/// </summary>
	public enum eServiceCodes : int
	{
		SC_CLIENTREPORT									= 17,
		SC_SUBSCRIPTION_ENHANCED_REPLY					= 68,
		SC_TIMESERIES_ENHANCED_REPLY					= 75,
		SC_SUBSCRIPTION_ATOMIC_SUBSCRIPTION_REPLY		= 76,
		SC_SUBSCRIPTION_ATOMIC_DESUBSCRIPTION_REPLY		= 77,
		SC_SUBSCRIPTION_ATOMIC_SUBSCRIPTION_TICK_DATA_REPLY = 78
	}

	/// <summary>
	/// Packet types of the atomic subscription replies.
	/// </summary>
	public static class eATOMIC_SUBSCRIPTION_REPLY_MESSAGE_ID
	{
		public const PacketTypeCode SUBSCRIPTIONRESPONSE = PacketTypeCode.SubscriptionResponse;
		public const PacketTypeCode DESUBSCRIPTIONRESPONSE = PacketTypeCode.DesubscriptionResponse;
	}

	/// <summary>
	/// Values of a reply's PacketMisc.
	/// </summary>
	public enum eSERVERPERSISTENCECODE : int
	{
		/// <summary>
		/// Part of a reply whose other parts follow.
		/// </summary>
		PRIORITY_PARTIAL_RESP = 1
	}
}
