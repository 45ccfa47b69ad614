/*
 * Decodes a reference-data ticker lookup reply. It reads a ticker count and a result code, then
 * one Int32 flag and one Int32 id type per ticker. ASCII strings separated by zero bytes follow,
 * holding every name, then every unique id, then optionally a token.
 */
using System;
using System.Text;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode((Byte)DataServiceProtocolServiceCodes.DataServiceReferenceData)]
    internal sealed class TickerLookupReplyMessage : ServerResponse
    {
        private int _numTickers;
        private int _rcode;
        private int[] _flags;
        private int[] _idtype;
        private string[] _names;
        private string[] _unique;
        private string _token;

        public TickerLookupReplyMessage()
        {
            this._flags = new int[0];
            this._idtype = new int[0];
            this._names = new string[0];
            this._unique = new string[0];            
        }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            this._numTickers = reader.ReadInt32();
            this._rcode = reader.ReadInt32();
            // Each ticker needs at least 8 bytes for its flag and id type, so a count above that
            // limit, or below zero, is rejected before any array is sized from it.
            if (this._numTickers < 0 || this._numTickers > (bodyLen - (int)reader.BaseStream.Position) / (sizeof(Int32) * 2)) {
                throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("TickerLookup ticker count {0} exceeds body length {1}", this._numTickers, bodyLen));
            }
            this._flags = new int[this._numTickers];

            for (int i = 0; i < this._flags.Length; i++) {
                this._flags[i] = reader.ReadInt32();
            }

            this._idtype = new int[this._numTickers];

            for (int i = 0; i < this._idtype.Length; i++) {
                this._idtype[i] = reader.ReadInt32();
            }

            int positionAfterIdType = (int)reader.BaseStream.Position;

            byte[] dataBytes = reader.ReadBytes(bodyLen - positionAfterIdType);
            string strTickerData = Encoding.ASCII.GetString(dataBytes);
            // Splitting on zero bytes leaves an empty last element after the final terminator. At
            // least twice the ticker count of strings is expected; fewer would make the indexing
            // below throw.
            string[] strData = strTickerData.Split('\x0');

            this._names = new string[this._numTickers];

            for (int i = 0; i < this._numTickers; i++) {
                this._names[i] = strData[i];
            }

            this._unique = new string[this._numTickers];

            int cnt = this._names.Length;
            if (cnt > -1) {

                for (int i = 0; i < this._numTickers; i++) {
                    // Unique ids follow the names, so with 2 tickers they sit at indexes 2 and 3.
                    this._unique[i] = strData[cnt + i];
                }
                cnt += this._unique.Length;
            }
            else {
                cnt += 1;
            }

            // A token is taken only when exactly two elements remain, the token and the empty
            // tail. With 2 tickers and 6 elements, cnt is 4 and strData[4] becomes the token.
            if ((strData.Length - cnt) == 2) {
                this._token = strData[cnt];
            }
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            throw new NotImplementedException();
        }
    }
}
