/*
 * Gathers the raw server groups that share one name across cameras, one per camera ID. The first
 * raw group added fixes the name; later ones are accepted only with the same name ignoring case
 * and for a camera not yet held. Rights are read from the raw group for the requested camera, or
 * zero when the group has none there. Equality and hashing go by Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.UILogic {
    public class UIUserGroup {

        private Dictionary<ServerViqID, ServerUserGroup> _rawUserGroups;
        private Logger _log = Logger.GetInstance();

        public UIUserGroup() {
            _rawUserGroups = new Dictionary<ServerViqID, ServerUserGroup>();
        }

        public string Name {
            get {
                foreach (var userGroup in _rawUserGroups.Values) {
                    // Returns the first stored group's name, or empty when none is held.
                    return userGroup.data.name;
                }
                return "";
            }
        }

        public List<ServerUserGroup> RawUserGroups {
            get {
                List<ServerUserGroup> rawUserGroups = new List<ServerUserGroup>();
                foreach (var rawUserGroup in _rawUserGroups.Values) {
                    rawUserGroups.Add(rawUserGroup);
                }
                return rawUserGroups;
            }
        }

        public ServerUserGroup GetRawGroup(ServerViqID cameraId) {
            if (_rawUserGroups.ContainsKey(cameraId)) {
                return _rawUserGroups[cameraId];
            }
            else {
                // User is not part of any user group on the specified camera
                return null;
            }
        }

        public long GetUserRights(ServerViqID cameraId) {
            // No raw group on the camera gives rights 0, which also makes IsAdministrator false.
            var rawGroup = GetRawGroup(cameraId);
            if (rawGroup != null) {
                return rawGroup.data.rights;
            }
            else {
                return 0;
            }
        }

        public bool IsAdministrator(ServerViqID cameraId) {
            long rights = GetUserRights(cameraId);
            // Administrator status on a camera is the 4096 bit of that camera's rights: rights
            // 4097 give true and 4095 give false.
            return (rights & 4096L) != 0;
        }

        public bool AddRawGroup(ServerUserGroup userGroup) {

            if (userGroup == null) {
                Logger.Fail("Null userGroup");
                return false;
            }

            ServerViqID cameraId = userGroup.cameraId;
            if (cameraId == null) {
                Logger.Fail("Null cameraId in userGroup");
                return false;
            }

            // A null group or null camera ID is rejected. So is a different name from the one
            // already held ("Ops" after "Staff") or a camera already held ("Duplicate user"). Each
            // rejection logs a failure and returns false, while "Staff" after "staff" on a new
            // camera is accepted.
            if (_rawUserGroups.Count == 0) {
                _rawUserGroups[cameraId] = userGroup;
                validateRawUserGroupId(userGroup);
            }
            else if (!_rawUserGroups.ContainsKey(cameraId)) {

                if (String.Compare(this.Name, userGroup.data.name, true) == 0) {
                    // The userGroup name is the same as the UIUserGroup name.
                    _rawUserGroups[cameraId] = userGroup;
                    validateRawUserGroupId(userGroup);
                }
                else {
                    Logger.Fail("Wrong user group name");
                    return false;
                }
            }
            else {
                Logger.Fail("Duplicate user");
                return false;
            }
            return true;
        }

        public void RemoveRawGroup(ServerViqID cameraId) {
            _rawUserGroups.Remove(cameraId);
        }

        public void UpdateRawGroup(ServerUserGroup rawGroup) {

            if (rawGroup != null) {
                if (rawGroup.cameraId != null) {
                    // Only cameras already held are replaced; a null group, a null camera ID or a
                    // new camera is ignored without any message.
                    if (_rawUserGroups.ContainsKey(rawGroup.cameraId)) {
                        _rawUserGroups[rawGroup.cameraId] = rawGroup;
                        validateRawUserGroupId(rawGroup);
                    }
                }
            }
        }

        public void UpdateRawGroup(ServerViqID cameraId, long newRights) {
            if (_rawUserGroups.ContainsKey(cameraId)) {
                ServerUserGroup rawGroup = _rawUserGroups[cameraId];
                // Rights are changed on the stored raw group object, so lists returned earlier by
                // RawUserGroups or GetRawGroup see the new value.
                rawGroup.data.rights = newRights;
                validateRawUserGroupId(rawGroup);
            }
        }

        //
        // Object methods
        //
        public override bool Equals(object userGroup) {
            if (userGroup == null)
                return false;

            // If parameter is the same object as this, return true.
            if (Object.ReferenceEquals(this, userGroup))
                return true;

            if (GetType() != userGroup.GetType())
                return false;

            // Names are compared case-sensitively here, though collection lookups ignore case; two
            // groups with no raw groups are equal because both names are empty.
            return this.Name == (userGroup as UIUserGroup).Name;
        }

        public override int GetHashCode() {
            // Name comes from the first stored raw group, so the hash changes when the first raw
            // group is added or the last one removed.
            return this.Name.GetHashCode();
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder(UIText.Get("Group"));
            sb.Append(" ");
            sb.Append(Name);
            sb.AppendFormat(" --- {0} raw groups\r\n", _rawUserGroups.Count);

            return sb.ToString();
        }

        public string DumpToString() {
            StringBuilder sb = new StringBuilder("**UIUserGroup: " + Name);
            sb.Append("\r\n");
            sb.Append("\tTotal raw group number: " + RawUserGroups.Count);
            sb.Append("\r\n");
            sb.Append("\r\n");

            foreach (ServerUserGroup group in RawUserGroups) {
                sb.Append(DumpServerUserGroup(group));
                sb.Append("\r\n");
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        static public string DumpServerUserGroup(ServerUserGroup group) {
            StringBuilder sb = new StringBuilder("** Raw Group: " + group.id.ToStringWithVersion());
            sb.Append("   Name: " + group.data.name);
            sb.Append("   Camera ID: " + group.cameraId.ToStringShort());
            long rights = group.data.rights;
            sb.Append("   Rights: " + rights);
            // The administrator flag is derived from the same 4096 bit that IsAdministrator tests
            // and is printed beside the raw rights value.
            bool isAdmin = (rights & 4096L) != 0;
            sb.Append("   IsAdministrator: " + isAdmin);

            return sb.ToString();
        }

        private void validateRawUserGroupId(ServerUserGroup group) {
        }
    }
}
