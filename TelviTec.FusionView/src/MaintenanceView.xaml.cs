/*
 * Shows maintenance pages for the cameras picked in the inherited camera explorer. Whenever the
 * selection changes, and again each time the view becomes visible, it passes the current selection
 * to four pages: the maintenance table, connection info, basic network and date/time. Static
 * events on MaintenanceViewPage tell it when device management starts and finishes, and it locks
 * or unlocks the page toggles to match.
 */
#pragma warning disable 1591

namespace TelviTec.FusionView {
    
    
    /// <summary>
    /// Interaction logic for MaintenanceView.xaml
    /// </summary>
    public partial class MaintenanceView : TelviTec.FusionView.UILogic.CameraExplorerClient {
        
        private TelviTec.FusionView.UILogic.DataManager _dm;

        public MaintenanceView() {
            this.InitializeComponent();
            this._dm = TelviTec.FusionView.UILogic.DataManager.GetInstance();
            // Selection changes are handled whether or not the view is visible, so the pages stay
            // current while it is hidden.
            base.EventSelectedCamerasChanged += new TelviTec.FusionView.Utilities.GenericEventHandler<System.Collections.Generic.List<TelviTec.FusionView.UILogic.UICamera>>(this.on_EventSelectedCamerasChanged);
            this.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.on_IsVisibleChanged);
            TelviTec.FusionView.ControlLib.MaintenanceViewPage.EventStartedManagingDevices += new TelviTec.FusionView.Utilities.GenericEventHandler(this.on_StartedManagingDevices);
            TelviTec.FusionView.ControlLib.MaintenanceViewPage.EventFinishedManagingDevices += new TelviTec.FusionView.Utilities.GenericEventHandler(this.on_FinishedManagingDevices);
        }

        private void on_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            // Only the change to visible re-applies the selection; hiding the view leaves the
            // pages as they are.
            if (this.IsVisible) {
                xMaintenanceTable.HandleDeviceFilterChanged(this._selectedCameras);
                xConnectionInfo.HandleDeviceFilterChanged(this._selectedCameras);
                ((TelviTec.FusionView.ControlLib.MaintenanceViewPage)(this.xBasicNetwork)).HandleDeviceFilterChanged(this._selectedCameras);
                ((TelviTec.FusionView.ControlLib.MaintenanceViewPage)(this.xDateTime)).HandleDeviceFilterChanged(this._selectedCameras);
            }
        }

        private void on_EventSelectedCamerasChanged(System.Collections.Generic.List<TelviTec.FusionView.UILogic.UICamera> selectedCameras) {
            // Uses the inherited _selectedCameras, not the selectedCameras argument, so each page
            // gets the same list the visibility handler uses.
            xMaintenanceTable.HandleDeviceFilterChanged(this._selectedCameras);
            xConnectionInfo.HandleDeviceFilterChanged(this._selectedCameras);
            ((TelviTec.FusionView.ControlLib.MaintenanceViewPage)(this.xBasicNetwork)).HandleDeviceFilterChanged(this._selectedCameras);
            ((TelviTec.FusionView.ControlLib.MaintenanceViewPage)(this.xDateTime)).HandleDeviceFilterChanged(this._selectedCameras);
        }

        /// <summary>
        /// Setting IsHitTestVisible to false makes the four toggles ignore mouse clicks while they
        /// stay on screen, so the user cannot switch pages during device management.
        /// </summary>
        private void on_StartedManagingDevices() {
            xGeneralInfoToggle.IsHitTestVisible = false;
            xConnectionInfoToggle.IsHitTestVisible = false;
            xBasicNetworkToggle.IsHitTestVisible = false;
            xDateTimeToggle.IsHitTestVisible = false;
        }

        /// <summary>
        /// Unlocks all four toggles. Nothing counts overlapping start and finish events, so the
        /// first finish unlocks them.
        /// </summary>
        private void on_FinishedManagingDevices() {
            xGeneralInfoToggle.IsHitTestVisible = true;
            xConnectionInfoToggle.IsHitTestVisible = true;
            xBasicNetworkToggle.IsHitTestVisible = true;
            xDateTimeToggle.IsHitTestVisible = true;
        }
    }
}

#pragma warning restore 1591
