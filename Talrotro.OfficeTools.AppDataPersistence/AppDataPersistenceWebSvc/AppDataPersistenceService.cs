namespace Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc {
  using System.ComponentModel;
  using System.Web.Services;
  using System.Web.Services.Protocols;

  /// <summary>
  /// Client of the application data persistence web service: each application's data is a set of
  /// keyed byte blocks, read whole and updated by key, for the user the service serves.
  /// </summary>
  [WebServiceBinding(Name="AppDataPersistenceServiceSoap", Namespace=AppDataPersistenceService.ServiceNamespace)]
  [DesignerCategory("code")]
  public class AppDataPersistenceService : SoapHttpClientProtocol {
    public const string ServiceNamespace = "http://talrotro.com/SmartClient/AppDataPersistence/2004/09/29";

    [SoapDocumentMethod(ServiceNamespace + "/GetData", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
    public KeyDataPair[] GetData(string appDataId) {
      object[] results = this.Invoke("GetData", new object[] { appDataId });
      return (KeyDataPair[])results[0];
    }

    [SoapDocumentMethod(ServiceNamespace + "/UpdateData", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
    public void UpdateData(string appDataId, KeyDataPair[] data) {
      this.Invoke("UpdateData", new object[] { appDataId, data });
    }

    [SoapDocumentMethod(ServiceNamespace + "/GetUserInformation", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
    public UserInformation GetUserInformation() {
      object[] results = this.Invoke("GetUserInformation", new object[0]);
      return (UserInformation)results[0];
    }
  }

  public class GetDataCompletedEventArgs : AsyncCompletedEventArgs {
    private readonly object[] results;

    internal GetDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState) {
      this.results = results;
    }

    public KeyDataPair[] Result {
      get {
        this.RaiseExceptionIfNecessary();
        return (KeyDataPair[])this.results[0];
      }
    }
  }

  public class GetUserInformationCompletedEventArgs : AsyncCompletedEventArgs {
    private readonly object[] results;

    internal GetUserInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState) {
      this.results = results;
    }

    public UserInformation Result {
      get {
        this.RaiseExceptionIfNecessary();
        return (UserInformation)this.results[0];
      }
    }
  }
}
