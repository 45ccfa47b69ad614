/*
 * Records one field error as an immutable value. ErrorTime is stamped with local time when the
 * object is built, and the error text and field details are stored exactly as passed, with no
 * checks.
 */
using System;

namespace Talrotro.Api.Metadata
{
    [Serializable]   
    internal sealed class FieldExceptionItem
    {
        public readonly DateTime ErrorTime;
        public readonly String ErrorDescription;
        public readonly String Mnemonic;
        public readonly Int32 ApiReferenceId;
        public readonly String CategoryName;
        public readonly String FieldDescription;

        public FieldExceptionItem(String errorDes,
                                    String mnemonic,
                                    Int32 apiReferenceId,
                                        String categoryName,
                                        String fieldDescription)
        {
            ErrorTime = DateTime.Now;
            ErrorDescription = errorDes;
            Mnemonic = mnemonic;
            ApiReferenceId = apiReferenceId;
            CategoryName = categoryName;
            FieldDescription = fieldDescription;
        }
    }
}
