using System;
using System.Threading;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.Transport;

namespace Talrotro.Api
{
	/// <summary>
	/// Sends a batch of messages with at most a window of them awaiting their replies, through the
	/// transport's <see cref="SlidingWindowManager"/>, and collects the replies in order.
	/// </summary>
	internal static class SlidingWindow
	{
		/// <param name="send">Sends a message and returns the handle its reply sets.</param>
		/// <param name="collect">Takes the reply of a message once its handle is set.</param>
		/// <returns>The replies, one a message, in the messages' order.</returns>
		/// <exception cref="TimeoutException">A reply did not come within the timeout.</exception>
		public static object[] ProcessSynchronousRequests(Message[] messages, Func<object, WaitHandle> send,
			Func<WaitHandle, object, object> collect, int windowSize, int timeoutMilliseconds)
		{
			WaitHandle[] handles = new WaitHandle[messages.Length];
			int next = 0;
			SlidingWindowManager window = new SlidingWindowManager(msg => handles[next++] = send(msg), windowSize);
			foreach (Message msg in messages)
			{
				window.Submit(msg);
			}

			object[] replies = new object[messages.Length];
			for (int i = 0; i < messages.Length; i++)
			{
				if (!handles[i].WaitOne(timeoutMilliseconds, false))
				{
					throw new TimeoutException(String.Format("No reply to request {0} of {1} within {2} ms", i + 1, messages.Length, timeoutMilliseconds));
				}
				replies[i] = collect(handles[i], messages[i]);
				window.Release();
			}
			return replies;
		}
	}
}
