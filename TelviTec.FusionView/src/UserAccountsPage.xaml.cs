using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    public partial class UserAccountsPage : UserManagementPage
    {
        /// <summary>
        /// Owner for the modal EditUser dialogs; it stays null until ParentWindow is set.
        /// </summary>
        private Window _parent;

        #region Public properties and functions

        public Window ParentWindow { set { _parent = value; } }

        /// <summary>
        /// Assigning recomputes the admin and current-user flags for the selected user.
        /// </summary>
        public List<UICamera> SelectedCameras { set { _selectedCameras = value; on_UserSelectionChanged(); } }

        /// <summary>
        /// Detaches from the static event; call it when the page is discarded so it does not stay
        /// alive through that event.
        /// </summary>
        public void Unsubscribe()
        {
            UserManagementPage.EventShowInfoMessageChanged -= on_EventShowInfoMessageChanged;
        }

        #endregion

        #region Initialization

        public UserAccountsPage()
        {
            InitializeComponent();

            xUserList.EventSelectionChanged += on_UserSelectionChanged;
            this.IsVisibleChanged += on_IsVisibleChanged;
            UserManagementPage.EventShowInfoMessageChanged += on_EventShowInfoMessageChanged;
        }

        #endregion

        #region Implementation

        // Refresh the UI list for each individual selected camera. Some users might disappear from a camera after a change.
        private void updateUserList()
        {
            foreach (UICamera camera in _selectedCameras)
            {
                // Removing and then re-adding each camera reloads its users, so users deleted on a
                // camera disappear from the list.
                xUserList.RemoveCamera(camera.ID);
                xUserList.AddCamera(camera.ID);
            }
        }

        // Button enables followed by (not admin) or (not touching self)
        private void updateControls()
        {
            // Enable buttons on account for multiple selections and being an administrator on all cams
            bool enable = _isAdministratorOnAllCameras;

            xAddUser.Enable(enable);

            enable &= (xUserList.SelectedUser != null);
            xEditUser.Enable(enable);

            enable &= !_isCurrentUserOnAtLeastOneCamera;
            xRemoveUser.Enable(enable);

            // Error messages. Any number of cameras are good enough to put up the message
            xMessageText.Text = "";
            if (false == _isAdministratorOnAllCameras)
            {
                xMessageText.Text = UIText.Get("YouAreNotAdministratorOnAllCameras");
            }
            else if (_isCurrentUserOnAtLeastOneCamera)
            {
                xMessageText.Text = UIText.Get("YouAreCurrentUserOnCameras");
            }
            // The text set above is always hidden here; it becomes visible only in the branch
            // below, with both cameras and a user selected.
            xMessageText.Visibility = Visibility.Hidden;

            // Only if somebody is selected do we show errors
            if (_selectedCameras.Count > 0 && null != xUserList.SelectedUser)
            {
                if (false == _isAdministratorOnAllCameras)
                {
                    xMessageText.Text = UIText.Get("YouAreNotAdministratorOnAllCameras");
                    xMessageText.Visibility = Visibility.Visible;
                }
                else if (_isCurrentUserOnAtLeastOneCamera)
                {
                    xMessageText.Text = UIText.Get("YouAreCurrentUserOnCameras");
                    xMessageText.Visibility = Visibility.Visible;
                }
            }
        }

        // Users that aren't selectable (cloud users) may only be touched after the user confirms a warning.
        private bool isTouchingThisUserOK(UIUser user)
        {
            if (null == user)
            {
                return (false);
            }

            // Compared with true so that a null IsSelectable is also treated as needing
            // confirmation.
            if (user.IsSelectable == true)
            {
                return (true);
            }

            MessageBoxResult result = CyvitixMessageBox.ShowWarningQuestionText(UIText.Get("TouchingCloudUserWarning"));
            if (MessageBoxResult.Yes == result)
            {
                return (true);
            }

            return (false);
        }

        #endregion

        #region Event handlers

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void onAddUser(object sender, RoutedEventArgs e)
        {
            EditUser dlg = new EditUser();
            bool? result = dlg.ShowModalDialog(_parent);

            // Returns on Cancel or close as well as on an explicit false.
            if (true != result)
            {
                updateControls();
                return;
            }
            showInfoMessage();

            // Local private variables for the thread to update locally
            UICameraUser newUser = dlg.CameraUsers[0];
            CyvitixError error = null;

            MiscUtils.DoThread(
                "AddUser",
                100000,
                delegate()
                {
                    error = _sm.AddUser(
                        newUser,
                        (true == dlg.IsAdministrator),
                        _selectedCameras);
                },
                delegate(Exception ex)
                {
                    closeInfoMessage();

                    if (null != ex)
                    {
                        CyvitixMessageBox.ShowErrorText(ex.Message);
                    }
                    else if (null != error)
                    {
                        CyvitixMessageBox.Show(error, true);
                    }
                    else
                    {
                        // Refresh the list of users for the selected cameras
                        updateUserList();
                        updateControls();
                    }
                },
                // Update permissions in the background after the parent dialog is gone
                ThreadPriority.BelowNormal);
        }

        private void onEditUser(object sender, RoutedEventArgs e)
        {
            UIUser user = this.xUserList.SelectedUser;
            // A refused cloud-user warning also refreshes the state, the same as having no
            // selection.
            if (null == user || !this.isTouchingThisUserOK(user))
            {
                updateControls();
                fireEventRefreshCameraList();
                return;
            }

            // Users corresponding to our selected list of user(s). Getting this obscure
            // detail right is the job of the dlg class logic, given an input list of cameras!
            List<UICameraUser> camUsers = new List<UICameraUser>();
            // Cameras where the user does not exist are skipped, so the dialog may receive fewer
            // users than cameras.
            foreach(UICamera cam in _selectedCameras)
            {
                UICameraUser camUser = user.FindCameraUser(cam.ID);
                if (null != camUser)
                {
                    camUsers.Add(camUser);
                }
            }

            EditUser dlg = new EditUser(camUsers);
            bool? result = dlg.ShowModalDialog(_parent);

            if (true != result)
            {
                return;
            }
            showInfoMessage();

            CyvitixError error = null;

            MiscUtils.DoThread(
                "UpdateUsers",
                100000,
                delegate()
                {
                    error = _sm.UpdateUsers(dlg.CameraUsers, dlg.IsAdministrator);
                },
                delegate(Exception ex)
                {
                    closeInfoMessage();

                    if (null != ex)
                    {
                        CyvitixMessageBox.ShowErrorText(ex.Message);
                    }
                    else if (null != error)
                    {
                        CyvitixMessageBox.Show(error, false);
                    }

                    // Refreshed even after an error, since some cameras may have been updated
                    // before it happened.
                    xUserList.UpdateContent();
                    updateControls();
                    fireEventRefreshCameraList();
                },
                // Update permissions in the background after the parent dialog is gone
                ThreadPriority.BelowNormal);
        }

        private void onRemoveUser(object sender, RoutedEventArgs e)
        {
            UIUser user = this.xUserList.SelectedUser;
            if (null == user || !this.isTouchingThisUserOK(user))
            {
                updateControls();
                fireEventRefreshCameraList();
                return;
            }
            showInfoMessage();

            CyvitixError error = null;

            MiscUtils.DoThread(
                "DeleteUser",
                100000,
                delegate()
                {
                    // Call SecurityManager method on every selected camera
                    error = _sm.DeleteUser(user.Name, _selectedCameras);
                },
                delegate(Exception ex)
                {
                    closeInfoMessage();

                    if (null != ex)
                    {
                        CyvitixMessageBox.ShowErrorText(ex.Message);
                    }
                    else if (null != error)
                    {
                        CyvitixMessageBox.Show(error, false);
                    }
                    else
                    {
                        // Refresh the list of users for the selected cameras
                        updateUserList();
                        updateControls();
                        fireEventRefreshCameraList();
                    }
                },
                // Update permissions in the background after the parent dialog is gone
                ThreadPriority.BelowNormal);
        }

        private void on_UserSelectionChanged()
        {
            // Start optimistic and let any camera clear the flag; with no cameras the else branch
            // denies everything.
            _isAdministratorOnAllCameras = true;
            _isCurrentUserOnAtLeastOneCamera = false;

            if (_selectedCameras.Count > 0)
            {
                UIUser user;

                // Cycle through the cameras and check a couple rules
                // 1. Be an administrator on all cameras we want to edit
                // 2. Don't touch the currently logged in user, on any camera!
                // Once both rules have failed there's nothing more to check.
                foreach(UICamera camera in _selectedCameras)
                {
                    // Don't allow administrative functionality on cameras we don't have access to administrate.
                    if (_isAdministratorOnAllCameras &&
                        false == _sm.IsAdministratorOnCamera(camera.ID))
                    {
                        _isAdministratorOnAllCameras = false;
                        if (_isCurrentUserOnAtLeastOneCamera) // done!
                            break;
                    }

                    // Don't touch the currently logged in user
                    if (false == _isCurrentUserOnAtLeastOneCamera)
                    {
                        user = xUserList.SelectedUser;
                        // Names are compared case-insensitively; assumes GetCurrentUserOnCamera
                        // returns non-null for every selected camera.
                        if (user != null && 
                            _sm.GetCurrentUserOnCamera(camera.ID).Name.ToLower() == user.Name.ToLower()) 
                        {
                            _isCurrentUserOnAtLeastOneCamera = true;
                            if (false == _isAdministratorOnAllCameras) // done
                                break;
                        }
                    }
                }
            }
            else
            {
                // No cameras -- allow nothing.
                _isAdministratorOnAllCameras = false;
            }

            updateControls();
        }

        private void on_EventShowInfoMessageChanged(UserManagementPage page, bool shown)
        {
            // Hidden pages skip the change; their enabled state is left as it was while they were
            // hidden.
            if (!IsVisible) return;

            xUserList.Enable(!shown);
            xButtons.Enable(!shown);
        }

        #endregion
    }
}
