/*
 * Shows each camera's basic network settings in a grid sorted by device name. It lets the user
 * pick modifiable rows for quick editing or automatic network assignment, and opens a device
 * context menu on right-click. The grid, buttons and edit control are given to the inherited page
 * logic through the overridden properties, and createData builds one
 * MaintenanceBasicNetworkSettings per camera. Hiding the page clears the data collection and the
 * device map, and showing it reapplies the stored device filter. Every selection change removes
 * rows whose CanModify is not YES and passes the rest to the quick-edit control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    public partial class MaintenanceBasicNetworkDataGrid : MaintenanceViewSettingsPage
    {
        /// <summary>
        /// Its MenuTargets are replaced on each right-click, just before the helper is handed to
        /// the context menu request.
        /// </summary>
        private DeviceMenuHelper _menuHelper;    // Handles context menu (button/command) architecture.

        /// <summary>
        /// Wraps the data collection in an Xceed collection view sorted by DeviceName ascending,
        /// and subscribes to the visibility, selection and device-managing events that drive the
        /// rest of the page.
        /// </summary>
        public MaintenanceBasicNetworkDataGrid()
        {
            InitializeComponent();

            // Create helper classs to handle menu actions.
            this._menuHelper = new DeviceMenuHelper(this);

            xEditSettings.ApplyButton = xApply;
            // Apply starts disabled; the quick-edit control holds a reference to it from the line
            // above.
            Misc.Enable(xApply, false);

            _collectionView = new Xceed.Wpf.DataGrid.DataGridCollectionView(_dataCollection);
            this.dataGrid.ItemsSource = _collectionView;
            this.dataGrid.Items.SortDescriptions.Add(new SortDescription("DeviceName", ListSortDirection.Ascending));

            this.IsVisibleChanged += on_IsVisibleChanged;
            this.dataGrid.SelectedItemsChanged += on_DataGridSelectedItemsChanged;

            // Keep track of devices being edited.
            MaintenanceViewPage.EventStartedManagingDevices += on_EventStartedManagingDevices;
            MaintenanceViewPage.EventFinishedManagingDevices += on_EventFinishedManagingDevices;
        }

        #region Overrides

        /// <summary>
        /// These overrides expose this page's XAML controls to the inherited page logic, which
        /// works only through these properties.
        /// </summary>
        protected override Button editButton { get { return xEdit; } }
        protected override Button cancelButton { get { return xCancel; } }
        protected override Button applyButton { get { return xApply; } }
        protected override MaintenanceEditControl quickEditControl { get { return xEditSettings; } }
        protected override ControlLib.DataGrid dataGrid { get { return xNetworkTable; } }

        /// <summary>
        /// After the inherited handling, a visible page reruns the selection handler 30 ms later,
        /// so auto-assign and the editable set match the filtered rows; a hidden page skips this.
        /// </summary>
        public override void HandleDeviceFilterChanged(List<UICamera> filteredDevices)
        {
            base.HandleDeviceFilterChanged(filteredDevices);
            if (this.IsVisible)
            {
                const int delayMs = 30;
                MiscUtils.DoAfterMilliseconds(delayMs, delegate()
                {
                    // This refreshes the list enable/disable of the Edit button.
                    this.on_DataGridSelectedItemsChanged();
                });
            }
        }

        /// <summary>
        /// Runs through MiscUtils.DoRarely with a 1000 ms interval under a fixed key, so repeated
        /// calls do not redo the pass each time. It visits only rows that have a container, because
        /// GetContainerFromIndex gives null for the others and those are skipped.
        /// </summary>
        protected override void updateRowAppearance()
        {
            if (!this.IsVisible) return;
            MiscUtils.DoRarely(1000, "MaintenanceBasicNetworkDataGrid_updateRowAppearance", delegate()
            {
                for (int i = 0; i < this.dataGrid.Items.Count; i++)
                {
                    Xceed.Wpf.DataGrid.DataRow row = this.dataGrid.GetContainerFromIndex(i) as Xceed.Wpf.DataGrid.DataRow;
                    if (row != null)
                    {
                        MaintenanceBasicNetworkSettings network = row.DataContext as MaintenanceBasicNetworkSettings;
                        if (network != null)
                        {
                            // Removing before adding leaves exactly one subscription per settings
                            // object, however many passes visit the row.
                            network.PropertyChanged -= on_settingsPropertyChanged;      // Used to update hit-test visibility when we get 'CanModify' from the server.
                            network.PropertyChanged += on_settingsPropertyChanged;

                            // Each pass resets full opacity first, so a row whose CanModify has
                            // just become Yes is restored rather than left faded.
                            row.Opacity = 1;
                            row.IsHitTestVisible = !_editingDevices;
                            row.IsHitTestVisible = !_editingDevices;
                            // CanModify is compared as text: any value other than the localized
                            // Yes, including one not yet received, fades the row and blocks clicks
                            // on it.
                            if (network.CanModify != UIText.Get("Yes"))
                            {
                                row.Opacity = Constants.OpacityDisabled;
                                row.IsHitTestVisible = false;
                            }

                            // Use base class to handle channels.
                            this.handleChannelRow(row);
                        }
                    }
                }
            }, false);
            
        }

        protected override MaintenancePageData createData(UICamera camera)
        {
            return new MaintenanceBasicNetworkSettings(camera);
        }

        /// <summary>
        /// The previous data is cast with as, so data of any other type reaches the constructor as
        /// null.
        /// </summary>
        protected override MaintenancePageData createData(UICamera camera, MaintenancePageData data)
        {
            return new MaintenanceBasicNetworkSettings(camera, data as MaintenanceBasicNetworkSettings);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only a CanModify change triggers a refresh, which reapplies opacity and hit-testing to
        /// the rows.
        /// </summary>
        void on_settingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanModify") this.updateRowAppearance();
        }

        /// <summary>
        /// On hide, the handlers are detached and the collection and device map are emptied, so the
        /// next show rebuilds them from _filteredDevices through HandleDeviceFilterChanged.
        /// </summary>
        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                // Avoid crash when changing users before data is cleared
                if (!Config.Alive) return;

                // Reset edit settings
                foreach (MaintenancePageData settings in _dataCollection)
                {
                    settings.PropertyChanged -= on_settingsPropertyChanged;
                }
                _dataCollection.Clear();
                _deviceIdToDataMap.Clear();
            }
            else
            {
                this.HandleDeviceFilterChanged(_filteredDevices); 
            }
        }

        /// <summary>
        /// Ignores faded or blocked rows and channel rows. If the clicked row is not already
        /// selected, it replaces the selection; otherwise the whole multi-selection becomes the
        /// menu target list of cameras.
        /// </summary>
        void on_NetworkTableMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Xceed.Wpf.DataGrid.DataRow row = this.dataGrid.FindRowAtMousePoint();
            if (row == null || !row.IsHitTestVisible) return;

            MaintenanceBasicNetworkSettings selectedNetworkSettings = row.DataContext as MaintenanceBasicNetworkSettings;
            if (selectedNetworkSettings == null || selectedNetworkSettings.Camera.IsChannel)
                return;

            if (!this.dataGrid.SelectedItems.Contains(selectedNetworkSettings))
            {
                this.dataGrid.SelectedItems.Clear();
                this.dataGrid.SelectedItems.Add(selectedNetworkSettings);
            }

            List<TreeNodeObject> menuTargets = new List<TreeNodeObject>();
            foreach (MaintenanceBasicNetworkSettings menuTarget in this.dataGrid.SelectedItems)
            {
                if (menuTarget != null) { menuTargets.Add(menuTarget.Camera); }
            }
            _menuHelper.MenuTargets = menuTargets;

            EventBroadcaster.FireEventRequestShowContextMenu(this._menuHelper);
        }

        /// <summary>
        /// A mouse button held over the grid marks the change as a user click. Only then is
        /// _selectedDevices cleared and refilled, so selection set in code leaves the tracked
        /// devices unchanged.
        /// </summary>
        private void on_DataGridSelectedItemsChanged()
        {
            if (!this.IsVisible) return;

            bool isMouseOverTable = false;
            if (Misc.IsMouseOver(dataGrid))
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed)
                {
                    isMouseOverTable = true;
                    // Fix for F1091 
                    _selectedDevices.Clear();
                }
            }

            List<MaintenanceBasicNetworkSettings> settingsList = new List<MaintenanceBasicNetworkSettings>();
            // A null selection leaves the edit control empty and returns without touching the
            // auto-assign button.
            if (this.dataGrid.SelectedItems == null)
            {
                xEditSettings.ModifiableSettings = settingsList;
                return;
            }

            // Since we disable auto-select of child rows, we don't have to worry about removal causing any behaviors
            for (int i = this.dataGrid.SelectedItems.Count - 1; i >= 0; i--)
            {
                MaintenanceBasicNetworkSettings settings = this.dataGrid.SelectedItems[i] as MaintenanceBasicNetworkSettings;
                if (settings != null && settings.CanModify != MaintenanceViewPage.YES)
                {
                    this.dataGrid.SelectedItems.Remove(settings);
                    continue;
                }

                settingsList.Add(settings);

                // Track selected rows to keep them selected between pages.
				if (isMouseOverTable) _selectedDevices.Add(settings.Camera);
            }

            xEditSettings.ModifiableSettings = settingsList;

            // Auto-assign is enabled only when at least one modifiable row survives the filtering.
            Misc.Enable(xAutoAssign, settingsList.Count > 0);
        }

        /// <summary>
        /// Collects the selected rows whose CanModify is YES and opens the assignment dialog
        /// modally for them; with none, nothing opens.
        /// </summary>
        private void on_AutoAssign(object sender, RoutedEventArgs e)
        {
            List<MaintenanceBasicNetworkSettings> list = new List<MaintenanceBasicNetworkSettings>();
            foreach (MaintenanceBasicNetworkSettings settings in this.dataGrid.SelectedItems)
            {
                if (settings != null && settings.CanModify == MaintenanceViewPage.YES)
                {
                    list.Add(settings);
                }
            }

            if (list != null && list.Count > 0)
            {
                AutoAssignNetworkParameters widget = new AutoAssignNetworkParameters(list);
                Misc.ShowModalDialog(widget);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Auto-assign stays off while devices are being managed; the finished event recomputes it
        /// from the current selection.
        /// </summary>
        private void on_EventStartedManagingDevices()
        {
            Misc.Enable(xAutoAssign, false);
        }

        private void on_EventFinishedManagingDevices()
        {
            this.on_DataGridSelectedItemsChanged();
        }

        #endregion
    }
}
