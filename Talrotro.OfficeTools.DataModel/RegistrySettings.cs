/*
 * Exposes the application's persisted settings as static ISetting objects, each backed by one
 * registry value through PersistentSettingRegistry. Most values live under the current user's
 * Settings subkey; a few machine-wide values come from the local machine hive, some under the
 * parent key. The helper methods choose how each value is stored: strings and ints as given, bools
 * as "1"/"0" strings, and parsed types wrapped in two SettingSafe layers. UseV3Addins is the one
 * computed setting, combining a stored flag with two override strings.
 */
using System;
using Microsoft.Win32;
using Talrotro.Api.DataTypes;
using Talrotro.Util;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Stores and loads settings to the registry.
    /// </summary>
    public static class RegistrySettings
    {
        #region lamda methods for simple type conversions

        /// <summary>
        /// Store converter passed in by BoolSetting: true is written as "1" and false as "0".
        /// </summary>
        static object StoreBool(bool value)
        {
            return value ? TRUE : FALSE;
        }

        /// <summary>
        /// Inverse of StoreBool, but lenient: only a value equal to the string "0" reads as false,
        /// so "1" or any other string reads as true.
        /// </summary>
        static bool LoadBool(object value)
        {

            return value.Equals(FALSE) ? false : true;
        }
        #endregion

        #region internal registry setting access methods
        /// <summary>
        /// Builds a registry setting for types parsed from text, such as the enums and the p3prcnum
        /// int. It wraps that setting in SettingSafe&lt;T, FormatException&gt;, then wraps the
        /// result in SettingSafe&lt;T, ArgumentException&gt;, giving both layers the same default.
        /// The return type is ISetting&lt;T&gt;, so callers lose the ISettingDefault view that the
        /// string and bool helpers return.
        /// </summary>
        static ISetting<T> EnumSetting<T>(string name, T defaultValue)
        {
            PersistentSettingRegistry<T> a = new PersistentSettingRegistry<T>(_registryKey, _subKey, name, defaultValue);
            ISetting<T> b = new SettingSafe<T, FormatException>(a, defaultValue);
            ISetting<T> c = new SettingSafe<T, ArgumentException>(b, defaultValue);
            return c;
        }


        /// <summary>
        /// Plain string setting, with no converter and no SettingSafe wrapping.
        /// </summary>
        static ISettingDefault<string> StringSetting(string name, string defaultValue)
        {
            PersistentSettingRegistry<string> a = new PersistentSettingRegistry<string>(_registryKey, _subKey, name, defaultValue);
            return a;
        }

        /// <summary>
        /// Passes StoreBool and LoadBool, so the value is kept as a "1"/"0" string.
        /// </summary>
        static ISettingDefault<bool> BoolSetting(string name, bool defaultValue)
        {
            PersistentSettingRegistry<bool> a = new PersistentSettingRegistry<bool>(
                _registryKey, _subKey, name, defaultValue, StoreBool, LoadBool);
            return a;
        }
        #endregion

        #region class-level vars

        /// <summary>
        /// These are constants, so StoreBool and LoadBool can use them regardless of the order in
        /// which static fields are initialized.
        /// </summary>
        const string FALSE = "0";
        const string TRUE = "1";

        /// <summary>
        /// These fields must stay above every setting field below. Static initializers run in
        /// textual order and the helpers read _registryKey and _subKey, so a setting declared above
        /// them would be built with a null key and path.
        /// </summary>
        static readonly RegistryKey _registryKey = Registry.CurrentUser;
        static readonly string _subKey =
           @"Software\Talrotro L.P.\Office Tools\Settings";

        /// <summary>
        /// Parent of _subKey; the version and update-check values below are read from it in the
        /// local machine hive.
        /// </summary>
        static readonly string _subKey1 =
   @"Software\Talrotro L.P.\Office Tools";

        /// <summary>
        /// Loopback address used as the default for all four DAPI server addresses.
        /// </summary>
        static readonly string _defaultIP = "127.0.0.1";

        /// <summary>
        /// Shared default for all four DAPI server ports.
        /// </summary>
        static readonly int _defaultPort = 8194;

        
        #endregion

        #region settings

        public static ISetting<string> Language { get { return _language; } }
        /// <summary>
        /// A null default means this member returns null until a language has been stored.
        /// </summary>
        static readonly ISetting<string> _language = StringSetting("Language", null);

        /// <summary>
        /// The last used document template. May return null if Sticky Doc Template was never set.
        /// </summary>
        public static ISetting<string> LastDocTemplate { get { return _lastDocTemplate; } }
        static readonly ISetting<string> _lastDocTemplate = StringSetting("LastSelectedDocTemplate", null);


        /// <summary>
        /// Built directly as a raw int setting, without SettingSafe wrapping, like the other direct
        /// PersistentSettingRegistry&lt;int&gt; fields.
        /// </summary>
        static readonly ISetting<int> _lastTabIndex = new PersistentSettingRegistry<int>(_registryKey, _subKey, "LastSelectedTabIndex", 0);
        public static ISetting<int> LastTabIndex
        {
            get
            {
                return _lastTabIndex;
            }
        }


        public static ISetting<bool> SuspendRealTimeUpdates { get { return _suspendRealTimeUpdates; } }
        static readonly ISetting<bool> _suspendRealTimeUpdates = BoolSetting("SuspendRealTimeUpdates", false);

        public static ISetting<bool> BdpUpdate { get { return _bdpUpdate; } }
        static readonly ISetting<bool> _bdpUpdate = BoolSetting("BdpUpdate", true);

        public static ISetting<bool> BdhUpdate { get { return _bdhUpdate; } }
        static readonly ISetting<bool> _bdhUpdate = BoolSetting("BdhUpdate", false);

        public static ISetting<bool> EqsUpdate { get { return _eqsUpdate; } }
        static readonly ISetting<bool> _eqsUpdate = BoolSetting("EqsUpdate", false);

        public static ISetting<bool> BdsUpdate { get { return _bdsUpdate; } }
        static readonly ISetting<bool> _bdsUpdate = BoolSetting("BdsUpdate", false);

        public static ISetting<bool> BpubUpdate { get { return _bpubUpdate; } }
        static readonly ISetting<bool> _bpubUpdate = BoolSetting("BpubUpdate", false);

        public static ISetting<RefreshSetting> Refresh
        {
            get
            {
                return _refresh;
            }
        }
        static readonly ISetting<RefreshSetting> _refresh = EnumSetting<RefreshSetting>("Refresh", RefreshSetting.AllWorkbooks); 

        
        /// <summary>
        /// Only the value 1 turns V3 add-ins on. 0, which is the default, or any other number
        /// leaves them off unless an override applies.
        /// </summary>
        static readonly ISetting<int> _useV3Addins = new PersistentSettingRegistry<int>(_registryKey, _subKey, "UseV3Addins", 0); 

        /// <summary>
        /// Specifies if V3 addins should be used. Uses V2 Addins if not specified.
        /// </summary>
        public static bool UseV3Addins
        {
            get
            {
                bool v3AddinsEnabled = _useV3Addins.Value == 1;
                
                // Allow other app to override the setting for temporary purpose
                if(_v3AddinsOverride.Value != null)
                {
                    // The override is compared in lower case. "prompt" defers to
                    // V3AddinsOverrideResult: only "yes" enables, any other result disables, and a
                    // missing result keeps the stored flag. "yes" forces V3 on, and any other
                    // override text, including an empty string, forces it off. Example: override
                    // "Prompt" with no result and UseV3Addins = 1 gives true, while override "no"
                    // with UseV3Addins = 1 gives false.
                    switch(_v3AddinsOverride.Value.ToLower())
                    {
                        case("prompt"):
                            if(_v3AddinsOverrideResult.Value != null)
                                v3AddinsEnabled = _v3AddinsOverrideResult.Value.ToLower() == "yes"? true : false;
                            break;
                        case("yes"):
                            v3AddinsEnabled = true;
                            break;
                        default:
                            v3AddinsEnabled = false;
                            break;
                    }
                }

                return v3AddinsEnabled;
            }
        }

        public static ISetting<int> UpdateFrequency { get { return _updateFrequency; } }
        /// <summary>
        /// Raw int whose default of 300 applies while no value is stored.
        /// </summary>
        static readonly ISetting<int> _updateFrequency = new PersistentSettingRegistry<int>(_registryKey, _subKey, "UpdateFrequency", 300);


        public static ISetting<TsapiSystemSetting> TsapiSystem { get { return _tsapiSystem; } }
        static readonly ISetting<TsapiSystemSetting> _tsapiSystem = EnumSetting<TsapiSystemSetting>("TsapiSystem", TsapiSystemSetting.Production);

        public static ISetting<int> IsTSUser { get { return _isTSUser; } }
        /// <summary>
        /// Built through EnumSetting even though T is int, so it gets the same SettingSafe wrapping
        /// as the enum settings; defaults to 0.
        /// </summary>
        static readonly ISetting<int> _isTSUser = EnumSetting<int>("p3prcnum", 0);

        public static ISetting<bool> RememberSecuritySettings { get { return _rememberSecuritySettings; } }
        static readonly ISetting<bool> _rememberSecuritySettings = BoolSetting("RememberSecuritySettings", false);

        public static ISetting<MARKETSECTOR> InitMarketSector { get { return _initMarketSector; } }
        static readonly ISetting<MARKETSECTOR> _initMarketSector = EnumSetting<MARKETSECTOR>("InitMarketSector", MARKETSECTOR.Corp);


        public static ISetting<QUALIFIER> DefaultQualifier { get { return _defaultQualifier; } }
        static readonly ISetting<QUALIFIER> _defaultQualifier = EnumSetting<QUALIFIER>("DefaultTickerType", QUALIFIER.QUALIFIER_NONE);

        public static ISetting<string> DefaultSource { get { return _defaultSource; } }
        /// <summary>
        /// The default is read from SecuritySourceModel.EquityIndexList[0] while RegistrySettings
        /// is being initialized. That list must therefore hold at least one entry before any member
        /// of this class is first used, or the type initializer throws.
        /// </summary>
        static readonly ISetting<string> _defaultSource = StringSetting(
           "DefaultSecuritySource",
           SecuritySourceModel.EquityIndexList[0].Key);

        public static ISetting<bool> CheckForUpdates { get { return _checkForUpdates; } }
        static readonly ISetting<bool> _checkForUpdates = BoolSetting("CheckForUpdates", false);

        // smart tags defaulted to true
        public static ISetting<bool> SmartTagEnabled { get { return _smartTagEnabled; } }
        static readonly ISetting<bool> _smartTagEnabled = BoolSetting("STEnable", true);

        public static ISetting<int> BrowserProxyPort { get { return _browserProxyPort; } }
        /// <summary>
        /// Machine-wide value under a different product key in the local machine hive; defaults to
        /// 0.
        /// </summary>
        static readonly ISetting<int> _browserProxyPort = new PersistentSettingRegistry<int>(Registry.LocalMachine, @"SOFTWARE\Talrotro L.P.\Connection Wizard", "Browser Proxy Port", 0);

        public static ISetting<string> CurrentVersion { get { return _currentVersion; } }
        /// <summary>
        /// This value and WaitingVersion share the parent key and differ only by the 1 suffix on
        /// the value name; the path names below follow the same pairing.
        /// </summary>
        static readonly ISetting<string> _currentVersion = new PersistentSettingRegistry<string>(Registry.LocalMachine, _subKey1, "OTVersion", string.Empty);

        public static ISetting<string> WaitingVersion { get { return _waitingVersion; } }
        static readonly ISetting<string> _waitingVersion = new PersistentSettingRegistry<string>(Registry.LocalMachine, _subKey1, "OTVersion1", string.Empty);

        public static ISetting<string> CurrentPathName { get { return _currentPath; } }
        /// <summary>
        /// Unlike the other local machine values, the two path names sit under the Settings subkey
        /// rather than its parent.
        /// </summary>
        static readonly ISetting<string> _currentPath =
           new PersistentSettingRegistry<string>(Registry.LocalMachine, _subKey, "Path Name", string.Empty); 


        public static ISetting<string> WaitingPathName { get { return _waitingPath; } }
        static readonly ISetting<string> _waitingPath =
           new PersistentSettingRegistry<string>(Registry.LocalMachine, _subKey, "Path Name1", string.Empty); 

        public static ISetting<string> CheckForUpdateTime { get { return _checkForUpdateTime; } }
        static readonly ISetting<string> _checkForUpdateTime = new PersistentSettingRegistry<string>(Registry.LocalMachine, _subKey1, "CheckTime", string.Empty);

        
        /// <summary>
        /// Declared after UseV3Addins, which still works because that property body runs only after
        /// all static fields are initialized. Both values default to null, meaning no override.
        /// </summary>
        static readonly ISetting<string> _v3AddinsOverride = StringSetting("V3AddinsOverride", null);
        static readonly ISetting<string> _v3AddinsOverrideResult = StringSetting("V3AddinsOverrideResult", null);

        #region DAPI
        public static ISettingDefault<string> ConsumerPrimaryServerIP { get { return _consumerPrimaryServerIP; } }
        /// <summary>
        /// The DAPI members are typed ISettingDefault instead of ISetting. The StringSetting,
        /// BoolSetting and direct PersistentSettingRegistry constructions allow this because none
        /// of them is SettingSafe-wrapped.
        /// </summary>
        static readonly ISettingDefault<string> _consumerPrimaryServerIP = StringSetting("ConsumerPrimaryServerIP", _defaultIP);

        public static ISettingDefault<string> ConsumerSecondaryServerIP { get { return _consumerSecondaryServerIP; } }
        static readonly ISettingDefault<string> _consumerSecondaryServerIP = StringSetting("ConsumerSecondaryServerIP", _defaultIP);

        public static ISettingDefault<int> ConsumerPrimaryServerPort { get { return _consumerPrimaryServerPort; } }
        static readonly ISettingDefault<int> _consumerPrimaryServerPort = new PersistentSettingRegistry<int>(_registryKey, _subKey, "ConsumerPrimaryServerPort", _defaultPort);

        public static ISettingDefault<int> ConsumerSecondaryServerPort { get { return _consumerSecondaryServerPort; } }
        static readonly ISettingDefault<int> _consumerSecondaryServerPort = new PersistentSettingRegistry<int>(_registryKey, _subKey, "ConsumerSecondaryServerPort", _defaultPort);

        public static ISettingDefault<string> PublisherPrimaryServerIP { get { return _publisherPrimaryServerIP; } }
        static readonly ISettingDefault<string> _publisherPrimaryServerIP = StringSetting("PublisherPrimaryServerIP", _defaultIP);

        public static ISettingDefault<string> PublisherSecondaryServerIP { get { return _publisherSecondaryServerIP; } }
        static readonly ISettingDefault<string> _publisherSecondaryServerIP = StringSetting("PublisherSecondaryServerIP", _defaultIP);

        public static ISettingDefault<int> PublisherPrimaryServerPort { get { return _publisherPrimaryServerPort; } }
        static readonly ISettingDefault<int> _publisherPrimaryServerPort = new PersistentSettingRegistry<int>(_registryKey, _subKey, "PublisherPrimaryServerPort", _defaultPort);

        public static ISettingDefault<int> PublisherSecondaryServerPort { get { return _publisherSecondaryServerPort; } }
        static readonly ISettingDefault<int> _publisherSecondaryServerPort = new PersistentSettingRegistry<int>(_registryKey, _subKey, "PublisherSecondaryServerPort", _defaultPort);

        public static ISettingDefault<bool> ActiveDirAuthentication { get { return _activeDirAuthentication; } }
        static readonly ISettingDefault<bool> _activeDirAuthentication = BoolSetting("ActiveDirAuthentication", false);

        public static ISettingDefault<string> ActiveDirEntry { get { return _activeDirEntry; } }
        static readonly ISettingDefault<string> _activeDirEntry = StringSetting("ActiveDirEntry", string.Empty);
        #endregion

        public static ISetting<bool> BdpReturnDate { get { return _bdpReturnDate; } }
        /// <summary>
        /// Stored as a "1"/"0" string like the other BoolSetting values; defaults to false.
        /// </summary>
        static readonly ISetting<bool> _bdpReturnDate = BoolSetting("BdpReturnDate", false);
        #endregion
    }
}
