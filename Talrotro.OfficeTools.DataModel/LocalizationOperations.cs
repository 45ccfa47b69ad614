using System.Globalization;
using System.Resources;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The office tools' texts in the user's language: the shipped strings (Localization.resx), a
    /// language being a culture name such as "en-US"; an unknown or missing language reads as the
    /// user interface's, and a key with no text reads as itself.
    /// </summary>
    public static class LocalizationOperations
    {
        private static readonly ResourceManager Strings =
            new ResourceManager("Talrotro.OfficeTools.DataModel.Localization", typeof(LocalizationOperations).Assembly);

        public static string HelpFileName
        {
            get { return GetLocalizedString("HelpFileName", null); }
        }

        public static string GetLocalizedString(string key, string language)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    culture = CultureInfo.GetCultureInfo(language);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return Strings.GetString(key, culture) ?? key;
        }
    }
}
