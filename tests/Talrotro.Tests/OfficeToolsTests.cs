using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Talrotro.OfficeTools.AppDataPersistence;
using Talrotro.OfficeTools.DataModel;
using Talrotro.Stubs.AppDataService;
using Xunit;

namespace Talrotro.Tests
{
    public class OfficeToolsTests
    {
        private const string SettingsKey = @"Software\Talrotro L.P.\Office Tools\Settings";

        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PersistentData_RoundTripsThroughTheWebService()
        {
            int port = FreePort();
            using (AppDataServer server = new AppDataServer(port))
            {
                server.Start();
                string url = "http://127.0.0.1:" + port + "/AppDataPersistence.asmx";
                string id = AppDataId.DataId(AppDataId.DataType.OfficeToolsFavorites);

                IPersistentData data = PersistentData.Factory(id, url);
                Assert.Equal(0, data.Count);
                data["fields"] = new[] { "PX_LAST", "NAME" };
                data["screen"] = 2;
                data.PersistToDatabase();
                data["screen"] = null;
                data.PersistToDatabase();

                IPersistentData reloaded = PersistentData.Factory(id, url);
                Assert.Equal(1, reloaded.Count);
                Assert.Equal(new[] { "PX_LAST", "NAME" }, (string[])reloaded["fields"]);
            }
        }

        [Fact]
        public void RegistrySettings_SaveReadAndFallBackOnBadValues()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.DeleteValue("BdhUpdate", false);
                key.SetValue("TsapiSystem", "NoSuchSystem");
            }
            try
            {
                Assert.False(RegistrySettings.BdhUpdate.Value);
                RegistrySettings.BdhUpdate.Value = true;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                    Assert.Equal("1", key.GetValue("BdhUpdate"));
                Assert.True(RegistrySettings.BdhUpdate.Value);
                Assert.Equal(TsapiSystemSetting.Production, RegistrySettings.TsapiSystem.Value);
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    key.DeleteValue("BdhUpdate", false);
                    key.DeleteValue("TsapiSystem", false);
                }
            }
        }
    }
}
