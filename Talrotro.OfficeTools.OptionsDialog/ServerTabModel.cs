using Talrotro.Util;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData
{
    /// <summary>
    /// The server tab's settings: the data consumer's and publisher's primary and secondary
    /// servers, and the directory authentication. Values set here are written back by Save, only
    /// those that were set.
    /// </summary>
    public class ServerTabModel
    {
        private readonly ISettingDefault<string> _consumerPrimaryIPSetting, _consumerSecondaryIPSetting, _publisherPrimaryIPSetting, _publisherSecondaryIPSetting, _activeDirEntrySetting;
        private readonly ISettingDefault<int> _consumerPrimaryPortSetting, _consumerSecondaryPortSetting, _publisherPrimaryPortSetting, _publisherSecondaryPortSetting;
        private readonly ISettingDefault<bool> _activeDirAuthenticationSetting;
        private readonly UpdatedValue<string> _consumerPrimaryIP, _consumerSecondaryIP, _publisherPrimaryIP, _publisherSecondaryIP, _activeDirEntry;
        private readonly UpdatedValue<int> _consumerPrimaryPort, _consumerSecondaryPort, _publisherPrimaryPort, _publisherSecondaryPort;
        private readonly UpdatedValue<bool> _activeDirAuthentication;

        public ServerTabModel(ISettingDefault<string> consumerPrimaryIP, ISettingDefault<string> consumerSecondaryIP,
            ISettingDefault<int> consumerPrimaryPort, ISettingDefault<int> consumerSecondaryPort,
            ISettingDefault<string> publisherPrimaryIP, ISettingDefault<string> publisherSecondaryIP,
            ISettingDefault<int> publisherPrimaryPort, ISettingDefault<int> publisherSecondaryPort,
            ISettingDefault<bool> activeDirAuthentication, ISettingDefault<string> activeDirEntry)
        {
            _consumerPrimaryIP = new UpdatedValue<string>((_consumerPrimaryIPSetting = consumerPrimaryIP).Value);
            _consumerSecondaryIP = new UpdatedValue<string>((_consumerSecondaryIPSetting = consumerSecondaryIP).Value);
            _consumerPrimaryPort = new UpdatedValue<int>((_consumerPrimaryPortSetting = consumerPrimaryPort).Value);
            _consumerSecondaryPort = new UpdatedValue<int>((_consumerSecondaryPortSetting = consumerSecondaryPort).Value);
            _publisherPrimaryIP = new UpdatedValue<string>((_publisherPrimaryIPSetting = publisherPrimaryIP).Value);
            _publisherSecondaryIP = new UpdatedValue<string>((_publisherSecondaryIPSetting = publisherSecondaryIP).Value);
            _publisherPrimaryPort = new UpdatedValue<int>((_publisherPrimaryPortSetting = publisherPrimaryPort).Value);
            _publisherSecondaryPort = new UpdatedValue<int>((_publisherSecondaryPortSetting = publisherSecondaryPort).Value);
            _activeDirAuthentication = new UpdatedValue<bool>((_activeDirAuthenticationSetting = activeDirAuthentication).Value);
            _activeDirEntry = new UpdatedValue<string>((_activeDirEntrySetting = activeDirEntry).Value);
        }

        public string ConsumerPrimaryServerIP { get { return _consumerPrimaryIP.Data; } set { _consumerPrimaryIP.Data = value; } }
        public string ConsumerSecondaryServerIP { get { return _consumerSecondaryIP.Data; } set { _consumerSecondaryIP.Data = value; } }
        public int ConsumerPrimaryServerPort { get { return _consumerPrimaryPort.Data; } set { _consumerPrimaryPort.Data = value; } }
        public int ConsumerSecondaryServerPort { get { return _consumerSecondaryPort.Data; } set { _consumerSecondaryPort.Data = value; } }
        public string PublisherPrimaryServerIP { get { return _publisherPrimaryIP.Data; } set { _publisherPrimaryIP.Data = value; } }
        public string PublisherSecondaryServerIP { get { return _publisherSecondaryIP.Data; } set { _publisherSecondaryIP.Data = value; } }
        public int PublisherPrimaryServerPort { get { return _publisherPrimaryPort.Data; } set { _publisherPrimaryPort.Data = value; } }
        public int PublisherSecondaryServerPort { get { return _publisherSecondaryPort.Data; } set { _publisherSecondaryPort.Data = value; } }
        public bool ActiveDirAuthentication { get { return _activeDirAuthentication.Data; } set { _activeDirAuthentication.Data = value; } }
        public string ActiveDirEntry { get { return _activeDirEntry.Data; } set { _activeDirEntry.Data = value; } }

        public void Save()
        {
            Save(_consumerPrimaryIP, _consumerPrimaryIPSetting);
            Save(_consumerSecondaryIP, _consumerSecondaryIPSetting);
            Save(_consumerPrimaryPort, _consumerPrimaryPortSetting);
            Save(_consumerSecondaryPort, _consumerSecondaryPortSetting);
            Save(_publisherPrimaryIP, _publisherPrimaryIPSetting);
            Save(_publisherSecondaryIP, _publisherSecondaryIPSetting);
            Save(_publisherPrimaryPort, _publisherPrimaryPortSetting);
            Save(_publisherSecondaryPort, _publisherSecondaryPortSetting);
            Save(_activeDirAuthentication, _activeDirAuthenticationSetting);
            Save(_activeDirEntry, _activeDirEntrySetting);
        }

        private static void Save<T>(UpdatedValue<T> value, ISetting<T> setting)
        {
            if (value.IsUpdated)
                setting.Value = value.Data;
        }
    }
}
