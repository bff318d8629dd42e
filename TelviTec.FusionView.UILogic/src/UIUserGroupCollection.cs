/*
 * Holds the process-wide set of UIUserGroup objects keyed by lower-cased group name, created
 * lazily by GetInstance with a double check under a type lock. Raw groups arrive through
 * AddRawGroup or AddOrUpdateRawGroup, which create the named group the first time its name appears
 * and pass the raw group to it. Removing a group's last raw group drops its name. Rights queries
 * find the group by name and ask it for the camera's rights, returning 0 when either is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    public class UIUserGroupCollection {

        private static UIUserGroupCollection _instance;

        private Dictionary<string, UIUserGroup> _allUserGroups = new Dictionary<string, UIUserGroup>();
        private Logger _log = Logger.GetInstance();

        private UIUserGroupCollection() {
        }

        public static UIUserGroupCollection GetInstance() {
            if (_instance == null) {
                lock (typeof(UIUserGroupCollection)) {
                    if (_instance == null) {
                        _instance = new UIUserGroupCollection();
                    }
                }
            }
            return _instance;
        }

        public List<UIUserGroup> UserGroups {
            get {
                // Returns a new list, so callers can change it without affecting the dictionary.
                List<UIUserGroup> userGroups = new List<UIUserGroup>();
                foreach (var userGroup in _allUserGroups.Values) {
                    userGroups.Add(userGroup);
                }
                return userGroups;
            }
        }

        public int RawGroupCount {
            get {
                int count = 0;
                // Sums the raw groups over all named groups, each of which holds at most one per
                // camera.
                foreach (UIUserGroup uiGroup in _allUserGroups.Values) {
                    count += uiGroup.RawUserGroups.Count;
                }
                return count;
            }
           
        }

        public void Clear() {
            _allUserGroups.Clear();
        }

        public UIUserGroup FindUserGroup(string name) {
            // The lookup ignores case by lower-casing the name, matching how groups are stored.
            if (_allUserGroups.ContainsKey(name.ToLower())) {
                return _allUserGroups[name.ToLower()];
            }
            return null;
        }

        public ServerUserGroup FindRawGroup(ServerViqID groupId) {
            UIUserGroup userGroup;
            return FindRawGroup(groupId, out userGroup);
        }
        public ServerUserGroup FindRawGroup(ServerViqID groupId, out UIUserGroup userGroup) {
            userGroup = null;
            // Scans every raw group of every group and returns the first one whose id matches,
            // setting userGroup to its owner; both are null when nothing matches.
            foreach (UIUserGroup uiGroup in _allUserGroups.Values) {
                foreach (ServerUserGroup rawGroup in uiGroup.RawUserGroups) {
                    if (rawGroup.id == groupId) {
                        userGroup = uiGroup;
                        return rawGroup;
                    }
                }
            }
            return null;
        }

        public long GetUserRights(string name, ServerViqID cameraId) {
            // Current logic requires that the user be a member of all groups on all cameras, so return the
            // group that applies to the camera the user is interested in.
            UIUserGroup userGroup = FindUserGroup(name);
            if (userGroup != null) {
                return userGroup.GetUserRights(cameraId);
            }
            return 0;
        }

        public bool IsAdministratorGroup(string name, ServerViqID cameraId) {
            UIUserGroup userGroup = FindUserGroup(name);
            return userGroup != null && userGroup.IsAdministrator(cameraId);
        }

        public bool AddOrUpdateRawGroup(ServerUserGroup rawGroup) {
            if (rawGroup == null) {
                return false;
            }
            UIUserGroup uiUserGroup = FindUserGroup(rawGroup.data.name);
            if (uiUserGroup == null) {
                uiUserGroup = new UIUserGroup();
                _allUserGroups[rawGroup.data.name.ToLower()] = uiUserGroup;
            }
            // A null camera ID throws from the dictionary lookup inside GetRawGroup. A raw group
            // for a new camera goes through AddRawGroup, and that result is returned. For a camera
            // already held, only the rights are copied onto the stored raw group, and its other
            // fields stay as they were.
            if (null == uiUserGroup.GetRawGroup(rawGroup.cameraId)) {
                return uiUserGroup.AddRawGroup(rawGroup);
            }
            else {
                uiUserGroup.UpdateRawGroup(rawGroup.cameraId, rawGroup.data.rights);
            }
            return true;
        }


        public bool AddRawGroup(ServerUserGroup rawGroup) {
            if (rawGroup == null) {
                return false;
            }
            UIUserGroup uiUserGroup = FindUserGroup(rawGroup.data.name);
            if (uiUserGroup == null) {
                uiUserGroup = new UIUserGroup();
                // An empty group created here stays in the dictionary even when AddRawGroup
                // rejects the raw group, for example because its camera ID is null.
                _allUserGroups[rawGroup.data.name.ToLower()] = uiUserGroup;
            }
            
            return uiUserGroup.AddRawGroup(rawGroup);
        }

        public void RemoveRawGroup(string name, ServerViqID cameraId) {
            UIUserGroup userGroup = FindUserGroup(name);
            if (userGroup != null) {
                userGroup.RemoveRawGroup(cameraId);
                // The name is dropped once its last raw group is gone, so a later FindUserGroup
                // returns null.
                if (userGroup.RawUserGroups.Count == 0) {
                    _allUserGroups.Remove(name.ToLower());
                }
            }
        }

        public void UpdateRawGroup(ServerUserGroup rawGroup) {
            if (rawGroup == null) {
                return;
            }
            // The group is found by the raw group's own name and replaces its raw group only for a
            // camera it already holds.
            UIUserGroup userGroup = FindUserGroup(rawGroup.data.name);
            if (userGroup != null) {
                userGroup.UpdateRawGroup(rawGroup);
            }
        }

        public void UpdateRawGroup(string name, ServerViqID cameraId, long rights) {
            UIUserGroup userGroup = FindUserGroup(name);
            if (userGroup != null) {
                // Only the rights change, and only for a known name and a camera that group
                // already holds.
                userGroup.UpdateRawGroup(cameraId, rights);
            }
        }

        public string DumpToString() {
            StringBuilder sb = new StringBuilder("**** UIUserGroupCollection ****");
            sb.Append("\r\n");
            sb.Append("Total UIUserGroups: " + _allUserGroups.Count);
            sb.Append("\r\n");
            foreach (String key in _allUserGroups.Keys) {
                UIUserGroup userGroup = _allUserGroups[key];
                sb.Append(userGroup.DumpToString());
            }
            return sb.ToString();
        }
    }
}
