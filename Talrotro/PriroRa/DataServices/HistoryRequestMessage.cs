/*
 * Builds the outgoing request for historical data on up to five securities and five fields between
 * two dates. Three constructors take the dates as DateTime values, ExtendedDate values or
 * ready-made strings, and each one passes them to Initialize, which stores the inputs and rejects
 * empty, oversized or mismatched arrays and overlong date strings. Settable properties choose
 * periodicity, quote, function and the handling of non-active dates; SerializeMessageBody ORs them
 * into a single flags int and writes it together with both dates, each padded to 32 bytes,
 * followed by the per-security and per-field blocks. Reading such a message back is not supported.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using System.Text;

	using Talrotro.Api;
	using Talrotro.Api.DataTypes;
	using Talrotro.PriroRa.Util;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.DataServices;
	using Talrotro.PriroRa.DataServices.MetaData;	

	internal sealed class HistoryRequestMessage : ClientRequest
	{
#region Data Members
		// Low 4 bits specify periodicity [2^4 = 16 periodicity types].
		public enum PeriodicityFlag
		{
			/// <summary>
			/// The high values put an extended-period marker on top of the low period code: a top
			/// digit of 6 is BHistoryxEPFlag | BHistoryxEPCalendar, 5 adds BHistoryxEPActual
			/// instead and 7 adds BHistoryxEPFiscal, so CALENDARWEEKLY is 0x40000000 | 0x20000000 |
			/// 0x6 = 0x60000006.
			/// </summary>
			BHistoryxDEFAULT	= 0x0000000
            ,BHistoryxDAILY		= 0x0000001
            ,BHistoryxWEEKLY	= 0x0000006
            ,BHistoryxMONTHLY	= 0x0000007
            ,BHistoryxQUARTERLY	= 0x0000008
            ,BHistoryxSEMIANNUALLY	= 0x0000005
            ,BHistoryxYEARLY	= 0x0000009
			,BHistoryxCALENDARDAILY		= 0x60000001
			,BHistoryxACTUALDAILY		= 0x50000001
			,BHistoryxCALENDARWEEKLY		= 0x60000006
			,BHistoryxACTUALWEEKLY		= 0x50000006
			,BHistoryxCALENDARMONTHLY	= 0x60000007
			,BHistoryxACTUALMONTHLY		= 0x50000007
			,BHistoryxCALENDARQUATERLY	= 0x60000008
			,BHistoryxACTUALQUATERLY		= 0x50000008
			,BHistoryxFISCALQUATERLY		= 0x70000008
			,BHistoryxCALENDARSEMIANNUALLY		= 0x60000005
			,BHistoryxACTUALSEMIANNUALLY		= 0x50000005
			,BHistoryxFISCALSEMIANNUALLY		= 0x70000005
			,BHistoryxCALENDARANNUAL		= 0x60000009
			,BHistoryxACTUALANNUAL		= 0x50000009
			,BHistoryxFISCALANNUAL		= 0x70000009
		}

		private PeriodicityFlag	_periodicty; 

		public PeriodicityFlag Periodicity
		{
			get
			{
				return _periodicty;
			}
			set
			{
				_periodicty = value;
			}
		}

		/// <summary>
		/// Limits that Initialize enforces: at most five securities and five fields per request.
		/// </summary>
		private readonly int						_DefaultMaxSecurities = 5;
		private readonly int						_DefaultMaxFields     = 5;

		/// <summary>
		/// Shared zero buffer, used only as the source of padding bytes for the 32-byte date slots.
		/// </summary>
		private static byte[]						_nullFill = new byte[32];

		/// <summary>
		/// Bit areas of the flags word: period 0x0F, quote 0x10, function 0x20, non-active-date
		/// handling 0xC0 and its display format 0x300.
		/// </summary>
		private const int							BHistoryxPERIODMASK   = 0x0F;
		private const int							BHistoryxEPFlag       = 0x40000000;
		private const int							BHistoryxEPActual     = 0x10000000;
		private const int							BHistoryxEPCalendar   = 0x20000000;
		private const int							BHistoryxEPFiscal     = 0x30000000;
		public enum QuoteFlag
		{
			/// <summary>
			/// -1 means the quote bits are left out; SerializeMessageBody skips this value because
			/// OR-ing -1 would set every bit of the flags.
			/// </summary>
			BHistoryxNotSpecified = -1
			 ,BHistoryxYIELD = 0x00000400
			 ,BHistoryxPRICE = 0x00000010
		}

		private const int							BHistoryxQUOTEMASK    = 0x10;

		private QuoteFlag _quote = QuoteFlag.BHistoryxNotSpecified;
		public QuoteFlag Quote
		{
			get
			{
				return _quote;
			}
			set
			{
				_quote = value;
			}
		}

		public enum FunctionFlag
		{
			 /// <summary>
			 /// Uses the same -1 convention as QuoteFlag; CLOSE is 0, so choosing it adds no bits.
			 /// </summary>
			 BHistoryxNotSpecified = -1
			,BHistoryxCLOSE = 0x00000000
			,BHistoryxGPA	= 0x00000020
		}
		private const int							BHistoryxFUNCMASK     = 0x20;

		private FunctionFlag						_function = FunctionFlag.BHistoryxNotSpecified;
		public FunctionFlag Function
		{
			get
			{
				return _function;
			}
			set
			{
				_function = value;
			}
		}


		public enum NonActiveDateFlag
		{
             BHistoryxOMITNOAX      = 0x00000000
            ,BHistoryxINCLUDENOAX   = 0x00000040
			,BHistoryxALLCALDAYS	= 0x00000080
		}
		private const int                           BHistoryxSHOWNOAXMASK = 0xC0;

		/// <summary>
		/// Defaults to including non-active dates, so 0x40 is set unless the property is changed;
		/// OMITNOAX is 0 and sets nothing.
		/// </summary>
		private NonActiveDateFlag _nonActiveDate = NonActiveDateFlag.BHistoryxINCLUDENOAX;
		public NonActiveDateFlag NonActiveDate
		{
			get
			{
				return _nonActiveDate;
			}
			set
			{
				_nonActiveDate = value;
			}
		}

		public enum NonActiveDateDisplayFormatFlag
		{
			BHistoryxBBHANDLES = 0x00000000
					,BHistoryxSHOWPREVIOUS	= 0x00000100
					,BHistoryxNONUM			= 0x00000200
					,BHistoryxYield2		= 0x00000400
		}

		private const int          BHistoryxNOAXFORMMASK = 0x300;

		/// <summary>
		/// Defaults to NONUM, so 0x200 is set unless the property is changed.
		/// </summary>
		private NonActiveDateDisplayFormatFlag _nonActiveDateFormat = NonActiveDateDisplayFormatFlag.BHistoryxNONUM;
		public NonActiveDateDisplayFormatFlag NonActiveDateDisplayFormat
		{
			get
			{
				return _nonActiveDateFormat;
			}
			set
			{
				_nonActiveDateFormat = value;
			}
		}

		private int                         _IPv4Address;
		private int                         _compressionType;
		private int                         _maxPoints;
		private Security[]              _securities;
        private Field[] _fields;
        /// <summary>
        /// Holds one currency code per security, at the same index as in _securities.
        /// </summary>
        private int[] _currencyTypes;
		/// <summary>
		/// Date strings, stored exactly as given and written out as ASCII.
		/// </summary>
		private String						_startTime;
		private String						_endTime;

		#endregion

        #region Constructor Methods
        public HistoryRequestMessage(uint correlationID
            , int addressFrom
            , Security[] securities
            , Field[] fields
			, int[] currencyTypes
			, DateTime startTimeUTC
			, DateTime endTimeUTC
            , int maxPoints
			)
            :
            base(correlationID, (int)BBCommMessageValue.BBCOMM_HISTORICAL_DATA_QUERY)
        {
			// Both ends are formatted as eight-digit year, month and day strings before
			// validation.
			Initialize(correlationID, addressFrom, securities, fields, currencyTypes, startTimeUTC.ToString("yyyyMMdd"), endTimeUTC.ToString("yyyyMMdd"), maxPoints);
		}

        public HistoryRequestMessage(uint correlationID
            , int addressFrom
            , Security[] securities
            , Field[] fields
			, int[] currencyTypes
			, Talrotro.Api.DataTypes.ExtendedDate startDate
			, Talrotro.Api.DataTypes.ExtendedDate endDate
            , int maxPoints
			)
            :
            base(correlationID, (int)BBCommMessageValue.BBCOMM_HISTORICAL_DATA_QUERY)
        {
			// A null ExtendedDate is replaced by today's date.
			if (startDate == null) startDate = Talrotro.Api.DataTypes.ExtendedDate.Today;
			if (endDate == null) endDate = Talrotro.Api.DataTypes.ExtendedDate.Today;

			Initialize(correlationID, addressFrom, securities, fields, currencyTypes, startDate.ToString(), endDate.ToString(), maxPoints);
		}

		public HistoryRequestMessage(uint correlationID
            , int addressFrom
            , Security[] securities
            , Field[] fields
			, int[] currencyTypes
			,string startTime
			, string endTime
            , int maxPoints
			)
            :
            base(correlationID, (int)BBCommMessageValue.BBCOMM_HISTORICAL_DATA_QUERY)
        {
			// The strings pass through unchanged, so their format is up to the caller.
			Initialize(correlationID, addressFrom, securities, fields, currencyTypes, startTime, endTime, maxPoints);
		}

		/// <summary>
		/// Stores every input first and then validates, throwing ArgumentException at the first
		/// rule broken: securities and fields must be non-empty and within the limits,
		/// currencyTypes must match securities in length, and each date string may have at most 32
		/// characters. Example: three securities with two currency codes fail the currency check.
		/// </summary>
		private void Initialize(uint correlationID
			, int addressFrom
			, Security[] securities
			, Field[] fields
			, int[] currencyTypes
			, string startTime
			, string endTime
			, int maxPoints
			)
		{
			this._IPv4Address = addressFrom;

			_compressionType = (int) CompressionType.ZLIB;

			// Store parameters
            _securities = securities;
            _currencyTypes = currencyTypes;
			_fields = fields;

			if ((_securities == null) || (_securities.Length == 0))
			{
				throw new ArgumentException("No securities specified", "securities");
			}

			if ((_fields == null) || (_fields.Length == 0))
			{
				throw new ArgumentException("No fields specified", "fields");
			}

			if (_securities.Length > _DefaultMaxSecurities)
			{
				throw new ArgumentException("number of securities is greater than maximum of 10", "securities");
			}

			if (_fields.Length > _DefaultMaxFields)
			{
				throw new ArgumentException("Number of fields is greater than maximum of 50", "fields");
			}

			if ((_currencyTypes == null) || (_currencyTypes.Length != _securities.Length))
			{
				throw new ArgumentException("Invalid number of currencies supplied");
			}

			this._maxPoints = maxPoints;
			_startTime = startTime;
			_endTime = endTime;

			// BHistoryxFUNCMASK (0x20) also serves here as the 32-byte width of a date slot, which
			// keeps the padding length in SerializeMessageBody from going negative.
			if (_startTime.Length > BHistoryxFUNCMASK)
			{
				throw new ArgumentException("Invalid start date specified");
			}

			if (_endTime.Length > BHistoryxFUNCMASK)
			{
				throw new ArgumentException("Invalid end date specified");
			}
		}
		#endregion

		#region Overrides
		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			base.Serialize(writer, mac);

			writer.Flush();
		}

		public override void Deserialize(HostOrderReader reader)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Body layout: address, security count, max points, compression, flags, start date slot,
		/// end date slot, then all names, all qualifiers, all currency codes, the field count and
		/// all field identifiers. Each per-security block covers every security in array order
		/// before the next block starts.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writerBody = new NetworkOrderWriter(this.MessageBody, false);

			writerBody.Write(_IPv4Address);

			writerBody.Write(_securities.Length);

			writerBody.Write(_maxPoints);
			writerBody.Write(_compressionType);

			// Example with the default settings and Periodicity set to weekly: 0x6 | 0x40 | 0x200
			// = 0x246, since quote and function add nothing while they are unspecified.
			int flags = 0;
			if (this.Periodicity != PeriodicityFlag.BHistoryxDEFAULT)
			{
				flags |= (int) this.Periodicity;
			}
			flags |= (int)NonActiveDate;
			if (NonActiveDateDisplayFormat != NonActiveDateDisplayFormatFlag.BHistoryxBBHANDLES) flags |= (int) NonActiveDateDisplayFormat;
			if (this.Quote != QuoteFlag.BHistoryxNotSpecified)
			{
				flags |= (int) this.Quote;
			}
			if (this.Function != FunctionFlag.BHistoryxNotSpecified)
			{
				flags |= (int) this.Function;
			}

			writerBody.Write(flags);

			// Each date is written as its ASCII bytes followed by zeros up to 32 bytes, so an
			// eight-character date gets 24 zero bytes.
			byte[] startTime = Encoding.ASCII.GetBytes(_startTime);
			writerBody.Write(startTime);
			writerBody.Write(_nullFill, 0, BHistoryxFUNCMASK - startTime.Length);
			byte[] endTime = Encoding.ASCII.GetBytes(_endTime);
			writerBody.Write(endTime);
			writerBody.Write(_nullFill, 0, BHistoryxFUNCMASK - endTime.Length);

			// 1. securities normalized names
			for (int i = 0; i < _securities.Length; ++i)
			{
				// Names go straight to the underlying stream, and no padding is added after them.
				_securities[i].SerializeNormalizedSecurityName(writerBody.BaseStream);
			}

			// 2. Yellow key indicators for securities
			for (int i = 0; i < _securities.Length; ++i)
			{
				_securities[i].SerializeQualifier(writerBody);

			}

			// 3. Currency indicators for securities
			for (int i = 0; i < _securities.Length; ++i)
			{
				// Currencies are looked up by the security's position, and Initialize has made
				// sure that position exists.
				writerBody.Write(_currencyTypes[i]);
			}

			writerBody.Write(_fields.Length);

			// 4. fields
			for (int i = 0; i < _fields.Length; ++i)
			{
				_fields[i].SerializeFieldIdentifier(writerBody);
			}

			writerBody.Flush();
		}


		#endregion


		#region Properties

		public Security[] Securities
        {
            get
            {
                return (_securities);
            }
        }

        public Field[] Fields
        {
            get
            {
                return (_fields);
            }
        }

        #endregion

	}
}
