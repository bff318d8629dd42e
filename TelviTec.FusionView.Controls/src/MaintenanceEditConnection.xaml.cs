using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for MaintenanceEditConnection.xaml
    /// </summary>
    public partial class MaintenanceEditConnection : MaintenanceEditControl
    {
        /// <summary>
        /// Cameras currently shown; each one has on_CameraPropertyChanged attached until the
        /// Cameras setter replaces or clears the list.
        /// </summary>
        private List<UICamera> _cameras = new List<UICamera>();

        /// <summary>
        /// Counts from the last calculateCommon pass; zero keeps the control-port or audio-port box
        /// disabled, and above one blocks changing that port together with the shared address.
        /// </summary>
        private int _numCamerasUsingControlPort = 0;
        private int _numCamerasUsingAudioPort = 0;
        private MessageList _messageList = null;

        /// <summary>
        /// A flag is true only while its field holds non-empty text that differs from the common
        /// value; on_Apply sends only the flagged fields and keeps each camera's own value for the
        /// rest.
        /// </summary>
        private bool _ipAddressChanged = false;
        private bool _controlPortChanged = false;
        private bool _rtspPortChanged = false;
        private bool _webPortChanged = false;
        private bool _audioPortChanged = false;
        private bool _streamingIndexChanged = false;

        /// <summary>
        /// Parsed port values, filled by validatePortNumbers and validateThatPortsDiffer and then
        /// read by makeServerConnection, so validation must run before any connection is built.
        /// </summary>
        private int _controlPort = 0;
        private int _rtspPort = 0;
        private int _webPort = 0;
        private int _audioPort = 0;

        // These string variables hold the unanimous (textbox) values for the "Common" category
        private string _ipAddressTextCommon = "";
        /// <summary>
        /// An empty string means the selected cameras disagree or none of them use the port, so the
        /// box starts empty and its changed flag stays false until a value is typed.
        /// </summary>
        private string _controlPortTextCommon = "";
        private string _webPortTextCommon = "";
        private string _rtspPortTextCommon = "";
        private string _audioPortTextCommon = "";

        // The streaming index is a plain int since it is from a combobox and we can use the standard
        // SelectedIndex = -1 indicator for no common/unaninous/same value.
        private int _streamingIndexCommon = -1;

        /// <summary>
        /// Both singletons are fetched only when Config.Alive is set, so they stay null otherwise.
        /// </summary>
        private DataManager _dm;
        private WebServiceWrapper _wsw;

        public MaintenanceEditConnection()
        {
            InitializeComponent();
            if (Utilities.Config.Alive)
            {
                // We are going to keep the background transparent, but setting it keeps it from acting flakey
                // when the mouse hovers over the control.
                this.Background = new SolidColorBrush(Colors.Transparent);

                // Set the control tags. 0 = TCP, 1 = UDP, 2 = HTTP
                xStreamOverTCP.Tag = 0;
                // The tags are cast back to int in calculateCommonStreamingIndex and must match
                // the ComboBox item order, because makeServerConnection switches on SelectedIndex
                // rather than on the tags.
                xStreamOverUDP.Tag = 1;
                xStreamOverHTTP.Tag = 2;

                _dm = DataManager.GetInstance();
                _wsw = WebServiceWrapper.GetInstance();

                // Because we only want to respond to VALID changes on the IPAddress box (not just checking the text),
                // add and remove the TextChanged handler as the box gets and loses keyboard focus.
                // This ensures we only detect keyboard-initiated changes to the text,
                // not the changes the come through as we refill the control.
                xIPAddress.PreviewGotKeyboardFocus += on_IPAddressPreviewGotKeyboardFocus;
                xIPAddress.PreviewLostKeyboardFocus += on_IPAddressPreviewLostKeyboardFocus;

                // NOTE - the TextChanged handlers for the Port text boxes are added and removed
                // as they are filled in initControls()
            }
        }

        /// <summary>
        /// Setting null clears the current list in place instead of storing null, so later loops
        /// never see a null list. Handlers come off the old cameras before the new ones are hooked,
        /// so a camera is never subscribed twice.
        /// </summary>
        public List<UICamera> Cameras
        {
            set
            {
                foreach (UICamera camera in _cameras)
                    camera.PropertyChanged -= on_CameraPropertyChanged;

                if (value != null)
                {
                    _cameras = value;
                    foreach (UICamera camera in _cameras)
                        camera.PropertyChanged += on_CameraPropertyChanged;
                }
                else
                    _cameras.Clear();

                // Rebuilding always runs, including for an empty or null list, which leaves every
                // box disabled.
                initControls();
            }
        }

        private void initControls()
        {
            // Detaching first keeps the programmatic refills below from setting the port changed
            // flags; the same handler is attached at most once because each call detaches before
            // it attaches.
            xControlPort.TextChanged -= on_PortTextChanged;
            xWebPort.TextChanged -= on_PortTextChanged;
            xRtspPort.TextChanged -= on_PortTextChanged;
            xAudioPort.TextChanged -= on_PortTextChanged;

            // The changed flags are not reset here; they are recomputed from text only when the
            // user next edits a port box or the IP box.
            xIPAddress.Text = "";
            xControlPort.Text = "";
            xRtspPort.Text = "";
            xWebPort.Text = "";
            xAudioPort.Text = "";

            // Disable the Apply button, but don't reset flags here.
            Misc.Enable(xControlPort, false);
            Misc.Enable(xAudioPort, false);

            if (_applyButton != null)
                Misc.Enable(_applyButton, false);

            // If this is the first or subsequent tiem we are setting connection controls, enable them them so they can be adjusted
            Misc.Enable(xIPAddress, true);
            Misc.Enable(xWebPort, true);
            Misc.Enable(xRtspPort, true);
            Misc.Enable(xStreamingProtocol, true);

            // With no cameras the boxes stay empty and disabled, and the port handlers stay
            // detached.
            if (_cameras.Count == 0)
            {
                Misc.Enable(xIPAddress, false);
                Misc.Enable(xWebPort, false);
                Misc.Enable(xRtspPort, false);
                Misc.Enable(xStreamingProtocol, false);
                return;
            }

            calculateCommonIPAddress();
            calculateCommonControlPort();
            calculateCommonRtspPort();
            calculateCommonWebPort();
            calculateCommonAudioPort();
            calculateCommonStreamingIndex();

            xIPAddress.Text = _ipAddressTextCommon;
            xControlPort.Text = _controlPortTextCommon;
            xRtspPort.Text = _rtspPortTextCommon;
            xWebPort.Text = _webPortTextCommon;
            xAudioPort.Text = _audioPortTextCommon;
            xStreamingProtocol.SelectedIndex = _streamingIndexCommon;

            // The control and audio ports apply only to cameras reporting them, so these boxes are
            // editable only if at least one selected camera uses them.
            Misc.Enable(xControlPort, _numCamerasUsingControlPort != 0);
            Misc.Enable(xAudioPort, _numCamerasUsingAudioPort != 0);

            // These events should not be hooked before this point.
            xControlPort.TextChanged += on_PortTextChanged;
            xWebPort.TextChanged += on_PortTextChanged;
            xRtspPort.TextChanged += on_PortTextChanged;
            xAudioPort.TextChanged += on_PortTextChanged;
        }

        private void calculateCommonIPAddress()
        {
            _ipAddressTextCommon = "*";

            foreach (UICamera camera in _cameras)
            {
                if (_ipAddressTextCommon == "*")
                    _ipAddressTextCommon = camera.IPAddress;
                else if (camera.IPAddress != _ipAddressTextCommon)
                    _ipAddressTextCommon = "";
            }

            if (_ipAddressTextCommon == "*")
                _ipAddressTextCommon = "";
        }
        
        /// <summary>
        /// Only cameras with UsesControlPort take part. Ports 80, 80 with a third camera not using
        /// the port give "80" and a count of 2.
        /// </summary>
        private void calculateCommonControlPort()
        {
            _controlPortTextCommon = "*";
            _numCamerasUsingControlPort = 0;

            foreach (UICamera camera in _cameras)
            {
                if (camera.UsesControlPort)
                {
                    _numCamerasUsingControlPort++;

                    string textOfPort = camera.ControlPort.ToString();
                    
                    if (_controlPortTextCommon == "*")
                        _controlPortTextCommon = textOfPort;
                    else if (_controlPortTextCommon != textOfPort)
                        _controlPortTextCommon = "";
                }
            }

            if (_controlPortTextCommon == "*")
                _controlPortTextCommon = "";
         }

        private void calculateCommonRtspPort()
        {
            _rtspPortTextCommon = "*";

            foreach (UICamera camera in _cameras)
            {
                string textOfPort = camera.RtspPort.ToString();

                if (_rtspPortTextCommon == "*")
                    _rtspPortTextCommon = textOfPort;
                else if (_rtspPortTextCommon != textOfPort)
                    _rtspPortTextCommon = "";
            }

            if (_rtspPortTextCommon == "*")
                _rtspPortTextCommon = "";
        }

        private void calculateCommonWebPort()
        {
            _webPortTextCommon = "*";

            foreach (UICamera camera in _cameras)
            {
                string textOfPort = camera.WebPort.ToString();

                if (_webPortTextCommon == "*")
                    _webPortTextCommon = textOfPort;
                else if (_webPortTextCommon != textOfPort)
                    _webPortTextCommon = "";
            }

            if (_webPortTextCommon == "*")
                _webPortTextCommon = "";
        }

        /// <summary>
        /// Same rule as the control port, limited to cameras with UsesAudioPort.
        /// </summary>
        private void calculateCommonAudioPort()
        {
            _audioPortTextCommon = "*";
            _numCamerasUsingAudioPort = 0;

            foreach (UICamera camera in _cameras)
            {
                if (camera.UsesAudioPort)
                {
                    _numCamerasUsingAudioPort++;

                    string textOfPort = camera.AudioOutputPort.ToString();

                    if (_audioPortTextCommon == "*")
                        _audioPortTextCommon = textOfPort;
                    else if (_audioPortTextCommon != textOfPort)
                        _audioPortTextCommon = "";
                }
            }

            if (_audioPortTextCommon == "*")
                _audioPortTextCommon = "";
        }

        private void calculateCommonStreamingIndex()
        {
            // -10 plays the role "*" plays in the text fields. -1 already means no common value,
            // so any value below -1 marks that no camera has been seen. For an empty list it stays
            // -10.
            _streamingIndexCommon = -10;

            foreach (UICamera camera in _cameras)
            {
                // Start with no selection (-1) as the selectedIndex
                int selectedIndex = -1;

                // A tunneling camera with firmware below 2.0.0 maps to -1, so a mix of such
                // cameras with any others ends up with no selection.
                if (camera.IsInterleavingRTSPOverTCP)
                    selectedIndex = (int)xStreamOverTCP.Tag;
                else if (camera.IsTunnelingRTSPOverHTTP)
                {
                    // If we are talking to a 1.x camera (based on the reported firmware version), leave the index at -1
                    if (MiscUtils.ParseEssentialVersion(camera.FirmwareVersion) >= MiscUtils.ParseEssentialVersion("2.0.0"))
                        selectedIndex = (int)xStreamOverHTTP.Tag;
                }
                else
                    selectedIndex = (int)xStreamOverUDP.Tag;

                if (_streamingIndexCommon < -1)
                    _streamingIndexCommon = selectedIndex;
                else if (_streamingIndexCommon != selectedIndex)
                    _streamingIndexCommon = -1;
            }
        }

        /// <summary>
        /// The Apply button is enabled exactly when at least one field is flagged as changed.
        /// </summary>
        private void handleChanges()
        {
            Misc.Enable(_applyButton, false);

            bool anythingHasChanged = (_ipAddressChanged || _controlPortChanged 
                || _webPortChanged || _rtspPortChanged || _audioPortChanged || _streamingIndexChanged);
            
            Misc.Enable(_applyButton, anythingHasChanged);
        }

        // This looks for digits from 0 - 9
        // Return true if the value is numeric and false otherwise.
        private bool isNumericInput(string text)
        {
            // PreviewTextInput can deliver several characters at once, for example a paste; only a
            // single digit passes, so longer input is rejected whole.
            if (text == "0" || text == "1" || text == "2" || text == "3"
                || text == "4" || text == "5" || text == "6" || text == "7"
                || text == "8" || text == "9")
                return true;

            return false;
        }
        
        private bool validateChanges()
        {
            if (_ipAddressChanged && !UIHttp.IsValidIpAddress(xIPAddress.Text)
                && !MiscUtils.ValidateHostName(xIPAddress.Text))
            {
                CyvitixMessageBox.ShowError("ErrInvalidIPAddressOrNetworkName");
                xIPAddress.Focus();
                return false;
            }

            if (!validatePortNumbers())
                return false;

            // With several cameras, a new shared address combined with a new common port would
            // give every camera the same address and port. Control and audio ports are checked
            // only when more than one camera uses them.
            if (_ipAddressChanged && _cameras.Count > 1)
            {
                if (_rtspPortChanged)
                {
                    CyvitixMessageBox.ShowError("ErrSameIpAndRtspPort");
                    return false;
                }
                else if (_webPortChanged)
                {
                    CyvitixMessageBox.ShowError("ErrSameIpAndWebPort");
                    return false;
                }
                else if ((_numCamerasUsingAudioPort > 1) && _audioPortChanged)
                {
                    CyvitixMessageBox.ShowError("ErrSameIpAndAudioPort");
                    return false;
                }
                else if ((_numCamerasUsingControlPort > 1) && _controlPortChanged)
                {
                    CyvitixMessageBox.ShowError("ErrSameIpAndControlPort");
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Checks the port text fields for validity, and make sure that no ports are being used for more
        /// than one purpose
        /// </summary>
        private bool validatePortNumbers()
        {
            // Because we're in an event handler, but we know we have to validate all our changes at once
            // we use a single 'error' string and a single pointer to a control in which to convey that back
            // to the message box.
            string error = string.Empty;

            // Check all the ports first to make sure they have valid values
            if (_controlPortChanged)
            {
                error = MiscUtils.ValidatePort(xControlPort.Text);

                if (error != string.Empty)
                {
                    CyvitixMessageBox.ShowError(error);
                    xControlPort.Focus();
                    return false;
                }
            }

            if (_rtspPortChanged)
            {
                error = MiscUtils.ValidatePort(xRtspPort.Text);

                if (error != string.Empty)
                {
                    CyvitixMessageBox.ShowError(error);
                    xRtspPort.Focus();
                    return false;
                }
            }

            if (_webPortChanged)
            {
                error = MiscUtils.ValidatePort(xWebPort.Text);

                if (error != string.Empty)
                {
                    CyvitixMessageBox.ShowError(error);
                    xWebPort.Focus();
                    return false;
                }
            }

            // Special case for the audio port number.
            MiscUtils.ConvertTextToInt32(xAudioPort.Text, out _audioPort);

            if (_audioPortChanged)
            {
                // The PSIA2 audio port has the following range and must be even.
                bool okay = false;
                // Accepted values are 1-65535 and even; for example 5004 passes and 5005 fails. An
                // out-of-range value is rejected only if at least one selected camera is not
                // PSIA2.
                if ((_audioPort > 0) && (_audioPort <= 65535))
                {
                    // Must be even. (UDP ports need to be divisible by two because they use sequential ports.)
                    okay = true;
                    if ((_audioPort % 2) != 0)
                        okay = false;
                }

                if (!okay)
                {
                    // Show an error if any of the cameras is not PSIA2
                    bool showErrorMessage = false;
                    if (_cameras != null)
                        foreach (UICamera camera in _cameras)
                            if (!camera.IsPsia2)
                            {
                                showErrorMessage = true;
                                break;
                            }

                    if (showErrorMessage)
                    {
                        CyvitixMessageBox.ShowError("ErrInvalidAudioOutputPortNumber");
                        xAudioPort.Focus();
                        return false;
                    }
                }
            }

            return validateThatPortsDiffer();
        }

        /// <summary>
        /// Checks the port text fields to make sure that no ports are being used for more
        /// than one purpose
        /// </summary>
        private bool validateThatPortsDiffer()
        {
            MiscUtils.ConvertTextToInt32(xControlPort.Text, out _controlPort);
            MiscUtils.ConvertTextToInt32(xRtspPort.Text, out _rtspPort);
            MiscUtils.ConvertTextToInt32(xWebPort.Text, out _webPort);

            // Here we check to see that we are trying to use the same port for more than one purpose,
            // Only do it if the value is good.
            int[] ports = new int[] { _controlPort, _rtspPort, _webPort, _audioPort };

            string[] purposeArray = new string[] { "Control Port", "RTSP Port", "Web Port", "Audio Port" };

            // Zero or unparsed ports are skipped as the first item of a pair, and each pair is
            // checked once. Example: control 554 and RTSP 554 reports "Control Port" and "RTSP
            // Port".
            for (int port1 = 0; port1 < 4; port1++)
            {
                if (ports[port1] > 0)
                    for (int port2 = port1 + 1; port2 < 4; port2++)
                    {
                        if (ports[port1] == ports[port2])
                        {
                            CyvitixMessageBox.ShowErrorText(UIText.Format("YouCannotUseSamePort",
                                purposeArray[port1], purposeArray[port2]));
                            return false;
                        }
                    }
            }

            return true;
        }

        private ServerCameraConnection makeServerConnection(UICamera camera)
        {
            ServerCameraConnection sc = new ServerCameraConnection();

            // Start with the camera's current settings
            sc.address = camera.IPAddress;
            sc.controlPort = camera.ControlPort;
            sc.rtspPort = camera.RtspPort;
            sc.webPort = camera.WebPort;
            sc.audioOutputPort = camera.AudioOutputPort;

            // Now set the streaming options.
            if (camera.IsInterleavingRTSPOverTCP)
                sc.connectionOptions |= VCnxFlags.forceRTSPInterleaveOverTCP;
            else if(camera.IsTunnelingRTSPOverHTTP)
            {
                if (MiscUtils.ParseEssentialVersion(camera.FirmwareVersion) >= MiscUtils.ParseEssentialVersion("2.0.0"))
                    sc.connectionOptions |= VCnxFlags.forceRTSPTunnelingOverHTTP;
            }

            // Make the changes if we need to.
            if (_ipAddressChanged)
                sc.address = xIPAddress.Text;

            if (_controlPortChanged)
                sc.controlPort = _controlPort;

            if (_rtspPortChanged)
                sc.rtspPort = _rtspPort;

            if (_webPortChanged)
                sc.webPort = _webPort;

            if (_audioPortChanged)
                sc.audioOutputPort = _audioPort;

            if (_streamingIndexChanged)
            {
                // A changed protocol replaces the camera's flags instead of adding to them, so UDP
                // ends up with no flags. An index of -1 also leaves none.
                sc.connectionOptions = VCnxFlags.none;

                // Use the tags
                switch (xStreamingProtocol.SelectedIndex)
                {
                    case 0:     // TCP
                        sc.connectionOptions |= VCnxFlags.forceRTSPInterleaveOverTCP;
                        break;

                    case 1:     // UDP
                        break;

                    case 2:     // HTTP
                        sc.connectionOptions |= VCnxFlags.forceRTSPTunnelingOverHTTP;
                        break;
                }
            }

            return sc;
        }

        protected override void on_Apply(object sender, RoutedEventArgs e)
        {
            if (!validateChanges())
                return;

            // Removing the handler before adding it keeps exactly one subscription after repeated
            // applies.
            _dm.EventUpdateCameraConnection -= on_EventUpdateCameraConnection;
            _dm.EventUpdateCameraConnection += on_EventUpdateCameraConnection;
            
            _messageList = new MessageList();
            _messageList.TotalCount = _cameras.Count;
            _messageList.HeaderText = String.Format(UIText.Get("OperationCompletedReport"),
                _messageList.ProcessedCount, _messageList.TotalCount);
            _messageList.ShowProgressBar = true;
            _messageList.HideOKButton = true;
            CyvitixMessageBox.Show(_messageList, UIText.Get("OperationIsInProgress"), false);

            // Each camera gets its own request built from its own settings plus only the flagged
            // fields; a null connection stops the remaining requests.
            foreach (UICamera camera in _cameras)
            {
                ServerCameraConnection sc = makeServerConnection(camera);

                if (sc == null)
                    return;

                _log.WriteVerbose("Calling UpdateCameraConnectionAsync for ID: {0} IP Address: {1}",
                    new object[] { camera.ID.ToStringShort(), xIPAddress.Text });

                _dm.UpdateCameraConnectionAsync(this, camera, sc);
            }

            // Turn off the apply button to prevent another change from being made before this one is complete... 
            Misc.Enable(_applyButton, false);
        }

        private void on_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // If the input is not numeric, prevent it from coming through the text input.
            if (!isNumericInput(e.Text))
                e.Handled = true;
        }

        private void on_IPAddressPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Turn off the TextChanged event so that refilling the IP Address box is not taken as a user change
            xIPAddress.TextChanged -= on_IPAddressChanged;
        }

        private void on_IPAddressPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Turn on the TextChanged event so that the user's typing in the IP Address box is detected
            xIPAddress.TextChanged += on_IPAddressChanged;
        }

        private void on_IPAddressChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box or typing back the common value counts as no change.
            _ipAddressChanged = (xIPAddress.Text != "") && (xIPAddress.Text != _ipAddressTextCommon);
            handleChanges();
        }

        private void on_PortTextChanged(object sender, TextChangedEventArgs e)
        {
            _controlPortChanged = (xControlPort.Text != "") && (xControlPort.Text != _controlPortTextCommon);
            _rtspPortChanged = (xRtspPort.Text != "") && (xRtspPort.Text != _rtspPortTextCommon);
            _webPortChanged = (xWebPort.Text != "") && (xWebPort.Text != _webPortTextCommon);
            _audioPortChanged = (xAudioPort.Text != "") && (xAudioPort.Text != _audioPortTextCommon);

            handleChanges();
        }

        private void on_xStreamingProtocol_DropDownClosed(object sender, System.EventArgs e)
        {
            // A selection of -1, or a choice equal to the common index, counts as unchanged.
            _streamingIndexChanged = (xStreamingProtocol.SelectedIndex != _streamingIndexCommon);
            handleChanges();
        }

        private void on_EventUpdateCameraConnection(UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            // Refresh the camera
            camera.UpdateFrom(camera);
            
            if (_messageList == null)
                return;

            // Completions for cameras outside the current selection are ignored and do not count
            // toward progress.
            if (!_cameras.Contains(camera))
                return;

            if (error != null)
            {
                _messageList.FailureCount++;
                _messageList.AddMessage(camera.Name, camera.ID.ToStringShort(), camera.IPAddress, error.FullErrorDescription);
            }
            else
                _messageList.SuccessCount++;

            _messageList.HeaderText = String.Format(UIText.Get("OperationCompletedReport"),
                _messageList.ProcessedCount, _messageList.TotalCount);

            // When we're all done, wait 200 milliseconds before closing the message list. A
            // failure keeps it open, with its OK button, so the errors can be read.
            if (_messageList.ProcessedCount == _messageList.TotalCount)
                MiscUtils.DoAfterMilliseconds(200, () =>
                {
                    if (_messageList.FailureCount > 0)
                    {
                        _messageList.ShowProgressBar = false;
                        _messageList.HideOKButton = false;
                    }
                    else
                        _messageList.Close = true;
                    _messageList = null;
                });
        }

        // Propagate the data from the "selected" cameras
        private void on_CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UICamera camera = sender as UICamera;

            if (camera == null)
                return;

            // Only properties that change the displayed values are handled. A field the user has
            // edited keeps its typed text while the common value is recomputed underneath it.
            if (!_cameras.Contains(camera))
                return;

            if (e.PropertyName == "IPAddress")
            {
                calculateCommonIPAddress();

                if (!_ipAddressChanged)
                    xIPAddress.Text = _ipAddressTextCommon;
            }
            else if (e.PropertyName == "ControlPort")
            {
                calculateCommonControlPort();

                if (!_controlPortChanged)
                    xControlPort.Text = _controlPortTextCommon;
            }
            else if (e.PropertyName == "RtspPort")
            {
                calculateCommonRtspPort();

                if (!_rtspPortChanged)
                    xRtspPort.Text = _rtspPortTextCommon;
            }
            else if (e.PropertyName == "WebPort")
            {
                calculateCommonWebPort();

                if (!_webPortChanged)
                    xWebPort.Text = _webPortTextCommon;
            }
            else if (e.PropertyName == "AudioOutputPort")
            {
                calculateCommonAudioPort();

                if (!_audioPortChanged)
                    xAudioPort.Text = _audioPortTextCommon;
            }
            else if (e.PropertyName == "StreamingProtocol")
            {
                calculateCommonStreamingIndex();

                if (!_streamingIndexChanged)
                    xStreamingProtocol.SelectedIndex = _streamingIndexCommon;
            }
        }
    }
}
