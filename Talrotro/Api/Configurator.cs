/*
 * Builds the API's runtime settings from an XML configuration section, or from built-in defaults
 * when there is none. The constructor seeds an object with defaults and parses the section into
 * it. If the section names a file, it parses that file instead and picks a license by the local
 * customer alias. FixupLocals then turns the parsed strings and numbers into typed fields such as
 * port, log level, boolean flags and license objects, which the IApiConfigurator properties
 * return. The same class also acts as the configuration section handler, handing back a copy of
 * the raw section node.
 */
using System;
using System.Xml;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using Talrotro.Api.DataTypes.Schema;
using IO = System.IO;
using Configuration = System.Configuration;

namespace Talrotro.Api {
    internal class Configurator : Configuration.IConfigurationSectionHandler, IApiConfigurator {

        /// <summary>
        /// Parsed schema object. After either constructor finishes it is non-null, so the
        /// properties below only check its child elements.
        /// </summary>
        TalrotroApi                _apiConfig;
        /// <summary>
        /// These flags are only ever set to true by FixupLocals, never back to false.
        /// </summary>
        bool                        _isServerApi;
        bool                        _disableStaticCache;
        bool                        _disableTickOptimization;
        TraceLevel                  _logLevel;
        int                         _port;
        int                         _secondaryPort;
        ServerApiLicense            _localUserLicense;
        /// <summary>
        /// Keyed by CustomerAlias; stays null unless the parsed config holds a license collection.
        /// </summary>
        Hashtable                   _licenseCollection;

        void LoadRemoteConfig(string file, string alias) {
        }

        /// <summary>
        /// Implementation that creates the configurator
        /// </summary>
        /// <param name="configNode"></param>
        internal Configurator(XmlNode configNode) {
            // Seeds fallback values before any parsing, so a port or log level that fails to parse
            // later keeps these.
            InitLocals();

            if (configNode != null) {
                try {
                    // Throws if the section lacks the expected API node; that error goes through
                    // the catch clauses below.
                    XmlNode apiConfigurationNode = ApiConfigurationPersist.ExtractApiConfigurationNode(configNode);

                    // Parsing into a freshly defaulted object means that, for example,
                    // _apiConfig.Connection is set before the XML is applied.
                    CreateDefaultConfig();

                    ApiConfigurationPersist.Parse(_apiConfig, apiConfigurationNode);

                    // A file reference means the real settings live elsewhere. The locally parsed
                    // object is kept only for its file path and CustomerAlias.
                    if (_apiConfig.file != null) {
                        // This means there is a remote Config
                        // If there is a remote config then CustomerAlias must be set
                        // to pick up the right licenses from a remote source.

                        TalrotroApi remoteConfig = _apiConfig;
                        // Replaces the local settings wholesale, so nothing parsed from the
                        // section survives except what remoteConfig holds.
                        CreateDefaultConfig();
                        ApiConfigurationPersist.Parse(_apiConfig, remoteConfig.file);

                        // The remote file may hold licenses for many customers; the local alias
                        // selects one. A null alias or no match leaves ServerApiLicense null.
                        _apiConfig.ServerApiLicense = FindLicense(remoteConfig.CustomerAlias, _apiConfig.ServerApiLicenseCollection);
                    }
                }
                catch (SchemaException) { throw; }
                catch (ApplicationException) { throw; }
                catch (Exception e) {
                    // Schema and application errors pass through unchanged above; anything else is
                    // wrapped with the raw section XML so the bad input shows in the message.
                    string reason =
                        String.Format("Unable to process Config. Contents:{0}{1}{2}Reason:{3}",
                        Environment.NewLine,
                        configNode.OuterXml != null ? configNode.OuterXml : "NO Xml Content",
                        Environment.NewLine,
                        e.Message);

                    throw new ApplicationException(reason, e);
                }
            }

            if (_apiConfig == null) {
                CreateDefaultConfig();
            }
            else {
                // Runs after the try, so exceptions it raises, such as a duplicate license alias,
                // reach the caller unwrapped.
                FixupLocals();
            }
        }

        /// <summary>
        /// InitLocals is not called here, so fields FixupLocals does not set keep their CLR
        /// defaults; for example, _logLevel stays TraceLevel.Off instead of Warning.
        /// </summary>
        internal Configurator() {
            CreateDefaultConfig();
        }	

	#region IConfigurationSectionHandler Members

        /// <summary>
        /// Returns a copy of the section node rather than a built Configurator; a null node yields
        /// null.
        /// </summary>
        public object Create(object parent, object input, XmlNode node) {
            if (node == null) return null;

            return node.Clone(); 
        }
    #endregion

	#region IApiConfigurator Members

        /// <summary>
        /// Returns the Server API license for the specified customer alias. If there is no license with the specified alias,
        /// it returns NULL.
        /// </summary>
        /// <param name="customerAlias"></param>
        /// <returns></returns>
        public ServerApiLicense GetLicense(string customerAlias) {
            // A non-null collection with a null customerAlias makes the Hashtable indexer throw
            // ArgumentNullException; a missing alias yields null.
            if (_licenseCollection == null) return null;
            return _licenseCollection[customerAlias] as ServerApiLicense;
        }

        public int LicenseCount {
            get  {
                if (_licenseCollection != null) {
                    return _licenseCollection.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Needs the config's ServerApiLicense element to be present. Without it this returns null,
        /// even if a license was found in the collection by CustomerAlias.
        /// </summary>
        public ServerApiLicense LocalUserLicense {
            get {
                if (_apiConfig == null || _apiConfig.ServerApiLicense == null) {
                    return null;
                }
                return _localUserLicense;
            }
        }

        public string Host {
            get {
                if(_apiConfig.Connection!=null)
                    return _apiConfig.Connection.Host;
                else
                    return null;
            }
        }

        public int Port {
            get {
                return _port;
            }
        }

        public int SecondaryPort {
            get {
                return _secondaryPort;
            }
        }

        /// <summary>
        /// These three assume Connection is non-null, which holds for defaults but depends on the
        /// parser for loaded configs.
        /// </summary>
        public int SlidingWindowThreshold {
            get { return _apiConfig.Connection.SlidingWindowThreshold; }
        }

        public int ReconnectInterval {
            get { 
                return _apiConfig.Connection.ReconnectInterval;
            }
        }

        public int ConnectTimeout {
            get {
                return _apiConfig.Connection.ConnectTimeout;
            }
        }

        public string FieldsTablePath {
            get {
                if(_apiConfig.Metadata!=null)
                    return _apiConfig.Metadata.FieldTable;
                else
                    return null;
            }
        }

        public string FieldsTableExtendedDescriptionsPath {
            get {
                if(_apiConfig.Metadata!=null)
                    return _apiConfig.Metadata.FieldTableExtendedDescriptions;
                else
                    return null;
            }
        }

        public string FieldsTableOverridesPath {
            get {
                if(_apiConfig.Metadata!=null)
                    return _apiConfig.Metadata.FieldTableOverrides;
                else
                    return null;
            }
        }

        public string CurrencyTablePath {
            get {
                if(_apiConfig.Metadata!=null)
                    return _apiConfig.Metadata.CurrencyTable;
                else
                    return null;
            }
        }

        public bool DelayLoadFieldTable {
            // Also checks _apiConfig, so this is false whenever the metadata element is absent.
            get { return _apiConfig!=null && _apiConfig.Metadata!=null && _apiConfig.Metadata.DELAY_LOAD_FIELD_TABLE; }
        }

        public bool DisableStaticCache {
            get {
                return _disableStaticCache;
            }
        }

        public bool DisableTickOptimization {
            get {
                return _disableTickOptimization;
            }
        }

        public bool IsServerApi {
            get {
                return _isServerApi;
            }
        }

        public int RequestProcessorQueueSize {
            get {
                if(_apiConfig.MarketDataAdapter!=null)
                    return _apiConfig.MarketDataAdapter.RequestProcessorQueueSize;
                else
                    return 0;
            }
        }

        public int ReplyProcessorQueueSize {
            get {
                if(_apiConfig.MarketDataAdapter!=null)
                    return _apiConfig.MarketDataAdapter.ReplyProcessorQueueSize;
                else
                    return 0;
            }
        }

        public int ApplicationIdTimeout {
            get {
                if(_apiConfig.MarketDataAdapter!=null)
                    return _apiConfig.MarketDataAdapter.ApplicationIdTimeout;
                else
                    return 0;
            }
        }

        public int TickCacheDepth {
            // Unlike the other adapter properties, which fall back to 0, this one falls back to
            // the library default depth.
            get { return (_apiConfig.MarketDataAdapter==null?MarketDataAdapter.DefaultTickCacheDepth:_apiConfig.MarketDataAdapter.TickCacheDepth); }
        }

        public bool IsLogSpecifiedInConfig {
            get { return (_apiConfig.Log==null?false:true); }
        }

        public string LogPath {
            get {
                if(_apiConfig.Log!=null)
                    return _apiConfig.Log.Folder;
                else
                    return null;
            }
        }

        public int LogMaxSize {
            get {
                if(_apiConfig.Log!=null)
                    return _apiConfig.Log.MaxSize;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Set only by FixupLocals from the Log element; otherwise it keeps the InitLocals value.
        /// </summary>
        public TraceLevel LogLevel {
            get { return _logLevel; }
        }
        #endregion

        #region Internal Methods

        void InitLocals() {
            _isServerApi				 = false;
            _disableStaticCache          = false;
            _disableTickOptimization     = false;
            _logLevel                    = TraceLevel.Warning;
            _licenseCollection           = null;
            // Usually overwritten when FixupLocals parses Connection.Port. It survives only if
            // that string fails to parse.
            _port                        = 8194;
            _localUserLicense            = null;
        }

        void CreateDefaultConfig() {
            // Discards any previous _apiConfig entirely; callers that need the old one must hold a
            // reference first, as the remote path does.
            _apiConfig                                                                       = new TalrotroApi();
            _apiConfig.Connection                                                            = new Connection();
            _apiConfig.Connection.Port                                                       = ConnectionManager.DefaultPort.ToString();
            _apiConfig.Connection.Host                                                       = ConnectionManager.DefaultHost.ToString();                
            _apiConfig.Connection.ReconnectInterval                                          = ConnectionManager.DefaultReconnectInterval;
            _apiConfig.Connection.ConnectTimeout                                             = ConnectionManager.DefaultConnectTimeout;
            _apiConfig.Connection.SlidingWindowThreshold                                     = 50;
            _apiConfig.Connection.BbcommLocation                                             = "";
            _apiConfig.MarketDataAdapter                                                     = new Talrotro.Api.DataTypes.Schema.MarketDataAdapter();
            _apiConfig.MarketDataAdapter.ReplyProcessorQueueSize                             = ConnectionManager.DefaultReplyProcessorQueueSize;
            _apiConfig.MarketDataAdapter.RequestProcessorQueueSize                           = MarketDataAdapter.DefaultDesktopApiRequestProcessorQueueSize;
            _apiConfig.MarketDataAdapter.TickCacheDepth                                      = MarketDataAdapter.DefaultTickCacheDepth;
            // No licenses and no Log element, so IsLogSpecifiedInConfig is false and
            // LocalUserLicense is null for a default config.
            _apiConfig.ServerApiLicenseCollection                                            = null;
            _apiConfig.ServerApiLicense                                                      = null;
            _apiConfig.Log                                                                   = null;

            // Converts the default port string into _port right away, so even a config built only
            // from defaults has typed values.
            FixupLocals();
        }
        
        /// <summary>
        /// May run more than once per instance, once on defaults and once on parsed data, so each
        /// step either overwrites its field or only sets flags to true.
        /// </summary>
        void FixupLocals() {
            if (_apiConfig == null) return;

            if (_apiConfig.MarketDataAdapter != null) {
                string val = _apiConfig.MarketDataAdapter.IsServerApi;

                if (val != null) {
                    val = val.Trim();

                    if (val.Length > 0) {
                        char[] t = val.ToCharArray();
                        // Only the first non-blank character counts, upper-cased with invariant
                        // culture: " yes" gives 'Y' and sets the flag, "false" gives 'F' and
                        // leaves it unchanged.
                        switch (char.ToUpper(t[0], CultureInfo.InvariantCulture)) {
                            case 'T': case 't': case '1': case 'Y':
                                _isServerApi = true;
                                break;
                        }
                    }
                }

                val = _apiConfig.MarketDataAdapter.DisableStaticCache;

                if (val != null) {
                    val = val.Trim();

                    if (val.Length > 0) {
                        char[] t = val.ToCharArray();
                        switch (char.ToUpper(t[0], CultureInfo.InvariantCulture)) {
                            case 'T': case 't': case '1': case 'Y':
                                _disableStaticCache = true;
                                break;
                        }
                    }
                }

                val = _apiConfig.MarketDataAdapter.DisableTickOptimization;

                if (val != null) {
                    val = val.Trim();

                    if (val.Length > 0) {
                        char[] t = val.ToCharArray();
                        switch (char.ToUpper(t[0], CultureInfo.InvariantCulture)) {
                            case 'T': case 't': case '1': case 'Y':
                                _disableTickOptimization = true;
                                break;
                        }
                    }
                }
            }

            if (_apiConfig.Log != null) {
                try {
                    // Any exception from the cast leaves the previous level in place.
                    _logLevel = (TraceLevel)_apiConfig.Log.LogLevel;
                }
                catch { }

                // Writes back into the parsed object, so LogMaxSize returns the default rather
                // than 0 when the size was omitted.
                if (_apiConfig.Log.MaxSize == 0)
                    _apiConfig.Log.MaxSize = Talrotro.Api.MarketDataAdapter.DefaultMaxLogSize;
            }

            if (_apiConfig.Connection != null) {
                if (_apiConfig.Connection.Port != null) {
                    try {
                        // A non-numeric or out-of-range string makes int.Parse throw. That is
                        // swallowed, so "8194" gives 8194 and "abc" keeps the earlier value.
                        _port = int.Parse(_apiConfig.Connection.Port);
                    }
                    catch { }
                }

                if (_apiConfig.Connection.SecondaryPort != null) {
                    try {
                        // SecondaryPort has no default in InitLocals or CreateDefaultConfig; it
                        // stays 0 unless this parses.
                        _secondaryPort = int.Parse(_apiConfig.Connection.SecondaryPort);
                    }
                    catch { }
                }
            }

            if (_apiConfig.ServerApiLicenseCollection != null) {
                // Rebuilt from scratch each run, so repeated FixupLocals calls do not add
                // duplicates.
                _licenseCollection   = new Hashtable();
                foreach(Talrotro.Api.DataTypes.Schema.ServerApiLicense license in _apiConfig.ServerApiLicenseCollection)  {
                    Api.ServerApiLicense licenseObj      = new ServerApiLicense();
                    licenseObj.UUID                      = license.Uuid;                        
                    licenseObj.SID                       = license.Sid;
                    licenseObj.SIDInstance               = license.SidInstance;
                    licenseObj.TerminalSID               = license.TerminalSid;
                    licenseObj.TerminalSIDInstance       = license.TerminalSidInstance;
                    licenseObj.CustomerAlias             = license.CustomerAlias;

                    // Hashtable.Add throws on a duplicate alias (ArgumentException) or a null
                    // alias (ArgumentNullException), so aliases in the collection must be unique
                    // and non-null.
                    _licenseCollection.Add(license.CustomerAlias, licenseObj);
                }

                if (_apiConfig.CustomerAlias != null) {
                    // A missing alias yields null here, which lets the single ServerApiLicense
                    // element below supply the local license.
                    _localUserLicense = _licenseCollection[_apiConfig.CustomerAlias] as Api.ServerApiLicense;
                }
            }

            // The collection lookup takes priority; the standalone element is copied only if no
            // license was found by alias.
            if (_apiConfig.ServerApiLicense != null && _localUserLicense == null) {
                _localUserLicense                    = new ServerApiLicense();
                _localUserLicense.UUID               = _apiConfig.ServerApiLicense.Uuid;                        
                _localUserLicense.SID                = _apiConfig.ServerApiLicense.Sid;
                _localUserLicense.SIDInstance        = _apiConfig.ServerApiLicense.SidInstance;
                _localUserLicense.TerminalSID        = _apiConfig.ServerApiLicense.TerminalSid;
                _localUserLicense.TerminalSIDInstance= _apiConfig.ServerApiLicense.TerminalSidInstance;
                _localUserLicense.CustomerAlias      = _apiConfig.ServerApiLicense.CustomerAlias;
            }
        }

        /// <summary>
        /// Searches the server api license for matching customer alias
        /// </summary>
        /// <param name="customerAlias"></param>
        /// <returns></returns>
        static Talrotro.Api.DataTypes.Schema.ServerApiLicense FindLicense(string       customerAlias, 
                                                                      Talrotro.Api.DataTypes.Schema.ServerApiLicense[] licCol) {
            // Null alias, null array or empty array all mean "no license" rather than an error.
            if (customerAlias == null || licCol == null || licCol.Length == 0) return null;

            for (int i = 0; i < licCol.Length; ++i) {
                // Ordinal string equality, case-sensitive, returning the first match; later
                // entries with the same alias are ignored.
                if (licCol[i].CustomerAlias == customerAlias) {
                    return licCol[i];
                }
            }

            return null;
        }
        #endregion
    }
}
