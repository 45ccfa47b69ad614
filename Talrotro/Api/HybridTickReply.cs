/*
 * Bundles a classic tick reply and a smart tick reply into one reply. Its monitor ID, securities
 * and tick type come from the classic part, and both parts stay reachable through read-only
 * properties.
 */
using System;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api
{
    public class HybridTickReply : BaseTickReply
    {
        private readonly ClassicTickReply _classicTick;
        private readonly SmartTickReply _smartTick;

        /// <summary>
        /// A null classicTick throws as soon as its members are read for the base call; smartTick
        /// is stored without a check.
        /// </summary>
        internal HybridTickReply(ClassicTickReply classicTick,
                                 SmartTickReply smartTick)
            : base(
            classicTick.MonitorId,
            classicTick.Securities.ToArray(),
            (int) classicTick.Tick_type)
        {
            _classicTick = classicTick;
            _smartTick = smartTick;

            _replyType = ReplyType.HybridTickReply;
        }

        [CLSCompliant(false)]
        public ClassicTickReply ClassicTick
        {
            get { return _classicTick; }
        }

        [CLSCompliant(false)]
        public SmartTickReply SmartTick
        {
            get { return _smartTick; }
        }

        [CLSCompliant(false)]
        public override BaseTickReply GetBaseTickReply()
        {
            return this;
        }
    }
}
