/*
 * Shows a read-only information dialog for one camera or device and fills it from the given
 * UICamera. Rows that do not apply to the device kind are hidden or relabelled. Slower data comes
 * from background work started through MiscUtils.DoThread: camera time and zone, oldest recorded
 * video, and, on request, user accounts. Each completion callback gets null on success or the
 * exception, and then updates the controls. The time worker writes _timeZoneCode, _sTime and
 * _whenRetrieved, which prepareTimeAndTimezone, the oldest-video callback and the per-second pulse
 * handler read. The pulse subscription made after the time arrives is removed when the window
 * closes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    public partial class InformationWindow : Window, ICanBeActivatedFromAnotherProcess
    {
        public InformationWindow(FusionView.UILogic.UICamera camera)
        {
            // A null camera is logged and the constructor returns before InitializeComponent, so
            // no controls are created or filled and _camera stays null.
            if (camera == null) { FusionView.Utilities.Logger.Fail("Camera to get information from is null"); return; }
            _camera = camera;

            InitializeComponent();
            // The Closing handler removes the one-second pulse subscription that
            // prepareTimeAndTimezone may add later.
            Closing += new System.ComponentModel.CancelEventHandler(this.on_InformationWindow_Closing);

            xUserList.MaxHeight = 200;      //  Make sure there's room for the close button

            // Cascader places the window under the key "InformationWindow", starting from a point
            // 400 right of and 40 below the application window's top-left corner.
            Cascader.Cascade(this, "InformationWindow", new Point(MiscUtils.ApplicationWindow.Left + 400, MiscUtils.ApplicationWindow.Top + 40), new Rect(80, 80, 400, 400));

            // The users button is shown later only for an administrator of a logged-in,
            // non-foundation camera. The retrieving status is shown only after that button is
            // clicked.
            xShowUsers.Visibility = Visibility.Collapsed;
            xRetrievingUsers.Visibility = Visibility.Collapsed;

            CameraName.Text = camera.Name;

            // The channel row is made visible only when the parent device is found. The channel
            // number is shown 1-based, so Channel 0 reads "Channel 1 of" followed by the parent's
            // name.
            if (camera.IsChannel)
            {
                FusionView.UILogic.UICamera vsCamera = FusionView.UILogic.DataManager.GetInstance().FindCamera(camera.ParentID);
                if (vsCamera != null)
                {
                    xChannelNumberLabel.Visibility = Visibility.Visible;
                    ChannelNumber.Visibility = Visibility.Visible;
                    ChannelNumber.Text = string.Format("{0} {1} of {2}", FusionView.Resources.UIText.Get("Channel"), camera.Channel + 1, vsCamera.Name);
                }
            }

            CameraType.Text = camera.CameraType;

            // PSIA devices hide the control-port row, although its text is still filled below.
            if (camera.IsPsia)
            {
                xControlPortLabel.Visibility = Visibility.Collapsed;
                xControlPort.Visibility = Visibility.Collapsed;
            }

            CameraIPAddr.Text = camera.IPAddress;
            xControlPort.Text = "" + camera.ControlPort;

            xCameraID.Text = camera.ID.ToStringShort();
            xModel.Text = camera.Model;
            xSerialNumber.Text = camera.SerialNumber;

            // Foundations and sub-foundations show the chassis ID and the NAS versions. Only a
            // sub-foundation has a slot.
            if (camera.IsSubFoundation || camera.IsFoundation)
            {
                xFoundationID.Text = camera.ChassisID;
                if (camera.IsFoundation)
                {
                    xFoundationSlotIdLabel.Visibility = Visibility.Collapsed;
                    xFoundationSlot.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The slot index becomes a letter: SlotId 0 gives "A" and SlotId 2 gives "C".
                    xFoundationSlot.Text = ((char)('A' + camera.SlotId)).ToString();
                }
                xNasVersion.Text = camera.NasVersion;
                xNasRescue.Text = camera.NasRescueVersion;
                xNasBoot.Text = camera.NasBootloaderVersion;
            }
            else
            {
                xFoundationIdLabel.Visibility = Visibility.Collapsed;
                xFoundationSlotIdLabel.Visibility = Visibility.Collapsed;
                xFoundationID.Visibility = Visibility.Collapsed;
                xFoundationSlot.Visibility = Visibility.Collapsed;
                xNasBootLabel.Visibility = Visibility.Collapsed;
                xNasRescueLabel.Visibility = Visibility.Collapsed;
                xNasVersionLabel.Visibility = Visibility.Collapsed;
                xNasBoot.Visibility = Visibility.Collapsed;
                xNasRescue.Visibility = Visibility.Collapsed;
                xNasVersion.Visibility = Visibility.Collapsed;
            }

            // Network details and all background retrievals depend on Ready. For a camera that is
            // not ready, these fields keep their XAML defaults, no worker starts and the pulse is
            // never subscribed.
            if (camera.Ready)
            {
                // A port of 0 leaves the field at its default text.
                if (camera.WebPort != 0)
                {
                    xHttpsPort.Text = "" + camera.WebPort;
                // One value box holds the web port for both schemes. For non-HTTPS cameras only
                // the label changes, to the text held in xHttpPortText.
                if (!camera.IsHTTPS)
                    {
                        xHttpPortLabel.Text = xHttpPortText.Text;
                    }
                }

                if (camera.RtspPort != 0)
                {
                    xRtspPort.Text = "" + camera.RtspPort;
                }

                // Video servers, channels and foundations relabel the type row as a device and
                // hide the audio output row. Name and ID are relabelled only for video servers and
                // foundations, so channels keep the camera wording.
                if (camera.IsVideoServer || camera.IsChannel || camera.IsFoundation)
                {
                    xCameraTypeLabel.Text = xDeviceTypeText.Text;
                    if (camera.IsVideoServer || camera.IsFoundation)
                    {
                        xCameraNameLabel.Text = xDeviceNameText.Text;
                        xCameraIdLabel.Text = xDeviceIdText.Text;
                    }
                    xAudioPortLabel.Visibility = Visibility.Collapsed;
                    xAudioOutputPort.Visibility = Visibility.Collapsed;
                }
                else if (camera.AudioOutputPort != 0)
                {
                    xAudioOutputPort.Text = "" + camera.AudioOutputPort;
                }

                if (!String.IsNullOrEmpty(camera.FirmwareVersion))
                {
                    xFirmwareVersion.Text = camera.FirmwareVersion;
                }
                if (!String.IsNullOrEmpty(camera.BootloaderVersion))
                {
                    xBootloaderVersion.Text = camera.BootloaderVersion;
                }

                // Both workers run at the same time. The oldest-video result can only be converted
                // if the time-zone worker has already set _timeZoneCode; otherwise that callback
                // shows unavailable.
                getCameraTime(camera);
                getOldestVideo(camera);

                getClassifierUpdated(camera);
            }

            // The users button needs a logged-in, non-foundation camera and administrator rights
            // reported by SecurityManager for the camera's ID.
            if (camera.State == FusionView.UILogic.UICamera.CONNECTED_LOGGED_IN && camera.IsFoundation == false)
            {
                if (_sm.IsAdministratorOnCamera(camera.ID))
                {
                    xShowUsers.Visibility = Visibility.Visible;
                }
            }

            // Checked and Unchecked share one handler, so toggling either way refills the extended
            // fields from the chosen camera object.
            if (FusionView.Utilities.DebugIni.ShowExtendedCameraInfo)
            {
                xExtendedInfoGrid.Visibility = Visibility.Visible;
                xRightColumn.Visibility = Visibility.Visible;

                xWellKnownData.Checked += new RoutedEventHandler(xWellKnownData_Checked);
                xWellKnownData.Unchecked += new RoutedEventHandler(xWellKnownData_Checked);
                fillExtendedInfo();
                fillCapabilities();
            }
            else
            {
                xExtendedInfoGrid.Visibility = Visibility.Collapsed;
                xRightColumn.Visibility = Visibility.Collapsed;
            }
        }

        public bool IsActivatedFromAnotherProcess
        {
            get { return _isActivatedFromAnotherProcess; }
            set { _isActivatedFromAnotherProcess = value; }
        }

        private FusionView.UILogic.SecurityManager _sm = FusionView.UILogic.SecurityManager.GetInstance();
        private FusionView.UILogic.UICamera _camera;

        private FusionView.Utilities.Logger _log = FusionView.Utilities.Logger.GetInstance();
        private FusionView.UILogic.WebServiceWrapper _wsw = FusionView.UILogic.WebServiceWrapper.GetInstance();
        /// <summary>
        /// MinValue marks that no oldest-video time has been retrieved.
        /// </summary>
        private DateTime _earliestVideo = DateTime.MinValue;

        /// <summary>
        /// Empty until the time worker succeeds. getOldestVideo treats empty as "zone unknown".
        /// </summary>
        private string _timeZoneCode = "";
        /// <summary>
        /// Local clock reading taken when the camera time arrived. It is the base for the
        /// per-second estimate.
        /// </summary>
        private DateTime _whenRetrieved;
        private DateTime _cameraUtcTime;
        /// <summary>
        /// Camera UTC time as text, filled by reference in the same call that returns the zone
        /// code.
        /// </summary>
        private string _sTime = "";

        private FusionView.UILogic.DataManager _dm = FusionView.UILogic.DataManager.GetInstance();

        private void getClassifierUpdated(FusionView.UILogic.UICamera camera)
        {
            // The classifier row is hidden for video servers and for cameras without TBE support.
            // Otherwise TBELoadPanel fills the given TextBlock.
            if (camera.IsVideoServer || !camera.IsSupportingTBE)
            {
                xClassifierUpdatedLabel.Visibility = Visibility.Collapsed;
                xClassifierUpdated.Visibility = Visibility.Collapsed;
                return;
            }

            FusionView.Controls.TBELoadPanel.GetClassifierUpdated(camera, xClassifierUpdated);
        }

        private void getCameraTime(FusionView.UILogic.UICamera camera)
        {
            xDeviceTime.Text = FusionView.Resources.UIText.Get("RetrievingText") + "...";
            xDeviceTimezone.Text = FusionView.Resources.UIText.Get("RetrievingText") + "...";

            _log.WriteVerbose("Started GetCameraTimeZoneFromSettings");

            // The worker only writes fields. The controls are updated in the completion callback.
            MiscUtils.DoThread("GetCameraTimeZoneFromSettings", 90000, () =>
            {
                // Gets the time zone and the camera time in the same call.
                _timeZoneCode = FusionView.UILogic.UICamera.GetCameraTimeZoneFromSettings(camera, ref _sTime);
                // Taken right after the call returns, so later estimates add the local time
                // elapsed since then.
                _whenRetrieved = System.DateTime.Now;
                _log.WriteVerbose("Camera Time Zone: {0}, camera time UTC: {1}", _timeZoneCode, _sTime);
            },
            (ex) =>
            {
                // On failure both fields show unavailable, prepareTimeAndTimezone is not called,
                // the pulse is never subscribed and _timeZoneCode stays empty.
                if (ex != null)
                {
                    MiscUtils.LogException("getCameraTime", ex);
                    xDeviceTime.Text = FusionView.Resources.UIText.Get("ExportStatusUnavailable");
                    xDeviceTimezone.Text = FusionView.Resources.UIText.Get("ExportStatusUnavailable");
                    return;
                }
                prepareTimeAndTimezone();
            },
            System.Threading.ThreadPriority.BelowNormal
            );
        }

        private void getOldestVideo(FusionView.UILogic.UICamera camera)
        {
            // Foundations and video servers get an explanatory text and start no worker.
            if (camera.IsFoundation || camera.IsVideoServer)
            {
                xOldestVideo.Text = FusionView.Resources.UIText.Get("ApplicableOnlyToCameras");
                return;
            }

            xOldestVideo.Text = FusionView.Resources.UIText.Get("RetrievingText") + "...";

            _log.WriteVerbose("Started GetOldestAvailableVideoTime");

            MiscUtils.DoThread("GetOldestAvailableVideoTime", 100000, () =>
            {
                _earliestVideo = _wsw.GetOldestAvailableVideoTime(camera);
            },
            (ex) =>
            {
                // Four outcomes: an exception is logged and shows unavailable; a valid time with a
                // known zone is converted and shown; an unknown zone logs an error and shows
                // unavailable; a MinValue result with a known zone shows unavailable without
                // logging.
                if (ex != null)
                {
                    MiscUtils.LogException("getOldestVideo", ex);
                }
                else if (_earliestVideo > DateTime.MinValue && _timeZoneCode != "")
                {
                    DateTime time = FusionView.UILogic.UITimeZone.GetCameraTimeFromUtc(_timeZoneCode, _earliestVideo);
                    xOldestVideo.Text = time.ToString();
                    _log.WriteVerbose("Get Earliest Video Time on Camera: {0}, UTC: {1}, Camera Time: {2}, Zone: {3}", camera.NameForLog, _earliestVideo, time, _timeZoneCode);
                    return;
                }
                else if (_timeZoneCode == "")
                {
                    _log.WriteError("Get Earliest Video Time on Camera: {0}, UTC: {1}, but failed to get time zone.", camera.NameForLog, _earliestVideo);
                }
                xOldestVideo.Text = FusionView.Resources.UIText.Get("ExportStatusUnavailable");
            },
            System.Threading.ThreadPriority.BelowNormal
            );
        }

        private void prepareTimeAndTimezone()
        {
            // Falls back to the raw zone code when UITimeZone.Find gives no match.
            string zoneShort = _timeZoneCode;
            FusionView.UILogic.UITimeZone zone = FusionView.UILogic.UITimeZone.Find(_timeZoneCode);
            if (zone != null)
            {
                zoneShort = zone.DisplayName;
            }
            xDeviceTimezone.Text = zoneShort;

            DateTime cameraTime;
            _cameraUtcTime = FusionView.Utilities.Util.GetTimeFromString(_sTime, false);

            cameraTime = FusionView.UILogic.UITimeZone.GetCameraTimeFromUtc(_timeZoneCode, _cameraUtcTime);
            xDeviceTime.Text = cameraTime.ToString(CultureInfo.CurrentCulture);
            // Subscribes only after the first display, so each tick that follows replaces the
            // shown time with an estimate.
            FusionView.Utilities.Pulse.EventOneSecond += new FusionView.Utilities.GenericEventHandler(on_Pulse_EventOneSecond);
        }

        private void on_Pulse_EventOneSecond()
        {
            // Extrapolates from the difference in local clock readings. If the camera reported
            // 12:00:00 UTC at local 09:30:00 and the clock now reads 09:30:05, the estimate is
            // 12:00:05 UTC, which is then converted to the camera's zone.
            DateTime estimatedUtc = _cameraUtcTime + (System.DateTime.Now - _whenRetrieved);
            DateTime estimatedTime = FusionView.UILogic.UITimeZone.GetCameraTimeFromUtc(_timeZoneCode, estimatedUtc);
            xDeviceTime.Text = estimatedTime.ToString(CultureInfo.CurrentCulture);
        }

        private bool _isActivatedFromAnotherProcess;

        private void fillExtendedInfo()
        {
            // freshCamera is the object the DataManager holds now. The checkbox chooses it, when
            // found, over the instance given to the constructor. If the camera is no longer found, freshCamera
            // is null.
            FusionView.UILogic.UICamera freshCamera = _dm.FindCamera(_camera.ID);

            // Shows "True" only if the DataManager still holds the very instance given to the
            // constructor.
            xMatchDataManager.Text = "" + ReferenceEquals(freshCamera, _camera);
            FusionView.UILogic.UICamera camera = _camera;
            // IsChecked is a nullable bool, so a null state counts as unchecked.
            if (xWellKnownData.IsChecked == true && freshCamera != null) camera = freshCamera;

            xState.Text = camera.StateText;
            xUniqueId.Text = "" + camera.MyUniqueID;
            xIsBusy.Text = "" + camera.IsBusy;
            xImageURI.Text = stripUri(camera.NodeImageURI);
            xOverlayURI.Text = stripUri(camera.OverlayImageURI);
            xSuperOverlayURI.Text = stripUri(camera.SuperOverlayImageURI);
        }

        private void fillCapabilities()
        {
            // Capabilities is a bit mask. The raw value is listed first, then each named flag it
            // contains.
            int caps = _camera.Capabilities;

            addEntry("Capabilities:", "" + caps);

            System.Type cc = typeof(TelviTec.WebServiceProxy.ServerCameraCapability);
            // Reads the public static fields declared on ServerCameraCapability.
            // GetRawConstantValue works only for constant fields, and each value is cast to int.
            System.Reflection.FieldInfo[] members = cc.GetFields(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (members != null)
            {
                foreach (System.Reflection.FieldInfo fi in members)
                {
                    string name = fi.Name;
                    int val = (int)fi.GetRawConstantValue();

                    // A flag is listed when all of its bits are set. With caps 6 (binary 110),
                    // flags 2, 4 and 6 are listed but 1 is not. A flag valued 0 always matches.
                    if ((caps & val) == val)
                    {
                        addEntry("  " + name + ":", "" + val);
                    }
                }
            }
        }
        /// <summary>
        /// Builds one row with the name in a 200-wide column and the value centred next to it. Rows
        /// are appended to xCapabilities in call order.
        /// </summary>
        private void addEntry(string name, string val)
        {
            TextBlock textBlock = new TextBlock();

            textBlock.Width = 200;
            textBlock.FontFamily = FusionView.Utilities.MiscUtils.GetOurFontFamily();
            textBlock.FontSize = 12;
            textBlock.Foreground = Brushes.White;
            textBlock.TextAlignment = TextAlignment.Left;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.VerticalAlignment = VerticalAlignment.Top;
            textBlock.Margin = new Thickness(0, 6, 0, 0);

            TextBlock val2 = new TextBlock();
            val2.FontFamily = FusionView.Utilities.MiscUtils.GetOurFontFamily();
            val2.FontSize = 12;
            val2.Foreground = Brushes.White;
            val2.TextAlignment = TextAlignment.Center;
            val2.TextWrapping = TextWrapping.Wrap;
            val2.VerticalAlignment = VerticalAlignment.Top;
            val2.Margin = new Thickness(0, 6, 0, 0);

            textBlock.Text = name;
            val2.Text = val;

            StackPanel all = new StackPanel();
            all.Orientation = Orientation.Horizontal;
            all.Children.Add(textBlock);
            all.Children.Add(val2);
            all.HorizontalAlignment = HorizontalAlignment.Left;

            xCapabilities.Children.Add(all);
        }

        private string stripUri(string uri)
        {
            // RipTail gets the parameter by reference, so only this method's local copy can
            // change, never the caller's string.
            return FusionView.Utilities.Util.RipTail(ref uri, "/");
        }
        private void xClose_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, which removes the pulse subscription.
            Close();
        }

        private void xWellKnownData_Checked(object sender, RoutedEventArgs e)
        {
            fillExtendedInfo();
        }

        private void on_xShowUsers_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteInfo("InformationWindow: RefreshingUserAccounts: camera {0}", _camera.NameForLog);
            xRetrievingUsers.Text = FusionView.Resources.UIText.Get("RetrievingText") + "...";
            xRetrievingUsers.Visibility = Visibility.Visible;

            // The worker waits one second, then refreshes SecurityManager for the camera's
            // ParentID and logs the elapsed time. Ticks are 100 ns, so dividing by 10 gives
            // microseconds: 25,000,000 ticks log as 2,500,000 usec.
            MiscUtils.DoThread("RefreshingUserAccounts", 60000, () =>
            {
                System.Threading.Thread.Sleep(1000);
                long start = System.DateTime.Now.Ticks;
                _sm.RefreshCamera(_camera.ParentID);
                long stop = System.DateTime.Now.Ticks;
                _log.WriteInfo("InformationWindow: RefreshingUserAccounts: camera {0}.  Took: {1} usec.", _camera.NameForLog, (stop - start) / 10);
            },
            (ex) =>
            {
                if (ex != null)
                {
                    MiscUtils.LogException("InformationWindow: RefreshingUserAccounts", ex);
                    xRetrievingUsers.Text = FusionView.Resources.UIText.Get("ExportStatusUnavailable");
                    return;
                }
                // On success the camera is added to the user list, which then replaces the status
                // text. On failure the status shows unavailable and the list is left as it was.
                xUserList.AddCamera(_camera.ID);

                xRetrievingUsers.Visibility = Visibility.Collapsed;
                xUserList.Visibility = Visibility.Visible;
            },
            System.Threading.ThreadPriority.BelowNormal
            );
        }

        private void on_InformationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // earlier subscription. If none was made, nothing changes.
            FusionView.Utilities.Pulse.EventOneSecond -= new FusionView.Utilities.GenericEventHandler(on_Pulse_EventOneSecond);
        }
    }
}
