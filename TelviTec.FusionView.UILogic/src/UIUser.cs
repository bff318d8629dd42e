/*
 * Merges one user's per-camera accounts, stored by camera ID, into a single view. An account is
 * accepted only when its name matches the existing name ignoring case, so Name can read whichever
 * account comes first. RoleName, FullName and Password report a shared value only when all
 * accounts agree. Rights are checked per camera against that camera's stored account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    public class UIUser {
        private Dictionary<ServerViqID, UICameraUser> _cameraUsers = new Dictionary<ServerViqID, UICameraUser>();

        public string Name {
            get {
                // Returns the first account's name, or empty when there are none; every stored
                // account has this name up to letter case.
                foreach (var user in _cameraUsers.Values) {
                    return user.Name;
                }
                return "";
            }
        }

        public string RoleName {
            get {
                string tmp = "";
                // An empty role counts as not yet set, so the next role replaces it. Roles "Admin"
                // and "admin" give "Admin"; "Admin" and "Viewer" give the localized "Different"
                // text.
                foreach (var user in _cameraUsers.Values) {
                    if (tmp == "") {
                        tmp = user.RoleName;
                        continue;
                    }
                    if (tmp.ToLower() != user.RoleName.ToLower()) {
                        return UIText.Get("Different");
                    }
                }
                return tmp;
            }
        }


        public string FullName {
            get {
                //
                // See if the users on all cameras have the same name.
                // If so return that name, otherwise return the empty string.
                //
                string tmp = null;
                // Starting from null rather than empty lets a first account with an empty full
                // name still serve as the value that the others are compared against.
                foreach (var user in _cameraUsers.Values) {
                    if (tmp == null) {
                        tmp = user.FullName;
                        continue;
                    }
                    if (tmp.ToLower() != user.FullName.ToLower()) {
                        tmp = "";
                        break;
                    }
                }
                return tmp != null ? tmp : "";
            }
       }

        public string Password {
            get {
                //
                // See if the users on all cameras have the same password.
                // If so return that password, otherwise return the empty string.
                //
                // Note we don't do a case insensitive match for the passwords.

                string tmp = null;
                foreach (var user in _cameraUsers.Values) {
                    if (tmp == null) {
                        tmp = user.Password;
                        continue;
                    }
                    if (tmp != user.Password) {
                        tmp = "";
                        break;
                    }
                }
                return tmp != null ? tmp : "";
            }
        }

        public List<UICameraUser> CameraUsers {
            get {
                // Builds a new list on each call, so callers can change the list without touching
                // the stored accounts; the account objects themselves are shared.
                List<UICameraUser> users = new List<UICameraUser>();
                foreach (UICameraUser user in _cameraUsers.Values) {
                    users.Add(user);
                }
                return users;
            }
        }
        public bool IsSelectable {
            get {
                // A name containing "$cloudview" in any letter case makes the user unselectable,
                // which ProperForeground shows as dark gray.
                bool selectable = !Name.ToLower().Contains("$cloudview");
                return selectable;
            }
        }
        public string ProperForeground {
            get {
                if (!this.IsSelectable) {
                    return "DarkGray";
                }
                else {
                    return "Black";
                }
            }
        }
        //
        // Methods
        //
        public bool AddCameraUser(UICameraUser user) {
            //
            // Check for matching name. There may be legacy mismatches on IP cameras (bug in 3.9.2).
            //
            if (Name != "" && user.Name.ToLower() != Name.ToLower()) {
                return false;
            }
            // The first account sets the name, and later accounts must match it ignoring case or
            // false is returned. A null camera ID is refused because it cannot be a dictionary
            // key. An account for a camera already held replaces the old one.
            if (user.CameraID == null) {
                return false;
            }
            _cameraUsers[user.CameraID] = user;
            return true;
        }

        public void RemoveUserForCamera(ServerViqID cameraId) {
            // The ID is used as given, whereas FindCameraUser first maps it to the top device.
            if (cameraId != null) {
                _cameraUsers.Remove(cameraId);
            }
        }

        public UICameraUser FindCameraUser(ServerViqID cameraId) {
            //
            // Note users are associated with the top level cameras only. Always look them up via the top device ID.
            //
            ServerViqID topDeviceID = UICamera.GetTopDeviceID(cameraId);
            if (_cameraUsers.ContainsKey(topDeviceID)) {
                return _cameraUsers[topDeviceID];
            }
            else {
                return null;
            }
        }

        public bool IsAllowed(ServerViqID cameraId, long right) {
            // True when the account on exactly this camera ID shares any bit with right: rights 6
            // (binary 110) pass with right 4 and fail with right 1, and an unknown camera gives
            // false.
            return _cameraUsers.ContainsKey(cameraId) == true && (_cameraUsers[cameraId].Rights & right) != 0;
        }

        public string DumpToString() {
            StringBuilder sb = new StringBuilder("**UIUser: " + Name);
            sb.Append("\r\n");
            foreach (UICameraUser user in CameraUsers) {
                sb.Append(user.DumpToString());
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
