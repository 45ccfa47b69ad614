/*
 * Declares the callback that IConnectionManager.Start receives, which reports one of the
 * PriroraSessionStatus values below together with an Exception.
 */
using System;

namespace Talrotro.Api
{
	internal delegate void ConnectionManagerStatusDelegate (PriroraSessionStatus tcs, Exception ex);

	internal enum PriroraSessionStatus
	{
		Connected,

		Disconnected,

		UnableToConnectUpstream,

		RealtimeConnectionConnected,

		RealtimeConnectionDisconnected,

		AllPurposeConnectionConnected,
		
		AllPurposeConnectionDisconnected,

		AllPurposeConnectionWithSubscriptionsDisconnected,
	}
}
