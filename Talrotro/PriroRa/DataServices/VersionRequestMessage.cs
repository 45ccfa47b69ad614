/*
 * Builds a version request that reports product dates and versions, either as six fixed entries
 * held in readonly fields or as a caller-supplied list of ProductInfo objects.
 * SerializeMessageBody chooses the path by checking whether _productVersionHashTable is null. When
 * it is null, the six triples come from the fields; otherwise each list element serializes itself.
 * The list constructor stores the list, while the other two leave it null and set the fields.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using System.Collections;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Summary description for VersionRequestMessage.
	/// </summary>
	internal sealed class VersionRequestMessage : ClientRequest
	{
		#region Enums
		/// <summary>
		/// The values 1 to 6 are the type codes that SerializeMessageBody writes literally before
		/// each date and version pair.
		/// </summary>
		private enum VersionInfoProductTypes
		{
			VIPBBCOMM			= 1,
			VIPAPI				= 2,
			VIPDDE				= 3,
			VIPDataControl			= 4,
			VIPOS				= 5,
			VIPExcel			= 6
			
		}
		#endregion
		#region Constructor
		/// <summary>
		/// Only stores the list. The readonly date and version fields and
		/// numVersionInfoProductItems keep their default of 0.
		/// </summary>
		public VersionRequestMessage(uint correlationId, int ipAddress, ArrayList productVersionHashTable) : 
			base(correlationId, MessageTypeCode.VersionRequestWithBlame)
		{
			_IPv4Address = ipAddress;
			_productVersionHashTable = productVersionHashTable;
		}		
		
		/// <summary>
		/// The byte argument is not read. Every product gets the fixed numbers assigned below, and
		/// the item count is 6.
		/// </summary>
		public VersionRequestMessage(uint correlationId, int ipAddress, Byte notUsed) : 
			base(correlationId, MessageTypeCode.VersionRequestWithBlame)
		{
			_IPv4Address = ipAddress;

			BBCOMMDate					= 0;
			BBCOMMVersion				= 1;
			APIDate						= 20040911;
			APIVersion					= 1090103;
			DDEDate						= 4;
			DDEVersion					= 5;
			DataControlDate					= 6;
			DataControlVersion				= 7;
			OSDate						= 8;
			OSVersion					= 9;
			ExcelDate					= 10;
			ExcelVersion					= 11;
			numVersionInfoProductItems = 6;
		}

		/// <summary>
		/// Copies each date and version argument into its readonly field and sets the count to 6.
		/// The list stays null, so the fixed six-entry layout is sent.
		/// </summary>
		public VersionRequestMessage(uint correlationId, int ipAddress, int vipBBCOMMDate, int vipBBCOMMVersion, int vipAPIDate, int vipAPIVersion,
									int vipDDEDate, int vipDDEVersion, int vipDataControlDate, int vipDataControlVersion, int vipOSDate, int vipOSVersion,
									int vipExcelDate, int vipExcelVersion):
										base(correlationId, MessageTypeCode.VersionRequestWithBlame)
		{
			_IPv4Address = ipAddress;
			
			BBCOMMDate					= vipBBCOMMDate;
			BBCOMMVersion				= vipBBCOMMVersion;
			BBCOMMDate					= vipBBCOMMDate;
			BBCOMMVersion				= vipBBCOMMVersion;
			APIDate						= vipAPIDate;
			APIVersion					= vipAPIVersion;
			DDEDate						= vipDDEDate;
			DDEVersion					= vipDDEVersion;
			DataControlDate					= vipDataControlDate;
			DataControlVersion				= vipDataControlVersion;
			OSDate						= vipOSDate;
			OSVersion					= vipOSVersion;
			ExcelDate					= vipExcelDate;
			ExcelVersion					= vipExcelVersion;
			numVersionInfoProductItems = 6;
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Serializes the network message to memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

			// ip address
			writer.Write(_IPv4Address);

			// Sends the subset of "type" SENDING_SUBSET 
			writer.Write(2);

			// If there is nothing in the hashtable then send out the defaults
			if(_productVersionHashTable == null)
			{
				// number of version product info items
				writer.Write(numVersionInfoProductItems);
			
				// VIPBBCOMM type
				writer.Write(1);	
				// Each entry is three integers: type code, date, version. With the byte
				// constructor, the API entry becomes 2, 20040911, 1090103.
				writer.Write(BBCOMMDate);
				writer.Write(BBCOMMVersion);
	
				// VIPAPI type
				writer.Write(2);	
				writer.Write(APIDate);
				writer.Write(APIVersion);

				// VIPDDE type
				writer.Write(3);	
				writer.Write(DDEDate);
				writer.Write(DDEVersion);

				// VIPDataControl type
				writer.Write(4);	
				writer.Write(DataControlDate);
				writer.Write(DataControlVersion);

				// VIPOS type
				writer.Write(5);	
				writer.Write(OSDate);
				writer.Write(OSVersion);

				// VIPExcel type
				writer.Write(6);	
				writer.Write(ExcelDate);
				writer.Write(ExcelVersion);
			}
			else
			{
				// number of version product info items
				writer.Write(_productVersionHashTable.Count);

				// The list's Count is written first. Each element is then cast to ProductInfo, so
				// any other element type throws InvalidCastException here.
				foreach(ProductInfo pinfo in _productVersionHashTable)
				{
					pinfo.Serialize(writer);
				}
			}

			writer.Flush();
		}
		#endregion

		#region Private data members
		private int _IPv4Address;
		
		public readonly int BBCOMMDate;
		public readonly int BBCOMMVersion;
		public readonly int APIDate;
		public readonly int APIVersion;
		public readonly int DDEDate;
		public readonly int DDEVersion;
		public readonly int DataControlDate;
		public readonly int DataControlVersion;
		public readonly int OSDate;
		public readonly int OSVersion;
		public readonly int ExcelDate;
		public readonly int ExcelVersion;
		public readonly int numVersionInfoProductItems;
		private ArrayList _productVersionHashTable;

		#endregion
	}
}
