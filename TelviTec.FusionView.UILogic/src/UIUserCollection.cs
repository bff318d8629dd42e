/*
 * Holds the process-wide set of users, each a UIUser keyed by its lower-cased name and built from
 * raw server users one camera at a time. GetInstance creates the single instance lazily with a
 * double check under a type lock. Every dictionary access locks the dictionary itself, and work on
 * a UIUser found that way runs after the lock is released. AddRawUser also passes the raw user
 * group to the shared UIUserGroupCollection before recording the account. Users left with no
 * accounts are dropped by RemoveUserForCamera or ClearUnusedUsers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    public class UIUserCollection {
        private Logger _log = Logger.GetInstance();

        private Dictionary<string, UIUser> _allUsers;
        private UIUserGroupCollection _userGroupCollection;

        private static UIUserCollection _instance;

        private UIUserCollection() {
            _allUsers = new Dictionary<string, UIUser>();
            _userGroupCollection = UIUserGroupCollection.GetInstance();
        }

        public static UIUserCollection GetInstance() {
            // The second null check under the lock stops two threads that both saw null from
            // creating two instances.
            if (_instance == null) {
                lock (typeof(UIUserCollection)) {
                    if (_instance == null) {
                        _instance = new UIUserCollection();
                    }
                }
            }
            return _instance;
        }

        public int CameraUserCount {
            get {
                int count = 0;

                lock (_allUsers) {
                    foreach (UIUser user in _allUsers.Values) {
                        count += user.CameraUsers.Count;
                    }
                }

                return count;
            }
        }

        public void Clear() {
            lock (_allUsers) {
                _allUsers.Clear();
            }
        }

        public bool IsKnownUser(string userName, string password) {
            // Lower-casing gives case-insensitive matching and produces the same form used for the
            // dictionary key and passed to the MD5 helper.
            string lowerCaseUserName = userName.ToLower();

            lock (_allUsers) {
                if (!_allUsers.ContainsKey(lowerCaseUserName)) {
                    return false;
                }
            }

            // The hash is computed outside the lock, and the second lookup allows for the user
            // having been removed in the meantime.
            string md5Password = MiscUtils.ComputeMD5Password(lowerCaseUserName, password);

            lock (_allUsers) {
                UIUser user;
                if (_allUsers.TryGetValue(lowerCaseUserName, out user)) {
                    // The check passes if any one camera's account matches: accounts flagged as
                    // clear text are compared with the password as typed, and all others with the
                    // hashed value.
                    foreach (UICameraUser cameraUser in user.CameraUsers) {
                        if (cameraUser.IsClearTextPassword == true) {
                            if (cameraUser.Password == password)
                                return true;
                        }
                        else {
                            if (cameraUser.Password == md5Password)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        public UICameraUser FindCameraUser(string userName, ServerViqID cameraId) {
            UIUser uiUser;
            return FindCameraUser(userName, cameraId, out uiUser);
        }

        public UICameraUser FindCameraUser(string userName, ServerViqID cameraId, out UIUser uiUser) {
            UICameraUser cameraUser = null;
            // uiUser is set whenever the name is known, even when that user has no account on the
            // camera and the result is null.
            uiUser = FindUiUser(userName);
            if (uiUser != null) {
                cameraUser = uiUser.FindCameraUser(cameraId);
            }

            return cameraUser;
        }

        public List<UICameraUser> FindAllCameraUsers(ServerViqID cameraId) {
            List<UICameraUser> result = new List<UICameraUser>();
            lock (_allUsers) {
                foreach (UIUser uiUser in _allUsers.Values) {
                    // UIUser.FindCameraUser maps the ID to its top device first, so a sub-device
                    // ID finds the accounts held on its top camera.
                    UICameraUser cameraUser = uiUser.FindCameraUser(cameraId);
                    if (cameraUser != null) {
                        result.Add(cameraUser);
                    }
                }
                return result;
            }
        }

        public UIUser FindUiUser(string userName) {
            UIUser uiUser;
            string lcaseUserName = userName.ToLower();
            lock (_allUsers) {
                //
                // We store all UiUser objects keyed by lower-case userName,
                // to accommodate ignore-case name comparison in find operation.
                //
                if (_allUsers.TryGetValue(lcaseUserName, out uiUser))
                    return uiUser;
            }
            return null;
        }

        public bool AddCameraUser(UICameraUser cameraUser) {
            // An empty name fails a debug assertion and is refused.
            if (cameraUser.Name == "") {
                System.Diagnostics.Debug.Assert(false);
                return false;
            }
            string lcaseUserName = cameraUser.Name.ToLower();
            UIUser uiUser = getUiUser(lcaseUserName);
            
            // The result is not checked, so true only means the name was non-empty; if UIUser
            // refuses the account, a user newly created by getUiUser stays empty until
            // ClearUnusedUsers runs.
            uiUser.AddCameraUser(cameraUser);
            
            return true;
        }

        public void RemoveUserForCamera(string userName, ServerViqID cameraId) {
            UIUser uiUser = FindUiUser(userName);

            if (uiUser != null) {
                // The camera ID is removed as given, without top-device mapping, and the whole
                // user is removed once its last account goes.
                uiUser.RemoveUserForCamera(cameraId);
                if (uiUser.CameraUsers.Count == 0) {
                    lock (_allUsers) {
                        //
                        // When a user has no camera users, delete the user from the collection
                        //
                        _allUsers.Remove(userName.ToLower());
                    }
                }
            }
        }

        public void AddOrUpdateRawUser(ServerUser rawUser) {
            // If an account for this name and camera already exists (found through top-device
            // mapping), it only receives the new raw data; otherwise a new account is built.
            UICameraUser cameraUser = FindCameraUser(rawUser.data.name, rawUser.cameraId);
            if (cameraUser == null) {
                AddRawUser(rawUser);
            }
            else {
                cameraUser.RawUser = rawUser;
            }
        }

        public void AddRawUser(ServerUser rawUser) {
            AddRawUser(rawUser, null);
        }

        public void AddRawUser(ServerUser rawUser, ServerUserGroup rawUserGroup) {
            if (rawUser == null)
                return;
            // For a known group name, only the raw group it already holds for the same camera is
            // refreshed; a raw group for a camera that group does not yet hold is not added here.
            // An unknown name creates the group and logs an assertion if that fails.
            if (rawUserGroup != null) {
                UIUserGroup uiGroup = _userGroupCollection.FindUserGroup(rawUserGroup.data.name);
                if(uiGroup == null) {
                    Logger.Assert(_userGroupCollection.AddRawGroup(rawUserGroup), "AddRawGroup failed");
                } else {
                    _userGroupCollection.UpdateRawGroup(rawUserGroup);
                }
            }
            
            UIUser uiUser = getUiUser(rawUser.data.name);

            //
            // Clean up any old camera user
            //
            uiUser.RemoveUserForCamera(rawUser.cameraId);

            UICameraUser cameraUser = new UICameraUser(rawUser);
            // UIUser refuses accounts whose name differs from its own or whose camera ID is null;
            // either case logs an assertion.
            Logger.Assert(uiUser.AddCameraUser(cameraUser), "AddCameraUser failed");
        }

        public void ClearUnusedUsers() {

            List<string> toRemoveUserNames = new List<string>();
            lock (_allUsers) {
                // Keys are collected first because removing from a dictionary while enumerating it
                // throws, and each removal then takes the lock again.
                foreach (String key in _allUsers.Keys) {
                    UIUser user = _allUsers[key];
                    if (user.CameraUsers.Count == 0) {
                        toRemoveUserNames.Add(key);
                    }
                }
            }

            foreach (string key in toRemoveUserNames) {
                lock (_allUsers) {
                    _allUsers.Remove(key);
                }
            }
        }

        public string DumpToString() {
            StringBuilder sb = new StringBuilder("**** UIUserCollection ****");
            sb.Append("\r\n");

            lock (_allUsers) {
                sb.Append("Total UIUsers: " + _allUsers.Count);
                sb.Append("\r\n");
                foreach (String key in _allUsers.Keys) {
                    UIUser uiUser = _allUsers[key];
                    sb.Append(uiUser.DumpToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lookup or create new.
        /// </summary>
        /// <param name="userName">Unique Name</param>
        private UIUser getUiUser(string userName) {
            string lcaseUserName = userName.ToLower();
            // The unlocked lookup covers the common case. The second lookup under the lock makes
            // two callers adding the same new name share one UIUser, instead of the later caller
            // replacing the first.
            UIUser uiUser = FindUiUser(userName);
            if (uiUser == null) {
                lock (_allUsers) {
                    if (!_allUsers.TryGetValue(lcaseUserName, out uiUser)) {
                        uiUser = new UIUser();
                        _allUsers[lcaseUserName] = uiUser;
                    }
                }
            }
            return uiUser;
        }
    }
}
