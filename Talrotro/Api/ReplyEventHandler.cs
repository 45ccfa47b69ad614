using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Delegate called when a reply for a request is available.
	/// </summary>
	public delegate void ReplyEventHandler (Reply reply);
}
