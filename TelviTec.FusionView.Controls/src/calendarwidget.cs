using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for CalendarWidget.xaml
    /// </summary>
    public partial class CalendarWidget : UserControl
    {
        /// <summary>
        /// Backing field for Floating; the getter returns it while the setter also swaps which of
        /// the picker and icon button is shown.
        /// </summary>
        private bool _floating = false;
        /// <summary>
        /// Tracks whether the popup was opened by this control, so each call to doIconButtonClick
        /// alternates between opening and closing it.
        /// </summary>
        private bool _isPopupOpen = false;

        public CalendarWidget()
        {
            InitializeComponent();
            // Starts with the current time so Value is never null before the user picks a date.
            xDatePicker.Value = DateTime.Now;
        }

        /// <summary>
        /// Dictates whether or not floating mode is enabled. False by default. Must be set in the XAML.
        /// </summary>
        public bool Floating
        {
            set 
            { 
                _floating = value;

                if (value)
                {
                    xDatePicker.Visibility = Visibility.Hidden;
                    xCalendarIconButton.Visibility = Visibility.Visible;
                }
                else
                {
                    xDatePicker.Visibility = Visibility.Visible;
                    xCalendarIconButton.Visibility = Visibility.Hidden;
                }
            }
            get { return _floating; }
        }

        /// <summary>
        /// This is the DateTime value displayed by the CalendarWidget.
        /// Use this instead of the obscure SelectedDate for the xCalendar
        /// Returns the current DateTime.Now value until it is set by the user.
        /// </summary>
        public DateTime? Value
        {
            get
            {
                return xDatePicker.Value;
            }
            set
            {
                xDatePicker.Value = value;
            }
        }

        private void on_xCalenderIconButton_Click(object sender, RoutedEventArgs e)
        {
            doIconButtonClick();
        }

        /// <summary>
        /// Shared by the icon button and by calendar selection: the first call opens the popup, the
        /// next closes it and copies the chosen date into Value.
        /// </summary>
        private void doIconButtonClick()
        {
            // Seeds an empty calendar with now, so closing the popup never writes a null date into
            // Value.
            if (xCalendar.SelectedDate == null)
            {
                bool wasOpen = _isPopupOpen;
                xCalendar.SelectedDate = DateTime.Now;
                Value = DateTime.Now;
                if (_isPopupOpen != wasOpen)
                    return;
            }

            // Lets a click outside close the popup, which leaves _isPopupOpen true, so the next
            // icon click runs the closing branch against an already closed popup.
            xCalendarPopup.StaysOpen = false;
            if (!_isPopupOpen)
            {
                _isPopupOpen = true;
                xCalendarPopup.IsOpen = true;
                                         
            }
            else
            {
                _isPopupOpen = false;
                xCalendarPopup.IsOpen = false;
                Value = xCalendar.SelectedDate;
                xCalendarIconButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Picking a date counts as the second click, so a selection both closes the popup and
        /// commits the date.
        /// </summary>
        private void on_xCalendar_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            doIconButtonClick();
        }       
    }
}
