using System;
using System.Collections.Generic;
using System.IO;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class VideoArchiveManager
    {
        /// <summary>
        /// This folder is in the app data root folder.
        /// It is used if the Archiver is not running or 
        /// its config file does not define the store folder.
        /// </summary>
        private const string DEFAULT_VIDEO_ARCHIVE_NAME = "VideoArchive";
        private const string CLIP_FILE_WILDCARD = "*.mp4";
        private const int MIN_MILLISECONDS_BETWEEN_ALARM_EVENTS = 1000;
        private const int IDEAL_RESULT_BATCH_SIZE = 100;
        private const int IDEAL_PERCENT_TO_REPORT = 10;

        /// <summary>
        /// One and only one instance of this class.
        /// </summary>
        private static VideoArchiveManager _videoArchiveManager;

        /// <summary>
        /// Singleton helper classes.
        /// </summary>
        private Logger _log = Logger.GetInstance();
        private Config _config = Config.GetInstance();
        private DataManager _dm = DataManager.GetInstance();

        private ArchiverConfiguration _archiverConfiguration = null;
        private string _archiveStorePath = "";

        /// <summary>
        /// Search in progress data members. UI uses them.
        /// </summary>
        ServerCameraSearchStatus[] _progressArray = null;
        private Dictionary<string, DateTime> _cameraToStartTime = new Dictionary<string, DateTime>();
        private Dictionary<string, DateTime> _cameraToLastReportedTime = new Dictionary<string, DateTime>();
        private Dictionary<string, ServerCameraSearchStatus> _cameraToStatus = new Dictionary<string, ServerCameraSearchStatus>();

        /// <summary>
        /// Search in progress accumulator.
        /// </summary>
        private List<ServerVideoSearchResult> _accumulatedResults;

        /// <summary>
        /// Search in progress count.
        /// Cumulated across all cameras
        /// </summary>
        private int _totalResults;

        /// <summary>
        /// EventArchiveSearchResults.
        /// SearchResults, Errors, Progress, TotalResults, SubsequentSearchCommand
        /// SearchViewModel listens to this when results arrive.
        /// </summary>
        public event GenericEventHandler<
                            List<ServerVideoSearchResult>,
                            List<CyvitixError>,
                            ServerCameraSearchStatus[],
                            int,
                            CyvitixError
                        > EventArchiveSearchResults;

        /// <summary>
        /// EventForce100Percent.
        /// We only fire just before the final report to the UI, if it has not been 100% all along.
        /// </summary>
        public event GenericEventHandler EventForce100Percent;

        /// <summary>
        /// Singleton holder.
        /// Making the constructor private and returning this instance to the reader
        /// guarantees that one and only one instance will exist per application instance.
        /// </summary>
        /// <returns>The reference to the single instance</returns>
        private VideoArchiveManager()
        {
            _log = Logger.GetInstance();
        }

        public static VideoArchiveManager GetInstance()
        {
            // First check with no lock for better performance.
            // This check is done to make sure the lock below is obtained only once.
            if (_videoArchiveManager == null)
                // Now protect against race conditions, by locking on a synchronization object.
                lock (typeof(StreamManager))
                    // Check again once we have the lock, to guarantee thread safety.
                    if (_videoArchiveManager == null)
                    {
                        _videoArchiveManager = new VideoArchiveManager();
                    }

            return _videoArchiveManager;
        }

        /// <summary>
        /// GetReelsForTimeInterval() for EventPlaybackViewModel to play from the archive.
        /// 
        /// If any problem occurs (such as inability to access the archive) we return null.
        /// It also stays null if we don't find anything within the interval.
        /// </summary>
        /// <param name="sCameraId"></param>
        /// <param name="events"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public Reel[] GetReelsForTimeInterval(string sCameraId, bool events, DateTime startTime, DateTime endTime)
        {
            if (!quietlyCheckArchiveConfiguration())
            {
                return null;
            }
            Reel[] reelsArray = null;
            // Pulling the end back one second keeps a clip that starts exactly at endTime out of
            // the range.
            endTime = endTime.AddSeconds(-1);

            string startLocation = timeToFullFileNamePrefix(sCameraId, events, startTime);
            string endLocation = timeToFullFileNamePrefix(sCameraId, events, endTime);
            string root = timelessFolder(sCameraId, events);

            List<string> between = getFullFileNamesBetween(root, startLocation, endLocation);
            if (between != null && between.Count > 0)
            {
                List<Reel> reelsList = new List<Reel>();
                foreach (string fileName in between)
                {
                    Reel reel = fileNameToReel(fileName);
                    if (reel == null)
                    {
                        _log.WriteError("GetReelsForTimeInterval: failed to get reels for: sCameraId: {0} events: {1}  Time: {2} - {3}", sCameraId, events, startTime, endTime);
                        // Stops at the first file that cannot be parsed, so only the reels before
                        // it are returned.
                        break;
                    }
                    reelsList.Add(reel);
                }
                if (reelsList.Count > 0)
                {
                    reelsArray = reelsList.ToArray();
                }
            }
            return reelsArray;
        }

        public List<string> GetVideoFiles(string cameraId, DateTime startTime, DateTime endTime, bool events)
        {
            List<string> fileNames = new List<string>();
            if (archiverConfiguration != null && !string.IsNullOrEmpty(archiverConfiguration.storePath))
            {
                string root = timelessFolder(cameraId, events);
                // Goes back 30 seconds so a clip that started in the previous hour folder and
                // overlaps startTime is still found.
                string currentFolder = getFolderFromTime(cameraId, events, startTime.AddSeconds(-30));
                if (!Directory.Exists(currentFolder))
                {
                    currentFolder = nextFolder(root, currentFolder);
                }
                string lastFolder = getFolderFromTime(cameraId, events, endTime);
                // Stops after the last hour folder, or when no later existing folder is found.
                while (String.Compare(currentFolder, lastFolder) <= 0 && Directory.Exists(currentFolder))
                {
                    List<string> tempFileNames = getFullFileNamesInFolder(currentFolder);

                    foreach (string file in tempFileNames)
                    {
                        DateTime fileBeginTime, fileEndTime;
                        getFileStartEndTimes(file, out fileBeginTime, out fileEndTime);

                        // Keeps clips inside the range or overlapping either end.
                        if ((fileBeginTime >= startTime && fileEndTime <= endTime) ||
                            (fileBeginTime <= startTime && startTime <= fileEndTime) ||
                            (fileBeginTime <= endTime && endTime <= fileEndTime))
                        {
                            fileNames.Add(file);
                        }
                    }

                    currentFolder = nextFolder(root, currentFolder);
                }
            }

            return fileNames;
        }

        // finder

        public void FindResultsForCameras(List<ServerViqID> cameraIds, bool events, DateTime cameraStart, DateTime cameraEnd)
        {
            if (!checkArchiveConfiguration())
            {
                // Force 100% in the UI
                EventsHelper.Fire(EventForce100Percent);
                return;
            }

            if (cameraIds == null)
                cameraIds = getAllCameraIdsInVideoArchive();
            // Progress units must be set before any camera is searched, because
            // accumulateArchiveSearchResults divides by totalFiles.
            initProgress(cameraIds, (cameraEnd - cameraStart).TotalSeconds);

            foreach (ServerViqID serverViqID in cameraIds)
            {
                initCameraProgress(serverViqID.ToStringShort(), events, cameraStart);
                if (events)
                {
                    generateArchivedAlarmResultsForCameraTime(serverViqID, guessCameraName(serverViqID), cameraStart, cameraEnd);
                }
                else
                {
                    ServerVideoSearchResult result = makeOneResultForCameraTime(serverViqID, guessCameraName(serverViqID), cameraStart, cameraEnd);
                    if (result != null)
                    {
                        // A new list is created for each camera, and it is cleared after firing.
                        _accumulatedResults = new List<ServerVideoSearchResult>();
                        _accumulatedResults.Add(result);
                    }
                }
                // Force 100% in the UI (if this is the last camera)
                completeCameraProgress(serverViqID.ToStringShort());
                // Fired for every camera, even with a null list, so that its progress reaches
                // 100%.
                fireEventArchiveSearchResults(_accumulatedResults);
                _accumulatedResults = null;
            }
            // With no results, a final null batch is sent to the UI instead of the force-100%
            // event.
            if (_totalResults <= 0)
            {
                fireEventArchiveSearchResults(null);
                return;
            }
            // Force 100% in the UI
            EventsHelper.Fire(EventForce100Percent);
        }

        /// <summary>
        /// UI code uses this.
        /// </summary>
        /// <param name="sCameraId"></param>
        /// <param name="events"></param>
        /// <param name="cameraTime"></param>
        /// <param name="offsetInMinutes"></param>
        /// <returns></returns>
        public DateTime UtcForCameraTime(string sCameraId, bool events, DateTime cameraTime, out int offsetInMinutes)
        {
            return getUtcForCameraTime(sCameraId, events, cameraTime, out offsetInMinutes);
        }

        /// <summary>
        /// Calls innerParseFileName() which makes a number of system calls.
        /// Used by VideoArchiveMaid.
        /// So the defensiveness goes here.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="time"></param>
        /// <param name="durationInMilliseconds"></param>
        /// <param name="offsetInMinutes"></param>
        /// <returns></returns>
        public static bool TryParseArchiveFileName(string fileName, out DateTime time, out int durationInMilliseconds, out int offsetInMinutes)
        {
            bool ret = false;
            time = DateTime.MinValue;
            // Outputs are set before the call so that failure leaves MinValue and zeros.
            durationInMilliseconds = offsetInMinutes = 0;
            try
            {
                ret = innerParseFileName(fileName, out time, out durationInMilliseconds, out offsetInMinutes);
            }
            catch (System.Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Returns DateTime.MinValue if fails to parse
        /// Used by ClipManager
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DateTime TryParseExportFileName(string fileName)
        {
            DateTime datetime = DateTime.MinValue;
            try
            {
                string extension = Path.GetExtension(fileName);
                // Case-insensitive check against ".mp4" built from CLIP_FILE_WILDCARD.
                if ("*" + extension.ToLower() == CLIP_FILE_WILDCARD)
                {
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                    fileName = fileName.Replace("-", "_");
                    string[] parts = fileName.Split('_');
                    // Hyphens and underscores are both separators; exactly ten parts are required,
                    // and parts 1 to 6 give local date and time.
                    if (parts.Length == 10)
                    {
                        if (parts[0].ToUpper().StartsWith("001F92"))
                        {
                            int year = int.Parse(parts[1]);
                            int month = int.Parse(parts[2]);
                            int day = int.Parse(parts[3]);
                            int hour = int.Parse(parts[4]);
                            int minute = int.Parse(parts[5]);
                            int second = int.Parse(parts[6]);
                            datetime = new DateTime(year, month, day, hour, minute, second);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return datetime;
        }

        #region Local helpers

        /// <summary>
        /// Calls DirectoryInfo() which makes a number of system calls.
        /// Return null if any problems arise.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private DirectoryInfo makeDirectoryInfo(string folder)
        {
            DirectoryInfo dir = null;
            try
            {
                dir = new DirectoryInfo(folder);
            }
            catch (System.Exception)
            {
            }
            return dir;
        }

        /// <summary>
        /// Figure out which camera folders we have. Use them as "cameras" to find events for.
        /// We can't check for existence in the inventory because this is called when
        /// the application starts and before the inventory is loaded.
        /// </summary>
        /// <returns></returns>
        private List<ServerViqID> getAllCameraIdsInVideoArchive()
        {
            List<ServerViqID> cameraIds = new List<ServerViqID>();
            string root = getArchiveRoot();
            if (Directory.Exists(root))
            {
                DirectoryInfo store = makeDirectoryInfo(root);
                if (store != null && store.Exists)
                {
                    DirectoryInfo[] dirs = store.GetDirectories("*", SearchOption.TopDirectoryOnly);
                    if (dirs != null && dirs.Length > 0)
                    {
                        List<string> ids = new List<string>();
                        foreach (DirectoryInfo dir in dirs)
                        {
                            ids.Add(dir.Name);
                        }
                        logStringList("Camera IDs in VideoArchive", ids, true, true);
                        foreach (string id in ids)
                        {
                            ServerViqID cameraId = ServerViqID.CreateFromShortCameraIdString(id);
                            if (cameraId != null)
                            {
                                cameraIds.Add(cameraId);
                            }
                        }
                    }
                }
            }
            return cameraIds;
        }

        /// <summary>
        /// <para>
        /// initProgress is called at the beginning of a multi-camera search.
        /// We use searchTimeIntervalInSeconds as the total progress for each camera.
        /// It is always the same regardless of the motions/events and camera time zone.
        /// In other words, it is the longest baseline possible.
        /// Progress is counted in units of 1000 seconds.
        /// </para>
        /// <para>
        /// The problem here is that we don't know the the offsets of the camera time 
        /// from UTC until we see what is actually in the VideoArchive.
        /// If that's not there we won't report any progress at all.
        /// </para>
        /// </summary>
        /// <param name="cameraIds"></param>
        /// <param name="searchTimeIntervalInSeconds"></param>
        private void initProgress(List<ServerViqID> cameraIds, double searchTimeIntervalInSeconds)
        {
            _log.WriteVerbose("initProgress started");
            _accumulatedResults = null;
            _totalResults = 0;
            _cameraToStatus.Clear();
            _cameraToStartTime.Clear();
            _cameraToLastReportedTime.Clear();
            _progressArray = new ServerCameraSearchStatus[cameraIds.Count];
            int index = 0;
            foreach (ServerViqID cameraId in cameraIds)
            {
                string sCameraId = cameraId.ToStringShort();
                // Duplicates are only logged; the later entry replaces the earlier one in the
                // dictionary but both stay in the array.
                if (_cameraToStatus.ContainsKey(sCameraId))
                {
                    _log.WriteError("initProgress: camera ID {0} appears more than once in the search criteria", sCameraId);
                }
                ServerCameraSearchStatus cameraSearchStatus = new ServerCameraSearchStatus();
                cameraSearchStatus.cameraId = cameraId;
                cameraSearchStatus.cameraSearchState = ServerCameraSearchState.WORKING;
                // One unit equals 1000 seconds, and the +1 keeps totalFiles at least 1 so later
                // divisions cannot divide by zero. Example: a 3600 s search gives 4 units.
                cameraSearchStatus.totalFiles = (int)(searchTimeIntervalInSeconds / 1000 + 1);
                cameraSearchStatus.processedFiles = 0;
                _cameraToStatus[sCameraId] = cameraSearchStatus;
                _progressArray[index] = cameraSearchStatus;
                ++index;
            }
            _log.WriteVerbose("initProgress completed");
        }

        private void initCameraProgress(string sCameraId, bool events, DateTime cameraStartTime)
        {
            int offsetInMinutes;
            DateTime time = getUtcForCameraTime(sCameraId, events, cameraStartTime, out offsetInMinutes);
            _cameraToStartTime[sCameraId] = time;
        }

        private void updateCameraProgress(string sCameraId, DateTime timeReachedSoFar)
        {
            if (_cameraToStartTime.ContainsKey(sCameraId) && _cameraToStatus.ContainsKey(sCameraId))
            {
                DateTime start = _cameraToStartTime[sCameraId];
                double totalSeconds = (timeReachedSoFar - start).TotalSeconds;
                // Uses the same 1000 s units as initProgress and is capped at totalFiles.
                _cameraToStatus[sCameraId].processedFiles = (int)(totalSeconds / 1000 + 1);
                if (_cameraToStatus[sCameraId].processedFiles > _cameraToStatus[sCameraId].totalFiles)
                {
                    _cameraToStatus[sCameraId].processedFiles = _cameraToStatus[sCameraId].totalFiles;
                }
            }
        }

        private void completeCameraProgress(string sCameraId)
        {
            if (_cameraToStatus.ContainsKey(sCameraId))
            {
                _cameraToStatus[sCameraId].processedFiles = _cameraToStatus[sCameraId].totalFiles;
            }
        }

        /// <summary>
        /// Try to use the camera name from the inventory if we can find the camera ID.
        /// If not, use the camera ID in place of the camera name.
        /// </summary>
        /// <param name="cameraId"></param>
        /// <returns></returns>
        private string guessCameraName(ServerViqID cameraId)
        {
            string cameraName = cameraId.ToStringShort();
            UICamera uiCamera = _dm.FindCamera(cameraId);
            if (uiCamera != null)
            {
                cameraName = uiCamera.Name;
            }
            return cameraName;
        }

        /// <summary>
        /// We only make one result with no events for one camera and one time interval. We use the time there is video to
        /// create this one result.
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="cameraName"></param>
        /// <param name="cameraStart"></param>
        /// <param name="cameraEnd"></param>
        /// <returns></returns>
        private ServerVideoSearchResult makeOneResultForCameraTime(ServerViqID cameraId, string cameraName, DateTime cameraStart, DateTime cameraEnd)
        {
            ServerVideoSearchResult result = null;

            string sCameraId = cameraId.ToStringShort();

            if (cameraStart >= cameraEnd)
            {
                _log.WriteError("makeOneResultForCameraTime for camera: {0} cameraStart: {1} is greater or equal to cameraEnd: {2}",
                                 sCameraId, cameraStart, cameraEnd);
                return null;
            }

            int cameraStartOffsetInMinutes, cameraEndOffsetInMinutes, durationInMilliseconds;
            DateTime startTime = getUtcForCameraTime(sCameraId, false, cameraStart, out cameraStartOffsetInMinutes);
            DateTime endTime = getUtcForCameraTime(sCameraId, false, cameraEnd, out cameraEndOffsetInMinutes);
            if (startTime == DateTime.MinValue || endTime == DateTime.MinValue)
            {
                _log.WriteVerbose("makeOneResultForCameraTime for camera: {0} Non-events not found for cameraStart: {1} cameraEnd: {2}",
                                 sCameraId, cameraStart, cameraEnd);
                return null;
            }
            // The conversion can pick offsets from different clips and invert the order; in that
            // case the camera-time length is reused with the start offset.
            if (startTime >= endTime)
            {
                endTime = startTime + (cameraEnd - cameraStart);
                cameraEndOffsetInMinutes = cameraStartOffsetInMinutes;
            }

            _log.WriteInfo("Archive Search: camera: {0} Video between {1} UTC and {2} UTC", sCameraId, startTime.ToString(), endTime.ToString());
            _log.WriteVerbose("makeOneResultForCameraTime for camera: {0} cameraStart: {1} => startTime {2} offsetInMinutes: {3} cameraEnd: {4} => endTime: {5}",
                             sCameraId, cameraStart, startTime, cameraStartOffsetInMinutes, cameraEnd, endTime);

            string firstFile = getFirstFullFileNameForTime(sCameraId, false, startTime);
            string lastFile = getLastFullFileNameForTime(sCameraId, false, endTime);
            if (firstFile == "" || lastFile == "")
            {
                _log.WriteVerbose("makeOneResultForCameraTime for camera: " + sCameraId + 
                                  " No files between startTime: " + startTime + 
                                  " and  endTime: " + endTime + 
                                  " firstFile: " + firstFile + 
                                  " lastFile: " + lastFile);
                return null;
            }
            bool firstok = parseFileName(firstFile, out startTime, out durationInMilliseconds, out cameraStartOffsetInMinutes);
            bool lastok = parseFileName(lastFile, out endTime, out durationInMilliseconds, out cameraEndOffsetInMinutes);
            if (!firstok || !lastok)
            {
                _log.WriteError("makeOneResultForCameraTime for camera: " + sCameraId + " Found invalid file names. firstFile: " + firstFile + " lastFile: " + lastFile);
                return null;
            }
            // End of the result is the end of the last clip, not its start.
            endTime = endTime.AddMilliseconds(durationInMilliseconds);
            result = makeSearchResult(cameraId, cameraName, startTime, endTime, cameraStartOffsetInMinutes);
            // Start and end can carry different offsets, for example across a daylight-saving
            // change.
            result.end.offsetMinutes = cameraEndOffsetInMinutes;

            return result;
        }

        private ServerVideoSearchResult makeSearchResult(ServerViqID cameraId, string cameraName, DateTime startTime, DateTime endTime, int offsetInMinutes)
        {
            ServerVideoSearchResult result = new ServerVideoSearchResult();
            result.cameraID = cameraId;
            result.cameraName = cameraName;
            result.start = new ServerDate();
            result.start.utcDate = startTime;
            result.start.offsetMinutes = offsetInMinutes;
            result.end = new ServerDate();
            result.end.utcDate = endTime;
            result.end.offsetMinutes = offsetInMinutes;
            result.confidence = 0;
            return result;
        }

        /// <summary>
        /// <para>
        /// Generate search results for time with events from the VideoArchive starting with cameraStart and ending with cameraEnd.
        /// </para>
        /// <para>
        /// If we found events, use generateAlarmResults() to make events out of files
        /// and accumulateArchiveSearchResults() to call fireEventArchiveSearchResults().
        /// When the cumulative track length exceeds IDEAL_RESULT_BATCH_SIZE we call fireEventArchiveSearchResults()
        /// </para>
        /// <para>
        /// fireEventArchiveSearchResults() in turn fires an event with the ArchivedSearchResults()
        /// that SearchViewModel is listening to.
        /// </para>
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="cameraName"></param>
        /// <param name="cameraStart"></param>
        /// <param name="cameraEnd"></param>
        private void generateArchivedAlarmResultsForCameraTime(ServerViqID cameraId, string cameraName, DateTime cameraStart, DateTime cameraEnd)
        {
            string sCameraId = cameraId.ToStringShort();
            int startOffsetInMinutes;
            DateTime startTime = getUtcForCameraTime(sCameraId, true, cameraStart, out startOffsetInMinutes);
            // Only the start is converted; the end keeps the same camera-time length so both share
            // one offset.
            DateTime endTime = startTime + (cameraEnd - cameraStart);

            _log.WriteInfo("Archive Search: camera: {0} Events between {1} UTC and {2} UTC", sCameraId, startTime.ToString(), endTime.ToString());

            string root = timelessFolder(sCameraId, true);
            ServerVideoSearchResult lastResultSeen = null;
            if (root != "")
            {
                string firstFile = getFirstFullFileNameForTime(sCameraId, true, startTime);
                if (firstFile != "")
                {
                    string firstFolder = Path.GetDirectoryName(firstFile);

                    string lastFile = getLastFullFileNameForTime(sCameraId, true, endTime);
                    string lastFolder = "";
                    if (lastFile != "")
                    {
                        lastFolder = Path.GetDirectoryName(lastFile);
                    }
                    else
                    {
                        // If lastFile does not exist, we have to convert 'endTime' to the relevant folder name,
                        // since it is used further down as a break condition. If we don't do that we may not
                        // break out of the while loop that follows - instead we may end up looping "forever"
                        // running through all remaining folders.
                        lastFolder = timeToFolder(sCameraId, true, endTime);
                    }
                    
                    // Folder paths compare in time order, so a first folder after the last one
                    // means an empty interval.
                    if (string.Compare(firstFolder, lastFolder) > 0)
                    {
                        // events does not have a workable interval
                        return;
                    }
                    List<string> fileNames = null;
                    string currentFolder = firstFolder;
                    while (currentFolder != "")
                    {
                        if (currentFolder == firstFolder)
                        {
                            string last = "";
                            if (firstFolder == lastFolder)
                            {
                                last = lastFile;
                            }
                            // When the first and last folders match, both bounds apply to that one
                            // folder; otherwise the first folder is bounded only from below.
                            fileNames = getFullFileNamesBetween(firstFolder, firstFile, last);
                        }
                        else if (currentFolder == lastFolder)
                        {
                            fileNames = getFullFileNamesBetween(lastFolder, "", lastFile);
                        }
                        else
                        {
                            fileNames = getFullFileNamesInFolder(currentFolder);
                        }
                        if (fileNames.Count > 0)
                        {
                            // The open result is carried across folders so clips separated by a
                            // folder boundary still merge.
                            lastResultSeen = generateAlarmResults(cameraId, cameraName, fileNames, lastResultSeen);
                        }

                        // The walk ends after the last folder, or when nextFolder returns "" at
                        // the end of the tree.
                        if (lastFolder != "" && string.Compare(currentFolder, lastFolder) >= 0)
                        {
                            break;
                        }
                        currentFolder = nextFolder(root, currentFolder);
                    }
                    if (null != lastResultSeen)
                    {
                        // The final open result is added here; it may stay in the batch until
                        // FindResultsForCameras fires it.
                        accumulateArchiveSearchResults(sCameraId, lastResultSeen);
                    }
                }
            }
        }

        /// <summary>
        /// <para>
        /// Using the file names provided, generate search results by combining consecutive files (within 1000 ms)
        /// Either create a new search result if the inherited result is NULL or update the end time of the inherited
        /// search result and return it.
        /// We're using the strange parseFileName() to parse file names already defined and controlled by internal code.
        /// The reason is that it is also called from other modules with unknown file names. In that case
        /// TryParseArchiveFileName() avoids bombing out and complains to the caller by returning false.
        /// </para>
        /// <para>
        /// Also note that for 'N' files we have potentially a new start time every hour.
        /// This works because the file system cannot return these file names out of sequence.
        /// This method accumulates them to one results up to 1000 milliseconds apart from one another.
        /// If for some reason the time difference is larger, we'll get multiple results with no events.
        /// </para>
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="cameraName"></param>
        /// <param name="files"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private ServerVideoSearchResult generateAlarmResults(ServerViqID cameraId, string cameraName, List<string> files, ServerVideoSearchResult result)
        {
            if (files != null)
            {
                foreach (string file in files)
                {
                    DateTime startTime;
                    int durationInMilliseconds, offsetInMinutes;
                    bool ok = parseFileName(file, out startTime, out durationInMilliseconds, out offsetInMinutes);
                    if (ok)
                    {
                        if (result == null)
                        {
                            result = makeSearchResult(cameraId, cameraName, startTime, startTime.AddMilliseconds(durationInMilliseconds), offsetInMinutes);
                        }
                        else
                        {
                            // if the track is more than one second away, accumulate the partial results
                            if ((startTime - (result.end.utcDate ?? DateTime.MinValue)).TotalMilliseconds >= MIN_MILLISECONDS_BETWEEN_ALARM_EVENTS)
                            {
                                accumulateArchiveSearchResults(cameraId.ToStringShort(), result);
                                result = makeSearchResult(cameraId, cameraName, startTime, startTime.AddMilliseconds(durationInMilliseconds), offsetInMinutes);
                            }
                            else
                            {
                                result.end.utcDate = startTime.AddMilliseconds(durationInMilliseconds);
                                result.end.offsetMinutes = offsetInMinutes;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// <para>
        /// Accumulate results until a minimum amount has been achieved (currently 100).
        /// Call fireEventArchiveSearchResults() when done.
        /// </para>
        /// <para>
        /// Always update camera progress as well.
        /// </para>
        /// <para>
        /// Note:
        /// We should refactor updating the UI so VideoArchiveManagerneeds to know nothing about how we update the UI.
        /// For now it is faster to not to break what's in working order.
        /// </para>
        /// </summary>
        /// <param name="result"></param>
        private void accumulateArchiveSearchResults(string sCameraId, ServerVideoSearchResult result)
        {
            if (result != null)
            {
                if (_accumulatedResults == null)
                {
                    _accumulatedResults = new List<ServerVideoSearchResult>();
                }
                _accumulatedResults.Add(result);
                _totalResults += 1;

                if (_cameraToStartTime.ContainsKey(sCameraId) && _cameraToStatus.ContainsKey(sCameraId))
                {
                    DateTime lastReported = DateTime.MinValue;
                    if (_cameraToLastReportedTime.ContainsKey(sCameraId))
                    {
                        lastReported = _cameraToLastReportedTime[sCameraId];
                    }
                    DateTime resultEndTime = result.end.utcDate ?? DateTime.MinValue;
                    // With no earlier report, lastReported is MinValue, so the first result for a
                    // camera always meets the percent threshold.
                    double secondsSinceLastReport = (resultEndTime - lastReported).TotalSeconds;
                    int totalFiles = _cameraToStatus[sCameraId].totalFiles;
                    double secondsProgress = secondsSinceLastReport / 1000;

                    // Fires at 100 results, or when the time covered since the last report reaches
                    // 10% of the camera's units. Example: with 4 units, a 400 s span is enough,
                    // since 0.4 × 100 / 4 = 10.
                    if (_accumulatedResults.Count >= IDEAL_RESULT_BATCH_SIZE
                        || (secondsProgress * 100 / totalFiles) >= IDEAL_PERCENT_TO_REPORT)
                    {
                        _log.WriteVerbose("Accumulated more than {0} results or more than {1} sec out of {2}",
                                           IDEAL_RESULT_BATCH_SIZE, secondsSinceLastReport, totalFiles);
                        updateCameraProgress(sCameraId, resultEndTime);
                        fireEventArchiveSearchResults(_accumulatedResults);
                        _cameraToLastReportedTime[sCameraId] = resultEndTime;
                        _accumulatedResults = null;
                    }
                }
            }
        }

        private void fireEventArchiveSearchResults(List<ServerVideoSearchResult> results)
        {
            List<CyvitixError> myErrors = null;
            // The UI always receives zero as the total, and null as errors and as the subsequent
            // command.
            int totalResults = 0;
            CyvitixError subseqCommand = null;
            EventsHelper.Fire(EventArchiveSearchResults, results, myErrors, _progressArray, totalResults, subseqCommand);
            // give the UI an opportunity to catch up - dirty, but VERY effective fix
            System.Threading.Thread.Sleep(IDEAL_RESULT_BATCH_SIZE);
        }

        #endregion

        #region Utility

        private ArchiverConfiguration archiverConfiguration
        {
            get
            {
                // A null configuration or one without a store path is fetched again from the web
                // service on every access; failures are logged and null is returned.
                if (_archiverConfiguration == null ||
                    string.IsNullOrEmpty(_archiverConfiguration.storePath))
                {
                    try
                    {
                        _archiverConfiguration = WebServiceWrapper.GetInstance().GetArchiverConfiguration();
                    }
                    catch (Exception e)
                    {
                        _log.WriteError("VideoArchiveManager: Failed to GetArchiverConfiguration.  Exception: {0}", e.Message);
                    }
                }

                return _archiverConfiguration;
            }
        }

        /// <summary>
        /// User the store as defined in the archiver config if that is there.
        /// Otherwise use folder called "VideoArchive" inside the appdata storage.
        /// </summary>
        /// <returns></returns>
        private String getArchiveRoot()
        {
            // The default folder applies only when the archiver configuration gives no store path;
            // a configured path overwrites it on each call.
            if (_archiveStorePath == "")
            {
                _archiveStorePath = Path.Combine(_config.GetAppStorageRootFolder(), DEFAULT_VIDEO_ARCHIVE_NAME);
            }
            if (archiverConfiguration != null && !String.IsNullOrEmpty(archiverConfiguration.storePath))
            {
                _archiveStorePath = archiverConfiguration.storePath;
            }
            return _archiveStorePath;
        }

        /// <summary>
        /// If the archiver configuration has no store path, alert the user that media archiving is not configured
        /// </summary>
        /// <returns></returns>
        private bool checkArchiveConfiguration()
        {
            if (quietlyCheckArchiveConfiguration())
            {
                return true;
            }
            CyvitixMessageBox.ShowError("ArchivingNotConfigured");
            return false;
        }
        private bool quietlyCheckArchiveConfiguration()
        {
            if (archiverConfiguration == null || String.IsNullOrEmpty(archiverConfiguration.storePath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Return something like
        /// D:\ProgramData\TelviTec\Fusion View\VideoArchive\8\F0007266B418\N
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        private string timelessFolder(string cameraId, bool events)
        {
            string alarmSubFolder = events ? "E" : "N";
            string folder = Path.Combine(getArchiveRoot(), cameraId);
            folder = Path.Combine(folder, alarmSubFolder);
            return folder;
        }

        private string timeToFolder(string cameraId, bool events, DateTime time)
        {
            // use yyyy MM dd hh as the rest of the path inside A root.
            string timeString = time.ToString("yyyy MM dd HH");
            // Each space becomes a separator, so the time maps to the yyyy\MM\dd\HH leaf path.
            timeString = timeString.Replace(' ', '\\');
            string folder = Path.Combine(timelessFolder(cameraId, events), timeString);
            return folder;
        }

        /// <summary>
        /// We extract useful info from the file name in a static context that does not even require
        /// a valid instance. Therefore this logic is independent of the environment.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="time"></param>
        /// <param name="durationInMilliseconds"></param>
        /// <param name="offsetInMinutes"></param>
        private static bool innerParseFileName(string fileName, out DateTime time, out int durationInMilliseconds, out int offsetInMinutes)
        {
            bool ok = false;
            time = DateTime.MinValue;
            durationInMilliseconds = offsetInMinutes = 0;
            fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string[] parts = fileName.Split('_');
            // Exactly four underscore-separated parts are required; anything else returns false
            // with time left at DateTime.MinValue.
            if (parts != null && 4 == parts.Length)
            {
                string query = parts[0];
                string ticks = parts[1];
                string durationString = parts[2];
                string offsetString = parts[3];
                // File name form is yyyyMMdd_HHmm<tenths>_<duration>_<offset>; a part that is too
                // short makes Substring throw, which the callers catch.
                string yearString = query.Substring(0, 4);
                string monthString = query.Substring(4, 2);
                string dayString = query.Substring(6, 2);
                string hourString = ticks.Substring(0, 2);
                string minuteString = ticks.Substring(2, 2);
                string millisecondsString = ticks.Substring(4, 3);
                int year, month, day, hour, minute, milliseconds;
                ok = int.TryParse(yearString, out year);
                ok &= int.TryParse(monthString, out month);
                ok &= int.TryParse(dayString, out day);
                ok &= int.TryParse(hourString, out hour);
                ok &= int.TryParse(minuteString, out minute);
                ok &= int.TryParse(millisecondsString, out milliseconds);
                ok &= int.TryParse(durationString, out durationInMilliseconds);
                ok &= int.TryParse(offsetString, out offsetInMinutes);
                if (ok == true)
                {
                    // File name stores the time in tenths of a second; multiplying by
                    // IDEAL_RESULT_BATCH_SIZE (100) converts to milliseconds. Example: "4235" in
                    // the ticks part gives minute 42 and 35 tenths, which is 3500 ms, so 3 seconds
                    // and 500 ms.
                    milliseconds = milliseconds * IDEAL_RESULT_BATCH_SIZE;
                    // MIN_MILLISECONDS_BETWEEN_ALARM_EVENTS is 1000 here and serves only as
                    // milliseconds per second; changing either constant alters parsing.
                    int seconds = milliseconds / MIN_MILLISECONDS_BETWEEN_ALARM_EVENTS;
                    milliseconds = milliseconds % MIN_MILLISECONDS_BETWEEN_ALARM_EVENTS;
                    // Duration in the file name is also in tenths of a second; 25 becomes 2500 ms.
                    durationInMilliseconds = durationInMilliseconds * IDEAL_RESULT_BATCH_SIZE;
                    time = new DateTime(year, month, day, hour, minute, seconds);
                    time = time.AddMilliseconds(milliseconds);
                }
            }
            return ok;
        }
        private bool parseFileName(string fileName, out DateTime time, out int durationInMilliseconds, out int offsetInMinutes)
        {
            bool ok = false;
            time = DateTime.MinValue;
            durationInMilliseconds = offsetInMinutes = 0;
            try
            {
                ok = innerParseFileName(fileName, out time, out durationInMilliseconds, out offsetInMinutes);
                if (!ok)
                {
                    _log.WriteError("parseFileName: fileName has wrong format: {0}", fileName);
                }
            }
            catch(Exception e)
            {
                _log.WriteError("parseFileName: fileName: {0} Exception: {1}", fileName, e.Message);
            }
            return ok;
        }

        /// <summary>
        /// Return null on failure, an reel otherwise.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private Reel fileNameToReel(string fileName)
        {
            Reel reel = null;
            DateTime start;
            int durationInMilliseconds, offsetInMinutes;
            bool ok = parseFileName(fileName, out start, out durationInMilliseconds, out offsetInMinutes);
            if (ok)
            {
                DateTime end = start.AddMilliseconds(durationInMilliseconds);
                reel = new Reel(start, end, fileName);
            }
            return reel;
        }

        private string timeToFullFileNamePrefix(string cameraId, bool events, DateTime time)
        {
            string timeFolder = timeToFolder(cameraId, events, time);
            // The prefix includes seconds, while file names carry minutes and then tenths;
            // comparisons rely only on string order.
            string fileName = time.ToString("yyyyMMdd_HHmmss");
            return Path.Combine(timeFolder, fileName);
        }

        private List<string> getFullFileNamesInFolder(string folder)
        {
            // Elapsed time is computed in microseconds but never used.
            long startTimeInTenthsOfMicroSec = DateTime.Now.Ticks;
            List<string> fileNames = new List<string>();
            if (folder != "")
            {
                try
                {
                    DirectoryInfo dir = makeDirectoryInfo(folder);
                    if (dir != null && dir.Exists)
                    {
                        FileInfo[] files = dir.GetFiles(CLIP_FILE_WILDCARD, SearchOption.TopDirectoryOnly);
                        foreach (FileInfo f in files)
                        {
                            fileNames.Add(f.FullName);
                        }
                        // Sorting the full paths puts the clips in time order, which the merge and
                        // prefix searches depend on.
                        fileNames.Sort();
                    }
                    startTimeInTenthsOfMicroSec = (DateTime.Now.Ticks - startTimeInTenthsOfMicroSec) / 10;
                }
                catch (Exception e)
                {
                    _log.WriteError("getFileNamesInFolder: Exception: {0}", e.Message);
                }
            }
            return fileNames;
        }

        private void logStringList(string title, List<string> list, bool horizontally, bool logAllElements)
        {
            if (list == null || list.Count < 1)
            {
                _log.WriteVerbose("{0} - the list is empty", title);
                return;
            }
            _log.WriteVerbose(title);
            int index = 0;
            if (horizontally)
            {
                string liste = "";
                foreach (string s in list)
                {
                    if (liste != "")
                    {
                        liste += ",";
                    }
                    // When logAllElements is false, only the first and last entries are printed; a
                    // comma is still added for every entry.
                    if (logAllElements || index == 0 || index == (list.Count - 1))
                    {
                        liste += s;
                    }
                    index++;
                }
                liste = "  " + liste;
                _log.WriteVerbose(liste);
            }
            else
            {
                foreach (string s in list)
                {
                    if (logAllElements || index == 0 || index == (list.Count - 1))
                    {
                        _log.WriteVerbose("  {0}", s);
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// nextFolder() and priorFolder() are very similar and have not been factored on purpose for clarity.
        /// These methods are finger-picked from more generic logic that would require substantial performance
        /// profiling and tuning to perform well within Fusion View - it uses a lot of LINQ stuff.
        /// We know the archive is structured as follows:
        /// [<drive>:][<path>\<CameraID>\<AlarmEvent>\yyyy\MM\dd\HH]
        /// We limit our work to one camera at a time so <path>\<CameraID> is actually a stem.
        /// This leaves 4 levels that we're iterating at.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private string nextFolder(string prefix, string folder)
        {
            string first = "";
            string location;
            string nextLowName = "";
            if (folder == "")
            {
                return firstSubFolder(prefix);
            }
            // If the folder is not longer than the stem or does not start with the stem then 
            if (folder.Length <= prefix.Length ||
                !folder.ToUpper().StartsWith(prefix.ToUpper()))
            {
                return "";
            }
            // The last path segment is removed and becomes the position to move past; folder then
            // points at the parent.
            location = Util.RipTail(ref folder, "\\");
            nextLowName = nextNameUnderStemAfterLocation(folder, location);
            if (nextLowName != "")
            {
                // It might be something valid like '06'. There is always a need to have 
                // at least 2 digits for a time part. Even '6' would be illegal.
                // Logging a err in here will tell us what the illegal participant is however,
                // in case there is a bug elsewhere.
                validateTimeFolderPureName(nextLowName, folder);
                first = Path.Combine(folder, nextLowName);
            }
            else
            {
                // We're at the end. Rip the next upper name, and try one more time on the upper level.
                // If we're already on the higher non-leaf level, then this method ripped the last name
                // under the cameraId, so return place holder "" indicating the end of the camera's path.
                while (first == "" && folder.Length > prefix.Length)
                {
                    folder = lowestValidFolder(prefix, folder, ref location);
                    if (folder != "")
                    {
                        nextLowName = nextNameUnderStemAfterLocation(folder, location);
                        if (nextLowName != "")
                        {
                            validateTimeFolderPureName(nextLowName, folder);
                            string next = Path.Combine(folder, nextLowName);
                            // After moving to a later branch, descend to its first leaf so the
                            // result is always an hour folder.
                            first = firstSubFolder(next);
                        }
                    }
                }
            }
            return first;
        }

        private string priorFolder(string prefix, string folder)
        {
            string first = "";
            string location;
            string priorHighName = "";
            if (folder == "")
            {
                return lastSubFolder(prefix);
            }
            // If the folder is not longer than the stem or does not start with the stem then 
            if (folder.Length <= prefix.Length ||
                !folder.ToUpper().StartsWith(prefix.ToUpper()))
            {
                return "";
            }
            location = Util.RipTail(ref folder, "\\");
            priorHighName = priorNameUnderStemBeforeLocation(folder, location);
            if (priorHighName != "")
            {
                // It might be something valid like '06'. There is always a need to have 
                // at least 2 digits for a time part. Even '6' would be illegal.
                // Logging a err in here will tell us what the illegal participant is however,
                // in case there is a bug elsewhere.
                validateTimeFolderPureName(priorHighName, folder);
                first = Path.Combine(folder, priorHighName);
            }
            else
            {
                // We're at the end. Rip the next upper name, and try one more time on the upper level.
                // If we're already on the higher non-leaf level, then this method ripped the last name
                // under the cameraId, so return place holder "" indicating the end of the camera's path.
                while (first == "" && folder.Length > prefix.Length)
                {
                    folder = lowestValidFolder(prefix, folder, ref location);
                    if (folder != "")
                    {
                        priorHighName = priorNameUnderStemBeforeLocation(folder, location);
                        if (priorHighName != "")
                        {
                            validateTimeFolderPureName(priorHighName, folder);
                            string next = Path.Combine(folder, priorHighName);
                            // After moving to an earlier branch, descend to its last leaf.
                            first = lastSubFolder(next);
                        }
                    }
                }
            }
            return first;
        }

        private void validateTimeFolderPureName(string name, string underFolder)
        {
            // Year folders have four digits, and month, day and hour folders have two.
            if (name.Length != 2 && name.Length != 4)
            {
                _log.WriteError("validateTimeFolderPureName: subfolder: '{0}' under '{1}' does not adhere to the naming convention", name, underFolder);
            }
        }

        /// <summary>
        /// ripTail a name while the resulting folder path contains the stem.
        /// The iteration guarantees that we will stop if we reach the stem. In other words, it's the worst case
        /// that we end up in the stem.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="folder"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        private string lowestValidFolder(string prefix, string folder, ref string location)
        {
            if (!folder.ToUpper().StartsWith(prefix.ToUpper()))
            {
                location = "";
                return "";
            }
            do
            {
                location = Util.RipTail(ref folder, "\\");
                // Only levels at or below the prefix are inspected; once the prefix length is
                // passed the loop ends and "" is returned.
                if (prefix.Length <= folder.Length)
                {
                    DirectoryInfo dir = makeDirectoryInfo(folder);
                    if (dir != null && dir.Exists)
                    {
                        DirectoryInfo[] dirs = dir.GetDirectories();
                        if (dirs != null && dirs.Length > 0)
                        {
                            // We have an existing folder with at least one subfolder
                            return folder;
                        }
                    }
                }
            }
            while (prefix.Length <= folder.Length);
            return "";
        }

        private string firstSubFolder(string folder)
        {
            string current = folder;
            string nextLowName;
            do
            {
                nextLowName = nextNameUnderStemAfterLocation(current, "");
                if (nextLowName != "")
                {
                    current = Path.Combine(current, nextLowName);
                }
            }
            while (nextLowName != "");
            // A folder with no subfolders gives "", not the folder itself.
            if (current == folder)
                current = "";
            return current;
        }

        private string lastSubFolder(string folder)
        {
            string current = folder;
            string priorHighName;
            do
            {
                priorHighName = priorNameUnderStemBeforeLocation(current, "");
                if (priorHighName != "")
                {
                    current = Path.Combine(current, priorHighName);
                }
            }
            while (priorHighName != "");
            if (current == folder)
                current = "";
            return current;
        }

        /// <summary>
        /// Returns the next name or "" if none
        /// </summary>
        /// <param name="stem"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        private string nextNameUnderStemAfterLocation(string stem, string location)
        {
            DirectoryInfo dir = makeDirectoryInfo(stem);
            if (dir == null || !dir.Exists)
            {
                return "";
            }
            DirectoryInfo[] dirs = dir.GetDirectories();
            if (dirs == null || dirs.Length < 1)
            {
                return "";
            }
            List<string> list = new List<string>();
            foreach (DirectoryInfo d in dirs)
            {
                list.Add(d.Name);
            }
            list.Sort();
            if (string.IsNullOrEmpty(location))
            {
                return list[0];
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Ordinal sorting of names works because every time level uses zero-padded digits;
                // validateTimeFolderPureName logs names of any other length.
                if (String.Compare(list[i], location) > 0)
                {
                    return list[i];
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the prior name or "" if none
        /// </summary>
        /// <param name="stem"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        private string priorNameUnderStemBeforeLocation(string stem, string location)
        {
            if (stem == "" || !Directory.Exists(stem))
            {
                return "";
            }
            string[] folders = Directory.GetDirectories(stem);
            if (folders == null || folders.Length < 1)
            {
                return "";
            }
            Array.Sort(folders);
            if (string.IsNullOrEmpty(location))
            {
                return Path.GetFileName(folders[folders.Length - 1]);
            }
            for (int i = folders.Length - 1; i >= 0; --i)
            {
                string name = Path.GetFileName(folders[i]);
                if (String.Compare(name, location) < 0)
                {
                    return name;
                }
            }
            return "";
        }

        /// <summary>
        /// Goal: return file names in the given time interval for the root folder of a camera + files event subfolder.
        /// A series of subfolders:
        /// [<drive>:][<path>\<CameraID>\<AlarmEvent>]
        /// are ordered:
        /// [<drive>:][<path>\<CameraID>\...\yyyy\MM\dd\HH]
        /// Our container is divided by camera ID and events (E or N). For simplicity's sake we use a incremental
        /// algorithm to collect all the results accounting for states like not existing folders or errors.
        /// For example:
        /// -An events folder may have fewer levels than expected, yet the algorithm must skip missing folders in
        /// logically defined sequence without missing anything in the collection.
        /// -A house keeping application that removes empty folders may delete some given folders, yet the sequential
        /// logic of the algorithm is intact.
        /// -There may be other algorithms that are more efficient as far as I/O is concerned, supposing one has a clear
        /// idea of what files are available. However, this sequential method avoids non-existing files for which
        /// checking existence would be the penalty.
        /// -If the container is empty, an empty list is returned.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="fullStartName"></param>
        /// <param name="fullEndName"></param>
        /// <returns></returns>
        private List<string> getFullFileNamesBetween(string root, string fullStartName, string fullEndName)
        {
            List<string> list = new List<string>();
            if (!Directory.Exists(root))
            {
                return list;
            }
            string current = "";
            string last = "";
            // A root that does not exist or has no subfolders is read as one flat folder.
            if (isLeaf(root))
            {
                current = root;
            }
            else
            {
                // We need to use the files in the boundary folders to choose candidates,
                // so we derive the folder names from the boundary file names.
                if (fullStartName != "")
                {
                    current = Path.GetDirectoryName(fullStartName);
                }
                if (fullEndName != "")
                {
                    last = Path.GetDirectoryName(fullEndName);
                }
                // The start folder may not exist, so move on to the next existing one
                if (!Directory.Exists(current))
                {
                    // Start folder is derived from a time and may not exist; nextFolder gives the
                    // next existing leaf, or "" when none exists, which ends the loop.
                    current = nextFolder(root, current);
                }
            }
            // Folders are visited in the same string order as their names, so comparing against
            // the last folder bounds the walk. An empty last means no upper bound.
            while (current != "" && (last == "" || string.Compare(current, last) <= 0) && Directory.Exists(current))
            {
                List<string> fileNames = getFullFileNamesInFolder(current);
                foreach (string fileName in fileNames)
                {
                    // Can't assume the start file name actually exists so we're using string.Compare the good ol' way
                    if (string.Compare(fullStartName, fileName) <= 0)
                    {
                        if (fullEndName == "" || (string.Compare(fileName, fullEndName) <= 0))
                        {
                            list.Add(fileName);
                        }
                    }
                }
                current = nextFolder(root, current);
            }
            return list;
        }

        /// <summary>
        /// Return something like
        /// D:\ProgramData\TelviTec\Fusion View\VideoArchive\8\F0007266B418\N\2012\08\01\10
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        private string getFolderFromTime(string cameraId, bool events, DateTime time)
        {
            // The escaped backslashes make DateTime.ToString emit literal separators, giving the
            // same path as timeToFolder.
            return Path.Combine(timelessFolder(cameraId, events), time.ToString("yyyy\\\\MM\\\\dd\\\\HH"));
        }

        /// <summary>
        /// Calls parseFileName() with sensible and controlled inputs. This one presumes the file names
        /// are valid.
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="fileStartTime"></param>
        /// <param name="fileEndTime"></param>
        private void getFileStartEndTimes(string fullName, out DateTime fileStartTime, out DateTime fileEndTime)
        {
            int durationInMilliseconds = 0;
            int offsetInMinutes = 0;
            // A name that fails to parse gives MinValue start and end, and is then normally
            // excluded by the range test in the caller.
            parseFileName(fullName, out fileStartTime, out durationInMilliseconds, out offsetInMinutes);
            // Technically the offset does not matter. The offset has already been taken
            // into account to compute the camera time.
            fileEndTime = fileStartTime.AddMilliseconds(durationInMilliseconds);
        }

        /// <summary>
        /// If the folder does not exist it is considered a leaf.
        /// If the folder exists but its structure is: root -> [] (no subfolders) it is also considered a leaf.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool isLeaf(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return true;
            }
            string[] subFolders = Directory.GetDirectories(folder);
            if (subFolders == null || subFolders.Length <1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Very similar to getLastFullFileNameForTime()
        /// Guarantees nothing unless there is a valid result. So the caller must check for "" before
        /// going ahead.
        /// </summary>
        /// <param name="sCameraId"></param>
        /// <param name="events"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private string getFirstFullFileNameForTime(string sCameraId, bool events, DateTime time)
        {
            string firstFullFile = "";
            string root = timelessFolder(sCameraId, events);
            string timeFolder = timeToFolder(sCameraId, events, time);
            if (!Directory.Exists(timeFolder))
            {
                // If the timeFolder is somehow a leaf with no folder named after the timeFolder's name,
                // individual comparisons could take us to an empty list of subfolders and/or fullFiles.
                // Since nextFolder(timeFolder) may or may return a valid candidate this contortion is required..
                timeFolder = nextFolder(root, timeFolder);
            }
            while (timeFolder != "")
            {
                List<string> fullFiles = getFullFileNamesInFolder(timeFolder);
                if (fullFiles.Count > 0)
                {
                    string[] array = fullFiles.ToArray();
                    string fullFilePrefix = timeToFullFileNamePrefix(sCameraId, events, time);
                    // A file is chosen only when it lies at or after the prefix; otherwise the
                    // following folder is tried.
                    int index = findIndexOfFullFilePrefix(fullFilePrefix, array, true);
                    if (index >= 0)
                    {
                        firstFullFile = array[index];
                        break;
                    }
                }
                // No files or last file still too ahead of time. Continue with the next folder if any.
                // When nextFolder() returns "" the loop ends.
                timeFolder = nextFolder(root, timeFolder);
            }
            return firstFullFile;
        }

        /// <summary>
        /// Very similar to getFirstFullFileNameForTime()
        /// Guarantees nothing unless there is a valid result. So the caller must check for "" before
        /// going ahead.
        /// </summary>
        /// <param name="sCameraId"></param>
        /// <param name="events"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private string getLastFullFileNameForTime(string sCameraId, bool events, DateTime time)
        {
            string lastFullFile = "";
            string root = timelessFolder(sCameraId, events);
            string timeFolder = timeToFolder(sCameraId, events, time);
            if (!Directory.Exists(timeFolder))
            {
                // If the timeFolder is somehow a leaf with no folder named after the timeFolder's name,
                // individual comparisons could take us to an empty list of subfolders and/or fullFiles.
                // Since priorFolder(timeFolder) may or may return a valid candidate this contortion is required..
                timeFolder = priorFolder(root, timeFolder);
            }
            while (timeFolder != "")
            {
                List<string> fullFiles = getFullFileNamesInFolder(timeFolder);
                if (fullFiles.Count > 0)
                {
                    string[] array = fullFiles.ToArray();
                    string fullFilePrefix = timeToFullFileNamePrefix(sCameraId, events, time);
                    int index = findIndexOfFullFilePrefix(fullFilePrefix, array, false);
                    if (index >= 0)
                    {
                        lastFullFile = array[index];
                        break;
                    }
                }
                // No files or first file still too late. Continue with the prior folder if any.
                // When priorFolder() returns "" the loop ends.
                timeFolder = priorFolder(root, timeFolder);
            }
            return lastFullFile;
        }

        /// <summary>
        /// find the index to fullFilePrefix in fullFilesArray going forward or backward
        /// from the start of the array until fullFilePrefix inside interval ]prior, next]
        /// inclusive of the right boundary if found. Return -1 when not found..
        /// 
        /// In baseball, this can be compared to finding the first or last batter of an inning..
        /// .. if there are precisely fullFilePrefix ordered occurrences.
        /// </summary>
        /// <param name="fullFilePrefix"></param>
        /// <param name="fullFilesArray"></param>
        /// <param name="forward"></param>
        /// <returns></returns>
        private int findIndexOfFullFilePrefix(string fullFilePrefix, string[] fullFilesArray, bool forward)
        {
            int index = -1;
            string prior = "";
            if (fullFilesArray != null && fullFilesArray.Length > 0)
            {
                if (forward)
                {
                    for (int i = 0; i < fullFilesArray.Length; i++)
                    {
                        // Going forward this finds the first file not earlier than the prefix. The
                        // prefix is a full path without the tenths or suffix, so it sorts before
                        // every file in that same second.
                        if (string.Compare(prior, fullFilePrefix, StringComparison.OrdinalIgnoreCase) < 0 &&
                            string.Compare(fullFilePrefix, fullFilesArray[i], StringComparison.OrdinalIgnoreCase) <= 0)
                        {
                            index = i;
                            break;
                        }
                        prior = fullFilesArray[i];
                    }
                }
                else
                {
                    // "~" sorts after the letters and digits used in the paths, so the first
                    // element looked at in the backward scan always satisfies the prior test.
                    prior = "~"; // 0x007E is higher than any Latin letter, number or punctuation
                    for (int i = fullFilesArray.Length - 1; i >= 0; --i)
                    {
                        // Going backward this finds the last file that sorts at or before the
                        // prefix.
                        if (string.Compare(prior, fullFilePrefix, StringComparison.OrdinalIgnoreCase) > 0 &&
                            string.Compare(fullFilePrefix, fullFilesArray[i], StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            index = i;
                            break;
                        }
                        prior = fullFilesArray[i];
                    }
                }
            }
            return index;
        }

        #endregion

        #region Utility - offset archive time to camera time

        private DateTime getUtcForCameraTime(string sCameraId, bool events, DateTime cameraTime, out int offsetInMinutes)
        {
            DateTime utcTime = DateTime.MinValue;
            // 14 hours exceeds any possible gap inside the window, so the first parsed file always
            // sets the minimum.
            double minDiffInSeconds = 14 * 3600;
            DateTime fileTime = DateTime.MinValue;
            int fileDurationInMilliseconds = 0;
            int fileOffsetInMinutes = 0;
            offsetInMinutes = 0;
            // The window spans -13 to +12 hours around the camera time, so a clip is found
            // whatever the camera's UTC offset is, since file folders are named by UTC.
            DateTime start = cameraTime.AddHours(-13);
            DateTime end = cameraTime.AddHours(12);
            string startLocation = timeToFullFileNamePrefix(sCameraId, events, start);
            string endLocation = timeToFullFileNamePrefix(sCameraId, events, end);
            string root = timelessFolder(sCameraId, events);
            List<string> between = getFullFileNamesBetween(root, startLocation, endLocation);
            _log.WriteVerbose("getUtcForCameraTime: sCameraId: {0} cameraTime: {1} startLocation: {2} endLocation: {3}", sCameraId, cameraTime, startLocation, endLocation);
            if (between != null && between.Count > 0)
            {
                logStringList(" files between locations: ", between, false, false);
                foreach (string file in between)
                {
                    bool ok = parseFileName(file, out fileTime, out fileDurationInMilliseconds, out fileOffsetInMinutes);
                    if (ok && fileTime != DateTime.MinValue)
                    {
                        // File time plus its offset is the camera-local time of the clip, which is
                        // comparable with cameraTime.
                        DateTime adjustedFileTime = fileTime.AddMinutes((double)fileOffsetInMinutes);
                        double diffInSeconds = Math.Abs((cameraTime - adjustedFileTime).TotalSeconds);
                        if (diffInSeconds < minDiffInSeconds)
                        {
                            minDiffInSeconds = diffInSeconds;
                            utcTime = fileTime;
                            offsetInMinutes = fileOffsetInMinutes;
                        }
                    }
                }
            }
            // MinValue here means no clip in the window; fall back to the first clip after the
            // window, then the last one before it.
            if (utcTime == DateTime.MinValue)
            {
                // Still not found, try again with nearest camera time available
                _log.WriteVerbose("getUtcForCameraTime: no right utc. grab 1st file after {0}", endLocation);
                DateTime timeIfExists;
                string file = getFirstFullFileNameForTime(sCameraId, events, end);
                if ("" == file)
                {
                    _log.WriteVerbose("getUtcForCameraTime: no right utc. grab 1st file before {0}", startLocation);
                    file = getLastFullFileNameForTime(sCameraId, events, start);
                }
                if ("" != file)
                {
                    bool ok = parseFileName(file, out timeIfExists, out fileDurationInMilliseconds, out fileOffsetInMinutes);
                    if (ok)
                    {
                        utcTime = timeIfExists;
                        offsetInMinutes = fileOffsetInMinutes;
                        _log.WriteVerbose("getUtcForCameraTime: using file {0}", file);
                    }
                }
            }
            if (utcTime != DateTime.MinValue)
            {
                // The nearest file only supplies the offset; the returned UTC is the camera time
                // minus that offset. Example: camera time 10:00 with offset +120 gives 08:00 UTC.
                utcTime = cameraTime.AddMinutes(-offsetInMinutes);
            }

            _log.WriteVerbose("getUtcForCameraTime: {0} => UTC {1} offset: {2}", cameraTime, utcTime, offsetInMinutes);
            return utcTime;
        }

        #endregion
    }
}
