/*
 * Works out, across a set of rule groups, which rule settings hold one shared value and which
 * differ. The constructor takes one rule per group, uses the first as the reference, and runs
 * compareRules on every rule. The compare methods only clear the boolean flags, which all start
 * true. They also narrow the common action types and the per-port output states. Results are read
 * through the *Common properties, which can also be set afterwards. Setting ActivityTypeCommon to
 * false clears its dependent activity flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
	public class RuleIntersection
	{
        /// <summary>
        /// A null or empty list, or groups that all have no rules, leave every flag true and leave
        /// _tempRule, _actions and _commonAlarmOutputs null. init(true) runs on every path, so the
        /// common action flags always start as all user-known action types.
        /// </summary>
        public RuleIntersection( List<UIRuleGroup> ruleGroups )
        {
            if( ruleGroups == null || ruleGroups.Count == 0 )
            {
                init( true );
            }
            else
            {
                List<UIRule> rules = new List<UIRule>();
                // collect the collection of rules
                foreach( UIRuleGroup ruleGroup in ruleGroups )
                {
                    if( ruleGroup.Rules.Count > 0 )
                    {
                        // The DataManager's copy of the group's first rule, found by ID, is
                        // preferred. The group's own instance is the fallback. Groups with no
                        // rules add nothing.
                        UIRule rule = _dm.FindRule( ruleGroup.Rules[ 0 ].ID );
                        if( rule != null )
                        {
                            rules.Add( rule );
                        }
                        else
                        {
                            rules.Add( ruleGroup.Rules[ 0 ] );
                        }
                    }
                }

                if( rules == null || rules.Count == 0 )
                {
                    init( true );
                }
                else
                {
                    init( true );
                    _tempRule = rules[ 0 ];
                    // compareActions writes ActionTypes back into _actions, so this starting set
                    // comes from Clone of the reference rule's actions.
                    _actions = _tempRule.Actions.Clone();
                    // There are five alarm output ports, indexed 0 to 4. Each starts false and is
                    // set true where the reference rule uses it. A port number outside 0 to 4
                    // throws IndexOutOfRangeException.
                    _commonAlarmOutputs = new bool?[ 5 ];
                    for( int i = 0; i < 5; i++ )
                    {
                        _commonAlarmOutputs[ i ] = false;
                    }
                    foreach( int port in _tempRule.Actions.AlarmOutputs )
                    {
                        _commonAlarmOutputs[ port ] = true;
                    }

                    // The loop includes rules[0] itself. Comparing the reference with itself
                    // clears no equality flag, but it still applies the type-based clears in
                    // compareRules. For example, an OBJECT_TRACKED reference marks object types as
                    // not common.
                    for( int i = 0; i < rules.Count; i++ )
                    {
                        compareRules( rules[ i ] );
                    }
                }
            }
        }
		
		public bool RuleNameCommon
		{
			get{ return _ruleNameCommon; }
			set { _ruleNameCommon = value; }
		}
		public bool RuleEnabledCommon
		{
			get{ return _ruleEnabledCommon; }
			set { _ruleEnabledCommon = value; }
		}
		public bool RuleMessageCommon
		{
			get{ return _ruleMessageCommon; }
			set { _ruleMessageCommon = value; }
		}
		public bool ActivityTypeCommon
		{
			get{ return _activityTypeCommon;  }
            // Clearing the activity type also clears the six activity detail flags, because
            // details of differing activity types cannot be shared. Setting true restores none of
            // them.
            set
            {
                _activityTypeCommon = value;
                if( !value )
                {
                    _activityTime1SecCommon = false;
                    _activityTime2SecCommon = false;
                    _activityFlagsCommon = false;
                    _activityLimitCommon = false;
                    _activityLimitDensityCommon = false;
                    _activityUseDensityCommon = false;
                }
            }
		}
		public bool ActivityTime1SecCommon
		{
			get{ return _activityTime1SecCommon;  }
			set{ _activityTime1SecCommon = value; }
		}
		public bool  ActivityTime2SecCommon
		{
			get{ return  _activityTime2SecCommon;  }
			set{  _activityTime2SecCommon = value; }
		}
		public bool  ActivityFlagsCommon
		{
			get{ return  _activityFlagsCommon;  }
			set{  _activityFlagsCommon = value;  }
		}
		public bool  ActivityLimitCommon
		{
			get {  return _activityLimitCommon;  }
			set { _activityLimitCommon = value;  }
		}
		public bool ActivityLimitDensityCommon
		{
			get { return _activityLimitDensityCommon;  }
			set { _activityLimitDensityCommon = value;	}
		}
		public bool ActivityUseDensityCommon
		{
			get { return _activityUseDensityCommon;  }
			set { _activityUseDensityCommon = value;  }
		}
		public bool ObjectTypeCommon
		{
			get { return _objectTypeCommon; }
			set { _objectTypeCommon = value; }
		}
		public bool SensitivityLevelCommon
		{
			get { return _sensitivityLevelCommon; }
			set { _sensitivityLevelCommon = value; }
		}
		public bool ScheduleDaysCommon
		{
			get { return _scheduleDaysCommon; }
            set { _scheduleDaysCommon = value; }
		}
        public bool ScheduleRegularUsageCommon
        {
            get { return _scheduleRegularUsageCommon; }
            set { _scheduleRegularUsageCommon = value; }
        }
		public bool ScheduleHolidayUsageCommon
		{
			get { return _scheduleHolidayUsageCommon; }
            set { _scheduleHolidayUsageCommon = value; }
		}
		public bool ScheduleTimeIntervalsCommon
		{
			get{ return _scheduleTimeIntervalsCommon; }
			set{ _scheduleTimeIntervalsCommon = value; }
		}
		public bool RulePriorityCommon
		{
			get { return _rulePriorityCommon; }
			set { _rulePriorityCommon = value; }
		}

		/// <summary>
		/// This is the bit set of action types common to all compared rules. It starts from the
		/// user-known types set by init.
		/// </summary>
		public int ActionTypesCommon
		{
			get{ return _actionCommonFlags; }
		}
		
		/// <summary>
		/// For each port, the value is true or false while every compared channel rule agrees with
		/// the reference, and null once any rule differs. The array itself is null when no rules
		/// were collected.
		/// </summary>
		public bool?[]  CommonAlarmOutputs
		{
			get{ return _commonAlarmOutputs; }
		}
		public bool TimeoutSecCommon
		{
			get {  return _timeoutSecCommon;   }
			set { _timeoutSecCommon = value;   }
		}

        public bool IsActionCommon( int type )
        {
            return UIRule.ContainsActionType( _actionCommonFlags, type );
        }

        /// <summary>
        /// Edits _actionCommonFlags in place through the UIRule helpers, so callers can mark action
        /// types as common or mixed after construction.
        /// </summary>
        public void SetActionCommon( int type, bool isCommon )
        {
            if( isCommon )
                UIRule.AddActionType( ref _actionCommonFlags, type );
            else
                UIRule.RemoveActionType( ref _actionCommonFlags, type );
        }

        /// <summary>
        /// Adds or removes the whole user-known action mask at once. The constructor passes true,
        /// so later comparisons can only remove types.
        /// </summary>
        private void init( bool value )
        {
            SetActionCommon( UIRule.GetUserKnownActionTypes(), value );
        }

		private void compareRules( UIRule rule )
		{
			// Names compare case-insensitively, so names that differ only in case still count as
			// common.
			if( string.Compare( rule.Name, _tempRule.Name, true) != 0 )
				_ruleNameCommon = false;
			if( rule.Enabled != _tempRule.Enabled )
				_ruleEnabledCommon = false;
			if( rule.TextMessage != _tempRule.TextMessage )
				_ruleMessageCommon = false;
			
			// These activity types clear object type and sensitivity whatever the reference holds,
			// and OBJECT_TRACKED clears object type. Those settings are therefore reported as not
			// common whenever such a rule is in the set, even if their values match.
			if( rule.Activity.type == RawActivity.Indentifer.RA_BROKENNESS ||
				rule.Activity.type == RawActivity.Indentifer.FOD ||
                rule.Activity.type == RawActivity.Indentifer.CA_AGENT )
			{
				_objectTypeCommon = false;
				_sensitivityLevelCommon = false;
			}

            if( rule.Activity.type == RawActivity.Indentifer.OBJECT_TRACKED )
            {
                _objectTypeCommon = false;
            }

			// A different type clears ActivityTypeCommon through the property, so the detail flags
			// are cleared with it. With the same type, each detail is compared, and the type is
			// then also cleared when a detail that matters for it differs.
			if( rule.Activity.type != _tempRule.Activity.type )
			{
				this.ActivityTypeCommon = false;
			}
			else
			{
                if( rule.Activity.time1Sec != _tempRule.Activity.time1Sec )
					_activityTime1SecCommon = false;
				if( rule.Activity.time2Sec != _tempRule.Activity.time2Sec )
					_activityTime2SecCommon = false;
				if( rule.Activity.flags != _tempRule.Activity.flags )
					_activityFlagsCommon = false;
				if( rule.Activity.limit != _tempRule.Activity.limit )
					_activityLimitCommon = false;
				if( rule.Activity.limitDensity != _tempRule.Activity.limitDensity )
					_activityLimitDensityCommon = false;
				if( rule.Activity.useDensity != _tempRule.Activity.useDensity )
					_activityUseDensityCommon = false;

                // The detail flags build up over every rule compared so far, so these checks react
                // to a difference found in any earlier rule, not only in this one.
                if( rule.Activity.type == RawActivity.Indentifer.APPEARING &&
					!_activityTime1SecCommon )
				{
					this.ActivityTypeCommon = false;
				}
				// The counting-style types depend on limit. DENSITY also needs limitDensity and
				// useDensity, and LOITERING and ENTERING need both times and the flags.
				if( rule.Activity.type == RawActivity.Indentifer.COUNTING ||
                         rule.Activity.type == RawActivity.Indentifer.DENSITY ||
                         rule.Activity.type == RawActivity.Indentifer.CROWD ||
                         rule.Activity.type == RawActivity.Indentifer.GROUP ||
                         rule.Activity.type == RawActivity.Indentifer.ALARM_TIMEOUT )
				{
					if( !_activityLimitCommon )
					{
						this.ActivityTypeCommon = false;
					}
				}
				if( rule.Activity.type == RawActivity.Indentifer.DENSITY )
				{
					if( !_activityLimitDensityCommon || !_activityUseDensityCommon )
					{
						this.ActivityTypeCommon = false;
					}
				}
				if( rule.Activity.type == RawActivity.Indentifer.LOITERING ||
                         rule.Activity.type == RawActivity.Indentifer.ENTERING )
				{
					if( !_activityTime1SecCommon || !_activityTime2SecCommon
						|| !_activityFlagsCommon )
					{
						this.ActivityTypeCommon = false;
					}
				}
			}
			if( rule.ObjectTypes != _tempRule.ObjectTypes )
			{
				_objectTypeCommon = false;
			}
			if( rule.Sensitivity != _tempRule.Sensitivity )
			{
				_sensitivityLevelCommon = false;
			}
			if( rule.Priority != _tempRule.Priority )
			{
				_rulePriorityCommon = false;
			}
			if( rule.MaxAlarmDurationSec != _tempRule.MaxAlarmDurationSec )
			{
				_timeoutSecCommon = false;
			}

			this.compareScheduleDays( rule );
			this.compareScheduleTimeIntervals( rule );
			this.compareActions( rule );
		}

		/// <summary>
		/// Only indexes 0 to 6 of DaysOfWeek are compared, stopping at the first mismatch, so both
		/// arrays need at least seven entries.
		/// </summary>
		private void compareScheduleDays( UIRule rule )
		{
			for( int i = 0; i < 7; i++ )
			{
				if( rule.Schedule.DaysOfWeek[ i ] != _tempRule.Schedule.DaysOfWeek[ i ] )
				{
					_scheduleDaysCommon = false;
					break;
				}
			}
			if( rule.Schedule.IsRegularScheduleUsed != _tempRule.Schedule.IsRegularScheduleUsed )
				_scheduleRegularUsageCommon = false;
			if( rule.Schedule.HolidayScheduleUsage != _tempRule.Schedule.HolidayScheduleUsage )
				_scheduleHolidayUsageCommon = false;
		}

		/// <summary>
		/// The counts must match first. Then each interval of the rule must Equal some reference
		/// interval, in any order. The check runs one way: reference {A, B} against rule {A, A} has
		/// equal counts and every A is found, so intervals stay common.
		/// </summary>
		private void compareScheduleTimeIntervals( UIRule rule )
		{
			if( rule.Schedule.Intervals.Count != _tempRule.Schedule.Intervals.Count )
			{
				_scheduleTimeIntervalsCommon = false;
				return;
			}

			foreach( UITimeInterval timeInterval in rule.Schedule.Intervals )
			{
				bool foundMatch = false;
				foreach( UITimeInterval tempTimeInterval in _tempRule.Schedule.Intervals )
				{
					if( timeInterval.Equals( tempTimeInterval ) )
					{
						foundMatch = true;
						break;
					}
				}

				if( !foundMatch )
				{
					_scheduleTimeIntervalsCommon = false;
					return;
				}
			}
		}

        /// <summary>
        /// XOR keeps the action-type bits present in exactly one of the running set and this rule.
        /// For example, _actions 0110 against a rule with 0011 gives removeFlag 0101, and those
        /// types are then removed from both _actionCommonFlags and _actions. Because _actions
        /// narrows this way, later rules are compared against the types shared so far.
        /// </summary>
        private void compareActions( UIRule rule )
        {
            // make sure common action flags are common to rule
            int removeFlag = _actions.ActionTypes ^ rule.Actions.ActionTypes;
            UIRule.RemoveActionType( ref _actionCommonFlags, removeFlag );
            // The value goes through a local because RemoveActionType takes a ref parameter, and
            // it is then written back.
            int actionTypes = _actions.ActionTypes;
            UIRule.RemoveActionType( ref actionTypes, removeFlag );
            _actions.ActionTypes = actionTypes;

            // Rules with no camera, or whose camera is not a channel, leave the output states
            // unchanged.
            if( rule.Camera == null || !rule.Camera.IsChannel )
                return;

            // make sure the outputs in the rules are matching the common outputs
            for( int i = 0; i < 5; i++ )
            {
                // A port that is null stays null. A true port becomes null when this rule lacks
                // it, and a false port becomes null when this rule has it.
                if( _commonAlarmOutputs[ i ].HasValue )
                {
                    if( ( _commonAlarmOutputs[ i ].Value && !rule.Actions.AlarmOutputs.Contains( i ) ) ||
                        ( !_commonAlarmOutputs[ i ].Value && rule.Actions.AlarmOutputs.Contains( i ) ) )
                        _commonAlarmOutputs[ i ] = null;
                }
            }
        }
		
		private bool _ruleNameCommon = true;
		private bool _ruleEnabledCommon = true;
		private bool _ruleMessageCommon = true;

		private bool _activityTypeCommon = true;
		private bool _activityTime1SecCommon = true;
		private bool _activityTime2SecCommon = true;
		private bool _activityLimitCommon = true;
		private bool _activityLimitDensityCommon = true;
		private bool _activityUseDensityCommon = true;
		private bool _objectTypeCommon = true;
		private bool _sensitivityLevelCommon = true;

		private bool _scheduleDaysCommon = true;
		private bool _scheduleHolidayUsageCommon = true;
		private bool _scheduleRegularUsageCommon = true;
		private bool _scheduleTimeIntervalsCommon = true;
		private bool _rulePriorityCommon = true;
		private bool _activityFlagsCommon = true;

        /// <summary>
        /// This is zero until init runs in the constructor.
        /// </summary>
        private int _actionCommonFlags;
		private bool _timeoutSecCommon = true;

        /// <summary>
        /// The reference rule: the first collected rule, which every rule is compared against.
        /// </summary>
        private UIRule _tempRule;
        /// <summary>
        /// The running set of shared action types, narrowed by compareActions.
        /// </summary>
        private RawActions _actions;
		private bool?[] _commonAlarmOutputs;

        /// <summary>
        /// Field initializers run before the constructor body, so _dm is already set when the
        /// constructor calls FindRule.
        /// </summary>
        private DataManager _dm = DataManager.GetInstance();
	}

}
