/*
 * Carries a camera's name, id, capabilities, address, ports, versions, model and type as public
 * fields so the data can be serialized, and converts between that flat form and a UICamera in both
 * directions. The UICamera constructor reads a camera into the fields and picks a type from its
 * flags. CreateCamera builds the matching server camera object, attaches a connection record and
 * wraps the result in a new UICamera. XML serialization uses the empty constructor and then fills
 * the fields.
 */
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Decides which server camera class CreateCamera builds; the UICamera constructor assigns only
    /// eCamera, eVideoServer, eFoundation or eChannel.
    /// </summary>
    public enum eCameraType
    {
        eCamera,
        eVideoServer,
        eFoundation,
        eChannel,
        eICVR,
        eHD,
        eVideoServer_IP,
        eBlade,
        eBlade_IP
    }

    // a serializable class used to marshal camera data
    //
    // This class encapsulates all the info necessary to create UICamera objects
    [System.Serializable]
    public class CameraInfo
    {
        public string CameraName;
        public ServerViqID CameraId;
        public int Capabilities;
        public string IpAddress;
        public int ControlPort;
        public int WebPort;
        public int RtspPort;
        public int AudioPort;
        public string FirmwareVersion;
        public string BootloaderVersion;
        public string Model;
        public eCameraType CameraType;
        public int NumChannels;
        public int ChannelNo;
        public string ChassisID;
        public bool IsEnabled;

        // default constructor required for XML serialization
        public CameraInfo()
        {

        }

        // gathers the connection info of an existing camera
        public CameraInfo(UICamera camera)
        {
            // With a null camera every field keeps its default, so CameraType stays eCamera and
            // IsEnabled stays false.
            if (camera == null)
            {
                return;
            }

            CameraName = camera.RawName;
            CameraId = camera.ID;
            Capabilities = camera.Capabilities;
            IpAddress = camera.IPAddress;

            ControlPort = camera.ControlPort;
            WebPort = camera.WebPort;
            RtspPort = camera.RtspPort;
            AudioPort = camera.AudioOutputPort;
            FirmwareVersion = camera.FirmwareVersion;
            BootloaderVersion = camera.BootloaderVersion;

            Model = camera.Model;

            NumChannels = camera.NumChannels;
            ChannelNo = camera.Channel;
            ChassisID = camera.ChassisID;
            // Only channels keep their own enabled state; every other type is stored as enabled.
            IsEnabled = true;

            CameraType = eCameraType.eCamera;
            // The flags are tested in this order, so a camera reporting more than one is stored as
            // the first match; with none set it stays eCamera.
            if (camera.IsVideoServer)
            {
                CameraType = eCameraType.eVideoServer;
            }
            else if (camera.IsFoundation)
            {
                CameraType = eCameraType.eFoundation;
            }
            else if (camera.IsChannel)
            {
                CameraType = eCameraType.eChannel;
                IsEnabled = camera.IsEnabled;
            }
        }

        // this opposite direction, creating a UICamera object
        public UICamera CreateCamera()
        {
            ServerCamera camera = null;

            // Type-specific values go only to the matching subclass: ChannelNo to a channel and
            // NumChannels to a video server; the other types ignore them.
            switch (CameraType)
            {
                case eCameraType.eCamera:
                    camera = new ServerCamera();
                    break;

                case eCameraType.eChannel:
                    camera = new RawChannel();
                    (camera as RawChannel).Channel = ChannelNo;
                    break;

                case eCameraType.eVideoServer:
                    camera = new RawVideoServer();
                    (camera as RawVideoServer).NumChannels = NumChannels;
                    break;

                case eCameraType.eFoundation:
                    camera = new RawFoundation();
                    break;
            }
            camera.data = new ServerCameraData();
            camera.id = CameraId;
            camera.data.name = CameraName;
            camera.capabilities = Capabilities;

            camera.bootloaderVersion = BootloaderVersion;
            camera.firmwareVersion = FirmwareVersion;
            camera.model = Model;
            camera.chassisId = ChassisID;
            
            // Address and ports go into a separate connection record that is attached to the
            // camera.
            ServerCameraConnection conn = new ServerCameraConnection();
            conn.address = IpAddress;
            conn.controlPort = ControlPort;
            conn.webPort = WebPort;
            conn.rtspPort = RtspPort;
            conn.audioOutputPort = AudioPort;
            camera.cameraConnection = conn;

            // IsEnabled is set on the wrapper after construction, restoring the value captured by
            // the UICamera constructor.
            UICamera uicamera = new UICamera(camera);
            uicamera.IsEnabled = IsEnabled;

            return uicamera;
        }
    }
}
