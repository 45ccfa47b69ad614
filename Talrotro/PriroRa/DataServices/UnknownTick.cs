/*
 * Reads a tick of unrecognised type as raw bytes: a fixed 16-byte body, then, when bit 27 of the
 * monitor ID is set, a 4-byte flag block whose second byte counts further 4-byte words.
 */
using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    internal class UnknownTick : BaseTick
    {
        private readonly int LongTickBit = 1 << 27;

        public byte[] TickData = new byte[0];
        public byte[] LongFlags = new byte[0];
        public byte[] LongData = new byte[0];

        public UnknownTick(int monid, int type)
        {
            _monitorID = monid;
            _tickType = (TickType)type;
        }

        internal override void DecodeTick(HostOrderReader reader)
        {
            TickData = reader.ReadBytes(16);

            if ((MonitorID & LongTickBit) != 0)
            {
                LongFlags = reader.ReadBytes(4);
                // For example, a second flag byte of 3 reads 12 more bytes; a short flag read
                // gives zero.
                int bytes = LongFlags.Length > 1 ? LongFlags[1] * 4 : 0;
                if (bytes > 0)
                {
                    LongData = reader.ReadBytes(bytes);
                }
            }
        }
    }
}
