using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    // The names under which the controls use the server's codes.

    public static class Consts
    {
        public const int DAYS_OF_WEEK = 7;
    }

    /// <summary>
    /// The kind of a region (ServerRoiData.type).
    /// </summary>
    public static class RegionType
    {
        public const int Normal = RoiKindasType.BASIC;
        public const int ObjectsOfInterest = RoiKindasType.OOI;
        public const int Entrance = RoiKindasType.ENTRANCE;
        public const int Exit = RoiKindasType.EXIT;
    }

    /// <summary>
    /// A privacy mask is kept apart from the regions the rules use (after RoiKindasType's kinds).
    /// </summary>
    public enum ROI_TYPE
    {
        ROI_PRIVACY_MASK = RoiKindasType.EXIT + 1
    }

    /// <summary>
    /// Bits of ServerCameraConnection.connectionOptions, as UICamera reads them.
    /// </summary>
    public static class VCnxFlags
    {
        public const int none = 0;
        public const int forceRTSPInterleaveOverTCP = 1;
        public const int forceRTSPTunnelingOverHTTP = 2;
    }

    /// <summary>
    /// The server's reasons (ServerCameraFailure) why a camera's API doesn't fit the client.
    /// </summary>
    public enum CameraGetFailureCode
    {
        FAIL_INCOMPATIBLE_API = ServerCameraFailure.NEW_API_VERSION,
        FAIL_BAD_API_VERSION = ServerCameraFailure.OLD_API_VERSION
    }

    /// <summary>
    /// Bits of a camera user's rights, as SecurityManager.IsAllowed tests them.
    /// </summary>
    public enum SecurityRights : long
    {
        EditDeviceSettings = 0x00000100      // camera settings write
    }

    public static class Right
    {
        public const long Audio_Listen = 0x00000008;                         // audio listen
        public const long Audio_ActivateAlarmOutputOnDemand = 0x00002000;    // camera control
    }

    /// <summary>
    /// A rule's actions (EventAction bits). No EventAction bit names audio; recording the
    /// audio with the clip takes the next bit.
    /// </summary>
    public static class RuleActionType
    {
        public const int XEventActionType_Relay = EventAction.ACTIVATE_ALARM_OUTPUT;
        public const int XEventActionType_Video = EventAction.RECORD_CLIP;
        public const int XEventActionType_Raw = EventAction.RECORD_MAXIMUM_QUALITY;
        public const int XEventActionType_Alarm = EventAction.SEND_ALARMS;
        public const int XEventActionType_Email = EventAction.SEND_EMAIL;
        public const int XEventActionType_Audio = EventAction.MAX_ACTION * 2;
    }

    public static class FusionModel
    {
        /// <summary>
        /// A rule's activity codes (ServerIncidentActivityType) that need no region.
        /// </summary>
        public enum VideoActivity_type
        {
            ActivitySchedule = ServerIncidentActivityType.SCHEDULE_STARTED,
            VideoAlarm = ServerIncidentActivityType.ALARM_INPUT
        }
    }

    /// <summary>
    /// The activities that an alarm sound can be chosen for in the preferences.
    /// </summary>
    public enum ActivityID
    {
        AlarmLive = 1,
        AlarmLiveDoorSwing,
        AlarmLiveSabotage,
        AlarmLiveGate,
        ZoneIntrusion,
        ZoneEscape,
        ZoneEscapeDoorSwing,
        ZoneEscapeSabotage,
        NetworkStatusLostConnection,
        NetworkStatusRegainedConnection,
        VMSConnectionOffline,
        VMSConnectionOfflineDoorSwing,
        FirePositive,
        FirePositiveIRColor,
        FirePositiveVisibleColor,
        Smoke,
        FireFault,
        Dryfire,
        DryfireVisibleColor,
        PTZControlGranted,
        PTZControlTimedOut,
        LPRAlert
    }

    /// <summary>
    /// The object classes of the player's metadata (a mask of one bit each).
    /// </summary>
    public enum VisibleObjectType : ushort
    {
        PERSON = 1,
        VEHICLE = 2,
        BICYCLE = 4,
        TRUCK = 8,
        PERSON_OR_BICYCLE = PERSON | BICYCLE
    }

    /// <summary>
    /// The server's target type (ObjectType) that a class of the player's metadata stands for.
    /// </summary>
    public enum TargetType : ushort
    {
        Person = ObjectType.PERSON,
        Bicycle = ObjectType.VEHICLE,
        Car = ObjectType.VEHICLE,
        Truck = ObjectType.VEHICLE
    }

    public static class ConstantConverter
    {
        /// <summary>
        /// The object type mask bit (ObjectType) of a server target type: person and vehicle
        /// have their own bits, every other type counts as unknown.
        /// </summary>
        public static int ServerTargetTypeToServerTargetTypeMask(int serverTargetType)
        {
            switch (serverTargetType)
            {
                case (int)ObjectType.PERSON:
                    return (int)ObjectType.PERSON;
                case (int)ObjectType.VEHICLE:
                    return (int)ObjectType.VEHICLE;
                default:
                    return (int)ObjectType.UNKNOWN;
            }
        }
    }
}
