using System;
using System.Collections;


namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Globa data structures that measure performace results of the API.
	/// </summary>
	public sealed class GlobalPerfCounters
	{
		#region data 
		//PriroRaTransport Counters
		static volatile uint _PriroRaTransportSocketConnects;
		/// <summary>
		/// The properties below do plain reads and writes, so an increment through them (read, add,
		/// write) can lose counts under concurrency even though the fields are volatile.
		/// </summary>
		static volatile uint _PriroRaTransportSuccessConnects;
		static volatile uint _PriroRaTransportDisconnects;
		static volatile uint _PriroRaTransportMessageCount;
		static volatile uint _PriroRaTransportConnectErrors;
		//ConnectionManager Counters
		static volatile uint _ConnectionManagerMessageRecievedCount;
		static volatile uint _ConnectionManagerMessageEnqueueFailCount;
		#endregion

		#region constructors
		private GlobalPerfCounters()
		{
			//prevent class construction since everything is just static data
		}
		#endregion
		#region properties

		/// <summary>
		/// Gets the count of globally active PriroRa connections to the distributed oob.
		/// </summary>
		public static uint PriroRaTransportSocketConnects
		{
			get {return _PriroRaTransportSocketConnects;}
			set {_PriroRaTransportSocketConnects = value;}
		}
		
		/// <summary>
		/// Gets of Global number of sucessful connections that have been established to the oob.
		/// </summary>
		public static uint PriroRaTransportSuccessConnects
		{
			get {return _PriroRaTransportSuccessConnects;}
			set {_PriroRaTransportSuccessConnects = value;}
		}
		
		/// <summary>
		/// Gets the global disconnects that have occurred on any connections in the client application.
		/// </summary>
		public static uint PriroRaTransportDisconnects
		{
			get {return _PriroRaTransportDisconnects;}
			set {_PriroRaTransportDisconnects = value;}
		}

		/// <summary>
		/// Gets the count of all messages received on all sessions in the client application.
		/// </summary>
		public static uint PriroRaTransportMessageCount
		{
			get {return _PriroRaTransportMessageCount;}
			set {_PriroRaTransportMessageCount = value;}
		}

		/// <summary>
		/// Gets the count of all successful and failed connects to the distributed oob.
		/// </summary>
		public static uint PriroRaTransportConnectErrors
		{
			get {return _PriroRaTransportConnectErrors;}
			set {_PriroRaTransportConnectErrors = value;}
		}

		/// <summary>
		/// Gets the global count of received events for all sessions in a client application.  
		/// </summary>
		public static uint ConnectionManagerMessageRecievedCount
		{
			get {return _ConnectionManagerMessageRecievedCount;}
			set {_ConnectionManagerMessageRecievedCount = value;}
		}

		/// <summary>
		/// Gets the message enqueue error count for all sessions in a client application.
		/// </summary>
		public static uint ConnectionManagerMessageEnqueueFailCount
		{
			get {return _ConnectionManagerMessageEnqueueFailCount;}
			set {_ConnectionManagerMessageEnqueueFailCount = value;}
		}
		#endregion
		#region methods
		/// <summary>
		/// Retrieves all performance counters for a particular subsystem in the API.
		/// </summary>
		/// <remarks>This is a public interface used by remote management agents.  Remote clients cannot 
		/// directly access the global performance counters without marshalling.  Instead they call this 
		/// interface to retrieve a category of performance counters defined by a string constant.</remarks>
		/// <param name="category">Identifies the performance counters of interest to the caller.</param> 
		/// <returns>An array of strings.  Count(i) is the counter name.  IDX(i+2) is the counter concurrent
		/// value at the time of the query.</returns>
		public static string[] GetStats(string category)
		{
			ArrayList outputList = new ArrayList(30);
			switch(category)
			{
			// Category names match case-sensitively.
			case "BBCOMMTRANSPORT":
				outputList.Add("PriroRa Transport: Socket Connections");
				outputList.Add(PriroRaTransportSocketConnects.ToString());
				outputList.Add("PriroRa Transport: Successfull Connections");
				outputList.Add(PriroRaTransportSuccessConnects.ToString());
				outputList.Add("PriroRa Transport: Disconnects ");
				outputList.Add(PriroRaTransportDisconnects.ToString());
				outputList.Add("PriroRa Transport: Total Messages");
				outputList.Add(PriroRaTransportMessageCount.ToString());
				outputList.Add("PriroRa Transport: Connect Errors");
				outputList.Add(PriroRaTransportConnectErrors.ToString());
				break;
			case "CONNECTIONMANAGER":
				outputList.Add("Connection Manager: Total Messages Recived");
				outputList.Add(ConnectionManagerMessageRecievedCount.ToString());
				outputList.Add("Connection Manager: Enqueue to Client Failures");
				outputList.Add(ConnectionManagerMessageEnqueueFailCount.ToString());
				break;
			case "ALL":
				outputList.Add("PriroRa Transport: Socket Connections");
				outputList.Add(PriroRaTransportSocketConnects.ToString());
				outputList.Add("PriroRa Transport: Successfull Connections");
				outputList.Add(PriroRaTransportSuccessConnects.ToString());
				outputList.Add("PriroRa Transport: Disconnects ");
				outputList.Add(PriroRaTransportDisconnects.ToString());
				outputList.Add("PriroRa Transport: Total Messages");
				outputList.Add(PriroRaTransportMessageCount.ToString());
				
				outputList.Add("PriroRa Transport: Connect Errors");
				outputList.Add(PriroRaTransportConnectErrors.ToString());
				
				outputList.Add("Connection Manager: Total Messages Recived");
				outputList.Add(ConnectionManagerMessageRecievedCount.ToString());
				outputList.Add("Connection Manager: Enqueue to Client Failures");
				outputList.Add(ConnectionManagerMessageEnqueueFailCount.ToString());
				break;
			default:
				break;
			}
			return (string[]) outputList.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Clears all performance counters for a particular subsystem in the API.
		/// </summary>
		/// <remarks>This is a public interface used by remote management agents.  Remote clients cannot 
		/// directly access the global performance counters without marshalling.  Instead they call this 
		/// interface to zero a category of performance counters defined by a string constant.</remarks>
		/// <param name="category">Identifies the performance counters of interest to the caller.</param> 
		/// <param name="commandParameters">Optional array of parameters to the command.</param> 
		public static void ClearStats(string category,string[] commandParameters)
		{
			switch(category)
			{
			case "BBCOMMTRANSPORT":
				PriroRaTransportSocketConnects = 0;
				PriroRaTransportSuccessConnects = 0;
				PriroRaTransportDisconnects = 0;
				PriroRaTransportMessageCount = 0;
				PriroRaTransportConnectErrors = 0;
				break;
			case "CONNECTIONMANAGER":
				ConnectionManagerMessageRecievedCount = 0;
				ConnectionManagerMessageEnqueueFailCount = 0;
				break;
			case "ALL":
				PriroRaTransportSocketConnects = 0;
				PriroRaTransportSuccessConnects = 0;
				PriroRaTransportDisconnects = 0;
				PriroRaTransportMessageCount = 0;
				PriroRaTransportConnectErrors = 0;
				ConnectionManagerMessageRecievedCount = 0;
				ConnectionManagerMessageEnqueueFailCount = 0;
				break;
			default:
				break;
			}
			return;
		}

		#endregion
	}
}
