namespace Talrotro.OfficeTools.AppDataPersistence
{
  using System.Runtime.Serialization;
  using Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc;

  /// <summary>Provides factory services for the AppDataPersistence service</summary>
  internal interface IPersistentServiceFactory
  {
    /// <summary>Create an instance of the AppDataPersistence service</summary>
    AppDataPersistenceService Service { get; }
    /// <summary>Create an instance of the Serialization destination objects</summary>
    IFormatter Formatter { get; }
  }
}
