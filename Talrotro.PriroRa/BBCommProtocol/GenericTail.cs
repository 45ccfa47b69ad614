using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// GenericTail is a subclass of Tail that is used when the Server sends back a tail 
  /// that the Client API does not know how to parse. Such tails are presented to user 
  /// program.
	/// </summary>
  public class GenericTail : Tail
	{
    /// <summary>
    /// This field is never read or written by this class.
    /// </summary>
    public int TailType;	// 4 bytes irrelevant for use by the client.	
    /// <summary>
    /// Constructor for generic tail.  Presumably this is used when the receiver gets a tail that it cannot
    /// parse.  It is then stored into a generic tail vs a tail that contains parsed data.
    /// </summary>
    /// <param name="tailLength"></param>
    public GenericTail(int tailLength): base()
    {
      // Only the read length is set; LengthForWrite depends on RawTailData, so it throws until
      // data has been read or assigned.
      this.lengthForRead = tailLength;
    }

    public override int LengthForWrite
    {
      get
      {
        return this.RawTailData.Length + 4;
      }
    }

  }
}
