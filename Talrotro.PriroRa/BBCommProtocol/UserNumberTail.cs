using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Class for Descendants of Tail for user number of the server connected to.
	/// This is stored in the Tail to tell which backup server has handled the request.
	/// </summary>
	public class UserNumberTail: Tail
	{

    #region Member data

    public const short TAIL_TYPE = 6;
    /// <summary>
    /// The body is one 4 byte int; 2 words are that int plus the 4 byte header.
    /// </summary>
    private const short USERNUMBER_TAIL_LENGTH = 4;
    public int UserNumber;
    public const short OPTION_TAIL_TYPE = 1031;
    private const short TOTAL_WORD_LENGTH = 2;
    
    #endregion

    public UserNumberTail() : base()
    {
      lengthForRead = USERNUMBER_TAIL_LENGTH;
      lengthForWrite = USERNUMBER_TAIL_LENGTH+4;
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
        writer.Write(USERNUMBER_TAIL_LENGTH);
      }      
      writer.Write(UserNumber);
      writer.Flush();
    }
    #region Protected Methods
    /// <summary>
    /// Reads the same int that Serialize writes after the header.
    /// </summary>
    protected override void InterpretRawData(Util.HostOrderReader reader)
    {
      UserNumber = reader.ReadInt32();
    }
    #endregion
  }
}
