using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A folder of the camera tree: holds the IDs of its cameras and subgroups.
    /// </summary>
    public abstract class UICameraGroup : MajorCameraTreeObject
    {
        protected static DataManager _dm;
        protected List<ServerViqID> _cameraIDs = new List<ServerViqID>();
        protected List<ServerViqID> _subgroupIDs = new List<ServerViqID>();

        public List<ServerViqID> CameraIds { get { return _cameraIDs; } }
        public List<ServerViqID> SubgroupIds { get { return _subgroupIDs; } }
        public bool IsRoot { get; set; }
        public override List<ServerViqID> ChildrenIDs { get { return new List<ServerViqID>(); } }
        public virtual void Add(TreeNodeObject obj) { }
        public virtual void Remove(TreeNodeObject obj) { }
        public virtual int GetCountOfDescendantsToExport() { return 0; }
        public abstract UICameraGroup CreateNewSubGroup(string baseName);
        protected abstract List<UICameraGroup> getAllSubgroups();
        protected void addCamera(UICamera camera) { }
        protected void addSubGroup(UICameraGroup group) { }
    }
}
