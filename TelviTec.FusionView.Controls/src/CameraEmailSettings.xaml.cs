using System.Collections.Generic;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// The camera's e-mail page: the SMTP settings (tagged controls) and the recipients, which
    /// the page itself tracks and saves through the settings manager.
    /// </summary>
    public partial class CameraEmailSettings : SettingsControl
    {
        // The camera's settings export keeps seven recipients.
        private const int MAX_RECIPIENTS = 7;

        public CameraEmailSettings()
        {
            _initialized = false;
            InitializeComponent();
            Init();
            _pageName = UIText.Get("EmailPage");
            _initialized = true;
        }

        override protected Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// Shows the camera's recipients, read from the camera if the manager holds none, and
        /// empty rows to add new ones.
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();
            xRecipients.Children.Clear();
            if (_settingsMgr == null || _settingsMgr.Camera == null || _settingsMgr.Camera.IsChannel)
            {
                return;
            }
            _settingsMgr.LoadEmailRecipientsFromCamera();
            foreach (UIEmailRecipient recipient in _settingsMgr.ServerEmailRecipients)
            {
                xRecipients.Children.Add(new EmailRecipientItem(recipient));
            }
            for (int i = xRecipients.Children.Count; i < MAX_RECIPIENTS; i++)
            {
                xRecipients.Children.Add(new EmailRecipientItem());
            }
        }

        public bool HaveChangesBeenMade
        {
            get
            {
                if (_settingsMgr == null || _settingsMgr.ServerEmailRecipients == null)
                {
                    return false;
                }
                List<UIEmailRecipient> shown = getRecipients();
                List<UIEmailRecipient> held = _settingsMgr.ServerEmailRecipients.FindAll(recipient => !recipient.IsEmpty);
                if (shown.Count != held.Count)
                {
                    return true;
                }
                for (int i = 0; i < shown.Count; i++)
                {
                    if (!shown[i].HasSameData(held[i]))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SaveChanges()
        {
            if (_settingsMgr != null && _settingsMgr.ServerEmailRecipients != null)
            {
                _settingsMgr.SaveEmailRecipients(getRecipients());
                // The camera's list, with the IDs of the recipients just added, is what the next Apply compares with.
                _settingsMgr.LoadEmailRecipientsFromCamera(true);
                RefreshUI();
            }
        }

        private List<UIEmailRecipient> getRecipients()
        {
            List<UIEmailRecipient> recipients = new List<UIEmailRecipient>();
            foreach (EmailRecipientItem item in xRecipients.Children)
            {
                UIEmailRecipient recipient = item.GetData();
                if (!recipient.IsEmpty)
                {
                    recipients.Add(recipient);
                }
            }
            return recipients;
        }
    }
}
