/*
 * Reads the current and waiting version strings from two settings. Updated copies waiting into
 * current, so comparers afterwards see equal values until the waiting setting changes.
 */
using Talrotro.Util;

namespace Talrotro.OfficeTools.VersionManager
{
	public class BrivelorVersionRetriever : IBrivelorVersionRetriever
	{
		private readonly ISetting<string> currentSetting;
		private readonly ISetting<string> waitingSetting;

		public BrivelorVersionRetriever(ISetting<string> currentSetting, ISetting<string> waitingSetting)
		{
			this.currentSetting = currentSetting;
			this.waitingSetting = waitingSetting;
		}

		public string Current()
		{
			return currentSetting.Value;
		}

		public string Waiting()
		{
			return waitingSetting.Value;
		}

		public void Updated()
		{
			currentSetting.Value = waitingSetting.Value;
		}
	}
}
