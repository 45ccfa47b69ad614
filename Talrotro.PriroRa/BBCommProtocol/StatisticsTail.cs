using System;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Tail for Tailtype=0x0016, which is used in market data streaming.
    /// This is a property in BBComm subclasses and when present is used as an internal tail in requests.
	/// </summary>
	public class StatisticsTail:Tail
	{
		/// <summary>
		/// TailType used when deserializing the stream.
		/// </summary>
    internal const short TailType = 22;
    internal const short OPTION_TAIL_TYPE = 1047;
    /// <summary>
    /// Stays null when the data is empty or null; lengths then stay 0 and Serialize writes nothing.
    /// </summary>
    private readonly byte[] StatisticalData;

		/// <summary>
		/// Constructor for the tail
		/// </summary>
    public StatisticsTail(byte[] statisticalData, byte majorVersion) : base()
    {
      MajorVersion = majorVersion;

      if(statisticalData != null && statisticalData.Length > 0)
      {
        if(statisticalData.Length % 4 != 0)
        {
          // Rounds up to whole words, for example 6 bytes become 8, with zero bytes at the end.
          int length = statisticalData.Length / 4 + 1; // for padding
          this.StatisticalData = new byte[length * 4];
        }
        else
        {
          this.StatisticalData = new byte[statisticalData.Length];
        }
        statisticalData.CopyTo(this.StatisticalData, 0); 
        this.lengthForRead = this.StatisticalData.Length;
        this.lengthForWrite = this.lengthForRead + 4;
      }
    }

    internal override void Serialize(Util.NetworkOrderWriter writer)
    {
      if(this.StatisticalData != null && this.StatisticalData.Length > 0)
      {
        if(MajorVersion > 0)
        {
          writer.Write(OPTION_TAIL_TYPE);         
          // The word count includes the 4 byte header, for example 8 bytes of data give 8/4 + 1 =
          // 3 words.
          writer.Write((short)(StatisticalData.Length / 4 + 1));
        }
        else
        {
          writer.Write(TailType);
          writer.Write((short)this.StatisticalData.Length);
        }
        writer.Write(this.StatisticalData);
        writer.Flush();
      }
    }  
	}
}
