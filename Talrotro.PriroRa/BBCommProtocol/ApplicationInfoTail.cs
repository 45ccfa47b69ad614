/*
 * Carries an application identifier as a tail. The constructor copies the caller's bytes,
 * zero-padding them to a multiple of 4 when MajorVersion is nonzero at construction time. It then
 * derives the read length from the stored length, and the write length from that plus the 4-byte
 * prefix. Serialize writes nothing for an empty identifier; otherwise it writes the versioned
 * prefix and the bytes.
 */
using System;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Class for Tail Type ApplicationIdentity for api connections.
  /// For tail reference see XML Protocol document.
  /// </summary>
  public class ApplicationInfoTail : Tail
  {
    #region Member data

    internal const short TailType = 9;

    private short _applicationIDTailLength = 0;
    internal const short OPTION_TAIL_TYPE = 1034;
    public readonly byte[]  ApplicationId;
    #endregion

    public ApplicationInfoTail(byte[] applicationId)
    {
      
      if(MajorVersion > 0)
      {
        long length = applicationId.Length;
        // Example: a 10-byte id gives 10/4+1 = 3 words, so the code allocates a 12-byte buffer
        // whose last 2 bytes stay zero.
        if(length%4 !=0)
        {
          int padLength = (int)(length/4) + 1;
          
          ApplicationId = new byte[padLength*4];
        }
        else
        {
          ApplicationId = new byte[applicationId.Length];
        }
      }
      else
      {
      ApplicationId = new byte[applicationId.Length];
      }
      applicationId.CopyTo(ApplicationId,0);        
      // Convert.ToInt16 throws OverflowException for an identifier longer than 32767 bytes.
      _applicationIDTailLength = Convert.ToInt16(ApplicationId.Length);
      lengthForRead = Convert.ToInt32(_applicationIDTailLength);
      lengthForWrite = lengthForRead + 4;
    }

    internal override void Serialize(NetworkOrderWriter writer)
    {
      if (ApplicationId != null && ApplicationId.Length != 0)
      {
        if(MajorVersion > 0)
        {
          writer.Write(OPTION_TAIL_TYPE);          
          // The length counts 4-byte words including the prefix word, so a 12-byte id is written
          // as 12/4+1 = 4.
          writer.Write((short)(_applicationIDTailLength / 4 + 1));
        }
        else
        {
          writer.Write(TailType);
          writer.Write(_applicationIDTailLength);
        }
        writer.Write( ApplicationId );
        writer.Flush();
      }            
    }
  }
}
