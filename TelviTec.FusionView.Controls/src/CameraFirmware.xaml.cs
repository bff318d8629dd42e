/*
 * Settings panel that shows firmware and bootloader versions for the camera the settings manager
 * currently holds. Each time the control becomes visible, it takes that camera and refreshes. A
 * foundation camera gets a multi-row table filled from its blades, while any other camera gets a
 * single-device table with name, ID, address, port and versions. In the foundation table, any
 * blade whose versions differ from the reference row is marked in red and a warning row is shown.
 * The upgrade button asks for confirmation and then passes the current camera to the upgrade
 * window.
 */
using System;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraFirmware : SettingsControl
    {
        /// <summary>
        /// Stays null until the control first becomes visible while the manager has a camera, which
        /// is why the click handler checks it.
        /// </summary>
        private UICamera _camera;
        public CameraFirmware()
        {
            InitializeComponent();
            Background = Brushes.Transparent;
            // Subscribing here makes the panel re-read the camera on every show, not just once at
            // construction.
            IsVisibleChanged += on_CameraFirmware_IsVisibleChanged;
        }
        /// <summary>
        /// Shows exactly one of the two tables and collapses the other. Hider is hidden at the end
        /// of both paths, even when reading settings throws.
        /// </summary>
        private void refresh()
        {
            if (_camera.IsFoundation)
            {
                xOneDeviceTable.Visibility = Visibility.Collapsed;
                xFoundationTable.Visibility = Visibility.Visible;
                fillFoundationTable();
            }
            else
            {
                xFoundationTable.Visibility = Visibility.Collapsed;
                xOneDeviceTable.Visibility = Visibility.Visible;
                xCameraName.Text = _camera.Name;
                xCameraID.Text = _camera.ID.ToStringShort();
                try
                {
                    // A non-empty static IP setting wins; an empty one falls back to the camera's
                    // own address.
                    xIpAddress.Text = _settingsMgr["Network.Address.StaticIP"];
                    if (xIpAddress.Text == "")
                    {
                        xIpAddress.Text = _camera.IPAddress;
                    }
                    // PSIA cameras show their web port under the web-port label text. The HTTPS
                    // port is used only when the setting is exactly the lowercase string "true".
                    if (_camera.IsPsia)
                    {
                        xControlOrWebPortLabel.Text = xWebPortText.Text;
                        string HttpsEnabled = _settingsMgr["Network.HTTP.EnableHTTPS"];
                        if (HttpsEnabled == "true")
                        {
                            xControlOrWebPort.Text = _settingsMgr["Network.HTTP.HTTPSPort"];
                        }
                        else
                        {
                            xControlOrWebPort.Text = _settingsMgr["Network.HTTP.Port"];
                        }
                    }
                    else
                    {
                        xControlOrWebPort.Text = _settingsMgr["Network.Control.Port"];
                    }
                    xFirmwareVersion.Text = _camera.FirmwareVersion;
                    xBootloaderVersion.Text = _camera.BootloaderVersion;

                    if (_camera.IsFLIR)
                    {
                        xFLIR.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        xFLIR.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged. Fields assigned before the failure
                    // keep their new values, and later fields keep whatever text they had before.
                    _log.WriteError("CameraFirmware failed to get camera settings for camera: {0}\r\n{1}",
                         _camera.Name, ex.Message);
                }
            }
            Hider.Visibility = Visibility.Hidden;
        }
        private void fillFoundationTable()
        {
            try
            {
                showWarning(false);

                // Row 0 describes the foundation itself, and its versions are the reference that
                // every blade row is compared against.
                xDeviceName0.Text = _camera.FoundationName;
                xDeviceID0.Text = _camera.ChassisID;

                // If no good blade is returned, row 0 keeps its previous version text, and the
                // comparisons below use that text.
                UICamera best = _camera.AnyGoodBlade;
                if (best != null)
                {
                    xFirmware0.Text = best.FirmwareVersion;
                    xBootloader0.Text = best.BootloaderVersion;
                }

                // n is incremented before each lookup, so the first blade fills the controls
                // suffixed 1, the second those suffixed 2, and so on. If a suffixed TextBlock is
                // missing, the cast yields null, and setting its Text throws into the catch below.
                int n = 0;
                foreach (UICamera blade in _camera.Blades)
                {
                    n++;
                    TextBlock tbName = xFoundationTable.FindName("xDeviceName" + n) as TextBlock;
                    TextBlock tbID = xFoundationTable.FindName("xDeviceID" + n) as TextBlock;
                    TextBlock tbIpAddress = xFoundationTable.FindName("xIpAddress" + n) as TextBlock;
                    TextBlock tbFirmware = xFoundationTable.FindName("xFirmware" + n) as TextBlock;
                    TextBlock tbBootloader = xFoundationTable.FindName("xBootloader" + n) as TextBlock;
                    tbName.Text = blade.DeviceName;
                    tbID.Text = blade.MacAddress;
                    tbIpAddress.Text = blade.IPAddress;
                    // The port is appended only when it is not 80, so port 8080 displays as the
                    // address followed by ":8080".
                    if (blade.WebPort != 80)
                    {
                        tbIpAddress.Text += ":" + blade.WebPort;
                    }

                    tbFirmware.Text = blade.FirmwareVersion;
                    // A single mismatch in any blade shows the warning row for the whole table.
                    if (tbFirmware.Text != xFirmware0.Text)
                    {
                        showWarning(true);
                        tbFirmware.Foreground = Brushes.Red;
                    }
                    tbBootloader.Text = blade.BootloaderVersion;
                    if (tbBootloader.Text != xBootloader0.Text)
                    {
                        showWarning(true);
                        tbBootloader.Foreground = Brushes.Red;
                    }
                } // foreach blade
            }
            catch (Exception ex)
            {
                _log.WriteError("CameraFirmware failed to get camera settings for camera: {0}\r\n{1}",
                     _camera.Name, ex.Message);
            }
            Hider.Visibility = Visibility.Hidden;
        }
        private void showWarning(bool indeed)
        {
            // Row 6 of the foundation grid holds the warning: a height of 25 shows it and 0 hides
            // it.
            xFoundationTable.RowDefinitions[6].Height = new GridLength(indeed ? 25 : 0);
        }
        #region Events
        private void on_CameraFirmware_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is refreshed while the control is hidden or while Config.Alive is false.
            if (IsVisible && Config.Alive)
            {
                UICamera UIcamera = _settingsMgr.Camera;
                if (UIcamera != null)
                {
                    _camera = UIcamera;
                    refresh();
                }
            }
        }
        private void on_xUpgradeFirmware_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = CyvitixMessageBox.ShowQuestionText(xAreYouSureToUpgradeText.Text);
            if (result == MessageBoxResult.Yes && _camera != null)
            {
                CameraFirmwareWindow.UpgradeOneCamera(_camera, MiscUtils.ApplicationWindow);
            }
        }
        #endregion
    }
}
