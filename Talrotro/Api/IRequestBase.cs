using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface for RequestBase, the base class of all Request Classes.
	/// </summary>
	public interface IRequestBase
	{

		/// <summary> 
		/// Event called when data for this specific request is available
		/// </summary>
		event ReplyEventHandler ReplyEvent;

		/// <summary>
		/// Get a unique request identifier.
		/// </summary>
		Guid RequestId { get; }

		/// <summary>
		/// Set/Get user's private state. The state will also be returned as part of the Reply.
		/// It will be returned intact; user is responsible for managing concurrent accesses
		/// to this data.
		/// </summary>
		object State { get; set; }
		
		/// <summary>
		/// Set/Get License. If set, this License object will be used for this request.  An App base
		/// request will use the application's License, if the license for the request is not set. 
		/// </summary>
		ILicense License { get; set; }

		/// <summary>
		/// Returns the Request object for a IRequestBase object. Not directly called by the application
		/// </summary>
		Request ToRequest();
	}
}
