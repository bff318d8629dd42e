/*
 * Shows device date/time maintenance settings in a grid sorted by device name and feeds the
 * modifiable selected rows to an edit control. The constructor binds the grid to a collection view
 * over _dataCollection, gives the edit control the Apply button, and subscribes the visibility,
 * selection and change-completed handlers. Each settings object's CanModify change restyles the
 * rows, dimming and locking the ones that cannot be modified. Hiding the page unsubscribes from
 * and clears all data, and showing it rebuilds the data from _filteredDevices. When an edit
 * completes, every settings object handed to the edit control is refreshed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using Xceed.Wpf.DataGrid;

namespace TelviTec.FusionView
{
    public partial class MaintenanceDateTimeDataGrid : MaintenanceViewSettingsPage
    {
        #region Constructors
        public MaintenanceDateTimeDataGrid()
        {
            InitializeComponent();            
            _menuHelper = new DeviceMenuHelper(this);

            xEditSettings.ApplyButton = xApply;
            // Apply starts disabled, and the edit control gets a reference to it through
            // ApplyButton.
            xApply.Enable(false);

            _collectionView = new DataGridCollectionView(_dataCollection);
            dataGrid.ItemsSource = _collectionView;
            dataGrid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DeviceName", System.ComponentModel.ListSortDirection.Ascending));   

            IsVisibleChanged += on_IsVisibleChanged;
            dataGrid.SelectedItemsChanged += on_DataGridSelectedItemsChanged;
            xEditSettings.EventChangeCompleted += on_EventChangeCompleted;
        }
        #endregion

        #region Members
        DeviceMenuHelper _menuHelper;
        #endregion

        #region Properties
        /// <summary>
        /// These overrides hand the XAML-named buttons, edit control and table to the base page.
        /// </summary>
        protected override Button editButton
        {
            get { return xEdit; }
        }

        protected override Button cancelButton
        {
            get { return xCancel; }
        }

        protected override Button applyButton
        {
            get { return xApply; }
        }

        protected override MaintenanceEditControl quickEditControl
        {
            get { return xEditSettings; }
        }

        protected override TelviTec.FusionView.ControlLib.DataGrid dataGrid
        {
            get { return xMaintenanceTable; }
        }
        #endregion

        #region Functions - Local
        protected override void updateRowAppearance()
        {
            // A hidden page does no work, and the per-row pass goes through MiscUtils.DoRarely
            // instead of running directly.
            if (!IsVisible) return;

            MiscUtils.DoRarely(1000, "MaintenanceDateTimeDataGrid_updateRowAppearance", delegate
            {
                for (int i = 0; i < dataGrid.Items.Count; ++i)
                {
                    DataRow row = dataGrid.GetContainerFromIndex(i) as DataRow;
                    // Rows with no DataRow container at that index are skipped.
                    if (row == null) continue;

                    MaintenanceDateTimeSettings settings = row.DataContext as MaintenanceDateTimeSettings;
                    if (settings == null) continue;

                    // Removing the handler before adding it keeps one subscription per settings
                    // object, however often this pass runs.
                    settings.PropertyChanged -= on_settingsPropertyChanged;
                    settings.PropertyChanged += on_settingsPropertyChanged;

                    // Each row is first reset: full opacity, and hit-testable unless
                    // _editingDevices is set. Rows whose CanModify is not "Yes" then get disabled
                    // opacity and no hit testing, even when not editing.
                    row.Opacity = 1.0f;
                    row.IsHitTestVisible = !_editingDevices;
                    if (settings.CanModify != UIText.Get("Yes"))
                    {
                        row.Opacity = Constants.OpacityDisabled;
                        row.IsHitTestVisible = false;
                    }

                    handleChannelRow(row);
                }
            }, false);
        }

        protected override MaintenancePageData createData(UICamera camera)
        {
            return new MaintenanceDateTimeSettings(camera);
        }

        protected override MaintenancePageData createData(UICamera camera, MaintenancePageData data)
        {
            // If data is not a MaintenanceDateTimeSettings, the cast passes null.
            return new MaintenanceDateTimeSettings(camera, data as MaintenanceDateTimeSettings);
        }
        #endregion

        #region Event Handlers
        void on_settingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only CanModify changes restyle the rows.
            if (e.PropertyName == "CanModify")
            {
                updateRowAppearance();
            }
        }

        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                if (!Config.Alive) return;
                // Handlers are detached before clearing, so the removed objects no longer call
                // back into this page.
                foreach (MaintenanceDateTimeSettings item in _dataCollection)
                {
                    item.PropertyChanged -= on_settingsPropertyChanged;
                }

                _dataCollection.Clear();
                _deviceIdToDataMap.Clear();
            }
            else
            {
                HandleDeviceFilterChanged(_filteredDevices);
            }
        }

        void on_DataGridSelectedItemsChanged()
        {
            bool clearSelectedDevices = false;
            // A button held over the grid counts as a click, so _selectedDevices is rebuilt from
            // this selection alone.
            if (Misc.IsMouseOver(dataGrid))
            {
                if ((Mouse.LeftButton == MouseButtonState.Pressed) || (Mouse.RightButton == MouseButtonState.Pressed))
                {
                    clearSelectedDevices = true;
                    _selectedDevices.Clear();
                }
            }

            var modifyableSettings = new List<MaintenanceDateTimeSettings>();

            if (dataGrid.SelectedItems == null) 
            {
                // With no selection, the edit control gets an empty list.
                xEditSettings.ModifiableSettings = modifyableSettings;
                return;
            }

            // The loop runs backwards because non-modifiable items are removed from SelectedItems
            // as it goes. A forward loop would skip the item after each removal. The modifiable
            // list ends up in reverse selection order.
            for (int i = dataGrid.SelectedItems.Count - 1; i >= 0; --i)
            {
                MaintenanceDateTimeSettings settings = dataGrid.SelectedItems[i] as MaintenanceDateTimeSettings;
                if (settings != null)
                {
                    if (settings.CanModify != YES)
                    {
                        dataGrid.SelectedItems.Remove(settings);
                    }
                    else
                    {
                        modifyableSettings.Add(settings);
                        if (clearSelectedDevices) _selectedDevices.Add(settings.Camera);
                    }
                }
            }
            xEditSettings.ModifiableSettings = modifyableSettings;
        }

        void on_EventChangeCompleted()
        {
            // Refreshing only while visible matches the hide handler, which clears the data.
            if (!IsVisible) 
                return;

            foreach (MaintenanceDateTimeSettings settings in xEditSettings.ModifiableSettings)
            {
                settings.RefreshSettings();
            }
        }
        #endregion
    }
}
