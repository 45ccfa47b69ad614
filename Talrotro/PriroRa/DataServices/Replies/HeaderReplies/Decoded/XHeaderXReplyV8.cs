/*
 * Appends two short flags, weather_sflag and weather_ssflag, after the V7 fields.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
  internal class XHeaderXReplyV8 : XHeaderXReplyV7
  {
    private short weather_sflag;
    private short weather_ssflag;

    public XHeaderXReplyV8()
    {
    }

    public override int GetSize()
    {
      // Two shorts count 2 bytes each, so this adds 4 and the total moves from 180 to 184.
      return (base.GetSize() + 4);
    }

    public override void Serialize(NetworkOrderWriter writer)
    {
      base.Serialize(writer);
      // These are the only short fields in the chain; sflag is written before ssflag.
      writer.Write(weather_sflag);
      writer.Write(weather_ssflag);
    }

    public short Weather_sflag
    {
      get 
      { 
        return (weather_sflag); 
      }
      set 
      { 
        weather_sflag = value; 
      }
    }

    public short Weather_ssflag
    {
      get 
      { 
        return (weather_ssflag); 
      }
      set 
      { 
        weather_ssflag = value; 
      }
    }
  }
}
