/*
 * Edits the user interface language setting as a CultureInfo. The stored culture name is turned
 * into a culture when the model is built and back into a name on Save. A null or empty stored name
 * means no culture is chosen.
 */
using System.Globalization;
using Talrotro.Util;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData
{
    public class GeneralTabModel
    {
        private readonly ISetting<string> languageSetting;
        private readonly UpdatedValue<CultureInfo> userInterfaceCulture;
        public GeneralTabModel(ISetting<string> languageSetting)
        {
            this.languageSetting = languageSetting;
            var strVal = languageSetting.Value;
            // A null or empty name gives a null culture. Any other name builds a CultureInfo with
            // useUserOverride false, and an unknown name throws CultureNotFoundException.
            this.userInterfaceCulture = new UpdatedValue<CultureInfo>(!string.IsNullOrEmpty(strVal) ? new CultureInfo(strVal, false) : null);
        }
        public string UserInterfaceLanguageId
        {
            get
            {
                return this.userInterfaceCulture.Data != null ? this.userInterfaceCulture.Data.Name : null;
            }
            set
            {
                string currentLangID = this.userInterfaceCulture.Data != null ? this.userInterfaceCulture.Data.Name : null;
                if (currentLangID != value)
                {
                    // The change is detected by comparing culture names, so assigning "en-US"
                    // while en-US is already selected builds no new culture.
                    this.userInterfaceCulture.Data = value != null ? new CultureInfo(value) : null;
                }
            }
        }
        public void Save()
        {
            if (this.userInterfaceCulture.IsUpdated)
            {
                // The culture's Name is stored, for example "de-DE". A cleared selection stores
                // null.
                this.languageSetting.Value = this.userInterfaceCulture.Data != null ? this.userInterfaceCulture.Data.Name : null;
            }
        }
    }
}
