using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    public partial class Times : UserControl
    {
        private SearchManager _searchMgr = SearchManager.GetInstance();
        private bool _loaded;
        private const int SELECT_TIME_PERIOD = 0;
        private const int WITHIN_LAST_HOUR = 1;

        private bool IsPredefinedTimeRangeSelected
        {
            get
            {
                return IntervalComboBox.SelectedIndex != SELECT_TIME_PERIOD;
            }
        }

        /// <summary>
        /// Hours for the selected preset, e.g. index 6 gives 72; the placeholder or no selection
        /// gives 0.
        /// </summary>
        private int selectedInterval
        {
            get
            {   // these need to match up to the combo box contents order
                switch (IntervalComboBox.SelectedIndex)
                {
                    case WITHIN_LAST_HOUR:
                        return 1;       // 'within last hour'
                    case 2:
                        return 3;       // 'within 3 hours'
                    case 3:
                        return 6;       // 'within 6 hours'
                    case 4:
                        return 12;      // 'within 12 hours'
                    case 5:
                        return 24;      // 'within 24 hours'
                    case 6:
                        return 72;      // 'within 3 days'
                    default:
                        return 0;
                }


            }
        }

        public Times()
        {
            InitializeComponent();

            SecurityManager.GetInstance().EventRequestCleanup += on_EventRequestCleanup;
        }

        /// <summary>
        /// Resets to the last hour ending at the current minute with the preset combo enabled; also
        /// run on cleanup, so the handler is removed before being added to avoid subscribing twice.
        /// </summary>
        public void Init()
        {
            // Set search times to last hour.
            DateTime searchEndTime = DateTime.Now;
            // remove seconds for consistency
            searchEndTime = searchEndTime.AddSeconds( -searchEndTime.Second );

            ToTime.Value = searchEndTime;
            FromTime.Value = searchEndTime.AddHours(-1);
            IntervalComboBox.IsEnabled = true;
            IntervalComboBox.SelectedIndex = WITHIN_LAST_HOUR;
            updateControls();
            
            _searchMgr.EventSearchInProgressStatus -= on_EventSearchInProgressStatus;
            _searchMgr.EventSearchInProgressStatus += on_EventSearchInProgressStatus;
        }

        private void UpdateSearchTimeInterval(bool useLocalCameraTime)
        {
            // Enable warning label when the search interval is invalid.
            xWarning.Visibility = Visibility.Hidden;

            // A range counts as valid only if start is strictly before end and both years are
            // after 1960, so unset or default dates show the warning.
            if (FromTime.Value < ToTime.Value && FromTime.Value.Year > 1960 && ToTime.Value.Year > 1960)
            {
                DateTime end = ToTime.Value;
                if (!ToTime.ShowSeconds)
                {
                    // if we aren't showing them seconds we could be choosing a time for an object that appears within the same minute, e.g.
                    //  from: t:25:02,
                    //  to: t:25:57
                    // conceivably, we'd miss anything that happened between 58-59 so we need to round up losing them the ability to choose
                    // seconds
                    end = ToTime.Value.AddMinutes(1);
                    // Moves the end to the last second of its minute, e.g. 10:25 becomes 10:25:59
                    // plus whatever fraction the value already had.
                    end = end.AddSeconds(-end.Second - 1);        // we don't want to see a second remaining in the minute either, this makes the search more deterministic
                }

                // an 'incorrect' kind hang on the time passed in here was throwing the ExpandNLoadObjectsCommand into an infinite loop,
                // which propagated at low level through
                DateTime start = DateTime.SpecifyKind(FromTime.Value, DateTimeKind.Unspecified);
                DateTime stop = DateTime.SpecifyKind(end, DateTimeKind.Unspecified);

                _searchMgr.SetTime(start, stop, useLocalCameraTime);
            }
            else
            {
                xWarning.Visibility = Visibility.Visible;
                // An invalid range is still passed to the search manager, unadjusted, with the
                // warning shown.
                _searchMgr.SetTime(FromTime.Value, ToTime.Value,useLocalCameraTime);
            }
        }

        /// <summary>
        /// Manual time pickers are enabled only when no preset is chosen; a preset hides the
        /// warning and sets the interval in hours.
        /// </summary>
        private void updateControls()
        {
            Misc.Enable(FromTimeGroupBox, !IsPredefinedTimeRangeSelected);
            Misc.Enable(ToTimeGroupBox, !IsPredefinedTimeRangeSelected);
            if (IsPredefinedTimeRangeSelected)
            {
                xWarning.Visibility = Visibility.Hidden;
                _searchMgr.SetTimeInterval(selectedInterval);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-parented; this keeps Init and the
            // handler subscriptions to a single run.
            if (_loaded)
                return;

            Init();

            // Handlers are attached after Init, so its value changes do not trigger a search
            // update.
            IntervalComboBox.SelectionChanged += IntervalComboBox_SelectionChanged;
            FromTime.ValueChanged += new EventHandler(Time_ValueChanged);
            ToTime.ValueChanged += new EventHandler(Time_ValueChanged);

            _loaded = true;
        }

        private void IntervalComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
            // Switching back to manual pushes the current picker values as the search range.
            if (_loaded && !IsPredefinedTimeRangeSelected)
            {
                UpdateSearchTimeInterval(true);
            }
        }

        private void Time_ValueChanged(object sender, EventArgs e)
        {
            // when the controls are being updated or we are coming out of pre-defined mode the to and
            // from times can jump around but we don't want to update the search span in that case
            if (_loaded && !IsPredefinedTimeRangeSelected)
            {
                UpdateSearchTimeInterval(true);
            }
        }

        /// <summary>
        /// Region and object searches force manual times and lock the preset combo; other types
        /// unlock it but keep the current selection.
        /// </summary>
        public void SearchCategory_Changed()
        {
            // notification that the camera list has changed 
            if (_loaded)
            {
                // only time and object search work with timespan
                if (_searchMgr.CriteriaType == SearchType.Region || _searchMgr.CriteriaType == SearchType.FindObject)
                {
                    //clear the old time span and disable selection completely since it applies to the object search only...
                    IntervalComboBox.IsEnabled = false;
                    IntervalComboBox.SelectedIndex = SELECT_TIME_PERIOD;
                }
                else
                {
                    IntervalComboBox.IsEnabled = true;
                }

                //otherwise reset back to the saved state
                updateControls();
            }
        }

        void on_EventSearchInProgressStatus(bool inProgress)
        {
            // Locks all time inputs while a search runs.
            Misc.Enable(LayoutRoot, !inProgress);
        }

        // delegate to handle clean up
        void on_EventRequestCleanup()
        {
            Init();          
        }
    }
}
