namespace Talrotro.Api.Replies.RulesEngine
{
    /// <summary>
    /// Reference ids of the realtime fields the rules engine fills (the field table's ids). The
    /// ids the code names elsewhere stand as it names them: LAST_PRICE 1, BID 2, ASK 3, MID 35,
    /// LAST_TRADE 45, PRICE_CLOSE 53, PRICE_ADJUST 127, SIZE_LAST_TRADE 1017, ASK_SIZE 1018,
    /// BID_SIZE 1019; the others are chosen here, from 2001 up, and the shipped field table uses
    /// the same ids.
    /// </summary>
    internal static class EDFieldIds
    {
        public const int DFE_APS_IS_YIELD_ASK = 2001;
        public const int DFE_ASK = 3;
        public const int DFE_ASK2 = 2002;
        public const int DFE_ASK_POS_NEG = 2003;
        public const int DFE_ASK_REALTIME = 2004;
        public const int DFE_ASK_SIZE = 1018;
        public const int DFE_ASK_SIZE2 = 2005;
        public const int DFE_ASK_SIZE_REALTIME = 2006;
        public const int DFE_ASK_SPREAD = 2007;
        public const int DFE_AT_TRADE = 2008;
        public const int DFE_AT_TRADE_PRE = 2009;
        public const int DFE_AT_TRADE_SIZE = 2010;
        public const int DFE_AT_TRADE_SUM = 2011;
        public const int DFE_BEST_ASK_RELEVANT_MM_SEC = 2012;
        public const int DFE_BEST_ASK_RELEVANT_MM_SIZE = 2013;
        public const int DFE_BEST_BID_RELEVANT_MM_SEC = 2014;
        public const int DFE_BEST_BID_RELEVANT_MM_SIZE = 2015;
        public const int DFE_BID = 2;
        public const int DFE_BID2 = 2016;
        public const int DFE_BID_POS_NEG = 2017;
        public const int DFE_BID_REALTIME = 2018;
        public const int DFE_BID_SIZE = 1019;
        public const int DFE_BID_SIZE2 = 2019;
        public const int DFE_BID_SIZE_REALTIME = 2020;
        public const int DFE_BID_SPREAD = 2021;
        public const int DFE_BPS_IS_YIELD_BID = 2022;
        public const int DFE_BTMID_PRICE = 2023;
        public const int DFE_BTMID_PRICE_PRE = 2024;
        public const int DFE_DATA_STREAMS = 2025;
        public const int DFE_DAY_VOLWEIGHT_PRICE = 2026;
        public const int DFE_EVALUATED_JAPAN_INDIC = 2027;
        public const int DFE_EXCHANGE_TRADING_PERIOD = 2028;
        public const int DFE_HIGH = 2029;
        public const int DFE_HIGH2 = 2030;
        public const int DFE_HIGH_REALTIME = 2031;
        public const int DFE_INDICATED_ASK2 = 2032;
        public const int DFE_INDICATED_BID2 = 2033;
        public const int DFE_LAST_DAY_VOLUME = 2034;
        public const int DFE_LAST_PRICE = 1;
        public const int DFE_LAST_PRICE2 = 2035;
        public const int DFE_LAST_PRICE_EXCHANGE = 2036;
        public const int DFE_LAST_PRICE_POS_NEG = 2037;
        public const int DFE_LAST_TRADE = 45;
        public const int DFE_LAST_TRADE_SIZE = 1017;
        public const int DFE_LAST_TRADE_TIME = 2038;
        public const int DFE_LIMIT_DOWN = 2039;
        public const int DFE_LIMIT_DOWN_OFF_HRS = 2040;
        public const int DFE_LIMIT_UP = 2041;
        public const int DFE_LIMIT_UP_OFF_HRS = 2042;
        public const int DFE_LOW = 2043;
        public const int DFE_LOW2 = 2044;
        public const int DFE_LOW_REALTIME = 2045;
        public const int DFE_MARKET_MAKER_INDIC = 2046;
        public const int DFE_MARKET_MAKER_INDIC2 = 2047;
        public const int DFE_MID_PRICE = 35;
        public const int DFE_NET_CHANGE_EXTERNALLY_REPORTED = 2048;
        public const int DFE_NET_CHANGE_EXTERNALLY_REPORTED_24 = 2049;
        public const int DFE_NYSE_LIQUIDITY_INDICATIVE_ASK = 2050;
        public const int DFE_NYSE_LIQUIDITY_INDICATIVE_ASK_AMOUNT = 2051;
        public const int DFE_NYSE_LIQUIDITY_INDICATIVE_BID = 2052;
        public const int DFE_NYSE_LIQUIDITY_INDICATIVE_BID_AMOUNT = 2053;
        public const int DFE_ORIGINAL_ASK = 2054;
        public const int DFE_ORIGINAL_BID = 2055;
        public const int DFE_PERCENT_CHANGE_EXTERNALLY_REPORTED = 2056;
        public const int DFE_PERCENT_CHANGE_EXTERNALLY_RPTED_24 = 2057;
        public const int DFE_PMC_ASK_TIME = 2058;
        public const int DFE_PREV_ASK = 2059;
        public const int DFE_PREV_BID = 2060;
        public const int DFE_PRICE_ADJUST = 127;
        public const int DFE_PRICE_CHANGE_NET_RT = 2061;
        public const int DFE_PRICE_CHANGE_NET_RT_POS_NEG = 2062;
        public const int DFE_PRICE_CLOSE = 53;
        public const int DFE_PRICE_CLOSE_REALTIME = 2063;
        public const int DFE_SEC_MARKET_TRADING_INDIC = 2064;
        public const int DFE_SEC_SECURITY_QUOTATION = 2065;
        public const int DFE_SETTLE_PRICE = 2066;
        public const int DFE_SUBJECT_TO_SPLIT_ADJ = 2067;
        public const int DFE_THEO_PRICE = 2068;
        public const int DFE_THEO_PRICE_SIZE = 2069;
        public const int DFE_TRADING_STATUS = 2070;
        public const int DFE_VOLUME = 2071;
        public const int DFE_VOLUME2 = 2072;
        public const int DFE_WVWAP_SIZE = 2073;
        public const int DFE_YLD_YTM_ASK = 2074;
        public const int DFE_YLD_YTM_ASK_CLOCAL = 2075;
        public const int DFE_YLD_YTM_ASK_CLOCAL_24 = 2076;
        public const int DFE_YLD_YTM_ASK_OSFILTERED = 2077;
        public const int DFE_YLD_YTM_ASK_POS_NEG = 2078;
        public const int DFE_YLD_YTM_ASK_REALTIME = 2079;
        public const int DFE_YLD_YTM_BID = 2080;
        public const int DFE_YLD_YTM_BID2 = 2081;
        public const int DFE_YLD_YTM_BID_CLOCAL_POS_NEG_24 = 2082;
        public const int DFE_YLD_YTM_BID_OSFILTERED = 2083;
        public const int DFE_YLD_YTM_BID_POS_NEG = 2084;
        public const int DFE_YLD_YTM_BID_REALTIME = 2085;
    }
}
