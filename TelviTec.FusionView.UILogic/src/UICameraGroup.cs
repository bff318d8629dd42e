using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A folder of the camera tree: it holds the IDs of its cameras and of its subgroups, which
    /// the DataManager resolves. UILogicalGroup (the user's folders) and UIDeviceGroup (the
    /// server's groups) derive from it.
    /// </summary>
    public abstract class UICameraGroup : MajorCameraTreeObject
    {
        protected static DataManager _dm;
        protected List<ServerViqID> _cameraIDs = new List<ServerViqID>();
        protected List<ServerViqID> _subgroupIDs = new List<ServerViqID>();
        private bool _isRoot;

        protected UICameraGroup()
        {
            lock (typeof(UICameraGroup))
            {
                if (_dm == null)
                {
                    _dm = DataManager.GetInstance();
                }
            }
        }

        public List<ServerViqID> CameraIds
        {
            get { return _cameraIDs; }
        }

        public List<ServerViqID> SubgroupIds
        {
            get { return _subgroupIDs; }
        }

        public bool IsRoot
        {
            get { return _isRoot; }
            set { _isRoot = value; }
        }

        /// <summary>
        /// The IDs of the cameras of this group and of all its known subgroups, each once.
        /// </summary>
        public List<ServerViqID> AllCameraIDs
        {
            get
            {
                List<ServerViqID> ids = new List<ServerViqID>();
                collectCameraIds(this, ids, new HashSet<UICameraGroup>());
                return ids;
            }
        }

        private static void collectCameraIds(UICameraGroup group, List<ServerViqID> ids, HashSet<UICameraGroup> seen)
        {
            if (!seen.Add(group))
            {
                return;
            }
            foreach (ServerViqID id in group.CameraIds)
            {
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            foreach (ServerViqID id in group.SubgroupIds)
            {
                UICameraGroup sub = _dm.FindCameraGroup(id);
                if (sub != null)
                {
                    collectCameraIds(sub, ids, seen);
                }
            }
        }

        public override List<ServerViqID> ChildrenIDs
        {
            get
            {
                List<ServerViqID> ids = new List<ServerViqID>(_subgroupIDs);
                ids.AddRange(_cameraIDs);
                return ids;
            }
        }

        /// <summary>
        /// Cameras and groups may be dropped into a group unless the tree forbids it for now.
        /// </summary>
        public override bool AllowDrop
        {
            get { return _allowDrop; }
            set { _allowDrop = value; }
        }
        private bool _allowDrop = true;

        /// <summary>
        /// Lists a camera or a subgroup in this group.
        /// </summary>
        public virtual void Add(TreeNodeObject obj)
        {
            if (obj is UICamera)
            {
                addCamera(obj as UICamera);
            }
            else if (obj is UICameraGroup)
            {
                addSubGroup(obj as UICameraGroup);
            }
        }

        public virtual void Remove(TreeNodeObject obj)
        {
            if (obj != null)
            {
                removeChild(obj.ID);
            }
        }

        protected override void removeChild(ServerViqID childId)
        {
            _cameraIDs.Remove(childId);
            _subgroupIDs.Remove(childId);
        }

        public virtual int GetCountOfDescendantsToExport()
        {
            return _subgroupIDs.Count;
        }

        /// <summary>
        /// The explorer's New Group makes one under a placeholder name, which the user edits at once.
        /// </summary>
        public abstract UICameraGroup CreateNewSubGroup(string baseName = "New Group");

        /// <summary>
        /// This group's subgroups and theirs, or null when they can't be read.
        /// </summary>
        protected abstract List<UICameraGroup> getAllSubgroups();

        protected void addCamera(UICamera camera)
        {
            if (!_cameraIDs.Contains(camera.ID))
            {
                _cameraIDs.Add(camera.ID);
            }
        }

        protected void addSubGroup(UICameraGroup group)
        {
            if (!_subgroupIDs.Contains(group.ID))
            {
                _subgroupIDs.Add(group.ID);
            }
        }
    }
}
