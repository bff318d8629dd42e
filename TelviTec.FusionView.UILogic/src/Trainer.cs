/*
 * Holds one lazily created Trainer with day and night parameter sets and true/false positive
 * metadata lists, plus static helpers that build test training data. The helpers share two static
 * counters: each AddHuman or AddCar call that takes a frame id appends a box and bumps its
 * counter, and AddFrame then copies both counts into a new frame and zeroes them. All boxes of a
 * frame must therefore be added before that frame's AddFrame call, or their counts land on the
 * wrong frame.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public partial class Trainer
    {
        #region Constants

        private const double MIN_ACCEPTABLE_GAIN = 0.005; // 0.5%
        private const double MIN_ERROR = 0.00001;
        private const int MIN_NUM_POINTS = 30; // in each of day and night
        private const int ORIG_NUM_INTERVALS_FOR_THRESHOLD_SEARCH = 100; // 100 intervals for 101 points... 0, 1, 2.. 100
        private const int NUM_INTERVALS_FOR_THRESHOLD_SEARCH = 10; // 10 intervals for 11 points... 0, 1, 2.. 10
        private const double THRESHOLD_PRECISION = 0.001; // 0.1%
        private const int HUMAN_CLASS_ID = 1;
        private const int VEHICLE_CLASS_ID = 2;

        #endregion

        #region Instance Variables and Constructors

        private static Trainer _instance;
        private PreprocessorParameters _preprocessorParameters;
        private ProcessorParameters _processorParametersDay;
        private ProcessorParameters _processorParametersNight;
        /// <summary>
        /// Static, yet assigned only in the private constructor, so it holds the logger once the
        /// single instance has been built.
        /// </summary>
        private static Logger _log;

        private List<Metadata> _tpMdataDay;
        private List<Metadata> _fpMdataDay;
        private List<Metadata> _tpMdataNight;
        private List<Metadata> _fpMdataNight;
        private int _numDayHumans;
        private int _numNightHumans;
        private int _numDayVehicles;
        private int _numNightVehicles;

        /// <summary>
        /// Reset by AddFrame, so between AddFrame calls these count only the boxes of the frame now
        /// being built.
        /// </summary>
        private static int _numHumansSoFar; // tracked by AddHuman and AddCar calls
        private static int _numCarsSoFar; // tracked by AddHuman and AddCar calls

        public int TpBefore;
        public int TpAfter;
        public int FpBefore;
        public int FpAfter;

        private Trainer()
        {
            _log = Logger.GetInstance();
        }

        public static Trainer GetInstance()
        {
            // The null check sits inside the lock, so concurrent first callers still create
            // exactly one Trainer and all get the same one.
            lock(typeof(Trainer))
            {
                if (_instance == null) { _instance = new Trainer(); }
            }

            return _instance;
        }

        #endregion

        /// <summary>
        /// Callers get the same per-period minimum of 30 that the constants define, so both sides
        /// agree on it.
        /// </summary>
        public int GetMinNumberTPorFPAlarms()
        {
            return MIN_NUM_POINTS;
        }

        #region Helper Functions for Testing

        /// <summary>
        /// Fills test data: its body is the MakeTestData.txt that generateMakeData writes, pasted
        /// into a partial file when wanted. Without one, the call in TestFromMakeData compiles away.
        /// </summary>
        static partial void MakeData(List<TrainingAlarm> alarms, List<FrameMetadata> frames, List<TrainingObject> objects);

        private static void AddHuman(List<TrainingObject> boxes, int id, int left, int top, int width, int height, double confidence)
        {
        }

        private static void AddFrame(List<FrameMetadata> frames, bool isDay, List<TrainingObject> boxes)
        {
        }

        private static void AddHuman(List<TrainingObject> boxes, string frameId, int id, int left, int top, int width, int height, double confidence)
        {
            var box = new TrainingObject();
            // The frame id carries the clip name and frame number joined by '|': the clip part is
            // taken off here, and what is left in frameId is parsed as the frame number on the
            // next line.
            string clipName = Util.Rip(ref frameId, "|");
            box.ClipName = clipName;
            box.FrameNo = Util.ParseIntNeutral(frameId);
            box.TimeStamp = 1;
            box.ObjectID = id;
            box.ObjectType = HUMAN_CLASS_ID;
            box.Confidence = confidence;
            box.Left = left;
            box.Top = top;
            box.Width = width;
            box.Height = height;
            boxes.Add(box);

            // Raises the human count that the next AddFrame call stores on its frame.
            _numHumansSoFar++;
        }

        private static void AddCar(List<TrainingObject> boxes, string frameId, int id, int left, int top, int width, int height, double confidence)
        {
            var box = new TrainingObject();
            string clipName = Util.Rip(ref frameId, "|");
            box.ClipName = clipName;
            box.FrameNo = Util.ParseIntNeutral(frameId);
            box.TimeStamp = 1;
            box.ObjectID = id;
            // Differs from AddHuman only in this class id and in the counter it raises.
            box.ObjectType = VEHICLE_CLASS_ID;
            box.Confidence = confidence;
            box.Left = left;
            box.Top = top;
            box.Width = width;
            box.Height = height;
            boxes.Add(box);

            _numCarsSoFar++;
        }
 
        private static void AddFrame(List<FrameMetadata> frames, string frameId, bool isDay, List<TrainingObject> boxes)
        {
            var frame = new FrameMetadata();
            string clipName = Util.Rip(ref frameId, "|");
            frame.ClipName = clipName;
            frame.FrameNo = Util.ParseIntNeutral(frameId);
            // Stores the counts gathered since the previous AddFrame; for example, two AddHuman
            // calls and one AddCar call give NoHumans 2 and NoVehicles 1.
            frame.NoHumans = _numHumansSoFar;
            frame.NoVehicles = _numCarsSoFar;
            frame.NoSuspecious = 0;
            frame.IsSceneChangeDetected = false;
            frame.IsNoiseAmmountHigh = false;
            frame.IsDay = isDay;
            frame.CalibrationStatus = 0;
            
            frames.Add(frame);

            // Zeroing both counters here keeps this frame's boxes out of the next frame's counts.
            _numCarsSoFar = 0; _numHumansSoFar = 0;
        }

        #endregion
    }
}
