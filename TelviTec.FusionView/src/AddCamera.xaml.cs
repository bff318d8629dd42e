/*
 * Implements the dialog for adding one camera by address, optionally with explicit control, HTTPS,
 * RTSP and audio output ports when the firewall option is checked. On OK, MakeConnectionInfo
 * validates the boxes, builds a ServerCameraConnection and may probe each port, asking the user
 * before going on when nothing answers; the result goes to the shared DataManager's
 * AddCameraAsync. The window then hides and stays alive until on_dm_EventAddCamera receives the
 * completion for this dialog. That handler reports errors, reveals an already added camera, or
 * moves the new camera into the group chosen at construction, and finally closes the dialog.
 * Closing stops progress, removes the event subscription and lets the owner's camera explorer
 * update its add button.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net;
using System.ServiceProcess;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using Progress = TelviTec.FusionView.Utilities.ProgressController;




namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for AddCamera.xaml
    /// </summary>
    public partial class AddCamera : System.Windows.Window
    {
        /// <summary>
        /// MakeConnectionInfo uses this when the control port box is empty and the firewall option
        /// is not checked; with the option checked, an empty box yields 0 instead.
        /// </summary>
        public const int DEFAULT_CONTROL_PORT = 5401; // used by not FusionWeb users
        #region Members

        //
        // Members
        //

        private UILogic.UICamera _camera;
        /// <summary>
        /// Set only on the success path of on_dm_EventAddCamera, so it stays null after a failed or
        /// duplicate add.
        /// </summary>
        public UILogic.UICamera Camera { get { return _camera; } }

        /// <summary>
        /// Shared DataManager instance; its EventAddCamera event may fire for other callers, which
        /// is why the handler checks the async token's caller.
        /// </summary>
        DataManager _dm = DataManager.GetInstance();

        /// <summary>
        /// Holds the IP address text accepted by the last TextChanged event, the value restored
        /// when a change is rejected.
        /// </summary>
        string _ipAddress = ""; 

        /// <summary>
        /// Group the new camera should end up in; null means it is left wherever the server placed
        /// it. It is also passed on to AddFoundation.
        /// </summary>
        UICameraGroup _desiredParentGroup = null;

        #endregion // Members

        #region Constructors

        //
        // Constructors
        //

        public AddCamera()
        {
            // Must run first, since every x-prefixed control used below is created by it.
            InitializeComponent();

            // Each streaming item carries its own tooltip so the drop-down handler can copy the
            // selected item's text onto the combo box.
            xStreamOverUDP.ToolTip = UIText.Get("ToolTipStreamOverUDP");
            xStreamOverTCP.ToolTip = UIText.Get("ToolTipStreamOverTCP");
            xStreamOverHTTP.ToolTip = UIText.Get("ToolTipStreamOverHTTP");
            // The combo box starts with the TCP tooltip; on_xStreamingMethod_DropDownClosed
            // replaces it with the selected item's tooltip.
            xStreamingMethod.ToolTip = UIText.Get("ToolTipStreamOverTCP");
            // Starts empty so, with the firewall option off, MakeConnectionInfo falls back to
            // DEFAULT_CONTROL_PORT.
            xControlPort.Text = "";

            //---------------------
            // handle text changed events
            xIPAddress.TextChanged += new System.Windows.Controls.TextChangedEventHandler(xIPAddress_TextChanged);
            // Only the control port box gets the digit filter here; it rejects anything but single
            // digits.
            xControlPort.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(xControlPort_PreviewTextInput);

            // Make all port controls disabled. Uncheck/check firewall setting
            // will turn on/off the surrounding port panels and corresponding
            // port input controls.
            enablePorts(false);
        }

        /// <summary>
        /// Runs the parameterless constructor first, so all controls are initialised before the
        /// target group is stored.
        /// </summary>
        public AddCamera(UICameraGroup desiredParentGroup)
            : this()
        {
            _desiredParentGroup = desiredParentGroup;
        }
        #endregion // Constructors


        #region Methods

        //
        // Methods
        //

        // Validate all input parameters, compose a ConnectionInfo object.
        // The caller uses this object to add a new camera.

        public static ServerCameraConnection MakeConnectionInfo(
                                TextBox xIPAddress,
                                TextBox xControlPort,
                                TextBox xHTTPSPort,
                                TextBox xRTSPPort,
                                TextBox xAudioOutputPort, // FusionWeb
                                ComboBox xStreamingMethod,
                                ComboBoxItem xStreamOverTCP,
                                ComboBoxItem xStreamOverHTTP,
                                bool useCustom = false)
        {
            // An empty or whitespace-only address is refused before anything is built; focus and
            // selection move to the box so the user can retype.
            if (xIPAddress.Text.Trim() == "")
            {
                CyvitixMessageBox.ShowError("ErrInvalidIPAddress");
                xIPAddress.Focus();
                xIPAddress.SelectAll();
                return null;
            }

            // From here on any null return means the dialog stays open; the caller does nothing
            // further.
            var info = new ServerCameraConnection();
            // The trimmed text is normalised before use, so the probes below and the server both
            // see the normalised form.
            info.address = Utilities.Util.NormalizeIpAddress(xIPAddress.Text.Trim());
            try
            {

                // - if not using firewall, control port is equal DEAULT_CONTROL_PORT
                // - If using firewall, xControlPort.Text may be empty.
                if (string.IsNullOrEmpty(xControlPort.Text))
                {
                    if (useCustom)
                    {
                        info.controlPort = 0;
                    }
                    else
                    {
                        info.controlPort = DEFAULT_CONTROL_PORT;
                    }
                }
                else
                {
                    // Convert.ToInt32 throws on non-numeric or out-of-range text; the catch below
                    // logs it and returns null without showing a message.
                    info.controlPort = Convert.ToInt32(xControlPort.Text);
                }
                

                // An empty box for any of the remaining ports becomes 0, meaning no explicit port;
                // zero ports are skipped by the clash checks and probes.
                if (string.IsNullOrEmpty(xHTTPSPort.Text.Trim()))
                {
                    info.webPort = 0;
                }
                else
                {
                    info.webPort = Convert.ToInt32(xHTTPSPort.Text);
                }

                if (string.IsNullOrEmpty(xRTSPPort.Text.Trim()))
                {
                    info.rtspPort = 0;
                }
                else
                {
                    info.rtspPort = Convert.ToInt32(xRTSPPort.Text);
                }

                // FusionWeb
                if (string.IsNullOrEmpty(xAudioOutputPort.Text.Trim()))
                {
                    info.audioOutputPort = 0;
                }
                else
                {
                    info.audioOutputPort = Convert.ToInt32(xAudioOutputPort.Text);
                    // Only even audio output ports are accepted: for example 5402 passes, 5403
                    // shows ErrInvalidAudioOutputPortNumber and returns null.
                    if (info.audioOutputPort % 2 != 0)
                    {
                        CyvitixMessageBox.ShowError("ErrInvalidAudioOutputPortNumber");
                        xAudioOutputPort.Focus();
                        xAudioOutputPort.SelectAll();
                        return null;
                    }
                }

                

                // Calculate connection options
                // 1.  Option for Streaming Method:
                //            UDP      (Opt = 0, default)
                //            TCP      (Opt = 1)
                //            HTTP     (Opt = 2)

                if (xStreamingMethod.SelectedItem == xStreamOverTCP)
                {
                    // Bits are ORed into whatever the new object holds; with UDP selected neither
                    // bit is set. Bit 2 is tested again below to skip the RTSP probe.
                    info.connectionOptions |= 1;
                }
                else if (xStreamingMethod.SelectedItem == xStreamOverHTTP)
                {
                    info.connectionOptions |= 2;
                }

                // Port numbers must not be the same.
                // Initial ports are passed from UI, range is checked at
                // UI boundary.
                if (!string.IsNullOrEmpty(xControlPort.Text))
                {
                    // Clash checks run only when a control port was typed, and compare it against
                    // web, RTSP and audio ports; for example 5401 typed for both control and web
                    // is rejected.
                    if (info.controlPort != 0 && (info.controlPort == info.webPort))
                    {
                        CyvitixMessageBox.ShowErrorText(
                              UIText.Format ("YouCannotUseSamePort", "ControlPort", "WebPort"));
                        return null;
                    }

                    if (info.controlPort != 0 && (info.controlPort == info.rtspPort))
                    {
                        CyvitixMessageBox.ShowErrorText(
                              UIText.Format ("YouCannotUseSamePort", "ControlPort", "RTSPPort"));
                        return null;
                    }

                    // FusionWeb
                    if (info.controlPort != 0 && (info.controlPort == info.audioOutputPort))
                    {
                        CyvitixMessageBox.ShowErrorText(
                              UIText.Format ("YouCannotUseSamePort", "ControlPort", "AudioOutputPort"));
                        return null;
                    }
                }
                

                // Each probe runs only for a port that is set; if nothing answers, tryConnect asks
                // the user, and answering No cancels with null.
                if (!string.IsNullOrEmpty(xControlPort.Text)
                    && info.controlPort != 0
                    && !tryConnect(info.address, info.controlPort))
                    return null;

                if (info.webPort != 0 && !tryConnect(info.address, info.webPort))
                    return null;

                // With HTTP streaming selected (bit 2 set) the RTSP port is not probed, matching
                // the disabled RTSP panel in that mode.
                if (info.rtspPort != 0
                    && (info.connectionOptions & 2) == 0
                    && !tryConnect(info.address, info.rtspPort))
                    return null;

            }
            catch (Exception e)
            {
                // Only the exception message is logged; the user gets no error box for a parse or
                // probe failure.
                Logger.GetInstance().WriteError(e.Message);
                return null;
            }

            return info;
        }

        //---------------------------------------------------------------------
        // If there is not server running on the port, show a warning message,
        // with User's permission to continue adding the camera. 
        static private bool tryConnect(string ipAddressOrHost, int port)
        {
            // A reachable port returns true at once; otherwise the question box decides, and any
            // answer other than No lets the add go on.
            if (!UIHttp.TryConnect(ipAddressOrHost, port)) {
                var result = CyvitixMessageBox.ShowQuestionText(
                              UIText.Format("NobodyListensOnPort", port));

                // No, then return false.
                // Otherwise, keep going.
                if (result == System.Windows.MessageBoxResult.No)
                    return false;
            }

            return true;
        }



        // only allow digits before the decimal point,
        // 0 -> 9
        private bool isValidTextInput (string text)
        {
			// Accepts exactly one digit or a dot; longer compositions and any other character are
			// rejected by the preview handlers.
			if (text == "0"
				||
				text == "1"
				||
				text == "2"
				||
				text == "3"
				||
				text == "4"
				||
				text == "5"
				||
				text == "6"
				||
				text == "7"
				||
				text == "8"
				||
				text == "9"
				||
				text == ".")
                return true;

            return false;
        }

		
		private bool validateIPAddressText ()
        {
			return true;
        }


        private bool isIPAddressValid()
        {
            // True whenever the trimmed address text is non-empty; no format check is made here.
            if (xIPAddress.Text.Trim() == "")
            {
                return false;
            }
            return true;
        }

        // If indeed is set, only the surrounding panels are enabled.
        // Caller have to separately control the port input controls. 
        private void enablePorts(bool indeed)
        {
			//don't leave the others text because a name is the only one that's needed
			//to add a camera; connection details will be found as we can't really extain
			//this information.
			if(!indeed)
			{
                // Port texts are cleared when disabling so hidden or read-only values are not sent
                // with the camera. The control port is cleared as well.
                xControlPort.Text = "";
                // Clearing makes MakeConnectionInfo see empty boxes, so web, RTSP and audio ports
                // become 0 and the control port becomes the default.
                xHTTPSPort.Text = "";
                xRTSPPort.Text = "";
                xAudioOutputPort.Text = ""; // FusionWeb
			}

            // Read-only state follows the flag for all four boxes, independent of the panel
            // enabling below.
            xControlPort.IsReadOnly = !indeed;
            xHTTPSPort.IsReadOnly = !indeed;
            xRTSPPort.IsReadOnly = !indeed;
            xAudioOutputPort.IsReadOnly = !indeed; // FusionWeb

            Misc.Enable(xControlPortPanel, indeed);
            Misc.Enable(xHTTPSPortPanel, indeed);
            // RTSP and audio panels stay disabled in HTTP streaming mode even when ports are
            // enabled; on_xStreamingMethod_DropDownClosed applies the same rule.
            Misc.Enable(xRTSPPortPanel, indeed && (xStreamingMethod.SelectedItem != xStreamOverHTTP));
            Misc.Enable(xAudioOutputPortPanel, indeed && (xStreamingMethod.SelectedItem != xStreamOverHTTP));// FusionWeb
        }

        void reEnableAddMenu()
        {
            // The owner is expected to be a MainWindow; any other owner is logged as a failure and
            // the explorer is not updated.
            MainWindow mw = this.Owner as MainWindow;
            if (mw != null)
            {
                // The reference is cleared only if it still points at this dialog, so a newer Add
                // dialog registered in the meantime is left in place.
                if (mw.cameraExplorer._addCameraDlg == this)
                    mw.cameraExplorer._addCameraDlg = null;
                // Called after clearing, so the explorer sees the dialog slot free when refreshing
                // its button.
                mw.cameraExplorer.updateAddCameraButton();
            }
            else
                Logger.Fail("AddCamera dialog owner is not a MainWindow!");
        }

        #endregion // Methods


        #region Event Handlers

        //
        // Event Handlers
        //

        //---------------------------------------------------------------------
        // The content just rendered, let's set the initial keyboard focus.
        //
        private void onContentRendered(object sender, EventArgs e)
        {
            // Brings the dialog to the front before focusing, so the caret lands in the address
            // box.
            this.Activate();

            // Places the caret after any existing text instead of selecting it.
            xIPAddress.SelectionStart = xIPAddress.Text.Length;
            xIPAddress.Focus();
        }


        //---------------------------------------------------------------------
        // Preview event, we can screen inputs before they reach the IP address
        // input control.
        // Only allow valid IP address chars and navigation.
        //
        private void xIPAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
			// Marking the event handled stops the character from reaching the box; only digits and
			// dots get through.
			if(!isValidTextInput(e.Text))
            {
               e.Handled = true;
            }
        }


        //---------------------------------------------------------------------
        // Preview event, only digits reach the port input controls.
        //
        private void xControlPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
 			//control port is digits only, not dots
			if (!isValidTextInput(e.Text) || e.Text == ".")
            {
               // The dot accepted by isValidTextInput is excluded here, leaving digits only for
               // the port.
               e.Handled = true;
            }
        }
			

        //---------------------------------------------------------------------
        // Handles change event on IPAddress text input control
        //
        private void xIPAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Check the new text for validation       
            if (!validateIPAddressText())
            {           
				// Caret position is captured before the text is restored, because setting Text
				// resets the selection.
				int currPos = xIPAddress.SelectionStart;
                // Restore original text and position.
				if(xIPAddress.Text.Length > _ipAddress.Length)
                {
					// When the rejected change added text, the caret moves back one place to sit
					// where it was before the typed character.
					xIPAddress.Text = _ipAddress;
					xIPAddress.SelectionStart = currPos - 1;
                    return;
                }
				else  //delete text
				{
					xIPAddress.Text = _ipAddress;
					xIPAddress.SelectionStart = currPos;
                    return;
                }
            }

            // Remember last valid text
            _ipAddress = xIPAddress.Text;
        }


        //---------------------------------------------------------------------
        //
        private void onOK(object sender, RoutedEventArgs e)
        {
            // Reads the firewall checkbox as false when its state is null, so an indeterminate box
            // uses the default control port.
            Logger log = Logger.GetInstance();

            bool myUseFirewall = (xUseFirewall.IsChecked.HasValue && xUseFirewall.IsChecked.Value);

            ServerCameraConnection info = MakeConnectionInfo(
                                  xIPAddress,
                                  xControlPort,
                                  xHTTPSPort,
                                  xRTSPPort,
                                  xAudioOutputPort, //FusionWeb
                                  xStreamingMethod,
                                  xStreamOverTCP,
                                  xStreamOverHTTP,
                                  myUseFirewall
                                  );
            // Validation already showed its own message; the dialog stays open for correction.
            if (info == null)
            {
                return;
            }

            //---------------------
            // Start the add camera.
            //
            log.WriteVerbose("Calling AddCameraAsync for " + xIPAddress.Text);

            // Subscribing before starting the call ensures the completion cannot be raised before
            // the handler is attached.
            _dm.EventAddCamera += new GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError>(on_dm_EventAddCamera); 
            _dm.AddCameraAsync(this, info);

            // Progress.Start is followed by reEnableAddMenu because, per the existing note,
            // starting progress enables the add button again.
            Progress.Start();
            reEnableAddMenu(); // since Progress.Start above will enable it
			
            // The window is hidden rather than closed so it stays alive to receive the completion
            // event, which closes it.
            this.Visibility = Visibility.Hidden;
        }


        //---------------------------------------------------------------------
        //
        private void on_dm_EventAddCamera(UILogic.UICamera camera, AsynchTransactionData token, CyvitixError cyvitixError)
        {
            // Every completion must carry a token; the handler dereferences it right after.
            Logger.Assert(token != null, "Async token is null");

            Logger log = Logger.GetInstance();

            // Events for other callers are ignored, so several dialogs can share the DataManager
            // event.
            if (token.IsCaller(this))
            {
                //---------------------
                // Completed async transaction, unregister handler.
                _dm.EventAddCamera -= new GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError>(on_dm_EventAddCamera);

                // Progress is finished before any message box, so no progress display stays up
                // behind the error or result.
                Progress.Finish();

                //---------------------
                // Check if server notified an error.
                //
                if (cyvitixError != null)
                {
                    // Error path: every branch below ends by closing the dialog.
                    log.WriteVerbose("--- AddCameraAsync  event handler --- error");

                    // Check for dup cid error.
                    if (cyvitixError.ErrorId == "SrvErrDuplicateCameraId")
                    {

                        // Find the existing camera with specified cid.
                        // NOTE: proceed to show it in timer by a callback.
                        UICamera returnedCamera = null;

                        // Declared outside the delegates so the lookup can hand the camera id to
                        // the message shown afterwards.
                        string strId = string.Empty;
                        // The lookup runs in the first delegate via MiscUtils.DoThread at
                        // below-normal priority; the second delegate shows the result and closes
                        // the dialog.
                        MiscUtils.DoThread("", 100000,
                            () =>
                            {
                                // Compose parameters:
                                if (cyvitixError.Parameters != null 
                                  && cyvitixError.Parameters.Count > 0)
                                {
                                    strId = cyvitixError.Parameters[0];
                                    if (!string.IsNullOrEmpty(strId))
                                    {
                                        // The id is turned into a ServerViqID from the text null,
                                        // a semicolon, then the id; only a valid result is looked
                                        // up in the DataManager.
                                        string cidText = "null";
                                        cidText += ';';
                                        cidText += strId;
                                        ServerViqID cid = ServerViqID.CreateFromString(cidText);
                                        if (ServerViqID.IsValid(cid))
                                        {
                                            returnedCamera = _dm.GetCamera(cid, false);
                                        }
                                    }
                                }
                            },
                            (ex) =>
                            {
                                // No matching camera found, so the server's duplicate error is
                                // shown with the id and, when the token carries a
                                // ServerCameraConnection, its address.
                                if (returnedCamera == null)
                                {
                                    // Connection info.
                                    ServerCameraConnection connection =
                                            token.Parameter as ServerCameraConnection;
                                    if (connection != null)
                                    {
                                        CyvitixMessageBox.Show(
                                              "SrvErrDuplicateCameraId",
                                              strId, connection.address);
                                    }
                                    else
                                    {
                                        CyvitixMessageBox.Show(
                                              "SrvErrDuplicateCameraId",
                                              strId, "");

                                    }
                                }
                                else
                                {
                                    // The camera already exists locally: its name and address are
                                    // shown, then its tree node is revealed and selected.
                                    CyvitixMessageBox.Show(
                                         "CameraAddedAlready",
                                         returnedCamera.Name,
                                         returnedCamera.IPAddress);

                                    // Uses the application window, not the dialog owner, to reach
                                    // the camera tree.
                                    MainWindow mw = MiscUtils.ApplicationWindow as MainWindow;

                                    bool selectCamera = true;
                                    mw.cameraExplorer.xCameraTree.ShowTreeNode(returnedCamera, false, selectCamera);
                                }


                                // Close the dialog.
                                this.Close();
                            },
                            System.Threading.ThreadPriority.BelowNormal);

                        // Returning here keeps the generic error branch below from also showing a
                        // message and closing the dialog.
                        return;
                    }

                    // Connection and version errors show the server's own error; any other id
                    // falls back to the generic ErrCameraAddFailed text.
                    if (cyvitixError.ErrorId == "SrvErrCanNotConnect")
                        CyvitixMessageBox.Show(cyvitixError, false);
                    else if (cyvitixError.ErrorId == "SrvErrIncompatibleVersion")
                        CyvitixMessageBox.Show(cyvitixError, false);
                    else
                        CyvitixMessageBox.ShowError("ErrCameraAddFailed");
                    
                    // Any failed add closes the dialog; the user must reopen it to retry.
                    this.Close();
                    return;
                }


                //---------------------
                // Completed as expected.
                //
                log.WriteVerbose("--- AddCameraAsync event handler --- OK");
                // A success without a camera is only asserted; execution continues with the null
                // value.
                Logger.Assert(camera != null, "No server error reported but camera is null");
                _camera = camera;


                //---------------------
                // Move camera to the parent group selected for it in Add dialog.
                //
                if (_desiredParentGroup != null)
                {
                    // The server decides the initial group; the camera's tree node tells where it
                    // was placed.
                    TreeNode cameraNode = _dm.FindCameraTreeNode(_camera);
                    if (cameraNode != null)
                    {
                        UICameraGroup newParentGroup =
                            cameraNode.ContainerNode.Tag as UICameraGroup;
                        Logger.Assert(newParentGroup != null, "Null parent group for added camera");
                        // The move happens only when the current group differs by ID, so adding
                        // into the desired group causes no extra move.
                        if (newParentGroup != null 
                          && newParentGroup.ID != _desiredParentGroup.ID)
                        {
                            log.WriteVerbose("--- AddCameraAsync event handler --- MoveCamera");
                            _dm.MoveCamera(_camera, _desiredParentGroup);

                            // The owner tree is cleared and the target group node shown, so the
                            // moved camera becomes visible.
                            MainWindow mw = this.Owner as MainWindow;
                            if (mw != null)
                            {
                                mw.cameraExplorer.xCameraTree.UnselectAll();
                                mw.cameraExplorer.xCameraTree.ShowTreeNode(_desiredParentGroup, true, false);
                            }
                        }
                    }
                }

                // last chance to check for and set data rate logger related info
                // it may be missed in getAttributes since this command was batched with others that
                // are sent prior to the camera being added
                long myVersion = MiscUtils.ParseEssentialVersion(camera.FirmwareVersion);
                // Cameras whose firmware parses below 2.0.0 and tunnel RTSP over HTTP get an
                // EditConnection window opened for them.
                if (myVersion < MiscUtils.ParseEssentialVersion("2.0.0") && camera.IsTunnelingRTSPOverHTTP)
                {
                    EditConnection newWindow = new EditConnection();
                    // Owned by the application window because this dialog closes right after.
                    newWindow.Owner = MiscUtils.ApplicationWindow;
                    newWindow.Camera = camera;
                    Misc.ShowModeless(newWindow);
                }

                //---------------------
                // Close Add dialog if server reported OK.
                //
                this.Close();
            }
        }


        //---------------------------------------------------------------------
        //
        private void onClose(object sender, RoutedEventArgs e)
        {
            // Closing raises on_Closed, which performs the cleanup.
            this.Close();
        }


        //---------------------------------------------------------------------
        //
        private void on_xUseFirewall_Changed(object sender, RoutedEventArgs e)
        {
            if (xUseFirewall.IsChecked.HasValue 
              && xUseFirewall.IsChecked.Value == true)
            {
                // The control port panel appears only while the firewall option is checked.
                xControlPortPanel.Visibility = System.Windows.Visibility.Visible;

                // Enable all port settings controls.
                enablePorts(true);
            }
            else
            {
                // Unchecking collapses the control port panel and, through enablePorts(false),
                // clears all port texts.
                xControlPortPanel.Visibility = System.Windows.Visibility.Collapsed;
                enablePorts(false);
            }
        }

        //---------------------------------------------------------------------
        //
        private void on_Closed(object sender, EventArgs e)
        {
            // Stops any progress still running when the dialog closes before the add finished.
            Progress.Stop();

            // Removing the handler again is harmless when it was already removed after completion;
            // without this, a closed dialog could still receive events.
            _dm.EventAddCamera -= new GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError>(on_dm_EventAddCamera);

            reEnableAddMenu();
        }


        //---------------------------------------------------------------------
        //
        private void on_xStreamingMethod_DropDownClosed(object sender, EventArgs e)
        {
            // Panels are disabled first, then re-enabled only when the firewall option is checked
            // and HTTP streaming is not selected.
            Misc.Enable(xRTSPPortPanel, false);
            Misc.Enable(xAudioOutputPortPanel, false);// FusionWeb
            if (xUseFirewall.IsChecked.HasValue 
                && xUseFirewall.IsChecked.Value == true
                && xStreamingMethod.SelectedItem != xStreamOverHTTP)
            {
                Misc.Enable(xRTSPPortPanel, true);
                Misc.Enable(xAudioOutputPortPanel, true); // FusionWeb
            }
            // Update the wrapped combo box's tooltip.
            string s = (xStreamingMethod.SelectedItem as ComboBoxItem).ToolTip as string;
            xStreamingMethod.ToolTip = s;
        }

        //---------------------------------------------------------------------
        //
        private void on_xAddRSeries_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is closed before the other add dialog opens, so only that dialog remains.
            this.Close();

            // The same target group is passed on, so a camera added there goes to the group this
            // dialog was opened for.
            AddFoundation addFoundation = new AddFoundation(_desiredParentGroup);
            Misc.ShowModalDialog(addFoundation);
        }

        #endregion // Event Handlers
    }
}
