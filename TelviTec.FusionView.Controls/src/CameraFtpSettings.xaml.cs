using System.Collections.Generic;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// The camera's FTP page: its FTP notification servers, edited on copies that the page
    /// compares with and saves through the settings manager. The other notification servers are
    /// saved as they were.
    /// </summary>
    public partial class CameraFtpSettings : SettingsControl
    {
        // The camera's settings export keeps three FTP servers.
        private const int MAX_FTP_SERVERS = 3;

        private List<UINotificationServerConfig> _held;
        private List<UINotificationServerConfig> _edited = new List<UINotificationServerConfig>();

        public CameraFtpSettings()
        {
            _initialized = false;
            InitializeComponent();
            _pageName = UIText.Get("FtpPage");
            _initialized = true;
        }

        override protected Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// Shows copies of the camera's FTP servers, read from the camera if the manager holds
        /// none, and empty ones to add new servers.
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();
            _held = null;
            _edited = new List<UINotificationServerConfig>();
            if (_settingsMgr != null && _settingsMgr.Camera != null && !_settingsMgr.Camera.IsChannel)
            {
                _settingsMgr.LoadNotificationServersFromCamera();
                _held = _settingsMgr.ServerNotificationServers;
                foreach (UINotificationServerConfig server in _held)
                {
                    _edited.Add(server.IsFtpServer ? server.Clone() : server);
                }
                int ftpServers = _edited.FindAll(server => server.IsFtpServer).Count;
                for (int i = ftpServers; i < MAX_FTP_SERVERS; i++)
                {
                    _edited.Add(new UINotificationServerConfig(eNotificationServerType.FTP));
                }
            }
            xServers.ItemsSource = _edited.FindAll(server => server.IsFtpServer);
        }

        public bool HaveChangesBeenMade
        {
            get
            {
                if (_held == null)
                {
                    return false;
                }
                for (int i = 0; i < _edited.Count; i++)
                {
                    if (i < _held.Count ? _edited[i] != _held[i] : !_edited[i].IsEmpty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SaveChanges()
        {
            if (_settingsMgr != null && _held != null)
            {
                // The manager takes the saved servers out of the list it is handed; the page keeps its own.
                _settingsMgr.SaveNotificationServers(new List<UINotificationServerConfig>(_edited));
                // The camera's list, with the IDs of the servers just added, is what the next Apply compares with.
                _settingsMgr.LoadNotificationServersFromCamera(true);
                RefreshUI();
            }
        }
    }
}
