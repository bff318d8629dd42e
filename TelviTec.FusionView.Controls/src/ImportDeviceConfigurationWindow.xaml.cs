/*
 * Imports device configuration into one or more cameras, from either a single file or a folder.
 * The static PrepareImportDevices first asks the user for the file or folder, then opens one
 * window instance held in _me and fills it through prepareToShow. That instance shows the cameras
 * and checkboxes for each component to import. Import Now gathers the checked components, closes
 * this window and shows a message list window while UICameraBackup runs the import. _me is cleared
 * on closing, which allows another window to be opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    public partial class ImportDeviceConfigurationWindow : Window, ICanBeActivatedFromAnotherProcess
    {
        /// <summary>
        /// The window that is currently open. While it is non-null, PrepareImportDevices does
        /// nothing, and the Closing handler resets it to null.
        /// </summary>
        static private ImportDeviceConfigurationWindow _me = null;
        /// <summary>
        /// Static, so later dialogs start where the user last browsed, even after the window is
        /// closed.
        /// </summary>
        static private String _lastChosenFolder = "";
        static private String _inputFile = "";
        private List<UICamera> _cameras;
        private Boolean _fromFileRatherThanFolder;
        private Boolean _isActivatedFromAnotherProcess = false;

        #region init
        public ImportDeviceConfigurationWindow()
        {
            InitializeComponent();

            Closing += new System.ComponentModel.CancelEventHandler(on_ImportDeviceConfigurationWindow_Closing);
        }

        static public void PrepareImportDevices(Boolean fromFileRatherThanFolder, List<UICamera> cameras,
            Boolean isActivatedFromAnotherProcess)
        {
            // Also does nothing when cameras is null or empty.
            if (_me == null && cameras != null && cameras.Count > 0)
            {
                // pop up the asking-for-folder-dialog first
                if (fromFileRatherThanFolder)
                {
                    // Only the file dialog falls back to the configuration folder. The folder
                    // dialog gets whatever value is stored.
                    if (_lastChosenFolder == "")
                    {
                        _lastChosenFolder = Config.GetInstance().GetConfigFolder();
                    }

                    _inputFile = Misc.OpenFileDialog(UIText.Get("TelviTecView"), MiscUtils.ApplicationWindow,
                        "Export Files|*.xml|All Files|*.*", _lastChosenFolder);
                    if (_inputFile != "")
                    {
                        // Keeps the directory of the chosen file. An empty result means the user
                        // cancelled, and no window is opened.
                        _lastChosenFolder = Path.GetDirectoryName(_inputFile);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    String folder = Misc.OpenFolderDialog(UIText.Get("ChoseFolderForDeviceImport"), _lastChosenFolder, false);
                    if (folder == "")
                    {
                        return;
                    }
                    _lastChosenFolder = folder;
                }

                _me = new ImportDeviceConfigurationWindow();
                _me.Owner = MiscUtils.ApplicationWindow;
                // Only stored here, through the ICanBeActivatedFromAnotherProcess property.
                _me.IsActivatedFromAnotherProcess = isActivatedFromAnotherProcess;

                Logger.GetInstance().WriteAction("Opening ImportDeviceConfigurationWindow: From File: {0}, File or folder: {1}, for camera(s): {2}",
                    fromFileRatherThanFolder, fromFileRatherThanFolder ? _inputFile : _lastChosenFolder,
                    UICamera.GetStringOfCameraIDs(cameras));
                _me.prepareToShow(fromFileRatherThanFolder, cameras);
                Misc.ShowQuasiModal(_me);
            }
        }

        /// <summary>
        /// Lists the cameras sorted by name with channels and checks every component box. The two
        /// address boxes depend on the import mode and camera count.
        /// </summary>
        private void prepareToShow(Boolean fromFileRatherThanFolder, List<UICamera> cameras)
        {
            _fromFileRatherThanFolder = fromFileRatherThanFolder;
            _cameras = cameras;

            List<String> sortedCameraNamesWithChannels = UICamera.GetSortedListOfCameraNamesWithChannels(_cameras);
            foreach (String name in sortedCameraNamesWithChannels)
            {
                xCameras.Items.Add(name);
            }

            xStreamingProtocol.IsChecked = true;
            xROIsLOIsRules.IsChecked = true;
            xSettings.IsChecked = true;
            xHolidays.IsChecked = true;
            xOperatorPermissions.IsChecked = true;
            xUsers.IsChecked = true;

            if (_fromFileRatherThanFolder)
            {
                // A file applied to one camera may carry its addresses, so both address options
                // are checked. For several cameras they are disabled and not checked here, so one
                // file's addresses are not pushed to many devices.
                if (_cameras.Count == 1)
                {
                    xFromFileToOneDeviceInstruction.Visibility = Visibility.Visible;
                    xFromFileInstruction.Visibility = Visibility.Collapsed;
                    xFromFolderInstruction.Visibility = Visibility.Collapsed;

                    xIpAddressAndPorts.IsChecked = true;
                    xConnectionIpAddressAndPorts.IsChecked = true;
                }
                else
                {
                    xFromFileToOneDeviceInstruction.Visibility = Visibility.Collapsed;
                    xFromFileInstruction.Visibility = Visibility.Visible;
                    xFromFolderInstruction.Visibility = Visibility.Collapsed;

                    Misc.Enable(xIpAddressAndPorts, false);
                    Misc.Enable(xConnectionIpAddressAndPorts, false);
                }

                xFromFile.Visibility = Visibility.Visible;
                xFromFolder.Visibility = Visibility.Collapsed;
                xFileOrFolderName.Text = _inputFile;
            }
            else
            {
                xFromFileToOneDeviceInstruction.Visibility = Visibility.Collapsed;
                xFromFileInstruction.Visibility = Visibility.Collapsed;
                xFromFolderInstruction.Visibility = Visibility.Visible;

                xFromFile.Visibility = Visibility.Collapsed;
                xFromFolder.Visibility = Visibility.Visible;
                xFileOrFolderName.Text = _lastChosenFolder;

                // In folder mode both address options are checked by default.
                xIpAddressAndPorts.IsChecked = true;
                xConnectionIpAddressAndPorts.IsChecked = true;
            }
        }
        #endregion init

        #region button handlers
        private void on_xImportNow_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true counts an indeterminate box as
            // unchecked. Disabled boxes are still read, so their checked state decides.
            HashSet<UICameraBackup.Components> comps = new HashSet<UICameraBackup.Components>();
            if (xIpAddressAndPorts.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.IpAddressAndPorts);
            }
            if (xConnectionIpAddressAndPorts.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.ConnectionIpAddressAndPorts);
            }
            if (xStreamingProtocol.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.StreamingProtocol);
            }
            if (xROIsLOIsRules.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.ROIsLOIsRules);
            }
            if (xSettings.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.Settings);
            }
            if (xHolidays.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.Holidays);
            }
            if (xOperatorPermissions.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.OperatorPermissions);
            }
            if (xUsers.IsChecked == true)
            {
                comps.Add(UICameraBackup.Components.Users);
            }

            MessageListWindow win = new MessageListWindow();
            win.Owner = Owner;
            // The title is the button's content when that is a string, otherwise null.
            win.Title = xImportNow.Content as String;
            UICameraBackup uiCameraBackup = new UICameraBackup();

            // Closing first runs the Closing handler, which clears _me, before the import starts.
            // This instance's fields and controls are still read afterwards.
            Close();

            win.Show();
            // The text box holds the file path in file mode and the folder path in folder mode,
            // matching _fromFileRatherThanFolder.
            uiCameraBackup.ImportSeveralCameras(_cameras, _fromFileRatherThanFolder,
                xFileOrFolderName.Text, comps,  win.MessageList);
        }

        private void on_xDone_Click(object sender, RoutedEventArgs e)
        {
           Close();
        }
        #endregion button handlers

        private void on_ImportDeviceConfigurationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the single-instance guard so PrepareImportDevices can open a new window.
            _me = null;
        }

        /// <summary>
        /// Implements ICanBeActivatedFromAnotherProcess. This class only stores the value.
        /// </summary>
        public Boolean IsActivatedFromAnotherProcess
        {
            get
            {
                return _isActivatedFromAnotherProcess;
            }
            set
            {
                _isActivatedFromAnotherProcess = value;
            }
        }
    }
}
