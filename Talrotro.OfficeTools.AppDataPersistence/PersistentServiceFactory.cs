namespace Talrotro.OfficeTools.AppDataPersistence
{
  using System.Configuration;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc;
  using Talrotro.Util;

  /// <summary>Factory object for the persistent service class</summary>
  internal class PersistentServiceFactory : IPersistentServiceFactory
  {
    /// <summary>Create a new instance of the factory</summary>
    /// <param name="serviceUrl">The service URL (OR null for defauylt)</param>
    /// <param name="portSetting">The service port setting</param>
    public PersistentServiceFactory(string serviceUrl, ISetting<int> portSetting)
    {
      this.serviceUrl = serviceUrl;
      this.portSetting = portSetting;
    }

    #region IPersistentServiceFactory Members

    /// <summary>Create a new instance of the service proxy</summary>
    public AppDataPersistenceService Service
    {
      get
      {
        // Each read of Service builds a new proxy.
        AppDataPersistenceService service = new AppDataPersistenceServiceEx();
        // An explicit serviceUrl wins over the config. Otherwise "{port}" in AppDataPersistUrl is
        // replaced, so port 8080 turns ":{port}/" into ":8080/". A missing setting makes Replace
        // throw NullReferenceException.
        service.Url = serviceUrl ?? ConfigurationManager.AppSettings["AppDataPersistUrl"].Replace("{port}", portSetting.Value.ToString());
        return service; 
      }
    }

    /// <summary>Create a new instance of the serialization object</summary>
    public IFormatter Formatter 
    {
      get 
      {
        BinaryFormatter formatter = new BinaryFormatter();
        // Simple style writes assembly names without version, so data stays readable after the
        // assembly version changes.
        formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
        return formatter; 
      }
    }

    #endregion

    /// <summary>The URL to use for the web service (or null for default)</summary>
    private readonly string serviceUrl;
    /// <summary>The port setting</summary>
    private readonly ISetting<int> portSetting;
  }
}
