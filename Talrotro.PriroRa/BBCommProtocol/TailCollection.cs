/*
 * Holds the tails that follow a message and writes them out. Add admits only Tail objects. For
 * major version 0 the block starts with an 8-byte header: the total length minus 4, then the tail
 * count. TotalLengthInStream includes this header; for other versions the tails are written back
 * to back. SerializeForMAC and LengthForMAC use the same layout but leave out every MacTail, so
 * the MAC input excludes the MAC itself.
 */
using System;
using System.Collections;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Collection of tails that follow a message.
  /// </summary>
  /// <seealso cref="Talrotro.BBComm.BBCommProtocol.Tail"></seealso>
  public class TailCollection :ArrayList
  {    

    #region Constructors
    /// <summary>
    /// Default constructor for TailCollection.
    /// </summary>
    public TailCollection() : base()
    {
    }

    #endregion

    #region Member Data
    /// <summary>
    /// These versions are separate from each tail's own MajorVersion, and nothing here copies them
    /// onto the tails.
    /// </summary>
    private byte _majorVersion;
    private byte _minorVersion;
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

    #endregion

    #region Public methods
    
    internal void Serialize( NetworkOrderWriter writer)
    {
      // An empty collection writes nothing, not even the header.
      if(Count!=0)
      {
        if (MajorVersion == 0)
        {
          // The length field excludes itself. Example: one UserNumberTail (write length 8) gives a
          // total of 8+8 = 16. The code writes 12, then the count 1, then the tail.
          writer.Write(TotalLengthInStream - 4);
          writer.Write(Count);
        }
        for (int ii = 0; ii < Count; ii++)
        {
          Tail tail=(Tail)this[ii];
          tail.Serialize(writer);
        }
      }	
      writer.Flush();
    }	
    /// <summary>
    /// Tail arguments bind to this overload. Object arguments go through the override below, which
    /// casts and calls back here, so a non-Tail is rejected with ArgumentException.
    /// </summary>
    public int Add(Tail tail)
    {
      return base.Add(tail);
    }
    public override int Add(object o)
    {
      Tail tail = o as Tail;
      if (tail == null)
      {
        throw new ArgumentException("TailCollection.Add can only accept descendants of Tail");
      }
      return Add(tail);
    }

    /// <summary>
    /// Gets the total length for stream in bytes.
    /// </summary>
    public int TotalLengthInStream
    {
      get
      {
        int totalLength=0;

        // Returns 0 for an empty collection, matching Serialize, which then writes no header.
        if (Count > 0) 
        {
          if (MajorVersion == 0)
          {
            totalLength = 8;
          }
          for (int ii = 0 ; ii < Count ; ii++ ) 
          {
            Tail tail= (Tail)this[ii];
            totalLength += tail.LengthForWrite;
          }  
        }        
        return totalLength;
      }
    }

    internal void SerializeForMAC(NetworkOrderWriter writer)
    {
      if(Count!=0)
      {
        if(MajorVersion==0)
        {
          // The length field comes from TotalLengthInStream, so it still counts any MacTail that
          // this method skips. The hashed header thus matches the one sent on the wire.
          writer.Write(TotalLengthInStream - 4);
          writer.Write(Count);
        }
        for(int ii=0;ii<Count;ii++)
        {
          Object tailObj = this[ii];
          if(tailObj is MacTail)
            continue;
          Tail tail=(Tail)tailObj;
          tail.Serialize(writer);
        }
        writer.Flush();
      }	
    }

    /// <summary>
    /// Sizes the buffer in BuildMAC. The result equals TotalLengthInStream minus each MacTail's
    /// LengthForWrite.
    /// </summary>
    internal int LengthForMAC
    {
      get
      {
        int totalLength=0;

        if (Count > 0) 
        {
          if (MajorVersion == 0)
          {
            totalLength = 8;
          }
          for (int ii = 0 ; ii < Count ; ii++ ) 
          {
            //Do not include any MAC tail in the length for MAC.            
            if(this[ii] is MacTail)                
              continue;
            Tail tail= (Tail)this[ii];
            totalLength += tail.LengthForWrite;
          }  
        }        
        return totalLength;
      }
    }
    #endregion
  }
}
