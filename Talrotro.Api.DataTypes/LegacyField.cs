/*
 * Holds the read-only description of one field: its numeric reference, mnemonic, category,
 * descriptive text and flags for the kinds of data it covers. The constructor sets these, except
 * the override list, extended description and obsolete mnemonics, which internal setters and
 * AddObsoleteMnemonic fill in afterwards. Identity rests on the reference plus the mnemonic:
 * hashing, both Equals overloads and the == operator combine the two. CompareTo sorts by mnemonic
 * alone, ignoring case. The field writes itself out either as its bare reference through a
 * NetworkOrderWriter or as a small XML element, and returns its overrides and former mnemonics
 * through the IField methods.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using Talrotro.Api.Metadata;
using Talrotro.PriroRa.Util;
namespace Talrotro.Api.DataTypes
{
	#region LegacyField Class
	[Serializable]
	[DefaultProperty("Mnemonic"),]
	public sealed class LegacyField : IComparable, IField
	{
		
		#region Private Member fields
		
		/// <summary>
		/// Numeric identifier of the field, returned by both FieldReference and ApiReferenceId and
		/// written by both serializers.
		/// </summary>
		private int _reference		= 0;
		private int _dataType		= 0;
		
		private string _categoryName="";
		private string _mnemonic="";
		private string _description="";
		private string _extendedDescription="";
		
		private bool _isHeader		= false;
		private bool _isRealtime	= false;
		private bool _isHistorical	= false;
		private bool _isBulkData	= false;
		private bool _isStaticData	= false;
		private bool _isIntraday	= false;
		private bool _isMarketDepth			= false;
		private bool _isGreek				= false;
		private bool _isConditionCode		= false;
		private bool _isBidAskOnlyFiltered	= false;
		private bool _isTalrotroVWAP		= false;
		private bool _isMarketDefinedVWAP	= false;
		private bool _isDeprecated			= false;
		
		/// <summary>
		/// Raw bit set of the markets the field applies to. MarketApplicability narrows it to 16
		/// bits before casting it to the mask enum, and IsMarketValid tests it bitwise.
		/// </summary>
		private int _marketApplicability = 0;
		private FieldFunctionalApplicablilityMask _functionalApplicabilityMask = FieldFunctionalApplicablilityMask.None;

		/// <summary>
		/// Starts as an empty array, so OverrideFields and GetOverrides return an empty array
		/// rather than null until InternalOverrideFields replaces it.
		/// </summary>
		private LegacyField[] _overrides = new LegacyField[0];
		/// <summary>
		/// Keyed and valued by the old mnemonic, so adding the same mnemonic twice keeps a single
		/// entry. The typed Equals looks here to match a field by a former name.
		/// </summary>
		private ListDictionary _obsoleteMnemonics = new ListDictionary();
		/// <summary>
		/// Data type code that makes the constructor mark a field as bulk data.
		/// </summary>
		private readonly int _bulkDataType = 8;
		#endregion
		
		#region Constructor
		public LegacyField(int reference, 
			string mnemonic, 
			string categoryName, 
			bool isHistorical, 
			bool isRealtime, 
			bool isStatic, 
			bool isIntraday, 
			bool isHeader, 
			bool isMarketDepth, 
			bool isGreek, 
			bool isConditionCode, 
			bool isBidAskFiltered, 
			bool isTalrotroVWAP, 
			bool isMarketDefinedVWAP, 
			bool isDeprecated, 
			int dataType, 
			int marketApplicability, 
			string description,
			string extendedDescription,
            Talrotro.Api.Metadata.FieldFunctionalApplicablilityMask functionalApplicabilityMask)
		{
			_reference				= reference;
			_mnemonic				= mnemonic;
			_categoryName			= categoryName;
			_isRealtime				= isRealtime;
			_isHistorical			= isHistorical;
			_isStaticData			= isStatic;             
			_isIntraday				= isIntraday;
			_isHeader			    = isHeader;
			_isMarketDepth			= isMarketDepth;
			_isGreek				= isGreek;
			_isConditionCode		= isConditionCode;
			_isBidAskOnlyFiltered	= isBidAskFiltered;
			_isTalrotroVWAP		= isTalrotroVWAP;
			_isMarketDefinedVWAP	= isMarketDefinedVWAP;
			_isDeprecated			= isDeprecated;
			_dataType               = dataType;
			// Bulk data is decided only by the data type code, not by any flag passed in.
			_isBulkData				= (dataType == _bulkDataType) ? true : false;	
			_description			= description;
			_extendedDescription	= extendedDescription;
			_marketApplicability    = marketApplicability;
            _functionalApplicabilityMask = functionalApplicabilityMask;
			
			// A bulk-data field is always reported as static: a field with data type 8 gets
			// IsStatic true even when isStatic was passed as false.
			if( _isBulkData && !_isStaticData)
			{
				_isStaticData			= true;
			}
		}

		#endregion

		#region Public Properties
		public FieldMarketApplicabilityMask MarketApplicability
		{
			// The int is cut to a short before the cast, so any bits above the low 16 are dropped.
			get { return (FieldMarketApplicabilityMask)(short)_marketApplicability; }
		}
		public string Mnemonic {
			get {return _mnemonic;}		
		}
		public int ApiReferenceId {
			get {return FieldReference;}		
		}
		public int FieldReference {
			get {return _reference;}		
		}
		public bool IsHeader {
			get {return _isHeader;}		
		}
		public bool IsHistorical {
			get {return _isHistorical;}
		}
		public bool IsRealTime {
			get {return _isRealtime;}
		}
		public bool IsStatic {
			get {return _isStaticData;}		
		}
		public bool IsIntraday {
			get {return _isIntraday;}		
		} 
		public bool IsBulkData {
			get {return _isBulkData;}
		}
		public bool IsObsolete{
			get{  return IsDeprecated;
			}
		}

		public bool IsDeprecated {
			get {return _isDeprecated;}
		}
		public bool IsMarketDepth {
			get {return _isMarketDepth;}
		} 
		public bool IsGreek {
			get {return _isGreek;}
		}
		public bool IsConditionCode {
			get {return _isConditionCode;}
		}
		public bool IsBidAskOnlyFiltered {	
			get {return _isBidAskOnlyFiltered;}
		}
		public bool IsCustomVWAP {
			// True when either VWAP flag is set.
			get {return _isTalrotroVWAP | _isMarketDefinedVWAP;}
		}
		public bool IsTalrotroVWAP {
			get {return _isTalrotroVWAP;}
		}
		public bool IsMarketDefinedVWAP {
			get {return _isMarketDefinedVWAP;}
		}

		public string[] ObsoleteMnemonics
		{
			get
			{
				// Copies the dictionary values into a new string array on each call, so callers
				// can change the result without touching the field.
				ArrayList al =new ArrayList(_obsoleteMnemonics.Values);
				return (string[]) al.ToArray(typeof(string));
			}
		}
		public int DataType {
			get {return _dataType;}
		}
		[Browsable(false)]
		public LegacyField[] OverrideFields {
			get{ return _overrides;}
		}

		[Browsable(false)]
		internal LegacyField[] InternalOverrideFields {
			set{_overrides=value;}
		}		
		#endregion
	
		#region Descriptions
		public string Description{
			get{return _description;}
		}
		
		public string CategoryName{
			get{return _categoryName;}
		}
		[Browsable(false)]
		public string ExtendedDescription{
			get{return _extendedDescription;}
		}
		[Browsable(false)]
		internal string InternalExtendedDescription{
			set{_extendedDescription=value;}
		}
		#endregion

		#region ToString
		public override string ToString ()
		{
			return Mnemonic;
		}
		#endregion

		#region Internal use only methods
		/// <summary>
		/// This also makes Equals(LegacyField) treat a field whose current mnemonic is this value
		/// as equal, as long as the reference matches.
		/// </summary>
		internal void AddObsoleteMnemonic(string mnemonic)
		{
			_obsoleteMnemonics[mnemonic] = mnemonic;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns true if the field is valid for the specified <see cref="FieldMarketApplicabilityMask"/>.
		/// </summary>
		public bool IsMarketValid(FieldMarketApplicabilityMask market)
		{	
			// Any shared bit is enough. A field with applicability 0x3 is valid for a market mask
			// of 0x2, since 0x2 & 0x3 = 0x2 > 0, while a field with 0 is valid for no market.
			if((market& (FieldMarketApplicabilityMask)_marketApplicability) > 0)
			{	
				return true;
			}
			return false;
		}


		#region Serialization

		/// <summary>
		/// Serialize field id to message
		/// </summary>
		[System.CLSCompliant(false)]
		public void SerializeFieldIdentifier(NetworkOrderWriter writer)
		{
			// Only the reference number goes on the wire, and the flush pushes it out before the
			// method returns.
			writer.Write( FieldReference );
			writer.Flush();
		}

		public void SerializeToXml (XmlTextWriter writer)
		{
			writer.WriteStartElement("LegacyField");
			// The reference is written as at least four uppercase hex digits, so 255 becomes
			// 0x00FF.
			writer.WriteAttributeString("id", string.Format("0x{0:X4}", FieldReference));
			writer.WriteAttributeString("name", Mnemonic);
			writer.WriteEndElement();
		}

		#endregion
		#endregion

		#region Object overrides

		public override int GetHashCode()
		{
			// Uses the same two values that Equals compares, so equal fields hash alike.
			return _mnemonic.GetHashCode()^_reference.GetHashCode();
		}
		
		public override bool Equals (object obj)
		{
			LegacyField fieldObj = obj as LegacyField;

			if(fieldObj==null)
			{
				return false;
			}
			// The length test is a quick exit. After it the mnemonics are compared with
			// string.CompareTo, which is culture-sensitive and case-sensitive.
			if((_reference != fieldObj._reference) ||(_mnemonic.Length != fieldObj._mnemonic.Length))
			{
				return false;
			}
			return _mnemonic.CompareTo(fieldObj._mnemonic)==0;
		}
		#endregion
		
		#region Equal and NotEqual overrides
		public bool Equals (LegacyField field)
		{
			if(field == null)
			{
				return false;
			}
			// If the other field's mnemonic is one this field recorded as obsolete, only the
			// references need to match. For example, a field whose mnemonic changed from OLD to
			// NEW equals a field named OLD with the same reference. This looser rule applies only
			// in this overload and only in this direction.
			if(_obsoleteMnemonics[field.Mnemonic] !=null)
			{
				if(_reference != field._reference)
				{
					return false;
				}
				return true;
			}
			if((_reference != field._reference) ||(_mnemonic.Length != field._mnemonic.Length))
			{
				return false;
			}
			return _mnemonic.CompareTo(field._mnemonic)==0;
		}
		
		public static bool operator == (LegacyField a1, LegacyField a2)
		{
			// Object.Equals settles the cases where either operand is null, then calls the virtual
			// Equals(object). So == uses the strict reference-and-mnemonic test, not the
			// obsolete-mnemonic match.
			return Object.Equals(a1,a2);	
		}
		
		public static bool operator != (LegacyField a1, LegacyField a2)
		{
			return !(a1 == a2);	
		}		
		#endregion

		#region CompareTo
		public int CompareTo(object obj)
		{
			if(obj is LegacyField)
			{
				LegacyField field = (LegacyField)obj;
				// Orders by mnemonic alone, ignoring case; the reference plays no part.
				return string.Compare(_mnemonic, field._mnemonic, true);
			}
			else if(obj is string)
			{
				// A string is compared with the mnemonic in the same case-insensitive way. Any
				// other type throws ArgumentException.
				return string.Compare(_mnemonic, ((string)obj), true);
			}
			else
			{
				throw new ArgumentException("Attempting to sort object that is not a Security or string");
			}
		}
		#endregion
		#region Functional applicability
        public FieldFunctionalApplicablilityMask FunctionalApplicability
		{
			get{ return _functionalApplicabilityMask;}
		}

		#endregion
		#region IField methods
		public short[] GetCategoryIds()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public string[] GetCategoryNames()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public IField[] GetOverrides()
		{
			// Returns the stored override array itself, not a copy.
			return OverrideFields;
		}

		public string[] GetObsoleteMnemonics()
		{
			return ObsoleteMnemonics;
		}
		#endregion
	}

	#endregion
}
