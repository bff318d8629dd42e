using System.Collections.Generic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// A scene of interest of a camera: the region (UIRoi) or line (UILoi) that a rule watches.
    /// Every property change of any SOI is also raised through the static EventPropertyChanged.
    /// </summary>
    public abstract class UISoi : TreeNodeObject
    {
        public static event GenericEventHandler<UISoi, string> EventPropertyChanged;

        /// <summary>
        /// Set while an edit has the SOI deleted but not yet saved.
        /// </summary>
        protected internal bool _markForDeletion;

        public bool MarkForDeletion
        {
            get { return _markForDeletion; }
            set { _markForDeletion = value; }
        }

        public abstract ServerViqID CameraID { get; set; }

        /// <summary>
        /// The camera the SOI belongs to, or null while that camera isn't known.
        /// </summary>
        public UICamera Camera
        {
            get { return DataManager.GetInstance().FindCamera(CameraID); }
        }

        /// <summary>
        /// True when the SOI still has the shape a new one gets.
        /// </summary>
        public abstract bool IsEqualToDefault();

        /// <summary>
        /// True for the region that covers the camera's whole view.
        /// </summary>
        public virtual bool IsCameraFullFieldOfView
        {
            get { return false; }
        }

        public override List<ServerViqID> ChildrenIDs
        {
            get { return new List<ServerViqID>(); }
        }

        protected override void NotifyPropertyChanged(string info)
        {
            base.NotifyPropertyChanged(info);
            EventsHelper.Fire(EventPropertyChanged, this, info);
        }
    }
}
