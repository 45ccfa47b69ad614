namespace Talrotro.Api.Metadata
{
    using System;

    [Flags]
    public enum FieldFunctionalApplicablilityMask : short
    {
        None                = 0x0000,
        Header              = 0x0001,
        Realtime            = 0x0002,
        Static              = 0x0004,
        History             = 0x0008,
        Intraday            = 0x0010,
        MarketDepth         = 0x0040,
        Greek               = 0x0080,
        ConditionCode       = 0x0100,
        BidAskFiltered      = 0x0200,
        TalrotroVWAP       = 0x0400,
        MarketDefinedVWAP   = 0x0800
    }

    [Flags]
    public enum FieldMarketApplicabilityMask : short
    {
        None    = 0x0000,
        Comdty  = 0x0002,
        Equity  = 0x0004,
        Muni    = 0x0008,
        Pfd     = 0x0010,
        Client  = 0x0020,
        MMkt    = 0x0040,
        Govt    = 0x0080,
        Corp    = 0x0100,
        Index   = 0x0200,
        Curncy  = 0x0400,
        Mtge    = 0x0800
    }
}

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Reference ids of fields that the metadata code treats specially. The field table gives the
    /// version text as the description of field 0; the territory/currency id is chosen here.
    /// </summary>
    public enum ApiReferenceId
    {
        Version             = 0x0000,
        TerritoryCurrency   = 0x000F
    }

    /// <summary>
    /// Data types of the field table's data type column (column 9); 8 marks bulk (static) data.
    /// </summary>
    public enum DataType
    {
        BulkDataType        = 8
    }
}
