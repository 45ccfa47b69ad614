namespace Talrotro.OfficeTools.AppDataPersistence
{
  using System;
  using System.Collections;
  using System.IO;
  using System.Net;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.Security.Permissions;
  using Talrotro.SCIF;
  using Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc;

  /// <summary>Provides storage for custom app data</summary>
  /// <remarks>Call the Factory method to create a new instance of this class</remarks>
  public class PersistentData : IPersistentData
  {
    /// <summary>Creates a new instance of the class</summary>
    /// <param name="appDataId">The data Id</param>
    /// <returns>a new object which implements  <see cref="IPersistentData"/></returns>
    public static IPersistentData Factory(string appDataId)
    {
      return Factory(appDataId, null) ;
    }

    /// <summary>Creates a new instance of the class</summary>
    /// <param name="appDataId">The data Id</param>
    /// <param name="url">The persistence service URL</param>
    /// <returns>a new object which implements  <see cref="IPersistentData"/></returns>
    public static IPersistentData Factory(string appDataId, string url)
    {
      return new PersistentData(new PersistentServiceFactory(url, Talrotro.SCIF.SCPortFactory.Factory()), appDataId);
    }

    /// <summary>The number of objects</summary>
    public int Count
    {
      get { return objects.Count; }
    }

    /// <summary>Gets or sets an object with a given key</summary>
    /// <value>Returns the object or sets thenew object</value>
    public object this[string key] 
    {
      get 
      {
        if (objects[key] is ObjectData data)
        {
          if (data.Object == null && !data.Modified)
            data.Object = Deserialize(data.Data, persistentServiceFactory.Formatter);
          return data.Object;
        }
        else
        {
          return null;
        }
      }

      set
      {
        ObjectData data = objects[key] as ObjectData;
        if (data == null)
        {
          data = new ObjectData();
          data.Data = null;
          objects[key] = data;
        }
        data.Object = value;
        data.Modified = true;
      }
    }

    /// <summary>Sends any data values that have been modified to the persistence backing store</summary>
    [RegistryPermission(SecurityAction.Assert, Read = "HKEY_LOCAL_MACHINE\\Software\\Talrotro L.P.")]
    [WebPermission(SecurityAction.Assert, ConnectPattern = "http://.*")]
    public void PersistToDatabase()
    {
      // make sure we actually have something to save.
      if (objects == null)
        return;

      // count the objects that have been modified.
      int modified = 0;
      foreach (ObjectData data in objects.Values)
        if (data.Modified) ++modified;

      if (modified == 0)
        return ;

      // place the changed objects in an array
      KeyDataPair[] changes = new KeyDataPair[modified];
      int index = 0;
      IFormatter formatter = persistentServiceFactory.Formatter;

      foreach (DictionaryEntry obj in objects)
      {
        string key = (string) obj.Key;
        ObjectData data = (ObjectData) obj.Value;
        if (data.Modified)
        {
          KeyDataPair pair = new KeyDataPair();
          pair.Key = key;

          if (data.Object == null)
          {
            pair.Data = null;
          }
          else
          {
            pair.Data = Serialize(data.Object, formatter);
          }

          changes[index] = pair;
          ++index;          
        }
      }

      // Update the data and mark the data as not modified
      AppDataPersistenceService service = persistentServiceFactory.Service;
      service.UpdateData(appDataId, changes);

      foreach (DictionaryEntry o in objects)
      {
        ObjectData data = (ObjectData) o.Value;        
        if (data.Modified && data.Object == null)
          data.Data = null;
        data.Modified = false;
      }
    }

    /// <returns>An enumerator for the data</returns>
    public IEnumerator GetEnumerator()
    {
      return new PersistentDataEnumerator(this, objects);
    }

    /// <summary>Deserialize an object</summary>
    /// <param name="data">The raw data</param>
    /// <param name="formatter">The formatter to use</param>
    /// <returns>The deserialized object</returns>
    [SecurityPermission(SecurityAction.Assert, Flags = SecurityPermissionFlag.SerializationFormatter)]
    private static object Deserialize(byte[] data, IFormatter formatter)
    {
      if (data == null)
        return null;

      using (MemoryStream stream = new MemoryStream(data, false))
      {
        return formatter.Deserialize(stream);
      }
    }

    /// <summary>Serialize an object</summary>
    /// <param name="obj">The object</param>
    /// <param name="formatter">The formatter to use</param>
    /// <returns>The raw data for the object</returns>
    [SecurityPermission(SecurityAction.Assert, Flags = SecurityPermissionFlag.SerializationFormatter)]
    private static byte[] Serialize(object obj, IFormatter formatter)
    {
      using (MemoryStream stream = new MemoryStream())
      {
        formatter.Serialize(stream, obj);
        return stream.ToArray();
      }
    }

    /// <summary>Create a new instance of the class</summary>
    /// <param name="persistentServiceFactory">The service factory to use</param>
    /// <param name="appDataId">The data Id</param>
    private PersistentData(IPersistentServiceFactory persistentServiceFactory, string appDataId)
    {
      this.persistentServiceFactory = persistentServiceFactory;
      this.appDataId = appDataId;
      LoadFromDatabase();
    }

    /// <summary>Loads the data from the persistence service</summary>
    [RegistryPermission(SecurityAction.Assert, Read = "HKEY_LOCAL_MACHINE\\Software\\Talrotro L.P.")]
    [WebPermission(SecurityAction.Assert, ConnectPattern = "http://.*")]
    private void LoadFromDatabase()
    {
      if (objects != null)
        return ;

      AppDataPersistenceService service = persistentServiceFactory.Service;
      KeyDataPair[] data = service.GetData(appDataId);

      objects = new Hashtable();
      foreach (KeyDataPair entry in data)
      {
        // ensure all the objects are marked as unmodified
        ObjectData obj = new ObjectData();
        obj.Data = entry.Data;
        obj.Object = null;
        obj.Modified = false;
        objects[entry.Key] = obj;
      }
    }

    /// <summary>The persistent id</summary>
    private readonly string appDataId;
    /// <summary>The factory for the SOAP service</summary>
    private readonly IPersistentServiceFactory persistentServiceFactory;
    /// <summary>Collection of data</summary>
    private IDictionary objects;
  }
}
