/*
 * Shows an archive report and an archive schedule grid for the cameras selected in the shared
 * camera tree. The constructor adds a title and an ArchiveScheduleDataGrid to the sliding panel
 * and subscribes to security manager events that keep the preferences and schedule buttons enabled
 * or disabled. When a camera selection arrives while the view is visible, the controls, report and
 * grid receive _selectedCameras after a one-millisecond delay. While the view is visible it forces
 * the tree's IsVideoServerDisallowed to true and restores the saved value when hidden. Schedule
 * edits made in the dialog flow back into the grid through on_ArchiveScheduleUpdated.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;

#endregion

namespace TelviTec.FusionView
{
    public partial class ArchiveView : CameraExplorerClient
    {
        public ArchiveView()
        {
            // InitializeComponent must run first because it assigns the XAML-named elements such
            // as xSlidingPanel that the following lines use.
            InitializeComponent();

            TextBlock tb = new TextBlock();
            tb.Text = UIText.Get("ArchiveScheduleTitle");
            tb.VerticalAlignment = VerticalAlignment.Top;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            tb.Margin = new Thickness(12, 0, 0, 0);
            tb.FontSize = 16;
            xSlidingPanel.AddControl(tb);

            _scheduleDataGrid = new ArchiveScheduleDataGrid();
            // The 25-unit top margin offsets the grid from the title TextBlock added to the same
            // panel just before it.
            _scheduleDataGrid.Margin = new Thickness(-1, 25, 0, 15);
            xSlidingPanel.AddControl(_scheduleDataGrid);

            // Logon and logoff re-evaluate which buttons are enabled, while a cleanup request
            // disables both buttons unconditionally.
            _sm.EventUserLoggedOnToCamera += new GenericEventHandler<ServerViqID>(on_EventUserLoggedOnToCamera);
            _sm.EventUserLoggedOffCamera += new GenericEventHandler<ServerViqID>(on_EventUserLoggedOffCamera);
            _sm.EventRequestCleanup += new GenericEventHandler(on_EventRequestCleanup);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(on_IsVisibleChanged);
        }

        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MainWindow mw = MiscUtils.ApplicationWindow as MainWindow;
            CameraTree tv = mw.cameraExplorer.xCameraTree;

            // The tree's value is saved on show and written back on hide, so the view leaves the
            // tree as it found it.
            if (this.IsVisible)
            {
                _isVideoServerDisallowed = tv.IsVideoServerDisallowed;
                tv.IsVideoServerDisallowed = true;
            }
            else
                tv.IsVideoServerDisallowed = _isVideoServerDisallowed;
        }

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);

            // A hidden view ignores selection changes and only reacts while it is shown.
            if (this.IsVisible)
            {
				//  work around to make the archive report reflect the latest selected state. 
                MiscUtils.DoAfterMilliseconds(1, delegate() { updateControls(); xReport.Cameras = _selectedCameras; _scheduleDataGrid.Cameras = _selectedCameras; });
            }
        }

        void updateControls()
        {
            // Preferences need administrator rights on at least one logged-in camera, whatever is
            // selected, whereas the schedule button needs them on one of the selected cameras.
            bool activated = _sm.IsAdministratorOnAtLeastOneLoggedInCamera;
            xArchivePreferences.IsEnabled = activated;

            if (_sm.IsAdministratorInAnyOfTheLoggedInCameras(_selectedCameras))
                xArchiveSchedule.IsEnabled = true;
            else
                xArchiveSchedule.IsEnabled = false;
        }

        #region UI interaction

        #region buttons

        private void xArchivePreferences_Click(object sender, RoutedEventArgs e)
        {
            ArchivePreferences dlg = new ArchivePreferences();
            // Owning the dialog by the main window keeps it tied to that window while shown
            // modally.
            MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
            dlg.Owner = mw;
            Misc.ShowModalDialog(dlg);
        }

        private void xArchiveSchedule_Click(object sender, RoutedEventArgs e)
        {
            // get archiver configuration for update
            ArchiverConfiguration config = WebServiceWrapper.GetInstance().GetArchiverConfiguration();
            // A null configuration means the fetch failed, so an error is shown and no dialog
            // opens.
            if (config == null)
            {
                CyvitixMessageBox.ShowError("ErrGetArchiverConfigFailed");
                return;
            }

            // if the root path of archive store is not set yet, prompt user to go to archive preference first.
            if (config.storePath == null || config.storePath == "")
            {
                // With a null or empty storePath, the preferences dialog is opened through the
                // same click handler and the schedule dialog is not shown; the user has to click
                // the schedule button again afterwards.
                CyvitixMessageBox.Show("ArchiveSettingsNotSetPrompt");
                xArchivePreferences_Click(sender, e);
                return;
            }

            ArchiveSchedule dlg = new ArchiveSchedule(_selectedCameras);
            MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
            dlg.Owner = mw;

            // The handler is attached before the modal call, so updates raised while the dialog is
            // open reach the grid.
            dlg.EventArchiveScheduleUpdated += new GenericEventHandler<ArchiverCameraConfiguration>(on_ArchiveScheduleUpdated);

            Misc.ShowModalDialog(dlg);
        }

        void on_ArchiveScheduleUpdated(ArchiverCameraConfiguration config)
        {
            // A null configuration, or a cameraId the data manager cannot find, is ignored and the
            // grid is left unchanged.
            if (config != null)
            {
                UICamera cam = _dm.FindCamera(config.cameraId);
                if (cam != null)
                {
                    _scheduleDataGrid.UpdateCamera(cam, config);
                }
            }
        }

        #endregion

        void on_GetCamera(UICamera camera, ServerViqID id, AsynchTransactionData token, CyvitixError err)
        {
            if (err != null)
            {
                _unknownCameraIDs.Remove(id);
            }
            else
            {
                if (_unknownCameraIDs.Contains(id))
                {
                    _unknownCameraIDs.Remove(id);

                    _selectedCameras.Add(camera);
                    _scheduleDataGrid.AddCamera(camera);
                }
            }
        }

        #endregion

        private void xHistoryDepth_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void on_ShowFailuresChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; comparing with true maps an unset state to false, and
            // reassigning Cameras passes the same selection to the report again after the flag
            // changes.
            xReport.ShowFailuresOnly = xShowFailures.IsChecked == true;
            xReport.Cameras = _selectedCameras;
        }

        private void on_EventUserLoggedOnToCamera(ServerViqID t)
        {
            // A logon is only re-evaluated while the preferences button is still disabled.
            if (xArchivePreferences.IsEnabled == false)
            {
                updateControls();
            }
        }

        private void on_EventUserLoggedOffCamera(ServerViqID t)
        {
            // A logoff is only re-evaluated while the preferences button is currently enabled.
            if (xArchivePreferences.IsEnabled == true)
            {
                updateControls();
            }
        }

        private void on_EventRequestCleanup()
        {
            xArchivePreferences.IsEnabled = false;
            xArchiveSchedule.IsEnabled = false;
        }

        #region private data

        private List<ServerViqID> _unknownCameraIDs = new List<ServerViqID>();
        private DataManager _dm = DataManager.GetInstance();
        private SecurityManager _sm = SecurityManager.GetInstance();

        private ArchiveScheduleDataGrid _scheduleDataGrid;
        /// <summary>
        /// Holds the tree's IsVideoServerDisallowed value from before this view became visible.
        /// </summary>
        private bool _isVideoServerDisallowed;

        #endregion

    }
}
