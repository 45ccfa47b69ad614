/*
 * Extends the base reply header with a 44-byte tail. Deserialize first runs the base read of 204
 * bytes, then reads five property bytes, seven expansion bytes, two filler integers, two 16-bit
 * sub-flags, two four-byte floats, four rt_pcs bytes and two integers, which brings
 * DeserializedByteCount to 248. Serialize writes from the last_set_t_ fields onward and casts each
 * double value to float for the writer.
 */
using System;
using Talrotro.PriroRa.Util;
namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire
{
	internal class ReplyHeaderRaw : ReplyHeaderBase
	{
		private const int FILLER_ARR_SIZE_NEW = 2;  //the new header has a filler with 8 bytes.
		private byte properties_header_info_is_set;
		private byte properties_yellow_key;
		private byte properties_is_yield_quoted;
		private byte properties_has_second_header;
		private byte properties_second_header_exists;
		private byte[] properties_future_expansion;
		private Int16 subflag;
		private Int16 subsubflag;
		private double volume_scale;
		private double vwap;
		/// <summary>
		/// The two-element filler array is created here, so Filler is non-null from construction,
		/// before any Deserialize call.
		/// </summary>
		public ReplyHeaderRaw(Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums.eREPLY_XHEADERX_STATUSES status, int version)
			: base(status, version)
		{
			this.filler = new int[FILLER_ARR_SIZE_NEW];
		}

		/// <summary>
		/// Writes the eight last_set_t_ floating values as floats and the five last_set_t_
		/// integers, then the remaining fields in the order Deserialize reads them. The
		/// double-to-float casts drop any precision beyond single precision.
		/// </summary>
		public override void Serialize(NetworkOrderWriter writer)
		{
			base.Serialize(writer);
			writer.Write((float)last_set_t_price_open);
			writer.Write((float)last_set_t_price_high);
			writer.Write((float)last_set_t_price_low);
			writer.Write((float)last_set_t_price_last);
			writer.Write((float)last_set_t_price_bid);
			writer.Write((float)last_set_t_price_ask);
			writer.Write((float)last_set_t_bid_yield);
			writer.Write((float)last_set_t_ask_yield);
			writer.Write(last_set_t_volume_total);
			writer.Write(last_set_t_ticks_total);
			writer.Write(last_set_t_size_bid);
			writer.Write(last_set_t_size_ask);
			writer.Write(last_set_t_date);
			writer.Write(properties_header_info_is_set);
			writer.Write(properties_yellow_key);
			writer.Write(properties_is_yield_quoted);
			writer.Write(properties_has_second_header);
			writer.Write(properties_second_header_exists);
			writer.Write(properties_future_expansion);
			writer.Write(filler);
			writer.Write(subflag);
			writer.Write(subsubflag);
			writer.Write((float)volume_scale);
			writer.Write((float)vwap);
			writer.Write(rt_pcs);
			writer.Write(dbday);
			writer.Write(date);
		}
		public override void Deserialize(HostOrderReader reader)
		{
			// The base read must run first. It consumes the 204 leading bytes and sets
			// deserialized_byte_count to 204, which the += 44 below relies on.
			base.Deserialize(reader);
			properties_header_info_is_set = reader.ReadByte();
			properties_yellow_key = reader.ReadByte();
			properties_is_yield_quoted = reader.ReadByte();
			properties_has_second_header = reader.ReadByte();
			properties_second_header_exists = reader.ReadByte();
			properties_future_expansion = new byte[7];
			properties_future_expansion = reader.ReadBytes(7);
			// A new array is built on every call, so a repeated Deserialize never mixes old filler
			// values with new ones.
			filler = new int[FILLER_ARR_SIZE_NEW];
			for (int i = 0; i < FILLER_ARR_SIZE_NEW; i++)
				filler[i] = reader.ReadInt32();
			subflag	  = reader.ReadInt16();
			subsubflag = reader.ReadInt16();
			volume_scale = FloatConv.bRound6(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
			// vwap goes through FloatConv.bRoundVWAP rather than the bRound6 used for volume_scale
			// and the base prices.
			vwap = FloatConv.bRoundVWAP(FloatConv.NetworkToHostFloat(reader.ReadBytes(4)));
			rt_pcs = reader.ReadBytes(4);
			dbday = reader.ReadInt32();
			date = reader.ReadInt32();
			// 5 property bytes + 7 expansion bytes + 8 filler bytes + 2 + 2 + 4 + 4 + 4 rt_pcs
			// bytes + 4 + 4 = 44, giving 248 in total after the base 204.
			deserialized_byte_count += 44;
		}
		/// <summary>
		/// Subflag, Subsubflag, Volume_scale and Vwap have getters only, so only Deserialize
		/// changes their values.
		/// </summary>
		public Int16 Subflag
		{
			get { return subflag; }
		}
		public Int16 Subsubflag
		{
			get { return subsubflag; }
		}
		public double Volume_scale
		{
			get { return volume_scale; }
		}
		public double Vwap
		{
			get { return vwap; }
		}
		public byte Properties_header_info_is_set
		{
			get { return properties_header_info_is_set; }
			set { properties_header_info_is_set = value; }
		}
		public byte Properties_yellow_key
		{
			get { return properties_yellow_key; }
			set { properties_yellow_key = value; }
		}
		public byte Properties_is_yield_quoted
		{
			get { return properties_is_yield_quoted; }
			set { properties_is_yield_quoted = value; }
		}
		public byte Properties_has_second_header
		{
			get { return properties_has_second_header; }
			set { properties_has_second_header = value; }
		}
		public byte Properties_second_header_exists
		{
			get { return properties_second_header_exists; }
			set { properties_second_header_exists = value; }
		}
		/// <summary>
		/// The setter copies into a new array of the value's length, whereas Deserialize stores the
		/// reader's seven-byte array directly.
		/// </summary>
		public byte[] Properties_future_expansion
		{
			get { return properties_future_expansion; }
			set
			{
				properties_future_expansion = new byte[value.Length];
				value.CopyTo(properties_future_expansion, 0);
			}
		}
	}
}
