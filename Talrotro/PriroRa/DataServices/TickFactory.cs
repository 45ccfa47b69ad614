/*
 * Turns a numeric tick type code into the matching tick object. The second CreateTick overload
 * first checks the smart-data flag, using IsPureSmartTick, to decide on a HybridTick. Otherwise it
 * picks a class from the code with a switch. The first overload builds a self-describing tick for
 * a subscription stream instead.
 */
using Talrotro.PriroRa.DataServices.MetaData;

namespace Talrotro.PriroRa.DataServices
{
    internal sealed class TickFactory
    {
        /// <summary>
        /// Always returns a SelfDescriptionTick, typed as AtomicBaseTick, with its Time and
        /// FormatCode set from the arguments.
        /// </summary>
        internal static AtomicBaseTick CreateTick(long subscriptionStreamIdentifier, int time, AtomicBaseTick.TickFormatType formatCode)
        {
            SelfDescriptionTick tick = new SelfDescriptionTick(subscriptionStreamIdentifier);
            tick.Time = time;
            tick.FormatCode = formatCode;
            return tick;
        }

        /// <summary>
        /// hasSmartData only matters for codes that are neither pure smart types nor 156, 94 or
        /// 155. Every other code is classified by the switch alone, whatever the flag is.
        /// </summary>
        static internal BaseTick CreateTick(int monid, int type, bool hasSmartData)
        {
            // Example: a bTickSMART code with hasSmartData true makes IsPureSmartTick return true,
            // so this branch is skipped and the switch returns a SmartTick.
            if (hasSmartData && !IsPureSmartTick(type) && type != 156 && type != 94 && type != 155)
            {
                return new HybridTick(monid, type);
            }

            // The switch casts the raw int to TickType. Codes with no case label reach the default
            // branch.
            switch ((TickType)type)
            {
                case TickType.bTickTRADE:
                case TickType.bTickBID:
                case TickType.bTickASK:
                case TickType.bTickHIT:
                case TickType.bTickTAKE:
                case TickType.bTickSETTLE:
                case TickType.bTickVOLUME:
                case TickType.bTickHIGH:
                case TickType.bTickLOW:
                case TickType.bTickBID_YIELD:
                case TickType.bTickASK_YIELD:
                case TickType.bTickBT_MID_PRICE:
                case TickType.bTickBT_LSE_LAST:
                    return new ClassicTick(monid, type);

                case TickType.bTickSMART:
                case TickType.bTickSMART_QUOTE:
                case TickType.bTickBUY_SELL_INFO:
                case TickType.bTickSmart136:
                    return new SmartTick(monid, type);

                case TickType.bTickMARKET_DEPTH:
                    return new MarketDepthTick(monid, type);

                // This second group also yields ClassicTick, exactly as the first group does.
                case TickType.bTickYIELD:
                case TickType.bTickOPEN:
                case TickType.bTickMKT_INDICATOR:
                case TickType.bTickVOLUME_UPDATE:
                case TickType.bTickBT_SEC_BID:
                case TickType.bTickBT_SEC_ASK:
                case TickType.bTickPRICE_UPDATE:
                case TickType.bTickVWAP:
                case TickType.bTickMIN_LIMIT:
                case TickType.bTickMAX_LIMIT:
                case TickType.bTickTHEO_PRICE:
                case TickType.bTickMIN_LIMIT_OUT_OF_SESSION:
                case TickType.bTickMAX_LIMIT_OUT_OF_SESSION:
                case TickType.bTickBID_WEIGHTED_AVG_SPREAD:
                case TickType.bTickASK_WEIGHTED_AVG_SPREAD:
                case TickType.bTickTRADING_PERIOD:
                case TickType.bTickNYSE_LIQUIDITY_BID:
                case TickType.bTickNYSE_LIQUIDITY_ASK:
                case TickType.bTickPRE_POST_MARKET:
                case TickType.bTickINDICATIVE_BID:
                case TickType.bTickINDICATIVE_ASK:
                case TickType.bTickEVAL_JAPANESE:
                case TickType.bTickHIGH_YIELD:
                case TickType.bTickLOW_YIELD:
                case TickType.bTickAT_TRADE:
                case TickType.bTickSETS_MID_PRICE:
                case TickType.bTickMAN_TRADE_WITH_SIZE:
                    return new ClassicTick(monid, type);

                // Unmatched codes still produce an object, never null or an exception, so callers
                // always receive a BaseTick.
                default:
                    return new UnknownTick(monid, type);
            }
        }

        /// <summary>
        /// Returns true only for the listed smart codes. bTickSMART128–135 are counted as pure here
        /// even though CreateTick's switch has no case for them.
        /// </summary>
        static internal bool IsPureSmartTick(int type)
        {
            bool isPure = false;
            switch ((TickType)type)
            {
                case TickType.bTickSmart136:
                case TickType.bTickSMART:
                case TickType.bTickSMART_QUOTE:
                case TickType.bTickSMART128:
                case TickType.bTickSMART129:
                case TickType.bTickSMART130:
                case TickType.bTickSMART132:
                case TickType.bTickBUY_SELL_INFO:
                case TickType.bTickSMART134:
                case TickType.bTickSMART135:
                    isPure = true;
                    break;
            }
            return isPure;
        }
    }
}
