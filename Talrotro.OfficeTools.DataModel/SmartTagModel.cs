/*
 * Keeps the user's per-market-sector smart tag menus for editing and writes them back. At
 * construction, the user's saved items for each sector in CURRENT_USABLE_SECTORS are wrapped in
 * MarketSectorMenuItemList objects; selecting a sector without saved items fills its list from a
 * copy of the default menu. The selected list's Changed event copies its contents into the user
 * menu and marks the model updated, as do changes to Enabled, SelectedScreen and ResetMenu. Save
 * acts only after such a change: it stores the enabled state, serializes the user menu and reruns
 * the smart tag installer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Talrotro.Api.DataTypes;
using Talrotro.Util;
using Talrotro.Util.Excel;
using Microsoft.Office.Interop.Excel;

namespace Talrotro.OfficeTools.DataModel
{
    public class SmartTagModel
    {
        /// <summary>
        /// Sectors checked when building the per-sector menu cache; GetMenuItem and SetMenuItem
        /// handle the same ten.
        /// </summary>
        public static MARKETSECTOR[] CURRENT_USABLE_SECTORS = new MARKETSECTOR[]{ MARKETSECTOR.Govt, 
                                                                                  MARKETSECTOR.Corp,
                                                                                  MARKETSECTOR.Mtge,
                                                                                  MARKETSECTOR.M_Mkt,
                                                                                  MARKETSECTOR.Muni,
                                                                                  MARKETSECTOR.Pfd,
                                                                                  MARKETSECTOR.Equity,
                                                                                  MARKETSECTOR.Comdty,
                                                                                  MARKETSECTOR.Index,
                                                                                  MARKETSECTOR.Curncy };

        #region Constants
        private const string FALSE = "0";
        private const string TRUE = "1";
        #endregion

        #region Member fields
        /// <summary>
        /// True while the selected list is an unedited copy of the defaults; such a list is dropped
        /// from the cache on leaving its sector, so the defaults are copied again on the next
        /// visit.
        /// </summary>
        private Boolean _isDefault = false;
        /// <summary>
        /// Set by any change; Save writes only when it is true.
        /// </summary>
        private Boolean updated = false;
        private bool enabled;

        private readonly ISetting<bool> settingReader;

        private SmartTagMenu _usersMenus;
        private SmartTagMenu _defaultMenus;
        private SmartTagMenu _recommendedFunctions;
        private MARKETSECTOR _currentMarketSector;
        private MarketSectorMenuItemList _selectedMenu;
        /// <summary>
        /// Cache of lists per sector, filled at construction from saved user items and later from
        /// defaults.
        /// </summary>
        private Dictionary<MARKETSECTOR, MarketSectorMenuItemList> _marketSectorMenus;
        #endregion

        #region Events
        public event EventHandler MarketSectorChanged;
        public event EventHandler MenuReset;
        #endregion

        #region Static methods
        /// <summary>
        /// Reads the enabled state from RegistrySettings.SmartTagEnabled.
        /// </summary>
        public static SmartTagModel Load(Application app)
        {
            return Load(app, RegistrySettings.SmartTagEnabled);
        }

        /// <summary>
        /// Loads the smart tag model to be displayed for a user from the appropriate user settings files
        /// </summary>
        /// <returns>A model based on the user settings files</returns>
        public static SmartTagModel Load(Application app, ISetting<bool> settingReader)
        {
            // The defaults and recommended functions come from SmartTagMenuSerializer and the user
            // menu from SmartTagMenuWebServiceSerializer; the model starts on the Equity sector.
            SmartTagMenu defaultMenus = SmartTagMenuSerializer.DefaultMenu;
            SmartTagMenu recommendedFunctions = SmartTagMenuSerializer.RecommendedFunctions;
            SmartTagMenu menu = SmartTagMenuWebServiceSerializer.DeserilializeSmartTagMenu();
            SmartTagModel model = new SmartTagModel(MARKETSECTOR.Equity, menu, defaultMenus, recommendedFunctions, settingReader);
            // Enabled is true only when both the stored setting and Excel's recognition are on, as
            // read through SmartTagEnableDisableConfig.
            model.enabled = (new SmartTagEnableDisableConfig(settingReader, app)).Enabled;
            return model;
        }

        /// <summary>
        /// Saves the smart tag model to the required configuration files
        /// <remarks>MUST still call ReinstallSmartTag()
        /// if any changes were made for them to become effective immediately.
        /// (Except disabling, which is immediate.)
        /// </remarks>
        /// </summary>
        public void Save(Application app)
        {
            // Without a change since construction, Save writes nothing and does not run the
            // installer.
            if (updated)
            {
                // save enable/disable
                SmartTagEnableDisableConfig config = new SmartTagEnableDisableConfig(settingReader, app);
                config.Enabled = enabled;  // Ideally not much work if it is unchanged.
                SmartTagMenuWebServiceSerializer.SerializedSmartTagMenu(_usersMenus);
                ReinstallSmartTag(app);
            }
        }

        /// <summary>
        /// Runs the installer from the common program files folder with a hidden window and waits
        /// for it to end. It then has CommandVBA repeat the active-cell activation with a count of
        /// 10. If the installer file is absent, nothing is run.
        /// </summary>
        private static void ReinstallSmartTag(Application app)
        {
            // REINSTALL SmartTagInstall.exe
            string programFilesCommon = Environment.GetEnvironmentVariable("CommonProgramFiles");
            string pathToInstall = Path.Combine(programFilesCommon, @"Microsoft Shared\Smart Tag\SmartTagInstall.exe");
            if (File.Exists(pathToInstall))
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = pathToInstall;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                Process x = Process.Start(psi);
                x.WaitForExit();
                // http://social.msdn.microsoft.com/Forums/en-US/vsto/thread/c2350e7d-6b7d-4f79-9093-54e43d14e54c/
                // but make sure you run it on application thread and not from command prompt, because of open focus issue and addin reset issue as smarttag
                CommandVBA.Action action = delegate { ExcelUtilVba.ActivateActiveCell(app); };
                new CommandVBA(action).ExecuteCommandRepeat(10);

            }
        }
        #endregion

        #region Constructors
        public SmartTagModel(MARKETSECTOR marketSector, SmartTagMenu usersMenus, SmartTagMenu defaultMenus, SmartTagMenu recommendedFunctions, ISetting<bool> settingReader)
        {
            _defaultMenus = defaultMenus;
            _recommendedFunctions = recommendedFunctions;
            // A null user menu is replaced by a new SmartTagMenu, so InitializeMenus and later
            // edits have an object to read and write.
            if (usersMenus == null)
                _usersMenus = new SmartTagMenu();
            else
                _usersMenus = usersMenus;

            InitializeMenus();
            // Going through the property selects or builds the sector's list and hooks its Changed
            // event; MarketSectorChanged fires here before any outside code can have subscribed.
            CurrentMarketSector = marketSector;

            this.settingReader = settingReader;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// True when the selected sector's menu has at least one item.
        /// </summary>
        public bool Validate()
        {
            return _selectedMenu.MarketSectorMenuItems.Length > 0;
        }
        #endregion

        #region Private Methods

        //This just updates the config, save must be called to make the update perm
        private void _selectedMenu_Changed(object sender, EventArgs e)
        {
            // An edit makes the list the user's own, so it stays cached on a sector change instead
            // of being rebuilt from defaults.
            if (_isDefault)
                _isDefault = false;

            // The whole current array replaces the user menu's items for the current sector; e.g.
            // adding "X" to [A,B] stores [A,B,X].
            SetMenuItem(_usersMenus, _currentMarketSector, _selectedMenu.MarketSectorMenuItems);
            SetUpdated();
        }

        /// <summary>
        /// Sectors whose saved user items are null get no entry; CurrentMarketSector fills them
        /// from defaults on first selection.
        /// </summary>
        private void InitializeMenus()
        {
            MarketSectorMenuItemList menuList = null;

            _marketSectorMenus = new Dictionary<MARKETSECTOR, MarketSectorMenuItemList>();
            string[] menuItems;
            foreach (MARKETSECTOR marketSector in CURRENT_USABLE_SECTORS)
            {
                menuItems = GetMenuItem(_usersMenus, marketSector);
                if (menuItems != null)
                {
                    menuList = new MarketSectorMenuItemList(menuItems);
                    _marketSectorMenus.Add(marketSector, menuList);
                }
            }
        }
        #endregion

        #region Public member properties
        public bool Enabled
        {
            get { return enabled; }
            set 
            {
                // Assigning the same value leaves the model unmarked.
                if (enabled != value)
                {
                    enabled = value;
                    SetUpdated();
                }
            }
        }

        public SmartTagMenu UserMenus
        {
            get { return _usersMenus; }
        }

        public MARKETSECTOR CurrentMarketSector
        {
            get
            {
                return _currentMarketSector;
            }
            set
            {
                // Unhooking matters because the handler writes to whichever sector is current, so
                // a still-attached old list would overwrite the new sector's items.
                if (_selectedMenu != null)
                    _selectedMenu.Changed -= _selectedMenu_Changed;

                //check default
                if (_isDefault)
                    _marketSectorMenus.Remove(_currentMarketSector);


                _currentMarketSector = value;
                // A cached list is used as it is; otherwise SetSelectedMenuToDefault adds a new
                // one built from the default items and sets _isDefault.
                bool found = _marketSectorMenus.TryGetValue(_currentMarketSector, out _selectedMenu);
                if (!found)
                    SetSelectedMenuToDefault();
                else
                    _isDefault = false;

                _selectedMenu.Changed += new EventHandler(_selectedMenu_Changed);

                if (MarketSectorChanged != null)
                    MarketSectorChanged(this, new EventArgs());
            }
        }

        public int SelectedScreen
        {
            get
            {
                return _usersMenus.Screen;
            }
            set
            {
                // Only screens 1 to 4 are accepted, so 0 or 5 throws; an unchanged value does not
                // mark the model updated.
                if (value < 1 || value > 4)
                    throw new ArgumentException("Invalid value for screen");
                if (_usersMenus.Screen != value)
                {
                    _usersMenus.Screen = value;
                    SetUpdated();
                }

            }
        }

        public MarketSectorMenuItemList SelectedMenu
        {
            get { return _selectedMenu; }
        }

        public String[] RecommendedFunctions
        {
            get 
            {
                // Reads the current sector's items from the recommended-functions menu rather than
                // the user menu.
                return GetMenuItem(_recommendedFunctions, _currentMarketSector);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clearing the user items and setting _isDefault before reassigning the same sector makes
        /// the setter drop the cached list and rebuild it from defaults; MarketSectorChanged fires
        /// before MenuReset.
        /// </summary>
        public void ResetMenu()
        {
            _isDefault = true;
            SetMenuItem(_usersMenus, _currentMarketSector, null);

            CurrentMarketSector = _currentMarketSector;

            if (MenuReset != null)
                MenuReset(this, new EventArgs());

            SetUpdated();
        }

        #endregion

        #region Private Methods
        // set the default menu to the xml defined default
        private void SetSelectedMenuToDefault()
        {
            string[] defaultMenuItems = GetMenuItem(_defaultMenus, _currentMarketSector);
            // The new list gets its own array, separate from the default menu's.
            string[] newMenuItems = (string[])defaultMenuItems.Clone();

            MarketSectorMenuItemList menuList = new MarketSectorMenuItemList(newMenuItems);
            _marketSectorMenus.Add(_currentMarketSector, menuList);

            _isDefault = true;

            _selectedMenu = menuList;
        }

        /// <summary>
        /// Returns null for any sector outside the ten cases; SetMenuItem ignores such sectors.
        /// </summary>
        private String[] GetMenuItem(SmartTagMenu menu, MARKETSECTOR marketSector)
        {
            switch (marketSector)
            {
                case MARKETSECTOR.Comdty:
                    return menu.ComdtyMenuItem;
                case MARKETSECTOR.Corp:
                    return menu.CorpMenuItem;
                case MARKETSECTOR.Curncy:
                    return menu.CurncyMenuItem;
                case MARKETSECTOR.Equity:
                    return menu.EquityMenuItem;
                case MARKETSECTOR.Govt:
                    return menu.GovtMenuItem;
                case MARKETSECTOR.Index:
                    return menu.IndexMenuItem;
                case MARKETSECTOR.M_Mkt:
                    return menu.MMktMenuItem;
                case MARKETSECTOR.Mtge:
                    return menu.MtgeMenuItem;
                case MARKETSECTOR.Muni:
                    return menu.MuniMenuItem;
                case MARKETSECTOR.Pfd:
                    return menu.PfdMenuItem;
                default:
                    return null;
            }
        }

        private void SetMenuItem(SmartTagMenu menu, MARKETSECTOR marketSector, String[] menuItems)
        {
            switch (marketSector)
            {
                case MARKETSECTOR.Comdty:
                    menu.ComdtyMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Corp:
                    menu.CorpMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Curncy:
                    menu.CurncyMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Equity:
                    menu.EquityMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Govt:
                    menu.GovtMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Index:
                    menu.IndexMenuItem = menuItems;
                    break;
                case MARKETSECTOR.M_Mkt:
                    menu.MMktMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Mtge:
                    menu.MtgeMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Muni:
                    menu.MuniMenuItem = menuItems;
                    break;
                case MARKETSECTOR.Pfd:
                    menu.PfdMenuItem = menuItems;
                    break;
            }
        }

        private void SetUpdated()
        {
            updated = true;
        }
        #endregion
    }

    /// <summary>
    /// Enabled reads true only when the stored setting and Excel's recognition are both on; e.g. a
    /// stored true with recognition off reads false.
    /// </summary>
    public class SmartTagEnableDisableConfig
    {
        readonly ISetting<bool> settingReader;
        readonly Application app;
        public SmartTagEnableDisableConfig(ISetting<bool> settingReader, Application app)
        {
            this.settingReader = settingReader;
            this.app = app;
        }
        public bool Enabled
        {
            set
            {
                // Disabling stores false and leaves Excel's switch as it is; the getter then reads
                // false because of the stored setting.
                if (value) // enabling - should explicity turn it on
                    ExcelUtilVba.SetSTRecognize(app, value);
                // store settings for next round
                settingReader.Value = value;
            }
            get
            {
                return settingReader.Value &&  //first check our settings to see if we wish to show tag
                    ExcelUtilVba.GetSTRecognize(app); //then  check actual value in the environment to see if it is enabled
            }
        }
    }
}
