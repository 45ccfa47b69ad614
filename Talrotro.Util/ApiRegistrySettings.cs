using Microsoft.Win32;

namespace Talrotro.Util
{
	/// <summary>
	/// Machine-wide settings of the market-data API, under HKEY_LOCAL_MACHINE\Software\Talrotro L.P.\API.
	/// </summary>
	public static class ApiRegistrySettings
	{
		private const string ApiKey = @"Software\Talrotro L.P.\API";

		/// <summary>
		/// Whether the field metadata service builds the legacy field factory (its field
		/// database); it does unless the setting says otherwise.
		/// </summary>
		public static readonly ISettingDefault<bool> LoadLegacyMetaDataFieldFactory =
			new PersistentSettingRegistry<bool>(Registry.LocalMachine, ApiKey, "LoadLegacyMetaDataFieldFactory", true);
	}
}
