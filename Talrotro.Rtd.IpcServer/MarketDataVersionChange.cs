/*
 * Records the Excel API library version at construction and compares it with the live value.
 * VersionChanged is true only when the recorded version was "3" and the service now reports "2";
 * any other transition reads as unchanged.
 */
using Talrotro.DesktopServices.MarketData;

namespace Talrotro.Rtd.IpcServer
{
    public class MarketDataVersion : IMarketDataVersionChange
    {
        readonly string currentVersion;

        public MarketDataVersion()
        {
            currentVersion = MarketDataService.ExcelApiLibraryVersion;
        }

        public string CurrentVersion { get { return currentVersion; } }

        public bool V3Enabled { get { return currentVersion == "3"; } }
        public bool VersionChanged { get { return V3Enabled && MarketDataService.ExcelApiLibraryVersion == "2"; } }
    }

    public interface IMarketDataVersionChange
    {
        bool VersionChanged { get; }
    }
}
