/*
 * Holds an editable copy of a server alarm rule: one constructor reads a ServerRule, Clone
 * produces a copy for editing, and CreateServerRule builds a ServerRule back from the current
 * values. Only the first server sensor is kept, wrapped in a RawSensor, and actions are wrapped in
 * RawActions, while activity, schedule and recipients are held as the server types themselves. The
 * properties are plain get/set wrappers with no checks, so any value, including null, can be
 * stored.
 */
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class RawRule
    {
        /// <summary>An alarm of the rule ends when the activity ends (a negative duration).</summary>
        public const int TERMINATE_ALARM_NEVER = -1;
        /// <summary>Bounds of the time after which an alarm ends by itself: a minute to 12 hours.</summary>
        public const int TERMINATE_ALARM_AUTO_MIN_TIME_SEC = 60;
        public const int TERMINATE_ALARM_AUTO_MAX_TIME_SEC = 43200;
        public const int SENSITIVITY_DEFAULT = 5;

        private ServerViqID _id;
        private string _name;
        private RawActions _actions;
        private ServerActivity _activity;
        private ServerRuleRecipient[] _recipients;
        private ServerRuleSchedule _schedule;
        private RawSensor _sensor;
        private bool _enabled;
        private long _groupId;
        private string _message;
        private int _objectTypes;
        private int _priority;
        private int _sensitivity;
        private int _timeoutSec;
        
        /// <summary>
        /// Leaves every reference field null and every number zero; Clone relies on it and then
        /// sets each property itself.
        /// </summary>
        public RawRule()
        {
        }
        
		/// <summary>
		/// Requires rule and rule.data to be non-null. The recipients array is stored as is, so
		/// this rule and the source ServerRule share the same array.
		/// </summary>
		public RawRule(ServerRule rule)
        {
            ID = rule.id;
            Name = rule.data.name;
            Actions = new RawActions(rule.data.actions);
            Activity = rule.data.activity;
            // A rule with a null or empty sensors array gets no Sensor; if the array has several
            // entries, all after the first are dropped, e.g. two sensors in gives a Sensor built
            // from sensors[0] only.
            if (rule.data.sensors != null && rule.data.sensors.Length > 0)
            {
                Sensor = new RawSensor(rule.data.sensors[0]);
            }
            Schedule = rule.data.schedule;
            Recipients = rule.data.recipients;
            Enabled = rule.data.enabled;
            GroupId = rule.data.groupId;
            Message = rule.data.message;
            ObjectTypes = rule.data.objectTypes;
            Priority = rule.data.priority;
            Sensitivity = rule.data.sensitivityLevel;
            TimeoutSec = rule.data.timeoutSec;
        }
        
		/// <summary>
		/// Activity and Schedule must be non-null here because their Clone is called without a
		/// check, whereas a null Sensor or Recipients is carried over as null.
		/// </summary>
		public RawRule Clone()
        {
            RawRule rule = new RawRule();
            rule.ID = ID;
            rule.Name = Name;
            rule.Actions = new RawActions(Actions);
            rule.Activity = Activity.Clone();
            if (Sensor != null)
            {
                rule.Sensor = new RawSensor(Sensor);
            }
            rule.Schedule = Schedule.Clone();
            // Builds new recipient objects so edits to the copy do not reach the original array;
            // only recipientId is carried into each one, and other recipient fields keep their
            // defaults.
            if (Recipients != null)
            {
                rule.Recipients = new ServerRuleRecipient[Recipients.Length];
                for (int i = 0; i < Recipients.Length; i++)
                {
                    rule.Recipients[i] = new ServerRuleRecipient();
                    rule.Recipients[i].recipientId = Recipients[i].recipientId;
                }
            }
            rule.Enabled = Enabled;
            rule.GroupId = GroupId;
            rule.Message = Message;
            rule.ObjectTypes = ObjectTypes;
            rule.Priority = Priority;
            rule.Sensitivity = Sensitivity;
            rule.TimeoutSec = TimeoutSec;
            return rule;
        }

        /// <summary>
        /// Activity, Schedule and Recipients are handed over without copying, so the returned
        /// ServerRule shares them with this rule; Actions must be non-null because its ActionTypes
        /// is read.
        /// </summary>
        public ServerRule CreateServerRule()
        {
            ServerRule newRule = new ServerRule();
            newRule.data = new ServerRuleData();
            newRule.id = ID;
            newRule.data.name = Name;
            newRule.data.actions = Actions.ActionTypes;
            newRule.data.activity = Activity;
            // Without a Sensor the sensors field of the new rule data is left unset, matching the
            // constructor, which skips a null or empty sensors array.
            if (Sensor != null)
            {
                newRule.data.sensors = new ServerRuleSensor[1];
                newRule.data.sensors[0] = Sensor.CreateServerRuleSensor();
            }
            newRule.data.schedule = Schedule;
            newRule.data.recipients = Recipients;
            newRule.data.enabled = Enabled;
            newRule.data.groupId = GroupId;
            newRule.data.message = Message;
            newRule.data.objectTypes = ObjectTypes;
            newRule.data.priority = Priority;
            newRule.data.sensitivityLevel = Sensitivity;
            newRule.data.timeoutSec = TimeoutSec;
            return newRule;
        }
        
        public ServerViqID ID
        {
            get { return _id; }
            set { _id = value; }
        }
        
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        public RawActions Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }
        
        public ServerActivity Activity
        {
            get { return _activity; }
            set { _activity = value; }
        }
        
        public RawSensor Sensor
        {
            get { return _sensor; }
            set { _sensor = value; }
        }
        
        public ServerRuleSchedule Schedule
        {
            get { return _schedule; }
            set { _schedule = value; }
        }

        public ServerRuleRecipient[] Recipients
        {
            get { return _recipients; }
            set { _recipients = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public long GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public int ObjectTypes
        {
            get { return _objectTypes; }
            set { _objectTypes = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public int Sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }

        public int TimeoutSec
        {
            get { return _timeoutSec; }
            set { _timeoutSec = value; }
        }
    }
}
