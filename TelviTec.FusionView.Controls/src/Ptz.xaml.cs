using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Threading;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    public partial class Ptz : SettingsControl
    {
        private const double PREVIEW_LIVE_CAMERA_WIDTH = 704;
        private const double PREVIEW_LIVE_CAMERA_HEIGHT = 480;

        private const int             BAUDRATE_INDEX_0 = 0;
        private const int                       BAUDRATE_1 = 2400;
        private const int             BAUDRATE_INDEX_1 = 1;
        private const int                       BAUDRATE_2 = 4800;
        private const int             BAUDRATE_INDEX_2 = 2;
        private const int                       BAUDRATE_3 = 9600;
        private const int             BAUDRATE_INDEX_3 = 3;
        private const int                       BAUDRATE_4 = 19200;
        private const int             BAUDRATE_INDEX_MAX = 3;

        /// <summary>
        /// Values are minutes and the setting is stored in seconds. "Never" must stay the last
        /// entry, because RefreshUI and on_ReturnHomeTimeoutChanged find it as Items.Count - 1
        /// rather than by value.
        /// </summary>
        private static int[] _validHomeTimeouts = new int[] { 1, 3, 5, 15, 30, 60, HOME_TIMEOUT_NEVER };
        private const int             HOME_TIMEOUT_DEFAULT = 300;        // seconds
        private const int             HOME_TIMEOUT_NEVER = -1;
        private const int             HOME_TIMEOUT_INVALID = 0;
        private const int             HOME_PRESET_NUMBER = 1;

        /// <summary>
        /// Entries must stay in the same order as the baud rate ComboBox items in XAML, because the
        /// combo index is used directly as the array index.
        /// </summary>
        private int[]                 _baudRates = new int[4];
        private Key                   _pressedPtzKey = Key.None;  // contains last key press and is used to calculate if the direction key has been changed
        private List<ServerPtzPreset> _definedPresets = new List<ServerPtzPreset>();

        private bool _cameraMenuDisplayed = false;
        public bool CameraMenuDisplayed { get { return _cameraMenuDisplayed; } }

        private bool _pageWasOpen = false;
        private bool _cameraSupportsPresets = false;

        private DataManager _dm = DataManager.GetInstance();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();

        #region Setup

        /// <summary>
        /// Constructor of a Ptz Settings page
        /// </summary>
        public Ptz()
        {
            _baudRates[BAUDRATE_INDEX_0] = BAUDRATE_1;
            _baudRates[BAUDRATE_INDEX_1] = BAUDRATE_2;
            _baudRates[BAUDRATE_INDEX_2] = BAUDRATE_3;
            _baudRates[BAUDRATE_INDEX_3] = BAUDRATE_4;

            // While this flag is true, the change handlers skip writing to the settings, so
            // filling controls from code does not mark the page as changed.
            _refreshedInternally = true;

            InitializeComponent();

            // Setting this makes it so the entire settings content area is accessible, not just where there is non-transparent pixels
            this.Background = System.Windows.Media.Brushes.Transparent;

            // set all these widgets' "Tag" values to the settingsMgr key we will use
            this.xComboBaudRate.Tag = "PTZ.BaudRate";
            this.xComboHomeTimeout.Tag = "PTZ.HomeTimeout";
            this.x_cbHalfDuplex.Tag = "PTZ.HalfDuplex";
            this.xSerialId.Tag = "PTZ.SerialId";

            _pageName = UIText.Get("PtzPage");

            _initialized = true;

            // Loop to add Home timeout items and handle appropriate plurality
            foreach (int timeout in _validHomeTimeouts)
            {
                ComboBoxItem item = new ComboBoxItem();
                if (timeout == 1)
                {
                    item.Content = String.Format("{0} {1}", timeout, UIText.Get("Minute").ToLower());
                }
                else if (timeout > 0)
                {
                    item.Content = String.Format("{0} {1}", timeout, UIText.Get("Minutes").ToLower());
                }
                else
                {
                    // A negative timeout is a special case that represents "Never" and we set that up here
                    item.Content = UIText.Get("PtzHomeTimeoutNever");
                }
                xComboHomeTimeout.Items.Add(item);
            }

            // since we can't seem to size the EditableListBoxItems in XAML, we fix their width in code
            foreach (ListBoxItem lbi in xPresets.Items)
            {
                if (lbi is EditableListBoxItem)
                {
                    (lbi as EditableListBoxItem).Width = xPresets.Width - 4;
                }
            }

            _refreshedInternally = false;
        }

        public override void RefreshUI()
        {
            _refreshedInternally = true;

            base.RefreshUI();

            String protocol = _settingsMgr["PTZ.Protocol"];

            int homeTimeout = Util.ParseIntNeutral(_settingsMgr["PTZ.HomeTimeout"]);

            if (_currentCamera.IsIpCamera)
            {
                //
                // IP CAMERA
                //
                this.xBaudRateBorder.Visibility = Visibility.Collapsed;
                this.xSerialIdPanel.Visibility = Visibility.Collapsed;
                this.xIpProtocols.Visibility = Visibility.Visible;
                this.xStop.Visibility = Visibility.Hidden;  // "Hidden" instead of "Collapsed" so the grid format is not offset
                this.xShowMenuForBosch.Visibility = Visibility.Hidden;
                this.xMenuArrows.Visibility = Visibility.Hidden;
                this.xSerialCommandPanel.Visibility = Visibility.Collapsed;

                //
                // IP Protocols
                //
                if (protocol == "vapix")
                    this.xVapix.IsChecked = true;
                else if (protocol == "onvif")
                    this.xOnvif.IsChecked = true;
            }
            else
            {
                //
                // SERIAL CAMERA
                //

                this.xIpProtocols.Visibility = Visibility.Collapsed;
                this.xBaudRateBorder.Visibility = Visibility.Visible;
                this.xSerialIdPanel.Visibility = Visibility.Visible;
                this.xStop.Visibility = Visibility.Visible;
                this.xShowMenuForBosch.Visibility = Visibility.Visible;
                this.xMenuArrows.Visibility = Visibility.Visible;

                // Channel cameras share one baud rate, so half duplex is hidden, the border is
                // highlighted with the shared-rate note, and the raw serial command box is shown.
                if (_currentCamera.IsChannel)
                {
                    this.x_cbHalfDuplex.Visibility = Visibility.Collapsed;

                    this.xBaudRateBorder.BorderBrush = System.Windows.Media.Brushes.White;
                    this.xBaudRateIsCommon.Visibility = Visibility.Visible;

                    this.xSerialCommandPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.x_cbHalfDuplex.Visibility = Visibility.Visible;
                    this.xBaudRateBorder.BorderBrush = System.Windows.Media.Brushes.Gray;
                    this.xBaudRateIsCommon.Visibility = Visibility.Collapsed;
                    this.xSerialCommandPanel.Visibility = Visibility.Collapsed;
                }

                //
                // Protocols
                //
                if (protocol == "0")
                    this.xPelcoD.IsChecked = true;
                else
                    this.xPelcoP.IsChecked = true;

                //
                // BAUD RATE
                //
                int baudRateIndex = -1;
                int baudRateValue = BAUDRATE_1;

                baudRateValue = Util.ParseIntNeutral(_settingsMgr["PTZ.BaudRate"]);
                for (int index = 0; index <= BAUDRATE_INDEX_MAX; index++)
                {
                    if (_baudRates[index] == baudRateValue)
                    {
                        baudRateIndex = index;
                        break;
                    }
                }

                // if we did not find a matching value, use the default
                if (baudRateIndex < 0)
                {
                    // An unknown or missing stored rate falls back to 2400. It is written back and
                    // marked as changed, so the user is prompted to save it.
                    baudRateIndex = 0;
                    _settingsMgr["PTZ.BaudRate"] = BAUDRATE_1.ToString();
                    UpdateChangedStatus();
                }
                this.xComboBaudRate.SelectedIndex = baudRateIndex;

                // Half Duplex
                this.x_cbHalfDuplex.IsChecked = (_settingsMgr["PTZ.HalfDuplex"] == "true");

                // Serial ID
                this.xSerialId.Text = _settingsMgr["PTZ.SerialId"];
            }

            //
            // Return Home Timeout
            //
            if (homeTimeout < 0)
            {
                // If the timeout is invalid, select "Never"
                xComboHomeTimeout.SelectedIndex = xComboHomeTimeout.Items.Count - 1;
            }
            else
            {
                // Find the settings' timeout in the list and select it
                for (int i = 0; i < _validHomeTimeouts.Length - 1; i++)
                {
                    // The setting is stored in seconds and the list holds minutes, so integer
                    // division maps it back; 300 seconds gives 300 / 60 = 5, which selects index
                    // 2. A stored 0 gives 0 and matches nothing.
                    if ((homeTimeout / 60) == _validHomeTimeouts[i])
                    {
                        xComboHomeTimeout.SelectedIndex = i;
                        break;
                    }
                }
            }

            // Pick up problems in parsing and fix to default        
            if (xComboHomeTimeout.SelectedIndex < 0)
            {
                // Index 2 holds 5 minutes, which matches the 300-second default (300 / 60 = 5).
                // Keep the two in step if either changes.
                homeTimeout = HOME_TIMEOUT_DEFAULT;
                xComboHomeTimeout.SelectedIndex = 2;
                _settingsMgr["PTZ.HomeTimeout"] = homeTimeout.ToString();
                UpdateChangedStatus();
            }

            // initialize the PTZ presets
            obtainPtzPresets();

            xLiveCamera.StopPlaying();          // Camera is added to the DOM and set to not visible and we need to make sure it is stopped first
            xLiveCamera.PlayLive(xLiveCamera.NormalQualityStreamURL);  //Camera is visible this time when the page is refreshed
            _refreshedInternally = false;
        }
        #endregion

        #region Property and Event Implementation

        protected override Panel ControlsRoot
        {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// Called when user clicks save button. Internal validations must be done here.
        /// </summary>
        /// <returns>an error message, or an empty string if data is valid.</returns>
        public override String ValidateChanges()
        {
            // validate the SerialId control, for cameras that have SerialIds
            // this validation only comes into play if the camera has SerialId support
            String serialIdStr = _settingsMgr["PTZ.SerialId"];

            // An empty serial ID is accepted. Otherwise it must be from 1 to 255, and an empty
            // return string means the page is valid.
            if (!String.IsNullOrWhiteSpace(serialIdStr))
            {
                int serialId = Util.ParseIntNeutral(serialIdStr);

                if (serialId < 1 || serialId > 255)
                {
                    return xSerialIdMustBeInRangeText.Text;
                }
            }

            return "";
        }

        /// <summary>
        /// Called when user navigates away from this page.
        /// </summary>
        public override void Finish()
        {
            // The live view is closed before the go-home command is sent.
            xLiveCamera.Close();

            if (_pageWasOpen)
            {
                Logger.GetInstance().WriteVerbose("Finish: sending camera home");
                xLiveCamera.PtzGoHome();
            }

            base.Finish();
        }

        #endregion

        #region Event Handlers

        #region Shared Local Methods
        /// <summary>
        /// Called when a directional nav button is pressed
        /// </summary>
        private void directionButtonPressed(Button btn, int horCoeff, int vertCoeff)
        {
            // hard code speed as an experiment
            while (btn.IsPressed)
            {
                // Each pass issues a move and schedules its stop 100 ms later, so the camera moves
                // in short bursts for as long as the button stays pressed.
                xLiveCamera.Move(horCoeff * 63, vertCoeff * 63);

                int stopTime = 100;		// milliseconds

                MiscUtils.DoAfterMilliseconds(stopTime, () => { xLiveCamera.StopPtzMove(); } );

                // sleep for 500ms to allow the stop to get processed, then repeat the move (which keeps the stream from dying), if the button is still pressed
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Figures out a default preset name based on make and model
        /// </summary>
        /// <param name="presetId"></param>
        /// <returns></returns>
        private string createDefaultPresetName(int presetNum)
        {
            return string.Format("{0} {1}", UIText.Get("Preset"), presetNum);
        }

        /// <summary>
        /// Sets up the various preset controls
        /// </summary>
        private void updatePresetControls()
        {
            // Start with every button off so each early return leaves a consistent state. Delete
            // and Rename are never enabled for Home.
            xGoToPreset.IsEnabled = false;
            xDeletePreset.IsEnabled = false;
            xRenamePreset.IsEnabled = false;
            xAddPreset.IsEnabled = false;

            if (!_cameraSupportsPresets)
            {
                return;
            }

            if (xPresets.SelectedIndex == 0)
            {
                // null presets can be used to go home, so it's always enabled
                xGoToPreset.IsEnabled = true;
            }
            else
            {
                if (!_cameraSupportsPresets)
                {
                    return;
                }

                // figure out if the selected item has a preset position
                if (_dm.FindPtzPreset(_currentCamera.ID, xPresets.SelectedIndex) != null)
                {
                    xGoToPreset.IsEnabled = true;
                    xDeletePreset.IsEnabled = true;
                    xRenamePreset.IsEnabled = true;
                }
            }

            // if at least one preset is null, "Add Preset" button is enabled
            for (int presetId = 2; presetId <= 8; presetId++)
            {
                if (_dm.FindPtzPreset(_currentCamera.ID, presetId) == null)
                {
                    xAddPreset.IsEnabled = true;
                    break;
                }
            }
        }

        private void executeSerialCommand(string command)
        {
            string allowedChars = "0123456789ABCDEFabcdef";


            // Serial commands are accepted only as hex digits. Anything else shows the allowed
            // characters and sends nothing.
            if (!Util.ValidateString(command, allowedChars, null))
            {
                CyvitixMessageBox.ShowErrorText(String.Format(xOnlyTheFollowingAreAllowedText.Text, allowedChars));
                return;
            }
            
            try
            {
                PsiaProxy.Me.ExecuteSerialCommand(_currentCamera.ID, command);
            }
            catch(Exception ex)
            {
                CyvitixMessageBox.ShowErrorText(UIText.Get("OperationFailed") + ". " + UIText.Get("Exception") + ": " + ex.Message);
            }
        }

        private void obtainPtzPresets()
        {
            xLiveCamera.Camera = _currentCamera;

            // clear out the preset ListBox
            for (int i = 2; i < xPresets.Items.Count; i++)
            {
                EditableListBoxItem lbi = xPresets.Items[i] as EditableListBoxItem;

                if (lbi != null)
                {
                    lbi.Text = "";
                }
            }

            _cameraSupportsPresets = _currentCamera.IsSupportingPtzPresets;

            if (_cameraSupportsPresets)
            {
                _definedPresets = _dm.GetPtzCameraPresets(_currentCamera.ID);

                if (_definedPresets != null)
                {
                    foreach (ServerPtzPreset preset in _definedPresets)
                    {
                        if (preset.presetId >= 2 && preset.presetId <= 8)
                        {
                            // The list layout makes the item index equal the preset ID for slots 2
                            // to 8. Index 0 is Home (preset 1) and index 1 is a disabled spacer,
                            // so only IDs 2 to 8 can be shown.
                            EditableListBoxItem lbi = xPresets.Items[preset.presetId] as EditableListBoxItem;
                            if (lbi != null)
                            {
                                lbi.Text = preset.name;
                            }
                        }
                    }
                }
            }
            // Removing the handler before adding it keeps a single subscription, since RefreshUI
            // runs this on every refresh.
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(on_IsVisibleChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(on_IsVisibleChanged);
        }

        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Finish checks this flag, so the camera is sent home only if the page was
                // actually shown.
                _pageWasOpen = true;

                // Passing nulls reuses the selection logic: it forces Home when nothing is
                // selected and then sets the preset button states.
                on_PresetSelectionChanged(null, null);
            }
            else
            {
                xLiveCamera.Player.StopPlaying();
            }
        }

        #endregion

        #region ComboBox Change Handlers

        /// <summary>
        /// Handle return home timeout option changing.
        /// </summary>
        private void on_ReturnHomeTimeoutChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_refreshedInternally)
            {
                int index = xComboHomeTimeout.SelectedIndex;
                
                if (index < 0)
                {
                    return;
                }

                int settingValue;

                // Handle "Never" item state of combo
                if (index == xComboHomeTimeout.Items.Count - 1)
                {
                    settingValue = -1;
                }
                else
                {
                    ComboBoxItem item = xComboHomeTimeout.SelectedItem as ComboBoxItem;

                    if (item == null)
                    {
                        Logger.Fail("Selected return home timeout is null");
                        return;
                    }

                    string str = item.Content as string;
                    string[] parts = str.Split(' ');
                    // This parses the leading number of the item text built in the constructor, so
                    // "15 minutes" becomes 15 * 60 = 900 seconds. Changing that "{0} {1}" text
                    // format breaks this parse.
                    settingValue = Int32.Parse(parts[0]) * 60;
                }

                _settingsMgr["PTZ.HomeTimeout"] = settingValue.ToString();
                UpdateChangedStatus();
            }
        }

        /********************************************************************
            on_SetHomePosition
        ********************************************************************/
        /// <summary>
        /// Handle Set Home button is pressed.
        /// </summary>
        private void on_SetHomePosition(object sender, RoutedEventArgs e)
        {
            try
            {
                _wsw.PtzSetHome(xLiveCamera.Camera.ID);
            }
            catch (CyvitixException cyvitixEx)
            {
                CyvitixError vErr = new CyvitixError("ErrPtzSetHome");
                vErr.InnerErrorDescription = cyvitixEx.Error.ErrorDescription;
                CyvitixMessageBox.Show(vErr, true);
            }
        }

        /// <summary>
        /// Handle Baud Rate combo box being set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void on_BaudRateChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!_refreshedInternally)
            {
                if (_settingsMgr == null)
                    return;

                if (xComboBaudRate.SelectedIndex <= BAUDRATE_INDEX_MAX)
                {
                    // Baud rate and serial protocol are raised as common settings because they are
                    // shared by all channels. The IP protocol is written straight to this page's
                    // settings instead.
                    FireEventCommonSettingChanged("PTZ.BaudRate", _baudRates[xComboBaudRate.SelectedIndex].ToString());

                    UpdateChangedStatus();
                }
                else
                {
                    Logger.Fail("Invalid baud rate value");
                }
            }
        }
        #endregion

        #region CheckBox Change Handler

        /// <summary>
        /// Handle HalfDuplex option changing.
        /// </summary>
        private void on_HalfDuplexEnabled(object sender, RoutedEventArgs e)
        {
            if (!_refreshedInternally)
            {
                _settingsMgr["PTZ.HalfDuplex"] = (x_cbHalfDuplex.IsChecked == true).ToString();

                UpdateChangedStatus();
            }
        }
        #endregion

        #region Button Handlers

        private void xShowMenu_Click(object sender, RoutedEventArgs e)
        {
            if (_currentCamera.IsIpCamera)
            {
                // retrieve the IP
                // OPEN THE BROWSER to camera's address

                String url = _settingsMgr["Video.Encoder.IpCamera.Url"];
                if (String.IsNullOrWhiteSpace(url))
                {
                    CyvitixMessageBox.ShowError("NoIpCameraAttached");
                    return;
                }

                // Only the host is kept from the encoder URL. The scheme and port for the camera's
                // web page come from their own settings, and the port is added only when one is
                // set. The Uri constructor throws on a malformed URL.
                Uri parts = new Uri(url);
                
                string protocol = _settingsMgr["Video.Encoder.IpCamera.PtzWebProtocol"];
                string address = protocol + @"://" + parts.Host;
                
                string port = _settingsMgr["Video.Encoder.IpCamera.PtzWebPort"];
                if (!string.IsNullOrWhiteSpace(port))
                {
                    address = address + ":" + port;
                }

                Process p1 = new Process();
                p1.StartInfo.FileName = address;
                p1.StartInfo.UseShellExecute = true;   // starts the program associated with this file (the browser, in our case)
                p1.Start();
            }
            else if (xLiveCamera.Camera.IsChannel)
            {
                // Do not tell the camera to display its menu. There is no video on the settings page.
                // Instead, sent the menu command serially.

                executeSerialCommand("0003005F");
            }
            else
            {
                xLiveCamera.ShowMenu();
            }
            // This is set on every branch, including the browser case and a rejected serial
            // command. Nothing in this class sets it back to false.
            _cameraMenuDisplayed = true;

            // make sure analytics are cancelled by the time the user sees preview again
            _wsw.PauseAnalyticsAsync(xLiveCamera.Camera, true);
        }

        private void xStop_Click(object sender, RoutedEventArgs e)
        {
            xLiveCamera.StopPeriodicPtzMove();
        }

        #endregion

        #region Touch/Mouse Down Events

        private void xUp_GotMouseCapture(object sender, MouseEventArgs e)
        {
            xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Up);
        }

        private void xDown_GotMouseCapture(object sender, MouseEventArgs e)
        {
            xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Down);
        }

        private void xLeft_GotMouseCapture(object sender, MouseEventArgs e)
        {
            xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Left);
        }

        private void xRight_GotMouseCapture(object sender, MouseEventArgs e)
        {
            xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Right);
        }

        private void on_PtzButtonLostMouseCapture(object sender, MouseEventArgs e)
        {
            xLiveCamera.StopPeriodicPtzMove();
        }

        #endregion

        /// <summary>
        /// Key press event handler to handle PTZ commands
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Are we already sending a signal? If so, ignore the event
            if (_pressedPtzKey != Key.None)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                    _pressedPtzKey = Key.Left;
                    this.xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Left);
                    break;

                case Key.Right :
                    _pressedPtzKey = Key.Right;
                    this.xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Right);
                    break;

                case Key.Up :
                    _pressedPtzKey = Key.Up;
                    this.xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Up);
                    break;

                case Key.Down :
                    _pressedPtzKey = Key.Down;
                    this.xLiveCamera.PeriodicPtzMove(LiveVideoCamera.PtzMoveDirection.Down);
                    break;

                default :
                    break;
            }
        }

        /// <summary>
        /// Key press event handler to terminate PTZ command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing any arrow key stops the move and clears the held key, even if it is not
            // the key that started it.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                xLiveCamera.StopPeriodicPtzMove();
                _pressedPtzKey = Key.None;
            }
        }

        /// <summary>
        /// Handle presets list box being selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void on_PresetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (xPresets.SelectedIndex < 0)
            {
                // Clearing the selection snaps back to Home. Setting SelectedIndex raises this
                // handler again, now with index 0.
                xPresets.SelectedIndex = 0;
            }

            updatePresetControls();
        }

        /// <summary>
        /// Handle Go To Preset button being hit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void on_GoToPreset(object sender, RoutedEventArgs e)
        {
            int presetId = xPresets.SelectedIndex;

            if (xPresets.SelectedIndex == 0)
            {
                presetId = 1;
            }

            if (presetId != 1)
            {
                if (_dm.FindPtzPreset(_currentCamera.ID, presetId) == null)
                {
                    return;
                }
            }

            try
            {
                _wsw.PtzGoToPreset(xLiveCamera.Camera.ID, presetId);
            }
            catch (CyvitixException cyvitixEx)
            {
                CyvitixError vErr = new CyvitixError(String.Format("PtzGoToPreset {0}", presetId));
                vErr.InnerErrorDescription = cyvitixEx.Error.ErrorDescription;
                CyvitixMessageBox.Show(vErr, true);
            }

            xPresets.Focus();
        }

        /// <summary>
        /// Handle Add Preset button being hit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void on_AddPreset(object sender, RoutedEventArgs e)
        {
            // Fills the lowest free slot from 2 to 8. If the server rejects a slot, the loop tries
            // the next one. After the first success it stops.
            for (int presetId = 2; presetId <= 8; presetId++)
            {
                if (_dm.FindPtzPreset(_currentCamera.ID, presetId) == null)
                {
                    try
                    {
                        // Setting the preset stores the camera's current position. The name is
                        // sent as a separate update afterward.
                        _wsw.PtzSetPreset(xLiveCamera.Camera.ID, presetId);

                        string presetName = createDefaultPresetName(presetId);
                        ServerPtzPreset spp = new ServerPtzPreset();
                        spp.presetId = presetId;
                        spp.name = presetName;

                        _wsw.PtzUpdatePreset(xLiveCamera.Camera.ID, spp);

                        // add the value to our local cache of PTZ Presets (initialize the List if we have to)
                        if (_definedPresets == null)
                        {
                            // The cache list is created only when the camera had no preset list
                            // when the page was refreshed.
                            _definedPresets = _dm.AddPtzCameraPresets(xLiveCamera.Camera.ID);
                        }

                        _definedPresets.Add(spp);

                        EditableListBoxItem lbi = xPresets.Items[presetId] as EditableListBoxItem;

                        if (lbi != null)
                        {
                            lbi.Text = presetName;
                        }

                        xPresets.SelectedIndex = presetId;
                        xPresets.Focus();
                    }
                    catch (CyvitixException cyvitixEx)
                    {
                        CyvitixError vErr = new CyvitixError(String.Format("AddPreset {0}", presetId));
                        vErr.InnerErrorDescription = cyvitixEx.Error.ErrorDescription;
                        CyvitixMessageBox.Show(vErr, true);
                        // Go on to the next free slot after showing the error.
                        continue;
                    }

                    // Stop once a single preset has been added.
                    break;
                }
            }

            updatePresetControls();
        }

        /// <summary>
        /// Handle Delete Preset button being hit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void on_DeletePreset(object sender, RoutedEventArgs e)
        {
            // Indices 0 and 1 are Home and the spacer, so Home can never be deleted.
            if (xPresets.SelectedIndex >= 2)
            {
                int presetId = xPresets.SelectedIndex;
                ServerPtzPreset preset = _dm.FindPtzPreset(_currentCamera.ID, presetId);

                if (preset != null)
                {
                    try
                    {
                        EditableListBoxItem lbi = xPresets.SelectedItem as EditableListBoxItem;

                        if (lbi != null)
                        {
                            // The server is cleared first. If it throws, the local list and the
                            // item text are left unchanged.
                            _wsw.PtzClearPreset(xLiveCamera.Camera.ID, presetId);

                            if (_definedPresets != null)
                            {
                                _definedPresets.Remove(preset);
                            }

                            lbi.Text = "";
                            xPresets.Focus();
                        }
                    }
                    catch (CyvitixException cyvitixEx)
                    {
                        CyvitixError vErr = new CyvitixError(String.Format("PtzClearPreset {0}", presetId));
                        vErr.InnerErrorDescription = cyvitixEx.Error.ErrorDescription;
                        CyvitixMessageBox.Show(vErr, true);
                        // Return without refreshing the buttons, since nothing changed locally.
                        return;
                    }
                    
                    updatePresetControls();
                }
            }
        }

        /// <summary>
        /// Handle Rename Preset button being hit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void on_RenamePreset(object sender, RoutedEventArgs e)
        {
            if (xPresets.SelectedIndex >= 2)
            {
                EditableListBoxItem lbi = xPresets.SelectedItem as EditableListBoxItem;

                if (lbi != null)
                {
                    lbi.TextMode = TextMode.Override;
                    xRenamePreset.IsEnabled = false;

                    // on_EventEditingFinished removes this handler itself, so each rename holds
                    // exactly one subscription.
                    lbi.EventEditingFinished += new GenericEventHandler<EditableListBoxItem>(on_EventEditingFinished);
                }
            }
        }

        /// <summary>
        /// Respond to the event when the listbox item has been finished editing
        /// </summary>
        /// <param name="lbi"></param>
        private void on_EventEditingFinished(EditableListBoxItem lbi)
        {
            if (lbi != null)
            {
                lbi.EventEditingFinished -= new GenericEventHandler<EditableListBoxItem>(on_EventEditingFinished);

                int presetId;
                string tag = lbi.Tag as string;
                // The preset ID comes from the item's XAML Tag, which equals its list index for
                // slots 2 to 8.
                MiscUtils.ConvertTextToInt32(tag, out presetId);

                ServerPtzPreset preset = _dm.FindPtzPreset(_currentCamera.ID, presetId);
                if (preset != null && preset.name != lbi.Text)
                {
                    try
                    {
                        ServerPtzPreset spp = new ServerPtzPreset();
                        spp.presetId = preset.presetId;
                        spp.name = lbi.Text;

                        _wsw.PtzUpdatePreset(xLiveCamera.Camera.ID, spp);

                        // update the preset in the list cache
                        preset.name = spp.name;
                    }
                    catch (CyvitixException cyvitixEx)
                    {
                        CyvitixError vErr = new CyvitixError(String.Format("PtzRenamePreset {0}", presetId));
                        vErr.InnerErrorDescription = cyvitixEx.Error.ErrorDescription;
                        CyvitixMessageBox.Show(vErr, true);

                        // revert the name change
                        lbi.Text = preset.name;
                    }
                }

                updatePresetControls();
            }
        }

        private void on_PresetMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            on_GoToPreset(null, null);
        }

        /// <summary>
        /// Handler for executing serial commands
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_xExecuteSerialCommand(object sender, RoutedEventArgs e)
        {
            executeSerialCommand(xSerialCommandText.Text);
        }

        private void on_xPelco_Click(object sender, RoutedEventArgs e)
        {
            // "0" is Pelco D and "1" is Pelco P. RefreshUI reads any value other than "0" as Pelco
            // P.
            string protocol = "0"; // PELCO_D by default
            if (xPelcoP.IsChecked == true)
            {
                protocol = "1";
            }
            FireEventCommonSettingChanged("PTZ.Protocol", protocol);
            UpdateChangedStatus();
        }

        private void xShowMenuForBosch_Click(object sender, RoutedEventArgs e)
        {
            executeSerialCommand("0007005F");
        }

        private void on_xIpProtocols_Click(object sender, RoutedEventArgs e)
        {
            string protocol = "onvif";
            if (xVapix.IsChecked == true)
            {
                protocol = "vapix";
            }
            _settingsMgr["PTZ.Protocol"] = protocol;
            UpdateChangedStatus();
        }

        #region SerialId

        /// <summary>
        /// Validates typed chars to allow only digits to be entered
        /// </summary>
        private void on_xSerialId_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits and spaces can be typed, and MaxLength is 3 in XAML. The range itself is
            // checked in ValidateChanges.
            if (!String.IsNullOrWhiteSpace(e.Text) && !Util.ValidateString(e.Text, " 0123456789", ""))
            {
                e.Handled = true;
            }
        }

        
        /// <summary>
        /// Handle the textbox being edited by enabling the save button
        /// </summary>
        private void on_xSerialId_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_refreshedInternally)
            {
                // The raw text is stored unchecked here; ValidateChanges rejects out-of-range
                // values on save.
                _settingsMgr["PTZ.SerialId"] = xSerialId.Text;
                UpdateChangedStatus();
            }
        }
        #endregion
        #endregion
    }
}
