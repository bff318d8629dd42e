/*
 * Wraps a server rule record (RawRule) for the UI, with typed properties, localized display
 * strings, defaults for new rules and equality checks. Most properties read and write _rawRule
 * directly. Actions, schedule, group ID and camera are held in separate fields, and ConvertToRaw
 * writes the actions, schedule and group ID back into _rawRule. ConvertFromRaw goes the other way:
 * it rebuilds those fields from a raw rule and looks up the camera through the sensor's SOI.
 * Action types are bit masks, changed through the static mask helpers, and IsSimilar and Equals
 * compare two rules field by field.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
	public class UIRule : ICloneable
	{
		/// <summary>
		/// Bitwise OR of the three object type flags. ConvertFromRaw and GetObjectTypeString both
		/// put this in place of a zero object-type mask.
		/// </summary>
		public const int ALL_OBJECT_TYPES = (int)ObjectType.PERSON | (int)ObjectType.VEHICLE | (int)ObjectType.UNKNOWN;
		public const int OBJECT_TYPE_PERSON = (int)ObjectType.PERSON;
		public const int OBJECT_TYPE_VEHICLE = (int)ObjectType.VEHICLE;
		public const int OBJECT_TYPE_SUSPICIOUS = (int)ObjectType.UNKNOWN;
		// Activity flags: a monitored object's occlusion is ignored; objects are matched as a group.
		public const int ACTIVITY_FLAG_IGNORE_OCCLUSION_PERIOD = (int)ActivityModifierFlag.TargetBlocked;
		public const int ACTIVITY_FLAG_VIQBRAIN_GROUP_MATCHING = 4;

		/// <summary>
		/// Holds the rule's data; most setters write straight into it, so it must be non-null
		/// before any property is used.
		/// </summary>
		RawRule _rawRule;
		/// <summary>
		/// Kept apart from _rawRule and copied into _rawRule.Actions only by ConvertToRaw, so
		/// action edits reach the raw rule only after that call.
		/// </summary>
		RawActions _actions;
		DataManager _dm = DataManager.GetInstance();
		/// <summary>
		/// Turned into the raw schedule by ConvertToRaw; ConvertFromRaw builds it from the raw
		/// rule's schedule.
		/// </summary>
		UISchedule _schedule;
		/// <summary>
		/// Found from the sensor's SOI through DataManager when a sensor is set, and reset to null
		/// when the sensors are cleared.
		/// </summary>
		UICamera _camera;
		RuleGroupID _groupId;

		/// <summary>
		/// Returns null when no sensor is attached, so callers can test for a sensor through this.
		/// </summary>
		public ServerViqID SoiId
		{
			get
			{
                if (Sensor == null)
                {
                    return null;
                }
				return Sensor.SoiId;
			}
		}

		public RawSensor Sensor
		{
			get
			{
				return _rawRule.Sensor;
			}
			set
			{
                // The setter reads value.SoiId before any null check, so value must be non-null;
                // use ClearSensors to detach a sensor. If DataManager has no SOI with that ID, the
                // camera becomes null and a failure is logged.
                MiscUtils.CheckGUI();

				_rawRule.Sensor = value;
				UISoi soi = _dm.FindSoi(value.SoiId);
				if (soi != null)
				{
					_camera = _dm.FindCameraForSoi(soi.ID);
				}
				else
				{
					_camera = null;

					Logger.Fail("Adding null sensor {0} to rule", value.SoiId);
				}
			}
		}

        public ServerViqID ID
		{
			get
			{
				return _rawRule.ID;
			}
			set
			{
				_rawRule.ID = value;
			}
		}

		public string Name
		{
			get
			{
				return _rawRule.Name;
			}
			set
			{
				_rawRule.Name = value;
			}
		}

		public RawActions Actions
		{
			get
			{
				return _actions;
			}
			set
			{
				_actions = value;
			}
		}

		public ServerActivity Activity
		{
			get
			{
				return _rawRule.Activity;
			}
			set
			{
                Logger.Assert(_rawRule != null);
				
				if (value == Activity)
				{
					// nothing to do
					return;
				}

				_rawRule.Activity = value;
			}
		}

		public string ActivityTypeString
		{
			get
			{
                // Returns an empty string when no activity is set.
                if (Activity != null)
                {
                    return ConstantToStringConverter.GetActivityStringLong(Activity.type);
                }

                return String.Empty;
			}
		}

		public string ActivityTime1String
		{
			get
			{
				StringBuilder builder = new StringBuilder();

				// Reads Activity.type without a null check, so an activity must be set. Activity
				// types not listed below give an empty string, and a zero time1Sec also gives an
				// empty string. Example: DWELL with time1Sec 90 gives the MaxDwellTime label
				// followed by the converted 90-second time.
				switch (Activity.type)
				{
					case (int)RuleActivity.ANY_MOTION:
					case (int)RuleActivity.CROSS_LINE:
					case (int)RuleActivity.DWELL:
					case (int)RuleActivity.LOITER:
					case (int)RuleActivity.INACTIVE:
					case (int)RuleActivity.OCCUPANCY:
					case (int)RuleActivity.VADETECT:
					{
                        if (Activity.time1Sec == 0)
						{
							return "";
						}
						
						builder.Append(UIText.Get("MaxDwellTime"));
						builder.Append(MiscUtils.ConvertSecondsToTimeString(Activity.time1Sec, false));
						break;
					}
					case (int)RuleActivity.CLEAR_TIMER:
					case (int)RuleActivity.SET_TIMER:
					case (int)RuleActivity.TIMER:
					{
						if (Activity.time1Sec == 0)
						{
							return "";
						}
						
						builder.Append(UIText.Get("WithinTimeSpanOf"));
						builder.Append(MiscUtils.ConvertSecondsToTimeString(Activity.time1Sec, false));
						break;
					}
				}

				return builder.ToString();
			}
		}

		public string ActivityLimitString
		{
			get
			{
				// Only CROSS_LINE, OCCUPANCY and the three timer activities show a limit, and a
				// negative limit shows nothing; a limit of 0 is still formatted.
				if ((Activity.type != (int)RuleActivity.CROSS_LINE) && 
					(Activity.type != (int)RuleActivity.OCCUPANCY) &&
					(Activity.type != (int)RuleActivity.CLEAR_TIMER) &&
					(Activity.type != (int)RuleActivity.SET_TIMER) &&
					(Activity.type != (int)RuleActivity.TIMER))
				{
					return "";
				}

				if (Activity.limit >= 0)
				{
					return String.Format(UIText.Get("RuleActivityLimitFormat"), Activity.limit);
				}

				return "";
			}
		}

		public string ActivityLimitDensityString
		{
			get
			{
				// Always returns an empty string, whatever the activity.
				return "";
			}
		}

		public int ObjectTypes
		{
			get
			{
				return _rawRule.ObjectTypes;
			}
			set 
			{
				Logger.Assert(_rawRule != null);

				// The value is stored only when _rawRule exists, even if the assertion above does
				// not stop execution.
				if (_rawRule != null)
				{
					_rawRule.ObjectTypes = value;
				}
			}
		}

		public string ObjectTypeString
		{
			get
			{
                if (Activity != null)
                {
                    // Tamper and the three event activities have no object type, facial
                    // recognition shows a fixed label, and every other activity describes the
                    // ObjectTypes mask.
                    if ((Activity.type == (int)RuleActivity.TAMPER) ||
                        (Activity.type == (int)RuleActivity.EVENT_DISARMED) ||
                        (Activity.type == (int)RuleActivity.EVENT_MALFUNCTION) ||
                        (Activity.type == (int)RuleActivity.EVENT_BAD_IMAGE))
                    {
                        return "";
                    }
                    else if (Activity.type == (int)RuleActivity.FACIAL_RECOG)
                    {
                        return UIText.Get("MonitoredObject");
                    }
                }
				// get the value from the present state
				return GetObjectTypeString(ObjectTypes);
			}
		}

		public int SensorType
		{
			get
			{
                // ENTER_NUM and TIMER give a line edge; every other activity gives a box. Reads
                // Activity.type without a null check.
                if ((Activity.type == (int)RuleActivity.ENTER_NUM) || 
                    (Activity.type == (int)RuleActivity.TIMER))
				{
					return (int)RuleEdgeType.LINE;
				}
				return (int)RuleEdgeType.BOX;
			}
		}

		public UISchedule Schedule
		{
			get
			{
				return _schedule;
			}
			set
			{
				_schedule = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return _rawRule.Enabled;
			}
			set
			{
				_rawRule.Enabled = value;
			}
		}

		public int Priority
		{
			get
			{
				return _rawRule.Priority;
			}
			set
			{
				_rawRule.Priority = value;
			}
		}

		public string PriorityString
		{
			get
			{
				// A value outside LOW, MEDIUM and HIGH logs a failure and returns the untranslated
				// text "Invalid".
				switch (Priority)
				{
					case (int)RulePriority.LOW:
						return UIText.Get("RulePriorityLow");
					case (int)RulePriority.MEDIUM:
						return UIText.Get("RulePriorityMedium");
					case (int)RulePriority.HIGH:
						return UIText.Get("RulePriorityHigh");
					default:
						Logger.Fail("Invalid rule priority");
						return "Invalid";
				}
			}
		}

		public int Sensitivity
		{
			get
			{
				return _rawRule.Sensitivity;
			}
			set
			{
				_rawRule.Sensitivity = value;
			}
		}

		public string TextMessage
		{
			get
			{
				return _rawRule.Message;
			}
			set
			{
				_rawRule.Message = value;
			}
		}


		public int MaxAlarmDurationSec
		{
			get
			{
                // Reading this property also rewrites the stored timeout into range, so even a
                // getter call changes _rawRule. When no activity is set, or the activity is
                // TAMPER, it returns Int32.MaxValue and leaves the stored value as it is.
                if ((Activity != null) && (Activity.type != (int)RuleActivity.TAMPER))
				{
					// for time specified values get what is in the rule
					if (_rawRule.TimeoutSec != RawRule.TERMINATE_ALARM_NEVER && _rawRule.TimeoutSec < RawRule.TERMINATE_ALARM_AUTO_MIN_TIME_SEC)
					{
						// for time-specified values less than 60 floor it to 1 min (to support legacy code)
						_rawRule.TimeoutSec = RawRule.TERMINATE_ALARM_AUTO_MIN_TIME_SEC;
					}
					// for time-specified values greater than 1 hour cap it to 1 hour (to support legacy code)
					else if (_rawRule.TimeoutSec > RawRule.TERMINATE_ALARM_AUTO_MAX_TIME_SEC)
					{
						_rawRule.TimeoutSec = RawRule.TERMINATE_ALARM_AUTO_MAX_TIME_SEC;
					}
					return _rawRule.TimeoutSec;
				}
				// if tamper activity is on then return MAX_INT
				return Int32.MaxValue;
			}
			set
			{
				Logger.Assert(_rawRule != null);

				// if activity is tamper dont set the value
				// we will return MAX_INT when tamper is on
				if (Activity.type != (int)RuleActivity.TAMPER)
				{
					// TERMINATE_ALARM_NEVER is stored unchanged. Any other value is clamped with
					// Max and then Min, so a value below TERMINATE_ALARM_AUTO_MIN_TIME_SEC becomes
					// that minimum. For TAMPER the stored value is forced to Int32.MaxValue. This
					// setter reads Activity.type without a null check.
					if (value == RawRule.TERMINATE_ALARM_NEVER)
					{
						_rawRule.TimeoutSec = value;	
					}
					else
					{
						_rawRule.TimeoutSec = Math.Max(value, RawRule.TERMINATE_ALARM_AUTO_MIN_TIME_SEC);
						_rawRule.TimeoutSec = Math.Min(_rawRule.TimeoutSec, RawRule.TERMINATE_ALARM_AUTO_MAX_TIME_SEC);
					}
				}
				else
				{
					_rawRule.TimeoutSec = Int32.MaxValue;
				}
			}
		}

		public string MaxAlarmDurationString
		{
			get
			{
				if (MaxAlarmDurationSec == RawRule.TERMINATE_ALARM_NEVER)
				{
					return UIText.Get("TerminateAlarmNever");
				}
				else if (MaxAlarmDurationSec >= 0 && MaxAlarmDurationSec <= RawRule.TERMINATE_ALARM_AUTO_MAX_TIME_SEC)
				{
					// Rounds to the nearest whole minute before formatting: 89 seconds gives
					// (89+30)/60 = 1 minute (60 s), and 90 seconds gives 120/60 = 2 minutes (120
					// s). Values outside 0 to the maximum fall through to an empty string.
					int minutes = (MaxAlarmDurationSec + 30) / 60;
					return UIText.Get("TerminateAlarmAfter") + MiscUtils.ConvertSecondsToTimeString(minutes * 60, false);
				}
				else
				{
					return "";
				}
			}
		}

		public string CameraName
		{
			get
			{
				// Without a camera it asserts and then returns the localized NoCameraName text.
				if (_camera != null)
				{
					return _camera.Name;
				}

				Logger.Assert(false, "No camera for rule");
				return UIText.Get("NoCameraName");
			}
		}

		public string SoiName
		{
			get
			{
                // Searches the camera's SOIs for one whose ID matches SoiId. UnknownSoiName means
                // a sensor exists but its camera or SOI could not be found; NoSoiName means no
                // sensor is attached.
                if (Sensor != null)
				{
					if (_camera != null)
					{
						List<UISoi> sois = _camera.AllSois;
						foreach (UISoi soi in sois)
						{
							if (soi.ID == SoiId)
							{
								return soi.Name;
							}
						}

						Logger.Fail("SOI for rule doesn't belong to camera");
					}
					else
					{
						Logger.Fail("Unknown camera for rule");
					}
					return UIText.Get("UnknownSoiName");
				}
                
                Logger.Fail("No SOI for rule");
				return UIText.Get("NoSoiName");
			}
		}

		public RuleGroupID GroupID
		{
			get
			{
				return _groupId;
			}
			set
			{
				// A null value only logs a failure and keeps the current group; a non-null value
				// is also copied into the raw rule's GroupId at once.
				if (value != null)
				{
					_groupId = value;
					_rawRule.GroupId = _groupId.Value;
				}
				else
				{
					Logger.Fail("Null rule group ID");
				}
			}
		}

		public UIRule()
		{
			// Starts with group 0 and the localized default name; init then fills in every other
			// default.
			_rawRule = new RawRule();
			_groupId = new RuleGroupID(0);
	
			this.Name = UIText.Get("NewRuleName");

			init();
		}

		public UIRule(string name)
		{
            _rawRule = new RawRule();
			_groupId = new RuleGroupID(0);
	
			this.Name = name;

			init();
		}

        /// <summary>
        /// Does not call init, so the activity, schedule, actions and camera all come from
        /// ConvertFromRaw.
        /// </summary>
        public UIRule(RawRule rawRule)
        {
            ConvertFromRaw(rawRule);
        }

        /// <summary>
        /// The order of steps matters. The activity is set first because ConvertToRaw, through
        /// ensureMandatoryRuleActions, reads it. _schedule and _actions must exist before
        /// ConvertToRaw runs. The defaults are assigned afterwards through the property setters.
        /// </summary>
        void init()
        {
            //set default activity to be line crossed
            _rawRule.Activity = new ServerActivity();
            _rawRule.Activity.type = (int)RuleActivity.CROSS_LINE;

			_schedule = new UISchedule();
			// rule is applied everyday all the time - new or retored rules will be this
			_schedule.Daily = true;

            //The rule object was not instantiated via conversion from XML: turn it on by default
            this.Enabled = true;

			_actions = new RawActions();
			AddAction(1);
            AddAction(32);

			ConvertToRaw();

            //set default activity to be line crossed
            ServerActivity activity = new ServerActivity();
            activity.type = (int)RuleActivity.CROSS_LINE;

            activity.time1Sec = 0;
            activity.time2Sec = 0;
            activity.flags = 0;

            // Set before MaxAlarmDurationSec because that setter reads Activity.type.
            this.Activity = activity;
            this.Sensitivity = RawRule.SENSITIVITY_DEFAULT;
            this.MaxAlarmDurationSec = RawRule.TERMINATE_ALARM_AUTO_MAX_TIME_SEC;            
            this.Priority = (int)RulePriority.MEDIUM;
			this.ObjectTypes = (int)(ObjectType.PERSON | ObjectType.VEHICLE);
			this.TextMessage = "";
        }

		public UICamera Camera
		{
			get
			{
				return _camera;
			}
			set
			{
				_camera = value;
			}
		}

		public void ConvertFromRaw(RawRule rawRule)
		{
			// Works on rawRule.Clone(), but the group ID, actions and schedule are read from the
			// rawRule argument. _actions is the same object as rawRule.Actions.
			_rawRule = rawRule.Clone();
			
			// to support old server
			if (_rawRule.ObjectTypes == 0)
			{
				_rawRule.ObjectTypes = ALL_OBJECT_TYPES;
			}

			_groupId = new RuleGroupID(rawRule.GroupId);
			_actions = rawRule.Actions;
			_schedule = new UISchedule(rawRule.Schedule);

			// fix the camera to which this rule or email is attached and in case of rules give
			// preference to the camera to which the sensor is attach.
			// (sensor is attached for rule objects.)
			_camera = null;
			if (_rawRule.Sensor != null)
			{
				// The camera lookup runs inside the delegate handed to DoInGuiThread. The
				// assertion only fires when an SOI ID is present but no camera was found for it.
				MiscUtils.DoInGuiThread(delegate()
				{
                    _camera = _dm.FindCameraForSoi(this.SoiId);
                    if (this.SoiId != null)
                    {
                        Logger.Assert(_camera != null, "No camera for rule " + this.ID);
                    }				   
				});		   
			}
		}

		/// <summary>
		/// Creates the raw rule if needed and applies the mandatory actions before copying _actions
		/// into it. GroupId is written only while the raw value is still 0. Returns the _rawRule
		/// field itself, so later changes to this rule also show in the returned object.
		/// </summary>
		public RawRule ConvertToRaw()
		{
			if (_rawRule == null)
			{
				_rawRule = new RawRule();
			}
			if (_rawRule.Actions == null)
			{
				_rawRule.Actions = new RawActions();
			}

			ensureMandatoryRuleActions();

			_rawRule.Actions = _actions;

            _rawRule.Sensor = new RawSensor(this.Sensor);

			_rawRule.Schedule = _schedule.ConvertToRaw();

			if (_rawRule.GroupId == 0)
			{
				_rawRule.GroupId = _groupId.Value;
			}

			return _rawRule;
		}

		public void AddAction(int newAction)
		{
			// Copies the mask into a local variable because a C# property cannot be passed by ref,
			// then writes the result back.
			int actionTypes = _actions.ActionTypes;
			AddActionType(ref actionTypes, newAction);
			_actions.ActionTypes = actionTypes;
		}

		public void RemoveAction(int actionType)
		{
			int actionTypes = _actions.ActionTypes;
			RemoveActionType(ref actionTypes, actionType);
			_actions.ActionTypes = actionTypes;
		}

		public static void AddActionType(ref int actionTypeMask, int actionType)
		{
			// Sets the given bits; adding bits that are already set leaves the mask unchanged.
			actionTypeMask |= actionType;
		}

		public static void RemoveActionType(ref int actionTypeMask, int actionType)
		{
			// Clears the given bits; bits that are not set stay clear.
			actionTypeMask &= ~actionType;
		}

		public static bool ContainsActionType(int actionTypeMask, int actionType)
		{
			// True only when every bit of actionType is set: for mask 0x21, 0x1 gives true but 0x3
			// gives false.
			return ((actionTypeMask & actionType) == actionType);
		}

		public static bool PartiallyContainsActionTypes(int actionTypeMask, int actionTypes)
		{
			// True when at least one bit is shared, so for mask 0x21, 0x3 gives true.
			return ((actionTypeMask & actionTypes) != 0);
		}

		public static int CommonActionTypes(int actionTypeMask, int otherActionTypeMask)
		{
			return (actionTypeMask & otherActionTypeMask);
		}

		public static int GetUserKnownActionTypes()
		{
			// The combined mask is 0x1B1 (433).
			int actionTypes =   0x1 |
                                0x10 |
                                0x20 |
                                0x80 |
                                0x100;
			return actionTypes;
		}

		public void AddSensor(UISensor uiSensor)
		{
			// The rule holds a single sensor, so this replaces any current one and updates the
			// camera through the Sensor setter.
			this.Sensor = uiSensor.Sensor;
		}

		public void RemoveSensor()
		{
            MiscUtils.CheckGUI();

            this.ClearSensors();
		}

		public void ClearSensors()
		{
            // Writes the fields directly instead of using the Sensor setter, because that setter
            // would dereference the null value.
            this._rawRule.Sensor = null;
            _camera = null;
		}

		public void UpdateSchedule(TimeIntervalCollection timeIntervals)
		{
			// Replaces the intervals inside the current schedule object, so Schedule must be
			// non-null.
			Schedule.Intervals.Clear();
			foreach (UITimeInterval interval in timeIntervals)
			{
				Schedule.Intervals.Add(interval);
			}
		}

		/// <summary>
        /// Ensures that the rule actions do not conflict with the Rule Activity
		/// </summary>
		private void ensureMandatoryRuleActions()
		{
            // 0x7FFFFEFF covers bits 0 to 30 except 0x100, so after removal only 0x100 and bit 31
            // can remain, and then 0x1 is added. Example: 0x1A1 becomes 0x100, then 0x101.
            if (Activity != null && Activity.type == (int)RuleActivity.TAMPER)
            {
                RemoveAction(0x7FFFFEFF);
                AddAction(0x1);
            }
            else
            {
				// Outside TAMPER, the bits 0x8 and 0x40 (together 0x48) are always added.
				int actionTypes = 0x8 | 0x40;
                AddAction(actionTypes);
            }
		}

		/// <summary>
		///  This is like Equals but it does not compare the ID.
		/// </summary>
		public bool IsSimilar(UIRule ruleOther)
		{
			// Checks run in order from cheapest to most detailed. Reading MaxAlarmDurationSec on
			// both rules can rewrite their stored timeouts. Activity.Equals is called without a
			// null check on this rule's activity. Alarm inputs are compared by count and
			// membership, so their order does not matter.
			if (ruleOther == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, ruleOther))
			{
				return true;
			}

			if (this.GetType() != ruleOther.GetType())
			{
				return false;
			}
          
            if (this.GroupID != ruleOther.GroupID)
			{
				return false;
			}
            if (!_schedule.Equals(ruleOther.Schedule))
            {
                return false;
            }
            
			if (!Activity.Equals(ruleOther.Activity))
			{
				return false;
			}

			if (this.Actions != ruleOther.Actions)
			{
				return false;
			}

			if (Name == null)
			{
				if (ruleOther.Name != null)
				{
					return false;
				}
			}
			else
			{
				if (!Name.Equals(ruleOther.Name))
				{
					return false;
				}
			}

			if (this.ObjectTypes != ruleOther.ObjectTypes
				|| this.SensorType != ruleOther.SensorType
				|| this.Enabled != ruleOther.Enabled
				|| this.Sensitivity != ruleOther.Sensitivity
				|| this.Priority != ruleOther.Priority
                || this.MaxAlarmDurationSec != ruleOther.MaxAlarmDurationSec
				)
			{
				return false;
			}

			// Compare alarm inputs
			if ((this.Sensor == null) != (ruleOther.Sensor == null))
			{
				return false;
			}
			if (this.Sensor != null)
			{
				if (this.Sensor.AlarmInputs.Count != ruleOther.Sensor.AlarmInputs.Count)
				{
					return false;
				}
				foreach (int input in this.Sensor.AlarmInputs)
				{
					if (!ruleOther.Sensor.AlarmInputs.Contains(input))
					{
						return false;
					}
				}
			}

            // Two null messages count as equal, and a null message never matches a non-null one.
            if (this.TextMessage == null && ruleOther.TextMessage == null)
            {
                return true;
            }

            if (this.TextMessage == null || ruleOther.TextMessage == null)
            {
                // one was null but the other was not
                return false;
            }
            return this.TextMessage.Equals(ruleOther.TextMessage);
            
		}

        bool cameraHasAudioInput
        {
            // ToString passes this flag when building the list of action names.
            get { return (_camera != null && _camera.HasAudioInput); }
        }

		/// <summary>
		/// IsSimilar also covers a null argument or one of another type, so ruleOtherUI is non-null
		/// after that check. The ID, the full sensor (through IsEqual) and the camera are then
		/// compared on top of it.
		/// </summary>
		public override bool Equals(object ruleOther)
		{
            UIRule ruleOtherUI = ruleOther as UIRule;
            if (!this.IsSimilar(ruleOtherUI))
			{
				return false;
			}

			// Compare IDs

			if (this.ID == null)
			{
				if (ruleOtherUI.ID != null)
				{
					return false;
				}
			}
			else if (!this.ID.Equals(ruleOtherUI.ID))
			{
				return false;
			}

			// Compare sensors
			if ((this.Sensor == null && ruleOtherUI.Sensor != null)
				|| (this.Sensor != null && ruleOtherUI.Sensor == null))
			{
			    return false;
			}

			if (this.Sensor != null && !this.Sensor.IsEqual(ruleOtherUI.Sensor))
			{
				return false;
			}

			
            // compare cameras
            if (ruleOtherUI.Camera != this.Camera)
            {
                return false;
            }
            
            return true;
		}

		public override string ToString()
		{
            // Each action name is followed by ", ", including the last one.
            StringBuilder builder = new StringBuilder("Rule - ");

            builder.Append(this.Name);
			builder.Append(" ");

            if (this.ID != null)
            {
                builder.AppendFormat("id = {0}\n", this.ID.ToString());
            }
			

			builder.Append(UIText.Get("Activity"));
			builder.Append(" = ");

            string activityString = ConstantToStringConverter.GetActivityStringLong(Activity.type);
			builder.Append(activityString);
			builder.Append("\n");

            if (_schedule != null)
            {
                builder.Append(_schedule.ToString());
            }

			// actions	
			if (_actions.ActionTypes != 0)
			{
				builder.Append(UIText.Get("Actions"));
				builder.Append(" = ");

                foreach (string actionString in ConstantToStringConverter.GetActionTypeStringList(_actions.ActionTypes, cameraHasAudioInput))
				{
                    builder.Append(actionString);
                    builder.Append(", ");
				}
			}

            return builder.ToString();
		}

		/// <summary>
		/// Copies the ID and the camera onto the result of CreateSimilar; the group is assigned
		/// only when its value is 0.
		/// </summary>
		public object Clone()
		{
            UIRule clone = this.CreateSimilar();
            
            if (this.ID != null)
            {
                clone.ID = this.ID.Clone();
            }
            clone._camera = this._camera;
            if (this.GroupID.Value == 0)
            {
                clone.GroupID = this.GroupID;
            }
            return clone;
		}

        /// <summary>
        /// Used to make a clone of the rule with a new ID (not set)
        /// </summary>
        public UIRule CreateSimilar()
        {
            // ConvertToRaw runs first so that actions, schedule and sensor are written into the
            // raw rule before it is cloned. The new UIRule(name) runs init, and ConvertFromRaw
            // then overwrites those defaults.
            this.ConvertToRaw();
            RawRule clonedRawRule = this._rawRule.Clone();

            UIRule clonedRule = new UIRule(this.Name);
            clonedRule.ConvertFromRaw(clonedRawRule);
            
            return clonedRule;
        }

        public void UpdateFrom(UIRule ruleSource)
        {
            // Actions, Schedule and Activity end up pointing to the source's objects. ClearSensors
            // runs before the Sensor setter, which requires the source's sensor to be non-null.
            // ConvertToRaw at the end brings the raw rule up to date.
            this.ID = ruleSource.ID;
            this.GroupID = ruleSource.GroupID;
            this.Name = ruleSource.Name;
            this.Actions = ruleSource.Actions;
            this.ObjectTypes = ruleSource.ObjectTypes;
            this.Activity = ruleSource.Activity;
            this.Schedule = ruleSource.Schedule;
            this.Enabled = ruleSource.Enabled;
            this.Sensitivity = ruleSource.Sensitivity;
            this.Priority = ruleSource.Priority;
            this.MaxAlarmDurationSec = ruleSource.MaxAlarmDurationSec;
            this.TextMessage = ruleSource.TextMessage;
          
            this.ClearSensors();
            this.Sensor = ruleSource.Sensor;

            this.ConvertToRaw();
        }
		/// <summary>
		/// Overrides the default so that rule lists are maintained correctly.
		/// </summary>
		/// <returns>The hash code for the UIRule</returns>
		public override int GetHashCode()
		{
			// Every rule without an ID hashes to 1. Equal rules have IDs that are both null or
			// equal, so their hash codes match.
			return ID == null ? 1 : ID.GetHashCode();
		}

		public static string GetObjectTypeString(int objectTypes)
		{
			// A zero mask logs a failure and is treated as every type, which returns
			// AnyObjectType. Otherwise the flag names are joined with the localized separator in
			// ascending bit order, from PERSON to UNKNOWN. Bits outside that range are ignored.
			if (objectTypes == 0)
			{
                Logger.Fail("Invalid object types 0");
				objectTypes = ALL_OBJECT_TYPES;
			}

			// create the object string
			if (objectTypes == ALL_OBJECT_TYPES)
			{
				return UIText.Get("AnyObjectType");
			}

			string objectTypeString = "";
			for (int mask = (int)ObjectType.PERSON; mask <= (int)ObjectType.UNKNOWN; mask = mask << 1)
			{
				if ((objectTypes & mask) != 0)
				{
					if (objectTypeString != "")
					{
						objectTypeString += UIText.Get("ObjectTypesOrSeparator");
					}

					string separatedObjTypeStr = ConstantToStringConverter.GetObjectTypeMaskString(mask);
					objectTypeString += separatedObjTypeStr;
				}
			}
			return objectTypeString;
		}
	}
}
