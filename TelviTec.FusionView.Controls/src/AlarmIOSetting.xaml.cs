/*
 * Code-behind for one alarm input or output settings row. Its properties read and write the named
 * XAML controls directly, and each user edit is reported through an event that carries the row's
 * Index plus the new value, so a listener shared by several rows can tell them apart.
 */
using System.Windows;
using System.Windows.Media;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for AlarmIOSetting.xaml
	/// </summary>
	public partial class AlarmIOSetting
	{
		#region Events
		//-------------------------------------------------------------------------
		// Events
		//-------------------------------------------------------------------------
		public event GenericEventHandler<int, string> EventAlarmIONameChanged;
		public event GenericEventHandler<int, bool> EventAlarmIOIsNormallyOpenChanged;
		public event GenericEventHandler<int, bool> EventAlarmIOIsMomentaryChanged;
		public event GenericEventHandler<int, int> EventAlarmIODurationChanged;
		#endregion

		#region Fields
		//-------------------------------------------------------------------------
		// Fields
		//-------------------------------------------------------------------------
		private int _index = 0;
		#endregion

		#region Public methods
		//-------------------------------------------------------------------------
		// Public methods
		//-------------------------------------------------------------------------
		public AlarmIOSetting()
		{
			InitializeComponent();
			this.Background = Brushes.Transparent;
		}
		#endregion

		#region Properties
		//-------------------------------------------------------------------------
		// Properties
		//-------------------------------------------------------------------------
		public int Index { get { return _index; } set { _index = value; } }
		public string Title { get { return xTitle.Text; } set { xTitle.Text = value; } }

		/// <summary>
		/// Should be set to TRUE if this instance is used for showing the Alarm input settings.
		/// </summary>
		public bool IsInput
		{
			// Only true does anything: it collapses the output-only controls (following/momentary
			// choice and duration). False leaves their visibility as it is, so this setter cannot
			// undo an earlier true.
			set
			{
				if (value == true)
				{
					xFollowing.Visibility = Visibility.Collapsed;
					xMomentary.Visibility = Visibility.Collapsed;
					xDuration.Visibility = Visibility.Collapsed;
				}
			}
		}		
		public bool IsNormallyOpen
		{
			// IsChecked is a nullable bool, so an indeterminate (null) check box reads as false
			// here; the same holds for IsMomentary.
			get { return xIsNormallyOpen.IsChecked == true; }
			set{ xIsNormallyOpen.IsChecked = value; }
		}
		public string AlarmIOName { get { return xAlarmIOName.Text; } set { xAlarmIOName.Text = value; } }
		public bool IsMomentary 
		{
			get { return xMomentary.IsChecked == true; }
			// xMomentary and xFollowing are kept opposite; e.g. IsMomentary = true checks
			// xMomentary and unchecks xFollowing.
			set { xMomentary.IsChecked = value; xFollowing.IsChecked = !value; }
		}		
		public int Duration { get { return xDuration.Value; } set { xDuration.Value = value; } }
		#endregion

		#region User interaction event handlers
		//-------------------------------------------------------------------------
		// User interaction event handlers
		//-------------------------------------------------------------------------
		private void on_xAlarmIOName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
			// WPF raises TextChanged for programmatic Text changes too, so setting AlarmIOName
			// from code also fires this event. Index defaults to 0, so it should be set before
			// listeners rely on it.
			EventsHelper.Fire(EventAlarmIONameChanged, _index, xAlarmIOName.Text);
        }
		private void on_xIsNormallyOpen_Click(object sender, RoutedEventArgs e)
        {
			// Click is raised only by user interaction, so setting IsNormallyOpen from code does
			// not fire this event.
			EventsHelper.Fire(EventAlarmIOIsNormallyOpenChanged, _index, IsNormallyOpen);
        }
        private void on_xMomentary_Click(object sender, RoutedEventArgs e)
        {
			// Only a click on xMomentary is handled; the value sent is read back through
			// IsMomentary.
			EventsHelper.Fire(EventAlarmIOIsMomentaryChanged, _index, IsMomentary);
        }
		private void on_xDuration_ValueChanged(ControlLib.NumericUpDown sender, int newValue)
		{
			// The value sent is read from the control through Duration, not taken from the
			// newValue argument.
			EventsHelper.Fire(EventAlarmIODurationChanged, _index, Duration);
		}
		#endregion
	}
}
