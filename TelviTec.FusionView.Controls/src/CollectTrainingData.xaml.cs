/*
 * Lets the user pick a time range and a data collection type, then reports OK or Cancel through
 * EventSelectionCompleted. The range is either a rolling interval of a chosen number of hours
 * ending now, or a manual From/To taken from the two time pickers. In interval mode From and To
 * are worked out from the clock each time they are read. Closing is cancelled and turned into
 * Cancel, so the window is hidden rather than destroyed and can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class CollectTrainingData : Window
    {
        /// <summary>
        /// Fired with true by OK and with false by Cancel or a close attempt, after the window has
        /// been hidden.
        /// </summary>
        public event GenericEventHandler<Boolean> EventSelectionCompleted;

        private DateTime _fromTime;
        private DateTime _toTime;
        private int _intervalHours;
        private Boolean _useInterval;
        private eDataCollectionType _collectionType = eDataCollectionType.EventBased;

        public DateTime From
        {           
            get
            {
                // Interval mode ignores the stored field and uses the clock at read time, less the
                // seconds component. Example: at 10:30:45 with 24 hours this gives 10:30:00 on the
                // previous day.
                if (_useInterval)
                {
                    DateTime now = DateTime.Now.Subtract(new TimeSpan(_intervalHours, 0, 0));
                    return now.Subtract(new TimeSpan(0, 0, now.Second));
                }

                return _fromTime;  
            }

            private set 
            {
                // Subtracts the seconds, so a picked 14:05:37 is stored as 14:05:00.
                _fromTime = value.Subtract(new TimeSpan(0, 0, value.Second));
            }
        }

        public DateTime To
        {           
            get
            {
                if (_useInterval)
                {
                    return DateTime.Now;
                }
                
                return _toTime;
            }

            private set
            {
                // Rounds to the last second of the minute, so 14:05:12 becomes 14:05:59, with any
                // fraction dropped.
                _toTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 59);
            }
        }

        public CollectTrainingData()
        {
            InitializeComponent();

            Misc.Enable(xManualPanel, false);

            xSetupSelector.SelectedIndex = 0;
            _collectionType = eDataCollectionType.EventBased;
            xSetupSelector.EventCollectionTypeChanged += on_EventCollectionTypeChanged;

            xFromTime.EventValueChanged += on_FromTimeChanged;
            xToTime.EventValueChanged += on_ToTimeChanged;

            Init();
        }

        private void on_EventCollectionTypeChanged(eDataCollectionType collectionType)
        {
            _collectionType = collectionType;
        }

        public eDataCollectionType CollectionType
        {
            get
            {
                return _collectionType;
            }
        }

        public void Init()
        {           
            // 168 hours is one week, the same value the interval switch gives for index 4, which
            // is selected below.
            _useInterval = true;
            _intervalHours = 168;

            xSetupSelector.SelectedIndex = 0;
            _collectionType = eDataCollectionType.EventBased;

            xIntervalComboBox.SelectedIndex = 4;
            Misc.Enable(xManualPanel, false);
            
            refreshTimeInterval();
        }

        private void refreshTimeInterval()
        {
            To = DateTime.Now;
            // Built from the rounded _toTime. Example: To 10:30:59 with 24 hours gives 10:30:59
            // the day before, and the From setter cuts that to 10:30:00.
            From = _toTime.Subtract(new TimeSpan(_intervalHours, 0, 0));

            xFromTime.Value = _fromTime;
            xToTime.Value = _toTime;
        }

        private void validateTimeInterval()
        {
            xWarning.Visibility = Visibility.Hidden;
            Misc.Enable(xOK, true);

            // Reads through the getters, so in interval mode the check compares clock-based
            // values, not the pickers.
            if (From >= To)
            {
                xWarning.Visibility = Visibility.Visible;
                Misc.Enable(xOK, false);
            }
        }

        private void on_FromTimeChanged(DateTime time)
        {
            // In interval mode this only updates the stored field, which the getters ignore until
            // manual mode is chosen.
            From = time;
            validateTimeInterval();
        }

        private void on_ToTimeChanged(DateTime time)
        {
            To = time;
            validateTimeInterval();
        }

        private void on_IntervalSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Misc.Enable(xManualPanel, false);

            if (xIntervalComboBox.SelectedItem == xManual)
            {
                Misc.Enable(xManualPanel, true);

                _useInterval = false;
                From = xFromTime.Value;
                To = xToTime.Value;
            }
            else
            {
                _useInterval = true;

                // Any index other than 1 to 6 leaves _intervalHours at its previous value.
                switch (xIntervalComboBox.SelectedIndex)
                {
                    case 1: _intervalHours = 24; break;
                    case 2: _intervalHours = 48; break;
                    case 3: _intervalHours = 72; break;
                    case 4: _intervalHours = 168; break;
                    case 5: _intervalHours = 336; break;
                    case 6: _intervalHours = 720; break;
                }
            }

            // Skipped while hidden. When run in manual mode, refreshTimeInterval overwrites the
            // stored range and the pickers with the last interval ending now.
            if (IsVisible)
            {
                refreshTimeInterval();
                validateTimeInterval();
            }
        }

        private void on_Cancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            EventsHelper.Fire(EventSelectionCompleted, false);
        }

        private void on_OK(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            EventsHelper.Fire(EventSelectionCompleted, true);
            
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible) 
            {
                // Each showing resets the collection type to EventBased. The handler call then
                // assigns the same value again.
                xSetupSelector.SelectedIndex = 0;
                _collectionType = eDataCollectionType.EventBased;
                on_EventCollectionTypeChanged(_collectionType);
            }
        }

        private void on_Closing(object sender, CancelEventArgs e)
        {
            // Cancels the close and runs the Cancel path, which hides the window and fires false.
            e.Cancel = true;
            on_Cancel(null, null);
        }
    }
}
