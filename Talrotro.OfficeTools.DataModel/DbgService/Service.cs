using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.DataModel.DbgService
{
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="urn:talrotro.apiservices.dbg")]
    public class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback GetDbgTemplatesOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public Service() {
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event GetDbgTemplatesCompletedEventHandler GetDbgTemplatesCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:talrotro.apiservices.dbg/GetDbgTemplates", RequestNamespace="urn:talrotro.apiservices.dbg", ResponseNamespace="urn:talrotro.apiservices.dbg", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDbgTemplates(string fileName) {
            object[] results = this.Invoke("GetDbgTemplates", new object[] {
                        fileName});
            return ((string)(results[0]));
        }
        
        public void GetDbgTemplatesAsync(string fileName) {
            this.GetDbgTemplatesAsync(fileName, null);
        }
        
        public void GetDbgTemplatesAsync(string fileName, object userState) {
            if ((this.GetDbgTemplatesOperationCompleted == null)) {
                this.GetDbgTemplatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDbgTemplatesOperationCompleted);
            }
            this.InvokeAsync("GetDbgTemplates", new object[] {
                        fileName}, this.GetDbgTemplatesOperationCompleted, userState);
        }
        
        private void OnGetDbgTemplatesOperationCompleted(object arg) {
            if ((this.GetDbgTemplatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDbgTemplatesCompleted(this, new GetDbgTemplatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetDbgTemplatesCompletedEventHandler(object sender, GetDbgTemplatesCompletedEventArgs e);
}
