namespace Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums {
    /// <summary>
    /// Bits of a header's Api_flags that tell which of its values hold; the values are chosen
    /// here, one bit each.
    /// </summary>
    internal enum eAPI_HEADER_FLAGS : uint {
        eAPI_HEADER_PRICE_VALID = 0x01,
        eAPI_HEADER_BID_VALID = 0x02,
        eAPI_HEADER_ASK_VALID = 0x04,
        eAPI_HEADER_INTRADAY_ADJUSTMENT_VALID = 0x08,
        eAPI_HEADER_USE_PREV_CLOSE = 0x10,
        eAPI_HEADER_IS_STATIC = 0x20,
        eAPI_HEADER_IS_INDICATIVE_QUOTE = 0x40,
        eAPI_HEADER_BID_IS_INDICATIVE = 0x80,
    }

    /// <summary>
    /// Raw header versions; the oldest is the version HeaderReplyFactory reads as the old header.
    /// </summary>
    internal enum eREPLY_TYPE {
        eREPLY_HEADER_RAW_OLD = 1,
    }
}
