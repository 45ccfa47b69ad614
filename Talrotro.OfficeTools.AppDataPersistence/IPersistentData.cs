namespace Talrotro.OfficeTools.AppDataPersistence
{
  using System.Collections;
	
  /// <summary>Provides persistance of user data</summary>
  /// <remarks>Use the static methods on class <see cref="PersistentData"/> to create a persistant datastore and
  /// obtain a handle that implements this interface.</remarks>
  public interface IPersistentData : IEnumerable
  {
    /// <summary>The number of objects</summary>
    int Count { get; }

    /// <summary>The cached value of an object in the datastore</summary>
    /// <value>The value of the object</value>
    object this[string key] { get; set; }

    /// <summary>Update any objects that have been modified to the backing store</summary>
    void PersistToDatabase();
  }
}
