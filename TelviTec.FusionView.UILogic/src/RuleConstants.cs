using System.Collections.Generic;
using System.Windows;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    // The rule and incident code names the rule classes use. Activity names are the server's
    // activity codes (ServerIncidentActivityType) under the names each file knows them by.

    public enum RuleActivity
    {
        ANY_MOTION = ServerIncidentActivityType.OBJECT_PRESENT,
        ENTER_NUM = ServerIncidentActivityType.OBJECT_CROSSED,
        OCCUPANCY = ServerIncidentActivityType.TOO_MANY,
        CROSS_LINE = ServerIncidentActivityType.TOO_FEW,
        EVENT_DISARMED = ServerIncidentActivityType.SCHEDULE_STARTED,
        EVENT_MALFUNCTION = ServerIncidentActivityType.ALARM_INPUT,
        FACIAL_RECOG = ServerIncidentActivityType.MONITORED_OBJECT_MISSING,
        LOITER = ServerIncidentActivityType.OBJECT_LOITERING,
        DWELL = ServerIncidentActivityType.OBJECT_STOPPED,
        VADETECT = ServerIncidentActivityType.OBJECT_APPEARS,
        SET_TIMER = ServerIncidentActivityType.ENTER_COUNTING,
        CLEAR_TIMER = ServerIncidentActivityType.LEAVE_COUNTING,
        TIMER = ServerIncidentActivityType.CROSSED_COUNTING,
        INACTIVE = ServerIncidentActivityType.OBJECT_NOT_PRESENT,
        EVENT_BAD_IMAGE = ServerIncidentActivityType.VIDEO_LOSS,
        TAMPER = ServerIncidentActivityType.SCENE_CHANGE,
    }

    public enum ServerRuleActivityType
    {
        GeneralMotion = ServerIncidentActivityType.OBJECT_PRESENT,
        Crossing = ServerIncidentActivityType.OBJECT_CROSSED,
        Count = ServerIncidentActivityType.OBJECT_ENTERS,
        Presence = ServerIncidentActivityType.TOO_MANY,
        Persistence = ServerIncidentActivityType.TOO_FEW,
        Direction = ServerIncidentActivityType.DIRECTION_VIOLATED,
        Object_removed = ServerIncidentActivityType.MONITORED_OBJECT_MISSING,
        Loitering = ServerIncidentActivityType.OBJECT_LOITERING,
        StoppedObject = ServerIncidentActivityType.OBJECT_STOPPED,
        LooseMotion = ServerIncidentActivityType.OBJECT_APPEARS,
        NoMovement = ServerIncidentActivityType.OBJECT_NOT_PRESENT,
        Camera_out_of_focus = ServerIncidentActivityType.CONTRAST_LOSS,
        Camera_tamper = ServerIncidentActivityType.SCENE_CHANGE,
    }

    public class RawActivity
    {
        public static class Indentifer
        {
            public const int ENTERING = ServerIncidentActivityType.OBJECT_ENTERS;
            public const int DENSITY = ServerIncidentActivityType.TOO_MANY;
            public const int CROWD = ServerIncidentActivityType.TOO_FEW;
            public const int CA_AGENT = ServerIncidentActivityType.ALARM_INPUT;
            public const int OBJECT_TRACKED = ServerIncidentActivityType.MONITORED_OBJECT_MISSING;
            public const int LOITERING = ServerIncidentActivityType.OBJECT_LOITERING;
            public const int APPEARING = ServerIncidentActivityType.OBJECT_APPEARS;
            public const int COUNTING = ServerIncidentActivityType.ENTER_COUNTING;
            public const int GROUP = ServerIncidentActivityType.LEAVE_COUNTING;
            public const int ALARM_TIMEOUT = ServerIncidentActivityType.CROSSED_COUNTING;
            public const int RA_BROKENNESS = ServerIncidentActivityType.VIDEO_LOSS;
            public const int FOD = ServerIncidentActivityType.SCENE_CHANGE;
        }
    }

    /// <summary>Bits of an activity's flags.</summary>
    public enum ActivityModifierFlag
    {
        TargetDisappered = 1,
        TargetBlocked = 2,
    }

    /// <summary>Whether a rule's sensor is a region (box) or a line.</summary>
    public enum RuleEdgeType
    {
        BOX,
        LINE,
    }

    public enum RulePriority
    {
        LOW,
        MEDIUM,
        HIGH,
    }

    /// <summary>The operator right that rule editing needs.</summary>
    public static class RuleRightsType
    {
        public const OperatorRights Edit = OperatorRights.RulesEdit;
    }

    public static class ServerRuleActionType
    {
        public const int Relay = EventAction.ACTIVATE_ALARM_OUTPUT;
    }

    public static class RuleSchedule
    {
        /// <summary>
        /// A rule's use of the holiday schedule (the schedule's holidayScheduleUsage): Exclude
        /// leaves the regular days out, so the rule runs on holidays only.
        /// </summary>
        public enum HolidayModes
        {
            NotUsed = ScheduleSpecialUsageType.NOT_USED,
            Exclude = ScheduleSpecialUsageType.ONLY_DURING_HOLIDAY,
            Include = ScheduleSpecialUsageType.NEVER_DURING_HOLIDAY,
        }
    }

    /// <summary>The values of a schedule's holidayScheduleUsage.</summary>
    public enum ScheduleSpecialUsageType
    {
        NOT_USED = 0,
        ONLY_DURING_HOLIDAY = 1,
        NEVER_DURING_HOLIDAY = 2,
    }

    /// <summary>The camera user group right bits the client reads.</summary>
    public static class UserGroupRights
    {
        public const long Administration = 0x00001000;
    }

    /// <summary>What an e-mail recipient is sent.</summary>
    public enum NotificationMask
    {
        RuleViolations = 1,
        SystemAlarms = 2,
    }

    /// <summary>What a notification (FTP/HTTP) server is sent, bits of its data types.</summary>
    public enum eNotificationServerDataFlags
    {
        JsonMessages = ServerNotificationServerDataTypeMask.Data,
        AlarmClip = ServerNotificationServerDataTypeMask.Clip,
        JpegFile = ServerNotificationServerDataTypeMask.Jpeg,
        CreateSubdirectories = 16,
    }
}

namespace TelviTec.FusionView.UILogic
{
    /// <summary>A camera's configuration state as UICamera.State reports it.</summary>
    public enum CONFIGURATION_STATE
    {
        NOT_CONFIGURED = ServerCameraState.DISCONNECTED,
    }

    /// <summary>
    /// Camera failure codes (UICamera.FailureCode) that the tree import does not report as
    /// unconfigured cameras. A duplicate ID has no server failure code; it takes the next free one.
    /// </summary>
    public enum eSERVER_ERRORIDX
    {
        eIncompatibleHardware = ServerCameraFailure.OLD_API_VERSION,
        eDuplicateCameraId = ServerCameraFailure.MAX_VALUE + 1,
    }
}
