using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    // Operation types for the asynchronous operation
    // We have to send different final messages depending on the operation
    // performed.
    enum eCopyOperationType
    {
        None,               // None - do nothing
        CopyUsers,          // Just copy users
        CopyRighs,          // Just copy user rights
        CopyUsersAndRights  // Copy users then copy user rights
    }

    /// <summary>
    /// Window that enables the copying user lists and user rights permantly from one
    /// camera to the other cameras given
    /// </summary>
    public partial class CopyUsers : Window
    {
        private List<UICamera> _srcCameras = null;                                              // The list of cameras we're copying from
        private List<UICamera> _dstCameras = new List<UICamera>();                              // The list of cameras we're copying to
        private UICamera _srcCamera = null;                                                     // Camera we're copying from
        private SecurityManager _sm = SecurityManager.GetInstance();                            // Shorthand for accessing the security manager
        private DataManager _dm = DataManager.GetInstance();                                    // Shorthand for accessing the datamanager
        private Logger _log = Logger.GetInstance();                                             // Logger
        private eCopyOperationType _currentOperation = eCopyOperationType.None;                 // Operation type

        // Intermediate state
        // Each asynchronous task we do out sets up some intermediate state to manage
        // Cameras we're copying to and any errors that popped up along the way
        private List<TelviTec.WebServiceProxy.ServerViqID> _destCameraIDs = new List<TelviTec.WebServiceProxy.ServerViqID>();
        private Dictionary<CyvitixError, TelviTec.WebServiceProxy.ServerViqID> _errors = new Dictionary<CyvitixError, TelviTec.WebServiceProxy.ServerViqID>();
            
        /// <summary>
        /// Constructor for Copy users dialog
        /// </summary>
        /// <param name="srcCameras">List of source cameras</param>
        /// <param name="eligibleCameras">The list of cameras we may choose to copy to</param>
        public CopyUsers(List<UICamera> srcCameras, List<UICamera> eligibleCameras)
        {
            InitializeComponent();

            // We are working off of an array of source cameras, build up our list of allowable cameras on which to perform
            // this operation, which is the full list of cameras that may not include any of the cameras in the source camera list
            if (srcCameras == null || srcCameras.Count != 1)
            {
                CyvitixMessageBox.ShowError("ErrInvalidSourceForCopyUsers");
                MiscUtils.DoAfterMilliseconds(10, delegate() { this.Close(); });
                return;
            }

            _srcCameras = srcCameras;
            // The source camera is left out of the destinations so it cannot copy onto itself.
            for (int i = 0; i < eligibleCameras.Count; i++)
            {
                if (_srcCameras.Contains(eligibleCameras[i]) == false)
                {
                    _dstCameras.Add(eligibleCameras[i]);
                }
            }

            Title = string.Format(TelviTec.FusionView.Resources.UIText.Get("CopyUsersFromCameraTitle"), _srcCameras[0].Name);
            updateControls();
        }

        /// <summary>
        /// Update the controls to match the state
        /// </summary>
        private void updateControls()
        {
            bool enabled = false;
            // The copy buttons need a source and at least one destination selected.
            if (xSourceCameras.SelectedCameras.Count > 0 &&
                xDestCameras.SelectedCameras.Count > 0)
            {
                enabled = true;
            }

            xCopyUsers.IsEnabled = enabled;
            xCopyRights.IsEnabled = enabled;
            xCopyAll.IsEnabled = enabled;            
        }

        /// <summary>
        /// Called when either the user copy or user right copy operation has completed
        /// </summary>
        private void operationCompleted()
        {
            // No copy operation in progress
            _currentOperation = eCopyOperationType.None;
            _srcCamera = null;

            // No errors anymore
            _errors.Clear();

            // Make sure we're not listening to anything
            _sm.EventCopyUsersToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUsersToCameraCompleted);
            _sm.EventCopyUserRightsToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUserRightsToCameraCompleted);

            // Refresh our cameras list
            xSourceCameras.Refresh();
            xDestCameras.Refresh();
        }

        /// <summary>
        /// Copy all users from our source camera to the other destination cameras
        /// </summary>
        private void copyCameraUsers()
        {
            _srcCamera = xSourceCameras.SelectedCamera;
            if (_srcCamera == null)
            {
                Logger.Fail("copyCameraUsers: Null source camera");
                return;
            }

            // Removing before adding keeps a second click from subscribing the handler twice,
            // which would count every reply twice.
            _sm.EventCopyUsersToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUsersToCameraCompleted);
            _sm.EventCopyUsersToCameraCompleted += new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUsersToCameraCompleted);

            // The rights handler is only needed here for copy-all, where each user copy is
            // followed by a rights copy for the same destination.
            if (_currentOperation == eCopyOperationType.CopyUsersAndRights)
            {
                _sm.EventCopyUserRightsToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUserRightsToCameraCompleted);
                _sm.EventCopyUserRightsToCameraCompleted += new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUserRightsToCameraCompleted);
            }

            _log.WriteInfo("Copying users from {0} to selected cameras", _srcCamera.Name);

            // Now copy our source users to our dest cameras
            this.Cursor = Cursors.Wait;

            // Now copy the users to the cameras listed, removing camera ids as we go
            _destCameraIDs.Clear();
            // The pending list is filled completely before any request is sent, so a reply that
            // comes back at once still finds its destination in the list.
            foreach (UICamera destCamera in xDestCameras.SelectedCameras)
            {
                _destCameraIDs.Add(destCamera.ID);
            }

            // And no errors...
            _errors.Clear();

            // Now do the work
            for(int i = xDestCameras.SelectedCameras.Count - 1; i >= 0; i--)
            {
                // The wipe flag is read once per request, as the radio button stands when Copy is
                // clicked.
                _sm.CopyUserAccountsToCamera(_srcCamera.ID, _destCameraIDs[i], xWipe.IsChecked == true);
            }
        }

        /// <summary>
        /// Copy user rights from src camera to dest camera
        /// </summary>
        private void copyOperatorRights()
        {
            _srcCamera = xSourceCameras.SelectedCamera;
            if (_srcCamera == null)
            {
                Logger.Fail("copyOperatorRights: Null source camera");
                return;
            }

            _sm.EventCopyUserRightsToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUserRightsToCameraCompleted);
            _sm.EventCopyUserRightsToCameraCompleted += new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUserRightsToCameraCompleted);

            _log.WriteInfo("Copying user rights from {0} to selected cameras", _srcCamera.Name);

            // Now copy the users to the cameras listed, removing camera ids as we go
            this.Cursor = Cursors.Wait;

            // Now copy the users to the cameras listed, removing camera ids as we go
            _destCameraIDs.Clear();
            foreach (UICamera destCamera in xDestCameras.SelectedCameras)
            {
                _destCameraIDs.Add(destCamera.ID);
            }

            // And no errors...
            _errors.Clear();

            // Now do the work
            for (int i = xDestCameras.SelectedCameras.Count - 1; i >= 0; i--)
            {
                _sm.CopyUserRightsToCamera(_srcCamera.ID, _destCameraIDs[i]);
            }
        }

        /// <summary>
        /// Copy the users from the source camera to the currently destination cameras
        /// </summary>
        /// <param name="sender">Sender of Event</param>
        /// <param name="e">Event Arguments</param>
        private void xCopyUsers_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Copying users");
            _currentOperation = eCopyOperationType.CopyUsers;
            copyCameraUsers();
        }

        /// <summary>
        /// Copy user rights from the source camera to the selected cameras
        /// </summary>
        /// <param name="sender">Sender of Event</param>
        /// <param name="e">Event Arguments</param>
        private void xCopyRights_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Copying operator rights");
            _currentOperation = eCopyOperationType.CopyRighs;
            copyOperatorRights();
        }

        /// <summary>
        /// Copy both the user list and user rights from the selected source camera
        /// to the selected destination cameras
        /// </summary>
        /// <param name="sender">Sender of Event</param>
        /// <param name="e">Event Arguments</param>
        private void xCopyAll_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Copying users and operator rights");
            _currentOperation = eCopyOperationType.CopyUsersAndRights;
            copyCameraUsers();
        }

        /// <summary>
        /// Event handler for our copy users to camera completed
        /// </summary>
        /// <param name="srcCameraId">Id of source camera</param>
        /// <param name="dstCameraId">Id of destination camera</param>
        /// <param name="err">Error copying user accounts, null if none</param>
        private void on_EventCopyUsersToCameraCompleted(TelviTec.WebServiceProxy.ServerViqID srcCameraId, TelviTec.WebServiceProxy.ServerViqID dstCameraId, CyvitixError err)
        {
            // Ignore anything that doesn't belong to us
            if (_srcCamera == null)
            {
                Logger.Fail("Source camera is null");
                return;
            }

            // Replies for another source camera are ignored; the events come from a shared
            // security manager and may belong to other copies.
            if (srcCameraId != _srcCamera.ID)
            {
                return;
            }

            // We got called, see if there's an error
            if (err != null)
            {
                // Errors are keyed by the error object, so one error instance reported for two
                // cameras keeps only the last destination, and the count of failures can be lower
                // than the number of failed cameras.
                _errors[err] = dstCameraId;
            }

            // If we're just doing a copy of users, now that we've completed, we're done
            if (_currentOperation == eCopyOperationType.CopyUsers)
            {
                // Removing by ID assumes each destination answers once; a destination that answers
                // twice, or an ID that is not in the list, leaves the count unchanged.
                _destCameraIDs.Remove(dstCameraId);

                // Not done, more cameras to work on, don't do anything
                if (_destCameraIDs.Count > 0)
                {
                    return;
                }
            }
            // Otherwise if we're copying users AND rights to the other cameras, do so and when we're done...
            else if (_currentOperation == eCopyOperationType.CopyUsersAndRights)
            {
                // ...move to copying rights for this one camera
                _sm.CopyUserRightsToCamera(_srcCamera.ID, dstCameraId);
                return;
            }
            else
            {
                // Whoops - something went wrong
                Logger.Fail("Unexpected copy operation");
                return;
            }

            // Ok, we're done with this operation with our cameras, finish it up
            this.Cursor = Cursors.Arrow;

            // If no errors, we're done
            if (_errors.Count == 0)
            {
                CyvitixMessageBox.ShowInfo("CopyUsersSuccess");
            }
            else if (_errors.Count == 1)
            {
                // With a single failure, the message names the source camera and the one
                // destination that failed; with two or more, a generic message is shown instead,
                // so individual destinations are not reported.
                err = new CyvitixError("ErrCopyUserAccountsToCamera", _srcCamera.Name, _errors.Values.First());
                CyvitixMessageBox.Show(err, false);
            }
            else
            {
                err = new CyvitixError("ErrCopyUserAccounts");
                CyvitixMessageBox.Show(err, false);
            }

            // Complete the operation
            operationCompleted();
        }

        /// <summary>
        /// Event handler for our copy user rights to camera completed
        /// </summary>
        /// <param name="srcCameraId">Id of source camera</param>
        /// <param name="dstCameraId">Id of destination camera</param>
        /// <param name="err">Error copying user rights, null if none</param>
        private void on_EventCopyUserRightsToCameraCompleted(TelviTec.WebServiceProxy.ServerViqID srcCameraId, TelviTec.WebServiceProxy.ServerViqID dstCameraId, CyvitixError err)
        {
            // Ignore anything that doesn't belong to us
            if (_srcCamera == null)
            {
                Logger.Fail("Source camera is null");
                return;
            }

            if (srcCameraId != _srcCamera.ID)
            {
                return;
            }

            // We got called, see if there's an error
            if (err != null)
            {
                _errors[err] = dstCameraId;
            }

            // Remove from our list and if we're all done...
            _destCameraIDs.Remove(dstCameraId);

            // Not done, more cameras to work on, don't do anything
            if (_destCameraIDs.Count > 0)
            {
                return;
            }

            // Ok, we're done with this operation with our cameras, finish it up
            this.Cursor = Cursors.Arrow;

            // If no errors, we're done
            if (_errors.Count == 0)
            {
                // In copy-all mode the success and error texts cover users and rights, since any
                // user-copy errors were collected in the same dictionary earlier.
                if (_currentOperation == eCopyOperationType.CopyRighs)
                {
                    CyvitixMessageBox.ShowInfo("CopyUserRightsSuccess");
                }
                else
                {
                    CyvitixMessageBox.ShowInfo("CopyUsersAndRightsSuccess");
                }
            }
            else if (_errors.Count == 1)
            {
                if (_currentOperation == eCopyOperationType.CopyRighs)
                {
                    err = new CyvitixError("ErrCopyUserRightsToCamera", _srcCamera.Name, _errors.Values.First());
                }
                else
                {
                    err = new CyvitixError("ErrCopyUsersAndRightsToCamera", _srcCamera.Name, _errors.Values.First());
                }
                CyvitixMessageBox.Show(err, false);
            }
            else
            {
                if (_currentOperation == eCopyOperationType.CopyRighs)
                {
                    err = new CyvitixError("ErrCopyUserRights");
                }
                else
                {
                    err = new CyvitixError("ErrCopyUsersAndRights");
                }
                CyvitixMessageBox.Show(err, false);
            }

            // And the subscriptions
            operationCompleted();
        }

        /// <summary>
        /// Window is being closed, clean up
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event handler arguments</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Clean up hanging connections
            _sm.EventCopyUsersToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUsersToCameraCompleted);
            _sm.EventCopyUserRightsToCameraCompleted -= new GenericEventHandler<TelviTec.WebServiceProxy.ServerViqID,TelviTec.WebServiceProxy.ServerViqID,CyvitixError>(on_EventCopyUserRightsToCameraCompleted);
        }

        /// <summary>
        /// The Source users list has changed, update displays appropriately
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event Arguments</param>
        private void xSourceCameras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Gather up items removed and added that are the right kind
            // of tags (have to be UiCamera)
            List<ListBoxItem> addedItems = new List<ListBoxItem>();
            List<ListBoxItem> removedItems = new List<ListBoxItem>();
            
            // If we're getting called for cleanup reasons, event can be null
            if (e != null)
            {
                foreach (ListBoxItem item in e.AddedItems)
                {
                    addedItems.Add(item);
                }

                foreach (ListBoxItem item in e.RemovedItems)
                {
                    removedItems.Add(item);
                }
            }

            on_CameraListSelectionChanged(removedItems, addedItems);
        }

        /// <summary>
        /// Common handler for when our camera selection changes
        /// </summary>
        /// <param name="removedItems"></param>
        /// <param name="addedItems"></param>
        private void on_CameraListSelectionChanged(List<ListBoxItem> removedItems, List<ListBoxItem> addedItems)
        {
            updateControls();

            UICamera cam;

            // Add new user accounts for added cameras, remove user user accounts for removed cameras
            foreach (ListBoxItem item in addedItems)
            {
                cam = item.Tag as UICamera;
                if (cam != null)
                {
                    xUserList.AddCamera(cam.ID);
                }
            }

            foreach (ListBoxItem item in removedItems)
            {
                cam = item.Tag as UICamera;
                if (cam != null)
                {
                    xUserList.RemoveCamera(cam.ID);
                }
            }

            // Update the user rights display based on changed status
            List<bool?> perms = new List<bool?>();
            // Each entry of the permission list is true or false when every selected source
            // agrees, and null when they differ.
            foreach (UICamera camera in xSourceCameras.SelectedCameras)
            {
                if (_sm.IsAdministratorOnCamera(camera.ID))
                {
                    long rights = 0;

                    // Only want the first user account we find on this camera
                    foreach (UICameraUser ua in _sm.GetUsersForCamera(camera.ID))
                    {
                        if (!ua.IsAdministrator)
                        {
                            rights = ua.Rights;
                            break;
                        }
                    }

                    // Update our state
                    for (int i = 0; i < 17; i++)
                    {
                        long right = SecurityManager.GetUserRight((OperatorRights)i);
                        // A right is set when its bit appears in the account's rights mask, e.g.
                        // rights 0x5 with right 0x4 gives true.
                        bool isSet = !((rights & right) == 0);

                        // Update the table if this is new, otherwise if the value
                        // has changed, set it to null to indicate they aren't set the same
                        if (perms.Count <= i)
                        {
                            perms.Add(isSet);
                        }
                        else if (perms[i] != isSet)
                        {
                            perms[i] = null;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < 17; i++)
                    {
                        // The array may not have been allocated yet, if it wasn't, we're done
                        // (or if user is admin, array may not have been allocated)
                        if (perms.Count <= i)
                        {
                            continue;
                        }

                        long right = SecurityManager.GetUserRight((OperatorRights)i);
                        bool isSet = _sm.IsAllowed(right, camera.ID);

                        // If the value has changed, set it to null to indicate they aren't set the same
                        if (perms[i] != isSet)
                        {
                            perms[i] = null;
                        }
                    }
                }
            }

            xOperatorPermissions.Permissions = perms;
        }

        /// <summary>
        /// The selected cameras have changed, if it's the destination, make
        /// sure to update UI appropriately
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event Arguments</param>
        private void xDestCameras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        /// <summary>
        /// Our content is up, do rendering
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void on_ContentRendered(object sender, EventArgs e)
        {
            // Set our list to use the height we start off with, then the
            // user won't be able to resize them
            xSourceCameras.Height = xSourceCameras.ActualHeight;
            xSourceCameras.Cameras = _srcCameras;
            // Selecting the only source raises the selection change that fills the user list and
            // permissions.
            xSourceCameras.SelectedIndex = 0;

            xDestCameras.Height = xDestCameras.ActualHeight;
            xDestCameras.Cameras = _dstCameras;
        }
    }
}
