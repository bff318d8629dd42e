/*
 * Binds the camera's video settings under the "Video.Icvrhd.Basic" key prefix to radio buttons,
 * sliders, a checkbox, a combo box and a title text box. RefreshUI reads each value from
 * _settingsMgr into its control while _refreshedInternally is set, so handlers that check the flag
 * skip the programmatic updates. User changes flow back through setOneParameter, with slider
 * doubles rounded to ints. The day/night In and Out threshold sliders are kept at least
 * _safeThresholdDistance apart, and the night saturation panel is enabled or disabled from the
 * day/night and night color mode settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraImageNethra : SettingsControl
    {
        /// <summary>
        /// RefreshUI selects NTSC only for "1"; any other stored value, including null, selects PAL
        /// without logging.
        /// </summary>
        private const string STANDARD_NTSC = "1";
        private const string STANDARD_PAL = "2";
        /// <summary>
        /// Starts at 18 and is replaced in RefreshUI only when the min separation setting parses as
        /// a positive integer; otherwise the previous distance is kept.
        /// </summary>
        private int _safeThresholdDistance = SAFE_THRESHOLDS_GAIN_DISTANCE; // in case Nethra has invalid minSeparation

        private const int SAFE_THRESHOLDS_GAIN_DISTANCE = 18;   // to drive Nethra out of hysteresis zone

        /// <summary>
        /// setTitle cuts longer titles to this length just before writing them;
        /// on_xTitle_TextChanged stores the text untruncated.
        /// </summary>
        private const int MAX_TEXT_SIZE = 24;    // Nethra limit

        // Title locations
        private const int TITLE_LOCATION_INDEX_TOPLEFT = 0;
        private const int TITLE_LOCATION_INDEX_TOPRIGHT = 1;
        private const int TITLE_LOCATION_INDEX_BOTTOMLEFT = 2;
        private const int TITLE_LOCATION_INDEX_BOTTOMRIGHT = 3;
        /// <summary>
        /// on_TitleLocationChanged rejects any selected index above this and writes nothing.
        /// </summary>
        private const int TITLE_LOCATION_INDEX_MAX = 3;

        /// <summary>
        /// Captured on the first RefreshUI only; null means it has not been captured yet.
        /// </summary>
        string _originalTvSystem = null;

        protected override Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// Once the base setter has stored the manager, SettingNames is filled from the keys
        /// matching SettingsGroups, which the constructor sets. Nothing is fetched when the manager
        /// is null.
        /// </summary>
        public override CameraSettingsManager SettingsManager
        {
            set
            {
                base.SettingsManager = value;
                if (_settingsMgr != null)
                {
                    SettingNames = _settingsMgr.GetListOfSettingNamesByPrefix(this.SettingsGroups);
                }
            }
        }

        /// <summary>
        /// Handlers that check _initialized ignore events raised while the XAML sets the controls'
        /// initial states.
        /// </summary>
        public CameraImageNethra()
        {
            // flag should be set false before InitializeComponent and true right after
            _initialized = false;
            InitializeComponent();
            _pageName = UIText.Get("VideoPage");
            SettingsGroups = "Video.Icvrhd.Basic";
            this.Background = Brushes.Transparent;
            _initialized = true;
        }

        /// <summary>
        /// Nothing is prepared here; all control state comes from RefreshUI.
        /// </summary>
        public override void Init()
        {
        }

        public override void RefreshUI()
        {
            // Stays true until the end of this method, so radio, threshold, title location and
            // title text handlers don't write back the values loaded below.
            _refreshedInternally = true;

            // save original TV Standard setting for debugging "with original TV" flash
            if (_originalTvSystem == null)
            {
                _originalTvSystem = _settingsMgr["Video.Icvrhd.Basic.Standard"];
            }

            if (_settingsMgr["Video.Icvrhd.Basic.Standard"] == STANDARD_NTSC)
                xNTSC.IsChecked = true;
            else
                xPAL.IsChecked = true;

            refreshSlider(xExposure, "Video.Icvrhd.Basic.Day.Exposure");
            refreshSlider(xContrast, "Video.Icvrhd.Basic.Day.Constrast");
            refreshSlider(xSharpness, "Video.Icvrhd.Basic.Day.Sharpen");
            refreshSlider(xSmoothFilter, "Video.Icvrhd.Basic.Day.Smooth");
            refreshSlider(xSaturation, "Video.Icvrhd.Basic.Day.Saturation");
            refreshSlider(xBrightness, "Video.Icvrhd.Basic.Day.Brightness");

            refreshSlider(xNightExposure, "Video.Icvrhd.Basic.Night.Exposure");
            refreshSlider(xNightContrast, "Video.Icvrhd.Basic.Night.Constrast");
            refreshSlider(xNightSharpness, "Video.Icvrhd.Basic.Night.Sharpen");
            refreshSlider(xNightSmoothFilter, "Video.Icvrhd.Basic.Night.Smooth");
            refreshSlider(xNightSaturation, "Video.Icvrhd.Basic.Night.Saturation");
            refreshSlider(xNightBrightness, "Video.Icvrhd.Basic.Night.Brightness");

            // For an unknown value the error is logged and the radio buttons keep their current
            // state.
            switch(_settingsMgr["Video.Icvrhd.Basic.Daynight.Mode"])
            {
                case "0": xDayNightModeAuto.IsChecked = true; break;
                case "1": xDayNightModeDay.IsChecked = true; break;
                case "2": xDayNightModeNight.IsChecked = true; break;
                default: logBadValue("Video.Icvrhd.Basic.Daynight.Mode"); break;
            }

            switch(_settingsMgr["Video.Icvrhd.Basic.Night.Mode"])
            {
                case "0": xNightColorModeColor.IsChecked = true; break;
                case "1": xNightColorModeBW.IsChecked = true; break;
                default: logBadValue("Video.Icvrhd.Basic.Night.Mode"); break;
            }

            switch(_settingsMgr["Video.Icvrhd.Basic.Night.Framerate.Enabled"])
            {
                case "0": xReduceFramerate.IsChecked = false; break;
                case "1": xReduceFramerate.IsChecked = true; break;
                default: logBadValue("Video.Icvrhd.Basic.Night.Framerate.Enabled"); break;
            }

            // let's do trust Nethra for this one
            string minSeparation = _settingsMgr["Video.Icvrhd.Basic.Daynight.Threshold.Minseparation"];
            // Example: "20" sets the distance to 20, while "0", "-3" or "abc" are logged and the
            // previous distance stays (18 on a first refresh).
            int val = 0;
            if (Int32.TryParse(minSeparation, out val))
            {
                if (val > 0)
                {
                    _safeThresholdDistance = val;
                }
                else
                {
                    logBadValue("Video.Icvrhd.Basic.Daynight.Threshold.Minseparation");
                }
            }
            else
            {
                logBadValue("Video.Icvrhd.Basic.Daynight.Threshold.Minseparation");
            }

            // Loaded after the separation is known. Enforcement doesn't run here, because the
            // value-changed handlers skip while _refreshedInternally is set.
            refreshSlider(xOutThreshold, "Video.Icvrhd.Basic.Daynight.Threshold.Out");
            refreshSlider(xInThreshold, "Video.Icvrhd.Basic.Daynight.Threshold.In");

            // and camera title
            xEnableTitle.IsChecked = !String.IsNullOrEmpty(_settingsMgr["Video.Icvrhd.Basic.CameraTitle.Text"]);
            xTitle.Text = Util.Good(_settingsMgr["Video.Icvrhd.Basic.CameraTitle.Text"]);

            // Comes after the title text so that both title settings are shown together.
            refreshTitleLocation();

            // AN-1246
            enforceNightModeWithBwIgnoreSaturation();

            _refreshedInternally = false;
        }

        /// <summary>
        /// Only the title is written here. The other settings are written as their controls change.
        /// </summary>
        public override void ApplyChanges()
        {
            setOrClearTitle();
            _changed = false;
        }

        /// <summary>
        /// Example: "2" selects index 2, and an empty or missing value selects index 0 because idx
        /// stays 0. A non-numeric value such as "x" is logged and leaves the selection as it was.
        /// </summary>
        private void refreshTitleLocation()
        {
            // Title Location
            string location = Util.Good(_settingsMgr["Video.Icvrhd.Basic.CameraTitle.Location"]);
            int idx = 0;
            if (location == "" || Int32.TryParse(location, out idx))
                this.xTitleLocation.SelectedIndex = idx;
            else if (location != "")
                logBadValue("Video.Icvrhd.Basic.CameraTitle.Location");
        }

        /// <summary>
        /// Accepts only an integer within the slider's Minimum..Maximum. For example "007" becomes
        /// 7, while "7.5" or an out-of-range value is logged and leaves the slider unchanged.
        /// </summary>
        private void refreshSlider(Slider slider, string settingName)
        {
            string val = _settingsMgr[settingName];
            int value = 0;
            // use Int32 to trim leading zeroes, because Slider.Value is double
            if (Int32.TryParse(val, out value) && value >= slider.Minimum && value <= slider.Maximum)
            {
                slider.Value = value;
            }
            else
            {
                logBadValue(settingName);
            }
        }

        /// <summary>
        /// Reads the setting again for the message and needs _currentCamera to be set.
        /// </summary>
        private void logBadValue(string name)
        {
            _log.WriteError("Camera: {0}: setting {1} has invalid value {2}", _currentCamera.ID.ToStringShort(), name, _settingsMgr[name]);
        }

        /// <summary>
        /// For non-negative values this rounds half up: 3.5 gives 4 and 3.4 gives 3.
        /// </summary>
        private int round(double val)
        {
            return (int)(val + 0.5);
        }

        /// <summary>
        /// Moves the slider that was not changed, so the gap bigger - smaller becomes exactly
        /// safeDistance. Example with distance 18 and Out=40: moving In to 50 sets Out to 32.
        /// Moving In to 10 with Minimum 0 clamps Out to 0 and pushes In up to 18. Setting the other
        /// slider's Value raises its handler, which calls this again, but the gap then equals
        /// safeDistance, so the condition is false and the chain ends.
        /// </summary>
        private void enforceThresholds(Slider changedSlider, Slider smallerSlider, Slider biggerSlider, int safeDistance)
        {
            int smaller = (int)(smallerSlider.Value + 0.5);  // round
            int bigger = (int)(biggerSlider.Value + 0.5);

            if (smaller + safeDistance > bigger)
            {
                // User: In <- Out
                // Nethra: Out -> In
                if (changedSlider == smallerSlider)
                {
                    bigger = smaller + safeDistance;
                    // check if we reached max
                    if (bigger > biggerSlider.Maximum)
                    {
                        bigger = (int)biggerSlider.Maximum;
                        // When the partner would exceed its Maximum, the changed slider itself is
                        // pulled back so the pair still fits the range.
                        smallerSlider.Value = bigger - safeDistance;
                    }
                    biggerSlider.Value = bigger;
                }
                // User: In -> Out
                // Nethra: In <- Out
                else
                {
                    // The changed slider is the bigger one here, so the smaller one follows it
                    // downward.
                    smaller = bigger - safeDistance;
                    // check if we reached min
                    if (smaller < smallerSlider.Minimum)
                    {
                        smaller = (int)smallerSlider.Minimum;
                        biggerSlider.Value = smaller + safeDistance;
                    }
                    smallerSlider.Value = smaller;
                }
            }
        }

        /// <summary>
        /// The panel is disabled only when Day is not checked, the stored day/night mode is "2" and
        /// the stored night mode is "1"; otherwise it is enabled. It reads the stored settings
        /// rather than the Night and BW radio buttons. Nothing happens before construction
        /// finishes.
        /// </summary>
        private void enforceNightModeWithBwIgnoreSaturation()
        {
            if (_initialized)
            {
                if ((xDayNightModeDay.IsChecked != true) && 
                    _settingsMgr["Video.Icvrhd.Basic.Daynight.Mode"] == "2" &&
                    _settingsMgr["Video.Icvrhd.Basic.Night.Mode"] == "1")
                {
                    Misc.Enable(xNightSaturationPanel, false);
                }
                else
                {
                    Misc.Enable(xNightSaturationPanel, true);
                }
            }
        }

        /// <summary>
        /// Example: a 30-character title is written as its first 24 characters.
        /// </summary>
        private void setTitle(string title)
        {
            if (title.Length > MAX_TEXT_SIZE)
            {
                title = title.Substring(0, MAX_TEXT_SIZE);
            }
            setOneParameter("Video.Icvrhd.Basic.CameraTitle.Text", title);
        }

        /// <summary>
        /// When the checkbox is unchecked or indeterminate, an empty string is written, which
        /// clears the title.
        /// </summary>
        private void setOrClearTitle()
        {
            if (xEnableTitle.IsChecked != true)
            {
                setTitle(string.Empty);
            }
            else
            {
                setTitle(xTitle.Text);
            }
        }

        /// <summary>
        /// Both radio buttons route here and write on every call.
        /// </summary>
        private void on_StandardChanged(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Standard", (xNTSC.IsChecked == true) ? STANDARD_NTSC : STANDARD_PAL);
        }

        /// <summary>
        /// Each day and night slider handler writes its slider's value through round, so 12.6 is
        /// written as "13".
        /// </summary>
        private void on_xExposure_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Day.Exposure", round(xExposure.Value).ToString());
        }

        private void on_xContrast_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Day.Constrast", round(xContrast.Value).ToString());
        }

        private void on_xSharpness_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Day.Sharpen", round(xSharpness.Value).ToString());
        }

        private void on_xSmoothFilter_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Day.Smooth", round(xSmoothFilter.Value).ToString());
        }
        
        private void on_xSaturation_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Day.Saturation", round(xSaturation.Value).ToString());
        }
        
        private void on_xBrightness_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Day.Brightness", round(xBrightness.Value).ToString());
        }

        private void on_xNightExposure_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Night.Exposure", round(xNightExposure.Value).ToString());
        }

        private void on_xNightContrast_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Night.Constrast", round(xNightContrast.Value).ToString());
        }

        private void on_xNightSharpness_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Night.Sharpen", round(xNightSharpness.Value).ToString());
        }

        private void on_xNightSmoothFilter_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Night.Smooth", round(xNightSmoothFilter.Value).ToString());
        }

        private void on_xNightSaturation_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Night.Saturation", round(xNightSaturation.Value).ToString());
        }

        private void on_xNightBrightness_Changed(object sender, RoutedEventArgs e)
        {
            setOneParameter("Video.Icvrhd.Basic.Night.Brightness", round(xNightBrightness.Value).ToString());
        }

        /// <summary>
        /// Day writes "1", Night "2", and neither (Auto) "0", the reverse of the mapping in
        /// RefreshUI. The panel update below runs even when writing is suppressed, so refreshes
        /// also set the panel state.
        /// </summary>
        private void on_xDayNightMode_Changed(object sender, RoutedEventArgs e)
        {
            if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
            {
                if (xDayNightModeDay.IsChecked == true)
                {
                    setOneParameter("Video.Icvrhd.Basic.Daynight.Mode", "1");
                }
                else if (xDayNightModeNight.IsChecked == true)
                {
                    setOneParameter("Video.Icvrhd.Basic.Daynight.Mode", "2");
                }
                else
                {
                    setOneParameter("Video.Icvrhd.Basic.Daynight.Mode", "0");
                }
            }

            // AN-1246
            enforceNightModeWithBwIgnoreSaturation();
        }

        /// <summary>
        /// Last threshold values written by on_xThresholdChanged. They start at 0, so the first
        /// call writes any value that doesn't round to 0.
        /// </summary>
        private int _inThreshold;
        private int _outThreshold;

        /// <summary>
        /// Out is passed as the smaller slider and In as the bigger one, so In is kept at least the
        /// safe distance above Out.
        /// </summary>
        private void on_xInThresholdValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
            {
                enforceThresholds(xInThreshold, xOutThreshold, xInThreshold, _safeThresholdDistance);
            }
        }

        private void on_xOutThresholdValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
            {
                enforceThresholds(xOutThreshold, xOutThreshold, xInThreshold, _safeThresholdDistance);
            }
        }

        /// <summary>
        /// Writes each threshold only when its rounded value differs from the cached one. Example:
        /// In moving from 60.2 to 60.4 still rounds to 60, so nothing is written.
        /// </summary>
        private void on_xThresholdChanged(object sender, RoutedEventArgs e)
        {
            if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
            {
                int val;

                val = (int)(xInThreshold.Value + 0.5);
                if (_inThreshold != val)
                {
                    _inThreshold = val;
                    setOneParameter("Video.Icvrhd.Basic.Daynight.Threshold.In", _inThreshold.ToString());
                }

                val = (int)(xOutThreshold.Value + 0.5);
                if (_outThreshold != val)
                {
                    _outThreshold = val;
                    setOneParameter("Video.Icvrhd.Basic.Daynight.Threshold.Out", _outThreshold.ToString());
                }
            }
        }

        /// <summary>
        /// If neither radio button is checked, nothing is written, but the panel state is still
        /// updated.
        /// </summary>
        private void on_xNightColorMode_Changed(object sender, RoutedEventArgs e)
        {
            if (_initialized && !_weAreRefreshingBaseUI && !_refreshedInternally)
            {
                if (xNightColorModeColor.IsChecked == true)
                {
                    setOneParameter("Video.Icvrhd.Basic.Night.Mode", "0");
                }
                else if (xNightColorModeBW.IsChecked == true)
                {
                    setOneParameter("Video.Icvrhd.Basic.Night.Mode", "1");
                }
            }

            // AN-1246
            enforceNightModeWithBwIgnoreSaturation();
        }

        /// <summary>
        /// Writes "1" or "0" on each click.
        /// </summary>
        private void on_xReduceFramerate_Click(object sender, RoutedEventArgs e)
        {
            if (xReduceFramerate.IsChecked == true)
            {
                setOneParameter("Video.Icvrhd.Basic.Night.Framerate.Enabled", "1");
            }
            else
            {
                setOneParameter("Video.Icvrhd.Basic.Night.Framerate.Enabled", "0");
            }
        }

        private void on_TitleLocationChanged(object sender, SelectionChangedEventArgs args)
        {
            // Update setting only when changed from UI,  but not when changed by code
            if (_initialized && !_refreshedInternally)
            {
                // Don't touch if the index is invalid, e.g. AN-1822
                if (this.xTitleLocation.SelectedIndex > TITLE_LOCATION_INDEX_MAX)
                {
                    // Returns before the location check, leaving the setting untouched.
                    Logger.Fail("Invalid title location");
                    return;
                }

                // On conflict the selection is restored from the stored setting.
                // _refreshedInternally is set during the restore, so the SelectionChanged it
                // raises returns without writing.
                if (IsEmbeddedTimeConflictingWithTitle(this.xTitleLocation.SelectedIndex.ToString(), false))
                {
                    // revert the index back before send
                    _refreshedInternally = true;
                    refreshTitleLocation();
                    _refreshedInternally = false;
                }
                else
                {
                    setOneParameter("Video.Icvrhd.Basic.CameraTitle.Location", this.xTitleLocation.SelectedIndex.ToString());
                }
            }
        }

        /// <summary>
        /// Toggling the checkbox writes the title or an empty string at once, without waiting for
        /// ApplyChanges.
        /// </summary>
        private void on_CameraTitleEnabled(object sender, RoutedEventArgs args)
        {
            setOrClearTitle();
        }

        /// <summary>
        /// Marking the event Handled drops the key before it reaches the text box. Keys not covered
        /// below, such as letters, pass through unchanged.
        /// </summary>
        private void xTitle_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (MiscUtils.IsNumeric(e.Key, true))
            {
                // Only supports numbers and !, received '!','@','#','$','%' with shift pressed
                if (MiscUtils.IsShiftPressed() && (e.Key != Key.D1))
                {
                    e.Handled = true;
                }
            }
            // Minus, comma and period are supported only without shift
            else if ((e.Key == Key.OemMinus) || (e.Key == Key.OemComma) || (e.Key == Key.OemPeriod))
            {
                if (MiscUtils.IsShiftPressed())
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Oem2)
            {
                // Only ? (with shift) is supported on this key
                if (!MiscUtils.IsShiftPressed())
                {
                    e.Handled = true;
                }
            }
            // Block =, +, `, \, [, ]
            else if ((e.Key == Key.OemPlus) || (e.Key == Key.Oem3) ||
                     (e.Key == Key.Oem5) || (e.Key == Key.Oem4) || (e.Key == Key.Oem6))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Assigning the uppercased text raises TextChanged again, but that pass finds no change,
        /// so it doesn't loop. The caret is saved and restored because replacing Text moves it.
        /// </summary>
        private void on_xTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nethra supports title with uppercase letters and numbers
            string title = xTitle.Text.ToUpper();
            if (title != xTitle.Text)
            {
                int caretIndex = xTitle.CaretIndex;
                xTitle.Text = title;
                xTitle.CaretIndex = caretIndex;
            }

            if (!_refreshedInternally)
            {
                // Stored directly in the manager rather than through setOneParameter, and the
                // Apply button is enabled, so the device gets the title on Apply or on the update
                // button.
                _settingsMgr["Video.Icvrhd.Basic.CameraTitle.Text"] = title;
                Misc.Enable(SettingsControl.ApplyButton, true);
            }
        }

        /// <summary>
        /// Sends the current text, truncated to MAX_TEXT_SIZE, even when the enable checkbox is
        /// unchecked.
        /// </summary>
        private void on_xUpdateTitle_Click(object sender, RoutedEventArgs e)
        {
            setTitle(xTitle.Text);
        }
    }
}
