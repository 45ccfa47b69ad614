/*
 * Builds an enhanced-history request. Each constructor turns its dates into strings, Initialize
 * checks and stores all arguments, and SerializeMessageBody writes them into MessageBody in a
 * fixed order. The periodicity, quote, function and non-active-date options are ORed into one
 * Int32 flags word, which is written before the dates. Dates and override values go out as ASCII
 * in 32-byte zero-padded slots. The per-security data is written as three separate passes over the
 * securities.
 */
using System;
using System.Text;
using Talrotro.PriroRa;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.Api.DataTypes;

namespace Talrotro.PriroRa.DataServices {
    // The EnhancedHistoryRequestMessage is used to request data in the form of enhanced historical data.
    // The client must expect a DataResponse from the server.
    //
    // Enhanced historical data requests allows up to 5 securities and up to 5 fields
    // per request
    //
    // Enhanced historical data requests allows a max of 10 override values per request

    internal sealed class EnhancedHistoryRequestMessage : ClientRequest {
        /// <summary>
        /// NotSpecified (-1) means no quote bit is added. YIELD uses bit 0x0400, the same bit as
        /// NonActiveDateDisplayFormatFlag.BHistoryxYield2, so either one sets that bit in the flags
        /// word.
        /// </summary>
        public enum QuoteFlag {
            BHistoryxNotSpecified = -1,
            BHistoryxYIELD = 0x0400,
            BHistoryxPRICE = 0x10
        }
        /// <summary>
        /// CLOSE is zero, so choosing it adds nothing to the flags word, just as leaving the
        /// function unspecified does.
        /// </summary>
        public enum FunctionFlag {
            BHistoryxNotSpecified = -1,
            BHistoryxCLOSE = 0x00000,
            BHistoryxGPA = 0x0020      // show the size and number of trades for each date
        }
        /// <summary>
        /// OMITNOAX is zero, so it is expressed only by the absence of the 0x40 and 0x80 bits.
        /// </summary>
        public enum NonActiveDateFlag {
            BHistoryxOMITNOAX = 0x0000,         // skip no axes (this code doesn't work for MR as it does for Pricing Services)
            BHistoryxINCLUDENOAX = 0x40,      // display no axes (this is the default w/o a Q&A flag)
            BHistoryxALLCALDAYS = 0x0080,       // show every calandar day (i.e. include weekends w/ no axes)
        }
        public enum NonActiveDateDisplayFormatFlag {
            BHistoryxBBHANDLES = 0x0000,         // show Talrotro handles
            BHistoryxSHOWPREVIOUS = 0x0100,       // show the previous event
            BHistoryxNONUM = 0x0200,            // show NN indicator
            BHistoryxYield2 = 0x0400            // show y2 (grp analytics)
        }

        /// <summary>
        /// The low values are plain periods. The calendar, actual and fiscal variants put a high
        /// prefix (0x60000000, 0x50000000, 0x70000000) on the same low code; for example,
        /// CALENDARWEEKLY 0x60000006 is built on WEEKLY 0x006.
        /// </summary>
        public enum PeriodicityFlag {
            BHistoryxDEFAULT = 0x000,    // Daily
            BHistoryxDAILY = 0x001,
            BHistoryxWEEKLY = 0x006,
            BHistoryxMONTHLY = 0x007,
            BHistoryxQUARTERLY = 0x008,
            BHistoryxSEMIANNUALLY = 0x005,
            BHistoryxYEARLY = 0x009,
            BHistoryxCALENDARDAILY = 0x60000001,
            BHistoryxACTUALDAILY = 0x50000001,
            BHistoryxCALENDARWEEKLY = 0x60000006,
            BHistoryxACTUALWEEKLY = 0x50000006,
            BHistoryxCALENDARMONTHLY = 0x60000007,
            BHistoryxACTUALMONTHLY = 0x50000007,
            BHistoryxCALENDARQUATERLY = 0x60000008,
            BHistoryxACTUALQUATERLY = 0x50000008,
            BHistoryxFISCALQUATERLY = 0x70000008,
            BHistoryxCALENDARSEMIANNUALLY = 0x60000005,
            BHistoryxACTUALSEMIANNUALLY = 0x50000005,
            BHistoryxFISCALSEMIANNUALLY = 0x70000005,
            BHistoryxCALENDARANNUAL = 0x60000009,
            BHistoryxACTUALANNUAL = 0x50000009,
            BHistoryxFISCALANNUAL = 0x70000009
        }

        /// <summary>
        /// EPFiscal combines the calendar and actual bits: 0x20000000 | 0x10000000 = 0x30000000.
        /// </summary>
        private const int BHistoryxPERIODMASK = 0x0F,
            BHistoryxQUOTEMASK = 0x10,
            BHistoryxFUNCMASK = 0x20,
            BHistoryxSHOWNOAXMASK = 0xC0,
            BHistoryxNOAXFORMMASK = 0x300,
            BHistoryxEPFlag = 0x40000000,
            BHistoryxEPActual = 0x10000000,
            BHistoryxEPCalendar = 0x20000000,
            BHistoryxEPFiscal = BHistoryxEPCalendar | BHistoryxEPActual;

        #region Fields
        Int32 _IPv4Address;
        Int32 _compressionType;
        Int32 _maxPoints;
        Security[] _securities;
        Field[] _fields;
        Int32[] _currencyTypes;
        string _startTime;
        string _endTime;
        Field[] _overrideFields;
        string[] _overrideValues;
        /// <summary>
        /// Initialize enforces these limits of 5 securities and 5 fields; overrides are capped
        /// separately at 10.
        /// </summary>
        readonly int _DefaultMaxSecurities = 5;
        readonly int _DefaultMaxFields = 5;

        // default options
        PeriodicityFlag _periodicty;
        /// <summary>
        /// Quote and function start as unspecified and add no bits. Non-active dates default to
        /// INCLUDENOAX (0x40) with NONUM display (0x200), so an untouched request sends 0x240 in
        /// the flags word.
        /// </summary>
        QuoteFlag _quote = QuoteFlag.BHistoryxNotSpecified;
        FunctionFlag _function = FunctionFlag.BHistoryxNotSpecified;
        NonActiveDateFlag _nonActiveDate = NonActiveDateFlag.BHistoryxINCLUDENOAX;
        NonActiveDateDisplayFormatFlag _nonActiveDateFormat = NonActiveDateDisplayFormatFlag.BHistoryxNONUM;
        #endregion

        #region Properties
        /// <summary>
        /// The backing field starts at zero, which is BHistoryxDEFAULT, so periodicity adds no bits
        /// unless it is set.
        /// </summary>
        public PeriodicityFlag Periodicity {
            get {
                return _periodicty;
            }
            set {
                _periodicty = value;
            }
        }
        public QuoteFlag Quote {
            get { return _quote; }
            set { _quote = value; }
        }
        public FunctionFlag Function {
            get { return _function; }
            set { _function = value; }
        }
        public NonActiveDateFlag NonActiveDate {
            get { return _nonActiveDate; }
            set { _nonActiveDate = value; }
        }
        public NonActiveDateDisplayFormatFlag NonActiveDateDisplayFormat {
            get { return _nonActiveDateFormat; }
            set { _nonActiveDateFormat = value; }
        }
        #endregion

        #region Constructor
        // Constructor for the Sender
        // Requires the IP address passed in host-normal order.
        // Requires the startDate and endDate to be in DateTime UTC format.
        public EnhancedHistoryRequestMessage(UInt32 correlationID, Int32 addressFrom, Security[] securities, Field[] fields, int[] currencyTypes, DateTime startTimeUTC, DateTime endTimeUTC, int maxPoints, Field[] overrideFields, string[] overrideValues) :
            base(correlationID, (byte)ServiceID.EnhancedHistoryServiceID)
        {
            // DateTime values become eight-digit year-month-day strings; they are formatted as
            // they stand, without conversion.
            Initialize(correlationID, addressFrom, securities, fields, currencyTypes, startTimeUTC.ToString("yyyyMMdd"), endTimeUTC.ToString("yyyyMMdd"), maxPoints, overrideFields, overrideValues);
        }

        // Constructor for the Sender
        // Requires the IP address passed in host-normal order.
        public EnhancedHistoryRequestMessage(UInt32 correlationID, Int32 addressFrom, Security[] securities, Field[] fields, int[] currencyTypes, ExtendedDate startDate, ExtendedDate endDate, int maxPoints, Field[] overrideFields, string[] overrideValues) :
            base(correlationID, (byte)ServiceID.EnhancedHistoryServiceID) {

                
            // optional params
            if (startDate == null) {
                // A null ExtendedDate falls back to today, so either end of the range may be
                // omitted.
                startDate = ExtendedDate.Today;
            }
            if (endDate == null) {
                endDate = ExtendedDate.Today;
            }

            Initialize(correlationID, addressFrom, securities, fields, currencyTypes, startDate.ToString(), endDate.ToString(), maxPoints, overrideFields, overrideValues);
        }
        // Constructor for the Sender
        // Requires the IP address passed in host-normal order.
        public EnhancedHistoryRequestMessage(UInt32 correlationID, Int32 addressFrom, Security[] securities, Field[] fields, int[] currencyTypes, string startTime, string endTime, int maxPoints, Field[] overrideFields, string[] overrideValues) :
            base(correlationID, (byte)ServiceID.EnhancedHistoryServiceID) {

            // String dates are passed through unchanged; Initialize checks only their length.
            Initialize(correlationID, addressFrom, securities, fields, currencyTypes, startTime, endTime, maxPoints, overrideFields, overrideValues);
        }

        /// <summary>
        /// Shared by all three constructors. It stores the arguments and throws ArgumentException
        /// when a rule fails: 1 to 5 securities, 1 to 5 fields, exactly one currency per security,
        /// date strings of at most 32 characters, and matching override arrays of at most 10
        /// entries. Both override arrays must be non-null, even when they are empty.
        /// </summary>
        private void Initialize(UInt32 correlationID, Int32 addressFrom, Security[] securities, Field[] fields, int[] currencyTypes, string startTime, string endTime, int maxPoints, Field[] overrideFields, string[] overrideValues) {
            _IPv4Address = addressFrom;
            // Compression type is fixed at 1 for every request.
            _compressionType = 1;

            _securities = securities;
            _currencyTypes = currencyTypes;
            _fields = fields;

            #region Nulls, Ranges, Lengths, etc Checks

            if (_securities == null || _securities.Length == 0) {
                throw new System.ArgumentException("No securities specified", "securities");
            }

            if (_fields == null || _fields.Length == 0) {
                throw new System.ArgumentException("No fields specified", "fields");
            }

            if (_securities.Length > _DefaultMaxSecurities) {
                throw new System.ArgumentException("number of securities is greater than maximum of " + _DefaultMaxSecurities.ToString(), "securities");
            }

            if (_fields.Length > _DefaultMaxFields) {
                throw new System.ArgumentException("Number of fields is greater than maximum of " + _DefaultMaxFields.ToString(), "fields");
            }

            // This check also protects SerializeMessageBody, which indexes _currencyTypes by
            // security position.
            if (_currencyTypes == null || _currencyTypes.Length != _securities.Length) {
                throw new System.ArgumentException("Invalid number of currencies supplied");
            }
            #endregion

            _maxPoints = maxPoints;
            _startTime = startTime;
            _endTime = endTime;
            // Each date slot on the wire is 32 bytes, and ASCII yields one byte per character, so
            // this limit keeps the padding count (32 minus the length) from going negative. A
            // 32-character date fills the slot with no zero byte.
            if (_startTime.Length > 32) {
                throw new System.ArgumentException("Invalid start date specified");
            }
            if (_endTime.Length > 32) {
                throw new System.ArgumentException("Invalid end date specified");
            }
            _overrideFields = overrideFields;
            _overrideValues = overrideValues;

            #region Nulls, Ranges, Lengths, etc Checks
            // Each override field pairs with the value at the same index, because the two lists
            // are serialized as separate blocks.
            if (_overrideFields.Length != overrideValues.Length) {
                throw new System.ArgumentException("Number of override fields does not equal number of override values", "fields");
            }
            if (_overrideFields.Length > 10) {
                throw new System.ArgumentException("Number of override fields is greater than maximum of 10", "fields");
            }
            #endregion
        }
        #endregion

        #region ClientRequest Implementation 

        /// <summary>
        /// An all-zero buffer shared by every instance. It is used only as the source of padding
        /// bytes and is never written to.
        /// </summary>
        static byte[] _nullFill = new byte[32];

        /// <summary>
        /// Flushes the writer once the base class has serialized the message.
        /// </summary>
        public override void Serialize(NetworkOrderWriter writer, bool mac) {
            base.Serialize(writer, mac);
            writer.Flush();
        }

        public override void SerializeMessageBody() {
            NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

            // write network normal data unchanged otherwise

            // write network normal IP address
            writer.Write(_IPv4Address);

            // write # of securities, max points and compression type
            writer.Write(_securities.Length);
            writer.Write(_maxPoints);
            writer.Write(_compressionType);

            // write datetimes
            Int32 dtype = 0;

            // Builds the flags word from the options and skips the values that mean nothing.
            // Example: WEEKLY (0x006) with the default non-active settings (0x40 and 0x200) and no
            // quote or function gives 0x006 | 0x040 | 0x200 = 0x246.
            if (PeriodicityFlag.BHistoryxDEFAULT != Periodicity) dtype |= (Int32)Periodicity;

            // NonActiveDate is ORed in every time; OMITNOAX is zero, so it still adds nothing.
            dtype |= (Int32)NonActiveDate;
            if (NonActiveDateDisplayFormatFlag.BHistoryxBBHANDLES != NonActiveDateDisplayFormat) dtype |= (Int32)NonActiveDateDisplayFormat;
            // The -1 sentinels must be filtered out, because ORing -1 would set every bit.
            if (Quote != QuoteFlag.BHistoryxNotSpecified) dtype |= (Int32)Quote;

            if (Function != FunctionFlag.BHistoryxNotSpecified) dtype |= (Int32)Function;

            writer.Write(dtype);

            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(_startTime);
            writer.Write(buffer);
            // Pads the date to its fixed 32-byte slot; for example, a 10-byte string is followed
            // by 22 zero bytes.
            writer.Write(_nullFill, 0, 32 - buffer.Length);

            buffer = System.Text.Encoding.ASCII.GetBytes(_endTime);
            writer.Write(buffer);
            writer.Write(_nullFill, 0, 32 - buffer.Length);

            // write data
            for (int i = 0; i < _securities.Length; i++) {
                // Securities go out in three passes: all normalized names, then all qualifiers,
                // then all currency codes. Each pass runs in array order, so entry i of every
                // block belongs to the same security.
                _securities[i].SerializeNormalizedSecurityName(writer.BaseStream);
            }

            for (int i = 0; i < _securities.Length; i++) {
                _securities[i].SerializeQualifier(writer);
            }

            for (int i = 0; i < _securities.Length; i++) {
                writer.Write(_currencyTypes[i]);
            }

            // Fields are preceded by their count. Overrides follow as a count, then all their
            // identifiers, then all their values.
            writer.Write(_fields.Length);
            for (int i = 0; i < _fields.Length; i++) {
                _fields[i].SerializeFieldIdentifier(writer);
            }

            // write override data
            writer.Write(_overrideFields.Length);
            for (int i = 0; i < _overrideFields.Length; i++) {
                _overrideFields[i].SerializeFieldIdentifier(writer);
            }
            for (int i = 0; i < _overrideFields.Length; i++) {
                // Each override value is copied into a fresh zeroed 32-byte slot. A value longer
                // than 32 ASCII bytes makes BlockCopy throw ArgumentException here, because
                // Initialize does not limit value lengths.
                byte[] fixedLengthField = new byte[32];
                byte[] flexibleLengthField = System.Text.Encoding.ASCII.GetBytes(_overrideValues[i]);
                System.Buffer.BlockCopy(flexibleLengthField, 0, fixedLengthField, 0, flexibleLengthField.Length);
                writer.Write(fixedLengthField);
            }

            writer.Flush();
        }

        /// <summary>
        /// Securities and Fields return the stored arrays themselves, which are the same array
        /// objects passed to the constructor.
        /// </summary>
        public Security[] Securities {
            get {
                return _securities;
            }
        }
        public Field[] Fields {
            get {
                return _fields;
            }
        }
        #endregion
    }
}
