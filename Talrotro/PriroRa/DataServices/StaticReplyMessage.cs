using System;
using System.IO;
using System.Text;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    /// <summary>
    /// data from the static cache of the BBComm BPS process
    /// </summary>
    [ServiceCode(37)]
    internal sealed class StaticReplyMessage : ServerResponse
    {
        /// <summary>
        /// Code page 0 selects the runtime's default encoding, so the decoded text can differ
        /// between machines.
        /// </summary>
        private static Encoding DefaultEncoding = System.Text.Encoding.GetEncoding(0);

        private int _cntSecurities;
        private int _cntFields;
        private string[,] _fieldValues;


        /// <summary>
        /// Structure of the static reply message:
        /// 
        /// Records Count(4 bytes integer)
        /// Fields Count (4 bytes integer)
        /// Values (n count, Strings terminated by a 0 char)
        /// 
        /// 
        /// </summary>
        public StaticReplyMessage()
        {
            _fieldValues = new string[0, 0];
        }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            _cntSecurities = reader.ReadInt32();
            // With no records the field count is not read, FieldsCount stays 0 and FieldValues
            // stays the empty 0x0 array.
            if (_cntSecurities <= 0) {
                return;
            }
            _cntFields = reader.ReadInt32();

            // remaining body consists of the strings
            bodyLen -= sizeof(Int32) * 2;
            // The product is taken as long so large counts cannot overflow. Each value needs at
            // least one byte, so 3 securities with 4 fields need at least 12 bytes.
            if (_cntFields < 0 || (long)_cntSecurities * _cntFields > bodyLen) {
                throw new MessageDeserializationException("Security/Field count specified in protocol exceeds message body. Field Count:{0} Securities Count:{1} Body length:{2}", FieldsCount, SecuritiesCount, bodyLen);
            }
            // just grab the bytes into an array and parse it into strings
            byte[] bbcommStrings = reader.ReadBytes(bodyLen);
            // bodyLen already excludes the two 4-byte counts here.
            string[] seperatedStrings = BbcommStringSplit(bbcommStrings);

            this._fieldValues = new string[this.SecuritiesCount, this.FieldsCount];

            // Values are laid out row by row: value i goes to security i / FieldsCount and field i
            // % FieldsCount, so with 4 fields value 9 lands at [2,1]. Values that were never
            // received stay null.
            for (int i = 0; i < seperatedStrings.Length; i++) {
                _fieldValues[i/this.FieldsCount, i%this.FieldsCount] = seperatedStrings[i];
            }
        }

        /// <summary>
        /// takes a byte array of BBComm formated null terminated strings
        /// and parses returns a string array of just the string content;
        /// </summary>
        /// <param name="messageData"></param>
        /// <returns></returns>
        private string[] BbcommStringSplit(byte[] messageData)
        {
            // cnt stores the number of strings seperated using a null char as the seperator; 
            int countSentAndReceived = this.SecuritiesCount * this.FieldsCount;
            // Sized to the expected count, so if fewer strings arrive the trailing entries stay
            // null.
            string[] seperatedStrings = new string[countSentAndReceived];

            MemoryStream memStream = new MemoryStream();
            try {
                int cnt = 0;
                for (int contentByte = 0; contentByte < messageData.Length; contentByte++) {
                    // seperator (or end of string, which self terminated)
                    if (messageData[contentByte] == 0x00 || contentByte >= messageData.Length - 1) {
                        if (messageData[contentByte] != 0x00) {
                            memStream.WriteByte(messageData[contentByte]);
                        }
                        
                        memStream.Position = 0;

                        // Extra strings are counted but not stored. The count check after the loop
                        // rejects them.
                        if (cnt < countSentAndReceived) {
                            seperatedStrings[cnt] = DefaultEncoding.GetString(memStream.GetBuffer(), 0, (int)memStream.Length);
                        }
                        cnt++;
                        memStream.Close();

                        // Each string gets a fresh stream, so bytes from one value never carry
                        // into the next.
                        memStream = new MemoryStream();
                    }
                    else {
                        // character is part of the string capture it into memStream
                        memStream.WriteByte(messageData[contentByte]);
                    }
                }

                if (cnt > countSentAndReceived) {
                    throw new MessageDeserializationException("Security/Field count specified in protocol doesn't match obeserved values. Field Count:{0} Securities Count:{1} Values counted in packet:{2}", FieldsCount, SecuritiesCount, cnt);
                }
            }
            finally {
                // This also closes the last stream when the count check throws.
                if (memStream != null) {
                    memStream.Close();
                }
            }

            return seperatedStrings;
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            throw new NotImplementedException();
        }

        public int SecuritiesCount { get { return this._cntSecurities; } }
        public int FieldsCount { get { return this._cntFields; } }

        /// <summary>
        /// the fieldvalues strings are stored such that accessing value
        /// [m,n] where m is the security and n is the field
        /// 
        /// * this structure is strictly tied to how the backend organizes the memory
        /// * returned from the Static process 
        /// </summary>
        public string[,] FieldValues { get { return _fieldValues; } }

    }
}
