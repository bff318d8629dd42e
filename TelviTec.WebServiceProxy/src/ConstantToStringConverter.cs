/*
 * Turns the server's integer codes into localized display text by choosing a UIText key and
 * passing it to UIText.Get. The codes are incident activities, object types, object-type mask bits
 * and rule actions. Both activity getters take their key from activityKey, so the short and long
 * texts of one activity always start from the same base key. A code that matches no case falls
 * back to an Undefined key, except in action masks, which are expanded bit by bit into a list
 * where unmatched bits simply add nothing.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Resources;

namespace TelviTec.WebServiceProxy {
    /// <summary>
    /// Display text for the server's numeric codes. Each code maps to a UIText key; a code with no
    /// name maps to the "Undefined" key of its kind.
    /// </summary>
    public static class ConstantToStringConverter {

        public static string GetActivityString(int activity) {
            // Uses the base key from activityKey unchanged, so an unknown code yields the text
            // stored under ActivityUndefined.
            return UIText.Get(activityKey(activity));
        }

        /// <summary>The longer text of an activity, as rule descriptions show it.</summary>
        public static string GetActivityStringLong(int activity) {
            // Appends Long to the same base key: OBJECT_CROSSED reads ActivityObjectCrossedLong,
            // VIDEO_LOSS reads AlarmTypeVideoLossLong, and an unknown code reads
            // ActivityUndefinedLong.
            return UIText.Get(activityKey(activity) + "Long");
        }

        /// <summary>The kind of one object, as an incident names it.</summary>
        public static string GetObjectTypeString(int objectType) {
            // The int is compared with each ObjectType member cast to int, so any value equal to
            // none of the three gets the ObjectTypeUndefined text.
            switch (objectType) {
                case (int)ObjectType.PERSON: return UIText.Get("ObjectTypePerson");
                case (int)ObjectType.VEHICLE: return UIText.Get("ObjectTypeVehicle");
                case (int)ObjectType.UNKNOWN: return UIText.Get("ObjectTypeUnknown");
                default: return UIText.Get("ObjectTypeUndefined");
            }
        }

        /// <summary>The kind of objects one bit of a rule's or search's object type mask stands for.</summary>
        public static string GetObjectTypeMaskString(int mask) {
            // Matches the whole value against the three ObjectType members rather than testing
            // bits. Any value equal to none of them gets ObjectTypeUndefined, the same key
            // GetObjectTypeString uses, so a mask with several bits set has to be split into
            // single bits before the call.
            switch (mask) {
                case (int)ObjectType.PERSON: return UIText.Get("ObjectTypeMaskPeople");
                case (int)ObjectType.VEHICLE: return UIText.Get("ObjectTypeMaskVehicles");
                case (int)ObjectType.UNKNOWN: return UIText.Get("ObjectTypeMaskUnknownObjects");
                default: return UIText.Get("ObjectTypeUndefined");
            }
        }

        /// <summary>
        /// One text for each action bit set in actionTypes, lowest bit first. A recorded clip is
        /// named with audio only when hasAudioInput is true (null: the cameras differ).
        /// </summary>
        public static List<string> GetActionTypeStringList(int actionTypes, bool? hasAudioInput) {
            // Starts empty and is returned as is, so an actionTypes of zero gives an empty list,
            // never null.
            List<string> list = new List<string>();
            // Walks the powers of two 1, 2, 4 and so on up to MAX_ACTION, so set bits above
            // MAX_ACTION are never looked at. With actionTypes 5, only bits 1 and 4 pass the test,
            // and their texts are added in that order.
            for (int bit = 1; bit <= EventAction.MAX_ACTION; bit *= 2) {
                if ((actionTypes & bit) == 0) {
                    continue;
                }
                // A set bit that equals none of the EventAction constants adds nothing, so the
                // list can be shorter than the number of set bits.
                switch (bit) {
                    case EventAction.ACTIVATE_ALARM_OUTPUT: list.Add(UIText.Get("ActionActivateAlarmOutput")); break;
                    // The comparison with true treats null like false, so a mix of cameras with
                    // and without audio gets the plain clip text.
                    case EventAction.RECORD_CLIP: list.Add(UIText.Get(hasAudioInput == true ? "ActionRecordClipWithAudio" : "ActionRecordClip")); break;
                    case EventAction.RECORD_MAXIMUM_QUALITY: list.Add(UIText.Get("ActionRecordMaximumQuality")); break;
                    case EventAction.RECORD_MINIMUM_QUALITY: list.Add(UIText.Get("ActionRecordMinimumQuality")); break;
                    case EventAction.SEND_ALARMS: list.Add(UIText.Get("ActionSendAlarms")); break;
                    case EventAction.SEND_EMAIL: list.Add(UIText.Get("ActionSendEmail")); break;
                    case EventAction.STORE_METADATA: list.Add(UIText.Get("ActionStoreMetadata")); break;
                }
            }
            return list;
        }

        /// <summary>
        /// Both activity getters go through this key table. The system codes from VIDEO_LOSS on map
        /// to AlarmType keys rather than Activity keys, and SYSTEM_BUSY maps to
        /// AlarmTypeCameraBusy. The case labels are constants, so two codes with the same value
        /// would fail to compile.
        /// </summary>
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
