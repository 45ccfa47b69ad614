using Talrotro.Api.DataTypes;

namespace Talrotro.OfficeTools.DataModel.Charts
{
    /// <summary>How a chart combines two securities.</summary>
    public enum SpreadRatio
    {
        None,
        Spread,
        Ratio
    }

    /// <summary>
    /// A line of a chart: one security, or two combined as a spread or a ratio.
    /// </summary>
    public class MultiSecurityDefinitionItem
    {
        public Security Security1 { get; set; }

        public SpreadRatio SpreadRatio { get; set; }

        public Security Security2 { get; set; }
    }
}
