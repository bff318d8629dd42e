using System;
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A camera group as the server keeps it (ServerCameraGroup).
    /// </summary>
    public class UIDeviceGroup : UICameraGroup
    {
        private ServerCameraGroup _group;

        public UIDeviceGroup(ServerCameraGroup group)
        {
            _group = group;
        }

        public override string Name { get { return _group.data == null ? null : _group.data.name; } set { } }
        public override ServerViqID ID { get { return _group.id; } }
        public override void UpdateFrom(TreeNodeObject obj) { }
        public override UICameraGroup CreateNewSubGroup(string baseName) { return null; }
        protected override List<UICameraGroup> getAllSubgroups() { return null; }
    }
}
