using System.Collections.Generic;
using Talrotro.OfficeTools.DataModel.Xltsvsvc;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The reference tables of a template library: asset class ids with their display texts, and
    /// role labels of the library's language with their English names.
    /// </summary>
    public class DbgTemplateReferenceLookup
    {
        private readonly Dictionary<string, string> _rolesInEnglish = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> _assetClasses = new List<KeyValuePair<string, string>>();

        public DbgTemplateReferenceLookup(localizedTemplateMetadata_t library)
        {
            foreach (reference_t assetClass in library.assetClasses ?? new reference_t[0])
                _assetClasses.Add(new KeyValuePair<string, string>(assetClass.id, assetClass.label));
            foreach (reference_t role in library.roles ?? new reference_t[0])
                _rolesInEnglish[role.label] = role.englishLabel;
        }

        public IEnumerable<KeyValuePair<string, string>> AssetClasses
        {
            get { return _assetClasses; }
        }

        public bool TryGetRole(string label, out string english)
        {
            return _rolesInEnglish.TryGetValue(label, out english);
        }
    }
}
