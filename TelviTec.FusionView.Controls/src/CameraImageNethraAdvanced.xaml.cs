/*
 * A WPF settings panel for a camera's advanced image options. RefreshUI reads string values from
 * the settings manager into combo boxes, sliders and checkboxes, and the event handlers write user
 * changes back one setting at a time through setOneParameter. The _refreshedInternally flag is
 * raised while RefreshUI runs and during programmatic corrections, so the guarded handlers do not
 * send back values the code itself just set. Privacy-mask counting and auto-iris calibration run
 * through MiscUtils.DoThread, and their completion delegates update the UI. Some panels are
 * enabled or shown only when the camera reports at least a given version.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using System.Linq;

namespace TelviTec.FusionView.Controls
{
	public partial class CameraImageNethraAdvanced : SettingsControl
    {
        private const int SMALL_FOCUS_ZOOM_CHANGE = 5;
        private const int LARGE_FOCUS_ZOOM_CHANGE = 50;
		/// <summary>
		/// These strings are sent as-is by on_xDateFormat_Changed. RefreshUI maps only an exact
		/// match of the Europe string to index 1; any other stored value, including empty, selects
		/// index 0.
		/// </summary>
		private const string EMBEDDED_DATE_FORMAT_USA    = "mm-dd-yyyy hh:mm:ss";
		private const string EMBEDDED_DATE_FORMAT_EUROPE = "dd-mm-yyyy hh:mm:ss";

		#region Constructors

		public CameraImageNethraAdvanced()
		{
			// The guarded handlers ignore events until a settings manager is assigned, including
			// events raised while InitializeComponent builds the controls.
			_initialized = false;
			InitializeComponent();
			Background = Brushes.Transparent;

			_pageName = UIText.Get("VideoPage");
		}
		#endregion

		#region Required region for IUserSettingsControl

		protected override Panel ControlsRoot
		{
			get { return LayoutRoot; }
		}

		/// <summary>
		/// Only a non-null manager turns on _initialized. Assigning null leaves the handlers that
		/// check the flag inactive.
		/// </summary>
		public override CameraSettingsManager SettingsManager
		{
			set
			{
				base.SettingsManager = value;
				if (_settingsMgr != null)
				{
					SettingNames = _settingsMgr.GetListOfSettingNamesByPrefix("Video.Icvrhd.Basic");
					_initialized = true;
				}
			}
		}

		public override void Init()
		{
		}
		
		public override void RefreshUI()
		{
			// Raised so that setting SelectedItem or Value below does not make the guarded
			// handlers write the same values back to the camera.
			_refreshedInternally = true;

			// Both the embedded time panel and the privacy mask panel depend on the same 3.6.0
			// check.
			bool versionIsGoodForEmbeddedTime = _currentCamera.IsVersion("3.6.0", "");			
			Misc.Enable(xEmbeddedTimePanel, 	versionIsGoodForEmbeddedTime);
			Misc.Enable(xPrivacyMasksPanel, 	versionIsGoodForEmbeddedTime);
			
			// Hidden keeps the panel's layout space, unlike Collapsed.
			xCalibrateAutoIrisPanel.Visibility = _currentCamera.IsVersion("3.6.3", "") ? Visibility.Visible : Visibility.Hidden;
			// images(configuralble)
			switch (_settingsMgr["Video.Icvrhd.Basic.Whitebalance.Mode"])
			{
				// Stored codes 0 to 6 map to the combo items in the same order that
				// on_xWhiteBalance_SelectionChanged uses to write them. An unknown code is logged,
				// and the previous selection stays.
				case "0":
					xWhiteBalance.SelectedItem = xWhiteBalanceAwb;
					break;
				case "1":
					xWhiteBalance.SelectedItem = xWhiteBalanceDaylightD65;
					break;
				case "2":
					xWhiteBalance.SelectedItem = xWhiteBalanceTungsten;
					break;
				case "3":
					xWhiteBalance.SelectedItem = xWhiteBalanceDaylightD50;
					break;
				case "4":
					xWhiteBalance.SelectedItem = xWhiteBalanceFluoresent;
					break;
				case "5":
					xWhiteBalance.SelectedItem = xWhiteBalanceHorizon;
					break;
				case "6":
					xWhiteBalance.SelectedItem = xWhiteBalanceCloudy;
					break;
				default:
					logBadValue("Video.Icvrhd.Basic.Whitebalance.Mode");
					break;
			}
			
			// iris
			switch (_settingsMgr["Video.Icvrhd.Basic.Iris.Auto"])
			{
				case "0":
                    xEnableAutoIris.IsChecked = false;
					break;
				case "1":
                    xEnableAutoIris.IsChecked = true;
					break;
				default:
					logBadValue("Video.Icvrhd.Basic.Iris.Auto");
					break;
			}
			
			// auto-iris shutter target
			switch (_settingsMgr["Video.Icvrhd.Basic.Iris.Auto.Shutter.Target"])
			{
				// These three values are the only ones on_xAutoIrisShutterTarget_SelectionChanged
				// ever sends, so the mapping must stay the same in both places.
				case "25":
					xAutoIrisShutterTarget.SelectedItem = xAutoIrisShutterTargetSlow;
					break;
				case "50":
					xAutoIrisShutterTarget.SelectedItem = xAutoIrisShutterTargetMedium;
					break;
				case "75":
					xAutoIrisShutterTarget.SelectedItem = xAutoIrisShutterTargetFast;
					break;
				default:
					logBadValue("Video.Icvrhd.Basic.Iris.Auto.Shutter.Target");
					break;
			}
			// daynight
			xGain.Text = _settingsMgr["Video.Icvrhd.Basic.Gain"];
			// The slider changes only for an integer within its range. Anything else is logged,
			// and the slider keeps its current value.
			refreshSlider(xGainLimit, "Video.Icvrhd.Basic.Gain.Limit");
			refreshSimpleCombo(xNightModeFrameRate, "Video.Icvrhd.Basic.Night.Framerate");
			
			// The value is lowered before the comparison, so both "True" and "true" check the box.
			xEnableTime.IsChecked = Util.Good(_settingsMgr["Video.Icvrhd.Basic.DateTime.Enabled"]).ToLower() == "true";
            refreshEmbeddedTimeLocation();

			string dateFormat = Util.Good(_settingsMgr["Video.Icvrhd.Basic.DateTime.Format"]);
			xDateFormat.SelectedIndex = dateFormat == EMBEDDED_DATE_FORMAT_EUROPE ? 1 : 0;

			// Starts a background fetch and returns at once. The count label is filled in later,
			// after the flag below is already cleared.
			getCountOfPrivacyMasks();
			
			_refreshedInternally = false;
		}

		private void getCountOfPrivacyMasks()
		{
			xPrivacyMaskCount.Foreground = Brushes.White;
			xPrivacyMaskCount.Text = UIText.Get("RetrievingText") + "...";

			int count = 0;
			// The worker writes the captured count, and the completion delegate reads it. The
			// delegate gets a null exception on success.
			MiscUtils.DoThread("CountingPrivacyMasks", 100 * 1000, delegate
			{
				List<UIRoi> rois = WebServiceWrapper.GetInstance().GetAllPrivacyMasks(_currentCamera);
				count = rois.Count;
			}, delegate(Exception ex)
			{
				if (ex == null)
				{
					updateCountOfPrivacyMasks(count);
					return;
				}

				_log.WriteError("getCountOfPrivacyMasks: Exception: {0}", ex.Message);
				// On failure the label shows the unavailable text and keeps the white foreground
				// set above.
				xPrivacyMaskCount.Text = UIText.Get("ExportStatusUnavailable");
			}, ThreadPriority.BelowNormal);
		}

		private void updateCountOfPrivacyMasks(int count)
		{
			// Zero is shown as localized "None" in white. Any other count shows as the number in
			// yellow.
			if (count == 0)
			{
				xPrivacyMaskCount.Text = UIText.Get("None");
				xPrivacyMaskCount.Foreground = Brushes.White;
				return;
			}

			xPrivacyMaskCount.Text = count.ToString();
			xPrivacyMaskCount.Foreground = Brushes.Yellow;
		}


		private void refreshEmbeddedTimeLocation()
		{
			// combo box choice is 4 corners plus custom - so setting
			// should be an integer from 0 to 4
			var strValue = Util.Good(_settingsMgr["Video.Icvrhd.Basic.DateTime.Location"]);
			int selectedLocation = 0;
			// An empty value skips TryParse because of the short-circuit, and keeps index 0. A
			// value such as "3" selects index 3.
			if (strValue == "" || int.TryParse(strValue, out selectedLocation))
			{
				xTimeLocation.SelectedIndex = selectedLocation;
				return;
			}

			if (strValue != "")
			{
				logBadValue("Video.Icvrhd.Basic.DateTime.Location");
			}
		}

		//
		//  Helpers
		//
		private void refreshSlider(Slider slider, string settingName)
		{
			string strVal = _settingsMgr[settingName];
			int value = 0;
			// int.TryParse returns false if it fails - i.e. strVal is garbage and not a number
			if (Int32.TryParse(strVal, out value) == true &&
				value >= slider.Minimum &&
				value <= slider.Maximum)
			{
				slider.Value = value;
			}
			else
			{
				logBadValue(settingName);
			}
		}
		
		private void refreshSimpleCombo(ComboBox combo, string settingName)
		{
			string initValue = _settingsMgr[settingName];
			bool found = false;
			// Compares each item's string Content with the stored value. The first exact match is
			// selected, and items whose Content is not a string are skipped.
			foreach (ComboBoxItem item in combo.Items)
			{
				string itemValue = item.Content as string;
				if(itemValue != null && itemValue == initValue)
				{
					combo.SelectedItem = item;
					found = true;
					break;
				}
			}
			if (found == false)
			{
				logBadValue(settingName);
			}
		}		

		private void logBadValue(string name)
		{
			// Logs the camera's short ID, the setting name and the raw stored value, which helps
			// to find which camera sent a value the UI cannot show.
			_log.WriteError("Camera: {0}: setting {1} has invalid value {2}", _currentCamera.ID.ToStringShort(), name, _settingsMgr[name]);
		}
		
		private int round(double val)
		{
			// Adds 0.5 and then truncates toward zero: 2.5 gives 3 and 2.4 gives 2.
			return (int)(val + 0.5);
		}
		
		/// <summary>
		/// Keeps biggerSlider at least safeDistance above smallerSlider by moving the slider that
		/// was not changed. If that would push it past its limit, it is clamped there and the
		/// changed slider is pushed back. Example: safeDistance 10, bigger maximum 100, smaller
		/// moved to 95 with bigger at 98: 105 exceeds 100, so bigger becomes 100 and smaller
		/// becomes 90.
		/// </summary>
		private void enforceThresholds(Slider changedSlider, Slider smallerSlider, Slider biggerSlider, int safeDistance)
		{
			int smallerVal = (int) (smallerSlider.Value + 0.5);
			int biggerVal = (int) (biggerSlider.Value + 0.5);
			if (smallerVal + safeDistance > biggerVal)
			{
				if (changedSlider == smallerSlider)
				{
					biggerVal = smallerVal + safeDistance;
					if (biggerVal > biggerSlider.Maximum)
					{
						biggerVal = (int)biggerSlider.Maximum;
						smallerSlider.Value = biggerVal - safeDistance;
					}
					biggerSlider.Value = biggerVal;
				}
				else
				{
					smallerVal = biggerVal - safeDistance;
					if (smallerVal < smallerSlider.Minimum)
					{
						smallerVal = (int)smallerSlider.Minimum;
						biggerSlider.Value = smallerVal + safeDistance;
					}
					smallerSlider.Value = smallerVal;
				}
			}
		}


        #endregion
		
		//
		// Event handlers
		//

		private void on_xBlackLevels_Changed(object sender, RoutedEventArgs e)
		{
			// The slider value is rounded before sending, so 7.6 is sent as "8".
			setOneParameter("Video.Icvrhd.Basic.Blacklevels", round(xBlackLevels.Value).ToString());
		}
		
		private void on_xFlip_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
			{
				// Any selection other than the vertical item sends "0".
				if (xFlip.SelectedItem == xFlipVertical)
				{
					setOneParameter("Video.Icvrhd.Basic.Flip", "2");
				}
				else
				{
					setOneParameter("Video.Icvrhd.Basic.Flip", "0");
				}
			}
		}
		
		private void on_xWhiteBalance_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
			{
				// image
				if (xWhiteBalance.SelectedItem == xWhiteBalanceDaylightD65)
				{
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "1");
				}
				else if (xWhiteBalance.SelectedItem == xWhiteBalanceTungsten)
				{
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "2");
				}
				else if (xWhiteBalance.SelectedItem == xWhiteBalanceDaylightD50)
				{
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "3");
				}
				else if (xWhiteBalance.SelectedItem == xWhiteBalanceFluoresent)
				{
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "4");
				}
				else if (xWhiteBalance.SelectedItem == xWhiteBalanceHorizon)
				{
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "5");
				}
				else if (xWhiteBalance.SelectedItem == xWhiteBalanceCloudy)
				{
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "6");
				}
				else
				{
					// Any selection not matched above, including the AWB item, sends "0".
					setOneParameter("Video.Icvrhd.Basic.Whitebalance.Mode", "0");
				}
				// Black levels are editable only when white balance is not automatic. This runs
				// only inside the guard, so RefreshUI does not update the panel.
				Misc.Enable(xBlackLevelsPanel,		xWhiteBalance.SelectedItem != xWhiteBalanceAwb);
			}
		}
		
		private void on_xEnableAutoIris_Click(object sender, RoutedEventArgs e)
		{
			string irisAuto = "0"; // assume disabled by default, override if it is checked
            // An indeterminate (null) IsChecked counts as off.
            if (xEnableAutoIris.IsChecked == true)
            {
                irisAuto = "1";
            }
            setOneParameter("Video.Icvrhd.Basic.Iris.Auto", irisAuto);
		}
		
		private void on_xAutoIrisShutterTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
			{
				string target = "";
				if (xAutoIrisShutterTarget.SelectedItem == xAutoIrisShutterTargetSlow)
				{
					target = "25";
				}
				else if (xAutoIrisShutterTarget.SelectedItem == xAutoIrisShutterTargetMedium)
				{
					target = "50";
				}
				else if (xAutoIrisShutterTarget.SelectedItem == xAutoIrisShutterTargetFast)
				{
					target = "75";
				}
				// If the selection is none of the three known items, nothing is sent.
				if (target != "")
				{
					setOneParameter("Video.Icvrhd.Basic.Iris.Auto.Shutter.Target", target);
				}
			}
		}
		
		private void on_xGainLimit_Changed(object sender, RoutedEventArgs e)
		{
			if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
			{
				int gainLimit = round(xGainLimit.Value);
				string strThresholdIn = _settingsMgr["Video.Icvrhd.Basic.Daynight.Threshold.In"];
				int thresholdIn = 0;
				// If the threshold cannot be parsed, thresholdIn stays 0, so the check below
				// passes for any gain that is not negative.
				if (Int32.TryParse(strThresholdIn, out thresholdIn) == false)
				{
					logBadValue("Video.Icvrhd.Basic.Daynight.Threshold.In");
				}
				// need to know mode
                string daynightMode = _settingsMgr["Video.Icvrhd.Basic.Daynight.Mode"];
				// The check applies only in day-night mode "0". Example: threshold 20 and the gain
				// moved to 15 shows the error, puts the slider back to 20 with the flag raised so
				// that reset is not sent, and writes nothing.
				if (daynightMode == "0" && gainLimit < thresholdIn)
				{
					CyvitixMessageBox.ShowErrorText("Gain Limit should not be less than Day-Night Threshold In");
					_refreshedInternally = true;
                    xGainLimit.Value = thresholdIn;
					_refreshedInternally = false;
					return;
				}
                else
                {
                    setOneParameter("Video.Icvrhd.Basic.Gain.Limit", gainLimit.ToString());
                }
			}
		}
		
		private void on_xNightModeFrameRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
			{
				ComboBoxItem selected = xNightModeFrameRate.SelectedItem as ComboBoxItem;
				if (selected != null)
				{
					// Sends the item's Content text, the same strings that refreshSimpleCombo
					// matches when reading.
					string newValue = selected.Content as string;
					if (newValue != null)
					{
						setOneParameter("Video.Icvrhd.Basic.Night.Framerate", newValue);
					}
				}
			}
		}

        private void on_xEnableTime_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the combo handlers above, this checks only _initialized and
            // _refreshedInternally.
            if (_initialized && !_refreshedInternally)
            {
                setOneParameter("Video.Icvrhd.Basic.DateTime.Enabled", xEnableTime.IsChecked == true ? "true" : "false");
            }
        }

        private void on_xTimeLocation_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_initialized && !_refreshedInternally)
            {
				var newLocation = xTimeLocation.SelectedIndex.ToString();
                bool checkTitleToo = true;
                // On a conflict, the combo is reset from the stored setting with the flag raised,
                // so the reset neither re-enters this handler nor sends a value.
                if (IsEmbeddedTimeConflictingWithTitle(newLocation, checkTitleToo))
                {
                    _refreshedInternally = true;
                    refreshEmbeddedTimeLocation();
                    _refreshedInternally = false;
                    return;
                }
				
				setOneParameter("Video.Icvrhd.Basic.DateTime.Location", xTimeLocation.SelectedIndex.ToString());
            }
        }
		
		private void on_xDateFormat_Changed(object sender, SelectionChangedEventArgs e)
		{
			if (_initialized && !_refreshedInternally)
			{
				// Index 1 sends the Europe format, and any other index sends the USA format.
				setOneParameter("Video.Icvrhd.Basic.DateTime.Format", xDateFormat.SelectedIndex == 1 ? EMBEDDED_DATE_FORMAT_EUROPE : EMBEDDED_DATE_FORMAT_USA);
			}
		}

        private void on_xEditPrivacyMasks_Click(object sender, RoutedEventArgs e)
        {
            // The editor's completion callback passes the new mask count, so the label updates
            // without fetching the masks again.
            EditPrivacyMasks.Open(_currentCamera, Window.GetWindow(this), false, on_EditPrivacyMasksCompleted);
        }

        private void on_EditPrivacyMasksCompleted(int count)
        {
            updateCountOfPrivacyMasks(count);
        }

        private void on_xCalibrateAutoIris_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("CalibrateAutoIris: Camera {0}", _currentCamera.NameForLog);
            // The button stays disabled until the completion delegate runs. That delegate
            // re-enables it whatever the outcome, so calibrations do not overlap from this button.
            Misc.Enable(xCalibrateAutoIris, false);
            MiscUtils.DoThread("CalibrateAutoIris", 100 * 1000, delegate
            {
                WebServiceWrapper.GetInstance().CalibrateIris(_currentCamera);
            }, delegate(Exception ex)
            {
                Misc.Enable(xCalibrateAutoIris, true);
                if (ex == null)
                {
                    _log.WriteVerbose("CalibrateAutoIris: Camera {0}: Success", _currentCamera.NameForLog);
                    return;
                }

                // A ThreadAbortException is reported to the user as a timeout. Every other
                // exception gets the generic server error message.
                if (ex is ThreadAbortException)
                {
                    _log.WriteError("CalibrateAutoIris: Camera {0}: Exception: Timeout", _currentCamera.NameForLog);
                    CyvitixMessageBox.ShowErrorText(UIText.Get("OperationTimedOut"));
                    return;
                }
                _log.WriteError("CalibrateAutoIris: Camera {0}: Exception: {1}", _currentCamera.NameForLog, ex.Message);
                CyvitixMessageBox.ShowErrorText(UIText.Get("SrvErrException"));
            }, ThreadPriority.BelowNormal);
        }
	}
}
