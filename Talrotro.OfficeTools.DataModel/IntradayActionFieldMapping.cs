using System;
using System.Collections.Generic;
using Talrotro.Api;
using Talrotro.Api.DataTypes;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Maps the intraday actions to the market data fields that carry their value, size and
    /// condition code, and maps a field mnemonic back to its action.
    /// </summary>
    public class IntradayActionFieldMapping
    {
        /// <summary>
        /// Intraday action field type enumeration. For unsupported action type, the action entry in Excel will
        /// be kept but no intraday action requests will be submitted. If the action type can't be mapped to 
        /// Api.IntradayActionType but supported in Excel, add a valid type to the enum.
        /// If the action type is unsupported by both Excel and Api, just add it in GetActionType.
        /// </summary>
        public enum IntradayActionType
        {
            /// <summary>
            /// The order here has no effect on the mappings; invalid must stay outside
            /// IntradayActions and FieldMappings.
            /// </summary>
            ask,
            bestAsk,
            bid,
            bestBid,
            lastPrice,
            mid,
            invalid
        }

      public const string ASK = "ASK";
      public const string ASK_SIZE = "ASK_SIZE";
      public const string BEST_ASK = "BEST_ASK";
      public const string ASK_COND_CODE = "ASK_COND_CODE";

      public const string BID = "BID";
      public const string BID_SIZE = "BID_SIZE";
      public const string BEST_BID = "BEST_BID";
      public const string BID_COND_CODE = "BID_COND_CODE";

      public const string LAST_PRICE = "LAST_PRICE";
      public const string SIZE_LAST_TRADE = "SIZE_LAST_TRADE";
      public const string ALL_PRICE_COND_CODE = "ALL_PRICE_COND_CODE";

      public const string MID = "MID";

        /// <summary>
        /// All supported action types.
        /// </summary>
        public static IntradayActionType[] IntradayActions = {
                IntradayActionType.ask,
                IntradayActionType.bestAsk,
                IntradayActionType.bid,
                IntradayActionType.bestBid,
                IntradayActionType.lastPrice,
                IntradayActionType.mid
                };

        /// <summary>
        /// A map of action types to their corresponding field mappings.
        /// </summary>
        public static Dictionary<IntradayActionType, FieldMapping> FieldMappings;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static IntradayActionFieldMapping()
        {
            // The dictionary is filled once here, and Add throws if the same action type is added
            // twice.
            FieldMappings = new Dictionary<IntradayActionType, FieldMapping>();

            //Initialize(the mnemobnic adpater)
            Api.MarketDataAdapter.Startup();

            // For ask and bid the condition code is null, yet GetActionType still maps
            // ASK_COND_CODE and BID_COND_CODE to ask and bid.
            FieldMappings.Add(
                //Source mapping
                IntradayActionType.ask,
                new FieldMapping(
                    ASK,                //event value field mnemonic
                    ASK_SIZE,           //event size field mnemonic
                    null));             //no condition code for ask and bestAsk

            // The best quotes share their size field with the plain quote. For example, ASK_SIZE
            // appears in both the ask and bestAsk mappings.
            FieldMappings.Add(
                //Source mapping
                IntradayActionType.bestAsk,
                new FieldMapping(
                    BEST_ASK,           //event value field mnemonic
                    ASK_SIZE,           //event size field mnemonic
                    ASK_COND_CODE));    //event condition code field mnemonic

            FieldMappings.Add(
                //Source mapping
                IntradayActionType.bid,
                new FieldMapping(
                    BID,                //event value field mnemonic
                    BID_SIZE,           //event size field mnemonic
                    null));             //no condition code for bid and bestBid
           

            FieldMappings.Add(
                //Source mapping
                IntradayActionType.bestBid,
                new FieldMapping(
                    BEST_BID,           //event value field mnemonic
                    BID_SIZE,           //event size field mnemonic
                    BID_COND_CODE));    //event condition code field mnemonic

            FieldMappings.Add(
                //Source mapping
                IntradayActionType.lastPrice,
                new FieldMapping(
                    LAST_PRICE,         //event value field mnemonic
                    SIZE_LAST_TRADE,    //event size field mnemonic
                    ALL_PRICE_COND_CODE)); //event condition code field mnemonic

            // Mid carries only a value field, with no size or condition code.
            FieldMappings.Add(
                //Source mapping
                IntradayActionType.mid,
                new FieldMapping(
                    MID,                //event value field mnemonic
                    null, 
                    null));             
        }

        /// <summary>
        /// Convert field mnemonic to intraday action type.
        /// </summary>
        /// <remarks>
        /// If the field mnemonic is not supported, it will be converted as IntradayActionType.invalid. 
        /// </remarks>
        public static IntradayActionType GetActionType(string mnemonic)
        {
            // Size and condition code fields resolve to the base action; the best quotes are
            // reached only through BEST_ASK and BEST_BID. The match is case-sensitive, and null
            // falls to invalid.
            switch (mnemonic)
            {
                case ASK: return IntradayActionType.ask;
                case ASK_SIZE: return IntradayActionType.ask;
                case BEST_ASK: return IntradayActionType.bestAsk;
                case ASK_COND_CODE: return IntradayActionType.ask;
                case BID: return IntradayActionType.bid;
                case BID_SIZE: return IntradayActionType.bid;
                case BEST_BID: return IntradayActionType.bestBid;
                case BID_COND_CODE: return IntradayActionType.bid;
                case LAST_PRICE: return IntradayActionType.lastPrice;
                case SIZE_LAST_TRADE: return IntradayActionType.lastPrice;
                case ALL_PRICE_COND_CODE: return IntradayActionType.lastPrice;
                case MID: return IntradayActionType.mid;
                default:
                    return IntradayActionType.invalid;
            }
        }
    }
}
