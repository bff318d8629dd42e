using TelviTec.FusionView.ControlLib;
using System;
using System.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelviTec.FusionView
{
    public partial class UserGroupsPage : UserManagementPage
    {
        #region Public properties, events and functions

        /// <summary>
        /// Write-only; assigning recomputes the common operator permissions and refreshes the
        /// controls at once, so every assignment, even of the same list, triggers a full rebuild.
        /// </summary>
        public List<UICamera> SelectedCameras
        {
            set
            {
                _selectedCameras = value;
                handleSelectionChanged();
            }
        }

        public event GenericEventHandler<bool> EventEditingPermissionsChanged;

        /// <summary>
        /// Must be called when the page is discarded, since the static event otherwise keeps this
        /// page alive and keeps delivering messages to it.
        /// </summary>
        public void Unsubscribe() 
        {
            UserManagementPage.EventShowInfoMessageChanged -= on_EventShowInfoMessageChanged; 
        }

        #endregion

        #region Private members

        private const int INDEX_SUPERVISORS = 0;
        private const int INDEX_OPERATORS = 1;

        /// <summary>
        /// Operator rights are indexed 0..16 as OperatorRights values; every permission list on
        /// this page is expected to hold exactly this many entries.
        /// </summary>
        private const int NUM_OPERATOR_RIGHTS = 17;

        private List<bool?> _commonOperatorPermissions = new List<bool?>();
        /// <summary>
        /// Supervisors are shown with every right granted; this list is filled once in the
        /// constructor and never changes.
        /// </summary>
        private List<bool?> _allPermissions = new List<bool?>();

        private bool _editingPermissions;
        private bool _operatorPermissionsChanged;

        // First error (or the general one for many errors) while applying permissions
        private CyvitixError _applyError;

        /// <summary>
        /// Separate brushes are used so the unselected group rows can be reset before the highlight
        /// is applied.
        /// </summary>
        private Brush _whiteBrush = new SolidColorBrush(Colors.White);
        private Brush _blackBrush = new SolidColorBrush(Colors.Black);

        #endregion

        #region Initialization

        public UserGroupsPage()
        {
            InitializeComponent();

            // Must run after InitializeComponent and before the first selection handling, which
            // can hand this list to the permissions control.
            for (int i = 0; i < NUM_OPERATOR_RIGHTS; ++i)
            {
                _allPermissions.Add(true);
            }

            // Set before subscribing so the initial selection does not trigger the handler; the
            // explicit call below does the first refresh instead.
            xUserGroupList.SelectedIndex = INDEX_SUPERVISORS;
            xUserGroupList.SelectionChanged += on_UserGroupListSelectionChanged;
            xPermissions.EventPermissionsChanged += on_EventPermissionsChanged;
            UserManagementPage.EventShowInfoMessageChanged += on_EventShowInfoMessageChanged;

            on_UserGroupListSelectionChanged(null, null);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Everything is first disabled and then re-enabled only for a non-empty camera selection,
        /// so an empty selection leaves the permissions read-only and both buttons off.
        /// </summary>
        private void updateControls()
        {
            // Default to operators being disabled.
            xPermissions.IsEnable = false;
            xEditPermissions.Enable(false);
            xApplyPermissions.Enable(false);
            xPrompt.Visibility = Visibility.Hidden;

            // Assumes _selectedCameras has been assigned; it is dereferenced here without a null
            // check.
            if (_selectedCameras.Count > 0)
            {
                if (this.xUserGroupList.SelectedIndex == INDEX_OPERATORS)
                {
                    // Checkboxes become editable only in edit mode and only when the user
                    // administers every selected camera.
                    xPermissions.IsEnable = _isAdministratorOnAllCameras && _editingPermissions;
                    xEditPermissions.Enable(_isAdministratorOnAllCameras);
                    // Apply needs both edit mode and an actual difference from the common
                    // permissions, as computed in on_EventPermissionsChanged.
                    xApplyPermissions.Enable(_editingPermissions && _operatorPermissionsChanged);
                }
                // Supervisor permissions can't be edited, show the prompt
                else if (this.xUserGroupList.SelectedIndex == INDEX_SUPERVISORS)
                {
                    xPrompt.Text = UIText.Get("SupervisorPermissionsCannotBeEdited");
                    xPrompt.Visibility = Visibility.Visible;
                }
            }

            if (_editingPermissions)
            {
                xEditPermissions.Content = UIText.Get("EndEditPermissions");
                // The group list is locked while editing so the edited operator permissions cannot
                // be swapped for the supervisor view mid-edit.
                xUserGroupList.Enable(false);
            }
            else
            {
                xEditPermissions.Content = UIText.Get("EditPermissions");
                xUserGroupList.Enable(true);
            }
        }

        /// <summary>
        /// Builds a tri-state list: true or false when every contributing camera agrees on a right,
        /// null when they differ. The first administered camera seeds the list; later cameras can
        /// only turn entries to null.
        /// </summary>
        private void handleSelectionChanged()
        {
            _commonOperatorPermissions.Clear();

            // Gather the common permission bits.
            foreach (UICamera camera in _selectedCameras)
            {
                // Only administered cameras seed values; a non-administered camera before any
                // administered one contributes nothing, because the list is still empty.
                if (_sm.IsAdministratorOnCamera(camera.ID))
                {
                    // Take the first non-admin user to be our template until we see otherwise. 
                    // This way if all users are admins we won't show any operator permissions set. That
                    // could be surprising if we're editing operator group permissions and apply is enabled but the
                    // checkboxes are all off. If they wanted any operator permissions they'd have an operator to
                    // set them from!

                    long firstUserRights = 0;
                    // If every user on the camera is an administrator, firstUserRights stays 0 and
                    // all operator rights read as off.
                    foreach (UICameraUser camUser in _sm.GetUsersForCamera(camera.ID))
                    {
                        if (false == camUser.IsAdministrator)
                        {
                            firstUserRights = camUser.Rights;
                            break;
                        }
                    }

                    MiscUtils.DebugDecomposeLong("UserGroupsPage.handleSelectionChanged", firstUserRights);

                    // Patch up rights for older cameras where these permissions
                    // aren't included in the rights bits of this user, since it's an operator. 
                    // Video Playback and Show Video Analytics are off by default on these versions.
                    if (camera.IsVersion("0.0.0", "2.4.99") ||  // HD2
                        camera.IsVersion("3.0.0", "3.4.99") ||  // Axis
                        camera.IsVersion("4.0.0", "4.0.99"))    // ISO
                    {
                        // Forces the two bits on for the listed version ranges, so these rights
                        // always read as granted there.
                        firstUserRights |= 0x100000L;
                        firstUserRights |= 0x200000L;
                    }

                    for (int i = 0; i < NUM_OPERATOR_RIGHTS; ++i)
                    {
                        long rightBit = SecurityManager.GetUserRight((OperatorRights)i);
                        bool value = ((firstUserRights & rightBit) != 0);

                        // Do this hoop jumping here because we don't have a 3 state CheckBox control, so
                        // we'll have to use its unchecked / checked state to represent what would be in 
                        // the third state: uncertain rights.
                        if (_commonOperatorPermissions.Count <= i)
                        {
                            _commonOperatorPermissions.Add(value);
                        }
                        else if (_commonOperatorPermissions[i] != value)
                        {
                            _commonOperatorPermissions[i] = null;
                        }
                    }
                }
                else
                {
                    // Cameras we don't administrate only mark differing permissions as uncertain
                    for (int i = 0; i < NUM_OPERATOR_RIGHTS; ++i)
                    {
                        // Skipped until an administered camera has seeded the entry, so the order
                        // of cameras in the selection changes the result.
                        if (_commonOperatorPermissions.Count > i)
                        {
                            long rightBit = SecurityManager.GetUserRight((OperatorRights)i);
                            // Compares the current user's own allowance on the camera, not an
                            // operator's rights, against the common value.
                            bool value = _sm.IsAllowed(rightBit, camera.ID);
                            if (_commonOperatorPermissions[i] != value)
                            {
                                _commonOperatorPermissions[i] = null;
                            }
                        }
                    }
                }
            }

            xSupervisors.Background = xOperators.Background = this._whiteBrush;
            xSupervisorsText.Foreground = xOperatorsText.Foreground = this._blackBrush;

            if (xUserGroupList.SelectedIndex == INDEX_SUPERVISORS)
            {
                xSupervisors.Background = MiscUtils.OurHighlightBrush;
                xSupervisorsText.Foreground = this._whiteBrush;
            }
            else if (xUserGroupList.SelectedIndex == INDEX_OPERATORS)
            {
                xOperators.Background = MiscUtils.OurHighlightBrush;
                xOperatorsText.Foreground = this._whiteBrush;
            }

            List<bool?> permissions = null;
            // With no cameras the control gets null, which clears the displayed permissions.
            if (null != _selectedCameras && _selectedCameras.Count > 0)
            {
                if (xUserGroupList.SelectedIndex == INDEX_SUPERVISORS)
                {
                    permissions = _allPermissions;
                }
                else if (xUserGroupList.SelectedIndex == INDEX_OPERATORS)
                {
                    permissions = _commonOperatorPermissions;
                }
            }
            xPermissions.Permissions = permissions;

            updateControls();
        }

        // Update the operator group permissions on a single camera.
        // numErrors and numIncomplete are references so we can count them up on worker threads and know
        // when we're completely done updating permissions on the selected cameras.
        private void updatePermissionsOnCamera(UICamera camera, RefInt numErrors, RefInt numIncomplete)
        {
            string groupName = Constants.UserGroupOperators.ToLower();
            UIUserGroup operatorGroup = _sm.FindUserGroup(groupName);
            long oldRights = operatorGroup.GetUserRights(camera.ID);
            // Captured on the UI thread, since the worker delegate must not read the control.
            var newPermissions = xPermissions.Permissions;
            CyvitixError updateError = null;

            MiscUtils.DoThread(
                "UpdateOperatorRights_" + camera.ID.ToStringShort(),
                100000,
                delegate()
                {
                    long newRights = 0;
                    for (int i = 0; i < NUM_OPERATOR_RIGHTS; ++i)
                    {
                        long rightBit = SecurityManager.GetUserRight((OperatorRights)i);
                        if (null != newPermissions[i])
                        {
                            // Summing works like OR only if each right maps to a distinct bit.
                            newRights += ((bool)newPermissions[i] ? rightBit : 0);
                        }
                        else
                        {
                            // A null (mixed) entry keeps whatever this camera already had, so
                            // applying never unifies rights that were uncertain.
                            newRights += ((oldRights & rightBit) != 0 ? rightBit : 0);
                        }
                    }

                    // Add in the preconfigured operator bits
                    newRights |= 0x3C080L;

                    // Update the group on this camera with bitstring
                    operatorGroup.UpdateRawGroup(camera.ID, newRights);
                    
                    updateError = _sm.UpdateUserGroup(operatorGroup, camera);
                },
                delegate(Exception ex)
                {
                    // The completion delegate decrements a shared counter; whichever camera
                    // finishes last shows the result.
                    numIncomplete.Value -= 1;

                    if (null != updateError)
                    {
                        // Move back the rights 
                        operatorGroup.UpdateRawGroup(camera.ID, oldRights);

                        numErrors.Value += 1;
                        // A single failure keeps its specific error; a second one replaces it with
                        // the general multi-camera message.
                        if (1 == numErrors.Value)
                        {
                            // Save updateError for later
                            _applyError = updateError;
                        }
                        else // Many errors, make a really general message the last error
                        {
                            _applyError = new CyvitixError("ErrUpdateUserGroupOnMultipleCameras");
                        }
                    }

                    // Put the message up if we updated the last camera
                    if (0 == numIncomplete.Value)
                    {
                        // Runs only once all cameras have finished, so the info message stays up
                        // until then.
                        this.closeInfoMessage();
                        if (null != _applyError)
                        {
                            CyvitixMessageBox.Show(_applyError, false);

                            // Reset settings after the update failure
                            this.handleSelectionChanged();
                        }
                        else
                        {
                            updateControls();
                            handleSelectionChanged();
                        }
                    }

                },
                // Update permissions in the background
                ThreadPriority.BelowNormal);
        }

        #endregion 

        #region Event handlers

        private void on_EditPermissions(object sender, RoutedEventArgs e)
        {
            // Leaving edit mode without applying reassigns the camera list, which rebuilds the
            // permissions and discards unapplied checkbox changes.
            _editingPermissions = !_editingPermissions;
            if (!_editingPermissions)
            {
                this.SelectedCameras = this._selectedCameras;
                on_UserGroupListSelectionChanged(null, null);
            }

            updateControls();
            EventsHelper.Fire(this.EventEditingPermissionsChanged, _editingPermissions); 
        }

        private void on_ApplyPermissions(object sender, RoutedEventArgs e)
        {
            // Edit mode is cleared before the threads start, so the controls are back in view mode
            // while the updates run.
            _editingPermissions = false;
            _operatorPermissionsChanged = false;
            EventsHelper.Fire(this.EventEditingPermissionsChanged, _editingPermissions);

            // Do updates. We know for sure right now we're updating operators so just do it.
            string groupName = Constants.UserGroupOperators.ToLower();
            UIUserGroup operatorGroup = _sm.FindUserGroup(groupName);
            // Checked here, as updatePermissionsOnCamera dereferences the group without a check.
            if (null == operatorGroup)
            {
                CyvitixMessageBox.ShowErrorText(string.Format("Couldn't find operator group {0}", groupName));
                return;
            }
            showInfoMessage();

            // Store the first error we encounter updating hardware here
            _applyError = null;

            // References we'll use for error setting and displaying
            RefInt numErrors = new RefInt();
            RefInt numIncomplete = new RefInt();

            // All cameras are targets for update...
            numIncomplete.Value = _selectedCameras.Count;

            // Do updates of permissions on all cameras.
            foreach (UICamera camera in _selectedCameras)
            {
                updatePermissionsOnCamera(camera,
                                          numErrors,
                                          numIncomplete);    
            }
        }

        private void on_EventPermissionsChanged(bool indeed)
        {
            // Ignored while the page is hidden, so changes made off-screen never enable Apply.
            if (!IsVisible) return;

            bool changed = false;
            var permissions = xPermissions.Permissions;

            // If something we're updating isn't in the original set, we must have some groups selected. 
            // Leave because we're going to change the selected system devices in very short order...
            if (_commonOperatorPermissions.Count < permissions.Count)
                return;

            for (int i = 0; i < permissions.Count; ++i)
            {
                if (permissions[i] != _commonOperatorPermissions[i])
                {
                    changed = true;
                    break;
                }
            }

            // Controls are refreshed only when the changed state flips.
            if (changed != _operatorPermissionsChanged)
            {
                _operatorPermissionsChanged = changed;
                updateControls();
            }
        }

        private void on_UserGroupListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            handleSelectionChanged();
        }

        private void on_EventShowInfoMessageChanged(UserManagementPage page, bool shown)
        {
            if (!IsVisible) return;

            xUserGroupList.Enable(!shown);
            xPermissions.Enable(!shown);
            xPermissionButtons.Enable(!shown);    
        }

        #endregion
    }
}
