/*
 * Holds one message option as a type, a length and a raw data block. V1Header writes these to the
 * stream, and V1Message sums their lengths.
 */
using System;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.PriroRaProtocol
{
	public class MessageOption
	{
        private OptionType _optionType;
        private Int16 _optionLength;
        private byte[] _optionData;

        /// <summary>
        /// The unsigned length is cast to Int16, so values above 32767 come out negative. For
        /// example, 40000 is stored as -25536.
        /// </summary>
        public MessageOption(OptionType optionType, UInt16 optionLength, byte[] optionData)
        {
            this._optionType = optionType;
            this._optionLength = (short)optionLength;
            this._optionData = optionData;
        }

        #region Properties
        public OptionType OptionType
        {
            get { return _optionType; }
            set { _optionType = value; }
        }
        /// <summary>
        /// This value is written as is and summed by V1Message. It is not derived from the size of
        /// OptionData.
        /// </summary>
        public Int16 OptionLength
        {
            get { return _optionLength; }
            set { _optionLength = value; }
        }
        public byte[] OptionData
        {
            get { return _optionData; }
            set { _optionData = value; }
        } 
        #endregion
    }
}
