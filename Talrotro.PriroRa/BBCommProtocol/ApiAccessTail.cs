/*
 * Builds the tail that identifies an API access connection: a short access type followed by a
 * fixed 34-byte, zero-padded ASCII executable name. The constructor fills the name buffer and sets
 * the read length to 36 and the write length to 40, which adds the 4-byte type/length prefix.
 * Serialize writes that prefix in one of two forms, chosen by MajorVersion, and then the body.
 */
using System;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Class for Descendants of Tail for api connections.
	/// For tail reference see XML Protocol document
	/// </summary>
	public class ApiAccessTail: Tail
	{
    internal const short TAIL_TYPE = 15;
    private const short API_ACCESS_TAIL_LENGTH = 36;
    internal const short OPTION_TAIL_TYPE = 1040;
    private const short TOTAL_WORD_LENGTH = 10;
    #region Member data

    internal short InfoAccessType = 4;    
    private byte[] _infoExecName = new byte[34];

    #endregion

    /// <summary>
    /// Constructs an ApiTail that defaults to execname=dotnetapi.exe
    /// </summary>
    public ApiAccessTail():base()
    {
      lengthForRead = API_ACCESS_TAIL_LENGTH;
      lengthForWrite = API_ACCESS_TAIL_LENGTH+4;
      byte[] FakeApiName = System.Text.Encoding.ASCII.GetBytes("dotnetapi.exe");
      int Length = FakeApiName.Length;
      // Copies at most 33 bytes, so the last byte of the 34-byte buffer stays zero. The 13-byte
      // default name fits whole.
      if(Length >= _infoExecName.Length)
      {
        Length = _infoExecName.Length-1;
      }
      Buffer.BlockCopy(FakeApiName,0,_infoExecName,0,Length);        	             
    }

    internal override void Serialize(NetworkOrderWriter writer)
    {
      // A nonzero major version selects option type 1040 with a length of 10 words. That is 40
      // bytes, equal to lengthForWrite. Otherwise the code writes type 15 with the 36-byte body
      // length.
      if(MajorVersion > 0)
      {
        writer.Write(OPTION_TAIL_TYPE);
        writer.Write(TOTAL_WORD_LENGTH);
      }
      else
      {
        writer.Write(TAIL_TYPE);
        writer.Write(API_ACCESS_TAIL_LENGTH);
      }           
      writer.Write(InfoAccessType);      
      writer.Write(_infoExecName);
      writer.Flush();
    }
  }
}
