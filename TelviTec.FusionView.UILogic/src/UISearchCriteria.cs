/*
 * Each criterion is kept as a value plus a "use" flag that the Add, Remove and Set calls change
 * together. The flags for cameras, object types and appearance targets are computed from their
 * contents instead of being stored. Cameras and targets sit in private lists that skip nulls and
 * duplicates. IsAllowed reports which criteria fit the current Type. The two Convert methods read
 * the fields directly, flatten them into the server's incident or video request, and change
 * minutes to seconds where the server needs it. DescendingStringComparer orders strings by
 * reversed ordinal comparison.
 */
using System;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The criteria of one incident or video search, as the search controls build them through
    /// SearchManager; converted to the server's search criteria when the search starts.
    /// </summary>
    public class UISearchCriteria
    {
        /// <summary>
        /// Never null, and holds distinct non-null ids in the order they were added; CameraIds
        /// exposes it only while it has entries.
        /// </summary>
        private List<ServerViqID> _cameraIds = new List<ServerViqID>();
        /// <summary>
        /// Targets are distinct by their targetId and cameraId pair (findTarget), not by object
        /// reference.
        /// </summary>
        private List<ServerSearchAppearanceTargetID> _targetIds = new List<ServerSearchAppearanceTargetID>();

        public UISearchCriteria()
        {
            // Defaults come from Initialize, so a new instance covers the last hour with the
            // interval on; Type keeps its enum default.
            Initialize();
        }

        public SearchType Type { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool UseLocalCameraTime { get; set; }
        public bool UseTimeInterval { get; set; }
        public int IntervalHours { get; set; }

        /// <summary>Null while no camera is chosen: all cameras.</summary>
        public List<ServerViqID> CameraIds { get { return _cameraIds.Count > 0 ? _cameraIds : null; } }
        /// <summary>
        /// There is no setter; it turns false only when RemoveCamera or Initialize empties the
        /// list.
        /// </summary>
        public bool UseCameras { get { return _cameraIds.Count > 0; } }

        public int ActivityType { get; set; }
        public bool UseActivity { get; set; }

        public bool AlarmInput { get; set; }
        public bool UseAlarmInput { get; set; }

        public int AcknowledgementDelay { get; set; }
        public bool UseAcknowledgement { get; set; }

        /// <summary>Bit mask of object types.</summary>
        public int ObjectTypes { get; set; }
        /// <summary>
        /// Follows the mask, so AddObjectType(0) leaves it false, and removing the last bit turns
        /// it off.
        /// </summary>
        public bool UseObjectType { get { return ObjectTypes != 0; } }

        public string RuleName { get; set; }
        public bool UseRuleName { get; set; }

        public List<ServerSearchAppearanceTargetID> TargetIds { get { return _targetIds; } }
        public int AppearanceObjectType { get; set; }
        public bool UseAppearance { get { return _targetIds.Count > 0; } }

        public int DwellTime { get; set; }
        public bool UseDwellTime { get; set; }

        public bool SceneChange { get; set; }
        public bool UseSceneChange { get; set; }

        /// <summary>
        /// Clears every criterion; the search type stays. The time is the last hour before the
        /// search starts.
        /// </summary>
        public void Initialize()
        {
            // EndTime is read once and StartTime is derived from it, so both come from one clock
            // reading: at 14:30 the window is 13:30 to 14:30.
            EndTime = DateTime.Now;
            StartTime = EndTime.AddHours(-1);
            UseLocalCameraTime = false;
            UseTimeInterval = true;
            IntervalHours = 1;
            _cameraIds.Clear();
            _targetIds.Clear();
            ActivityType = 0;
            UseActivity = false;
            AlarmInput = false;
            UseAlarmInput = false;
            AcknowledgementDelay = 0;
            UseAcknowledgement = false;
            ObjectTypes = 0;
            RuleName = "";
            UseRuleName = false;
            AppearanceObjectType = 0;
            DwellTime = 0;
            UseDwellTime = false;
            SceneChange = false;
            UseSceneChange = false;
        }

        /// <summary>
        /// Which criteria the current search type can take: a video search has no activity,
        /// acknowledgement or rule; an archive search takes only cameras and time.
        /// </summary>
        public bool IsAllowed(SearchCriteria criterion)
        {
            // Initialize does not reset Type, so the answer depends on whatever type was last set.
            switch (Type)
            {
                case SearchType.RULE_VIOLATIONS:
                    return criterion != SearchCriteria.SceneChange;
                case SearchType.ALL_VIDEO:
                    return criterion != SearchCriteria.Activity && criterion != SearchCriteria.AcknowledgementDelay
                        && criterion != SearchCriteria.RuleName;
                case SearchType.ARCHIVED_ALARMS:
                case SearchType.ALL_ARCHIVED_VIDEO:
                    // Both archive types allow only Time and Camera and return false for every
                    // other criterion.
                    return criterion == SearchCriteria.Time || criterion == SearchCriteria.Camera;
                default:
                    // Any type not listed above allows every criterion.
                    return true;
            }
        }

        public void AddActivityType(int type)
        {
            // Only one activity is held, so adding a type replaces the previous one.
            ActivityType = type;
            UseActivity = true;
        }

        public void RemoveActivityType(int type)
        {
            // Removing a type other than the current one does nothing: with ActivityType 3,
            // RemoveActivityType(5) keeps 3 and the flag.
            if (ActivityType == type)
            {
                ActivityType = 0;
                UseActivity = false;
            }
        }

        public void SetAlarmInput(bool state, bool use)
        {
            AlarmInput = state;
            UseAlarmInput = use;
        }

        public void AddCamera(UICamera camera)
        {
            AddCamera(camera.ID);
        }

        public void AddCamera(ServerViqID cameraId)
        {
            // Contains uses the list's default equality comparer for ServerViqID; a null id is
            // ignored.
            if (cameraId != null && !_cameraIds.Contains(cameraId))
            {
                _cameraIds.Add(cameraId);
            }
        }

        public void RemoveCamera(ServerViqID cameraId)
        {
            // Removing an id that is not in the list does nothing.
            _cameraIds.Remove(cameraId);
        }

        public void SetAcknowledgement(int delayMin, bool use)
        {
            AcknowledgementDelay = delayMin;
            UseAcknowledgement = use;
        }

        /// <summary>
        /// useTimeInterval keeps (true) or ends (false) a relative interval; intervalHours above 0
        /// replaces its length.
        /// </summary>
        public void SetTime(DateTime startTime, DateTime endTime, bool useLocalCameraTime, bool useTimeInterval, int intervalHours)
        {
            StartTime = startTime;
            EndTime = endTime;
            UseLocalCameraTime = useLocalCameraTime;
            UseTimeInterval = useTimeInterval;
            // Zero or a negative number keeps the previous length, so a caller can change only the
            // times by passing 0.
            if (intervalHours > 0)
            {
                IntervalHours = intervalHours;
            }
        }

        public void SetTimeInterval(int numHours)
        {
            IntervalHours = numHours;
            UseTimeInterval = true;
        }

        public void AddObjectType(int type)
        {
            // Bitwise OR: a mask of 1 with type 4 added becomes 5; adding a bit that is already
            // set changes nothing.
            ObjectTypes |= type;
        }

        public void RemoveObjectType(int type)
        {
            // Clears only the given bits: 5 with type 4 removed becomes 1.
            ObjectTypes &= ~type;
        }

        /// <summary>An empty name means any rule.</summary>
        public void AddRuleName(string name)
        {
            // Null is stored as an empty string, so RuleName is never null and UseRuleName follows
            // its length.
            RuleName = name ?? "";
            UseRuleName = RuleName.Length > 0;
        }

        public void RemoveRuleName(string name)
        {
            // Clears only on an exact, case-sensitive match with the current name.
            if (RuleName == name)
            {
                AddRuleName("");
            }
        }

        public void AddTargetObject(ServerSearchAppearanceTargetID id)
        {
            // Null ids and ids whose targetId and cameraId pair is already present are ignored.
            if (id != null && findTarget(id) < 0)
            {
                _targetIds.Add(id);
            }
        }

        public void RemoveTargetObject(ServerSearchAppearanceTargetID id)
        {
            // Matching is by field values, so a different instance with the same ids removes the
            // stored entry.
            int i = findTarget(id);
            if (i >= 0)
            {
                _targetIds.RemoveAt(i);
            }
        }

        public void SetDwellTime(int dwellTimeSec, bool use)
        {
            DwellTime = dwellTimeSec;
            UseDwellTime = use;
        }

        public void SetSceneChange(bool state, bool use)
        {
            SceneChange = state;
            UseSceneChange = use;
        }

        public ServerIncidentSearchCriteria ConvertToIncidentSearchRaw()
        {
            ServerIncidentSearchCriteria raw = new ServerIncidentSearchCriteria();
            raw.startTime = StartTime;
            raw.endTime = EndTime;
            raw.useLocalCameraTime = UseLocalCameraTime;
            raw.useCameras = UseCameras;
            // With no cameras this is an empty array rather than null, and useCameras false
            // accompanies it.
            raw.cameraIDs = _cameraIds.ToArray();
            raw.useActivityType = UseActivity;
            raw.activityType = ActivityType;
            raw.useAlarmInputState = UseAlarmInput;
            raw.alarmInputState = AlarmInput;
            raw.useAcknowledgementDelay = UseAcknowledgement;
            // The server takes seconds, so a 5-minute delay is sent as 300.
            raw.acknowledgementDelaySeconds = AcknowledgementDelay * 60;
            raw.useObjectType = UseObjectType;
            raw.objectTypes = ObjectTypes;
            raw.useRuleName = UseRuleName;
            raw.ruleName = RuleName;
            raw.useObjectAppearance = UseAppearance;
            raw.targetIDs = _targetIds.ToArray();
            raw.useDuration = UseDwellTime;
            raw.durationSeconds = DwellTime;
            return raw;
        }

        /// <summary>
        /// The video request carries scene change but no activity, acknowledgement or rule name,
        /// the same set IsAllowed permits for ALL_VIDEO.
        /// </summary>
        public ServerVideoSearchCriteria ConvertToVideoSearchRaw()
        {
            ServerVideoSearchCriteria raw = new ServerVideoSearchCriteria();
            raw.startTime = StartTime;
            raw.endTime = EndTime;
            raw.useLocalCameraTime = UseLocalCameraTime;
            raw.useCameras = UseCameras;
            raw.cameraIDs = _cameraIds.ToArray();
            raw.useAlarmInputState = UseAlarmInput;
            raw.alarmInputState = AlarmInput;
            raw.useObjectType = UseObjectType;
            raw.objectTypes = ObjectTypes;
            raw.useObjectAppearance = UseAppearance;
            raw.targetIDs = _targetIds.ToArray();
            raw.useDwellTime = UseDwellTime;
            raw.dwellTimeSeconds = DwellTime;
            raw.useSceneChange = UseSceneChange;
            raw.sceneChange = SceneChange;
            return raw;
        }

        private int findTarget(ServerSearchAppearanceTargetID id)
        {
            // A target matches when both targetId and cameraId are equal; -1 means not found.
            return _targetIds.FindIndex(t => t.targetId == id.targetId && t.cameraId == id.cameraId);
        }
    }
}

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Orders search results by clip key, newest (largest) first.
    /// </summary>
    public class DescendingStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // The arguments are swapped to give descending order: "b" comes before "a". Ordinal
            // comparison ignores culture, and because CompareOrdinal ranks null lowest, nulls end
            // up last.
            return string.CompareOrdinal(y, x);
        }
    }
}
