using System;

namespace Talrotro.Api.Replies.RulesEngine
{
	/// <summary>
	/// Defines the metadata constants and tick kinds used by the rules engine.
	/// </summary>
    [Serializable]
	internal class CCMetadataInfo
	{
		
		/// <summary>
		/// Values match STATIC (0) and MNTR (1) below. Change both together.
		/// </summary>
		public enum TickKind {
			ticdb=0, tkrmon=1
		}		

		/// <summary>
		/// Sizes the first dimension of every per-level array in LclByteInfo. Changing it changes
		/// their shape.
		/// </summary>
		internal const int MAX_PTYPE =2;  // 2 provider types per market maker
		/// <summary>
		/// Second dimension of the LclByteInfo level arrays. With MAX_PTYPE, mask holds 2 * 8 * 2 =
		/// 32 ints.
		/// </summary>
		internal const int MAX_LVLS=8;    // 8 level settings
		/// <summary>
		/// Length of CCBBDBInfo.CCMnem in bytes. There is no room reserved for a terminator.
		/// </summary>
		internal const int MAX_CC_LNGTH=4;  //Max length of a currency code
		internal const int MAX_STR_EXCHS=1500;
		internal const int MAX_STR_COMPS=750;
		internal const int MAX_STR_CCS=15000;

		// Quick enum for static and monitored
		// ticdb=0, tkrmon=1
		internal const int STATIC = 0;
		/// <summary>
		/// Same value as TickKind.tkrmon.
		/// </summary>
		internal const int MNTR = 1;

		//Px reply types
		internal const int PX_TRADE =0;
		/// <summary>
		/// PX_ constants are distinct values 0 to 2.
		/// </summary>
		internal const int PX_BA    =1;
		internal const int PX_BAMM  =2;

		/// <summary>
		/// Internal return codes
		/// </summary>
		internal const int NO_SHARED_MEM  = -1;
		/// <summary>
		/// Return codes are negative, so non-negative results stay free for success values.
		/// </summary>
		internal const int NO_CCS         = -2;

		/// <summary>
		/// These codes run downward from -999 to -993 and must stay distinct from each other.
		/// </summary>
		internal const int CCBD_TOO_LITTLE_MEMORY = -999;
		internal const int BAD_COMPRESSION_ISSUES = -998;
		internal const int CC_BBDB_EXCH_NOT_FOUND = -997;
		internal const int CC_BBDB_EXTRACT_COMP_NOT_AVAIL = -996;
		internal const int CC_BBDB_EXTRACT_LCL_NOT_AVAIL = -995;
		internal const int CC_BBDB_EXTRACT_CC_NOT_AVAIL = -994;
		internal const int CC_BBDB_EXTRACT_PTYPE_NOT_FOUND = -993;

		/// <summary>
		/// Each NUM_*_SPARE sizes the spare array of the matching class below.
		/// </summary>
		internal const int NUM_COMPBYTE_SPARE =2;
		internal const int NUM_LCLBYTE_SPARE  =5;
		internal const int NUM_CC_BBDB_SPARE  =1;

		
		/// <summary>
		/// Shares the value -1 with NO_SHARED_MEM, so a -1 result cannot tell the two apart by
		/// value alone.
		/// </summary>
		internal const int BAD_PARAM      = -1;

		/// <summary>
		/// Minimum tick lengths for the two kinds: 5 for real-time and 4 for static.
		/// </summary>
		internal const int iMinLengthRTTick=5;
		internal const int iMinLengthStaticTick=4;

		internal const int iLengthObjId=12;

		private CCMetadataInfo()
		{
		}

	}

	/// <summary>
	/// Holds one comp byte and the range of local entries it refers to.
	/// </summary>
	internal class CompByteInfo
	{
		public int  sizeofThis;
		public ushort compByte;
		public int  firstLclLookUp;
		public Byte numLcls;
		/// <summary>
		/// Two ints, allocated per instance.
		/// </summary>
		public int[] spare = new int [CCMetadataInfo.NUM_COMPBYTE_SPARE];
	}


	/// <summary>
	/// Per-local-byte layout. The multi-dimensional arrays are indexed by [provider type, level,
	/// pair slot].
	/// </summary>
	internal class LclByteInfo
	{
		//********************************************
		//Local Byte Information
		//This structure contains local byte specific.
		//********************************************
		public int  sizeofThis;    
		public ushort localByte;   
		public Byte staticId;      
		public Byte mntrId;
		/// <summary>
		/// One level count per provider type, two entries in all.
		/// </summary>
		public Byte [] numLvls = new Byte [CCMetadataInfo.MAX_PTYPE];

		//********************************************
		// For each market maker level, where there is 2 provider types
		//********************************************
		public int [,,] mask = new int[CCMetadataInfo.MAX_PTYPE,CCMetadataInfo.MAX_LVLS,2] ;   

		/// <summary>
		/// 2 * 8 * 2 = 32 bytes each, matching mask's shape.
		/// </summary>
		public Byte[,,] wdOffsets= new Byte[CCMetadataInfo.MAX_PTYPE,CCMetadataInfo.MAX_LVLS,2];
		public Byte[,,] bitShift = new Byte[CCMetadataInfo.MAX_PTYPE,CCMetadataInfo.MAX_LVLS,2];
		/// <summary>
		/// One entry per provider type and level, 2 * 8 = 16 entries.
		/// </summary>
		public int[,] numFirstCC = new int[CCMetadataInfo.MAX_PTYPE,CCMetadataInfo.MAX_LVLS];  
		public Byte[,]  numCCLvl = new Byte[CCMetadataInfo.MAX_PTYPE,CCMetadataInfo.MAX_LVLS];  
		public int[] spare= new int[CCMetadataInfo.NUM_LCLBYTE_SPARE];
	}

	/// <summary>
	/// A currency-code record holding its number and a fixed 4-byte mnemonic.
	/// </summary>
	internal class CCBBDBInfo
	{
		public int  sizeofThis;   
		public Byte CCNum;   
		public Byte [] CCMnem = new Byte[CCMetadataInfo.MAX_CC_LNGTH] ;
		public int [] spare = new int[CCMetadataInfo.NUM_CC_BBDB_SPARE];
	}
}
