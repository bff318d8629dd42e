using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    // The server's codes that PsiaProxy translates the camera's PSIA documents into.

    /// <summary>ServerActivity.type: the server's activity codes.</summary>
    public static class ActivityType
    {
        public const int ObjectPresent = ServerIncidentActivityType.OBJECT_PRESENT;
        public const int ObjectCrossed = ServerIncidentActivityType.OBJECT_CROSSED;
        public const int ObjectEnters = ServerIncidentActivityType.OBJECT_ENTERS;
        public const int ObjectLeaves = ServerIncidentActivityType.OBJECT_LEAVES;
        public const int TooMany = ServerIncidentActivityType.TOO_MANY;
        public const int TooFew = ServerIncidentActivityType.TOO_FEW;
        public const int DirectionViolated = ServerIncidentActivityType.DIRECTION_VIOLATED;
        public const int ScheduleStarted = ServerIncidentActivityType.SCHEDULE_STARTED;
        public const int AlarmInput = ServerIncidentActivityType.ALARM_INPUT;
        public const int MonitoredObjectOccluded = ServerIncidentActivityType.MONITORED_OBJECT_OCCLUDED;
        public const int MonitoredObjectMissing = ServerIncidentActivityType.MONITORED_OBJECT_MISSING;
        public const int ObjectLoitering = ServerIncidentActivityType.OBJECT_LOITERING;
        public const int ObjectStopped = ServerIncidentActivityType.OBJECT_STOPPED;
        public const int ObjectAppears = ServerIncidentActivityType.OBJECT_APPEARS;
        public const int ObjectDisappears = ServerIncidentActivityType.OBJECT_DISAPPEARS;
        public const int EnterCounting = ServerIncidentActivityType.ENTER_COUNTING;
        public const int LeaveCounting = ServerIncidentActivityType.LEAVE_COUNTING;
        public const int CrossedCounting = ServerIncidentActivityType.CROSSED_COUNTING;
        public const int ObjectNotPresent = ServerIncidentActivityType.OBJECT_NOT_PRESENT;
        public const int SceneChanged = ServerIncidentActivityType.SCENE_CHANGE;
        public const int VideoLost = ServerIncidentActivityType.VIDEO_LOSS;
    }

    /// <summary>ServerRoiData.type; 1 marks an object of interest, as UIRoi reads it.</summary>
    public static class RoiKindasType
    {
        public const int BASIC = 0;
        public const int OOI = 1;
        public const int ENTRANCE = 2;
        public const int EXIT = 3;
    }

    /// <summary>ServerSensor alarm input usage; 0 ignores the alarm inputs, as RawSensor reads it.</summary>
    public static class AlarmInputUsage
    {
        public const int IgnoreAlarm = 0;
        public const int ActivityandAlarm = 1;
        public const int ActivityorAlarm = 2;
    }

    /// <summary>ServerRuleSchedule.holidayScheduleUsage.</summary>
    public static class HolidayScheduleUsage
    {
        public const int NotUsed = (int)ScheduleSpecialUsageType.NOT_USED;
        public const int Enabled = (int)ScheduleSpecialUsageType.ONLY_DURING_HOLIDAY;
        public const int Disabled = (int)ScheduleSpecialUsageType.NEVER_DURING_HOLIDAY;
    }

    /// <summary>ServerCamera.initState; anything but 0 is an unfinished start-up.</summary>
    public enum CamState
    {
        INITIALIZED = 0
    }

    /// <summary>The failed drive number reported when the storage names no slot.</summary>
    public static class StateLogItem
    {
        public const int DRIVE_GENERAL_FAILURE = DataManager.HARD_DISK_BOTH_IN_TROUBLE;
    }

    /// <summary>The actions a rule takes; a new rule takes none.</summary>
    public static class ActionTypesFlags
    {
        public enum ActionTypes
        {
            None = 0
        }
    }
}
