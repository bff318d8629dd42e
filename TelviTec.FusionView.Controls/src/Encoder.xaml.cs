/*
 * A WPF settings page for one encoder channel that loads values from _settingsMgr into its
 * controls in RefreshUI and writes user edits back through its event handlers. The
 * _refreshedInternally flag is raised while code sets control values, so the handlers ignore those
 * changes and do not treat them as user edits. Attaching an IP camera goes through a modal dialog
 * whose results are imposed into the settings and then spread to the sibling channels, held at
 * _allSettingsManagers[channel + 1]. Detaching runs on a worker thread and can also reset the
 * channel through DevastateCamera. DevastateCamera deletes the channel's presets and folders,
 * sends a PSIA reset and forces a reboot.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>SettingsControl dealing with camera setup and image settings
    /// </summary>
    public partial class Encoder : SettingsControl
    {
        /// <summary>Constructor
        /// </summary>
        public Encoder()
        {
            // Raised before InitializeComponent so that change events fired while the XAML loads
            // return early instead of writing into the settings; it is lowered again at the end of
            // the constructor.
            _refreshedInternally = true;
            OnceIsGoodEnough = true;
            InitializeComponent();

            Background = Brushes.Transparent;

            // The night-time ValueChanged handlers are attached only on first visibility, in
            // SettingsControl_EventFirstVisible, rather than here.
            EventFirstVisible += SettingsControl_EventFirstVisible;

            // set tags
            cbPtz.Tag = "PTZ.Enabled";
            // Tags pair controls with setting keys; of the camera type radio buttons, only
            // rbTypeColor carries one.
            rbTypeColor.Tag = "Video.Encoder.Camera.Type";
            xTimeNightStart.Tag = "Video.Encoder.DayNight.NightTime";
            xTimeNightEnd.Tag = "Video.Encoder.DayNight.DayTime";

            // Adds the Enabled key to SettingNames, the list that AreSettingValuesSameAsCamera
            // walks.
            SettingNames.Add("Video.Encoder.Enabled");
            // Groups are given as one comma-separated string.
            SettingsGroups = "Video.Encoder, PTZ";

            _pageName = UIText.Get("EncoderPage");

            _initialized = true;
            _refreshedInternally = false;
        }

        /// <summary>
        /// Set only when the background PTZ write succeeds; ApplyChanges clears it.
        /// </summary>
        private bool _ptzEnableChanged;

        /// <summary>
        /// Fallbacks RefreshUI uses when a stored night or day time is empty. They are parsed with
        /// the en-US culture.
        /// </summary>
        private const string NIGHT_START_DEFAULT = "20:00:00";
        private const string NIGHT_END_DEFAULT = "07:00:00";

        /// <summary>
        /// A fixed culture makes the "HH:mm:ss" strings parse and format the same way whatever the
        /// user's locale is.
        /// </summary>
        private readonly CultureInfo _enUS = new CultureInfo("en-US");

        public override void RefreshUI()
        {
            // Stays true until the end of the method, so the IsChecked, Value and SelectedIndex
            // assignments below do not run the handlers' write-back.
            _refreshedInternally = true;

            base.RefreshUI();

            // The Enabled checkbox is filled only for cameras matching version 4.3.0; for any
            // other version its panel is collapsed.
            if (_currentCamera.IsVersion("4.3.0"))
            {
                xIsEnabled.IsChecked = _settingsMgr["Video.Encoder.Enabled"] == "true";
            }
            else
            {
                xIsEnabledPanel.Visibility = Visibility.Collapsed;
            }

            // allow access to FLIR camera type if appropriate
            if (_settingsMgr != null && _currentCamera != null && _currentCamera.IsFLIR)
            {
                // The FLIR option is only ever made visible here; this method never hides it
                // again.
                rbTypeFLIR.Visibility = Visibility.Visible;
            }

            // VIDEO_ENCODER_CAMERA_TYPE
            switch (_settingsMgr["Video.Encoder.Camera.Type"])
            {
                // Stored codes "0" to "3" select the four radio buttons, so "2" checks Day/Night.
                // Any other value leaves the current selection as it was.
                case "0":
                    rbTypeColor.IsChecked = true;
                    break;
                case "1":
                    rbTypeBW.IsChecked = true;
                    break;
                case "2":
                    rbTypeDayNight.IsChecked = true;
                    break;
                case "3":
                    rbTypeFLIR.IsChecked = true;
                    break;
            }

            // For the versions these IsVersion calls match, the night-time panel is hidden and the
            // stored times are not read.
            if (_currentCamera.IsVersion("4.3.0") || _currentCamera.IsVersion("2.6.0", "2.99.99"))
            {
                xNightTimePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // VIDEO_ENCODER_DAY_NIGHT_TIME
                try
                {
                    // night time
                    var s = _settingsMgr["Video.Encoder.DayNight.NightTime"];
                    // A missing or empty night start falls back to 20:00:00.
                    if (string.IsNullOrEmpty(s))
                        s = NIGHT_START_DEFAULT;

                    // day time
                    var d = _settingsMgr["Video.Encoder.DayNight.DayTime"];
                    // A missing or empty day time falls back to 07:00:00.
                    if (string.IsNullOrEmpty(d))
                        d = NIGHT_END_DEFAULT;

                    // A time-only string parses to today's date at that time; the change handlers
                    // write back only the time of day. If the first parse succeeds and the second
                    // throws, the start is updated and the end keeps its old value. The error is
                    // only logged.
                    xTimeNightStart.Value = DateTime.Parse(s, _enUS);
                    xTimeNightEnd.Value = DateTime.Parse(d, _enUS);
                }
                catch (Exception e)
                {
                    Logger.GetInstance().WriteError(e.Message);
                }
            }

            // Collapsed by default and shown only for IP cameras. For an IP camera the night-time
            // panel is hidden even if it was shown above.
            xAttachedCameraPanel.Visibility = Visibility.Collapsed;
            if (_currentCamera.IsIpCamera)
            {
                xAttachedCameraPanel.Visibility = Visibility.Visible;
                xNightTimePanel.Visibility = Visibility.Collapsed;

                enableAttachedCameraPanels();

                xAttachedCameraModel.Text = _settingsMgr["Video.Encoder.IpCamera.Model"];
                xStreamUrl.Text = _settingsMgr["Video.Encoder.IpCamera.Url"];
                xStreamOver.Text = _settingsMgr["Video.Encoder.IpCamera.StreamOver"];
                xPtzWebProtocol.Text = _settingsMgr["Video.Encoder.IpCamera.PtzWebProtocol"];
                xPtzWebPort.Text = _settingsMgr["Video.Encoder.IpCamera.PtzWebPort"];
                // The resolution is shown only when both width and height parse to values above
                // zero; "1920" and "1080" display as "1920 x 1080", while "0" for either leaves it
                // blank.
                xNativeResolution.Text = "";
                if (Util.ParseIntNeutral(_settingsMgr["Video.Encoder.IpCamera.Width"]) > 0
                        && Util.ParseIntNeutral(_settingsMgr["Video.Encoder.IpCamera.Height"]) > 0)
                {
                    xNativeResolution.Text = _settingsMgr["Video.Encoder.IpCamera.Width"] + " x " + _settingsMgr["Video.Encoder.IpCamera.Height"];
                }

                // A URL without a model name is labelled "Other".
                if (string.IsNullOrWhiteSpace(xAttachedCameraModel.Text))
                {
                    xAttachedCameraModel.Text = UIText.Get("Other");
                }

                // Without a stream URL the channel is treated as unattached: the model label is
                // overwritten, the fields are cleared, and empty model and StreamOver values are
                // imposed into the settings.
                if (string.IsNullOrWhiteSpace(xStreamUrl.Text))
                {
                    xAttachedCameraModel.Text = UIText.Get("NoneAttached");
                    xStreamUrl.Text = xStreamOver.Text = "";
                    xNativeResolution.Text = "";
                    _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Model", "");
                    _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.StreamOver", "");
                }

                // The value is stored as "1" or "0"; anything other than "1" displays as No.
                var isUseIpCameraTime = _settingsMgr["Video.Encoder.IpCamera.UseIpCameraTime"] == "1";
                xUseIpCameraTime.Text = isUseIpCameraTime ? UIText.Get("Yes") : UIText.Get("No");

                // Detach is available only while a stream URL is shown.
                Misc.Enable(xDetach, !string.IsNullOrWhiteSpace(xStreamUrl.Text));
            }
            else if (_allSettingsManagers.Count > 1 && _currentCamera.IsVersion("4.0.1"))
            {
                // For non-IP channels, the video standard combo is refreshed only when there is
                // more than one settings manager and the camera matches version 4.0.1.
                refreshInputVideoStandard();
                xCommonToWholeDevice.Visibility = Visibility.Visible;
            }


            // Reads the PTZ checkbox as it stands after the updates above, to decide whether the
            // PTZ web protocol and port rows are shown.
            var isPtz = cbPtz.IsChecked == true;
            setVisibilityOfIpPtzParameters(isPtz);

            // Lowered so that later edits by the user reach the handlers.
            _refreshedInternally = false;
        }

        /// <summary>
        /// Resets one channel of a video server. It deletes the presets of matching sub-cameras,
        /// sends a PSIA reset PUT, re-disables the channel if it was disabled, and deletes the
        /// channel's clip and teach folders. Errors inside the try are logged and swallowed. It
        /// runs on the caller's thread and is called from the detach worker.
        /// </summary>
        public static void DevastateCamera(UICamera videoServer, int channel)
        {
            try
            {
                _log.WriteInfo("DevastateCamera: videoServer: {0}, channel: {1}", videoServer.NameForLog, channel);

                // delete any presets that this camera has
                foreach (UICamera cam in videoServer.SubCameras)
                {
                    // Presets are deleted for every sub-camera whose Channel equals the given
                    // channel.
                    if (cam.Channel == channel)
                    {
                        DataManager.GetInstance().DeletePtzCameraPresets(cam.ID);
                    }
                }

                var url = UIHttp.GetCameraBaseURL(videoServer);

                // An empty base URL is only logged; the method goes on and builds the reset URI
                // from the empty string.
                if (url == "")
                {
                    _log.WriteError("DevastateCamera: {0} - failed to get base URL", videoServer.NameForLog);
                }

                // avoid re-enabling disabled channels - save off the enabledness before setting
                var enabledness = PsiaSettingsProvider.GetEnabledness(videoServer);

                // For channel 2 the path ends in ".../channels/2/reset"; the PUT is sent with an
                // empty body.
                var uri = url + "/PSIA/CYVITIX/System/VirtualCamera/channels/" + channel + "/reset";

                var response = UIHttp.PutXml(uri, "", "PUT", false);
                PsiaProxy.Me.ProcessResponse(response);

                // restore disabled channels
                if (enabledness != null && enabledness.Length > channel && !enabledness[channel])
                {
                    PsiaSettingsProvider.EnableIpCamera(videoServer, channel.ToString(), false);
                }

                // The folder name joins the MAC address and the channel with a dash. The same name
                // is used under both the clip root and the teach root.
                var camFolderName = videoServer.MacAddress + "-" + channel;

                var clipRoot = Path.Combine(Config.Me.GetClipFolder(), camFolderName);
                var teachRoot = Path.Combine(Config.Me.GetTeachFolder(), camFolderName);

                // Each folder is deleted only if it exists. The log lines on either side of the
                // delete show whether it finished.
                if (Directory.Exists(clipRoot))
                {
                    _log.WriteInfo("DevastateCamera: {0} - will delete folder {1}", videoServer.NameForLog, clipRoot);
                    Util.DeleteDirectory(clipRoot);
                    _log.WriteInfo("DevastateCamera: {0} - deleted folder {1}", videoServer.NameForLog, clipRoot);
                }

                if (Directory.Exists(teachRoot))
                {
                    _log.WriteInfo("DevastateCamera: {0} - will delete folder {1}", videoServer.NameForLog, teachRoot);
                    Util.DeleteDirectory(teachRoot);
                    _log.WriteInfo("DevastateCamera: {0} - deleted folder {1}", videoServer.NameForLog, teachRoot);
                }

                _log.WriteInfo("DevastateCamera: videoServer: {0}, channel: {1} - completed", videoServer.NameForLog, channel);
            }
            catch (Exception ex)
            {
                _log.WriteError("DevastateCamera: {0} - Exception: {1}", videoServer.NameForLog, ex.Message);
            }

            // While we're at it, let's make sure the system's gonna reboot before anything attempts to connect to the re-setup IP camera device
            CameraSettingsManager.ForceImminentReboot();
        }

        public override void ApplyChanges()
        {
            // The only other work here is clearing the PTZ flag.
            _settingsMgr.CheckIfFlirChangeRequiresReboot(); // Need to do it before we Apply

            if (_ptzEnableChanged)
            {
                _ptzEnableChanged = false;
            }
        }

        #region Private methods

        private void refreshInputVideoStandard()
        {
            var sVideoStandard = _settingsMgr["Video.Encoder.Standard"];
            // The standard is stored as the combo index. A parsed value outside 0 to 2, such as 5,
            // is shown as index 0.
            int iVideoStandard = Util.ParseIntNeutral(sVideoStandard);
            if (iVideoStandard < 0 || iVideoStandard > 2)
            {
                iVideoStandard = 0;
            }
            xInputVideoStandard.SelectedIndex = iVideoStandard;
        }

        private void enableAttachedCameraPanels()
        {
        }

        /// <summary>
        /// Applies one enabled flag per channel. Channel i maps to _allSettingsManagers[i + 1], so
        /// entry 0 is skipped. The loop stops at whichever runs out first: with three managers and
        /// four flags, only channels 0 and 1 are handled. For each channel it imposes Enabled,
        /// syncs the checkbox when it is the current channel, and adds or removes the channel's
        /// node in the tree.
        /// </summary>
        private void handleEnabledness(bool[] enabledness)
        {
            if (enabledness != null)
            {
                for (int i = 0; i < _allSettingsManagers.Count - 1 && i < enabledness.Length; i++)
                {
                    _allSettingsManagers[i + 1].ImposeSetting("Video.Encoder.Enabled", enabledness[i] ? "true" : "false");
                    if (_currentCamera.Channel == i)
                    {
                        xIsEnabled.IsChecked = enabledness[i];
                    }

                    enableCamera(_allSettingsManagers[i + 1].Camera, enabledness[i]);
                }
            }
        }

        /// <summary>
        /// True puts the camera back into the tree through ReAttachChannelToTree; false removes its
        /// node by ID.
        /// </summary>
        private void enableCamera(UICamera camera, bool indeed)
        {
            if (indeed)
            {
                DataManager.GetInstance().ReAttachChannelToTree(camera);
            }
            else
            {
                DataManager.GetInstance().RemoveCameraNode(camera.ID, true);
            }
        }

        /// <summary>
        /// Uses the same i + 1 mapping. Any channel other than the current one whose resolution
        /// level is 0 gets its model and URL cleared and its width and height set to "0". The
        /// current channel is left to the attach handler.
        /// </summary>
        private void handleByproductDetachments(int[] resolutionLevels)
        {
            if (resolutionLevels != null)
            {
                for (var i = 0; i < _allSettingsManagers.Count - 1 && i < resolutionLevels.Length; i++)
                {
                    if (_currentCamera.Channel != i && resolutionLevels[i] == 0)
                    {
                        var settingsManager = _allSettingsManagers[i + 1];
                        settingsManager.ImposeSetting("Video.Encoder.IpCamera.Model", "");
                        settingsManager.ImposeSetting("Video.Encoder.IpCamera.Url", "");
                        settingsManager.ImposeSetting("Video.Encoder.IpCamera.Width", "0");
                        settingsManager.ImposeSetting("Video.Encoder.IpCamera.Height", "0");
                    }
                }
            }
        }

        /// <summary>
        /// Both PTZ web rows are shown only when PTZ is on and the current camera is an IP camera;
        /// otherwise both are collapsed.
        /// </summary>
        private void setVisibilityOfIpPtzParameters(bool isPTZ)
        {
            if (isPTZ == true && _currentCamera != null && _currentCamera.IsIpCamera)
            {
                xPtzWebProtocolPanel.Visibility = Visibility.Visible;
                xPtzWebPortPanel.Visibility = Visibility.Visible;
                return;
            }

            xPtzWebProtocolPanel.Visibility = Visibility.Collapsed;
            xPtzWebPortPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Until this runs, changes to the night-time pickers reach no handler.
        /// </summary>
        private void SettingsControl_EventFirstVisible()
        {
            xTimeNightStart.ValueChanged += on_NightStartChanged;
            xTimeNightEnd.ValueChanged += on_NightEndChanged;
        }
        #endregion

        #region Event handling
        /// <summary>
        /// For a change by the user (control initialized, no refresh under way, Config.Alive),
        /// PTZ.Enabled is written on a worker thread while a message is shown. The completion
        /// callback updates the UI. For a change made by code, only the visibility and the event
        /// are updated.
        /// </summary>
        private void on_PtzEnabled(object sender, RoutedEventArgs args)
        {
            bool isPTZ = cbPtz.IsChecked == true;
            if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally && Config.Alive)
            {
                InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...");
                var ok = false;
                MiscUtils.DoThread("PTZ Enabling", 100000,
                                    () =>
                                    {
                                        // bool.ToString gives "True" or "False" with a capital
                                        // letter.
                                        _settingsMgr["PTZ.Enabled"] = isPTZ.ToString();
                                        // The changed flags are set only when SetSingleParameter
                                        // reports success; a false return leaves ok false.
                                        if (_settingsMgr.SetSingleParameter("PTZ.Enabled"))
                                        {
                                            _changed = true;
                                            _ptzEnableChanged = true;
                                            ok = true;
                                        }
                                    },
                                    ex =>
                                    {
                                        InfoMessageWindow.CloseMessage();
                                        UpdateChangedStatus();
                                        if (ex != null)
                                        {
                                            CyvitixMessageBox.ShowErrorText(UIText.Get("Exception") + ": " + ex.Message);
                                            ok = false;
                                        }

                                        if (!ok)
                                        {
                                            // If the user checks the box and the write throws or
                                            // fails, isPTZ becomes false, so the rows hide and the
                                            // event reports false.
                                            isPTZ = !isPTZ;
                                        }

                                        setVisibilityOfIpPtzParameters(isPTZ);
                                        EventsHelper.Fire(EventPtzStateChanged, isPTZ);
                                    },
                                    ThreadPriority.BelowNormal);
            }
            else
            {
                setVisibilityOfIpPtzParameters(isPTZ);
                EventsHelper.Fire(EventPtzStateChanged, isPTZ);
            }
        }

        /// <summary>
        /// Writes the code of the first checked radio button, 0 to 3, in the same mapping RefreshUI
        /// reads, then updates the changed status.
        /// </summary>
        private void on_cameraTypeChanged(object sender, RoutedEventArgs e)
        {
            if (_refreshedInternally)
                return;

            if (rbTypeColor.IsChecked == true)
            {
                _settingsMgr["Video.Encoder.Camera.Type"] = "0";
            }
            else if (rbTypeBW.IsChecked == true)
            {
                _settingsMgr["Video.Encoder.Camera.Type"] = "1";
            }
            else if (rbTypeDayNight.IsChecked == true)
            {
                _settingsMgr["Video.Encoder.Camera.Type"] = "2";
            }
            else if (rbTypeFLIR.IsChecked == true)
            {
                _settingsMgr["Video.Encoder.Camera.Type"] = "3";
            }

            UpdateChangedStatus();
        }

        /// <summary>
        /// Only the time of day is stored, as a 24-hour value: 8:30 PM becomes "20:30:00".
        /// </summary>
        private void on_NightStartChanged(object sender, EventArgs e)
        {
            if (_refreshedInternally)
                return;
            
            var value = xTimeNightStart.Value;
            _settingsMgr["Video.Encoder.DayNight.NightTime"] = value.ToString("HH:mm:ss", _enUS);

            UpdateChangedStatus();
        }

        private void on_NightEndChanged(object sender, EventArgs e)
        {
            if (_refreshedInternally)
                return;

            var value = xTimeNightEnd.Value;
            // The night end is stored under the DayTime key, the same key RefreshUI reads it from.
            _settingsMgr["Video.Encoder.DayNight.DayTime"] = value.ToString("HH:mm:ss", _enUS);

            UpdateChangedStatus();
        }

        /// <summary>
        /// The selected index is not written into _settingsMgr. It is sent out through
        /// FireEventCommonSettingChanged, and the change marks a reboot as required.
        /// </summary>
        private void on_xInputVideoStandard_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_refreshedInternally)
                return;

            if (xInputVideoStandard.SelectedIndex > 2)
            {
                Logger.Fail("Invalid VIDEO_ENCODER_STANDARD value");
                return;
            }

            FireEventCommonSettingChanged("Video.Encoder.Standard", xInputVideoStandard.SelectedIndex.ToString());
            UpdateChangedStatus();
            CameraSettingsManager.UserChangesRequireReboot = true;
        }

        private void on_xAttachedCameraModel_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!_initialized)
                return;

            enableAttachedCameraPanels();
        }

        private void on_xAttachedCameraResolution_Changed(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fills the dialog from the current settings and shows it modally. Afterwards it updates
        /// the labels and imposes every IP camera key from the dialog, then passes the dialog's
        /// enabledness and resolution levels on to the other channels.
        /// </summary>
        private void on_xAttach_Click(object sender, RoutedEventArgs e)
        {
            var window = new AttachCameraWindow(_currentCamera, Window.GetWindow(this))
                {
                    IpCameraModel = xAttachedCameraModel.Text
                };

            // The "NoneAttached" and "Other" labels are placeholders, so they are replaced by an
            // empty model before the dialog sees them.
            if (window.IpCameraModel == UIText.Get("NoneAttached") || window.IpCameraModel == UIText.Get("Other"))
            {
                window.IpCameraModel = "";
            }

            window.IpCameraURL = _settingsMgr["Video.Encoder.IpCamera.Url"];
            window.IpCameraStreamOver = _settingsMgr["Video.Encoder.IpCamera.StreamOver"];
            window.IsIpCameraPtzHTTPS = _settingsMgr["Video.Encoder.IpCamera.PtzWebProtocol"] == "https";
            window.IpCameraPtzWebPort = Util.ParseIntNeutral(_settingsMgr["Video.Encoder.IpCamera.PtzWebPort"]);
            window.IpCameraColorType = _settingsMgr["Video.Encoder.Camera.Type"];
            window.IsIpCameraUseIpCameraTime = _settingsMgr["Video.Encoder.IpCamera.UseIpCameraTime"] == "1";

            // The values before the dialog, kept to decide afterwards whether a reboot is needed.
            var originalTime = window.IsIpCameraUseIpCameraTime;
            var originalWidth = window.IpCameraWidth = Util.ParseIntNeutral(_settingsMgr["Video.Encoder.IpCamera.Width"]);
            var originalHeight = window.IpCameraHeight = Util.ParseIntNeutral(_settingsMgr["Video.Encoder.IpCamera.Height"]);

            Misc.ShowModalDialog(window, Window.GetWindow(this));

            xAttachedCameraModel.Text = window.IpCameraModel;
            xStreamUrl.Text = window.IpCameraURL;
            xStreamOver.Text = window.IpCameraStreamOver;
            xNativeResolution.Text = "";
            xUseIpCameraTime.Text = window.IsIpCameraUseIpCameraTime ? UIText.Get("Yes") : UIText.Get("No");
            if (window.IsCameraAttached)
            {
                _log.WriteInfo("Attached IP Camera: {0}, Stream URL: {1}", _currentCamera.NameForLog, window.IpCameraURL);
                Misc.Enable(xDetach, true);
                if (window.IpCameraModel == "")
                {
                    xAttachedCameraModel.Text = UIText.Get("Other");
                }

                if (window.IpCameraWidth > 0
                    && window.IpCameraHeight > 0)
                {
                    xNativeResolution.Text = window.IpCameraWidth + " x " + window.IpCameraHeight;
                    _log.WriteInfo("  Native Resolution was: {0} x {1} and now is: {2} x {3}", originalWidth, originalHeight, window.IpCameraWidth, window.IpCameraHeight);

                    // Changing the native size, for example from 1280 x 720 to 1920 x 1080, forces
                    // a reboot. So does changing the camera-time flag. Both checks run only when
                    // the new width and height are above zero.
                    if (originalWidth != window.IpCameraWidth
                        || originalHeight != window.IpCameraHeight)
                    {
                        _log.WriteInfo("  And this is a good reason to reboot...");
                        CameraSettingsManager.ForceImminentReboot();
                    }

                    if (originalTime != window.IsIpCameraUseIpCameraTime)
                    {
                        _log.WriteInfo("  UseIpCameraTime was: {0} and now is: {1}.  And this is a good reason to reboot...",
                                        originalTime, window.IsIpCameraUseIpCameraTime);
                        CameraSettingsManager.ForceImminentReboot();
                    }
                }
            }
            else
            {
                // Blanking the dialog's model and URL makes the imposes below write empty strings.
                // The StreamOver, size, PTZ and time values are still taken from the dialog.
                Misc.Enable(xDetach, false);
                xAttachedCameraModel.Text = UIText.Get("NoneAttached");
                xStreamUrl.Text = xStreamOver.Text = "";
                window.IpCameraModel = window.IpCameraURL = "";
            }

            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Model", window.IpCameraModel);
            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Url", window.IpCameraURL);
            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.StreamOver", window.IpCameraStreamOver);
            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Width", "" + window.IpCameraWidth);
            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Height", "" + window.IpCameraHeight);

            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.PtzWebProtocol", window.IsIpCameraPtzHTTPS ? "https" : "http");
            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.PtzWebPort", "" + window.IpCameraPtzWebPort);

            _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.UseIpCameraTime", window.IsIpCameraUseIpCameraTime ? "1" : "0");

            handleEnabledness(window.Enabledness);
            handleByproductDetachments(window.ResolutionLevels);
        }

        /// <summary>
        /// Asks whether the camera should also be reset. The detach goes ahead whatever the answer;
        /// "Yes" only adds the DevastateCamera step, which also forces a reboot.
        /// </summary>
        private void on_xDetach_Click(object sender, RoutedEventArgs e)
        {
            var videoServer = _currentCamera.MyParent;
            var myChannel = _currentCamera.Channel;
            
            // Disabled while the operation runs; the completion callback sets its final state.
            Misc.Enable(xDetach, false);
            bool[] enabledness = null;
            var devastate = false;

            var result = CyvitixMessageBox.ShowQuestionText(Window.GetWindow(this), UIText.Get("ShouldDetachedIpCameraBeReset"));
            if (result == MessageBoxResult.Yes)
            {
                devastate = true;
            }

            var progressWindow = ProgressWindow.OpenSimpleAsymptotic(Window.GetWindow(this), UIText.Get("DetachingIpCamera"), false);
           
            MiscUtils.DoThread("DetachingIpCamera", 60000,
                                () =>
                                    {
                                        PsiaSettingsProvider.DetachIpCamera(videoServer, myChannel.ToString());

                                        // update enabledness - detachment disables the camera
                                        enabledness = PsiaSettingsProvider.GetEnabledness(videoServer);

                                        if (devastate)
                                        {
                                            DevastateCamera(videoServer, myChannel);
                                        }
                                    },
                                    ex =>
                                    {
                                        progressWindow.Close();
                                        Misc.Enable(xDetach, true);
                                        if (ex != null)
                                        {
                                            // A ThreadAbortException is reported as a timeout; any
                                            // other exception shows its message. In both cases the
                                            // method returns with the labels and settings
                                            // unchanged.
                                            if (ex is ThreadAbortException)
                                            {
                                                CyvitixMessageBox.ShowErrorText(Window.GetWindow(this), UIText.Get("OperationTimedOut"));
                                            }
                                            else
                                            {
                                                CyvitixMessageBox.ShowErrorText(Window.GetWindow(this), ex.Message);
                                            }
                                            return;
                                        }
                                        Misc.Enable(xDetach, false);
                                        xAttachedCameraModel.Text = UIText.Get("NoneAttached");
                                        xStreamUrl.Text = xStreamOver.Text = "";
                                        xNativeResolution.Text = "";
                                        // On success, the IP camera keys are imposed as empty
                                        // strings, width and height included.
                                        _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Model", "");
                                        _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Url", "");
                                        _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.StreamOver", "");
                                        _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Width", "");
                                        _settingsMgr.ImposeSetting("Video.Encoder.IpCamera.Height", "");
                                        // update enabledness - detachment disables the camera
                                        handleEnabledness(enabledness);
                                    },
                                    ThreadPriority.BelowNormal);
        }

        private void on_xIsEnabled_Click(object sender, RoutedEventArgs e)
        {
            // Writes lowercase "true" or "false", the same form RefreshUI compares against.
            _settingsMgr["Video.Encoder.Enabled"] = (xIsEnabled.IsChecked == true) ? "true" : "false";
            UpdateChangedStatus();
        }

        #endregion

        /// <summary>
        /// Raised by on_PtzEnabled with the resulting PTZ state, after the worker completes or at
        /// once for changes made by code.
        /// </summary>
        public event GenericEventHandler<bool> EventPtzStateChanged;

        protected override Panel ControlsRoot
        {
            // Gives the base class LayoutRoot as this page's root panel.
            get { return LayoutRoot; }
        }

        protected override bool AreSettingValuesSameAsCamera
        {
            // Returns false at the first setting in SettingNames, other than PTZ.Enabled, that
            // reports IsChanged, and true if none does or the list is empty. PTZ.Enabled is
            // written at once by on_PtzEnabled and is skipped here.
            get
            {
                foreach (var name in SettingNames)
                {
                    if (name != "PTZ.Enabled")
                    {
                        if (_settingsMgr.IsChanged(name))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }
    }
}
