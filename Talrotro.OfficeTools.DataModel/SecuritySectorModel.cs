using Talrotro.Api.DataTypes;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The market sectors a security can be picked from, and the one picked.
    /// </summary>
    public class SecuritySectorModel
    {
        private readonly MARKETSECTOR[] _availableSectors;

        public SecuritySectorModel(MARKETSECTOR selectedSector)
            : this(YellowKeyListAdapter.AllStandard, selectedSector)
        {
        }

        public SecuritySectorModel(MARKETSECTOR[] availableSectors, MARKETSECTOR selectedSector)
        {
            _availableSectors = availableSectors;
            SelectedSector = selectedSector;
        }

        public MARKETSECTOR[] AvailableSectors
        {
            get { return _availableSectors; }
        }

        public MARKETSECTOR SelectedSector { get; set; }
    }
}
