/*
 * Compares the retriever's current and waiting strings as System.Version values. IsUpdateWaiting
 * stores the parsed waiting version that Waiting reads, so it must run first.
 */
using System;

namespace Talrotro.OfficeTools.VersionManager
{
	public class BrivelorVersionComparer
	{
		private readonly IBrivelorVersionRetriever retriever;
		private Version waiting;

		public BrivelorVersionComparer(IBrivelorVersionRetriever retriever)
		{
			this.retriever = retriever;
		}

		public bool IsUpdateWaiting
		{
			get
			{
				var ret = false;

				var waitingStr = retriever.Waiting();
				if (waitingStr != String.Empty)
				{
					Version current;
					try
					{
						current = new Version(retriever.Current());
					}
					catch (ArgumentException)
					{
						current = new Version("1.0.0.0");
					}

					waiting = new Version(waitingStr);

					ret = !waiting.Equals(current);
				}

				return ret;
			}
		}

		public String Waiting
		{
			get { return waiting.ToString(); }
		}

		public void Updated()
		{
			retriever.Updated();
		}
	}
}
