using System.Collections.Generic;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A serializable logical group as the web service hands it over: its name, whether it is the
    /// root, its cameras and its subgroups (UIGroup is built from it).
    /// </summary>
    [System.Serializable]
    public class LogicalGroupInfo
    {
        public string Name;
        public bool IsRoot;
        public List<CameraInfo> Cameras = new List<CameraInfo>();
        public List<LogicalGroupInfo> Subgroups = new List<LogicalGroupInfo>();
    }
}
