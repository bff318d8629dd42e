using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// The program's settings. Static members are the process-wide state that the program sets at
    /// start and shutdown; the one instance (GetInstance, Me) holds the user's preferences, which
    /// Initialize and Refresh read from Preferences.xml in the config folder and Persist writes
    /// back there, so that every view process of the same user shares them.
    /// </summary>
    public class Config
    {
        public const string PREFERENCES_FILE = "Preferences.xml";
        private const string CREDENTIALS_FILE = "Credentials.dat";
        private const int MAX_RECENT_EXPORT_FOLDERS = 10;

        private static Config _instance;
        private static readonly object _lock = new object();

        #region Process state

        /// <summary>
        /// True while the program runs; shutdown sets it false so that threads and late event
        /// handlers stop.
        /// </summary>
        public static bool Alive = true;
        public static bool ForcingShutdown;
        public static bool ThisViewWasForcefullyRestarted;
        public static bool AlreadyLoggedInOnce;
        public static bool IsShowExtendedVideo;
        public static bool ForcedExtendedLiveViewDown;
        public static int PollingPeriodSecs = 5;

        /// <summary>
        /// Root of the folders below; the program sets it from its settings. Empty means the
        /// common application data folder.
        /// </summary>
        public static string AppStorageRootFolder = "";

        // Features that this client build doesn't offer; DebugIni can switch them on.
        public static bool SupportUsingAlarmOutputForHealthMonitoring;
        public static bool SupportExtraBitratesForHd;

        #endregion

        #region User preferences (serialized)

        public bool AutoAckAlarms { get; set; }
        public bool PreloadClips { get; set; } = true;
        public int ClipDownloadTimeout { get; set; } = 60;
        public bool LivePopup { get; set; }
        public bool HighQualityLivePopup { get; set; }
        public bool LivePopupUnlessInRow { get; set; }
        public int LivePopupMinimumTime { get; set; } = 10;
        public List<AlarmSoundPreference> AlarmSoundPreferences { get; set; }
        public int MaxAlarmsListLength { get; set; } = 1000;
        public bool DeleteOldAlarmsImmediately { get; set; }

        public bool ClipAgingDaysSelected { get; set; } = true;
        public int ClipAgingDays { get; set; } = 30;
        public int ClipAgingGigabytes { get; set; } = 10;

        public bool HidePersonBBoxes { get; set; }
        public bool HideVehicleBBoxes { get; set; }
        public bool HideSuspiciousBBoxes { get; set; }
        public bool HideOccludedBBoxes { get; set; }
        public bool HideMissingBBoxes { get; set; }
        public bool ShowThickBoxOnCulprit { get; set; }
        public bool ShowRODsInThumbnails { get; set; }
        public bool ShowCalibrationStatus { get; set; }
        public bool ShowObjectLabels { get; set; }
        public bool EnableExtendedLiveVideo { get; set; }
        public bool IFrameSmallSizeLiveCameras { get; set; }
        public bool HighQualityMidsizeLiveCameras { get; set; }
        public bool HighQualityLargeLiveCameras { get; set; }
        public bool HighQualityMidsizeLiveCamerasHD { get; set; }
        public bool HighQualityLargeLiveCamerasHD { get; set; }
        public bool SoftZoomContextEnabled { get; set; }

        public bool ConnectOnDemand { get; set; }
        public bool IfNoCamerasSearchOnAllInArchive { get; set; }
        public List<string> RecentExportFolders { get; set; } = new List<string>();

        #endregion

        #region Instance

        public static Config GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                    _instance = new Config();
                return _instance;
            }
        }

        public static Config Me
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// Reads the saved preferences; called once at start, after the log is set up.
        /// </summary>
        public void Initialize()
        {
            Refresh();
        }

        /// <summary>
        /// Reads the saved preferences again, for example after another view process saved them.
        /// A missing or unreadable file leaves the current values.
        /// </summary>
        public void Refresh()
        {
            string file = Path.Combine(GetConfigFolder(), PREFERENCES_FILE);
            if (!File.Exists(file))
                return;
            Config saved = Util.DeserializeObjectFromXmlString(Util.LoadTextFile(file), typeof(Config)) as Config;
            if (saved == null)
                return;
            lock (_lock)
            {
                foreach (PropertyInfo property in typeof(Config).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (property.CanRead && property.CanWrite)
                        property.SetValue(this, property.GetValue(saved, null), null);
            }
        }

        /// <summary>
        /// Writes the preferences to the config folder.
        /// </summary>
        public static void Persist()
        {
            Config config = GetInstance();
            try
            {
                string folder = config.GetConfigFolder();
                Util.CreateDirectory(folder);
                string text;
                lock (_lock)
                    text = Util.SerializeObjectToXmlString(config);
                Util.StoreTextFile(Path.Combine(folder, PREFERENCES_FILE), text);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().WriteError("Config.Persist failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Called when the main window closes: saves the preferences.
        /// </summary>
        public static void Finish()
        {
            Persist();
        }

        /// <summary>
        /// Puts folder first in RecentExportFolders (at most ten, no repeats) and saves.
        /// </summary>
        public void SetMostRecentExportFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;
            lock (_lock)
            {
                RecentExportFolders.RemoveAll(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase));
                RecentExportFolders.Insert(0, folder);
                if (RecentExportFolders.Count > MAX_RECENT_EXPORT_FOLDERS)
                    RecentExportFolders.RemoveRange(MAX_RECENT_EXPORT_FOLDERS, RecentExportFolders.Count - MAX_RECENT_EXPORT_FOLDERS);
            }
            Persist();
        }

        #endregion

        #region Folders

        public static string GetExecutableDirectory()
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? typeof(Config).Assembly;
            return Path.GetDirectoryName(entry.Location);
        }

        public string GetAppStorageRootFolder()
        {
            if (!string.IsNullOrEmpty(AppStorageRootFolder))
                return AppStorageRootFolder;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelviTec", "FusionView");
        }

        public string GetConfigFolder() { return Path.Combine(GetAppStorageRootFolder(), "Config"); }

        public string GetDataFolder() { return Path.Combine(GetAppStorageRootFolder(), "Data"); }

        public string GetClipFolder() { return Path.Combine(GetAppStorageRootFolder(), "Clips"); }

        public string GetTeachFolder() { return Path.Combine(GetAppStorageRootFolder(), "Teach"); }

        /// <summary>
        /// The sound files ship beside the executable, in Sounds.
        /// </summary>
        public string GetSoundsDirectory() { return Path.Combine(GetExecutableDirectory(), "Sounds"); }

        public string GetConfigureAutoZoomFile() { return Path.Combine(GetConfigFolder(), "ConfigureAutoZoom.xml"); }

        public string GetExtendedLiveViewPositionFile() { return Path.Combine(GetConfigFolder(), "ExtendedLiveViewPosition.xml"); }

        /// <summary>
        /// Each view process keeps its own wall: an extension's file is named as its log is
        /// ("Ext1-LiveVideoLayout.xml"), the master's stays LiveVideoLayout.xml.
        /// </summary>
        public string GetLiveVideoLayoutFile()
        {
            string name = "LiveVideoLayout.xml";
            if (!MiscUtils.IsMasterProcess)
                name = string.Format("Ext{0}-{1}", MiscUtils.InstanceID, name);
            return Path.Combine(GetConfigFolder(), name);
        }

        #endregion

        #region Remembered credentials

        // Kept per Windows user, encrypted for that user only.
        private static string credentialsFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelviTec", "FusionView", CREDENTIALS_FILE);
            }
        }

        public static bool IsCurrentWindowsUserRemembered
        {
            get { return File.Exists(credentialsFile); }
        }

        /// <summary>
        /// Saves the user name and password for the current Windows user, encrypted for that user.
        /// </summary>
        public static void RememberTelviTecCredentialsOfCurrentWindowsUser(string logonName, string password)
        {
            try
            {
                byte[] plain = Encoding.UTF8.GetBytes(logonName + "\n" + password);
                Util.CreateDirectory(Path.GetDirectoryName(credentialsFile));
                File.WriteAllBytes(credentialsFile, ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                Logger.GetInstance().WriteError("Failed to remember credentials: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Reads back what RememberTelviTecCredentialsOfCurrentWindowsUser saved; false when
        /// nothing readable is saved.
        /// </summary>
        public static bool GetTelviTecCredentialsOfCurrentWindowsUser(ref string logonName, ref string password)
        {
            try
            {
                if (!IsCurrentWindowsUserRemembered)
                    return false;
                byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(credentialsFile), null, DataProtectionScope.CurrentUser);
                string text = Encoding.UTF8.GetString(plain);
                int newLine = text.IndexOf('\n');
                if (newLine < 0)
                    return false;
                logonName = text.Substring(0, newLine);
                password = text.Substring(newLine + 1);
                return true;
            }
            catch (Exception ex)
            {
                Logger.GetInstance().WriteError("Failed to read remembered credentials: {0}", ex.Message);
                return false;
            }
        }

        public static void ForgetTelviTecCredentialsOfCurrentWindowsUser()
        {
            try
            {
                if (File.Exists(credentialsFile))
                    File.Delete(credentialsFile);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().WriteError("Failed to forget credentials: {0}", ex.Message);
            }
        }

        #endregion
    }
}
