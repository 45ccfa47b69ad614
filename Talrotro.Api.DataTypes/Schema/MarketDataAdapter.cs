namespace Talrotro.Api.DataTypes.Schema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.api.configuration")]
    public class MarketDataAdapter {
        
        private string isServerApiField;
        
        private string disableStaticCacheField;
        
        private string disableTickOptimizationField;
        
        private int requestProcessorQueueSizeField;
        
        private int replyProcessorQueueSizeField;
        
        private int applicationIdTimeoutField;
        
        private int tickCacheDepthField;
        
        public MarketDataAdapter() {
            this.requestProcessorQueueSizeField = 4096;
            this.replyProcessorQueueSizeField = 4096;
            this.applicationIdTimeoutField = 60000;
            this.tickCacheDepthField = 1;
        }
        
        /// <remarks/>
        public string IsServerApi {
            get {
                return this.isServerApiField;
            }
            set {
                this.isServerApiField = value;
            }
        }
        
        /// <remarks/>
        public string DisableStaticCache {
            get {
                return this.disableStaticCacheField;
            }
            set {
                this.disableStaticCacheField = value;
            }
        }
        
        /// <remarks/>
        public string DisableTickOptimization {
            get {
                return this.disableTickOptimizationField;
            }
            set {
                this.disableTickOptimizationField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(4096)]
        public int RequestProcessorQueueSize {
            get {
                return this.requestProcessorQueueSizeField;
            }
            set {
                this.requestProcessorQueueSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(4096)]
        public int ReplyProcessorQueueSize {
            get {
                return this.replyProcessorQueueSizeField;
            }
            set {
                this.replyProcessorQueueSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(60000)]
        public int ApplicationIdTimeout {
            get {
                return this.applicationIdTimeoutField;
            }
            set {
                this.applicationIdTimeoutField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int TickCacheDepth {
            get {
                return this.tickCacheDepthField;
            }
            set {
                this.tickCacheDepthField = value;
            }
        }
    }
}
