namespace Talrotro.OfficeTools.AppDataPersistence
{
  /// <summary>
  /// One stored entry: its serialized bytes as the service gave them, the object once
  /// deserialized or set, and whether it changed since the last load or save.
  /// </summary>
  internal class ObjectData
  {
    public byte[] Data;
    public object Object;
    public bool Modified;
  }
}
