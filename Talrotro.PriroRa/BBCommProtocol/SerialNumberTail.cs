using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Class for Descendants of Tail for Serial Number of the server connected to.
  /// For tail reference see XML Protocol document.
	/// </summary>
	public class SerialNumberTail: Tail
	{
		/// <summary>
		/// Gets/Sets SerialNumber.
		/// </summary>
    public int SerialNumber;

		#region Member Data
    public const short TAIL_TYPE = 4;
    /// <summary>
    /// The body is 20 bytes: two 2 byte qualifiers, a 4 byte serial and 12 zero bytes. 6 words are
    /// 24 bytes, the header plus this body.
    /// </summary>
    private const short SERIALNUMBER_TAIL_LENGTH = 20;
    public const short OPTION_TAIL_TYPE = 1029;
    private const short TOTAL_WORD_LENGTH = 6;
		#endregion

    public SerialNumberTail():base()
    {
      lengthForWrite = SERIALNUMBER_TAIL_LENGTH+4;
      lengthForRead = SERIALNUMBER_TAIL_LENGTH;
    }

    internal override void Serialize(NetworkOrderWriter writer)
    {
      if(MajorVersion > 0)
      {
        writer.Write(OPTION_TAIL_TYPE);         
        writer.Write(TOTAL_WORD_LENGTH);
      }
      else
      {
        writer.Write(TAIL_TYPE);
        writer.Write(SERIALNUMBER_TAIL_LENGTH);
      }
      
      // These fixed values fill the two qualifier fields that InterpretRawData skips.
      writer.Write((short)0);//Class qualifier fields ignored by the client API.
      writer.Write((short)1);//Entry qualifier fields ignored by the client API.
      writer.Write(SerialNumber);
      for ( int ii=0; ii<12; ii++ )
      {
        writer.Write((byte) 0);			 
      }
      writer.Flush();
    }

    #region Protected Methods
    protected override void InterpretRawData(Util.HostOrderReader reader)
    {
      // The field order must mirror Serialize.
      reader.ReadInt16(); //ignore class qualifier fields
      reader.ReadInt16(); //ignore entry qualifier fields
      SerialNumber = reader.ReadInt32();
      //ignore rest of padding
      for ( int ii=0; ii<12; ii++ )
      {
        reader.ReadByte();			 
      }
    }
    #endregion
  }
}
