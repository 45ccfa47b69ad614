/*
 * Computes and carries a message authentication code for a message. BuildMAC serializes the header
 * and all non-MAC tails into memory and hashes them with HMAC-SHA1, keyed by the first four bytes
 * of macKey. Serialize then writes the versioned prefix, serial number, UUID and the 20-byte hash,
 * so BuildMAC must run first on an outgoing tail. For a received tail, InterpretRawData fills the
 * same three fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Class for Tail Type MAC for provision verification
  /// </summary>
  public class MacTail: Tail
  {

    /// <summary>    
    /// Gets/Sets SerialNumber.
    /// </summary>
    internal int _serialNumber;

    /// <summary>   
    /// Gets/Sets UUID.
    /// </summary>
    internal int _uuid;

    #region Member Data

    internal const short TailType = 8;
    /// <summary>
    /// The 28 bytes are 4 for the serial number, 4 for the UUID and 20 for the HMAC-SHA1 hash. The
    /// 8 words used by the option form are these 28 bytes plus the 4-byte prefix.
    /// </summary>
    private const short _macTailLength = 28;
    internal const short OPTION_TAIL_TYPE = 1033;
    private const short TOTAL_WORD_LENGTH = 8;
    
    #endregion

    private byte[] _macResult;

    internal MacTail(): base()
    {
      lengthForRead = _macTailLength;
      lengthForWrite = _macTailLength+4;
    }

    #region Public Properties
    public int SerialNumber
    {
      get{return _serialNumber;}
      set{_serialNumber = value;}
    }

    public int UUID
    {
      get{return _uuid;}
      set{_uuid = value;}
    }    

    #endregion

    #region Public Methods

    internal void BuildMAC(Message header, TailCollection tails, byte[] macKey)
    {
      // This value is only the stream's initial capacity; the MemoryStream grows if the serialized
      // data is longer.
      int length = header.LengthForMAC + (int)header.MessageBody.Length + tails.LengthForMAC;     
      MemoryStream stream = new MemoryStream(length);
      NetworkOrderWriter macStreamWriter = new NetworkOrderWriter(stream, true);      
      
      header.Serialize( macStreamWriter, true );      

      // SerializeForMAC skips every MacTail, so the hash never covers its own bytes.
      tails.SerializeForMAC( macStreamWriter );            
      macStreamWriter.Flush();

      //HMAC-SHA1
      //Set the key.
      byte[] keyBytes = new byte[4];
      // Only the first four bytes of macKey form the key; a shorter array throws
      // IndexOutOfRangeException.
      keyBytes[0] = (byte)macKey[0];
      keyBytes[1] = (byte)macKey[1];
      keyBytes[2] = (byte)macKey[2];
      keyBytes[3] = (byte)macKey[3];
      HMACSHA1 hmacsha1 = new HMACSHA1(keyBytes);       
      CryptoStream cryptStream = new CryptoStream(Stream.Null, hmacsha1, CryptoStreamMode.Write);
      // GetBuffer returns the whole backing array, which can be longer than the data, so only
      // stream.Length bytes are hashed.
      cryptStream.Write(stream.GetBuffer(),0,(int)stream.Length);
      // Closing the CryptoStream runs the final hash step, and Hash is read only after that.
      cryptStream.Close();
      _macResult = hmacsha1.Hash;
    }

    internal override void Serialize(NetworkOrderWriter writer)
    {
      if((MajorVersion >0))
      {
        writer.Write(OPTION_TAIL_TYPE);       
        writer.Write(TOTAL_WORD_LENGTH);
      }
      else
      {
        writer.Write(TailType);
        writer.Write(_macTailLength);
      }      
      writer.Write(SerialNumber);
      writer.Write(UUID);
      writer.Write(_macResult);      
      writer.Flush();
    }
    #endregion

    #region Protected Methods
    protected override void InterpretRawData(Util.HostOrderReader reader)
    {
      SerialNumber = reader.ReadInt32();
      UUID = reader.ReadInt32();
      _macResult = reader.ReadBytes(20);
    }

    #endregion
  }
}
