/*
 * Maps the PSIA and VIQ XML documents onto classes for XmlSerializer. Each class marked XmlRoot
 * can be the top element of a document, and each *List class holds its items as repeated child
 * elements with no wrapping element. Most types sit in urn:telvitec-com, while IdList, User,
 * UserExt, UserList and ProfileType sit in urn:psialliance-org. Some optional value-typed elements
 * pair with an XmlIgnore bool named after them plus "Specified". The serializer writes the element
 * only while that bool is true, and sets it to true when it reads the element. Enums travel as
 * their member names, so renaming a member changes the XML.
 */
using System;
using System.Xml.Serialization;

// The XML documents a camera serves under PSIA/VIQ (regions, lines, rules, schedules, user
// groups, acknowledgements) and the PSIA user and id lists; fields as PsiaProxy reads and
// writes them.
namespace TelviTec.PSIA {

    /// <summary>
    /// Written as the member name, as in &lt;type&gt;Entrance&lt;/type&gt; inside ViqRoi.
    /// </summary>
    [XmlType(Namespace="urn:telvitec-com")]
    public enum RoiType { Basic, Entrance, Exit, Ooi }

    [XmlType(Namespace="urn:telvitec-com")]
    public enum AlarmUsageType { IgnoreAlarm, ActivityandAlarm, ActivityorAlarm }

    [XmlType(Namespace="urn:telvitec-com")]
    public enum AudioRecordMode { Disabled, Alarms, Continuous }

    [XmlType(Namespace="urn:psialliance-org")]
    public enum ProfileType { Baseline, Main, High }

    /// <summary>
    /// The numeric values are never sent; only the names are, so the order of members can change
    /// without changing the XML, but the spelling cannot.
    /// </summary>
    [XmlType(Namespace="urn:telvitec-com")]
    public enum IncidentActivityType {
        ObjectPresent, ObjectCrossed, ObjectEnters, ObjectLeaves, TooMany, TooFew, DirectionViolated,
        ScheduleStarted, AlarmInput, MonitoredObjectOccluded, MonitoredObjectMissing, ObjectLoitering,
        ObjectStopped, ObjectAppears, ObjectDisappears, EnterCounting, LeaveCounting, CrossedCounting,
        ObjectNotPresent, SceneChanged, VideoLost,
    }

    [XmlType(Namespace="urn:psialliance-org")]
    [XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
    public class IdList {
        /// <summary>
        /// XmlElement writes each id as a sibling &lt;id&gt; directly under IdList, with no
        /// wrapping element; a null array writes none.
        /// </summary>
        [XmlElement("id")]
        public string[] id { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqPoint {
        public int x { get; set; }
        public int y { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqRegion {
        /// <summary>
        /// XmlArrayItem gives a wrapping &lt;points&gt; element holding one &lt;point&gt; per
        /// entry, each with &lt;x&gt; and &lt;y&gt;.
        /// </summary>
        [XmlArrayItem("point")]
        public ViqPoint[] points { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqRoi {
        public string id { get; set; }
        public string name { get; set; }
        public string videoInputID { get; set; }
        public RoiType type { get; set; }
        public bool hasDot { get; set; }
        public int dotAngle { get; set; }
        /// <summary>
        /// dotAngle is written only while this is true; setting dotAngle without also setting this
        /// drops the angle from the request.
        /// </summary>
        [XmlIgnore]
        public bool dotAngleSpecified { get; set; }
        public ViqRegion region { get; set; }
        /// <summary>
        /// Written as &lt;rods&gt;, holding one &lt;region&gt; per entry, each region with its own
        /// &lt;points&gt; list.
        /// </summary>
        [XmlArrayItem("region")]
        public ViqRegion[] rods { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqRoiList {
        /// <summary>
        /// The items are direct children named ViqRoi; the other *List classes below follow the
        /// same pattern.
        /// </summary>
        [XmlElement("ViqRoi")]
        public ViqRoi[] ViqRoi { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqLoi {
        public string id { get; set; }
        public string name { get; set; }
        public string videoInputID { get; set; }
        public bool directional { get; set; }
        /// <summary>
        /// After a read, false means the document had no &lt;directional&gt;, so directional is
        /// just its default, false.
        /// </summary>
        [XmlIgnore]
        public bool directionalSpecified { get; set; }
        public ViqPoint point1 { get; set; }
        public ViqPoint point2 { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqLoiList {
        [XmlElement("ViqLoi")]
        public ViqLoi[] ViqLoi { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqRuleActivity {
        /// <summary>
        /// None of the four numbers has a Specified partner, so all are always written, zeros
        /// included.
        /// </summary>
        public IncidentActivityType type { get; set; }
        public int limit { get; set; }
        public int time1 { get; set; }
        public int time2 { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqRuleSensor {
        public string soiId { get; set; }
        public string virtualCameraId { get; set; }
        public AlarmUsageType alarmUsage { get; set; }
        /// <summary>
        /// Leaving this false omits &lt;alarmUsage&gt;, so the device, not this client, decides the
        /// usage.
        /// </summary>
        [XmlIgnore]
        public bool alarmUsageSpecified { get; set; }
        /// <summary>
        /// Each id is a repeated &lt;alarmInputId&gt; directly inside &lt;sensor&gt;.
        /// </summary>
        [XmlElement("alarmInputId")]
        public string[] alarmInputId { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqTimeInterval {
        public int startHour { get; set; }
        public int startMinute { get; set; }
        public int endHour { get; set; }
        public int endMinute { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqRuleSchedule {
        /// <summary>
        /// Written as &lt;days&gt; with one &lt;day&gt;true|false&lt;/day&gt; per entry; the count
        /// of entries is not checked here.
        /// </summary>
        [XmlArrayItem("day")]
        public bool[] days { get; set; }
        [XmlArrayItem("timeInterval")]
        public ViqTimeInterval[] timeIntervals { get; set; }
        public RuleHolidayScheduleUsage holidayScheduleUsage { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqRuleActions {
        /// <summary>
        /// Each flag is a repeated &lt;flag&gt; element directly inside &lt;actions&gt;.
        /// </summary>
        [XmlElement("flag")]
        public RuleActionFlags[] flags { get; set; }
        [XmlElement("alarmOutputId")]
        public string[] alarmOutputId { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqRule {
        public string id { get; set; }
        public bool enabled { get; set; }
        public string name { get; set; }
        public long groupId { get; set; }
        /// <summary>
        /// groupId, sensitivityLevel and timeoutSec are optional through their Specified flags;
        /// objectType and enabled are always written.
        /// </summary>
        [XmlIgnore]
        public bool groupIdSpecified { get; set; }
        public int objectType { get; set; }
        public int sensitivityLevel { get; set; }
        [XmlIgnore]
        public bool sensitivityLevelSpecified { get; set; }
        public ViqRuleActivity activity { get; set; }
        [XmlArrayItem("sensor")]
        public ViqRuleSensor[] sensors { get; set; }
        public ViqRuleSchedule schedule { get; set; }
        public ViqRuleActions actions { get; set; }
        public string message { get; set; }
        public int timeoutSec { get; set; }
        [XmlIgnore]
        public bool timeoutSecSpecified { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqRuleList {
        [XmlElement("ViqRule")]
        public ViqRule[] ViqRule { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqScheduleEntry {
        public string name { get; set; }
        /// <summary>
        /// Serialized as xs:dateTime; the DateTime's Kind decides whether a zone offset or "Z" is
        /// written, so the two ends of an entry should carry the same Kind.
        /// </summary>
        public DateTime beginDateTime { get; set; }
        public DateTime endDateTime { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqSchedule {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Written as &lt;entries&gt; holding one &lt;entry&gt; per schedule entry.
        /// </summary>
        [XmlArrayItem("entry")]
        public ViqScheduleEntry[] entries { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqScheduleList {
        [XmlElement("ViqSchedule")]
        public ViqSchedule[] ViqSchedule { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqUserGroup {
        public string id { get; set; }
        public string name { get; set; }
        public long accessRights { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqUserGroupList {
        [XmlElement("ViqUserGroup")]
        public ViqUserGroup[] ViqUserGroup { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqAcknowledgement {
        public string alarmId { get; set; }
        public string channelId { get; set; }
        public string messageText { get; set; }
        public bool falseAlarm { get; set; }
        /// <summary>
        /// When this is false, &lt;falseAlarm&gt; is left out rather than sent as false.
        /// </summary>
        [XmlIgnore]
        public bool falseAlarmSpecified { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    [XmlRoot(Namespace="urn:telvitec-com", IsNullable=false)]
    public class ViqAcknowledgementList {
        [XmlElement("ViqAcknowledgement")]
        public ViqAcknowledgement[] ViqAcknowledgement { get; set; }
    }

    [XmlType(Namespace="urn:telvitec-com")]
    public class ViqUser {
        public string groupId { get; set; }
        public string fullName { get; set; }
        public bool isPasswordText { get; set; }
        public long accessRights { get; set; }
    }

    [XmlType(Namespace="urn:psialliance-org")]
    public class UserExt {
        /// <summary>
        /// The ViqUser element is put in urn:telvitec-com although UserExt itself is in
        /// urn:psialliance-org, so it carries its own namespace inside &lt;Extensions&gt;.
        /// </summary>
        [XmlElement(Namespace="urn:telvitec-com")]
        public ViqUser ViqUser { get; set; }
    }

    [XmlType(Namespace="urn:psialliance-org")]
    [XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
    public class User {
        public string id { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        /// <summary>
        /// The property name gives the element its name, &lt;Extensions&gt;; a null value writes no
        /// element.
        /// </summary>
        public UserExt Extensions { get; set; }
    }

    [XmlType(Namespace="urn:psialliance-org")]
    [XmlRoot(Namespace="urn:psialliance-org", IsNullable=false)]
    public class UserList {
        /// <summary>
        /// Each user is a repeated &lt;User&gt; element directly under UserList.
        /// </summary>
        [XmlElement("User")]
        public User[] User { get; set; }
    }
}
