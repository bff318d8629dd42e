using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using Fusion = TelviTec.FusionView;
using Progress = TelviTec.FusionView.Utilities.ProgressController;

namespace TelviTec.FusionView {
    public partial class CameraExplorer : UserControl {
        /// <summary>
        /// Passes through to the tree's single selected node; handlers fall back to it when the
        /// menu requestor's targets do not name exactly one camera.
        /// </summary>
        public TreeNode SelectedTreeNode {
            get {
                return xCameraTree.SelectedTreeNode;
            }
        }
        /// <summary>
        /// Passes through to the tree's whole selection; DeleteButton_Click walks it from the end,
        /// and getSelectedCameras expands any group in it into that group's cameras.
        /// </summary>
        public TreeNodesCollection SelectedTreeNodes {
            get {
                return xCameraTree.SelectedTreeNodes;
            }
        }
        Logger _log = Logger.GetInstance();
        /// <summary>
        /// The four manager singletons are fetched in Initialize and stay null until then; a
        /// non-null _dm is what makes a second Initialize call return early, and updateControls
        /// treats a null _searchMgr as "not usable" and only clears the selection.
        /// </summary>
        SecurityManager _sm;
        DataManager _dm;
        ExtendedViewManager _evm;
        SearchManager _searchMgr;
        /// <summary>
        /// The most recent Add Camera dialog; addCamera, updateAddCameraButton, updateControls and
        /// the single-selection menu check whether it is still visible, so a second dialog is never
        /// opened next to a visible one.
        /// </summary>
        internal AddCamera _addCameraDlg = null;
        /// <summary>
        /// Set when an import actually starts and cleared on completion or cancellation;
        /// on_treeImporter_EventImportCompleted harvests results only while it and the progress
        /// window are both still non-null.
        /// </summary>
        UITreeExport _treeImporter = null;
        /// <summary>
        /// Total and done counters shared by export and import; on_treeExporter_EventItemProcessed
        /// bumps the done counter and copies it into the progress window, whose maximum is set from
        /// the total.
        /// </summary>
        int _treeExporterItemsToProcess = 0;
        int _treeExportedItemsProcessed = 0;
        /// <summary>
        /// Non-null while an export or import progress window is open;
        /// ImportCameraTreeMenuItem_Click refuses to start another import while it is set.
        /// </summary>
        ProgressWindow _treeExporterProgress = null;
        /// <summary>
        /// Folder of the last file picked for export or import; while it is empty, both file
        /// dialogs start in the configuration folder.
        /// </summary>
        string _lastTreeExportFolder = "";

        /// <summary>The optimal width for this control </summary>
        public const double OPTIMAL_WIDTH = 320;
        /// <summary>
        /// The requestor whose context menu was built last by handleShowContextMenu; menu click
        /// handlers read its MenuTargets, and toolbar clicks set it to null so they do not act on
        /// targets left over from an earlier menu.
        /// </summary>
        IMenuRequestor _menuRequestor;

        /// <summary>
        /// The confirmation list currently shown by deleteCameras; on_DeleteCamerasConfirmed
        /// compares by reference so that only this control's box causes deletion, and it resets the
        /// field to null afterwards.
        /// </summary>
        MessageList _messageList = null;

        /// <summary>
        /// IDs of devices with a reconnect in flight; reconnectCamera skips an ID that is already
        /// here, and onCameraReconnected removes it and reports an error only for IDs found here.
        /// </summary>
        private List<ServerViqID> _camerasToReconnect = new List<ServerViqID>();

        /// <summary>
        /// Menu items fetched once from the control's resources in Initialize and reused on every
        /// menu rebuild; the toolbar-paired ones are toggled through EnableContextFeature, the
        /// others are added with AddContextMenuItem or Misc.AddMenuItem.
        /// </summary>
        MenuItem _deleteMenuItem = null;
        MenuItem _configRegionsMenuItem = null;
        MenuItem _ignoreAlarmsMenuItem = null;
        MenuItem _monitorAlarmsMenuItem = null;
        MenuItem _newGroupMenuItem = null;
        MenuItem _createRuleMenuItem = null;
        MenuItem _editConnectionMenuItem = null;
        MenuItem _advancedOptionsMenuItem = null;

        /// <summary>
        /// True from a Discovery click until the discovery completion callback runs; updateControls
        /// and the single-selection menu keep the Discovery button disabled while it is set, and
        /// Reset clears it.
        /// </summary>
        private bool _discoveryInProgress = false;

        /// <summary>
        /// Only the double-click handler is attached here; manager singletons, menu items and other
        /// subscriptions wait for Initialize.
        /// </summary>
        public CameraExplorer() {
            InitializeComponent();
            xCameraTree.CameraTreeDoubleClick += on_CameraTreeDoubleClick;
        }

        /// <summary>
        /// Returns at once in MiniView mode, and also when _dm is already set, so the setup below
        /// runs at most once per instance. Most subscriptions are removed just before being added,
        /// so each of those handlers stays attached a single time to its source.
        /// </summary>
        public void Initialize() {
            if (DebugIni.MiniView) {
                return;
            }

            if (_dm != null) {
                return;
            }

            _sm = SecurityManager.GetInstance();
            _dm = DataManager.GetInstance();
            _evm = ExtendedViewManager.GetInstance();
            _searchMgr = SearchManager.GetInstance();

            // A key that is missing or holds something other than a MenuItem leaves the field
            // null.
            _deleteMenuItem = Resources["DeleteMenuItem"] as MenuItem;
            _configRegionsMenuItem = Resources["ConfigRegionsMenuItem"] as MenuItem;
            _ignoreAlarmsMenuItem = Resources["IgnoreAlarmsMenuItem"] as MenuItem;
            _monitorAlarmsMenuItem = Resources["MonitorAlarmsMenuItem"] as MenuItem;
            _newGroupMenuItem = Resources["NewGroupMenuItem"] as MenuItem;
            _createRuleMenuItem = Resources["CreateRuleMenuItem"] as MenuItem;
            _editConnectionMenuItem = Resources["EditConnectionMenuItem"] as MenuItem;
            _advancedOptionsMenuItem = Resources["AdvancedOptionsMenuItem"] as MenuItem;

            _sm.EventNoLoggedOnCamerasLeft -= onEventNoLoggedInCamerasLeft;
            WebServiceWrapper.GetInstance().EventReconnectCamera -= onCameraReconnected;
            _dm.EventCameraModified -= on_EventCameraModified;
            _dm.EventCameraDeleted -= on_EventCameraDeleted;

            _sm.EventNoLoggedOnCamerasLeft += onEventNoLoggedInCamerasLeft;
            WebServiceWrapper.GetInstance().EventReconnectCamera += onCameraReconnected;
            _dm.EventCameraModified += on_EventCameraModified;
            _dm.EventCameraDeleted += on_EventCameraDeleted;

            // Tree setup and selection tracking are deferred until the shared camera tree reports
            // its root, through on_RootNodeInitialized.
            UIGrove.GetInstance().CameraTree.EventRootInitialized += on_RootNodeInitialized;

            // The master process receives the per-camera commands forwarded by other processes and
            // opens the dialogs itself; a non-master process only receives the enable and disable
            // alarm broadcasts that monitorAlarmsOnCamera sends from the master.
            if (MiscUtils.IsMasterProcess) {
                _evm.EventInformationCommand -= on_EventInformationCommand;
                _evm.EventLocateDeviceCommand -= on_EventLocateDeviceCommand;
                _evm.EventIgnoreAlarmsCommand -= on_EventIgnoreOrMonitorAlarmsCommand;
                _evm.EventMonitorAlarmsCommand -= on_EventIgnoreOrMonitorAlarmsCommand;
                _evm.EventConfigureCameraCommand -= on_EventConfigureCameraCommand;
                _evm.EventConfigureRulesCommand -= on_EventConfigureRulesCommand;
                _evm.EventConfigureRegionsCommand -= on_EventConfigureRegionsCommand;
                _evm.EventConfigureIQTrackCommand -= on_EventConfigureIQTrackCommand;
                _evm.EventReconnectCommand -= on_EventReconnectCommand;
                _evm.EventEditConnectionCommand -= on_EventEditConnectionCommand;
                _evm.EventForceLoginCommand -= on_EventForceLoginCommand;
                _evm.EventReviewConnectionsCommand -= on_EventReviewConnectionsCommand;
                _evm.EventLoginToCameraCommand -= on_EventLoginToCameraCommand;
                _evm.EventLogoutfromCameraCommand -= on_EventLogoutfromCameraCommand;
                _evm.EventAdvancedCommand -= on_EventAdvancedCommand;

                _evm.EventInformationCommand += on_EventInformationCommand;
                _evm.EventLocateDeviceCommand += on_EventLocateDeviceCommand;
                _evm.EventIgnoreAlarmsCommand += on_EventIgnoreOrMonitorAlarmsCommand;
                _evm.EventMonitorAlarmsCommand += on_EventIgnoreOrMonitorAlarmsCommand;
                _evm.EventConfigureCameraCommand += on_EventConfigureCameraCommand;
                _evm.EventConfigureRulesCommand += on_EventConfigureRulesCommand;
                _evm.EventConfigureRegionsCommand += on_EventConfigureRegionsCommand;
                _evm.EventConfigureIQTrackCommand += on_EventConfigureIQTrackCommand;
                _evm.EventReconnectCommand += on_EventReconnectCommand;
                _evm.EventEditConnectionCommand += on_EventEditConnectionCommand;
                _evm.EventForceLoginCommand += on_EventForceLoginCommand;
                _evm.EventReviewConnectionsCommand += on_EventReviewConnectionsCommand;
                _evm.EventLoginToCameraCommand += on_EventLoginToCameraCommand;
                _evm.EventLogoutfromCameraCommand += on_EventLogoutfromCameraCommand;
                _evm.EventAdvancedCommand += on_EventAdvancedCommand;
            }
            else {
                _evm.EventDisableAlarmsCommand -= on_EventDisableAlarmsCommand;
                _evm.EventEnableAlarmsCommand -= on_EventEnableAlarmsCommand;

                _evm.EventDisableAlarmsCommand += on_EventDisableAlarmsCommand;
                _evm.EventEnableAlarmsCommand += on_EventEnableAlarmsCommand;
            }

            // Context menu requests raised by other requestors, such as a live video camera or the
            // device menu helper, arrive here and are built by the same code as the tree's own
            // menu.
            EventBroadcaster.EventRequestShowContextMenu -= on_RequestShowContextMenu;
            EventBroadcaster.EventRequestShowContextMenu += on_RequestShowContextMenu;

            _searchMgr.EventSearchInProgressStatus += on_EventSearchInProgressStatus;
        }
        /// <summary>
        /// Hands tree loading to DataManager; Initialize has to run first, because _dm is null
        /// until then.
        /// </summary>
        public void InitTree() {
            _dm.InitCameraTree();
        }

        /// <summary>
        /// When the button is shown, the tree's top margin goes from 1 to -9, moving the tree up by
        /// 10 units; hiding the button puts the margin back to 1.
        /// </summary>
        public void ShowAddCamerasToSearchButton(bool indeed) {
            Visibility v = Visibility.Collapsed;
            xCameraTree.Margin = new Thickness(0, 1, 0, 0);
            if (indeed) {
                v = Visibility.Visible;
                xCameraTree.Margin = new Thickness(0, -9, 0, 0);
            }
            xBottomExtention.Visibility = v;
        }
        /// <summary>
        /// On success the tree is initialized and the selection handler attached, removed first so
        /// it is never attached twice; on failure an error box is shown and
        /// MiscUtils.ThrowStopEvent is called.
        /// </summary>
        void on_RootNodeInitialized(bool success) {
            if (success) {
                xCameraTree.Init();
                xCameraTree.NodeSelectionChanged -= onNodeSelectionChanged;
                xCameraTree.NodeSelectionChanged += onNodeSelectionChanged;
            }
            else {
                CyvitixMessageBox.ShowErrorText(UIText.Get("RootNodeIsNull"));
                MiscUtils.ThrowStopEvent();
            }
        }
        #region Add / Delete / Modify Nodes 

        /// <summary>
        /// For a video server or foundation, every sub-camera is brought into view instead of the
        /// device node, which opens the device's branch; for any other device, and for an ID the
        /// data manager does not know, ShowTreeNode gets the ID directly.
        /// </summary>
        private void locateDeviceInTree(ServerViqID deviceId) {
            UICamera camera = _dm.FindCamera(deviceId);
            if (camera != null) {
                if (camera.IsVideoServer || camera.IsFoundation) {
                    // For video servers we need to expand node and show channels
                    foreach (UICamera subCamera in camera.SubCameras) {
                        xCameraTree.ShowTreeNode(subCamera.ID, false, true);
                    }
                    return;
                }
            }
            xCameraTree.ShowTreeNode(deviceId, false, true);
        }

        /// <summary>
        /// Keeps the Add Camera button in the tree's toolbar disabled for as long as the Add Camera
        /// dialog is visible.
        /// </summary>
        internal void updateAddCameraButton() {
            bool addCamera = true;
            if ((_addCameraDlg != null) && (_addCameraDlg.Visibility == Visibility.Visible)) {
                addCamera = false;
            }
            xCameraTree.EnableContextFeature(AddCameraButton, null, addCamera);
        }
        #endregion

        #region Context Menu 

        /// <summary>
        /// Remove existing menu, and show updated one.
        /// </summary>
        /// <param name="openMenu"></param>
        private void ShowOrUpdateCameraTreeMenu(bool openMenu = true) {
            // Does nothing unless the tree allows node editing and the selection holds a group or
            // an accessible camera. With openMenu false the items are rebuilt without popping up
            // the menu, as after opening the Add Camera dialog or when no logged-on cameras
            // remain.
            if (!xCameraTree.AllowNodeEditing) {
                return;
            }

            // The flag becomes true for either a group or an accessible camera, and the first such
            // node ends the scan.
            bool groupSelected = false;
            foreach (TreeNode tn in this.SelectedTreeNodes) {
                if (tn.Tag is UICameraGroup) {
                    groupSelected = true;
                    break;
                }
                else {
                    UICamera uc = tn.Tag as UICamera;
                    if (uc != null && uc.Accessible) {
                        groupSelected = true;
                        break;
                    }
                }
            }
            if (!groupSelected) {
                return;
            }

            // Rebuild camera tree menu
            handleShowContextMenu(xCameraTree, openMenu);
        }

        /// <summary>
        /// Folds all targets into one set of flags, then adds one item per flag. A group target
        /// clears the login-state flags gathered so far, so the order of targets matters. Example:
        /// a disconnected camera A followed by a logged-in camera B sets loggedOut, keeps loggedIn
        /// false because loggedOut is already set, and sets foundationChannel, so Reconnect and Log
        /// off appear but Log in does not.
        /// </summary>
        private void configureMultiSelectionMenu(List<TreeNodeObject> menuTargets) {
            if (_menuRequestor == null) {
                return;
            }

            // Configure Delete button
            bool deletable = true;
            // The root group cannot be deleted; the same test is repeated after the loop, because
            // a logged-in camera sets deletable back to true.
            if (menuTargets.Contains(xCameraTree.Root.Tag)) {
                deletable = false; // Cannot delete the root node
            }

            bool loggedOut = false;
            bool settingsForCapture = false;
            bool loggedIn = false;
            bool foundationChannel = false;
            bool noForce = false;
            bool monitor = false;
            foreach (TreeNodeObject camOrGroup in menuTargets) {
                // Inside a group, advanced settings are offered if any camera in it allows
                // CanAdvanced, and the alarm switches are OR-ed over all its cameras.
                if (camOrGroup is UICameraGroup) {
                    loggedOut = false;
                    loggedIn = false;
                    foundationChannel = false;
                    foreach (ServerViqID cam in (camOrGroup as UICameraGroup).AllCameraIDs) {
                        if (_sm.IsAllowed(OperatorRights.CanAdvanced, cam)) {
                            settingsForCapture = true;
                        }
                        turnMonitoringSwitches(cam, ref noForce, ref monitor);
                    }
                } 
                else if (camOrGroup is UICamera) {
                    UICamera cam = camOrGroup as UICamera;
                    // Disconnected or reset cameras ask for Reconnect and block the Log in entry
                    // for all later targets, since loggedIn is only set while loggedOut is still
                    // false.
                    if (cam.IsDisconnected || cam.State == (int)UICamera.DeviceState.Reset) {
                        loggedOut = true;
                        loggedIn = false;
                    }
                    else if (cam.IsLoggedIn) {
                        deletable = true;
                        settingsForCapture |= _sm.IsAllowed(OperatorRights.CanAdvanced, camOrGroup.ID);
                        turnMonitoringSwitches(cam.ID, ref noForce, ref monitor);
                        foundationChannel = true;
                        if (!loggedOut) {
                            loggedIn = true;
                        }
                    }
                    else if (!loggedOut) {
                        loggedIn = true;
                    } 
                }
            }

            // If any target is a foundation, the Log in, Log off and Reconnect entries are all
            // suppressed and advanced settings are forced on; the first foundation found ends this
            // loop.
            foreach (TreeNodeObject camOrGroup in menuTargets) {
                if (camOrGroup is UICamera) {
                    UICamera cam = camOrGroup as UICamera;
                    if (cam.IsFoundation) {
                        // no logging off from foundation channels
                        foundationChannel = loggedIn = loggedOut = false;
                        settingsForCapture = true;
                        break;
                    }
                }
            }

            // Only the camera tree and the device menu helper may offer Delete, and never while
            // the root is among the targets.
            if (menuTargets.Contains(xCameraTree.Root.Tag) || !(_menuRequestor is CameraTree) && !(_menuRequestor is Fusion.UISupport.DeviceMenuHelper)) {
                deletable = false;
            }
            // End of Delete button check

            if (!(deletable || loggedOut || settingsForCapture || loggedIn || foundationChannel)) {
                return;
            }

            // Delete is routed through the requestor, which can enable both a toolbar button and a
            // menu item, while the remaining entries are appended only when their flag is set.
            _menuRequestor.EnableContextFeature(this.DeleteButton, _deleteMenuItem, deletable);

            if (loggedOut) {
                _menuRequestor.AddContextMenuItem(Resources["ReconnectMenuItem"] as MenuItem);
            }
            if (noForce) {
                _menuRequestor.AddContextMenuItem(_ignoreAlarmsMenuItem);
            }
            if (monitor) {
                _menuRequestor.AddContextMenuItem(_monitorAlarmsMenuItem);
            }
            if (loggedIn) {
                _menuRequestor.AddContextMenuItem(Resources["LoginToCameraMenuItem"] as MenuItem);
            }
            if (foundationChannel) {
                _menuRequestor.AddContextMenuItem(Resources["LogOffCameraMenuItem"] as MenuItem);
            }
            if (settingsForCapture) {
                _menuRequestor.AddContextMenuItem(_advancedOptionsMenuItem);
            }
        }


        /// <summary>
        /// Starts every flag from a default, adjusts the flags by target type (camera or group),
        /// then emits items in a fixed order. For the camera tree, Delete, Settings, Regions and
        /// New Group are toggled through EnableContextFeature, which covers both a toolbar button
        /// and a menu item; for the device menu helper and other requestors, the matching items are
        /// appended directly.
        /// </summary>
        private void configureSingleSelectionMenu(TreeNodeObject menuTarget) {
            if (_menuRequestor == null) {
                return;
            }
            // Some default values
            bool expandTree = false;
            bool dismissMessage = false;
            bool information = false;
            bool locateDevice = false;
            bool allowNewGroup = false;
            bool configRegions = false;
            bool advancedOptions = false;
            bool deletable = true;
            bool addCamera = true;
            bool editConnection = true;
            bool renamable = true;
            bool ignoreAlarms = false;
            bool monitorAlarms = false;
            bool settingsForCapture = false;
            bool reconnect = false;
            bool exportCameraTree = false;
            bool importCameraTree = false;
            bool forceLogin = false;
            bool reviewConnections = false;
            bool loginToCamera = false;
            bool logOffFromCamera = false;
            bool sortCameraTree = false;

            // Add Camera is withheld while the dialog is still visible, so a second dialog cannot
            // be opened from the menu.
            if (_addCameraDlg != null && _addCameraDlg.Visibility == Visibility.Visible) {//Do not allow adding the second dialog
                addCamera = false;
            }
            /* Process Add Camera and Discover buttons */
            if (_menuRequestor is CameraTree) {
                // The tree's Add Camera and Discovery buttons are refreshed on every single-target
                // menu build, not only from updateControls.
                xCameraTree.EnableContextFeature(AddCameraButton, null, addCamera);
                xCameraTree.EnableContextFeature(DiscoveryButton, null, !_discoveryInProgress);
            }

            // The requestor's menu is emptied before items are appended, so each build starts from
            // nothing.
            ContextMenu cmenu = _menuRequestor.ContextMenu;
            ItemCollection items = cmenu.Items;
            items.Clear();

            /// Process everything what is camera related
            UICamera camera = menuTarget as UICamera;
            if (camera != null) {
                // Dismissing a server message is only offered in the tree and only while the
                // camera has a nonzero message mask.
                if (camera.MessageMask != 0 && _menuRequestor is CameraTree) {
                    dismissMessage = true;
                }

                information = true;
                // Locate Device makes sense only outside the tree, for example from a live video
                // view, because in the tree the node is already visible.
                locateDevice = !(_menuRequestor is CameraTree);

                allowNewGroup = false;
                addCamera = false;
                renamable = false;
                // Rename, settings, alarm switching and regions also need the camera to be Ready,
                // but advanced options need only a login and the CanAdvanced right.
                if (camera.IsLoggedIn) {
                    if (camera.Ready) {
                        renamable = _sm.IsAllowed(OperatorRights.CanConfigureCamera, camera.ID);
                        settingsForCapture = true;
                        if (_sm.IsAllowed(OperatorRights.CanManageCameraServer, camera.ID)) {
                            // Exactly one of the two alarm items is offered, chosen by the
                            // camera's current monitoring state.
                            ignoreAlarms = camera.IsMonitoringAlarms;
                            monitorAlarms = !ignoreAlarms;
                        }
                        configRegions = !camera.IsVideoServer && _sm.IsAllowed(OperatorRights.CanModifyCameraTree, camera.ID);
                    }
                    advancedOptions = _sm.IsAllowed(OperatorRights.CanAdvanced, camera.ID);
                }
                // A logged-in camera offers both re-login and log off; a camera whose login failed
                // offers only a new login.
                if (camera.IsLoggedIn) {
                    loginToCamera = true;
                    logOffFromCamera = true;
                }
                else if (camera.State == (int)UICamera.DeviceState.LoginFailed) {
                    loginToCamera = true;
                }
                reconnect = camera.MayReconnect;
                // Review Connections needs force-login support, a login and the CanForceLogin
                // right; Force Login needs force-login support and a busy camera.
                if (camera.SupportsForceLogin()) {
                    if (camera.IsLoggedIn && _sm.IsAllowed(OperatorRights.CanForceLogin, camera.ID)) {
                        reviewConnections = true;
                    }
                    if (camera.IsBusy) {
                        forceLogin = true;
                    }
                }
                // The security manager's CameraIds collection is locked while its Count is read;
                // when it is empty, a busy camera that supports force login gets the Force Login
                // entry.
                lock (_sm.CameraIds) {
                    if (_sm.CameraIds.Count == 0 && camera.SupportsForceLogin() && camera.IsBusy) {
                        forceLogin = true;
                    }
                }

                if (_menuRequestor is LiveVideoCamera) {
                    renamable = false;
                }
                // A foundation keeps none of the connection, rename or region entries, and its
                // alarm items come from its sub-cameras through turnMonitoringSwitches, after
                // ignoreAlarms has been cleared.
                if (camera.IsFoundation) {
                    renamable = false;
                    ignoreAlarms = false;
                    configRegions = false;
                    editConnection = false;
                    reviewConnections = false;
                    loginToCamera = false;
                    logOffFromCamera = false;
                    turnMonitoringSwitches(camera.ID, ref ignoreAlarms, ref monitorAlarms);
                }
            }
            else if (menuTarget is UICameraGroup) {
                // A group can get a new subgroup and an expand entry, but no settings, regions or
                // connection editing.
                allowNewGroup = true;
                ignoreAlarms = false;
                settingsForCapture = false;
                configRegions = false;
                editConnection = false;
                expandTree = true;

                UICameraGroup group = (SelectedTreeNode.Tag as UICameraGroup);
                // The root cannot be renamed or deleted and is the only node offering tree export,
                // import and sort.
                if (group.IsRoot) {
                    renamable = false;
                    deletable = false;
                    exportCameraTree = importCameraTree = true;
                    sortCameraTree = true;
                }

                // Advanced options appear if any camera in the group allows them; because the
                // switches are OR-ed, a group that mixes monitored and ignored cameras shows both
                // alarm items.
                foreach (ServerViqID cam in group.AllCameraIDs) {
                    if (_sm.IsAllowed(OperatorRights.CanAdvanced, cam)) {
                        advancedOptions = true;
                    }
                    turnMonitoringSwitches(cam, ref ignoreAlarms, ref monitorAlarms);
                }
            }

            // From here on, items are appended in a fixed order, which is the order the user sees.
            if (expandTree) {
                Misc.AddMenuItem(items, Resources["ExpandTreeMenuItem"] as MenuItem);
            }

            /* When a camera has a message to dismiss make a special case for the message. */
            if (dismissMessage) {
                Misc.AddMenuItem(items, Resources["DismissMessageMenuItem"] as MenuItem);
            }
            if (information) {
                Misc.AddMenuItem(items, Resources["InformationMenuItem"] as MenuItem);
            }
            if (locateDevice) {
                Misc.AddMenuItem(items, Resources["LocateDeviceMenuItem"] as MenuItem);
            }
            if (renamable) {
                Misc.AddMenuItem(items, Resources["RenameMenuItem"] as MenuItem);
            }
            if (ignoreAlarms) {
                Misc.AddMenuItem(items, _ignoreAlarmsMenuItem);
            }
            if (monitorAlarms) {
                Misc.AddMenuItem(items, _monitorAlarmsMenuItem);
            }

            /* Security restrictions */
            {
                {
                    // For the camera tree, the toolbar button and its menu item are enabled or
                    // disabled together; otherwise the menu item is simply present or absent.
                    if (_menuRequestor is CameraTree) {
                        xCameraTree.EnableContextFeature(this.DeleteButton, _deleteMenuItem, deletable);
                        xCameraTree.EnableContextFeature(CameraSettingsButton, Resources["DeviceSettingsMenuItem"] as MenuItem, settingsForCapture);
                    }
                    else if (_menuRequestor is Fusion.UISupport.DeviceMenuHelper) {
                        if (deletable) {
                            Misc.AddMenuItem(items, _deleteMenuItem);
                        }
                        if (settingsForCapture) {
                            Misc.AddMenuItem(items, Resources["DeviceSettingsMenuItem"] as MenuItem);
                        }
                    }
                    else if (settingsForCapture) {
                        Misc.AddMenuItem(items, Resources["DeviceSettingsMenuItem"] as MenuItem);

                    }
                    if (reconnect) {
                        Misc.AddMenuItem(items, Resources["ReconnectMenuItem"] as MenuItem);
                    }
                    if (forceLogin) {
                        Misc.AddMenuItem(items, Resources["ForceLoginMenuItem"] as MenuItem);
                    }

                    // The separator before the rule entry is added only when items already exist,
                    // and a live video requestor gets that separator even when regions are not
                    // configurable.
                    if (configRegions || (_menuRequestor is LiveVideoCamera)) {
                        if (items.Count > 0) {
                            Misc.AddMenuSeparator(items, Resources["MenuItemSeparator2"] as Separator);
                        }
                        if (configRegions) {
                            Misc.AddMenuItem(items, _createRuleMenuItem);
                        }
                    }

                    // Regions and New Group follow the same split: they are toggled in the tree,
                    // and appended directly elsewhere only when regions apply.
                    if (_menuRequestor is CameraTree) {
                        xCameraTree.EnableContextFeature(this.ConfigRegionsButton, _configRegionsMenuItem, configRegions);
                        xCameraTree.EnableContextFeature(this.NewGroupButton, _newGroupMenuItem, allowNewGroup);
                    }
                    else if (configRegions) {
                        Misc.AddMenuItem(items, _configRegionsMenuItem);
                    }

                    // Auto zoom configuration is offered for plain cameras only, not for video
                    // servers or foundations, and a separator closes the camera section when any
                    // item precedes it.
                    if (camera != null) {
                        if (!camera.IsVideoServer && !camera.IsFoundation) {
                            Misc.AddMenuItem(items, Resources["ConfigAutoZoomMenuItem"] as MenuItem);
                        }

                        if (items.Count > 0) {
                            Misc.AddMenuSeparator(items, Resources["MenuItemSeparator"] as Separator);
                        }
                    }

                    {
                        if (addCamera) {
                            Misc.AddMenuItem(items, Resources["AddDeviceMenuItem"] as MenuItem);
                        }

                        if (editConnection) {
                            Misc.AddMenuItem(items, _editConnectionMenuItem);
                        }

                        // Sort is followed by its own separator, so export and import form a
                        // separate block.
                        if (sortCameraTree) {
                            Misc.AddMenuItem(items, Resources["SortCameraTreeMenuItem"] as MenuItem);
                            Misc.AddMenuSeparator(items, Resources["MenuItemSeparator2"] as Separator);
                        }

                        if (exportCameraTree) {
                            Misc.AddMenuItem(items, Resources["ExportDeviceTreeMenuItem"] as MenuItem);
                        }

                        if (importCameraTree) {
                            Misc.AddMenuItem(items, Resources["ImportDeviceTreeMenuItem"] as MenuItem);
                        }

                        if (reviewConnections) {
                            Misc.AddMenuItem(items, Resources["ReviewConnectionsMenuItem"] as MenuItem);
                        }

                        if (loginToCamera) {
                            Misc.AddMenuItem(items, Resources["LoginToDeviceMenuItem"] as MenuItem);
                        }

                        if (logOffFromCamera) {
                            Misc.AddMenuItem(items, Resources["LogOffDeviceMenuItem"] as MenuItem);
                        }

                        // Advanced options are always placed last, behind a separator of their
                        // own.
                        if (advancedOptions) {
                            Misc.AddMenuSeparator(items, Resources["MenuItemSeparator3"] as Separator);
                            Misc.AddMenuItem(items, _advancedOptionsMenuItem);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Disables the editing buttons and detaches the selection handler first. When the session
        /// is still alive, the handler is reattached and the tree is left as it is; otherwise the
        /// tree is reinitialized and the handler stays detached, since on_RootNodeInitialized is
        /// the other place that attaches it.
        /// </summary>
        public void Reset(bool disconnectedOrLoggedOff) {
            _log.WriteInfo("CameraExplorer: Reset: disconnectedOrLoggedOff: {0}", disconnectedOrLoggedOff);
            xCameraTree.NodeSelectionChanged -= onNodeSelectionChanged;
            DeleteButton.IsEnabled = false;
            CameraSettingsButton.IsEnabled = false;
            ConfigRegionsButton.IsEnabled = false;
            NewGroupButton.IsEnabled = false;
            // Add Camera stays available only while connected and with something selected; Locate
            // depends only on the connection.
            AddCameraButton.IsEnabled = !disconnectedOrLoggedOff && xCameraTree.SelectedTreeNodes.Count > 0;
            LocateButton.IsEnabled = !disconnectedOrLoggedOff;
            DiscoveryButton.IsEnabled = false;
            _discoveryInProgress = false;
            if (!disconnectedOrLoggedOff) {
                xCameraTree.NodeSelectionChanged += onNodeSelectionChanged;
                return;
            }
            _log.WriteInfo("CameraExplorer: Reset: CameraTree.Initialize");
            xCameraTree.Initialize();
        }

        /// <summary>
        /// Actually remove camera tree node. This happens for existing and empty groups
        /// </summary>
        private void deleteGroup(UICameraGroup group) {
            // The error returned by DeleteCameraGroup is not examined.
            CyvitixError err;
            DataManager.GetInstance().DeleteCameraGroup(group, out err);
        }
        /// <summary>
        /// Brings a visible Add Camera dialog to the front instead of opening another one. The
        /// group passed to the dialog is the selected group or, failing that, the container group
        /// of the first selected node, which is a camera's parent group; the dialog is modeless and
        /// owned by the main window.
        /// </summary>
        private void addCamera() {
            if (_addCameraDlg != null && _addCameraDlg.Visibility == Visibility.Visible) {
                Misc.BringToFront(_addCameraDlg);
                return;
            }

            _log.WriteAction("Adding camera");
            UICameraGroup currentGroup = null;
            if (SelectedTreeNode != null) {
                currentGroup = SelectedTreeNode.Tag as UICameraGroup;
            }

            // No group selected so lets start the group selection with the first camera in the list
            if (currentGroup == null) {
                if (SelectedTreeNodes != null && SelectedTreeNodes.Count > 0) {
                    TreeNode currentNode = SelectedTreeNodes[0];
                    if (currentNode != null) {
                        // ContainerNode is read without a null check, so the first selected node
                        // is expected to sit inside a group.
                        currentGroup = currentNode.ContainerNode.Tag as UICameraGroup;
                    }
                }
            }

            _addCameraDlg = new AddCamera(currentGroup);

            MainWindow mw = Application.Current.MainWindow as MainWindow;
            _addCameraDlg.Owner = mw;

            Misc.ShowModeless(_addCameraDlg);

            bool openMenu = false;
            // The menu is rebuilt without opening it, so the now-visible dialog turns off the Add
            // entries.
            ShowOrUpdateCameraTreeMenu(openMenu);
        }


        /// <summary>
        /// Displays delete cofirmation message box telling users how many cams are being deleted, if some 
        /// channels or devices are affected, prints names of devices/channels which will be deleted during the cascade 
        /// </summary>
        private void deleteCameras(List<UICamera> camerasToDelete, List<UICamera> affectedDevices, List<UICamera> affectedChannels) {
            // Returns when there is nothing to delete. The two affected lists are read without
            // null checks, so callers pass lists, possibly empty; they are listed in the box so
            // the user sees the cascade before confirming.
            if (camerasToDelete == null || camerasToDelete.Count == 0) {
                return;
            }
            _messageList = new MessageList();
            _log.WriteSysDebug("deleteCameras: camerasToDelete {0}, affected {1}; Created message list {2}", camerasToDelete.Count, affectedDevices.Count + affectedChannels.Count, _messageList.MyUniqueID);
            _messageList.Image = MessageBoxImage.Question;
            _messageList.Buttons = MessageBoxButton.OKCancel;
            // The cameras travel with the message list, and on_DeleteCamerasConfirmed reads them
            // back from Parameter once the user answers.
            _messageList.Parameter = camerasToDelete;

            // Generate header text
            if (camerasToDelete.Count == 1) {
                _messageList.HeaderText = UIText.Get("DeleteCameraWarning");
            }
            else {
                _messageList.HeaderText = UIText.Get("DeleteMultipleCamerasWarning");
            }

            // The cascade note is appended only when deleting a channel pulls in its parent device
            // or sibling channels.
            if (affectedDevices.Count > 0 || affectedChannels.Count > 0) {
                _messageList.HeaderText += "\n\n" + UIText.Get("ThisWillAlsoDeleteInfo");
            }

            foreach (UICamera c in affectedDevices) {
                _messageList.AddMessage(c.Name, c.ID.ToStringShort(), "", "");
            }
            foreach (UICamera uc in affectedChannels) {
                _messageList.AddMessage(uc.Name, uc.ID.ToStringShort(), "", "");
            }
            _messageList.PostText = "\n" + UIText.Get("DoYouWantToProceedQuestion");
            // route events to "our" MessageBox (two instances of it may exist on FusionView and DeviceManager)
            MessageBoxLauncher.EventMessageWindowClosed -= on_DeleteCamerasConfirmed;
            // Detaching before attaching keeps a single handler even when several deletions are
            // started before any box is closed.
            MessageBoxLauncher.EventMessageWindowClosed += on_DeleteCamerasConfirmed;

            CyvitixMessageBox.Show(_messageList, UIText.Get("WarningMessageBoxTitle"), true);
        }
        #endregion

        #region Helper Methods 

        /// <summary>
        /// Recomputes the enabled state of the toolbar and the Add to Search button from the
        /// current selection and search state. Add to Search is disabled first and then enabled by
        /// the first node that qualifies; the per-camera buttons further down depend on the single
        /// selected node only.
        /// </summary>
        internal void updateControls() {
            // Don't update on application shut down. Sometimes this event arrives after SearchMangager was disposed
            if (_searchMgr == null) {
                // A null search manager means setup has not finished or shutdown has begun, so
                // only the selection is cleared.
                xCameraTree.UnselectAll();
                return;
            }
            Misc.Enable(xAddToSearch, false);
            if (xCameraTree.SelectedTreeNodes.Count == 0) {
                DeleteButton.IsEnabled = false;
            }
            else {
                AddCameraButton.IsEnabled = true;
                if ((_addCameraDlg != null) && (_addCameraDlg.Visibility == Visibility.Visible)) {
                    AddCameraButton.IsEnabled = false;
                }
                DiscoveryButton.IsEnabled = !_discoveryInProgress;
                LocateButton.IsEnabled = true;
                // Delete stays off while the root is part of the selection.
                DeleteButton.IsEnabled = !xCameraTree.SelectedTreeNodes.Contains(xCameraTree.Root);

                foreach (TreeNode node in xCameraTree.SelectedTreeNodes) {
                    if (node.Tag is UICameraGroup) {
                        // In ApplyNewFilter or AddToFilter mode any group or camera qualifies; in
                        // other modes a group needs at least one camera with the CanSearch right,
                        // and a camera needs that right itself. The button is then enabled only
                        // while no search is in progress.
                        if (_searchMgr.CriteriaType == SearchType.ApplyNewFilter || _searchMgr.CriteriaType == SearchType.AddToFilter) {
                            Misc.Enable(xAddToSearch, !_searchMgr.InProgress);
                            break;
                        }
                        UICameraGroup selectedGroup = node.Tag as UICameraGroup;
                        List<ServerViqID> cameraIDs = selectedGroup.AllCameraIDs;
                        foreach (ServerViqID id in cameraIDs) {
                            UICamera camera = _dm.FindCamera(id);
                            if (camera != null && _sm.IsAllowed(OperatorRights.CanSearch, camera.ID)) {
                                Misc.Enable(xAddToSearch, !_searchMgr.InProgress);
                                break;
                            }
                        }
                        // After a group the scan goes on to the next node, because the inner break
                        // leaves only the camera loop.
                        continue;
                    }
                    if (node.Tag is UICamera) {
                        if (_searchMgr.CriteriaType == SearchType.ApplyNewFilter || _searchMgr.CriteriaType == SearchType.AddToFilter) {
                            Misc.Enable(xAddToSearch, !_searchMgr.InProgress);
                            break;
                        }
                        UICamera camera = node.Tag as UICamera;
                        if (_sm.IsAllowed(OperatorRights.CanSearch, camera.ID)) {
                            Misc.Enable(xAddToSearch, !_searchMgr.InProgress);
                            break;
                        }
                    }
                }
            }

            // Regions, Settings and New Group are recomputed from scratch: New Group for a group,
            // Settings for a logged-in camera, and Regions also needs a device that is not a video
            // server and the CanModifyCameraTree right.
            ConfigRegionsButton.IsEnabled = false;
            CameraSettingsButton.IsEnabled = false;
            NewGroupButton.IsEnabled = false;
            {
                UICamera selectedCamera = null;
                if (xCameraTree.SelectedTreeNode != null) {
                    NewGroupButton.IsEnabled = xCameraTree.SelectedTreeNode.Tag is UICameraGroup;
                    selectedCamera = xCameraTree.SelectedTreeNode.Tag as UICamera;
                }
                if (selectedCamera != null && selectedCamera.IsLoggedIn) {
                    if (!selectedCamera.IsVideoServer) {
                        ConfigRegionsButton.IsEnabled = _sm.IsAllowed(OperatorRights.CanModifyCameraTree, selectedCamera.ID); // permission is set via CameraTree
                    }
                    CameraSettingsButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Return camera of single selected node, or of a node being acted upon by camera tree menu
        /// </summary>
        private UICamera getSelectedCamera() {
            // A requestor with exactly one camera target wins; several targets, a non-camera
            // target, or no requestor (after a toolbar click) fall back to the tree's selected
            // node. The assert only logs the null case.
            Logger.Assert(_menuRequestor != null, "getSelectedCamera: _menuRequestor == null!!");
            UICamera selectedCamera = null;
            if (_menuRequestor != null) {
                if (_menuRequestor.MenuTargets.Count == 1) {
                    selectedCamera = _menuRequestor.MenuTargets[0] as UICamera;
                }
            }
            if (selectedCamera == null) {
                if (SelectedTreeNode != null) {
                    selectedCamera = SelectedTreeNode.Tag as UICamera;
                }
            }
            return selectedCamera;
        }

        /// <summary>
        /// Return list of cameras of multiple selected nodes, or of a node or nodes being acted upon by camera tree menu
        /// </summary>
        private List<UICamera> getSelectedCameras() {
            // Sources in priority order: the live video view's camera; the camera targets of the
            // device menu helper, returned as they are, with group targets dropped; the tree's
            // selected node when it is a camera, which skips the multi-selection walk; and
            // otherwise every selected node, with groups expanded.
            List<UICamera> cams = new List<UICamera>();
            UICamera selectedCamera = null;
            if (_menuRequestor is LiveVideoCamera) {
                selectedCamera = (_menuRequestor as LiveVideoCamera).Camera;
            }
            else if (_menuRequestor is Fusion.UISupport.DeviceMenuHelper && _menuRequestor.MenuTargets.Count > 0) {
                foreach (TreeNodeObject t in _menuRequestor.MenuTargets) {
                    if (t is UICamera) {
                        cams.Add(t as UICamera);
                    }
                }
                return cams;
            }
            else if (SelectedTreeNode != null) {
                if (SelectedTreeNode.Tag is UICamera) {
                    selectedCamera = SelectedTreeNode.Tag as UICamera;
                }
            }
            if (selectedCamera != null) {
                cams.Add(selectedCamera);
            }
            else {
                foreach (TreeNode n in SelectedTreeNodes) {
                    if (n.Tag is UICamera) {
                        cams.Add(n.Tag as UICamera);
                    }
                    else if (n.Tag is UICameraGroup) {
                        UICameraGroup group = n.Tag as UICameraGroup;
                        // Group members are looked up by ID and unknown IDs are skipped; no
                        // duplicate filtering is done here, so a camera selected together with its
                        // group appears twice.
                        foreach (ServerViqID id in group.AllCameraIDs) {
                            UICamera cam = _dm.FindCamera(id);
                            if (cam != null) {
                                cams.Add(cam);
                            }
                        }
                    }
                    else {
                        Logger.Fail("A camera(s) menu called for non-MajorTreeNodeObject node");
                    }
                }
            }

            return cams;
        }

        /// <summary>
        /// Acts on the device found by the given camera's ParentID, and does nothing if none is
        /// found. With ConnectOnDemand a connection is demanded first. A foundation is replaced by
        /// its blade zero. A disconnected device gets one asynchronous reconnect at a time through
        /// _camerasToReconnect, and a device in the Reset state is started with
        /// StartGoodMorningCamera.
        /// </summary>
        private void reconnectCamera(UICamera cam) {
            if (cam == null) {
                return;
            }
            UICamera realCamera = _dm.FindCamera(cam.ParentID);
            if (realCamera == null) {
                return;
            }

            if (Config.GetInstance().ConnectOnDemand) {
                _sm.DemandConnectionToCamera(realCamera);
            }

            if (realCamera.IsFoundation) {
                // A foundation is reconnected through its first blade
                realCamera = realCamera.BladeZero;
                if (realCamera == null) {
                    return;
                }
            }

            // RulesUpdated is cleared before either path, so rules are treated as not yet updated
            // for the device being reconnected.
            realCamera.RulesUpdated = false;
            if (realCamera.IsDisconnected) {
                if (!_camerasToReconnect.Contains(realCamera.ID)) {
                    _camerasToReconnect.Add(realCamera.ID);
                    _sm.ReconnectCameraAsync(realCamera);
                }
                else {
                    _log.WriteVerbose("Ignoring reconnect to {0} because another reconnect is in progress", cam.ID.ToStringShort());
                }
            }
            else if (realCamera.State == (int)UICamera.DeviceState.Reset) {
                _sm.StartGoodMorningCamera(realCamera.ID);
            }
        }

        /// <summary>
        /// Clear camera tree menu
        /// </summary>
        private void clearOldMenu() {
            // Removes the context menu built for the previous requestor; a null requestor is
            // ignored.
            if (_menuRequestor != null) {
                _menuRequestor.RemoveContextMenu();
            }
        }

        /// <summary>
        /// Returns false only when there is no camera to use, either none was given or a foundation
        /// has no blade zero, so callers can end the force-login state; otherwise it opens the
        /// review dialog in force mode and returns true.
        /// </summary>
        private bool doForceLogin(UICamera camera, bool isActivatedFromAnotherProcess) {
            if (camera == null) {
                return false;
            }
            if (camera.IsFoundation) {
                // The foundation is treated like a group node: its first blade
                // is used for the force login.
                camera = camera.BladeZero;
                if (camera == null) {
                    return false;
                }
            }
            ReviewCameraConnections dlg = new ReviewCameraConnections(camera, true);
            dlg.IsActivatedFromAnotherProcess = isActivatedFromAnotherProcess;
            Misc.ShowQuasiModal(dlg);
            return true;
        }
        /// <summary>
        /// When another modal dialog prevents a new one, those dialogs are brought forward and the
        /// command handlers that call this return without acting.
        /// </summary>
        private bool canOpenModalDialog() {
            if (!Misc.canOpenModalDialog()) {
                Misc.BringModalDialogsToFront();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the device menu helper's selection into devices and channels for deletion. A
        /// foundation also adds all its foundation channels as channels; channels are de-duplicated
        /// by their short ID string, while non-channel entries, including a foundation that is not
        /// itself a channel, are added without de-duplication. Example: foundation F with channels
        /// c1 and c2, plus channel c1 selected, gives cameras [F] and channels [c1, c2].
        /// </summary>
        private void fillChannelsAndCamerasListsFromManageView(List<UICamera> camerasList, List<UICamera> channelsList) {
            HashSet<string> addedIds = new HashSet<string>();
            List<UICamera> cameras = getSelectedCameras();
            foreach (UICamera cameraOrChannel in cameras) {
                if (cameraOrChannel.IsFoundation) {
                    // this is a foundation, we need to add foundation's blades and child channels 
                    foreach (UICamera channel in cameraOrChannel.FoundationChannels) {
                        if (!addedIds.Contains(channel.ID.ToStringShort())) {
                            addedIds.Add(channel.ID.ToStringShort());
                            channelsList.Add(channel);
                        }
                    }
                }
                if (cameraOrChannel.IsChannel) {
                    if (!addedIds.Contains(cameraOrChannel.ID.ToStringShort())) {
                        addedIds.Add(cameraOrChannel.ID.ToStringShort());
                        channelsList.Add(cameraOrChannel);
                    }
                }
                else {
                    camerasList.Add(cameraOrChannel);
                }
            }
        }

        /// <summary>
        /// If a camera's last remaining child camera is deleted then the camera's parent camera 
        /// group will be empty (and obsolete?). Force login fails if such 'stray' are found. 
        /// </summary>
        private void deleteOrphanedGroups(List<UICamera> cameras) {
            // For each video server, a group counts as stale when it is not the root, carries the
            // server's name, has no subgroups, and holds the same number of cameras as the server
            // has sub-cameras, or one more if that group is also the server's own parent group. It
            // is deleted only when every camera ID in it is one of those sub-cameras, plus the
            // server itself in the second case.
            foreach (UICamera camera in cameras) {
                if (camera.IsVideoServer) {
                    UICameraGroup containerGroup = _dm.FindParentGroup(camera.ID);
                    UICameraGroup orphanumGroup = null;
                    bool orphanumChildIsVideoServer = false;
                    HashSet<string> orphanumChildIDs = new HashSet<string>();
                    foreach (UICamera childCamera in camera.SubCameras) {
                        UICameraGroup childGroup = _dm.FindParentGroup(childCamera.ID);
                        bool match = false;
                        if (childGroup != null && childGroup.CameraIds != null && camera.SubCameras != null) {
                            // Example: server VS with sub-cameras c1 and c2 and a group VS holding
                            // c1 and c2 gives 2 == 2; a group VS holding VS, c1 and c2 that is
                            // also VS's parent group gives 3 == 2 + 1.
                            if (childGroup.CameraIds.Count == camera.SubCameras.Count) {
                                match = true;
                            }
                            if (childGroup.CameraIds.Count == camera.SubCameras.Count + 1 && containerGroup != null && containerGroup.ID == childGroup.ID) {
                                match = true;
                                orphanumChildIsVideoServer = true;
                            }
                        }
                        if (childGroup != null && !childGroup.IsRoot && childGroup.Name == camera.Name) {
                            if (match && childGroup.SubgroupIds.Count == 0) {
                                if (orphanumGroup == null) {
                                    orphanumGroup = childGroup;
                                }
                                // If the candidate groups found for this server differ in name, no
                                // group is deleted for it.
                                if (orphanumGroup.Name != childGroup.Name) {
                                    orphanumGroup = null; break;
                                }
                                orphanumChildIDs.Add(childCamera.ID.ToStringShort());
                            }
                        }
                    }

                    if (orphanumGroup != null) {
                        int orphanumChildren = 0;
                        if (orphanumChildIsVideoServer) {
                            orphanumChildren++;
                        }
                        foreach (ServerViqID id in orphanumGroup.CameraIds) {
                            if (orphanumChildIDs.Contains(id.ToStringShort())) {
                                orphanumChildren++;
                            }
                        }
                        // Example: in the second case, orphanumChildren is 1 for the server plus 2
                        // for c1 and c2, which equals the group's 3 cameras, so the group is
                        // deleted.
                        if (orphanumChildren == orphanumGroup.CameraIds.Count) {
                            _log.WriteInfo("deleteOrphanedGroups: will delete group: {0}", orphanumGroup.Name);
                            deleteGroup(orphanumGroup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To help show the current state of the cameras in the menu.
        /// If there's at least one camera with IsMonitoringAlarms=true
        /// then the "Monitor alarans" menuitem should be invisible,
        /// otherwice "Ignore alarms" should be invisible  
        /// </summary>
        private void turnMonitoringSwitches(ServerViqID cameraId, ref bool ignore, ref bool monitor) {
            // OR-s into the caller's flags and never clears them, so results add up over several
            // cameras. Without the CanManageCameraServer right on the given ID nothing changes.
            // For a foundation or video server, each sub-camera counts only while the parent is
            // logged in. Example: sub-cameras [monitoring, not monitoring] set both flags.
            if (_sm.IsAllowed(OperatorRights.CanManageCameraServer, cameraId)) {
                UICamera camera = _dm.FindCamera(cameraId);
                if (camera != null) {
                    if (camera.IsFoundation || camera.IsVideoServer) {
                        foreach (UICamera sc in camera.SubCameras) {
                            if (camera.IsLoggedIn) {
                                ignore = ignore | sc.IsMonitoringAlarms;
                                monitor = monitor | !sc.IsMonitoringAlarms;
                            }
                        }
                    }
                    else if (camera.IsLoggedIn) {
                        ignore = ignore | camera.IsMonitoringAlarms;
                        monitor = monitor | !camera.IsMonitoringAlarms;
                    }
                }
            }

        }

        #endregion
        #region Event Subcribtion 

        /// <summary>
        /// Subscribers are attached straight to the inner tree's event; this control keeps no list
        /// of its own.
        /// </summary>
        public event RoutedEventHandler NodeSelectionChanged {
            add {
                xCameraTree.NodeSelectionChanged += value;
            }
            remove {
                xCameraTree.NodeSelectionChanged -= value;
            }
        }
        /// <summary>
        /// On the inner tree this same event also reaches on_CameraTreeDoubleClick, attached in the
        /// constructor.
        /// </summary>
        public event RoutedEventHandler CameraTreeDoubleClick {
            add {
                xCameraTree.CameraTreeDoubleClick += value;
            }
            remove {
                xCameraTree.CameraTreeDoubleClick -= value;
            }
        }
        /// <summary>
        /// When a non-tree requestor has one camera target, that camera gets the RenameDevice
        /// dialog. In every other case, including a group target, the tree as requestor, no
        /// requestor, or several targets (which are logged as a failure), the tree's selected node
        /// is renamed inline.
        /// </summary>
        void OnClickRename(object sender, RoutedEventArgs e) {
            TreeNodeObject menuTarget = null;
            if ((_menuRequestor != null) && !(_menuRequestor is CameraTree)) {
                if (_menuRequestor.MenuTargets.Count == 1) {
                    menuTarget = _menuRequestor.MenuTargets[0];
                    _log.WriteAction("Renaming tree node object {0}", menuTarget == null ? "unknown" : menuTarget.ID.ToString());
                    if (menuTarget is UICamera) {
                        RenameDevice dlg = new RenameDevice(menuTarget as UICamera);
                        Misc.ShowModalDialog(dlg);
                        return;
                    }
                }
                else {
                    Logger.Fail("Renaming tree node object: invalid number of menu targets: {0}", _menuRequestor.MenuTargets.Count);
                }
            }
            xCameraTree.EditSelectedNodeName();
        }

        /// <summary>
        /// Both alarm menu items share one routine and differ only in the requested state.
        /// </summary>
        void on_xIgnoreAlarms_Click(object sender, RoutedEventArgs e) {
            monitorAlarmsOnSelectedCameras(false);
        }
        void on_xMonitorAlarms_Click(object sender, RoutedEventArgs e) {
            monitorAlarmsOnSelectedCameras(true);
        }
        /// <summary>
        /// In a non-master process, only a live video requestor is served and the request goes to
        /// the master by camera ID. In the master, the selected cameras are extended with every
        /// sub-camera of a selected foundation or video server, and each one is set.
        /// </summary>
        private void monitorAlarmsOnSelectedCameras(bool indeed) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null && lvc.Camera != null) {
                    UICamera camera = lvc.Camera;
                    if (indeed) {
                        _evm.CommandMonitorAlarms(camera.ID);
                    }
                    else {
                        _evm.CommandIgnoreAlarms(camera.ID);
                    }
                }
            }
            else {
                List<UICamera> cams = getSelectedCameras();

                List<UICamera> cameraChannels = new List<UICamera>();
                foreach (UICamera c in cams) {
                    if (c.IsFoundation || c.IsVideoServer) {
                        cameraChannels.AddRange(c.SubCameras);
                    }
                }
                cams.AddRange(cameraChannels);

                foreach (UICamera cam in cams) {
                    monitorAlarmsOnCamera(cam, indeed);
                }
            }
        }
        /// <summary>
        /// The flag is set locally, and the master then broadcasts the new state so the other
        /// processes update their copies in on_EventEnableAlarmsCommand and
        /// on_EventDisableAlarmsCommand.
        /// </summary>
        private void monitorAlarmsOnCamera(UICamera camera, bool indeed) {
            camera.IsMonitoringAlarms = indeed;
            if (indeed) {
                _log.WriteAction("Monitor alarms on camera {0}", camera.NameForLog);
            }
            else {
                _log.WriteAction("Ignore alarms on camera {0}", camera.NameForLog);
            }
            if (MiscUtils.IsMasterProcess) {
                _evm.BroadcastCommandEnableAlarms(camera.ID, camera.IsMonitoringAlarms);
            }
        }

        /// <summary>
        /// Right click on video camera
        /// </summary>
        void OnCreateNewRule(object sender, RoutedEventArgs e) {
            // A non-master process forwards the request for the live video camera; the master
            // opens the rule editor for the selected camera in non-modal mode.
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting create new rule for camera {0}", lvc.Camera.ID);
                    _evm.CommandConfigureRules(lvc.Camera.ID);
                }
                return;
            }
            _log.WriteAction("Creating new rule for camera {0}", xCameraTree.SelectedTreeNode == null ? "unknown" : xCameraTree.SelectedTreeNode.ID.ToString());
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera == null) {
                Logger.Fail("Create new rule called for non-camera");
                return;
            }
            RuleEditor dlg = new RuleEditor(selectedCamera);
            dlg.IsModalDialog = false;
            Misc.ShowQuasiModal(dlg);
        }
        /// <summary>
        /// A non-master process forwards a reconnect for the live video camera; the master
        /// reconnects every selected camera.
        /// </summary>
        void OnCameraReconnect(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting Reconnect to camera {0}", lvc.Camera.ID);
                    _evm.CommandReconnect(lvc.Camera.ID);
                }
                return;
            }
            _log.WriteAction("Reconnecting to camera {0}", SelectedTreeNode == null ? "unknown" : SelectedTreeNode.ID.ToString());

            // Returns when the tree's selection is empty, even if a menu requestor has targets.
            if (xCameraTree.SelectedTreeNodes.Count == 0) {
                return;
            }
            List<UICamera> cams = getSelectedCameras();

            foreach (UICamera c in cams) {
                reconnectCamera(c);
            }
        }

        /// <summary>
        /// A null camera means all cameras were reloaded, so every pending reconnect is forgotten.
        /// An error box is shown only for reconnects this control started. After a successful
        /// login, a camera that is still the selected node is selected again, so it goes through
        /// the tree's selection path once more.
        /// </summary>
        public void onCameraReconnected(UICamera camera, CyvitixError err) {
            if (camera == null) {
                // All cameras have reloaded
                _log.WriteError("onCameraReconnected: camera is null. Clearing _camerasToReconnect");
                _camerasToReconnect.Clear();
                return;
            }
            if (_camerasToReconnect.Contains(camera.ID)) {
                _camerasToReconnect.Remove(camera.ID);
                if (err != null) {
                    CyvitixMessageBox.ShowError("ErrCameraReconnect", camera.Name);
                }
            }
            if ((err == null) && (camera.IsLoggedIn)) {
                if (xCameraTree.SelectedTreeNode != null) {
                    if (xCameraTree.SelectedTreeNode.Tag == camera) {
                        xCameraTree.SelectNode(camera);
                    }
                }
            }
        }
        /// <summary>
        /// Creates a subgroup under the selected group, then waits 100 ms to show and select it and
        /// another 100 ms to start editing its name, so name editing begins about 200 ms after the
        /// click.
        /// </summary>
        void NewGroupButton_Click(object sender, RoutedEventArgs e) {
            _log.WriteAction("Creating new Camera Group");
            if (xCameraTree.SelectedTreeNode != null && xCameraTree.SelectedTreeNode.Tag is UICameraGroup) {
                UICameraGroup currentGroup = xCameraTree.SelectedTreeNode.Tag as UICameraGroup;
                Logger.Assert(currentGroup != null, "New Group button enabled without selected group");
                UICameraGroup newGroup = currentGroup.CreateNewSubGroup();
                if (newGroup != null) {
                    _log.WriteVerbose(
                        String.Format("Created new camera group {0}. Parent: {1}", newGroup.Name, currentGroup.Name));
                    int interval = 100;
                    GenericEventHandler generic = delegate() {
                        xCameraTree.ShowTreeNode(newGroup, false);
                        xCameraTree.SelectNode(newGroup);
                        MiscUtils.DoAfterMilliseconds(interval, () => { xCameraTree.Edit(newGroup); });
                    };
                    MiscUtils.DoAfterMilliseconds(interval, generic);
                }
            }
        }
        void AddCameraButton_Click(object sender, RoutedEventArgs e) {
            addCamera();
        }
        /// <summary>
        /// A click from the toolbar button clears _menuRequestor, so the target comes from the
        /// tree's selection. A foundation opens foundation settings; any other camera opens camera
        /// settings with the application window as owner.
        /// </summary>
        void CameraSettingsButton_Click(object sender, RoutedEventArgs e) {
            if (!(sender is MenuItem)) {
                // Toolbar button: don't act on targets of a previous context menu
                _menuRequestor = null;
            }
            // With _menuRequestor cleared, a toolbar click in a non-master process does nothing.
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting settings for camera {0}", lvc.Camera.ID);
                    _evm.CommandConfigureCamera(lvc.Camera.ID);
                }
                return;
            }

            {
                _log.WriteAction("Opening settings for camera {0}", SelectedTreeNode == null ? "unknown" : SelectedTreeNode.ID.ToString());
                UICamera selectedCamera = getSelectedCamera();
                if (selectedCamera == null) {
                    return;
                }
                if (selectedCamera.IsFoundation) {
                    Fusion.Controls.FoundationSettings.OpenFoundationSettings(selectedCamera);
                }
                else {
                    Fusion.Controls.CameraSettings.OpenCameraSettings(selectedCamera, MiscUtils.ApplicationWindow);
                }
            }
        }

        /// <summary>
        /// Follows the same toolbar-versus-menu rule as the settings button. The master opens the
        /// region editor with its last argument false, while the forwarded command handler passes
        /// true.
        /// </summary>
        void ConfigRegionsButton_Click(object sender, RoutedEventArgs e) {
            if (!(sender is MenuItem)) {
                // Toolbar button: don't act on targets of a previous context menu
                _menuRequestor = null;
            }
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting configuring regions for camera {0}", lvc.Camera.ID);
                    _evm.CommandConfigureRegions(lvc.Camera.ID);
                }
                return;
            }
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera == null) {
                Logger.Fail("Configure Regions called for non-camera");
                return;
            }
            _log.WriteAction("Configuring regions for camera {0}", selectedCamera == null ? "unknown" : selectedCamera.ID.ToString());
            EditROI.Open(selectedCamera, Application.Current.MainWindow, false);
        }
        /// <summary>
        /// Collects the selection into cameras and channels. Groups are deleted at once, without
        /// confirmation, while the nodes are walked from the end; meeting the root aborts the walk,
        /// but groups already deleted stay deleted. Cameras and channels go through the
        /// confirmation box.
        /// </summary>
        void DeleteButton_Click(object sender, RoutedEventArgs e) {
            if (!(sender is MenuItem)) {
                _menuRequestor = null;
            }
            _log.WriteAction("Deleting camera(s) and/or groups");
            // The tree's selection is checked even when the device menu helper supplies the
            // targets.
            if (SelectedTreeNodes.Count == 0) {
                Logger.Fail("Deleting nodes when none is selected");
                return;
            }
            List<UICamera> cameras = new List<UICamera>();
            List<UICamera> channels = new List<UICamera>();
            if (_menuRequestor is Fusion.UISupport.DeviceMenuHelper && _menuRequestor.MenuTargets.Count > 0) {
                fillChannelsAndCamerasListsFromManageView(cameras, channels);
            }
            else {
                for (int i = SelectedTreeNodes.Count - 1; i >= 0; i--) {
                    TreeNode node = SelectedTreeNodes[i];
                    if (node.Tag is UICameraGroup) {
                        if (node == xCameraTree.Root) {
                            Logger.Fail("Attempt to delete Root camera tree node");
                            return;
                        }
                        UICameraGroup nodeToDelete = node.Tag as UICameraGroup;
                        if (nodeToDelete != null) {
                            _log.WriteAction("Delete group {0}", nodeToDelete.Name);
                            deleteGroup(nodeToDelete);
                        }
                    }
                    else if (node.Tag is UICamera) {
                        UICamera camChan = node.Tag as UICamera;
                        if (camChan.IsChannel) {
                            channels.Add(camChan);
                        }
                        else {
                            cameras.Add(camChan);
                        }
                    }
                    else {
                        Logger.Fail("Deleting unsupported node type");
                    }
                }
            }
            List<UICamera> affectedDevices = new List<UICamera>();
            List<UICamera> affectedChannels = new List<UICamera>();
            // A channel whose parent cannot be found is removed directly. Otherwise the parent
            // device is deleted in its place, and its remaining channels are listed as affected.
            // Example: selecting channel c1 of device D with channels c1 and c2 gives cameras [D],
            // affected devices [D] and affected channels [c2].
            foreach (UICamera orphan in channels) {
                UICamera parent = _dm.FindCamera(orphan.ParentID);
                if (parent == null) {
                    _log.WriteInfo("DeleteButton_Click: Deleting Orphan Channel: {0}", orphan.ID.ToStringShort());
                    _dm.RemoveCamera(orphan.ID);
                }
                else if (!cameras.Contains(parent)) {
                    cameras.Add(parent);
                    if (!affectedDevices.Contains(parent)) {
                        affectedDevices.Add(parent);
                    }
                    foreach (ServerViqID id in parent.ChannelIDs) {
                        UICamera aChannel = _dm.FindCamera(id);
                        if (aChannel != null) {
                            if (!channels.Contains(aChannel) && !affectedChannels.Contains(aChannel)) {
                                affectedChannels.Add(aChannel);
                            }
                        }
                    }
                }
            }
            if (cameras.Count > 0) {
                string camIds = UICamera.GetStringOfCameraIDs(cameras);
                _log.WriteAction("Delete cameras: {0}", camIds);
                deleteCameras(cameras, affectedDevices, affectedChannels);
            }
        }
        /// <summary>
        /// Opens the Locate Device tool without using the selection.
        /// </summary>
        void LocateButton_Click(object sender, RoutedEventArgs e) {
            LocateDevice.Open();
        }
        /// <summary>
        /// Discovery runs on a BelowNormal background thread. The completion callback always clears
        /// the in-progress flag and turns the button on again. Only a CyvitixException is shown to the
        /// user.
        /// </summary>
        void DiscoveryButton_Click(object sender, RoutedEventArgs e) {
            _log.WriteAction("Discovery button clicked");
            _log.WriteVerbose("Discovery progress started");

            // Find cameras if disabled by debug.ini
            DebugIni.DontAutoDiscover = false;
            DebugDashboard.RefreshDebugIniMirror();

            Progress.Start();
            DiscoveryButton.IsEnabled = false;
            _discoveryInProgress = true;
            MiscUtils.DoThread("DiscoverDevices", 30000, delegate() {
                _log.WriteVerbose("b4 DiscoverCameras");
                _sm.DiscoverCameras();
                _log.WriteVerbose("af DiscoverCameras");
            }, delegate(Exception ex) {
                _log.WriteVerbose("Discovery progress finished");
                Progress.Finish();
                _discoveryInProgress = false;
                DiscoveryButton.IsEnabled = true;
                // Exceptions of other types reach the callback too, but only the in-progress state
                // is reset for them.
                if (ex != null && ex is CyvitixException) {
                    CyvitixException ve = ex as CyvitixException;
                    ve.Error.LogError();
                    CyvitixMessageBox.Show(ve.Error, false);
                }
            }, ThreadPriority.BelowNormal);
        }
        /// <summary>
        /// A right click rebuilds the tree's menu and opens it, subject to the same conditions as
        /// any other rebuild.
        /// </summary>
        void CameraTree_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            bool openMenu = true;
            ShowOrUpdateCameraTreeMenu(openMenu);
        }

        /// <summary>
        /// When no logged-on cameras remain, the menu is rebuilt without popping up, so entries
        /// that depend on login state are refreshed.
        /// </summary>
        void onEventNoLoggedInCamerasLeft() {
            bool openMenu = false;
            ShowOrUpdateCameraTreeMenu(openMenu);
        }

        /// <summary>
        /// A non-master process forwards the request for the live video camera; the master shows a
        /// modeless information window for the selected camera.
        /// </summary>
        void Information_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _evm.CommandInformation(lvc.Camera.ID);
                }
                return;
            }
            _log.WriteAction("Getting information for camera {0}", SelectedTreeNode == null ? "unknown" : SelectedTreeNode.ID.ToString());
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera == null) {
                Logger.Fail("Information called for non-camera node");
                return;
            }
            InformationWindow dlg = new InformationWindow(selectedCamera);
            Misc.ShowModeless(dlg);
        }


        /// <summary>
        /// A non-master process forwards the request; the master opens a modeless connection editor
        /// owned by the application window, and does nothing when no camera is selected.
        /// </summary>
        void EditConnectionMenuItem_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _evm.CommandEditConnection(lvc.Camera.ID);
                }
                return;
            }
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera != null) {
                _log.WriteAction("Editing connection for camera {0}", selectedCamera.ID);
                EditConnection dlg = new EditConnection();
                dlg.Owner = MiscUtils.ApplicationWindow;
                dlg.Camera = selectedCamera;
                Misc.ShowModeless(dlg);
            }
        }
        void AdvancedOptions_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _evm.CommandAdvanced(lvc.Camera.ID);
                }
                return;
            }
            // This block only decides what is logged.
            if (xCameraTree.SelectedTreeNode != null && xCameraTree.SelectedTreeNode.Tag is MajorCameraTreeObject) {
                if (xCameraTree.SelectedTreeNode.Tag is UICamera) {
                    _log.WriteAction("Advanced Options for camera {0}", xCameraTree.SelectedTreeNode.ID.ToStringShort());
                }
                else if (xCameraTree.SelectedTreeNode.Tag is UICameraGroup) {
                    _log.WriteAction("Advanced Options for camera group {0}", xCameraTree.SelectedTreeNode.Name);
                }
            }
            else {
                _log.WriteAction("Advanced Options for unknown camera(s)");
            }
            // One selected camera opens the single-camera window, but only with the CanAdvanced
            // right. Otherwise every camera from the selection is passed to the multi-camera
            // window, whose rights are not checked here.
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera != null) {
                bool authorized = _sm.IsAllowed(OperatorRights.CanAdvanced, selectedCamera.ID);
                if (authorized) {
                    AdvancedOptionsWindow.ProcessOneCamera(selectedCamera, Application.Current.MainWindow, false);
                }
            }
            else {
                List<UICamera> cams = getSelectedCameras();
                List<ServerViqID> camids = new List<ServerViqID>();
                foreach (UICamera c in cams) {
                    camids.Add(c.ID);
                }
                if (camids.Count > 0) {
                    AdvancedOptionsWindow.ProcessSeveralCameras(camids, MiscUtils.ApplicationWindow, false);
                }
            }
        }

        /// <summary>
        /// A non-master process forwards the request; the master opens the auto zoom dialog using
        /// the camera's short ID string and its name.
        /// </summary>
        void ConfigAutoZoom_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _evm.CommandConfigureIQTrack(lvc.Camera.ID);
                }
                return;
            }
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera != null) {
                ConfigureAutoZoom dlg = new ConfigureAutoZoom(selectedCamera.ID.ToStringShort(), selectedCamera.Name);
                Misc.ShowQuasiModal(dlg);
            }
        }
        /// <summary>
        /// Every tree selection change refreshes the buttons.
        /// </summary>
        void onNodeSelectionChanged(object sender, RoutedEventArgs e) {
            updateControls();
        }
        /// <summary>
        /// Returns when the save dialog is cancelled. The total for the progress window comes from
        /// counting all subgroups and cameras. An exception during export is only logged. The
        /// progress window is closed one second after ExportCameraTreeToFile returns or throws, and
        /// the item handler is detached before that.
        /// </summary>
        void ExportCameraTreeMenuItem_Click(object sender, RoutedEventArgs e) {
            _log.WriteAction("Exporting camera tree");
            string fpath = "";

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The configuration folder is used as the start only while no folder has been picked;
            // after that, the dialog's own default applies.
            if (_lastTreeExportFolder == "") {
                saveFileDialog.InitialDirectory = Config.GetInstance().GetConfigFolder();
            }
            saveFileDialog.FileName = "CameraTree.xml";
            saveFileDialog.Filter = UIText.Get("CameraTreeFilesFilter");

            EventBroadcaster.FireEventFileDialogOpen();
            if (saveFileDialog.ShowDialog(MiscUtils.ApplicationWindow) == true) {
                fpath = saveFileDialog.FileName;
                _lastTreeExportFolder = Path.GetDirectoryName(fpath);
            }
            else {
                return;
            }

            UITreeExport te = new UITreeExport();
            _treeExporterItemsToProcess = te.GetCountOfAllSubroupsAndCameras();
            _treeExportedItemsProcessed = 0;

            _treeExporterProgress = new ProgressWindow();
            _treeExporterProgress.Title = UIText.Get("ExportingCameraTree");
            _treeExporterProgress.Owner = MiscUtils.ApplicationWindow;
            _treeExporterProgress.ProgressMaximum = _treeExporterItemsToProcess;
            _treeExporterProgress.ProgressValue = _treeExportedItemsProcessed;
            _treeExporterProgress.IsCloseButtonVisible = false;
            _treeExporterProgress.IsCancellable = true;
            _treeExporterProgress.Show();

            te.EventItemProcessed += on_treeExporter_EventItemProcessed;
            try {
                te.ExportCameraTreeToFile(fpath);
            }
            catch (Exception ex) {
                Logger.GetInstance().WriteError("Export Camera Tree: Exception: " + ex.ToString());
            }
            te.EventItemProcessed -= on_treeExporter_EventItemProcessed;

            MiscUtils.DoAfterMilliseconds(1000, () => {
                _treeExporterProgress.Close();
                _treeExporterProgress = null;
            });
        }
        void ImportCameraTreeMenuItem_Click(object sender, RoutedEventArgs e) {
            _log.WriteAction("Importing camera tree");
            // A progress window that is still open, for an export or an import, blocks a new
            // import.
            if (_treeExporterProgress != null) {
                CyvitixMessageBox.ShowWarning("DeviceTreeImportInProgress");
            }
            else {
                string fpath = "";
                bool import = false;
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                if (string.IsNullOrEmpty(_lastTreeExportFolder)) {
                    openFileDialog.InitialDirectory = Config.GetInstance().GetConfigFolder();
                }
                openFileDialog.Filter = UIText.Get("CameraTreeFilesFilter");
                // The file is used only if the user also confirms the import question; otherwise
                // fpath stays empty and the method returns.
                if (openFileDialog.ShowDialog(MiscUtils.ApplicationWindow).GetValueOrDefault()) {
                    if (CyvitixMessageBox.ShowQuestion(MiscUtils.ApplicationWindow, "ImportingCameraTreeQuestion") == MessageBoxResult.Yes) {
                        fpath = openFileDialog.FileName;
                        _lastTreeExportFolder = Path.GetDirectoryName(fpath);
                        import = true;
                    }
                }
                if (string.IsNullOrEmpty(fpath)) {
                    return;
                }
                if (import) {
                    // The import work is deferred by 100 ms. The file is read first; a count of
                    // zero items shows an error and opens no progress window. Otherwise a
                    // cancellable progress window is opened, the progress, completion and cancel
                    // handlers are attached, and populating the tree begins.
                    MiscUtils.DoAfterMilliseconds(100, () => {
                        _treeImporter = new UITreeExport();
                        _treeImporter.ImportCameraTreeFromFile(fpath);
                        _treeExporterItemsToProcess = _treeImporter.GetCountOfItemsToImport();
                        if (_treeExporterItemsToProcess > 0) {
                            _treeExportedItemsProcessed = 0;

                            _treeExporterProgress = new ProgressWindow();
                            _treeExporterProgress.Title = UIText.Get("ImportingCameraTree");
                            _treeExporterProgress.Owner = MiscUtils.ApplicationWindow;
                            _treeExporterProgress.Topmost = true;
                            _treeExporterProgress.ProgressMaximum = _treeExporterItemsToProcess;
                            _treeExporterProgress.ProgressValue = _treeExportedItemsProcessed;
                            _treeExporterProgress.IsCloseButtonVisible = true;
                            _treeExporterProgress.RenameCloseButton(UIText.Get("Cancel"));
                            _treeExporterProgress.IsCancellable = true; // we actually can cancel only populating NODES, not tree creation
                            _treeExporterProgress.Show();

                            _treeImporter.EventItemProcessed += on_treeExporter_EventItemProcessed;
                            _treeImporter.EventImportCompleted += on_treeImporter_EventImportCompleted;
                            _treeExporterProgress.EventProgressCanceled += on_treeImportCanceled;

                            // The importer subscribes to import cancellation before populating,
                            // and it is unsubscribed again on both the completion path and the
                            // cancel path.
                            _treeImporter.SubscribeToImportCanceled();
                            _treeImporter.PopulateCameraTree();
                        }
                        else {
                            CyvitixMessageBox.ShowError("ErrImportingCameraTree");
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Waits three seconds, then finishes only if the import was not cancelled in the meantime,
        /// since cancelling nulls both fields. An error message from the importer is shown in a
        /// centred modeless box.
        /// </summary>
        void on_treeImporter_EventImportCompleted() {
            MiscUtils.DoAfterMilliseconds(3000, () => {
                if ((_treeExporterProgress != null) && (_treeImporter != null)) {
                    _treeImporter.EventItemProcessed -= on_treeExporter_EventItemProcessed;
                    _treeExporterProgress.Close();
                    _treeExporterProgress = null;
                    // we must harvest the results of import
                    // BEFORE we unsubscribe from WebService.ImportCanceled
                    _treeImporter.HarvestResultsOfImport();
                    string msg = _treeImporter.GetErrorMessage();
                    if (msg != "") {
                        CyvitixMessageBox.ShowModelessText(msg, UIText.Get("CameraTreeImport"), true, MiscUtils.WindowPosition.Center);
                    }
                    _treeImporter.UnsubscribeFromImportCanceled();
                    _treeImporter = null;
                }
            });
        }
        /// <summary>
        /// Shared by export and import; once the progress window is gone, the counter still
        /// advances but nothing is displayed.
        /// </summary>
        void on_treeExporter_EventItemProcessed() {
            _treeExportedItemsProcessed++;
            if (_treeExporterProgress != null) {
                _treeExporterProgress.ProgressValue = _treeExportedItemsProcessed;
            }
        }
        /// <summary>
        /// Broadcasts the cancellation, detaches every import handler and drops both the window
        /// reference and the importer, so the delayed completion handler finds nothing left to
        /// finish.
        /// </summary>
        void on_treeImportCanceled() {
            EventBroadcaster.FireEventTreeImportCanceled();
            _treeImporter.EventItemProcessed -= on_treeExporter_EventItemProcessed;
            _treeImporter.EventImportCompleted -= on_treeImporter_EventImportCompleted;
            _treeExporterProgress.EventProgressCanceled -= on_treeImportCanceled;
            _treeExporterProgress = null;
            _treeImporter.UnsubscribeFromImportCanceled();
            _treeImporter = null;
        }

        /// <summary>
        /// A non-master process forwards the request. The master clears RulesUpdated, marks the
        /// start of a force login, and ends it with false at once if doForceLogin could not open
        /// the dialog.
        /// </summary>
        void ForceLoginMenuItem_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting Force Login for camera {0}", lvc.Camera.ID);
                    _evm.CommandForceLogin(lvc.Camera.ID);
                }
                return;
            }

            UICamera selectedCamera = getSelectedCamera();
            _log.WriteAction("Forcing login for camera {0}", selectedCamera == null ? "unknown" : selectedCamera.ID.ToString());
            if (selectedCamera == null) {
                Logger.Fail("ForceLogin menu called for non-camera node");
                return;
            }
            selectedCamera.RulesUpdated = false;
            _sm.OnForceLoginStart(selectedCamera.ID);
            if (!doForceLogin(selectedCamera, false)) {
                _sm.OnForceLoginEnd(selectedCamera.ID, false);
            }
        }

        /// <summary>
        /// A non-master process forwards the request; the master opens the review dialog in its
        /// non-force mode for the selected camera.
        /// </summary>
        void ReviewConnectionsMenuItem_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting Review Connections for camera {0}", lvc.Camera.ID);
                    _evm.CommandReviewConnections(lvc.Camera.ID);
                }
                return;
            }

            _log.WriteAction("Reviewing connections for camera {0}", SelectedTreeNode == null ? "unknown" : SelectedTreeNode.ID.ToString());
            UICamera selectedCamera = getSelectedCamera();
            if (selectedCamera == null) {
                Logger.Fail("Review user connections menu called for non-camera node");
                return;
            }
            ReviewCameraConnections dlg = new ReviewCameraConnections(selectedCamera, false);
            Misc.ShowQuasiModal(dlg);
        }


        /// <summary>
        /// Several cameras use the multi-camera constructor of the login dialog, and a single
        /// camera uses the one-camera constructor.
        /// </summary>
        void LoginToCameras_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting Login to camera {0}", lvc.Camera.ID);
                    _evm.CommandLoginToCamera(lvc.Camera.ID);
                }
                return;
            }

            List<UICamera> selectedCameras = getSelectedCameras();
            if (selectedCameras.Count < 1) {
                _log.WriteError("(Re)Log in to camera(s): no cameras selected.");
                return;
            }
            _log.WriteAction("(Re)Log in to camera(s): {0}", UICamera.GetIncompleteStringOfCameraNames(selectedCameras));

            LoginToCamera dlg = null;
            if (selectedCameras.Count > 1) {
                dlg = new LoginToCamera(selectedCameras, true);
            }
            else {
                dlg = new LoginToCamera(selectedCameras[0]);
            }
            Misc.ShowQuasiModal(dlg);
        }

        /// <summary>
        /// Channels cannot be logged off on their own, so each selected channel is replaced by its
        /// parent device, or kept if the parent is unknown, without adding a device twice. Walking
        /// from the end means the devices appended at the end are not visited again. Only devices
        /// that are logged in are logged off.
        /// </summary>
        void LogOffCameras_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                LiveVideoCamera lvc = _menuRequestor as LiveVideoCamera;
                if (lvc != null) {
                    _log.WriteAction("Requesting Logout from camera {0}", lvc.Camera.ID);
                    _evm.CommandLogoutFromCamera(lvc.Camera.ID);
                }
                return;
            }

            List<UICamera> selectedCameras = getSelectedCameras();
            if (selectedCameras.Count < 1) {
                _log.WriteError("Logoff camera(s): no cameras selected.");
                return;
            }
            _log.WriteAction("Logoff camera(s): {0}", UICamera.GetIncompleteStringOfCameraNames(selectedCameras));
            // Log off Channels is not supported. Take into account only the parent Foundation
            for (int i = selectedCameras.Count - 1; i >= 0; i--) {
                UICamera cameraOrChannel = selectedCameras[i];
                if (cameraOrChannel.IsChannel) {
                    selectedCameras.RemoveAt(i);
                    UICamera camera = _dm.FindCamera(cameraOrChannel.ParentID) ?? cameraOrChannel;
                    if (!selectedCameras.Contains(camera)) {
                        selectedCameras.Add(camera);
                    }
                }
            }

            foreach (UICamera cameraOrOutlawChannel in selectedCameras) {
                if (cameraOrOutlawChannel.IsLoggedIn) {
                    _sm.LogoffFromCameraAsync(cameraOrOutlawChannel.ID);
                }
            }
        }

        /// <summary>
        /// Serves only requestors other than the tree, with at most one target; the master locates
        /// the device in its own tree, and other processes forward the request.
        /// </summary>
        void LocateDevice_Click(object sender, RoutedEventArgs e) {
            if (_menuRequestor == null || _menuRequestor is CameraTree)
                return;

            if (_menuRequestor.MenuTargets.Count > 1) {
                return;
            }

            UICamera d = _menuRequestor.MenuTargets[0] as UICamera;
            if (d != null) {
                if (!MiscUtils.IsMasterProcess) {
                    _evm.CommandLocateDevice(d.ID);
                }
                else {
                    locateDeviceInTree(d.ID);
                }
            }
        }

        /// <summary>
        /// The buttons are refreshed only when the modified camera is one of the selected nodes.
        /// </summary>
        void on_EventCameraModified(UICamera camera) {
            foreach (TreeNode node in xCameraTree.SelectedTreeNodes) {
                if (node.Tag == camera) {
                    updateControls();
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps the soft-zoom panel as wide as the layout root.
        /// </summary>
        public void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e) {
            xSoftZoomContextPanel.Width = LayoutRoot.ActualWidth;
        }

        /// <summary>
        /// Add to Search reuses the tree's double-click event, so its subscribers, including
        /// on_CameraTreeDoubleClick, run as if the selection had been double-clicked.
        /// </summary>
        void on_AddToSearch(object sender, RoutedEventArgs e) {
            this.xCameraTree.RaiseCameraTreeDoubleClickEvent();
        }

        void on_RequestShowContextMenu(IMenuRequestor requestor) {
            bool openMenu = true;
            handleShowContextMenu(requestor, openMenu);
        }


        /// <summary>
        /// The old menu is removed even when the new requestor is null, in which case
        /// _menuRequestor keeps its previous value. No targets (empty space clicked) build nothing,
        /// one target uses the single-selection builder, and more use the multi-selection builder.
        /// A menu that ends up empty is removed, and it is opened only when openMenu is true.
        /// </summary>
        private void handleShowContextMenu(IMenuRequestor requestor, bool openMenu) {
            clearOldMenu();

            if (requestor == null) {
                return;
            }
            _menuRequestor = requestor;
            _menuRequestor.CreateContextMenu();

            // Add submenu items as appropriate
            switch (_menuRequestor.MenuTargets.Count) {
                case 0: break; // no menu : empty space in tree panel was clicked
                case 1: configureSingleSelectionMenu(_menuRequestor.MenuTargets[0]); break;
                default: configureMultiSelectionMenu(_menuRequestor.MenuTargets); break;
            }

            // Show menu if it has any contents - 
            if (_menuRequestor.ContextMenu.Items.Count == 0) {
                _menuRequestor.RemoveContextMenu();
            }
            else {
                if (openMenu) {
                    _menuRequestor.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// A change in search progress can toggle Add to Search, so the buttons are recomputed.
        /// </summary>
        void on_EventSearchInProgressStatus(bool inProgress) {
            updateControls();
        }

        /// <summary>
        /// Master only. The server is asked to dismiss the message with the camera's current mask,
        /// and the local message and mask are then cleared at once and the icon refreshed.
        /// </summary>
        void on_DismissMessage_Click(object sender, RoutedEventArgs e) {
            if (!MiscUtils.IsMasterProcess) {
                return;
            }
            UICamera camera = getSelectedCamera();
            if (camera != null) {
                WebServiceWrapper.GetInstance().DismissServerMessageAsync(camera.ID, camera.MessageMask);
                camera.Message = "";
                camera.MessageMask = 0;
                camera.UpdateImageUri();
            }
        }

        /// <summary>
        /// The handler is detached only when the closed box is this control's own. On OK, stale
        /// groups are handled before the asynchronous deletes are started, while the cameras are
        /// still known to the data manager; on any other result nothing is deleted, but the message
        /// list is still cleared.
        /// </summary>
        void on_DeleteCamerasConfirmed(MessageList messageList, MessageBoxResult result) {
            // Confirm only your own message boxes (in case two CameraExplorers (DM and FV) are running)
            if (messageList != _messageList) {
                return;
            }
            _log.WriteSysDebug("on_DeleteCamerasConfirmed: result = {0}", result);
            MessageBoxLauncher.EventMessageWindowClosed -= on_DeleteCamerasConfirmed;
            if (result == MessageBoxResult.OK) {
                List<UICamera> cameras = messageList.Parameter as List<UICamera>;
                if (cameras != null) {
                    _log.WriteInfo("on_DeleteCamerasConfirmed: will delete IDs: {0}", UICamera.GetStringOfCameraIDs(cameras));
                    deleteOrphanedGroups(cameras);
                    foreach (UICamera camera in cameras) {
                        DataManager.GetInstance().DeleteCameraAsync(this, camera);
                    }
                }
            }
            _messageList = null;
        }
        /// <summary>
        /// Selecting the root is deferred through DoRarely with 1000 ms and delayFirstExecution. Several
        /// deletes in a row then lead to a single selection change after the tree has removed its
        /// nodes.
        /// </summary>
        void on_EventCameraDeleted(UICamera poor) {
            // When camera gets deleted, tree node gets deleted with camera, 
            // which triggers TreeView.SelectedItemChanged to be sent to his parent TreeViewItem> TreeView chain. 
            // This may happen sometime later then on_NodeSelectionChanged() returns.

            // Update tree selection after the sync work of WCF service is done. Fire the event immediately can cause unexpected selection changing
            bool delayFirstExecution = true;
            // The root is selected first and then a selection-changed event is raised, so
            // updateControls runs against the new selection.
            GenericEventHandler g = delegate() {
                xCameraTree.SelectNode(xCameraTree.Root.Tag, true);
                xCameraTree.RaiseNodeSelectionChangedEvent();
            };
            MiscUtils.DoRarely(1000, "CameraExplorer_on_EventCameraDeleted", g, delayFirstExecution);         
        }

        /// <summary>
        /// Acts only with ConnectOnDemand and only when the sender is a CameraTree: each selected
        /// camera that is not logged in is reconnected, and so is every such camera inside a
        /// selected group.
        /// </summary>
        void on_CameraTreeDoubleClick(object sender, RoutedEventArgs e) {
            if (!Config.GetInstance().ConnectOnDemand) {
                return;
            }
            CameraTree tree = sender as CameraTree;
            if (tree != null) {
                foreach (TreeNode node in tree.SelectedTreeNodes) {
                    if (node.Tag is UICamera) {
                        UICamera camera = node.Tag as UICamera;
                        if (!camera.IsLoggedIn) {
                            reconnectCamera(camera);
                        }
                    }
                    else if (node.Tag is UICameraGroup) {
                        List<ServerViqID> ids = (node.Tag as UICameraGroup).AllCameraIDs;
                        foreach (ServerViqID id in ids) {
                            UICamera cam = _dm.FindCamera(id);
                            if (cam != null && !cam.IsLoggedIn) {
                                reconnectCamera(cam);
                            }
                        }
                    }
                }
            }
        }

        #region master extension

        /// <summary>
        /// The master-side command handlers receive an extension ID they do not use, and most of
        /// them return when a modal dialog is blocking. Windows opened here are marked as activated
        /// from another process.
        /// </summary>
        void on_EventInformationCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null) {
                InformationWindow infoWindow = new InformationWindow(camera);
                infoWindow.IsActivatedFromAnotherProcess = true;
                Misc.ShowModeless(infoWindow);
            }
        }

        void on_EventLocateDeviceCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            locateDeviceInTree(cameraId);
        }

        /// <summary>
        /// Reconnect and logout commands open no dialog, so they skip the modal check.
        /// </summary>
        void on_EventReconnectCommand(int extensionId, ServerViqID cameraId) {
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null) {
                reconnectCamera(camera);
            }
        }

        void on_EventEditConnectionCommand(int extensionId, ServerViqID cameraId) {
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null) {
                EditConnection dlg = new EditConnection();
                dlg.Owner = MiscUtils.ApplicationWindow;
                dlg.Camera = camera;
                Misc.ShowModeless(dlg);
            }
        }

        /// <summary>
        /// Same start and end pairing as ForceLoginMenuItem_Click, with the dialog flagged as
        /// activated from another process.
        /// </summary>
        void on_EventForceLoginCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null) {
                _sm.OnForceLoginStart(camera.ID);
                if (!doForceLogin(camera, true)) {
                    _sm.OnForceLoginEnd(camera.ID, false);
                }
            }
        }

        void on_EventReviewConnectionsCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera selectedCamera = _dm.FindCamera(cameraId);
            if (selectedCamera == null) {
                Logger.Fail("Review user connections menu called for non-camera node");
                return;
            }
            ReviewCameraConnections dlg = new ReviewCameraConnections(selectedCamera, false);
            dlg.IsActivatedFromAnotherProcess = true;
            Misc.ShowQuasiModal(dlg);
        }

        void on_EventLoginToCameraCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null) {
                LoginToCamera dlg = new LoginToCamera(camera);
                dlg.IsActivatedFromAnotherProcess = true;
                Misc.ShowQuasiModal(dlg);
            }
        }

        void on_EventLogoutfromCameraCommand(int extensionId, ServerViqID cameraId) {
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null && camera.IsLoggedIn) {
                _sm.LogoffFromCameraAsync(camera.ID);
            }
        }

        /// <summary>
        /// The ignore and monitor commands both land here, and each one flips the camera's current
        /// state rather than setting a fixed one.
        /// </summary>
        void on_EventIgnoreOrMonitorAlarmsCommand(int extensionId, ServerViqID cameraId) {
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera == null) {
                return;
            }
            monitorAlarmsOnCamera(camera, !camera.IsMonitoringAlarms);
        }

        void on_EventConfigureCameraCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera == null) {
                return;
            }
            // Marks the settings dialog as opened on behalf of another process's request.
            bool causedByWorkbench = true; 
            Fusion.Controls.CameraSettings.OpenCameraSettings(camera, MiscUtils.ApplicationWindow, causedByWorkbench);
        }

        void on_EventConfigureRulesCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera == null) {
                Logger.Fail("Create new rule called for non-camera");
                return;
            }
            RuleEditor dlg = new RuleEditor(camera);
            dlg.IsActivatedFromAnotherProcess = true;
            dlg.IsModalDialog = false;
            Misc.ShowQuasiModal(dlg);
        }

        void on_EventConfigureRegionsCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera selectedCamera = _dm.FindCamera(cameraId);
            if (selectedCamera == null) {
                Logger.Fail("Configure Regions called for non-camera");
                return;
            }
            _log.WriteVerbose("Configuring regions for camera {0}", selectedCamera == null ? "unknown" : selectedCamera.ID.ToString());
            EditROI.Open(selectedCamera, Application.Current.MainWindow, true);
        }

        void on_EventConfigureIQTrackCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            // This check repeats the master condition under which the handler is subscribed, and
            // logs a failure if it is ever reached elsewhere.
            if (!MiscUtils.IsMasterProcess) {
                Logger.Fail("Received command to configure IQ Track not in master process");
                return;
            }
            UICamera selectedCamera = _dm.FindCamera(cameraId);
            if (selectedCamera != null) {
                ConfigureAutoZoom dlg = new ConfigureAutoZoom(selectedCamera.ID.ToStringShort(), selectedCamera.Name);
                dlg.IsActivatedFromAnotherProcess = true;
                Misc.ShowQuasiModal(dlg);
            }
        }

        void on_EventAdvancedCommand(int extensionId, ServerViqID cameraId) {
            if (!canOpenModalDialog()) {
                return;
            }
            UICamera selectedCamera = _dm.FindCamera(cameraId);
            if (selectedCamera != null) {
                AdvancedOptionsWindow.ProcessOneCamera(selectedCamera, Application.Current.MainWindow, true);
            }
        }

        /// <summary>
        /// Only non-master processes apply the master's broadcast; the flag is set directly,
        /// without another broadcast.
        /// </summary>
        void on_EventDisableAlarmsCommand(ServerViqID cameraId) {
            if (!MiscUtils.IsMasterProcess) {
                _log.WriteAction("Processing master request to disable camera {0}", cameraId);
                UICamera camera = _dm.FindCamera(cameraId);
                if (camera != null) {
                    camera.IsMonitoringAlarms = false;
                }
                else {
                    Logger.Fail("Couldn't disable camera {0}: camera is null", cameraId);
                }
            }
        }

        /// <summary>
        /// Mirror of the disable handler, setting monitoring back to true.
        /// </summary>
        void on_EventEnableAlarmsCommand(ServerViqID cameraId) {
            if (!MiscUtils.IsMasterProcess) {
                _log.WriteAction("Processing master request to enable camera {0}", cameraId);
                UICamera camera = _dm.FindCamera(cameraId);
                if (camera != null) {
                    camera.IsMonitoringAlarms = true;
                }
                else {
                    Logger.Fail("Couldn't enable camera {0}: camera is null", cameraId);
                }
            }
        }


        /// <summary>
        /// Expands the branch only when a group is selected.
        /// </summary>
        void ExpandBranch_Click(object sender, RoutedEventArgs e) {
            if (xCameraTree.SelectedTreeNode != null && xCameraTree.SelectedTreeNode.Tag is UICameraGroup) {
                _log.WriteAction("Expandinging tree branch {0}", xCameraTree.SelectedTreeNode.Name);
                xCameraTree.ExpandBranch(xCameraTree.SelectedTreeNode);
            }
        }

        #endregion // master extension
        /// <summary>
        /// Sorting is left entirely to the tree control.
        /// </summary>
        void on_SortCameraTreeMenuItem_Click(object sender, RoutedEventArgs e) {
            xCameraTree.Sort();
        }
        #endregion
    }
}
