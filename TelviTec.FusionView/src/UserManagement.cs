/*
 * Implements a window for managing camera user accounts and groups. The constructor wires control
 * and static page events, then runs a credential check whose verified cameras become _cameras; if
 * that check yields nothing, the window closes itself. Once content is rendered, the camera list
 * is filled with administered cameras (others are shown greyed in a side list) and user data for
 * every camera is refreshed on a background thread behind a cancelable progress window. Camera
 * selection, the permission-editing flag and page info messages all feed the enabled state of the
 * same toggles and buttons, and the static page subscriptions are removed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using UIT = TelviTec.FusionView.Resources.UIText;
using TelviTec.FusionView.Controls;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView {
    /// <summary>
    /// Interaction logic for UserManagement.xaml
    /// </summary>
    public partial class UserManagement : Window {
        
        /// <summary>
        /// Set false before each credential check and true only once a verified camera list is
        /// obtained, so it reflects the outcome of the latest check.
        /// </summary>
        public bool IsAllowedToUseUserManagement
        {
            get; 
            set;
        }
        
        private Logger _log = Logger.GetInstance();
        private SecurityManager _sm = SecurityManager.GetInstance();
        private DataManager _dm = DataManager.GetInstance();
        /// <summary>
        /// Flipped by both the edit and apply permission buttons; while true, navigation toggles,
        /// the camera list and Copy Users stay disabled.
        /// </summary>
        private bool _editingPermissions;
        /// <summary>
        /// Cameras that passed credential verification, later narrowed to those the user
        /// administers; null when verification was cancelled or found none.
        /// </summary>
        private List<UICamera> _cameras;
        private ProgressWindow _progressWindow;
        /// <summary>
        /// Written by the cancel handler and polled by the worker loop after each camera, so
        /// cancelling stops the refresh between cameras rather than mid-request.
        /// </summary>
        private Boolean _progressCanceled;

        public UserManagement() {
            InitializeComponent();
            xUserAccounts.ParentWindow = this;
            init();
            initCameraList();
        }

        /// <summary>
        /// Returns null both when the dialog is not confirmed and when it confirms with zero
        /// verified cameras (the latter also shows an error), so callers need only test for null.
        /// </summary>
        private List<UICamera> getVerifiedCameras()
        {
            VerifyCredentials verify = new VerifyCredentials(_sm.CameraUserCredentials);
            if (Misc.ShowModalDialog(verify) != true){
                return null;
            }
            if (verify.VerifiedCameras.Count == 0) {
                CyvitixMessageBox.ShowError("ErrVerifyCredentials");
                return null;
            }
            return verify.VerifiedCameras;
        }

        private void init() {
            // Both buttons share one handler that toggles _editingPermissions, so edit and apply
            // act as the two halves of one on/off switch.
            xUserGroups.xEditPermissions.Click += on_EditPermissions_Click;
            xUserGroups.xApplyPermissions.Click += on_EditPermissions_Click;

            xCameraList.EventSelectionChanged += on_CameraListSelectionChanged;
            xUserAccounts.xUserList.EventSelectionChanged += updateControls;
            // These are static events, so the handlers keep this window referenced until
            // on_WindowClosing removes them.
            UserManagementPage.EventRefreshCameraList += on_EventRefreshCameraList;
            UserManagementPage.EventShowInfoMessageChanged += on_EventShowInfoMessageChanged;
        }

        private void initCameraList()
        {
            IsAllowedToUseUserManagement = false;
            
            _cameras = getVerifiedCameras();
            if (_cameras == null)
            {
                // Reached from the constructor as well as from Refresh, so a failed check closes
                // the window at either point.
                Close(); 
                return;
            }
            IsAllowedToUseUserManagement = true;
        }

        private void refreshUsers() {
            List<ServerViqID> cameraIds = new List<ServerViqID>();
            foreach (UICamera cam in _cameras) {
                cameraIds.Add(cam.ID);
            }
            _progressWindow = new ProgressWindow(this, UIT.Format("RefreshingUserInfo", cameraIds.Count), true) { ProgressMaximum = cameraIds.Count };
            // Removing before adding keeps exactly one cancel handler attached to the progress
            // window.
            _progressWindow.EventProgressCanceled -= on_EventProgressCanceled;
            _progressWindow.EventProgressCanceled += on_EventProgressCanceled;
            _progressWindow.Show();
            _progressCanceled = false;
            _log.WriteInfo("SecurityManager: refreshUsers: {0} cameras.", cameraIds.Count);
            // The time argument grows with the camera count at 60000 per camera, so 3 cameras give
            // 180000; a ThreadAbortException reaching the completion callback is reported as a
            // timeout.
            MiscUtils.DoThread("RefreshingUserAccounts", cameraIds.Count * 60000, delegate {
                // sleep 1 second to allow progressbar to show.  We're mostly sleeping anyway while talking to network.
                Thread.Sleep(1000);
                long start = DateTime.Now.Ticks;
                foreach (ServerViqID id in cameraIds) {
                    _sm.RefreshCamera(id);
                    if (_progressCanceled) {
                        break;
                    }
                    // Skipped for the camera on which cancellation is seen, so the bar does not
                    // advance past a cancelled step.
                    _progressWindow.ProgressValue += 1;
                }
                long finish = DateTime.Now.Ticks;
                // DateTime ticks are 100 ns, so dividing by 10 gives microseconds: 25,000,000
                // ticks (2.5 s) log as 2,500,000 usec.
                _log.WriteInfo("SecurityManager: refreshUsers: {0} cameras.  Took: {1} usec.", cameraIds.Count, (finish - start) / 10);
            }, delegate(Exception ex) {
                // Runs before any other check so the progress window closes on every outcome;
                // closeProgress ignores a window that the cancel handler already closed.
                closeProgress();

                // Cancellation is checked before the exception, so a cancelled run reports only
                // cancellation.
                if (_progressCanceled) {
                    bad(UIT.Get("OperationCanceled"));
                    return;
                }

                if (ex != null) {
                    if (ex is ThreadAbortException) {
                        bad(UIT.Get("OperationTimedOut"));
                        return;
                    }
                    bad(ex.Message);
                    return;
                }
                // On success the account and group panels are pointed at the current selection so
                // they show the freshly refreshed data.
                xUserAccounts.SelectedCameras = xCameraList.SelectedCameras;
                xUserGroups.SelectedCameras = xCameraList.SelectedCameras;
                updateControls();
            }, ThreadPriority.BelowNormal);
        }
        private void closeProgress() {
            if (_progressWindow != null) {
                _progressWindow.EventProgressCanceled -= on_EventProgressCanceled;
                _progressWindow.Close();
                _progressWindow = null;
            }
        }
        private void bad(string mess) {
            CyvitixMessageBox.ShowErrorText(this, mess);
        }
        private void fillCameraListBox() {
            // Must run first: it fills the side list and collapses its row, and the height
            // adjustment below depends on that item count.
            mayShowNonAdministeredCameras();
            
            double height = xCameraList.ActualHeight;
            if (xNotSupervisorCameraList.Items.Count <= 0)
            {
                // When the side list is empty its row is collapsed to zero, so the camera list
                // takes over the row's maximum height; for example 300 plus a MaxHeight of 120
                // gives 420.
                height += xYouAreNotSupervisorRow.MaxHeight;
            }

            xCameraList.Height = height;

            if (_cameras != null) {
                // Keeps only administered cameras, so _cameras shrinks to the cameras this window
                // can manage.
                _cameras = refreshAdministeredCamerasList(_cameras);
                xCameraList.Cameras = _cameras;
            }
            xLeftColumn.Visibility = Visibility.Visible;
        }

        private List<UICamera> refreshAdministeredCamerasList(List<UICamera> cameras)
        {
            List<UICamera> refreshedCameras = new List<UICamera>();
            foreach (UICamera camera in cameras)
            {
                if (_sm.IsAdministratorOnCamera(camera.ID))
                {
                    refreshedCameras.Add(camera);
                }
            }
            return refreshedCameras;
        }

        private void mayShowNonAdministeredCameras()
        {
            xNotSupervisorCameraList.Items.Clear();
            foreach (UICamera camera in _dm.AllCameras)
            {
                // Lists cameras that are logged in and known to the security manager but not
                // administered by the user; the null test on CameraIds comes before Contains.
                if (camera.IsLoggedIn 
                    && !_sm.IsAdministratorOnCamera(camera.ID)
                    && _sm.CameraIds != null
                    && _sm.CameraIds.Contains(camera.ID))
                {
                    ListBoxItem cameraItem = new ListBoxItem();
                    cameraItem.Content = camera.Name;
                    // Items are display only: not hit-testable and dimmed to 0.7 opacity, so they
                    // cannot be selected.
                    cameraItem.IsHitTestVisible = false;
                    cameraItem.Opacity = 0.7;
                    xNotSupervisorCameraList.Items.Add(cameraItem);
                }
            }
            if (xNotSupervisorCameraList.Items.Count <= 0)
            {
                xYouAreNotSupervisorRow.Height = new GridLength(0);
            }
        }

        private void updateControls() {
            Misc.Enable(xUserAccountsToggle, !_editingPermissions);
            Misc.Enable(xUserGroupsToggle, !_editingPermissions);
            Misc.Enable(xCameraList, !_editingPermissions);

            bool copyUsersEnabled = !_editingPermissions;
            // Copy Users needs exactly one source camera and at least one other camera: 1 selected
            // of 3 enables it, while 2 selected, or 1 of 1, disables it.
            if (xCameraList.SelectedCameras.Count != 1 || xCameraList.Cameras.Count <= 1) {
                copyUsersEnabled = false;
            }
            Misc.Enable(xCopyUsers, copyUsersEnabled);
        }

        private void on_xRefresh_Click(object sender, RoutedEventArgs e) {
            // Re-runs credential verification, which may close the window and leave _cameras null,
            // hence the early return.
            initCameraList();
            if (_cameras == null) {
                return;
            }
            fillCameraListBox();
            refreshUsers();
        }

        private void xCopyUsers_Click(object sender, RoutedEventArgs e)
        {
            CopyUsers copyUsers = new CopyUsers(xCameraList.SelectedCameras, xCameraList.Cameras);
            Misc.ShowModalDialog(copyUsers, this);
            xUserAccounts.xUserList.UpdateContent();
            xCameraList.Refresh();
            // Null items skip the add and remove steps and only resync both panels and the control
            // states with the current selection.
            on_CameraListSelectionChanged(null, null);
        }

        private void on_CameraListSelectionChanged(ListBoxItem removedItem, ListBoxItem addedItem)
        {
            if (addedItem != null)
            {
                // Items carry their UICamera in Tag; items whose Tag holds something else are
                // ignored.
                UICamera camera = addedItem.Tag as UICamera;
                if (camera != null)
                {
                    xUserAccounts.xUserList.AddCamera(camera.ID);
                }
            }
            if (removedItem != null)
            {
                UICamera camera = removedItem.Tag as UICamera;
                if (camera != null)
                {
                    xUserAccounts.xUserList.RemoveCamera(camera.ID);
                }
            }

            xUserAccounts.SelectedCameras = xCameraList.SelectedCameras;
            xUserGroups.SelectedCameras = xCameraList.SelectedCameras;
            updateControls();
        }

        private void on_ContentRendered(object sender, EventArgs e) {
            _log.WriteVerbose("UserManagement.on_ContentRendered");
            fillCameraListBox();
            refreshUsers();

        }

        private void on_Deactivated(object sender, EventArgs e) {
            // The 10 ms delay lets the deactivation settle before testing whether the main window
            // now covers this one; if it does, the window reactivates itself, and any failure is
            // logged rather than thrown.
            MiscUtils.DoAfterMilliseconds(10, delegate {
                    if (Win32.IsHiddenByMainWindow(this))
                    {
                        try
                        {
                            Activate();
                            _log.WriteVerbose("UserManagement Window was hidden by Main Window");
                        }
                        catch (Exception ex)
                        {
                            _log.WriteError("UserManagement Window was hidden by Main Window.  Activate: Exception: " + ex.Message);
                        }
                    }
                }
            );
        }

        private void on_EventRefreshCameraList() {
            xCameraList.Refresh();
        }

        /// <summary>
        /// Called while a page shows or hides an info message; the toggles also stay disabled
        /// during permission editing, matching updateControls.
        /// </summary>
        private void on_EventShowInfoMessageChanged(UserManagementPage page, bool shown) {
            Misc.Enable(xCopyUsers, !shown);
            Misc.Enable(xCameraList, !shown);
            Misc.Enable(xUserAccountsToggle, !shown && !_editingPermissions);
            Misc.Enable(xUserGroupsToggle, !shown && !_editingPermissions);
        }

        private void on_EditPermissions_Click(object sender, RoutedEventArgs e)
        {
            _editingPermissions = !_editingPermissions;
            updateControls();
        }
        private void on_WindowClosing(object sender, CancelEventArgs e) {
            UserManagementPage.EventRefreshCameraList -= on_EventRefreshCameraList;
            UserManagementPage.EventShowInfoMessageChanged -= on_EventShowInfoMessageChanged;
            // Lets the child panels release their own subscriptions along with the static ones
            // removed above.
            xUserAccounts.Unsubscribe();
            xUserGroups.Unsubscribe();
        }
        
        private void on_EventProgressCanceled()
        {
            // Sets the flag before closing so the worker and completion callback see the
            // cancellation; the worker finishes the camera it is currently refreshing first.
            _progressCanceled = true;
            closeProgress();
        }

    }
}
