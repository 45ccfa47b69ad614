/*
 * Builds the outgoing request for the raw intraday ticks of one security over a time span. The
 * constructor checks its inputs, converts both UTC times with TalrotroDateTime.ToTalrotroTime,
 * fixes ZLIB compression and the raw-tick request type, and turns the requested fields into a list
 * of tick types with no repeats through ConvertFieldsToTickTypes. SerializeMessageBody later
 * writes the stored values into MessageBody in a fixed order, with the security name padded to 36
 * bytes, and the read-only properties expose several of them. Reading such a message back is not
 * supported, since Deserialize always throws.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using System.Collections;

	using Talrotro.Api;
	using Talrotro.PriroRa.Util;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.DataServices.MetaData;
	using Talrotro.Api.DataTypes;

	internal sealed class EnhancedTimeseriesRequestMessage : ClientRequest
	{
#region Data Members
		/// <summary>
		/// The numeric value of the chosen member becomes the second int of the body; the
		/// constructor shown always picks RAWTICK, which is 0.
		/// </summary>
		public enum IntradayRequestType
		{
			 bIntraDayRequestTypeRAWTICK = 0
			,bIntraDayRequestTypeBARS    = 1
		}

		public enum IntradayBarsOptions
		{
			 bIntraDayBarsOptionFILL        = 0x1
			,bIntraDayBarsOptionSCALEVOLUME = 0x2
		}

		/// <summary>
		/// Single-bit values, so options combine by OR: CC plus SCALEVOLUME is 0x1 | 0x4 = 0x5, and
		/// the constructor passes whatever combination it receives straight into the body.
		/// </summary>
		public enum IntradayRawTickOptions
		{
			 bIntraDayRawTickOptionCC           = 0x1
			,bIntraDayRawTickOptionNOFILTER     = 0x2
			,bIntraDayRawTickOptionSCALEVOLUME  = 0x4
		}

		#endregion

		#region Data Members

		/// <summary>
		/// Taken unchanged from addressFrom and written as the first int of the body.
		/// </summary>
		private int                         _IPv4Address;
		private Talrotro.Api.DataTypes.Security _security;
		private int                         _compressionType;
		private int                         _keyType;
		private int                         _startTime;
		private int                         _endTime;
		private Field[]                     _fields;
		/// <summary>
		/// Tick types derived from the fields, in first-seen order without repeats; its Count and
		/// then its entries end the body.
		/// </summary>
		private ArrayList					_arrTickTypes;
		private IntradayRequestType         _requestType;
		private IntradayRawTickOptions      _options;

		#endregion

		#region Constructor Methods

		/// <summary>
		/// Private, so every instance has to go through the validating constructor below.
		/// </summary>
		private EnhancedTimeseriesRequestMessage()
		{
		}
		
		/// <summary>
		/// Throws ArgumentException when security or fields is null; an empty fields array is
		/// accepted and yields an empty tick list.
		/// </summary>
		public EnhancedTimeseriesRequestMessage(uint correlationID, int addressFrom
		, IntradayRawTickOptions options
		, Talrotro.Api.DataTypes.Security security
		, Field[] fields
		, DateTime startTimeUTC
		, DateTime endTimeUTC)
		:
		base(correlationID, (int)BBCommMessageValue.BBCOMM_INTRADAY_RAW_TICK_DATA_QUERY)
		{
		
			_security  = security;
			if (_security == null)
			{
				throw new ArgumentException("No security specified", "security");
			}
		
			_fields  = fields;
			if (_fields == null)
			{
				throw new ArgumentException("No field(s) specified", "fields");
			}
			
			this._IPv4Address = addressFrom;
			_compressionType = (int) CompressionType.ZLIB;
			// The security's qualifier, cast to int, is the key type written right after the
			// padded name.
			_keyType = (int) security.Qualifier;

			// Both ends go through the same conversion to an int, and that int is what the body
			// carries.
			_startTime      = TalrotroDateTime.ToTalrotroTime(startTimeUTC);
			_endTime        = TalrotroDateTime.ToTalrotroTime(endTimeUTC);
			_requestType    = IntradayRequestType.bIntraDayRequestTypeRAWTICK;
			_options        = options;
			_arrTickTypes	= ConvertFieldsToTickTypes(fields);
		}

		/// <summary>
		/// Maps each field's FieldReference to one or more tick types and adds each one only if it
		/// is not already in the list, so the result keeps first-seen order with no duplicates;
		/// fields with no matching case add nothing. Example: the fields BID, the Bid category and
		/// ASK give BID, BID_BEST, ASK, because the category's BID is already present and only
		/// BID_BEST is new.
		/// </summary>
		private ArrayList ConvertFieldsToTickTypes(Talrotro.Api.DataTypes.Field[] fields)
		{
			ArrayList arrTickTypes = new ArrayList();

			foreach (Talrotro.Api.DataTypes.Field field in fields)
			{
				switch (field.FieldReference)
				{
					// Last-price quote fields, estimated or not, map to no tick type; continue
					// moves on to the next field, just as break would here.
					case SAPIFieldId.LAST_PRICE_QUOTE:
						continue;

					case SAPIFieldId.LAST_PRICE_QUOTE_EST:
						continue;

					// A trade field asks for both the trade and the at-trade tick types.
					case SAPIFieldId.TRADE:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTRADE))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTRADE);
							}

							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickAT_TRADE))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickAT_TRADE);						
							}	
						break;

					case SAPIFieldId.BID:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID);						
							}
						break;

					case SAPIFieldId.ASK:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK);						
							}
						break;

					case SAPIFieldId.BEST_BID:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_BEST))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_BEST);						
							}
						break;

					case SAPIFieldId.BEST_ASK:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_BEST))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_BEST);						
							}
						break;

					case SAPIFieldId.MID:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBT_MID_PRICE))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBT_MID_PRICE);						
							}
						break;

					// Category cases each add two tick types: Trade gives trade and at-trade, Bid
					// gives bid and best bid, Ask gives ask and best ask.
					case FieldCategory.Trade:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTRADE))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTRADE);
							}
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickAT_TRADE))
							{
							   arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickAT_TRADE);
							}
						    break;

					case FieldCategory.Bid:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID);						
							}
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_BEST))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_BEST);						
							}						
							break;

					case FieldCategory.Ask:
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK);						
							}
							if (!arrTickTypes.Contains(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_BEST))
							{
								arrTickTypes.Add(Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_BEST);						
							}						
							break;
				}

			}
				
			return arrTickTypes;

		}
		#endregion

		#region Overrides
		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			// The base class writes the message first, and the flush then pushes out anything
			// still buffered in writer.
			base.Serialize(writer, mac);

			writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			// Only outgoing use is supported, so any call throws.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Body layout: address, request type, security name padded to 36 bytes, key type,
		/// compression, options, start, end, tick count, then each tick type. Reordering these
		/// writes changes the layout of the body.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writerBody = new NetworkOrderWriter(this.MessageBody, false);

			writerBody.Write(_IPv4Address);

			writerBody.Write((int) _requestType);

			// The name goes straight to the underlying stream, and the byte count it returns
			// drives the padding below.
			int nBytesWritten = _security.SerializeNormalizedSecurityName(writerBody.BaseStream);

			// Fills the name slot up to 36 bytes: a 20-byte name gets 16 zero bytes, while a name
			// of 36 bytes or more gets none.
			for (int i = nBytesWritten; i < 36; ++i)
			{
				writerBody.Write((byte)0x0);
			}

			writerBody.Write(_keyType);

			writerBody.Write(_compressionType);

			writerBody.Write((int) _options);

			writerBody.Write(_startTime);

			writerBody.Write(_endTime);

			// The count comes before the entries; with no matching fields it is 0 and no entries
			// follow.
			writerBody.Write(_arrTickTypes.Count);

			// Each entry is written as one int.
			foreach (int tickType in _arrTickTypes)
			{
				writerBody.Write(tickType);
			}

			writerBody.Flush();
		}
		#endregion

		#region Properties

		public Talrotro.Api.DataTypes.Security Security
		{
			get
			{
				return (_security);
			}
		}

		public int KeyType
		{
			get
			{
				return _keyType;
			}
		}

		public int StartTime
		{
			get 
			{
				return this._startTime;
			}
		}

		public int EndTime
		{
			get
			{
				return this._endTime;
			}
		}

		public IntradayRawTickOptions RawTickOptions
		{
			get
			{
				return this._options;
			}
		}

		#endregion
	}
}
