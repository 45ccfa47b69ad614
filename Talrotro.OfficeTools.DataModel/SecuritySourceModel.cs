using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The pricing sources a security can be asked from, by key and display name; the first is the
    /// default.
    /// </summary>
    public static class SecuritySourceModel
    {
        public static readonly List<KeyValuePair<string, string>> EquityIndexList = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("Composite", "Composite")
        };
    }
}
