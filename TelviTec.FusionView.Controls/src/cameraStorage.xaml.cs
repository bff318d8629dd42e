/*
 * A WPF settings page for a camera's recording storage. It reads DVR and streaming settings from
 * the shared settings manager into radio buttons, combo boxes and read-only rate labels, and
 * writes user changes back as setting strings. Each change calls UpdateChangedStatus so the Apply
 * state can be refreshed. Nearly every recording, pre-alarm or rate change also reruns
 * calculateDaysOfStorage to estimate how many days of video fit on the disk. During RefreshUI the
 * _refreshedInternally flag is set so the retention handlers ignore changes the code makes itself.
 * One live-preview player is shared with other pages and is moved into this page's preview panel
 * on each refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for CameraStorage.xaml
    /// </summary>
    public partial class CameraStorage : SettingsControl
    {
        #region global vars

        /// <summary>
        /// Binary gigabyte, 1,073,741,824 bytes; multiplied by 8 to turn a GB count into bits.
        /// </summary>
        private const double _giga = 1024 * 1024 * 1024;
        /// <summary>
        /// 86,400 seconds, used to turn the estimated storage time from seconds into days.
        /// </summary>
        private const double _secondsPerDay = 60 * 60 * 24;
        private const double _highResToLowResRatio = 4.0;
        /// <summary>
        /// Used in calculateDaysOfStorage as the frame rate that divides the high-quality pre-alarm
        /// seconds.
        /// </summary>
        private const double _totalFrameRate = 30;  // Assumed 30... should be protocol get...
        private const double _optimalVideoBitRate = 1000 * 1000;	// megabits
        private const double _optimalAlarmVideoFrameRate = 15;

        /// <summary>
        /// Native sensor size reported for IP cameras in LoadSpecific, or set from the debug fake
        /// resolution; both are passed to RatesWindow.
        /// </summary>
        private int _nativeWidth;
        private int _nativeHeigth;

        // Using a player that shows video based on selected resolution
        private VideoPlayer _anyResplayer;
        /// <summary>
        /// Disk capacity in bits. It starts at 2 GB (17,179,869,184 bits) and is replaced in
        /// RefreshUI whenever DVR.Storage.SizeGB parses as an integer.
        /// </summary>
        double _storageBits = 2 * _giga * 8;
        /// <summary>
        /// False only in alarm-only mode; when false, calculateDaysOfStorage leaves out the
        /// non-alarm bit rate.
        /// </summary>
        bool _isNormalVideoRecorded = true;
        /// <summary>
        /// Fraction of the day the alarm stream is assumed active: .05, .15 or .20, chosen by the
        /// alarm activity radio buttons.
        /// </summary>
        double _alarmActivity = .05;  // which % of time (total) the alarm video is streamed
        /// <summary>
        /// When true, the estimated days are halved, with a minimum of one day.
        /// </summary>
        bool _isContinuousAudioRecorded;

        /// <summary>
        /// One status per channel index 0 to 3, filled by LoadSpecific. Only 0 and 200 are treated
        /// as usable; any other value, including the starting -1, disables the page and blocks the
        /// rates dialog.
        /// </summary>
        int[] _ipCameraStatus = new int[] { -1, -1, -1, -1 };

        #endregion

        #region events

        /// <summary>
        /// Raised with this page's settings manager when the user asks to copy the storage settings
        /// to the other cameras; subscribers do the copying.
        /// </summary>
        public event GenericEventHandler<CameraSettingsManager> EventApplyStorageSettingsToAllCameras;

        #endregion


        #region creation & destruction

        /// <summary>
        /// Radio, alarm-activity, preview and pre-alarm handlers are attached only when
        /// EventFirstLoaded fires, so control changes made before the first load do not write
        /// settings. Index 1 selects the low-resolution preview stream by default.
        /// </summary>
        public CameraStorage()
        {
            EventFirstLoaded += SettingsControl_EventFirstLoaded;
            InitializeComponent();
            Background = Brushes.Transparent;
            xPreviewResolution.SelectedIndex = 1;
            IsVisibleChanged += on_IsVisibleChanged;
            this._showHiderTextLow = true;
            SettingsGroups = "DVR, Streaming";
            this._pageName = UIText.Get("StoragePage");
            _initialized = true;
        }


        /// <summary>
        /// After the base setter stores the manager, IsPsia2 cameras relabel the high-quality radio
        /// button with the text from xHiQNameForVSText.
        /// </summary>
        public override CameraSettingsManager SettingsManager
        {
            set
            {
                base.SettingsManager = value;
                if (_settingsMgr.Camera.IsPsia2)
                    xHiQVideo.Content = xHiQNameForVSText.Text;
            }
        }
        #endregion

        #region base properties and methods

        protected override Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// Builds a new list on every call: the base names plus the DVR and Streaming keys this
        /// page reads and writes.
        /// </summary>
        public override List<string> SettingNames
        {
            get
            {
                return new List<string>(base.SettingNames) { "DVR.Record.Mode", "DVR.Cleanup.Mode",
                "DVR.Record.Lowq.Preframe", "DVR.Record.Hiq.Preframe", "DVR.Storage.SizeGB",
                "Streaming.ImageSize.NonAlarm", "Streaming.ImageSize.Alarm", "Streaming.ImageSize.Mobile",
                "Streaming.FrameRate.NonAlarm", "Streaming.FrameRate.Alarm", "Streaming.FrameRate.Mobile",
                "Streaming.BitRate.NonAlarm", "Streaming.BitRate.Alarm", "Streaming.BitRate.Mobile",
                "Streaming.Profile.Alarm", "Streaming.Profile.NonAlarm",
                "Streaming.Jpeg.ImageSize", "Streaming.Jpeg.Motion.FrameRate", "Streaming.Jpeg.Motion.BitRate", "Streaming.Jpeg.Mode",
                "Streaming.Jpeg.Periodic.FramePeriod", "Streaming.Jpeg.Periodic.Quality", 
                "DVR.RecordAudioOnAlarm","DVR.Cleanup.Retention"
                ,"Streaming.Recording.Min.BitRate","Streaming.Recording.Min.FrameRate"};
            }
        }

        /// <summary>
        /// Returns false as soon as any one of the page's settings reports a change, and true only
        /// when none of them do.
        /// </summary>
        protected override bool AreSettingValuesSameAsCamera
        {
            get
            {
                foreach (string name in SettingNames)
                {
                    if (_settingsMgr.IsChanged(name))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The setter recalculates the storage estimate immediately, so any flag the estimate reads
        /// must already be set before this is assigned.
        /// </summary>
        bool IsNormalVideoRecorded
        {
            set
            {
                _isNormalVideoRecorded = value;
                calculateDaysOfStorage();
            }
        }


        /// <summary>
        /// Resets the native size, then, for IP cameras, asks for device data, resolution and a
        /// status code for the current channel. For a channel, the parent camera is queried with
        /// the channel number passed as a string.
        /// </summary>
        public override void LoadSpecific()
        {
            base.LoadSpecific();

            _nativeWidth = _nativeHeigth = 0;

            if (_currentCamera.IsIpCamera)
            {
                UICamera cameraToUse = _currentCamera;
                string ch = "" + _currentCamera.Channel;
                if (_currentCamera.IsChannel)
                {
                    cameraToUse = _currentCamera.MyParent;
                }

                string deviceName, profileName, uri;
                PsiaSettingsProvider.GetIpCameraData(cameraToUse, ch, out deviceName, out profileName, out uri, out _nativeWidth, out _nativeHeigth, out _ipCameraStatus[_currentCamera.Channel]);
                // A good status (0 or 200) that comes with a blank profile name is downgraded to
                // -1, so the page is treated as unusable for that channel.
                if (_ipCameraStatus[_currentCamera.Channel] == 0 || _ipCameraStatus[_currentCamera.Channel] == 200)
                {
                    if (string.IsNullOrWhiteSpace(profileName))
                    {
                        _ipCameraStatus[_currentCamera.Channel] = -1;
                    }
                }
            }
        }

        public override void Init()
        {
            base.Init();

            // Cleanup-mode handlers are attached here, not on first load. Checking either radio
            // writes DVR.Cleanup.Mode.
            DeleteAlarmFilesLast.Checked += new RoutedEventHandler(DeleteAlarmFilesLast_Checked);
            DeleteBasedOnAge.Checked += new RoutedEventHandler(DeleteBasedOnAge_Checked);
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            // With no current camera there is nothing to show, so the rest of the refresh is
            // skipped and the Hider overlay stays as it was.
            if (_currentCamera == null) return;  // possible if empty Foundation container is selected

            // The storage allocation review button is offered only for cameras that have a chassis
            // ID, since on_xReviewAllocation_Click looks the parent up by that ID.
            if (_currentCamera.ChassisID != "")
            {
                xReviewAllocation.Visibility = Visibility.Visible;
            }
            else
            {
                xReviewAllocation.Visibility = Visibility.Collapsed;
            }

            useVideoPlayer();

            // now we are internally refreshing, so the ui will not do any changes
            _refreshedInternally = true;

            string storageCapacity = _settingsMgr["DVR.Storage.SizeGB"];
            xStorageCapacity.Text = storageCapacity;
            // storage = video recording... there is a minimum already written in the camera, so never use less than the camera initial value
            int GBInBits = 2;  // first time fall back safe value
            // On a failed parse TryParse sets GBInBits to 0 and _storageBits keeps its previous
            // value, 2 GB on the first refresh. For example, "500" gives 500 × 1,073,741,824 × 8 =
            // 4,294,967,296,000 bits.
            if (int.TryParse(storageCapacity, out GBInBits))
                _storageBits = GBInBits * _giga * 8;

            string recordingmode = _settingsMgr["DVR.Record.Mode"];
            // Mode "2" is continuous video with audio, "1" is continuous video, and any other
            // value, including empty, falls back to alarm-only. Once the first-load handlers are
            // attached, checking these buttons runs their Checked handlers, which set the
            // recording flags used by the estimate.
            if (recordingmode == "2")
            {
                RecordNormalWithAudioAndAlarm.IsChecked = true;
            }
            else if (recordingmode == "1")
            {
                RecordNormalAndAlarmVideo.IsChecked = true;
            }
            else
            {
                RecordAlarmVideoOnly.IsChecked = true;
            }
            xRecordAudioOnAlarm.IsChecked = _settingsMgr["DVR.RecordAudioOnAlarm"] == "true";

            if (isSupportingRetention())
            {
                // A positive retention value checks "no longer than" and shows the days. Zero or
                // an unparsable value means no limit, so the box is unchecked and the days field
                // is blanked.
                int retentionType = (Util.ParseIntNeutral(_settingsMgr["DVR.Cleanup.Retention"]));
                xRetentionDays.Value = retentionType;
                if (retentionType > 0)
                {
                    xNoLongerThan.IsChecked = true;
                }
                else
                {
                    xNoLongerThan.IsChecked = false;
                    xRetentionDays.SetTextEmpty();
                }
            }
            if (_currentCamera.IsPsia2)
            {
                // remove 3, 6 from list
                int maxInt = GetComboTBMaxIntegerValue(xClipPreAlarm);
                // The largest numeric item value is used as the starting index, and every item
                // above index 2 is removed, leaving the first three choices.
                for (int i = maxInt; i > 2; i--)
                    xClipPreAlarm.Items.RemoveAt(i);
            }
            else
            {
                // Cleanup mode "0" maps to deleting alarm files last; any other value maps to
                // age-based deletion. IsPsia2 cameras skip this, and their cleanup line is hidden
                // further down.
                string diskCleanupMode = _settingsMgr["DVR.Cleanup.Mode"];
                if (diskCleanupMode == "0")
                {
                    DeleteAlarmFilesLast.IsChecked = true;
                }
                else
                {
                    DeleteBasedOnAge.IsChecked = true;
                }
            }

            try
            {
                // settings and features that are fixed (and typically disabled on the camera... refresh... so the string change has affect.
                refreshRates();

                // Stored pre-alarm values are milliseconds; getPreAlarmSeconds converts them to
                // seconds. The result is clamped to the largest value the combo offers, so a
                // stored 10 s with a 6 s maximum shows as 6.
                int secs = getPreAlarmSeconds("DVR.Record.Hiq.Preframe");
                int max = GetComboTBMaxIntegerValue(xPreAlarm);
                if (secs > max) secs = max;
                xPreAlarm.Text = "" + secs;
                secs = getPreAlarmSeconds("DVR.Record.Lowq.Preframe");
                max = GetComboTBMaxIntegerValue(xClipPreAlarm);
                if (secs > max) secs = max;
                xClipPreAlarm.Text = "" + secs;

                calculateDaysOfStorage();

                if (_currentCamera.IsPsia2)
                {
                    xVideoWithAudio.Visibility = Visibility.Collapsed;
                    xDiskCleanupLine.Visibility = Visibility.Hidden; // The title goes away but the space remains and there are two horizontal rules
                    xNoteItsCommon.Visibility = Visibility.Visible;
                    xDaysExplanationForFoundationPanel.Visibility = Visibility.Hidden;
                    xDaysExplanationPanel.Visibility = Visibility.Visible;
                    // Sub-Foundation cameras get the "in this blade" wording; other IsPsia2
                    // cameras get the plain apply-to-all wording.
                    if (_currentCamera.IsSubFoundation)
                    {
                        xApplyToAllCameras.Content = xApplyToAllCamerasInThisBladeText.Text;
                    }
                    else
                    {
                        xApplyToAllCameras.Content = xApplyToAllCamerasText.Text;
                    }
                    xApplyToAllCameras.Visibility = Visibility.Visible;
                }
                else
                {
                    xVsStorageExplanation.Visibility = Visibility.Collapsed;
                    xRecordAudioOnAlarmPanel.Visibility = Visibility.Hidden; // The title goes away but the space remains and there are two horizontal rules
                    xNoteItsCommon.Visibility = Visibility.Hidden;
                    xDaysExplanationForFoundationPanel.Visibility = Visibility.Hidden;
                    xDaysExplanationPanel.Visibility = Visibility.Visible;
                    xApplyToAllCameras.Visibility = Visibility.Hidden;
                }

                if (isSupportingRetention())
                {
                    xRetentionLine.Visibility = Visibility.Visible;
                }
                else
                {
                    xRetentionLine.Visibility = Visibility.Hidden; // No content so the title remains and there are two horizontal rules
                }


                // this is a decided  allowed... don't worry about the hider issues, this is more a bug (test on changeover only, refresh does not occur)
                if (_currentCamera.IsIpCamera && _ipCameraStatus[_currentCamera.Channel] != 0 && _ipCameraStatus[_currentCamera.Channel] != 200)
                {

                    // An IP camera whose channel status is not 0 or 200 has every control
                    // disabled, whatever the user's rights.
                    Misc.Enable(LayoutRoot, false);
                    _log.WriteVerbose("CameraStorage: RefreshUI: disabled edit on {0}. _ipCameraStatus: {1}", _currentCamera.NameForLog, _ipCameraStatus[_currentCamera.Channel]);

                }
                else
                {
                    // Otherwise editing depends on the EditDeviceSettings right for this camera
                    // ID.
                    bool allowed = SecurityManager.GetInstance().IsAllowed((long)SecurityRights.EditDeviceSettings, _settingsMgr.Camera.ID);
                    Misc.Enable(LayoutRoot, allowed);
                    if (!allowed)
                    {
                        _log.WriteVerbose("CameraStorage: RefreshUI: disallowed edit on {0}", _currentCamera.NameForLog);
                    }
                }

            }
            catch (FormatException e)
            {
                // A FormatException from the rate or pre-alarm steps is logged and ends the try
                // block early. The internal-refresh flag is still cleared and the Hider is still
                // collapsed below.
                _log.WriteError(e.Message);
            }

            // no more changes
            _refreshedInternally = false;


            Hider.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Mirrors the Apply button's hit-test state onto both apply-to-all buttons, so they are
        /// enabled only when Apply is.
        /// </summary>
        protected override void UpdateChangedStatus()
        {
            base.UpdateChangedStatus();

            // Under case the Apply button is not yet ready
            if (ApplyButton != null)
            {
                Misc.Enable(xApplyToAllCameras, ApplyButton.IsHitTestVisible);
                Misc.Enable(xApplyToAllCamerasInFoundation, ApplyButton.IsHitTestVisible);
            }
        }


        // Rates assume: 
        // 1. NonAlarm is active all 24 hours with no means to stop it
        // 2. Alarm is activated some percenntage of the time
        void refreshRates()
        {
            // Cameras that are neither megapixel nor IsPsia2 hide both the mobile and JPEG
            // snapshot lines. The others show one of them, chosen by whether JPEG mode is
            // periodic.
            if (!_currentCamera.IsMegapixel && !_currentCamera.IsPsia2)
            {
                xMobileStreamLine.Visibility =
                xJpegSnapshotLine.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (_settingsMgr.IsPeriodicJpeg())
                {
                    xMobileStreamLine.Visibility = Visibility.Collapsed;
                    xJpegSnapshotLine.Visibility = Visibility.Visible;

                    // display this if JPEG snapshot 
                    xJpegSnapshotResolution.Text = RatesWindow.CodeToNiceResolution(_settingsMgr[_settingsMgr.GetJpegResolutionSettingName()]);
                    int iv;
                    // A frame period that is not an integer shows as "0". Otherwise it is divided
                    // by 60 with integer division, so 300 shows as 5 and 90 shows as 1.
                    if (!int.TryParse(_settingsMgr["Streaming.Jpeg.Periodic.FramePeriod"], out iv))
                    {
                        xJpegSnapshotFramePeriod.Text = "0";
                    }
                    else
                    {
                        xJpegSnapshotFramePeriod.Text = "" + (iv / 60);
                    }
                    xJpegSnapshotQuality.Text = _settingsMgr["Streaming.Jpeg.Periodic.Quality"];

                }
                else  // motion
                {
                    xJpegSnapshotLine.Visibility = Visibility.Collapsed;
                    xMobileStreamLine.Visibility = Visibility.Visible;
                }

            }

            if(_currentCamera.IsPsia2)
            {
                xHiQStreamName .Text = xHiQNameForVSText.Text +":" ;
            }

            AlarmVideoResolution.Text = RatesWindow.CodeToNiceResolution(_settingsMgr["Streaming.ImageSize.Alarm"]);
            AlarmVideoFrameRate.Text = niceFrameRate(_settingsMgr["Streaming.FrameRate.Alarm"]);
            AlarmVideoBitRate.Text = _settingsMgr["Streaming.BitRate.Alarm"];

            VideoResolution.Text = RatesWindow.CodeToNiceResolution(_settingsMgr["Streaming.ImageSize.NonAlarm"]);
            VideoFrameRate.Text = niceFrameRate(_settingsMgr["Streaming.FrameRate.NonAlarm"]);
            VideoBitRate.Text = _settingsMgr["Streaming.BitRate.NonAlarm"];

            xMobileResolution.Text = RatesWindow.CodeToNiceResolution(_settingsMgr[_settingsMgr.GetJpegResolutionSettingName()]);
            xMobileFrameRate.Text = _settingsMgr[_settingsMgr.GetJpegFramerateSettingName()];
            xMobileBitRate.Text = _settingsMgr[_settingsMgr.GetJpegBitrateSettingName()];

            xProfileAlarm.Text = profileToString(_settingsMgr["Streaming.Profile.Alarm"]);
            xProfileNonAlarm.Text = profileToString(_settingsMgr["Streaming.Profile.NonAlarm"]);
            if (_currentCamera.IsPsia2)
            {
                // On IsPsia2 cameras, a non-empty recording minimum that differs from the alarm
                // value is shown as a range "min-max". For example, a minimum of 5 and an alarm
                // rate of 15 show "5-15". The same applies to the bit rate below.
                if (_settingsMgr["Streaming.FrameRate.Alarm"] != _settingsMgr["Streaming.Recording.Min.FrameRate"] && _settingsMgr["Streaming.Recording.Min.FrameRate"] != "")
                    AlarmVideoFrameRate.Text = niceFrameRate(_settingsMgr["Streaming.Recording.Min.FrameRate"]) + "-" + niceFrameRate(_settingsMgr["Streaming.FrameRate.Alarm"]);
                if (_settingsMgr["Streaming.BitRate.Alarm"] != _settingsMgr["Streaming.Recording.Min.BitRate"] && _settingsMgr["Streaming.Recording.Min.BitRate"] != "")
                    AlarmVideoBitRate.Text = _settingsMgr["Streaming.Recording.Min.BitRate"] + "-" + _settingsMgr["Streaming.BitRate.Alarm"];

            }
        }


        /// <summary>
        /// Only for megapixel cameras, the integer codes "7" and "2" are shown as 7.5 and 2.5.
        /// Every other value, and every non-megapixel camera, passes through unchanged.
        /// </summary>
        private string niceFrameRate(string integerFrameRate)
        {
            if (_currentCamera.IsMegapixel)
            {
                // right now the integer value known by backend ipCmdsMgr would not be relevant
                if (integerFrameRate == "7")
                    return "7.5";
                if (integerFrameRate == "2")
                    return "2.5";
            }

            return integerFrameRate;
        }

        /// <summary>
        /// "1" maps to Main and "2" to High; any other value, including empty or null, shows
        /// Baseline.
        /// </summary>
        private string profileToString(string profileSetting)
        {
            string theString = UIText.Get("ProfileBaseline");
            if (profileSetting == "1")
                theString = UIText.Get("ProfileMain");
            if (profileSetting == "2")
                theString = UIText.Get("ProfileHigh");
            return theString;
        }


        public override void Finish()
        {
            base.Finish();
        }


        #endregion

        #region private methods

        /// <summary>
        /// Typed text that matches no list item gives the largest item value as a string. An item
        /// whose content is not a string gives "10". Otherwise the item's own text is returned.
        /// </summary>
        private string GetComboTBValue(ComboTextBox comboTB)
        {
            if (!(comboTB.SelectedItem is ComboBoxItem))
            {
                // user text rule - use max
                return "" + GetComboTBMaxIntegerValue(comboTB);
            }
            ComboBoxItem item = ((ComboBoxItem)comboTB.SelectedItem);
            if (!(item.Content is string))
                return "10";
            return item.Content as string;
        }

        /// <summary>
        /// Items whose content is not a string, or does not parse, count as 0. An empty combo
        /// returns 0.
        /// </summary>
        private int GetComboTBMaxIntegerValue(ComboTextBox comboTB)
        {
            int maxValue = 0;
            int value;
            foreach (ComboBoxItem item in comboTB.Items)
            {
                if (item.Content is string)
                {
                    value = 0;  // so does not reuse
                    int.TryParse(item.Content as string, out value);
                    if (value > maxValue)
                        maxValue = value;
                }
            }
            return maxValue;
        }


        /// <summary>
        /// IsPsia2 cameras take the day count from the settings manager. Other cameras estimate it
        /// locally, returning without touching the text if either bit rate does not parse.
        /// </summary>
        void calculateDaysOfStorage()
        {
            int daysOfStorage = 0;

            if (_settingsMgr.Camera.IsPsia2)
            {

                // we ask the contqaining member
                daysOfStorage = _settingsMgr.CalculateDaysOfStorage();

                xDaysOfStorage.Text = "" + daysOfStorage;
                return;
            }

            int bitRateNonAlarm;
            if (_isNormalVideoRecorded)
            {
                if (!int.TryParse(_settingsMgr["Streaming.BitRate.NonAlarm"], out bitRateNonAlarm))
                {
                    return;
                }
            }
            else
                bitRateNonAlarm = 0;

            int bitRateAlarm;
            if (!int.TryParse(_settingsMgr["Streaming.BitRate.Alarm"], out bitRateAlarm))
            {
                return;
            }

            double preFramesTotalFrameRate = _totalFrameRate;
            double preFramesLowResFrameRate = 10;
            double preFrameHighResSeconds = getPreAlarmSeconds("DVR.Record.Hiq.Preframe");
            double preFrameLowResSeconds = getPreAlarmSeconds("DVR.Record.Lowq.Preframe");
            // Pre-alarm footage adds to the alarm stream's size: high-quality seconds are divided
            // by 30 and low-quality seconds by 10. For example, 5 s high and 0 s low give 1 + 5/30
            // = 1.167.
            double preRate = 1.0 + (preFrameHighResSeconds / preFramesTotalFrameRate) + (preFrameLowResSeconds / preFramesLowResFrameRate);

            // Bit rates are stored in thousands. Take non-alarm 1000, alarm 2000, activity .05 and
            // preRate 1.167: 1,000,000 + 2,000,000 × .05 × 1.167 ≈ 1,116,667 bits per second.
            double totalActiveStreamBitRate =
                (bitRateNonAlarm * 1000 + bitRateAlarm * 1000 * _alarmActivity * preRate);
            // note bit rates are in 'units of 1000', since they are intended for correct video sizing even when video resolution does not necessarily change

            double storageSeconds = _storageBits / totalActiveStreamBitRate;
            // Continuing the example with 500 GB: 4,294,967,296,000 / 1,116,667 ≈ 3,846,238 s, or
            // 44.5 days, which rounds to 45. With continuous audio the integer halving gives 22.
            int days = (int)Math.Round(storageSeconds / _secondsPerDay);
            if (_isContinuousAudioRecorded)
                days = Math.Max(days / 2, 1);  // half the time, but leave at least 1 day
            xDaysOfStorage.Text = days.ToString();
        }

        /// <summary>
        /// The setting holds milliseconds and integer division drops the remainder, so "2500" gives
        /// 2. Empty or non-numeric text gives 0.
        /// </summary>
        int getPreAlarmSeconds(string preAlarmKind)
        {
            string sec = _settingsMgr[preAlarmKind];
            int secondsInMS = 0;
            int.TryParse(sec, out secondsInMS);
            int seconds = secondsInMS / 1000;
            return seconds;
        }


        /// <summary>
        /// Skipped during RefreshUI and for cameras without retention support. Each value
        /// correction sets _refreshedInternally so the ValueChanged event it raises re-enters here
        /// and returns at once.
        /// </summary>
        void handleRetentionChange()
        {
            // Note that it is legitimate to let the user choose 'No limit' but leave the days number as it was...
            if (!_refreshedInternally && isSupportingRetention())
            {
                // Checking "no longer than" while the days are 0 bumps them to 1, so the limit is
                // never zero days.
                if (xNoLongerThan.IsChecked == true && xRetentionDays.Value == 0)
                {
                    _refreshedInternally = true;
                    xRetentionDays.Value = 1;
                    _refreshedInternally = false;
                }
                else if (xNoLongerThan.IsChecked != true && xRetentionDays.Value != 0)
                {
                    _refreshedInternally = true;
                    xRetentionDays.Value = 0;
                    xRetentionDays.SetTextEmpty();
                    _refreshedInternally = false;
                }
                // The setting is sent as the days count when limited and "0" when unlimited,
                // through the common-setting event rather than written to the manager directly.
                string retentionStr = xNoLongerThan.IsChecked == true ? "" + xRetentionDays.Value : "0";
                FireEventCommonSettingChanged("DVR.Cleanup.Retention", retentionStr);
                UpdateChangedStatus();
            }
        }

        /// <summary>
        /// The player is shared through CameraSettings across pages. It is prepared for preview at
        /// size 4, then detached from its previous container before being added here, because a WPF
        /// element can have only one parent.
        /// </summary>
        private void useVideoPlayer()
        { 
            _anyResplayer = CameraSettings.TheVideoPlayer;

            // First initialize the player member...
            _anyResplayer.PreparePlayer(_currentCamera, true); // YES for preview, NO for layout
            _anyResplayer.SizeInQcif = 4;

            // if we are changing parents, first release this player (or it stays in the old tree and gets multiple parents)
            if (CameraSettings.TheVideoPlayerContainer != null)
            {
                CameraSettings.TheVideoPlayerContainer.Children.Remove(CameraSettings.TheVideoPlayer);
            }


            // If we are reusing the player, change its size at this time
            CameraSettings.TheVideoPlayerContainer = xAnyResPreview;
            _anyResplayer.SetSize(xAnyResPreview.Width, xAnyResPreview.Height);
            xAnyResPreview.Children.Add(_anyResplayer);
            _anyResplayer.IsControllingPTZ = false;
            // PTZ cameras get a non-zoomable preview; all others can zoom.
            if(_currentCamera.IsPtz)
                _anyResplayer.IsZoomable = false;
            else
                _anyResplayer.IsZoomable = true;

            // Rebuild visible content
            xPreviewResolution_SelectionChanged(null, null);
        }

        bool isSupportingRetention()
        {
            // Retention is supported on IsPsia2 cameras and on two version ranges checked by
            // IsVersion.
            bool result = _currentCamera.IsPsia2 || _currentCamera.IsVersion("2.5.1", "2.99.99")
                || _currentCamera.IsVersion("3.6.4", "3.99.99");
            return result;
        }


        private void SettingsControl_EventFirstLoaded()
        {
            RecordNormalWithAudioAndAlarm.Checked += new RoutedEventHandler(RecordNormalWithAudioAndAlarm_Checked);
            RecordNormalAndAlarmVideo.Checked += new RoutedEventHandler(RecordNormalAndAlarmVideo_Checked);
            RecordAlarmVideoOnly.Checked += new RoutedEventHandler(RecordAlarmVideoOnly_Checked);
            LowAlarmActivity.Checked += new RoutedEventHandler(AlarmActivity_Checked);
            MediumAlarmActivity.Checked += new RoutedEventHandler(AlarmActivity_Checked);
            HighAlarmActivity.Checked += new RoutedEventHandler(AlarmActivity_Checked);
            xPreviewResolution.SelectionChanged += new SelectionChangedEventHandler(xPreviewResolution_SelectionChanged);

            xPreAlarm.SelectionChanged += new SelectionChangedEventHandler(on_xPreAlarm_SelectionChanged);
            xClipPreAlarm.SelectionChanged += new SelectionChangedEventHandler(on_xClipPreAlarm_SelectionChanged);

        }

        /// <summary>
        /// Stores the chosen seconds as milliseconds, for example 3 becomes "3000". Unparsable text
        /// gives 0. The storage estimate is then recalculated.
        /// </summary>
        void on_xPreAlarm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string seconds = GetComboTBValue(xPreAlarm);
            int sec = 0;
            int.TryParse(seconds, out sec);
            int ms = sec * 1000;
            _settingsMgr["DVR.Record.Hiq.Preframe"] = "" + ms;
            UpdateChangedStatus();
            calculateDaysOfStorage();
        }

        /// <summary>
        /// Same as the high-quality handler, but for the low-quality pre-alarm setting.
        /// </summary>
        void on_xClipPreAlarm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string seconds = GetComboTBValue(xClipPreAlarm);
            int sec = 0;
            int.TryParse(seconds, out sec);
            int ms = sec * 1000;
            _settingsMgr["DVR.Record.Lowq.Preframe"] = "" + ms;
            UpdateChangedStatus();
            calculateDaysOfStorage();
        }

        void xPreviewResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 plays the high-resolution live URL; any other index plays the low-resolution
            // one. The player skips the call if that stream is already playing.
            if (xPreviewResolution.SelectedIndex == 0)
            {
                _anyResplayer.PlayLiveUnlessAlreadyPlaying(_currentCamera.HiResLiveStreamURL);
            }
            else
            {
                _anyResplayer.PlayLiveUnlessAlreadyPlaying(_currentCamera.LoResLiveStreamURL);

            }
        }


        /// <summary>
        /// Clears the audio flag before the setter recalculates, so the estimate drops both the
        /// non-alarm stream and the audio halving.
        /// </summary>
        void RecordAlarmVideoOnly_Checked(object sender, RoutedEventArgs e)
        {
            _isContinuousAudioRecorded = false;  // ignore what was pressed before, this must win
            IsNormalVideoRecorded = false;
            _settingsMgr["DVR.Record.Mode"] = "0";
            UpdateChangedStatus();
        }

        void RecordNormalAndAlarmVideo_Checked(object sender, RoutedEventArgs e)
        {
            // The audio flag is cleared first because commonContinuousRecording recalculates
            // through the IsNormalVideoRecorded setter.
            _isContinuousAudioRecorded = false;  // ignore what was pressed before, this must win

            commonContinuousRecording();
            _settingsMgr["DVR.Record.Mode"] = "1";
            UpdateChangedStatus();
        }

        /// <summary>
        /// Sets continuous video on, which recalculates the estimate, and refreshes the non-alarm
        /// rate labels.
        /// </summary>
        private void commonContinuousRecording()
        {
            IsNormalVideoRecorded = true;
            VideoBitRate.Text = _settingsMgr["Streaming.BitRate.NonAlarm"];
            VideoFrameRate.Text = niceFrameRate(_settingsMgr["Streaming.FrameRate.NonAlarm"]);
        }

        void RecordNormalWithAudioAndAlarm_Checked(object sender, RoutedEventArgs e)
        {
            // commonContinuousRecording recalculates before the audio flag is set, so the estimate
            // is run again at the end to apply the halving.
            commonContinuousRecording();
            _isContinuousAudioRecorded = true;

            _settingsMgr["DVR.Record.Mode"] = "2";
            UpdateChangedStatus();
            calculateDaysOfStorage();
        }


        void DeleteAlarmFilesLast_Checked(object sender, RoutedEventArgs e)
        {
            _settingsMgr["DVR.Cleanup.Mode"] = "0";
            UpdateChangedStatus();
        }

        void DeleteBasedOnAge_Checked(object sender, RoutedEventArgs e)
        {
            _settingsMgr["DVR.Cleanup.Mode"] = "1";
            UpdateChangedStatus();
        }

        /// <summary>
        /// All three radios share this handler and read the current checked state. Anything other
        /// than low or medium counts as high (.20).
        /// </summary>
        void AlarmActivity_Checked(object sender, RoutedEventArgs e)
        {
            if (LowAlarmActivity.IsChecked == true)
            {
                _alarmActivity = .05;
            }
            else if (MediumAlarmActivity.IsChecked == true)
            {
                _alarmActivity = .15;
            }
            else
                _alarmActivity = .20;
            calculateDaysOfStorage();
        }


        /// <summary>
        /// Continuous audio is selected only after both the audio warning and the storage question
        /// are accepted. Checking the radio then runs RecordNormalWithAudioAndAlarm_Checked.
        /// Nothing is asked if continuous audio is already on.
        /// </summary>
        void on_pseudoRecordWithAudioMouseUp(object sender, MouseButtonEventArgs e)
        {
            // show again the alert only if not already accepted or if not yet committed 
            if (!_isContinuousAudioRecorded)
            {
                if (MessageBoxWindow.Show(UIText.Get("WarningMessageBoxTitle"),
                   UIText.Get("AudioWarning"),
                    UIText.Get("IAccept"), UIText.Get("Cancel"))
                    && (CyvitixMessageBox.ShowQuestionText(UIText.Get("ContinuousAudioStorageWarning")) == MessageBoxResult.Yes))
                {
                    RecordNormalWithAudioAndAlarm.IsChecked = true;
                }
            }
        }

        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        void on_xModifyRates_Click(object sender, RoutedEventArgs e)
        {

            // Windows Client mode; Display dummy indicators
            string fakeRes = DebugIni.FakeResolution;
            // Debug override: "bad" marks every channel unusable. Any other non-blank value marks
            // every channel usable and is parsed into width and height, split by Util.Rip on "x".
            if (!String.IsNullOrWhiteSpace(fakeRes))
            {
                if (fakeRes == "bad")
                {
                    _ipCameraStatus = new int[] { -1, -1, -1, -1 };
                }
                else
                {
                    _ipCameraStatus = new int[] { 0, 0, 0, 0 };
                    string x = Util.Rip(ref fakeRes, "x");
                    string y = fakeRes;
                    _nativeWidth = Util.ParseIntNeutral(x);
                    _nativeHeigth = Util.ParseIntNeutral(y);
                }
            }

            if (_currentCamera.IsIpCamera)
            {
                // IP cameras with a channel status other than 0 or 200 get an error instead of the
                // rates dialog.
                if (_ipCameraStatus[_currentCamera.Channel] != 0 && _ipCameraStatus[_currentCamera.Channel] != 200)
                {
                    CyvitixMessageBox.ShowError(Window.GetWindow(this), "SorryCannotProcessIpCamera");
                    return;
                }
            }

            // The dialog edits _settingsMgr directly. After it closes, the labels, storage
            // estimate and changed state are refreshed from the manager.
            RatesWindow theWindow = new RatesWindow(_settingsMgr, _nativeWidth, _nativeHeigth);
            Misc.ShowModalDialog(theWindow);


            refreshRates();
            calculateDaysOfStorage();
            UpdateChangedStatus();
        }


        void on_xRecordAudioOnAlarm_Click(object sender, RoutedEventArgs e)  // changes should be reported instantly
        {
            // Declining the warning unchecks the box again before the value is stored, so the
            // setting is "true" only after acceptance.
            if (xRecordAudioOnAlarm.IsChecked == true)
            {
                if (!MessageBoxWindow.Show(UIText.Get("WarningMessageBoxTitle"),
                    UIText.Get("AudioWarning"),
                     UIText.Get("IAccept"), UIText.Get("Cancel")))
                {
                    xRecordAudioOnAlarm.IsChecked = false;
                }
            }
            _settingsMgr["DVR.RecordAudioOnAlarm"] = xRecordAudioOnAlarm.IsChecked == true ? "true" : "false";
            calculateDaysOfStorage();
            UpdateChangedStatus();
        }

        void on_xRetentionDays_ValueChanged(NumericUpDown sender, int newValue)
        {
            handleRetentionChange();
        }

        void on_xRetentionRadioGroup_Click(object sender, RoutedEventArgs e)
        {
            handleRetentionChange();
        }

        void on_xApplyToAllCameras_Click(object sender, RoutedEventArgs e)
        {
            EventsHelper.Fire<CameraSettingsManager>(EventApplyStorageSettingsToAllCameras, _settingsMgr);
        }

        void on_xReviewAllocation_Click(object sender, RoutedEventArgs e)
        {
            // The chassis ID is turned into a server ID to find the parent Foundation camera. If
            // it is not found, nothing is shown.
            string theChasisId = _currentCamera.ChassisID;
            if (theChasisId != "")
            {
                ServerViqID theServerViqID = ServerViqID.CreateFromShortCameraIdString(theChasisId);
                UICamera theFoundation = DataManager.GetInstance().FindCamera(theServerViqID);
                if (theFoundation != null)
                {
                    StorageAllocationWindow.ShowAllocationTable(
                        Window.GetWindow(this),
                        theFoundation,null);
                }
            }
        }

        /// <summary>
        ///  This does not have an event right now, because this is review only... maybe it will be useful later.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void on_xApplyToAllCamerasInFoundation_Click(object sender, RoutedEventArgs e)
        {
        }


        #endregion

    }
}
