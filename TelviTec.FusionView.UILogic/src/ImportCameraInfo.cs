using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Provides functionality to create a camera for import
    /// </summary>
    public class ImportCameraInfo
    {
        /// <summary>
        /// Camera ID
        /// </summary>
        public ServerViqID CameraID;

        /// <summary>
        /// Camera name
        /// </summary> 
        public string CameraName;

        /// <summary>
        /// Connection information
        /// </summary>
        public ServerCameraConnection ConnectionInfo;

        /// <summary>
        /// Parent group
        /// </summary>
        public UICameraGroup ParentGroup;

        /// <summary>
        /// Camera type
        /// </summary>
        public eCameraType CameraType;

        /// <summary>
        /// Create a camera using the set parameters
        /// </summary>
        public UICamera CreateCamera()
        {
            // The camera type picks the raw subclass; any other type gives a plain ServerCamera.
            ServerCamera rawCamera = null;

            switch (CameraType)
            {
                case eCameraType.eVideoServer:
                    rawCamera = new RawVideoServer();
                    break;
                case eCameraType.eChannel:
                    rawCamera = new RawChannel();
                    break;
                default:
                    rawCamera = new ServerCamera();
                    break;
            }

            // The object gets only ID, name and connection set; other data fields keep their
            // defaults.
            rawCamera.data = new ServerCameraData();
            rawCamera.id = CameraID;
            rawCamera.data.name = CameraName;
            rawCamera.cameraConnection = ConnectionInfo;
            return new UICamera(rawCamera);
        }
    }
}
