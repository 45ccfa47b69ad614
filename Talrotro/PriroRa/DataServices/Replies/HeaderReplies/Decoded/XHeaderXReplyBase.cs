/*
 * Holds the eight yield fields shared by all decoded header reply versions and writes them in a
 * fixed order. Each version class derives from the one before it. Its Serialize and GetSize call
 * the base first and then add its own fields, so the layout grows as a chain from here up to V10.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Decoded
{
  internal class XHeaderXReplyBase
  {
    /// <summary>
    /// Serialize never writes this value; it is reached only through the Version property.
    /// </summary>
    private int _version;

    private double yield_open;

    private double yield_open_tdy;

    private double yield_high;

    private double yield_high_tdy;

    private double yield_low;

    private double yield_low_tdy;

    private double yield_last;

    private double yield_last_tdy;

    public XHeaderXReplyBase()
    {
    }

    /// <summary>
    /// Writes open, high, low and last, each followed by its _tdy pair. Every subclass calls this
    /// first, so changing the order shifts every field written after it.
    /// </summary>
    public virtual void Serialize(NetworkOrderWriter writer)
    {
      writer.Write(yield_open);
      writer.Write(yield_open_tdy);
      writer.Write(yield_high);
      writer.Write(yield_high_tdy);
      writer.Write(yield_low);
      writer.Write(yield_low_tdy);
      writer.Write(yield_last);
      writer.Write(yield_last_tdy);
    }

    /// <summary>
    /// Every override adds its own field widths to this fixed starting value, so changing it
    /// changes the size reported by all versions.
    /// </summary>
    public virtual int GetSize()
    {
      return 68;
    }

    public double Yield_open
    {
      get 
      { 
        return (yield_open); 
      }
      set 
      { 
        yield_open = value; 
      }
    }

    public double Yield_open_tdy
    {
      get 
      { 
        return (yield_open_tdy); 
      }
      set 
      { 
        yield_open_tdy = value; 
      }
    }
    
    public double Yield_high
    {
      get 
      { 
        return (yield_high); 
      }
      set 
      { 
        yield_high = value; 
      }
    }

    public double Yield_high_tdy
    {
      get 
      { 
        return (yield_high_tdy); 
      }
      set 
      { 
        yield_high_tdy = value; 
      }
    }

    public double Yield_low
    {
      get 
      { 
        return (yield_low); 
      }
      set 
      { 
        yield_low = value; 
      }
    }

    public double Yield_low_tdy
    {
      get 
      { 
        return (yield_low_tdy); 
      }
      set 
      { 
        yield_low_tdy = value; 
      }
    }

    public double Yield_last
    {
      get 
      { 
        return (yield_last); 
      }
      set 
      { 
        yield_last = value; 
      }
    }

    public double Yield_last_tdy
    {
      get 
      { 
        return (yield_last_tdy); 
      }
      set 
      { 
        yield_last_tdy = value; 
      }
    }

    public int Version
    {
      get 
      { 
        return (_version); 
      }
      set 
      { 
        _version = value; 
      }
    }

  }
}
