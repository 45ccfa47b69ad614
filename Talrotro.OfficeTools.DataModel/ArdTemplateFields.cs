using System;
using System.Xml.Serialization;
using System.Xml;
using Talrotro.Api;
using Talrotro.Api.DataTypes;


namespace Talrotro.OfficeTools.DataModel
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ArdTemplateFields {
        
        private DataType[] itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("DataType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DataType[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DataType {
        
        private Template[] templateField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Template", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Template[] Templates {
            get {
                return this.templateField;
            }
            set {
                this.templateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
