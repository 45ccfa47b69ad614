namespace Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc {
  using System.Diagnostics;
  using System.Xml.Serialization;
  using System;
  using System.Web.Services.Protocols;
  
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.832")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://talrotro.com/SmartClient/AppDataPersistence/2004/09/29")]
  public partial class UserInformation {
    
    private KeyValuePair[] infoField;
    
    /// <remarks/>
    public KeyValuePair[] Info {
      get {
        return this.infoField;
      }
      set {
        this.infoField = value;
      }
    }
  }
}
