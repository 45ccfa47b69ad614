/*
 * Turns smart ticks and market-depth ticks into a reply holding a time and a list of typed field
 * values. Each constructor passes the monitor ID, securities and tick type to BaseTickReply. It
 * fills _ticksInfo with SmartTickInfo entries, each pairing a DataTYPE, a TickValue union and a
 * field ID, and TicksInfo returns them as an array.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api
{
	[CLSCompliant(false)]
	public class SmartTickReply : BaseTickReply
	{
		private int _time;
		internal ArrayList _ticksInfo;

		public enum DataTYPE
		{
			bTypeUnknown = -1,
			bTypeSTRING = 1,
			bTypeNUMERIC = 2,
			bTypePRICE = 3,
			bTypeSECURITY = 4,
			bTypeDATE = 5,
			bTypeTIME = 6,
			bTypeDATETIME = 7,
			bTypeBULK = 8,
			bTypeMONTHYEAR = 9,
			bTypeBOOLEAN = 10,
			bTypeISOCODE = 11
		} ;

		public enum FormatCODE
		{
			bFormatLARGE = 0,
			bFormatSMALL = 1,
			bFormatCUSTOM = 2
		}

		/// <summary>
		/// Unnumbered members follow the previous value: CHAR is 2 and BYTE is 3. Then 4 is
		/// skipped, SHORT is 5, USHORT 6 and so on up to TKROBJECTID at 16, one below
		/// LOCALIZEDCHAR's explicit 17.
		/// </summary>
		public enum ResearchDataTYPE
		{
			bResearchBOOLEAN = 1,
			bResearchCHAR,
			bResearchBYTE,
			bResearchSHORT = 5,
			bResearchUSHORT,
			bResearchLONG,
			bResearchULONG,
			bResearchFLOAT_IEEE,
			bResearchDOUBLE,
			bResearchBTIME,
			bResearchFLOAT_PE,
			bResearchYNBOOLEAN,
			bResearchTEXTTOSPEECH,
			bResearchBDATE,
			bResearchTKROBJECTID,
			bResearchLOCALIZEDCHAR = 17
		}

		/// <summary>
		/// stringValue is a reference at offset 0, while doubleValue, int32Value and dtValue all
		/// start at offset 8 and overlap, so writing one changes what the others read; DataType
		/// tells which of them to use.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct TickValue
		{
			[FieldOffset(0)]
			public string stringValue;

			// bTypePRICE
			[FieldOffset(8)] public double doubleValue;

			// bTypeNUMERIC
			[FieldOffset(8)] public Int32 int32Value;

			// bTypeDate, bTypeTime, bTypeDateTime
			[FieldOffset(8)] public DateTime dtValue;
		}

		internal SmartTickReply(Security[] securities, SmartTick tick) 
            :base(tick.MonitorID, securities, (int)tick.TickType)
		{
			_ticksInfo = new ArrayList();
			foreach (SmartTick.SmartTickInfo tickInfo in tick.TicksInfo)
			{
				TickValue value = new TickValue();
				value.doubleValue = tickInfo.Value.doubleValue;
				value.dtValue = tickInfo.Value.dtValue;
				value.int32Value = tickInfo.Value.int32Value;
				value.stringValue = tickInfo.Value.stringValue;
				// The source data type is cast straight to DataTYPE, so a number outside the enum
				// is kept as is rather than mapped to bTypeUnknown.
				var info = new SmartTickInfo((DataTYPE)tickInfo.DataType, value, tickInfo.FieldId);
				_ticksInfo.Add(info);
			}
			_time = tick.Time;
			_replyType = ReplyType.SmartTickReply;
		}


        internal SmartTickReply(Security[] securities, MarketDepthTick tick)
            : base(tick.MonitorID, securities, (int)tick.TickType)
        {
            _ticksInfo = new ArrayList();
            foreach (MarketDepthTick.TickItem depthTick in tick.TickItems)
            {
                DataTYPE type;
                TickValue value = new TickValue();
                // The boxed value's runtime type picks the DataTYPE: a double becomes bTypePRICE
                // and an int becomes bTypeNUMERIC. Anything else, null included, is skipped, so
                // the reply can list fewer items than the tick.
                if (depthTick.Value is double)
                {
                    value.doubleValue = (double) depthTick.Value;
                    type = DataTYPE.bTypePRICE;
                }
                else if (depthTick.Value is int)
                {
                    value.int32Value = (int) depthTick.Value;
                    type = DataTYPE.bTypeNUMERIC;
                }
                else
                {
                    if(SpewFilter.MustLogItem("MarketDepth", 10000))
                        Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning, "Unknown datatype parsing MarketDepth");
                    continue;
                }
                var info = new SmartTickInfo(type, value, (ushort) depthTick.FieldId);
                _ticksInfo.Add(info);
            }
            _time = tick.Time;
            _replyType = ReplyType.SmartTickReply;
        }


		/// <summary>
		/// Starts with an empty list; TicksInfo returns an empty array until entries are added to
		/// _ticksInfo.
		/// </summary>
		internal SmartTickReply(Security[] securities, int monitorID, int tickType, int time)
			:base(monitorID,securities,tickType)
		{
			_ticksInfo = new ArrayList();
			_time = time;
			_replyType = ReplyType.SmartTickReply;
		}

		public int Time
		{
			get {return _time;}
		}

		public SmartTickInfo[] TicksInfo
		{
			get 
			{
				// Each call builds a new array from the list, so replacing elements in it leaves
				// _ticksInfo unchanged; ToArray throws if the list holds anything other than
				// SmartTickInfo.
				return (SmartTickInfo[])_ticksInfo.ToArray(typeof(SmartTickInfo));
			}
		}

        /// <summary>
        /// For getting the tick as a BaseTickReply type, you can then determine which the actual type.
        /// </summary>
        public override BaseTickReply GetBaseTickReply()
        {
            return this;
        }

		/// <summary>
		/// Immutable entry pairing a field ID with its value and the DataTYPE that says which
		/// TickValue field to read.
		/// </summary>
		public class SmartTickInfo
		{
			private readonly DataTYPE _dataType;
			private readonly TickValue _tickValue;
			private readonly ushort _fieldID;

			internal SmartTickInfo(DataTYPE dataType, TickValue tickValue, ushort fieldID)
			{
				_dataType = dataType;
				_tickValue = tickValue;
				_fieldID = fieldID;
			}

			public DataTYPE DataType
			{
				get {return _dataType;}
			}
			public TickValue Value
			{
				get {return _tickValue;}
			}
			public ushort FieldId
			{
				get {return _fieldID;}
			}
		}
	}
}
