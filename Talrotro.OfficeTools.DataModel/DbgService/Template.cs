namespace Talrotro.OfficeTools.DataModel.DbgService
{
    using System;
    using System.ComponentModel;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// One template of the template library: what it is, where it is filed (each market path is
    /// main category, then sub-category), who it is for and where it is fetched from.
    /// </summary>
    public class Template
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string name;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string title;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string description;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string author;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public int authorUUID;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public DateTime date;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public TemplateType type;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string url;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string urlBitmap;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string version;
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string progid;
        [XmlArray(Form = XmlSchemaForm.Unqualified), XmlArrayItem("K", Form = XmlSchemaForm.Unqualified)]
        public string[] Keywords;
        [XmlArray(Form = XmlSchemaForm.Unqualified), XmlArrayItem("P", Form = XmlSchemaForm.Unqualified)]
        public TPath[] Markets;
        [XmlArray(Form = XmlSchemaForm.Unqualified), XmlArrayItem("Player", Form = XmlSchemaForm.Unqualified)]
        public string[] Players;
        [XmlArray(Form = XmlSchemaForm.Unqualified), XmlArrayItem("ModelType", Form = XmlSchemaForm.Unqualified)]
        public ModelType[] ModelTypes;
    }

    /// <summary>A path in the category tree: main category, then sub-category.</summary>
    public class TPath
    {
        [XmlElement("F", Form = XmlSchemaForm.Unqualified)]
        public string[] F;
    }

    /// <summary>The library as one document: the display texts of its ids, and its templates.</summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class TemplateLibrary
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public TemplateLibraryReferences References;
        [XmlArray(Form = XmlSchemaForm.Unqualified), XmlArrayItem("Template", Form = XmlSchemaForm.Unqualified)]
        public Template[] DBGTemplates;
    }

    public class TemplateLibraryReferences
    {
        [XmlElement("R", Form = XmlSchemaForm.Unqualified)]
        public TemplateLibraryReferencesR[] R;
    }

    /// <summary>The display text of an id.</summary>
    public class TemplateLibraryReferencesR
    {
        [XmlAttribute]
        public string id;
        [XmlText]
        public string text;
    }

    // The market choices of Market.Item, each with its sub-category.
    public class Fixed_Income
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public Fixed_IncomeSub Sub;
    }

    public class Equity
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public EquitySub Sub;
    }

    public class Currency
    {
    }

    public class Futures_Commodity
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public Futures_CommoditySub Sub;
    }

    public class Derivatives
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public DerivativesSub Sub;
    }

    public class GetDbgTemplatesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetDbgTemplatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
