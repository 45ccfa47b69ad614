using System.Collections;
using System;
using System.Net;
using System.Text;
using Talrotro.PriroRa.Util;



//NDGLOBAL_BEGIN
#if !DEBUG
#pragma warning disable 1591
#endif // RELEASE
//NDGLOBAL_END


namespace Talrotro.PriroRa.DataServices
{
    //***************************************************************************
    //*
    //* Class: SelfDescriptionTick
    //*
    //* Description: Processes a ticking response self description
    //*              & it extends AtomicBaseTick class
    //*
    //* Member function(s): DecodeTick
    //*
    /// <summary>
    /// Self Description Tick is used by the TickDecoder to convert the raw data bytes into SelfDescriptionTick Information
    /// </summary>
    //***************************************************************************

    internal class SelfDescriptionTick : AtomicBaseTick
    {
        //***************************************************************************
        // private fields:
        //***************************************************************************
        private SelfDescriptionField[] _selfDescriptionFields;


        public SelfDescriptionTick(long subscriptionStreamIdentifier) : base (subscriptionStreamIdentifier)
        {

        }



        public SelfDescriptionField[] SelfDescriptionFieldData
        {
            get
            {
                return _selfDescriptionFields;
            }
        }


        private int DecodeFieldDataType(ushort rawField)
        {
            return (int)(rawField >> 11);
        }


        private bool IsFieldArrayBitOn(ushort rawField)
        {
            if ((rawField & 0x0400) == 0x0400)
            {
                return true;
            }
            return false;


        }
        private bool IsFieldExtensionBitOn(ushort rawField)
        {
            if ((rawField & 0x0200) == 0x0200)
            {
                return true;
            }
            return false;
        }
        private int smartFieldLength(ushort rawField)
        {
            return rawField &= 0x01FF;
        }
        private bool IsNull(uint rawField)
        {
            if ((rawField & 0x00800000u) == 0x00800000u)
                return true;
            return false;
        }

        internal override void DecodeTick(Talrotro.PriroRa.Util.HostOrderReader reader)
        {
            ArrayList selfDescriptionFields = new ArrayList();

            while (TotalTickLengthInBytes > 0)
            {
                ushort tf = reader.ReadUInt16();
                TotalTickLengthInBytes = TotalTickLengthInBytes - 2;
                bool isFieldExtensionOn = IsFieldExtensionBitOn(tf);
                bool isFieldArrayOn = IsFieldArrayBitOn(tf);
                SelfDescriptionField.SmartFieldResearchType smartFieldResearchType = (SelfDescriptionField.SmartFieldResearchType)DecodeFieldDataType(tf);
                int smartFieldDataLength = Math.Max(smartFieldLength(tf) - 4, 0);
                ushort fieldId = reader.ReadUInt16();
                TotalTickLengthInBytes = TotalTickLengthInBytes - 2;
                bool isNull = false;
                if (isFieldExtensionOn)
                {
                    uint je = reader.ReadUInt32();
                    isNull = IsNull(je);
                    TotalTickLengthInBytes = TotalTickLengthInBytes - 4;
                }
                byte[] fieldData = reader.ReadBytes(smartFieldDataLength);
                TotalTickLengthInBytes = TotalTickLengthInBytes - smartFieldDataLength;
                SelfDescriptionField tickInfo = new SelfDescriptionField(smartFieldResearchType, isFieldArrayOn, isFieldExtensionOn, isNull, fieldId, fieldData);
                DecodeFieldData(tickInfo, isNull);
                selfDescriptionFields.Add(tickInfo);
            }
            this._selfDescriptionFields = new SelfDescriptionField[selfDescriptionFields.Count];
            _selfDescriptionFields = (SelfDescriptionField[])selfDescriptionFields.ToArray(typeof(SelfDescriptionField));
        }

        public void DecodeFieldData(SelfDescriptionField tickInfo, bool isNull)
        {
            tickInfo.DataType = SmartTick.DataTYPE.bTypeUnknown;
            int ival = 0;

            

            switch (tickInfo.ResearchDataType)
            {
                case SelfDescriptionField.SmartFieldResearchType.bResearchLONG:
                case SelfDescriptionField.SmartFieldResearchType.bResearchULONG:
                    tickInfo.DataType = SmartTick.DataTYPE.bTypeNUMERIC;
                    if (isNull || tickInfo.FieldData.Length < 4){
                        tickInfo.Value.int32Value = FloatConv.BBValMissing;
                    }
                    else{
                        ival = BitConverter.ToInt32(tickInfo.FieldData, 0);
                        tickInfo.Value.int32Value = IPAddress.NetworkToHostOrder(ival);
                        if (tickInfo.Value.int32Value == 0){
                            tickInfo.Value.int32Value = FloatConv.BBValMissing;
                        }
                        tickInfo.DataSize = 4;
                    }
                    break;
                case SelfDescriptionField.SmartFieldResearchType.bResearchFLOAT_IEEE:
                    tickInfo.DataType = SmartTick.DataTYPE.bTypePRICE;
                    if (isNull || tickInfo.FieldData.Length < 4){
                        tickInfo.Value.doubleValue = FloatConv.BBValMissing;
                    }
                    else{
                        float f = FloatConv.NetworkToHostFloat(tickInfo.FieldData);
                        if (tickInfo.FieldIdentifier == 94 || tickInfo.FieldIdentifier == 108){
                            tickInfo.Value.doubleValue = FloatConv.bRoundVWAP(f);
                        }
                        else{
                            tickInfo.Value.doubleValue = FloatConv.bRound6(f);
                        }
                        tickInfo.DataSize = 8;
                    }
                    break;
                case SelfDescriptionField.SmartFieldResearchType.bResearchCHAR:
                case SelfDescriptionField.SmartFieldResearchType.bResearchSTRING:
                    tickInfo.DataType = SmartTick.DataTYPE.bTypeSTRING;
                    tickInfo.Value.stringValue = Encoding.ASCII.GetString(tickInfo.FieldData, 0, tickInfo.FieldData.Length);
                    tickInfo.DataSize = tickInfo.Value.stringValue.Length;
                    break;
                case SelfDescriptionField.SmartFieldResearchType.bResearchDOUBLE_IEEE:
                    tickInfo.DataType = SmartTick.DataTYPE.bTypePRICE;
                    if (isNull || tickInfo.FieldData.Length < 8){
                        tickInfo.Value.doubleValue = FloatConv.BBValMissing;
                    }
                    else{
                        Double d = BitConverter.ToDouble(tickInfo.FieldData, 0);
                        //Reverse the byte order
                        byte[] buf = System.BitConverter.GetBytes(d);
                        System.Array.Reverse(buf);
                        tickInfo.Value.doubleValue = System.BitConverter.ToDouble(buf, 0); ;
                        tickInfo.DataSize = 8;
                    }
                        break;
                case SelfDescriptionField.SmartFieldResearchType.bResearchUCHAR:
                case SelfDescriptionField.SmartFieldResearchType.bResearchSHORT:
                case SelfDescriptionField.SmartFieldResearchType.bResearchUSHORT:
                    break;
            }
        }
    }

}
