namespace Talrotro.Api
{
	/// <summary>
	/// A change of a remote (server API) user's logon state: the answer to a logon status query,
	/// or an update while the user is monitored.
	/// </summary>
	public class RemoteLogonUpdate
	{
		public enum UpdateType
		{
			REMOTE_LOGON_QUERY_RESPONSE,
			REMOTE_LOGON_MONITOR_UPDATE
		}

		public enum UpdateStatus
		{
			REQUEST_NOT_MADE,
			USER_LOGGED_OFF,
			USER_IDENTITY_INVALID,
			USER_LOGGED_ON,
			UNKOWN_ERROR,
			REQUEST_TIMED_OUT,
			REQUEST_FAILED_AUTHORIZATION
		}

		private readonly UpdateType _type;
		private readonly int _uuid;
		private readonly int _requestId;
		private readonly UpdateStatus _status;

		public RemoteLogonUpdate(UpdateType type, int uuid, int requestId, UpdateStatus status)
		{
			_type = type;
			_uuid = uuid;
			_requestId = requestId;
			_status = status;
		}

		public UpdateType Type
		{
			get { return _type; }
		}

		public int UUID
		{
			get { return _uuid; }
		}

		public int RequestId
		{
			get { return _requestId; }
		}

		public UpdateStatus Status
		{
			get { return _status; }
		}
	}
}
