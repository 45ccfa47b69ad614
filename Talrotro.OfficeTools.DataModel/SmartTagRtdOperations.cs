/*
 * Builds the text a VBA smart tag function reads for a market sector tag: the screen number, then
 * that sector's menu items, each preceded by "|". For each sector, the user's saved items are used
 * when present, otherwise the default menu's. When the tag matches no sector, the chosen items are
 * null, or retrieval throws SmartTagRequestException, the fixed "1|Menu not available" is
 * returned.
 */
using System;
using System.Xml.Schema;
using NLog;
using Talrotro.Api.DataTypes;
using System.Text;

namespace Talrotro.OfficeTools.DataModel
{
    public class SmartTagRtdOperations
    {
        private static readonly NLog.Logger LOGGER = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Encode does not read this field when items are given, so the field can be built from
        /// Encode during static initialization.
        /// </summary>
        static readonly string MENU_NOT_AVAIL = Encode(1, new string[] { @"Menu not available" });

        #region operations
        public static object GetLocalizedCustomizeFunctionString()
        {
            return "Customize ...";
        }

        /// <summary>
        /// The screen comes from the user menu whenever one exists, even when that sector's items
        /// fall back to the defaults; e.g. user screen 3 with no Govt items gives "3|" followed by
        /// the default Govt items.
        /// </summary>
        public static string SmartTagMenuConfig(string tag)
        {
            string Screen_and_Menu = MENU_NOT_AVAIL;
            try
            {
                //get the user settings
                SmartTagMenu userMenus = SmartTagMenuWebServiceSerializer.DeserilializeSmartTagMenu();

                //Get the default menu just in case user menu is not set
                SmartTagMenu defaultMenus = DataModel.SmartTagMenuSerializer.DefaultMenu;

                int screen = (userMenus != null) ? userMenus.Screen : defaultMenus.Screen;

                // Tags are tested in this order, and the first match wins.
                if (Matches(tag, MARKETSECTOR.Govt))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.GovtMenuItem != null) ? userMenus.GovtMenuItem : defaultMenus.GovtMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Corp))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.CorpMenuItem != null) ? userMenus.CorpMenuItem : defaultMenus.CorpMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Mtge))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.MtgeMenuItem != null) ? userMenus.MtgeMenuItem : defaultMenus.MtgeMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.M_Mkt))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.MMktMenuItem != null) ? userMenus.MMktMenuItem : defaultMenus.MMktMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Muni))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.MuniMenuItem != null) ? userMenus.MuniMenuItem : defaultMenus.MuniMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Pfd))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.PfdMenuItem != null) ? userMenus.PfdMenuItem : defaultMenus.PfdMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Equity))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.EquityMenuItem != null) ? userMenus.EquityMenuItem : defaultMenus.EquityMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Comdty))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.ComdtyMenuItem != null) ? userMenus.ComdtyMenuItem : defaultMenus.ComdtyMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Index))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.IndexMenuItem != null) ? userMenus.IndexMenuItem : defaultMenus.IndexMenuItem);
                }
                else if (Matches(tag, MARKETSECTOR.Curncy))
                {
                    Screen_and_Menu = Encode(screen, (userMenus != null && userMenus.CurncyMenuItem != null) ? userMenus.CurncyMenuItem : defaultMenus.CurncyMenuItem);
                }
            }
            catch (SmartTagRequestException exception)
            {
                // Only this exception type is logged and absorbed; other exceptions reach the
                // caller.
                LOGGER.ErrorException("exception during smart tag menu retrieval", exception);
            }

            return Screen_and_Menu;
        }
        #endregion

        /// <summary>
        /// Compares lower-cased forms, so a tag that differs from the sector text only in letter
        /// case still matches.
        /// </summary>
        private static bool Matches(string yellowKey, MARKETSECTOR marketSector)
        {
            return (yellowKey.ToLower() == YellowKeyListAdapter.ToString(marketSector).ToLower());
        }

        /// <summary>
        /// This method creates string that is passed back to VBA smart tag function
        /// </summary>
        private static string Encode(int screenNumber, string[] menuConfig)
        {

            // An empty array yields the screen number alone, e.g. "2"; items {"A","B"} with screen
            // 2 give "2|A|B".
            if (menuConfig != null)
            {
                StringBuilder returnedString = new StringBuilder();
                returnedString.Append(screenNumber);
                foreach (String menuItem in menuConfig)
                {
                    returnedString.Append("|");
                    returnedString.Append(menuItem);
                }
                return returnedString.ToString();
            }
            else
            {
                return MENU_NOT_AVAIL;
            }
        }
    }
}
