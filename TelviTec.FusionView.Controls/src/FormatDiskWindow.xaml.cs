/*
 * Lets the user confirm and start a disk format on a camera. Once the window is rendered, it asks
 * a warning question. It then reads the storage volume list from one of the camera's good blades
 * on a worker thread and shows how the first volume is formatted. The main body stays disabled
 * until that lookup finishes, and OK stays disabled until a RAID option is clicked. OK sends a
 * format request for volume 0, with credentials registered for the blade's base URL only while the
 * request runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;

using res = TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
    public partial class FormatDiskWindow : Window
    {
        public const int MIN_ALLOCATION = 10;

        private UICamera _foundation;
        private UICamera _goodBlade;
        private DataManager _dm = DataManager.GetInstance();
        /// <summary>
        /// Stays null when there is no good blade, no volume list or an empty list, and that null
        /// is still passed to GetFormattedAsText.
        /// </summary>
        private CyvitixVideoStorage _storage = null;

        public FormatDiskWindow(UICamera foundation)
        {
            InitializeComponent();
            _foundation = foundation;

            Misc.Enable(xOK, false);

            xDeviceName.Text = _foundation.Name;
            Misc.Enable(xMainBody, false);
        }

        /// <summary>
        /// grab the first storage found on the first good blade
        /// </summary>
        private void obtainStorage()
        {
            _goodBlade = _foundation.AnyGoodBlade;
            if (_goodBlade == null) return;

            // get all volumes
            var storageList = UILogic.PsiaSettingsProvider.Load(_goodBlade, "PSIA/VIQ/System/Storage/volumes", typeof(CyvitixVideoStorageList)) as CyvitixVideoStorageList;
            // Load's result is cast with as, so a response of any other type also ends here with
            // _storage left null.
            if (storageList == null) return;

            // take the first volume, if any
            var volume = storageList.CyvitixVideoStorage;
            if (volume == null || volume.Length == 0) return;
            // Only index 0 is used and any further volumes are ignored; with the AllowAllRates
            // debug setting on, a zero capacity is then set to 998.
            _storage = volume[0];

            // DEBUG HACK
            if (DebugIni.AllowAllRates && _storage.capacity == 0) _storage.capacity = 998;
        }

        private void on_ContentRendered(object sender, EventArgs e)
        {
            if (!Config.Alive) return;

            // The confirmation comes before any storage lookup, so answering No closes the window
            // without contacting the device.
            if (CyvitixMessageBox.ShowQuestionText(this.xSevereWarningText.Text) == MessageBoxResult.No)
            {
                Close();
                return;
            }

            // The completion delegate enables the body and fills the formatted-as text only when
            // no exception is passed to it.
            MiscUtils.DoThread("ObtainStorage", 60000,
                () => { obtainStorage(); },
                (Exception ex) =>
                {
                    if (ex != null)
                    {
                        CyvitixMessageBox.ShowErrorText(ex.Message);
                        return;
                    }

                    Misc.Enable(xMainBody, true);
                    xFormattedAs.Text = FoundationStorage.GetFormattedAsText(_storage);
                },
                System.Threading.ThreadPriority.BelowNormal
            );
        }

        #region initialization

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //callback model - no cleanup necessary.
        }

        #endregion initialization

        #region control methods
        private void on_xOK_Click(object sender, RoutedEventArgs e)
        {
            if (!xOK.IsHitTestVisible) return;

            if (string.IsNullOrWhiteSpace(xUsername.Text) || string.IsNullOrWhiteSpace(xPassword.Password))
            {
                CyvitixMessageBox.ShowErrorText(res.UIText.Get("ErrInvalidUserCredentials"));
                return;
            }

            // The blade is looked up again rather than reusing the one from obtainStorage, and the
            // window closes silently when none is good.
            _goodBlade = _foundation.AnyGoodBlade;
            if (_goodBlade == null)
            {
                this.Close();
                return;
            }

            var baseuri = UILogic.UIHttp.GetCameraBaseURL(_goodBlade);
            if (baseuri == "")
            {
                CyvitixMessageBox.ShowErrorText(xFailedToGetUrlText.Text);
                this.Close();
                return;
            }

            bool ok = false;
            var format = new CyvitixVideoStorageFormatType();
            // Only an explicit check on RAID1 selects it; an unchecked or indeterminate state
            // falls back to RAID0.
            format.type = (this.xRAID1.IsChecked == true) ? VolumeType.RAID1 : VolumeType.RAID0;

            // The completion delegate removes these credentials before checking for an exception,
            // so they are dropped on both success and failure.
            UILogic.UIHttp.UseSpecialCredentialsForHost(baseuri, xUsername.Text, xPassword.Password);

            MiscUtils.DoThread("StartFormatting", 60000,
                () =>
                {
                    var response = UILogic.PsiaSettingsProvider.Send(_goodBlade, "PSIA/VIQ/System/Storage/volumes/0/format", format);
                    PsiaProxy.Me.ProcessResponse(response);
                    // Set only when Send and ProcessResponse both return without throwing; the
                    // completion delegate reads it after the work ends.
                    ok = true;
                },
                (Exception ex) =>
                {
                    UILogic.UIHttp.UnuseSpecialCredentialsForHost(baseuri);
                    if (ex != null)
                    {
                        CyvitixMessageBox.ShowErrorText(ex.Message);
                        return;
                    }

                    if (ok)
                    {
                        CyvitixMessageBox.ShowModelessText(res.UIText.Format("HardDiskFormatStarted", _foundation.Name));
                        this.Close();
                    }
                },
                System.Threading.ThreadPriority.BelowNormal
            );
        }

        private void on_xCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void on_xRAID_Click(object sender, RoutedEventArgs e)
        {
            Misc.Enable(xOK, true);
        }

        #endregion
    }
}
