/*
 * Edits a camera's alarm input and output settings through two layouts chosen by whether the
 * current camera is a video server. For a video server, four input and five output AlarmIOSetting
 * controls plus a 4×5 grid of checkboxes are loaded from and written back to indexed keys built
 * with SuffixedName.Make. Otherwise the page uses the base class refresh plus explicit handling of
 * the Output1 mode radio buttons, the momentary duration and a health-monitoring option that takes
 * over the output. Durations are shown in seconds and stored in milliseconds, and every handler
 * that writes a setting then calls UpdateChangedStatus.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using static TelviTec.FusionView.UILogic.PsiaSettingsProvider;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraIO : SettingsControl
    {
        /// <summary>
        /// Gathers the XAML-named controls into arrays so that array position i matches the index
        /// suffix used for the settings keys, and gives the single-camera controls their setting
        /// names through Tag.
        /// </summary>
        public CameraIO()
        {
            InitializeComponent();

            Background = Brushes.Transparent;

            _input = new AlarmIOSetting[] {xI1, xI2, xI3, xI4};
            _output = new AlarmIOSetting[] {xO1, xO2, xO3, xO4, xO5};
            // Rows are cameras 0 to 3 and columns are outputs 1 to 5; RefreshUI and
            // on_EnableIO_Click both walk this fixed 4×5 shape.
            _check = new CheckBox[4, 5] {
                {xCamera0Output1, xCamera0Output2, xCamera0Output3, xCamera0Output4, xCamera0Output5},
                {xCamera1Output1, xCamera1Output2, xCamera1Output3, xCamera1Output4, xCamera1Output5},
                {xCamera2Output1, xCamera2Output2, xCamera2Output3, xCamera2Output4, xCamera2Output5},
                {xCamera3Output1, xCamera3Output2, xCamera3Output3, xCamera3Output4, xCamera3Output5}
            };
            // Each pair of radio buttons shares one setting name, with the second control of the
            // pair carrying it prefixed by "!".
            rbAlarmInput1ActiveHigh.Tag = "Alarm.Input1.ActiveMode";
            rbAlarmInput1ActiveLow.Tag  = "!Alarm.Input1.ActiveMode";
            rbAlarmInput2ActiveHigh.Tag = "Alarm.Input2.ActiveMode";
            rbAlarmInput2ActiveLow.Tag  = "!Alarm.Input2.ActiveMode";
            rbAlarmOutput1ActiveHigh.Tag        = "Alarm.Output1.ActiveMode";
            rbAlarmOutput1ActiveLow.Tag         = "!Alarm.Output1.ActiveMode";
            xAlarmInput1ModeAutomatic.Tag = "!Alarm.Input1.Mode";
            xAlarmInput1ModeLatched.Tag   = "Alarm.Input1.Mode";
            xAlarmInput2ModeAutomatic.Tag = "!Alarm.Input2.Mode";
            xAlarmInput2ModeLatched.Tag   = "Alarm.Input2.Mode";
            tbDuration.Tag = "Alarm.Output1.Momentary.Duration";
            xAlarmInput1Name.Tag = "Alarm.Input1.Name";
            xAlarmInput2Name.Tag = "Alarm.Input2.Name";
            xAlarmOutputName.Tag = "Alarm.Output1.Name";
            xEnableManualOutput.Tag = "Alarm.Output1.ManualActivate.Enable";
            
            // The Output1 mode has no Tag; it is driven by these click handlers and by RefreshUI,
            // and its name is still added to SettingNames.
            rbAlarmOutputModeMomentary.Click += on_rbAlarmOutputModeMomentary_Click;
            rbAlarmOutputModeFollowing.Click += on_rbAlarmOutputModeFollowing_Click;
            SettingNames.Add("Alarm.Output1.Mode");
            
            _pageName = UIText.Get("IOPage");
            _initialized = true;
        }
        
        /// <summary>
        /// Picks the layout from IsVideoServer, fills its controls from _settingsMgr, and in the
        /// video-server branch attaches the change handlers that write edits back.
        /// </summary>
        public override void RefreshUI()
        {
            if (_currentCamera.IsVideoServer)
            {
                xVsLayoutRoot.Visibility = Visibility.Visible;
                xNonVsLayoutRoot.Visibility = Visibility.Collapsed;
                fillFamily();
                
                for (int i = 0; i < _input.Length; ++i)
                {
                    _input[i].AlarmIOName = _settingsMgr[SuffixedName.Make("Alarm.Input.Name", i.ToString())];
                    string mode = _settingsMgr[SuffixedName.Make("Alarm.Input.ActiveMode", i.ToString())];
                    // Only "1" and "0" are recognised; any other stored value leaves the control's
                    // current IsNormallyOpen untouched.
                    if (mode == "1")
                    {
                        _input[i].IsNormallyOpen = true;
                    }
                    else if (mode == "0")
                    {
                        _input[i].IsNormallyOpen = false;
                    }
                }
                
                // These labels head the manual-activation grid columns and echo the output names;
                // on_EventAlarmOutputNameChanged keeps them in step afterwards.
                TextBlock[] outputs = {xManualName1, xManualName2, xManualName3, xManualName4, xManualName5};
                for (int i = 0; i < _output.Length; ++i)
                {
                    _output[i].AlarmIOName = _settingsMgr[SuffixedName.Make("Alarm.Output.Name", i.ToString())];
                    outputs[i].Text = _output[i].AlarmIOName;
                    
                    string mode = _settingsMgr[SuffixedName.Make("Alarm.Output.ActiveMode", i.ToString())];
                    if (mode == "1")
                    {
                        _output[i].IsNormallyOpen = true;
                    }
                    else if (mode == "0")
                    {
                        _output[i].IsNormallyOpen = false;
                    }
                    
                    string behavior = _settingsMgr[SuffixedName.Make("Alarm.Output.Mode", i.ToString())];
                    // Only "0" counts as momentary, so an empty or unknown mode shows as
                    // non-momentary.
                    _output[i].IsMomentary = (behavior == "0");
                    
                    string duration = _settingsMgr[SuffixedName.Make("Alarm.Output.Momentary.Duration", i.ToString())];
                    // Milliseconds become whole seconds, e.g. "5000" gives 5, while "500" gives 0,
                    // which is below MIN_DURATION and becomes DEFAULT_DURATION (2); here the
                    // corrected value is only shown, not written back.
                    int iduration = Util.ParseIntNeutral(duration) / 1000;
                    if (iduration < MIN_DURATION)
                    {
                        iduration = DEFAULT_DURATION;
                    }
                    _output[i].Duration = iduration;
                }
                
                string usageMatrixString = _settingsMgr["Alarm.Output.ManualActivate.Enable"];
                // If the stored XML cannot be turned into an IOUsageMatrix, the result is null and
                // the checkboxes keep whatever state they already had.
                IOUsageMatrix usageMatrix = Util.DeserializeObjectFromXmlString(usageMatrixString, typeof(IOUsageMatrix), false) as IOUsageMatrix;
                if (usageMatrix != null)
                {
                    for (int y = 0; y < 4; ++y)
                    {
                        for (int x = 0; x < 5; ++x)
                        {
                            _check[y, x].IsChecked = usageMatrix.Check[y][x];
                        }
                    }
                }

                // Each change handler writes back under the same suffixed key its field was read
                // from above.
                for (int i = 0; i < _input.Length; ++i)
                {
                    _input[i].EventAlarmIONameChanged += on_EventAlarmInputNameChanged;
                    _input[i].EventAlarmIOIsNormallyOpenChanged += on_EventAlarmInputIsNormallyOpenChanged;
                }

                for (int i = 0; i < _output.Length; ++i)
                {
                    _output[i].EventAlarmIONameChanged += on_EventAlarmOutputNameChanged;
                    _output[i].EventAlarmIOIsNormallyOpenChanged += on_EventAlarmOutputIsNormallyOpenChanged;
                    _output[i].EventAlarmIOIsMomentaryChanged += on_EventAlarmOutputIsMomentaryChanged;
                    _output[i].EventAlarmIODurationChanged += on_EventAlarmOutputDurationChanged;
                }
            }
            else
            {
                xVsLayoutRoot.Visibility = Visibility.Collapsed;
                xNonVsLayoutRoot.Visibility = Visibility.Visible;
                
                base.RefreshUI();
                // Starts from "not used for health, mode line enabled"; only mode "2" below flips
                // both, and an unrecognised mode leaves the radio buttons as they were.
                xUseAlarmOutputForHealthMonitoring.IsChecked = false;
                Misc.Enable(xAlarmOutputModeLine, true);
                string mode = _settingsMgr["Alarm.Output1.Mode"];
                if (mode == "0")
                {
                    rbAlarmOutputModeMomentary.IsChecked = true;
                    rbAlarmOutputModeFollowing.IsChecked = false;
                }
                else if (mode == "1")
                {
                    rbAlarmOutputModeMomentary.IsChecked = false;
                    rbAlarmOutputModeFollowing.IsChecked = true;
                }
                else if (mode == "2")
                {
                    rbAlarmOutputModeMomentary.IsChecked = false;
                    rbAlarmOutputModeFollowing.IsChecked = false;
                    Misc.Enable(xAlarmOutputModeLine, false);
                    xUseAlarmOutputForHealthMonitoring.IsChecked = true;
                }
                
                // An out-of-range duration is corrected and stored back in milliseconds, e.g. "0"
                // becomes 2 seconds and the setting becomes "2000".
                int newValue = Util.ParseIntNeutral(_settingsMgr["Alarm.Output1.Momentary.Duration"]) / 1000;
                if (newValue < MIN_DURATION)
                {
                    newValue = DEFAULT_DURATION;
                    _settingsMgr["Alarm.Output1.Momentary.Duration"] = (newValue * 1000).ToString();
                }
                tbDuration.Value = newValue;
                
                // The health option stays hidden unless the feature is turned on in Config or
                // DebugIni and the camera passes the IsVersion check against these bounds.
                this.xUseAlarmOutputForHealthMonitoring.Visibility = Visibility.Hidden;
                if (Config.SupportUsingAlarmOutputForHealthMonitoring || DebugIni.UseAlarmOutputForHealth)
                {
                    if (_settingsMgr.Camera != null && _settingsMgr.Camera.IsVersion("3.4.2", "3.99.99"))
                    {
                        this.xUseAlarmOutputForHealthMonitoring.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        
        protected override System.Windows.Controls.Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }
        
        /// <summary>
        /// Labels the grid rows with the names of up to four channel cameras; a null channel list
        /// or an unknown camera leaves that label's text unchanged.
        /// </summary>
        private void fillFamily()
        {
            List<TelviTec.WebServiceProxy.ServerViqID> sourceIDs = _currentCamera.ChannelIDs;
            TextBlock[] names = {xCamera0Name, xCamera1Name, xCamera2Name, xCamera3Name};
            if (sourceIDs != null)
            {
                for (int i = 0; i < sourceIDs.Count && i < 4; ++i)
                {
                    UICamera c = DataManager.GetInstance().FindCamera(sourceIDs[i]);
                    if (c != null)
                    {
                        names[i].Text = c.Name;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns Output1 to momentary mode ("0") in both settings and UI; callers are responsible
        /// for calling UpdateChangedStatus afterwards.
        /// </summary>
        private void resetAlarmOutputMode()
        {
            _settingsMgr["Alarm.Output1.Mode"] = "0";

            rbAlarmOutputModeMomentary.IsChecked = true;
            Misc.Enable(xAlarmOutputModeLine, true);
        }
        
        /// <summary>
        /// Stores the value only for user edits (not while _refreshedInternally is set) and only in
        /// momentary mode, converting seconds to milliseconds, e.g. 3 becomes "3000".
        /// </summary>
        private void on_DurationChanged(NumericUpDown sender, int newValue)
        {
            if (!_refreshedInternally)
            {
                if (rbAlarmOutputModeMomentary.IsChecked == true && rbAlarmOutputModeMomentary.IsChecked != null)
                {
                    _settingsMgr["Alarm.Output1.Momentary.Duration"] = (newValue*1000).ToString();
                    UpdateChangedStatus();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the whole matrix from all twenty checkboxes on any click, so the setting always
        /// holds the full grid as one serialized XML string.
        /// </summary>
        private void on_EnableIO_Click(object sender, RoutedEventArgs e)
        {
            IOUsageMatrix m = new IOUsageMatrix();
            for (int iRow = 0; iRow < 4; ++iRow)
            {
                for (int iCol = 0; iCol < 5; ++iCol)
                {
                    m.Check[iRow][iCol] = (_check[iRow, iCol].IsChecked == true);
                }
            }
            _settingsMgr["Alarm.Output.ManualActivate.Enable"] = Util.SerializeObjectToXmlString(m, false, false, null);
            UpdateChangedStatus();
        }

        private void on_EventAlarmInputNameChanged(int index, string name)
        {
            _settingsMgr[SuffixedName.Make("Alarm.Input.Name", index.ToString())] = name;
            UpdateChangedStatus();
        }
        
        /// <summary>
        /// true is stored as "1" and false as "0", the same mapping RefreshUI reads back.
        /// </summary>
        private void on_EventAlarmInputIsNormallyOpenChanged(int index, bool indeed)
        {
            _settingsMgr[SuffixedName.Make("Alarm.Input.ActiveMode", index.ToString())] = indeed?"1":"0";
            UpdateChangedStatus();
        }
        
        private void on_EventAlarmOutputNameChanged(int index, string name)
        {
            _settingsMgr[SuffixedName.Make("Alarm.Output.Name", index.ToString())] = name;
            UpdateChangedStatus();
            
            // Mirrors the new name into the matching grid column heading; an index outside 0 to 4
            // is stored but updates no label.
            switch(index)
            {
                case 0: xManualName1.Text = name; break;
                case 1: xManualName2.Text = name; break;
                case 2: xManualName3.Text = name; break;
                case 3: xManualName4.Text = name; break;
                case 4: xManualName5.Text = name; break;
            }
        }
        
        private void on_EventAlarmOutputIsNormallyOpenChanged(int index, bool indeed)
        {
            _settingsMgr[SuffixedName.Make("Alarm.Output.ActiveMode", index.ToString())] = indeed?"1":"0";
            UpdateChangedStatus();            
        }
        
        private void on_EventAlarmOutputIsMomentaryChanged(int index, bool indeed)
        {
            // The mapping is inverted relative to active mode: momentary is stored as "0",
            // non-momentary as "1".
            _settingsMgr[SuffixedName.Make("Alarm.Output.Mode", index.ToString())] = indeed?"0":"1";
            UpdateChangedStatus();            
        }

        private void on_EventAlarmOutputDurationChanged(int index, int duration)
        {
            // The control reports seconds; storage is milliseconds, e.g. 4 becomes "4000".
            _settingsMgr[SuffixedName.Make("Alarm.Output.Momentary.Duration", index.ToString())] = (duration*1000).ToString();
            UpdateChangedStatus();            
        }
        
        /// <summary>
        /// Selecting momentary also clears health monitoring, since mode "0" replaces the health
        /// mode "2"; UpdateChangedStatus runs even when the button ends up unchecked.
        /// </summary>
        private void on_rbAlarmOutputModeMomentary_Click(object sender, RoutedEventArgs e)
        {
            if (rbAlarmOutputModeMomentary.IsChecked == true && rbAlarmOutputModeMomentary.IsChecked != null)
            {
                _settingsMgr["Alarm.Output1.Mode"] = "0";
                this.xUseAlarmOutputForHealthMonitoring.IsChecked = false;
            }
            UpdateChangedStatus();
        }

        private void on_rbAlarmOutputModeFollowing_Click(object sender, RoutedEventArgs e)
        {
            if (rbAlarmOutputModeFollowing.IsChecked == true && rbAlarmOutputModeFollowing.IsChecked != null)
            {
                _settingsMgr["Alarm.Output1.Mode"] = "1";
                this.xUseAlarmOutputForHealthMonitoring.IsChecked = false;
            }
            UpdateChangedStatus();
        }

        /// <summary>
        /// Manual output and health monitoring exclude each other: turning manual output on clears
        /// the health box, re-enables the mode line and, if mode "2" is stored, resets the mode to
        /// momentary.
        /// </summary>
        private void on_EnableManualOutput_Click(object sender, RoutedEventArgs e)
        {
            if (xEnableManualOutput.IsChecked == true && xEnableManualOutput.IsChecked != null)
            {
                this.xUseAlarmOutputForHealthMonitoring.IsChecked = false;
                Misc.Enable(xAlarmOutputModeLine, true);
                if (_settingsMgr["Alarm.Output1.Mode"] == "2")
                {
                    resetAlarmOutputMode();
                }
            }
            UpdateChangedStatus();
        }

        /// <summary>
        /// Turning health monitoring on disables manual output and the mode line, stores mode "2"
        /// and forces the output to active low in both UI and settings ("0"); turning it off falls
        /// back to momentary mode.
        /// </summary>
        private void on_UseForHealth_Click(object sender, RoutedEventArgs e)
        {
            if (this.xUseAlarmOutputForHealthMonitoring.IsChecked == true && this.xUseAlarmOutputForHealthMonitoring.IsChecked != null)
            {
                this.xEnableManualOutput.IsChecked = false;
                _settingsMgr["Alarm.Output1.Mode"] = "2";
                Misc.Enable(xAlarmOutputModeLine, false);
                rbAlarmOutput1ActiveLow.IsChecked = true;
                _settingsMgr["Alarm.Output1.ActiveMode"] = "0";
            }
            else
            {
                resetAlarmOutputMode();
            }
            UpdateChangedStatus();
        }
        
        /// <summary>
        /// Duration bounds in seconds: any value below MIN_DURATION is replaced by DEFAULT_DURATION
        /// when loaded.
        /// </summary>
        private const int MIN_DURATION = 1;
        private const int DEFAULT_DURATION = 2;
        
        /// <summary>
        /// Filled once in the constructor; their positions are the indexes used in the suffixed
        /// setting names.
        /// </summary>
        AlarmIOSetting[] _input;
        AlarmIOSetting[] _output;
        CheckBox[,] _check;
    }
}
