/*
 * A maintenance page grid of cameras. HandleDeviceFilterChanged copies the filtered device list
 * into an observable collection, which a DataGridCollectionView shows sorted by name. The
 * inherited _selectedDevices remembers the selection, but only for changes made with the mouse,
 * and it is reapplied after each refill. After layout passes, row backgrounds are set and rows are
 * restyled: devices that are not logged in are dimmed and channels are italic. Right-click turns
 * the selection into context menu targets. Double-click opens settings for a single logged-in
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.DataGrid;

using TelviTec.FusionView.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
	// :WARNING: If you don't inherit from the other classes, the mouse events will get lost and it's
	//           a nightmare trying to figure out why 'cause the app starts, but this screen won't load.
	public partial class MaintenanceDataGrid : MaintenanceViewPage
	{
		#region private attributes

		DeviceMenuHelper _menuHelper;
		SecurityManager _sm;

		/// <summary>
		/// Backing collection for the grid; emptied while the page is hidden and refilled when the
		/// filter changes.
		/// </summary>
		ObservableCollection<UICamera> _devices = new ObservableCollection<UICamera>();

		#endregion

		#region public constructors

		public MaintenanceDataGrid()
		{
			InitializeComponent();
			_menuHelper = new DeviceMenuHelper(this);

            _sm = SecurityManager.GetInstance();

			// The view wraps _devices, so changes to the collection reach the grid, which sorts by
			// DeviceName ascending.
			_collectionView = new DataGridCollectionView(_devices);

			this.xMaintenanceTable.ItemsSource = _collectionView;
			this.xMaintenanceTable.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DeviceName", System.ComponentModel.ListSortDirection.Ascending));

			this.IsVisibleChanged += on_IsVisibleChanged;
			xMaintenanceTable.MouseRightButtonUp += on_MaintenanceTableMouseRightButtonUp;
			xMaintenanceTable.MouseDoubleClick += on_MaintenanceTableMouseDoubleClick;
			xMaintenanceTable.SelectedItemsChanged += on_MaintenanceTableSelectedItemsChanged;
		}

		#endregion // public constructors

		#region properties

		protected override ControlLib.DataGrid dataGrid
		{
			get { return xMaintenanceTable; }
		}

		/// <summary>
		/// Built fresh from the grid selection on every read.
		/// </summary>
		public List<TreeNodeObject> MenuTargets
		{
			get
			{
				List<TreeNodeObject> menuTargets = new List<TreeNodeObject>();
				foreach (UICamera item in xMaintenanceTable.SelectedItems)
					menuTargets.Add(item);
				return menuTargets;
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// The list is always stored, so showing the page later can reapply it. While hidden, the
		/// grid is just emptied; otherwise the refill goes through MiscUtils.DoRarely with 500 and
		/// a fixed key.
		/// </summary>
		public override void HandleDeviceFilterChanged(List<UICamera> filteredDevices)
		{
			_filteredDevices = filteredDevices;

			if (!this.IsVisible)
			{
				_devices.Clear();
				return;
			}

			MiscUtils.DoRarely(500, "GeneralGridFilterDevices",
				() =>
				{
					updateDeviceFilter(_filteredDevices);
					_devices.Clear();
					foreach (UICamera device in filteredDevices)
						_devices.Add(device);

					// remove selected devices that are not visible anymore
					if (_selectedDevices.Count > 0)
					{
						for (int i = _selectedDevices.Count - 1; i >= 0; --i)
						{
							UICamera selectedDevice = _selectedDevices[i];

							bool removeSelectedDevce = true;
							foreach (UICamera visibleDevice in _devices)
							{
								if (selectedDevice == visibleDevice)
									removeSelectedDevce = false;
							}

							if (removeSelectedDevce)
								_selectedDevices.Remove(selectedDevice);
						}

						foreach (UICamera device in _devices)
						{
							if (_selectedDevices.Contains(device) && !dataGrid.SelectedItems.Contains(device))
								dataGrid.SelectedItems.Add(device);
						}
					}

					// CVI-2967 If the grid is not sorted the rows move around when
					if (_devices.Count > 0)
					{
						updateOrResetSortingOrder();
						on_sortingChanged(null, null);
					}
				}, false
			);
		}

		/// <summary>
		/// Each realized row is reset to full opacity, dimmed if the device is not logged in, and
		/// set to italic if it is a channel; rows without a container are skipped.
		/// </summary>
		protected override void updateRowAppearance()
		{
			if (!this.IsVisible)
				return;

			MiscUtils.DoRarely(1000, "MaintenanceDataGrid_updateRowAppearance",
				() =>
				{
					for (int ix = 0; ix < xMaintenanceTable.Items.Count; ++ix)
					{
						DataRow row = xMaintenanceTable.GetContainerFromIndex(ix) as DataRow;
						if (row != null)
						{
							UICamera device = row.DataContext as UICamera;
							if (device != null)
							{
								row.Opacity = 1.00;

								if (!device.IsLoggedIn)
									row.Opacity = Constants.OpacityDisabled;

								if (device.IsChannel)
									row.FontStyle = FontStyles.Italic;
							}
						}
					}
				}, false);
		}
		#endregion

		private void showContextMenu()
		{
			UILogic.EventBroadcaster.FireEventRequestShowContextMenu(_menuHelper);
		}

		#region event handlers

		/// <summary>
		/// The hidden page was emptied, so showing it reapplies the last filter list.
		/// </summary>
		private void on_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			if (this.IsVisible)
				HandleDeviceFilterChanged(_filteredDevices);
		}

		/// <summary>
		/// Right-clicking an unselected row makes it the only selection, while right-clicking a
		/// selected row keeps the whole selection. A click outside any row does nothing.
		/// </summary>
		private void on_MaintenanceTableMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			DataRow row = xMaintenanceTable.FindRowAtMousePoint();

			if (row == null)
				return;

			UICamera device = row.DataContext as UICamera;
			if (device != null && !xMaintenanceTable.SelectedItems.Contains(device))
			{
				xMaintenanceTable.SelectedItems.Clear();
				xMaintenanceTable.SelectedItems.Add(device);
			}

			List<TreeNodeObject> menuTargets = new List<TreeNodeObject>();
			foreach (UICamera item in xMaintenanceTable.SelectedItems)
			{
				if(item != null)
					menuTargets.Add(item as TreeNodeObject);
			}

			_menuHelper.MenuTargets = menuTargets; 

			showContextMenu();
		}

		/// <summary>
		/// A double-click on the group-by prompt text is ignored; elsewhere it opens camera
		/// settings.
		/// </summary>
		private void on_MaintenanceTableMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// double column to group by column does not count as a event
			TextBlock tBlock = e.OriginalSource as TextBlock;
			if (tBlock != null && tBlock.Text == "Drag a column header here to group by that column.")
				return;

			on_CameraSettings(null, null);
		}

		/// <summary>
		/// The remembered selection is replaced only while the mouse is over the grid with a button
		/// pressed, so selection changes made from code, such as reselection during a refill, leave
		/// it unchanged.
		/// </summary>
		private void on_MaintenanceTableSelectedItemsChanged()
		{
			// Only update the list of selected devices if:
			//  * We are already interacting with the MaintenanceDataGrid (save and then reapply the selected devices on filter changed)
			//  * An device becomes visible again after it was hidden (for example for device list filtering)
			bool applyDeviceSelection = false;
			if (Misc.IsMouseOver(dataGrid))
			{
				if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed)
				{
					applyDeviceSelection = true;
					_selectedDevices.Clear();
				}
			}

			foreach (UICamera device in dataGrid.SelectedItems)
			{
				if(applyDeviceSelection)
					_selectedDevices.Add(device);
			}
		}

		/// <summary>
		/// Runs after each layout pass; the row appearance update itself goes through DoRarely.
		/// </summary>
		protected override void on_LayoutUpdated(object sender, EventArgs e)
		{
			xMaintenanceTable.SetRowBackgrounds();  // CVI-2967.
			updateRowAppearance();
		}

		/// <summary>
		/// Acts only when exactly one device is selected and it is logged in.
		/// </summary>
		private void on_CameraSettings(object sender, RoutedEventArgs e)
		{
			if (xMaintenanceTable.SelectedItems.Count == 1)
			{
				UICamera device = xMaintenanceTable.SelectedItems[0] as UICamera;

				if(device != null && device.IsLoggedIn)
					CameraSettings.OpenCameraSettings(device, MiscUtils.ApplicationWindow, false);
			}
		}

		#endregion
	}
}
