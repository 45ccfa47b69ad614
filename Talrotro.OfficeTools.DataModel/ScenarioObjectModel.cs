using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.DataModel
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.talrotro.com/api/excel/scenario")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.talrotro.com/api/excel/scenario", IsNullable=false)]
    public class Scenarios {
        
        private MarketSectorCategoryType[] marketSectorCategoryField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MarketSectorCategory")]
        public MarketSectorCategoryType[] MarketSectorCategory {
            get {
                return this.marketSectorCategoryField;
            }
            set {
                this.marketSectorCategoryField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.talrotro.com/api/excel/scenario")]
    public class MarketSectorCategoryType {
        
        private FunctionScenarioType[] functionScenarioField;
        
        private Market[] yellowKeyField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FunctionScenario")]
        public FunctionScenarioType[] FunctionScenario {
            get {
                return this.functionScenarioField;
            }
            set {
                this.functionScenarioField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("YellowKey")]
        public Market[] YellowKey {
            get {
                return this.yellowKeyField;
            }
            set {
                this.yellowKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.talrotro.com/api/excel/scenario")]
    public class FunctionScenarioType {
        
        private object[] itemsField;
        
        private string nameField;
        
        private string functionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BidAskScenario", typeof(BidAskScenarioType))]
        [System.Xml.Serialization.XmlElementAttribute("CategoryScenario", typeof(FunctionScenarioType))]
        [System.Xml.Serialization.XmlElementAttribute("Scenario", typeof(ScenarioType))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Function {
            get {
                return this.functionField;
            }
            set {
                this.functionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.talrotro.com/api/excel/scenario")]
    public class BidAskScenarioType {
        
        private ScenarioType bidScenarioField;

        private ScenarioType askScenarioField;
        
        /// <remarks/>
        public ScenarioType BidScenario {
            get {
                return this.bidScenarioField;
            }
            set {
                this.bidScenarioField = value;
            }
        }

        /// <remarks/>
        public ScenarioType AskScenario
        {
            get
            {
                return this.askScenarioField;
            }
            set
            {
                this.askScenarioField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.talrotro.com/api/excel/scenario")]
    public class ScenarioType {
        
        private string[] fieldField;

        private string[] excludedOverrideFieldField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Field")]
        public string[] Field {
            get {
                return this.fieldField;
            }
            set {
                this.fieldField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ExcludedOverrideField")]
        public string[] ExcludedOverrideField
        {
            get
            {
                return this.excludedOverrideFieldField;
            }
            set
            {
                this.excludedOverrideFieldField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.talrotro.com/api/excel/scenario")]
    public enum Market {
        
        /// <remarks/>
        Govt,
        
        /// <remarks/>
        Corp,
        
        /// <remarks/>
        Mtge,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("M-mkt")]
        Mmkt,
        
        /// <remarks/>
        Muni,
        
        /// <remarks/>
        Pfd,
        
        /// <remarks/>
        Equity,
        
        /// <remarks/>
        Comdty,
        
        /// <remarks/>
        Index,
        
        /// <remarks/>
        Curncy,
    }
}
