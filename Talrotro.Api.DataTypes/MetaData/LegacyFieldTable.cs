using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;

using Talrotro.PriroRa.Util;
using Talrotro.Api.Metadata;

// disable obsolete warning
#pragma warning disable 618

namespace Talrotro.Api.DataTypes.MetaData
{
#pragma warning disable 618

	/// <summary>   Legacy field table. </summary>
    /// <seealso cref="T:Talrotro.Api.DataTypes.MetaData.LegacyFieldTable"/>
	public class LegacyFieldTable : IFieldFactory
	{
		/// <summary>
		/// This is the initial capacity used for each full load.
		/// </summary>
		private const int _initialTableSize = 16000;
		private Hashtable _fieldById;
		private Hashtable _fieldByMnemonic;
		private Encoding _tableEncoding;
		private bool _supportBidAskFiltering;
		#region Variable Declaration

		/// <summary>
		/// Each mask is a single bit of the exclusion column. Static is 4 and history is 8.
		/// </summary>
		private readonly int _HeaderMask					=  1;
		private readonly int _RealtimeMask					=  2;
		private readonly int _HistoryMask					=  8;
		private readonly int _StaticMask					=  4;
		private readonly int _IntradayMask					= 16;
		private readonly int _MarketDepthMask				= 64;
		private readonly int _GreekMask						= 128;
		private readonly int _ConditionCodeMask				= 256;
		private readonly int _BidAskFilteredMask			= 512;
		private readonly int _TalrotroVWAPMask				= 1024;
		private readonly int _MarketDefinedVWAPMask			= 2048;
		#endregion Variable Declaration


        /// <summary>   Uses the platform specific directories to initialize itself. </summary>
        public LegacyFieldTable()
		{
			// Only empty tables are created here. Nothing is read until LoadAll is called.
			this.Init(_initialTableSize);
		}

        /// <summary>   Indexer to get items within this collection using field id as index. </summary>
        /// <param name="fieldIdentifier">  The lookup key of bbfield ID. </param>
        /// <returns>   Returns basic property and descriptor for a given field id. </returns>
        public virtual IField this[int fieldIdentifier]
		{
			get
			{
				return GetActiveField( fieldIdentifier );
			}
		}

        /// <summary>   Gets the active field. </summary>
        /// <exception cref="ArgumentException">    Thrown when one or more arguments have unsupported or
        ///                                         illegal values. </exception>
        /// <param name="fieldIdentifier">  Identifier for the field. </param>
        /// <returns>   The active field. </returns>
        public virtual IField GetActiveField( int fieldIdentifier )
		{
			// An unknown id throws, unlike GetField(string), which returns null.
			if( !_fieldById.Contains( fieldIdentifier ) )
			{
				throw new ArgumentException( "LegacyField identifier (" + fieldIdentifier.ToString() + ") not found", "fieldIdentifier" );
			}

			return (LegacyField) _fieldById[ fieldIdentifier ];
		}

        /// <summary>   Gets a field. </summary>
        /// <param name="fieldIdentifier">  Identifier for the field. </param>
        /// <returns>   The field. </returns>
        public virtual IField GetField( string fieldIdentifier )
		{
			// Null or empty input returns null instead of throwing.
			if( fieldIdentifier == null || fieldIdentifier.Length == 0 )
			{
				return null;
			}

			LegacyField field = null;
			// Keys are stored normalized, so "last price" and "LAST_PRICE" find the same entry.
			String key = NormalizedMnemonic( fieldIdentifier );
			if( _fieldByMnemonic.Contains( key ) )
			{
				field = (LegacyField) _fieldByMnemonic[ key ];
			}

			return field;
		}

        /// <summary>   Indexer to get items within this collection using field mnemonic or id as string identifier. </summary>
        /// <exception cref="ArgumentException">    Thrown when one or more arguments have unsupported or
        ///                                         illegal values. </exception>
        /// <param name="fieldIdentifier">  Field mnemonic or identifier string. </param>
        /// <returns>   Returns value. </returns>
        public virtual IField this[string fieldIdentifier]
		{
			get
			{
				if( fieldIdentifier == null || fieldIdentifier.Length == 0 )
				{
					// Null and empty are rejected here. Concatenating a null shows it as empty
					// text in the message.
					throw new ArgumentException( "LegacyField Identifier(" + fieldIdentifier + ") not found", "fieldIdentifier" );
				}

				LegacyField field = null;
				String key = NormalizedMnemonic( fieldIdentifier );
				if( _fieldByMnemonic.Contains( key ) )
				{
					field = (LegacyField) _fieldByMnemonic[ key ];
				}

				// A missing mnemonic throws, unlike GetField, which returns null.
				if( field == null )
				{
					throw new ArgumentException( "LegacyField Identifier(" + fieldIdentifier.ToString() + ") not found", "fieldIdentifier" );
				}

				return field;
			}
		}

        /// <summary>   Indexer to get items within this collection using field id/mnemonic key. </summary>
        /// <exception cref="ArgumentException">    Thrown when one or more arguments have unsupported or
        ///                                         illegal values. </exception>
        /// <param name="oLegacyField"> Field id or mnemonic. </param>
        /// <returns>   Returns value. </returns>
        public virtual IField this[object oLegacyField]
		{
			get
			{
				// A field instance is returned as is, even one from another table.
				if( oLegacyField is LegacyField )
				{
					return (LegacyField)oLegacyField;
				}
				else if( oLegacyField is string )
				{
					return this[(string)oLegacyField];
				}
				else if( oLegacyField is int )
				{
					return this[(int)oLegacyField];
				}
				else if( oLegacyField is System.Int16 )
				{
					// Int16 is widened and looked up by id.
					return this[Convert.ToInt32(oLegacyField)];
				}
				else
				{
					// A null argument matches none of the branches, so GetType throws
					// NullReferenceException here instead of ArgumentException.
					throw new ArgumentException( "LegacyField Identifier(" + oLegacyField.GetType().FullName + ") is an invalid type for this operation", "oLegacyField" );
				}
			}
		}

        /// <summary>   Gets a value indicating whether the supports bid ask filtering. </summary>
        /// <value> true if supports bid ask filtering, false if not. </value>
        public virtual bool SupportBidAskFiltering
		{
			get { return _supportBidAskFiltering; }
		}

        /// <summary>   Gets the number of active fields. </summary>
        /// <value> Total number of active fields. </value>
        public virtual int ActiveFieldCount
		{
			get
			{
				// The tables are null only if Init has not run. The constructor always runs it, so
				// this returns 0 mainly as a guard.
				if( _fieldById == null )
				{
					return 0;
				}
				return _fieldById.Count;
			}
		}

        /// <summary>   Gets the number of total fields. </summary>
        /// <value> Total number of fields. </value>
        public virtual int TotalFieldCount
		{
			get
			{
				if( _fieldByMnemonic == null )
				{
					return 0;
				}
				return _fieldByMnemonic.Count;
			}
		}

        /// <summary>   Gets metadata version. </summary>
        /// <exception cref="ApplicationException"> Thrown when an application error condition occurs. </exception>
        /// <value> Version identifier. </value>
        public virtual String Version
		{
			get
			{
				// The version string is the description of the row with field id 0.
				if( !_fieldById.Contains( 0 )  )
				{
					throw new ApplicationException( "File Version not found" );
				}
				return ((LegacyField)_fieldById[0]).Description;
			}
		}

        /// <summary>   Gets or sets the text encoding. </summary>
        /// <value> The text encoding. </value>
        public virtual Encoding TextEncoding
		{
			get { return _tableEncoding; }
			set { _tableEncoding = value; }
		}

        /// <summary>   Frees all tables. </summary>
        public virtual void EmptyTables()
		{
			// This resets to small empty tables and also resets the encoding from the current
			// culture.
			Init( 10 );
		}

		#region Asynchronous Field Loading

        /// <summary>   Preload fields in a separate thread while continuing to process initial request. </summary>
        /// <param name="fieldsFileName">   bbfield.tbl filename. </param>
        /// <param name="fields">           The preloaded fields. </param>
        public void PreloadFields( String fieldsFileName, String[] fields )
		{
			// NOP for legacy field
			return;
		}

        /// <summary>   Preload fields in a separate thread while continuing to process initial request. </summary>
        /// <param name="fields">   The preloaded fields. </param>
        public void PreloadFields(String[] fields)
		{
			// NOP for legacy field
			return;
		}

        /// <summary>   Preload fields in a separate thread while continuing to process initial request. </summary>
        /// <param name="fieldsFileName">   bbfield.tbl filename. </param>
        /// <param name="fields">           The preloaded fields. </param>
        public void PreloadFields( String fieldsFileName, Int32[] fields )
		{
			// NOP for legacy field
			return;
		}

        /// <summary>   Preload fields in a separate thread while continuing to process initial request. </summary>
        /// <param name="fields">   The preloaded fields. </param>
        public void PreloadActiveFields(Int32[] fields)
		{
			// NOP for legacy field
			return;
		}
		#endregion

        /// <summary>   Loads the default field tables. </summary>
        /// <exception cref="ApplicationException"> Thrown when an application error condition occurs. </exception>
        public virtual void LoadAll()
		{
			if( CRegistry.BBFieldsTbl == null )
			{
				throw new ApplicationException( "Unable to find the location of the Fields metadata file." );
			}

			if( CRegistry.BBFieldsOvr == null )
			{
				throw new ApplicationException( "Unable to find the location of the Fields Override metadata file." );
			}

			if( CRegistry.BBFieldsExt == null )
			{
				throw new ApplicationException( "Unable to find the location of the Fields Description metadata file." );
			}

			LoadAll( GetLocaleFieldsFileName( CRegistry.BBFieldsTbl ), CRegistry.BBFieldsOvr, CRegistry.BBFieldsExt );
		}

        /// <summary>   Load all fields related metadata files. </summary>
        /// <exception cref="ApplicationException"> Thrown when an application error condition occurs. </exception>
        /// <param name="fieldsFileName">       Name of the bbflds.tbl file. </param>
        /// <param name="overridesFileName">    Name of the bbflds.ovr file. </param>
        /// <param name="extendedFileName">     Name of the bbflds.ext file. </param>
        public virtual void LoadAll( String fieldsFileName, String overridesFileName, String extendedFileName )
		{
			// Init replaces both tables and re-derives TextEncoding from the current thread
			// culture. The encoding in effect before this call is restored after it.
			Encoding encoding = _tableEncoding;
			Init( _initialTableSize );
			_tableEncoding = encoding;
			try
			{
				LoadFieldsFile( new FileDataDictionary( fieldsFileName, this.TextEncoding ), new string[0], new Int32[0] );
				// A null or empty name skips the optional file. A failure in an optional file is
				// logged and the loaded fields are kept.
				if( !String.IsNullOrEmpty( extendedFileName ) )
				{
					// Extended descriptions and overrides both look fields up by id, so they must
					// run after the fields file.
					try
					{
						LoadExtendedFile( new FileDataDictionary( extendedFileName, null ) );
					}
					catch( Exception extEx )
					{
						Logger.WriteLine( string.Format( "Legacy FieldTable extended file load failed {0}", extEx.ToString() ) );
					}
				}
				if( !String.IsNullOrEmpty( overridesFileName ) )
				{
					try
					{
						LoadOverridesFile( new FileDataDictionary( overridesFileName, null ) );
					}
					catch( Exception ovrEx )
					{
						Logger.WriteLine( string.Format( "Legacy FieldTable overrides file load failed {0}", ovrEx.ToString() ) );
					}
				}
			}
			catch( Exception ex )
			{
				Logger.WriteLine(  string.Format("Legacy FieldTable load failed {0}", ex.ToString() ) );
				Logger.WriteLine( "Using embedded backup." );

				_fieldById.Clear();
				_fieldByMnemonic.Clear();

				LoadFieldsFile( new HardcodedDataDictionary( "EmbeddedBackup.tbl", new string[]{
					"999|Obsolete Mnemonic|0| |1EC8|API Processing Machine|API_MACHINE|0|4|1",
					"999|Obsolete Mnemonic|0| |1EC7|API Machines|API_MACHINES|0|4|8",
					"999|Obsolete Mnemonic|0| |039F|Realtime API Processing Machine|RT_API_MACHINE|0|3|1"
				} ), new string[0], new Int32[0] );
			}
		}

        /// <summary>   Gets the locale fields file's fields - the localized bbflds.tbl filename. </summary>
        /// <param name="fieldsFile">   The fields file. </param>
        /// <returns>   The localized fields file. </returns>
        private string GetLocaleFieldsFileName( string fieldsFile )
		{
			// Code page 932 selects the localized table. The whole path is lower-cased before the
			// replace, so the match works whatever case the name has.
			if( this.TextEncoding.CodePage == 932 )
			{
				fieldsFile = fieldsFile.ToLower( CultureInfo.InvariantCulture ).Replace( @"bbfields.tbl", @"bbfieldsj.tbl" );
			}

			return fieldsFile;
		}

        /// <summary>   Initializes this object. </summary>
        /// <param name="capacity">         The capacity. </param>
        private void Init( Int32 capacity )
		{
			// A load factor of 1.0 packs the table fully before it grows.
			_fieldById = new Hashtable( capacity, 1.0F );
			// The by-id table is new here, so its Count is 0 and the mnemonic table starts at
			// minimal capacity and grows while loading.
			_fieldByMnemonic = new Hashtable( _fieldById.Count, 1.0F );

			// A Japanese UI culture selects code page 932. Every other culture selects 1252.
			if( Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower( CultureInfo.InvariantCulture ) != "ja" )
			{
				_tableEncoding = Encoding.GetEncoding( 1252 );
			}
			else
			{
				_tableEncoding = Encoding.GetEncoding( 932 );
			}
		}

        /// <summary>   Loads the fields file. </summary>
        /// <exception cref="ApplicationException"> Thrown when an application error condition occurs. </exception>
        /// <param name="source">                   The fields file source. </param>
        /// <param name="fieldMnemonicsHint">       Field mnemonics that are expected to be read in the file. </param>
        /// <param name="fieldIdentifiersHint">     Field ids that are expected to be read in the file. </param>
        [FileIOPermission( SecurityAction.Assert, Unrestricted = true )]
        private void LoadFieldsFile( IDataDictionarySource source, String[] fieldMnemonicsHint, int[] fieldIdentifiersHint )
		{
			try
			{
				int fileVersion = 999;

				String name = "";
				int typeid;
				String type = "";
				int fieldId = 0;
				String description = "";
				String mnemonic = "";
				int realTickServiceId = 0;
				int availablePriceType = 0;

				ArrayList aggregateFields = new ArrayList();
				// Each matched hint decrements this count once. Empty hint arrays turn off
				// filtering, and every shown caller passes empty arrays.
				int fieldCountToFind = fieldMnemonicsHint.Length + fieldIdentifiersHint.Length;

				String[] preloadMnemonicHints = new String[fieldMnemonicsHint.Length];
				if( preloadMnemonicHints.Length != 0 )
				{
					fieldMnemonicsHint.CopyTo( preloadMnemonicHints, 0 );
					for( int i = 0 ; i < preloadMnemonicHints.Length ; i++ )
					{
						// Hints are trimmed and upper-cased before being compared with the
						// mnemonic column.
						preloadMnemonicHints[i] = fieldMnemonicsHint[i].Trim().ToUpper( CultureInfo.InvariantCulture );
					}
				}

				Int32[] preloadIdHints = new Int32[fieldIdentifiersHint.Length];
				if( preloadIdHints.Length != 0 )
				{
					fieldIdentifiersHint.CopyTo( preloadIdHints, 0 );
				}

				while( source.DataAvailable )
				{
					bool excludeHistory = false;
					bool excludeRealtime = false;
					bool excludeStatic = false;
					bool excludeIntraday = false;
					bool excludeHeader = false;
					bool excludeMarketDepth = false;
					bool excludeGreek = false;
					bool excludeConditionCode = false;
					bool excludeBidAskFiltered = false;
					bool excludeTalrotroVWAP = false;
					bool excludeMarketDefinedVWAP = false;

					Talrotro.Api.Metadata.FieldFunctionalApplicablilityMask functionalApplicabilityMask = 0;

					String nextLine = source.NextDataLine;
					String[] parts = nextLine.Split( '|' );

                    //
                    //parts[0] - fileversion=998
                    //parts[1] - Name
                    //parts[2] - typeid
                    //parts[3] - Type
                    //parts[4] - fieldId
                    //parts[5] - Description
                    //parts[6] - Mnemonic
                    //parts[7] - realTickServiceId
                       //parts[8] - excludeXXMask
                       //parts[9] - ServerFieldType
                       //parts[10] - functionalApplicabilityMask
                    //
                    if( preloadMnemonicHints.Length != 0 )
					{
						if( fieldCountToFind < 0 )
						{
							// We have found all the items requested.
							break;
						}
						if( parts.Length > 6 )
						{
							bool found = false;
							for( int j = 0 ; j < preloadMnemonicHints.Length ; j++ )
							{
								if( preloadMnemonicHints[j] != null && preloadMnemonicHints[j] == parts[6] )
								{
									// A matched hint is nulled so that a duplicate row cannot
									// match it again.
									preloadMnemonicHints[j] = null;
									fieldCountToFind--;

									found = true;
									break;
								}
							}

							if( !found )
							{
								continue;
							}
						}
					}

					else if( preloadIdHints.Length != 0 )
					{
						if( fieldCountToFind < 0 )
						{
							// We have found all the items requested.
							break;
						}
						if( parts.Length > 4 )
						{
							// A candidate id is parsed as hex, the same way as column 4 below.
							int fieldCandidateId = Int32.Parse( parts[4], NumberStyles.HexNumber );
							bool found = false;

							for( int j = 0 ; j < preloadIdHints.Length ; j++ )
							{
								if( preloadIdHints[j] != -1 && fieldCandidateId == preloadIdHints[j] )
								{
									// -1 marks a consumed id hint.
									preloadIdHints[j] = -1;
									fieldCountToFind--;
									found = true;
									break;
								}
							}

							if( !found )
							{
								continue;
							}
						}
					}

#pragma warning disable 618
                    //
                    //parts[0] - fileversion=999+ for later versions of refpri exporting bbfield metadata file
                    //parts[1] - Name
                    //parts[2] - typeid
                    //parts[3] - Type
                    //parts[4] - fieldId
                    //parts[5] - Description
                    //parts[6] - Mnemonic
                    //parts[7] - realTickServiceId
                    //parts[8] - excludeXXMask
                    //parts[9] - ServerFieldType
                    //parts[10] - functionalApplicabilityMask
                    //

					if( parts.Length >= 10 )
					{
                        for( int i = 0 ; i < parts.Length ; i++ )
						{
							// Each column is parsed inside its own try. One unparsable column does
							// not drop the rest of the row.
							try
							{
								switch( i )
								{
									case 0:
										// The version and most numeric columns are decimal. Only
										// the field id in column 4 is hex.
										fileVersion = Int32.Parse( parts[i], NumberStyles.Integer );
										break;
									case 1:
										name = parts[i];
										break;
									case 2:
										typeid = Int32.Parse( parts[i], NumberStyles.Integer );
										break;
									case 3:
										type = parts[i];
										break;
									case 4:
										// Hex parse, so "1EC8" gives 7880 and "039F" gives 927.
										fieldId = Int32.Parse( parts[i], NumberStyles.HexNumber );
										break;
									case 5:
										description = parts[i];
										break;
									case 6:
										mnemonic = NormalizedMnemonic( parts[i] );
										break;
									case 7:
										realTickServiceId = Int32.Parse( parts[i], NumberStyles.Integer );
										break;
									case 8:
										// Each set bit excludes one request type. The backup rows
										// use 4 (static excluded) and 8 (history excluded).
										int availableMasks = Int32.Parse( parts[i], NumberStyles.Integer );

										if( ( availableMasks & _HistoryMask ) != 0 )
											excludeHistory = true;

										if( ( availableMasks & _RealtimeMask ) != 0 )
											excludeRealtime = true;

										if( ( availableMasks & _StaticMask ) != 0 )
											excludeStatic = true;

										if( ( availableMasks & _IntradayMask ) != 0 )
											excludeIntraday = true;

										if( ( availableMasks & _HeaderMask ) != 0 )
											excludeHeader = true;

										if( ( availableMasks & _MarketDepthMask ) != 0 )
											excludeMarketDepth = true;

										if( ( availableMasks & _GreekMask ) != 0 )
											excludeGreek = true;

										if( ( availableMasks & _ConditionCodeMask ) != 0 )
											excludeConditionCode = true;

										// One row with the bid/ask bit is enough to set the
										// table-wide flag. Init does not clear it.
										if( ( availableMasks & _BidAskFilteredMask ) != 0 )
										{
											_supportBidAskFiltering = true;
											excludeBidAskFiltered = true;
										}

										if( ( availableMasks & _TalrotroVWAPMask ) != 0 )
											excludeTalrotroVWAP = true;

										if( ( availableMasks & _MarketDefinedVWAPMask ) != 0 )
											excludeMarketDefinedVWAP = true;

										try
										{
											// The int is cast to short, so only the low 16 bits
											// reach the applicability mask. For example, 516 (512
											// + 4) becomes mask 516.
											functionalApplicabilityMask = (Talrotro.Api.Metadata.FieldFunctionalApplicablilityMask)(short)availableMasks;
										}
										catch (Exception)
										{
											// This may be old bbfield refdata table.
										}
										break;
									case 9:
										availablePriceType = Int32.Parse( parts[i], NumberStyles.Integer );
										break;
									default:
										break;
								}
							}
							catch( Exception )
							{
							}
						}

						// Field id 0x10 always stays applicable to static requests, whatever its
						// exclusion mask says.
						if( fieldId == (int) 0x10 )
						{
							excludeStatic = false;
						}

						// Rows with version 999 are obsolete mnemonics. They are never added
						// directly. They are collected and attached after the read loop, and only
						// when their mnemonic is not already taken.
						bool isBackwardsCompatibleEntry = ( fileVersion == 999 );
						if( !isBackwardsCompatibleEntry )
						{
							LegacyField field = new LegacyField( fieldId, mnemonic, name, excludeHistory, excludeRealtime, excludeStatic, excludeIntraday, excludeHeader, excludeMarketDepth, excludeGreek, excludeConditionCode, excludeBidAskFiltered, excludeTalrotroVWAP, excludeMarketDefinedVWAP, isBackwardsCompatibleEntry, availablePriceType, realTickServiceId, description, string.Empty, functionalApplicabilityMask );

							// A later row with the same id or mnemonic replaces the earlier one in
							// that table.
							_fieldById[fieldId] = field;
							_fieldByMnemonic[mnemonic] = field;
						}
						else if( !_fieldByMnemonic.Contains( mnemonic ) )
						{
							LegacyField field = new LegacyField( fieldId, mnemonic, name, excludeHistory, excludeRealtime, excludeStatic, excludeIntraday, excludeHeader, excludeMarketDepth, excludeGreek, excludeConditionCode, excludeBidAskFiltered, excludeTalrotroVWAP, excludeMarketDefinedVWAP, isBackwardsCompatibleEntry, availablePriceType, realTickServiceId, description, string.Empty, functionalApplicabilityMask );

							aggregateFields.Add( field );
						}
					}
#pragma warning restore 618
				}

				//We must do this outside of the file reader life time
				foreach( LegacyField field in aggregateFields )
				{
					// Aliases are resolved only after every row has been read, so an obsolete row
					// may appear before or after the row that owns its id. If no current field has
					// that id, the obsolete entry itself becomes the field for that id.
					LegacyField matchedField = _fieldById[field.FieldReference] as LegacyField;
					if (matchedField == null)
					{
						matchedField = field;
						_fieldById[matchedField.FieldReference] = matchedField;
					}
					// The obsolete mnemonic resolves to the current field. Lookups by the old name
					// and by the new name return the same object.
					matchedField.AddObsoleteMnemonic( field.Mnemonic );
					_fieldByMnemonic[field.Mnemonic] = matchedField;
				}
			}
			catch( Exception ex )
			{
				string message = string.Format( "Failed loading Fields table from: ({0})", source.SourceName );
				// Parse errors are wrapped with the source name. LoadAll catches these and
				// switches to the embedded backup.
				throw new ApplicationException( message, ex );
			}
			finally
			{
				// The source is disposed on both success and failure, so the file handle never
				// outlives the load.
				source.Dispose();
			}
		}

        /// <summary>   Loads the override fields file. </summary>
        /// <exception cref="ApplicationException"> Thrown when an application error condition occurs. </exception>
        /// <param name="source">    Source of the overrides. </param>
        private void LoadOverridesFile( IDataDictionarySource source )
		{
			try
			{
				while( source.DataAvailable )
				{
					String nextLine = source.NextDataLine;
					String[] parts = nextLine.Split( '|' );

					if( parts.Length != 0 )
					{
						try
						{
							// The first column is the target field id in hex. The remaining
							// columns are hex ids of its override fields.
							int fieldId = Int32.Parse( parts[0], NumberStyles.AllowHexSpecifier );

							if( _fieldById.Contains( fieldId ) )
							{
								LegacyField field = (LegacyField)_fieldById[fieldId];
								ArrayList overrideFields = new ArrayList( nextLine.Length );
								for( int i = 1 ; i < parts.Length ; i++ )
								{
									// An override id that is unknown is dropped. An id that does
									// not parse abandons the whole row through the catch below.
									int overrideFieldId = Int32.Parse( parts[i], NumberStyles.AllowHexSpecifier );
									if( _fieldById.Contains( overrideFieldId ) )
									{
										overrideFields.Add( _fieldById[overrideFieldId] );
									}
								}

								// Overrides replace any list set earlier. A later row for the same
								// id wins.
								field.InternalOverrideFields = (LegacyField[])overrideFields.ToArray( typeof(LegacyField) );
								overrideFields.Clear();
							}
						}
						catch( Exception )
						{
						}
					}
				}
			}
			catch( Exception ex )
			{
				string message = string.Format( "Failed loading override fields table from: ({0})", source.SourceName );
				throw new ApplicationException( message, ex );
			}
			finally
			{
				source.Dispose();
			}
		}

        /// <summary>   Loads the extended file. </summary>
        /// <exception cref="ApplicationException"> Thrown when an application error condition occurs. </exception>
        /// <param name="source">   Source for the. </param>
        private void LoadExtendedFile( IDataDictionarySource source )
		{
			try
			{
				while( source.DataAvailable )
				{
					String nextLine = source.NextDataLine;
					String[] parts = nextLine.Split( '|' );

					if( parts.Length >= 2 )
					{
						try
						{
							// A row whose field id is unknown is ignored, because the Hashtable
							// indexer returns null for a missing key.
							int fieldId = Int32.Parse( parts[0], NumberStyles.AllowHexSpecifier );
							LegacyField field = (LegacyField)_fieldById[fieldId];
							if( field != null )
							{
								// Only the second column is used as the extended description.
								field.InternalExtendedDescription = parts[1];
							}
						}
						catch( Exception )
						{
						}
					}
				}
			}
			catch( Exception ex )
			{
				string message = string.Format( "Failed loading override fields table from: ({0})", source.SourceName );
				throw new ApplicationException( message, ex );
			}
			finally
			{
				source.Dispose();
			}
		}

        /// <summary>   Normalized mnemonic. </summary>
        /// <remarks> Returns underscore separated mnemonic.
        ///           The mnemonic in the source is space separated.
        ///           We will replace space with underscore so that accessing the field
        ///           becomes easier in the native domain.</remarks>
        /// <param name="szSource"> The source string. </param>
        /// <returns>   The normalized mnemonic. </returns>
        private String NormalizedMnemonic(string szSource)
		{
			if( szSource == null )
			{
				return null;
			}

			// Case is folded and runs of spaces collapse to one underscore. For example, "  last
			// price " becomes "LAST_PRICE".
			String[] szNormalized = szSource.Trim().ToUpper( CultureInfo.InvariantCulture ).Split( new Char[]{' '} );
			StringBuilder sb = new StringBuilder();

			foreach( String token in szNormalized )
			{
				if( token != String.Empty )
				{
					sb.Append( token );
					sb.Append( ' ' );
				}
			}

			// TrimEnd removes the trailing space added after the last token.
			return sb.ToString().TrimEnd().Replace( ' ', '_' );
		}

        /// <summary>
        /// Creates a new FieldTable object.
        /// </summary>
        /// <param name="fieldTable">The field table.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">When the fieldTable is null.</exception>
        public static LegacyFieldTable ReadOnly(LegacyFieldTable fieldTable)
		{
			if (fieldTable == null)
				throw new ArgumentNullException("fieldTable");
			// The wrapper holds a reference to the given table, so later loads into that table are
			// visible through it.
			return new ReadOnlyLegacyFieldTable(fieldTable);
		}

		#region FileDataDictionary

        /// <summary>   File data dictionary. </summary>
        private class FileDataDictionary : IDataDictionarySource
		{
			private string sourceName;
			private StreamReader sr;

            /// <summary>   Constructor. </summary>
            /// <param name="fieldsFileName">   Filename of the fields file. </param>
            /// <param name="encoding">         The encoding. </param>
            public FileDataDictionary(string fieldsFileName, Encoding encoding)
			{
				sourceName = fieldsFileName;

				if (encoding == null)
					sr = new StreamReader(sourceName);
				else
					sr = new StreamReader(sourceName, encoding);
			}

            /// <summary>   Gets a value indicating whether the data available. </summary>
            /// <value> true if data available, false if not. </value>
            public bool DataAvailable
			{
				// Peek returns -1 at end of stream.
				get { return sr.Peek() >= 0; }
			}

            /// <summary>   Gets the next data line. </summary>
            /// <value> The next data line. </value>
            public string NextDataLine
			{
				get { return sr.ReadLine(); }
			}

            /// <summary>   Gets the name of the source. </summary>
            /// <value> The name of the source. </value>
            public string SourceName
			{
				get { return sourceName; }
			}

            /// <summary>   Releases the resources used by this object. </summary>
            public void Dispose()
			{
				// Disposing the reader closes the file.
				if (sr != null) sr.Dispose();
			}

		}
		#endregion // FileDataDictionary

		#region HardcodedDataDictionary

        /// <summary>   Hardcoded data dictionary. </summary>
        private class HardcodedDataDictionary : IDataDictionarySource
		{
			private string sourceName;
			private string[] hardcodedSource;
			private int currentIndex = 0;

            /// <summary>   Constructor. </summary>
            /// <param name="srcName">  Source filename for the name. </param>
            /// <param name="source">   Source for the. </param>
            public HardcodedDataDictionary(string srcName, string[] source)
			{
				sourceName = srcName;
				hardcodedSource = source;
			}

            /// <summary>   Gets a value indicating whether the data available. </summary>
            /// <value> true if data available, false if not. </value>
            public bool DataAvailable
			{
				// The source is exhausted once every embedded line has been returned.
				get { return currentIndex < hardcodedSource.Length; }
			}

            /// <summary>   Gets the next data line. </summary>
            /// <value> The next data line. </value>
            public string NextDataLine
			{
				// Each read advances the index by one line.
				get { return hardcodedSource[currentIndex++]; }
			}

            /// <summary>   Gets the name of the source. </summary>
            /// <value> The name of the source. </value>
            public string SourceName
			{
				get { return sourceName; }
			}

            /// <summary>   Releases the resources used by this object. </summary>
            public void Dispose()
			{
				//Nothing to do here
			}
		}
		#endregion // HardcodedDataDictionary

		#region ReadOnlyLegacyFieldTable Class

        /// <summary>   A read only legacy field table. </summary>
        /// <seealso cref="T:Talrotro.Api.DataTypes.MetaData.LegacyFieldTable"/>
        [Serializable]
		sealed class ReadOnlyLegacyFieldTable : LegacyFieldTable
		{
			private LegacyFieldTable _fieldTable;

            /// <summary>   Constructor. </summary>
            /// <param name="fieldTable">   Source for the field. </param>
            internal ReadOnlyLegacyFieldTable(LegacyFieldTable fieldTable)
				:base()
			{
				// base() gives this wrapper its own empty tables. Every read shown is forwarded to
				// the wrapped table instead.
				this._fieldTable = fieldTable;
			}

            /// <summary>   Frees all tables. </summary>
            /// <exception cref="NotSupportedException">    Thrown when the requested operation is not
            ///                                             supported. </exception>
            public override void EmptyTables()
			{
				// Clearing through the read-only view is refused.
				throw new NotSupportedException("Read-only LegacyFieldTable cannot be modified.");
			}

			public override int ActiveFieldCount { get { return _fieldTable.ActiveFieldCount; } }

			public override int TotalFieldCount { get { return _fieldTable.TotalFieldCount; } }

			public override Encoding TextEncoding { get { return _fieldTable.TextEncoding; } }

			public override IField this[int fieldIdentifier] { get { return _fieldTable[fieldIdentifier]; } }

			public override IField this[string fieldIdentifier] { get { return _fieldTable[fieldIdentifier]; } }

			public override IField this[object oLegacyField] { get { return _fieldTable[oLegacyField]; } }

			public override string Version { get { return _fieldTable.Version; } }

			public override bool SupportBidAskFiltering { get { return _fieldTable.SupportBidAskFiltering; } }

			public override IField GetField(string fieldIdentifier)
			{
				return _fieldTable.GetField(fieldIdentifier);
			}

			public override IField GetActiveField(int fieldIdentifier)
			{
				return _fieldTable.GetActiveField(fieldIdentifier);
			}

			public override void LoadAll()
			{
				// Reloading through the read-only view is refused.
				throw new NotSupportedException("Read-only FieldTable cannot be modified.");
			}
		}
		#endregion // ReadOnlyLegacyFieldTable Class

		#region IDataDictionarySource interface

        /// <summary>   Interface for data dictionary source. </summary>
        private interface IDataDictionarySource : IDisposable
		{
            /// <summary>   Gets a value indicating whether the data available. </summary>
            /// <value> true if data available, false if not. </value>
            bool DataAvailable
			{
				get;
			}

            /// <summary>   Gets the next data line. </summary>
            /// <value> The next data line. </value>
            string NextDataLine
			{
				get;
			}

            /// <summary>   Gets the name of the source. </summary>
            /// <value> The name of the source. </value>
            string SourceName
			{
				get;
			}

		}
		#endregion // IDataDictionarySource interface

	}
#pragma warning restore 618

}
