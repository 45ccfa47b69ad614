/*
 * Keeps editable copies of five market data function settings so a dialog can change them without
 * touching the settings themselves. The constructor reads each setting's current Value into an
 * UpdatedValue wrapper. The properties read and write only those wrappers. Save writes each
 * wrapper back to its setting only when the wrapper reports IsUpdated.
 */
using Talrotro.OfficeTools.DataModel;
using Talrotro.Util;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData
{
    public class FunctionsTabModel
    {
        private readonly ISetting<bool> _bdpSetting;
        private readonly ISetting<bool> _bpubSetting;
        private readonly ISetting<RefreshSetting> _refreshSetting;
        private readonly ISetting<int> _updFreqSetting;
        private readonly ISetting<bool> _bdpReturnDateSetting;

        private readonly UpdatedValue<bool> _bdpValue;
        private readonly UpdatedValue<bool> _bpubValue;
        private readonly UpdatedValue<RefreshSetting> _refreshValue;
        private readonly UpdatedValue<int> _updFreqValue;
        private readonly UpdatedValue<bool> _bdpReturnDateValue;

        /// <summary>
        /// Each setting's Value is read once, here, so later changes made to the settings through
        /// other code are not seen by this model.
        /// </summary>
        public FunctionsTabModel(ISetting<bool> bdpSetting, ISetting<bool> bpubSetting, ISetting<RefreshSetting> refreshSetting, ISetting<int> updFreqSetting, ISetting<bool> bdpReturnDateSetting)
        {
            _bdpSetting = bdpSetting;
            _bdpValue = new UpdatedValue<bool>(_bdpSetting.Value);
            _bpubSetting = bpubSetting;
            _bpubValue = new UpdatedValue<bool>(_bpubSetting.Value);
            _refreshSetting = refreshSetting;
            _refreshValue = new UpdatedValue<RefreshSetting>(_refreshSetting.Value);
            _updFreqSetting = updFreqSetting;
            _updFreqValue = new UpdatedValue<int>(_updFreqSetting.Value);
            _bdpReturnDateSetting = bdpReturnDateSetting;
            _bdpReturnDateValue = new UpdatedValue<bool>(_bdpReturnDateSetting.Value);
        }

        public bool BdpUpdate
        {
            get { return _bdpValue.Data; }
            // Data is assigned only when the new value differs, so setting the current value again
            // never writes to Data.
            set { if (_bdpValue.Data != value) _bdpValue.Data = value; }
        }

        public bool BpubUpdate
        {
            get { return _bpubValue.Data; }
            set { if (_bpubValue.Data != value) _bpubValue.Data = value; }
        }

        public RefreshSetting Refresh
        {
            get { return _refreshValue.Data; }
            set { if (_refreshValue.Data != value) _refreshValue.Data = value; }
        }

        public int UpdateFrequency
        {
            get { return _updFreqValue.Data; }
            set { if (_updFreqValue.Data != value) _updFreqValue.Data = value; }
        }

        public bool BdpReturnDate
        {
            get { return _bdpReturnDateValue.Data; }
            set { if (_bdpReturnDateValue.Data != value) _bdpReturnDateValue.Data = value; }
        }

        /// <summary>
        /// Settings whose copies report no update are not written at all. The others are written in
        /// this order: bdp, bpub, refresh, frequency, return date.
        /// </summary>
        public void Save()
        {
            Update(_bdpValue, _bdpSetting);
            Update(_bpubValue, _bpubSetting);
            // This is the same check Update makes, written out here because Update accepts only
            // bool values and settings.
            if (_refreshValue.IsUpdated)
            {
                _refreshSetting.Value = _refreshValue.Data;
            }
            if (_updFreqValue.IsUpdated)
            {
                _updFreqSetting.Value = _updFreqValue.Data;
            }
            Update(_bdpReturnDateValue, _bdpReturnDateSetting);
        }

        /// <summary>
        /// Shared write-back for the three bool settings; it assigns the setting only when the
        /// copy's IsUpdated is true.
        /// </summary>
        private void Update(UpdatedValue<bool> value, ISetting<bool> setting)
        {
            if (value.IsUpdated)
            {
                setting.Value = value.Data;
            }
        }
    }
}
