namespace Talrotro.Api.DataTypes.Schema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.api.configuration")]
    public class Log {
        
        private string folderField;
        
        private int maxSizeField;
        
        private TalrotroApiLogLevel logLevelField;
        
        public Log() {
            this.maxSizeField = 2000000;
            this.logLevelField = TalrotroApiLogLevel.Warning;
        }
        
        /// <remarks/>
        public string Folder {
            get {
                return this.folderField;
            }
            set {
                this.folderField = value;
            }
        }
        
        /// <remarks/>
        public int MaxSize {
            get {
                return this.maxSizeField;
            }
            set {
                this.maxSizeField = value;
            }
        }

        /// <remarks/>
        public TalrotroApiLogLevel LogLevel {
            get {
                return this.logLevelField;
            }
            set {
                this.logLevelField = value;
            }
        }
    }
}
