/*
 * Shows a camera's advanced video settings on a settings page and writes the user's changes back
 * as string values. The constructor registers the setting names the page depends on. RefreshUI
 * reads each value from _settingsMgr and maps it to a radio button, list item or slider position,
 * logging any value it cannot map. Each event handler does the reverse, turning the chosen control
 * back into its code and passing it to setOneParameter under the same setting name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls {
    public partial class CameraImageSpecial : SettingsControl {

        /// <summary>
        /// _initialized stays false while the markup loads and the setting names are registered,
        /// and becomes true only once construction has finished.
        /// </summary>
        public CameraImageSpecial() {
            _initialized = false;
            InitializeComponent();

            // Set the settings names that this page cares about
            List<string> settingNames = SettingNames;
            settingNames.Add("Video.Pixim.Advanced.Detail.Boost.Enabled");
            settingNames.Add("Video.Pixim.Advanced.Range.Mode");
            settingNames.Add("Video.Pixim.Advanced.NoiseReduction");
            settingNames.Add("Video.Pixim.Advanced.Resolution");
            settingNames.Add("Video.Pixim.Advanced.Sharpness.Bias");
            settingNames.Add("Video.Pixim.Advanced.Sharpness.Control");
            settingNames.Add("Video.Pixim.Advanced.Sharpness.Extend");
            settingNames.Add("Video.Pixim.Advanced.Shutter.Limit");
            settingNames.Add("Video.Pixim.Advanced.Whitebalance.Mode");

            // The page name is a localized text looked up by the key "VideoPage".
            _pageName = TelviTec.FusionView.Resources.UIText.Get("VideoPage");

            _initialized = true;
        }

        // Identifies the actual element that controls get added to
        override protected Panel ControlsRoot {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// _refreshedInternally is true for the whole body, from before the base refresh until
        /// every control has been set, so it covers the selection and check changes this method
        /// causes.
        /// </summary>
        public override void RefreshUI() {
            _refreshedInternally = true;
            base.RefreshUI();

            // On a Seawolf camera these controls are collapsed, but their values are still loaded
            // below. Nothing here makes them visible again.
            if (_settingsMgr.IsSeawolf) {
                xResolutionPanel.Visibility = Visibility.Collapsed;
                xDetailBoost.Visibility     = Visibility.Collapsed;
                xNoiseReduction.Visibility  = Visibility.Collapsed;
                xSharpnessControl.Visibility = Visibility.Collapsed;
                xSharpnessPanel.Visibility   = Visibility.Collapsed;
                xSharpnessExtend.Visibility  = Visibility.Collapsed;
            }

            // Only "1" counts as enabled, so any other value, including a missing one, checks the
            // Off button.
            xDetailBoostOn.IsChecked  = _settingsMgr["Video.Pixim.Advanced.Detail.Boost.Enabled"] == "1";
            xDetailBoostOff.IsChecked = _settingsMgr["Video.Pixim.Advanced.Detail.Boost.Enabled"] != "1";

            {
                // Range mode is the one setting parsed as a number. If parsing fails, val stays 0,
                // the bad value is logged, and Normal is still selected.
                string str = _settingsMgr["Video.Pixim.Advanced.Range.Mode"];
                int val = 0;
                if (!int.TryParse(str, out val)) {
                    logBadValue("Video.Pixim.Advanced.Range.Mode");
                }
                // Only 1 and 3 have their own cases. 2, 0 and any other number all select Normal,
                // which on write-back is stored as "2".
                switch (val) {
                    case 1: // Low
                        xRangeControl.SelectedItem = xRangeControlLow;
                        break;
                    case 3: // High
                        xRangeControl.SelectedItem = xRangeControlHigh;
                        break;
                    default:
                        xRangeControl.SelectedItem = xRangeControlNormal;
                        break;
                }
            }

            // Noise reduction uses "2" for on and "1" for off. Any other value is logged and
            // leaves both buttons as they were.
            switch (_settingsMgr["Video.Pixim.Advanced.NoiseReduction"]) {
                case "2":
                    xNoiseReductionOn.IsChecked = true;
                    break;
                case "1":
                    xNoiseReductionOff.IsChecked = true;
                    break;
                default:
                    logBadValue("Video.Pixim.Advanced.NoiseReduction");
                    break;
            }

            // In this and the following switches, an unknown value is only logged and leaves the
            // previous selection showing.
            switch (_settingsMgr["Video.Pixim.Advanced.Resolution"]) {
                case "0":
                    xResolution.SelectedItem = xResolutionNormal;
                    break;
                case "1":
                    xResolution.SelectedItem = xResolutionHigh;
                    break;
                case "2":
                    xResolution.SelectedItem = xResolutionCbarHigh;
                    break;
                case "3":
                    xResolution.SelectedItem = xResolutionCbarNormal;
                    break;
                default:
                    logBadValue("Video.Pixim.Advanced.Resolution");
                    break;
            }

            {
                // The bias is used only if it parses and lies within the slider's Minimum and
                // Maximum. For example, with a slider range of 0 to 10, "7" moves the slider,
                // while "12" or "abc" is logged and leaves it where it was.
                string str = _settingsMgr["Video.Pixim.Advanced.Sharpness.Bias"];
                int val = 0;
                if (int.TryParse(str, out val) && val >= xSharpness.Minimum && val <= xSharpness.Maximum) {
                    xSharpness.Value = val;
                } else {
                    logBadValue("Video.Pixim.Advanced.Sharpness.Bias");
                }
            }

            switch (_settingsMgr["Video.Pixim.Advanced.Sharpness.Control"]) {
                case "0":
                    xSharpnessControlAuto.IsChecked = true;
                    break;
                case "1":
                    xSharpnessControlCustom.IsChecked = true;
                    break;
                default:
                    logBadValue("Video.Pixim.Advanced.Sharpness.Control");
                    break;
            }

            switch (_settingsMgr["Video.Pixim.Advanced.Sharpness.Extend"]) {
                case "0":
                    xSharpXtend.SelectedItem = xSharpXtendNone;
                    break;
                case "1":
                    xSharpXtend.SelectedItem = xSharpXtend2X;
                    break;
                case "2":
                    xSharpXtend.SelectedItem = xSharpXtend4X;
                    break;
                case "3":
                    xSharpXtend.SelectedItem = xSharpXtend8X;
                    break;
                default:
                    logBadValue("Video.Pixim.Advanced.Sharpness.Extend");
                    break;
            }

            // Codes "0" to "5" map in order to Off, 2X, 4X, 8X, 16X and 32X.
            switch (_settingsMgr["Video.Pixim.Advanced.Shutter.Limit"]) {
                case "0":
                    xShutterLimit.SelectedItem = xShutterLimitOff;
                    break;
                case "1":
                    xShutterLimit.SelectedItem = xShutterLimit2X;
                    break;
                case "2":
                    xShutterLimit.SelectedItem = xShutterLimit4X;
                    break;
                case "3":
                    xShutterLimit.SelectedItem = xShutterLimit8X;
                    break;
                case "4":
                    xShutterLimit.SelectedItem = xShutterLimit16X;
                    break;
                case "5":
                    xShutterLimit.SelectedItem = xShutterLimit32X;
                    break;
                default:
                    logBadValue("Video.Pixim.Advanced.Shutter.Limit");
                    break;
            }

            // The white balance codes are not contiguous: 1, 2, 3, 5 and 6 map to items, while 4
            // and any other value fall to the log.
            switch (_settingsMgr["Video.Pixim.Advanced.Whitebalance.Mode"]) {
                case "1":
                    xWhiteBalance.SelectedItem = xWhiteBalanceAtwXtnd;
                    break;
                case "2":
                    xWhiteBalance.SelectedItem = xWhiteBalanceAwb;
                    break;
                case "3":
                    xWhiteBalance.SelectedItem = xWhiteBalanceManual;
                    break;
                case "5":
                    xWhiteBalance.SelectedItem = xWhiteBalanceAtwNormal;
                    break;
                case "6":
                    xWhiteBalance.SelectedItem = xWhiteBalanceAtwDeSat;
                    break;
                default:
                    logBadValue("Video.Pixim.Advanced.Whitebalance.Mode");
                    break;
            }

            // Cleared only after every setting has been applied to its control.
            _refreshedInternally = false;
        }

        /// <summary>
        /// Logs the camera's short ID, the setting name and the raw value as currently held by
        /// _settingsMgr. The camera object must be a TreeNodeObject for the cast to succeed.
        /// </summary>
        void logBadValue(string name) {
            _log.WriteError("Camera: {0}: setting {1} has invalid value {2}",
                ((TreeNodeObject)_settingsMgr.Camera).ID.ToStringShort(), name, _settingsMgr[name]);
        }

        /// <summary>
        /// The if/else chain mirrors the codes in RefreshUI. If the selection matches none of the
        /// four items, nothing is written.
        /// </summary>
        void on_xResolution_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (xResolution.SelectedItem == xResolutionNormal) {
                setOneParameter("Video.Pixim.Advanced.Resolution", "0");
            } else if (xResolution.SelectedItem == xResolutionHigh) {
                setOneParameter("Video.Pixim.Advanced.Resolution", "1");
            } else if (xResolution.SelectedItem == xResolutionCbarHigh) {
                setOneParameter("Video.Pixim.Advanced.Resolution", "2");
            } else if (xResolution.SelectedItem == xResolutionCbarNormal) {
                setOneParameter("Video.Pixim.Advanced.Resolution", "3");
            }
        }

        /// <summary>
        /// IsChecked is nullable; null or false both write "0", so only an explicit check of the On
        /// button writes "1".
        /// </summary>
        void on_xDetailBoost_Changed(object sender, RoutedEventArgs e) {
            if (xDetailBoostOn.IsChecked.HasValue && xDetailBoostOn.IsChecked.Value) {
                setOneParameter("Video.Pixim.Advanced.Detail.Boost.Enabled", "1");
            } else {
                setOneParameter("Video.Pixim.Advanced.Detail.Boost.Enabled", "0");
            }
        }

        /// <summary>
        /// Writes "2" only when the On button is explicitly checked; every other state writes "1",
        /// matching the read side's codes.
        /// </summary>
        void on_xNoiseReduction_Changed(object sender, RoutedEventArgs e) {
            if (xNoiseReductionOn.IsChecked.HasValue && xNoiseReductionOn.IsChecked.Value) {
                setOneParameter("Video.Pixim.Advanced.NoiseReduction", "2");
            } else {
                setOneParameter("Video.Pixim.Advanced.NoiseReduction", "1");
            }
        }

        /// <summary>
        /// Auto writes "0"; any state where Auto is not checked, including null, writes "1" for
        /// Custom.
        /// </summary>
        void on_xSharpnessControl_Changed(object sender, RoutedEventArgs e) {
            if (xSharpnessControlAuto.IsChecked.HasValue && xSharpnessControlAuto.IsChecked.Value) {
                setOneParameter("Video.Pixim.Advanced.Sharpness.Control", "0");
            } else {
                setOneParameter("Video.Pixim.Advanced.Sharpness.Control", "1");
            }
        }

        /// <summary>
        /// The cast truncates toward zero, so a slider value of 3.7 is written as "3".
        /// Concatenating with "" produces the decimal string.
        /// </summary>
        void on_xSharpness_Changed(object sender, RoutedEventArgs e) {
            int val = (int)xSharpness.Value;
            setOneParameter("Video.Pixim.Advanced.Sharpness.Bias", val + "");
        }

        /// <summary>
        /// Only the four known items write a code; any other selection writes nothing.
        /// </summary>
        void on_xSharpXtend_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (xSharpXtend.SelectedItem == xSharpXtendNone) {
                setOneParameter("Video.Pixim.Advanced.Sharpness.Extend", "0");
            } else if (xSharpXtend.SelectedItem == xSharpXtend2X) {
                setOneParameter("Video.Pixim.Advanced.Sharpness.Extend", "1");
            } else if (xSharpXtend.SelectedItem == xSharpXtend4X) {
                setOneParameter("Video.Pixim.Advanced.Sharpness.Extend", "2");
            } else if (xSharpXtend.SelectedItem == xSharpXtend8X) {
                setOneParameter("Video.Pixim.Advanced.Sharpness.Extend", "3");
            }
        }

        /// <summary>
        /// Each item writes its position in the list: Off is "0" and 32X is "5", the same codes
        /// RefreshUI reads.
        /// </summary>
        void on_xShutterLimit_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (xShutterLimit.SelectedItem == xShutterLimitOff) {
                setOneParameter("Video.Pixim.Advanced.Shutter.Limit", "0");
            } else if (xShutterLimit.SelectedItem == xShutterLimit2X) {
                setOneParameter("Video.Pixim.Advanced.Shutter.Limit", "1");
            } else if (xShutterLimit.SelectedItem == xShutterLimit4X) {
                setOneParameter("Video.Pixim.Advanced.Shutter.Limit", "2");
            } else if (xShutterLimit.SelectedItem == xShutterLimit8X) {
                setOneParameter("Video.Pixim.Advanced.Shutter.Limit", "3");
            } else if (xShutterLimit.SelectedItem == xShutterLimit16X) {
                setOneParameter("Video.Pixim.Advanced.Shutter.Limit", "4");
            } else if (xShutterLimit.SelectedItem == xShutterLimit32X) {
                setOneParameter("Video.Pixim.Advanced.Shutter.Limit", "5");
            }
        }

        /// <summary>
        /// Unlike the other selection handlers, this one has a final else instead of a last
        /// equality test. Any selection other than Low or Normal, High included, writes "3".
        /// </summary>
        void on_xRangeControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (xRangeControl.SelectedItem == xRangeControlLow) {
                setOneParameter("Video.Pixim.Advanced.Range.Mode", "1");
            } else if (xRangeControl.SelectedItem == xRangeControlNormal) {
                setOneParameter("Video.Pixim.Advanced.Range.Mode", "2");
            } else {
                setOneParameter("Video.Pixim.Advanced.Range.Mode", "3");
            }
        }

        /// <summary>
        /// Writes the same non-contiguous codes that RefreshUI reads. A selection matching none of
        /// the five items writes nothing.
        /// </summary>
        void on_xWhiteBalance_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (xWhiteBalance.SelectedItem == xWhiteBalanceAtwXtnd) {
                setOneParameter("Video.Pixim.Advanced.Whitebalance.Mode", "1");
            } else if (xWhiteBalance.SelectedItem == xWhiteBalanceAwb) {
                setOneParameter("Video.Pixim.Advanced.Whitebalance.Mode", "2");
            } else if (xWhiteBalance.SelectedItem == xWhiteBalanceManual) {
                setOneParameter("Video.Pixim.Advanced.Whitebalance.Mode", "3");
            } else if (xWhiteBalance.SelectedItem == xWhiteBalanceAtwNormal) {
                setOneParameter("Video.Pixim.Advanced.Whitebalance.Mode", "5");
            } else if (xWhiteBalance.SelectedItem == xWhiteBalanceAtwDeSat) {
                setOneParameter("Video.Pixim.Advanced.Whitebalance.Mode", "6");
            }
        }
    }
}
