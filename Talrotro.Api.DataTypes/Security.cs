/*
 * Parses and holds a security identifier made of a ticker, a market sector and a qualifier, with
 * optional override text after a '?'. The string constructor splits off the overrides, then
 * InitializeSecurity splits the rest on spaces, picks out a trailing sector and/or qualifier name
 * and joins the remaining words into the ticker; the three-part constructor sets these values
 * directly. Both paths end in UpdateSecurityName, which builds the upper-case full name and the
 * resolved name that includes the overrides. Equality, hashing and ordering use the resolved name.
 * Validate runs the same parse without building anything, and SecurityTypeConverter maps the type
 * to and from strings and instance descriptors.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.DataTypes
{
	#region SecurityTypeConverter Class definition
	/// <summary>
	/// Converter for Security objects
	/// </summary>
	internal sealed class SecurityTypeConverter : TypeConverter
	{
		/// <summary>
		/// Declaring InstanceDescriptor support lets code serialization rebuild a Security as a
		/// constructor call.
		/// </summary>
		public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
		{
			if ( destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) )
			{
				return true;
			}

			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if ( value is Security )
			{
				if ( destinationType == typeof(string) )
				{
					// The string form is FullName, which leaves out any override text.
					return ( (Security) value ).FullName;
				}
				
				if ( destinationType == typeof(InstanceDescriptor) )
				{
					// Uses the ticker/sector/qualifier constructor, so the rebuilt instance
					// carries no overrides.
					ConstructorInfo ctor = typeof(Security).GetConstructor( new Type[] { typeof(string), typeof(MARKETSECTOR), typeof(QUALIFIER) } );
					Security sec = (Security) value;
					return new InstanceDescriptor( ctor, new object[] { sec.Ticker, sec.MarketSector, sec.Qualifier } );
				}
			}

			return base.ConvertTo (context, culture, value, destinationType);
		}

		public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
		{
			if ( sourceType == typeof(string) )
			{
				return true;
			}

			return base.CanConvertFrom (context, sourceType);
		}

		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if ( value is string )
			{
				// Goes through the string constructor, so a malformed name throws
				// ArgumentException from InitializeSecurity.
				return new Security( value as string );
			}

			return base.ConvertFrom (context, culture, value);
		}
	}

    #endregion
    #region Security Class definition
    /// <summary>
    /// Security object.
	/// </summary>
	[TypeConverter( typeof(Talrotro.Api.DataTypes.SecurityTypeConverter) )]
	[DesignTimeVisible(false)]
	[DefaultProperty("Ticker")]
	public sealed class Security: IComparable
	{
		#region Private fields and methods
		/// <summary>
		/// The single zero byte that SerializeNormalizedSecurityName writes after the name. Both
		/// constructors create it.
		/// </summary>
		private byte[] _nullByte = null;
		private string _securityFullName = "";
		private string _securityName = "";
		private string _ticker = "";
		/// <summary>
		/// Text after the first '?' in the name given to the string constructor. It is appended,
		/// upper-cased, to the resolved full name.
		/// </summary>
		private string _overrides ="";	// all overrides are stored here
		private string _resolvedSecurityFullName ="";
		private readonly bool _hasOverrides;
		private MARKETSECTOR _marketSector = MARKETSECTOR.Equity;
		/// <summary>
		/// The sector as displayed, with M_Mkt spelled M-Mkt. InternalSetMarketSectorString
		/// rebuilds it whenever the sector changes, and the name, display and serialization code
		/// read it.
		/// </summary>
		private StringBuilder _marketSectorStrBuilder;
		private QUALIFIER _qualifier = QUALIFIER.TICKERX;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a security from a string, for example:
		/// GLCO132502 Corp BGN
		/// GLCO Corp BGN
		/// </summary>
		public Security (string securityName)
		{
			//added restrictions for securities with '?'
			char []cha ={'?'};
			// Split always returns at least one element, so parts[0] is the name without
			// overrides. With several '?', only the text between the first and second one is kept
			// in parts[1].
			string []parts = securityName.Split(cha);
			if(parts.Length != 0)
			{
				securityName = parts[0];
			}
			if(parts.Length>1)
			{
				_overrides = parts[1];
				// A name such as 'ABC Equity TICKERX?' gives empty override text, so HasOverrides
				// stays false.
				if (_overrides != "")
					_hasOverrides = true;
				
			}
			else
			{
				_hasOverrides = false;
			}

			//end restrictions for securities with '?'
			InitializeSecurity (securityName);	
		}
		
		public bool HasOverrides {
			get {return _hasOverrides;}
		}

		/// <summary>
		/// Checks if the passed in string is a valid security.
		/// A valid security consists of the ticker, followed by a marketsector
		/// and then a qualifier
		/// </summary>
		public static bool Validate(string securityName)
		{
			// Mirrors the parse in InitializeSecurity but returns false wherever that method would
			// throw. It also rejects a first word that starts with #N/A.
			MARKETSECTOR marketSector = MARKETSECTOR.Equity;
			QUALIFIER qualifier = QUALIFIER.TICKERX;
			securityName = securityName.Trim();
			
			string [] strList = securityName.Split(' ');
			
			// At least two space-separated words are needed, counted before empty tokens are
			// removed.
			if(strList.Length < 2)
			{
				return false;
			}
			if(strList[0].StartsWith("#N/A"))
			{
				return false;
			}
			string valid = "";
			
			bool foundMktSector = false;
			bool foundQualifier = false;
			
			string [] enumStringArray = Enum.GetNames(typeof(QUALIFIER));
			for(int i = 0; i < enumStringArray.Length; ++ i)
			{
				enumStringArray[i] = enumStringArray[i].ToUpper(CultureInfo.InvariantCulture).Trim();
			}

			string [] mktStringArray = Enum.GetNames(typeof(MARKETSECTOR));
			// Sector names are matched in upper case, with M_Mkt written M-Mkt as it appears in
			// security strings. A matched M-MKT is mapped back to M_MKT before Enum.Parse.
			for(int i = 0; i < mktStringArray.Length; ++ i)
			{
				if(mktStringArray[i] =="M_Mkt")
				mktStringArray[i] ="M-Mkt";
				mktStringArray[i] = mktStringArray[i].ToUpper(CultureInfo.InvariantCulture).Trim();
			}

			// Counts the empty tokens left by repeated spaces and removes that many, so 'ABC
			// Equity' parses like 'ABC Equity'.
			int pos =0;
			ArrayList arrayList = new ArrayList(strList);
			foreach(string te in arrayList) 
			{
				string ts = te.Trim();
				if(ts =="")
				{
					pos++;
				}
			}
			for(int i=0;i<pos;i++)
			{
				arrayList.Remove("");
			}
			strList = (string [])arrayList.ToArray(typeof(string));
			
			// Words are classified as in InitializeSecurity: a sector name counts as the sector
			// only when it is last, or second-to-last before a qualifier name; a qualifier name
			// counts only when it is last; every other word goes into the ticker.
			for(int i = 0;i < strList.Length;++ i)
			{
				string sec = strList[i].ToUpper(CultureInfo.InvariantCulture).Trim();
				
				if(Array.IndexOf(mktStringArray,sec) != -1)
				{
					if(i  == strList.Length -1)
					{	
						if(sec =="M-MKT")
							sec ="M_MKT";
						object o = Enum.Parse(typeof(MARKETSECTOR),sec,true );
						marketSector = (MARKETSECTOR) o;
						foundMktSector = true;
						continue;
					}
					else
					{
						// A sector word that is neither last nor followed by a trailing qualifier
						// is kept as part of the ticker.
						if (		(Array.IndexOf(enumStringArray,strList[strList.Length-1].ToUpper(CultureInfo.InvariantCulture).Trim())== -1)||
									(i!=strList.Length - 2)		)
						{
							//process it as a valid ticker
							//for cases like Eh1 index
						}
						else {
						
							if(sec == "M-MKT")
								sec = "M_MKT";
							object o = Enum.Parse(typeof(MARKETSECTOR),sec,true );
							marketSector = (MARKETSECTOR) o;
							foundMktSector = true;
							continue;

						}
					}
				}

				if(Array.IndexOf(enumStringArray,sec) != -1)
				{
					if(i  == strList.Length -1)
					{	
						object o = Enum.Parse(typeof(QUALIFIER),sec,true );
						qualifier = (QUALIFIER) o;
						foundQualifier = true;
						continue;
					}
				}
				valid += strList[i];
				valid += " " ;
			}
		
			// Rejects names made only of sector and qualifier words.
			if(valid == string.Empty)
			{
				return false;
			}
		
			// At least one of sector or qualifier must be present. The other keeps its default,
			// Equity or TICKERX.
			if(!foundMktSector && !foundQualifier)
			{
				return false;
			}

			string mktStr;
			if(marketSector == MARKETSECTOR.M_Mkt)
			{
				mktStr ="M-Mkt";
			}
			else
			{
				mktStr = marketSector.ToString();
			}

			// The same 65-character bound that UpdateSecurityName enforces. At this point valid
			// still ends with a space, which counts toward the total.
			if((valid.Length + mktStr.Length + 1) > 65 )
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Sets Name to the untrimmed input, then parses it. Sector and qualifier change only when
		/// they are found; otherwise they keep their current values, which are Equity and TICKERX
		/// on a new instance. Throws ArgumentException, with Name as the parameter name, when there
		/// are fewer than two words, no ticker words, or neither a sector nor a qualifier.
		/// </summary>
		public void InitializeSecurity(string securityName)
		{
			_securityName = securityName;
			securityName = securityName.Trim();
			
			_nullByte = new byte[1]; // so its zero.
			
			string [] strList = securityName.Split(' ');

			if(strList.Length < 2 )
			{
				throw new System.ArgumentException("Invalid security name", _securityName);
			}

			string valid = "";

			bool foundMktSector = false;;
			bool foundQualifier = false;

			string [] enumStringArray = Enum.GetNames(typeof(QUALIFIER));
			for(int i = 0; i < enumStringArray.Length; ++ i)
			{
				enumStringArray[i] = enumStringArray[i].ToUpper(CultureInfo.InvariantCulture).Trim();
			}

			string [] mktStringArray = Enum.GetNames(typeof(MARKETSECTOR));
			for(int i = 0; i < mktStringArray.Length; ++ i)
			{
				if(mktStringArray[i] =="M_Mkt")
					mktStringArray[i] ="M-Mkt";
				mktStringArray[i] = mktStringArray[i].ToUpper(CultureInfo.InvariantCulture).Trim();
			}
			// Builds the sector string from the current sector before parsing, so it exists even
			// when no sector word is found.
			InternalSetMarketSectorString();
			int pos =0;
			ArrayList arrayList = new ArrayList(strList);
			foreach(string te in arrayList) 
			{
				string ts = te.Trim();
				if(ts =="")
				{
					pos++;
				}
			}
			for(int i=0;i<pos;i++)
			{
				arrayList.Remove("");
			}
			strList = (string [])arrayList.ToArray(typeof(string));

			// For example, in 'abc equity tickerx', EQUITY is second-to-last and the last word is
			// a qualifier, so it sets the sector to Equity. TICKERX then sets the qualifier, and
			// the ticker becomes ABC. In 'abc m-mkt', the last word M-MKT sets M_Mkt and the
			// qualifier stays TICKERX.
			for(int i = 0;i < strList.Length;++ i)
			{
				string sec = strList[i].ToUpper(CultureInfo.InvariantCulture).Trim();

				if(Array.IndexOf(mktStringArray,sec) != -1)
				{
					if(i  == strList.Length -1)
					{
						
						if(sec =="M-MKT")
							sec ="M_MKT";
						object o = Enum.Parse(typeof(MARKETSECTOR),sec,true );
						_marketSector = (MARKETSECTOR) o;
						// The sector string must be refreshed here because UpdateSecurityName
						// reads the builder, not the enum.
						InternalSetMarketSectorString();
						foundMktSector = true;
						continue;
					}
					else
					{
						if (		(Array.IndexOf(enumStringArray,strList[strList.Length-1].ToUpper(CultureInfo.InvariantCulture).Trim())== -1)||
														(i!=strList.Length - 2)		)
						{
							//process it as a valid ticker
							//for cases like Eh1 index
						}
						else {
						
							if(sec == "M-MKT")
								sec = "M_MKT";
							object o = Enum.Parse(typeof(MARKETSECTOR),sec,true );
							_marketSector = (MARKETSECTOR) o;
							InternalSetMarketSectorString();
							foundMktSector = true;
							continue;

						}
					}
				}

				if(Array.IndexOf(enumStringArray,sec) != -1)
				{
					if(i  == strList.Length -1)
					{
						object o = Enum.Parse(typeof(QUALIFIER),sec,true );
						_qualifier = (QUALIFIER) o;
						foundQualifier = true;
						continue;
					}
				}
				// Ticker words are kept in order with a space after each one; the trailing space
				// is trimmed below.
				valid += strList[i];
				valid += " " ;
			}
		
			if(valid == string.Empty)
			{
				throw new System.ArgumentException("Invalid security name", _securityName);
			}
		
			if(!foundMktSector && !foundQualifier)
			{
				throw new System.ArgumentException("Invalid security name", _securityName);
			}
			
			_ticker = valid.Trim().ToUpper(CultureInfo.InvariantCulture);
			UpdateSecurityName();
		}
		#endregion

		#region Overrides
		public override int GetHashCode()
		{
			// Hashes the resolved name that Equals compares, so equal securities hash alike.
			return _resolvedSecurityFullName.GetHashCode();
		}
		
		public override bool Equals (object obj)
		{
			Security security = obj as Security;

			if(security == null)
			{
				return false;
			}
			// The length test is a quick exit before the ordinal comparison. Both names are
			// upper-cased when built, so case never differs between them.
			if(_resolvedSecurityFullName.Length != security._resolvedSecurityFullName.Length)
			{
				return false;
			}
			return _resolvedSecurityFullName.Equals(security._resolvedSecurityFullName);
		}
		/// <summary>
		/// Returns true if the two objects are equal
		/// </summary>
		public bool Equals (Security security)
		{
			if(security == null)
			{
				return false;
			}
			if(_resolvedSecurityFullName.Length != security._resolvedSecurityFullName.Length)
			{
				return false;
			}
			return _resolvedSecurityFullName.Equals(security._resolvedSecurityFullName);
		}
		/// <summary>
		/// Returns true if the two objects are equal
		/// </summary>

		public static bool operator == (Security a1, Security a2)
		{
			// Object.Equals handles null operands, then calls Equals(object), which compares the
			// resolved names.
			return Object.Equals(a1,a2);	
		}
		
		public static bool operator != (Security a1, Security a2)
		{
			return !(a1 == a2);	
		}
		
		public int CompareTo(object obj)
		{
			if(obj is Security)
			{
				Security security = (Security)obj;
				// Orders case-insensitively by resolved name, so override text affects the order.
				// A string is compared directly with that name.
				return string.Compare(_resolvedSecurityFullName, security._resolvedSecurityFullName, true);
			}
			else if(obj is string)
			{
				return string.Compare(_resolvedSecurityFullName, obj.ToString(), true);
			}
			else
			{
				throw new ArgumentException("Attempting to sort object that is not a Security or string");
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Builds a security without parsing: the ticker is trimmed and upper-cased, there are no
		/// overrides, and Name falls back to the ticker in UpdateSecurityName. Throws
		/// ArgumentException if the ticker plus the sector exceeds 65 characters.
		/// </summary>
		public Security (string ticker, MARKETSECTOR marketSector, QUALIFIER qualifier)
		{
			_ticker = ticker.Trim().ToUpper(CultureInfo.InvariantCulture);
			_marketSector = marketSector;
			InternalSetMarketSectorString();
			_qualifier = qualifier;	

			_nullByte = new byte[1]; // so its zero.
			UpdateSecurityName();
		}


		#endregion

		#region Properties

		[RefreshProperties(RefreshProperties.All)]
		public string Ticker {
			get{ return _ticker;}
		}

		public string FullName {
			get{ return _securityFullName;}
		}
		
		/// <summary>
		/// Returns the security full name with the overrides
		/// </summary>
		public string ResolvedSecurityFullName {
			get{ return _resolvedSecurityFullName;}
		}
		/// <summary>
		/// Returns the name the security was created from.  Needed for backward compatability.
		/// </summary>
		public string Name {
			get{ return _securityName;}
		}

		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(MARKETSECTOR.Equity)]
		public MARKETSECTOR MarketSector {
			get{ return _marketSector;}
		}        
		
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(QUALIFIER.TICKERX)]
		public QUALIFIER Qualifier {
			get{ return _qualifier;}
		}
		
		#endregion

		#region ToString
		/// <summary>
		/// ToString
		/// </summary>
		public override string ToString ()
		{
			return FullName;
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Serialize security
		/// </summary>
		public int SerializeNormalizedSecurityName(Stream stream)
		{
			// Writes 'TICKER Sector' in ASCII, with the sector in its display case (for example
			// ABC M-Mkt), cut to 31 bytes and followed by one zero byte. The qualifier is written
			// separately by SerializeQualifier.
			byte [] bytes = System.Text.Encoding.ASCII.GetBytes( Ticker + " " + GetMarketSectorString());
			stream.Write(bytes,0,bytes.Length > 31 ? 31 : bytes.Length);
			
			// terminate with zero
			stream.Write(_nullByte,0,_nullByte.Length);

			return bytes.Length + 1;
		}
		
		/// <summary>
		/// Serialize qualifier
		/// </summary>
		[CLSCompliant(false)]
		public void SerializeQualifier( NetworkOrderWriter writer)
		{
			// Sends the qualifier's underlying enum integer.
			writer.Write( (int)Qualifier );
			writer.Flush();
		}
		#endregion

		#region Methods
		public string GetMarketSectorString()
		{
			return (_marketSectorStrBuilder.ToString());
		}

		private void InternalSetMarketSectorString()
		{
			// M_Mkt is spelled M-Mkt, matching the form accepted in security strings.
			_marketSectorStrBuilder = new StringBuilder((MarketSector==MARKETSECTOR.M_Mkt)?"M-Mkt":MarketSector.ToString());
		}

		private void UpdateSecurityName()
		{
			// For example, ticker ABC, sector Equity, qualifier TICKERX and overrides 'x=1' give
			// the full name 'ABC EQUITY TICKERX' and the resolved name 'ABC EQUITY TICKERXX=1'; no
			// separator is added.
			_securityFullName = String.Format("{0} {1} {2}", Ticker, _marketSectorStrBuilder, Qualifier).Trim().ToUpper(CultureInfo.InvariantCulture);
			_resolvedSecurityFullName = _securityFullName + _overrides.Trim().ToUpper(CultureInfo.InvariantCulture);
			// The bound covers the ticker, one space and the sector, but not the qualifier or the
			// overrides.
			if((Ticker.Length + _marketSectorStrBuilder.Length + 1) > 65 )
			{
				throw new System.ArgumentException("Invalid security specified");
			}
			//setting for backward compatibility.
			if(_securityName.Length == 0)
				_securityName = Ticker;
		}
		

		public void SerializeToXml (XmlTextWriter writer)
        {
            writer.WriteStartElement("Security");
            // Writes FullName, so the overrides are not part of the XML.
            writer.WriteAttributeString("name", _securityFullName);
            writer.WriteEndElement();
        }
		#endregion // Methods

        /// <summary>
        /// Returns a shortname for display purposes. 
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Ticker == null) return null;

                // Shows the ticker and the sector without the qualifier, for example 'ABC Equity'.
                if (_marketSectorStrBuilder.Length != 0)
                {
                    return string.Format("{0} {1}", Ticker, _marketSectorStrBuilder);
                }
                else
                {
                    return Ticker;
                }
            }
        }
    }
	#endregion
}
