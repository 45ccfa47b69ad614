namespace Talrotro.PriroRa.DataServices.MetaData
{
    /// <summary>
    /// Tick encoding format. The values 0 and 1 are fixed codes.
    /// </summary>
    enum TickFormat
    {
        SmartTick = 0,
        ClassicTick = 1,
    }

    /// <summary>
    /// Tick type codes as sent by the service. The numbering has gaps, for example 36 to 38 and 53
    /// to 65, so a value cast from the wire may not match any member. Code that switches on it
    /// needs a default branch.
    /// </summary>
    enum TickType
    {
        /// <summary>
        /// The trailing comments mark how often each tick arrives and when, for example outside
        /// normal market hours. Ticks marked HIGH FREQ are the ones to watch for throughput.
        /// </summary>
        bTickTRADE = 1, // LOW FREQ: outside normal market hours
        /// <summary>
        /// A BID tick with an empty size means the price is to be deleted, not updated to zero.
        /// </summary>
        bTickBID = 2, // HIGH FREQ: as empty size = delete price
        bTickASK = 3, // HIGH FREQ: additional price for TAKE column
        bTickHIT = 4, // LOW FREQ:
        bTickTAKE = 5, // LOW FREQ
        bTickSETTLE = 6, // LOW FREQ: outside normal market hours
        bTickVOLUME = 7, // LOW FREQ: outside normal market hours
        bTickOPEN_INTEREST = 8, // LOW FREQ: outside normal market hours
        bTickHIGH = 9, // LOW FREQ: outside normal market hours
        bTickLOW = 10, // LOW FREQ: outside normal market hours
        bTickBID_YIELD = 11,
        bTickASK_YIELD = 12,
        bTickLimitDifferential = 13,
        bTickBT_LAST_RECAP = 14,
        bTickOpeningRangeBid = 15,
        bTickOpeningRangeAsk = 16,
        bTickOpeningRangeTrade = 17,
        bTickClosingRangeBid = 18,
        bTickClosingRangeAsk = 19,
        bTickClosingRangeTrade = 20,
        bTickSummary = 21,
        bTickReportedOutOfOrderTrade = 22,
        bTickModification = 23,
        bTickIndexForBlockTrades = 24,
        bTickIndexForSectorIndicies = 25,
        bTickIndexMoneyFlowUnderlying = 26,
        bTickNEWS_STORY = 27,
        bTickMarketStateDefinedByOpCloBit = 28,
        bTickBID_MKT_MAKER = 29,
        bTickASK_MKT_MAKER = 30,
        bTickBID_BEST = 31, // HIGH FREQ: all the columns are correct
        bTickASK_BEST = 32, // HIGH FREQ: only PRICE is correct
        bTickBidVolumeOfLastBidPriceSent = 33,
        bTickAskVolumeOfLastAskPriceSent = 34,
        bTickBT_MID_PRICE = 35,
        bTickBT_LSE_LAST = 39,
        bTickNEW_MKT_DAY = 43,
        bTickCANCEL_CORRECT = 44,
        bTickOPEN = 45, // Talrotro indicator
        bTickBT_BID_RECAP = 46,
        bTickBT_ASK_RECAP = 47,
        bTickMKT_INDICATOR = 48, // Talrotro indicator
        bTickBT_MKT_TURN = 49,
        bTickVOLUME_UPDATE = 50, // Talrotro indicator
        bTickBT_SEC_BID = 51,
        bTickBT_SEC_ASK = 52,
        bTickTICK_NUM = 66, // Talrotro indicator
        bTickTIME = 67, // Talrotro indicator
        bTickBID_LIFT = 74, // HIGH FREQ
        bTickASK_LIFT = 75, // HIGH FREQ
        bTickPRICE_UPDATE = 90, // Talrotro indicator
        bTickVWAP = 94, // Talrotro indicator
        bTickPrePostBestBidTick = 102,
        bTickPrePostBestAskTick = 103,
        bTickHighRecapPrePost = 109,
        bTickLowRecapPrePost = 110,
        bTickMIN_LIMIT = 111, // LOW FREQ
        bTickMAX_LIMIT = 112, // LOW FREQ
        bTickTHEO_PRICE = 113, // Talrotro indicator
        bTickMIN_LIMIT_OUT_OF_SESSION = 114, // LOW FREQ: outside normal market hours
        bTickMAX_LIMIT_OUT_OF_SESSION = 115, // LOW FREQ: outside normal market hours
        bTickBID_WEIGHTED_AVG_SPREAD = 116,
        bTickASK_WEIGHTED_AVG_SPREAD = 117,
        bTickTRADING_PERIOD = 118, // Talrotro indicator
        bTickNYSE_LIQUIDITY_BID = 119, // Talrotro indicator
        bTickNYSE_LIQUIDITY_ASK = 120, // Talrotro indicator
        bTickPRE_POST_MARKET = 121, // Talrotro indicator
        bTickINDICATIVE_BID = 123,
        bTickINDICATIVE_ASK = 124,
        bTickEVAL_JAPANESE = 125, // LOW FREQ: outside normal market hours
        /// <summary>
        /// The SMART range from 127 to 136 belongs to the SmartTick format. Several of these codes
        /// have no named meaning here.
        /// </summary>
        bTickSMART = 127,
        bTickSMART128 = 128,
        bTickSMART129 = 129,
        bTickSMART130 = 130,
        bTickSMART_QUOTE = 131,
        bTickSMART132 = 132,
        bTickBUY_SELL_INFO = 133,
        bTickSMART134 = 134,
        bTickSMART135 = 135,
        bTickSmart136 = 136,
        bTickHIGH_YIELD = 150,
        bTickLOW_YIELD = 151,
        bTickYIELD = 152,
        bTickAT_TRADE = 153,
        bTickSETS_MID_PRICE = 154,
        bTick_API_INTERNAL = 155,
        bTickMARKET_DEPTH = 156,
        bTickALL_PRICE = 157,
        bTickMAN_TRADE_WITH_SIZE = 158,
        /// <summary>
        /// A raw tick whose type the decoder doesn't know; no tick type on the wire is 0.
        /// </summary>
        bTickUNKNOWN = 0,
    }
}
