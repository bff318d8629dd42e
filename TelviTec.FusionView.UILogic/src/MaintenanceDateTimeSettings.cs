using System;
using System.Collections.Generic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The date and time settings of one device on the maintenance page (time zone, NTP or manual
    /// time), read and written through its settings manager as MaintenanceBasicNetworkSettings
    /// does for the network. The camera keeps its clock in UTC; CameraTime shows it in the
    /// camera's zone.
    /// </summary>
    public class MaintenanceDateTimeSettings : MaintenancePageSettings
    {
        private const string TIMEZONE = "System.Time.Timezone";
        private const string DATETIME = "System.Time.DateTime";
        private const string ENABLE_NTP = "System.Time.EnableNTP";
        private const string ENABLE_DHCP_NTP = "System.Time.EnableDHCPNTP";
        private const string NTP_SERVER = "System.Time.NTPServer";

        /// <summary>
        /// Raised by RefreshSettings, so the edit page shows the values again.
        /// </summary>
        public static event GenericEventHandler<MaintenanceDateTimeSettings> EventSettingsRefreshed;

        public MaintenanceDateTimeSettings(UICamera camera) : base(camera)
        {
            _settingsMgr.Camera = camera;
            _settingsMgr.OpenCamera(camera);
            init();
        }

        public MaintenanceDateTimeSettings(UICamera camera, MaintenanceDateTimeSettings settings)
            : base(camera)
        {
            // Shares the other object's settings manager, as the network settings do.
            _settingsMgr = settings._settingsMgr;
            init();
        }

        private void init()
        {
            _settingNames = new string[] { TIMEZONE, DATETIME, ENABLE_NTP, ENABLE_DHCP_NTP, NTP_SERVER };
            _sm.EventCameraUserInfoObtained += new GenericEventHandler<ServerViqID, CyvitixError>(on_EventCameraUserInfoObtained);
        }

        /// <summary>
        /// Set by ApplyChanges when the NTP server or the NTP switch changes: the camera takes
        /// those only after a reboot.
        /// </summary>
        public bool RebootRequired { get; set; }

        public string TimeZone
        {
            get { return getValue(Util.Good(_settingsMgr[TIMEZONE])); }
        }

        public string EnableNtp
        {
            get { return getValue(isTrue(ENABLE_NTP) ? YES : NO); }
        }

        public string UseDhcpForNtp
        {
            get { return getValue(isTrue(ENABLE_DHCP_NTP) ? YES : NO); }
        }

        public string NtpServer
        {
            get { return getValue(Util.Good(_settingsMgr[NTP_SERVER])); }
        }

        /// <summary>
        /// The camera's clock in its own zone, as date and time separated by a space ("" if
        /// unknown).
        /// </summary>
        public string CameraTime
        {
            get
            {
                if (_isRetrieving || !_retrieved)
                    return "";
                string utcString = Util.Good(_settingsMgr[DATETIME]);
                if (utcString == "")
                    return "";
                try
                {
                    DateTime utc = Util.GetTimeFromString(utcString, false);
                    return UITimeZone.GetCameraTimeFromUtc(Util.Good(_settingsMgr[TIMEZONE]), utc).ToString("G");
                }
                catch (FormatException)
                {
                    return "";
                }
            }
        }

        public override void NotifyAllPropertiesChanged()
        {
            foreach (string name in new string[] { "TimeZone", "EnableNtp", "UseDhcpForNtp", "NtpServer", "CameraTime", "CanModify" })
            {
                NotifyPropertyChanged(name);
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            _sm.EventCameraUserInfoObtained -= new GenericEventHandler<ServerViqID, CyvitixError>(on_EventCameraUserInfoObtained);
        }

        /// <summary>
        /// Shows the values held again, dropping what the page showed.
        /// </summary>
        public void RefreshSettings()
        {
            NotifyAllPropertiesChanged();
            EventsHelper.Fire(EventSettingsRefreshed, this);
        }

        /// <summary>
        /// Copies each value flagged as changed into the settings manager and pushes the changed
        /// ones to the camera, as MaintenanceBasicNetworkSettings.ApplyChanges does. A manual date
        /// or time is taken in the camera's zone (the new zone if it changes too), a missing part
        /// from the camera's own clock, and is written in UTC. Returns false when nothing differed
        /// or the camera did not take the values.
        /// </summary>
        public bool ApplyChanges(DateTimeSettingsValues newValues)
        {
            bool changed = false;

            if (newValues.TimeZoneChanged && newValues.TimeZone != "" && newValues.TimeZone != TimeZone)
            {
                _settingsMgr[TIMEZONE] = newValues.TimeZone;
                changed = true;
            }

            if (newValues.EnableNtpChanged && newValues.EnableNtp != null && newValues.EnableNtp != isTrue(ENABLE_NTP))
            {
                _settingsMgr[ENABLE_NTP] = newValues.EnableNtp.Value ? "true" : "false";
                RebootRequired = true;
                changed = true;
            }

            if (newValues.UseDhcpForNtpChanged && newValues.UseDhcpForNtp != null && newValues.UseDhcpForNtp != isTrue(ENABLE_DHCP_NTP))
            {
                _settingsMgr[ENABLE_DHCP_NTP] = newValues.UseDhcpForNtp.Value ? "true" : "false";
                changed = true;
            }

            if (newValues.NtpServerChanged && newValues.NtpServer != Util.Good(_settingsMgr[NTP_SERVER]))
            {
                _settingsMgr[NTP_SERVER] = newValues.NtpServer;
                RebootRequired = true;
                changed = true;
            }

            if (newValues.EnableNtp == false && (newValues.DateChanged || newValues.TimeChanged))
            {
                string time = CameraTime;
                string date = Util.Rip(ref time, " ");
                if (newValues.Date != "")
                    date = newValues.Date;
                if (newValues.Time != "")
                    time = newValues.Time;

                DateTime local;
                UITimeZone zone = UITimeZone.Find(Util.Good(_settingsMgr[TIMEZONE]));
                if (zone != null && DateTime.TryParse(date + " " + time, out local))
                {
                    TimeZoneInfo info = TimeZoneInfo.FindSystemTimeZoneById(zone.WindowsTimeZoneID);
                    DateTime utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), info);
                    _settingsMgr[DATETIME] = utc.ToString("yyyy/MM/dd HH:mm:ss", Util.NeutralCulture);
                    changed = true;
                }
            }

            if (changed)
            {
                NotifyAllPropertiesChanged();
                changed = _settingsMgr.ApplyChanges(_settingNames, false, false);
            }
            return changed;
        }

        private bool isTrue(string valueName)
        {
            return Util.Good(_settingsMgr[valueName]).ToLower() == "true";
        }

        private string getValue(string value)
        {
            if (_isRetrieving)
                return UIText.Get("Retrieving");
            if (_retrieved == false)
                return "-";
            return value;
        }
    }

    /// <summary>
    /// The date and time values of one or more devices as the maintenance page edits them. A value
    /// the devices don't share is null (yes/no values) or "" (text); CalculateChanges marks each
    /// value that differs from the shared one.
    /// </summary>
    public class DateTimeSettingsValues
    {
        public string TimeZone = "";
        public bool? EnableNtp;
        public bool? UseDhcpForNtp;
        public string NtpServer = "";
        public string Date = "";
        public string Time = "";

        public bool TimeZoneChanged;
        public bool EnableNtpChanged;
        public bool UseDhcpForNtpChanged;
        public bool NtpServerChanged;
        public bool DateChanged;
        public bool TimeChanged;

        public bool HaveChanged
        {
            get
            {
                return TimeZoneChanged || EnableNtpChanged || UseDhcpForNtpChanged || NtpServerChanged ||
                    DateChanged || TimeChanged;
            }
        }

        public void InitFromSettings(MaintenanceDateTimeSettings settings)
        {
            TimeZone = settings.TimeZone;
            EnableNtp = BasicNetworkSettingsValues.yesNo(settings.EnableNtp);
            UseDhcpForNtp = BasicNetworkSettingsValues.yesNo(settings.UseDhcpForNtp);
            NtpServer = settings.NtpServer;
            string time = settings.CameraTime;
            Date = Util.Rip(ref time, " ");
            Time = time;
        }

        /// <summary>
        /// Keeps only what this and other share.
        /// </summary>
        public void IntesectWith(DateTimeSettingsValues other)
        {
            if (EnableNtp != other.EnableNtp) EnableNtp = null;
            if (UseDhcpForNtp != other.UseDhcpForNtp) UseDhcpForNtp = null;
            TimeZone = BasicNetworkSettingsValues.common(TimeZone, other.TimeZone);
            NtpServer = BasicNetworkSettingsValues.common(NtpServer, other.NtpServer);
            Date = BasicNetworkSettingsValues.common(Date, other.Date);
            Time = BasicNetworkSettingsValues.common(Time, other.Time);
        }

        /// <summary>
        /// Marks each value of this (the edited one) that differs from original.
        /// </summary>
        public void CalculateChanges(DateTimeSettingsValues original)
        {
            if (original == null)
            {
                original = new DateTimeSettingsValues();
            }
            CheckTimeZoneChanged(original);
            EnableNtpChanged = EnableNtp != original.EnableNtp;
            UseDhcpForNtpChanged = UseDhcpForNtp != original.UseDhcpForNtp;
            NtpServerChanged = NtpServer != original.NtpServer;
            DateChanged = Date != original.Date;
            TimeChanged = Time != original.Time;
        }

        public void CheckTimeZoneChanged(DateTimeSettingsValues original)
        {
            TimeZoneChanged = TimeZone != original.TimeZone;
        }
    }
}
