/*
 * Holds one field's metadata as a flat, immutable record: the level-1 values ApiField keeps, plus
 * a single category and subcategory (each with id and name) and the description. Every field is
 * readonly and set once by the constructor, which copies its arguments as given without checks.
 */
using System;

namespace Talrotro.Api.Metadata
{

    [Serializable]
    internal sealed class ApiFieldMetadataNormalized
    {
        public readonly string Mnemonic;
        public readonly int ApiReferenceId;
        public readonly FieldMarketApplicabilityMask MarketApplicability;
        public readonly FieldFunctionalApplicablilityMask FunctionalApplicability;
        public readonly Int16 DataType;
        public readonly bool IsObsolete;
        /// <summary>
        /// Holds a single category id, where ApiField's level-2 data holds an array of them.
        /// </summary>
        public readonly Int16 CategoryId;
        public readonly string CategoryName;
        public readonly Int16 SubCategoryId;
        public readonly string SubCategoryName;
        public readonly string Description;

        public ApiFieldMetadataNormalized(string mnemonic, int apiReferenceId, FieldMarketApplicabilityMask marketApplicability,
                        FieldFunctionalApplicablilityMask functionalApplicability, Int16 dataType, bool isObsolete, Int16 categoryId,
                        string categoryName, Int16 subCategoryId, string subCategoryName, string description)
        {
            Mnemonic = mnemonic;
            ApiReferenceId = apiReferenceId;
            MarketApplicability = marketApplicability;
            FunctionalApplicability = functionalApplicability;
            DataType = dataType;
            IsObsolete = isObsolete;
            CategoryId = categoryId;
            CategoryName = categoryName;
            SubCategoryId = subCategoryId;
            SubCategoryName = subCategoryName;
            Description = description;
        }
    }
}
