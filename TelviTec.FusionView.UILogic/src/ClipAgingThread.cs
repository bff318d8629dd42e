using TelviTec.FusionView.Utilities;
using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class ClipAgingThread
    {
        #region Private Constants
        private const string CLIP_FILE_WILDCARD = "*.mp4";
        private const int MEGABYTE = 1024*1024;
        private const int GIGABYTE = MEGABYTE*1024;
        private const int AVERAGE_CLIP_SIZE = 400*1000;  //hardcoded
        private const int MIN_MB_TO_KILL_WHEN_DISK_FULL = 100;  //hardcoded
        #endregion

        #region Private Statics
        private static ClipAgingThread _me;
        
        //we expect the caller to always call and then just forget the result, possibly instantly re-calling.
        private static Thread m_agingThread = null;

        private static Logger _log = Logger.GetInstance();
        #endregion

        #region Private Members
        private bool _clipAgingDaysSelected;
        private int _clipAgingDays;
        private int _clipAgingGigabytes;
        private bool _cleanFullDisk;
        private HashSet<string> _untouchableFolders;
        #endregion

        #region Public Statics
        public class FolderLevels
        {
            public const int CLIP_FOLDER_LEVEL = -2;
            public const int CAMERA_FOLDER_LEVEL = -1;
            public const int YEAR_FOLDER_LEVEL = 0;
            public const int MONTH_FOLDER_LEVEL = 1;
            public const int DAY_FOLDER_LEVEL = 2;
        }
        #endregion

        #region Public Methods
        public static void StartAgingThread(string clipFolder, bool clipAgingDaysSelected, int clipAgingDays, int clipAgingGigabytes, bool cleanFullDisk, List<string> untouchableClips)
        {
            if (!Directory.Exists(clipFolder))
                return;

            // Only one aging pass runs at a time. A call made while the thread is alive is
            // ignored, including its new settings and untouchable list.
            if ((m_agingThread == null) || !m_agingThread.IsAlive)
            {
                _me = new ClipAgingThread();

                // The folder is lowercased and given backslashes here so the StartsWith test in
                // getCameraIdFromFolder, which lowercases its input, can match it.
                _me._clipFolder = clipFolder.ToLower().Replace("/", "\\");
                _me._clipAgingDaysSelected = clipAgingDaysSelected;
                _me._clipAgingDays = clipAgingDays;
                _me._clipAgingGigabytes = clipAgingGigabytes;
                _me._cleanFullDisk = cleanFullDisk;

                _me._untouchableFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (untouchableClips != null)
                {
                    foreach (string file in untouchableClips)
                    {
                        //  folders    ClipFolder\CameraKey\yyyy\mm\dd\filename.ext
                        string path = Path.GetDirectoryName(file);      //folder of the file
                        // The folder two levels above each clip and the two folders above that are
                        // added to the set. Both cleaners test whole folder paths against this
                        // set, so a listed path spares that folder.
                        path = Path.GetDirectoryName(path);             //its parent folder
                        _me._untouchableFolders.Add(path);
                        string date = Path.GetDirectoryName(path);      //one level up
                        _me._untouchableFolders.Add(date);
                        string month = Path.GetDirectoryName(date);     //one more level up
                        _me._untouchableFolders.Add(month);
                    }
                    _log.WriteSystem("Untouchable clips: {0}, untouchable folders: {1}", untouchableClips.Count, _me._untouchableFolders.Count);
                }

                _log.WriteSystem("---> Starting clip aging thread.");
                try
                {
                    // The thread is a low-priority background thread, so it never keeps the
                    // process alive on exit. An exception in the task is logged inside
                    // mainAgingTask rather than thrown.
                    m_agingThread = new Thread(_me.mainAgingTask);
                    m_agingThread.IsBackground = true;
                    m_agingThread.Name = "ClipAgingThread";
                    m_agingThread.Priority = ThreadPriority.Lowest;
                    m_agingThread.Start();
                }
                catch (Exception ex)
                {
                    _log.WriteError("FAILED TO START CLIP AGING THREAD.  EXCEPTION: {0}", ex.Message);
                }

            }

        }

        static HashSet<string> _untouchableCameraIds = new HashSet<string>();
        /// <summary>
        /// Passing true adds the camera to the excluded set and false removes it. The set is locked
        /// because the aging thread reads it through isUntouchableCamera while this may run on
        /// another thread.
        /// </summary>
        public static void ExcludeCamera(ServerViqID cameraId, bool indeed)
        {
            string sCameraId = cameraId.ToStringShort();
            lock(_untouchableCameraIds)
            {
                if (indeed)
                {
                    _untouchableCameraIds.Add(sCameraId);
                }
                else
                {
                    _untouchableCameraIds.Remove(sCameraId);
                }
            }
        }
        #endregion

        #region Private Property
        string _clipFolder = "";
        #endregion

        #region Private Methods
        private void mainAgingTask()
        {
            try
            {
            #region startup
                DateTime start = DateTime.Now;
                long usecStart = start.Ticks;
                long usec;
            #endregion

                // Size mode runs when the full-disk cleanup is requested or day-based aging is not
                // selected. Otherwise only folders older than the day limit are removed.
                if (_cleanFullDisk || !_clipAgingDaysSelected)
                {
                    // Cast to long before multiplying, because the int product overflows once
                    // _clipAgingGigabytes reaches 2.
                    long allowedBytes = (long)_clipAgingGigabytes * GIGABYTE;
                    long numFilesAll = countFiles(_clipFolder);
                    // Used space is estimated from the file count times AVERAGE_CLIP_SIZE, not
                    // measured. For example, 10,000 clips give 4,000,000,000 bytes.
                    long actualBytes = numFilesAll * AVERAGE_CLIP_SIZE;
                    //This means: disk full trigger works as normal until hitting 80%. Beyond that threshold, always spare 20%
                    if (_cleanFullDisk)
                    {
                        const double FULL_DISK_RESPECT_PERCENT = 80.0 / 100.0;
                        // With the 10,000-clip example, 80% is 3,200,000,000 bytes. The smaller of
                        // this and the configured limit wins, so with 2 GB (2,147,483,648)
                        // allowed, about 1,852,516,352 bytes must go.
                        long maxAllowedBytes = (long) (actualBytes * FULL_DISK_RESPECT_PERCENT); //try to spare 20%
                        allowedBytes = Math.Min(allowedBytes, maxAllowedBytes);
                    }
                    long bytes2Kill = actualBytes - allowedBytes;
                    //make sure that if the disk gets real full, we are always able to kill some minimum of MBs
                    //won't you save some room for us, please??
                    //the two test cases:
                    //      the simple case: large MB on large disk: we should keep spare 20% for DVR use. Otherwise, instant re-trigger by DVR
                    //      the case of small MB on small disk: we should just clean it out up to our configured MB
                    // by taking prepounderance of the two values, we end up doing the right thing for both cases
                    if (_cleanFullDisk)
                    {
                        // This forces at least 104,857,600 bytes (100 MB) to be freed in full-disk
                        // mode, even when the estimate is under the limit and bytes2Kill is zero
                        // or negative.
                        bytes2Kill = Math.Max(bytes2Kill, MIN_MB_TO_KILL_WHEN_DISK_FULL * MEGABYTE);
                    }
                    if (bytes2Kill > 0)
                    {
                        // Integer division rounds down. 1,852,516,352 / 400,000 gives 4631 files.
                        int needToKillFiles = (int)(bytes2Kill / AVERAGE_CLIP_SIZE);
                        _log.WriteSystem("ClipAgingThread: allowed: " + (allowedBytes / MEGABYTE).ToString("N") + " MB, used space: " + (actualBytes / MEGABYTE).ToString("N") + " MB, need to free " + (bytes2Kill / MEGABYTE).ToString("N") + " MB, shall delete " + needToKillFiles.ToString("N") + " files");
                        cleanBySize(needToKillFiles);
                    }
                }
                else
                {
                    cleanByDays();
                }

                //finally, after we've cleaned out the old, remove the empty (garbage) folders
                Thread.Sleep(1);
                DateTime start2 = DateTime.Now;
                long debugE = start2.Ticks;
                //whether we're in date or size mode doesn't matter, cleaning up left over days is always the right thing to do
                int cleared = clearEmptyFolders(_clipFolder, FolderLevels.CLIP_FOLDER_LEVEL);
                DateTime end2 = DateTime.Now;
                // Ticks are 100 ns each, so dividing by 10 gives microseconds.
                debugE = (end2.Ticks - debugE) / 10;
 
                DateTime end = DateTime.Now;
                usec = (end.Ticks - usecStart) / 10;
                _log.WriteSystem("<--- Exiting clip aging thread. Took {0} usec. Deleting {1} empty folders took {2} usec", usec.ToString("N"), cleared, debugE.ToString("N"));
            }
            catch (Exception ex)
            {
                _log.WriteError("<--- Exiting clip aging thread with exception: {0}", ex);
            }
        }

        private void cleanBySize(int needToKillFiles)
        {
            int killedFiles = 0;
            {
                string[] cameraFolders = Directory.GetDirectories(_clipFolder);
                if ((cameraFolders != null) && (cameraFolders.Length > 0))
                {
                    //collect the daily folders of all the cameras.  they will be in the form camera\yyyy\mm\dd\
                    List<string> dailyFolderKeys = new List<string>();
                    foreach (string cameraFolder in cameraFolders)
                    {
                        string sCamera = Path.GetFileName(cameraFolder);
                        // Each key is the yyyymmdd digits followed by the camera folder name.
                        // Sorting the keys therefore orders days oldest first across all cameras,
                        // with the camera name only breaking ties within a day.
                        gatherDailyFolders(sCamera, cameraFolder, "", dailyFolderKeys);
                        Thread.Sleep(1);
                    }

                    //two cases: if no clips at all, skip negating over an empty array
                    //           otherwise, go over the daily folders and keep deleting till we've killed enough files
                    if (dailyFolderKeys.Count > 0)
                    {
                        //sorting alphabetically, w/o including the separator is the same as sorting by ascending time
                        dailyFolderKeys.Sort();
                        foreach (string dailyFolderKey in dailyFolderKeys)
                        {
                            //reconstruct the folder from the key
                            string folder = getFolderFromKey(dailyFolderKey);
                            if (_untouchableFolders.Contains(folder))
                            {
                                _log.WriteVerbose("Spare folder {0} because a clip within this folder was recently demanded by the user", folder);
                            }
                            else
                            {
                                //we got him, kill all the files in it, update the file counter
                                int countedFiles = countFiles(folder);
                                killFolder(folder);
                                killedFiles += countedFiles;
                            }

                            // The counter is checked after every folder, spared ones included, so
                            // deletion stops at the first day that reaches the target. Whole days
                            // are removed, so more than needed may be freed.
                            if (killedFiles >= needToKillFiles)
                            {
                                break;
                            }

                            Thread.Sleep(1);
                        }
                    }
                }
                else
                {
                    _log.WriteError("ClipAgingThread: clip folder '{0}' has no camera subfolders", _clipFolder);
                }
            }
        }

        //undo the valued key to get just a path
        private string getFolderFromKey(string key)
        {
            // The key format is fixed: 4 year digits, 2 month, 2 day, then the camera folder name.
            // Anything shorter than 8 characters throws.
            string year = key.Substring(0, 4);
            string month = key.Substring(4, 2);
            string day = key.Substring(6, 2);
            string camera = key.Substring(8);
            string dailyFolder = _clipFolder + "\\" + camera + "\\" + year + "\\" + month + "\\" + day;
            return dailyFolder;
        }

        //makes a key from sel yyyymmdd folder that includes the camera, useful for alphabetical string sort
        private void gatherDailyFolders(string sCamera, string folder, string prefix, List<string> dailyFolderKeys)
        {
            // Recursion descends through year, month and day folders until 8 digits are collected.
            // Names of the wrong length are logged and skipped.
            if (prefix.Length == "yyyyddmm".Length)
            {
                string key = prefix + sCamera;
                dailyFolderKeys.Add(key);
                return;
            }
            else if (prefix.Length < "yyyyddmm".Length)
            {
                string[] subfolders = Directory.GetDirectories(folder);
                foreach (string sub in subfolders)
                {
                    string subName = Path.GetFileName(sub);
                    // Only a 4-character name is accepted at the top level and only 2-character
                    // names below it, so stray folders never form a key.
                    if (((subName.Length == "yyyy".Length) && (prefix.Length == 0)) ||
                        ((subName.Length == "dd".Length) && (prefix.Length > 0)))
                    {
                        gatherDailyFolders(sCamera, sub, prefix + subName, dailyFolderKeys);
                    }
                    else
                    {
                        _log.WriteError("ClipAgingThread: gatherDailyFolders: non-conformant folder {0}, camera: {1}, prefix: {2}", sub, sCamera, prefix);
                    }
                    Thread.Sleep(1);
                }
            }
            else
            {
                _log.WriteError("ClipAgingThread: gatherDailyFolders: non-conformant folder {0}, camera: {1}, prefix: {2}", folder, sCamera, prefix);
            }
        }

        private void cleanByDays()
		{
			//this is the border, killable folder name on the three levels beneath each camera folder
			//only erase days fully before the target day
			DateTime now = DateTime.Now;
			DateTime border = now.AddDays(-_clipAgingDays);
			// Zero padding lets the folder names compare as strings in date order, matching the
			// yyyy, mm and dd folder names.
			string borderYear = border.Year.ToString("0000");
			string borderMonth = border.Month.ToString("00");
			string borderDay = border.Day.ToString("00");

			//for each camera in the clip folder...
			string[] cameraFolders = Directory.GetDirectories(_clipFolder);

			//sort cameraFolders in lexicographical order
			Array.Sort(cameraFolders); 

			foreach (string cameraFolder in cameraFolders)
			{
				// The borders are checked one level at a time: year under the camera, month under
				// the year, day under the month.
				cleanByDaysWithinLevel(cameraFolder, 0, new string[] { borderYear, borderMonth, borderDay});
				Thread.Sleep(1);
			}
		}

		private void cleanByDaysWithinLevel(string folder, int level, string[] borders)
		{
			if (level >= borders.Length)
			{
				return;
			}

			// Sibling paths share the same parent prefix, so comparing whole paths compares only
			// the last name against the border name.
			string border = Path.Combine(folder, borders[level]);

			string[] subfolders = Directory.GetDirectories(folder);

			if ((subfolders != null) && (subfolders.Length > 0))
			{
				//sort subfolders in the lexicographical order
				Array.Sort(subfolders);

				//... for each year folder ... month ... day ...
				foreach (string subfolder in subfolders)
				{
					// only erase days fully before the target day.  the target day itself may contain all of its data
					if(string.Compare(subfolder, border) < 0)
					{
						// A spared folder is not deleted whole. Its children are still checked
						// against the next border level, so older days inside it can go.
						if (_untouchableFolders.Contains(subfolder))
						{
							_log.WriteVerbose("Clean by days: Level: {0} - spare folder {1} because a clip within this folder was recently demanded by the user", level, subfolder);
							cleanByDaysWithinLevel(subfolder,level + 1,borders);
						}
						else
						{
							killFolder(subfolder);
						}
					}
					else if(string.Compare(subfolder, border) == 0)
					{
						//recursive, children of border must seek out the exact time
						cleanByDaysWithinLevel(subfolder, level + 1, borders);
					}
					else
					{
						//folders are sorted in lexicographical order, all subsequent folder will always be after the border
						break;
					}
					Thread.Sleep(1);
				}
			}
		}

        private int countFiles(string folder)
        {
            int numFiles = 0;

            //recursive, in case there are subfolders under the daily level, plus we need the count when killing the old days to estimate how much space has been freed
            string[] subfolders = Directory.GetDirectories(folder);
            // Files are counted only in leaf folders. A folder that has subfolders contributes
            // just their counts, not its own files.
            if ((subfolders != null) && (subfolders.Length > 0))
            {
                //for each sub folder...
                foreach (string subfolder in subfolders)
                {
                    numFiles += countFiles(subfolder);
                    Thread.Sleep(1);
                }
            }
            else
            {
                string[] files = Directory.GetFiles(folder, CLIP_FILE_WILDCARD);
                numFiles += files.Length;
                files = null;
            }

            return numFiles;
        }

        private int clearEmptyFolders(string folder, int level)
        {
            // Recursion stops at the day level, so only month, year and camera folders are tested
            // and removed here. Day folders go through killFolder.
            if (level >= 2)
            {
                return 0;
            }

            int numCleared = 0;

            //after killing mp4's from the folder, remove the folder, or the empty parent folder 
            //i.e., recursively do it from leaf to root
            //and it isn't that expensive
            string[] subfolders = Directory.GetDirectories(folder);
            if ((subfolders != null) && (subfolders.Length > 0))
            {
                foreach (string subfolder in subfolders)
                {
                    numCleared += clearEmptyFolders(subfolder, level + 1);
                    Thread.Sleep(1);
                }
            }

            // Children are handled before their parent, so a parent emptied in this pass is
            // removed too. The clip root is never deleted.
            if ((folder != _clipFolder) && isEmptyFolder(folder))
            {
                killEmptyFolder(folder);
                ++numCleared;
            }

            return numCleared;
        }

        private bool isEmptyFolder(string folder)
        {
            // Only *.mp4 files count as content, so a folder holding just other files and no
            // subfolders counts as empty.
            bool isNotEmpty = false;

            //no files
            string file = Win32.FindFirstMatchingFile(folder, CLIP_FILE_WILDCARD);
            if (file != "")
            {
                _log.WriteVerbose("found {0}", file);
                isNotEmpty = true;
            }

            //no subfolders
            string[] subfolders = Directory.GetDirectories(folder);
            if ((subfolders != null) && (subfolders.Length > 0))
            {
                isNotEmpty = true;
            }

            return !isNotEmpty;
        }

        private void killEmptyFolder(string folder)
        {
            try
            {
                // A non-recursive delete throws if anything is left in the folder. That is caught
                // and logged so the pass goes on.
                Directory.Delete(folder);
                _log.WriteVerbose("ClipAgingThread: deleted empty folder: {0}", folder);
            }
            catch (Exception ex)
            {
                _log.WriteError("ClipAgingThread: killEmptyFolder: {0} Exception: {1}", folder, ex.Message);
            }
        }

        private void killFolder(string folder)
        {
            try
            {
                var cameraId = getCameraIdFromFolder(folder);
                // Folders of excluded cameras are left untouched, and no error is logged for them.
                if (isUntouchableCamera(cameraId))
                    return;
                
                Directory.Delete(folder, true);
                _log.WriteVerbose("ClipAgingThread: deleted folder: {0}", folder);
            }
            catch (Exception ex)
            {
                _log.WriteError("ClipAgingThread: killFolder: {0} Exception: {1}", folder, ex.Message);
            }
        }

        //this is all very ugly, but we don't have much of a choice except expensive consultation with server.
        private string getCameraIdFromFolder(string folder)
        {
            string cameraId = "";

            //the folder is in the form Folder\CameraKey\yyyy\mm\dd\filename.ext
            folder = folder.ToLower();
            if(folder.StartsWith(_clipFolder))
            {
                folder = folder.Substring(_clipFolder.Length);
                folder = folder.Replace("/", "\\");
                if(folder.StartsWith("\\"))
                {
                    folder = folder.Substring(1);
                    // The first path segment below the clip root is taken as the camera key. A
                    // folder outside the root gives an empty id.
                    cameraId = Util.Rip(ref folder, "\\");
                }
            }

            return cameraId;
        }

        private bool isUntouchableCamera(string cameraId)
        {
            lock(_untouchableCameraIds)
            {
                if (_untouchableCameraIds.Contains(cameraId))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region File Comparer 
        /// <summary>
        /// Sort the files to save the latest ones. Save the files with later created time. 
        /// </summary>
        public class FileComparerByCreationTime : IComparer<FileInfo>
        {
            int IComparer<FileInfo>.Compare(FileInfo x, FileInfo y)
            {
                // Sorts oldest first by creation time.
                return DateTime.Compare(x.CreationTime, y.CreationTime); 
            }
        }
        #endregion
    }
}
