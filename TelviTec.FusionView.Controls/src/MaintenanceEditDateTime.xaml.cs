/*
 * Edits the date, time, time zone and NTP settings of several devices as one group. The
 * ModifiableSettings setter keeps the editable entries, calculateCommonSettings intersects their
 * values into _commonValues, and applyCommonSettings copies those values into the controls. While
 * editing, initCurrentValues reads the controls into _currentValues, handleChanges compares them
 * with freshly computed common values to enable the apply button, and a one-second pulse keeps the
 * shown clock running. on_Apply validates the edit, pushes it into each device's settings, and
 * saves them on background threads while a MessageList shows progress. Closing that dialog either
 * reboots the devices or reloads their settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Globalization;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for MaintenanceEditDateTime.xaml
	/// </summary>
	public partial class MaintenanceEditDateTime : MaintenanceEditControl
	{
		public MaintenanceEditDateTime()
		{
			InitializeComponent();
			if (Config.Alive)
				this.Background = new SolidColorBrush(Colors.Transparent);

			xYouCanAddPort.Visibility = Visibility.Collapsed; // Start with false until determined otherwise.
			// xTime starts at the _invalidTime sentinel, which initCurrentValues turns into an
			// empty time string.
			xTime.Value = _invalidTime;

			// Determining which text-box fields are changed by the user.
			TextBox[] boxes = new TextBox[] { xDate, xNtpServer };

			// TextChanged is attached only while a box has keyboard focus. Code that writes to the
			// boxes when they lack focus therefore does not run handleChanges.
			foreach (TextBox box in boxes)
			{
				box.GotKeyboardFocus += on_EditBoxGotKeyboardFocus;
				box.LostKeyboardFocus += on_EditBoxLostKeyboardFocus;
			}

			xTime.ValueChanged += on_TimeChanged;
			IsVisibleChanged += on_IsVisibleChanged;
			// Both events are static, so changes from any page reach this control; the handlers
			// act only on entries in _modifiableSettings.
			MaintenancePageSettings.EventSettingsPropertyChanged += on_SettingsChanged;
			MaintenanceDateTimeSettings.EventSettingsRefreshed += on_SettingsRefreshed;
		}

		/// <summary>
		/// The getter returns the internal list itself. The setter copies the entries into that
		/// list rather than keeping the caller's list, then recomputes the common values and
		/// redraws the controls.
		/// </summary>
		public List<MaintenanceDateTimeSettings> ModifiableSettings
		{
			get
			{
				return _modifiableSettings;
			}

			set
			{
				_modifiableSettings.Clear();

				xYouCanAddPort.Visibility = Visibility.Collapsed;
				// canAddPort stays true only if every incoming camera, editable or not, has
				// IsPsia2 set; an empty list also leaves it true and shows xYouCanAddPort.
				bool canAddPort = true;

				foreach (MaintenanceDateTimeSettings settings in value)
				{
					if (!settings.Camera.IsPsia2)
					{
						canAddPort = false;
					}

					// CanModify is compared with the localized "Yes" text held in YES, so only
					// entries carrying that exact text are kept.
					if (settings.CanModify == YES)
					{
						_modifiableSettings.Add(settings);
					}
				}
				if (canAddPort)
				{
					xYouCanAddPort.Visibility = Visibility.Visible;
				}

				// The order matters: applyCommonSettings reads the _commonValues that
				// calculateCommonSettings has just built.
				calculateCommonSettings();
				applyCommonSettings();
			}
		}

		/// <summary>
		/// The setter only replaces the values; the controls are not redrawn until
		/// applyCommonSettings runs.
		/// </summary>
		public DateTimeSettingsValues CommonValues
		{
			get
			{
				return _commonValues;
			}
			set
			{
				_commonValues = value;
			}
		}

		public override bool IsEditing
		{
			get
			{
				return base.IsEditing;
			}
			set
			{
				base.IsEditing = value;
				if (value)
				{
					// With _initialCommonTime back at the sentinel, the next pulse re-reads the
					// device time and restarts the elapsed-time clock from that point.
					_initialCommonTime = _invalidTime; // Start a new time interval.
					Pulse.EventOneSecond -= on_PulseEventOneSecond;
					// The pulse is attached only when there is a common date or time to advance.
					// The earlier detach prevents a second subscription.
					if (_commonValues.Date != "" || _commonValues.Time != "")
					{
						Pulse.EventOneSecond += on_PulseEventOneSecond;
					}

					// _currentValues must exist before the pulse or the change handlers read it.
					initCurrentValues();
				}
				else
				{
					Pulse.EventOneSecond -= on_PulseEventOneSecond;
				}

				// Runs in both branches so the enabled state of the control groups follows the new
				// editing state.
				updateControls();
			}
		}

		/// <summary>
		/// Clears the controls without triggering change detection. Focus handlers and TextChanged
		/// are detached first. Only the focus handlers are re-attached, so TextChanged returns the
		/// next time a box gains focus.
		/// </summary>
		private void initControls()
		{
			xTimeZones.SelectedItem = xEmptyItem;

			// Disabling the text-box fields for properly showing values.
			TextBox[] boxes = new TextBox[] { xDate, xNtpServer };

			foreach (TextBox box in boxes)
			{
				box.GotKeyboardFocus -= on_EditBoxGotKeyboardFocus;
				box.LostKeyboardFocus -= on_EditBoxLostKeyboardFocus;
				box.TextChanged -= on_EditBoxTextChanged;
			}

			// _applyButton may still be null here, so it is checked before use.
			if (_applyButton != null)
			{
				Misc.Enable(_applyButton, false);
			}

			xDate.Text = "";
			setTimeValue(_invalidTime);

			// Restoring events.
			foreach (TextBox box in boxes)
			{
				box.GotKeyboardFocus += on_EditBoxGotKeyboardFocus;
				box.LostKeyboardFocus += on_EditBoxLostKeyboardFocus;
			}
		}

		/// <summary>
		/// Each editable entry is converted into a new DateTimeSettingsValues. The first one
		/// becomes _commonValues and every later one is intersected into it. For three devices,
		/// that is one copy followed by two IntesectWith calls. An empty list leaves _commonValues
		/// null.
		/// </summary>
		private void calculateCommonSettings()
		{
			_commonValues = null;

			if (_modifiableSettings == null || _modifiableSettings.Count == 0)
				return;

			DateTimeSettingsValues settingsValues = null;

			foreach (MaintenanceDateTimeSettings cameraSettings in _modifiableSettings)
			{
				settingsValues = new DateTimeSettingsValues();
				settingsValues.InitFromSettings(cameraSettings);

				if (_commonValues == null)
				{
					_commonValues = settingsValues;
				}
				else
				{
					_commonValues.IntesectWith(settingsValues);
				}
			}
		}


		/// <summary>
		/// initControls runs first so that no stale values remain on screen when _commonValues
		/// turns out to be null.
		/// </summary>
		protected override void applyCommonSettings()
		{
			initControls();

			if (_commonValues == null)
				return;

			xTimeZones.SelectedItem = xEmptyItem;
			// An empty common time zone, or one that matches no item's Tag, leaves xEmptyItem
			// selected. The Tags hold the camera zone names added in on_IsVisibleChanged.
			if (_commonValues.TimeZone != "")
			{
				foreach (ComboBoxItem item in xTimeZones.Items)
				{
					if (item.Tag as string == _commonValues.TimeZone)
					{
						xTimeZones.SelectedItem = item;
						break;
					}
				}
			}

			xUseNtp.IsChecked = _commonValues.EnableNtp;
			// The two radio buttons mirror EnableNtp, so exactly one of them is checked.
			xManual.IsChecked = !_commonValues.EnableNtp;
			xUseDhcp.IsChecked = _commonValues.UseDhcpForNtp;
			xNtpServer.Text = _commonValues.NtpServer;

			applyCommonTimeSettings();
		}

		/// <summary>
		/// Requires _commonValues to be non-null. The time string is parsed with the current
		/// culture. Any failure, including an empty string, shows the sentinel instead.
		/// </summary>
		private void applyCommonTimeSettings()
		{
			xDate.Text = _commonValues.Date;

			try
			{
				// setTimeValue is used so that on_TimeChanged does not treat this update as a user
				// edit.
				setTimeValue(DateTime.Parse(_commonValues.Time, CultureInfo.CurrentCulture));
			}
			catch
			{
				setTimeValue(_invalidTime);
			}
		}

		private void initCurrentValues()
		{
			_currentValues = new DateTimeSettingsValues();

			// Select the selected item (time zone).
			if (xTimeZones.SelectedItem != null)
			{
				ComboBoxItem selectedZone = xTimeZones.SelectedItem as ComboBoxItem;
				_currentValues.TimeZone = selectedZone.Tag as string;
			}

			// If neither radio button is checked, EnableNtp keeps the default of the new object.
			if (xUseNtp.IsChecked == true)
			{
				_currentValues.EnableNtp = true;
			}
			else if (xManual.IsChecked == true)
			{
				_currentValues.EnableNtp = false;
			}

			_currentValues.UseDhcpForNtp = xUseDhcp.IsChecked;
			_currentValues.NtpServer = xNtpServer.Text;

			// Extract date and time.
			_currentValues.Date = xDate.Text.Trim(); // Remove all whitespace surrounding it.
			// The "G" format produces the date, then a space, then the time. The Rip call takes
			// the date part off, leaving only the time. The sentinel value maps to an empty
			// string.
			string timeString = xTime.Value.ToString("G", CultureInfo.CurrentCulture);
			Util.Rip(ref timeString, " "); // Remove date.
			_currentValues.Time = xTime.Value == _invalidTime ? "" : timeString;
		}

		/// <summary>
		/// The apply button is disabled first, so it stays off unless CalculateChanges reports a
		/// difference. The common values are recomputed so the comparison uses current device data.
		/// </summary>
		private void handleChanges()
		{
			initCurrentValues();

			Misc.Enable(_applyButton, false);

			if (_currentValues != null)
			{
				calculateCommonSettings();
				_currentValues.CalculateChanges(_commonValues);
				Misc.Enable(_applyButton, _currentValues.HaveChanged);
			}
		}

		/// <summary>
		/// Returns false when nothing changed, when the NTP server is rejected, or when a manual
		/// date or time fails a check. In NTP mode, only the server check applies. A backwards time
		/// change needs the user's confirmation.
		/// </summary>
		private bool validateChanges()
		{
			initCurrentValues();

			if (_currentValues == null)
			{
				Misc.Enable(_applyButton, false);
				return false;
			}

			// Figuring what fields has been changed comparing with last active fields values.
			_currentValues.CalculateChanges(_commonValues);

			if (!_currentValues.HaveChanged) // If no change was done.
			{
				Misc.Enable(_applyButton, false);
				return false;
			}

			// Checking if NTP server is valid.
			if (_currentValues.NtpServerChanged)
			{
				// Uses the same all-IsPsia2 rule as the xYouCanAddPort visibility; the result is
				// passed to the server check.
				bool multiDevice = true;

				foreach (MaintenanceDateTimeSettings settings in _modifiableSettings)
				{
					if (!settings.Camera.IsPsia2)
					{
						multiDevice = false;
					}
				}

				// A blank server name skips validation.
				if (!string.IsNullOrWhiteSpace(_currentValues.NtpServer))
				{
					ResultString result = UIHttp.IsValidNtpServer(_currentValues.NtpServer, multiDevice);

					if (!result.OK)
					{
						CyvitixMessageBox.ShowErrorText(result.Message);
						return false;
					}
				}
			}

			// Not manual, so there is no date or time to check.
			if (xManual.IsChecked != true)
				return true;

			// Check that any of the significant fields are changed.
			if (!_currentValues.DateChanged && !_currentValues.TimeChanged)
				return true;

			// Check that timezone is set because timezones can be different.
			if (_commonValues.TimeZone == "")
			{
				CyvitixMessageBox.ShowError("ErrDifferentTimeZones");
				return false;
			}

			// Check that there are no timezone or daylight saving transition that cause time to be invalid.
			string date = _currentValues.Date;
			// A missing date or time is filled from the PC clock. It is formatted with "d" or "T"
			// in the current culture, so the combined string can be parsed by DateTime.Parse.
			if (date == "")
			{
				date = DateTime.Now.ToString("d");
			}

			string time = _currentValues.Time;
			if (time == "")
			{
				time = DateTime.Now.ToString("T");
			}

			string newTime = date + " " + time;

			DateTime dt;
			try
			{
				dt = DateTime.Parse(newTime);
			}
			catch
			{
				CyvitixMessageBox.ShowError("ErrInvalidManualTime");
				return false;
			}

			// A zone newly picked in the combo box takes priority over the devices' common zone.
			string timezone = _commonValues.TimeZone;
			if (_currentValues.TimeZoneChanged)
				timezone = (xTimeZones.SelectedItem as ComboBoxItem).Tag as string;
			UITimeZone uiTimeZone = UITimeZone.Find(timezone);
			if (uiTimeZone != null)
			{
				string timeZoneID = uiTimeZone.WindowsTimeZoneID;
				TimeZoneInfo comboTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneID);
				try
				{
					// This conversion throws for a local time that does not exist in the zone,
					// such as one skipped by a daylight-saving change. That case blocks the apply.
					TimeZoneInfo.ConvertTimeToUtc(dt, comboTimeZone);
				}
				catch (Exception ex)
				{
					_log.WriteError("validateChanges: Exception: " + ex.Message);
					CyvitixMessageBox.ShowError("ErrInvalidManualTimeForTimeZone");
					return false;
				}
			}
			else
			{
				_log.WriteError("validateChanges: null UITimeZone");
				CyvitixMessageBox.ShowError("ErrUnknownTimeZone");
				return false;
			}

			// Check if time is backwards for some cameras.
			foreach (MaintenanceDateTimeSettings settings in _modifiableSettings)
			{
				// Split the date and the time.
				string separated = settings.CameraTime;
				string dateDevice = Util.Rip(ref separated, " ");
				date = _currentValues.Date;
				if (date == "")
				{
					date = dateDevice;
				}

				time = _currentValues.Time;
				if (time == "")
				{
					time = separated;
				}

				newTime = date + " " + time;

				try
				{
					dt = DateTime.Parse(newTime);
					DateTime dt2 = DateTime.Parse(settings.CameraTime);
					if (dt < dt2)
					{
						if (CyvitixMessageBox.ShowQuestion("TimeBackwardsOnSomeCamerasQuestion") == MessageBoxResult.Yes)
						{
							return true;
						}
						return false;
					}
				}
				catch (Exception ex)
				{
					// A device time that cannot be parsed aborts the apply, with only a log entry.
					_log.WriteError("validateChanges: exception during comparison of old and new camera time: " + ex.Message);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// When not editing, all three groups end up enabled. When editing, they are first disabled
		/// and then re-enabled by mode. The NTP server fields open only in NTP mode without DHCP,
		/// and the manual fields only in manual mode.
		/// </summary>
		private void updateControls()
		{
			// Enabling combo with time zones and radio buttons is always enabled.
			Misc.Enable(xTimeZones, true);
			Misc.Enable(xUseNtp, true);
			Misc.Enable(xManual, true);

			// Enabling Dhcp/NTP controls only if not editing.
			Misc.Enable(xNtpDhcpControls, !IsEditing);
			Misc.Enable(xNtpControls, !IsEditing);
			Misc.Enable(xManualControls, !IsEditing);

			if (IsEditing)
			{
				if (xUseNtp.IsChecked == true)
				{
					Misc.Enable(xNtpDhcpControls, true);
					if (xUseDhcp.IsChecked != true)
						Misc.Enable(xNtpControls, true);
				}

				if (xManual.IsChecked == true)
				{
					Misc.Enable(xManualControls, true);
				}
			}
		}

		/// <summary>
		/// Fired once the last save has finished and the delayed dialog update has run.
		/// </summary>
		public event GenericEventHandler EventChangeCompleted;

		/// <summary>
		/// _internalChange makes on_TimeChanged ignore this write, so it is not counted as a user
		/// edit.
		/// </summary>
		private void setTimeValue(DateTime time)
		{
			_internalChange = true;
			xTime.Value = time;
			_internalChange = false;
		}

		/// <summary>
		/// Save changed camera parameters to the camera itself.
		/// </summary>
		/// <param name="settings">Changed camera parameters.</param>
		private void saveCameraSettings(MaintenanceDateTimeSettings settings)
		{
			// SaveChanges runs on a named background thread. The second delegate receives the
			// exception, or null on success, and updates the shared progress dialog.
			MiscUtils.DoThread("SaveSettings_" + settings.Camera.ID.ToStringShort(), 100000, delegate
			{
				settings.SaveChanges();

			}, delegate (Exception ex)
			{
				// _messageList is null after the dialog was cancelled, so late results are
				// dropped.
				if (_messageList == null)
					return;

				if (ex != null)
				{
					settings.SaveFailed = true;
					_messageList.FailureCount++;

					// The header wording depends on whether successes and failures have both
					// occurred so far.
					if (_messageList.SuccessCount > 0)
					{
						_messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedSucceededFailedReport"),
							_messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount, _messageList.FailureCount);
					}
					else
					{
						_messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedFailedReport"),
							_messageList.ProcessedCount, _messageList.TotalCount, _messageList.FailureCount);
					}

					_messageList.PreText = UIText.Get("SavingSettingsFailedSome");
					_messageList.AddMessage(settings.Camera.Name, settings.Camera.ID.ToStringShort(), settings.Camera.IPAddress, ex.Message);
				}
				else
				{
					_messageList.SuccessCount++;

					if (_messageList.FailureCount > 0)
					{
						_messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedSucceededFailedReport"),
							_messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount, _messageList.FailureCount);
					}
					else
					{
						_messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedSucceededReport"), _messageList.ProcessedCount, _messageList.TotalCount, _messageList.SuccessCount);
					}
				}

				// After the last device has finished, the dialog is finalized after a short delay.
				// If every save failed, it becomes an error box with only an OK button.
				if (_messageList.ProcessedCount == _messageList.TotalCount)
				{
					const int DELAY = 500;

					GenericEventHandler handler = delegate
					{
						if (_messageList == null)
							return;

						_messageList.ShowProgressBar = false;
						_messageList.HideOKButton = false;

						if (_messageList.SuccessCount == 0)
						{
							_messageList.HeaderText = string.Format(UIText.Get("SavingSettingsFailedAll"), _messageList.TotalCount);
							_messageList.PreText = "";
							_messageList.Buttons = MessageBoxButton.OK;
							_messageList.Image = MessageBoxImage.Error;
						}

						EventsHelper.Fire(EventChangeCompleted);
					};

					MiscUtils.DoAfterMilliseconds(DELAY, handler);
				}
			}, ThreadPriority.BelowNormal);
		}

		private void on_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Blocks typing of "." into the control this handler is attached to.
			if (e.Text == ".")
			{
				e.Handled = true;
			}
		}

		private void on_EditBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is TextBox)
			{
				(sender as TextBox).TextChanged -= on_EditBoxTextChanged;
			}
		}

		/// <summary>
		/// Detaching before attaching keeps a box from getting TextChanged twice if it gains focus
		/// again.
		/// </summary>
		private void on_EditBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is TextBox)
			{
				(sender as TextBox).TextChanged -= on_EditBoxTextChanged;
				(sender as TextBox).TextChanged += on_EditBoxTextChanged;
			}
		}

		private void on_EditBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			handleChanges();
		}

		/// <summary>
		/// The base editing field is cleared directly, so on_SettingsChanged can refresh the
		/// control again during the save. If validation fails, each device reloads its settings,
		/// discarding the edit.
		/// </summary>
		protected override void on_Apply(object sender, RoutedEventArgs e)
		{
			// Drop the is-editing flag.
			_isEditing = false;

			if (!validateChanges())
			{
				foreach (MaintenanceDateTimeSettings settings in _modifiableSettings)
				{
					settings.RefreshSettings();
				}

				return;
			}

			_settingsToApply.Clear();

			foreach (MaintenanceDateTimeSettings settings in _modifiableSettings)
			{
				// ApplyChanges copies _currentValues into the device settings. A false result
				// means that device is not saved, so its settings are reloaded instead.
				if (settings.ApplyChanges(_currentValues))
				{
					_settingsToApply.Add(settings);
				}
				else
				{
					settings.GetSettings();
				}
			}

			if (_settingsToApply.Count == 0)
				return;

			_messageList = new MessageList();
			_messageList.TotalCount = _settingsToApply.Count;
			_messageList.HeaderText = string.Format(UIText.Get("SavingSettingsCompletedReport"), _messageList.ProcessedCount, _messageList.TotalCount);
			_messageList.ShowProgressBar = true;
			_messageList.HideOKButton = true;
			CyvitixMessageBox.Show(_messageList, UIText.Get("SavingDeviceSettings"), false);

			// Detaching first ensures a single subscription across repeated applies.
			MessageBoxLauncher.EventMessageWindowClosed -= on_EventMessageWindowClosed;
			MessageBoxLauncher.EventMessageWindowClosed += on_EventMessageWindowClosed;

			foreach (MaintenanceDateTimeSettings settings in _settingsToApply)
			{
				saveCameraSettings(settings);
			}
		}

		/// <summary>
		/// Reacts only to the dialog this control opened. Cancel drops _messageList so pending save
		/// callbacks stop updating it. A device that failed, or any result other than Yes, reloads
		/// its settings; otherwise a pending reboot is sent and cleared.
		/// </summary>
		private void on_EventMessageWindowClosed(MessageList messageList, MessageBoxResult result)
		{
			if (messageList != _messageList)
				return;

			MessageBoxLauncher.EventMessageWindowClosed -= on_EventMessageWindowClosed;

			if (result == MessageBoxResult.Cancel)
			{
				_messageList = null;
			}

			foreach (MaintenanceDateTimeSettings settings in _settingsToApply)
			{
				if (settings.SaveFailed || result != MessageBoxResult.Yes)
				{
					settings.GetSettings();
				}
				else if (settings.RebootRequired)
				{
					UIHttp.RebootCamera(settings.Camera, false);
					settings.RebootRequired = false;
				}
			}

			_settingsToApply.Clear();
		}

		private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				// Clear all controls.
				initControls();

				// Only the empty item present means the zone list has not been filled yet, so it
				// is built once. Each Tag holds the camera zone name, which applyCommonSettings
				// matches and UITimeZone.Find resolves.
				if (xTimeZones.Items.Count <= 1)
				{
					List<UITimeZone> zones = UITimeZone.GetList();

					foreach (UITimeZone zone in zones)
					{
						ComboBoxItem item = new ComboBoxItem();
						item.Content = zone.DisplayName;
						item.Tag = zone.CameraZoneName;
						xTimeZones.Items.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Ignored while editing, so background updates do not overwrite user input. A CameraTime
		/// change refreshes only the date and time. Other changes go through DoRarely under a fixed
		/// key, which throttles full redraws when many entries change together.
		/// </summary>
		private void on_SettingsChanged(MaintenancePageData data, string propertyName)
		{
			MaintenanceDateTimeSettings settings = data as MaintenanceDateTimeSettings;
			if (!_isEditing && _modifiableSettings.Contains(settings))
			{
				// Only the time needs to be refreshed if one of the devices has its time changed.
				if (propertyName == "CameraTime")
				{
					calculateCommonSettings();
					applyCommonTimeSettings();
					return;
				}

				MiscUtils.DoRarely(100, "UpdateModifiableDateTimeSettings", delegate
				{
					calculateCommonSettings();
					applyCommonSettings();
				}, false);
			}
		}

		private void on_SettingsRefreshed(MaintenanceDateTimeSettings settings)
		{
			// A refresh while not editing redraws all fields from the recomputed common values.
			if (!IsEditing && _modifiableSettings.Contains(settings))
			{
				calculateCommonSettings();
				applyCommonSettings();
			}
		}

		/// <summary>
		/// The first tick after a reset captures the devices' common date and time together with
		/// the PC time. Later ticks show that value plus the time elapsed since. Example: a common
		/// time of 10:00:00 is shown as 10:01:30 after 90 seconds.
		/// </summary>
		private void on_PulseEventOneSecond()
		{
			// If is an initial time,
			// calculate common time and determine the difference.
			if (_initialCommonTime == _invalidTime)
			{
				calculateCommonSettings();
				string time = _commonValues.Date + " " + _commonValues.Time;
				try
				{
					_initialCommonTime = DateTime.Parse(time);
				}
				catch
				{
					// An unparsable common time clears both fields and stops the pulse.
					xDate.Text = "";
					setTimeValue(_invalidTime);
					Pulse.EventOneSecond -= on_PulseEventOneSecond;
					return;
				}

				_startEditingTime = DateTime.Now;
			}

			DateTime newTime = _initialCommonTime + (DateTime.Now - _startEditingTime);
			string newTimeString = newTime.ToString("G");
			string newDateString = Util.Rip(ref newTimeString, " ");

			// A field advances only if it is non-empty and the user has not changed it, so user
			// edits stay fixed.
			if (!_currentValues.DateChanged && _currentValues.Date != "")
			{
				_currentValues.Date = newDateString;
				xDate.Text = newDateString;
			}
			if (!_currentValues.TimeChanged && _currentValues.Time != "")
			{
				_currentValues.Time = newTimeString;
				setTimeValue(newTime);
			}
		}
		private void on_TimeChanged(object sender, EventArgs e)
		{
			if (_internalChange) // If changed programmatically.
				return;

			handleChanges();
		}

		private void on_TimeZoneChanged(object sender, SelectionChangedEventArgs e)
		{
			// Outside editing, the selection is being set by code, so it is not tracked.
			if (!IsEditing)
				return;

			_currentValues.TimeZone = "";

			if (xTimeZones.SelectedItem != null)
			{
				ComboBoxItem selectedZone = xTimeZones.SelectedItem as ComboBoxItem;
				_currentValues.TimeZone = selectedZone.Tag as string;
			}

			if (xTimeZones.SelectedItem != null)
			{
				ComboBoxItem zone = xTimeZones.SelectedItem as ComboBoxItem;
				_currentValues.TimeZone = zone.Tag as string;
				// Only the time-zone difference is rechecked here before the apply button is
				// updated.
				_currentValues.CheckTimeZoneChanged(_commonValues);
				Misc.Enable(_applyButton, _currentValues.HaveChanged);
			}
		}

		private void on_UseNtpClick(object sender, RoutedEventArgs e)
		{
			// We should reevaluate the manual time for an every step to avoid future problem with having
			// old time and setting it back to manual since it could be not the actual time by then.
			_initialCommonTime = _invalidTime; // To start time interval.
			Pulse.EventOneSecond -= on_PulseEventOneSecond;
			Pulse.EventOneSecond += on_PulseEventOneSecond;

			on_controlClick(sender, e);
		}

		private void on_controlClick(object sender, RoutedEventArgs e)
		{
			updateControls();

			// With DHCP off, the common server name is shown again.
			if (xUseDhcp.IsChecked == false)
			{
				xNtpServer.Text = _commonValues.NtpServer; // Reload server name if it exists.
			}

			if (xUseNtp.IsChecked == true)
			{
				// Switching to NTP reloads the current device time from fresh common values.
				calculateCommonSettings(); // Must reload time to be actual.
				applyCommonTimeSettings();
			}
			else if (xManual.IsChecked == true)
			{
				xUseDhcp.IsChecked = _commonValues.UseDhcpForNtp;
				xNtpServer.Text = _commonValues.NtpServer;
			}

			handleChanges();
		}

		private void on_ManualClick(object sender, RoutedEventArgs e)
		{
			// Stopping the pulse freezes the shown time so the user can edit it.
			Pulse.EventOneSecond -= on_PulseEventOneSecond;
			on_controlClick(sender, e);
		}

		private void on_SynchronizeWithPC(object sender, RoutedEventArgs e)
		{
			// Synchronize the time with the computer.
			_initialCommonTime = DateTime.Now;
			_startEditingTime = _initialCommonTime;

			// Apply it to the fields.
			xTime.Value = _initialCommonTime;
			xDate.Text = _initialCommonTime.ToString("d");

			// Pulse, otherwise synchronizing will stop immediately.
			Pulse.EventOneSecond -= on_PulseEventOneSecond;
			Pulse.EventOneSecond += on_PulseEventOneSecond;
		}

		/// <summary>
		/// Zero ticks, equal to DateTime.MinValue, marks "no valid time".
		/// </summary>
		private static DateTime _invalidTime = new DateTime(0);

		private DateTimeSettingsValues _currentValues;
		private bool _internalChange;

		private List<MaintenanceDateTimeSettings> _modifiableSettings = new List<MaintenanceDateTimeSettings>();
		private List<MaintenanceDateTimeSettings> _settingsToApply = new List<MaintenanceDateTimeSettings>();
		/// <summary>
		/// Starts non-null, but calculateCommonSettings sets it to null when no editable settings
		/// exist.
		/// </summary>
		private DateTimeSettingsValues _commonValues = new DateTimeSettingsValues(); // Common settings.

		private DateTime _startEditingTime = _invalidTime;
		private DateTime _initialCommonTime = _invalidTime;
		/// <summary>
		/// The localized "Yes" text that an entry's CanModify must equal for that entry to be
		/// editable.
		/// </summary>
		private string YES = UIText.Get("Yes");
		private MessageList _messageList;
	}
}
