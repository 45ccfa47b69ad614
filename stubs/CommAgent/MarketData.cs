// Part of the communication agent stand-in (see Program.cs): the values it serves, computed from
// the security, the field and the time asked for.
using System;
using System.Globalization;
using System.IO;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Api.Metadata;

namespace Talrotro.Stubs.CommAgent
{
    /// <summary>
    /// A security is known when the first word of its ticker is one to six letters or digits.
    /// Its price moves with a period of nine and a half days around a level that its name sets; fields
    /// are known when the shipped field table holds them.
    /// </summary>
    internal sealed class MarketData
    {
        private readonly LegacyFieldTable _fields = new LegacyFieldTable();

        public MarketData()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api");
            _fields.LoadAll(Path.Combine(folder, "bbfields.tbl"), Path.Combine(folder, "bbfields.ovr"), Path.Combine(folder, "bbfields.ext"));
        }

        public IField Field(int id)
        {
            try
            {
                return _fields[id];
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static bool IsKnown(string security)
        {
            string ticker = security.Trim().Split(' ')[0];
            if (ticker.Length < 1 || ticker.Length > 6)
                return false;
            foreach (char c in ticker)
            {
                if (!char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>A number from 0 to 1 that a text always gives.</summary>
        public static double Hash(string text)
        {
            uint h = 2166136261;
            foreach (char c in text.ToUpperInvariant())
            {
                h = (h ^ c) * 16777619;
            }
            return (h % 100000) / 100000.0;
        }

        /// <summary>The traded price of a security at a moment.</summary>
        public static double Price(string security, DateTime time)
        {
            double level = 20 + 180 * Hash(security);
            double days = (time - new DateTime(2000, 1, 1)).TotalDays;
            double move = 0.05 * Math.Sin(days * 2 * Math.PI / 9.5 + 6 * Hash(security + "phase"));
            return Math.Round(level * (1 + move), 2);
        }

        public static double Spread(string security)
        {
            return Math.Round(0.01 + 0.1 * Hash(security + "spread"), 2);
        }

        public static int Volume(string security, DateTime time)
        {
            return 100000 + (int)(900000 * Hash(security + time.ToString("yyyyMMddHHmm")));
        }

        /// <summary>The size quoted on one side ("bid" or "ask") in a minute: 100 to 1000.</summary>
        public static int Size(string security, string side, DateTime time)
        {
            return 100 * (1 + (int)(9 * Hash(security + side + time.ToString("yyyyMMddHHmm"))));
        }

        /// <summary>The yield at a price: the security's yearly payout over the price, in percent.</summary>
        public static double Yield(string security, double price)
        {
            return Math.Round(100 * (0.5 + 5 * Hash(security + "payout")) / price, 4);
        }

        public static string Currency(string security)
        {
            string[] words = security.Trim().Split(' ');
            switch (words.Length > 2 ? words[1].ToUpperInvariant() : "")
            {
                case "LN": return "GBP";
                case "JP": case "JT": return "JPY";
                case "GR": case "GY": case "FP": case "NA": case "IM": return "EUR";
                case "CN": return "CAD";
                default: return "USD";
            }
        }

        /// <summary>
        /// The text of a static field; overrides are "mnemonic=value" pairs. An estimate is
        /// scaled by the fiscal period override (nFY: n years ahead).
        /// </summary>
        public string StaticValue(string security, IField field, DateTime now, string[] overrides)
        {
            double price = Price(security, now);
            switch (field.Mnemonic)
            {
                case "NAME": case "SHORT_NAME": return security.Trim().Split(' ')[0] + " " + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(security.Trim().Split(' ')[security.Trim().Split(' ').Length - 1].ToLowerInvariant());
                case "TICKER": return security.Trim().Split(' ')[0];
                case "CRNCY": return Currency(security);
                case "BID": return Format(price - Spread(security));
                case "ASK": return Format(price + Spread(security));
                case "VOLUME": case "PX_VOLUME": return Volume(security, now.Date).ToString(CultureInfo.InvariantCulture);
                case "BEST_EPS":
                    int years = 1;
                    foreach (string pair in overrides)
                    {
                        if (pair.StartsWith("BEST_FPERIOD_OVERRIDE=") && pair.EndsWith("FY"))
                            int.TryParse(pair.Substring(22, pair.Length - 24), out years);
                    }
                    return Format(price / 18 * Math.Pow(1.1, years - 1));
                default:
                    return Format(price);
            }
        }

        public static string Format(double value)
        {
            return value.ToString("0.00##", CultureInfo.InvariantCulture);
        }
    }
}
