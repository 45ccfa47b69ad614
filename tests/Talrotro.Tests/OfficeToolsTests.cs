using Microsoft.Win32;
using Talrotro.OfficeTools.DataModel;
using Xunit;

namespace Talrotro.Tests
{
    public class OfficeToolsTests
    {
        private const string SettingsKey = @"Software\Talrotro L.P.\Office Tools\Settings";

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
