/*
 * Trains decision-tree filters that separate true-positive from false-positive alarms, one for day
 * and one for night data, and serializes them as MetadataFilter XML. Train checks that enough
 * labelled alarms exist, builds and splits the training data, then grows, prunes and scores a tree
 * for each side that status enables. It leaves the trees in _processorParametersDay and
 * _processorParametersNight, which GenerateMetadataFilterXML reads, so Train must run first. Each
 * tree node takes the attribute and threshold with the highest information gain, and
 * informationGain refines continuous thresholds by recursing on ever finer grids. The test helpers
 * run this pipeline on stored or generated data and write the filter, plus a text of calls
 * reproducing the data set, into the camera's result folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Allows user to specify TP and FP alarms. Then trains 
    /// and outputs Metadata filter xml.
    /// </summary>
    public partial class Trainer
    {
        #region tests

        /// <summary>
        /// Writes MakeTestData.txt, a list of AddTrainingAlarm, AddHuman, AddCar and AddFrame call
        /// lines plus a totals comment, reproducing the given data set. Only alarms whose clip
        /// occurs in frameMetadataList are emitted, at most one per clip. Only objects whose
        /// ObjectID matches a kept alarm's PrimaryActorID in the same clip become boxes.
        /// </summary>
        private static void generateMakeData(string cameraIdString, List<TrainingAlarm> alarms, List<FrameMetadata> frameMetadataList, List<TrainingObject> objects)
        {
            // Kept alarms indexed by PrimaryActorID, for matching objects; dictAlarms2 indexes the
            // same alarms by clip so a second alarm for a clip is rejected.
            Dictionary<int, TrainingAlarm> dictAlarms = new Dictionary<int, TrainingAlarm>();
            Dictionary<string, TrainingAlarm> dictAlarms2 = new Dictionary<string, TrainingAlarm>();
            Dictionary<string, bool> dictClips = new Dictionary<string, bool>();
            string text = "";
            string buff = "";
            int nAlarms = 0;
            int nFrames = 0;
            int nPed = 0;
            int nCars = 0;
            int nObjects = 0;

            // Set of clip names that have frame metadata; alarms outside it are dropped without
            // logging.
            foreach (FrameMetadata fm in frameMetadataList)
            {
                dictClips[fm.ClipName] = true;
            }


            foreach (TrainingAlarm alarm in alarms)
            {
                if (dictClips.ContainsKey(alarm.ClipName))
                {
                    int id = alarm.PrimaryActorID;
                    // A repeated actor ID is only logged; if its clip is new, the later alarm
                    // still gets in and replaces the earlier one in dictAlarms.
                    if (dictAlarms.ContainsKey(id))
                    {
                        _log.Write("Trainer.generateMakeData: apparently id {0} appears in more than one alarm.", id);
                    }
                    // The first alarm seen for a clip wins; later ones for that clip are logged
                    // and skipped entirely.
                    if (dictAlarms2.ContainsKey(alarm.ClipName))
                    {
                        _log.Write("Trainer.generateMakeData: apparently clip {0} appears in more than one alarm.", alarm.ClipName);
                    }
                    else
                    {
                        dictAlarms[id] = alarm;
                        dictAlarms2[alarm.ClipName] = alarm;
                        // IsTP is nullable, so null as well as false is written as "false".
                        string isTp = alarm.IsTP == true ? "true" : "false";
                        buff = string.Format("    AddTrainingAlarm(alarms, \"{0}\", {1}, {2});\r\n", alarm.ClipName, alarm.PrimaryActorID, isTp);
                        text += buff;
                        nAlarms++;
                    }
                }
            }

            // Frames are keyed as "clip|frameNo", e.g. clip "A" frame 12 gives "A|12"; each frame
            // starts with an empty object list, which only matched objects fill.
            Dictionary<string, FrameMetadata> dictFrames = new Dictionary<string, FrameMetadata>();
            Dictionary<string, List<TrainingObject>> dict2 = new Dictionary<string,List<TrainingObject>>();
            foreach (FrameMetadata fm in frameMetadataList)
            {
                string frameId = fm.ClipName + "|" + fm.FrameNo;
                dictFrames[frameId] = fm;
                dict2[frameId] = new List<TrainingObject>();
            }

            foreach (TrainingObject to in objects)
            {
                string frameId = to.ClipName + "|" + to.FrameNo;
                // An object is kept only if its frame is known, its ObjectID is a kept alarm's
                // actor ID, and that alarm belongs to the same clip.
                if (!dictFrames.ContainsKey(frameId))
                {
                    _log.Write("Trainer.generateMakeData: frameId: {0} appears in TrainingObject, but not found in frameMetadataList.", frameId);
                }
                else if (dictAlarms.ContainsKey((int)to.ObjectID))
                {
                    TrainingAlarm ta = dictAlarms[(int)to.ObjectID];
                    if (ta.ClipName == to.ClipName)
                    {
                        List<TrainingObject> toList = dict2[frameId];
                        toList.Add(to);
                    }
                }
            }

            foreach (string frameId in dict2.Keys)
            {
                List<TrainingObject> toList = dict2[frameId];
                // Frames without matched objects produce no AddFrame line, so nFrames counts only
                // frames that carry alarm actors.
                if (toList.Count <= 0)
                    continue;
                foreach (TrainingObject to in toList)
                {
                    if (to.ObjectType == HUMAN_CLASS_ID)
                    {
                        buff = string.Format("    AddHuman(boxes, \"{0}\", {1}, {2}, {3}, {4}, {5}, {6});\r\n", frameId, to.ObjectID, to.Left, to.Top, to.Width, to.Height, to.Confidence);
                        text += buff;
                        nPed++;
                        nObjects++;
                    }
                    else if (to.ObjectType == VEHICLE_CLASS_ID)
                    {
                        buff = string.Format("    AddCar(boxes, \"{0}\", {1}, {2}, {3}, {4}, {5}, {6});\r\n", frameId, to.ObjectID, to.Left, to.Top, to.Width, to.Height, to.Confidence);
                        text += buff;
                        nCars++;
                        nObjects++;
                    }
                    else
                    {
                        // Objects of any other class are logged and emit no box, though their
                        // frame is still written because its list was non-empty.
                        _log.Write("Trainer.generateMakeData: a Suspicious sneaked in: frameId: {0}, object: id: {1}, type: {2}",
                            frameId, to.ObjectID, to.ObjectType);
                    }
                }

                // The AddFrame line is written after that frame's box lines and carries the
                // frame's day flag.
                FrameMetadata fm = dictFrames[frameId];
                string isDay = fm.IsDay ? "true" : "false";
                buff = string.Format("    AddFrame(frames, \"{0}\", {1}, boxes);\r\n", frameId, isDay);
                text += buff;
                nFrames++;
            }

            buff = string.Format("    // Total alarms: {0}, frames: {1}, boxes: {2} (humans: {3}, cars: {4})\r\n", nAlarms, nFrames, nObjects, nPed, nCars);
            text += buff;

            // Output goes to the camera's result folder, the same folder innerTestTrain writes
            // Test.xml into.
            string resultFolder = TrainingHelper.GetResultFolder(cameraIdString);
            Util.StoreAnsiTextFile(resultFolder + @"\MakeTestData.txt", text);
        }

        /// <summary>
        /// Builds one alarm from clip, actor ID and label, with Use set to true so
        /// checkDataValidity counts it.
        /// </summary>
        private static void AddTrainingAlarm(List<TrainingAlarm> alarms, string clip, int i, bool isTP)
        {
            TrainingAlarm ta = new TrainingAlarm();
            ta.ClipName = clip;
            ta.PrimaryActorID = i;
            ta.IsTP = isTP;
            ta.Use = true;
            alarms.Add(ta);
        }

        /// <summary>
        /// Summarises results per clip by majority vote: each result of a clip adds 1 if IsTP and
        /// subtracts 1 otherwise. For example, results TP, TP, FP give +1 and the clip counts as a
        /// true positive, while TP, FP give 0 and the clip counts as unknown. Also stores the
        /// before and after counts in TpBefore, FpBefore, TpAfter and FpAfter.
        /// </summary>
        public string CreateFilterInfo(int tpBefore, int fpBefore, List<TrainingResult> trainingResults)
        {
            string descr = "";

            Dictionary<string, int> dict = new Dictionary<string,int>();
            int unknownAlarms = 0;
            foreach (TrainingResult r in trainingResults)
            {
                string clip = r.TrainingObject.ClipName;
                if (!dict.ContainsKey(clip))
                    dict[clip] = 0;

                dict[clip] += (r.IsTP ? 1 : -1);
            }

            TpAfter = 0;
            // Only clips with a positive sum count toward TpAfter; a zero sum is tallied as
            // unknown.
            foreach (int v in dict.Values)
            {
                if (v > 0)
                    TpAfter++;
                else if (v == 0)
                    unknownAlarms++;
            }
            int total = dict.Count;

            // FpAfter is every clip not counted as TP, so zero-sum clips appear both in FpAfter
            // and in the unknown count. With three clips summing to +2, 0 and -1, TpAfter is 1,
            // FpAfter is 2 and unknown is 1.
            FpAfter = total - TpAfter;

            // The timestamp is DateTime.Now formatted with the current culture, so the text varies
            // with machine settings.
            descr = string.Format("Created on {0}. Before: True Positives: {1}, False Positives: {2}.  After: True Positives: {3}, False Positives: {4}. Unknown {5}",
                DateTime.Now.ToString(), tpBefore, fpBefore, TpAfter, FpAfter, unknownAlarms);

            // The properties keep the values of the last call.
            TpBefore = tpBefore;
            FpBefore = fpBefore;
            return descr;
        }

        /// <summary>
        /// Runs the training test on whatever MakeData puts into three empty lists, instead of data
        /// loaded from files; TrainingHelper.Initialize runs first, as in TestFromFiles.
        /// </summary>
        public static void TestFromMakeData(string cameraIdString)
        {
            TrainingHelper.Initialize();
            List<TrainingAlarm> alarms = new List<TrainingAlarm>();
            List<TrainingObject> objects = new List<TrainingObject>();
            List<FrameMetadata> frameMetadataList = new List<FrameMetadata>();

            MakeData(alarms, frameMetadataList, objects);

            innerTestTrain(cameraIdString, alarms, frameMetadataList, objects);
        }

        /// <summary>
        /// Runs the training test on the camera's stored incidents, objects and frame metadata.
        /// </summary>
        public static void TestFromFiles(string cameraIdString)
        {
            TrainingHelper.Initialize();
            List<TrainingAlarm> alarms = new List<TrainingAlarm>();
            List<TrainingObject> objects = new List<TrainingObject>();
            List<FrameMetadata> frameMetadataList = new List<FrameMetadata>();

            List<UITrainingIncident> incidents = TrainingHelper.GetTrainingIncidents(cameraIdString);
            foreach (UITrainingIncident ti in incidents)
            {
                // Each incident's learned confidence is reset to -1 and its type re-initialised
                // before UseForIraining decides whether it becomes a training alarm.
                ti.LearnedConfidence = -1;
                ti.InitIncidentType();
                if (ti.UseForIraining)
                    alarms.Add(ti.CreateTrainingAlarm());
            }

            // Objects and frame metadata are loaded for the whole camera, not narrowed to the
            // selected alarms.
            objects = TrainingHelper.GetAllTrainingObjects(cameraIdString);
            frameMetadataList = TrainingHelper.GetFrameMetadata(cameraIdString);
            
            innerTestTrain(cameraIdString, alarms, frameMetadataList, objects);
        }

        /// <summary>
        /// Shared test body: trains, writes Test.xml with the resulting filter, then writes
        /// MakeTestData.txt from the same inputs.
        /// </summary>
        private static void innerTestTrain(string cameraIdString, List<TrainingAlarm> alarms, List<FrameMetadata> frameMetadataList, List<TrainingObject> objects)
        {
            Dictionary<string, Size> dict = new Dictionary<string, Size>();
            int countTpBefore = 0;
            int countFpBefore = 0;

            List<TrainingResult> trainingResults;
            TrainingStatus status;

            foreach (TrainingAlarm alarm in alarms)
            {
                // Every clip is given a fixed 1920x1080 frame size, whatever its real resolution.
                dict[alarm.ClipName] = new Size(1920, 1080);
                if (alarm.IsTP == true)
                    countTpBefore++;
            }
            // Alarms whose IsTP is not true, including null, count as false positives here,
            // whereas checkDataValidity ignores null labels.
            countFpBefore = alarms.Count - countTpBefore;

            Trainer t = GetInstance();
            // The returned code is not checked; on NotEnoughData from validation, trainingResults
            // comes back empty and the filter written below uses whatever processor parameters the
            // instance already holds.
            t.Train(alarms, objects, dict, frameMetadataList, out trainingResults, out status);
            string descr = t.CreateFilterInfo(countTpBefore, countFpBefore, trainingResults);

            string s = t.GenerateMetadataFilterXML(descr);
            string resultFolder = TrainingHelper.GetResultFolder(cameraIdString);
            Util.StoreAnsiTextFile(resultFolder + @"\Test.xml", s);

            // The make-data text is built from the same inputs and does not depend on the training
            // result.
            generateMakeData(cameraIdString, alarms, frameMetadataList, objects);
            descr = descr + " ";
        }


        #endregion


        /// <summary>
        /// Returns NotEnoughData with empty results when validation fails or when status enables
        /// neither filter; otherwise OK. Both out parameters are assigned before any return, so
        /// callers always get a non-null results list and status.
        /// </summary>
        public TrainingErrorCode Train
        (
            List<TrainingAlarm> alarms, 
            List<TrainingObject> objects,
            Dictionary<string, Size> clipToFrameSizeMap,
            List<FrameMetadata> frameMetadataList,
            out List<TrainingResult> trainingResults,
            out TrainingStatus status)
        {
            trainingResults = new List<TrainingResult>();
            TrainingErrorCode code = TrainingErrorCode.OK;
            status = new TrainingStatus();
            
            // Validation runs before the processor parameters are cleared, so a rejected call
            // leaves those from an earlier run untouched.
            code = checkDataValidity(alarms, objects, clipToFrameSizeMap);
            if (code != TrainingErrorCode.OK)
                return code;

            generateTrainingData
                (
                alarms,
                objects,
                clipToFrameSizeMap,
                frameMetadataList
                );

            // rearrange Metadata
            List<Metadata> tp_day, fp_day, tp_night, fp_night;
            // The four lists hold TP and FP metadata for day and night frames, and their counts
            // decide through status.SetFlags which filters are built.
            rearangeDayAndNightData(out tp_day, out fp_day, out tp_night, out fp_night);

            List<TrainingResult> dayTrainingResults = new List<TrainingResult>();
            List<TrainingResult> nightTrainingResults = new List<TrainingResult>();

            status.SetFlags(tp_day.Count(), fp_day.Count(), tp_night.Count(), fp_night.Count());

            // Cleared so that a filter not rebuilt in this run stays null instead of keeping an
            // earlier tree.
            _processorParametersDay = null;
            _processorParametersNight = null;

            // building trees for day and night
            if (status.IsDayFilter)
            {
                bool isForDay = true;
                // status.ErrorDay receives the error measured after pruning.
                buildTree(tp_day, fp_day, isForDay, out _processorParametersDay, out status.ErrorDay);
                // The report scores the tree against _tpMdataDay and _fpMdataDay, not against the
                // tp_day and fp_day lists given to buildTree.
                dayTrainingResults = generateReport(_tpMdataDay, _fpMdataDay, _processorParametersDay, objects);
            }


            if (status.IsNightFilter)
            {
                bool isForDay = false;
                buildTree(tp_night, fp_night, isForDay, out _processorParametersNight, out status.ErrorNight);
                nightTrainingResults = generateReport(_tpMdataNight, _fpMdataNight, _processorParametersNight, objects);
            }

            // When a filter is not enabled, its results list stays empty and its processor
            // parameters stay null.
            trainingResults = new List<TrainingResult>();
            trainingResults.AddRange(dayTrainingResults);
            trainingResults.AddRange(nightTrainingResults);

            // Success needs only one of the two filters; the other then keeps null parameters.
            if (status.IsDayFilter || status.IsNightFilter)
               return TrainingErrorCode.OK;

            return TrainingErrorCode.NotEnoughData;
        }




        /// <summary>
        /// Generate the xml for the MetadataFilter using the descriptions of the
        /// alarms as a filter description.
        /// </summary>
        /// <returns>A string representation of the xml for MetadataFilter.</returns>
        public string GenerateMetadataFilterXML(string description)
        {
            // The day and night trees come from the fields Train sets, so the XML reflects the
            // latest Train call.
            MetadataFilter metadataFilter = new MetadataFilter();
            metadataFilter.Info = createInfo(description);
            metadataFilter.PreprocessorParameters = _preprocessorParameters;
            metadataFilter.ProcessorParametersDay = _processorParametersDay;
            metadataFilter.ProcessorParametersNight = _processorParametersNight;

            string s = Util.SerializeObjectToXmlString(metadataFilter, false, false, null);
            // Do some cleaning to remove redundant xmlns
            string pattern = " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";
            // Only exact matches are removed: these namespace attributes in this order, and a
            // UTF-16 declaration followed by CRLF; any other form stays in the string.
            s = s.Replace(pattern, "");
            pattern = "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n";
            s = s.Replace(pattern, "");
            return s;
        }

        /// <summary>
        /// Counts only alarms with Use set and a non-null IsTP; both the true and the false count
        /// must reach MIN_NUM_POINTS. For example, 10 true and 2 false alarms fail whenever
        /// MIN_NUM_POINTS is above 2.
        /// </summary>
        private TrainingErrorCode checkDataValidity(List<TrainingAlarm> alarms, List<TrainingObject> objects, Dictionary<string, Size> clipToFrameSizeMap)
        {
            int numTPAlarms = 0;
            int numFPAlarms = 0;
            foreach (TrainingAlarm alarm in alarms)
            {
                if (alarm.Use)
                {
                    if (alarm.IsTP.HasValue && alarm.IsTP.Value)
                        numTPAlarms++;
                    else if (alarm.IsTP.HasValue && alarm.IsTP.Value == false)
                        numFPAlarms++;
                }
            }

            bool res = (numTPAlarms >= MIN_NUM_POINTS && numFPAlarms >= MIN_NUM_POINTS);
            if (res)
                return TrainingErrorCode.OK;
            return TrainingErrorCode.NotEnoughData;
        }

        /// <summary>
        /// Learns a tree, measures its error, prunes it in place and measures again. The out error
        /// is the post-pruning one; the pre-pruning error is only logged.
        /// </summary>
        private void buildTree(List<Metadata> tpMdata, List<Metadata> fpMdata, bool isForDay, out ProcessorParameters processorParameters, out ClassificationError error)
        {
            // build tree    
            processorParameters = learnDecisionTree(tpMdata, fpMdata, isForDay);

            // measure stage 1 error
            int[] tpClasses;
            int[] fpClasses;
            // The per-sample class arrays from classify are not used afterwards.
            error = classify(processorParameters, tpMdata, fpMdata, out tpClasses, out fpClasses);
            _log.Write("error on stage 1: {0} (fn: {1}  fp: {2})", error.Error, error.FNrate, error.FPrate);

            // prune
            pruneDecisionTree(processorParameters);
            
            // measure stage 2 error
            error = classify(processorParameters, tpMdata, fpMdata, out tpClasses, out fpClasses);
            _log.Write("error on stage 2: {0} (fn: {1}  fp: {2})", error.Error, error.FNrate, error.FPrate);
        }

        /// <summary>
        /// Creates an empty attribute.
        /// isEqualType, if true the attribute will contain ithreshold_set[] otherwise - dthreshold_set[] (a range btw[min..max] discretinized by 100)
        /// </summary>
        private Attribute createAttribute(List<Metadata> tpMdata, List<Metadata> fpMdata, string label, TreeAttribute attributeID, bool isEqualType)
        {
            Attribute attribute = new Attribute();
            attribute.label = label;
            attribute.ID = attributeID;
            attribute.isEqualType = isEqualType;
            if (!isEqualType)
            {
                attribute.dthreshold_set = new List<double>();
                // Maxima start at 0 and minima at double.MaxValue, so the scanned maximum never
                // falls below 0, even when every value is negative.
                double max_tp = 0;
                double max_fp = 0;
                double min_tp = double.MaxValue;
                double min_fp = double.MaxValue;
                // The label string, not attributeID, picks which Metadata field is scanned; an
                // unknown label throws ArgumentOutOfRangeException.
                switch (label)
                {
                    case "POSITION_X":
                        for (int j = 0; j < tpMdata.Count; j++)
                        {
                            max_tp = ((tpMdata[j].PositionX > max_tp) ? tpMdata[j].PositionX : max_tp);
                            min_tp = ((tpMdata[j].PositionX < min_tp) ? tpMdata[j].PositionX : min_tp);
                        }
                        for (int j = 0; j < fpMdata.Count; j++)
                        {
                            max_fp = ((fpMdata[j].PositionX > max_fp) ? fpMdata[j].PositionX : max_fp);
                            min_fp = ((fpMdata[j].PositionX < min_fp) ? fpMdata[j].PositionX : min_fp);
                        }
                        break;
                    case "POSITION_Y":
                        for (int j = 0; j < tpMdata.Count; j++)
                        {
                            max_tp = ((tpMdata[j].PositionY > max_tp) ? tpMdata[j].PositionY : max_tp);
                            min_tp = ((tpMdata[j].PositionY < min_tp) ? tpMdata[j].PositionY : min_tp);
                        }
                        for (int j = 0; j < fpMdata.Count; j++)
                        {
                            max_fp = ((fpMdata[j].PositionY > max_fp) ? fpMdata[j].PositionY : max_fp);
                            min_fp = ((fpMdata[j].PositionY < min_fp) ? fpMdata[j].PositionY : min_fp);
                        }
                        break;
                    case "HEIGHT":
                        for (int j = 0; j < tpMdata.Count; j++)
                        {
                            max_tp = ((tpMdata[j].Height > max_tp) ? tpMdata[j].Height : max_tp);
                            min_tp = ((tpMdata[j].Height < min_tp) ? tpMdata[j].Height : min_tp);
                        }
                        for (int j = 0; j < fpMdata.Count; j++)
                        {
                            max_fp = ((fpMdata[j].Height > max_fp) ? fpMdata[j].Height : max_fp);
                            min_fp = ((fpMdata[j].Height < min_fp) ? fpMdata[j].Height : min_fp);
                        }
                        break;
                    case "WIDTH":
                        for (int j = 0; j < tpMdata.Count; j++)
                        {
                            max_tp = ((tpMdata[j].Width > max_tp) ? tpMdata[j].Width : max_tp);
                            min_tp = ((tpMdata[j].Width < min_tp) ? tpMdata[j].Width : min_tp);
                        }
                        for (int j = 0; j < fpMdata.Count; j++)
                        {
                            max_fp = ((fpMdata[j].Width > max_fp) ? fpMdata[j].Width : max_fp);
                            min_fp = ((fpMdata[j].Width < min_fp) ? fpMdata[j].Width : min_fp);
                        }
                        break;
                    case "ASPECT_RATIO":
                        for (int j = 0; j < tpMdata.Count; j++)
                        {
                            max_tp = ((tpMdata[j].AspectRatio > max_tp) ? tpMdata[j].AspectRatio : max_tp);
                            min_tp = ((tpMdata[j].AspectRatio < min_tp) ? tpMdata[j].AspectRatio : min_tp);
                        }
                        for (int j = 0; j < fpMdata.Count; j++)
                        {
                            max_fp = ((fpMdata[j].AspectRatio > max_fp) ? fpMdata[j].AspectRatio : max_fp);
                            min_fp = ((fpMdata[j].AspectRatio < min_fp) ? fpMdata[j].AspectRatio : min_fp);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("wrong label");
                }
                // The range spans the TP and FP sets together.
                double max_n = ((max_tp > max_fp) ? max_tp : max_fp);
                double min_n = ((min_tp < min_fp) ? min_tp : min_fp);
                // The step is the range divided by ORIG_NUM_INTERVALS_FOR_THRESHOLD_SEARCH, and
                // exactly 99 thresholds are added, starting one step above the minimum. If that
                // constant were 100 and values ran from 0 to 200, the thresholds would be 2, 4,
                // ... 198 and never the bounds themselves.
                double interval = (max_n - min_n) / ORIG_NUM_INTERVALS_FOR_THRESHOLD_SEARCH;
                double t1 = min_n + interval;
                for (int j = 0; j < 99; j++)
                {
                    attribute.dthreshold_set.Add(t1);
                    t1 += interval;
                }
            }
            else
            {
                // For class attributes, the candidates are the distinct ClassID values seen in
                // either set.
                attribute.ithreshold_set = new List<int>();
                var classesSet_tp = new List<int>();
                for (int n = 0; n < tpMdata.Count; n++)
                {
                    classesSet_tp.Add(tpMdata[n].ClassID);
                }
                var classesSet_fp = new List<int>();
                for (int j = 0; j < fpMdata.Count; j++)
                {
                    classesSet_fp.Add(fpMdata[j].ClassID);
                }
                // Sorting and then dropping each element equal to its successor leaves each class
                // once, e.g. 3, 1, 3 becomes 1, 3.
                classesSet_tp.Sort();
                for (int i = 0; i < classesSet_tp.Count - 1;)
                {
                    if (classesSet_tp[i] == classesSet_tp[i + 1])
                    {
                        classesSet_tp.RemoveAt(i);
                    }
                    else i++;
                }
                classesSet_fp.Sort();
                for (int i = 0; i < classesSet_fp.Count - 1;)
                {
                    if (classesSet_fp[i] == classesSet_fp[i + 1])
                    {
                        classesSet_fp.RemoveAt(i);
                    }
                    else i++;
                }
                // Union keeps the TP classes first, then adds FP classes not already present: TP
                // 1, 3 and FP 1, 2 give 1, 3, 2.
                attribute.ithreshold_set = classesSet_tp.Union(classesSet_fp).ToList();
            }
            return attribute;
        }

        /// <summary>
        /// Returns the number of subjects that achieved the condition in the dataset (mdata) on the given threshold and attribute number  
        /// </summary>
        private int numObjectsForConditionSatisfied(List<Metadata> mdata, TreeAttribute attributeNum, double dthresh, int ithresh, bool isEqualType)  
        {
            // Counts items meeting the split condition: ClassID equal to ithresh for class
            // attributes, otherwise the attribute value at or above dthresh. Only one of the two
            // thresholds is read per call, chosen by isEqualType.
            int n = 0;
            bool isConditionSatisfied;
            foreach (var mD in mdata)
            {
                if (isEqualType)
                {
                    isConditionSatisfied = (mD.ClassID == ithresh);
                }
                else
                {
                    switch (attributeNum)
                    {
                        case TreeAttribute.POSITION_X:
                            // A value equal to the threshold meets the condition, so it falls on
                            // the same side as larger values.
                            isConditionSatisfied = (mD.PositionX >= dthresh);
                            break;

                        case TreeAttribute.POSITION_Y:
                            isConditionSatisfied = (mD.PositionY >= dthresh);
                            break;

                        case TreeAttribute.HEIGHT:
                            isConditionSatisfied = (mD.Height >= dthresh);
                            break;

                        case TreeAttribute.WIDTH:
                            isConditionSatisfied = (mD.Width >= dthresh);
                            break;

                        case TreeAttribute.ASPECT_RATIO:
                            isConditionSatisfied = (mD.AspectRatio >= dthresh);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("wrong label");
                    }
                }

                if (isConditionSatisfied)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Finds the threshold with the highest information gain for one attribute and returns it
        /// through the ref parameters. IG is the gain, dt the numeric threshold or it the class
        /// value, and d the direction: 1 when labelling the side that meets the condition as TP
        /// misclassifies less, otherwise -1. For continuous attributes it then recurses on a finer
        /// grid around dt. Both sets must be non-empty, because an empty set makes the starting
        /// entropy NaN. The argument order is FP before TP.
        /// </summary>
        private void informationGain(List<Metadata> fpMdata, List<Metadata> tpMdata, Attribute attribute, List<double> thresholds,
                                     ref double IG, ref double dt, ref int it, ref int d)
        {
            // computing for IG before split

            double ntp = tpMdata.Count;
            double nfp = fpMdata.Count;
            double ptp = ntp / (ntp + nfp);
            double pfp = nfp / (ntp + nfp);
            double I = -(ptp * Math.Log(ptp, 2)) - (pfp * Math.Log(pfp, 2));

            List<double> resArray = new List<double>();
            List<int> ifLArray = new List<int>();
            List<double> feCountArray = new List<double>();

            int iterations = 0;

            // Class attributes iterate their ithreshold_set and never read thresholds, which may
            // then be null; continuous ones iterate the given thresholds list.
            iterations = (attribute.isEqualType) ? attribute.ithreshold_set.Count : thresholds.Count;

            for (int j = 0; j < iterations; j++)
            {
                double threshold_d = 0;
                int threshold_i = 0;
                if (attribute.isEqualType)
                {
                    threshold_i = attribute.ithreshold_set[j];
                }
                else
                {
                    threshold_d = thresholds[j];
                }
                // ntplt and nfplt count items that meet the condition, and ntpge and nfpge count
                // the rest.
                double ntplt = numObjectsForConditionSatisfied(tpMdata, attribute.ID, threshold_d, threshold_i, attribute.isEqualType);
                double ntpge = ntp - ntplt;
                double nfplt = numObjectsForConditionSatisfied(fpMdata, attribute.ID, threshold_d, threshold_i, attribute.isEqualType);
                double nfpge = nfp - nfplt;

                // pc1 is the TP share of the side meeting the condition, pc1hat the TP share of
                // the other side, and pi1 the share of all items meeting it. Math.Max with 1
                // avoids division by zero for an empty side. In the 4/4 example, with 4 TP and 1
                // FP meeting the condition, pc1 = 0.8, pc1hat = 0 and pi1 = 0.625.
                double pc1 = ntplt / Math.Max(ntplt + nfplt, 1);
                double pc2 = 1 - pc1;
                double pc1hat = ntpge / Math.Max(ntpge + nfpge, 1);
                double pc2hat = 1 - pc1hat;
                double pi1 = (ntplt + nfplt) / Math.Max(ntp + nfp, 1);
                double pi2 = 1 - pi1;

                // computing for IG after split
                double e1 = 0;
                double e2 = 0;
                // Zero probabilities are skipped because Log(0) would produce NaN; a pure side has
                // entropy 0. In the example e1 is about 0.722 and e2 is 0, so IA is about 0.451
                // and the gain about 0.549.
                if (pc1 > 0 && pc2 > 0)
                    e1 = (-pc1 * Math.Log(pc1, 2)) - (pc2 * Math.Log(pc2, 2));
                if (pc1hat > 0 && pc2hat > 0)
                    e2 = -pc1hat * Math.Log(pc1hat, 2) - pc2hat * Math.Log(pc2hat, 2);
                double IA = e1 * pi1 + e2 * pi2;

                resArray.Add(I - IA);

                // IA2 is the error rate when the side meeting the condition is labelled TP, namely
                // its FPs plus the other side's TPs; IA3 is the error rate when it is labelled FP.
                // In the example IA2 = 0.125 and IA3 = 0.875, so isL is 1.
                double IA2 = pc2 * pi1 + pc1hat * pi2;
                double IA3 = pc1 * pi1 + pc2hat * pi2;
                int isL;
                if (IA2 < IA3)
                {
                    isL = 1;
                }
                else
                {
                    isL = -1;
                }
                ifLArray.Add(isL);
                feCountArray.Add(Math.Min(IA2, IA3));
            }

            // The strict comparison keeps the first threshold on exact ties.
            IG = double.MinValue;
            int imax = 0;
            for (int j = 0; j < resArray.Count; j++)
            {
                if (resArray[j] > IG)
                {
                    IG = resArray[j];
                    imax = j;
                }
            }

            if (!attribute.isEqualType)
            {
                // For continuous attributes, near-ties within a relative 1e-8 of the best gain are
                // collected.
                List<int> gainMaximumThresholds = new List<int>();
                for (int j = 0; j < resArray.Count; j++)
                    if (resArray[j] > 0.99999999 * IG)
                        gainMaximumThresholds.Add(j);

                if (gainMaximumThresholds.Count > 1)
                {
                    HashSet<int> isLChanged = new HashSet<int>();
                    double dtr1 = double.MaxValue;
                    double dtro = double.MinValue;

                    // Among near-ties, the threshold is taken at the extreme that matches the best
                    // direction: the smallest one when the direction is 1, the largest otherwise.
                    int d1 = ifLArray[imax];
                    for (int j = 0; j < gainMaximumThresholds.Count; j++)
                    {
                        int maxIndex = gainMaximumThresholds[j];
                        isLChanged.Add(ifLArray[maxIndex]);
                        if (d1 == 1)
                        {
                            if (thresholds[maxIndex] < dtr1)
                            {
                                dtr1 = thresholds[maxIndex];
                                imax = maxIndex;
                            }
                        }
                        else
                        {
                            if (thresholds[maxIndex] > dtro)
                            {
                                dtro = thresholds[maxIndex];
                                imax = maxIndex;
                            }
                        }
                    }
                    // When the tied thresholds disagree in direction, dt becomes 0, while IG and d
                    // still come from the chosen index.
                    if (isLChanged.Count == 1)
                    {
                        dt = thresholds[imax];
                    }
                    else
                    {
                        dt = 0;
                    }
                }
                else
                {
                    dt = thresholds[imax];
                }
            }
            else
            {
                it = attribute.ithreshold_set[imax];
            }
            // IG and d are re-read at imax because the tie handling may have moved it away from
            // the first maximum.
            IG = resArray[imax];

            d = ifLArray[imax];

            // recursion
            if (!attribute.isEqualType)
            {
                // ddt is the current grid step, and coef is its ratio to the span of the
                // attribute's original grid; refining continues while this ratio exceeds
                // THRESHOLD_PRECISION. The grid needs at least two thresholds here.
                double ddt = thresholds[1] - thresholds[0];
                double coef = ddt / (attribute.dthreshold_set[attribute.dthreshold_set.Count - 1] - attribute.dthreshold_set[0]);
                if (coef > THRESHOLD_PRECISION)
                {
                    // The new grid has 2*N+1 points, N being NUM_INTERVALS_FOR_THRESHOLD_SEARCH,
                    // starting at dt - ddt in steps of ddt/N, so it covers dt - ddt to dt + ddt.
                    // With N = 10 and a step of 2 around dt = 50, it runs 48, 48.2, ... 52, and
                    // each level shrinks the step tenfold. The recursive call overwrites IG, dt
                    // and d with the refined result.
                    int numintervals = 2 * NUM_INTERVALS_FOR_THRESHOLD_SEARCH + 1;
                    double newinterval = ddt / Convert.ToDouble(NUM_INTERVALS_FOR_THRESHOLD_SEARCH);
                    List<double> newthresholds = new List<double>();
                    double t1 = dt - ddt;
                    for (int i = 0; i < numintervals; i++)
                    {
                        newthresholds.Add(t1);
                        t1 += newinterval;
                    }
                    informationGain(fpMdata, tpMdata, attribute, newthresholds, ref IG, ref dt, ref it, ref d);
                }
            }
        }

        /// <summary>
        /// Creates a node with a decision for objets either belong to tpMdata or fpMdata.
        /// Also supplies two preconditions for exact true positives and exact true negatives.
        /// </summary>
        private ProcessorParameters classTpDecisionNode(int classID)
        {
            // Builds a node without children that tests equality with classID and has IsCh2ForTP
            // set to 1; it advances the shared _nodeID counter.
            _nodeID++;
            return new ProcessorParameters { Ch1 = null, Ch2 = null, DoesErrorDecrease = false, isEqualType = true, ithreshold = classID, Value = classID.ToString(), IsCh2ForTP = 1, Parameter = 2 };
        }

        /// <summary>
        /// Creates a node of the tree. Fp and Tp sets are split with threshold st Information Gain is max.
        /// </summary>
        private ProcessorParameters newDecisionNode(List<Metadata> fpMdata, List<Metadata> tpMdata, List<Attribute> attributes)

        {
            // The counter advances even when null is returned, so node Ids need not be
            // consecutive.
            _nodeID++;
            ProcessorParameters node = new ProcessorParameters();
            // No split is attempted once either set is empty, which also keeps informationGain
            // away from its NaN case.
            if (!fpMdata.Any() || !tpMdata.Any())
            {
                node = null;
                return node;
            }
            var IGs = new List<double>();    
            var dthresholdOptimals = new List<double>();
            var ithresholdOptimals = new List<int>();
            var ifLs = new List<int>();
            double IG = 0.0;
            double dtmp = 0.0;
            int itmp = 0;
            int iflmp = 0;
            double IGmax = double.MinValue;
            int imax = 0;
            int imaxforarr = -1;
            int imaxforarrInt = -1;
            // dtmp and itmp carry over from one attribute to the next, but each is read only for
            // attributes of the matching type.
            for (int it = 0; it < attributes.Count; it++)
            {
                List<double> thresholds = attributes[it].dthreshold_set;
                informationGain(fpMdata, tpMdata, attributes[it], thresholds, ref IG, ref dtmp, ref itmp, ref iflmp);
                // A threshold is appended to the list for its type only when a new overall maximum
                // appears, so the last entry of the winner's type belongs to the winner;
                // imaxforarr and imaxforarrInt index that last entry. The strict comparison keeps
                // the earlier attribute on equal gain.
                if (IG > IGmax)
                {
                    IGmax = IG;
                    imax = it;
                    if (attributes[it].isEqualType)
                    {
                        ithresholdOptimals.Add(itmp);
                        imaxforarrInt++;
                    }
                    else
                    {
                        dthresholdOptimals.Add(dtmp);
                        imaxforarr++;
                    }
                }
                IGs.Add(IG);
                ifLs.Add(iflmp);
            }
            // A gain not above MIN_ACCEPTABLE_GAIN yields null, which ends the branch; the node's
            // children are not set here.
            if (IGmax > MIN_ACCEPTABLE_GAIN)
            {
                node.Parameter = (int)attributes[imax].ID;
                node.isEqualType = attributes[imax].isEqualType;
                if (!attributes[imax].isEqualType)
                {
                    node.dthreshold = dthresholdOptimals[imaxforarr];
                    node.Value = dthresholdOptimals[imaxforarr].ToString();
                }
                else
                {
                    node.ithreshold = ithresholdOptimals[imaxforarrInt];
                    node.Value = ithresholdOptimals[imaxforarrInt].ToString();
                }
                node.Id = _nodeID;
                // IsCh2ForTP is 1 when the winning split's direction is positive, that is, when
                // the side meeting the condition is better labelled TP.
                if (ifLs[imax] > 0)
                {
                    node.IsCh2ForTP = 1;
                }
                else { node.IsCh2ForTP = 0; }
                logDebug("Added " + node.Parameter + " node with info gain =" + IGmax + ". Used fpMdata: " + fpMdata.Count  
                                    + ", tpMdata: " + tpMdata.Count + ", attributes: " + attributes.Count );
            }
            else
            {
                node = null;
            }
            return node;
        }
    }

}
