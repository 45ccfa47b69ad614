using System;
using System.Diagnostics.CodeAnalysis;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Describes one field as held by the metadata cache. IComparable is the non-generic form, so
    /// CompareTo receives an object and each implementation must deal with arguments that are not
    /// fields. The array members are methods rather than properties, as the CA1024 suppressions
    /// record. A field may be obsolete and may list earlier mnemonics through GetObsoleteMnemonics.
    /// IFieldFactory's indexer notes say a deprecated mnemonic is upgraded on lookup, so Mnemonic
    /// here can differ from the string a caller passed in. MarketApplicability and
    /// FunctionalApplicability are mask types. IsMarketValid takes a mask value from the same set
    /// as MarketApplicability. IsHeader is a flag alongside the other Is properties, so one field
    /// may report several of them true.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    public interface IField : IComparable
    {
        /// <summary>
        /// Mnemonic.
        /// </summary>
        string Mnemonic { get; }

        /// <summary>
        /// Api ReferenceID.
        /// </summary>
        int ApiReferenceId { get; }

        /// <summary>
        /// Market applicability.
        /// </summary>
        FieldMarketApplicabilityMask MarketApplicability { get; }

        /// <summary>
        /// Functional applicability.
        /// </summary>
        FieldFunctionalApplicablilityMask FunctionalApplicability { get; }

        /// <summary>
        /// Data type.
        /// </summary>
        int DataType { get; }

        /// <summary>
        /// Gets a value indicating whether is obsolete.
        /// </summary>
        bool IsObsolete { get; }

        /// <summary>
        /// Category name.
        /// </summary>
        string CategoryName { get; }

        /// <summary>
        /// Array of category ids.
        /// </summary>
        /// <returns>Category ids.</returns>
        short[] GetCategoryIds();

        /// <summary>
        /// Array of category names.
        /// </summary>
        /// <returns>Category names.</returns>
        string[] GetCategoryNames();

        /// <summary>
        /// Description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Extended description.
        /// </summary>
        string ExtendedDescription { get; }

        /// <summary>
        /// Overrides if any.
        /// </summary>
        /// <returns>Overrides.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IField[] GetOverrides();

        /// <summary>
        /// Obsolete mnemonics is any.
        /// </summary>
        /// <returns>Array of obsolete mnemonics.</returns>
        [SuppressMessage("Microsoft.Design",
                         "CA1024:UsePropertiesWhereAppropriate")]
        string[] GetObsoleteMnemonics();

        /// <summary>
        /// Gets a value indicating whether header.
        /// </summary>
        bool IsHeader { get; }

        /// <summary>
        /// Gets a value indicating whether historical.
        /// </summary>
        bool IsHistorical { get; }

        /// <summary>
        /// Gets a value indicating whether real time.
        /// </summary>
        bool IsRealTime { get; }

        /// <summary>
        /// Gets a value indicating whether static.
        /// </summary>
        bool IsStatic { get; }

        /// <summary>
        /// Gets a value indicating whether intraday.
        /// </summary>
        bool IsIntraday { get; }

        /// <summary>
        /// Gets a value indicating whether bulk data.
        /// </summary>
        bool IsBulkData { get; }

        /// <summary>
        /// Gets a value indicating whether market depth.
        /// </summary>
        bool IsMarketDepth { get; }

        /// <summary>
        /// Gets a value indicating whether greek.
        /// </summary>
        bool IsGreek { get; }

        /// <summary>
        /// Gets a value indicating whether condition code.
        /// </summary>
        bool IsConditionCode { get; }

        /// <summary>
        /// Gets a value indicating whether bid ask only filtered.
        /// </summary>
        bool IsBidAskOnlyFiltered { get; }

        /// <summary>
        /// Gets a value indicating whether custom vwap.
        /// </summary>
        bool IsCustomVWAP { get; }

        /// <summary>
        /// Gets a value indicating whether talrotro vwap.
        /// </summary>
        bool IsTalrotroVWAP { get; }

        /// <summary>
        /// Gets a value indicating whether market defined vwap.
        /// </summary>
        bool IsMarketDefinedVWAP { get; }

        /// <summary>
        /// Market valid.
        /// </summary>
        /// <param name="market">Market.</param>
        /// <returns>True if market valid.</returns>
        bool IsMarketValid(FieldMarketApplicabilityMask market);
    }
}
