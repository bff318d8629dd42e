/*
 * Hosts one advanced-options window for one or more cameras and video servers. From it the user
 * can export or import device configurations, upgrade firmware or restart devices. Callers go
 * through the static ProcessOneCamera or ProcessSeveralCameras methods, which expand the selection
 * to related devices and open the window only when none is already open; the static instance is
 * cleared again when the window closes. Once confirmed, each action closes this window before its
 * work goes on. Exports and multi-device restarts then process devices one at a time on a
 * background thread and report each result in a separate message list window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TelviTec.FusionView.ControlLib;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsWindow.xaml
    /// </summary>
    public partial class AdvancedOptionsWindow : Window, ICanBeActivatedFromAnotherProcess
    {
        /// <summary>
        /// The one open instance, or null when none is open. ProcessSeveralCameras will not open a
        /// second window while this is set, and the Closing handler resets it.
        /// </summary>
        private static AdvancedOptionsWindow _me;
        /// <summary>
        /// Devices this window acts on, as set through myCameras. Each channel in the selection has
        /// been replaced by its parent video server, or dropped when the parent cannot be found.
        /// </summary>
        private List<UICamera> _cameras = null;
        private bool _isActivatedFromAnotherProcess = false;
        /// <summary>
        /// The progress window opened by an export or multi-device restart. It and its message list
        /// are updated by the worker thread and its completion callback.
        /// </summary>
        private MessageListWindow _messageListWindow;
        private MessageList _messlist = null;
        /// <summary>
        /// Cameras whose reboot request failed in rebootSeveralCameras; the completion callback
        /// compares its count with the selection to choose the final status text.
        /// </summary>
        private List<UICamera> _failedToReboot;
        /// <summary>
        /// One-based position of the device being processed, shown in the progress text; reset to
        /// zero before each batch.
        /// </summary>
        private int _nowProcessing = 0;
        /// <summary>
        /// Static, so the folder last used for an export carries over between openings of this
        /// window; it stays empty until a file or folder has been chosen.
        /// </summary>
        private static String _lastChosenFolder = "";
        private Logger _log = Logger.GetInstance();
        private DataManager _dm = DataManager.GetInstance();

        public AdvancedOptionsWindow()
        {
            InitializeComponent();
            this.Closing += on_AdvancedOptionsWindow_Closing;
        }

        #region ICanBeActivatedFromAnotherProcess members

        public bool IsActivatedFromAnotherProcess
        {
            get { return _isActivatedFromAnotherProcess; }
            set { _isActivatedFromAnotherProcess = value; }
        }

        #endregion

        /// <summary>
        /// Setting this normalises the selection and fills the UI: channels are swapped for their
        /// parent video servers, then the title and the camera list are updated. The list passed in
        /// is modified in place and kept.
        /// </summary>
        private List<UICamera> myCameras
        {
            get
            {
                return _cameras;
            }
            set
            {
                // Walks backwards so that RemoveAt and Insert at index i leave the lower,
                // not-yet-visited indexes where they were. Example: [VS, ch1, ch2], where both
                // channels belong to VS, becomes [VS]. ch2 and ch1 are removed, and VS is not
                // inserted again because the list already holds it.
                for (int i = value.Count - 1; i >= 0; i--)
                {
                    if (value[i].IsChannel)
                    {
                        UICamera camera = _dm.FindCamera(value[i].ParentID);
                        value.RemoveAt(i);
                        if (camera != null  &&  !value.Contains(camera))
                        {
                            value.Insert(i, camera);
                        }
                    }
                }
                _cameras = value;

                if (_cameras.Count == 1)
                {
                    // Add the camera's name to the Title
                    Title = Title + " - " + _cameras[0].Name;
                }

                // Because we want this window to work for both cameras and video servers, we
                // want to avoid showing the camera name or camera list if this is being opened
                // for a camera and not a video server.
                if (_cameras.Count == 1  &&  !_cameras[0].IsVideoServer)
                {
                    // Zero width hides the column, and the early return leaves xCameras empty when
                    // the selection is a single device that is not a video server.
                    xCameraColumn.Width = new GridLength(0);
                    return;
                }
                // Several devices, or a single video server, have their sorted names added to
                // xCameras.
                List<string> temp = UICamera.GetSortedListOfCameraNamesWithChannels(_cameras);

                foreach (string s in temp)
                {
                    xCameras.Items.Add(s);
                }
            }
        }

        /// <summary>
        /// A foundation camera also brings each of its blades, so the window acts on all of them
        /// together.
        /// </summary>
        public static void ProcessOneCamera(UICamera camera, Window owner, bool isActivatedFromAnotherProcess)
        {
            List<UICamera> cameras = new List<UICamera>();
            cameras.Add(camera);
            if (camera.IsFoundation)
            {
                foreach (UICamera c in camera.Blades)
                {
                    cameras.Add(c);
                }
            }

            ProcessSeveralCameras(cameras, owner, isActivatedFromAnotherProcess);
        }

        /// <summary>
        /// IDs with no matching camera are skipped. If none match, the list is empty and no window
        /// opens.
        /// </summary>
        public static void ProcessSeveralCameras(List<ServerViqID> cameraIDs, Window owner, bool isActivatedFromAnotherProcess)
        {
            List<UICamera> cameras = new List<UICamera>();
            foreach (ServerViqID cameraID in cameraIDs)
            {
                UICamera camera = DataManager.GetInstance().FindCamera(cameraID);
                if (camera != null)
                {
                    cameras.Add(camera);
                }
            }

            ProcessSeveralCameras(cameras, owner, isActivatedFromAnotherProcess);
        }

        public static void ProcessSeveralCameras(List<UICamera> cameras, Window owner, bool isActivatedFromAnotherProcess)
        {
            // Does nothing if a window is already open or the list is null or empty. A second
            // request made while one is open is dropped, not queued.
            if (_me == null  &&  cameras != null  &&  cameras.Count > 0)
            {
                // The window works on this expanded list. The action log records only the cameras
                // originally requested, and the verbose log records the full list.
                List<UICamera> allCameras = UICamera.GetAllRelatedCameras(cameras);

                _me = new AdvancedOptionsWindow();
                _me.Owner = owner;
                // Set after construction because the setter uses xCameraColumn and xCameras, which
                // exist only once InitializeComponent has run.
                _me.myCameras = allCameras;
                _me.IsActivatedFromAnotherProcess = isActivatedFromAnotherProcess;
                UICamera.GetIncompleteStringOfCameraNames(allCameras);
                Logger.GetInstance().WriteAction("Opening AdvancedOptionsWindow for camera(s): {0}", UICamera.GetStringOfCameraIDs(cameras));
                Logger.GetInstance().WriteVerbose("Opening AdvancedOptionsWindow: Full List is: {0}", UICamera.GetStringOfCameraIDs(allCameras));
                Misc.ShowQuasiModal(_me);
            }
        }

        /// <summary>
        /// Asks where to save, then hands off to exportDeviceConfigurations. Cancelling either
        /// dialog returns without closing this window.
        /// </summary>
        private void exportDevices()
        {
            if (_cameras == null  ||  _cameras.Count == 0) {return;}

            // Do this before showing modal dialog so referring context is able to click on it and stop the camera from streaming
            EventBroadcaster.FireEventFileDialogOpen();

            // A single device gets a save dialog with a suggested file name. Several devices get a
            // folder dialog, and each file is named after its own device.
            if (_cameras.Count == 1)
            {
                _log.WriteAction("Exporting camera tree");

                // Export one camera
                String s = "DEVICE_CONFIG_" + Util.GetRidOfCharactersForbiddenInFileName(_cameras[0].Name);
                SaveFileDialog d = new SaveFileDialog();
                d.AddExtension = true;
                d.FileName = s;
                d.DefaultExt = "xml";
                // OverwritePrompt asks before an existing file is replaced, and AddExtension with
                // DefaultExt appends .xml when the user types a name without an extension.
                d.OverwritePrompt = true;
                d.CheckPathExists = true;
                d.ValidateNames = true;
                d.Filter = "Export Files|*.xml|All Files|*.*";

                // If file openned the first time, use default folder.
                if (_lastChosenFolder == "")
                {
                    // After a first export, InitialDirectory is left unset, so the dialog falls
                    // back on its own default and does not use _lastChosenFolder.
                    d.InitialDirectory = Config.GetInstance().GetConfigFolder();
                }

                String fullFileName = "";
                bool? result = d.ShowDialog(MiscUtils.ApplicationWindow);
                // ShowDialog returns a nullable bool, so only an explicit true counts as a chosen
                // file; false or null end the method without exporting.
                if (result == true)
                {
                    fullFileName = d.FileName;
                    if (!String.IsNullOrEmpty(fullFileName))
                    {
                        // The remembered folder becomes the starting point of a later multi-device
                        // folder dialog.
                        _lastChosenFolder = Path.GetDirectoryName(fullFileName);
                        exportDeviceConfigurations(fullFileName);
                    }
                }
            }
            else if (_cameras.Count > 1)
            {
                // Export several cameras, one XML file for each
                String folderName = Misc.OpenFolderDialog(xPleaseChooseFolderText.Text, _lastChosenFolder, true);
                // An empty folder name is taken as cancellation.
                if (folderName == "")
                {
                    return;
                }

                _lastChosenFolder = folderName;
                // An empty file name is passed because, with several devices, the worker builds
                // one path per device inside _lastChosenFolder.
                exportDeviceConfigurations("");
            }
        }

        /// <summary>
        /// Shows a progress list, closes this window and exports each device on a background
        /// thread, reporting success or failure per device. fullFileName is the target only when
        /// one device is selected; otherwise it is rebuilt for each device.
        /// </summary>
        private void exportDeviceConfigurations(string fullFileName)
        {
            UICameraBackup bac = new UICameraBackup();

            _messageListWindow = new MessageListWindow();
            // The list gets this window's owner because this window is closed before the list is
            // shown.
            _messageListWindow.Owner = Owner;
            if (_cameras.Count == 1)
            {
                _messageListWindow.Title = string.Format(xExportingOneDeviceConfigurationTitle.Text, _cameras[0].Name);
            }
            else
            {
                _messageListWindow.Title = xExportingManyDeviceConfigurationTitle.Text;
            }
            _messlist = _messageListWindow.MessageList;
            string pretext = xExportingDeviceConfigurationFormat.Text;
            string completed = xCompletedText.Text;
            string failed = xFailedText.Text;
            // The header starts at device 1 of the selection count, and the worker rewrites it as
            // each device begins.
            _messlist.HeaderText = string.Format(pretext, 1, _cameras.Count);

            // We're just opening a Message List. There is no progress (value) to show. It's all indeterminate.
            _messlist.ProgressIsIndeterminate = true;
            _messlist.ShowProgressBar = true;
            // The OK button stays hidden until the completion callback reports success, so a
            // failed or timed-out run ends with no OK button.
            _messlist.HideOKButton = true;

            // Don't show the progress until our point is reached
            _nowProcessing = 0;

            Close();
            _messageListWindow.Show();

            // Channels are exported through their video server, so the video server is exported once
            // and its channels are added to the number of devices being exported.
            List<UICamera> camerasToExport = new List<UICamera>();
            // Example: selecting camera A and one channel of a video server that has four channels
            // gives camerasToExport = [A, server] and totalDevicesBeingExported = 2 + 4 = 6.
            // Further channels of the same server add nothing because the server is already
            // listed.
            int totalDevicesBeingExported = _cameras.Count;
            foreach (UICamera c in _cameras)
            {
                if (c.IsChannel)
                {
                    UICamera videoServer = _dm.FindCamera(c.ParentID);
                    if (videoServer != null  &&  !camerasToExport.Contains(videoServer))
                    {
                        camerasToExport.Add(videoServer);
                        totalDevicesBeingExported  +=  videoServer.ChannelIDs.Count;
                    }
                }
                else if (!camerasToExport.Contains(c))
                {
                    camerasToExport.Add(c);
                }
            }

            // Allow time for every device. If we don't give ourselves enough time, the whole operation will be killed
            // by the thread manager and none of the devices will have been exported
            MiscUtils.DoThread("ExportingDeviceConfigurations", 100000 * totalDevicesBeingExported,
            delegate
            {
                foreach (UICamera camera in camerasToExport)
                {
                    // Incremented before it is shown, so the first device appears as 1.
                    _nowProcessing++;
                    _messlist.HeaderText = string.Format(pretext, _nowProcessing, _cameras.Count);
                    if (_cameras.Count > 1)
                    {
                        // With several devices the path is rebuilt for each one in the chosen
                        // folder. For example, a device named Lobby, whose name has no forbidden
                        // characters, is written to DEVICE_CONFIG_Lobby.xml.
                        String justName = "DEVICE_CONFIG_" + Util.GetRidOfCharactersForbiddenInFileName(camera.Name) + ".xml";
                        fullFileName = Path.Combine(_lastChosenFolder, justName);
                    }

                    bool worked = false;
                    // A false result is listed with the failed text and the loop moves on. An
                    // exception instead ends the loop and reaches the completion callback.
                    if (camera.IsVideoServer)
                    {
                        worked = bac.ExportVideoServer(camera, fullFileName);
                    }
                    else
                    {
                        worked = bac.ExportCamera(camera, fullFileName);
                    }
                    string result = worked ? completed : failed;

                    _messlist.AddMessage(camera.Name, camera.ID.ToStringShort(), camera.IPAddress, result);
                }
            },
            delegate(Exception ex)
            {
                _messageListWindow.Title = xExportingManyDeviceConfigurationTitle.Text;
                _messlist.ShowProgressBar = false;
                // A ThreadAbortException is reported as a timeout and any other exception as a
                // failure with its message. Null means the loop ran through every device.
                if (ex is System.Threading.ThreadAbortException)
                {
                    _messlist.PostText = UIText.Get("OperationTimedOut") + ".";
                }
                else if (ex != null)
                {
                    _messlist.PostText = UIText.Get("OperationFailed") + ". " + UIText.Get("Exception") + ": " + ex.Message;
                }
                else
                {
                    _messlist.PostText = UIText.Get("OperationCompleted");
                    _messlist.HideOKButton = false;
                }
            },
            ThreadPriority.BelowNormal);
        }

        private void importDevices(bool fromFileRatherThanFolder)
        {
            // The import window is prepared 300 milliseconds later, after the Close below has run.
            // _cameras and IsActivatedFromAnotherProcess are read when the delayed call runs, not
            // when it is scheduled.
            MiscUtils.DoAfterMilliseconds(300,
            delegate
            {
                ImportDeviceConfigurationWindow.PrepareImportDevices(fromFileRatherThanFolder, _cameras, IsActivatedFromAnotherProcess);
            });
            Close();
        }

        /// <summary>
        /// Asks for confirmation, then reboots each selected device in turn on a background thread.
        /// Only failures are listed, each with the message returned by the reboot call. Answering
        /// No just closes this window.
        /// </summary>
        private void rebootSeveralCameras()
        {
            // confirmation of reboot of several cameras
            MessageBoxResult a = CyvitixMessageBox.ShowQuestionText(this, xAreYouSureToRestartSelectedCamerasText.Text);
            if (a == MessageBoxResult.Yes)
            {
                _messageListWindow = new MessageListWindow();
                _messageListWindow.Owner = Owner;
                _messageListWindow.Title = UIText.Get("RestartingCameras");
                _messlist = _messageListWindow.MessageList;
                _messlist.PreText = UIText.Format("SelectedCamerasAreRestarting", 1, _cameras.Count);
                _failedToReboot = new List<UICamera>();
                _nowProcessing = 0;
                // Every device is marked and announced as rebooting before any reboot request is
                // sent.
                foreach (UICamera c in _cameras)
                {
                    // The camera has to be presented as rebooting before the rebooting event is fired,
                    // so that listeners of the event see it as rebooting.
                    c.PresentAsRebooting();
                    EventBroadcaster.FireEventCameraRebooting(c);
                }

                Close();
                _messageListWindow.Show();
                // The time allowance is 100000 per selected camera.
                MiscUtils.DoThread("RebootingSeveralCameras", 100000 * _cameras.Count,
                delegate
                {
                    foreach (UICamera camera in _cameras)
                    {
                        _nowProcessing++;
                        _messlist.PreText = UIText.Format("SelectedCamerasAreRestarting", _nowProcessing, _cameras.Count);
                        bool amSure = true;
                        ResultString result = UIHttp.RebootCamera(camera, amSure);
                        // Successful reboots add nothing to the list. A failure is remembered for
                        // the completion callback and listed with the message the reboot call
                        // returned.
                        if (!result.OK)
                        {
                            _failedToReboot.Add(camera);
                            _messlist.AddMessage(camera.Name, camera.ID.ToStringShort(), camera.IPAddress, result.Message);
                        }
                    }
                },
                delegate (Exception ex)
                {
                    // A timeout or any exception makes every selected camera accessible again. A
                    // normal finish does so only for the cameras that failed.
                    if (ex is System.Threading.ThreadAbortException)
                    {
                        _messlist.PreText = UIText.Get("OperationTimedOut") + ".";
                        foreach (UICamera c in _cameras)
                        {
                            c.Accessible = true;
                        }
                    }
                    else if (ex != null)
                    {
                        _messlist.PreText = UIText.Get("OperationFailed") + ". " + UIText.Get("Exception") + ": " + ex.Message;
                        foreach (UICamera c in _cameras)
                        {
                            c.Accessible = true;
                        }
                    }
                    else if (_failedToReboot.Count < _cameras.Count)
                    {
                        _messlist.PreText = UIText.Get("SelectedCamerasRestarted");
                        if (_failedToReboot.Count > 0)
                        {
                            foreach (UICamera c in _failedToReboot)
                            {
                                c.Accessible = true;
                            }
                        }
                    }
                    else
                    {
                        _messlist.PreText = UIText.Get("OperationFailed") + ".";
                        foreach (UICamera c in _failedToReboot)
                        {
                            c.Accessible = true;
                        }
                    }

                    // Whatever the outcome, a heading is appended whenever a camera failed,
                    // introducing the failure messages the worker added.
                    if (_failedToReboot.Count > 0)
                    {
                        _messlist.PreText = _messlist.PreText + "\r\n\r\n" + UIText.Get("FollowingCamerasFailedToRestart");
                    }
                },
                ThreadPriority.BelowNormal);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// After a Yes, the owner is read before Close and passed on, so the firmware window gets
        /// the same owner as this one. Answering No leaves this window open.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        private void on_xUpgradeFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (_cameras != null)
            {
                MessageBoxResult a = CyvitixMessageBox.ShowQuestionText(this, xAreYouSureToUpgradeText.Text);
                if (a == MessageBoxResult.Yes)
                {
                    Window owner = Owner;
                    Close();
                    CameraFirmwareWindow.UpgradeSeveralCameras(_cameras, owner);
                }
            }
        }

        /// <summary>
        /// Several devices go to rebootSeveralCameras, which closes this window itself. A single
        /// device is rebooted within this click handler.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        private void on_xRestart_Click(object sender, RoutedEventArgs e)
        {
            if (_cameras != null)
            {
                if (_cameras.Count > 1)
                {
                    rebootSeveralCameras();
                }
                if (_cameras.Count == 1)
                {
                    // Not sure if a message box is the best way to handle this or not. But let's
                    // see how it goes with users.
                    MessageBoxResult a = CyvitixMessageBox.ShowQuestionText(this, xAreYouSureToRestartText.Text);
                    if (a == MessageBoxResult.Yes)
                    {
                        UICamera c = _cameras[0];
                        // Unlike the multi-device path, the event fires before the request, and
                        // the camera is presented as rebooting only once the request succeeds. On
                        // failure the camera is made accessible again.
                        EventBroadcaster.FireEventCameraRebooting(c);
                        bool amSure = true;
                        ResultString result = UIHttp.RebootCamera(c, amSure);
                        if (result.OK)
                        {
                            c.PresentAsRebooting();
                            CyvitixMessageBox.ShowModelessText(result.Message);
                        }
                        else
                        {
                            c.Accessible = true;
                            CyvitixMessageBox.ShowErrorText(this, result.Message);
                        }
                        // After a Yes the window closes whatever the result; after a No it stays
                        // open.
                        Close();
                    }
                }
            }
        }

        private void on_xDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs however the window closes, including the Close calls in the actions, so
        /// ProcessSeveralCameras can open a new window afterwards.
        /// </summary>
        private void on_AdvancedOptionsWindow_Closing(object sender, CancelEventArgs e)
        {
            _me = null;
        }

        private void on_xExportDeviceConfiguration_Click(object sender, RoutedEventArgs e)
        {
            exportDevices();
        }

        [SuppressMessage("Microsoft.Usage", "CA1801", Justification="Leave parameter in code for future use")]
        private void on_xImportDeviceConfigurationFromFile_Click(object sender, RoutedEventArgs e)
        {
            // true selects import from a single file; the folder handler below passes false.
            importDevices(true);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801", Justification="Leave parameter in code for future use")]
        private void on_xImportDeviceConfigurationFromFolder_Click(object sender, RoutedEventArgs e)
        {
            importDevices(false);
        }
    }
}
