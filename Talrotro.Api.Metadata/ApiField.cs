/*
 * Represents one metadata field whose data is split into four tiers. Level-1 values arrive through
 * the constructor and back the mnemonic, id, type and flag members. Levels 2, 3 and 4 are fetched
 * from the owning ApiFieldFactory by mnemonic the first time a member that needs them is read, and
 * each is stored with Interlocked.CompareExchange so the first non-null value stored is kept.
 * Equality, hashing and ordering all go by mnemonic, and NormalizeMnemonic turns raw input into
 * the form used as that key.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Text;
using Talrotro.Api.Metadata;

namespace Talrotro.Api.Metadata
{
    #region Api Field Class

    /// <summary>
    /// Class which inherits from IField
    /// </summary>
    [Serializable,DebuggerDisplay("{Mnemonic}")]
    internal sealed class ApiField : IField, IComparable, IComparable<String>, IComparable<ApiField>
    {
        #region Public properties

        /// <summary>
        /// The level-1 members below read values fixed at construction and never call the factory,
        /// so they keep working after Dispose.
        /// </summary>
        public String Mnemonic
        {
            get { return _level1Data.Mnemonic; }
        }
        public Int32 ApiReferenceId
        {
            get { return _level1Data.ApiReferenceId; }
        }
        public FieldMarketApplicabilityMask MarketApplicability
        {
            get { return _level1Data.MarketApplicability; }
        }
        public FieldFunctionalApplicablilityMask FunctionalApplicability
        {
            get { return _level1Data.FunctionalApplicability; }
        }
        public Int32 DataType
        {
            get { return _level1Data.DataType; }
        }
        public bool IsObsolete
        {
            get { return _level1Data.IsObsolete; }
        }
        /// <summary>
        /// Only the first category id's name is reported. The result is null when level-2 data is
        /// missing or lists no ids, and then the factory is not asked for a name.
        /// </summary>
        public String CategoryName
        {
            get
            {
                TestAndLoadLevel2Data();
                if (null == _level2Data || null == _level2Data.CategoryIds || _level2Data.CategoryIds.Length == 0) return null;
                return _fieldFactory.GetCategoryName(_level2Data.CategoryIds[0]);
            }
        }
        /// <summary>
        /// Returns the cached array itself, not a copy, so a caller writing into it changes what
        /// later calls and GetCategoryNames see.
        /// </summary>
        public Int16[] GetCategoryIds()
        {
            TestAndLoadLevel2Data();
            return null == _level2Data ? null : _level2Data.CategoryIds;
        }
        /// <summary>
        /// Names come out in the same order as the ids, each looked up separately through the
        /// factory. No ids gives null rather than an empty array.
        /// </summary>
        public String[] GetCategoryNames()
        {
            TestAndLoadLevel2Data();
            if (null == _level2Data || null == _level2Data.CategoryIds || _level2Data.CategoryIds.Length == 0) return null;
            String[] results = new String[_level2Data.CategoryIds.Length];
            for (int i = 0; i < _level2Data.CategoryIds.Length; i++)
                results[i] = _fieldFactory.GetCategoryName(_level2Data.CategoryIds[i]);
            return results;
        }
        public String Description
        {
            get
            {
                TestAndLoadLevel2Data();
                return null == _level2Data ? null : _level2Data.Description;
            }
        }
        /// <summary>
        /// Triggers the level-3 load. A null level-3 result is not stored, so each read of this
        /// property or GetOverrides asks the factory again until data is found.
        /// </summary>
        public String ExtendedDescription
        {
            get
            {
                TestAndLoadLevel3Data();
                return null == _level3Data ? null : _level3Data.ExtendedDescription;
            }
        }
        /// <summary>
        /// Each override mnemonic is resolved through the factory's GetField, which returns a
        /// cached field or loads one, so an entry is null where the factory finds nothing for that
        /// mnemonic.
        /// </summary>
        public IField[] GetOverrides()
        {
            TestAndLoadLevel3Data();
            if (null == _level3Data || null == _level3Data.OverrideMnemonics || _level3Data.OverrideMnemonics.Length == 0) return null;
            IField[] results = new ApiField[_level3Data.OverrideMnemonics.Length];
            for (int i = 0; i < results.Length; i++)
                results[i] = _fieldFactory.GetField(_level3Data.OverrideMnemonics[i]);

            return results;
        }
        /// <summary>
        /// Level-4 data carries the list of obsolete mnemonics; as with level 3, a null load is
        /// retried on the next call.
        /// </summary>
        public String[] GetObsoleteMnemonics()
        {
            TestAndLoadLevel4Data();
            return null == _level4Data ? null : _level4Data.ObsoleteMnemonics;
        }
        /// <summary>
        /// Each flag property below tests one bit of the functional mask, so a field can report
        /// several of them at once.
        /// </summary>
        public bool IsHeader
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.Header) != 0; }
        }
        public bool IsHistorical
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.History) != 0; }
        }
        public bool IsRealTime
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.Realtime) != 0; }
        }
        /// <summary>
        /// The territory/currency check runs first, so that field reports false even when it is
        /// bulk data. Otherwise any bulk field reports true whatever its Static bit.
        /// </summary>
        public bool IsStatic
        {
            get
            {
                // Prior desktop API behavior is to have territory/currency as non-static. (bug 120768).
                if (ApiReferenceId == (int)Talrotro.Api.Metadata.ApiReferenceId.TerritoryCurrency) return false;

                bool bIsStatic = (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.Static) != 0;

                // Bug 125982 - If this is bulk field, it has to be static
                if (IsBulkData && !bIsStatic) bIsStatic = true;

                return bIsStatic;
            }
        }
        public bool IsIntraday
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.Intraday) != 0; }
        }
        public bool IsBulkData
        {
            get { return _level1Data.DataType == (int)Talrotro.Api.Metadata.DataType.BulkDataType; }
        }
        public bool IsMarketDepth
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.MarketDepth) != 0; }
        }
        public bool IsGreek
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.Greek) != 0; }
        }
        public bool IsConditionCode
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.ConditionCode) != 0; }
        }
        public bool IsBidAskOnlyFiltered
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.BidAskFiltered) != 0; }
        }
        /// <summary>
        /// True when either VWAP bit is set; the single | on bools evaluates both sides.
        /// </summary>
        public bool IsCustomVWAP
        {
            get { return IsTalrotroVWAP | IsMarketDefinedVWAP; }
        }
        public bool IsTalrotroVWAP
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.TalrotroVWAP) != 0; }
        }
        public bool IsMarketDefinedVWAP
        {
            get { return (_level1Data.FunctionalApplicability & FieldFunctionalApplicablilityMask.MarketDefinedVWAP) != 0; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// True when the given mask shares at least one bit with the field's markets. Passing two
        /// markets' bits succeeds if the field supports either one, and a zero mask yields false.
        /// </summary>
        public bool IsMarketValid(FieldMarketApplicabilityMask market)
        {
            return (market & _level1Data.MarketApplicability) != 0;
        }
        /// <summary>
        /// Compares mnemonics ordinally; other must not be null because its level-1 data is read
        /// directly.
        /// </summary>
        public int CompareTo(ApiField other)
        {
            return String.Compare(_level1Data.Mnemonic, other._level1Data.Mnemonic, StringComparison.Ordinal);
        }
        /// <summary>
        /// String.Compare without a StringComparison argument applies the current culture's rules.
        /// </summary>
        public int CompareTo(String other)
        {
            return String.Compare(_level1Data.Mnemonic, other);
        }
        /// <summary>
        /// Only a string or an ApiField is accepted; null or any other type raises
        /// ArgumentException naming the type. A string goes to the string overload, and anything
        /// else is cast to ApiField.
        /// </summary>
        public int CompareTo(object other)
        {
            if (null == other || (!(other is String) && !(other is ApiField)))
                throw new ArgumentException(String.Format("Invalid type {0} passed to ApiField.CompareTo. MUST be either ApiField or string.", null != other ? other.GetType().FullName : "null"));
            String otherMnemonic = other as String;
            return null != otherMnemonic ? CompareTo(otherMnemonic) : CompareTo((ApiField)other);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Hashes the mnemonic, matching Equals so that equal fields share a hash; the mnemonic
        /// must be non-null here.
        /// </summary>
        public override int GetHashCode()
        {
            return _level1Data.Mnemonic.GetHashCode();
        }
        /// <summary>
        /// Two instances are equal when they have exactly the same runtime type and ordinally equal
        /// mnemonics, even if they were loaded separately and hold different tier data.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (null == obj)
                return false;
            if (GetType() != obj.GetType())
                return false;
            ApiField other = (ApiField)obj;
            return String.Equals(_level1Data.Mnemonic, other._level1Data.Mnemonic, StringComparison.Ordinal);
        }
        public override String ToString()
        {
            return Mnemonic;
        }

        #endregion

        #region Operator overloads

        /// <summary>
        /// The casts to object keep the null checks from calling this operator again. Two nulls are
        /// equal, and a null against a field is not.
        /// </summary>
        public static bool operator ==(ApiField f1, ApiField f2)
        {
            if ((object) f1 == null) return (object) f2 == null;
            return f1.Equals(f2);
        }
        public static bool operator !=(ApiField f1, ApiField f2)
        {
            return !(f1 == f2);
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Null or empty input comes back unchanged. Any exception triggers a debug assertion and
        /// returns null.
        /// </summary>
        public static String NormalizeMnemonic(String szSource)
        {
            if (String.IsNullOrEmpty(szSource)) return szSource; // no empty strings...

            try
            {
                // Only the space character splits. Consecutive spaces produce empty tokens, which
                // the loop below skips.
                String[] tokens = szSource.Trim().ToUpper(CultureInfo.InvariantCulture).Split(' ');

                StringBuilder sb = new StringBuilder();
                foreach (var t in tokens)
                    if (t != String.Empty)
                    {
                        sb.Append(t);
                        sb.Append(' ');
                    }

                // Each kept token was followed by one space, so TrimEnd drops the last one and the
                // rest become underscores: "  px  last " gives "PX_LAST".
                return sb.ToString().TrimEnd().Replace(' ', '_');
            }
            catch (IndexOutOfRangeException)
            {
                Debug.Assert(false, "Invalid mnemonic passed [" + szSource + "]");
                return null;
            }
            catch (Exception e)
            {
                Debug.Assert(false, "Exception in ApiField.NormalizeMnemonic [" + szSource + "]: " + e);
                return null;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The level-1 data must not be null, since every level-1 member dereferences it. The
        /// factory is used for the lazy loads and for name and field lookups.
        /// </summary>
        internal ApiField(ApiFieldFactory fieldFactory, Level1DataElements level1Data)
        {
            _fieldFactory = fieldFactory;
            _level1Data = level1Data;
        }

        /// <summary>
        /// Gives the factory access to TimeLoaded, which its comparer uses to order cached fields
        /// most recent first when saving user preferences.
        /// </summary>
        internal Level1DataElements Level1Elements
        {
            get { return _level1Data; }
        }

        /// <summary>
        /// Must be called on every ApiField in the in-memory cache when the factory is disposed.
        /// Releases references in the Api Field Class
        /// </summary>
        internal void Dispose()
        {
            // Level-1 data stays, so the mnemonic, equality and flags still work afterwards.
            // Members that need a tier not yet loaded depend on the factory cleared here.
            _fieldFactory = null;
            _level2Data = null;
            _level3Data = null;
            _level4Data = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// No lock guards the null check, so concurrent callers may each fetch the data;
        /// CompareExchange stores only the first result and discards the later ones. Null results
        /// are skipped, so a missing tier is requested again on each call.
        /// </summary>
        private void TestAndLoadLevel4Data()
        {
            if (null == _level4Data)
            {
                Level4DataElements readLevel4Data = _fieldFactory.GetLevel4DataElements(_level1Data.Mnemonic);
                if (null != readLevel4Data)
                    Interlocked.CompareExchange(ref _level4Data, readLevel4Data, null);
            }
        }
        private void TestAndLoadLevel3Data()
        {
            if (null == _level3Data)
            {
                Level3DataElements readLevel3Data = _fieldFactory.GetLevel3DataElements(_level1Data.Mnemonic);
                if (null != readLevel3Data)
                    Interlocked.CompareExchange(ref _level3Data, readLevel3Data, null);
            }
        }
        /// <summary>
        /// Unlike levels 3 and 4, a null result is passed to CompareExchange as well, which leaves
        /// the field null. The accessors then return null.
        /// </summary>
        private void TestAndLoadLevel2Data()
        {
            if (null == _level2Data)
            {
                Level2DataElements readLevel2Data = _fieldFactory.GetLevel2DataElements(_level1Data.Mnemonic);
                Interlocked.CompareExchange(ref _level2Data, readLevel2Data, null);
            }
        }

        #endregion

        #region Member declarations

        /// <summary>
        /// Not serialized, so a deserialized instance has no factory. Its level-1 data and any
        /// tiers already loaded are serialized with it.
        /// </summary>
        [NonSerialized]
        private ApiFieldFactory _fieldFactory;
        /// <summary>
        /// Set once at construction; the three tiers below start null and are filled on demand by
        /// the TestAndLoad methods.
        /// </summary>
        private readonly Level1DataElements _level1Data;
        private Level2DataElements _level2Data;
        private Level3DataElements _level3Data;
        private Level4DataElements _level4Data;

        /// <summary>
        /// All values are readonly except TimeLoaded, which the constructor sets to local time and
        /// the factory resets each time it wraps the data in a new ApiField.
        /// </summary>
        [Serializable]
        internal sealed class Level1DataElements
        {
            public readonly String Mnemonic;
            public readonly Int32 ApiReferenceId;
            public readonly FieldMarketApplicabilityMask MarketApplicability;
            public readonly FieldFunctionalApplicablilityMask FunctionalApplicability;
            public readonly Int16 DataType;
            public readonly bool IsObsolete;
            public DateTime TimeLoaded;

            public Level1DataElements(String mnemonic,
                                      Int32 apiReferenceId,
                                    FieldMarketApplicabilityMask marketApplicability,
                                    FieldFunctionalApplicablilityMask functionalApplicability,
                                    Int16 dataType,
                                    bool isObsolete)
            {
                Mnemonic = mnemonic;
                ApiReferenceId = apiReferenceId;
                MarketApplicability = marketApplicability;
                FunctionalApplicability = functionalApplicability;
                DataType = dataType;
                IsObsolete = isObsolete;
                TimeLoaded = DateTime.Now;
            }

            private Level1DataElements(Level1DataElements rhs)
            {
                Mnemonic = rhs.Mnemonic;
                ApiReferenceId = rhs.ApiReferenceId;
                MarketApplicability = rhs.MarketApplicability;
                FunctionalApplicability = rhs.FunctionalApplicability;
                DataType = rhs.DataType;
                IsObsolete = rhs.IsObsolete;
                TimeLoaded = rhs.TimeLoaded;
            }
        }
        [Serializable]
        internal sealed class Level2DataElements
        {
            /// <summary>
            /// Order matters: the first id is the one CategoryName reports.
            /// </summary>
            public readonly Int16[] CategoryIds;
            public readonly String Description;

            public Level2DataElements(Int16[] categoryIds, String description)
            {
                CategoryIds = categoryIds;
                Description = description;
            }
        }
        [Serializable]
        internal sealed class Level3DataElements
        {
            public readonly String ExtendedDescription;
            /// <summary>
            /// Stored as mnemonics and resolved to fields only when GetOverrides is called.
            /// </summary>
            public readonly String[] OverrideMnemonics;

            public Level3DataElements(String extendedDescription, String[] overrideMnemonics)
            {
                ExtendedDescription = extendedDescription;
                OverrideMnemonics = overrideMnemonics;
            }
        }
        [Serializable]
        internal sealed class Level4DataElements
        {
            public readonly String[] ObsoleteMnemonics;

            public Level4DataElements(String[] obsoleteMnemonics)
            {
                ObsoleteMnemonics = obsoleteMnemonics;
            }
        }

        #endregion
    }

    #endregion

}
