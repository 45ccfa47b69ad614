namespace Talrotro.Api.DataTypes.Schema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.api.configuration")]
    public class Metadata {
        
        private string fieldTableField;
        
        private string fieldTableExtendedDescriptionsField;
        
        private string fieldTableOverridesField;
        
        private string currencyTableField;
        
        private bool dELAY_LOAD_FIELD_TABLEField;
        
        private bool dELAY_LOAD_FIELD_TABLEFieldSpecified;
        
        /// <remarks/>
        public string FieldTable {
            get {
                return this.fieldTableField;
            }
            set {
                this.fieldTableField = value;
            }
        }
        
        /// <remarks/>
        public string FieldTableExtendedDescriptions {
            get {
                return this.fieldTableExtendedDescriptionsField;
            }
            set {
                this.fieldTableExtendedDescriptionsField = value;
            }
        }
        
        /// <remarks/>
        public string FieldTableOverrides {
            get {
                return this.fieldTableOverridesField;
            }
            set {
                this.fieldTableOverridesField = value;
            }
        }
        
        /// <remarks/>
        public string CurrencyTable {
            get {
                return this.currencyTableField;
            }
            set {
                this.currencyTableField = value;
            }
        }
        
        /// <remarks/>
        public bool DELAY_LOAD_FIELD_TABLE {
            get {
                return this.dELAY_LOAD_FIELD_TABLEField;
            }
            set {
                this.dELAY_LOAD_FIELD_TABLEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DELAY_LOAD_FIELD_TABLESpecified {
            get {
                return this.dELAY_LOAD_FIELD_TABLEFieldSpecified;
            }
            set {
                this.dELAY_LOAD_FIELD_TABLEFieldSpecified = value;
            }
        }
    }
}
