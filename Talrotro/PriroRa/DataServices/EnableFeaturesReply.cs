using System;
using System.Collections;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Reply to an EnableFeaturesRequest. It Deserializes a reply from the server such that feature metadata is accessible via the Data property.
	/// </summary>
	[ServiceCode(22)]
	internal sealed class EnableFeaturesReply : ServerResponse
	{
		private Metadata[] _metaData;
		public enum MetadataType
		{
			mtBLOB,
			mtRELATIONSHIP_MAPPING
		};
		public enum RelMappingType {ONE_TO_ONE, MANY_TICKS_TO_FIELD, TICKS_TO_MANY_FIELDS};
		/// <summary>
		/// default constructor for deserialization
		/// </summary>
		public EnableFeaturesReply()
		{
			// Data is an empty array, not null, before any body is read.
			_metaData = new Metadata[0];
		}
		/// <summary>
		/// deserialize the body of a received EnableFeaturesReply into blob/relationship pairs
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="bodyLen"></param>
		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			// Each count is checked against the body length, so a corrupt count throws
			// FormatException before a huge array is allocated. A count of zero gives an empty
			// array.
			int len = ReadCount(reader, bodyLen);
			_metaData = new Metadata[len];

			//deserialize metadata structure
			for(int i=0; i < _metaData.Length; i++)
			{
				int metaID = reader.ReadInt32();
				// Only the two known types read a payload. Any other value leaves this entry null
				// in Data.
				MetadataType mtype = (MetadataType)reader.ReadInt32();
				if (mtype == MetadataType.mtBLOB) 
				{
					// A blob entry on the wire is: id, type, byte count, then that many bytes.
					_metaData[i] = new MetadataBlob();
					((MetadataBlob)_metaData[i]).MetadataID = metaID;
					((MetadataBlob)_metaData[i]).MetaType = mtype;
					int size = ReadCount(reader, bodyLen);
					((MetadataBlob)_metaData[i]).Data = reader.ReadBytes(size);
				} 
				else if (mtype == MetadataType.mtRELATIONSHIP_MAPPING) 
				{
					int rlen = ReadCount(reader, bodyLen);
					RelMapping[] maps = new RelMapping[rlen];
					for(int j=0; j < rlen; j++)
					{
						maps[j] = new RelMapping();
						maps[j].RelationshipType = (RelMappingType)reader.ReadInt32();

						// This count sets how many ints the branch below reads. ONE_TO_ONE reads
						// nothing more and keeps the empty TickTypes and FieldIds from the
						// constructor.
						maps[j].Relationships = ReadCount(reader, bodyLen);

						if (maps[j].RelationshipType == RelMappingType.MANY_TICKS_TO_FIELD) 
						{
							int[] tickIDs = new int[maps[j].Relationships];
							maps[j].TickTypes = tickIDs;
							for(int k=0; k < tickIDs.Length; k++)
							{
								int type = reader.ReadInt32();
								tickIDs[k] = type;
								// Duplicate tick types overwrite one key. For ticks 3,3,5,
								// TickTypes holds [3,3,5] but MapTickTypes has only keys 3 and 5.
								maps[j].MapTickTypes[type] = type;
							}
							// The single field ID comes after the tick list.
							maps[j].FieldIds = new int[1];
							maps[j].FieldIds[0] = reader.ReadInt32();
						}
						else if (maps[j].RelationshipType == RelMappingType.TICKS_TO_MANY_FIELDS) 
						{
							int[] fieldIDs = new int[maps[j].Relationships];
							maps[j].FieldIds = fieldIDs;
                            for (int k = 0; k < fieldIDs.Length; k++)
                            {
                                fieldIDs[k] = reader.ReadInt32();
                            }
							// Here the order is reversed: the field list comes first, then one
							// tick type.
							maps[j].TickTypes = new int[1];
							int type = reader.ReadInt32();
							maps[j].TickTypes[0] = type;
							maps[j].MapTickTypes[type] = type;
						}
					}
					_metaData[i] = new Mappings(maps);
					_metaData[i].MetadataID = metaID;
					_metaData[i].MetaType = mtype;
				}
			}
		}

		/// <summary>
		/// reads an element count and checks that it fits within the message body
		/// </summary>
		private static int ReadCount(HostOrderReader reader, int bodyLen)
		{
			int count = reader.ReadInt32();
			// Negative counts are rejected. The bound is in bytes, so it only caps allocation and
			// does not prove the elements fit.
			if (count < 0 || count > bodyLen)
				throw new FormatException("Element count in reply exceeds message length.");
			return count;
		}

		/// <summary>
		/// serialize is not meant to be called on a server reply
		/// </summary>
		/// <param name="writer"></param>
		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			// Replies are only received, never sent.
			throw new NotSupportedException();
		}

		/// <summary>
		/// metadata received in the reply
		/// </summary>
		public Metadata[] Data
		{
			get {return _metaData;}
		}
					
		/// <summary>
		/// Public class for providing data from an enable features request
		/// </summary>
		public class Metadata
		{
			public int MetadataID;
			public MetadataType MetaType;
		}

		/// <summary>
		/// Data from a metadata blob reply
		/// </summary>
		public sealed class MetadataBlob : Metadata
		{
			public byte[] Data;

			public MetadataBlob()
			{
				this.Data = new byte[0];
			}
		}

		/// <summary>
		/// Data from a relationship mapping
		/// </summary>
		public sealed class Mappings : Metadata
		{
            private RelMapping[] _mappings;

			/// <summary>
			/// constructor only called within EFReply
			/// </summary>
			/// <param name="maps"></param>
			internal Mappings(RelMapping[] maps)
			{
				// The caller's array is kept by reference, not copied.
				this._mappings = maps;
			}

			public RelMapping[] RelMappings
			{
				get {return _mappings;}
			}
		}

		/// <summary>
		/// representation of one entry of a Replace Relationship
		/// </summary>
		public sealed class RelMapping
		{
			/// <summary>
			/// There are 3 kinds of relationship replacements:
			/// 1. one-to-one: just replace from one field to another
			/// 2. many-tick-to-one-field: in semi-native, many TICK_TYPE relationships
			///    to a single field can be supported by replacing each TICK_TYPE to a single field
			/// 3. one-tick-to-many-fields: in semi-native, for example, a MOVE 
			///    may apply to Last, Ask and Bid fields.
			/// </summary>
			public RelMappingType RelationshipType;
			/// <summary>
			/// number of relationships per replacement
			/// </summary>
			public int Relationships;
            /// <summary>
            /// if RelationshipType==MANY_TICKS_TO_FIELD, this indicates the TICK_TYPES
            ///    for the multiple mapping  
            /// </summary>
            public int[] TickTypes; 
            /// <summary>
            /// if RelationshipType==TICKS_TO_MANY_FIELDS, this indicates the field IDs
            ///    for the multiple mapping  
            /// </summary>
            public int[] FieldIds;
            /// <summary>
            /// representation of TickTypes that may be mapped to a single field
            /// key = tick type, value = tick type 		
            /// </summary>
            public Hashtable MapTickTypes;

            public RelMapping()
            {
                // Empty defaults keep these members non-null for ONE_TO_ONE mappings.
                this.TickTypes = new int[0];
                this.FieldIds = new int[0];
                this.MapTickTypes = new Hashtable();
            }
        }
    }
}
