using System;
using System.Globalization;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// An alarm kept for teaching the metadata filter: its clip on disk, the principal target in
    /// it and the operator's verdict (IsTP). TrainingHelper stores each one as a line of the alarm
    /// object file (what the alarm is) and a line of the alarm info file (the verdict).
    /// </summary>
    public class UITrainingIncident
    {
        private const char Separator = '\t';

        public UITrainingIncident()
        {
            UseForIraining = true;
            LearnedConfidence = -1;
        }

        public UITrainingIncident(UITrainingIncident other)
        {
            AlarmID = other.AlarmID;
            CameraID = other.CameraID;
            ClipName = other.ClipName;
            TargetID = other.TargetID;
            CameraTime = other.CameraTime;
            ObjectType = other.ObjectType;
            IsTP = other.IsTP;
            UseForIraining = other.UseForIraining;
            Trained = other.Trained;
            LearnedConfidence = other.LearnedConfidence;
            IncidentType = other.IncidentType;
        }

        public ServerViqID AlarmID { get; set; }
        /// <summary>The camera's short id string, the name of its teach folder.</summary>
        public string CameraID { get; set; }
        public string ClipName { get; set; }
        public string TargetID { get; set; }
        public DateTime CameraTime { get; set; }
        public int ObjectType { get; set; }
        /// <summary>True for a real alarm, false for a false alarm, null while not reviewed.</summary>
        public bool? IsTP { get; set; }
        public bool UseForIraining { get; set; }
        public bool Trained { get; set; }
        public double LearnedConfidence { get; set; }
        public eTrainingIncidentType IncidentType { get; set; }

        public bool Acknowledged
        {
            get { return IsTP.HasValue; }
        }

        public string ObjectTypeString
        {
            get { return ConstantToStringConverter.GetObjectTypeString(ObjectType); }
        }

        public bool IsValid()
        {
            return AlarmID != null && !string.IsNullOrEmpty(ClipName) && !string.IsNullOrEmpty(TargetID);
        }

        /// <summary>The incident type follows the verdict.</summary>
        public void InitIncidentType()
        {
            IncidentType = !IsTP.HasValue ? eTrainingIncidentType.eUnknown
                : IsTP.Value ? eTrainingIncidentType.eTrueAlarm : eTrainingIncidentType.eFalseAlarm;
        }

        public TrainingAlarm CreateTrainingAlarm()
        {
            return new TrainingAlarm() { ClipName = ClipName, PrimaryActorID = Util.ParseIntNeutral(TargetID), IsTP = IsTP, Use = UseForIraining };
        }

        public string ToAlarmObjectString()
        {
            return string.Join(Separator.ToString(), AlarmID.ToString(), ClipName, TargetID,
                CameraTime.ToString("o", CultureInfo.InvariantCulture), ObjectType.ToString(CultureInfo.InvariantCulture));
        }

        public static UITrainingIncident CreateFromString(string line, string cameraId)
        {
            string[] fields = line.Split(Separator);
            UITrainingIncident incident = new UITrainingIncident();
            incident.CameraID = cameraId;
            incident.AlarmID = ServerViqID.CreateFromString(fields[0]);
            incident.ClipName = fields[1];
            incident.TargetID = fields[2];
            incident.CameraTime = DateTime.Parse(fields[3], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            incident.ObjectType = Util.ParseIntNeutral(fields[4]);
            return incident;
        }

        public string ToAlarmInfoString()
        {
            return new UITrainingIncidentInfo(this).ToString();
        }

        public void UpdateFromInfo(UITrainingIncidentInfo info)
        {
            IsTP = info.IsTP;
            UseForIraining = info.UseForIraining;
            Trained = info.Trained;
        }
    }

    /// <summary>
    /// The verdict part of a training incident, one line of the alarm info file, keyed by the
    /// incident's unique id (clip name and target).
    /// </summary>
    public class UITrainingIncidentInfo
    {
        public string UniqueID;
        public string AlarmID;
        public bool? IsTP;
        public bool UseForIraining;
        public bool Trained;

        public UITrainingIncidentInfo(UITrainingIncident incident)
        {
            UniqueID = TrainingHelper.GetUniqueID(incident);
            AlarmID = incident.AlarmID.ToString();
            IsTP = incident.IsTP;
            UseForIraining = incident.UseForIraining;
            Trained = incident.Trained;
        }

        public UITrainingIncidentInfo(string line)
        {
            string[] fields = line.Split('\t');
            UniqueID = fields[0];
            AlarmID = fields[1];
            IsTP = fields[2] == "" ? (bool?)null : fields[2] == "1";
            UseForIraining = fields[3] == "1";
            Trained = fields[4] == "1";
        }

        public override string ToString()
        {
            return string.Join("\t", UniqueID, AlarmID, IsTP.HasValue ? (IsTP.Value ? "1" : "0") : "",
                UseForIraining ? "1" : "0", Trained ? "1" : "0");
        }
    }
}
