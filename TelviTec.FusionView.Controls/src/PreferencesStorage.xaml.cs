/*
 * Backs a storage preferences panel: how recorded clips age out (by days or by size, each with its
 * own numeric box) and how the alarms list is capped. The clip aging values are read and written
 * by the caller, while the alarm settings are seeded from Config in the constructor and only
 * exposed for reading. The two radio handlers and the ClipAgingDaysSelected setter keep exactly
 * one numeric box enabled, matching the checked radio.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView.Controls
{
    public partial class PreferencesStorage : UserControl
    {
        #region Properties
        /// <summary>
        /// The getter reads a null IsChecked as false; the setter checks one radio and unchecks the
        /// other, so the two never disagree.
        /// </summary>
        public bool ClipAgingDaysSelected
        {
            get { return (true == xRadioAgingDays.IsChecked); }
            set
            {
                xRadioAgingDays.IsChecked = value;
                xRadioAgingSize.IsChecked = !value;
                xAgingSize.IsEnabled      = !value;
                xAgingDays.IsEnabled      = value;
            }
        }

        public int ClipAgingDays
        {
            get { return xAgingDays.Value; }
            set { xAgingDays.Value = value; }
        }

        public int ClipAgingSize
        {
            get { return xAgingSize.Value; }
            set { xAgingSize.Value = value; }
        }

        public int MaxAlarmsListLength
        {
            get { return xMaxAlarmsListLength.Value; }
        }

        public bool DeleteOldAlarmsImmediately
        {
            get { return (true == xDeleteOldAlarmsImmediately.IsChecked); }
        }
        #endregion


        #region Constructors, Destructors
        public PreferencesStorage()
        {
            InitializeComponent();
            this.Background = Brushes.Transparent;

            // Limits the alarm list length box to 1000..10000 before the configured value is
            // assigned below.
            xMaxAlarmsListLength.Min = 1000;
            xMaxAlarmsListLength.Max = 10000;

            xMaxAlarmsListLength.Value = Config.GetInstance().MaxAlarmsListLength;
            xDeleteOldAlarmsImmediately.IsChecked = Config.Me.DeleteOldAlarmsImmediately;
        }
        #endregion


        #region UI Events
        private void xRadioAgingDays_Checked(object sender, RoutedEventArgs e)
        {
            // The null check skips the toggle if a Checked event arrives before both numeric boxes
            // are assigned, for example while InitializeComponent is still loading the markup.
            if ((null != xAgingDays) && (null != xAgingSize))
            {
                xAgingDays.IsEnabled = true;
                xAgingSize.IsEnabled = false;
            }
        }

        private void xRadioAgingSize_Checked(object sender, RoutedEventArgs e)
        {
            if ((null != xAgingDays) && (null != xAgingSize))
            {
                xAgingDays.IsEnabled = false;
                xAgingSize.IsEnabled = true;
            }
        }
        #endregion
    }
}
