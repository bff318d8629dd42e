using TelviTec.FusionView.Resources;

namespace TelviTec.WebServiceProxy {
    /// <summary>
    /// Display text for the server's numeric codes. Each code maps to a UIText key; a code with no
    /// name maps to the "Undefined" key of its kind.
    /// </summary>
    public static class ConstantToStringConverter {

        public static string GetActivityString(int activity) {
            return UIText.Get(activityKey(activity));
        }

        private static string activityKey(int activity) {
            switch (activity) {
                case ServerIncidentActivityType.SYSTEM_EVENT: return "ActivitySystemEvent";
                case ServerIncidentActivityType.OBJECT_PRESENT: return "ActivityObjectPresent";
                case ServerIncidentActivityType.OBJECT_CROSSED: return "ActivityObjectCrossed";
                case ServerIncidentActivityType.OBJECT_ENTERS: return "ActivityObjectEnters";
                case ServerIncidentActivityType.OBJECT_LEAVES: return "ActivityObjectLeaves";
                case ServerIncidentActivityType.TOO_MANY: return "ActivityTooMany";
                case ServerIncidentActivityType.TOO_FEW: return "ActivityTooFew";
                case ServerIncidentActivityType.DIRECTION_VIOLATED: return "ActivityDirectionViolated";
                case ServerIncidentActivityType.SCHEDULE_STARTED: return "ActivityScheduleStarted";
                case ServerIncidentActivityType.ALARM_INPUT: return "ActivityAlarmInput";
                case ServerIncidentActivityType.MONITORED_OBJECT_OCCLUDED: return "ActivityMonitoredObjectOccluded";
                case ServerIncidentActivityType.MONITORED_OBJECT_MISSING: return "ActivityMonitoredObjectMissing";
                case ServerIncidentActivityType.OBJECT_LOITERING: return "ActivityObjectLoitering";
                case ServerIncidentActivityType.OBJECT_STOPPED: return "ActivityObjectStopped";
                case ServerIncidentActivityType.OBJECT_APPEARS: return "ActivityObjectAppears";
                case ServerIncidentActivityType.OBJECT_DISAPPEARS: return "ActivityObjectDisappears";
                case ServerIncidentActivityType.ENTER_COUNTING: return "ActivityEnterCounting";
                case ServerIncidentActivityType.LEAVE_COUNTING: return "ActivityLeaveCounting";
                case ServerIncidentActivityType.CROSSED_COUNTING: return "ActivityCrossedCounting";
                case ServerIncidentActivityType.OBJECT_NOT_PRESENT: return "ActivityObjectNotPresent";
                case ServerIncidentActivityType.VIDEO_LOSS: return "AlarmTypeVideoLoss";
                case ServerIncidentActivityType.CONTRAST_LOSS: return "AlarmTypeContrastLoss";
                case ServerIncidentActivityType.SCENE_CHANGE: return "AlarmTypeSceneChange";
                case ServerIncidentActivityType.REBOOT_AFTER_ABRUPT_SHUTDOWN: return "AlarmTypeRebootAfterAbruptShutdown";
                case ServerIncidentActivityType.CAMERA_CONNECTED: return "AlarmTypeCameraConnected";
                case ServerIncidentActivityType.CAMERA_DISCONNECTED: return "AlarmTypeCameraDisconnected";
                case ServerIncidentActivityType.SYSTEM_TIME_CHANGE: return "AlarmTypeSystemTimeChange";
                case ServerIncidentActivityType.SYSTEM_BUSY: return "AlarmTypeCameraBusy";
                case ServerIncidentActivityType.BOOT_FACTORY_IMAGE: return "AlarmTypeBootFactoryImage";
                case ServerIncidentActivityType.NTP_SERVER_UNREACHABLE: return "AlarmTypeNtpServerUnreachable";
                default: return "ActivityUndefined";
            }
        }
    }
}
