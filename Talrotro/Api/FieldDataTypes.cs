namespace Talrotro.Api
{
    /// <summary>
    /// The data types of the field table's data type column (Field.DataType). ReplyError reads 2
    /// and 3 as real and price; bulk data is 8.
    /// </summary>
    internal static class FieldDataType
    {
        public const int Char = 1;
        public const int Real = 2;
        public const int Int = 4;
        public const int Date = 5;
        public const int Time = 6;
        public const int Datetime = 7;
        public const int CharValue = 9;
        public const int Sequence = 10;
    }

    /// <summary>
    /// The data types by which a static reply's text is parsed: dates and numbers.
    /// </summary>
    internal static class FieldTypes
    {
        public const int Number = FieldDataType.Real;
        public const int Date = FieldDataType.Date;
    }
}

namespace Talrotro.Api.Tags.DataTypes
{
    internal static class Defines
    {
        /// <summary>
        /// Reference ids of fields the API itself fills in replies.
        /// </summary>
        internal enum FIELDS
        {
            /// <summary>The dates of a history reply's points.</summary>
            FID_HISTDATE = 0x1010
        }
    }
}
