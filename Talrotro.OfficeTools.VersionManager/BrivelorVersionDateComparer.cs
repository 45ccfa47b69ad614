/*
 * Makes the same decision as BrivelorVersionComparer but with BrivelorVersionDate values: any
 * differing date, earlier or later, means an update is waiting.
 */
using System;

namespace Talrotro.OfficeTools.VersionManager
{
	public class BrivelorVersionDateComparer
	{
		private readonly IBrivelorVersionRetriever retriever;

		public BrivelorVersionDateComparer(IBrivelorVersionRetriever retriever)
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
					BrivelorVersionDate current;
					// An unparsable current date becomes DateTime.MinValue, which no
					// two-digit-year parse yields, so a valid waiting date then counts as waiting;
					// an unparsable waiting date throws to the caller.
					try
					{
						current = new BrivelorVersionDate(retriever.Current());
					}
					catch (FormatException)
					{
						current = new BrivelorVersionDate(DateTime.MinValue);
					}

					var waiting = new BrivelorVersionDate(waitingStr);

					ret = !waiting.Equals(current);
				}

				return ret;
			}
		}

		public void Updated()
		{
			retriever.Updated();
		}
	}
}
