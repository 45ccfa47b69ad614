/*
 * Holds one reply header decoded from a byte stream. Deserialize reads a fixed sequence of fields
 * from a HostOrderReader into private fields, records that it consumed 204 bytes, and the
 * properties then expose those values. Four-byte floating-point fields pass through
 * FloatConv.NetworkToHostFloat and FloatConv.bRound6 and are kept as doubles, while integers and
 * flag arrays are stored as read. CopyTo transfers the decoded values into another header
 * instance. The virtual Serialize and Deserialize let a derived class add its own fields after the
 * base ones.
 */
using System;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire
{
       /// <summary>
       /// Status and Version are fixed at construction. Every other field keeps its default (zero,
       /// or a zeroed array of the declared size) until Deserialize or a setter replaces it.
       /// </summary>
       internal class  ReplyHeaderBase
       {
	//Size of the old filler array.  It is 8 bytes.
	private const int FILLER_ARR_SIZE_OLD = 8;  //the old header has a filler with 8 bytes
	/// <summary>
	/// Set only by the constructor and never changed afterwards; CopyTo does not transfer Status or
	/// Version to the target header.
	/// </summary>
	public readonly Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums.eREPLY_XHEADERX_STATUSES Status;
	public readonly int Version;
	private const int OBJ_ID_SIZE = 12;
	private const int SEC_KEY_ARR_SIZE = 32;
	private const int FLAGS_ARR_SIZE = 4;
	/// <summary>
	/// These array sizes match the byte counts Deserialize reads: 12 for the object id, 32 for the
	/// key and 4 for each flag array. Deserialize replaces these initial arrays with the arrays
	/// returned by the reader.
	/// </summary>
	private byte[] objectid = new byte[OBJ_ID_SIZE];
	private byte[] sec_key =new byte[SEC_KEY_ARR_SIZE];
	private double scale;
	private int format;
	private double price_open;
	private double price_high;
	private double price_low;
	private double price_last;
	private byte[] flags_last = new byte[FLAGS_ARR_SIZE];
	private double price_bid;
	private double price_ask;
	private double limit_up;
	private double limit_down;
	private int volume_total;
	private int ticks_total;
	private int time_start;
	private int time_end;
	private int open_interest;
	private int time_last;
	private byte[] option_key = new byte[FLAGS_ARR_SIZE];
	private double yest_price_last;
	private byte[] yest_flags_last = new byte[FLAGS_ARR_SIZE];
	private byte[] flags_open = new byte[FLAGS_ARR_SIZE];
	private byte[] flags_high = new byte[FLAGS_ARR_SIZE];
	private int time_high;
	private byte[] flags_low = new byte[FLAGS_ARR_SIZE];
	private int time_low;
	private int size_bid;
	private int size_ask;
	/// <summary>
	/// The last_set_t_ fields are protected so that ReplyHeaderRaw can write them in its Serialize.
	/// On the wire they are the last block the base reads, right after size_ask.
	/// </summary>
	protected double last_set_t_price_open;
	protected double last_set_t_price_high;
	protected double last_set_t_price_low;
	protected double last_set_t_price_last;
	protected double last_set_t_price_bid;
	protected double last_set_t_price_ask;
	protected double last_set_t_bid_yield;
	protected double last_set_t_ask_yield;
	protected int last_set_t_volume_total;
	protected int last_set_t_ticks_total;
	protected int last_set_t_size_bid;
	protected int last_set_t_size_ask;
	protected int last_set_t_date;
	/// <summary>
	/// The base Deserialize never reads filler, rt_pcs, dbday or date. They stay null or zero here
	/// unless a derived class or the setters fill them.
	/// </summary>
	protected int[] filler;
	protected byte[] rt_pcs;
	protected int dbday;
	protected int date;
	/// <summary>
	/// Bytes consumed by the most recent Deserialize call. The base sets it to 204, and a derived
	/// override adds its own count afterwards.
	/// </summary>
	protected int deserialized_byte_count;

	public ReplyHeaderBase(Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums.eREPLY_XHEADERX_STATUSES status, int version)
	{
		this.Status = status;
		this.Version = version;
	}

	/// <summary>
	/// Copies every decoded base field except Status, Version, filler, rt_pcs, dbday and date into
	/// the target through its setters. Arrays passed through the copying setters become fresh
	/// arrays in the target. Option_key's setter stores the reference, so that array ends up shared
	/// by both headers. Fields declared only in a derived class are not transferred.
	/// </summary>
	public void CopyTo(ReplyHeaderBase old_raw_header)
	{
		old_raw_header.Objectid = this.Objectid;
		old_raw_header.Scale = this.Scale;
		old_raw_header.Format = this.Format;
		old_raw_header.Sec_key = this.Sec_key;
		old_raw_header.Price_open = this.Price_open;
		old_raw_header.Price_high = this.Price_high;
		old_raw_header.Price_low = this.Price_low;
		old_raw_header.Price_last = this.Price_last;
		old_raw_header.Flags_last = this.Flags_last;
		old_raw_header.Price_bid = this.Price_bid;
		old_raw_header.Price_ask = this.Price_ask;
		old_raw_header.Limit_up = this.Limit_up;
		old_raw_header.Limit_down = this.Limit_down;
		old_raw_header.Volume_total = this.Volume_total;
		old_raw_header.Ticks_total = this.Ticks_total;
		old_raw_header.Time_start = this.Time_start;
		old_raw_header.Time_end = this.Time_end;
		old_raw_header.Open_interest = this.Open_interest;
		old_raw_header.Time_last = this.Time_last;
		old_raw_header.Option_key = this.Option_key;
		old_raw_header.Yest_price_last = this.Yest_price_last;
		old_raw_header.Yest_flags_last = this.Yest_flags_last;
		old_raw_header.Flags_open = this.Flags_open;
		old_raw_header.Flags_high = this.Flags_high;
		old_raw_header.Time_high = this.Time_high;
		old_raw_header.Flags_low = this.Flags_low;
		old_raw_header.Time_low = this.Time_low;
		old_raw_header.Size_bid = this.Size_bid;
		old_raw_header.Size_ask = this.Size_ask;
		old_raw_header.Last_ask_yield = this.Last_ask_yield;
		old_raw_header.Last_bid_yield = this.Last_bid_yield;
		old_raw_header.Last_date = this.Last_date;
		old_raw_header.Last_price_open = this.Last_price_open;
		old_raw_header.Last_price_high = this.Last_price_high;
		old_raw_header.Last_price_low = this.Last_price_low;
		old_raw_header.Last_price_last = this.Last_price_last;
		old_raw_header.Last_price_bid = this.Last_price_bid;
		old_raw_header.Last_price_ask = this.Last_price_ask;
		old_raw_header.Last_volume_total = this.Last_volume_total;
		old_raw_header.Last_ticks_total = this.Last_ticks_total;
		old_raw_header.Last_size_bid = this.Last_size_bid;
		old_raw_header.Last_size_ask = this.Last_size_ask;
	}
	/// <summary>
	/// Writes nothing in the base; ReplyHeaderRaw calls it first and then writes its own sequence.
	/// </summary>
	public virtual void Serialize(NetworkOrderWriter writer)
	{
	}
	/// <summary>
	/// Reads 204 bytes in a fixed order that must match the wire layout. The sequence is 12 (object
	/// id) + 4 + 4 + 32 = 52, then 16 bytes of prices to 68, 4 flag bytes to 72, 16 more bytes of
	/// prices to 88, and 24 bytes of counters and times to 112. It continues in the same way up to
	/// the five trailing integers, ending at 204. Moving, adding or removing a read shifts every
	/// later field and makes the fixed count wrong.
	/// </summary>
	public virtual void Deserialize(HostOrderReader reader)
	{
		objectid = reader.ReadBytes(OBJ_ID_SIZE);
		// Each floating-point field is taken as four raw bytes, converted with
		// FloatConv.NetworkToHostFloat, passed through FloatConv.bRound6 and stored as a double.
		// Integer fields come straight from reader.ReadInt32.
		scale = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		format = reader.ReadInt32();
		sec_key = reader.ReadBytes(SEC_KEY_ARR_SIZE);
		price_open = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		price_high = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		price_low = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		price_last = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		flags_last = reader.ReadBytes(4);
		price_bid = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		price_ask = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		limit_up = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		limit_down = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		volume_total = reader.ReadInt32();
		ticks_total = reader.ReadInt32();
		time_start = reader.ReadInt32();
		time_end = reader.ReadInt32();
		open_interest = reader.ReadInt32();
		time_last = reader.ReadInt32();
		option_key = reader.ReadBytes(4);
		yest_price_last = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		yest_flags_last = reader.ReadBytes(4);
		flags_open = reader.ReadBytes(4);
		flags_high = reader.ReadBytes(4);
		time_high = reader.ReadInt32();
		flags_low = reader.ReadBytes(4);
		time_low = reader.ReadInt32();
		size_bid = reader.ReadInt32();
		size_ask = reader.ReadInt32();
		last_set_t_price_open = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_price_high = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_price_low = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_price_last = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_price_bid = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_price_ask = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_bid_yield = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_ask_yield = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
		last_set_t_volume_total = reader.ReadInt32();
		last_set_t_ticks_total = reader.ReadInt32();
		last_set_t_size_bid = reader.ReadInt32();
		last_set_t_size_ask = reader.ReadInt32();
		last_set_t_date = reader.ReadInt32();
		// The count is set as a constant, not measured from the reader, so it stays correct only
		// while the reads above total 204 bytes.
		deserialized_byte_count = 204;
	}
	#region NestedClass
	public byte[] Objectid
	{
		get { return objectid; }
		set
		{
			// The byte-array setters copy the value into a new array of the value's length, so
			// later changes to the caller's array do not reach this header. A null value throws
			// when its Length is read.
			objectid = new byte[value.Length];
			value.CopyTo(objectid, 0);
		}
	}
	public double Scale
	{
		get { return scale; }
		set { scale = value; }
	}
	public int Format
	{
		get { return format; }
		set { format = value; }
	}
	public byte[] Sec_key
	{
		get { return sec_key; }
		set
		{
			sec_key = new byte[value.Length];
			value.CopyTo(sec_key, 0);
		}
	}
	public double Price_open
	{
		get { return price_open; }
		set { price_open = value; }
	}
	public double Price_high
	{
		get { return price_high; }
		set { price_high = value; }
	}
	public double Price_low
	{
		get { return price_low; }
		set { price_low = value; }
	}
	public double Price_last
	{
		get { return price_last; }
		set { price_last = value; }
	}
	public byte[] Flags_last
	{
		get { return flags_last; }
		set
		{
			// Unlike Objectid, the flag setters always allocate FLAGS_ARR_SIZE (4) bytes. A longer
			// value makes Array.CopyTo throw, and a shorter one leaves the remaining bytes zero.
			flags_last = new byte[FLAGS_ARR_SIZE];
			value.CopyTo(flags_last, 0);
		}
	}
	public double Price_bid
	{
		get { return price_bid; }
		set { price_bid = value; }
	}
	public double Price_ask
	{
		get { return price_ask; }
		set { price_ask = value; }
	}
	public double Limit_up
	{
		get { return limit_up; }
		set { limit_up = value; }
	}
	public double Limit_down
	{
		get { return limit_down; }
		set { limit_down = value; }
	}
	public int Volume_total
	{
		get { return volume_total; }
		set { volume_total = value; }
	}
	public int Ticks_total
	{
		get { return ticks_total; }
		set { ticks_total = value; }
	}
	public int Time_start
	{
		get { return time_start; }
		set { time_start = value; }
	}
	public int Time_end
	{
		get { return time_end; }
		set { time_end = value; }
	}
	public int Open_interest
	{
		get { return open_interest; }
		set { open_interest = value; }
	}
	public int Time_last
	{
		get { return time_last; }
		set { time_last = value; }
	}
	public byte[] Option_key
	{
		get { return option_key; }
		// Stores the caller's array itself, with no copy and no length check, so the header and
		// the caller share the same array.
		set { option_key = value; }
	}
	public double Yest_price_last
	{
		get { return yest_price_last; }
		set { yest_price_last = value; }
	}
	public byte[] Yest_flags_last
	{
		get { return yest_flags_last; }
		set
		{
			yest_flags_last = new byte[FLAGS_ARR_SIZE];
			value.CopyTo(yest_flags_last, 0);
		}
	}

	public byte[] Flags_open
	{
		get { return flags_open; }
		set
		{
			flags_open = new byte[FLAGS_ARR_SIZE];
			value.CopyTo(flags_open, 0);
		}
	}
	public byte[] Flags_high
	{
		get { return flags_high; }
		set
		{
			flags_high = new byte[FLAGS_ARR_SIZE];
			value.CopyTo(flags_high, 0);
		}
	}
	public int Time_high
	{
		get { return time_high; }
		set { time_high = value; }
	}
	public byte[] Flags_low
	{
		get { return flags_low; }
		set
		{
			flags_low = new byte[FLAGS_ARR_SIZE];
			value.CopyTo(flags_low, 0);
		}
	}
	public int Time_low
	{
		get { return time_low; }
		set { time_low = value; }
	}
	public int Size_bid
	{
		get { return size_bid; }
		set { size_bid = value; }
	}
	public int Size_ask
	{
		get { return size_ask; }
		set { size_ask = value; }
	}
	#endregion NestedClass

	#region Extension
	/// <summary>
	/// These properties expose the last_set_t_ fields under Last_ names; for example,
	/// Last_price_open reads and writes last_set_t_price_open.
	/// </summary>
	public double Last_price_open
	{
		get { return last_set_t_price_open; }
		set { last_set_t_price_open = value; }
	}
	public double Last_price_high
	{
		get { return last_set_t_price_high; }
		set { last_set_t_price_high = value; }
	}
	public double Last_price_low
	{
		get { return last_set_t_price_low; }
		set { last_set_t_price_low = value; }
	}
	public double Last_price_last
	{
		get { return last_set_t_price_last; }
		set { last_set_t_price_last = value; }
	}
	public double Last_price_bid
	{
		get { return last_set_t_price_bid; }
		set { last_set_t_price_bid = value; }
	}
	public double Last_price_ask
	{
		get { return last_set_t_price_ask; }
		set { last_set_t_price_ask = value; }
	}
	public double Last_bid_yield
	{
		get { return last_set_t_bid_yield; }
		set { last_set_t_bid_yield = value; }
	}
	public double Last_ask_yield
	{
		get { return last_set_t_ask_yield; }
		set { last_set_t_ask_yield = value; }
	}
	public int Last_volume_total
	{
		get { return last_set_t_volume_total; }
		set { last_set_t_volume_total = value; }
	}
	public int Last_ticks_total
	{
		get { return last_set_t_ticks_total; }
		set { last_set_t_ticks_total = value; }
	}
	public int Last_size_bid
	{
		get { return last_set_t_size_bid; }
		set { last_set_t_size_bid = value; }
	}
	public int Last_size_ask
	{
		get { return last_set_t_size_ask; }
		set { last_set_t_size_ask = value; }
	}
	public int Last_date
	{
		get { return last_set_t_date; }
		set { last_set_t_date = value; }
	}
	/// <summary>
	/// Filler is null in a plain ReplyHeaderBase until it is set, while the ReplyHeaderRaw
	/// constructor gives it two elements.
	/// </summary>
	public int[] Filler
	{
		get { return filler; }
		set
		{
			filler = new int[value.Length];
			value.CopyTo(filler, 0);
		}
	}
	public byte[] Rt_pcs
	{
		get { return rt_pcs; }
		set
		{
			rt_pcs = new byte[value.Length];
			value.CopyTo(rt_pcs, 0);
		}
	}
	public int Dbday
	{
		get { return dbday; }
		set { dbday = value; }
	}
	public int Date
	{
		get { return date; }
		set { date = value; }
	}
	/// <summary>
	/// Read-only from outside. It is 0 until Deserialize has run.
	/// </summary>
	public int DeserializedByteCount
	{
		get { return deserialized_byte_count; }
	}
	#endregion Extension
}
}
