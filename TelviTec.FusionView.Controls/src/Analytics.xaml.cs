/*
 * Backs an analytics settings page: it shows the device's analytics mode as a radio group, edits
 * calibration state, and polls calibration progress from the device. The SettingsManager setter
 * collects the setting names and tags the on/off toggles. RefreshUI copies settings into the
 * controls and subscribes to a one-second pulse. Click handlers write settings back and call
 * UpdateChangedStatus. Each pulse feeds getCalibrationStatus, which queries the device on a
 * background thread and hands the result to updateCalibrationStatus. The polling state is static,
 * so all instances share it, and Finish removes the pulse handler.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using System.Collections.Generic;
using System.Threading;

namespace TelviTec.FusionView.Controls
{
	public partial class Analytics
	{
		/// <summary>
		/// Set while code checks radio buttons itself, so on_AnalyticsModeChanged ignores those
		/// changes instead of writing settings or asking about a training reset.
		/// </summary>
		bool _analyticsModeRefreshedInternally = false;
		/// <summary>
		/// Shared by all instances; counts getCalibrationStatus calls that get past the busy check,
		/// and every fifth one starts a device poll.
		/// </summary>
		static int counter= 0;
		/// <summary>
		/// True while a background status poll is running; new polls are skipped until its
		/// completion delegate clears it.
		/// </summary>
		static bool busy;
		/// <summary>
		/// Short ID of the camera the running poll was started for; on completion it is compared
		/// with the current camera so stale results are dropped.
		/// </summary>
		static string doingItForCamera;

		protected override Panel ControlsRoot { get { return LayoutRoot; } }
		public override CameraSettingsManager SettingsManager
		{
		    set
			{
				base.SettingsManager = value;
				// && binds tighter than ||, so the panel is hidden for any megapixel camera, or
				// for a PSIA camera in that version range unless DebugIni.AllowAllRates is set.
				if (_currentCamera.IsMegapixel
				||
					_currentCamera.IsPsia && _currentCamera.IsVersion("0", "4.0.999") && !DebugIni.AllowAllRates)
				{
					xBurnInBBoxesPanel.Visibility = Visibility.Hidden;
				}
				// Must get list now, because list of streaming settings can't be generated when setting connection values
				SettingNames = _settingsMgr.GetListOfSettingNamesByPrefix("Analytics");
				// Appends the Streaming.Boxes names so both groups listed in SettingsGroups are
				// covered.
				SettingNames.AddRange(_settingsMgr.GetListOfSettingNamesByPrefix("Streaming.Boxes"));

				// Each on/off radio pair is tagged with the same setting name, with the Off
				// radio's tag carrying a "!" prefix.
				xNoiseFilteringOn.Tag = "Analytics.NoiseFiltering";
				xNoiseFilteringOff.Tag = "!Analytics.NoiseFiltering";

				xBurnInBBoxesOn.Tag = "Streaming.Boxes";
				xBurnInBBoxesOff.Tag = "!Streaming.Boxes";

				_initialized = true;
			}
		}

		public Analytics()
		{
			InitializeComponent();
			Background = Brushes.Transparent;
			SettingsGroups = "Analytics, Streaming.Boxes";
			_pageName = UIText.Get("AnalyticsPage");
			if(DebugIni.AnalyticsDebug)
			{
				xDebuggingButtons.Visibility = Visibility.Visible;
			}
			else
			{
				xDebuggingButtons.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Two paths. If the device has a non-empty Analytics.Indoor, only the Indoor radio writes
		/// "true" and every other choice writes "false". Otherwise the checked radio maps to an
		/// Analytics.Mode code from "0" to "4", staying "0" if none is checked. If the user
		/// declines the training reset, the radios are restored from the stored mode and nothing is
		/// marked changed.
		/// </summary>
		private void on_AnalyticsModeChanged(object sender, RoutedEventArgs e)
		{
			if (_analyticsModeRefreshedInternally)
			{
				return;
			}

		    string analyticsIndoor = _settingsMgr["Analytics.Indoor"];
            if (!string.IsNullOrEmpty(analyticsIndoor))
            {
                // If device supports Analytics.Indoor setting then we need to set it for now. It would not need to be changed once we stop supporting Indoor.
                analyticsIndoor = (rbIndoor.IsChecked == true) ? "true" : "false";
                _settingsMgr["Analytics.Indoor"] = analyticsIndoor;
            }
            else
		    {
                string md = "0";
		        if (rbOutdoor.IsChecked == true) md = "0";
		        else if (rbIndoor.IsChecked == true) md = "1";
		        else if (rbIndoorOverhead.IsChecked == true) md = "2";
		        else if (rbConfinedArea.IsChecked == true) md = "3";
		        else if (rbOutdoorHighSensitivity.IsChecked == true) md = "4";

		        // When the user agrees, a training reset may already have started here, before the
		        // new mode is written.
		        if (!userAgreesToResetTBE())
		        {
		            fromAnalyticsModeToGUI(_settingsMgr["Analytics.Mode"]);
		            return;
		        }

		        _settingsMgr["Analytics.Mode"] = md;
            }

			UpdateChangedStatus();
		}

		/// <summary>
		/// Unknown codes, including null or empty, are logged and leave the radios unchanged; the
		/// guard flag keeps the resulting Checked events from writing settings.
		/// </summary>
		private void fromAnalyticsModeToGUI(string analyticsMode)
		{
			_analyticsModeRefreshedInternally = true;
			switch (analyticsMode)
			{
				case "0":
					rbOutdoor.IsChecked = true;
					break;
				case "1":
					rbIndoor.IsChecked = true;
					break;
				case "2":
					rbIndoorOverhead.IsChecked = true;
					break;
				case "3":
					rbConfinedArea.IsChecked = true;
					break;
				case "4":
					rbOutdoorHighSensitivity.IsChecked = true;
					break;
				default:
					LogBadValue("Analytics.Mode");
					break;
			}
			_analyticsModeRefreshedInternally = false;
		}

		public override void RefreshUI()
		{
			base.RefreshUI();
			string analyticsMode = _settingsMgr["Analytics.Mode"];
		    fromAnalyticsModeToGUI(analyticsMode);

		    string indoor = _settingsMgr["Analytics.Indoor"];
    	    // A device with an empty Analytics.Mode but a value for Analytics.Indoor gets a
    	    // two-choice group: the overhead option is collapsed, and anything other than a
    	    // case-insensitive "true" selects Outdoor.
    	    if (!string.IsNullOrEmpty(indoor) && string.IsNullOrEmpty(analyticsMode))
			{
                // Device uses deprecated Analytics.Indoor
                rbIndoorOverhead.Visibility = Visibility.Collapsed;
				if (indoor.ToLower() == "true")
				{
					rbIndoor.IsChecked = true;
				}
				else
				{
					rbOutdoor.IsChecked = true;
				}
			}

			// Only the exact string "true" counts as calibrating.
			bool calibrating = (_settingsMgr["Analytics.Calibration"] == "true");


			if (_currentCamera.IsSupportingTBE)
			{
				xTrainingPanel.Visibility = Visibility.Visible;
				TBELoadPanel.GetClassifierUpdated(_currentCamera, xClassifierUpdated);
			}
			else
			{
				xTrainingPanel.Visibility = Visibility.Collapsed;
			}

			bool isLearningStopped;
			int status;
			// Three states: Off when not calibrating, Graduated when calibrating with learning
			// stopped, otherwise On.
			if (_currentCamera.IsSupportingStopLearning)
			{
				xCalibrationGraduated.Visibility = Visibility.Visible;
				isLearningStopped = (_settingsMgr["Analytics.CalibrationLearningStop"] == "true");
				if (!calibrating)
				{
					xCalibrationOff.IsChecked = true;
				}
				else
				{
					if (isLearningStopped)
					{
						xCalibrationGraduated.IsChecked = true;
					}
					else
					{
						xCalibrationOn.IsChecked = true;
					}
				}

				// get status.  Use 0 by default
				//--------------------------------
				status = Util.ParseIntNeutral(_settingsMgr["Analytics.CalibrationStatus"]);
				// A status of 0 hides the status panel (see updateCalibrationStatus).
				updateCalibrationStatus(status);

				// polling for status: don't add event handler if have it already
				//---------------------------------------------------------------
				Pulse.EventOneSecond -= on_Pulse_EventOneSecond;
				Pulse.EventOneSecond += on_Pulse_EventOneSecond;
			}
			else
			{
				// Without stop-learning support only On and Off are offered, and no polling is
				// subscribed.
				if (!calibrating)
				{
					xCalibrationOff.IsChecked = true;
				}
				else
				{
					xCalibrationOn.IsChecked = true;
				}
				xCalibrationGraduated.Visibility = Visibility.Collapsed;
			}

			// Outdoor High Sensitivity option setting
			//----------------------------------------
			bool isSupportingOutdoorHighSensitivity = _settingsMgr["Analytics.IsSupportingOutdoorHighSensitivity"] == "true";
			if(isSupportingOutdoorHighSensitivity)
			{
				rbOutdoorHighSensitivity.Visibility = Visibility.Visible;			
			}
			else
			{
				rbOutdoorHighSensitivity.Visibility = Visibility.Hidden;
				// Mode "4" on a device without high sensitivity is shown as Outdoor under the
				// guard flag, so Analytics.Mode itself stays "4" until the user picks a mode.
				if (analyticsMode == "4")
				{
					_analyticsModeRefreshedInternally = true;
					rbOutdoorHighSensitivity.IsChecked = false;
					rbOutdoor.IsChecked = true;
					_analyticsModeRefreshedInternally = false;
				}
			}		
		}
		
		/// <summary>
		/// A change to either mode setting sets the reboot flag; this method never clears it.
		/// </summary>
		public override void ApplyChanges()
		{
			if (_settingsMgr.IsChanged("Analytics.Mode"))
			{
				CameraSettingsManager.UserChangesRequireReboot = true;
			}
			else if (_settingsMgr.IsChanged("Analytics.Indoor"))
			{
                CameraSettingsManager.UserChangesRequireReboot = true;
			}
		}

        public override void Finish()
        {
            // Unsubscribing stops the one-second polling once the page is finished.
            Pulse.EventOneSecond -= on_Pulse_EventOneSecond;
            base.Finish();
        }

        public void ForceUpdateChangedStatus()
        {
            UpdateChangedStatus();
        }

		/// <summary>
		/// Only reveals the advanced boxes, never hides them: the mode box for devices using
		/// Analytics.Mode without Analytics.Indoor, and the suspend box when stop-learning is
		/// supported.
		/// </summary>
		public void ProcessTilde()
        {
            string analyticsMode = _settingsMgr["Analytics.Mode"];
		    string indoor = _settingsMgr["Analytics.Indoor"];
			if (string.IsNullOrEmpty(indoor) && !string.IsNullOrEmpty(analyticsMode))
			{
				xAdvancedOptionsBox.Visibility= Visibility.Visible;
			}

			//suspend learning -------
			if(_currentCamera.IsSupportingStopLearning)
			{
				xAdvancedOptionsBoxForSuspend.Visibility = Visibility.Visible;
			}
		}

		private string browse()
		{
			string teachFolder = Config.Me.GetTeachFolder();
			// A missing teach folder is passed as null rather than as a path that doesn't exist.
			if (!Directory.Exists(teachFolder))
			{
				teachFolder = null;
			}
			// Returns the chosen path; the caller treats null or whitespace as a cancelled dialog.
			string fileName = Misc.OpenFileDialog(UIText.Get("TelviTecView"), null, UIText.Get("FileDialogFilterTrainingFiles")
									   + "|*.xml", teachFolder);
			return fileName;
		}

		// if need to reset, return false if user does NOT agree
		//------------------------------------------------------
		private bool userAgreesToResetTBE()
		{
			// when doing this.  check if TBE are loaded.  if loaded.  pop up warning
			//-----------------------------------------------------------------------
			bool agree = true;
			// Asks only when TBE is supported and the classifier text is neither the factory
			// default nor unavailable. On Yes the reset starts asynchronously and true is returned
			// at once; resetTrainingCompleted later refreshes the classifier text.
			if (_currentCamera.IsSupportingTBE &&
				xClassifierUpdated.Text != UIText.Get("TBEFactoryDefault") &&
				xClassifierUpdated.Text != UIText.Get("ExportStatusUnavailable"))
			{
				if (CyvitixMessageBox.ShowQuestion("ResetTrainingWarning") == MessageBoxResult.Yes)
				{
					TBESupport.ResetTraining(_currentCamera, resetTrainingCompleted);
				}
				else
				{
					agree = false;
				}
			}
			return agree;
		}

		private void resetTrainingCompleted(string message)
		{
			TBELoadPanel.GetClassifierUpdated(_currentCamera, xClassifierUpdated);
		}

		private void on_xResetCalibration_Click(object sender, RoutedEventArgs e)
		{
		    TBESupport.ResetCalibration(_currentCamera, completionEvent);
		}

		private void on_xLoadTrainingFile_Click(object sender, RoutedEventArgs e)
		{
			string teachFilePath = browse();
			if (!string.IsNullOrWhiteSpace(teachFilePath))
				TBESupport.LoadTrainingFile(_currentCamera, teachFilePath, completionEvent);
		}

		private void completionEvent(string mess)
		{
			// An empty message means success; any other text is shown as an error.
			if (mess != "") CyvitixMessageBox.ShowErrorText(mess);
		}

		private void on_xResetTraining_Click(object sender, RoutedEventArgs e)
		{
		    TBESupport.ResetTraining(_currentCamera, completionEvent);
		}

		// Calibration  Start ---------------------------------------------------
		private void on_CalibrationGroup_Click(object sender, RoutedEventArgs e)
		{
			// Off also resets the status display through updateCalibrationStatus(0). On and
			// Graduated request a poll, but that goes through the counter throttle, so it usually
			// returns without querying.
			if (xCalibrationOn.IsChecked == true)
			{
				_settingsMgr["Analytics.Calibration"] = "true";
				_settingsMgr["Analytics.CalibrationLearningStop"] = "false";

				// get status
				//-------------
				getCalibrationStatus();
			}
			else if (xCalibrationOff.IsChecked == true)
			{
				_settingsMgr["Analytics.Calibration"] = "false";
				_settingsMgr["Analytics.CalibrationLearningStop"] = "false";
				updateCalibrationStatus(0);
			}
			else if (xCalibrationGraduated.IsChecked == true)
			{
				_settingsMgr["Analytics.Calibration"] = "true";
				_settingsMgr["Analytics.CalibrationLearningStop"] = "true";

				// get status
				//-------------
				getCalibrationStatus();
			}

			UpdateChangedStatus();
		}


		private void on_Pulse_EventOneSecond()
		{
			// Ticks while the page is hidden don't advance the counter, so the five-tick rhythm
			// pauses too.
			if (!this.IsVisible)
			{
				return;
			}

			// poll setting status
			getCalibrationStatus();

		}
		// get calibration status poll the device
		private void getCalibrationStatus()
		{
			// Captured by both delegates: written by the worker, then read in the completion
			// delegate.
			int status = 0;
			if (!_currentCamera.IsSupportingStopLearning)
			{
				return;
			}

			if (busy)
			{
				return;
			}
			// counter%5 is so that it checks every 5 seconds to get the status
			//------------------------------------------------------------------
			// counter is global.  reset counter to avoid overflow
			if (counter > 1000000000)
			{
				counter = 0;
			}
			counter++;
			if (counter % 5 != 0)
			{
				return;
			}

			// poll status
			//-------------
			MiscUtils.DoThread("GettingCalibrationStatus"
							   , 10000
							   , delegate
							   {
								   busy = true;
								   doingItForCamera = _currentCamera.ID.ToStringShort(); 
								   status = PsiaSettingsProvider.GetCalibrationStatus(_currentCamera);
							   }
							   , delegate(Exception ex)
								 {
									 busy = false;
									 if (ex != null)
									 {
										 _log.WriteError("Analytics: on_Pulse_EventOneSecond: Exception: " + ex.Message);
									 }
									 else
									 {
										 if (_currentCamera.ID.ToStringShort() != doingItForCamera)
										 {
											 _log.WriteVerbose(
												 "Analytics: on_Pulse_EventOneSecond: was doing it for camera: {0}, but {1} is now current.",
												 doingItForCamera,
												 _currentCamera.ID.ToStringShort());
											 return;
										 }
										 updateCalibrationStatus(status);
									 }
								 }
							   , ThreadPriority.BelowNormal);


		}
		/// <summary>
		/// Values above 300 are clamped to 300. Zero, or Off being checked, hides the panel. From 1
		/// to 100 it shows progress and blocks input through xHider. From 101 to 300 it shows done:
		/// 150 reads as unsuccessful and 250 as successful, because success needs more than 200.
		/// </summary>
		private void updateCalibrationStatus(int calibrationStatus)
		{
			if (!_currentCamera.IsSupportingStopLearning)
			{
				return;
			}

			_log.WriteVerbose("Analytics: updateCalibrationStatus: Camera: {0}, Status: {1}", _currentCamera.NameForLog, calibrationStatus);

			// 0 to 100: in progress
			// above 100: done
			if (calibrationStatus > 300)
			{
				_log.WriteVerbose("Analytics: updateCalibrationStatus: Camera: {0}, Status: {1} IS TOO BIG.  REPLACING BY 300", _currentCamera.NameForLog, calibrationStatus);
				calibrationStatus = 300;
			}

			// Not supported or System is Off
			//--------------------------------
			if(calibrationStatus==0 || xCalibrationOff.IsChecked==true)
			{
				xCalibrationStatusPanel.Visibility = Visibility.Collapsed;
				return;
			}

			// we are in progress
			//-------------------
			xCalibrationStatusPanel.Visibility = Visibility.Visible;
			if(calibrationStatus<=100)
			{
				xCalibrationUsagePanel.Visibility = Visibility.Collapsed;
				xCalibrationProgressPanel.Visibility = Visibility.Visible;
				xCalibrationProgress.Text = "" + calibrationStatus + "%";
				// Graduated can't be chosen until calibration passes 100.
				Misc.Enable(xCalibrationGraduated, false);
				// xHider takes mouse hits while calibration is in progress and stops once it is
				// done.
				xHider.IsHitTestVisible = true;
			}
			// done
			else 
			{
				xCalibrationUsagePanel.Visibility = Visibility.Visible;
				xCalibrationProgressPanel.Visibility = Visibility.Collapsed;
				Misc.Enable(xCalibrationGraduated, true);
				xHider.IsHitTestVisible = false;

				// see if it is good or not
				//---------------------------
				if(calibrationStatus>200)
				{
					xCalibrationSuccessful.Visibility = Visibility.Visible;
					xCalibrationUnsuccessful.Visibility = Visibility.Collapsed;
				}
				else
				{
					xCalibrationSuccessful.Visibility = Visibility.Collapsed;
					xCalibrationUnsuccessful.Visibility = Visibility.Visible;
				}
			}

		}
		// Calibration  End ----------------------------------------------------

	}
}
