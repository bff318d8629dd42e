/*
 * Edits a camera's time settings: time zone, date and time, NTP on or off, DHCP-supplied NTP, and
 * the NTP server, all held as strings in _settingsMgr under the "System.Time.*" keys. The settings
 * manager is assigned first, then LoadSpecific adds Foundation or PSIA2 data, RefreshUI copies
 * settings into the controls, event handlers write user edits back into the manager, and
 * ValidateChanges and ApplyChanges run when the user commits. The date and time are stored as a
 * UTC "yyyy/MM/dd HH:mm:ss" string and shown converted into the selected zone. The flags
 * _refreshedInternally and _protectTimeChange stop handlers from treating values that the code
 * itself sets as user edits. For a Foundation, each blade has its own zone combo, and
 * PrepareApplyFoundationSpecific copies the shared values into every blade's manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.PSIA;


namespace TelviTec.FusionView.Controls
{
    public partial class CameraTime : SettingsControl
    {
        /// <summary>
        /// For a Foundation, the working manager becomes the first entry of _allSettingsManagers,
        /// so every later read and write goes to that manager. _currentCamera must already be
        /// non-null once the base setter returns.
        /// </summary>
        public override CameraSettingsManager SettingsManager     // Panel code sets this before anything else gets done
        {
            set
            {
                base.SettingsManager = value;

                if (_currentCamera.IsFoundation)
                {
                    _settingsMgr = _allSettingsManagers[0];
                }
            }
        }

        protected override Panel ControlsRoot
        {
            get
            {
                return LayoutRoot;
            }
        }

        /// <summary>
        /// Builds a new list each call by copying the base names and adding the five time keys, so
        /// callers never change the base list.
        /// </summary>
        public override List<string> SettingNames
        {
            get
            {
                List<String> result = new List<string>(base.SettingNames);
                result.Add("System.Time.Timezone");
                result.Add("System.Time.DateTime");
                result.Add("System.Time.EnableNTP");
                result.Add("System.Time.EnableDHCPNTP");
                result.Add("System.Time.NTPServer");
                return result;
            }
        }

        // Public methods
        public CameraTime()
        {
            // dateTime.ValueChanged is hooked only when the control first becomes visible, so date
            // values set before then never reach dateTime_ValueChanged.
            EventFirstVisible += SettingsControl_EventFirstVisible;
            InitializeComponent();
            Background = Brushes.Transparent;   // This makes the control respond to mouse events all over its area 

            // The three lists are index-aligned: entry i of each belongs to the same blade slot,
            // and RefreshUI, PrepareApplyFoundationSpecific and the drop-down handler rely on
            // that. At most four blades can be shown.
            _bladePanels = new List<StackPanel>() { xBladePanel0, xBladePanel1, xBladePanel2, xBladePanel3 };
            _bladeNames = new List<TextBlock>() { xBlade0, xBlade1, xBlade2, xBlade3 };
            _bladeCombos = new List<ComboBox>() { xTimeZone0, xTimeZone1, xTimeZone2, xTimeZone3 };

            // Each item shows the zone's display name and carries the camera zone name in Tag,
            // which is how zones are later matched.
            fillTimeZoneCombo(xTimeZones);

            // Switching between manual time and NTP re-reads the time from the camera through
            // on_ntpChanged.
            xEnterDateAndTimeManually.Checked += on_ntpChanged;
            xUseNtp.Checked += on_ntpChanged;


            _pageName = UIText.Get("TimePage");
            _initialized = true;
        }

        /// <summary>
        /// A Foundation loads every blade's manager and its zones, and a PSIA2 camera gets only the
        /// auto DNS flag. The done flag is set even when the Foundation load stops early on an
        /// error.
        /// </summary>
        public override void LoadSpecific()
        {
            base.LoadSpecific();

            if (_currentCamera.IsFoundation)
            {
                loadFoundationSpecific();
            }
            else if (_currentCamera.IsPsia2)
            {
                loadRialtoSpecific();
            }

            _isLoadSpecificDone = true;
        }

        public override void RefreshUI()
        {
            // RefreshUI does nothing until LoadSpecific has run, because the blade data it uses
            // comes from there.
            if (!_isLoadSpecificDone)
            {
                return;
            }

            // While this is true, the selection, NTP and server-text handlers ignore the control
            // changes made below. It is cleared at the end of the method.
            _refreshedInternally = true;

            base.RefreshUI();   // Causes a lot of the text boxes to get loaded

            xYouCanAddPort.Visibility = Visibility.Collapsed;
            if (_currentCamera.IsPsia2)
            {
                xYouCanAddPort.Visibility = Visibility.Visible;
            }


            if (_currentCamera.IsFoundation)
            {
                xMainTimeZonePanel.Visibility = Visibility.Hidden; // so that the DEVICE STATUS zone will be centered
                // Walks all four slots. With two blades, for example, slots 0 and 1 get names and
                // zones, and slots 2 and 3 are hidden.
                for (int i = 0; i < _bladePanels.Count; i++)
                {
                    if (i < _currentCamera.Blades.Count)
                    {
                        UICamera blade = _currentCamera.Blades[i];
                        _bladeNames[i].Text = blade.Name;

                        // The zone is looked up only for blades whose MAC address was read into
                        // the dictionary.
                        if (_foundationSpecificTimeZones != null && _foundationSpecificTimeZones.ContainsKey(blade.MacAddress))
                        {
                            // The combo is cleared and refilled before selection, so repeated
                            // refreshes don't add duplicate items. A blade whose MAC address has
                            // no entry keeps its combo untouched.
                            _bladeCombos[i].Items.Clear();
                            fillTimeZoneCombo(_bladeCombos[i]);
                            string zoneStr = _foundationSpecificTimeZones[blade.MacAddress];
                            selectTimeZoneInCombo(_bladeCombos[i], zoneStr);
                        }
                    }
                    else
                    {
                        _bladePanels[i].Visibility = Visibility.Hidden;
                    }
                }
            }
            else // not a foundation
            {
                xFoundationTimeZonePanel.Visibility = Visibility.Hidden; // so that the DEVICE STATUS zone will be centered
            }


            // Boolean settings are strings, lowercased here, so "True" and "true" both check the
            // box.
            xUseNtp.IsChecked = Util.Good(_settingsMgr["System.Time.EnableNTP"]).ToLower() == "true";
            xUseDhcpForNtp.IsChecked = Util.Good(_settingsMgr["System.Time.EnableDHCPNTP"]).ToLower() == "true";
            xNtpServer.Text = Util.Good(_settingsMgr["System.Time.NTPServer"]);


            // A sub-foundation hides the editable content, but the remaining setup below still
            // runs.
            if (_currentCamera.IsSubFoundation)
            {
                xContent.Visibility = Visibility.Collapsed;
                xProhibitor.Visibility = Visibility.Visible;  // This is the sub-foundation prohibitor 
            }

            // When the stored zone is known under a different spelling, it is rewritten to the
            // canonical camera name and the page is marked changed, so a refresh alone can produce
            // a pending change. An unknown zone is kept as is, and selectTimeZoneAndTimeControls
            // then matches no item and leaves the date control unset.
            string zoneInfoString = Util.Good(_settingsMgr["System.Time.Timezone"]);
            UITimeZone zone = UITimeZone.Find(zoneInfoString);
            if (zone != null && zoneInfoString != zone.CameraZoneName)
            {
                zoneInfoString = zone.CameraZoneName;
                _settingsMgr["System.Time.Timezone"] = zoneInfoString;
                UpdateChangedStatus();
            }
            selectTimeZoneAndTimeControls(zoneInfoString);

            AdjustOnVisible();

            _isUiRefreshed = true;
            _refreshedInternally = false;
        }

        public override void AdjustOnVisible()
        {
            updateNtpOrManual();
        }

        /// <summary>
        /// Returns "" when valid, otherwise a message to show. An invalid manual time is reported
        /// first, and the NTP address is checked only when the text differs from the value last
        /// read from the camera.
        /// </summary>
        public override string ValidateChanges()
        {
            if (_invalidManualTime)
                return xInvalidTimeWarning.Text;

            //Validate the address only on a change
            if (Util.Good(_settingsMgr.GetServerSetting("System.Time.NTPServer")) != Util.Good(xNtpServer.Text))
            {
                ResultString re;
                bool isPsia2 = _currentCamera.IsPsia2;
                re = UIHttp.IsValidNtpServer(xNtpServer.Text, isPsia2);
                if (!re.OK)
                {
                    return re.Message;
                }
            }

            return "";
        }

        public override void ApplyChanges()
        {
            // Nothing is applied unless RefreshUI has completed at least once.
            if (!_isUiRefreshed)
            {
                return;
            }
            _log.WriteVerbose("CameraTime.ApplyChanges: device: {0}", _settingsMgr.Camera.ID.ToStringShort());

            // A reboot is needed when the server text or the NTP enable flag differs from the
            // camera's current value.
            bool mustReboot = _settingsMgr.GetServerSetting("System.Time.NTPServer") != xNtpServer.Text;

            _settingsMgr["System.Time.NTPServer"] = xNtpServer.Text;
            _settingsMgr["System.Time.EnableNTP"] = xUseNtp.IsChecked.GetValueOrDefault() ? "true" : "false";

            _settingsMgr["System.Time.EnableDHCPNTP"] = xUseDhcpForNtp.IsChecked.GetValueOrDefault() ? "true" : "false";

            string isEnabledNowString = _settingsMgr.GetServerSetting("System.Time.EnableNTP");
            mustReboot = mustReboot || isEnabledNowString != _settingsMgr["System.Time.EnableNTP"];

            // see if time is moving more than one minute either way
            string newDateTimeStr = Util.Good(_settingsMgr["System.Time.DateTime"]);

            // Reads the camera clock live. An empty reply is treated as a read failure and aborts
            // the apply with an exception.
            string sUtcOnCamera = _settingsMgr.ReadOneSettingFromCamera("System.Time.DateTime", false);
            _log.WriteVerbose("CameraTime: ApplyChanges: Loaded current time: {0}, sUtcFromUI: {1}", sUtcOnCamera, newDateTimeStr);
            if (sUtcOnCamera == "")
            {
                CyvitixError err = new CyvitixError("ErrCameraSettingsRead", _currentCamera.Name);
                throw new CyvitixException(err);
            }

            DateTime timeNow = Util.GetTimeFromString(sUtcOnCamera, true);  // parses the string reading it as UTC
            // With no pending time, the delivered time equals the camera time, so the difference
            // is zero and the time is not moving.
            DateTime timeDelivered = newDateTimeStr == "" ? timeNow : Util.GetTimeFromString(newDateTimeStr, true);

            // For example, camera 12:00:00 and UI 12:00:50 differ by 0.83 minutes and count as
            // steady; UI 12:02:00 differs by 2 minutes and counts as moving.
            bool timeIsMoving = Math.Abs((timeDelivered - timeNow).TotalMinutes) > 1;  // 1 minute is to allow for user precision when manually inputting a time, and for transition durations.
            bool currentSetToManual = _settingsMgr["System.Time.EnableNTP"] != "true";
            // A move of more than one minute, backward or forward, triggers the reboot question
            // in manual mode.
            if (mustReboot || (currentSetToManual && timeIsMoving))
            {
                // The question is asked once across all pages because the flags are static on
                // CameraSettingsManager. If it was already asked, nothing in this branch runs.
                if (!CameraSettingsManager.UserWasAskedToReboot)
                {
                    if (CyvitixMessageBox.ShowQuestion("TimeMovingQuestion") == System.Windows.MessageBoxResult.Yes)
                    {
                        if (newDateTimeStr != "")
                        {
                            _settingsMgr["System.Time.DateTime"] = newDateTimeStr;
                        }
                        // Yes sets all four static reboot flags, which other pages and the saving
                        // code share.
                        CameraSettingsManager.UserChangesRequireReboot = true;
                        CameraSettingsManager.UserWantsToReboot = true;
                        CameraSettingsManager.UserAbsolutelyMustReboot = true;
                        CameraSettingsManager.UserWasAskedToReboot = true;
                    }
                    else
                    {
                        _log.WriteVerbose("User said No: restoring UI from camera time: sUtcOnCamera: {0}", sUtcOnCamera);
                        // Protecting the change keeps dateTime_ValueChanged from writing the
                        // restored camera time back as a manual edit.
                        _protectTimeChange = true;
                        setDateTimeControlValueFromString(sUtcOnCamera);
                        _protectTimeChange = false;

                        // restore camera 
                        _settingsMgr.ResetToCameraValue("System.Time.DateTime");

                        // restore the NTPServer text box
                        _settingsMgr.ResetToCameraValue("System.Time.NTPServer");
                        // This assignment fires on_xNtpServer_TextChanged, which stores the same
                        // restored value and updates the change status. The EnableNTP setting is
                        // not restored here.
                        xNtpServer.Text = _settingsMgr["System.Time.NTPServer"];


                        // Clearing the flag lets the question be asked again on the next apply.
                        CameraSettingsManager.UserWasAskedToReboot = false;
                    }
                }
            }
            else
            {
                if (newDateTimeStr != "")
                {
                    _settingsMgr["System.Time.DateTime"] = newDateTimeStr;
                }
            }

            _log.WriteVerbose("CameraTime: calling base.ApplyChanges: current time: {0}", _settingsMgr["System.Time.DateTime"]);
        }

        public override void Finish()
        {
            // Stops the one-second tick that on_SynchronizeWithPC may have started, so it no
            // longer updates this control.
            Pulse.EventOneSecond -= on_Pulse_EventOneSecond;

            base.Finish();
        }

        /// <summary>
        /// For a Foundation, copies the date, NTP enable and DHCP-NTP values from the working
        /// manager into every blade's manager. Manager i takes its zone from blade combo i; when
        /// that combo has no selected item with a string tag, that manager's zone is left
        /// unchanged.
        /// </summary>
        public void PrepareApplyFoundationSpecific()
        {
            if (_currentCamera.IsFoundation)
            {
                for (int i = 0; i < _allSettingsManagers.Count; i++)
                {
                    CameraSettingsManager manager = _allSettingsManagers[i];
                    manager["System.Time.DateTime"] =   _settingsMgr["System.Time.DateTime"];		
                    manager["System.Time.EnableNTP"] =  _settingsMgr["System.Time.EnableNTP"];		
                    manager["System.Time.EnableDHCPNTP"] = _settingsMgr["System.Time.EnableDHCPNTP"];		
                    string sTimeZone = "";
                    if (getZoneInfoString(_bladeCombos[i].SelectedItem, out sTimeZone))
                    {
                        manager["System.Time.Timezone"] = sTimeZone;
                    }
                }
            }
        }

        // Private methods

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        private void loadRialtoSpecific()
        {
            // The auto DNS flag decides in updateNtpOrManual whether the real DHCP-for-NTP
            // checkbox is shown.
            bool isAuto = PsiaSettingsProvider.IsAutoDNS(_currentCamera);
            if (_settingsMgr != null)
            {
                _settingsMgr.UserWantsAutoDNS = isAuto;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        private void loadFoundationSpecific()
        {
            // The first manager's camera decides the auto DNS flag, and that value is then given
            // to every manager.
            bool isAuto = true;
            for (int i = 0; i < _allSettingsManagers.Count; i++)
            {
                GenericEventHandler showMeSomeErrors = null; // only instantiated if necessary
                CameraSettingsManager manager = _allSettingsManagers[i];
                if (i == 0)
                {
                    isAuto = PsiaSettingsProvider.IsAutoDNS(manager.Camera);
                    if (_settingsMgr != null)
                    {
                        _settingsMgr.UserWantsAutoDNS = isAuto;
                    }
                }

                manager.UserWantsAutoDNS = isAuto;

                CyvitixError err;
                // On the first manager that fails to load, the error is logged or shown on the GUI
                // thread, and the method returns. The blade zone dictionary then stays unset, and
                // RefreshUI skips the blade combos.
                if (!manager.LoadSettingsFromCamera(new string[] { SettingsGroups }, null, out err))
                {
                    if (err != null)
                    {
                        if (err.LogOnly)
                        {
                            err.LogError();
                        }
                        else
                        {
                            if (showMeSomeErrors == null)
                            {
                                // The lambda captures err, so the message shown is the one from
                                // this failed load.
                                showMeSomeErrors = () => CyvitixMessageBox.ShowErrorText(Window.GetWindow(this), err.FullErrorDescription);
                            }
                            MiscUtils.DoInGuiThread(showMeSomeErrors);
                        }
                    }

                    return;
                }
            }

            // get blade specific stuff 
            _foundationSpecificTimeZones = new Dictionary<string, string>();
            Dictionary<string, string> ntpDictionary = new Dictionary<string, string>();
            string firstNtpServerFound = "";
            // Blades whose time can't be read are skipped. Zones are keyed by MAC address and NTP
            // servers by blade name. A blade in manual mode records localized manual-mode text
            // instead of a server, so manual blades match one another but differ from NTP blades.
            foreach (UICamera blade in _currentCamera.Blades)
            {
                Time timeRead = PsiaSettingsProvider.Load(blade, "PSIA/System/time", typeof(Time)) as Time;
                if (timeRead != null)
                {
                    _foundationSpecificTimeZones[blade.MacAddress] = timeRead.timeZone;
                    // get NTP servers for every blade - colect the data in ntpDictionary
                    NTPServerList ntpServers = PsiaSettingsProvider.Load(blade, "PSIA/System/time/ntpServers", typeof(NTPServerList)) as NTPServerList;
                    firstNtpServerFound = PsiaSettingsProvider.ExtractMainNtpServer(ntpServers);
                    if (timeRead.timeMode == TimeMode.manual)
                    {
                        firstNtpServerFound = UIText.Get("DateTimeSetManually");
                    }
                    ntpDictionary[blade.Name] = firstNtpServerFound;

                }
            }


            // time servers on each blad are the same? 
            // check if blades are the same (times servers) - if not display error message, and the name of the offending blade
            firstNtpServerFound = "";
            bool warnThem = false;
            foreach (string name in ntpDictionary.Keys)
            {
                if (firstNtpServerFound == "")
                {
                    firstNtpServerFound = ntpDictionary[name];
                }
                else if (ntpDictionary[name] != firstNtpServerFound)
                {
                    warnThem = true;
                }
            }
            {
                if (warnThem)
                {
                    // The warning lists one "name: server" line per blade between the two
                    // localized texts and is shown on the GUI thread.
                    string msg = UIText.Get("BladesDifferOnNtp") + "\r\n\r\n";
                    foreach (string name in ntpDictionary.Keys)
                    {
                        msg += name + ": " + ntpDictionary[name] + "\r\n";
                    }
                    msg += "\r\n" + UIText.Get("BladesDifferOnNtpSuggestion");

                    MiscUtils.DoInGuiThread(() => CyvitixMessageBox.ShowWarningText(Window.GetWindow(this), msg));
                }
            }
        }

        #region time Zones etc

        private void fillTimeZoneCombo(ComboBox combo)
        {
            List<UITimeZone> allZonez = UITimeZone.GetList();
            foreach (UITimeZone zone in allZonez)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = zone.DisplayName;
                item.Tag = zone.CameraZoneName;
                combo.Items.Add(item);
            }
        }

        /// <summary>
        /// Matches on the Tag string with exact, case-sensitive equality and skips entries that
        /// aren't ComboBoxItems. Returns null when nothing matches.
        /// </summary>
        private ComboBoxItem findItemForCameraZone(ComboBox combo, string cameraZone)
        {
            foreach (object possibleCboBoxItem in combo.Items)
            {
                if (possibleCboBoxItem is ComboBoxItem)
                {
                    ComboBoxItem item = possibleCboBoxItem as ComboBoxItem;
                    if ((item.Tag as string) == cameraZone)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Leaves the current selection unchanged when no item matches.
        /// </summary>
        private ComboBoxItem selectTimeZoneInCombo(ComboBox combo, string cameraZone)
        {
            ComboBoxItem found = findItemForCameraZone(combo, cameraZone);
            if (found != null)
            {
                combo.SelectedItem = found;
                return found;
            }
            return null;
        }

        /// <summary>
        /// Only the main combo is searched. On a match, the zone code, the TimeZoneInfo, the hour
        /// offset and the date control are all updated before the item is selected. With no match,
        /// nothing changes.
        /// </summary>
        private void selectTimeZoneAndTimeControls(string cameraZone)
        {
            foreach (object possibleCboBoxItem in xTimeZones.Items)
            {
                if (possibleCboBoxItem is ComboBoxItem)
                {
                    ComboBoxItem item = possibleCboBoxItem as ComboBoxItem;
                    string zoneInfoString = "";
                    if (getZoneInfoString(item, out zoneInfoString))
                    {
                        if (zoneInfoString == cameraZone)
                        {
                            _timeZoneCode = cameraZone;     // first call this so that fillTimeZoneCombo doesn't trample it
                            getTimeZoneInfo();
                            updateUtcHourDelta(zoneInfoString);
                            setDateTimeControlValue();
                            xTimeZones.SelectedItem = item;
                            return;
                        }
                    }
                }
            }
        }

        private void setDateTimeControlValue()
        {
            string dateTimeString = _settingsMgr["System.Time.DateTime"];
            setDateTimeControlValueFromString(dateTimeString);
        }

        /// <summary>
        /// Converts a stored UTC string for display. A null string leaves the control as it is.
        /// With a resolved TimeZoneInfo the conversion follows daylight saving. Otherwise a fixed
        /// offset is used, for example 15:00 UTC with a delta of -5 shows 10:00.
        /// </summary>
        private void setDateTimeControlValueFromString(string dateTimeString)
        {
            if (dateTimeString != null)
            {
		        DateTime time;
                const bool SET_KIND = false;   // Forget the kind -- we know we're reading UTC

		        time = Util.GetTimeFromString(dateTimeString, SET_KIND); 
                if (_cameraTimeZone != null)
                {
                    dateTime.Value = TimeZoneInfo.ConvertTimeFromUtc(time, _cameraTimeZone);
                }
                else
                {
    		        dateTime.Value = time.AddHours(_utcHourDelta);
                }
            }
        }

        private bool getZoneInfoString(object obj, out string zoneInfoString)
        {
            // The out value is "EST" even when false is returned, so callers must check the
            // result.
            zoneInfoString = "EST";
            if (!(obj is ComboBoxItem))
            {
                return false;
            }
            return getZoneInfoString(obj as ComboBoxItem, out zoneInfoString);
        }

        /// <summary>
        /// item must not be null. False when Tag isn't a string.
        /// </summary>
        private bool getZoneInfoString(ComboBoxItem item, out string zoneInfoString)
        {
            zoneInfoString = "EST";
            if (!(item.Tag is string))
            {
                return false;
            }
            zoneInfoString = item.Tag as string;
            return true;
        }

        /// <summary>
        /// When the selection gives no zone, _timeZoneCode stays "EST", _cameraTimeZone becomes
        /// null and _utcHourDelta keeps its previous value.
        /// </summary>
        private void updateZoneInfo()
        {
            _timeZoneCode = "EST";
            string zoneInfoString;
            if (!getZoneInfoString(xTimeZones.SelectedItem, out zoneInfoString))
            {
                _cameraTimeZone = null;
                return;
            }

            _timeZoneCode = zoneInfoString;
            getTimeZoneInfo();
            updateUtcHourDelta(zoneInfoString);
        }

        /// <summary>
        /// Maps the camera zone code to a Windows time zone ID. An unknown zone, or a lookup that
        /// throws, leaves _cameraTimeZone null, so conversions fall back to _utcHourDelta.
        /// </summary>
        private void getTimeZoneInfo()
        {
            Logger log = Logger.GetInstance();
            Logger.Assert(!string.IsNullOrEmpty(_timeZoneCode));

            // This might need some rework to handle complications caused by daylight savings, but it should work for now.
            string timeZoneId = null;
            UITimeZone zone = UITimeZone.Find(_timeZoneCode);
            if (zone != null)
            {
                try
                {
                    timeZoneId = zone.WindowsTimeZoneID;
                    _cameraTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                    log.WriteVerbose("Time zone" + _cameraTimeZone.DisplayName);
                }
                catch (System.Exception ex)
                {
                    log.WriteError(ex.Message);
                    _cameraTimeZone = null;
                }
            }
            else
            {
                log.WriteError("Time zone id not found for " + _timeZoneCode);
                _cameraTimeZone = null;
            }
        }

        private void updateUtcHourDelta(string zoneInfoString)
        {
            // Unknown zones get -5 hours. Otherwise the zone's own UtcDelta is used, for example 1
            // for a zone one hour ahead of UTC.
            _utcHourDelta = -5;
            UITimeZone zoneDetails = UITimeZone.Find(zoneInfoString);
            if (zoneDetails != null)
            {
                _utcHourDelta = zoneDetails.UtcDelta;
            }
        }

        /// <summary>
        /// Converts the displayed local time into the UTC string stored in the settings. It also
        /// clears any earlier invalid-time state first.
        /// </summary>
        private void updateTimeSetting()
        {
            _invalidManualTime = false;
            xInvalidTimeWarning.Visibility = Visibility.Collapsed;

            DateTime time = dateTime.Value;
            DateTime deliveredTime; 
            if (_cameraTimeZone != null)
            {
                const string GMT_TIME_ZONE_ID="Greenwich Standard Time";
                TimeZoneInfo timeZoneGreenwichUk = TimeZoneInfo.FindSystemTimeZoneById(GMT_TIME_ZONE_ID);   // GMT time zone 
                // Greenwich is treated as UTC itself, so the shown time is stored unchanged.
                if (_cameraTimeZone.Equals(timeZoneGreenwichUk))
                {
                    deliveredTime = time;
                }
                else
                {
                    try
                    {
                        // ConvertTimeToUtc throws for local times the zone never has, such as one
                        // skipped by a daylight-saving change. The setting is then left untouched,
                        // and ValidateChanges reports the warning.
                        deliveredTime = TimeZoneInfo.ConvertTimeToUtc(time, _cameraTimeZone);
                    }
                    catch (System.Exception ex)
                    {
                        // This is generally an exception indicating that the chosen time is invalid
                        deliveredTime = DateTime.MinValue;
                        _log.WriteError("updateTimeSetting: Exception: " + ex.Message);
                        _invalidManualTime = true;

                        xInvalidTimeWarning.Visibility = Visibility.Visible;   
                        return;
                    }
                }
            }
            else
            {
                // Fixed-offset fallback, the inverse of display: with a delta of -5, 10:00 shown
                // becomes 15:00 UTC.
                deliveredTime = time.AddHours(-_utcHourDelta);
            }

            // deliver as ZULU (UTC) time
            _settingsMgr["System.Time.DateTime"] = deliveredTime.ToString("yyyy/MM/dd HH:mm:ss", Util.NeutralCulture);
        }

        /// <summary>
        /// Replaces the pending time with the camera's live clock and redisplays it, discarding any
        /// manual edit. An empty reply shows an error and keeps the pending value.
        /// </summary>
        private void reReadTime()
        {
            string dateAndTime = _settingsMgr.ReadOneSettingFromCamera("System.Time.DateTime", false);
            if (dateAndTime != "")
            {
                _settingsMgr["System.Time.DateTime"] = dateAndTime;
                setDateTimeControlValue();
            }
            else
            {
                CyvitixMessageBox.ShowError("ErrCameraSettingsRead", _settingsMgr.Camera.Name);
            }
        }

        private void updateNtpOrManual()
        {
            // Only stops the tick. Switching to manual mode does not restart it.
            if (Util.Good(_settingsMgr["System.Time.EnableNTP"]).ToLower() == "true")
            {
                Pulse.EventOneSecond -= on_Pulse_EventOneSecond; // Don't tick if we're getting time from an NTP server
            }

            if (_settingsMgr.UserWantsAutoDNS)   // Always false for Foundation
            {
                xDisabledVersionOfUseDhcpForNtp.Visibility = Visibility.Hidden;
                xUseDhcpForNtp.Visibility = Visibility.Visible;
                // With auto DNS, the server field is usable only when NTP is on and DHCP is not
                // supplying the server. Without it, only the NTP flag decides.
                xNtpServerAddressGrid.Enable(Util.Good(_settingsMgr["System.Time.EnableNTP"]).ToLower() == "true"
                                          && Util.Good(_settingsMgr["System.Time.EnableDHCPNTP"]).ToLower() != "true");
            }
            else
            {
                xUseDhcpForNtp.Visibility = Visibility.Collapsed;
                xDisabledVersionOfUseDhcpForNtp.Visibility = Visibility.Visible;
                xNtpServerAddressGrid.Enable(Util.Good(_settingsMgr["System.Time.EnableNTP"]).ToLower() == "true");
            }
        }

        private void SettingsControl_EventFirstVisible()
        {
            dateTime.ValueChanged += dateTime_ValueChanged;
        }

        /// <summary>
        /// User zone changes store the new zone and re-read the camera clock so the display is
        /// shown in the new zone. _protectTimeChange keeps that redisplay from being recorded as a
        /// manual time edit.
        /// </summary>
        private void on_xTimeZones_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _invalidManualTime = false;
            xInvalidTimeWarning.Visibility = Visibility.Collapsed;

            if (!_refreshedInternally)
            {
                _protectTimeChange = true;
                updateZoneInfo();

                _settingsMgr["System.Time.Timezone"] = _timeZoneCode;

                if (!_refreshedInternally)
                {
                    reReadTime();
                }
                UpdateChangedStatus();
                _protectTimeChange = false;
            }
        }

        private void dateTime_ValueChanged(object sender, EventArgs e)
        {
            _invalidManualTime = false;
            xInvalidTimeWarning.Visibility = Visibility.Collapsed;

            // Time edits reach the settings only in manual mode and only when the code itself
            // isn't setting the control.
            if (!_protectTimeChange)
            {
                // Update the time only to caller when in manual time setting mode
                if (!xUseNtp.IsChecked.GetValueOrDefault())
                {
                    updateTimeSetting();
                    UpdateChangedStatus();
                }
            }
        }

        /// <summary>
        /// Any switch between manual time and NTP reloads the camera time, so a pending manual time
        /// is dropped.
        /// </summary>
        private void on_ntpChanged(object sender, RoutedEventArgs e)
        {
            _invalidManualTime = false;
            xInvalidTimeWarning.Visibility = Visibility.Collapsed;

            if (!_refreshedInternally)
            {
                _protectTimeChange = true;
                reReadTime();
                _protectTimeChange = false;
                UpdateChangedStatus();
            }
        }

        private void on_xUseDhcpForNtp_Checked(object sender, RoutedEventArgs e)
        {
            // Only enables or disables the server field. EnableDHCPNTP is taken from this checkbox
            // when ApplyChanges runs.
            xNtpServerAddressGrid.Enable(!xUseDhcpForNtp.IsChecked.GetValueOrDefault());
        }

        private void on_xUseNtp_Click(object sender, RoutedEventArgs e)
        {
            // Written immediately because updateNtpOrManual reads the manager, not the checkbox.
            _settingsMgr["System.Time.EnableNTP"] = xUseNtp.IsChecked.GetValueOrDefault() ? "true" : "false";
            updateNtpOrManual();
        }

        /// <summary>
        /// Shows the PC's current UTC time in the camera zone, stores it as UTC and starts the
        /// one-second tick. Unsubscribing first keeps repeated clicks from adding a second handler.
        /// </summary>
        private void on_SynchronizeWithPC(object sender, RoutedEventArgs e)
        {
            DateTime utcTime = DateTime.UtcNow;
            string strUtcTime = utcTime.ToString("yyyy/MM/dd HH:mm:ss", Util.NeutralCulture);
            setDateTimeControlValueFromString(strUtcTime);
            updateTimeSetting();
            Pulse.EventOneSecond -= on_Pulse_EventOneSecond;
            Pulse.EventOneSecond += on_Pulse_EventOneSecond;
        }

        // Advance the time once a second so it looks alive!
        private void on_Pulse_EventOneSecond()
        {
            // Each tick moves the shown time one second forward and stores the new UTC value.
            dateTime.Value = dateTime.Value.AddSeconds(1.0);
            updateTimeSetting();
        }

        private void on_xTimeZone_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox dropDown = sender as ComboBox;
            if (dropDown != null)
            {
                // For a blade combo, its index is copied to the main combo with handlers muted,
                // then the selection handler is called directly so it runs once. The same index
                // works because every combo is filled from UITimeZone.GetList() by
                // fillTimeZoneCombo.
                if (!Object.ReferenceEquals(dropDown, xTimeZones))
                {
                    _refreshedInternally = true;
                    xTimeZones.SelectedIndex = dropDown.SelectedIndex;
                    _refreshedInternally = false;
                    on_xTimeZones_SelectionChanged(null, null);
                }
            }
        }

        private void on_xNtpServer_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text set during a refresh is not a user edit.
            if (_refreshedInternally)
            {
                return;
            }

            _settingsMgr["System.Time.NTPServer"] = xNtpServer.Text;
            UpdateChangedStatus();
        }

        #endregion

        #region Member Vars
        /// <summary>
        /// Camera zone name of the main selection. getTimeZoneInfo asserts that it is non-empty.
        /// </summary>
        string _timeZoneCode = null;
        /// <summary>
        /// Fixed hour offset from UTC, used only when _cameraTimeZone is null.
        /// </summary>
        double _utcHourDelta = -5.0;        // Not a great way to deal with this
        /// <summary>
        /// Null means the fixed offset is used instead of daylight-aware conversion.
        /// </summary>
        TimeZoneInfo _cameraTimeZone = null;

        /// <summary>
        /// True while the code itself changes the date control, so dateTime_ValueChanged ignores
        /// the change.
        /// </summary>
        bool _protectTimeChange = false;
        /// <summary>
        /// Set when the shown time can't be converted to UTC. It makes ValidateChanges fail until a
        /// handler clears it.
        /// </summary>
        bool _invalidManualTime = false;

        List<StackPanel> _bladePanels;
        List<TextBlock> _bladeNames;
        List<ComboBox> _bladeCombos;
        /// <summary>
        /// Blade MAC address mapped to its camera zone name. It stays null until
        /// loadFoundationSpecific reaches the blade stage.
        /// </summary>
        Dictionary<string, string> _foundationSpecificTimeZones;     // only used in Foundation
        bool _isLoadSpecificDone = false;
        bool _isUiRefreshed = false;

        #endregion
    }
}
