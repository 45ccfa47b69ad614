namespace Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc {
  
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.832")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://talrotro.com/SmartClient/AppDataPersistence/2004/09/29")]
  public partial class KeyValuePair {
    
    private string keyField;
    
    private string valueField;
    
    /// <remarks/>
    public string Key {
      get {
        return this.keyField;
      }
      set {
        this.keyField = value;
      }
    }
    
    /// <remarks/>
    public string Value {
      get {
        return this.valueField;
      }
      set {
        this.valueField = value;
      }
    }
  }
}
