/*
 * Edits the schedule part of the rules held by a RuleEditManager: the active days, the time
 * intervals, holiday usage and whether the regular schedule is used. The manager must be assigned
 * through the write-once setter before the control first becomes visible, because initControls
 * runs on that first visibility and reads every schedule value from it. Where a manager flag whose
 * name ends in "Common" is false, the matching controls are cleared or set to the indeterminate
 * state. The handlers then write each user change straight back into the manager, and some of them
 * re-read the manager to refresh the day check boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for RulesWizardDateTime.xaml
    /// </summary>
    public partial class RulesWizardDateTime : UserControl
    {
        #region Private Data

        RuleEditManager _ruleEditManager;
        
        TimeIntervalCollection _timeIntervals;
        /// <summary>
        /// Index 0 is Sunday and index 6 is Saturday, matching the day index used with DaysOfWeek
        /// and SetScheduleForDay.
        /// </summary>
        List<CheckBox> _daysList = new List<CheckBox>();
        
        bool _isInitialized;
        /// <summary>
        /// Holds -1 until the first visible time selection, so the first OnTimeSelection call never
        /// writes AllTimes.
        /// </summary>
        int _lastSelectedTimeIndex = -1;
        
        #endregion
        
        public RulesWizardDateTime()
        {
            InitializeComponent();
            
            _daysList.Add(this.xSunday);
            _daysList.Add(this.xMonday);
            _daysList.Add(this.xTuesday);
            _daysList.Add(this.xWednesday);
            _daysList.Add(this.xThursday);
            _daysList.Add(this.xFriday);
            _daysList.Add(this.xSaturday);
        }
        
        #region Properties
        
        public RuleEditManager RuleEditManager
        {
            set
            {
                // The manager can be assigned only once; a second assignment is logged as a
                // failure and the first manager is kept. The whole layout is enabled or disabled
                // according to EditingAllowed.
                if (_ruleEditManager == null)
                {
                    _ruleEditManager = value;
                    Misc.Enable(LayoutRoot, _ruleEditManager.EditingAllowed);
                }
                else
                {
                    Logger.Fail("Rule edit manager is already initialized");
                }
            }
        }
        
        #endregion
        
        #region Private Methods
        
        private void initControls()
        {
            // Returning here leaves _isInitialized false, so initialization is tried again the
            // next time the control becomes visible.
            if (!Config.Alive)
                return;
            #region Trigger interaction
            
            _timeIntervals = new TimeIntervalCollection(_ruleEditManager.Intervals);
            xTimeIntervalList.ItemsSource = _timeIntervals;
            
            // "All times" (index 0) is chosen only when the interval setting is common and
            // AllTimes is set; every other case shows the interval list.
            if (_ruleEditManager.ScheduleTimeIntervalsCommon)
            {
                if (_ruleEditManager.AllTimes)
                {
                    xActiveTimeTypeCombo.SelectedIndex = 0; // All times
                }
                else
                {
                    xActiveTimeTypeCombo.SelectedIndex = 1; // Time intervals
                }
            }
            else
            {
                xActiveTimeTypeCombo.SelectedIndex = 1; // Time intervals
            }
            
            // Called directly so the panels match the chosen index; this also records
            // _lastSelectedTimeIndex before any user change.
            OnTimeSelection(null, null);
            xStartTime.Value = DateTime.Now;
            // The time pickers default to a one-hour span that starts now, for example 14:20 to
            // 15:20.
            xEndTime.Value = DateTime.Now + new TimeSpan(1, 0, 0);
            
            initActiveDaysControls();
            #endregion
            #region Holiday usage
            
            if (_ruleEditManager.ScheduleHolidayUsageCommon)
            {
                int holidayUsage = _ruleEditManager.HolidayScheduleUsage;
                // Usage codes are 0 for not used, 1 for active on holidays and 2 for not active on
                // holidays; with 0 or any other value the radio buttons are left as they are.
                if (holidayUsage == 1) // active on holidays
                {
                    xActiveOnHolidays.IsChecked = true;
                    xUseHolidays.IsChecked = true;
                }
                else if (holidayUsage == 2) // not active on holidays
                {
                    xNotActiveOnHolidays.IsChecked = true;
                    xUseHolidays.IsChecked = true;
                }
            }
            else
            {
                xActiveOnHolidays.IsChecked = false;
                xNotActiveOnHolidays.IsChecked = false;
                // Null puts the three-state check box into its indeterminate state.
                xUseHolidays.IsChecked = null;
            }
            #endregion
            #region Regular usage
            if (_ruleEditManager.ScheduleRegularUsageCommon)
            {
                xUseRegularSchedule.IsChecked = _ruleEditManager.IsRegularScheduleUsed;
            }
            else
            {
                xUseRegularSchedule.IsChecked = null;
            }
            #endregion
            
            _isInitialized = true;
        }
        
        private void initActiveDaysControls()
        {
            // Loops run to Consts.DAYS_OF_WEEK, so that value must not exceed the seven check
            // boxes in _daysList.
            if (!_ruleEditManager.ScheduleDaysCommon)
            {
                for (int ind = 0; ind < Consts.DAYS_OF_WEEK; ++ind)
                {
                    _daysList[ind].IsChecked = false;
                }
                xDaily.IsChecked = false;
                xWeekends.IsChecked = false;
                xWeekdays.IsChecked = false;
                xChooseDays.IsChecked = false;
            }
            else
            {
                for (int ind = 0; ind < Consts.DAYS_OF_WEEK; ++ind)
                {
                    _daysList[ind].IsChecked = _ruleEditManager.DaysOfWeek[ind];
                }
                xDaily.IsChecked = _ruleEditManager.Daily;
                xWeekends.IsChecked = _ruleEditManager.Weekends;
                xWeekdays.IsChecked = _ruleEditManager.Weekdays;
                // "Choose days" is checked only when none of the three presets is set.
                xChooseDays.IsChecked = !_ruleEditManager.Daily && !_ruleEditManager.Weekends
                        && !_ruleEditManager.Weekdays;
            }
        }
        
        private void enableRegularSchedule(bool indeed)
        {
            Misc.Enable(AllTimesCanvas, indeed);
            Misc.Enable(xActiveDays, indeed);
            Misc.Enable(TimeIntervals, indeed);
            Misc.Enable(xActiveTimeTypeCombo, indeed);
        }
        #endregion
        
        #region Event Handlers
        
        private void OnScheduleChanged(object sender, RoutedEventArgs e)
        {
            if (!this.IsVisible)
                return;
            
            // With "Choose days" checked, every day check box is copied into DaysOfWeek and the
            // controls are not re-read, so the user's own picks stay on screen.
            if (xChooseDays.IsChecked == true)
            {
                for (int ind = 0; ind < _daysList.Count; ++ind)
                {
                    _ruleEditManager.DaysOfWeek[ind] = _daysList[ind].IsChecked == true;
                }
                return;
            }
            else if (xDaily.IsChecked == true)
            {
                // Only the first checked preset is written to the manager; the day check boxes are
                // then refreshed from the manager, so they show the days it derives from that
                // preset.
                _ruleEditManager.Daily = true;
            }
            else if (xWeekends.IsChecked == true)
            {
                _ruleEditManager.Weekends = true;
            }
            else if (xWeekdays.IsChecked == true)
            {
                _ruleEditManager.Weekdays = true;
            }
            if (this.IsVisible)
                initActiveDaysControls();
        }
        
        private void DaySelectionChanged(object sender, RoutedEventArgs e)
        {
            for (int ind = 0; ind < _daysList.Count; ++ind)
            {
                // Unchecked and indeterminate check boxes are both sent as false.
                if (_daysList[ind].IsChecked == true)
                    _ruleEditManager.SetScheduleForDay(ind, true);
                else
                    _ruleEditManager.SetScheduleForDay(ind, false);
            }
        }
        
        private void OnTimeSelection(object sender, RoutedEventArgs e)
        {
            if (!this.IsVisible)
                return;  
            // Don't bother updating state to AllTimes if the initial state was phrased in terms of
            // Daytime/Nighttime sunup/sundown times. When the user switches back to 'All Times', we want to honor
            // his previous action, no need to go back to AllTimes in this case
            if ((_lastSelectedTimeIndex == 1) && (xActiveTimeTypeCombo.SelectedIndex == 0))
            {
                _ruleEditManager.AllTimes = true;
            }
            
            _lastSelectedTimeIndex = xActiveTimeTypeCombo.SelectedIndex;
            
            // An index other than 0 or 1 leaves visibility unchanged; DayNightCanvas is collapsed
            // in both handled cases.
            switch (xActiveTimeTypeCombo.SelectedIndex)
            {
                case 0:
                    // All times
                    DayNightCanvas.Visibility = Visibility.Collapsed;
                    TimeIntervals.Visibility = Visibility.Collapsed;
                    AllTimesCanvas.Visibility = Visibility.Visible;
                    break;
                    
                case 1:
                    // Time intervals
                    TimeIntervals.Visibility = Visibility.Visible;
                    DayNightCanvas.Visibility = Visibility.Collapsed;
                    AllTimesCanvas.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        
        private void onTimeListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            xRemoveTimeInterval.IsEnabled = (xTimeIntervalList.SelectedItem != null);
        }
        
        private void onAddTimeInterval(object sender, RoutedEventArgs e)
        {
            UITimeInterval timeInterval = new UITimeInterval();
            
            // If setting a pickers value throws, a message named by its resource key is shown and
            // nothing is added.
            try
            {
                timeInterval.StartTime = xStartTime.Value;
            }
            catch
            {
                CyvitixMessageBox.ShowError("ErrTimeIntervalInvalidStart");
                return;
            }
            
            try
            {
                timeInterval.EndTime = xEndTime.Value;
            }
            catch
            {
                CyvitixMessageBox.ShowError("ErrTimeIntervalInvalidEnd");
                return;
            }
            
            // A zero-length interval, for example 09:00 to 09:00, is rejected before it reaches
            // the collection.
            if (timeInterval.StartTime == timeInterval.EndTime)
            {
                CyvitixMessageBox.ShowError("ErrTimeIntervalStartEndEqual");
                return;
            }
            
            _timeIntervals.Add(timeInterval);
            
            // The whole collection is sent to the manager after each change, not just the added
            // interval.
            _ruleEditManager.UpdateSchedule(_timeIntervals);
        }
        
        private void onRemoveTimeInterval(object sender, RoutedEventArgs e)
        {
            UITimeInterval timeInterval;
            timeInterval = xTimeIntervalList.SelectedItem as UITimeInterval;
            
            if (timeInterval != null)
            {
                _timeIntervals.Remove(timeInterval);
                
                _ruleEditManager.UpdateSchedule(_timeIntervals);
            }
        }
        
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                if (!_isInitialized)
                {
                    initControls();
                }
            }
        }
        
        #region Holidays
        
        private void on_xOpenHolidays_Click(object sender, RoutedEventArgs e)
        {
            List<UICamera> cameras = new List<UICamera>();
            // A null or empty rule list still opens the dialog, with no cameras.
            if (_ruleEditManager != null && _ruleEditManager.Rules != null && _ruleEditManager.Rules.Count > 0)
            {
                foreach (UIRule rule in _ruleEditManager.Rules)
                {
                    UICamera camera = rule.Camera;
                    // Rules without a camera are skipped, and a camera shared by several rules is
                    // added only once.
                    if (camera != null && !cameras.Contains(camera))
                    {
                        cameras.Add(camera);
                    }
                }
            }

           Misc.ShowModalDialog(new HolidaysWindow(cameras));
        }
        
        private void on_AnyHolidayButton_Click(object sender, RoutedEventArgs e)
        {
            int holidayUsage = 0; // holidays not used
            // An unchecked or indeterminate "Use holidays" gives 0. A checked one gives 2 whenever
            // the "active" button is not checked, even if neither button is checked.
            if (xUseHolidays.IsChecked == true)
            {
                if (xActiveOnHolidays.IsChecked == true)
                {
                    holidayUsage = 1; // active on holidays
                }
                else
                {
                    holidayUsage = 2; // not active on holidays
                }
            }
            _ruleEditManager.HolidayScheduleUsage = holidayUsage;
            // The day check boxes are sent to the manager again after the holiday usage changes.
            DaySelectionChanged(null, null);
        }
        
        #endregion
        
        private void on_xUseRegularSchedule_Click(object sender, RoutedEventArgs e)
        {
            // Turning the regular schedule off clears every day, selects "Choose days" and "All
            // times", and empties the intervals, both here and in the manager.
            if (xUseRegularSchedule.IsChecked == false)
            {
                for (int i = 0; i < _daysList.Count; ++i)
                {
                    _daysList[i].IsChecked = false;
                }
                xChooseDays.IsChecked = true;
                xActiveTimeTypeCombo.SelectedIndex = 0; // All times
                // Recording index 0 here means a later switch from 1 back to 0 is still detected
                // as a change.
                _lastSelectedTimeIndex = xActiveTimeTypeCombo.SelectedIndex;
                _timeIntervals.Clear();
                
                _ruleEditManager.UpdateSchedule(_timeIntervals);
                _ruleEditManager.AllTimes = true;
            }
            else if (xUseRegularSchedule.IsChecked == true)
            {
                // Turning it on starts from the "Daily" preset; the indeterminate state changes
                // neither the controls nor the manager before the sync below.
                xDaily.IsChecked = true;
            }
            // Both handlers run last so that the manager's day settings match the check boxes that
            // were just set.
            OnScheduleChanged(null, null);
            DaySelectionChanged(null, null);
        }
        
        #endregion
    }
}
