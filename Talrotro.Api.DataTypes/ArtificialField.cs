/*
 * An IField implementation whose every value comes from constructor arguments; Field's public
 * constructor builds one and forwards its property reads to it. No member writes the fields after
 * the constructor, so an instance keeps the values it was built with. Three flags are not copied
 * straight from arguments. The bulk-data flag is derived from the data type, and the two VWAP
 * flags are forced on by specific mnemonics. Market applicability is stored whole and narrowed to
 * 16 bits each time it is read.
 */
using System;
using Talrotro.Api.Metadata;

namespace Talrotro.Api.DataTypes
{
    [Serializable]
    class ArtificialField : IField, IComparable
    {
        /// <summary>
        /// A DataType equal to this value is the only thing that makes IsBulkData true; the
        /// constructor compares against it once and the flag is never recomputed.
        /// </summary>
        private const int BulkDataType = 8;

        private int _dataType;
        private int _reference;
        private bool _isHeader;
        private bool _isRealtime;
        private bool _isHistorical;
        private bool _isBulkData;
        private bool _isStaticData;
        private bool _isIntraday;
        private bool _isMarketDepth;
        private bool _isGreek;
        private bool _isConditionCode;
        private bool _isBidAskOnlyFiltered;
        private bool _isDeprecated;
        private bool _isTalrotroVWAP;
        private bool _isMarketDefinedVWAP;
        private int _marketApplicability;


        /// <summary>
        /// The constructor overwrites these initializers with whatever the caller passes, so the
        /// empty-string default never survives construction and a null argument stays null.
        /// </summary>
        private string _categoryName = "";
        private string _mnemonic = "";  //Field mnemonic.
        private string _description = "";
        private string _extendedDescription = "";

        /// <summary>
        /// Arguments are positional and many adjacent ones are bools, so swapping two of them still
        /// compiles. Field's public constructor forwards its parameters in exactly this order.
        /// </summary>
        public ArtificialField(int reference, string mnemonic, string categoryName, bool isHistorical, 
            bool isRealtime, bool isStatic, bool isIntraday, bool isHeader, bool isMarketDepth, 
            bool isGreek, bool isConditionCode, bool isBidAskFiltered, bool isTalrotroVWAP, 
            bool isMarketDefinedVWAP, bool isDeprecated, int dataType, int marketApplicability, 
            string description, string extendedDescription)
        {
            _reference = reference;
            _mnemonic = mnemonic;
            _categoryName = categoryName;
            _isHistorical = isHistorical;
            _isRealtime = isRealtime;
            _isStaticData = isStatic;
            _isIntraday = isIntraday;
            _isHeader = isHeader;
            _isMarketDepth = isMarketDepth;
            _isGreek = isGreek;
            _isConditionCode = isConditionCode;
            _isBidAskOnlyFiltered = isBidAskFiltered;
            _isTalrotroVWAP = isTalrotroVWAP;
            _isMarketDefinedVWAP = isMarketDefinedVWAP;
            _isDeprecated = isDeprecated;
            _dataType = dataType;
            _marketApplicability = marketApplicability;
            _description = description;
            _extendedDescription = extendedDescription;

            // Reads DataType, which returns _dataType, so this must run after that field is
            // assigned above; for example, dataType 8 gives true and any other value gives false.
            _isBulkData = DataType == BulkDataType;

            // This runs after the argument assignments so the forced value is not overwritten. The
            // comparison is exact and case-sensitive, so "vwap" leaves the flag as passed. The
            // flag is only raised here, never cleared.
            if (_mnemonic == "VWAP")
                _isTalrotroVWAP = true;

            if (_mnemonic == "MARKET_DEFINED_VWAP_REALTIME")
                _isMarketDefinedVWAP = true;
        }

        #region IField Members

        public string Mnemonic
        {
            get { return _mnemonic; }
        }

        public int ApiReferenceId
        {
            get { return _reference; }
        }

        public FieldMarketApplicabilityMask MarketApplicability
        {
            get
            {
                // Keeps only the low 16 bits at read time, so 0x12345 becomes 0x2345.
                // Field.IsMarketValid then ANDs its Market value against this result.
                return (FieldMarketApplicabilityMask)(0xffff & _marketApplicability);
            }
        }

        public FieldFunctionalApplicablilityMask FunctionalApplicability
        {
            get { return 0; }
        }

        public int DataType
        {
            get { return _dataType; }
        }

        public bool IsObsolete
        {
            get { return _isDeprecated; }
        }

        public string CategoryName
        {
            get { return _categoryName; }
        }

        public short[] GetCategoryIds()
        {
            return null;
        }

        public string[] GetCategoryNames()
        {
            return null;
        }

        public string Description
        {
            get { return _description; }
        }

        public string ExtendedDescription
        {
            get { return _extendedDescription; }
        }

        public IField[] GetOverrides()
        {
            return null;
        }

        public string[] GetObsoleteMnemonics()
        {
            return null;
        }

        public bool IsHeader
        {
            get { return _isHeader; }
        }

        public bool IsHistorical
        {
            get { return _isHistorical; }
        }

        public bool IsRealTime
        {
            get { return _isRealtime; }
        }

        public bool IsStatic
        {
            get { return _isStaticData; }
        }

        public bool IsIntraday
        {
            get { return _isIntraday; }
        }

        public bool IsBulkData
        {
            get { return _isBulkData; }
        }

        public bool IsMarketDepth
        {
            get { return _isMarketDepth; }
        }

        public bool IsGreek
        {
            get { return _isGreek; }
        }

        public bool IsConditionCode
        {
            get { return _isConditionCode; }
        }

        public bool IsBidAskOnlyFiltered
        {
            get { return _isBidAskOnlyFiltered; }
        }

        public bool IsCustomVWAP
        {
            // True when either VWAP flag is set, including a flag forced on by mnemonic in the
            // constructor.
            get { return _isTalrotroVWAP || _isMarketDefinedVWAP; }
        }

        public bool IsTalrotroVWAP
        {
            get { return _isTalrotroVWAP; }
        }

        public bool IsMarketDefinedVWAP
        {
            get { return _isMarketDefinedVWAP; }
        }
        public bool IsMarketValid(FieldMarketApplicabilityMask market)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
