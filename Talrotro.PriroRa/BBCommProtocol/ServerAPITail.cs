/*
 * Holds one session tail's ten fields and moves them to and from the wire in a single fixed order.
 * Both constructors go through initialize, which sets the read and write lengths and stores the
 * field values; version, asid, serverSN and prodType always start at zero. Serialize writes a type
 * and length header chosen by MajorVersion and then the body. InterpretRawData reads only the
 * body, so the caller must have consumed the header first.
 */
using System;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Client Session Tail for version 0 session layer
  /// </summary>
  public class ServerAPITail: Tail
  {
    #region Member data

    private int _version;
    private int _uuid;
    private int _privSid;
    private int _privSidInst;
    private int _termSid;
    private int _termSidInst;
    /// <summary>
    /// Preallocated with 4 zero bytes, so Serialize still writes a 4 byte session id when no
    /// applicationId was copied.
    /// </summary>
    private byte[] _sessionId = new byte[4];
    private int _asid;
    private int _serverSN;
    private int _prodType;
    
    public const short TAIL_TYPE = 17;
    /// <summary>
    /// The body is 40 bytes: nine 4 byte ints plus a 4 byte session id. 11 words are 44 bytes,
    /// including the header.
    /// </summary>
    private const short SERVER_API_TAIL_LENGTH = 40;
    private const short SERVER_API_TAIL_VERSION = 0;
    public const short OPTION_TAIL_TYPE = 1042;
    private const short TOTAL_WORD_LENGTH = 11;


    #endregion

    public ServerAPITail(byte[] applicationId) : base()
    {
      // Only the first 4 bytes of applicationId become the session id; a shorter array throws
      // ArgumentException.
      initialize(0, 0, 0, 0, 0, 0, applicationId, 0, 0, 0);      
    }

    public ServerAPITail(byte[] applicationId, int uuid, int privSid, int privSidInst, int termSid, int termSidInst) : base()
    {
      initialize(0, uuid, privSid, privSidInst, termSid, termSidInst, applicationId, 0, 0, 0);
    }

    private void initialize(int version,int uuid, int privSid, int privSidInst, int termSid, int termSidInst, byte[] applicationId, int asid, int serverSN, int prodType)
    {
      // The extra 4 bytes cover the type and length fields that Serialize writes ahead of the 40
      // byte body.
      lengthForWrite = SERVER_API_TAIL_LENGTH+4;
      lengthForRead = SERVER_API_TAIL_LENGTH;
      _version = version;
      _uuid = uuid;
      _privSid = privSid;
      _privSidInst = privSidInst;
      _termSid = termSid;
      _termSidInst = termSidInst;

      // A null applicationId skips the copy and leaves the session id as four zero bytes.
      if(applicationId != null && _sessionId != null)
        Buffer.BlockCopy(applicationId,0,_sessionId,0,4);
      
      _asid = asid;
      _serverSN = serverSN;
      _prodType = prodType;
    }

    internal override void Serialize(NetworkOrderWriter writer)
    {
      // For versions above 0 the header is option type 1042 with a count of 11 words. For version
      // 0 it is type 17 with a count of 40 bytes.
      if(MajorVersion > 0)
      {
        writer.Write(OPTION_TAIL_TYPE);       
        writer.Write(TOTAL_WORD_LENGTH);
      }
      else
      {
      writer.Write(TAIL_TYPE);
      writer.Write(SERVER_API_TAIL_LENGTH);
      }

      writer.Write(_version);      
      writer.Write(_uuid);      
      writer.Write(_privSid);      
      writer.Write(_privSidInst);      
      writer.Write(_termSid);      
      writer.Write(_termSidInst);      
      writer.Write(_sessionId);      
      writer.Write(_asid);      
      writer.Write(_serverSN);      
      writer.Write(_prodType);      
      writer.Flush();
    }
    #region Protected Methods
    protected override void InterpretRawData(HostOrderReader reader)
    {
      // The fields are read in the order Serialize writes them.
      _version = reader.ReadInt32();
      _uuid = reader.ReadInt32();
      _privSid = reader.ReadInt32();
      _privSidInst = reader.ReadInt32();
      _termSid = reader.ReadInt32();
      _termSidInst = reader.ReadInt32();
      _sessionId = reader.ReadBytes(4);
      _asid = reader.ReadInt32();
      _serverSN = reader.ReadInt32();
      _prodType = reader.ReadInt32();
    }
    #endregion
  }
}
