namespace Talrotro.Api
{
	/// <summary>
	/// Indicates the current status of the API. The status change of the API will be reported through the StatusEvent
	/// </summary>
	public enum StatusCode
	{
		/// <summary>API Reports a session conncetion.  Suppresses "Authorized User" message</summary>
		SessionConnected,
	
		/// <summary>API Reports a session diconnect</summary>
		SessionDisconnected,

		/// <summary>Establish a Session With Server</summary>
		SessionEstablished,

		/// <summary>Timeout waiting for Session with Server</summary>
		SessionTzTimedout,

		/// <summary>Session Has Been, Timezone Data Has Been Received</summary>
		SessionTzReceived,

		/// <summary>Session Unauthorized. User Not permitted</summary>
		UnauthorizedUser,

		/// <summary>Request not sent to Data Provider. Check Network/Connection</summary>
		UnableToSendRequest,

		/// <summary>Session Authorized. User Permitted</summary>
		AuthorizedUser,					// Session Authorized. User Permitted

		///	<summary>Message couldId not be sent. Check network/connection</summary>
		UnableToSendMessage,

		///	<summary>Failure while connecting to the Talrotro Data Server</summary>
		UnableToConnectUpstream,
		
		///	<summary>Api has not been initialized, make sure you call api.Start function</summary>
		Uninitialized,

		///	<summary>Api is shutting down, you may terminate your program now.</summary>
		ShuttingDown
	}
}
