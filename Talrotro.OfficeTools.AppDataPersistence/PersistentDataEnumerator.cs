namespace Talrotro.OfficeTools.AppDataPersistence
{
  using System.Collections;

  /// <summary>Implements an enumerator over IPersistentData</summary>
  internal class PersistentDataEnumerator : IEnumerator
  {
    /// <summary>The enclosing instance</summary>
    private readonly PersistentData parent;
    /// <summary>The inner enumerator</summary>
    private readonly IEnumerator enumerator;

    /// <summary>Create a new instance</summary>
    /// <param name="parent">The enclosing instance</param>
    /// <param name="objects">The inner enumeration source</param>
    public PersistentDataEnumerator(PersistentData parent, IDictionary objects)
    {
      this.parent = parent;
      enumerator = objects.GetEnumerator();
    }

    /// <summary>Gets the current element in the collection.</summary>
    /// <returns>The current element in the collection.</returns>
    /// <exception cref="T:System.InvalidOperationException">
    /// The enumerator is positioned before the first element of the collection or after the last element.
    ///  </exception>
    /// <exception cref="T:System.InvalidOperationException">
    /// The collection was modified after the enumerator was created.
    ///  </exception>
    public object Current
    {
      get
      {
        // Entries must map string keys to ObjectData; any other entry type throws
        // InvalidCastException here.
        DictionaryEntry entry = (DictionaryEntry) enumerator.Current;
        string key = (string)entry.Key;
        ObjectData data = (ObjectData) entry.Value;
        object value = data.Object;
        // A null object that was not modified is resolved through the parent's indexer. A null
        // that was set and marked modified is returned as null.
        if (value == null && !data.Modified)
          value = parent[key];
        // A new DictionaryEntry is built for each read, so callers see the key and the resolved
        // value, never the ObjectData.
        DictionaryEntry result = new DictionaryEntry(key, value);
        return result;
      }
    }

    /// <summary>
    /// Advances the enumerator to the next element of the collection.
    /// </summary>
    /// <returns>
    /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
    /// </returns>
    /// <exception cref="T:System.InvalidOperationException">
    /// The collection was modified after the enumerator was created.
    ///  </exception>
    public bool MoveNext()
    {
      return enumerator.MoveNext();
    }

    /// <summary>
    /// Sets the enumerator to its initial position, which is before the first element in the collection.
    /// </summary>
    /// <exception cref="T:System.InvalidOperationException">
    /// The collection was modified after the enumerator was created.
    ///  </exception>
    public void Reset()
    {
      enumerator.Reset();
    }
  }
}
