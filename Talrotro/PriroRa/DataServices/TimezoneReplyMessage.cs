/*
 * Parses a SECURITY_DATA server reply whose body is an int index followed by ASCII digits. Those
 * digits give a seconds offset, which the read-only property exposes.
 */
using System;
using System.Text;

using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(BBCommProtocol.ServiceCode.SECURITY_DATA)]
    internal sealed class TimezoneReplyMessage : ServerResponse
    {
        private int _timeAdjustmentFromNYCInSeconds;

        public TimezoneReplyMessage( ) : base( 0, (int)BBCommProtocol.ServiceCode.SECURITY_DATA) { }


        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            // the real timezone length has an index + ascii.. we only want the ascii portion... skip the index int

            int index = reader.ReadInt32();
            // If the index is zero or negative, the text is never read and the offset stays 0.
            if (index > 0)
            {
                // The index took four body bytes, so bodyLen 9 leaves 5 text bytes such as
                // "-3600".
                byte[] realBytes = reader.ReadBytes(bodyLen - 4);
                string time = System.Text.Encoding.ASCII.GetString(realBytes, 0, realBytes.Length);
                try
                {
                    _timeAdjustmentFromNYCInSeconds = Convert.ToInt32(time);
                }
                catch
                {
                    // Text that Convert.ToInt32 rejects, such as empty, non-numeric or
                    // out-of-range text, is stored as Int32.MinValue.
                    _timeAdjustmentFromNYCInSeconds = Int32.MinValue;
                }
            }
        }

        public int SecondsFromNYCMidnight
        {
            get { return _timeAdjustmentFromNYCInSeconds; }
        }
    }
}
