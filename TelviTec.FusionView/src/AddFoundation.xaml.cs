/*
 * Collects up to four camera IP addresses, or one common address copied into all four, plus
 * optional HTTP and RTSP ports and a streaming method, then adds each address as a camera through
 * the DataManager one request at a time. onOK builds a ServerCameraConnection per filled address
 * into _connectionList and calls sendNextRequest, which takes the first entry and calls
 * AddCameraAsync. The EventAddCamera handler records errors or warnings, may move the new camera
 * into the requested group, and calls sendNextRequest again until the list is empty. Then
 * same-named groups are merged, the progress window closes and one combined message is shown.
 * Closing unhooks the handler and clears the owner's reference to the dialog.
 */
namespace TelviTec.FusionView {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TelviTec.FusionView.ControlLib;
    using TelviTec.FusionView.Controls;
    using TelviTec.FusionView.Resources;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.Utilities;
    using TelviTec.FusionView.UISupport;
    using TelviTec.WebServiceProxy;
    using Progress = TelviTec.FusionView.Utilities.ProgressController;
    
    
    public partial class AddFoundation : Window {
        public const int DEFAULT_CONTROL_PORT = 5401;
        /// <summary>
        /// Positions of the TCP, UDP and HTTP items in xStreamingMethod; the constructor sets item
        /// tool tips only when the list holds exactly three items.
        /// </summary>
        private const int TCP_INDEX = 0;
        private const int UDP_INDEX = 1;
        private const int HTTP_INDEX = 2;
        /// <summary>
        /// onOK treats an address box holding only this prefix the same as an empty box, so that
        /// blade is skipped.
        /// </summary>
        private const string INITIAL_IP_VALUE = "192.168.";

        private DataManager _dm = DataManager.GetInstance();
        /// <summary>
        /// Queue of pending add requests, consumed from the front by sendNextRequest; onOK clears
        /// it if any entry cannot be built.
        /// </summary>
        private List<ServerCameraConnection> _connectionList = new List<ServerCameraConnection>();
        private Logger _log = Logger.GetInstance();

        /// <summary>
        /// Passed to AddCamera.MakeConnectionInfo in the argument slots this dialog has no field
        /// for.
        /// </summary>
        private TextBox _dummyTextBox = new TextBox();
        /// <summary>
        /// Stays null when the parameterless constructor is used; added cameras are then left where
        /// the DataManager places them.
        /// </summary>
        private UICameraGroup _desiredParentGroup;

        /// <summary>
        /// Each failed request appends a "\n\n"-prefixed message; onOK resets it, and a non-empty
        /// value keeps the dialog open after the batch.
        /// </summary>
        private string _errorMessage = "";
        private string _warning = "";  // non-fatal outcomes, such as cameras that were already added
        /// <summary>
        /// These three arrays are index-aligned: index i of each describes the same blade, and onOK
        /// reads them together.
        /// </summary>
        private TextBox[] _ipAddressBox;
        private TextBox[] _httpPort;
        private TextBox[] _rtspPort;
        /// <summary>
        /// Opened by onOK and closed by sendNextRequest once the queue is empty.
        /// </summary>
        private ProgressWindow _progressWindow;

        public AddFoundation() {
            this.InitializeComponent();
            _ipAddressBox = new TextBox[]{ xIPAddress, xIPAddress2, xIPAddress3, xIPAddress4 };
            _httpPort = new TextBox[] { xHTTPSPort, xHTTPSPort2, xHTTPSPort3, xHTTPSPort4};
            _rtspPort = new TextBox[] { xRTSPPort, xRTSPPort2, xRTSPPort3, xRTSPPort4};

            // set the tool tips for the streaming method list
            if ( xStreamingMethod.Items.Count == 3 )
            {
                (xStreamingMethod.Items[TCP_INDEX] as ComboBoxItem).ToolTip = UIText.Get("ToolTipStreamOverTCP");
                (xStreamingMethod.Items[UDP_INDEX] as ComboBoxItem).ToolTip = UIText.Get("ToolTipStreamOverUDP");
                (xStreamingMethod.Items[HTTP_INDEX] as ComboBoxItem).ToolTip = UIText.Get("ToolTipStreamOverHTTP");
            }
            // The combo's own tool tip starts as TCP; on_xStreamingMethod_DropDownClosed later
            // replaces it with the selected item's tool tip.
            xStreamingMethod.ToolTip = UIText.Get("ToolTipStreamOverTCP");

            // The dialog opens in common-address mode, which also checks the firewall option and
            // enables the port boxes.
            enableCommonIp(true);

            // hook up the add handler
            _dm.EventAddCamera += new GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError>(on_dm_EventAddCamera);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so controls and the event hook are set up
        /// before the group is stored.
        /// </summary>
        public AddFoundation(UICameraGroup desiredParentGroup)
            : this() {
            _desiredParentGroup = desiredParentGroup;
        }

        #region utilities
        /// <summary>
        /// True only when every HTTP and RTSP box is empty or whitespace; each loop stops at its
        /// first filled box. enableCommonIp uses it to decide whether leaving common mode may turn
        /// off the firewall option.
        /// </summary>
        private bool arePortsEmpty()
        {
            bool indeed = true;

            foreach(TextBox box in _httpPort)
            {
                if ( !String.IsNullOrWhiteSpace(box.Text) )
                {
                    indeed = false;
                    break;
                }
            }
            foreach(TextBox box in _rtspPort)
            {
                if ( !String.IsNullOrWhiteSpace(box.Text) )
                {
                    indeed = false;
                    break;
                }
            }
            return indeed;
        }

        /// <summary>
        /// Accepts exactly one digit or a dot; "7" passes, while "a" or a multi-character input
        /// such as "12" is rejected.
        /// </summary>
        private bool isValidTextInput(string text)
        {
            if (text == "0" || text == "1" || text == "2" || text == "3" || text == "4" ||
                text == "5" || text == "6" || text == "7" || text == "8" || text == "9" || text == ".")
            {
                return true;
            }

            return false;
        }

        private bool isIPAddressValid() {
            // We require the IP address.
            if (xIPAddress.Text.Trim() == "") {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Switching to common mode collapses grid rows 1 and 2 to zero height and forces ports on.
        /// Switching back restores 30-pixel rows and copies the common address into all four boxes
        /// so the typed value is kept.
        /// </summary>
        private void enableCommonIp(bool indeed) {
            if ( indeed ) {
                // with a common address the ports are always enabled
                xUseFirewall.IsChecked = true; enablePorts(true);

                xCommonIpPanel.Visibility = Visibility.Visible;
                xBigGrid.RowDefinitions[1].Height = new GridLength(0.0);
                xBigGrid.RowDefinitions[2].Height = new GridLength(0.0);

                xUseCommonIpAddress.TabIndex = 2;
            } else {
                // Ports stay enabled when any of them holds text, so typed values are not wiped.
                if (arePortsEmpty()) {
                    xUseFirewall.IsChecked = false;
                    enablePorts(false);
                }

                xCommonIpPanel.Visibility = Visibility.Collapsed;
                xBigGrid.RowDefinitions[1].Height = new GridLength(30.0);
                xBigGrid.RowDefinitions[2].Height = new GridLength(30.0);

                spreadCommonIpToEachBlade();

                xUseCommonIpAddress.TabIndex = 0;
                xIPAddress2.TabIndex = 2;
            }
            setFocus();
        }

        /// <summary>
        /// Disabling clears every port box first, so values typed earlier are not sent once the
        /// boxes are locked.
        /// </summary>
        private void enablePorts(bool indeed) {
            if (!indeed) {
                foreach(TextBox box in _httpPort) {
                    box.Text = "";
                }
                foreach(TextBox box in _rtspPort) {
                    box.Text = "";
                }
            }

            foreach(TextBox box in _httpPort) {
                box.IsReadOnly = !indeed;
                Misc.Enable(box, indeed);
            }

            foreach(TextBox box in _rtspPort) {
                box.IsReadOnly = !indeed;
                // RTSP boxes stay disabled while HTTP streaming is selected, even when ports are
                // enabled.
                Misc.Enable(box, indeed && !(xStreamingMethod.SelectedIndex == HTTP_INDEX)); // prevent changing the port when streaming over HTTP
            }

            Misc.Enable(xHTTPSPort, indeed);
            Misc.Enable(xRTSPPort, indeed && xStreamingMethod.SelectedItem != xStreamOverHTTP); // prevent changing the port
        }

        private void spreadCommonIpToEachBlade() {
            foreach(TextBox box in _ipAddressBox) {
                box.Text = xCommonIPAddress.Text;
            }
        }

        /// <summary>
        /// Clears the owner's reference to this dialog and refreshes its add button; if the owner
        /// is not a MainWindow, only a failure is logged.
        /// </summary>
        private void reEnableAddMenu() {
            MainWindow mainWindow = Owner as MainWindow;
            if ( mainWindow != null ) {
                mainWindow.cameraExplorer._addCameraDlg = null;
                mainWindow.cameraExplorer.updateAddCameraButton();
            } else {
                Logger.Fail("AddCamera dialog owner is not a MainWindow!");
            }
        }

        /// <summary>
        /// send the next request from _connectionList if there is any
        /// Otherwise, display the result
        /// </summary>
        private void sendNextRequest () {
            // Requests run strictly in order; the next one is sent only from the completion path
            // of the previous one.
            if ( _connectionList.Count > 0 ) {
                ServerCameraConnection ss = _connectionList[0];
                _connectionList.RemoveAt(0);

                _log.WriteVerbose("sendNextRequest: calling AddCameraAsync for " + ss.address);
                _dm.AddCameraAsync(this, ss);
            } else {    // request ends; could be OK
                _log.WriteVerbose("sendNextRequest: end of requests. Start repair.");

                // Runs once, after every request has completed, on the whole tree.
                TreeNode.MayMergeHomonymousGroups(UIGrove.GetInstance().Root);

                _log.WriteVerbose("sendNextRequest: end of requests. Ended repair.");

                _progressWindow.Close();

                // For debug
                UIGrove.LogGroupsUnderRoot();

                // Errors take precedence over warnings. Returning here leaves the dialog open with
                // its entries; warning and success paths close it.
                if ( _errorMessage != "" ) {    // even if _warning != ""
                    CyvitixMessageBox.ShowErrorText(this, _errorMessage);    // may have multiple errors
                    return;
                } else if ( _warning != "" ) {
                    CyvitixMessageBox.ShowWarningText(this, _warning);    // may have multiple warnings
                } else {
                    CyvitixMessageBox.ShowInfo(UIText.Get("Success"));
                }

                Close();
            }
        }

        /// <summary>
        /// Looks up the camera that already exists with the reported ID, then records an error or a warning
        /// and continues with the next request.
        /// </summary>
        /// <param name="token">AsynchTransactionData with token.Parameter being the connection to the camera</param>
        /// <param name="cyvitixError">the error reported for the duplicate camera</param>
        private void handleDuplicateCameraID(AsynchTransactionData token, CyvitixError cyvitixError)
        {
            // Written by the first delegate and read by the second, so both are declared outside
            // them.
            UICamera returnedCamera = null;
            string strId = string.Empty;

            MiscUtils.DoThread("", 100000,
            delegate {
                if ( cyvitixError.Parameters != null && cyvitixError.Parameters.Count > 0 ) {
                    strId = cyvitixError.Parameters[0];
                    if (!string.IsNullOrEmpty(strId)) {
                        // The ID from the error is prefixed before parsing: an ID "42" becomes
                        // "null;42".
                        string strId1 = "null"; strId1 += ';'; strId1 += strId;
                        ServerViqID serverID = ServerViqID.CreateFromString(strId1);
                        if ( ServerViqID.IsValid(serverID) ) {
                            returnedCamera = _dm.GetCamera(serverID, false);
                        }
                    }
                }
            },
            delegate(Exception ex) {
                // A missing, invalid or unknown ID counts as an error. A known camera is only a
                // warning and is highlighted in the tree.
                if ( returnedCamera == null ) {
                    ServerCameraConnection conn = token.Parameter as ServerCameraConnection;
                    if ( conn != null ) {
                        _errorMessage += "\n\n" + UIText.Format("SrvErrDuplicateCameraId", strId, conn.address);
                    } else {
                        _errorMessage += "\n\n" + UIText.Format("SrvErrDuplicateCameraId", strId, "");
                    }
                } else {
                    _warning += "\n\n" + UIText.Format("CameraAddedAlready", returnedCamera.Name, returnedCamera.IPAddress);

                    // Highlight it in the camera tree
                    MainWindow mainWindow = MiscUtils.ApplicationWindow as MainWindow;
                    CameraTree tree = mainWindow.cameraExplorer.xCameraTree;
                    bool makeCurrentNode = true;
                    tree.ShowTreeNode(returnedCamera, false, makeCurrentNode);
                }

                // The event handler returned without advancing the queue, so the batch continues
                // from here.
                sendNextRequest();
                return;
            },
            ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Finds the camera's tree node and reads its group from the container node's Tag. It moves
        /// the camera only when that group's ID differs from the requested one, then brings the
        /// requested group into view.
        /// </summary>
        private void placeInDesiredGroup(UICamera camera) {
            TreeNode node = _dm.FindCameraTreeNode(camera);
            if(node != null) {
                UICameraGroup group = node.ContainerNode.Tag as UICameraGroup;
                Logger.Assert(group != null, "Null parent group for added camera");
                if(group != null && group.ID != _desiredParentGroup.ID) {
                    _log.WriteVerbose("--- AddCameraAsync event handler --- MoveCamera");
                    _dm.MoveCamera(camera, _desiredParentGroup);

                    MainWindow mainWindow = Owner as MainWindow;
                    if( mainWindow != null ) {
                        mainWindow.cameraExplorer.xCameraTree.UnselectAll();
                        bool makeCurrentNode = true;
                        bool horzScrollToNode = false;
                        mainWindow.cameraExplorer.xCameraTree.ShowTreeNode(_desiredParentGroup, makeCurrentNode, horzScrollToNode);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the caret after any existing text so typing continues at the end of the address.
        /// </summary>
        private void setFocus() {
            if ( xUseCommonIpAddress.IsChecked == true ) {
                xCommonIPAddress.SelectionStart = xCommonIPAddress.Text.Length;
                xCommonIPAddress.Focus();
            } else {
                foreach(TextBox box in _ipAddressBox) {
                    box.SelectionStart = box.Text.Length;
                }
                xIPAddress.Focus();
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Activates and focuses only after the content has rendered, so focus lands on a visible
        /// box.
        /// </summary>
        private void onContentRendered(object sender, EventArgs e) {
            this.Activate();
            setFocus();
        }

        private void xIPAddress_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            if ( !isValidTextInput(e.Text) ) {
                e.Handled = true;
            }
        }

        // allow only a "port value shape"
        private void xControlPort_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Ports take digits only; the dot that addresses allow is rejected here.
            if ( !isValidTextInput(e.Text) || e.Text == "." ) {
                e.Handled = true;
            }
        }

        private void onOK(object sender, RoutedEventArgs e) {
            // Clears results from a previous attempt, since a failed batch leaves the dialog open.
            _errorMessage = _warning = "";
            if ( xUseCommonIpAddress.IsChecked == true ) {
                spreadCommonIpToEachBlade();
            }

            for ( int i = 0; i < 4; ++i ) {

                string ipAddressText = _ipAddressBox[i].Text;
                // Blank boxes and boxes holding only the default prefix are skipped; other blades
                // are still added.
                if ( String.IsNullOrWhiteSpace(ipAddressText) || ipAddressText == INITIAL_IP_VALUE ) {
                    continue;   // skip this blade
                }

                bool isUsingFirewall = xUseFirewall.IsChecked==true;

                ServerCameraConnection ss = AddCamera.MakeConnectionInfo(_ipAddressBox[i], _dummyTextBox,
                                            _httpPort[i], _rtspPort[i], _dummyTextBox,  // not used
                                            xStreamingMethod, xStreamOverTCP, xStreamOverHTTP, isUsingFirewall);
                // A single bad entry cancels the whole batch, so no partial set of requests is
                // sent.
                if ( ss == null ) {
                    _connectionList.Clear();
                    return;      // already shown error message.
                }
                _connectionList.Add(ss);
            }

            // Reached when every box was blank or held only the prefix.
            if ( _connectionList.Count == 0 ) {
                CyvitixMessageBox.ShowError("NoBladesToAdd");
                return;
            }

            // The progress window must exist before the chain starts, because sendNextRequest
            // closes it when the queue empties.
            _progressWindow = ProgressWindow.OpenSimpleAsymptotic(this, UIText.Get("AddingRSeries"), false);
            sendNextRequest();
        }

        // Each request adds one connection; the next request is sent once this one completes.
        void on_dm_EventAddCamera(UICamera camera, AsynchTransactionData token, CyvitixError cyvitixError)
        {
            Logger.Assert(token != null, "Async token is null");
            // Ignores completions of requests started by other callers of AddCameraAsync.
            if (token.IsCaller(this)) {
                if (cyvitixError != null) {
                    _log.WriteVerbose("--- AddCameraAsync  event handler --- error");
                    if( cyvitixError.ErrorId == "SrvErrDuplicateCameraId" ) {
                        handleDuplicateCameraID(token, cyvitixError);
                        return;     // the lookup completion sends the next request
                    } else if( cyvitixError.ErrorId == "SrvErrCanNotConnect") {
                        // For connection and version errors the server's own description is shown;
                        // any other error ID gets a generic message.
                        _errorMessage += "\n\n" + cyvitixError.ErrorDescription;
                    } else if( cyvitixError.ErrorId == "SrvErrIncompatibleVersion") {
                        _errorMessage += "\n\n" + cyvitixError.ErrorDescription;
                    } else {
                        _errorMessage += "\n\n" + UIText.Get("ErrCameraAddFailed");
                    }
                } else {
                    _log.WriteVerbose("--- AddCameraAsync event handler --- OK");
                    Logger.Assert(camera != null, "No server error reported but camera is null");
                    // A successful add moves the camera only when a target group was supplied.
                    if ( _desiredParentGroup != null ) {
                        placeInDesiredGroup(camera);
                    }
                }

                // Every outcome except a duplicate ID advances the queue here.
                sendNextRequest();
            }
        }

        private void onClose(object sender, RoutedEventArgs e) {
            Close();
        }

        private void on_xUseFirewall_Click(object sender, RoutedEventArgs e)
        {
            enablePorts( xUseFirewall.IsChecked == true);
        }

        /// <summary>
        /// Stops the progress display, unhooks the add handler and re-enables the add button.
        /// </summary>
        private void on_Closed(object sender, EventArgs e)
        {
            // Runs on every close, including one before any request was sent.
            Progress.Stop();

            _dm.EventAddCamera -= on_dm_EventAddCamera;
            reEnableAddMenu();
        }

        private void on_xStreamingMethod_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox senderBox = sender as ComboBox;
            if (senderBox != null) {
                // Columns 1 to 4 map to RTSP boxes 0 to 3; for example, column 3 selects
                // _rtspPort[2]. Combos in other columns are ignored.
                int col = Grid.GetColumn(senderBox);
                // col starts from 1
                if (col > 0 && col <= 4) {
                    col--;  // col starts from 1 to index into _rtspPort[]

                    // The box is first disabled for every protocol and re-enabled only when ports
                    // are on and the selection is not HTTP.
                    Misc.Enable(_rtspPort[col], false); // disable entry for any protocol
                    // then enable it again unless the protocol is HTTP
                    if (xUseFirewall.IsChecked==true && senderBox.SelectedIndex != HTTP_INDEX ) {
                        Misc.Enable(_rtspPort[col], true);
                    }

                    // show the selected protocol's tool tip
                    string toolTip = (senderBox.SelectedItem as ComboBoxItem).ToolTip as string;
                    senderBox.ToolTip = toolTip;
                }
            }
        }

        /// <summary>
        /// Checking the box enters common-address mode; unchecking spreads the common address to
        /// each blade.
        /// </summary>
        private void on_xUseCommonIpAddress_Click(object sender, RoutedEventArgs e)
        {
            enableCommonIp(xUseCommonIpAddress.IsChecked == true);
        }
        #endregion
    }
}
