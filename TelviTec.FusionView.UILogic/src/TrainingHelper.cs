/*
 * A static helper for training data kept on disk under a teach folder, with one folder per camera
 * id holding Clips, ObjectMetadata, FrameMetadata and Knowledge. Initialize must run first,
 * because it is the only place that sets _teachFolder, and every path builder starts from that
 * folder. The reader methods parse per-clip text files. Object metadata files have a version line,
 * a frame-size line, then one object per line. Frame metadata files have a version line that must
 * be "1", then one frame per line. Training incidents live in a shared static list and id map:
 * RecordTrainingIncident and UpdateTrainingIncidentRecords rewrite a camera's AlarmObject.txt and
 * AlarmInfo.txt from the list, and GetTrainingIncidents reloads both files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class TrainingHelper
    {
        #region public members 

        /// <summary>
        /// Initialize everything needed to keep track of knowledge that we are producing
        /// </summary>
        public static void Initialize()
        {
            // Any exception from either step is caught and shown as an error message instead of
            // propagating. If creating the teach folder fails, _teachFolder can already hold the
            // configured path even though the folder does not exist.
            try
            {
                // Create the app storage folder if it doesn't exist
                string appStorageFolder = Config.GetInstance().GetAppStorageRootFolder();
                if( !Directory.Exists( appStorageFolder ) )
                {
                    Util.CreateDirectory( appStorageFolder );
                }

                // Create the teaching data folder if it doesn't exist
                _teachFolder = Config.Me.GetTeachFolder();
                if (!Directory.Exists(_teachFolder))
                {
                    Util.CreateDirectory( _teachFolder );
                }
            }
            catch( Exception exc )
            {
                CyvitixMessageBox.ShowErrorText( "TrainingUtil: Initialize: Exception: " + exc.Message );
            }
        }

        /// <summary>
        /// Return the root folder where we store everything we care about
        /// </summary>
        public static string RootTeachFolder
        {
            get { return _teachFolder; }
        }

        /// <summary>
        /// Builds &lt;teach&gt;/&lt;cameraId&gt;/ObjectMetadata/&lt;clip base&gt;_objects.txt from
        /// the clip's name without folder or extension. For example, camera "cam1" and clip
        /// "D:\v\c42.mp4" give &lt;teach&gt;\cam1\ObjectMetadata\c42_objects.txt.
        /// </summary>
        public static string GetMetadataFilePath(string cameraId, string clipFile)
        {
            string baseClipFile = Path.GetFileNameWithoutExtension(clipFile); //includes _preview, _XX is omitted
            string mdFile = baseClipFile + _objectMetadataFileExtention;
            string mdPath = Path.Combine(_teachFolder, cameraId, _objectMetadataSubfolder);
            string mdFullPath = Path.Combine(mdPath, mdFile);
            return mdFullPath;
        }

        /// <summary>
        /// Same scheme as GetMetadataFilePath, but with the FrameMetadata subfolder and the
        /// _frames.txt suffix.
        /// </summary>
        public static string GetFrameFilePath(string cameraId, string clipFile)
        {
            string baseClipFile = Path.GetFileNameWithoutExtension(clipFile); //includes _preview, _XX is omitted
            string fdFile = baseClipFile + _frameMetadataFileExtention;
            string fdPath = Path.Combine(_teachFolder, cameraId, _frameMetadataSubfolder);
            string frameFilePath = Path.Combine(fdPath, fdFile);
            return frameFilePath;
        }

        /// <summary>
        /// These folder getters only build paths. They neither check nor create the folders;
        /// EnsureCameraFoldersExist does that.
        /// </summary>
        public static string GetClipFolder(string cameraId)
        {
            return Path.Combine(_teachFolder, cameraId, _clipSubfolder);
        }

        public static string GetMetadataFolder(string cameraId)
        {
            return Path.Combine(_teachFolder, cameraId, _objectMetadataSubfolder);
        }

        public static string GetResultFolder(string cameraId)
        {
            return Path.Combine(_teachFolder, cameraId, _resultSubfolder);
        }

        public static string GetFrameMetadataFolder(string cameraId)
        {
            return Path.Combine(_teachFolder, cameraId, _frameMetadataSubfolder);
        }

        /// <summary>
        /// This overload finds the metadata file from the clip name ClipManager reports for the
        /// live incident and matches on its PrincipalActorID. The training overload below uses the
        /// stored CameraID, ClipName and TargetID instead.
        /// </summary>
        public static double GetConfidence(UIIncident incident)
        {
            string clipFile = _cm.GetClipFileNameOnDisk(incident);
            string mdFile = GetMetadataFilePath(incident.Camera.ID.ToStringShort(), clipFile);
            return getConfidence( mdFile, incident.PrincipalActorID );
        }

        public static double GetConfidence(UITrainingIncident incident)
        {
            string mdFile = GetMetadataFilePath(incident.CameraID, incident.ClipName);
            return getConfidence( mdFile, incident.TargetID );
        }

        private static double getConfidence(string metadataFile, string targetId)
        {
            // Returns the highest confidence among lines whose object id text equals targetId and
            // whose type passes IsGoodObjectType. For example, matching lines with 0.4 and 0.7
            // give 0.7. The result stays -1 when the file is missing, has no object lines, or no
            // line matches.
            double confidence = -1;
            if (File.Exists(metadataFile))
            {
                TextReader tr = new StreamReader(metadataFile);
                string line = tr.ReadLine(); //version
                line = tr.ReadLine(); //frame size
                // A file that is empty or has only a version line ends here, without reading any
                // object lines.
                if (line != null)
                {
                    while ((line = tr.ReadLine()) != null)
                    {
                        TrainingObject trObject = TrainingObject.CreateFromString(line);
                        if ((trObject.ObjectID.ToString() == targetId) && IsGoodObjectType(trObject.ObjectType))
                        {
                            confidence = Math.Max(confidence, trObject.Confidence);
                        }
                    }
                }
                tr.Close();
            }
            return confidence;
        }

        public static int GetObjectType(UIIncident incident)
        {
            string clipFile = _cm.GetClipFileNameOnDisk(incident);
            string mdFile = GetMetadataFilePath(incident.Camera.ID.ToStringShort(), clipFile);
            return getObjectType(mdFile, incident.PrincipalActorID);
        }

        public static int GetObjectType(UITrainingIncident incident)
        {
            string mdFile = GetMetadataFilePath(incident.CameraID, incident.ClipName);
            return getObjectType(mdFile, incident.TargetID);
        }

        private static int getObjectType(string metadataFile, string targetId)
        {
            // Returns 0 when the file is missing or no line matches. The scan stops at the first
            // matching line with a good type. If every matching line has a bad type, the type of
            // the last one is returned, so the result can fail IsGoodObjectType.
            int objectType = 0;
            if (File.Exists(metadataFile))
            {
                TextReader tr = new StreamReader(metadataFile);
                string line = tr.ReadLine(); //version
                line = tr.ReadLine(); //frame size
                if (line != null)
                {
                    while ((line = tr.ReadLine()) != null)
                    {
                        TrainingObject trObject = TrainingObject.CreateFromString(line);
                        if (trObject.ObjectID.ToString() == targetId)
                        {
                            objectType = trObject.ObjectType;
                            if( IsGoodObjectType( objectType ) )
                            {
                                break;
                            }
                        }
                    }
                }
                tr.Close();
            }
            return objectType;
        }

        /// <summary>
        /// Gathers good-type objects from every *_objects.txt file in the camera's ObjectMetadata
        /// folder into one list. A missing folder is logged and gives an empty list.
        /// </summary>
        public static List<TrainingObject> GetAllTrainingObjects(string cameraId)
        {
            List<TrainingObject> trainingObjects = new List<TrainingObject>();
            string mdFolder = GetMetadataFolder(cameraId);
            if (!Directory.Exists(mdFolder))
            {
                _log.WriteError("GetAllTrainingObjects: metadata folder {0} not found", mdFolder);
                return trainingObjects;
            }

            string[] metadataFiles = Directory.GetFiles(mdFolder, "*" + _objectMetadataFileExtention);

            foreach (string mdFile in metadataFiles)
            {
                updateTrainingObjects(mdFile, trainingObjects);
            }
            return trainingObjects;
        }

        /// <summary>
        /// Reads only the metadata file for this incident's clip. A missing file gives an empty
        /// list with no log entry.
        /// </summary>
        public static List<TrainingObject> GetTrainingObjects(UITrainingIncident incident)
        {
            string clipName = incident.ClipName; //The name on disk contains _preview
            string mdFile = GetMetadataFilePath(incident.CameraID, clipName);
            List<TrainingObject> trainingObjects = new List<TrainingObject>();
            updateTrainingObjects(mdFile, trainingObjects);
            return trainingObjects;
        }

        /// <summary>
        /// Appends to the caller's list instead of returning a new one, so several files can be
        /// merged into one list. Each kept object is tagged with a clip name made from the metadata
        /// file name by RipTail on "_" plus ".mp4". Objects whose type fails IsGoodObjectType are
        /// dropped.
        /// </summary>
        private static void updateTrainingObjects(string metadataFile, List<TrainingObject> trainingObjects)
        {
            if (File.Exists(metadataFile))
            {
                string clipName = Path.GetFileName(metadataFile);
                Util.RipTail(ref clipName, "_"); //Clips on disk have base name, but without _preview.
                clipName += ".mp4";

                TextReader tr = new StreamReader(metadataFile);
                string line = tr.ReadLine(); //version
                line = tr.ReadLine(); //frame size
                if (line != null)
                {
                    while ((line = tr.ReadLine()) != null)
                    {
                        TrainingObject trObject = TrainingObject.CreateFromString(line);
                        if (IsGoodObjectType(trObject.ObjectType))
                        {
                            trObject.ClipName = clipName;
                            trainingObjects.Add(trObject);
                        }
                    }
                }
                tr.Close();
            }
        }

        public static List<FrameMetadata> GetFrameMetadata(string cameraId)
        {
            List<FrameMetadata> frameMetadata = new List<FrameMetadata>();
            string fdFolder = GetFrameMetadataFolder(cameraId);
            if (!Directory.Exists(fdFolder))
            {
                _log.WriteError("GetFrameMetadata: metadata folder {0} not found", fdFolder);
                return frameMetadata;
            }

            string[] metadataFiles = Directory.GetFiles(fdFolder, "*" + _frameMetadataFileExtention);
            foreach (string fdFile in metadataFiles)
            {
                updateFrameMetadata(fdFile, frameMetadata);
            }
            return frameMetadata;
        }

        /// <summary>
        /// Unlike the object reader, this one expects no frame-size line and filters nothing. Every
        /// line after the version becomes a FrameMetadata tagged with the derived clip name.
        /// </summary>
        private static void updateFrameMetadata(string metadataFile, List<FrameMetadata> frameMetadata)
        {
            string clipName = Path.GetFileName(metadataFile);
            Util.RipTail(ref clipName, "_"); //Clips on disk have base name, but without _preview.
            clipName += ".mp4";

            if (File.Exists(metadataFile))
            {
                TextReader tr = new StreamReader(metadataFile);
                string line = tr.ReadLine(); //version
                // A version line other than "1" after trimming rejects the whole file and adds
                // nothing. An empty file passes this check because line is null.
                if (line != null && line.Trim() != "1")
                {
                    _log.WriteError("GetFrameMetadata: Incorrect first line {0} in {1}", line, metadataFile);
                    tr.Close();
                    return;
                }

                while ((line = tr.ReadLine()) != null)
                {
                    FrameMetadata fd = FrameMetadata.CreateFromString(line);
                    fd.ClipName = clipName;
                    frameMetadata.Add(fd);
                }
                tr.Close();
            }
        }

        /// <summary>
        /// Maps clip file names to the frame size on the second line of each object metadata file.
        /// The size line must split on commas into exactly two parts; for example, "640,480" gives
        /// Width 640 and Height 480. Any other shape skips the file. When two files map to the same
        /// clip name, the later one overwrites the earlier.
        /// </summary>
        public static Dictionary<string, Size> GetClipFrameSizes(string cameraId)
        {
            Dictionary<string, Size> clipSizes = new Dictionary<string, Size>();
            string mdFolder = GetMetadataFolder(cameraId);
            if (!Directory.Exists(mdFolder))
            {
                _log.WriteError("GetClipFrameSizes: metadata folder {0} not found", mdFolder);
                return clipSizes;
            }

            string[] metadataFiles = Directory.GetFiles(mdFolder, "*" + _objectMetadataFileExtention);
            foreach (string mdFile in metadataFiles)
            {
                if (File.Exists(mdFile))
                {
                    TextReader tr = new StreamReader(mdFile);
                    string line = tr.ReadLine(); //version
                    line = tr.ReadLine(); //frame size
                    if (line != null)
                    {
                        string[] strs = line.Split(',');
                        if (strs.Length == 2)
                        {
                            Size size = new Size();
                            size.Width = Util.ParseIntNeutral(strs[0]);
                            size.Height = Util.ParseIntNeutral(strs[1]);

                            // Here RipTail runs on the full path, and GetFileName then strips the
                            // folder, so the dictionary key is a bare file name.
                            string clipName = mdFile;
                            Util.RipTail(ref clipName, "_"); //Clips on disk have base name, but without _preview.
                            clipName += ".mp4";
                            string clipFile = Path.GetFileName(clipName);

                            clipSizes[clipFile] = size;
                        }
                    }
                    tr.Close();
                }
            }
            return clipSizes;
        }

        /// <summary>
        /// Creates the camera folder and then its four subfolders, each only if it is missing.
        /// Calling it again changes nothing once they exist.
        /// </summary>
        public static void EnsureCameraFoldersExist(string cameraIdString)
        {
            string cameraFolder = Path.Combine(_teachFolder, cameraIdString);
            if (!Directory.Exists(cameraFolder))
            {
                Util.CreateDirectory(cameraFolder);
            }

            string clipFolder = Path.Combine(cameraFolder, _clipSubfolder);
            if (!Directory.Exists(clipFolder))
            {
                Util.CreateDirectory(clipFolder);
            }

            string metadataFolder = Path.Combine(cameraFolder, _objectMetadataSubfolder);
            if (!Directory.Exists(metadataFolder))
            {
                Util.CreateDirectory(metadataFolder);
            }

            string frameFolder = Path.Combine(cameraFolder, _frameMetadataSubfolder);
            if (!Directory.Exists(frameFolder))
            {
                Util.CreateDirectory(frameFolder);
            }

            string resultFolder = Path.Combine(cameraFolder, _resultSubfolder);
            if (!Directory.Exists(resultFolder))
            {
                Util.CreateDirectory(resultFolder);
            }
        }

        /// <summary>
        /// Adds or replaces the incident in memory, then rewrites both record files for its camera
        /// from the whole shared list. Null and invalid incidents are ignored. Both files are
        /// written from the same list in the same order, so line n of AlarmObject.txt and line n of
        /// AlarmInfo.txt describe the same incident.
        /// </summary>
        public static void RecordTrainingIncident(UITrainingIncident incident)
        {
            _log.WriteDebug("$$$ RecordTrainingIncident: incident {0}", incident != null ? incident.AlarmID : null);
            if (incident == null)
            {
                return;
            }

            if (!incident.IsValid())
            {
                _log.WriteVerbose("$$$ RecordTrainingIncident: incident {0} is not valid", incident.AlarmID);
                return;
            }

            // The key is ClipName + "_" + TargetID, so a second record for the same clip and
            // target replaces the first instead of adding a duplicate.
            string uniqueID = GetUniqueID(incident);

            if (_idToIncidentMap.ContainsKey(uniqueID))
            {
                //Remove it if it was there before. It could still be in the list, but with a different target ID
                _allTrainingData.Remove(_idToIncidentMap[uniqueID]);
            }
            _allTrainingData.Add(incident);
            _idToIncidentMap[uniqueID] = incident;

            //Record the object level info
            string alarmObjectFileName = makeAlarmObjectFileName(incident.CameraID);
            // A StreamWriter opened on a path overwrites the file, so each call writes the full
            // list rather than appending one line.
            TextWriter writerObject = new StreamWriter(alarmObjectFileName);
            foreach (UITrainingIncident tIncident in _allTrainingData)
            {
                writerObject.WriteLine(tIncident.ToAlarmObjectString());
            }
            writerObject.Close();

            //Record the secondary info such as comments and the yes/no response
            string alarmInfoFileName = makeAlarmInfoFileName(incident.CameraID);
            writerObject = new StreamWriter(alarmInfoFileName);
            foreach (UITrainingIncident tIncident in _allTrainingData)
            {
                writerObject.WriteLine(tIncident.ToAlarmInfoString());
            }
            writerObject.Close();
        }

        /// <summary>
        /// Rewrites both record files from the current shared list without changing the list. A
        /// camera without a teach folder is skipped silently.
        /// </summary>
        public static void UpdateTrainingIncidentRecords(string cameraId)
        {
            string cameraFolder = Path.Combine(_teachFolder, cameraId);
            if (!Directory.Exists(cameraFolder))
            {
                return;
            }

            _log.WriteDebug("$$$ UpdateTrainingIncidentRecords");
            string alarmObjectFileName = makeAlarmObjectFileName(cameraId);
            TextWriter writerObject = new StreamWriter(alarmObjectFileName);
            foreach (UITrainingIncident tIncident in _allTrainingData)
            {
                writerObject.WriteLine(tIncident.ToAlarmObjectString());
            }
            writerObject.Close();

            //Record the secondary info such as comments and the yes/no response
            string alarmInfoFileName = makeAlarmInfoFileName(cameraId);
            writerObject = new StreamWriter(alarmInfoFileName);
            foreach (UITrainingIncident tIncident in _allTrainingData)
            {
                writerObject.WriteLine(tIncident.ToAlarmInfoString());
            }
            writerObject.Close();
        }

        private static string makeAlarmObjectFileName(string cameraId)
        {
            return Path.Combine(_teachFolder, cameraId, _alarmObjectFileName);
        }

        private static string makeAlarmInfoFileName(string cameraId)
        {
            return Path.Combine(_teachFolder, cameraId, _alarmInfoFileName);
        }

        /// <summary>
        /// Return a list of alarms we've recorded so far
        /// </summary>
        public static List<UITrainingIncident> GetTrainingIncidents(string cameraId)
        {
            // The shared list is cleared before any check, so every early return hands back the
            // empty shared list. The object returned is the static list itself, which later calls
            // clear and refill.
            _allTrainingData.Clear();

            string cameraFolder = Path.Combine(_teachFolder, cameraId);
            if (!Directory.Exists(cameraFolder))
            {
                _log.WriteError("GetTrainingIncidents: folder {0} doesn't exist", cameraFolder);
                return _allTrainingData;
            }

            string clipFolder = GetClipFolder(cameraId);
            if (!Directory.Exists(clipFolder))
            {
                _log.WriteError("GetTrainingIncidents: clip folder {0} doesn't exist", clipFolder);
                return _allTrainingData;
            }

            string metadataFolder = GetMetadataFolder(cameraId);
            if (!Directory.Exists(metadataFolder))
            {
                _log.WriteError("GetTrainingIncidents: metadata folder {0} doesn't exist", metadataFolder);
                return _allTrainingData;
            }

            string alarmObjectFile = Path.Combine(cameraFolder, _alarmObjectFileName);
            if (!File.Exists(alarmObjectFile))
            {
                _log.WriteError("GetTrainingIncidents: alarm object file {0} doesn't exist", alarmObjectFile);
                return _allTrainingData;
            }

            string alarmInfoFile = Path.Combine(cameraFolder, _alarmInfoFileName);
            if (!File.Exists(alarmInfoFile))
            {
                _log.WriteError("GetTrainingIncidents: alarm info file {0} doesn't exist", alarmInfoFile);
                return _allTrainingData;
            }

            // Reached only when the camera, Clips and ObjectMetadata folders and both record files
            // exist.
            return readAlarmFiles(cameraId, alarmObjectFile, alarmInfoFile);
        }

        /// <summary>
        /// Works in two passes. The object file creates incidents keyed by unique id, and a later
        /// line replaces an earlier one with the same id. The info file then updates incidents by
        /// UniqueID; info lines with no matching incident are only logged. Finally, only valid
        /// incidents are copied into the shared list and map.
        /// </summary>
        private static List<UITrainingIncident> readAlarmFiles(string cameraId, string alarmObjectFile, string alarmInfoFile)
        {
            //Create a dictionary out of the objects...
            Dictionary<string, UITrainingIncident> idToIncidentMap = new Dictionary<string, UITrainingIncident>();
            TextReader tr = new StreamReader(alarmObjectFile);
            string line;
            while ((line = tr.ReadLine()) != null)
            {
                UITrainingIncident trIncident = UITrainingIncident.CreateFromString(line, cameraId);
                idToIncidentMap[GetUniqueID(trIncident)] = trIncident;
            }
            tr.Close();

            //...and update their no response, comment, etc.
            tr = new StreamReader(alarmInfoFile);
            while ((line = tr.ReadLine()) != null)
            {
                UITrainingIncidentInfo tInfo = new UITrainingIncidentInfo(line);
                if (idToIncidentMap.ContainsKey(tInfo.UniqueID))
                {
                    idToIncidentMap[tInfo.UniqueID].UpdateFromInfo(tInfo);
                }
                else
                {
                    _log.WriteVerbose("readAlrmFiles: training incident {0} not found", tInfo.AlarmID);
                }
            }
            tr.Close();

            //Now make sure the elements are in the list and dictionary
            _allTrainingData.Clear();
            _idToIncidentMap.Clear();
            foreach (UITrainingIncident trIncident in idToIncidentMap.Values)
            {
                string uniqueID = GetUniqueID(trIncident);
                // The map was cleared just above, so the ContainsKey check keeps the first
                // incident seen for each unique id.
                if (trIncident.IsValid() && !_idToIncidentMap.ContainsKey(uniqueID))
                {
                    _allTrainingData.Add(trIncident);
                    _idToIncidentMap[uniqueID] = trIncident;
                }
            }
            return _allTrainingData;
        }

        /// <summary>
        /// Example: a clip on disk named c42.mp4 and principal actor 7 give "c42_7".
        /// </summary>
        public static string GetUniqueID(UIIncident incident)
        {
            string clipFile = _cm.GetClipFileNameOnDisk(incident);
            return Path.GetFileNameWithoutExtension(clipFile) + "_" + incident.PrincipalActorID;
        }

        /// <summary>
        /// Uses ClipName as stored; for example, ClipName "c42.mp4" and TargetID "7" give
        /// "c42.mp4_7". This key indexes the shared map and is matched against the UniqueID of
        /// info-file lines.
        /// </summary>
        public static string GetUniqueID(UITrainingIncident incident)
        {
            return incident.ClipName + "_" + incident.TargetID;
        }

        /// <summary>
        /// The object metadata readers (confidence, object type and training objects) filter
        /// through this. The frame metadata and frame-size readers do not.
        /// </summary>
        public static bool IsGoodObjectType(int objectType)
        {
            //Until we have shadows working in the algo, ignore shadows (and object types 2-13 don't today exist)
            return (objectType == 1) || (objectType == 2);
        }

        /// <summary>
        /// Clears only the list. _idToIncidentMap keeps its entries until readAlarmFiles clears it.
        /// </summary>
        public static void ClearOldTrainingData()
        {
            _allTrainingData.Clear();
        }
        #endregion

        #region private and protected members 

        /// <summary>
        /// Shared across all callers. The list is the ordered content written to the record files,
        /// and the map indexes the same incidents by unique id so records can be replaced.
        /// </summary>
        static Dictionary<string, UITrainingIncident> _idToIncidentMap = new Dictionary<string, UITrainingIncident>();
        static List<UITrainingIncident> _allTrainingData = new List<UITrainingIncident>();

        /// <summary>
        /// Null until Initialize sets it.
        /// </summary>
        static string _teachFolder;
        /// <summary>
        /// Folder and file names under each camera folder. All readers and writers build their
        /// paths from these, so changing one moves where that data is read and written.
        /// </summary>
        static string _clipSubfolder = "Clips";
        static string _objectMetadataSubfolder = "ObjectMetadata";
        static string _frameMetadataSubfolder = "FrameMetadata";
        static string _resultSubfolder = "Knowledge";
        static string _alarmObjectFileName = "AlarmObject.txt";
        static string _alarmInfoFileName = "AlarmInfo.txt";
        static string _objectMetadataFileExtention = "_objects.txt";
        static string _frameMetadataFileExtention = "_frames.txt";

        /// <summary>
        /// Singletons fetched once, when the class's static fields are initialized.
        /// </summary>
        static ClipManager _cm = ClipManager.GetInstance();
        static Logger _log = Logger.GetInstance();

        #endregion
    }
}
