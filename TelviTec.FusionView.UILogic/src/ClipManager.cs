/*
 * Downloads incident video clips from cameras over HTTP into a per-camera, date-nested folder
 * tree, using two background threads: one for clips a user demands and one for preloading
 * (archive) clips as incidents arrive. Demands enter through DemandClip and new incidents through
 * the incident-added handler; both reach processIncident and saveVideoClip, which build the URL
 * and file path, mark the path in _downloading and push an IncidentClipInfo through
 * endequeueClipInfo under lock(this). Each thread takes items from its own queue, waits until the
 * clip should exist on the camera, downloads it and calls downloadFileCompleted. That method moves
 * to the UI dispatcher, clears the in-progress mark, retries 404s on demanded clips and raises
 * EventClipSaved or EventClipDownloadFailed. The archive thread yields to demand traffic, and
 * saves periodically check disk space and may start clip aging; Initialize must run before
 * GetInstance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Singleton that owns both download queues, both worker threads and the disk-space and aging
    /// checks for the clip folder.
    /// </summary>
    public class ClipManager
    {
        /// <summary>
        /// Raised on the UI dispatcher thread when a download ends with an empty message, which
        /// also covers a demanded clip whose file already exists.
        /// </summary>
        public event GenericEventHandler<IncidentClipInfo> EventClipSaved;
        /// <summary>
        /// Raised on the UI dispatcher thread with the error text when a download fails and no 404
        /// retry is scheduled; a null message (skipped archive clip) raises neither event.
        /// </summary>
        public event GenericEventHandler<IncidentClipInfo, string> EventClipDownloadFailed;

        /// <summary>
        /// Holds information required to download and save a clip.
        /// </summary>
        public class IncidentClipInfo
        {
            /// <summary>
            /// Incident the clip belongs to; used again for the manufacturing wait and the camera
            /// check.
            /// </summary>
            public UIIncident Incident;
            public string ClipURL;
            public string ClipFullPath;
            /// <summary>
            /// True for user-demanded clips: selects the demand queue, the shorter manufacturing
            /// wait and 404 retries.
            /// </summary>
            public bool Expedite;
            public bool Ready;
            /// <summary>
            /// Count of 404 retries already scheduled; mayRetryDemandedClip stops at 3.
            /// </summary>
            public int Retrial;

            public IncidentClipInfo(UIIncident incident, string clipURL, string clipFullPath, bool expedite)
            {
                Incident = incident;
                ClipURL = clipURL;
                ClipFullPath = clipFullPath;
                Expedite = expedite;
                Ready = false;
                Retrial = 0;
            }
        }
        /// <summary>
        /// Used both to build and to parse clip names: 3 Jan 2013 19:55:11 gives "20130103-195511",
        /// 15 characters with the '-' at index 8 between day and hour.
        /// </summary>
        private const string FULL_DATE_FORMAT = "yyyyMMdd-HHmmss";
        private const int MEGABYTE = 1048576;
        private const int GIGABYTE = 1073741824;
        /// <summary>
        /// The L suffix makes the product a long; 20 * 1073741824 in int arithmetic would overflow.
        /// </summary>
        private const long DISK_SPACE_TOO_LOW = 20L*GIGABYTE;   // Cease saving clips if free space < 20GB
        /// <summary>
        /// Because the counter is tested before it is incremented, the very first save after
        /// start-up also runs the check.
        /// </summary>
        private const int CHECK_SPACE_ON_EACH_NTH_CLIP = 100;   // Trigger check free space on each 100 clips for both Aging Clips and Disk Space Alarm
        private const int AGE_CLIPS_ONLY_AFTER_SECONDS = 300;   // Maximum 100 clips per 5 minutes is Aged OR each time Disk Space is below Alarm level
        /// <summary>
        /// Longest time the demand thread blocks waiting for work before it rechecks its stop
        /// event.
        /// </summary>
        private const int DEMAND_DOWNLOADING_IDLE_WAIT = 500;
        private const int ARCHIVE_DOWNLOADING_IDLE_WAIT = 5000;
        /// <summary>
        /// Archive thread sleep unit: the idle pause, the wait for work, the pause step and the gap
        /// after each archive download.
        /// </summary>
        private const int PAUSE_ARCHIVER_WAIT = 5000;
        private const int EXPECTED_DOWNLOAD_MILLISECONDS = 7000;
        /// <summary>
        /// Serves two windows: how long after the last demand the archive queue stays idle, and how
        /// long a camera that answered 503 is left alone.
        /// </summary>
        private const int STAY_AWAY_N_SECONDS_FROM_DEMAND_QUEUE = 120;
        private const int ANNOYING_MINUTES = 10;
        /// <summary>
        /// Minimum minutes between two disk-almost-full message boxes.
        /// </summary>
        private const int ANNOYING_MINUTES_FOR_DISK_FULL = 2;
        /// <summary>
        /// When the archive queue holds more than this, the oldest half (50 items) is dropped
        /// before adding.
        /// </summary>
        private const int MAX_ARCHIVE_QUEUE_ELEMENTS = 100;
        /// <summary>
        /// When more than this many paths are marked in progress, the whole _downloading dictionary
        /// is cleared.
        /// </summary>
        private const int MAX_DOWNLOADING_URLS = 1000;
        /// <summary>
        /// Seconds after the clip time a demanded clip is assumed ready on the camera.
        /// </summary>
        private const int CLIP_MANUFACTURING_SECONDS = 9;
        /// <summary>
        /// Longer assumed readiness delay used for archive downloads.
        /// </summary>
        private const int CLIP_MANUFACTURING_SECONDS_CONSERVATIVE = 20;
        /// <summary>
        /// Number of recently demanded clips kept in the list handed to the aging thread.
        /// </summary>
        private const int MAX_UNTOUCHABLE_CLIPS = 100;
        /// <summary>
        /// Files of this many bytes or fewer are treated as not usable by IsClipFileGood.
        /// </summary>
        private const int MIN_CLIP_SIZE = 5000;
        /// <summary>
        /// Captured in the constructor and used to marshal download completions back to the thread
        /// that called Initialize.
        /// </summary>
        private static Dispatcher _uiThreadDispatcher;
        private static ClipManager _cm;
        private static Config _settings;
        private static SecurityManager _securityManager;
        private Logger _log;
        private DataManager _dm;
        private WebServiceWrapper _wsw;
        private IncidentManager _incidentManager;
        /// <summary>
        /// Keys are full clip paths with a download queued or running; the value is always 1 and
        /// only the key matters to IsClipFileReady.
        /// </summary>
        private Dictionary<string, int> _downloading = new Dictionary<string, int>();
        /// <summary>
        /// Path the archive thread is downloading right now, or empty; swapped with Interlocked so
        /// the demand thread can skip the same file.
        /// </summary>
        private string _nowArchivingFile = "";
        /// <summary>
        /// Insertion order of recently demanded clips, so the oldest can be trimmed; kept in step
        /// with the set below.
        /// </summary>
        private List<string> _listOfRecentlyDemandedClips = new List<string>();
        /// <summary>
        /// Guards against adding the same demanded path to the list twice.
        /// </summary>
        private HashSet<string> _setOfRecentlyDemandedClips = new HashSet<string>();
        private static Thread _downloadingArchivedThread;
        private List<IncidentClipInfo> _downloadingArchivedQueue = new List<IncidentClipInfo>();
        private AutoResetEvent _stopDownloadingArchivedThreadEvent = new AutoResetEvent(false);
        private AutoResetEvent _canDownloadArchivedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Archive queue count taken under the lock on every queue operation, used only for
        /// logging.
        /// </summary>
        private int _downloadingArchivedQueueSize;
        /// <summary>
        /// Camera IP address mapped to the time that camera last answered an archive download with
        /// 503.
        /// </summary>
        private Dictionary<string, DateTime> _archiverDontBother = new Dictionary<string, DateTime>();
        private static Thread _downloadingDemandedThread;
        private List<IncidentClipInfo> _downloadingDemandedQueue = new List<IncidentClipInfo>();
        private AutoResetEvent _stopDownloadingDemandedThreadEvent = new AutoResetEvent(false);
        private AutoResetEvent _canDownloadDemandedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Counts saves since the last periodic disk and aging check; reset to 0 when the check
        /// runs.
        /// </summary>
        private int _saveVideoFilesCounter;
        /// <summary>
        /// Once set, every later save rechecks disk space, so the flag clears as soon as space
        /// returns.
        /// </summary>
        private bool _diskIsFull;
        /// <summary>
        /// The currently shown disk-full message box, or null when none is open.
        /// </summary>
        private static System.Windows.Window _diskIsFullModelessBox;
        /// <summary>
        /// DebugIni can override this in checkDiskSpace, and the override then stays in the field.
        /// </summary>
        private long _diskSpaceTooLow = DISK_SPACE_TOO_LOW;     //	Number of bytes as an alarm level
        private bool _pauseArchiver;
        /// <summary>
        /// Start value MinValue lets the first low-space detection show a box at once.
        /// </summary>
        private DateTime _lastTimeWeSaidDiskFull = DateTime.MinValue;
        /// <summary>
        /// MinValue makes the first periodic check start aging regardless of disk state.
        /// </summary>
        private DateTime _lastTimeWeAgedClips = DateTime.MinValue;
        /// <summary>
        /// Set on each demand enqueue (retries included); the archive queue stays idle for 120
        /// seconds afterwards.
        /// </summary>
        private DateTime _lastDemandTime = DateTime.MinValue;

        // Indicates which folder structure we are using (shallow vs. deep)
        public static bool ClipFolderHasDeepStructure;       


        #region INITIALIZATION/SINGLETON

        /// <summary>
        /// Only the master process gets a working instance; elsewhere just the logger is set and
        /// the other fields stay null. The dispatcher captured here belongs to the calling thread,
        /// so completions and events land on the thread that called Initialize.
        /// </summary>
        private ClipManager()
        {
            _log = Logger.GetInstance();

            // Non-master processes stop here: no threads, no event subscriptions.
            if (!MiscUtils.IsMasterProcess)
            {
                //	Clip thread is only for Master process. 
                return;
            }
            _log.WriteVerbose("ClipManager Initialization Started");

            _settings = Config.GetInstance();
            _securityManager = SecurityManager.GetInstance();
            _dm = DataManager.GetInstance();
            _wsw = WebServiceWrapper.GetInstance();
            _incidentManager = IncidentManager.GetInstance();
            _uiThreadDispatcher = Dispatcher.CurrentDispatcher;

            // Both worker threads start before the incident subscription below, so the first
            // preloaded incident already has a consumer.
            startDemandDownloadingThread();
            startArchiveDownloadingThread();

            _incidentManager.EventIncidentAdded += on_incidentManager_EventIncidentAdded;
            // Closing the main window signals both threads to stop.
            MiscUtils.ApplicationWindow.Closing += new CancelEventHandler(on_MainWindow_Closing);

            _log.WriteVerbose("ClipManager Initialization Completed");

            // Assume we will always create a deep folder structure.
            ClipFolderHasDeepStructure = true;

            // Figure out where to look for clips
            ClipMigrator.Initialize();
        }

        /// <summary>
        /// Reports a failure through Logger.Fail when Initialize has not yet run, then returns the
        /// current instance.
        /// </summary>
        public static ClipManager GetInstance()
        {
            if (_cm == null)
            {
                Logger.Fail("ClipManager: GetInstance called before Initialize.");
            }
            return _cm;
        }

        /// <summary>
        /// Double-checked locking on the type object: the inner test keeps two concurrent first
        /// callers from building two instances.
        /// </summary>
        public static void Initialize()
        {
            if (_cm == null)
            {
                lock (typeof(ClipManager))
                {
                    if (_cm == null)
                    {
                        _cm = new ClipManager();
                    }
                }
            }
        }

        #endregion                     // INITIALIZATION/SINGLETON

        #region Public members
        /// <summary>
        /// Read from configuration on every access, so a changed setting applies to the next path
        /// built.
        /// </summary>
        public string ClipFolder
        {
            get
            {
                return _settings.GetClipFolder();
            }
        }

        /// <summary>
        /// Chooses the aging mode: true ages by days, false by total gigabytes; each setter
        /// persists the configuration at once.
        /// </summary>
        public bool ClipAgingDaysSelected
        {
            get { return _settings.ClipAgingDaysSelected; }
            set 
            { 
                _settings.ClipAgingDaysSelected = value;
                Config.Persist();
            }
        }

        public int ClipAgingDays
        {
            get { return _settings.ClipAgingDays; }
            set 
            { 
                _settings.ClipAgingDays = value;
                Config.Persist();
            }
        }

        public int ClipAgingGigabytes
        {
            get { return _settings.ClipAgingGigabytes; }
            set 
            { 
                _settings.ClipAgingGigabytes = value;
                Config.Persist();
            }
        }

        /// <summary>
        /// Read by the archive thread on every item; while true it holds the current item and waits
        /// in 5-second steps.
        /// </summary>
        public bool PauseArchiver
        {
            get { return _pauseArchiver;  }
            set
            {
                _pauseArchiver = value;
                _log.WriteInfo("ClipManager: PauseArchiver is set to {0}", _pauseArchiver.ToString());
            }
        }

        /// <summary>
        /// Accepts 1 to 730 days, stores them and switches aging to the days mode; returns an empty
        /// string on success or the formatted range error, e.g. 0 yields the message with bounds
        /// "1" and "730".
        /// </summary>
        public string StoreClipAgingDays(int clipAgingDays)
        {
            string msg = "";

            if (clipAgingDays >= 1 && clipAgingDays <= 730)
            {
                ClipAgingDays = clipAgingDays;
                ClipAgingDaysSelected = true;
            }
            else
            {
                msg = string.Format(UIText.Get("ErrValueOutOfRange"),
                                    UIText.Get("ClipAgingDays"), 
                                    "1", 
                                    "730");
            }
            return msg;
        }

        /// <summary>
        /// Accepts 1 to 1024 gigabytes and switches aging to the size mode; returns an empty string
        /// or the range error.
        /// </summary>
        public string StoreClipAgingSize(int clipAgingSize)
        {
            string msg = "";
            
            if (clipAgingSize >= 1 && clipAgingSize <= 1024)
            {
                ClipAgingGigabytes = clipAgingSize;
                ClipAgingDaysSelected = false;
            }
            else
            {
                msg = string.Format(UIText.Get("ErrValueOutOfRange"),
                                    UIText.Get("ClipAgingGigabytes"), 
                                    "1", 
                                    "1024");
            }
            return msg;
        }

        /// <summary>
        /// Returns the name of the autosaved clip video file for the specified incident.
        /// Note that the file may not actually exist.
        /// If the incident is not in the process of being downloaded, 
        /// the calling code can check whether the clip file exists and, if not, 
        /// call DemandClip to have it downloaded.
        /// </summary>
        /// <param name="incident"></param>
        /// <returns></returns>
        public string GetClipFileNameOnDisk(UIIncident incident)
        {
            // The path is computed from the clip time and camera ID only; no disk access happens
            // here.
            string clipFileName = makeClipFileName(incident);
            return clipFileName;
        }

        /// <summary>
        /// Provided that the clipFileName is returned from GetClipFileNameOnDisk, this method returns
        /// true when actually the file exists and is complete.
        /// </summary>
        /// <param name="clipFileName"></param>
        /// <returns></returns>
        public bool IsClipFileReady(string clipFileName)
        {
            // A non-empty file whose path is still marked in _downloading counts as not ready,
            // which keeps callers from opening a clip that is still being written.
            if (isClipFilePresent(clipFileName) && !_downloading.ContainsKey(clipFileName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Provided that IsClipFileReady returned true, this method returns
        /// true when the file is usable
        /// </summary>
        /// <param name="clipFileName"></param>
        /// <returns></returns>
        public bool IsClipFileGood(string clipFileName)
        {
            // Readiness comes first, then a size check: a 4000-byte file is ready but not good.
            if (!IsClipFileReady(clipFileName))
                return false;
            FileInfo fi = new FileInfo(clipFileName);
            if (fi != null && fi.Length > MIN_CLIP_SIZE)
                return true;
            return false;
        }

        /// <summary>
        /// If the clip of the incident has not been already downloaded, this method queues
        /// the clip to be downloaded expedited.
        /// Returns the name of the clip file on disk.
        /// </summary>
        /// <param name="incident"></param>
        public string DemandClip(UIIncident incident)
        {
            // Returns the expected path at once; the caller polls IsClipFileReady until the demand
            // thread has written it.
            string clipFileName = GetClipFileNameOnDisk(incident);
            if (!IsClipFileReady(clipFileName))
            {
                // Try find the cip in the old place
                if (!ClipFolderHasDeepStructure)
                {
                    // With the shallow layout the clip may sit directly in the camera folder; if
                    // found there, that path is returned and nothing is queued.
                    string oldFilename = tryToFindClipInOldFlatStructure(clipFileName);
                    if (oldFilename != "")
                    {
                        return oldFilename;		//	Found it
                    }
                }
                // Queues an expedited download; it may do nothing when no URL or file name can be
                // built.
                processIncident(incident, true);
            }
            return clipFileName;
        }
        
        /// <summary>
        /// Inverse of the naming in makeClipFileName: "20130103-195511.mp4" becomes 2013-01-03
        /// 19:55:11. Returns MinValue for null, empty, wrong length or out-of-range fields; a date
        /// such as Feb 30 passes the range test, throws in the DateTime constructor, is logged and
        /// also yields MinValue.
        /// </summary>
        public DateTime GetGMTTimeFromClipName(string clip)
        {
            DateTime converted = DateTime.MinValue;
            if (!string.IsNullOrEmpty(clip))
            {
                try
                {
                    clip = Path.GetFileNameWithoutExtension(clip);
                    if (clip.Length == FULL_DATE_FORMAT.Length)
                    {
                        string year = clip.Substring(0, 4);
                        string month = clip.Substring(4, 2);
                        string day = clip.Substring(6, 2);
                        // Index 9 skips the '-' at index 8.
                        string hour = clip.Substring(9, 2);
                        string minute = clip.Substring(11, 2);
                        string second = clip.Substring(13, 2);
                        int year_int, month_int, day_int, hour_int, minute_int, second_int;
                        if (int.TryParse(year, out year_int)
                            && int.TryParse(month, out month_int)
                            && int.TryParse(day, out day_int)
                            && int.TryParse(hour, out hour_int)
                            && int.TryParse(minute, out minute_int)
                            && int.TryParse(second, out second_int)
                            && 1 <= month_int && month_int <= 12
                            && 1 <= day_int && day_int <= 31
                            && 0 <= hour_int && hour_int <= 23
                            && 0 <= minute_int && minute_int <= 59
                            && 0 <= second_int && second_int <= 59
                            )
                        {
                            converted = new DateTime(year_int, month_int, day_int,
                                                        hour_int, minute_int, second_int);
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.WriteError("Exception in GetGMTTimeFromClipName ({0}): {1}", clip, e.Message);
                }
            }

            return converted;
        }

        /// <summary>
        /// Drops every pending preload under the same lock the queue operations use; demanded clips
        /// are not touched.
        /// </summary>
        public void WipePreloadinQueue()
        {
            lock (this)
            {
                _downloadingArchivedQueue.Clear();
            }
        }
        #endregion              // Public members

        #region Private methods


        /// <summary>
        /// Channel cameras use the incident's own ClipURL appended to the camera base URL; other
        /// cameras use the base URL plus "/video/clip/" and the clip time in ISO form. Returns an
        /// empty string when no URL can be built.
        /// </summary>
        private string getClipURLFromIncident(UIIncident incident)
        {
            if (incident != null && incident.ID != null)
            {
                UICamera camera = incident.GetCamera("");
                if (camera == null || string.IsNullOrEmpty(camera.IPAddress))
                {
                    _log.WriteError("ClipManager: Failed to getClipURLFromIncident for incident: " + incident.ID.ToString()
                                    + " Camera is null. ");
                    return string.Empty;
                }
                string url = UIHttp.GetCameraBaseURL(camera);
                string rlMiddle = "/video/clip/";
                if (camera.IsChannel)
                {
                    // A channel incident without its own clip URL gives an empty URL, which
                    // processIncident logs only for demanded clips.
                    if (string.IsNullOrEmpty(incident.ClipURL))
                    {
                        return "";
                    }
                    url += incident.ClipURL;
                }
                else
                {
                    DateTime incidentTime = getClipTimeFromIncident(incident);
                    url += rlMiddle + Util.DateTimeToISOString(incidentTime);
                }
                return url;
            }
            else
            {
                _log.WriteError("ClipManager: Failed to getClipURLFromIncident for incident.  INCIDENT OR INCIDENT ID WAS NULL.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds URL and path and hands them to saveVideoClip; failures are logged only for
        /// expedited requests, so preload failures stay silent.
        /// </summary>
        private void processIncident(UIIncident incident, bool expedite)
        {
            if (incident != null)
            {
                string clipFileName;
                string clipURL;

                clipURL = getClipURLFromIncident(incident);

                // Both a URL and the server start time and camera ID must be present before any
                // path is built.
                if (!string.IsNullOrEmpty(clipURL) &&
                    !(incident.ServerStartTime == null) &&
                    incident.CameraIdString != null)
                {
                    clipFileName = makeClipFileName(incident);

                    if (!(clipFileName == "" || clipURL == ""))
                    {
                        // The short primary camera ID names the camera subfolder, matching the one
                        // makeClipFileName used.
                        saveVideoClip(incident, clipURL, incident.PrimaryCameraIdStringShort, clipFileName, expedite);
                    }
                }
                else if (expedite)
                {
                    if (string.IsNullOrEmpty(clipURL))
                    {
                        _log.WriteError("Clip URL is empty for incident: {0}",  incident.ToString());
                    }
                    else if ((incident.ServerStartTime == null) ||
                        incident.CameraIdString == null)
                    {
                        _log.WriteError("incident.ServerStartTime or incident.CameraIdString is null: {0}", 
                            incident.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Example: clip folder C:\Clips, camera ID "AB:12/3", clip time 2013-01-03 19:55:11 gives
        /// C:\Clips\AB12-47-3\2013\01\03\19\20130103-195511.mp4. Returns an empty string for a null
        /// incident or an empty camera ID.
        /// </summary>
        private string makeClipFileName(UIIncident incident)
        {
            if (incident == null ||
                 incident.PrimaryCameraIdStringShort == "")
            {
                return "";
            }

            DateTime date = getClipTimeFromIncident(incident);
            string clipDate = date.ToString(FULL_DATE_FORMAT);

            // Make the directory structure (YYYY/MM/DD/HH) conforming to our age-deleter.
            string year = clipDate.Substring(0, 4);
            string month = clipDate.Substring(4, 2);
            string day = clipDate.Substring(6, 2);
            string hour = clipDate.Substring(9, 2);  // Skip the "-" between day and hour
            // Year, month, day and hour folders joined with Windows separators, the layout the
            // aging code expects.
            string dateSubdirectory = year + @"\" + month + @"\" + day + @"\" + hour;

            string clipName = clipDate + ".mp4";

            // Make path
            string camSubDirectory =
                 Path.Combine(_settings.GetClipFolder(),
                     makeNameForCameraSubdirectory(incident.PrimaryCameraIdStringShort));
            string clipSubDirectory = Path.Combine(camSubDirectory, dateSubdirectory);
            string fullName = Path.Combine(clipSubDirectory, clipName);

            return fullName;
        }

        /// <summary>
        /// Letters, digits and '-' are kept, ':' is dropped and any other character becomes
        /// "-code-" with its character code: "AB:12/3" gives "AB12-47-3". A result with no
        /// characters falls back to "CAMERA-WITH-NO-ID".
        /// </summary>
        private string makeNameForCameraSubdirectory(string cameraIdString)
        {
            string subDir = "";
            for (int i = 0; i < cameraIdString.Length; i++)
            {
                if (Char.IsLetterOrDigit(cameraIdString, i) || cameraIdString[i] == '-')
                {
                    subDir += cameraIdString[i];
                }
                else if (cameraIdString[i] != ':')
                {
                    int ascii = (int)cameraIdString[i];
                    string sep = "-" + ascii + "-";
                    subDir += sep;
                }
            }
            if (subDir == "")
            {
                subDir = "CAMERA-WITH-NO-ID";
            }
            return subDir;
        }

        /// <summary>
        /// Order matters: disk check, demand bookkeeping, periodic aging, folder creation, the
        /// in-progress mark, then the enqueue and wake-up of the matching thread.
        /// </summary>
        private void saveVideoClip(UIIncident incident, string clipURL, string cameraIdString,
                                   string clipFileName, bool expedite)
        {
            // While the disk is flagged full, every save rechecks, so the box closes and the flag
            // clears once space returns.
            if (_diskIsFull)
            {
                checkDiskSpace();
            }

            if (expedite)
            {
                // HashSet.Add returns false for a path already recorded, so the list gets no
                // duplicate.
                bool ok = _setOfRecentlyDemandedClips.Add(clipFileName);
                if (ok)
                {
                    _listOfRecentlyDemandedClips.Add(clipFileName);
                }
            }

            // Runs on every hundredth save, counting from the first.
            if (_saveVideoFilesCounter % CHECK_SPACE_ON_EACH_NTH_CLIP == 0)
            {
                _saveVideoFilesCounter = 0;

                // Keeps only the newest 100 demanded paths: with 130 entries, excess is 30 and the
                // first 30 leave both the set and the list.
                int excess = _listOfRecentlyDemandedClips.Count - MAX_UNTOUCHABLE_CLIPS;
                if (excess > 0)
                {
                    int i = 0;
                    foreach (string untouchable in _listOfRecentlyDemandedClips)
                    {
                        if (i < excess)
                        {
                            _setOfRecentlyDemandedClips.Remove(untouchable);
                        }
                        i++;
                    }
                    _listOfRecentlyDemandedClips.RemoveRange(0, excess);
                }

                // Aging runs when the disk is below the alarm level or more than 300 seconds have
                // passed since it last ran.
                bool thisFull = checkDiskSpace();
                if (thisFull || ((DateTime.Now - _lastTimeWeAgedClips).TotalSeconds) > AGE_CLIPS_ONLY_AFTER_SECONDS)
                {
                    _lastTimeWeAgedClips = DateTime.Now;
                    if (MiscUtils.IsMasterProcess)
                    {
                        //	Only Main thread instantiate Clip Manager, 
                        //	but remember that Clip Manager is singleton.
                        ClipAgingThread.StartAgingThread(ClipFolder, ClipAgingDaysSelected, ClipAgingDays, ClipAgingGigabytes, thisFull, _listOfRecentlyDemandedClips);
                    }
                }

                _log.WriteSystem("---------------------------- archive download queue size: {0}",  _downloadingArchivedQueueSize);
            }

            _saveVideoFilesCounter++;

            // If the root clip folder cannot be created, the user sees a message and this clip is
            // neither marked nor queued.
            if (!Directory.Exists(_settings.GetClipFolder()))
            {
                try
                {
                    Util.CreateDirectory(_settings.GetClipFolder());
                }
                catch (Exception dirEx)
                {
                    InfoMessageWindow.ShowMessage(string.Format(UIText.Get("ErrCreateClipFolder"), _settings.GetClipFolder(), dirEx.Message));
                    return;
                }
            }

	        // Only the camera folder is created here; the date folders are created just before
	        // download by ensuredFolderForNewFile.
	        string clipDirectory = Path.Combine(_settings.GetClipFolder(), makeNameForCameraSubdirectory(cameraIdString));
            if (!Directory.Exists(clipDirectory))
            {
                try
                {
                    Util.CreateDirectory(clipDirectory);
                }
                catch (Exception dirEx)
                {
                    // The error box appears only when the incident's camera is monitoring and
                    // logged in; otherwise the clip is dropped quietly.
                    if (isIncidentCameraGood(incident))
                    {
                        InfoMessageWindow.ShowMessage(string.Format(UIText.Get("ErrCreateClipFolder"),
                                                                    clipDirectory, dirEx.Message));

                    }

                    return;
                }
            }

	        var infoInFile = new IncidentClipInfo(incident,clipURL,clipFileName,expedite);

            // Past 1000 marks the dictionary is emptied, dropping the in-progress marks of every
            // pending clip.
            if (_downloading.Count > MAX_DOWNLOADING_URLS)
            {
                _downloading.Clear();
                _log.WriteVerbose("Cleared _downloading dictionary");
            }
            // Marked before queuing so IsClipFileReady answers false until downloadFileCompleted
            // removes the mark.
            _downloading[clipFileName] = 1;

            if (expedite)
            {
                _log.WriteInfo("STARTED DOWNLOADING: ID: {0} from {1} to {2}", 
                    infoInFile.Incident.ID.ToStringShort(),
                    clipURL, 
                    clipFileName);

                endequeueClipInfo(infoInFile, expedite);
                _canDownloadDemandedEvent.Set();
            }
            else
            {
                endequeueClipInfo(infoInFile, expedite);
                _canDownloadArchivedEvent.Set();
            }
        }

        /// <summary>
        /// The message carries the result: empty means saved, non-empty is the error text, and null
        /// means the archive thread skipped the clip, so only the mark is cleared. Worker-thread
        /// calls are re-posted with BeginInvoke, so the worker does not wait and events fire on the
        /// UI thread.
        /// </summary>
        private void downloadFileCompleted(IncidentClipInfo info, string message)
        {
            if (!_uiThreadDispatcher.CheckAccess())
            {
                _uiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new GenericEventHandler<IncidentClipInfo, string>(downloadFileCompleted),
                    info, message);
                return;
            }

            if (info == null)
            {
                _log.WriteError("ClipManager.downloadFileCompleted: DOWNLOAD FAILED BUT INFO IS NULL. Message: " + message);
                return;
            }

            // The mark is removed before any retry; mayRetryDemandedClip adds it again when the
            // retry is queued.
            if (_downloading.ContainsKey(info.ClipFullPath))
            {
                _downloading.Remove(info.ClipFullPath);
            }

            if (message != null)
            {
                if (message != "")
                {
                    if (!mayRetryDemandedClip(info, message))
                    {
                        string url = info.ClipURL;
                        // Only demanded clips with a usable camera are logged as errors; the
                        // failure event fires either way.
                        if (info.Expedite && isIncidentCameraGood(info.Incident))
                        {
                            _log.WriteError("Failed to download video clip {0} - {1}", url, message);
                        }
                        EventsHelper.Fire(EventClipDownloadFailed, info, message);
                    }
                }
                else
                {
                    EventsHelper.Fire(EventClipSaved, info);
                }
            }
        }
        /// <summary>
        /// Only expedited downloads whose message contains "(404)" are retried, at most three
        /// times, with delays 3, 6 and 9 seconds (Retrial 1, 2, 3 times 3000 ms); after the third
        /// retry fails, false lets the failure event fire.
        /// </summary>
        private bool mayRetryDemandedClip(IncidentClipInfo info, string message)
        {
            if (info != null && info.Expedite && message.Contains("(404)") && info.Retrial < 3)
            {
                info.Retrial++;
                int wait = info.Retrial * 3000;
                MiscUtils.DoAfterMilliseconds(wait,
                    () =>
                    {
                        // Re-marks the path so IsClipFileReady stays false during the retry.
                        _downloading[info.ClipFullPath] = 1;
                        _log.WriteInfo("RETRY DOWNLOADING: from {0} to {1}", info.ClipURL, info.ClipFullPath);
                        // Goes back onto the front of the demand queue like any new demand and
                        // refreshes the demand time.
                        endequeueClipInfo(info, true);
                        _canDownloadDemandedEvent.Set();
                    });
                return true;
            }
            return false;
        }


        /// <summary>
        /// Measures free space on the drive root of the clip folder against 20 GB or the DebugIni
        /// override. If the query fails, only an error is logged and the previous flag is returned
        /// unchanged.
        /// </summary>
        private bool checkDiskSpace()
        {
            long available = 0;
            string clipRoot = Path.GetPathRoot(_settings.GetClipFolder());
            if (Win32.GetDiskAvailableSpace(clipRoot, ref available))
            {
                if (!double.IsNaN(DebugIni.DiskSpaceTooLow))
                {
                    // The override is in gigabytes and cut to a whole number before scaling: 2.5
                    // gives 2 GB.
                    _diskSpaceTooLow = (long)DebugIni.DiskSpaceTooLow * GIGABYTE;
                }
                if (available < _diskSpaceTooLow)
                {
                    _diskIsFull = true;
                    // A box is opened only when none is showing and more than 2 minutes have
                    // passed since the last one; the status item is added on every low reading.
                    if (_diskIsFullModelessBox == null &&
                        (DateTime.Now - _lastTimeWeSaidDiskFull).TotalMinutes > ANNOYING_MINUTES_FOR_DISK_FULL)
                    {
                        _diskIsFullModelessBox = CyvitixMessageBox.ShowModelessText(UIText.Get("ErrDiskAlmostFull"));
                        _lastTimeWeSaidDiskFull = DateTime.Now;
                    }
                    CyvitixStatus.AddItem(CyvitixStatus.ItemType.DiskAlmostFull, "", "", "");
                }
                else
                {
                    // When space is sufficient again, the box is closed and the status item
                    // removed.
                    if (_diskIsFullModelessBox != null)
                    {
                        _diskIsFullModelessBox.Close();
                    }

                    _diskIsFullModelessBox = null;
                    _diskIsFull = false;
                    CyvitixStatus.RemoveItem(CyvitixStatus.ItemType.DiskAlmostFull, "");
                }
            }
            else
            {
                _log.WriteError("GetDiskAvailableSpace failed");
            }
            return _diskIsFull;
        }

        /// <summary>
        /// A zero-length file counts as absent, so an empty file left by a failed download can be
        /// fetched again.
        /// </summary>
        private bool isClipFilePresent(string clipFileName)
        {
            if (File.Exists(clipFileName))
            {
                var fileInfo = new FileInfo(clipFileName);
                if (fileInfo != null && fileInfo.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Judges by the first camera ID only. False when there are no IDs, when the camera is
        /// known but not monitoring alarms, or when it is not logged in; an unknown camera goes
        /// straight to the login check.
        /// </summary>
        private bool isIncidentCameraGood(UIIncident incident)
        {
            bool good = false;
            if (incident != null)
            {
                ServerViqID cameraId = null;
                UICamera camera = null;

                if (incident.CameraIDs == null || incident.CameraIDs.Length == 0)
                {
                    return false;        // bad
                }

                // Suffix for the log lines below, naming the incident time when there is one.
                string extraDescription = " - Incident at " + (incident.ServerStartTime != null ? incident.ServerStartTime.utcDate.ToString() : "")
                                          + " ignored.";

                cameraId = incident.CameraIDs[0];
                camera = _dm.FindCamera(cameraId);
                if (camera != null)
                {
                    if (!camera.IsMonitoringAlarms)
                    {
                        _log.WriteInfo("Camera {0} is not monitoring{1}", camera.Name, extraDescription);
                        return good;     // bad
                    }
                }

                good = _securityManager.IsCameraLoggedIn(cameraId);

                // Logged only when system logging is on.
                if (!good && Logger.DoLogSystem)
                {
                    if (incident.Camera != null)
                    {
                        _log.WriteInfo("Camera {0} was not logged in{1}", incident.Camera.Name, extraDescription);
                    }
                    else
                    {
                        _log.WriteInfo("Camera {0} was not logged in{1}", cameraId.ToStringShort(), extraDescription);
                    }
                }
            }
            else
            {
                _log.WriteError("isIncidentCameraGood was given a null incident");
            }
            return good;
        }

        /// <summary>
        /// Creates the full date folder chain for the file; on failure the exception text becomes
        /// the download's failure message.
        /// </summary>
        private ResultString ensuredFolderForNewFile(string fullFileName)
        {
            try
            {
                string incidentDirectory = Path.GetDirectoryName(fullFileName);
                Util.CreateDirectory(incidentDirectory);
            }
            catch (Exception e)
            {
                _log.WriteError("ClipManager: ensuredFolderForNewFile: Exception: {0}", e);
                return new ResultString(false, e.Message);
            }
            return new ResultString(true, "");
        }


        private string tryToFindClipInOldFlatStructure(string clip)
        {
            try
            {
                // Get file name ("20130103-195511.mp4")
                string fileName = Path.GetFileName(clip);

                // Go up the date subdirectories
                // We make lots of calls to GetDirectoryName because we are going up the chain to camera name
                string hr = Path.GetDirectoryName(clip);
                // Four more steps up from the hour folder reach the camera folder:
                // C:\Clips\CAM\2013\01\03\19\20130103-195511.mp4 is looked for as
                // C:\Clips\CAM\20130103-195511.mp4. An empty string means not found or an
                // exception.
                hr = Path.GetDirectoryName(hr);
                hr = Path.GetDirectoryName(hr);
                hr = Path.GetDirectoryName(hr);
                hr = Path.GetDirectoryName(hr);
                clip = Path.Combine(hr, fileName);

                if (File.Exists(clip))      // We found it!
                {
                    return clip;
                }
            }
            catch (Exception e)
            {
                _log.WriteError("ClipManager: tryToFindClipInOldPlace: Exception: {0}", e.Message);
            }

            return "";
        }

        /// <summary>
        /// Prefers the incident's ClipTime; when that is MinValue it falls back to the server start
        /// time in UTC, and MinValue comes back if neither is set.
        /// </summary>
        private DateTime getClipTimeFromIncident(UIIncident incident)
        {
            DateTime incidentTimeOut = incident.ClipTime;
            if (incidentTimeOut == DateTime.MinValue && incident.ServerStartTime != null)
            {
                if (incident.ServerStartTime.utcDate != null)
                {
                    incidentTimeOut = incident.ServerStartTime.utcDate.Value;
                }
            }

            return incidentTimeOut;
        }

        #region Demand Downloading thread

        /// <summary>
        /// Background thread so it cannot keep the process alive; BelowNormal priority ranks it
        /// above the archive thread, which runs at Lowest.
        /// </summary>
        private void startDemandDownloadingThread()
        {
            _log.WriteInfo("--> Starting Demand Clip downloading thread");
            try
            {
                _downloadingDemandedThread = new Thread(demandDownloadingingTask);
                _downloadingDemandedThread.IsBackground = true;
                _downloadingDemandedThread.Name = "ClipDemandDownloadingThread";
                _downloadingDemandedThread.Priority = ThreadPriority.BelowNormal;
                _downloadingDemandedThread.Start();
            }
            catch (Exception e)
            {
                _log.WriteError("FAILED TO START DEMAND CLIP DOWNLOADING THREAD.  EXCEPTION: {0}", e.Message);
            }
        }


        /// <summary>
        /// Wakes on its event or every 500 ms, drains the whole demand queue, and checks the stop
        /// event before each item.
        /// </summary>
        private void demandDownloadingingTask()
        {
            bool exitThread = false;
            while (!exitThread)
            {
                // Zero timeout: a non-blocking test of the stop signal.
                if (_stopDownloadingDemandedThreadEvent.WaitOne(0, false))
                {
                    // Quit the thread if we are exiting
                    return;
                }

                Thread.Sleep(1);

                // The AutoResetEvent wakes one pass; that pass takes items until the queue is
                // empty, so several Set calls made in between are absorbed by one drain.
                if (_canDownloadDemandedEvent.WaitOne(DEMAND_DOWNLOADING_IDLE_WAIT, false))
                {
                    IncidentClipInfo info = endequeueClipInfo(null, true);
                    while (info != null)
                    {
                        if (_stopDownloadingDemandedThreadEvent.WaitOne(0, false))
                        {
                            exitThread = true;
                            break;
                        }

                        Thread.Sleep(1);

                        // Sleeps until about 9 seconds after the clip time so the camera has
                        // finished producing the clip.
                        mayWaitWhileClipIsManufactured(info);

                        string message = "";
                        // Exchanging the field with its own value reads the path the archive
                        // thread is downloading right now.
                        string nowArchivingFile = Interlocked.Exchange(ref _nowArchivingFile, _nowArchivingFile);
                        // When the archive thread is writing this same file, the demand is dropped
                        // without a completion; the archive thread's completion clears the mark
                        // and raises the event.
                        if (info.ClipFullPath != nowArchivingFile)
                        {
                            _log.WriteVerbose("-------------------------------------------------------- demand --> {0}", info.ClipFullPath);
                            try
                            {
                                // An existing non-empty file leaves the message empty, so the
                                // caller still gets EventClipSaved.
                                if (isClipFilePresent(info.ClipFullPath))
                                {
                                    _log.WriteInfo("demanded URL {0} already has file saved {1}", info.ClipURL, info.ClipFullPath);
                                }
                                else
                                {
                                    ResultString result = ensuredFolderForNewFile(info.ClipFullPath);
                                    if (result.OK)
                                    {
                                        // downloadFileCompleted treats an empty returned string as
                                        // success and any other string as the error text.
                                        message = UIHttp.DownloadFile(info.ClipURL, info.ClipFullPath, Config.Me.ClipDownloadTimeout);
                                    }
                                    else
                                    {
                                        message = result.Message;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions become the failure message instead of ending the
                                // thread.
                                message = e.Message;
                            }
                            _log.WriteVerbose("-------------------------------------------------------- demand <-- {0}", info.ClipFullPath);
                            Thread.Sleep(1);
                            // Queues the completion on the UI thread and returns at once.
                            downloadFileCompleted(info, message);
                        }
                        info = endequeueClipInfo(null, true);

                        Thread.Sleep(1);
                    }
                }
            }
        }
        #endregion              // Demand Downloading thrteam

        #region Archive Downloading thread

        /// <summary>
        /// Lowest priority so archive downloads stay behind the demand thread and the UI.
        /// </summary>
        private void startArchiveDownloadingThread()
        {
            _log.WriteInfo("--> Starting Archive downloading thread");
            try
            {
                _downloadingArchivedThread = new Thread(archiveDownloadingingTask);
                _downloadingArchivedThread.IsBackground = true;
                _downloadingArchivedThread.Name = "ClipArchiveDownloadingThread";
                _downloadingArchivedThread.Priority = ThreadPriority.Lowest;
                _downloadingArchivedThread.Start();
            }
            catch (Exception e)
            {
                _log.WriteError("FAILED TO START ARCHIVE CLIP DOWNLOADING THREAD.  EXCEPTION: {0}", e.Message);
            }
        }

        /// <summary>
        /// Each pass sleeps 5 seconds, waits up to 5 more for work, then takes items one at a time
        /// with a 5-second gap after each real download.
        /// </summary>
        private void archiveDownloadingingTask()
        {
            bool exitThread = false;
            while (!exitThread)
            {
                if (_stopDownloadingArchivedThreadEvent.WaitOne(0, false))
                {
                    // Quit the thread if we are exiting
                    return;
                }

                Thread.Sleep(PAUSE_ARCHIVER_WAIT);      // Pause 5 seconds

                if (_canDownloadArchivedEvent.WaitOne(PAUSE_ARCHIVER_WAIT, false))
                {
                    // Returns null while demanded clips are queued or for 120 seconds after the
                    // last demand, so the pass ends and the archive queue waits for a later
                    // wake-up.
                    IncidentClipInfo info = endequeueClipInfo(null, false);
                    while (info != null)
                    {
                        // While paused, the stop-event test doubles as a 5-second wait.
                        int wait = _pauseArchiver ? PAUSE_ARCHIVER_WAIT : 0;
                        if (_stopDownloadingArchivedThreadEvent.WaitOne(wait, false))
                        {
                            exitThread = true;
                            break;
                        }
                        // continue skips the dequeue at the bottom, so the same item is tried
                        // again once the pause lifts.
                        if (_pauseArchiver || DebugIni.NoArchiveClipDownload)
                        {
                            Thread.Sleep(PAUSE_ARCHIVER_WAIT);
                            continue;
                        }
                        string message = "";
                        // Files already on disk or clips of unusable cameras are not downloaded;
                        // they are completed with null, which only clears the mark.
                        if (!isClipFilePresent(info.ClipFullPath) && isIncidentCameraGood(info.Incident))
                        {
                            //	Not every time a video clip file is ready (i.e. JpgOnly events)
                            //	Files should be saved one at a time.
                            mayWaitWhileClipIsManufactured(info);

                            // Published before the download so a demand for the same file is
                            // skipped rather than written twice.
                            Interlocked.Exchange(ref _nowArchivingFile, info.ClipFullPath);
                            try
                            {
                                // A camera that answered 503 within the last 120 seconds is
                                // skipped; null clears the mark without an event.
                                if (isArchiverDontBother(info.ClipURL))
                                {
                                    message = null;
                                }
                                else
                                {
                                    ResultString result = ensuredFolderForNewFile(info.ClipFullPath);
                                    if (result.OK)
                                    {
                                        // Archive downloads get twice the configured timeout.
                                        message = UIHttp.DownloadFile(info.ClipURL, info.ClipFullPath, 2 * Config.Me.ClipDownloadTimeout);
                                        // A 503 is not reported as a failure; the camera is put on
                                        // the 120-second back-off and the clip is not retried.
                                        if (message.Contains("(503)"))
                                        {
                                            message = null;
                                            archiverDontBother(info.ClipURL);
                                        }
                                    }
                                    else
                                    {
                                        message = result.Message;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                message = e.Message;
                            }
                            // Cleared after success and after an exception, since the catch only
                            // sets the message.
                            Interlocked.Exchange(ref _nowArchivingFile, "");

                            // Notify interested parties that a file was downloaded
                            downloadFileCompleted(info, message);
                            // Spaces archive downloads 5 seconds apart.
                            Thread.Sleep(PAUSE_ARCHIVER_WAIT);
                        }
                        else
                        {
                            downloadFileCompleted(info, null);
                        }
                        // Takes the next item, or null when demand traffic has priority or the
                        // queue is empty.
                        info = endequeueClipInfo(null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by the IP address taken from the URL, so all clips from that camera are skipped; a
        /// repeated 503 restarts the window.
        /// </summary>
        private void archiverDontBother(string url)
        {
            string ip = UIHttp.GetIpAddress(url);
            _archiverDontBother[ip] = DateTime.Now;
            _log.WriteSystem("Archive thread shall not bother camera at {0} for two minutes", ip);
        }

        /// <summary>
        /// True while the last 503 from that IP is at most 120 seconds old; older entries remain in
        /// the dictionary but no longer match.
        /// </summary>
        private bool isArchiverDontBother(string url)
        {
            string ip = UIHttp.GetIpAddress(url);
            if (_archiverDontBother.ContainsKey(ip))
            {
                DateTime when = _archiverDontBother[ip];
                if ((DateTime.Now - when).TotalSeconds <= STAY_AWAY_N_SECONDS_FROM_DEMAND_QUEUE)
                {
                    _log.WriteSystem("Archive thread shall not bother camera at {0} and will not download {1}", ip, url);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: clip time 3 seconds ago gives a 6-second wait for a demand and 17 seconds for
        /// an archive item. A clip time in the future counts as 0 elapsed (full wait), and a
        /// MinValue clip time means no wait.
        /// </summary>
        private void mayWaitWhileClipIsManufactured(IncidentClipInfo info)
        {
            DateTime now = DateTime.UtcNow;                 // current GMT
            DateTime clipTime = getClipTimeFromIncident(info.Incident);
            double elapsedSeconds = (now - clipTime).TotalSeconds;
            int manufacturingSeconds = CLIP_MANUFACTURING_SECONDS;     // Time takes to clip to be ready in seconds
            if (!info.Expedite)
            {
                manufacturingSeconds = CLIP_MANUFACTURING_SECONDS_CONSERVATIVE;     // Wait more if not expedited
            }

            if (elapsedSeconds < 0)
            {
                elapsedSeconds = 0;
            }

            if (elapsedSeconds < manufacturingSeconds)
            {
                double waitSeconds = manufacturingSeconds - elapsedSeconds;
                _log.WriteSystem("Will sleep {0} seconds while clip is being manufactured", waitSeconds);
                // The cast applies before the multiply, so a 6.4-second wait sleeps 6000 ms.
                Thread.Sleep((int)waitSeconds * 1000);
            }
        }

        /// <summary>
        /// One method for both queues under lock(this): a null info dequeues from the queue chosen
        /// by expedite, a non-null info enqueues and signals that queue's thread. Demands go to the
        /// front, so the newest demand is served first; archive items are added at the back and
        /// taken from the front.
        /// </summary>
        private IncidentClipInfo endequeueClipInfo(IncidentClipInfo info, bool expedite)
        {
            IncidentClipInfo ret = null;
            lock (this)
            {
                if (info == null)
                {
                    if (expedite)
                    {
                        if (_downloadingDemandedQueue.Count > 0)
                        {
                            ret = _downloadingDemandedQueue[0];
                            _downloadingDemandedQueue.RemoveAt(0);
                        }
                    }
                    else
                    {
                        // Archive items are handed out only when no demand is waiting and more
                        // than 120 seconds have passed since the last demand enqueue.
                        if (_downloadingDemandedQueue.Count <= 0 &&
                            (DateTime.Now - _lastDemandTime).TotalSeconds > STAY_AWAY_N_SECONDS_FROM_DEMAND_QUEUE)
                        {
                            if (_downloadingArchivedQueue.Count > 0)
                            {
                                ret = _downloadingArchivedQueue[0];
                                _downloadingArchivedQueue.RemoveAt(0);
                            }
                        }
                    }
                }
                else
                {
                    if (expedite)
                    {
                        _lastDemandTime = DateTime.Now;
                        // Front insertion makes the most recent user request the next one
                        // downloaded.
                        _downloadingDemandedQueue.Insert(0, info);
                        _canDownloadDemandedEvent.Set();
                    }
                    else
                    {
                        // With 101 queued items, the oldest 50 are removed and the new one
                        // appended, leaving 52.
                        if (_downloadingArchivedQueue.Count > MAX_ARCHIVE_QUEUE_ELEMENTS)
                        {
                            _downloadingArchivedQueue.RemoveRange(0, MAX_ARCHIVE_QUEUE_ELEMENTS / 2);        // Clean half
                            _log.WriteSystem("Cleaned half of archive download queue");
                        }
                        _downloadingArchivedQueue.Add(info);
                        _canDownloadArchivedEvent.Set();
                    }
                }
                // Refreshed after every enqueue and dequeue for the periodic log line.
                _downloadingArchivedQueueSize = _downloadingArchivedQueue.Count;
            }
            return ret;
        }
        #endregion              // Archive Downloading thread

        #region Event handlers

        /// <summary>
        /// Preloads only when PreloadClips is on and the incident is new (not restored), reviewable
        /// and from a usable camera; the DebugIni switch turns preloading off entirely.
        /// </summary>
        private void on_incidentManager_EventIncidentAdded(UIIncident incident)
        {
            if (DebugIni.NoArchiveClipDownload)
            {
                return;
            }

            if (Config.GetInstance().PreloadClips &&
                incident != null &&
                !incident.Restored &&
                incident.IsReviewable &&
                isIncidentCameraGood(incident))
            {
                processIncident(incident, false);
            }
        }
        /// <summary>
        /// Skips everything if another handler already cancelled the close. Otherwise it only
        /// signals the threads, which exit at their next stop check; being background threads, they
        /// do not delay process exit.
        /// </summary>
        private void on_MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }
            _log.WriteInfo("MAIN WINDOW CLOSING - ClipManager");
            _incidentManager.EventIncidentAdded -= on_incidentManager_EventIncidentAdded;
            _stopDownloadingDemandedThreadEvent.Set();
            _stopDownloadingArchivedThreadEvent.Set();
            _log.WriteInfo("MAIN WINDOW CLOSING - ClipManager - done");
        }

        #endregion              // Event handlers

        #endregion              // Private methods
    }
}
