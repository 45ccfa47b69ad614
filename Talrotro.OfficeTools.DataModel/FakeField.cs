/*
 * Stands in for a field-metadata object where only a mnemonic is known. A FakeField holds the
 * mnemonic given to its constructor and a bulk-data flag that starts false. Mnemonic and
 * IsBulkData are the only IField members that return a value, and every other member throws a
 * plain Exception. ValueField hands out one shared instance named "Value", so every caller that
 * reaches it sees the same flag.
 */
using System;

using Talrotro.Api.Metadata;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Code that receives an IField which may be a FakeField can read only Mnemonic and IsBulkData
    /// without getting an exception.
    /// </summary>
    public class FakeField : IField, IComparable
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards; a null or empty mnemonic is
        /// accepted and returned as given.
        /// </summary>
        private readonly string mnemonic;
        /// <summary>
        /// The only mutable state in the class; it is false for a new instance until the IsBulkData
        /// setter changes it.
        /// </summary>
        private bool isBulkData;

        public FakeField(string mnemonic)
        {
            this.mnemonic = mnemonic;
            isBulkData = false;
        }

        /// <summary>
        /// Shared instance. IsBulkData is settable, so a change made through it is seen by every
        /// user of ValueField.
        /// </summary>
        static IField VALUE_FIELD = new FakeField("Value");
        /// <summary>
        /// Returns the same object on every call rather than a new FakeField, so the mnemonic seen
        /// through it is always "Value".
        /// </summary>
        public static IField ValueField()
        {
            return VALUE_FIELD;
        }

        #region IField Members

        /// <summary>
        /// This member and every one below, apart from IsBulkData and Mnemonic, throws a plain
        /// Exception instead of returning data, so a caller that reads these members on a FakeField
        /// has to catch it.
        /// </summary>
        public int ApiReferenceId
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string CategoryName
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public int DataType
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string Description
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string ExtendedDescription
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public FieldFunctionalApplicablilityMask FunctionalApplicability
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public short[] GetCategoryIds()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string[] GetCategoryNames()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string[] GetObsoleteMnemonics()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IField[] GetOverrides()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool IsBidAskOnlyFiltered
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsTalrotroVWAP
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Neither accessor checks anything; the getter returns whatever value was last set, or
        /// false if nothing was.
        /// </summary>
        public bool IsBulkData
        {
            get { return isBulkData; }
            set { isBulkData = value; }
        }
        
        public bool IsConditionCode
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsCustomVWAP
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsGreek
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsHeader
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsHistorical
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsIntraday
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsMarketDefinedVWAP
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsMarketDepth
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Throws whatever market is passed, so a FakeField never reports a market as valid or
        /// invalid.
        /// </summary>
        public bool IsMarketValid(FieldMarketApplicabilityMask market)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool IsObsolete
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsRealTime
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool IsStatic
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public FieldMarketApplicabilityMask MarketApplicability
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Returns the constructor argument exactly as given, without trimming it or changing its
        /// case.
        /// </summary>
        public string Mnemonic
        {
            get { return mnemonic; }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Throws, so sorting a collection that holds these fails.
        /// </summary>
        public int CompareTo(object obj)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
