/*
 * Shows a preferences window whose pages are seeded from shared settings and, on OK, copied back
 * into the Config singleton and applied to the running application. The constructor fills the
 * storage page's clip-aging fields from ClipManager. OnOK then copies each page's values into
 * _config and stores the clip-aging limit through ClipManager. If that store reports an error, the
 * window stays open. Otherwise the settings are persisted, applied to the main window and
 * broadcast to listeners. The alarm-sound status check runs on every OK, whether or not the window
 * closes.
 */
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using System.IO;

namespace TelviTec.FusionView
{
    public partial class Preferences : Window
    {
        /// <summary>
        /// Field initializers run before this body, so _cm and _config are already set when the
        /// storage page is seeded below.
        /// </summary>
        public Preferences()
        {
            InitializeComponent();
            // make the General Settings tab visible depending on debug.ini settings
            if (DebugIni.EnableConnectOnDemand)
            {
                this.GeneralSettingsToggle.Visibility = System.Windows.Visibility.Visible;
            }
            // Returning here leaves _preferencesStorage null, which makes OnOK skip the whole
            // storage section.
            if (! Config.Alive)
            {
                return;
            }
            // This is the only place the field is assigned.
            _preferencesStorage = PreferencesStoragePage;
            if (_preferencesStorage == null)
            {
                return;
            }
            // Seeds the page with ClipManager's current values so the user edits the stored
            // clip-aging limit, not page defaults.
            _preferencesStorage.ClipAgingDaysSelected = _cm.ClipAgingDaysSelected;
            _preferencesStorage.ClipAgingDays = _cm.ClipAgingDays;
            _preferencesStorage.ClipAgingSize = _cm.ClipAgingGigabytes;
        }


        /// <summary>
        /// Handles the Click event of the OK button control.
        /// This will store the user's preferences and make them
        /// be in effect.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Cleared by any clip-aging store error. The values already copied into _config then
            // stay in memory, but persisting, broadcasting and closing are skipped.
            bool closeMe = true;

            // Captured before the alarms section overwrites PreloadClips, so the true-to-false
            // transition can be detected later.
            bool currentPreloadClips = _config.PreloadClips;
            // Live video settings
            _config.HidePersonBBoxes = this.PreferencesLiveVideoPage.HidePersonBBoxes;
            _config.HideVehicleBBoxes = this.PreferencesLiveVideoPage.HideVehicleBBoxes;
            _config.HideSuspiciousBBoxes = this.PreferencesLiveVideoPage.HideSuspiciousBBoxes;
            _config.HideOccludedBBoxes = this.PreferencesLiveVideoPage.HideOccludedBBoxes;
            _config.HideMissingBBoxes = this.PreferencesLiveVideoPage.HideMissingBBoxes;
            _config.ShowThickBoxOnCulprit = this.PreferencesLiveVideoPage.ShowThickBoxOnCulprit;
            _config.ShowRODsInThumbnails = this.PreferencesLiveVideoPage.ShowRODsInThumbnails;
            _config.ShowCalibrationStatus = this.PreferencesLiveVideoPage.ShowCalibrationStatus;
            _config.ShowObjectLabels = this.PreferencesLiveVideoPage.ShowObjectLabels;
            _config.EnableExtendedLiveVideo = this.PreferencesLiveVideoPage.EnableExtendedLiveVideo;
            _config.IFrameSmallSizeLiveCameras = this.PreferencesLiveVideoPage.IFrameQCIFs;
            _config.HighQualityMidsizeLiveCameras = this.PreferencesLiveVideoPage.HiQMidStandard;
            _config.HighQualityLargeLiveCameras = this.PreferencesLiveVideoPage.HiQLargeStandard;
            _config.HighQualityMidsizeLiveCamerasHD = this.PreferencesLiveVideoPage.HiQMidHD;
            _config.HighQualityLargeLiveCamerasHD = this.PreferencesLiveVideoPage.HiQLargeHD;

            // The log entry and the event happen only on an actual change, so listeners are not
            // notified when the value stays the same.
            if( _config.ConnectOnDemand != this.PreferencesGeneralPage.ConnectOnDemand )
            {
                Logger.GetInstance().WriteAction("ConnectOnDemand changed to {0}", this.PreferencesGeneralPage.ConnectOnDemand );
                _config.ConnectOnDemand = this.PreferencesGeneralPage.ConnectOnDemand;
                EventBroadcaster.FireConnectOnDemandChanged(_config.ConnectOnDemand);
            }

            // Alarms
            _config.AutoAckAlarms = this.PreferencesAlarmsPage.AutoAckAlarms;
            _config.PreloadClips = this.PreferencesAlarmsPage.PreloadClips;
            _config.ClipDownloadTimeout = this.PreferencesAlarmsPage.ClipDownloadTimeout;
            _config.LivePopup = this.PreferencesAlarmsPage.LivePopupOnAlarm;
            _config.HighQualityLivePopup = this.PreferencesAlarmsPage.HighQualityLivePopup;
            _config.LivePopupUnlessInRow = this.PreferencesAlarmsPage.LivePopupUnlessInRow;
            _config.LivePopupMinimumTime = this.PreferencesAlarmsPage.LivePopupMinimumTime;

            // Sound
            _config.AlarmSoundPreferences = this.PreferencesSoundPage.AlarmSoundPreferences;

            // Search -- Try to search all in archive if no cameras accessible
            _config.IfNoCamerasSearchOnAllInArchive = this.PreferencesSearchPage.IfNoCamerasSearchOnAllInArchive;

            // Null when the constructor returned early, in which case the storage limits in
            // _config are left as they were.
            if (_preferencesStorage != null)
            {
                // Storage -- Max. number of alarms 
                _config.MaxAlarmsListLength = this._preferencesStorage.MaxAlarmsListLength;
                // Storage -- Delete Old Alarms Immediately
                _config.DeleteOldAlarmsImmediately = this._preferencesStorage.DeleteOldAlarmsImmediately;
                // Storage -- Maximum time for pre-loaded clips
                string errMsg = "";
                // Only one limit is stored: days when the days option is selected, otherwise size.
                // The other value is not sent to ClipManager.
                if (_preferencesStorage.ClipAgingDaysSelected)
                {
                    errMsg = _cm.StoreClipAgingDays(_preferencesStorage.ClipAgingDays);
                    // An empty string from ClipManager means the value was accepted. Any other
                    // text is shown to the user as the error.
                    if (errMsg != "")
                    {
                        closeMe = false;
                        CyvitixMessageBox.ShowErrorText(errMsg);
                    }
                }
                else
                {
                    errMsg = _cm.StoreClipAgingSize(_preferencesStorage.ClipAgingSize);
                    if (errMsg != "")
                    {
                        closeMe = false;
                        CyvitixMessageBox.ShowErrorText(errMsg);
                    }
                }
            }
            // Clears every existing missing-sound entry before the loop re-adds one per file not
            // found, so the status matches the current preference list.
            CyvitixStatus.RemoveItem(CyvitixStatus.ItemType.AlarmSoundFileMissing, "");
            if (_config.AlarmSoundPreferences != null)
            {
                foreach (AlarmSoundPreference pref in _config.AlarmSoundPreferences)
                {
                    // File.Exists returns false for a null or empty path, so such entries are
                    // reported as missing too.
                    if (!System.IO.File.Exists(pref.SoundFile))
                    {
                        CyvitixStatus.AddItem(CyvitixStatus.ItemType.AlarmSoundFileMissing, "", "", pref.SoundFile);
                    }
                }
            }
            if (closeMe)
            {
                // The queue is wiped only on a true-to-false change. For example, true then false
                // wipes it, while false then false does nothing.
                if (_config.PreloadClips == false)
                {
                    if (currentPreloadClips == true)
                    {
                        Logger.GetInstance().WriteInfo("WipePreloadinQueue");
                        ClipManager.GetInstance().WipePreloadinQueue();
                    }
                }
                // The "as" cast yields null when the application's main window is not a
                // MainWindow, and the UI updates are then skipped.
                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.xExtendedLiveVideo.Visibility = _config.EnableExtendedLiveVideo ? Visibility.Visible : Visibility.Hidden;
                    LiveVideoIncidents.Me.SetViewAlarmingCameras(_config.LivePopup);

                }
                // Runs after every _config assignment above, so the saved state includes all
                // pages.
                Config.Persist();
                ExtendedViewManager.GetInstance().BroadcastCommandUpdatePreferences();
                EventBroadcaster.FireEventPreferencesChanged();
                this.Close();
            }
        }

        #region Data member section
        private ClipManager _cm = ClipManager.GetInstance();
        private Config _config = Config.GetInstance();
        /// <summary>
        /// Holds the storage page only when it was found during construction; otherwise it stays
        /// null.
        /// </summary>
        private PreferencesStorage _preferencesStorage;
        #endregion


    }
}
