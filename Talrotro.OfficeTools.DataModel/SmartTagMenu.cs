using System;
using System.IO;
using System.Xml.Serialization;
using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.AppDataPersistence;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The smart-tag menus: the screen they open in, and the items of the menu of each market
    /// sector (null where a sector has none).
    /// </summary>
    [XmlRoot("SmartTagMenu", Namespace = SmartTagMenuSerializer.Namespace)]
    public class SmartTagMenu
    {
        /// <summary>The screen, 1 to 4; a new user's menus open in the first, as the shipped defaults do.</summary>
        public int Screen { get; set; } = 1;
        public string[] GovtMenuItem { get; set; }
        public string[] CorpMenuItem { get; set; }
        public string[] MtgeMenuItem { get; set; }
        public string[] MMktMenuItem { get; set; }
        public string[] MuniMenuItem { get; set; }
        public string[] PfdMenuItem { get; set; }
        public string[] EquityMenuItem { get; set; }
        public string[] ComdtyMenuItem { get; set; }
        public string[] IndexMenuItem { get; set; }
        public string[] CurncyMenuItem { get; set; }
    }

    /// <summary>
    /// The menus shipped with the program: the default menus and the recommended functions.
    /// </summary>
    public static class SmartTagMenuSerializer
    {
        public const string Namespace = "http://www.talrotro.com/api/excel/smarttag";

        public static SmartTagMenu DefaultMenu
        {
            get { return Load("Talrotro.OfficeTools.DataModel.SmartTag.DefaultMenu.xml"); }
        }

        public static SmartTagMenu RecommendedFunctions
        {
            get { return Load("Talrotro.OfficeTools.DataModel.SmartTag.RecommendedFunctions.xml"); }
        }

        internal static SmartTagMenu Deserialize(TextReader reader)
        {
            return (SmartTagMenu)new XmlSerializer(typeof(SmartTagMenu)).Deserialize(reader);
        }

        internal static string Serialize(SmartTagMenu menu)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(SmartTagMenu)).Serialize(writer, menu);
                return writer.ToString();
            }
        }

        private static SmartTagMenu Load(string resource)
        {
            using (Stream stream = typeof(SmartTagMenuSerializer).Assembly.GetManifestResourceStream(resource))
            using (StreamReader reader = new StreamReader(stream))
            {
                return Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// The user's smart-tag menus, kept as XML under the key "SmartTagMenu" in the office tools'
    /// application data of the persistence service.
    /// </summary>
    public static class SmartTagMenuWebServiceSerializer
    {
        private const string Key = "SmartTagMenu";

        /// <summary>The user's menus, or null where none are stored.</summary>
        public static SmartTagMenu DeserilializeSmartTagMenu()
        {
            try
            {
                string xml = PersistentData.Factory(AppDataId.DataId(AppDataId.DataType.TalrotroOfficeTools))[Key] as string;
                return xml == null ? null : SmartTagMenuSerializer.Deserialize(new StringReader(xml));
            }
            catch (Exception ex)
            {
                throw new SmartTagRequestException("The smart-tag menus can't be read", ex);
            }
        }

        public static void SerializedSmartTagMenu(SmartTagMenu menu)
        {
            try
            {
                IPersistentData data = PersistentData.Factory(AppDataId.DataId(AppDataId.DataType.TalrotroOfficeTools));
                data[Key] = SmartTagMenuSerializer.Serialize(menu);
                data.PersistToDatabase();
            }
            catch (Exception ex)
            {
                throw new SmartTagRequestException("The smart-tag menus can't be saved", ex);
            }
        }
    }

    public class SmartTagRequestException : Exception
    {
        public SmartTagRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The names of the market sectors as a security's yellow key shows them.
    /// </summary>
    public static class YellowKeyListAdapter
    {
        /// <summary>The sectors in the order of their keys, F2 to F11.</summary>
        public static readonly MARKETSECTOR[] AllStandard =
        {
            MARKETSECTOR.Govt, MARKETSECTOR.Corp, MARKETSECTOR.Mtge, MARKETSECTOR.M_Mkt, MARKETSECTOR.Muni,
            MARKETSECTOR.Pfd, MARKETSECTOR.Equity, MARKETSECTOR.Comdty, MARKETSECTOR.Index, MARKETSECTOR.Curncy
        };

        public static string ToString(MARKETSECTOR marketSector)
        {
            return marketSector == MARKETSECTOR.M_Mkt ? "M-Mkt" : marketSector.ToString();
        }

        public static string[] ToStringArray(MARKETSECTOR[] marketSectors)
        {
            return System.Array.ConvertAll(marketSectors, ToString);
        }
    }
}
