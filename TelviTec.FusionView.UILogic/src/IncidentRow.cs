using System;
using TelviTec.WebServiceProxy;
using System.Diagnostics;

namespace TelviTec.FusionView.UILogic
{
    // An IncidentRow contains information about a single Incident, obtained from Fusion.
    // An IncidentRow implements INotifyPropertyChanged, which allows the view-model to keep the data synchronized between the application
    // model and the View.  An alternative to adding this to this class directly would have been to create a data-bound display object
    // another class that encapsulated the IncidentRow, and the triggered when the IncidentRow changed.  This indirection, while safe,
    // would create an unncessary extra level of indirection.
    // The other key source of change for this object is user manipution of the Veracity property (through ...MarkAcknowledged).  This
    // is represented by both the Acknowledged and FalseAlarm properties, and also uses the trigger
    public class IncidentRow : System.ComponentModel.INotifyPropertyChanged
    {
        private UIIncident _incident;

        private string _cameraID;
        private string _ID;

        private string _ClipTime;
        private string _Rule;
        private string _Camera;
        private string _Soi;
        private string _Duration;
        private string _Object;
        private string _Activity;
        private DateTime _Time;
        private uint _confidence;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Construct a new incident row for display in the incident grid
        public IncidentRow(string cameraID, UIIncident incident, uint confidence)
        {
            _cameraID = cameraID;
            _incident = incident;
            _ID = incident.ID.ToString() ?? "";
            _Time = incident.CameraStartTime;
            // System alarms do not result from a rule and get an empty clip time instead of a
            // formatted one.
            if (!incident.SystemAlarm)
            {
                _ClipTime = incident.CameraClipTime.ToString("G");
            }
            else
            {
                _ClipTime = "";
            }
            // Display strings are copied once here, so later changes to the UIIncident's names,
            // object type or activity do not reach these fields. Duration and DurationString read
            // the incident on every access instead.
            _Rule = incident.RuleName;
            _Camera = incident.CameraName;
            _Soi = incident.SoiName;
            _Duration = incident.GetDurationString();
            _Object = ConstantToStringConverter.GetObjectTypeString(incident.ObjectType);
            _Activity = ConstantToStringConverter.GetActivityString(incident.Activity);
            _confidence = confidence;
        }

        // Construct a new incident row for display in the triaga grid
        public IncidentRow(string id, DateTime time, string clipTime, string rule, string camera, string soi, string duration, string anObject, string activity)
        {
            // This row gets no UIIncident and no camera ID, and Confidence stays 0. Active,
            // Acknowledged, FalseAlarm, Veracity, Duration, DurationString, ObjectType, Activity
            // and SystemAlarm all read through the incident, so Incident must be set before any of
            // them is read.
            _ID = id;
            _Time = time;
            _ClipTime = clipTime;
            _Rule = rule;
            _Camera = camera;
            _Soi = soi;
            _Duration = duration;
            _Object = anObject;
            _Activity = activity;
        }

        // properties
        public string CameraID
        {
            get { return _cameraID; }
            set { _cameraID = value; }
        }

        // The UIIncident linked to this incident row - used for triage incident grid
        public UIIncident Incident
        {
            get { return _incident; }
            set { _incident = value; }
        }

        // An unknown alarm state indicates the incident that we previously had may have been cleared
        public bool? Active
        {
            // This passes through the incident's nullable value, where null means the alarm state
            // is unknown.
            get { return _incident.Active; }
        }

        // Incidents can be acknowledged by selecting them in the incident grid.
        // this indicates that the incident can now be considered a live alarm
        public bool Acknowledged
        {
            get { return _incident.Acknowledged; }
            set 
            {
                _incident.Acknowledged = value;
                if (PropertyChanged != null)
                {
                    // Veracity has no setter and is computed from Acknowledged and FalseAlarm. Any
                    // setter that changes either must also raise "Veracity", or bound views keep
                    // showing the old review state.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Acknowledged"));
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Veracity"));
                }
            }
        }

        public string ID
        {
            get { return _ID; }
            // The plain setters on this row raise no PropertyChanged, so a bound view does not
            // refresh after they are used.
            set { _ID = value; }
        }

        public DateTime TimeStamp
        {
            get { return _Time; }
            set { _Time = value; }
        }

        public string ClipTime
        {
            get { return _ClipTime; }
            set { _ClipTime = value; }
        }

        public string RuleName
        {
            get { return _Rule; }
            set { _Rule = value; }
        }

        public string CameraName
        {
            get { return _Camera; }
            set { _Camera = value; }
        }

        public string SoiName
        {
            get { return _Soi; }
            set { _Soi = value; }
        }

        public int Duration
        {
            get { return _incident.Duration; }
        }

        public string DurationString
        {
            get { return _incident.GetDurationString(); }
        }

        public int ObjectType
        {
            get { return _incident.ObjectType; }
        }

        public int Activity
        {
            get { return _incident.Activity; }
        }

        // this indicates that the incident was generated by the system, and does not result from a rule
        public bool SystemAlarm
        {
            get { return _incident.SystemAlarm; }
        }

        // Incidents can be identified as false alarms
        public bool FalseAlarm
        {
            get { return _incident.FalseAlarm; }
            set 
            { 
                _incident.FalseAlarm = value;

                // this can be used to change the icon displayed by the incident grid.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Acknowledged"));
                    // Veracity is derived from FalseAlarm as well, so it is raised here too.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Veracity"));
                }
            }
        }

        public uint Confidence
        {
            get { return _confidence; }
            set { _confidence = value; }
        }

        // This provides a single value to other Views suitable for EI analysis
        public int Veracity 
        {
            get
            {
                // Acknowledgement is checked first, so an unacknowledged row reads 0 even when
                // FalseAlarm is already true. For example, acknowledged and false alarm gives 2,
                // and acknowledged but not a false alarm gives 1.
                if (!Acknowledged)
                {
                    return 0;      // new
                }
                else if (FalseAlarm)
                {
                    return 2;      // reviewed, then flagged as false alack
                }
                return 1;          // reviewed, genuine alarm
            }
        }
    }
}
