using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/// <summary>
	/// A raw tick as a tick stream delivers it: the monitor it came on, the securities of that
	/// monitor and the tick type.
	/// </summary>
	public abstract class BaseTickReply : Reply
	{
		private readonly int _monitorId;
		private readonly SecurityCollection _securities;
		private readonly int _tickType;

		protected BaseTickReply(int monitorId, Security[] securities, int tickType)
		{
			_monitorId = monitorId;
			_securities = SecurityCollection.ReadOnly(new SecurityCollection(securities ?? new Security[0]));
			_tickType = tickType;
		}

		public int MonitorId
		{
			get { return _monitorId; }
		}

		public SecurityCollection Securities
		{
			get { return _securities; }
		}

		public int Tick_type
		{
			get { return _tickType; }
		}
	}
}
