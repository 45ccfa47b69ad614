using System;
using System.Collections.Generic;
using Talrotro.Rtd.Framework;

namespace Talrotro.OfficeTools.Function.Metadata
{
    /// <summary>
    /// The options of the history function, by their names as the report provider reads them.
    /// </summary>
    public class FunctionMetadataHistory
    {
        private static readonly string[] OptionNames =
        {
            "BarType", "AspectTimeBarSize", "ReverseChronological", "Periodicity", "DisplayNonTradingDays",
            "NonTradingDayValue", "Currencies", "QuoteGPA", "MaxPoints", "DisplayAsYield", "ShowDates",
            "DateFormat", "InvertedLayout", "CapChg", "CshAdjAbnormal", "CshAdjNormal", "UseDPDF", "CalendarCodes"
        };

        private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public FunctionMetadataHistory()
        {
            foreach (string name in OptionNames)
                _options.Add(name, name);
        }

        /// <summary>The option's name as written in the metadata, or null for a name that is no option.</summary>
        public string OptionName(string name)
        {
            string option;
            return _options.TryGetValue(name, out option) ? option : null;
        }
    }

    /// <summary>
    /// Tells a function's options from the field overrides among its named arguments: an option's
    /// name, in any case, is set to the metadata's spelling. An option without a value throws.
    /// </summary>
    public class OptionRecognizerMetadata : IOptionRecognizer
    {
        private readonly FunctionMetadataHistory _metadata;

        public OptionRecognizerMetadata(FunctionMetadataHistory metadata)
        {
            _metadata = metadata;
        }

        public bool Recongnize(ref string key, ref string value)
        {
            string option = _metadata.OptionName(key);
            if (option == null)
                return false;
            if (string.IsNullOrEmpty(value))
                throw new OptionRecognizerException("The option " + option + " has no value", null);
            key = option;
            return true;
        }
    }
}
