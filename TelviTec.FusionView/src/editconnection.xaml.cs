/*
 * Edits how the client connects to a camera: its IP address, its control, HTTPS, RTSP and audio
 * output ports, and whether RTSP streams over UDP, interleaved TCP or HTTP tunnelling. The caller
 * assigns Camera before the window is shown, and on_ContentRendered then fills the fields through
 * fromCameraToUI. OK builds a connection record with AddCamera.MakeConnectionInfo, subscribes to
 * the data manager's update event, starts the asynchronous update and hides the window. The event
 * handler then either shows the window again with an error or requests fresh camera essentials and
 * closes. The streaming choice decides which port panels can be edited.
 */
namespace TelviTec.FusionView
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using TelviTec.FusionView.ControlLib;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.UISupport;
    using TelviTec.FusionView.Utilities;
    using TelviTec.FusionView.Resources;
    using TelviTec.WebServiceProxy;

    public partial class EditConnection : Window
    {
        Logger _log = Logger.GetInstance();
        DataManager _dm = DataManager.GetInstance();
        /// <summary>
        /// The device being edited; for a channel this is its parent, as resolved in the Camera
        /// setter.
        /// </summary>
        private UICamera _camera;

        #region Public interface

        /// <summary>
        /// Put into the control port box by enablePorts(false).
        /// </summary>
        public const int DEFAULT_CONTROL_PORT = 5401;

        public EditConnection()
        {
            InitializeComponent();
            Icon = MiscUtils.GetOurIcon();

            xStreamOverUDP.ToolTip = UIText.Get("ToolTipStreamOverUDP");
            xStreamOverTCP.ToolTip = UIText.Get("ToolTipStreamOverTCP");
            xStreamOverHTTP.ToolTip = UIText.Get("ToolTipStreamOverHTTP");
            xStreamingMethod.ToolTip = UIText.Get("ToolTipStreamOverUDP");
        }

        /// <summary>
        /// A channel is replaced by its parent from the data manager, or kept itself when no parent
        /// is found, so the dialog edits the device that owns the connection. The setter reads
        /// value.IsChannel, so value must not be null. Each assignment appends the name to the
        /// title again. For a video server it lists the server and each channel that can be found;
        /// for other devices it collapses the list column.
        /// </summary>
        public UICamera Camera
        {
            get { return _camera; }
            set
            {
                if (value.IsChannel)
                {
                    _camera = _dm.FindCamera(value.ParentID);
                    if (_camera == null)
                    {
                        _camera = value;
                    }
                }
                else
                {
                    _camera = value;
                }

                if (_camera != null)
                {
                    Title += " - " + _camera.Name;

                    if (_camera.IsVideoServer)
                    {
                        // We don't allow setting the connection information of video servers, but we do show the
                        // camera names.
                        xAudioOutputPortPanel.Visibility = Visibility.Collapsed;

                        xCameras.Items.Add(_camera.DeviceName);

                        foreach (ServerViqID id in _camera.ChannelIDs)
                        {
                            UICamera ch = _dm.FindCamera(id);
                            if (ch != null)
                            {
                                xCameras.Items.Add(ch.DeviceName);
                            }
                        }
                    }
                    else
                    {
                        // Make the camera name listbox disappear to soak up the space
                        xCamerasColumn.Width = new GridLength(0);
                    }
                }
            }
        }

        #endregion Public interface

        #region Implementation

        /// <summary>
        /// Ports are shown as decimal text, and a zero control port or a device that does not use
        /// one leaves that box empty. Setting SelectedItem here does not raise DropDownClosed, so
        /// the handler is called directly at the end to apply the chosen method to the port panels
        /// and tooltip.
        /// </summary>
        private void fromCameraToUI()
        {
            xIPAddress.Text = _camera.IPAddress;
            xControlPort.Text = "" + _camera.ControlPort;
            if (_camera.ControlPort == 0 || !_camera.UsesControlPort)
            {
                xControlPort.Text = "";
            }
            xHTTPSPort.Text = "" + _camera.WebPort;
            xRTSPPort.Text = "" + _camera.RtspPort;
            xAudioOutputPort.Text = "" + _camera.AudioOutputPort;

            if (_camera.IsPsia)
            {
                // PSIA devices have a known control port so don't let the user change
                // the setting
                xControlPortPanel.Visibility = Visibility.Collapsed;
            }

            // Tunneling was not added to the cameras until v2.0.0. Disable the over HTTP
            // streaming option on cameras prior to that version.
            if (MiscUtils.ParseEssentialVersion(_camera.FirmwareVersion) <
                MiscUtils.ParseEssentialVersion("2.0.0"))
            {
                Misc.Enable(xStreamOverHTTP, false);
            }

            if (_camera.IsInterleavingRTSPOverTCP)
            {
                xStreamingMethod.SelectedItem = xStreamOverTCP;
            }

            else if (_camera.IsTunnelingRTSPOverHTTP)
            {
                // If the server version is too old to support tunneling, show error and force
                // the user back to UDP.
                if (MiscUtils.ParseEssentialVersion(_camera.FirmwareVersion) <
                    MiscUtils.ParseEssentialVersion("2.0.0"))
                {
                    xStreamingMethod.SelectedItem = xStreamOverUDP;
                    CyvitixMessageBox.ShowError(this, "ErrCameraTooOldForTunneling");
                }
                else
                {
                    xStreamingMethod.SelectedItem = xStreamOverHTTP;
                }
            }
            else
            {
                xStreamingMethod.SelectedItem = xStreamOverUDP;
            }
            // Update the port settings based on the streaming method
            on_xStreamingMethod_DropDownClosed(null, null);
        }

        private bool isIPAddressValid()
        {
            if (xIPAddress.Text.Trim() == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts exactly one digit or a dot; any other character, and any text longer than one
        /// character, is rejected.
        /// </summary>
        private bool isValidTextInput(string text)
        {
            if (text == "0" ||
                text == "1" ||
                text == "2" ||
                text == "3" ||
                text == "4" ||
                text == "5" ||
                text == "6" ||
                text == "7" ||
                text == "8" ||
                text == "9" ||
                text == ".")
            {
                return true;
            }
            return false;
        }

        // indeed = true, enable ports
        //          false, enable IP address only
        private void enablePorts(bool indeed)
        {
            // Turning ports off resets the control port to DEFAULT_CONTROL_PORT and clears the
            // other three boxes, so values entered earlier are lost.
            if (!indeed)
            {
                xControlPort.Text = "" + DEFAULT_CONTROL_PORT;
                xHTTPSPort.Text = "";
                xRTSPPort.Text = "";
                xAudioOutputPort.Text = "";
            }

            xControlPort.IsReadOnly = !indeed;
            xHTTPSPort.IsReadOnly = !indeed;
            xRTSPPort.IsReadOnly = !indeed;
            xAudioOutputPort.IsReadOnly = !indeed;

            Misc.Enable(xControlPortPanel, indeed);
            Misc.Enable(xHTTPSPortPanel, indeed);
            // Under HTTP tunnelling the RTSP and audio panels stay disabled even when ports are
            // enabled, matching on_xStreamingMethod_DropDownClosed.
            Misc.Enable(xRTSPPortPanel, indeed && !(xStreamingMethod.SelectedItem == xStreamOverHTTP));
            Misc.Enable(xAudioOutputPortPanel, indeed && !(xStreamingMethod.SelectedItem == xStreamOverHTTP));
        }

        /// <summary>
        /// The form is filled only after rendering, by which time Camera must have been set; then
        /// the caret goes to the end of the address and the box takes focus.
        /// </summary>
        private void on_ContentRendered(object sender, EventArgs e)
        {
            fromCameraToUI();
            xIPAddress.SelectionStart = xIPAddress.Text.Length;
            xIPAddress.Focus();
        }

        private void xControlPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Port fields accept digits only, so the '.' is filtered out as well.
            if (!isValidTextInput(e.Text) ||
                e.Text == ".")
            {
                // Marking the input handled stops it before it reaches the text box, so non-digits
                // never appear in it.
                e.Handled = true;
            }
        }

        private void on_OK(object sender, RoutedEventArgs e)
        {
            ServerCameraConnection info = AddCamera.MakeConnectionInfo(
                        xIPAddress,
                        xControlPort,
                        xHTTPSPort,
                        xRTSPPort,
                        xAudioOutputPort,
                        xStreamingMethod,
                        xStreamOverTCP,
                        xStreamOverHTTP,
                        false);

            // A null record sends nothing and leaves the dialog open as it was.
            if (info == null)
            {
                return;
            }

            _log.WriteVerbose("Calling UpdateCameraConnectionAsync for ID: {0} IP Address: {1}", _camera.ID.ToStringShort(), xIPAddress.Text);
            // The handler is subscribed before the call so the completion cannot be missed, and it
            // removes itself once it sees this dialog as the caller. The window is hidden, not
            // closed, so it can reappear with the entered values if the update fails.
            _dm.EventUpdateCameraConnection += on_dm_EventUpdateCameraConnection;
            _dm.UpdateCameraConnectionAsync(this, _camera, info);
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The data manager raises this event for every update, so token.IsCaller filters out other
        /// callers' completions.
        /// </summary>
        private void on_dm_EventUpdateCameraConnection(UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            Logger.Assert(token != null, "Async token is null");

            if (token.IsCaller(this))
            {
                _dm.EventUpdateCameraConnection -= on_dm_EventUpdateCameraConnection;

                if (error != null)
                {
                    _log.WriteVerbose("--- UpdateCameraConnection  event handler --- error");
                    Visibility = Visibility.Visible;

                    if (error.ErrorId == "SrvErrDuplicateCameraId")
                    {
                        string IPAddress = "";
                        string otherIPAddress = "";

                        // Both addresses stay empty unless the server sends exactly two
                        // parameters; a null entry also becomes empty.
                        if (error.Parameters != null &&
                            error.Parameters.Count == 2)
                        {
                            IPAddress = error.Parameters[0];
                            if (IPAddress == null) IPAddress = "";
                            otherIPAddress = error.Parameters[1];
                            if (otherIPAddress == null) otherIPAddress = "";
                        }

                        // The second parameter fills placeholder {0} and the first fills {1}.
                        string text = string.Format(xIpAndPortNotUniqueText.Text, otherIPAddress, IPAddress);
                        CyvitixMessageBox.ShowErrorText(this, text);
                        return;
                    }

                    if (error.ErrorId == "SrvErrCanNotConnect")
                    {
                        CyvitixMessageBox.Show(error, false /* report now */);
                        return;
                    }
                    if (error.ErrorId == "SrvErrIncompatibleVersion")
                    {
                        CyvitixMessageBox.Show(error, false /* report now */);
                        return;
                    }

                    // Any error id not handled above gets the generic failure text from the
                    // window's resources.
                    CyvitixMessageBox.ShowErrorText(this, xEditConnectionFailedText.Text);
                }
                else
                {
                    _log.WriteVerbose("--- UpdateCameraConnection event handler --- OK");
                    Logger.Assert(camera != null, "No server error reported but camera is null");

                    // On success, camera essentials are requested again with this dialog as the
                    // caller before the window closes.
                    _dm.GetCameraEssentialsAsync(this, camera.ID, 0);
                    Close();
                }
            }
        }

        private void on_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only a true IsChecked enables the ports; unchecked or indeterminate both go through
        /// enablePorts(false).
        /// </summary>
        private void on_xUseFirewall_Changed(object sender, RoutedEventArgs e)
        {
            if (xUseFirewall.IsChecked == true)
            {
                enablePorts(true);
            }
            else
            {
                enablePorts(false);
            }
        }

        /// <summary>
        /// Both panels are disabled and then enabled again unless HTTP tunnelling is selected. The
        /// combo box then takes the tooltip of the selected item, so SelectedItem must be a
        /// ComboBoxItem at this point.
        /// </summary>
        private void on_xStreamingMethod_DropDownClosed(object sender, EventArgs e)
        {
            Misc.Enable(xRTSPPortPanel, false);
            Misc.Enable(xAudioOutputPortPanel, false);
            if (xStreamingMethod.SelectedItem != xStreamOverHTTP)
            {
                Misc.Enable(xRTSPPortPanel, true);
                Misc.Enable(xAudioOutputPortPanel, true);
            }

            string toolTip = (xStreamingMethod.SelectedItem as ComboBoxItem).ToolTip as string;
            xStreamingMethod.ToolTip = toolTip;
        }

        private void on_Closed(object sender, EventArgs e)
        {
            _dm.EventAddCamera -= on_dm_EventUpdateCameraConnection;
        }

        #endregion Implementation
    }
}
