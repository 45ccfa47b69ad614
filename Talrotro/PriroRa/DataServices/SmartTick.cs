using System.Collections;
using System;
using System.IO;
using System.Net;
using System.Text;
using Talrotro.PriroRa.Util;
using System.Diagnostics;

using Talrotro.PriroRa.DataServices.MetaData;

//NDGLOBAL_BEGIN
#if !DEBUG
#pragma warning disable 1591
#endif // RELEASE
//NDGLOBAL_END

namespace Talrotro.PriroRa.DataServices
{
    //***************************************************************************
    //*
    //* Class: SmartTick
    //*
    //* Description: Processes a raw tick and extends BaseTick class
    //*
    //* Member function(s): smartTickBit
    //*                     time
    //*                     DecodeTick
    //*
    //* nested classes: SmartTickInfo
    //*
    /// <summary>
    /// Smart Tick is used by the TickDecoder to convert the raw data bytes into ticks
    /// </summary>
    //***************************************************************************
    internal class SmartTick : BaseTick
    {
        //***************************************************************************
        // private fields:
        //***************************************************************************
        private Byte _smartTickBit;
        private Int32 _time;
        private ArrayList _ticksInfo;


        //***************************************************************************
        // internal constructors:
        //***************************************************************************
        internal SmartTick(Int32 monid, Int32 type)
        {
            _monitorID = monid;
            _tickType = (TickType)type;
            _ticksInfo = new ArrayList(5); // 5 is picked arbitrarily, can be changed later.
            _isHybridTick = false;
        }

        internal SmartTick(Int32 monid, Int32 type, Boolean isHybridTick)
        {
            _monitorID = monid;
            _tickType = (TickType)type;
            _ticksInfo = new ArrayList(5); // 5 is picked arbitrarily, can be changed later.
            _isHybridTick = isHybridTick;
        }

        // This is only applicable for raw API requests
        internal SmartTick(Int32 type, Boolean isExtendedRawTick)
        {
            _monitorID = -1; // Dummy value
            _tickType = (TickType)type;
            _ticksInfo = new ArrayList(5); // 5 is picked arbitrarily, can be changed later.
            _isExtendedRawTick = isExtendedRawTick;
        }

        //***************************************************************************
        //* member function: smartTickBit
        //*
        //* Description: Return smart tick bit
        //***************************************************************************
        public Byte SmartTickBit
        {
            get
            {
                return _smartTickBit;
            }
        }

        //***************************************************************************
        //* member function: time
        //*
        //* Description: Return time
        //***************************************************************************
        public Int32 Time
        {
            get
            {
                return _time;
            }
        }

        //***************************************************************************
        //* member function: TicksInfo
        //*
        //* Description: Return the tick data Info
        //***************************************************************************
        public SmartTickInfo[] TicksInfo
        {
            get
            {
                return (SmartTickInfo[])_ticksInfo.ToArray(typeof(SmartTickInfo));
            }
        }

        //***************************************************************************
        //* member function: DecodeTick
        //*
        //* Description: Process raw tick data
        //*
        //* Parameters: reader  BinaryReader
        //*
        //* Return Value: void
        //*
        //***************************************************************************
        internal override void DecodeTick(HostOrderReader reader)
        {
            Int32 numOfTicks = 0;
            if (_isExtendedRawTick)
            {
                DecodeTickInfo(reader);
            }
            else
            {
                if (!_isHybridTick)
                {
                    // By pass header information of SMT level 1  page 23. (8 bytes)
                    DecodeShortTickInfo(reader);                   

                    //Ignore 2 bytes Unknown (Trade Tick - 16 Bytes)
                    reader.ReadUInt16();

                    _tickType = (TickType)reader.ReadByte();

                    // Ignore 1 byte reserved
                    reader.ReadByte();

                    // Read offset time
                    _time = reader.ReadInt32();

                    TickType tickType2 = (TickType)reader.ReadByte();

                    numOfTicks = (Int32)reader.ReadByte();

                    UInt16 smartTickBitAndRawFeedID = reader.ReadUInt16();

                    _smartTickBit = (Byte)(smartTickBitAndRawFeedID >> 15);
                }
                else
                {
                    // Move back 4 where 4 bytes are for tick type
                    reader.BaseStream.Position -= 4;

                    // Read offset time
                    _time = reader.ReadInt32();

                    // Now read count 
                    byte[] dataBytes = reader.ReadBytes(4);
                    numOfTicks = dataBytes.Length > 1 ? (Int32)dataBytes[1] - 1 : 0;

                    // Lastly read feed id 4 Bytes
                    byte[] feedIdBytes = reader.ReadBytes(4);
                }

                for (; numOfTicks > 0; )
                {
                    long currentPosition = reader.BaseStream.Position;
                    Int32 bytesRead = DecodeTickInfo(reader);

                    // if bytes read is -1, this tick has an unsupported format code.
                    if (bytesRead == -1)
                    {
                        // move to start of this tick, skip to next one.
                        reader.BaseStream.Position = currentPosition;
                        byte[] b = reader.ReadBytes(4 * numOfTicks);
                        numOfTicks = 0;
                    }
                    else
                    {
                        numOfTicks = numOfTicks - (bytesRead / 4);
                    }
                }

                while (numOfTicks > 0)
                {
                    // Read out what remains
                    reader.ReadInt32();
                    numOfTicks--;
                }
            }
        }

        //***************************************************************************
        //* member function: DecodeShortTickInfo
        //*
        //* Description: Process raw tick data
        //*
        //* Parameters: reader  BinaryReader
        //*
        //* Return Value: bytes read
        //*
        //***************************************************************************

        private Int32 DecodeShortTickInfo(HostOrderReader reader)
        {
            Int32 bytesRead = DecodeTickInfo(reader);

            // A tick has to be atleast 8 bytes, we pad with "0".
            if (bytesRead < 8)
            {
                // pad with 0s.
                reader.ReadBytes(8 - Math.Max(bytesRead, 1));
            }
            else
            {
                // read it back.
                reader.BaseStream.Position -= (bytesRead - 8);
            }
            return bytesRead;
        }

        private Int32 DecodeTickInfo(HostOrderReader reader)
        {
            Int32 length = 0;         // bytes read or left to be read.

            Byte formatMask = reader.ReadByte();
            length++;
            FormatCODE formatCode = (FormatCODE)(formatMask >> 6);
            if (formatCode != FormatCODE.bFormatLARGE) // check to see if message has unsupported format
            {
                if (Logger.Level >= TraceLevel.Info)
                {
                    Logger.WriteLine("Tick dropped due to unknown format code for MonitorID: " + _monitorID);
                }
                return -1;
            }		

            ResearchDataTYPE formatDataType = (ResearchDataTYPE)(formatMask & 0x3F);

            Byte fieldSize = reader.ReadByte();
            length++;
            UInt16 fieldId = reader.ReadUInt16();
            length += 2;
            Byte[] fieldData = reader.ReadBytes((Int32)fieldSize);
            length += fieldData.Length;

            if (formatCode == FormatCODE.bFormatLARGE)
                DecodeLargeFormat(new SmartTickInfo(formatCode, formatDataType, fieldSize, fieldId, fieldData));

            return length;
        }

        private static Int32 MinimumFieldSize(ResearchDataTYPE dataType)
        {
            switch (dataType)
            {
                case ResearchDataTYPE.bResearchYNBOOLEAN:
                case ResearchDataTYPE.bResearchBOOLEAN:
                    return 1;
                case ResearchDataTYPE.bResearchLONG:
                case ResearchDataTYPE.bResearchULONG:
                case ResearchDataTYPE.bResearchFLOAT_IEEE:
                case ResearchDataTYPE.bResearchBDATE:
                case ResearchDataTYPE.bResearchBTIME:
                case ResearchDataTYPE.bResearchFLOAT_PE:
                    return 4;
                case ResearchDataTYPE.bResearchDOUBLE:
                    return 8;
                default:
                    return 0;
            }
        }

        private void DecodeLargeFormat(SmartTickInfo tickInfo)
        {
            tickInfo.DataType = DataTYPE.bTypeUnknown;
            Int32 ival = 0;

            if (tickInfo.FieldData.Length < MinimumFieldSize(tickInfo.FormatDataType))
            {
                _ticksInfo.Add(tickInfo);
                return;
            }

            switch (tickInfo.FormatDataType)
            {
                case ResearchDataTYPE.bResearchLONG:
                case ResearchDataTYPE.bResearchULONG:
                    tickInfo.DataType = DataTYPE.bTypeNUMERIC;
                    ival = BitConverter.ToInt32(tickInfo.FieldData, 0);
                    tickInfo.Value.int32Value = IPAddress.NetworkToHostOrder(ival);
                    if (tickInfo.Value.int32Value == 0)
                    {
                        tickInfo.Value.int32Value = FloatConv.BBValMissing;
                    }

                    tickInfo.DataSize = 4;
                    break;
                case ResearchDataTYPE.bResearchFLOAT_IEEE:
                    tickInfo.DataType = DataTYPE.bTypePRICE;
                    float f = FloatConv.NetworkToHostFloat(tickInfo.FieldData);
                    tickInfo.Value.doubleValue = FloatConv.bRound6(f);
                    tickInfo.DataSize = 8;
                    break;
                case ResearchDataTYPE.bResearchYNBOOLEAN:
                    tickInfo.DataType = DataTYPE.bTypeBOOLEAN;
                    switch (tickInfo.FieldData[0])
                    {
                        case 0:
                            tickInfo.Value.stringValue = "N";
                            break;
                        case 1:
                            tickInfo.Value.stringValue = "Y";
                            break;
                    }
                    tickInfo.DataSize = tickInfo.Value.stringValue.Length;
                    break;
                case ResearchDataTYPE.bResearchBOOLEAN:
                    tickInfo.DataType = DataTYPE.bTypeBOOLEAN;
                    switch (tickInfo.FieldData[0])
                    {
                        case 0:
                            tickInfo.Value.stringValue = "F";
                            break;
                        case 1:
                            tickInfo.Value.stringValue = "T";
                            break;
                    }
                    tickInfo.DataSize = tickInfo.Value.stringValue.Length;
                    break;
                case ResearchDataTYPE.bResearchCHAR:
                    tickInfo.DataType = DataTYPE.bTypeSTRING;
                    tickInfo.Value.stringValue = Encoding.ASCII.GetString(tickInfo.FieldData, 0, tickInfo.FieldData.Length);
                    tickInfo.DataSize = tickInfo.Value.stringValue.Length;
                    break;
                case ResearchDataTYPE.bResearchBDATE:
                    tickInfo.DataType = DataTYPE.bTypeDATE;
                    short sVal = BitConverter.ToInt16(tickInfo.FieldData, 0);

                    int year = IPAddress.NetworkToHostOrder(sVal);
                    int month = (int)tickInfo.FieldData[2];
                    int day = (int)tickInfo.FieldData[3];
                    if (year == 0 && month == 0 && day == 0)
                    {
                        tickInfo.Value.dtValue = DateTime.MinValue;
                    }
                    else
                    {
                        tickInfo.Value.dtValue = new DateTime(year, month, day);
                    }
                    tickInfo.DataSize = 4;
                    break;
                case ResearchDataTYPE.bResearchBTIME:
                    tickInfo.DataType = DataTYPE.bTypeTIME;
                    ival = BitConverter.ToInt32(tickInfo.FieldData, 0);
                    int tempTime = IPAddress.NetworkToHostOrder(ival); // Number of seconds since the beginning of the day
                    if (tempTime < 0 || tempTime > 86400) // Time should lie in [0, 24*3600]
                    {
                        Logger.WriteLineIf(TraceLevel.Error,
                                "Invalid time value <" + tempTime + "> in Smarttick for Field Id <" + tickInfo.FieldId + ">");
                    }
                    tickInfo.Value.dtValue = TalrotroDateTime.BlpToCalendar(0, tempTime);
                    tickInfo.DataSize = 4;
                    break;
                case ResearchDataTYPE.bResearchFLOAT_PE:
                    tickInfo.DataType = DataTYPE.bTypePRICE;
                    f = FloatConv.r4ieeeIntel(tickInfo.FieldData);
                    tickInfo.Value.doubleValue = FloatConv.bRound6(f);
                    tickInfo.DataSize = 8;
                    break;
                case ResearchDataTYPE.bResearchDOUBLE:
                    tickInfo.DataType = DataTYPE.bTypePRICE;
                    double val = BitConverter.ToDouble(tickInfo.FieldData, 0);
                    //Reverse the byte order
                    byte[] buf = System.BitConverter.GetBytes(val);
                    System.Array.Reverse(buf);
                    tickInfo.Value.doubleValue = System.BitConverter.ToDouble(buf, 0); ;
                    tickInfo.DataSize = 8;
                    break;

                default:
                    break;
            }

            _ticksInfo.Add(tickInfo);

        }

        //***************************************************************************
        // enums
        //***************************************************************************

        // Major Data TYPE
        public enum DataTYPE
        {
            bTypeUnknown = -1,
            bTypeSTRING  = 1,
            bTypeNUMERIC = 2,
            bTypePRICE  = 3,
            bTypeSECURITY = 4,
            bTypeDATE      = 5,
            bTypeTIME      = 6,
            bTypeDATETIME  = 7,
            bTypeBULK      = 8,
            bTypeMONTHYEAR = 9,
            bTypeBOOLEAN   = 10,
            bTypeISOCODE   = 11
        }
        // Major format CODE
        public enum FormatCODE
        {
            bFormatLARGE = 0,
            bFormatSMALL = 1,
            bFormatCUSTOM= 2
        }
        // Sub-format
        public enum ResearchDataTYPE {
            bResearchBOOLEAN        =  1,
            bResearchCHAR           =  2, // 1-byte character
            bResearchBYTE           =  3, // 8 unsigned bits
            bResearchSHORT          =  5, // 16 signed bits
            bResearchUSHORT         =  6, // 16 unsigned bits
            bResearchLONG           =  7, // 32 signed bits
            bResearchULONG          =  8, // 32 unsigned bits
            bResearchFLOAT_IEEE     =  9, // 32 bit IEEE real*4
            bResearchDOUBLE         = 10, // 64 bit IEEE real*8
            bResearchBTIME          = 11, // 32 bits stating offset from midnight (exchange or db time zone)
            bResearchFLOAT_PE       = 12, // 32 bit Pentium real
            bResearchYNBOOLEAN      = 13, // 64 bits true false string
            bResearchTEXTTOSPEECH   = 14,
            bResearchBDATE          = 15, // 32 bits Year:Month:Day OR could be 16:16, 16:32
            bResearchTKROBJECTID    = 16, // 64 bits
            bResearchLOCALIZEDCHAR  = 17  // 2 bytes character
        }

        //***************************************************************************
        // nested classes:
        //***************************************************************************

        [System.Runtime.InteropServices.StructLayout(
                            System.Runtime.InteropServices.LayoutKind.Explicit)]
        public struct TickValue
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public String stringValue;
            [System.Runtime.InteropServices.FieldOffset(8)]
            public Double doubleValue;
            [System.Runtime.InteropServices.FieldOffset(8)]
            public int int32Value;
            [System.Runtime.InteropServices.FieldOffset(8)]
            public System.DateTime dtValue;
        }
        public class SmartTickInfo
        {
            public DataTYPE DataType;
            public TickValue Value;
            public int DataSize;
            private FormatCODE _formatCode;
            private ResearchDataTYPE _formatDataType;
            private Byte _fieldSize;
            private UInt16 _fieldID;
            private Byte[] _fieldData;

            internal SmartTickInfo(FormatCODE formatCode, ResearchDataTYPE formatDataType, Byte fieldSize, UInt16 fieldID, Byte[] fieldData)
            {
                _formatCode = formatCode;
                _formatDataType = formatDataType;
                _fieldSize = fieldSize;
                _fieldID = fieldID;
                _fieldData = fieldData;
            }

            public FormatCODE FormatCode
            {
                get
                {
                    return _formatCode;
                }
            }

            public ResearchDataTYPE FormatDataType
            {
                get
                {
                    return _formatDataType;
                }
            }

            public Byte FieldSize
            {
                get
                {
                    return _fieldSize;
                }
            }

            public UInt16 FieldId
            {
                get
                {
                    return _fieldID;
                }
            }

            public Byte[] FieldData
            {
                get
                {
                    return _fieldData;
                }
            }
        }
    }
}
