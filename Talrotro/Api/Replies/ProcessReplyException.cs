/*
 * Serializable exception type that carries only a message and adds no members of its own.
 */
using System;

namespace Talrotro.Api.Replies
{
	[Serializable]
	class ProcessReplyException : Exception
	{
		public ProcessReplyException(String message) : base(message)
		{
		}
	}
}
