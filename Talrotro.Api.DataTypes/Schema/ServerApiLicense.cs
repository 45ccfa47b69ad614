namespace Talrotro.Api.DataTypes.Schema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.api.configuration")]
    public class ServerApiLicense {
        
        private int uuidField;
        
        private int sidField;
        
        private int sidInstanceField;
        
        private int terminalSidField;
        
        private int terminalSidInstanceField;
        
        private string ipAddressField;
        
        private string customerAliasField;
        
        public ServerApiLicense() {
            this.terminalSidField = 0;
            this.terminalSidInstanceField = 0;
        }
        
        /// <remarks/>
        public int Uuid {
            get {
                return this.uuidField;
            }
            set {
                this.uuidField = value;
            }
        }
        
        /// <remarks/>
        public int Sid {
            get {
                return this.sidField;
            }
            set {
                this.sidField = value;
            }
        }
        
        /// <remarks/>
        public int SidInstance {
            get {
                return this.sidInstanceField;
            }
            set {
                this.sidInstanceField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TerminalSid {
            get {
                return this.terminalSidField;
            }
            set {
                this.terminalSidField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TerminalSidInstance {
            get {
                return this.terminalSidInstanceField;
            }
            set {
                this.terminalSidInstanceField = value;
            }
        }
        
        /// <remarks/>
        public string IpAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        /// <remarks/>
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
