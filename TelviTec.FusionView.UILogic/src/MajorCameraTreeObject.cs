using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The base class for the Camera Group and Camera classes
    /// </summary>
    public abstract class MajorCameraTreeObject : TreeNodeObject
    {
        /// <summary>
        /// Returns true if this object is contained in the DataMananager cameraTree 
        /// as opposed to have been read but not yet inserted.
        /// </summary>
        public bool IsWellKnownObject
        {
            get
            {
                // Reference equality, not ID equality, is checked, so a separately read copy with
                // the same ID reports false.
                TreeNodeObject curTreeObject = DataManager.GetInstance().FindTreeNodeObject(ID);
                bool res = object.ReferenceEquals(this, curTreeObject);
                return res;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected MajorCameraTreeObject() : base()
        {
        }
    }
}
