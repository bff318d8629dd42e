/*
 * Models the camera-related records that an export describes, as XML-serializable classes. A
 * camera reference sits at the root and a timed event below it. Three concrete kinds carry their
 * own timing and status: a rule violation, a system event, and a span with no event. Each level
 * keeps its state in protected fields exposed through read-write properties serialized as XML
 * attributes. Each override of Equals, GetHashCode and ToString calls the base version first and
 * then adds its own fields. The camera name is looked up once, when the camera-id constructor
 * runs, so a later rename is not picked up.
 */
using System;
using System.Xml.Serialization;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The XmlInclude list lets an XmlSerializer handling a CameraEntity-typed member recognize and
    /// emit these three derived types.
    /// </summary>
    [XmlType(Namespace = "http://www.exports.example/ExportedItems.xsd")]
    [XmlInclude(typeof(RuleViolation)), XmlInclude(typeof(SystemEvent)), XmlInclude(typeof(NonEvent))]
    public class CameraEntity
    {
        /// <summary>
        /// Identity of every entity: equality and hashing at every level of this hierarchy start
        /// from this id.
        /// </summary>
        protected string cameraid;
        /// <summary>
        /// Filled from UICamera.FindCameraNameFromStringId only when the camera-id constructor
        /// runs; the setter and deserialization can overwrite it afterwards.
        /// </summary>
        protected string cameraname;
        protected int version = 1;

        public CameraEntity(string _cameraID)
        {
            cameraid = _cameraID;
            cameraname = UICamera.FindCameraNameFromStringId(_cameraID);
        }

        [XmlAttribute] 
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        [XmlAttribute] 
        public string CameraID
        {
            get { return cameraid; }
            set { cameraid = value; }
        }

        [XmlAttribute] 
        public string CameraName
        {
            get { return cameraname; }
            set { cameraname = value; }
        }

        /// <summary>
        /// Two entities are equal when their camera ids match as strings, whatever else differs;
        /// null or an object of an unrelated type fails the is test and yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            if (obj is CameraEntity)
            {
                var other = (CameraEntity)obj;
                result = (cameraid == other.cameraid);
            }
            return result;
        }

        /// <summary>
        /// Throws NullReferenceException when cameraid is null, which IsValid relies on.
        /// </summary>
        public override int GetHashCode()
        {
            return cameraid.GetHashCode();
        }

        /// <summary>
        /// Reports whether GetHashCode runs without throwing. Because GetHashCode is virtual, the
        /// most derived hash is the one tried. An entity with a null camera id reads as invalid,
        /// and so does any CameraEvent with a null eventid or a RuleViolation with a null soiname.
        /// </summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    this.GetHashCode();
                    return true;
                }
                catch (Exception) { }

                return false;
            }

        }

        /// <summary>
        /// Builds a new ServerViqID from the current CameraID on each call; nothing is cached.
        /// </summary>
        public ServerViqID GetServerViqID()
        {
            ServerViqID id = ServerViqID.CreateFromShortCameraIdString(this.CameraID);
            return id;
        }

        public override string ToString()
        {
            // Uses the runtime type name, so a derived object's text starts with its own class
            // name, e.g. RuleViolation CameraID=...
            return string.Format("{0} CameraID={1}", this.GetType().Name, CameraID);
        }

        /// <summary>
        /// Lets derived parameterless constructors chain here without the camera-name lookup,
        /// leaving every field at its default except version.
        /// </summary>
        protected CameraEntity() { }
    }

    /// <summary>
    /// Serialized under the XML type name Event rather than the class name.
    /// </summary>
    [XmlType(TypeName = "Event")]
    public class CameraEvent : CameraEntity
    {
        protected string eventid;
        protected DateTime timestamp;
        /// <summary>
        /// A count of minutes that ToString adds to timestamp and also uses as the displayed
        /// offset.
        /// </summary>
        protected int tzoffset;

        public CameraEvent(string _cameraID, string _eventID, DateTime _timestamp, int _tzoffset)
            : base(_cameraID)
        {
            eventid = _eventID;
            timestamp = _timestamp;
            tzoffset = _tzoffset;
        }

        [XmlAttribute]
        public string EventID
        {
            get { return eventid; }
            set { eventid = value; }
        }

        [XmlAttribute]
        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        [XmlAttribute]
        public int TZOffset
        {
            get { return tzoffset; }
            set { tzoffset = value; }
        }

        /// <summary>
        /// Requires obj to be a CameraEvent, then matches the camera id through the base check plus
        /// event id, timestamp and offset. DateTime == compares ticks only, so equal ticks match
        /// even when Kind differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            if (obj is CameraEvent)
            {
                var other = (CameraEvent)obj;
                result = (base.Equals(obj) &&
                    eventid == other.eventid && timestamp == other.timestamp && tzoffset == other.tzoffset);
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Combines field hashes with XOR so objects equal under Equals hash alike; a null
            // eventid throws here.
            return base.GetHashCode() ^ eventid.GetHashCode() ^ timestamp.GetHashCode() ^ tzoffset.GetHashCode();
        }

        public override string ToString()
        {
            // Example: timestamp 10:00 with tzoffset 60 becomes 11:00 and is paired with a +01:00
            // offset, printing ...T11:00:00.000+01:00. The Unspecified kind matters because
            // DateTimeOffset rejects a Utc or Local DateTime whose offset disagrees with that
            // kind.
            var utc = new DateTime(this.timestamp.AddMinutes(this.tzoffset).Ticks, DateTimeKind.Unspecified);
            // An offset beyond 840 minutes either way (14 hours) makes the DateTimeOffset
            // constructor throw ArgumentOutOfRangeException.
            var offset = new TimeSpan(this.tzoffset * TimeSpan.TicksPerMinute);
            return string.Format("{0} EventID={1} Timestamp={2:yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz}",
                    base.ToString(), eventid, new DateTimeOffset(utc, offset));
        }

        protected CameraEvent() { }
    }

    public class RuleViolation : CameraEvent
    {
        protected DateTime endtimestamp;
        /// <summary>
        /// Stored as given by the constructor; it is not computed from endtimestamp and timestamp.
        /// </summary>
        protected double duration;
        protected string rulename;
        protected int objecttype;
        protected string soiname;
        protected int activitytype;
        protected bool acknowledged;
        protected bool falsealarm;
        protected string acknowledgementnotes;

        public RuleViolation(string _cameraID, string _eventID, DateTime _timestamp, int _tzoffset, DateTime _endtimestamp, double _duration,
            string _rulename, int _objecttype, string _soiname, int _activitytype,
            bool _acknowledged, bool _falsealarm, string _acknowledgementnotes)
            : base(_cameraID, _eventID, _timestamp, _tzoffset)
        {
            endtimestamp = _endtimestamp;
            duration = _duration;
            rulename = _rulename;
            objecttype = _objecttype;
            soiname = _soiname;
            activitytype = _activitytype;
            acknowledged = _acknowledged;
            falsealarm = _falsealarm;
            acknowledgementnotes = _acknowledgementnotes;
        }

        [XmlAttribute]
        public DateTime EndTimestamp
        {
            get { return endtimestamp; }
            set { endtimestamp = value; }
        }

        [XmlAttribute]
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        [XmlAttribute]
        public string RuleName
        {
            get { return rulename; }
            set { rulename = value; }
        }

        [XmlAttribute]
        public int ObjectType
        {
            get { return objecttype; }
            set { objecttype = value; }
        }

        [XmlAttribute]
        public string SoiName
        {
            get { return soiname; }
            set { soiname = value; }
        }

        [XmlAttribute]
        public int ActivityType
        {
            get { return activitytype; }
            set { activitytype = value; }
        }

        [XmlAttribute]
        public bool Acknowledged
        {
            get { return acknowledged; }
            set { acknowledged = value; }
        }

        [XmlAttribute]
        public bool FalseAlarm
        {
            get { return falsealarm; }
            set { falsealarm = value; }
        }

        [XmlAttribute]
        public string AcknowledgementNotes
        {
            get { return acknowledgementnotes; }
            set { acknowledgementnotes = value; }
        }

        /// <summary>
        /// Equality covers the CameraEvent fields plus end time, duration, object type, soiname and
        /// activity type. Rule name, acknowledged, falsealarm and notes are left out, so
        /// acknowledging an item changes neither its identity nor its hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            if (obj is RuleViolation)
            {
                var other = (RuleViolation)obj;
                result = (base.Equals(obj) &&
                    endtimestamp == other.endtimestamp && duration == other.duration && objecttype == other.objecttype &&
                    soiname == other.soiname && activitytype == other.activitytype);
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Hashes the same fields Equals compares; a null soiname throws here, so IsValid
            // reports false.
            return base.GetHashCode() ^ endtimestamp.GetHashCode() ^ duration.GetHashCode() ^ objecttype.GetHashCode() ^ soiname.GetHashCode() ^ activitytype.GetHashCode();
        }

        public override string ToString()
        {
            // Prints the stored duration field, not a value derived from the timestamps.
            return string.Format("{0} Duration={1} Activity={2} ({3},{4})",
                    base.ToString(), duration, activitytype, objecttype, soiname);
        }

        protected RuleViolation() { }
    }

    public class SystemEvent : CameraEvent
    {
        protected DateTime endtimestamp;
        protected double duration;
        protected int activitytype;
        protected bool acknowledged;
        protected string acknowledgementnotes;

        public SystemEvent(string _cameraID, string _eventID, DateTime _timestamp, int _tzoffset, DateTime _endtimestamp, double _duration,
            int _activitytype, bool _acknowledged, string _acknowledgementnotes)
            : base(_cameraID, _eventID, _timestamp, _tzoffset)
        {
            endtimestamp = _endtimestamp;
            duration = _duration;
            activitytype = _activitytype;
            acknowledged = _acknowledged;
            acknowledgementnotes = _acknowledgementnotes;
        }

        [XmlAttribute]
        public DateTime EndTimestamp
        {
            get { return endtimestamp; }
            set { endtimestamp = value; }
        }

        [XmlAttribute]
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        [XmlAttribute]
        public int ActivityType
        {
            get { return activitytype; }
            set { activitytype = value; }
        }

        [XmlAttribute]
        public bool Acknowledged
        {
            get { return acknowledged; }
            set { acknowledged = value; }
        }

        [XmlAttribute]
        public string AcknowledgementNotes
        {
            get { return acknowledgementnotes; }
            set { acknowledgementnotes = value; }
        }

        public override bool Equals(object obj)
        {
            var result = false;
            if (obj is SystemEvent)
            {
                var other = (SystemEvent)obj;
                // Adds end time, duration and activity type to the CameraEvent comparison;
                // acknowledgement state and notes take no part in equality.
                result = (base.Equals(obj) &&
                    endtimestamp == other.endtimestamp && duration == other.duration && activitytype == other.activitytype);
            }
            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ endtimestamp.GetHashCode() ^ duration.GetHashCode() ^ activitytype.GetHashCode();
        }

        public override string ToString()
        {
            // Duration here is the TimeSpan endtimestamp minus timestamp, e.g. 10:00 to 10:02:30
            // prints 00:02:30; the stored duration field is not used.
            return string.Format("{0} Duration={1} Type={2}",
                base.ToString(), endtimestamp - timestamp, activitytype);
        }

        protected SystemEvent() { }
    }


    /// <summary>
    /// A timed span on a camera that is not a CameraEvent, so it has no event id; it keeps its own
    /// timestamp, offset and stream id.
    /// </summary>
    public class NonEvent : CameraEntity
    {
        protected DateTime timestamp;
        protected DateTime endtimestamp;
        protected int tzoffset;
        protected double duration;
        protected CameraStreamID streamid;

        public NonEvent(string _cameraID, DateTime _timestamp, DateTime _endtimestamp, int _tzoffset, CameraStreamID _streamid)
            : base(_cameraID)
        {
            timestamp = _timestamp;
            endtimestamp = _endtimestamp;
            tzoffset = _tzoffset;
            // Derived once here in seconds, e.g. 10:00:00 to 10:01:30 gives 90. Setting Timestamp
            // or EndTimestamp later leaves it unchanged, and a start after the end gives a
            // negative value.
            duration = _endtimestamp.Subtract(_timestamp).TotalSeconds;
            streamid = _streamid;
        }

        [XmlAttribute]
        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        [XmlAttribute]
        public DateTime EndTimestamp
        {
            get { return endtimestamp; }
            set { endtimestamp = value; }
        }

        [XmlAttribute]
        public int TZOffset
        {
            get { return tzoffset; }
            set { tzoffset = value; }
        }

        [XmlAttribute]
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        [XmlAttribute]
        public CameraStreamID StreamID
        {
            get { return streamid; }
            set { streamid = value; }
        }

        public override bool Equals(object obj)
        {
            var result = false;
            if (obj is NonEvent)
            {
                var other = (NonEvent)obj;
                // Matches every NonEvent field, including the derived duration and the stream id
                // compared with ==.
                result = (base.Equals(obj) &&
                    timestamp == other.timestamp && endtimestamp == other.endtimestamp && tzoffset == other.tzoffset &&
                    duration == other.duration && streamid == other.streamid);
            }
            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ timestamp.GetHashCode() ^ endtimestamp.GetHashCode() ^ tzoffset.GetHashCode() ^ duration.GetHashCode() ^ streamid.GetHashCode();
        }

        public override string ToString()
        {
            // Same offset arithmetic as CameraEvent.ToString: timestamp shifted by tzoffset
            // minutes and shown with that offset.
            var utc = new DateTime(this.timestamp.AddMinutes(this.tzoffset).Ticks, DateTimeKind.Unspecified);
            var offset = new TimeSpan(this.tzoffset * TimeSpan.TicksPerMinute);
            // Duration prints the TimeSpan between the stored timestamps, and Quality prints the
            // stream id's ToString.
            return string.Format("{0} Timestamp={1:yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz} Duration={2} Quality={3}",
                 base.ToString(), new DateTimeOffset(utc, offset), endtimestamp - timestamp, streamid);
        }

        protected NonEvent() { }
    }
}
