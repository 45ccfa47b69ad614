using System;

using Talrotro.Api.Metadata;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.DataTypes
{
    /// <summary>
    /// Implements a wrapper class for <code>IField</code>[FieldLibrary.dll].
    /// </summary>
    [Serializable]
    public sealed class Field : System.IComparable, IComparable<Field>
    {
        /// <summary>
        /// Market values visible to this class.  Supported values are as follows:
        /// </summary>
        public enum Market
        {
            /// <summary>Commodity</summary>
            Comdty = 0x0002,
            /// <summary>Equity</summary>
            Equity = 0x0004,
            /// <summary>Muni</summary>
            Muni = 0x0008,
            /// <summary>Preferred share</summary>
            Pfd = 0x0010,
            /// <summary>Client</summary>
            Client = 0x0020,
            /// <summary>Money Markets</summary>
            MMkt = 0x0040,
            /// <summary>Government</summary>
            Govt = 0x0080,
            /// <summary>Corporate</summary>
            Corp = 0x0100,
            /// <summary>Index</summary>
            Index = 0x200,
            /// <summary>Currency</summary>
            Curncy = 0x0400,
            /// <summary>Mortgage</summary>
            Mtge = 0x0800
        }

        /// <summary>
        /// Every member delegates to this wrapped field, which is set once in a constructor and
        /// never replaced.
        /// </summary>
        readonly IField _iField = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public Field( int reference, string mnemonic, string categoryName, bool isHistorical,
            bool isRealtime, bool isStatic, bool isIntraday, bool isHeader, bool isMarketDepth,
            bool isGreek, bool isConditionCode, bool isBidAskFiltered, bool isTalrotroVWAP,
            bool isMarketDefinedVWAP, bool isDeprecated, int dataType, int marketApplicability,
            string description, string extendedDescription )
        {
            _iField = new ArtificialField( reference, mnemonic, categoryName, isHistorical,
                isRealtime, isStatic, isIntraday, isHeader, isMarketDepth, isGreek,
                isConditionCode, isBidAskFiltered, isTalrotroVWAP, isMarketDefinedVWAP,
                isDeprecated, dataType, marketApplicability, description, extendedDescription );
        }

        ///<summary>
        ///Constructor bridged with "IField" (FieldLibrary).
        ///</summary>
        ///<param name="iField"></param>
        internal Field( IField iField )
        {
            _iField = iField;
        }

        ///<summary>
        ///This property indicates the market applicability of a market data field.
        ///</summary>
        ///<returns>An integer that indicates the value of enum FieldMarketApplicabilityMask.</returns>
        public int MarketApplicability
        {
            get { return (int)_iField.MarketApplicability; }
        }

        ///<summary>
        ///This property indicates the mnemonic of a market data field belonged to <code>Field</code>.
        ///</summary>
        ///<returns>The mnemonic of the Field in a string form.</returns>
        public string Mnemonic
        {
            get { return _iField.Mnemonic; }
        }

        ///<summary>
        ///This property indicates the API reference ID of the Field.
        ///</summary>
        ///<returns>The reference ID by an <i>integer</i>.</returns>
        public int FieldReference
        {
            get { return _iField.ApiReferenceId; }
        }

        ///<summary>
        ///This property indicates whether a Field is a header. That is, Field is always with a header when subscribed or requested.
        ///</summary>
        ///<returns><i>True</i> if the underlying Field is header.</returns>
        public bool IsHeader
        {
            get { return _iField.IsHeader; }
        }

        ///<summary>
        ///This property indicates if a Field has historical value. To retreive historical data of a Field, a request is issued.  
        ///With indication of <i>False</i> from this property, then an error shall immediately return once a request is issued.
        ///</summary>
        ///<returns><i>True</i> if the underlying Field has historical value data.</returns>
        public bool IsHistorical
        {
            get { return _iField.IsHistorical; }
        }

        ///<summary>
        ///This property indicates if a Field has realtime value. To retreive realtime data of a Field, a subscription is issued.  
        ///With indication of <i>False</i> from this property, then an error shall immediately return once a subscription is issued.
        ///</summary>
        ///<returns><i>True</i> if the underlying Field has realtime value data.</returns>
        public bool IsRealTime
        {
            get { return _iField.IsRealTime; }
        }

        ///<summary>
        ///This property indicates if a Field is static data. To retreive static data of a Field, either a subscription or a request is issued.  
        ///With indication of <i>False</i> from this property, then undefined behavior shall take place is a subscription or request is issued.
        ///</summary>
        ///<returns><i>True</i> if the underlying Field has static data.</returns>
        public bool IsStatic
        {
            get { return _iField.IsStatic; }
        }

        /// <summary>
        /// This property indicates whether a Field has intraday tick value. To retrieve intraday tick data of a Field, 
        /// an <u>intraday tick</u> service request issued. With indication of <i>False</i> from this property, 
        /// then an error shall immediately return once a subscription is issued.
        /// </summary>
        public bool IsIntraday
        {
            get { return _iField.IsIntraday; }
        }

        /// <summary>
        ///  This property indicates if a Field is bulk data.  To retreive bulk data of a Field, either subcription
        ///  or a request is issued.  With indication of <i>False</i> from this property, then undefined behavior will 
        ///  take place if subscription or request is issued.
        /// </summary>
        /// <returns><i>True</i> if the underlying Field is bulk data.</returns>
        public bool IsBulkData
        {
            get { return _iField.IsBulkData; }
        }

        /// <summary>
        /// Field has been marked as Obsolete (Deprecated)
        /// </summary>
        public bool IsDeprecated
        {
            get { return _iField.IsObsolete; }
        }

        /// <summary>
        /// This property indicates if a Field is Market Depth. 
        /// </summary>
        /// <returns>True if Field is Market Depth</returns>
        public bool IsMarketDepth
        {
            get { return _iField.IsMarketDepth; }
        }

        /// <summary>
        /// This property indicates if a Field is Greek specific ... Delta, Gamma, Theta, etc. 
        /// </summary>
        /// <returns>True if Field is Greek specific</returns>
        public bool IsGreek
        {
            get { return _iField.IsGreek; }
        }

        /// <summary>
        /// This property indicates if a Field is a Condition Code and will be returned in the intraday tick request.
        /// </summary>
        /// <returns>True if Field is Condition Code Specific</returns>
        public bool IsConditionCode
        {
            get { return _iField.IsConditionCode; }
        }

        /// <summary>
        /// This property indicates if a Field supports Bid/Ask filtering of intraday tick data.
        /// </summary>
        /// <returns>True when the field supports Bid/Ask filtering</returns>
        public bool IsBidAskOnlyFiltered
        {
            get { return _iField.IsBidAskOnlyFiltered; }
        }

        /// <summary>
        /// This property indicates if a Field uniquely identifies a custom VWAP.
        /// </summary>
        /// <returns>True if Field uniquely identifies a custom VWAP</returns>
        public bool IsCustomVWAP
        {
            get { return _iField.IsCustomVWAP; }
        }

        /// <summary>
        /// This property indicates if a Field uniquely identifies a Talrotro VWAP.
        /// </summary>
        /// <returns>True if Field uniquely identifies a Talrotro VWAP</returns>
        public bool IsTalrotroVWAP
        {
            get { return _iField.IsTalrotroVWAP; }
        }

        /// <summary>
        /// This property indicates if a Field uniquely identifies a Market Defined VWAP.
        /// </summary>
        /// <returns>True if Field uniquely identifies a Market Defined VWAP</returns>
        public bool IsMarketDefinedVWAP
        {
            get { return _iField.IsMarketDefinedVWAP; }
        }

        ///<summary>
        ///This property indicates all available obsolete mnemonics of a Field
        ///</summary>
        ///<returns>A collection of obsolete mnemonics of the Field in strings. Null if there is no obsolete mnemonic of this Field.</returns>
        public string[] ObsoleteMnemonics
        {
            get { return _iField.GetObsoleteMnemonics(); }
        }

        /// <summary>
        /// This property indicates the type of a supported category in <code>FieldType</code>.
        /// </summary>
        public int DataType
        {
            get { return _iField.DataType; }
        }

        /// <summary>
        /// Gets the override fields of this field, or <c>null</c> if there are none.
        /// A new array is built on every call; nothing is cached here.
        /// </summary>
        [System.ComponentModel.Browsable( false )]
        public Field[] OverrideFields
        {
            get
            {
                IField[] iFields = _iField.GetOverrides();
                // A null list of overrides passes through as null instead of an empty array, so
                // callers must check for null.
                if( null == iFields ) return null;

                Field[] overrides = new Field[ iFields.Length ];
                for( int index = 0 ; index < overrides.Length ; index++ )
                {
                    overrides[ index ] = new Field( iFields[ index ] );
                }

                return overrides;
            }
        }

        /// <summary>
        /// Description of this field
        /// </summary>
        public string Description
        {
            get { return _iField.Description; }
        }

        /// <summary>
        /// Category name to which this field belongs
        /// </summary>
        public string CategoryName
        {
            get { return _iField.CategoryName; }
        }

        /// <summary>
        /// Description for tooltips
        /// </summary>
        [System.ComponentModel.Browsable( false )]
        public string ExtendedDescription
        {
            get { return _iField.ExtendedDescription; }
        }

        /// <summary>
        /// Returns the string representation of the underlying field.
        /// </summary>
        public override string ToString()
        {
            return _iField.ToString();
        }

        /// <summary>
        /// Checks whether this field is valid for this market
        /// </summary>
        /// <param name="market">Specifies market</param>
        /// <returns>True or false, depending if market is supported</returns>
        public bool IsMarketValid( Market market )
        {
            // A market counts as valid when any of its bits overlaps the field mask; Market
            // members are single bits, so this tests one flag, e.g. Equity 0x0004 against a mask
            // of 0x0006 gives true.
            if( ( (int)market & (int)_iField.MarketApplicability ) > 0 ) return true;
            return false;
        }

        /// <summary>
        /// Serializes the field's reference id.
        /// </summary>
        /// <param name="writer">Network ordered writer.</param>
        [CLSCompliant( false )]
        public void SerializeFieldIdentifier( NetworkOrderWriter writer )
        {
            writer.Write( this.FieldReference );
            // Flush runs after each identifier, so the id is pushed out right away rather than
            // held in the writer's buffer.
            writer.Flush();
        }

        /// <summary>
        /// Serializes the Field's relevant information as XML.
        /// </summary>
        /// <param name="writer">Serialization provider.</param>
        public void SerializeToXml( System.Xml.XmlTextWriter writer )
        {
            writer.WriteStartElement( "Field" );
            // The id is written as uppercase hex padded to four digits, e.g. reference 26 gives
            // "0x001A"; larger values simply use more digits.
            writer.WriteAttributeString( "id", String.Format( "0x{0:X4}", this.FieldReference ) );
            writer.WriteAttributeString( "name", this.Mnemonic );
            writer.WriteEndElement();
        }

        /// <summary>
        /// Necessary for WinForm operation as well as Equals/Comparison policies set by family
        /// </summary>
        /// <returns>String hashcode (hopefully unique)</returns>
        public override int GetHashCode()
        {
            // The hash uses the mnemonic alone, matching Equals, so fields with the same mnemonic
            // but different reference ids are treated as equal.
            return Mnemonic.GetHashCode();
        }

        /// <summary>
        /// Equality by mnemonic (ordinal comparison)
        /// </summary>
        /// <param name="obj">Field object</param>
        /// <returns>True if the mnemonics match</returns>
        public override bool Equals( object obj )
        {
            Field right = obj as Field;
            // Comparison is ordinal and case-sensitive, so "px_last" and "PX_LAST" are different
            // fields.
            return ( right != null && string.Equals( Mnemonic, right.Mnemonic, StringComparison.Ordinal ) );
        }

        /// <summary>
        /// Calls Equals for this object, and checks for null
        /// </summary>
        /// <param name="a1">Field object</param>
        /// <param name="a2">Field object</param>
        /// <returns>True if fields are the same</returns>
        public static bool operator ==( Field a1, Field a2 )
        {
            return object.Equals( a1, a2 );
        }

        /// <summary>
        /// Calls Equals for this object, and checks for null
        /// </summary>
        /// <param name="a1">Field object</param>
        /// <param name="a2">Field object</param>
        /// <returns>True if fields are different</returns>
        public static bool operator !=( Field a1, Field a2 )
        {
            return !( a1 == a2 );
        }

        /// <summary>
        /// Comparison function for sorting algorithm
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>Object integer to describe relationship</returns>
        public int CompareTo( object obj )
        {
            Field compObj = obj as Field;
            if( compObj != null )
            {
                // Sorting uses string.CompareTo, which is culture-sensitive, while Equals is
                // ordinal, so ordering and equality can disagree for some mnemonics.
                return Mnemonic.CompareTo( compObj.Mnemonic );
            }
            else
            {
                throw new System.ArgumentException( "Attempting to sort object that is not a Field." );
            }
        }

        //----------- strongly typed methods

        ///<summary>
        ///Compare fields by mnemonic.
        ///</summary>
        ///<param name="other">Another Field with which this Field object to be compared.</param>
        ///<returns>
        ///1. Zero, if both mnemonics are equal. 
        ///2. Lesser than zero, if the underlying field has a smaller mnemonic. 
        ///3. Greater than zero, if the underlying field has a larger mnemonic or other is <code>null.</code></returns>
        public int CompareTo( Field other )
        {
            // The null check goes through the overloaded operator, which calls object.Equals and
            // so handles null without calling the Equals override.
            if( other == (Field)null )
                return 1;

            return this.Mnemonic.CompareTo( other.Mnemonic );
        }
    }
}
