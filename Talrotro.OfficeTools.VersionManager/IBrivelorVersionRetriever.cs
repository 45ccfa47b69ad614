/*
 * Supplies current and waiting version strings and marks the waiting one installed.
 */
using System;

namespace Talrotro.OfficeTools.VersionManager
{
	public interface IBrivelorVersionRetriever
	{
		String Current();
		String Waiting();
		void Updated();
	}
}
