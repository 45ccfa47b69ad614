using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Delegate called when the status of the API changes.
	/// </summary>
	public delegate void StatusEventHandler (StatusCode status, string description);
}
