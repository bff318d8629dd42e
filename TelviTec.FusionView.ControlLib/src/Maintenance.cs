using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using Xceed.Wpf.DataGrid;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// Base of a maintenance page: a table (dataGrid) of the devices in the device filter, one
    /// row each (createData), with an optional quick edit control that the Edit button opens for
    /// the selected rows, Cancel closes (reloading the rows) and Apply closes after the edit
    /// control has applied. Editing on any page is announced through the static
    /// EventStartedManagingDevices / EventFinishedManagingDevices.
    /// </summary>
    public class MaintenanceViewPage : UserControl
    {
        public static event GenericEventHandler EventStartedManagingDevices;
        public static event GenericEventHandler EventFinishedManagingDevices;

        protected Logger _log = Logger.GetInstance();
        protected DataManager _dm = DataManager.GetInstance();
        protected MaintenanceDataCollection _dataCollection = new MaintenanceDataCollection();
        protected Dictionary<ServerViqID, MaintenancePageData> _deviceIdToDataMap = new Dictionary<ServerViqID, MaintenancePageData>();
        protected List<UICamera> _filteredDevices = new List<UICamera>();
        protected List<UICamera> _selectedDevices = new List<UICamera>();
        protected DataGridCollectionView _collectionView;
        protected bool _editingDevices;
        private bool _wired;

        public MaintenanceViewPage()
        {
            Loaded += on_Loaded;
        }

        /// <summary>The text a row shows where the device may be modified.</summary>
        public static string YES
        {
            get { return UIText.Get("Yes"); }
        }

        protected virtual Button editButton { get { return null; } }
        protected virtual Button cancelButton { get { return null; } }
        protected virtual Button applyButton { get { return null; } }
        protected virtual MaintenanceEditControl quickEditControl { get { return null; } }
        protected virtual DataGrid dataGrid { get { return null; } }

        protected virtual MaintenancePageData createData(UICamera camera)
        {
            return null;
        }

        protected virtual MaintenancePageData createData(UICamera camera, MaintenancePageData data)
        {
            return createData(camera);
        }

        /// <summary>Dims or marks rows after the rows or their data changed.</summary>
        protected virtual void updateRowAppearance()
        {
        }

        /// <summary>Shows the filtered devices; while the page is hidden they are only kept.</summary>
        public virtual void HandleDeviceFilterChanged(List<UICamera> filteredDevices)
        {
            _filteredDevices = filteredDevices ?? new List<UICamera>();
            if (!IsVisible)
                return;
            updateDeviceFilter(_filteredDevices);
            if (dataGrid == null)
                return;
            _selectedDevices.RemoveAll(device => !_filteredDevices.Contains(device));
            foreach (MaintenancePageData data in _dataCollection)
                if (_selectedDevices.Contains(data.Camera) && !dataGrid.SelectedItems.Contains(data))
                    dataGrid.SelectedItems.Add(data);
            updateOrResetSortingOrder();
            on_sortingChanged(null, null);
        }

        /// <summary>Rebuilds the rows for the devices, keeping the data of devices already shown.</summary>
        protected void updateDeviceFilter(List<UICamera> devices)
        {
            Dictionary<ServerViqID, MaintenancePageData> old = _deviceIdToDataMap;
            _deviceIdToDataMap = new Dictionary<ServerViqID, MaintenancePageData>();
            _dataCollection.Clear();
            foreach (UICamera device in devices)
            {
                if (_deviceIdToDataMap.ContainsKey(device.ID))
                    continue;
                MaintenancePageData data;
                bool known = old.TryGetValue(device.ID, out data);
                data = known ? data : createData(device);
                if (data == null)
                    continue;
                _deviceIdToDataMap[device.ID] = data;
                _dataCollection.Add(data);
                if (!known)
                    data.GetSettings();
            }
            foreach (KeyValuePair<ServerViqID, MaintenancePageData> entry in old)
                if (!_deviceIdToDataMap.ContainsKey(entry.Key))
                    entry.Value.Unsubscribe();
        }

        /// <summary>Rows without a sort order move around while they update, so they are sorted by device name then.</summary>
        protected void updateOrResetSortingOrder()
        {
            if (dataGrid != null && dataGrid.Items.SortDescriptions.Count == 0)
                dataGrid.Items.SortDescriptions.Add(new SortDescription("DeviceName", ListSortDirection.Ascending));
        }

        protected void on_sortingChanged(object sender, EventArgs e)
        {
            if (dataGrid != null)
                dataGrid.SetRowBackgrounds();
            updateRowAppearance();
        }

        protected virtual void on_LayoutUpdated(object sender, EventArgs e)
        {
            dataGrid.SetRowBackgrounds();
            updateRowAppearance();
        }

        /// <summary>A channel's row is shown in italics and can't be chosen: its server's row stands for it.</summary>
        protected void handleChannelRow(DataRow row)
        {
            MaintenancePageData data = row.DataContext as MaintenancePageData;
            if (data == null || data.Camera == null || !data.Camera.IsChannel)
                return;
            row.FontStyle = FontStyles.Italic;
            row.IsHitTestVisible = false;
        }

        private void on_Loaded(object sender, RoutedEventArgs e)
        {
            if (_wired)
                return;
            _wired = true;
            if (dataGrid != null)
            {
                dataGrid.LayoutUpdated += on_LayoutUpdated;
                dataGrid.SelectedItemsChanged += updateButtons;
            }
            if (editButton != null)
                editButton.Click += (s, a) => setEditing(true);
            if (cancelButton != null)
                cancelButton.Click += on_Cancel;
            if (applyButton != null)
                applyButton.Click += (s, a) => setEditing(false);
            updateButtons();
        }

        /// <summary>Edit is usable for a selection while not editing, Cancel while editing.</summary>
        private void updateButtons()
        {
            Misc.Enable(editButton, !_editingDevices && dataGrid != null && dataGrid.SelectedItems.Count > 0);
            Misc.Enable(cancelButton, _editingDevices);
        }

        private void on_Cancel(object sender, RoutedEventArgs e)
        {
            foreach (MaintenancePageData data in _dataCollection)
                data.GetSettings();
            setEditing(false);
        }

        private void setEditing(bool indeed)
        {
            _editingDevices = indeed;
            if (quickEditControl != null)
                quickEditControl.IsEditing = indeed;
            updateButtons();
            updateRowAppearance();
            if (indeed)
                EventStartedManagingDevices?.Invoke();
            else
                EventFinishedManagingDevices?.Invoke();
        }
    }

    /// <summary>A maintenance page whose rows hold settings read from each device.</summary>
    public class MaintenanceViewSettingsPage : MaintenanceViewPage
    {
    }

    /// <summary>
    /// Base of the quick edit control of a maintenance page: it edits the values the selected
    /// devices share while IsEditing, and applies them when ApplyButton is clicked (on_Apply).
    /// </summary>
    public class MaintenanceEditControl : UserControl
    {
        protected Logger _log = Logger.GetInstance();
        protected Button _applyButton;
        protected bool _isEditing;

        public Button ApplyButton
        {
            get { return _applyButton; }
            set
            {
                if (_applyButton != null)
                    _applyButton.Click -= on_Apply;
                _applyButton = value;
                if (_applyButton != null)
                    _applyButton.Click += on_Apply;
            }
        }

        public virtual bool IsEditing
        {
            get { return _isEditing; }
            set { _isEditing = value; }
        }

        protected virtual void on_Apply(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>Shows the values that all the edited devices share.</summary>
        protected virtual void applyCommonSettings()
        {
        }
    }
}
