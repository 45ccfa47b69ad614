using System;

using Talrotro.PriroRa.PriroRaProtocol;

using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface for the object that manages the connection to the data server.
	/// </summary>
	internal interface IConnectionManager
	{
		/// <summary>
		/// Status changes are reported through callback. isServerApi is passed separately from
		/// config.IsServerApi.
		/// </summary>
		void Start (IApiConfigurator config, ConnectionManagerStatusDelegate callback, bool isServerApi);

		bool Stop ();

		/// <summary>
		/// Takes the next message from the server; Enqueue queues one to be sent and returns
		/// whether it was accepted.
		/// </summary>
		Message Dequeue ();

		bool Enqueue (Message msg);

		void ShutdownQueues ();

		/// <summary>
		/// Accepts any number of correlation IDs, including none.
		/// </summary>
		void CancelRequest (params uint[] corrIDs);

		int getAddressFrom ();

		void SetApplicationId (byte[] ApplicationId);

		int PriroRaVersion { get; }

		int ConnectTimeout { get; }

		long ClientBoundQueueCount { get; }
	}
}
