/*
 * Lets the user edit twelve analytics object-size filter settings, a minimum and maximum width and
 * height for each of person, vehicle and suspicious, stored as strings under fixed keys in a
 * CameraSettingsManager. The constructor copies each stored value into its text box. Every edit
 * recolours that box by checking it is an integer from 0 to 100. Done checks all twelve boxes and
 * writes them back only if all pass, then closes. Cancel closes without writing anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for AnalyticsSpecialWindow.xaml
	/// </summary>
	public partial class AnalyticsSpecialWindow : Window
	{
		/// <summary>
		/// Settings are read and written through its string indexer, and Done writes straight into
		/// it with no separate commit step here.
		/// </summary>
		private CameraSettingsManager _settingsMgr;
		private Logger _log = Logger.GetInstance();

		/// <summary>
		/// Create the window for editing the analytics object size filters.
		/// </summary>
		public AnalyticsSpecialWindow( CameraSettingsManager settingsManager )
		{
			InitializeComponent();
			_settingsMgr = settingsManager;
			obtainCurrentSettings();
		}

		/// <summary>
		/// Stored strings are shown unchanged; no range check happens until a box is edited or Done
		/// is clicked.
		/// </summary>
		private void obtainCurrentSettings()
		{
			xPersonMinWidth.Text     = _settingsMgr["Analytics.Filter.Minwidth.Person"];
			xPersonMinHeight.Text    = _settingsMgr["Analytics.Filter.Minheight.Person"];
			xPersonMaxWidth.Text     = _settingsMgr["Analytics.Filter.Maxwidth.Person"];
			xPersonMaxHeight.Text    = _settingsMgr["Analytics.Filter.Maxheight.Person"];
			xVehicleMinWidth.Text    = _settingsMgr["Analytics.Filter.Minwidth.Vehicle"];
			xVehicleMinHeight.Text   = _settingsMgr["Analytics.Filter.Minheight.Vehicle"];
			xVehicleMaxWidth.Text    = _settingsMgr["Analytics.Filter.Maxwidth.Vehicle"];
			xVehicleMaxHeight.Text   = _settingsMgr["Analytics.Filter.Maxheight.Vehicle"];
			xSuspiciousMinWidth.Text = _settingsMgr["Analytics.Filter.Minwidth.Suspicious"];
			xSuspiciousMinHeight.Text= _settingsMgr["Analytics.Filter.Minheight.Suspicious"];
			xSuspiciousMaxWidth.Text = _settingsMgr["Analytics.Filter.Maxwidth.Suspicious"];
			xSuspiciousMaxHeight.Text= _settingsMgr["Analytics.Filter.Maxheight.Suspicious"];
		}

		/// <summary>
		/// Accepts only integers from 0 to 100 inclusive and colours the box black or red. The flag
		/// is only ever set, never cleared, so callers start it false and one bad box marks the
		/// whole pass failed. The result is the parsed number reformatted, so "007" gives "7".
		/// </summary>
		private string getValFromTextBox( TextBox box, ref bool failed )
		{
			int val = 0;
			bool isInt = int.TryParse( box.Text, out val );

			if( isInt && ( val >= 0 ) && ( val <= 100 ) )
			{
				box.Foreground = Brushes.Black;
			}
			else
			{
				failed = true;
				box.Foreground = Brushes.Red;
			}

			return val.ToString();
		}

		/// <summary>
		/// Logs the camera's short ID, the setting name and the value currently stored under that
		/// name.
		/// </summary>
		private void logBadValue( string name )
		{
			_log.WriteError( "Camera: {0}: setting {1} has invalid value {2}",
				_settingsMgr.Camera.ID.ToStringShort(), name, _settingsMgr[name] );
		}

		#region UI events
		/// <summary>
		/// Recolours the edited box on every change so bad values show while typing; the returned
		/// value is discarded.
		/// </summary>
		private void on_TextChanged( object sender, TextChangedEventArgs e )
		{
			TextBox textBox = sender as TextBox;

			if( textBox != null )
			{
				bool failed = false;
				getValFromTextBox( textBox, ref failed );
			}
		}

		private void on_xDone_Click( object sender, RoutedEventArgs e )
		{
			bool failed = false;

			// All twelve values are checked first. If any fails, nothing is written back and the
			// window stays open with the error shown.
			foreach( TextBox box in new TextBox[] { xPersonMinWidth, xPersonMinHeight, xPersonMaxWidth, xPersonMaxHeight,
				xVehicleMinWidth, xVehicleMinHeight, xVehicleMaxWidth, xVehicleMaxHeight,
				xSuspiciousMinWidth, xSuspiciousMinHeight, xSuspiciousMaxWidth, xSuspiciousMaxHeight } )
				getValFromTextBox( box, ref failed );
			if( failed )
			{
				// Shows xCry and returns without closing, so the red boxes can be corrected and
				// Done clicked again.
				xCry.Visibility = Visibility.Visible;
				return;
			}

			// Reached only when all twelve boxes passed, so each key receives the normalised
			// number; the keys match those read in obtainCurrentSettings.
			_settingsMgr["Analytics.Filter.Minwidth.Person"]     = getValFromTextBox( xPersonMinWidth, ref failed );
			_settingsMgr["Analytics.Filter.Minheight.Person"]    = getValFromTextBox( xPersonMinHeight, ref failed );
			_settingsMgr["Analytics.Filter.Maxwidth.Person"]     = getValFromTextBox( xPersonMaxWidth, ref failed );
			_settingsMgr["Analytics.Filter.Maxheight.Person"]    = getValFromTextBox( xPersonMaxHeight, ref failed );
			_settingsMgr["Analytics.Filter.Minwidth.Vehicle"]    = getValFromTextBox( xVehicleMinWidth, ref failed );
			_settingsMgr["Analytics.Filter.Minheight.Vehicle"]   = getValFromTextBox( xVehicleMinHeight, ref failed );
			_settingsMgr["Analytics.Filter.Maxwidth.Vehicle"]    = getValFromTextBox( xVehicleMaxWidth, ref failed );
			_settingsMgr["Analytics.Filter.Maxheight.Vehicle"]   = getValFromTextBox( xVehicleMaxHeight, ref failed );
			_settingsMgr["Analytics.Filter.Minwidth.Suspicious"] = getValFromTextBox( xSuspiciousMinWidth, ref failed );
			_settingsMgr["Analytics.Filter.Minheight.Suspicious"]= getValFromTextBox( xSuspiciousMinHeight, ref failed );
			_settingsMgr["Analytics.Filter.Maxwidth.Suspicious"] = getValFromTextBox( xSuspiciousMaxWidth, ref failed );
			_settingsMgr["Analytics.Filter.Maxheight.Suspicious"]= getValFromTextBox( xSuspiciousMaxHeight, ref failed );

			if( failed )
			{
				xCry.Visibility = Visibility.Visible;
				return;
			}

			Close();
		}

		private void on_xCancel_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}
		#endregion
	}
}
