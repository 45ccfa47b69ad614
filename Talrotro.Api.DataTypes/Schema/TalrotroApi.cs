namespace Talrotro.Api.DataTypes.Schema
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.api.configuration")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:talrotro.api.configuration", IsNullable=false)]
    public class TalrotroApi {
        
        private Connection connectionField;
        
        private MarketDataAdapter marketDataAdapterField;
        
        private Metadata metadataField;
        
        private ServerApiLicense serverApiLicenseField;
        
        private ServerApiLicense[] serverApiLicenseCollectionField;
        
        private Log logField;
        
        private string fileField;
        
        private string customerAliasField;
        
        public Connection Connection {
            get {
                return this.connectionField;
            }
            set {
                this.connectionField = value;
            }
        }
        
        public MarketDataAdapter MarketDataAdapter {
            get {
                return this.marketDataAdapterField;
            }
            set {
                this.marketDataAdapterField = value;
            }
        }
        
        public Metadata Metadata {
            get {
                return this.metadataField;
            }
            set {
                this.metadataField = value;
            }
        }
        
        public ServerApiLicense ServerApiLicense {
            get {
                return this.serverApiLicenseField;
            }
            set {
                this.serverApiLicenseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public ServerApiLicense[] ServerApiLicenseCollection {
            get {
                return this.serverApiLicenseCollectionField;
            }
            set {
                this.serverApiLicenseCollectionField = value;
            }
        }
        
        public Log Log {
            get {
                return this.logField;
            }
            set {
                this.logField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string file {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomerAlias {
            get {
                return this.customerAliasField;
            }
            set {
                this.customerAliasField = value;
            }
        }
    }
}
