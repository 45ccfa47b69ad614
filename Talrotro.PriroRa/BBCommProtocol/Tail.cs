using System;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using System.IO;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Class for Descendants of Tail for serial number, recevied date time, MSG Type, MAC and other tail types.
  /// Tails are extra data that can follow a message.
  /// </summary>
  [Serializable]
  public abstract class Tail
  {
    
    #region Member data

    private byte _majorVersion;
    private byte _minorVersion;
    /// <summary>
    /// lengthForWrite includes the 4 byte type and length header, while lengthForRead is the body
    /// only. Subclasses must set both in their constructors.
    /// </summary>
    protected int lengthForWrite;
    protected int lengthForRead;
    public byte[] RawTailData;
    #endregion
    
    #region Constructors

    public Tail()
    {      
    }
    #endregion
    
    #region Public Properties

    /// <summary>
    /// Gets/Sets the major version to be used for serialization.
    /// </summary>
    public byte MajorVersion
    {
      get {return _majorVersion;}
      set {_majorVersion = value;}
    }

    /// <summary>
    /// Gets/Sets the minor version to be used for serialization.
    /// </summary>
    public byte MinorVersion
    {
      get {return _minorVersion;}
      set {_minorVersion = value;}
    }

    public virtual int LengthForWrite { get{ return lengthForWrite; } }
    public virtual int LengthForRead { get { return lengthForRead; } }

    #endregion
    
    #region Public Methods

    internal virtual void Serialize(NetworkOrderWriter writer)
    {
      // The base form writes the raw bytes only, with no type or length header. Subclasses that
      // build tails override this.
      writer.Write(RawTailData);
      writer.Flush();
    }
  
    /// <summary>
    /// deserializes the data from a stream including the version number.
    /// </summary>
    /// <param name="reader">the HostOrderReader.</param>
    internal void Deserialize(HostOrderReader reader, int size)
    {
      // Exactly LengthForRead bytes are read before the size check, so on a tail that is too long
      // the stream already sits past the known part.
      RawTailData = reader.ReadBytes(LengthForRead); //grab the raw data for accompanying interpretation.  
      //lengthForRead is the length of the tail this class understands.  If the tail is longer,
      // the remainder is read and passed along with the exception.
      if(LengthForRead < size)
      {
        throw new TailTooLongException("Tail too long", reader.ReadBytes(size-LengthForRead));
      }
      MemoryStream baseStream = reader.BaseMemoryStream;
      // InterpretRawData gets a reader over a separate view of the same buffer. The view starts at
      // the raw data and spans size bytes, so the main reader's position does not move.
      MemoryStream subStream = new MemoryStream(baseStream.GetBuffer(),(int)baseStream.Position-RawTailData.Length, size, false);
      HostOrderReader secondaryReader = new HostOrderReader(subStream);      
      InterpretRawData(secondaryReader);
    }

    #endregion

    #region Protected Methods

    protected virtual void InterpretRawData(HostOrderReader reader)
    {

    }

    #endregion
  }
}
