/*
 * Shows one row per device's connection settings in an Xceed data grid sorted by device name, on
 * top of the MaintenanceViewPage behaviour it overrides. Grid selection drives updateControls,
 * which hands the selected cameras to the quick-edit control and may enable auto-assign. A
 * right-click puts the selected cameras into the menu helper and raises the context-menu event.
 * Connection-update and camera-login events refresh matching rows through _deviceIdToDataMap.
 * Hiding the page clears the rows and the map, and showing it rebuilds them from _filteredDevices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Xceed.Wpf.DataGrid;

using TelviTec.WebServiceProxy;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Controls;

namespace TelviTec.FusionView {
    //=========================================================================
    // This class is a specialization of MaintenanceViewPage for Maintenance Connections
    //=========================================================================

    public partial class MaintenanceConnectionDataGrid : MaintenanceViewPage {

        /// <summary>
        /// Holds the targets for the context menu; the right-click handler fills its MenuTargets
        /// just before the menu is requested.
        /// </summary>
        DeviceMenuHelper _menuHelper;
        SecurityManager _sm;

        //---------------------------------------------------------------------------------------------------------------
        public MaintenanceConnectionDataGrid() {
            InitializeComponent();
            _menuHelper = new DeviceMenuHelper(this);
            _sm = SecurityManager.GetInstance();

            // The view wraps _dataCollection, so rows added to or cleared from that collection
            // show up in the grid, ordered by the DeviceName sort added below.
            _collectionView = new DataGridCollectionView(_dataCollection);
            dataGrid.ItemsSource = _collectionView;
            dataGrid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DeviceName", ListSortDirection.Ascending));

            // set up edit control
            xEditConnections.ApplyButton = xApply as Button;

            // Both buttons start disabled; updateControls only ever enables auto-assign, and
            // nothing in this class enables apply directly.
            Misc.Enable(xAutoAssign, false);
            Misc.Enable(xApply, false);
            
            // No rows are selected yet, so this gives the edit control an empty camera list.
            updateControls();

            IsVisibleChanged += on_IsVisibleChanged;

            dataGrid.SelectedItemsChanged += on_MaintenanceTableSelectedItemsChanged;

            // These handlers are the only path by which outside updates reach existing rows; both
            // look rows up in _deviceIdToDataMap by camera ID.
            _dm.EventUpdateCameraConnection +=on_EventUpdateCameraConnection;
            EventBroadcaster.EventCameraLoggedIn += on_EventCameraLoggedIn;
        }

        //---------------------------------------------------------------------------------------------------------------
        protected override Button editButton { get { return xEdit; } }
        protected override Button cancelButton { get { return xCancel; } }
        protected override Button applyButton { get { return xApply; } }
        protected override MaintenanceEditControl quickEditControl { get { return xEditConnections; } }

        protected override ControlLib.DataGrid dataGrid {
            get { return xMaintenanceTable; }
        }

        //---------------------------------------------------------------------------------------------------------------
        public List<TreeNodeObject> MenuTargets {
            // Builds a new list on each read from the selected rows' cameras, skipping null
            // entries, in the same way as the right-click handler.
            get {
                List<TreeNodeObject> targets = new List<TreeNodeObject>();
                foreach (MaintenanceConnectionInfo info in dataGrid.SelectedItems) {
                    if (info != null) {
                        targets.Add(info.Camera);
                    }
                }
                return targets;
            }
        }

        //---------------------------------------------------------------------------------------------------------------
        protected override void updateRowAppearance() {
            // Nothing is done while hidden, because the rows are cleared when the page is hidden.
            if (!IsVisible) {
                return;
            }
            // color logged out servers
            MiscUtils.DoRarely(1 * 1000, "MaintenanceConnectionDataGrid_updateRowAppearance", () => {
                for (int i = 0; i < dataGrid.Items.Count; ++i) {
                    // Only rows that have a generated container are styled; an index with no
                    // container gives null and is skipped.
                    DataRow row = dataGrid.GetContainerFromIndex(i) as DataRow;
                    if (row != null) {
                        MaintenanceConnectionInfo info = row.DataContext as MaintenanceConnectionInfo;
                        if (info != null) {
                            // Opacity is reset before the login test, so a row whose camera has
                            // logged back in returns to full opacity instead of staying dimmed.
                            row.Opacity = 1.0;
                            if (!info.Camera.IsLoggedIn) {
                                row.Opacity = Constants.OpacityDisabled;
                            }
                            handleChannelRow(row);
                        }
                    }
                }
            }, false);
        }

        //---------------------------------------------------------------------------------------------------------------
        protected override MaintenancePageData createData(UICamera camera) {
            return new MaintenanceConnectionInfo(camera);
        }

        //---------------------------------------------------------------------------------------------------------------
        protected override MaintenancePageData createData(UICamera camera, MaintenancePageData data) {
            MaintenanceConnectionInfo info = data as MaintenanceConnectionInfo;
            // Copies the Settings of the existing row into the new row for the camera, so settings
            // already fetched carry over when a row is recreated.
            return new MaintenanceConnectionInfo(camera, info.Settings);
        }

        //---------------------------------------------------------------------------------------------------------------
        // Internal helpers
        //---------------------------------------------------------------------------------------------------------------
        // Context menu helper

        private void showContextMenu() {
            EventBroadcaster.FireEventRequestShowContextMenu(_menuHelper);
        }

        //---------------------------------------------------------------------------------------------------------------
        private void updateControls() {
            List<UICamera> cameras = new List<UICamera>();
            // Auto-assign is enabled when the edit control is not editing and at least one
            // selected row reports CanModifySettings as YES; for example, two selected rows where
            // only the second is YES still enable it.
            foreach (MaintenanceConnectionInfo info in dataGrid.SelectedItems) {
                cameras.Add(info.Camera);
                if (!xEditConnections.IsEditing && info.CanModifySettings == YES) {
                    Misc.Enable(xAutoAssign, true);
                }
            }
            // The edit control gets every selected camera, whether or not its settings can be
            // modified.
            xEditConnections.Cameras = cameras;
        }

        //---------------------------------------------------------------------------------------------------------------
        // Events
        //---------------------------------------------------------------------------------------------------------------
        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (!IsVisible) { // ensure that any background tasks in progress don't mess with the display
                // When hidden, the rows and the ID map are emptied so that later background
                // updates find no rows to change; while Config.Alive is false they are left alone.
                if (!Config.Alive) {
                    return;
                }
                _dataCollection.Clear();
                _deviceIdToDataMap.Clear();
                return;
            }
            // Becoming visible rebuilds the rows from the current device filter.
            HandleDeviceFilterChanged(_filteredDevices);
        }

        //---------------------------------------------------------------------------------------------------------------
        private void on_MaintenanceTableMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            DataRow row = dataGrid.FindRowAtMousePoint();

            // Clicks that miss a row, or land on a row that is not hit-test visible, open no menu.
            if (row == null || !row.IsHitTestVisible) {
                return;
            }

            MaintenanceConnectionInfo info = row.DataContext as MaintenanceConnectionInfo;
            // A right-click on an unselected row makes it the only selection; a click on a row
            // that is already selected keeps a multi-row selection, so the menu applies to all of
            // those rows.
            if (info != null && !dataGrid.SelectedItems.Contains(info)) {
                dataGrid.SelectedItems.Clear();
                dataGrid.SelectedItems.Add(info);
            }

            List<TreeNodeObject> targets = new List<TreeNodeObject>();
            foreach (MaintenanceConnectionInfo i in dataGrid.SelectedItems) {
                if (i != null) {
                    targets.Add(i.Camera);
                }
            }

            // The targets must be set before the event is fired, because the event carries the
            // helper that holds them.
            _menuHelper.MenuTargets = targets;
            showContextMenu();
        }

        //---------------------------------------------------------------------------------------------------------------
        void on_MaintenanceTableSelectedItemsChanged() {
            // _selectedDevices is replaced only when the change happens with the mouse over the
            // grid and its left or right button pressed; selection changes made in code leave it
            // as it was, though updateControls still runs.
            bool updateSelection = false;
            if (Misc.IsMouseOver(dataGrid)) {
                if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed) {
                    updateSelection = true;
                    _selectedDevices.Clear();
                }
            }
            if (updateSelection) {
                foreach (MaintenanceConnectionInfo info in dataGrid.SelectedItems) {
                    _selectedDevices.Add(info.Camera);
                }
            }
            updateControls();
        }

        //---------------------------------------------------------------------------------------------------------------
        // Button handlers 

        private void on_AutoAssign(object sender, RoutedEventArgs e) {
             // Only selected rows that are modifiable and already have settings are passed to the
             // dialog; if none qualify, no dialog is shown.
             List<MaintenanceBasicNetworkSettings> settings = new List<MaintenanceBasicNetworkSettings>();
            foreach (MaintenanceConnectionInfo device in dataGrid.SelectedItems) {
                if (device.CanModifySettings == YES && device.Settings != null) {
                    settings.Add(device.Settings);
                }
            }
            if (settings != null && settings.Count > 0) {
                AutoAssignNetworkParameters window = new AutoAssignNetworkParameters(settings);
                Misc.ShowModalDialog(window);
            }

        }

        //---------------------------------------------------------------------------------------------------------------
        // UICamera Updates
        //---------------------------------------------------------------------------------------------------------------
        // Update connection encountered an error
        private void on_EventUpdateCameraConnection(UICamera camera, AsynchTransactionData token, CyvitixError error) {
            // Cameras outside the current filter have no row on this page and are ignored.
            if (!_filteredDevices.Contains(camera)) {
                return;
            }
            if (error != null) {
                // revert to the current settings.
                if (_deviceIdToDataMap.ContainsKey(camera.ID)) {
                    // On error, raising the property-changed notifications makes the grid read the
                    // row's current values again, so the values that failed to apply are no longer
                    // shown.
                    MaintenanceConnectionInfo info = (_deviceIdToDataMap[camera.ID]) as MaintenanceConnectionInfo;
                    if (info != null) {
                        info.NotifyCameraPropertiesChanged();
                    }
                }
                return;
            }

            // update all the servers
            if (camera.IsVideoServer) {
                // On success, a video server refreshes each of its channel rows that exists in the
                // map; channels without a row are skipped.
                foreach (ServerViqID id in camera.ChannelIDs) {
                    if (_deviceIdToDataMap.ContainsKey(id)) {
                        MaintenanceConnectionInfo info = (_deviceIdToDataMap[id]) as MaintenanceConnectionInfo;
                        info.NotifyCameraPropertiesChanged();
                    }
                }
            }
        }

        //---------------------------------------------------------------------------------------------------------------
        private void on_EventCameraLoggedIn(ServerViqID cameraId, ServerUser rawUser, ServerUserGroup rawUserGroup) {
            // Logins matter only while the page is visible and the logged-in device has a row.
            if (!IsVisible || !_deviceIdToDataMap.ContainsKey(cameraId)) {
                return;
            }
            // A video server or computer has logged in, we should get the new data
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null && camera.IsVideoServer) {
                // update all the servers
                foreach (ServerViqID id in camera.ChannelIDs) {
                    if (_deviceIdToDataMap.ContainsKey(id)) {
                        MaintenanceConnectionInfo info = (_deviceIdToDataMap[id]) as MaintenanceConnectionInfo;
                        if (info != null) {
                            info.GetSettings();
                        }
                    }
                }
            }

            MaintenanceConnectionInfo data = (_deviceIdToDataMap[cameraId]) as MaintenanceConnectionInfo;
            if (data != null) {
                // The CanModify notification is raised before the new settings are requested, so
                // the row's editability is read again after the login.
                data.NotifyPropertyChanged("CanModify");
                data.GetSettings();
            }
        }
    }
}
