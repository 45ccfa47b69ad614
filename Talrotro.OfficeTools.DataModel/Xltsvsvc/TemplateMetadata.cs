namespace Talrotro.OfficeTools.DataModel.Xltsvsvc
{
    /// <summary>
    /// The template library as the template metadata service gives it in one language: its
    /// templates, and the reference tables their label strings point into.
    /// </summary>
    public class localizedTemplateMetadata_t
    {
        public templateMetadata_t[] templateMetadata;
        /// <summary>Asset classes: id and display label.</summary>
        public reference_t[] assetClasses;
        /// <summary>Roles: the label in this language and the English one.</summary>
        public reference_t[] roles;
    }

    /// <summary>An entry of a reference table.</summary>
    public class reference_t
    {
        public string id;
        public string label;
        public string englishLabel;
    }

    /// <summary>
    /// One template. The label strings are comma lists: asset class ids, areas of interest, and
    /// role labels; the date is invariant text; a keyword writes its spaces as "\20".
    /// </summary>
    public class templateMetadata_t
    {
        public string name;
        public string title;
        public string description;
        public string date;
        public string[] keywords;
        public string ASSET_CLASSES_LABELS_STRING;
        public string AOI_LABEL_STRING;
        public string ROLE_LABEL_STRING;
        public string bundleName;
        public string bundleVersion;
        public int version;
        public int imageid;
        public string progid;
    }
}
