namespace Talrotro.Api.DataTypes.Schema
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.api.configuration")]
    public class Connection {
        
        private string hostField;
        
        private string portField;
        
        private int reconnectIntervalField;
        
        private bool reconnectIntervalFieldSpecified;
        
        private int connectTimeoutField;
        
        private bool connectTimeoutFieldSpecified;
        
        private string secondaryPortField;
        
        private int slidingWindowThresholdField;
        
        private bool slidingWindowThresholdFieldSpecified;
        
        private string bbcommLocationField;
        
        public string Host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        public string Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        public int ReconnectInterval {
            get {
                return this.reconnectIntervalField;
            }
            set {
                this.reconnectIntervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReconnectIntervalSpecified {
            get {
                return this.reconnectIntervalFieldSpecified;
            }
            set {
                this.reconnectIntervalFieldSpecified = value;
            }
        }
        
        public int ConnectTimeout {
            get {
                return this.connectTimeoutField;
            }
            set {
                this.connectTimeoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConnectTimeoutSpecified {
            get {
                return this.connectTimeoutFieldSpecified;
            }
            set {
                this.connectTimeoutFieldSpecified = value;
            }
        }
        
        public string SecondaryPort {
            get {
                return this.secondaryPortField;
            }
            set {
                this.secondaryPortField = value;
            }
        }
        
        public int SlidingWindowThreshold {
            get {
                return this.slidingWindowThresholdField;
            }
            set {
                this.slidingWindowThresholdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SlidingWindowThresholdSpecified {
            get {
                return this.slidingWindowThresholdFieldSpecified;
            }
            set {
                this.slidingWindowThresholdFieldSpecified = value;
            }
        }
        
        public string BbcommLocation {
            get {
                return this.bbcommLocationField;
            }
            set {
                this.bbcommLocationField = value;
            }
        }
    }
}
