/*
 * Keeps an observable list of users for a chosen set of cameras, merging per-camera accounts that
 * share a name (compared ignoring case) into one entry. AddCamera records a camera ID and pulls
 * that camera's accounts from the shared UIUserCollection singleton; each account either joins an
 * existing entry or becomes a new entry inserted at its upper-case name position. RemoveCamera
 * strips that camera's accounts and drops entries left with none. After each change, updateUsers
 * recomputes every entry's Status against the current camera list and raises property change
 * notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    public class FilteredUsers : System.Collections.ObjectModel.ObservableCollection<FilteredUIUser> {
        private List<ServerViqID> _cameraIDs = new List<ServerViqID>();
        private UIUserCollection _userCollection = UIUserCollection.GetInstance();

        //
        // interface methods
        //
        public void AddCamera(ServerViqID cameraId) {
            // A camera already in the list is ignored, so adding it twice does not add its users
            // twice.
            if (_cameraIDs.Contains(cameraId)) {
                // already added.
                return;
            }
            _cameraIDs.Add(cameraId);
            List<UICameraUser> cameraUsers = _userCollection.FindAllCameraUsers(cameraId);
            foreach (UICameraUser cameraUser in cameraUsers) {
                addCameraUser(cameraUser);
            }
        }

        public void RemoveCamera(ServerViqID cameraId) {
            List<FilteredUIUser> removeUsers = new List<FilteredUIUser>();
            // Entries are gathered first and removed afterwards, because removing from the
            // collection while enumerating it throws.
            foreach (FilteredUIUser user in Items) {
                user.RemoveUserForCamera(cameraId);
                if (user.CameraUsers.Count == 0) {
                    removeUsers.Add(user);
                }
            }
            foreach (FilteredUIUser user in removeUsers) {
                Remove(user);
            }
            // The ID is dropped before updateUsers so entries are judged only against cameras
            // still selected; an entry that was missing only on this camera loses its warning.
            _cameraIDs.Remove(cameraId);
            updateUsers();
        }

        public new void Clear() {
            _cameraIDs.Clear();
            base.Clear();
        }
        //
        // Implementation methods
        //
        private void addCameraUser(UICameraUser cameraUser) {
            // A name match that ignores case joins the account to the existing entry, so "Bob" on
            // one camera and "bob" on another become one row.
            foreach (FilteredUIUser user in Items) {
                if (String.Compare(cameraUser.Name, user.Name, true) == 0) {
                    user.AddCameraUser(cameraUser);
                    updateUsers();
                    return;
                }
            }
            // The insert position comes from sorting upper-cased names with the new one included:
            // ALICE and CAROL plus BOB sort to ALICE, BOB, CAROL, so the new entry goes in at
            // index 1. This keeps name order only if the list was already in that order.
            List<string> items = new List<string>();
            foreach (UIUser user in Items) {
                items.Add((user.Name).ToUpper());
            }
            FilteredUIUser newUser = new FilteredUIUser();
            newUser.AddCameraUser(cameraUser);
            items.Add((newUser.Name).ToUpper());
            items.Sort();
            int index = items.IndexOf(newUser.Name.ToUpper());
            Insert(index, newUser);
            updateUsers();
        }
        private void updateUsers() {
            foreach (FilteredUIUser user in Items) {
                // With no cameras selected, every entry counts as present everywhere and gets an
                // empty Status.
                user.Status = isUserPresentOnAllCameras(user) ? "" : "Not on all cameras";
                user.NotifyPropertiesChanged();
            }
        }

        private bool isUserPresentOnAllCameras(FilteredUIUser user) {
            foreach (ServerViqID id in _cameraIDs) {
                if (user.FindCameraUser(id) == null) {
                    return false;
                }
            }
            return true;
        }
    }

}
