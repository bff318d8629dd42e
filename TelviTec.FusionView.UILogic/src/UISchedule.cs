/*
 * Presents a server rule schedule to the UI and edits it: which weekdays apply, which time
 * intervals apply and how holidays affect it, plus localized text for each. Day and holiday
 * properties read and write the wrapped ServerRuleSchedule directly. Intervals live in a separate
 * UI list that ConvertFromRaw fills from the raw schedule and ConvertToRaw writes back. The add
 * and remove methods do that write-back themselves. Equality, hashing and cloning are defined for
 * data binding and work through the same wrapped schedule.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView.UILogic
{
    public class UISchedule : ICloneable
    {
        #region Member Variables

        /// <summary>
        /// UI-side copy of the intervals; it reaches the raw schedule only when ConvertToRaw runs,
        /// which addTimeInterval and removeTimeInterval do for you.
        /// </summary>
        private List<UITimeInterval> _intervals = new List<UITimeInterval>();

        #endregion Member Variables

		/// <summary>
		/// Server schedule being wrapped; ConvertFromRaw stores the caller's instance itself, so
		/// day and holiday edits here change that object.
		/// </summary>
		ServerRuleSchedule _rawSchedule;


		public List<UITimeInterval> Intervals { get { return _intervals; } set { _intervals = value; } }

		public bool AllTimes
		{
			get
			{
				// No intervals means the schedule applies at all times of day.
				return _intervals == null || _intervals.Count == 0;
			}
			set
			{
				// Any assignment empties the list, which makes the getter report true.
				if (_intervals != null) _intervals.Clear();
			}
		}


		public bool[] DaysOfWeek
		{
			get
			{
				Logger.Assert(_rawSchedule != null);
				return _rawSchedule.daysOfWeek;
			}

			set
			{
				Logger.Assert(_rawSchedule != null);
				_rawSchedule.daysOfWeek = value;
			}
		}

		public bool Daily
		{
			get
			{
				Logger.Assert(_rawSchedule != null);
				// A missing day array counts as every day.
				if (_rawSchedule.daysOfWeek == null)
					return true;
				foreach (bool b in _rawSchedule.daysOfWeek)
				{
					if (!b)
						return false;
				}

				return true;
			}
			set
			{
				if (_rawSchedule.daysOfWeek == null)
					_rawSchedule.daysOfWeek = new bool[7];
				// Any assignment marks all seven days active; the assigned value is not consulted.
				for (int i = 0; i < 7; i++)
				{
					_rawSchedule.daysOfWeek[i] = true;
				}
			}
		}

		public bool Weekends
		{
			get
			{
				Logger.Assert(_rawSchedule != null);
				if (_rawSchedule.daysOfWeek == null)
					return false;
				// Indices 0 and 6 are the weekend, matching DayNames where 0 is Sunday and 6 is
				// Saturday.
				if (!_rawSchedule.daysOfWeek[0] || !_rawSchedule.daysOfWeek[6])
					return false;
				for (int i = 1; i < 6; i++)
				{
					if (_rawSchedule.daysOfWeek[i])
						return false;
				}

				return true;
			}
			set
			{
				if (_rawSchedule.daysOfWeek == null)
					_rawSchedule.daysOfWeek = new bool[7];
				// Assigning false leaves the days as they are, apart from creating the array if it
				// was missing.
				if (value)
				{
					_rawSchedule.daysOfWeek[0] = true;
					_rawSchedule.daysOfWeek[6] = true;
					for (int i = 1; i < 6; i++)
						_rawSchedule.daysOfWeek[i] = false;
				}
			}
		}

		public bool Weekdays
		{
			get
			{
				Logger.Assert(_rawSchedule != null);
				if (_rawSchedule.daysOfWeek == null)
					return false;
				if (_rawSchedule.daysOfWeek[0] || _rawSchedule.daysOfWeek[6])
					return false;
				for (int i = 1; i < 6; i++)
				{
					if (!_rawSchedule.daysOfWeek[i])
						return false;
				}

				return true;
			}
			set
			{
				if (_rawSchedule.daysOfWeek == null)
					_rawSchedule.daysOfWeek = new bool[7];
				if (value)
				{
					_rawSchedule.daysOfWeek[0] = false;
					_rawSchedule.daysOfWeek[6] = false;
					for (int i = 1; i < 6; i++)
						_rawSchedule.daysOfWeek[i] = true;
				}
			}
		}

        public bool IsRegularScheduleUsed
        {
            get 
            {
                // True when at least one day is active.
                for (int i = 0; i < DaysOfWeek.Length; i++) 
                {
                    if (DaysOfWeek[i])
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {

                // Within this schedule, we cannot reset all days to false and expect any 
                // general rule type to pick that up and treat it as the rawSchedule's 
                // opposite usage type. So we restore default behaviour here.
                if (!value)
                {
                    if (_rawSchedule.daysOfWeek == null)
                    {
                        _rawSchedule.daysOfWeek = new bool[7];
                    }
                    for (int i = 0; i < 7; i++)
                    {
                        _rawSchedule.daysOfWeek[i] = true;
                    }
                }
            }
        }

        public int HolidayScheduleUsage
        {
            get
            {
                // Reads 0 when there is no raw schedule, and the setter then does nothing.
                return (_rawSchedule == null) ? 0 : _rawSchedule.holidayScheduleUsage;
            }
            set
            {
                if (_rawSchedule != null)
                {
                    _rawSchedule.holidayScheduleUsage = value;
                }
            }
        }

        public string DaysAsString
        {
            get
            {
                // The named patterns are checked first; Daily also catches a missing day array, so
                // DaysOfWeek is not null below.
                if (Daily)
                    return UIText.Get("ScheduleDaily");
                if (Weekends)
                    return UIText.Get("ScheduleWeekends");
                if (Weekdays)
                    return UIText.Get("ScheduleWeekdays");
                List<int> indices = new List<int>();
                for (int i = 0; i < DaysOfWeek.Length; i++)
                {
                    if (DaysOfWeek[i])
                        indices.Add(i);
                }
                Logger.Assert(indices.Count > 0);
                // With no active day, usage value 1 selects the NotUsingRegularSchedule text and
                // any other value selects ScheduleNotActive.
                if (indices.Count == 0)
                {
                    if (_rawSchedule.holidayScheduleUsage == 1)
                    {
                        return UIText.Get("NotUsingRegularSchedule");
                    }
                    else
                    {
                        return UIText.Get("ScheduleNotActive");
                    }
                }
                StringBuilder builder = new StringBuilder();
                // Five or six active days are shown as exceptions: with Sunday to Thursday active
                // in an English culture, the missing days give "Friday" followed by Saturday
                // through AndValueFormat, wrapped in AnyDayExceptFormat.
                if (indices.Count >= 5)
                {
                    for (int i = 0; i < 7; i++)
                    {
                        if (indices.IndexOf(i) < 0)
                        {
                            string s = System.Globalization.DateTimeFormatInfo.CurrentInfo.DayNames[i];
                            if (builder.Length == 0)
                                builder.Append(s);
                            else
                                builder.AppendFormat(UIText.Get("AndValueFormat"), s);
                        }
                    }
                    return String.Format(UIText.Get("AnyDayExceptFormat"), builder.ToString());
                }
                // Remaining cases list days in week order: the first plain, the last through
                // AndValueFormat, the rest through CommaValueFormat, so Monday, Wednesday, Friday
                // puts Wednesday as a comma item and Friday as the and item.
                for (int i = 0; i < indices.Count; i++)
                {
                    string s = System.Globalization.DateTimeFormatInfo.CurrentInfo.DayNames[indices[i]];
                    if (builder.Length == 0)
                        builder.Append(s);
                    else if (i == indices.Count - 1)
                        builder.AppendFormat(UIText.Get("AndValueFormat"), s);
                    else
                        builder.AppendFormat(UIText.Get("CommaValueFormat"), s);
                }
                return builder.ToString();
            }
        }

		public string TimeIntervalsAsString
		{
			get
			{
				if (AllTimes)
					return UIText.Get("RuleScheduleAllTimes");
				// A single interval is shown by its start and end text; two or more are only
				// summarised.
				if (_intervals.Count == 1)
				{
					UITimeInterval ti = _intervals[0];
                    return String.Format(UIText.Get("RuleScheduleIntervalFormat"), ti.StartText, ti.EndText);
				}
				return UIText.Get("RuleScheduleMultipleIntervals");
			}
		}

		public string HolidayScheduleUsageAsString
		{ 
			get
			{
				// Stays empty when there is no raw schedule or the usage is neither holiday value.
				string result = "";
				if (_rawSchedule != null)
				{
					switch (_rawSchedule.holidayScheduleUsage)
					{ 
						case (int)ScheduleSpecialUsageType.ONLY_DURING_HOLIDAY:
                            {
                                result = UIText.Get("ActiveOnHolidays");
                                break;
                            }
						case (int)ScheduleSpecialUsageType.NEVER_DURING_HOLIDAY:
                            {
                                result = UIText.Get("NotActiveOnHolidays");
                                break;
                            }
							
						default:
							break;
					}
				}
				return result;
			}
		}

        public UISchedule(ServerRuleSchedule rawSchedule)
        {
            ConvertFromRaw(rawSchedule);
        }

		public UISchedule()
		{
			_rawSchedule = new ServerRuleSchedule();
		}

		public void ConvertFromRaw(ServerRuleSchedule rawSchedule)
		{
			// A null schedule is ignored, leaving the current state as it was.
			if (rawSchedule == null)
				return;
			_rawSchedule = rawSchedule;
			// The interval list is rebuilt from the raw intervals so both sides start in sync.
			if (rawSchedule.intervals != null)
			{
				int count = rawSchedule.intervals.Length;
				if (_intervals == null)
				{
					_intervals = new List<UITimeInterval>();
				}
				else
				{
					_intervals.Clear();
				}
				for (int i = 0; i < count; i++)
				{
					_intervals.Add(new UITimeInterval(rawSchedule.intervals[i]));
				}
			}
			else
			{
				_intervals.Clear();
			}
		}

		public ServerRuleSchedule ConvertToRaw()
		{
			if (_rawSchedule == null)
				_rawSchedule = new ServerRuleSchedule();
			// An empty list is written as null intervals, which ConvertFromRaw reads back as an
			// empty list, so AllTimes survives the round trip.
			if (_intervals != null && _intervals.Count > 0)
			{
				int count = _intervals.Count;
				_rawSchedule.intervals = new ServerTimeInterval[count];
				int i = 0;
				foreach (UITimeInterval interval in _intervals)
				{
					_rawSchedule.intervals[i++] = interval.ConvertToRaw();
				}
			}
			else
			{
				_rawSchedule.intervals = null;
			}
			// Returns the held instance itself, so later edits through this object also change
			// what the caller received.
			return _rawSchedule;
		}

		public void addTimeInterval(UITimeInterval interval)
		{
			if (_intervals == null)
				_intervals = new List<UITimeInterval>();
			_intervals.Add(interval);
			// Writes the change straight back so the raw schedule matches the list.
			ConvertToRaw();
		}

		public void removeTimeInterval(UITimeInterval interval)
		{
			_intervals.Remove(interval);
			ConvertToRaw();
		}

		/**
		 * This is required for the UI Databinding to work
		 */
		public override bool Equals(System.Object scheduleOther)
		{
			UISchedule other = scheduleOther as UISchedule;
			if (other == null)
			{
				return false;
			}

			if (Object.ReferenceEquals(this, scheduleOther))
			{
				return true;
			}
			if (GetType() != scheduleOther.GetType())
			{
				return false;
			}
			// Compares the computed flags, then the day array element by element, the intervals in
			// order, and finally the holiday usage.
			if (Daily != other.Daily)
				return false;
			if (AllTimes != other.AllTimes)
				return false;
			if (_rawSchedule.daysOfWeek != null)
			{
				if (other._rawSchedule.daysOfWeek != null)
				{
					for (int i = 0; i < 7; i++)
					{
						if (_rawSchedule.daysOfWeek[i] != other._rawSchedule.daysOfWeek[i])
							return false;
					}
				}
				else
				{
					return false;
				}
			}
			if (_intervals != null)
			{
				if (other._intervals == null)
					return false;
				if (_intervals.Count != other._intervals.Count) 
					return false;
				int i = 0;
				foreach (UITimeInterval interval in _intervals)
				{
					UITimeInterval otherInterval = other.Intervals[i];
					if (!interval.Equals(otherInterval))
						return false;
					++i;
				}
			}
			if (_rawSchedule.holidayScheduleUsage != other._rawSchedule.holidayScheduleUsage)
				return false;
			return true;
		}

		/**
		 * This is required for the UI Databinding to work
		 */
		public override int GetHashCode()
		{
			return _rawSchedule.GetHashCode();
		}

		public object Clone()
		{
			// The copy is built from the raw schedule, so its intervals are those last written
			// back by ConvertToRaw.
			ServerRuleSchedule s = _rawSchedule.Clone();
			UISchedule schedule = new UISchedule(s);
			return schedule;
		}

        public override String ToString()
        {
            // Joins the days, times and holiday texts with "; " and ends with a newline.
            StringBuilder description = new StringBuilder("Schedule: ");
            description.Append(DaysAsString);
            description.Append("; ");
            description.Append(TimeIntervalsAsString);
            description.Append("; ");
            description.Append(HolidayScheduleUsageAsString);
            description.Append("\n");

            return description.ToString();
        }
    }
}
