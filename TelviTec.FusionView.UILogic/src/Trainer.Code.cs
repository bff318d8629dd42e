/*
 * Trains decision trees that sort alarm bounding boxes into true and false positives, and also
 * provides a list-backed map keyed by RuleGroupID. generateTrainingData turns usable alarms and
 * their primary-actor boxes into frame-relative Metadata, split into day/night and TP/FP lists. It
 * fills the class counters and may rescale box sizes by a fitted height-versus-row line.
 * learnDecisionTree reads those counters through checkClassPresence, builds a first node with
 * newDecisionNode and calls splitLeaves repeatedly, each pass adding children under the current
 * leaves, while classify and classifyMdata score the tree after every pass. pruneDecisionTree
 * drops children flagged as not lowering the error, and generateReport reuses classify to label
 * each training object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView.UILogic
{
	#region Trainer
    public partial class Trainer
    {
        /// <summary>
        /// Static, so one counter is shared by every Trainer instance; learnDecisionTree sets it
        /// back to 0 at the start of each tree.
        /// </summary>
        private static int _nodeID = 0;

        // Creates two new branches of the tree (CH1 and CH2) with new terminating nodes
        // Output: 
        // numNodesAdded reports the number of added branches
        private void splitLeaves(ProcessorParameters tree, List<Metadata> fpMdata, List<Metadata> tpMdata, List<Attribute> attributes, ref int numNodesAdded)
        {
            // A null node is how the recursion below reaches a missing child, and a branch with no
            // TPs or no FPs is not split further; both report zero added nodes.
            if (tree == null || fpMdata.Count == 0 || tpMdata.Count == 0)
            {
                numNodesAdded = 0;
                return;
            }
            // Classify input metadata arrays with the provided decision tree
            // Assign array L with result of classification (+1 or -1)

            var processorParamCopy = new ProcessorParameters();
            // The copy keeps this node's test and leaf polarity but has no children, so classify
            // labels each item by this single comparison, and the result is the error of treating
            // this node as a leaf.
            processorParamCopy.Parameter = tree.Parameter;
            processorParamCopy.Value = tree.Value;
            processorParamCopy.IsCh2ForTP = tree.IsCh2ForTP;
            processorParamCopy.Id = tree.Id;
            processorParamCopy.Ch1 = null;
            processorParamCopy.Ch2 = null;
            processorParamCopy.isEqualType = tree.isEqualType;
            if (tree.isEqualType)
            {
                processorParamCopy.ithreshold = tree.ithreshold;
                logDebug("Attribute " + processorParamCopy.Parameter + " threshold " + processorParamCopy.ithreshold + " id " + processorParamCopy.Id);
            }
            else
            {
                processorParamCopy.dthreshold = tree.dthreshold;
                logDebug("Attribute " + processorParamCopy.Parameter + " threshold " + processorParamCopy.dthreshold + " id " + processorParamCopy.Id);
            }
            int[] L_tp;
            int[] L_fp;
            // This before-split error is measured only on the subset that reached this node, and
            // is the baseline the new children are compared against.
            var classificationErrorBeforeSplit = classify(processorParamCopy, tpMdata, fpMdata, out L_tp, out L_fp);

            // Split metaRight to metaRight1 and metaRight2
            var metaRight1 = new List<Metadata>(); // TPs after split for CH2 branch
            var metaRight2 = new List<Metadata>(); // FPs after split for CH2 branch
            var metaLeft2 = new List<Metadata>(); // FPs after split for ch1 branch
            var metaLeft1 = new List<Metadata>(); // TPs after split for ch1 branch

            // Both arms route the same way. For a childless node, classifyMdata gives +1 to an
            // item meeting the condition when IsCh2ForTP is 1 and -1 otherwise. Items meeting the
            // condition therefore land in the Right (Ch2) lists and the rest in the Left (Ch1)
            // lists. Example: with IsCh2ForTP 0, HEIGHT 0.3 >= 0.25 gives il 1 and label -1, which
            // the else arm sends to metaRight.
            if(processorParamCopy.IsCh2ForTP == 1)
            {
                for(int i=0;i<fpMdata.Count;i++)
                {
                    if(L_fp[i]==1)
                    {
                        metaRight2.Add(fpMdata[i]);
                    }
                }
                for(int i=0;i<tpMdata.Count;i++)
                {
                    if(L_tp[i]==1)
                    {
                        metaRight1.Add(tpMdata[i]);
                    }
                }
                for(int i=0;i<fpMdata.Count;i++)
                {
                    if(L_fp[i]==-1)
                    {
                        metaLeft2.Add(fpMdata[i]);
                    }
                }
                for(int i=0;i<tpMdata.Count;i++)
                {
                    if(L_tp[i]==-1)
                    {
                        metaLeft1.Add(tpMdata[i]);
                    }
                }
            }
            else
            {
                for(int i=0;i<fpMdata.Count;i++)
                {
                    if(L_fp[i]==1)
                    {
                        metaLeft2.Add(fpMdata[i]);
                    }
                }
                for(int i=0;i<tpMdata.Count;i++)
                {
                    if(L_tp[i]==1)
                    {
                        metaLeft1.Add(tpMdata[i]);
                    }
                }
                for(int i=0;i<fpMdata.Count;i++)
                {
                    if(L_fp[i]==-1)
                    {
                        metaRight2.Add(fpMdata[i]);
                    }
                }
                for(int i=0;i<tpMdata.Count;i++)
                {
                    if(L_tp[i]==-1)
                    {
                        metaRight1.Add(tpMdata[i]);
                    }
                }
            }

            // Finish tree percolation if split gives an empty branch (recursion termination option)
            if ((metaLeft2.Count == 0 && metaLeft1.Count == 0) || (metaRight2.Count == 0 && metaRight1.Count == 0))
            {
                numNodesAdded = 0;
                return;
            }
            // Finish tree percolation if the split gives too small cluster (recursion termination option)
            if ((metaLeft2.Count + metaLeft1.Count < MIN_NUM_POINTS) || (metaRight2.Count + metaRight1.Count < MIN_NUM_POINTS))
            {
                numNodesAdded = 0;
                return;
            }

            // Split lower branches or add new nodes
            if (tree.Ch2 == null && tree.Ch1 == null)
            {
                numNodesAdded = 0;

                // Add new nodes if possible and calculate classification rate after (and before) their adding
                tree.Ch1 = newDecisionNode(metaLeft2, metaLeft1, attributes);
                if (tree.Ch1 != null)
                {
                    numNodesAdded++;
                    int[] L_tp3ch1, L_fp3ch1;
                    // This node, now with its new child, is re-run on its own subset.
                    // DoesErrorDecrease records whether the error stayed at or below the
                    // before-split value (a tie counts as true), and pruneNode reads that flag.
                    var classificationErrorCh1 = classify(tree, tpMdata, fpMdata, out L_tp3ch1, out L_fp3ch1);
                    if(classificationErrorCh1.Error > classificationErrorBeforeSplit.Error)
                    {
                        tree.Ch1.DoesErrorDecrease = false;
                    }
                    else
                    {
                        tree.Ch1.DoesErrorDecrease = true;
                    }
                }

                tree.Ch2 = this.newDecisionNode(metaRight2, metaRight1, attributes);
                if (tree.Ch2 != null)
                {
                    numNodesAdded++;
                    int[] L_tp2ch1, L_fp2ch1;
                    // Ch2's check runs with Ch1 already attached, so its error reflects both new
                    // children rather than Ch2 alone.
                    var classificationErrorCh2 = classify(tree, tpMdata, fpMdata, out L_tp2ch1, out L_fp2ch1);
                    if(classificationErrorCh2.Error > classificationErrorBeforeSplit.Error)
                    {
                        tree.Ch2.DoesErrorDecrease = false;
                    }
                    else
                    {
                        tree.Ch2.DoesErrorDecrease = true;
                    }
                }
            }
            else // split lower branches
            {
                // Left subsets go to Ch1 and Right subsets to Ch2, mirroring the routing above;
                // the two counts are summed so the caller can tell whether any leaf grew.
                int numNodesAdded_left = 0;
                splitLeaves(tree.Ch1, metaLeft2, metaLeft1, attributes, ref numNodesAdded_left);
                int numNodesAdded_right = 0;
                splitLeaves(tree.Ch2, metaRight2, metaRight1, attributes, ref numNodesAdded_right);
                numNodesAdded = numNodesAdded_left + numNodesAdded_right;
                return;
            }
        }
        private TrainingErrorCode preprocessData(List<TrainingAlarm> alarms, 
                                                 List<TrainingObject> objects,
                                                 Dictionary<string, Size> clipToFrameSizeMap,
                                                out List<Metadata> tpMdata, out List<Metadata> fpMdata)
        {
            var prepParameters = new PreprocessorParameters();
            tpMdata = new List<Metadata>();
            fpMdata = new List<Metadata>();
            return TrainingErrorCode.NotEnoughData;
        }
        private void generateTrainingData(List<TrainingAlarm> alarms, 
                                          List<TrainingObject> objects,
                                          Dictionary<string, Size> clipToFrameSizeMap,
                                          List<FrameMetadata> frameMetadataList)
        {
            var prepParameters = new PreprocessorParameters();
            // Each call starts from empty day/night TP/FP lists and zeroed class counters, so data
            // from an earlier call is discarded.
            _tpMdataDay = new List<Metadata>(); 
            _fpMdataDay = new List<Metadata>();
            _tpMdataNight = new List<Metadata>();
            _fpMdataNight = new List<Metadata>();
            // Counts TP human boxes only, day and night together; it sizes the arrays for the
            // normalization fit below.
            var humanObjCounter = 0;
          
            _numDayHumans = 0;
            _numNightHumans = 0;
            _numDayVehicles = 0;
            _numNightVehicles = 0;

            _log.Write("Total alarms: {0}, frames: {1}, boxes: {2}, clips: {3}", alarms.Count, frameMetadataList.Count, objects.Count, clipToFrameSizeMap.Count);
            int nonUsableAlarms = 0, neitherDayNorNight = 0, numOfAcceptedBoxes = 0;
            // An alarm contributes only if it is marked for use and labelled TP or FP. Its day or
            // night state comes from the first frame of the same clip that reports any human,
            // vehicle or suspicious object.
            foreach (var alarm in alarms)
            {
                if (!alarm.Use || !alarm.IsTP.HasValue)
                {
                    nonUsableAlarms++;
                    continue;
                }
                bool? isDay = null;
                foreach (var frame in frameMetadataList)
                {
                    // The loop stops at the first such frame even when its IsDay is null, so a
                    // later frame of the clip is never consulted.
                    if (frame.ClipName.Equals(alarm.ClipName) && frame.NoHumans + frame.NoVehicles + frame.NoSuspecious > 0)
                    {
                        isDay = frame.IsDay;
                        if (isDay != null)
                        {
                            break;
                        }
                        _log.WriteError("$$$ no frame metadata or no objects in frame metadata for alarm" + alarm.ClipName);
                        break;
                    }
                }
                // Alarms whose clip has no qualifying frame, or whose first qualifying frame has
                // no day flag, are counted and skipped.
                if (isDay == null)
                {
                    neitherDayNorNight++;
                    continue;
                }
                foreach (var trainingObject in objects)
                {
                    // Only the alarm's primary actor within its clip becomes training data; if
                    // several objects match the same clip and ID, each adds a box.
                    if (trainingObject.ClipName.Equals(alarm.ClipName) && trainingObject.ObjectID == alarm.PrimaryActorID)
                    {
                        if (!clipToFrameSizeMap.ContainsKey(trainingObject.ClipName))
                        {
                            _log.WriteError("$$$ clipToFrameSizeMap doesn't contain key {0}. Skipping object {1}", trainingObject.ClipName, trainingObject.ObjectID);
                            continue;
                        }
                        numOfAcceptedBoxes++;
                        var clipFrameSize = clipToFrameSizeMap[trainingObject.ClipName];
                        double targetX = Convert.ToDouble(clipFrameSize.Width);
                        double targetY = Convert.ToDouble(clipFrameSize.Height);

                        // A non-positive frame size aborts the whole run with an exception rather
                        // than skipping the box, since every coordinate below is divided by it.
                        if (targetX <= 0 || targetY <= 0)
                        {
                            String message = UIText.Format("ErrInvalidFrameResolution", targetX, targetY);
                            throw new Exception(message);
                        }
                        // Coordinates become fractions of the frame: PositionX is the box centre
                        // and PositionY its bottom edge. Example: a 640x480 frame with a box at
                        // left 100, top 120, 64 wide and 96 high gives Width 0.1, Height 0.2,
                        // PositionX 0.20625, PositionY 0.45 and AspectRatio 2.
                        var metadataObj = new Metadata();
                        metadataObj.ClassID = trainingObject.ObjectType;
                        metadataObj.Width = Convert.ToDouble(trainingObject.Width)/targetX;
                        metadataObj.Height = Convert.ToDouble(trainingObject.Height)/targetY;
                        metadataObj.PositionX = Convert.ToDouble(trainingObject.Left)/targetX + 0.5*metadataObj.Width;
                        metadataObj.PositionY = Convert.ToDouble(trainingObject.Top)/targetY + metadataObj.Height;
                        metadataObj.Confidence = trainingObject.Confidence;
                        metadataObj.AspectRatio = metadataObj.Height/metadataObj.Width;
                        // ObjId is the object's position in objects, which fillTrainingResults
                        // uses to find the original object again; IndexOf returns the first equal
                        // entry.
                        metadataObj.ObjId = objects.IndexOf(trainingObject);

                        // The class counters include FP boxes as well as TP ones, while
                        // humanObjCounter counts TP humans only; checkClassPresence reads these
                        // counters later.
                        if (isDay.Value)
                        {
                            if (alarm.IsTP.Value)
                            {
                                _tpMdataDay.Add(metadataObj);
                                if (metadataObj.ClassID == HUMAN_CLASS_ID)
                                {
                                    humanObjCounter++;
                                }
                            }
                            else
                            {
                                _fpMdataDay.Add(metadataObj);
                            }
                            if (metadataObj.ClassID == HUMAN_CLASS_ID)
                            {
                                _numDayHumans++;
                            }
                            else if (metadataObj.ClassID == VEHICLE_CLASS_ID)
                            {
                                _numDayVehicles++;
                            }
                        }
                        else
                        {
                            if (alarm.IsTP.Value)
                            {
                                if (metadataObj.ClassID == HUMAN_CLASS_ID)
                                {
                                    humanObjCounter++;
                                }
                                _tpMdataNight.Add(metadataObj);
                            }
                            else
                            {
                                _fpMdataNight.Add(metadataObj);
                            }
                            if (metadataObj.ClassID == HUMAN_CLASS_ID)
                            {
                                _numNightHumans++;
                            }
                            else if (metadataObj.ClassID == VEHICLE_CLASS_ID)
                            {
                                _numNightVehicles++;
                            }
                        }
                    }
                }
            }

            // Training needs both classes, so if there is no TP box or no FP box at all the run
            // stops with an exception.
            if (_tpMdataDay.Count() + _tpMdataNight.Count() == 0)
            {
                throw new ArgumentNullException("no tp data");
            }
            if (_fpMdataDay.Count() + _fpMdataNight.Count() == 0)
            {
                throw new ArgumentNullException("no fp data");
            }
            _log.Write("acceptedBoxes: {0}, nonUsable: {1}, neitherDayNorNight: {2}", numOfAcceptedBoxes, nonUsableAlarms, neitherDayNorNight);
            _log.Write(" day: number tp data={0} number fp data={1}. night: number tp data={2} number fp data={3}. number of day humans={4}",
                      _tpMdataDay.Count().ToString(), _fpMdataDay.Count().ToString(), _tpMdataNight.Count().ToString(), _fpMdataNight.Count().ToString(), humanObjCounter);

            // Normalization
            double A = 0, B = 1;
            // The fit models TP human box height x as a line A*y + B of the bottom row y, weighted
            // by confidence. It runs only with more than MIN_NUM_POINTS such boxes; otherwise no
            // box is rescaled and the stored A 0 and B 1 describe a constant factor of 1.
            if (humanObjCounter > MIN_NUM_POINTS)
            {
                double[] x = new double[humanObjCounter];
                double[] y = new double[humanObjCounter];
                double[] conf = new double[humanObjCounter];
                double[,] Phi = new double[2, humanObjCounter];
                double[,] M = new double[2, 2];
                double[] S = new double[2];

                // Day TP humans are copied first, then night ones. The total equals
                // humanObjCounter because that counter was incremented for exactly these boxes, so
                // k_x never runs past the arrays.
                int k_x = 0;
                foreach (var mp in _tpMdataDay)
                {
                    if (mp.ClassID == HUMAN_CLASS_ID)
                    {
                        x[k_x] = mp.Height;
                        y[k_x] = mp.PositionY;
                        conf[k_x] = mp.Confidence;
                        k_x++;
                    }
                }
                foreach (var mn in _tpMdataNight)
                {
                    if (mn.ClassID == HUMAN_CLASS_ID)
                    {
                        x[k_x] = mn.Height;
                        y[k_x] = mn.PositionY;
                        conf[k_x] = mn.Confidence;
                        k_x++;
                    }
                }

                // Phi holds the weighted basis rows (c*y, c). The sums below therefore form the
                // weighted normal equations M*[A,B] = S, with M = [[Σc·y², Σc·y], [Σc·y, Σc]] and
                // S = [Σc·y·x, Σc·x].
                for (int i = 0; i < humanObjCounter; i++)
                {
                    Phi[0, i] = y[i] * conf[i];
                    Phi[1, i] = conf[i];
                }
                M[0, 0] = 0;
                M[0, 1] = 0;
                M[1, 0] = 0;
                M[1, 1] = 0;
                S[0] = 0;
                S[1] = 0;
                for (int i = 0; i < humanObjCounter; i++)
                {
                    M[0, 0] += Phi[0, i] * y[i];
                    M[0, 1] += Phi[0, i] * 1;
                    M[1, 0] += Phi[1, i] * y[i];
                    M[1, 1] += Phi[1, i] * 1;
                    S[0] += Phi[0, i] * x[i];
                    S[1] += Phi[1, i] * x[i];
                }
                // discr is the absolute determinant of M. At or below 0.01 the system is treated
                // as too close to singular and no rescaling is done.
                var discr = Math.Abs(M[0, 0] * M[1, 1] - M[0, 1] * M[1, 0]);
                var minDiscr = 0.01;

                _log.Write(" normilizing data:  number of day tp humans {0}; discr: {1} (schould be < than {2})", humanObjCounter, discr, minDiscr);

                // Each branch solves the 2x2 system by elimination, dividing by whichever of M00,
                // M10 or M01 has the largest magnitude, or by M11 otherwise. With non-negative
                // confidences and every y between 0 and 1, Σc is the largest sum, so the last
                // branch runs.
                if (discr > minDiscr)
                {
                    var magnitudeM00 = Math.Abs(M[0, 0]);
                    var magnitudeM01 = Math.Abs(M[0, 1]);
                    var magnitudeM10 = Math.Abs(M[1, 0]);
                    var magnitudeM11 = Math.Abs(M[1, 1]);
                    if (magnitudeM00 >= magnitudeM01 && magnitudeM00 >= magnitudeM10 && magnitudeM00 > magnitudeM11)
                    {
                        B = (S[1] - M[1, 0] * S[0] / M[0, 0]) / (M[1, 1] - M[1, 0] * M[0, 1] / M[0, 0]);
                        A = (S[0] - M[0, 1] * B) / M[0, 0];
                    }
                    else if (magnitudeM10 >= magnitudeM00 && magnitudeM10 >= magnitudeM01 && magnitudeM10 > magnitudeM11)
                    {
                        B = (S[0] - M[0, 0] * S[1] / M[1, 0]) / (M[0, 1] - M[0, 0] * M[1, 1] / M[1, 0]);
                        A = (S[1] - M[1, 1] * B) / M[1, 0];
                    }
                    else if (magnitudeM01 >= magnitudeM00 && magnitudeM01 >= magnitudeM10 && magnitudeM01 > magnitudeM11)
                    {
                        A = (S[1] - M[1, 1] * S[0] / M[0, 1]) / (M[1, 0] - M[0, 0] * M[1, 1] / M[0, 1]);
                        B = (S[0] - M[0, 0] * A) / M[0, 1];
                    }
                    else
                    {
                        A = (S[0] - M[0, 1] * S[1] / M[1, 1]) / (M[0, 0] - M[1, 0] * M[0, 1] / M[1, 1]);
                        B = (S[1] - M[1, 0] * A) / M[1, 1];
                    }
                    // All four lists are rescaled with the same line fitted on TP humans: Height
                    // and Width are divided by the expected height at each box's row. AspectRatio
                    // is not recomputed, but since both sides share the factor it still matches.
                    normalizeBox(A, B, _tpMdataDay);
                    normalizeBox(A, B, _fpMdataDay);
                    normalizeBox(A, B, _tpMdataNight);
                    normalizeBox(A, B, _fpMdataNight);
                }
            }
            // A and B are stored even when no fit ran, so the preprocessor parameters hold either
            // the fitted line or the neutral 0 and 1.
            prepParameters.A = A;
            prepParameters.B = B;
            _preprocessorParameters = prepParameters;
        }

        /// <summary>
        /// The lists are new but share the Metadata objects, so a change made through one list
        /// shows in the others. Day TPs gain every night TP human, night TPs gain every day TP
        /// human, and night FPs gain every day FP human; day FPs are only copied.
        /// </summary>
        private void rearangeDayAndNightData(out List<Metadata> tpMdataDay, out List<Metadata> fpMdataDay, out List<Metadata> tpMdataNight, out List<Metadata> fpMdataNight)
        {
            tpMdataDay = new List<Metadata>(_tpMdataDay);
            foreach (var tpNight in _tpMdataNight)
            {
                if (tpNight.ClassID != HUMAN_CLASS_ID)
                {
                    continue;
                }
                tpMdataDay.Add(tpNight);
                // The human counters grow with each borrowed box, which changes what
                // checkClassPresence returns afterwards.
                _numDayHumans++;
            }
            fpMdataDay = new List<Metadata>(_fpMdataDay);

            tpMdataNight = new List<Metadata>(_tpMdataNight);
            foreach (var tpDay in _tpMdataDay)
            {
                if(tpDay.ClassID != HUMAN_CLASS_ID)
                {
                    continue;
                }
                tpMdataNight.Add(tpDay);
                _numNightHumans++;
            }
            fpMdataNight = new List<Metadata>(_fpMdataNight);
            foreach (var fpDay in _fpMdataDay)
            {
                if (fpDay.ClassID != HUMAN_CLASS_ID)
                {
                    continue;
                }
                fpMdataNight.Add(fpDay);
                _numNightHumans++;
            }
        }
        private ProcessorParameters learnDecisionTree(List<Metadata> tpMdata, List<Metadata> fpMdata, bool isForDay)
        {
            _nodeID = 0;
            // The class mix decides the tree shape. With a single class, a node from
            // classTpDecisionNode becomes the root and the learned tree hangs under its Ch1. With
            // both classes, or with none counted, the learned tree is the root itself and CLASS_ID
            // is also offered as a test.
            var choice = checkClassPresence(isForDay);
            ProcessorParameters node = null;
            if (choice == ClassPresence.HUMANS_ONLY)
            {
                node = classTpDecisionNode(2);
            }
            else if (choice == ClassPresence.VEHICLES_ONLY)
            {
                node = classTpDecisionNode(1);
            }
            var attributes = new List<Attribute>();
            var attribute = createAttribute(tpMdata, fpMdata, "POSITION_X", TreeAttribute.POSITION_X, false);
            attributes.Add(attribute);
            attribute = createAttribute(tpMdata, fpMdata, "POSITION_Y", TreeAttribute.POSITION_Y, false);
            attributes.Add(attribute);
            attribute = createAttribute(tpMdata, fpMdata, "HEIGHT", TreeAttribute.HEIGHT, false);
            attributes.Add(attribute);
            attribute = createAttribute(tpMdata, fpMdata, "WIDTH", TreeAttribute.WIDTH, false);
            attributes.Add(attribute);
            attribute = createAttribute(tpMdata, fpMdata, "ASPECT_RATIO", TreeAttribute.ASPECT_RATIO, false);
            attributes.Add(attribute);
            if (choice == ClassPresence.NUMANS_AND_VEHICLES)
            {
               attribute = createAttribute(tpMdata, fpMdata, "CLASS_ID", TreeAttribute.CLASS_ID, true);
               attributes.Add(attribute);      
            }
            // Initial split of top level node and classification rate calculation
            var childNode = newDecisionNode(fpMdata, tpMdata, attributes);
            // The first node is flagged as lowering the error, so pruneNode keeps it when it sits
            // under a single-class root. If newDecisionNode returns null, the mixed case returns
            // null and the single-class root keeps a null Ch1.
            if (childNode != null)
            {
                childNode.DoesErrorDecrease = true;
                int[] L_tp, L_fp;
                var classificationError = classify(childNode, tpMdata, fpMdata, out L_tp, out L_fp);
                logDebug("=====================================");
                logDebug("New nodes added:" + 1 + " Error rate " + classificationError.Error);
                bool stop = false;
                int added;
                // Each pass grows every current leaf by at most one level. The loop ends once the
                // error over the full sets drops below MIN_ERROR, or when a pass adds nothing
                // because every leaf split is empty, too small or refused by newDecisionNode.
                while (!stop)
                {
                    int nodesAdded = 0;
                    splitLeaves(childNode, fpMdata, tpMdata, attributes, ref nodesAdded);
                    added = nodesAdded;
                    int[] L_tp_att, L_fp_att;
                    classificationError = classify(childNode, tpMdata, fpMdata, out L_tp_att, out L_fp_att);
                    logDebug("=====================================");
                    logDebug("New nodes added:" + added + " Error rate " + classificationError.Error);
                    // Stop subdividing metadata after reaching assigned precision
                    if(classificationError.Error < MIN_ERROR || added == 0)
                    {
                        stop = true;
                    }
                }                
            }

            if (choice == ClassPresence.NUMANS_AND_VEHICLES)
            {
                node = childNode;
            }
            else
            {
                node.Ch1 = childNode;
            }
           
            return node;
        }
        private void pruneDecisionTree(ProcessorParameters tree)
        {
            // The outputs at the root are not needed and are discarded; the tree passed in must be
            // non-null.
            bool isLeaf;
            bool doesErrorDecrease;
            pruneNode(tree, out isLeaf, out doesErrorDecrease);
            return;
        }

        private List<TrainingResult> generateReport(List<Metadata> tpMdata, List<Metadata> fpMdata, ProcessorParameters tree, List<TrainingObject> trainingObjectList)
        {
            // classify labels the TP and FP items, and results are appended in list order, TP
            // objects first.
            List<TrainingResult> trainingResultList = new List<TrainingResult>();
            int[] L_tp, L_fp;
            classify(tree, tpMdata, fpMdata, out L_tp, out L_fp);
            fillTrainingResults(tpMdata, trainingObjectList, trainingResultList, L_tp);
            fillTrainingResults(fpMdata, trainingObjectList, trainingResultList, L_fp);
            return trainingResultList;
        }

        private void fillTrainingResults(List<Metadata> mdataList, List<TrainingObject> trainingObjectList, List<TrainingResult> trainingResultList, int[] L)
        {
            foreach (var mdata in mdataList)
            {
                // ObjId indexes trainingObjectList, so that list must be the one the boxes were
                // built from, in the same order.
                var i = mdata.ObjId;
                var trainingResult = new TrainingResult();
                trainingResult.TrainingObject = trainingObjectList[i];
                // IndexOf gives the item's position in mdataList, which matches the index of its
                // label because classifyMdata fills L in list order.
                var index = mdataList.IndexOf(mdata);
                // IsTP here is the tree's prediction (label 1), not the alarm's own label.
                trainingResult.IsTP = L[index] == 1 ? true : false;
                trainingResultList.Add(trainingResult);
            }
        }

        private void normalizeBox(double a, double b, List<Metadata> mdataList)
        {
            // perspective is the expected human height at the box's row under the fitted line; a
            // magnitude below 1e-10 is replaced by +1e-10 so the division never divides by zero.
            const double minPerspective = 0.0000000001;
            foreach (var metadata in mdataList)
            {
                double perspective = (a * metadata.PositionY + b);
                if (Math.Abs(perspective) < minPerspective)
                {
                    perspective = minPerspective;
                }
                metadata.Height /= perspective;
                metadata.Width /= perspective;
            }
        }
        private void pruneNode(ProcessorParameters node, out bool isLeaf, out bool doesErrorDecrease)
        {
            // Pruning is post-order: each child is pruned first, then removed if its own
            // DoesErrorDecrease is false and it has become a leaf, so a flagged node survives
            // while it keeps any child. isLeaf reports whether this node ends with no children.
            // Example: a Ch2 flagged false with no children is removed, and if Ch1 is null too,
            // the node reports isLeaf true.
            doesErrorDecrease = node.DoesErrorDecrease;
            if (node.Ch2 != null)
            {
                bool ch2;
                pruneNode(node.Ch2, out isLeaf, out ch2);
                if (!ch2)
                {
                    if (isLeaf)
                        node.Ch2 = null;
                }
            }
            if (node.Ch1 != null)
            {
                bool ch1;
                pruneNode(node.Ch1, out isLeaf, out ch1);
                if (!ch1)
                {
                    if (isLeaf)
                        node.Ch1 = null;
                }
                
            }
            if ((node.Ch1 == null) && (node.Ch2 == null))
            {
                isLeaf = true;
            }
            else
            {
                isLeaf = false;
            }
        }

        private ClassificationError classify(ProcessorParameters tree, List<Metadata> tpMdata, List<Metadata> fpMdata, out int[] L_tp, out int[] L_fp)
        {
            // Classify input metadata arrays with the provided decision tree
            // Assign array L with result of classification (+1 or -1)
            L_fp = classifyMdata(tree, fpMdata);
            L_tp = classifyMdata(tree, tpMdata);

            // Show the result of categorization
            var tpTrue = Array.FindAll(L_tp, i => i == 1);
            var tpFalse = Array.FindAll(L_tp, i => i == -1);
            var fpTrue = Array.FindAll(L_fp, i => i == 1);
            var fpFalse = Array.FindAll(L_fp, i => i == -1);
            var err = new ClassificationError();
            // Error counts TPs labelled -1 plus FPs labelled +1 over all items; a label of 0, from
            // a null tree, counts as neither. Example: 10 TPs with 2 missed and 5 FPs with 1
            // passed give Error 3/15 = 0.2, FNrate 0.2 and FPrate 0.2. An empty list makes its
            // rate 0/0, which is NaN in double arithmetic.
            var num = Convert.ToDouble(tpFalse.Length) + Convert.ToDouble(fpTrue.Length);
            num /= Convert.ToDouble(L_tp.Length + L_fp.Length);         
            err.Error = num;
            err.FNrate = Convert.ToDouble(tpFalse.Length) / Convert.ToDouble(tpMdata.Count());
            err.FPrate = Convert.ToDouble(fpTrue.Length) / Convert.ToDouble(fpMdata.Count());

            return err;
        }

        private int[] classifyMdata(ProcessorParameters tree, List<Metadata> mdataList)
        {
            int n = mdataList.Count;
            int[] Lvect = new int[n];
            int k = 0;
            foreach (var mdata in mdataList)
            {
                // Each item walks from the root, taking Ch2 when the node's condition holds and
                // Ch1 otherwise, until the chosen child is missing. The last node's IsCh2ForTP
                // then sets the label: when it is 1, +1 means the condition held; otherwise the
                // sign is reversed. A null tree leaves the label 0.
                var node = tree;
                var l = 0;
                while (node != null)
                {
                    ProcessorParameters denodel = null;
                    var il = 0;
                    var caseObj = isConditionSatisfied(mdata, node);
                    if (caseObj)
                    {
                        denodel = node.Ch2;
                        il = 1;
                    }
                    else
                    {
                        denodel = node.Ch1;
                        il = -1;
                    }
                    if (denodel == null)
                    {
                        if (node.IsCh2ForTP == 1)
                            l = il;
                        else
                            l = -il;
                        node = null;

                    }
                    else
                    {
                        node = denodel;
                    }
                }
                Lvect[k] = l;
                k++;
            }
            return Lvect;
        }
        private bool isConditionSatisfied(Metadata mdata, ProcessorParameters node)
        {
            var result = false;
            // CLASS_ID is tested by equality against the integer threshold; every other attribute
            // uses an inclusive >= test against the double threshold, and an unknown parameter
            // throws.
            if (node.Parameter == (uint)TreeAttribute.CLASS_ID)
            {
                result = (mdata.ClassID == node.ithreshold);
            }
            else
            {
                switch (node.Parameter)
                {
                    case (int)TreeAttribute.POSITION_X:
                        result = mdata.PositionX >= node.dthreshold;
                        break;
                    case (int)TreeAttribute.POSITION_Y:
                        result = mdata.PositionY >= node.dthreshold;
                        break;
                    case (int)TreeAttribute.HEIGHT:
                        result = mdata.Height >= node.dthreshold;
                        break;
                    case (int)TreeAttribute.WIDTH:
                        result = mdata.Width >= node.dthreshold;
                        break;
                    case (int)TreeAttribute.ASPECT_RATIO:
                        result = mdata.AspectRatio >= node.dthreshold;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("wrong label");
                }
            }
            return result;
        }
        private Info createInfo(string description)
        {
            var info = new Info();
            // Version is fixed at 1 and Id is the local time to the second, so two calls within
            // the same second get the same Id.
            info.Version = 1;
            info.Id = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            info.Description = description;
            return info;
        }
        private int getTreeDepth(ProcessorParameters node, string tabs)
        {
            // Logs the tree as indented text, two lines per node, and returns its depth in nodes:
            // a node with no children gives 1, and a root with one childless child gives 2. Each
            // level adds one '|-->' to the prefix. isEqualType picks == and ~= with the integer
            // threshold, or >= and < with the double threshold, and leaf outcomes follow the same
            // IsCh2ForTP rule as classifyMdata.
            int depth1 = 0, depth2 = 0;
            string caseTrue, caseFalse, value;
            if (node.isEqualType)
            {
                caseTrue = "==";
                caseFalse = "~=";
                value = node.ithreshold.ToString();
            }
            else
            {
                caseTrue = ">=";
                caseFalse = "<";
                value = node.dthreshold.ToString();
            }
            tabs += "|-->";
            if (node.Ch2 != null)
            {
                logDebug(tabs + node.Parameter.ToString() + caseTrue + value + " Descend tree (" + node.Id + ')');
                depth1 = getTreeDepth(node.Ch2, tabs);
            }
            else
            {
                if (node.IsCh2ForTP == 1)
                {
                    logDebug(tabs + node.Parameter.ToString() + caseTrue + value + " implies true POSITIVE (" + node.Id + ')');
                }
                else
                {
                    logDebug(tabs + node.Parameter.ToString() + caseTrue + value + " implies false POSITIVE (" + node.Id + ')');
                }             
            }
            if (node.Ch1 != null)
            {
                logDebug(tabs + node.Parameter.ToString() + caseFalse + value + " Descend tree (" + node.Id + ')');
                depth2 = getTreeDepth(node.Ch1, tabs);
            }
            else
            {
                if (node.IsCh2ForTP == 1)
                {
                    logDebug(tabs + node.Parameter.ToString() + caseFalse + value + " implies false POSITIVE (" + node.Id + ')');
                }
                else
                {                  
                    logDebug(tabs + node.Parameter.ToString() + caseFalse + value + " implies true POSITIVE (" + node.Id + ')');
                }
              
            }
            return 1 + Math.Max(depth1, depth2);
        }

        private ClassPresence checkClassPresence(bool isForDay)
        {
            // The mixed value is returned when both classes are present and also when neither is
            // counted, so learnDecisionTree then offers CLASS_ID; the counters include FP and
            // borrowed boxes.
            ClassPresence choice;
            if (isForDay)
            {
                if (_numDayHumans > 0 && _numDayVehicles == 0)
                {
                    choice = ClassPresence.HUMANS_ONLY;
                }
                else if (_numDayHumans == 0 && _numDayVehicles > 0)
                {
                    choice = ClassPresence.VEHICLES_ONLY;
                }
                else
                {
                    choice = ClassPresence.NUMANS_AND_VEHICLES;
                }
            }
            else
            {
                if (_numNightHumans > 0 && _numNightVehicles == 0)
                {
                    choice = ClassPresence.HUMANS_ONLY;
                }
                else if (_numNightHumans == 0 && _numNightVehicles > 0)
                {
                    choice = ClassPresence.VEHICLES_ONLY;
                }
                else
                {
                    choice = ClassPresence.NUMANS_AND_VEHICLES;
                }
            }
            
            return choice;
        }
        private void logDebug(string text)
        {
            // FLAG is a constant true, so every call writes to the debug log.
            const bool FLAG = true;
            if (FLAG)
            {
                _log.WriteDebug(text);
            }
        }
    }
    #endregion

	#region RuleGroupIDKeyedMap
    /// <summary>
    /// A list of key/value pairs with linear key lookup, so each lookup scans up to Count entries
    /// and insertion order is kept.
    /// </summary>
    public class RuleGroupIDKeyedMap<T> : List<KeyValuePair<RuleGroupID, T>>
    {
        public int IndexOf(RuleGroupID key)
        {
            for (int i = 0; i < Count; i++)
            {
                // Keys are compared with ==, and the first match wins.
                if (this[i].Key == key) return i;
            }
            return -1;
        }
        public T FindValue(RuleGroupID key)
        {
            int index = IndexOf(key);
            if (index >= 0) return this[index].Value;
            // A missing key returns default(T), which cannot be told apart from a stored default
            // value.
            return default(T);
        }
        public void RemoveKey(RuleGroupID key)
        {
            int index = IndexOf(key);
            if (index >= 0) RemoveAt(index);
        }
        public void Add(RuleGroupID key, T value)
        {
            // Add replaces: any pair with this key is removed first and the new pair appended at
            // the end. Keys stay unique as long as pairs go through this method, and an update
            // moves the key to the end. The inner call is the inherited List.Add taking a
            // KeyValuePair.
            RemoveKey(key);
            Add(new KeyValuePair<RuleGroupID, T>(key, value));
        }
    }
    #endregion
}
