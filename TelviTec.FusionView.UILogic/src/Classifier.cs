/*
 * Defines plain records for training a day/night alarm filter: detected objects and per-frame
 * metadata parsed from comma-separated lines, alarm labels, and a status that checks whether
 * enough true- and false-positive samples exist. The CreateFromString factories read fields by
 * fixed column position and leave ClipName unset. TrainingStatus turns four sample counts into
 * sufficiency flags and derives day and night filter availability from them.
 */
using System;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class TrainingAlarm
    {
		public string ClipName;
		public int PrimaryActorID;
		/// <summary>
		/// Three states: true, false, or null when no value is set.
		/// </summary>
		public Nullable<bool> IsTP;
		public bool Use;
    }

    public class TrainingObject
	{
		public string ClipName;
		public int FrameNo;
		public double TimeStamp;
		public Int64 ObjectID;
		public int ObjectType;
		public double Confidence;
		public int Left;
		public int Top;
		public int Width;
		public int Height;

		// Factories
		static public TrainingObject CreateFromString(string line)
		{
			TrainingObject tto = new TrainingObject();
            // Needs at least nine fields in the order frame, timestamp, id, type, confidence,
            // left, top, width, height; fewer throws IndexOutOfRangeException and extra fields are
            // ignored.
            string[] fields = line.Split(',');
            tto.FrameNo = Util.ParseIntNeutral(fields[0]);
			tto.TimeStamp = Util.ParseDoubleNeutral(fields[1]);
			tto.ObjectID = Util.ParseIntNeutral(fields[2]);
            tto.ObjectType = Util.ParseIntNeutral(fields[3]);
			tto.Confidence = Util.ParseDoubleNeutral(fields[4]);
			tto.Left = Util.ParseIntNeutral(fields[5]);
            tto.Top = Util.ParseIntNeutral(fields[6]);
            tto.Width = Util.ParseIntNeutral(fields[7]);
            tto.Height = Util.ParseIntNeutral(fields[8]);
            return tto;
		}
	}

    public class FrameMetadata
    {
        public string ClipName;
        public int FrameNo;
        public int NoHumans;
        public int NoVehicles;
        public int NoSuspecious;
        public bool IsSceneChangeDetected;
        public bool IsNoiseAmmountHigh;
        public bool IsDay;
        public int CalibrationStatus;

		static public FrameMetadata CreateFromString(string line)
        {
            FrameMetadata tmp = new FrameMetadata();
            // Needs at least eight fields and uses int.Parse with the current culture, unlike the
            // neutral parsing in TrainingObject.
            string[] fields = line.Split(',');
            tmp.FrameNo = int.Parse(fields[0]);
            tmp.NoHumans = int.Parse(fields[1]);
            tmp.NoVehicles = int.Parse(fields[2]);
            tmp.NoSuspecious = int.Parse(fields[3]);
            // Flag columns hold integers; Convert.ToBoolean(int) maps 0 to false and any other
            // value to true, so "2" reads as true.
            tmp.IsSceneChangeDetected = Convert.ToBoolean(int.Parse(fields[4]));
            tmp.IsNoiseAmmountHigh = Convert.ToBoolean(int.Parse(fields[5]));
            tmp.IsDay = Convert.ToBoolean(int.Parse(fields[6]));
            tmp.CalibrationStatus = int.Parse(fields[7]);
            return tmp;
        }
    }

    public class TrainingResult
    {
        public TrainingObject TrainingObject;
        public bool IsTP;
    }

	public class ClassificationError
	{
		public ClassificationError()
        {
			// Every value starts at -1 until other code sets it.
			FNrate = -1;
			FPrate = -1;
			Error = -1;
        }
		public double FNrate;
		public double FPrate;
		public double Error;
    };

	public class TrainingStatus
	{
		/// <summary>
		/// One threshold serves TP and FP counts for both day and night, and both static getters
		/// return it.
		/// </summary>
		private const int MIN_NUM_POINTS = 30;

		public bool IsEnoughDataForDayTP;
		public bool IsEnoughDataForDayFP;
		public bool IsEnoughDataForNightTP;
		public bool IsEnoughDataForNightFP;
		public bool IsDayFilter;
		public bool IsNightFilter;
		public ClassificationError ErrorDay;
		public ClassificationError ErrorNight;

		public TrainingStatus(int numTPday, int numFPday, int numTPnight, int numFPnight)
		{
			// With 30 day TP and 29 day FP, the TP flag is true and the FP flag false, so
			// IsDayFilter is false; a filter needs both counts at the threshold.
			IsEnoughDataForDayTP = numTPday >= MIN_NUM_POINTS;
			IsEnoughDataForDayFP = numFPday >= MIN_NUM_POINTS;
			IsEnoughDataForNightTP = numTPnight >= MIN_NUM_POINTS;
			IsEnoughDataForNightFP = numFPnight >= MIN_NUM_POINTS;
			IsDayFilter = IsEnoughDataForDayTP && IsEnoughDataForDayFP;
			IsNightFilter = IsEnoughDataForNightTP && IsEnoughDataForNightFP;
			ErrorDay = new ClassificationError();
			ErrorNight = new ClassificationError();
		}

		/// <summary>
		/// Recomputes the same flags as the counting constructor but keeps the existing ErrorDay
		/// and ErrorNight objects.
		/// </summary>
		public void SetFlags(int numTPday, int numFPday, int numTPnight, int numFPnight)
		{
			IsEnoughDataForDayTP = numTPday >= MIN_NUM_POINTS;
			IsEnoughDataForDayFP = numFPday >= MIN_NUM_POINTS;
			IsEnoughDataForNightTP = numTPnight >= MIN_NUM_POINTS;
			IsEnoughDataForNightFP = numFPnight >= MIN_NUM_POINTS;
			IsDayFilter = IsEnoughDataForDayTP && IsEnoughDataForDayFP;
			IsNightFilter = IsEnoughDataForNightTP && IsEnoughDataForNightFP;
		}

		/// <summary>
		/// All flags start false and both error holders start at -1 values.
		/// </summary>
		public TrainingStatus()
		{
			IsEnoughDataForDayTP = false;
			IsEnoughDataForDayFP = false;
			IsEnoughDataForNightTP = false;
			IsEnoughDataForNightFP = false;
			IsDayFilter = false;
			IsNightFilter = false;
			ErrorDay = new ClassificationError();
			ErrorNight = new ClassificationError();
		}

		public static int GetMinNumTpData()
		{
			return MIN_NUM_POINTS;
		}

		public static int GetMinNumFpData()
		{
			return MIN_NUM_POINTS;	
		}
	}
}
