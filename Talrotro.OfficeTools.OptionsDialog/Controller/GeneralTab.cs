using System;
using System.Globalization;
using System.Windows.Forms;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    /// <summary>
    /// The general tab: the language of the tools' texts, the system's or a chosen one.
    /// </summary>
    public partial class GeneralTab : UserControl
    {
        private GeneralTabModel _model;

        public GeneralTab()
        {
            InitializeComponent();
        }

        private sealed class Language
        {
            public readonly string Id;
            private readonly string _name;

            public Language(string id, string name)
            {
                Id = id;
                _name = name;
            }

            public override string ToString()
            {
                return _name;
            }
        }

        public void SetModel(GeneralTabModel model)
        {
            _model = model;
            _languageComboBox.Items.Clear();
            _languageComboBox.Items.Add(new Language(null, _systemLanguageLabel.Text));
            _languageComboBox.Items.Add(new Language("en-US", CultureInfo.GetCultureInfo("en-US").NativeName));
            string current = model.UserInterfaceLanguageId;
            if (current != null && current != "en-US")
                _languageComboBox.Items.Add(new Language(current, CultureInfo.GetCultureInfo(current).NativeName));
            foreach (Language language in _languageComboBox.Items)
            {
                if (language.Id == current)
                    _languageComboBox.SelectedItem = language;
            }
        }

        private void _languageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Language language = _languageComboBox.SelectedItem as Language;
            if (_model != null && language != null)
                _model.UserInterfaceLanguageId = language.Id;
        }
    }
}
