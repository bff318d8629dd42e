using System.Collections.Generic;
using System.Linq;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A camera group as the server keeps it (ServerCameraGroup): its name, cameras and
    /// subgroups come from the server and go back to it through ConvertToRaw.
    /// </summary>
    public class UIDeviceGroup : UICameraGroup
    {
        private ServerCameraGroup _group;

        public UIDeviceGroup(ServerCameraGroup group)
        {
            _group = group ?? new ServerCameraGroup();
            if (_group.data == null)
            {
                _group.data = new ServerCameraGroupData();
            }
            readIds();
            NodeImageURI = "FolderClosed.png";
        }

        private void readIds()
        {
            _cameraIDs = _group.cameraIds == null ? new List<ServerViqID>() : _group.cameraIds.ToList();
            _subgroupIDs = _group.subgroupIds == null ? new List<ServerViqID>() : _group.subgroupIds.ToList();
        }

        public override string Name
        {
            get { return _group.data.name; }
            set
            {
                if (value != Name)
                {
                    _group.data.name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public override ServerViqID ID
        {
            get { return _group.id; }
        }

        /// <summary>
        /// The server object with this group's current name, cameras and subgroups.
        /// </summary>
        public ServerCameraGroup ConvertToRaw()
        {
            _group.cameraIds = _cameraIDs.ToArray();
            _group.subgroupIds = _subgroupIDs.ToArray();
            return _group;
        }

        public override void UpdateFrom(TreeNodeObject obj)
        {
            UIDeviceGroup other = obj as UIDeviceGroup;
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }
            string oldName = Name;
            _group = other.ConvertToRaw();
            readIds();
            if (oldName != Name)
            {
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Device groups are made by the server; a new one starts unsaved under this group.
        /// </summary>
        public override UICameraGroup CreateNewSubGroup(string baseName)
        {
            ServerCameraGroup raw = new ServerCameraGroup();
            raw.data = new ServerCameraGroupData();
            raw.data.name = _dm.CreateUniqueGroupName(baseName, null, typeof(UIDeviceGroup));
            UIDeviceGroup group = new UIDeviceGroup(raw);
            _dm.AddCameraGroup(group, ID);
            return group;
        }

        protected override List<UICameraGroup> getAllSubgroups()
        {
            CyvitixError error;
            List<UICameraGroup> groups = _dm.GetAllSubgroups(this, out error);
            return error == null ? groups : null;
        }
    }
}
