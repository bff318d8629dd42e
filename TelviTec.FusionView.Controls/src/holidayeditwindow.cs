using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;


namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for HolidayEditWindow.xaml
    /// Allows users to enter a start and end time of holidays.
    /// </summary>
    public partial class HolidayEditWindow : Window
    {
        /// <summary>
        /// 23 hours 59 minutes; a whole day runs from 00:00 to 23:59 of the same date, e.g. 00:00
        /// plus 1439 minutes gives 23:59.
        /// </summary>
        public const int WHOLE_DAY_MINUTES = 1439;
        UIHoliday _holiday;
        /// <summary>
        /// Set while this window writes xToTime itself, so the ValueChanged handler it triggers
        /// returns at once instead of recursing.
        /// </summary>
        private bool _refreshedInternally = false;
        /// <summary>
        /// Keeps the original From label so leaving whole-day mode can restore it after the label
        /// shows the whole-day text.
        /// </summary>
        private string _fromText = "";
        Logger _log = Logger.GetInstance();


        /// <summary>
        /// Constructor for creating a new holiday edit window
        /// </summary>
        /// <param name="holiday"></param>
        /// <param name="creating"></param>
        public HolidayEditWindow(UIHoliday holiday, bool creating)
        {
            InitializeComponent();

            _holiday = holiday;
            
            _fromText = xFromTimeGroupBoxLabel.Content as string;

            xFromTime.Value = holiday.Start;
            xToTime.Value = holiday.End;
            
            // if the start time is exactly midnight, and end time is 23:59 of the same day, then it is considered whole day BP. 
            if (holiday.Start.Hour == 0 && holiday.Start.Minute == 0 && holiday.Start.Second == 0)
            {
                // Only an exact 23:59 end on the start date counts as whole day; an end at
                // 23:59:59 or at the next midnight does not.
                if (holiday.Start.AddMinutes(WHOLE_DAY_MINUTES) == holiday.End)
                {
                    xWholeDay.IsChecked = true;
                    doWholeDay(true);
                }
            }

            xDescription.Text = holiday.Description;
            xDescription.TextBox.Focus();

            // Hooked after the initial values are set, so loading the holiday runs no validation
            // and cannot disable Done.
            xFromTime.ValueChanged += new System.EventHandler(on_Time_ValueChanged);
            xToTime.ValueChanged += new System.EventHandler(on_Time_ValueChanged);
        }

        /// <summary>
        /// This function adjusts the UI for whole day, for calendar and time selector buttons.
        /// </summary>
        /// <param name="indeed"></param>
        private void doWholeDay(bool indeed)
        {
            if (indeed)
            {
                xFromTimeGroupBoxLabel.Content = xWholeDayText.Text;
                xFromTime.ShowTime = false;

                xToTimeGroupBox.Visibility = Visibility.Collapsed;
                // Whole day drops the time part of the start and forces the end to 23:59 of that
                // date, so a start of 14:30 becomes 00:00.
                DateTime fromTime = xFromTime.Value;
                xFromTime.Value = new DateTime(fromTime.Year, fromTime.Month, fromTime.Day, 0, 0, 0);
                xToTime.Value = xFromTime.Value.AddMinutes(WHOLE_DAY_MINUTES); 
                
            }
            else
            {
                // Unchecking only restores the visible controls; the times keep their whole-day
                // values until the user edits them.
                xFromTimeGroupBoxLabel.Content = _fromText;
                xFromTime.ShowTime = true;

                xToTimeGroupBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// This function checks to make sure the from/to date-time are correct,
        /// which is from &lt;= to, and neither one is 0001-01-01
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_Time_ValueChanged(object sender, System.EventArgs e)
        {
            if (_refreshedInternally)            
                return;
            
            // In whole-day mode the end follows any change to the start, keeping the 1439-minute
            // span.
            if (xWholeDay.IsChecked == true)
            {
                if (xFromTime.Value.AddMinutes(WHOLE_DAY_MINUTES) != xToTime.Value)
                {
                    _refreshedInternally = true;
                    xToTime.Value = xFromTime.Value.AddMinutes(WHOLE_DAY_MINUTES);
                    _refreshedInternally = false;
                }
            }


            // Years up to 1960 are rejected, which also catches an unset DateTime.MinValue; equal
            // start and end are allowed.
            if (xFromTime.Value <= xToTime.Value && xFromTime.Value.Year > 1960
                && xToTime.Value.Year > 1960)
            {
                xWarning.Visibility = Visibility.Hidden;
                Misc.Enable(xDone, true);
            }
            else
            {
                xWarning.Visibility = Visibility.Visible;
                Misc.Enable(xDone, false);
            }  
            
        }

        private void on_xDone_Click(object sender, RoutedEventArgs e)
        {
            // Save time
            _holiday.Start = xFromTime.Value;
            // Written straight into the passed holiday; Cancel returns without touching it.
            _holiday.End = xToTime.Value;
            _holiday.Description = xDescription.Text;
            
            DialogResult = true;
            Close();
        }

        private void on_xCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void on_xWholeDay_Click(object sender, RoutedEventArgs e)
        {
            doWholeDay(xWholeDay.IsChecked == true);
        }
    }
}
