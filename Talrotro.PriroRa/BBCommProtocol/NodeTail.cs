using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Class for Descendants of Tail for Node number of the nodecache connected to.
	/// This is stored in the Tail to tell which nodecache has handled the request and is
  /// available when the internal api sends a server request.
	/// </summary>
	public class NodeTail: Tail
	{

    #region Member data

    /// <summary>
    /// There is no option form, so this header is always written, whatever MajorVersion is.
    /// </summary>
    internal const short TAIL_TYPE = 14;
    private const short NODE_TAIL_LENGTH = 4;
    public int NodeTailType;
    
    #endregion

    public NodeTail() : base()
    {
      lengthForRead = NODE_TAIL_LENGTH;
      lengthForWrite = NODE_TAIL_LENGTH+4;
    }

    internal override void Serialize(NetworkOrderWriter writer)
    {
      writer.Write(TAIL_TYPE);
      writer.Write(NODE_TAIL_LENGTH);            
      writer.Write(NodeTailType);
      writer.Flush();
    }
    #region Protected Methods
    protected override void InterpretRawData(Util.HostOrderReader reader)
    {
      NodeTailType = reader.ReadInt32();
    }
    #endregion
  
	}
}
