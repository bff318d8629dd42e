/*
 * Builds a settings page for a camera's advanced video options: gain, auto-gain level, auto-iris,
 * day/night switching, night mode, gain boost and night-time gamma and toe. RefreshUI reads each
 * value as a string from _settingsMgr and sets the matching control. While it does so,
 * _refreshedInternally is set, so the handlers that check it do not echo those values back. The UI
 * event handlers turn control states into the string codes below and pass each key and value to
 * setOneParameter. The two day/night gain threshold sliders are held at least
 * SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS apart, and the threshold values are cached so only
 * changed ones are sent.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView.Controls 
{
   /// <summary>
   /// Interaction logic for CameraImageAdvanced.xaml
   /// </summary>
   using TelviTec.FusionView.ControlLib;

   public partial class CameraImageAdvanced : SettingsControl 
   {
	   /// <summary>
	   /// Gain mode codes as stored in the setting. RefreshUI treats only "1" as auto, and shows
	   /// any other value, including null, as manual.
	   /// </summary>
	   private const string GAIN_MODE_AUTO = "1";
	   private const string GAIN_MODE_MANUAL = "2";

		/// <summary>
		/// AGC level codes in the setting. Each maps one-to-one to the combo box index constants
		/// below, so the combo items must stay in low, medium, high order.
		/// </summary>
		private const string AGC_MODE_LOW = "1";
		private const string AGC_MODE_MEDIUM = "2";
		private const string AGC_MODE_HIGH = "3";
		
		/// <summary>
		/// Positions in comboAutoGainSelector. An index with no match here, such as -1 for no
		/// selection, is neither shown nor sent.
		/// </summary>
		private const int AGC_MODE_INDEX_LOW = 0;
		private const int AGC_MODE_INDEX_MEDIUM = 1;
		private const int AGC_MODE_INDEX_HIGH = 2;

		/// <summary>
		/// Auto-iris type numbers double as xAutoIrisTypeCombo indexes. RefreshUI accepts only 0
		/// and 1, and the combo handler acts only on those two.
		/// </summary>
		private const int AUTOIRIS_TYPE_MANUAL = 0;
		private const int AUTOIRIS_TYPE_DC = 1;
		private const int AUTOIRIS_TYPE_VIDEO = 2;

		/// <summary>
		/// Day/night mode codes. Note that night is "1" and day is "2".
		/// </summary>
		private const string DAYNIGHT_AUTO = "0";
		private const string DAYNIGHT_NIGHT = "1";
		private const string DAYNIGHT_DAY = "2";

		/// <summary>
		/// Night-mode codes. Colour is only offered when the firmware version starts with "3".
		/// </summary>
		private const string NIGHT_MODE_COLOR = "0";
		private const string NIGHT_MODE_BW_BURST = "1";
		private const string NIGHT_MODE_BW = "2";

		/// <summary>
		/// Gain boost codes. RefreshUI reads any value other than "1" as no boost.
		/// </summary>
		private const string GAIN_BOOST_NONE = "0";
		private const string GAIN_BOOST_6DB = "1";

		/// <summary>
		/// Minimum gap the threshold handlers keep between the two sliders, so that out + 15 never
		/// exceeds in after an adjustment.
		/// </summary>
		private const int SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS = 15;

		/// <summary>
		/// Last threshold values loaded or sent. on_xThresholdChanged compares the rounded slider
		/// values against these, so an unchanged threshold is not sent again.
		/// </summary>
		private int _inThreshold;
		private int _outThreshold;
		
      protected override Panel ControlsRoot
      {
         get    {     return LayoutRoot;   }
      }

      /// <summary>
      /// _initialized is false while InitializeComponent builds the XAML controls. It becomes true
      /// only after the page name, settings group and transparent background are set.
      /// </summary>
      public CameraImageAdvanced() 
      {
         _initialized = false;
         InitializeComponent();

         _pageName = TelviTec.FusionView.Resources.UIText.Get("VideoPage");
         // Every key read or written on this page starts with this group prefix.
         SettingsGroups = "Video.Pixim.Advanced";
         
         Background = System.Windows.Media.Brushes.Transparent;
         _initialized = true;
      }

      /// <summary>
      /// Binds each value control to its setting key through Tag. It runs at the start of every
      /// RefreshUI, before base.RefreshUI, so the tags are in place when the base refresh runs.
      /// </summary>
      private void initializeTags()
      {
         // With IsSeawolf the out-threshold panel is collapsed and xOutThreshold gets no tag. The
         // refresh and threshold handlers also skip that slider in this case.
         if (_settingsMgr.IsSeawolf)
         {
            xOutThresholdPanel.Visibility = Visibility.Collapsed;
         }

         sliderGain.Tag = "Video.Pixim.Advanced.Gain.Manual";
         comboAutoGainSelector.Tag = "Video.Pixim.Advanced.Gain.AGC.Mode";
         xAutoIrisTypeCombo.Tag = "Video.Pixim.Advanced.AutoIris.Type";
         xAutoIrisDCGain.Tag = "Video.Pixim.Advanced.AutoIris.DCGain";
         xAutoIrisThreshold.Tag = "Video.Pixim.Advanced.AutoIris.Threshold";

         xDayNightModeIsAuto.Tag = "Video.Pixim.Advanced.DayNight.Mode";
         rbNightBW.Tag = "Video.Pixim.Advanced.DayNight.Night.Mode";
         xInThreshold.Tag = "Video.Pixim.Advanced.DayNight.Gain.In.Threshold";
         if (!_settingsMgr.IsSeawolf)
         {
            xOutThreshold.Tag = "Video.Pixim.Advanced.DayNight.Gain.Out.Threshold";
         }
         xNightGamma.Tag = "Video.Pixim.Advanced.Night.Mode.Gamma.Manual";
         xNightToeControl.Tag = "Video.Pixim.Advanced.Night.Mode.Toe.Control";
      }

      public override void RefreshUI()
      {
         // Tags first, then the base refresh, then the values specific to this page.
         initializeTags();
         base.RefreshUI();
         
         // Set until the end of this method. The AGC, day/night, night-mode, auto-iris type, DC
         // gain and threshold handlers check it and send nothing while controls are being filled
         // from settings.
         _refreshedInternally = true;
         
         if (_settingsMgr["Video.Pixim.Advanced.Gain.Mode"] == GAIN_MODE_AUTO)
         {
            rbAutoGainToggle.IsChecked = true;
         }
         else
         {
            rbManualGainToggle.IsChecked = true;
         }

         // An AGC code other than "1", "2" or "3" leaves the combo selection as it was.
         String agcMode = _settingsMgr["Video.Pixim.Advanced.Gain.AGC.Mode"];
         switch (agcMode)
         {
            case AGC_MODE_LOW:
               comboAutoGainSelector.SelectedIndex = AGC_MODE_INDEX_LOW;
               break;
            case AGC_MODE_MEDIUM:
               comboAutoGainSelector.SelectedIndex = AGC_MODE_INDEX_MEDIUM;
               break;
            case AGC_MODE_HIGH:
               comboAutoGainSelector.SelectedIndex = AGC_MODE_INDEX_HIGH;
               break;
         }
         
         // theValue is reused as the out target for every numeric setting read below.
         double theValue = 0;
         MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.Gain.Manual"], out theValue);
         sliderGain.Value = theValue;

         
         String autoIrisType = _settingsMgr["Video.Pixim.Advanced.AutoIris.Type"];
         int type;  
         // Only types 0 (manual) and 1 (DC) pass. Any other number, an unparseable string or null
         // is logged instead, and the combo and DC panels are left unchanged.
         if (int.TryParse(autoIrisType, out type) &&
             ((type >= AUTOIRIS_TYPE_MANUAL) && (type < AUTOIRIS_TYPE_VIDEO)) )
         {
            xAutoIrisTypeCombo.SelectedIndex = type;
            if (type == AUTOIRIS_TYPE_DC)
            {
               // The panels are null-checked before use. Hidden, rather than Collapsed, keeps
               // their layout space when the type is not DC.
               if (xAutoIrisDCGainPanel != null)
               {
                  xAutoIrisDCGainPanel.Visibility = Visibility.Visible;
               }
               if (xAutoIrisDCThresholdPanel != null)
               {
                  xAutoIrisDCThresholdPanel.Visibility = Visibility.Visible;
               }
            }
            else
            {
               if (xAutoIrisDCGainPanel != null)
               {
                  xAutoIrisDCGainPanel.Visibility = Visibility.Hidden;
               }
               if (xAutoIrisDCThresholdPanel != null)
               {
                  xAutoIrisDCThresholdPanel.Visibility = Visibility.Hidden;
               }
            }
         }
         else
         { // Error reading value, log it
            // The log line records the short camera ID, the key and the raw value that failed.
            _log.WriteError("Invalid setting received from camera {0} setting: {1} value: {2}", _currentCamera.ID.ToStringShort(),
               "Video.Pixim.Advanced.AutoIris.Type", autoIrisType);
         }
         
         
         MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.AutoIris.DCGain"], out theValue);
         xAutoIrisDCGain.Value = theValue;
         
         MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.AutoIris.Threshold"], out theValue);
         xAutoIrisThreshold.Value = theValue;
         
         String dayNightMode = _settingsMgr["Video.Pixim.Advanced.DayNight.Mode"];
         switch (dayNightMode)
         {
            case DAYNIGHT_AUTO: xDayNightModeIsAuto.IsChecked = true;   break;
            case DAYNIGHT_DAY: xDayNightModeIsDay.IsChecked = true;   break;
            case DAYNIGHT_NIGHT: xDayNightModeIsNight.IsChecked = true;   break;
         }

         // Night Color is valid only for firmware v3.x
         String nightMode = _settingsMgr["Video.Pixim.Advanced.DayNight.Night.Mode"];
         String firmwareVersion = _settingsMgr["Video.Pixim.Basic.Firmware.Version"];
         // Null and empty versions are skipped. For example, "3.1" makes the colour option
         // visible, while "2.9" leaves its visibility as it already was.
         if (firmwareVersion != null && firmwareVersion != "" && firmwareVersion.StartsWith("3"))
         {
            rbNightColor.Visibility = Visibility.Visible;
         }

         // An unknown night-mode code checks no radio button.
         switch (nightMode)
         {
            case NIGHT_MODE_COLOR: rbNightColor.IsChecked = true;   break;
            case NIGHT_MODE_BW_BURST: rbNightBWBurst.IsChecked = true;   break;
            case NIGHT_MODE_BW: rbNightBW.IsChecked = true;   break;
         }
         
         String gainBoost = _settingsMgr["Video.Pixim.Advanced.DayNight.Gain.Boost"];
         // Any value but "1", including null, checks the no-boost option.
         if (gainBoost == GAIN_BOOST_6DB)
         {
            rbGainBoost6db.IsChecked = true;
         }
         else
         {
            rbGainBoostNone.IsChecked = true;
         }
         
         MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.DayNight.Gain.In.Threshold"], out theValue);
         xInThreshold.Value = theValue;
         // The cache takes the truncated value. Later comparisons in on_xThresholdChanged use
         // rounded slider values.
         _inThreshold = (int)theValue;
         // Without IsSeawolf the out threshold is loaded too. With it, _outThreshold keeps its
         // previous value.
         if (!_settingsMgr.IsSeawolf)
         {
            MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.DayNight.Gain.Out.Threshold"], out theValue);
            xOutThreshold.Value = theValue;

            _outThreshold = (int)theValue;
         }
         
         // IsSeawolf collapses the whole night-time panel, and gamma and toe control are not read.
         if (_settingsMgr.IsSeawolf)
         {
            xNightTimeParameters.Visibility = Visibility.Collapsed;
         }
         else
         {
            MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.Night.Mode.Gamma.Manual"], out theValue);
            xNightGamma.Value = theValue;

            MiscUtils.ConvertTextToDouble(_settingsMgr["Video.Pixim.Advanced.Night.Mode.Toe.Control"], out theValue);
            xNightToeControl.Value = theValue;
         }

         // Cleared only here. An exception above would leave it set, and the guarded handlers
         // would stay silent.
         _refreshedInternally = false;
      }

      /************************************************************************************/
      /*                                                                                  */
      /*                              UI Element Event handlers                           */
      /*                                                                                  */
      /************************************************************************************/
      #region UI Element Event handlers
      void on_GainModeChanged(object sender, RoutedEventArgs e)
      {
         // Sends "1" when the auto radio button is checked, otherwise "2". Either radio button's
         // change lands here.
         setOneParameter("Video.Pixim.Advanced.Gain.Mode", rbAutoGainToggle.IsChecked == true ? GAIN_MODE_AUTO : GAIN_MODE_MANUAL);
      }

      void on_ManualGainChanged(object sender, RoutedEventArgs e)
      {
         // Adding 0.5 before the int cast rounds non-negative slider values to the nearest whole
         // number, e.g. 42.6 becomes 43.1 and then 43.
         int theValue = (int)(sliderGain.Value + 0.5);
         setOneParameter("Video.Pixim.Advanced.Gain.Manual", theValue.ToString());
      }

      void on_AGCModeChanged(object sender, RoutedEventArgs e)
      {
         // The combo index is mapped back to its code. With no match, for example index -1,
         // nothing is sent.
         if (!_refreshedInternally)
         {
            switch (comboAutoGainSelector.SelectedIndex)
            {
               case AGC_MODE_INDEX_LOW:
                  setOneParameter("Video.Pixim.Advanced.Gain.AGC.Mode", AGC_MODE_LOW);
                  break;
               case AGC_MODE_INDEX_MEDIUM:
                  setOneParameter("Video.Pixim.Advanced.Gain.AGC.Mode", AGC_MODE_MEDIUM);
                  break;
               case AGC_MODE_INDEX_HIGH:
                  setOneParameter("Video.Pixim.Advanced.Gain.AGC.Mode", AGC_MODE_HIGH);
                  break;
            }
         }
      }

      /// <summary>
      /// The first checked radio button, tested in auto, night, day order, decides the code sent.
      /// </summary>
      void on_DayNightModeChanged(object sender, RoutedEventArgs e)
      {
         if (!_refreshedInternally)
         {
            if (xDayNightModeIsAuto.IsChecked == true)
            {
               setOneParameter("Video.Pixim.Advanced.DayNight.Mode", DAYNIGHT_AUTO);
            }
            else if (xDayNightModeIsNight.IsChecked == true)
            {
               setOneParameter("Video.Pixim.Advanced.DayNight.Mode", DAYNIGHT_NIGHT);
            }
            else if (xDayNightModeIsDay.IsChecked == true)
            {
               setOneParameter("Video.Pixim.Advanced.DayNight.Mode", DAYNIGHT_DAY);
            }
         }
      }
      
      /// <summary>
      /// Sends the code of whichever night-mode radio button is checked, tested as black-and-white,
      /// colour, then burst.
      /// </summary>
      void on_NightModeChanged(object sender, RoutedEventArgs e)
      {
         if (!_refreshedInternally)
         {
            if (rbNightBW.IsChecked == true)
            {
               setOneParameter("Video.Pixim.Advanced.DayNight.Night.Mode", NIGHT_MODE_BW);
            }
            else if (rbNightColor.IsChecked == true)
            {
               setOneParameter("Video.Pixim.Advanced.DayNight.Night.Mode", NIGHT_MODE_COLOR);
            }
            else if (rbNightBWBurst.IsChecked == true)
            {
               setOneParameter("Video.Pixim.Advanced.DayNight.Night.Mode", NIGHT_MODE_BW_BURST);
            }
         }
      }

      void on_GainBoostChanged(object sender, RoutedEventArgs e)
      {
         // Guards against the handler running before the 6 dB radio button field is assigned.
         if (rbGainBoost6db != null)
         {
            setOneParameter("Video.Pixim.Advanced.DayNight.Gain.Boost", rbGainBoost6db.IsChecked == true ? GAIN_BOOST_6DB : GAIN_BOOST_NONE);
         }
      }

      /// <summary>
      /// Only moves sliders and sends nothing itself. on_xThresholdChanged sends the resulting
      /// values.
      /// </summary>
      void on_xInThresholdValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         int inThreshold = (int)(xInThreshold.Value + 0.5);

         if (!_settingsMgr.IsSeawolf)
         {
            // The out threshold is pushed down to keep the gap. For example, with out = 30 and in
            // moved to 40, 45 > 40, so out becomes 25.
            int outThreshold = (int)(xOutThreshold.Value + 0.5);

            // If adjusting the in-threshold caused the distance from the day/night 
            // threshold to be too small, adjust the latter downward.
            if (outThreshold + SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS > inThreshold)
            {
               outThreshold = inThreshold - SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS;

               // Raise the in-threshold if the out-threshold can't go below zero.
               if (outThreshold < 0)
               {
                  // If in is 10, out would be -5. So out is pinned at 0 and in is raised to 15,
                  // restoring the 15 gap.
                  outThreshold = 0;
                  inThreshold = SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS;
                  xInThreshold.Value = inThreshold;
               }

               xOutThreshold.Value = outThreshold;
            }
         }
         else
         {
            // With IsSeawolf there is no partner slider, so the in value is just snapped to its
            // rounded whole number.
            xInThreshold.Value = inThreshold;
         }
      }

      /// <summary>
      /// Mirror of the in-threshold handler. Moving the out threshold pushes the in threshold up
      /// instead of moving itself.
      /// </summary>
      void on_xOutThresholdValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         if (!_settingsMgr.IsSeawolf)
         {
            int outThreshold = (int)(xOutThreshold.Value + 0.5);
            int inThreshold = (int)(xInThreshold.Value + 0.5);

            // If adjusting the day/night threshold caused the distance from the 
            // in-threshold to be too small, adjust the latter upward.
            if (outThreshold + SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS > inThreshold)
            {
               // For example, out = 60 and in = 70 gives 75 > 70, so in becomes 75.
               inThreshold = outThreshold + SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS;

               // Lower the day/night threshold if the in-threshold can't go above its maximum.
               if (inThreshold > xInThreshold.Maximum)
               {
                  // If Maximum were 70, in is capped at 70 and out is pulled back to 55 to keep
                  // the gap.
                  inThreshold = (int)xInThreshold.Maximum;
                  outThreshold = inThreshold - SAFE_DISTANCE_BETWEEN_DAYNIGHT_THRESHOLDS;
                  xOutThreshold.Value = outThreshold;
               }

               xInThreshold.Value = inThreshold;
            }
         }

      }

      /// <summary>
      /// Sends each threshold only if its rounded slider value differs from the cached one. The
      /// cache is updated first, so a repeated event sends nothing.
      /// </summary>
      void on_xThresholdChanged(object sender, System.Windows.RoutedEventArgs e)
      {
         int inThreshold = (int)(xInThreshold.Value + 0.5);
        
         if (_inThreshold != inThreshold)
         {
            _inThreshold = inThreshold;
            setOneParameter("Video.Pixim.Advanced.DayNight.Gain.In.Threshold", _inThreshold.ToString());
         }
         
         // The out threshold is sent only when the out slider is in use.
         if (!_settingsMgr.IsSeawolf)
         {
            int outThreshold = (int)(xOutThreshold.Value + 0.5);
            if (_outThreshold != outThreshold)
            {
               _outThreshold = outThreshold;
               setOneParameter("Video.Pixim.Advanced.DayNight.Gain.Out.Threshold", _outThreshold.ToString());
            }
         }
      }

      void on_xNightGammaChanged(object sender, RoutedEventArgs e)
      {
         // Rounds the slider to the nearest whole number before sending gamma. The toe handler
         // below works the same way.
         int gainManual = (int)(xNightGamma.Value + 0.5);
         setOneParameter("Video.Pixim.Advanced.Night.Mode.Gamma.Manual", gainManual.ToString());
      }
      
      void on_xNightToeControlChanged(object sender, RoutedEventArgs e)
      {
         int gainManual = (int)(xNightToeControl.Value + 0.5);
         setOneParameter("Video.Pixim.Advanced.Night.Mode.Toe.Control", gainManual.ToString());
      }
      
      /// <summary>
      /// Panel visibility follows the selection even during RefreshUI; only the send is suppressed.
      /// Index 2 or -1 matches no case, so nothing is sent or changed.
      /// </summary>
      void on_xAutoIrisTypeComboChanged(object sender, SelectionChangedEventArgs e)
      {
         switch (xAutoIrisTypeCombo.SelectedIndex)
         {
            case AUTOIRIS_TYPE_MANUAL:
               if (!_refreshedInternally)
               {
                  setOneParameter("Video.Pixim.Advanced.AutoIris.Type", String.Format("{0}",AUTOIRIS_TYPE_MANUAL));
               }
               
               if (xAutoIrisDCGainPanel != null)
               {
                  xAutoIrisDCGainPanel.Visibility = Visibility.Hidden;
               }
               if (xAutoIrisDCThresholdPanel != null)
               {
                  xAutoIrisDCThresholdPanel.Visibility = Visibility.Hidden;
               }
               break;
            case AUTOIRIS_TYPE_DC:
               if (!_refreshedInternally)
               {
                  setOneParameter("Video.Pixim.Advanced.AutoIris.Type", String.Format("{0}", AUTOIRIS_TYPE_DC));
               }
               if (xAutoIrisDCGainPanel != null)
               {
                  xAutoIrisDCGainPanel.Visibility = Visibility.Visible;
               }
               if (xAutoIrisDCThresholdPanel != null)
               {
                  xAutoIrisDCThresholdPanel.Visibility = Visibility.Visible;
               }
               break;
         }         
      }
      
      
      void on_xAutoIrisDCGainChanged(object sender, RoutedEventArgs e)
      {
         // Don't update the camera if we refreshed ourselves
         if (!_refreshedInternally)
         {
            // This cast truncates rather than rounds, so 7.9 is sent as "7". The threshold handler
            // below does the same.
            setOneParameter("Video.Pixim.Advanced.AutoIris.DCGain", String.Format("{0}", (int)xAutoIrisDCGain.Value));
         }
      }
      
      void on_xAutoIrisThresholdChanged(object sender, RoutedEventArgs e)
      {
         // Don't update the camera if we refreshed ourselves
         if (!_refreshedInternally)
         {
            setOneParameter("Video.Pixim.Advanced.AutoIris.Threshold", String.Format("{0}", (int)xAutoIrisThreshold.Value));
         }
      }

      #endregion

   }
}
