using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.PSIA;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Bits of ServerCamera.capabilities.
    /// </summary>
    public static class SvsCapabilities
    {
        public const int ENCODER = ServerCameraCapability.IS_ENCODER;
        public const int PTZ = ServerCameraCapability.IS_PTZ;
        public const int AUDIO_IN = ServerCameraCapability.HAS_AUDIO_INPUT;
        public const int AUDIO_OUT = ServerCameraCapability.HAS_AUDIO_OUTPUT;
        public const int ALARM_OUT = ServerCameraCapability.HAS_ALARM_OUTPUT;
        public const int MEGAPIXEL = ServerCameraCapability.IS_MEGAPIXEL;
        public const int FLIR = ServerCameraCapability.IS_FLIR;
        public const int PSIA = ServerCameraCapability.IS_PSIA2;
        // The server has no bits for these; the client keeps them above the server's.
        public const int TBE = 0x20000;
        public const int CONTINUOUS_AUDIO = 0x40000;
    }

    /// <summary>
    /// A failure code the client keeps for a camera it gave up reconnecting; the server's own codes
    /// (ServerCameraFailure) end at 7.
    /// </summary>
    public enum CameraError
    {
        FAIL_REACHED_RECONNECT_LIMIT = 8
    }

    /// <summary>
    /// Which scenes of interest a view shows or a name is made for; the controls know the region,
    /// line and object kinds under more than one name (ROI, SoiModeRoi, ...), which mean the same.
    /// </summary>
    public enum SoiMode
    {
        None,
        Default,
        Roi,
        Loi,
        Ooi,
        Camera,
        CameraROI,
        Image,
        Alarm,
        SoiModeAll,
        SoiModeFullView,
        ROI = Roi,
        LOI = Loi,
        SoiModeRoi = Roi,
        SoiModeLoi = Loi,
        SoiModeOoi = Ooi
    }

    /// <summary>
    /// A camera, video server, channel or foundation of the camera tree. It wraps the server's
    /// ServerCamera (a RawChannel, RawVideoServer or RawFoundation for those kinds) and adds what
    /// the windows show and ask of it. Channel and blade relations are looked up in the
    /// DataManager by ID, so they follow whatever the tree holds.
    /// </summary>
    public class UICamera : MajorCameraTreeObject
    {
        #region States

        /// <summary>
        /// ServerCamera.state as the server reports it (ServerCameraState), plus the client's own
        /// Removed and Reset.
        /// </summary>
        public enum DeviceState
        {
            Disconnected = ServerCameraState.DISCONNECTED,
            Connected = ServerCameraState.CONNECTED,
            LoggedIn = ServerCameraState.CONNECTED_LOGGED_IN,
            LoginFailed = ServerCameraState.CONNECTED_LOGIN_FAILED,
            Failed = ServerCameraState.FAILED,
            Removed = 5,
            Reset = 6
        }

        public const int NOT_CONNECTED = (int)DeviceState.Disconnected;
        public const int CONNECTED_NOT_LOGGED_IN = (int)DeviceState.Connected;
        public const int CONNECTED_LOGGED_IN = (int)DeviceState.LoggedIn;

        /// <summary>
        /// The states the start, stop, suspend and running notices set.
        /// </summary>
        public static class CAMERA_STATE
        {
            public const int OFFLINE = (int)DeviceState.Disconnected;
            public const int ONLINE = (int)DeviceState.LoggedIn;
            public const int UNDEFINED = 7;
            public const int PAUSED = 8;
            public const int INCOMPLETE_CONFIGURATION = 9;
        }

        public const string VERSION_4_0_1 = "4.0.1";
        public const string VERSION_4_3_0 = "4.3.0";

        /// <summary>
        /// Bit of MessageMask set while the camera has a "camera ID changed" message.
        /// </summary>
        public const int MessageMask_CameraIDChanged = ServerMessageType.CAMERA_ID_CHANGED;

        #endregion States

        #region Events

        /// <summary>
        /// Every property change of any camera, with the property name.
        /// </summary>
        public static event GenericEventHandler<UICamera, string> EventPropertyChanged;
        public static event GenericEventHandler<ServerViqID> EventCameraArmedStateChanged;
        public static event GenericEventHandler<UICamera> EventVideoServerChannelsHatched;
        public static event GenericEventHandler<UICamera> EventFoundationHatched;

        #endregion Events

        #region Fields

        private ServerCamera _camera;
        private string _name;
        private bool _accessible = true;
        private bool _initialized;
        private bool _userInfoObtained;
        private bool _rulesUpdated;
        private bool _isMonitoringAlarms = true;
        private bool _rebooting;
        private bool? _isEnabled;
        private int _resolutionWidth;
        private int _resolutionHeight;
        private string _message = "";
        private int _messageMask;
        private readonly List<UIRoi> _rois = new List<UIRoi>();
        private readonly List<UILoi> _lois = new List<UILoi>();
        private readonly List<string> _bladeIds = new List<string>();

        #endregion Fields

        public UICamera(ServerCamera camera)
        {
            _camera = camera ?? new ServerCamera();
            if (_camera.data == null)
            {
                _camera.data = new ServerCameraData();
            }
            UpdateImageUri();
            foreach (ServerRoi roi in _camera.rois ?? new ServerRoi[0])
            {
                _rois.Add(new UIRoi(roi));
            }
            foreach (ServerLoi loi in _camera.lois ?? new ServerLoi[0])
            {
                _lois.Add(new UILoi(loi));
            }
        }

        private static DataManager dm
        {
            get { return DataManager.GetInstance(); }
        }

        #region Names and identity

        public override ServerViqID ID
        {
            get { return _camera.id; }
        }

        /// <summary>
        /// The name shown in the tree: the server's name, or the unique one EnsureUniqueCameraName
        /// gave it.
        /// </summary>
        public override string Name
        {
            get { return _name ?? RawName; }
            set
            {
                if (value != Name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// The name the server keeps; setting it also resets the shown name.
        /// </summary>
        public string RawName
        {
            get { return _camera.data.name; }
            set
            {
                _camera.data.name = value;
                _name = null;
                NotifyPropertyChanged("Name");
            }
        }

        public string NameForLog
        {
            get { return string.Format("'{0}' ({1})", Name, ID == null ? "no id" : ID.ToStringShort()); }
        }

        public string Ident
        {
            get { return NameForLog; }
        }

        public string DeviceName
        {
            get { return IsChannel ? Name : RawName; }
        }

        public string FoundationName
        {
            get
            {
                UICamera foundation = MyFoundation;
                return foundation == null ? "" : foundation.Name;
            }
        }

        public string MacAddress
        {
            get { return ID == null ? "" : (ID.containerId ?? ""); }
        }

        public string SerialNumber { get { return _camera.serialNumber; } }
        public string FirmwareVersion { get { return _camera.firmwareVersion; } }
        public string BootloaderVersion { get { return _camera.bootloaderVersion; } }
        public string NasVersion { get { return _camera.nasVersion; } }
        public string NasRescueVersion { get { return _camera.nasRescueVersion; } }
        public string NasBootloaderVersion { get { return _camera.nasBootVersion; } }
        public string Model { get { return _camera.model; } }
        public string AlarmInput1Name { get { return _camera.input1Name ?? ""; } }
        public string AlarmInput2Name { get { return _camera.input2Name ?? ""; } }
        public string AlarmOutputName { get { return _camera.output1Name ?? ""; } }
        public string RebootURL { get { return _camera.rebootURL ?? ""; } }
        public string HiResLiveStreamURL { get { return _camera.hiResURL; } }
        public string LoResLiveStreamURL { get { return _camera.lowResURL; } }
        public int InitState { get { return _camera.initState; } }

        /// <summary>
        /// The pre-alarm time of the stream alarm clips come from, in milliseconds.
        /// </summary>
        public int PreAlarmTime { get { return _camera.hiqPreFrame; } }

        public string ChassisID
        {
            get { return _camera.chassisId ?? ""; }
            set { _camera.chassisId = value; }
        }

        public int SlotId
        {
            get
            {
                RawVideoServer vs = _camera as RawVideoServer;
                return vs == null ? -1 : vs.SlotId;
            }
            set
            {
                RawVideoServer vs = _camera as RawVideoServer;
                if (vs != null)
                {
                    vs.SlotId = value;
                }
            }
        }

        /// <summary>
        /// The device's family as the information window and the MAC conflict message show it,
        /// classified as the firmware window matches images to devices.
        /// </summary>
        public string CameraType
        {
            get
            {
                if (IsFoundation || IsSubFoundation) return "R-Series";
                if (IsMegapixel) return "iCVR-HD";
                if (IsVideoServer) return "Rialto";
                return "iCVR-SD";
            }
        }

        #endregion Names and identity

        #region Connection

        private ServerCameraConnection connection
        {
            get
            {
                if (_camera.cameraConnection == null)
                {
                    _camera.cameraConnection = new ServerCameraConnection();
                }
                return _camera.cameraConnection;
            }
        }

        public string IPAddress { get { return connection.address ?? ""; } }
        public int ControlPort { get { return connection.controlPort; } }
        public int WebPort { get { return connection.webPort; } }
        public int RtspPort { get { return connection.rtspPort; } }
        public int AudioOutputPort { get { return connection.audioOutputPort; } }
        public int ConnectionOptions { get { return connection.connectionOptions; } }
        public bool IsHTTPS { get { return _camera.enableHttps; } }

        /// <summary>
        /// Bit 1 of ConnectionOptions interleaves RTSP over TCP, bit 2 tunnels it over HTTP;
        /// neither is plain RTP over UDP.
        /// </summary>
        public bool IsInterleavingRTSPOverTCP { get { return (ConnectionOptions & 1) != 0; } }
        public bool IsTunnelingRTSPOverHTTP { get { return (ConnectionOptions & 2) != 0; } }

        public string StreamingProtocol
        {
            get
            {
                if (IsTunnelingRTSPOverHTTP) return "HTTP";
                if (IsInterleavingRTSPOverTCP) return "TCP";
                return "UDP";
            }
        }

        /// <summary>
        /// PSIA devices are reached over HTTP only; the older cameras also use a control port and
        /// an audio output port.
        /// </summary>
        public bool UsesControlPort { get { return !IsPsia; } }
        public bool UsesAudioPort { get { return !IsPsia && HasAudioOutput; } }

        /// <summary>
        /// The address as one number, so that numeric order is address order (10.0.0.2 before
        /// 10.0.0.10); 0 for anything that isn't a dotted address.
        /// </summary>
        public uint SortableIpAddress
        {
            get
            {
                string[] parts = IPAddress.Split('.');
                uint result = 0;
                byte part;
                if (parts.Length != 4)
                {
                    return 0;
                }
                foreach (string p in parts)
                {
                    if (!byte.TryParse(p, out part))
                    {
                        return 0;
                    }
                    result = (result << 8) | part;
                }
                return result;
            }
        }

        public string BaseUri
        {
            get { return (IsHTTPS ? "https://" : "http://") + IPAddress + ":" + WebPort; }
        }

        public void ReplaceServerCameraConnection(ServerCameraConnection connectionInfo)
        {
            _camera.cameraConnection = connectionInfo;
            NotifyPropertyChanged("IPAddress");
        }

        #endregion Connection

        #region Kind and abilities

        public bool IsVideoServer { get { return _camera is RawVideoServer; } }
        public bool IsChannel { get { return _camera is RawChannel; } }
        public bool IsFoundation { get { return _camera is RawFoundation; } }

        /// <summary>
        /// A video server that sits as a blade in a foundation's chassis.
        /// </summary>
        public bool IsSubFoundation { get { return IsVideoServer && ChassisID != ""; } }

        public int Capabilities
        {
            get { return _camera.capabilities; }
            set
            {
                if (value != _camera.capabilities)
                {
                    _camera.capabilities = value;
                    NotifyPropertyChanged("Capabilities");
                }
            }
        }

        private bool has(int bit) { return (Capabilities & bit) != 0; }

        public bool IsPsia2 { get { return has(SvsCapabilities.PSIA) || UIProxy.IsPsia2(psiaDeviceId); } }
        public bool IsPsia { get { return IsPsia2 || IsVideoServer || IsChannel || IsFoundation; } }
        public bool IsEncoder { get { return has(SvsCapabilities.ENCODER); } }
        public bool IsMegapixel { get { return has(SvsCapabilities.MEGAPIXEL); } }
        public bool IsFLIR { get { return has(SvsCapabilities.FLIR); } }
        /// <summary>A camera on its own, or a channel whose PSIA input is an IP input, an IP camera
        /// attached to it or not.</summary>
        public bool IsIpCamera { get { return IsChannel ? ((RawChannel)_camera).IsIpInput : !IsVideoServer && !IsFoundation && !IsEncoder; } }
        public bool IsSeawolf { get { return IsIpCamera && IsMegapixel && IsPsia2; } }
        public bool IsPtz { get { return has(SvsCapabilities.PTZ); } }
        public bool IsSupportingPtzPresets { get { return IsPtz || (IsVideoServer && SubCameras.Any(c => c.IsPtz)); } }
        public bool IsSupportingTBE { get { return has(SvsCapabilities.TBE); } }
        public bool HasAudioInput { get { return has(SvsCapabilities.AUDIO_IN); } }
        public bool HasAudioOutput { get { return has(SvsCapabilities.AUDIO_OUT); } }
        public bool HasAlarmOutput { get { return has(SvsCapabilities.ALARM_OUT); } }
        public bool IsContinuousAudio { get { return has(SvsCapabilities.CONTINUOUS_AUDIO); } }
        public bool HasMotorizedFocus { get { return has(ServerCameraCapability.HAS_MECHANICAL_FOCUS); } }
        public bool HasMotorizedZoom { get { return has(ServerCameraCapability.HAS_MECHANICAL_ZOOM); } }

        /// <summary>
        /// The PSIA family's analytics can stop learning while keeping its calibration.
        /// </summary>
        public bool IsSupportingStopLearning { get { return IsPsia2; } }

        public bool IsVersion(string minVersion, string maxVersion = "")
        {
            return _camera.IsVersion(minVersion, maxVersion);
        }

        public bool IsVersion23or33
        {
            get { return IsVersion("2.3.0", "2.3.99") || IsVersion("3.3.0", "3.3.99"); }
        }

        private ServerViqID psiaDeviceId
        {
            get
            {
                if (ID == null) return null;
                ServerViqID id = ID.Clone();
                id.objectId = null;
                id.channelId = "";
                return id;
            }
        }

        public int ResolutionWidth
        {
            get { RawChannel ch = _camera as RawChannel; return ch != null ? ch.ResolutionWidth : _resolutionWidth; }
            set { RawChannel ch = _camera as RawChannel; if (ch != null) ch.ResolutionWidth = value; else _resolutionWidth = value; }
        }

        public int ResolutionHeight
        {
            get { RawChannel ch = _camera as RawChannel; return ch != null ? ch.ResolutionHeight : _resolutionHeight; }
            set { RawChannel ch = _camera as RawChannel; if (ch != null) ch.ResolutionHeight = value; else _resolutionHeight = value; }
        }

        /// <summary>
        /// Takes the abilities a CAMERA_STATE notice reports; a change of the rule engine's armed
        /// state is announced.
        /// </summary>
        public void UpdateAbilities(CyvitixDeviceState state)
        {
            if (state == null)
            {
                return;
            }
            bool wasArmed = RuleEngineArmed;
            _camera.armedStates = new int[] { state.ruleEngineArmed ? 1 : 0 };
            if (wasArmed != RuleEngineArmed)
            {
                NotifyPropertyChanged("RuleEngineArmed");
                EventsHelper.Fire(EventCameraArmedStateChanged, ID);
            }
        }

        public bool RuleEngineArmed
        {
            get { return _camera.armedStates != null && _camera.armedStates.Length > 0 && _camera.armedStates[0] != 0; }
        }

        #endregion Kind and abilities

        #region State

        public int State
        {
            get { return _camera.state; }
            set
            {
                if (value != _camera.state)
                {
                    _camera.state = value;
                    NotifyPropertyChanged("State");
                    NotifyPropertyChanged("StateText");
                    UpdateImageUri();
                }
            }
        }

        public static string GetCameraStateString(int state)
        {
            switch (state)
            {
                case CAMERA_STATE.UNDEFINED: return "UNDEFINED";
                case CAMERA_STATE.PAUSED: return "PAUSED";
                case CAMERA_STATE.INCOMPLETE_CONFIGURATION: return "INCOMPLETE_CONFIGURATION";
            }
            return Enum.IsDefined(typeof(DeviceState), state) ? ((DeviceState)state).ToString() : state.ToString();
        }

        public string StateText
        {
            get { return UIText.Get("CameraState" + GetCameraStateString(State)); }
        }

        public bool IsLoggedIn { get { return State == CONNECTED_LOGGED_IN; } }
        public bool Ready { get { return IsLoggedIn && Initialized && !_rebooting; } }
        public bool HasLoginFailed { get { return State == (int)DeviceState.LoginFailed; } }
        public bool IsDisconnected { get { return State == NOT_CONNECTED; } }

        /// <summary>
        /// The camera answered that it serves another client.
        /// </summary>
        public bool IsBusy { get { return _camera.failure == ServerCameraFailure.CAMERA_BUSY; } }

        public bool MayReconnect
        {
            get { return IsDisconnected && _camera.failure != (int)CameraError.FAIL_REACHED_RECONNECT_LIMIT; }
        }

        /// <summary>
        /// Only a busy PSIA device can be taken over by force.
        /// </summary>
        public bool SupportsForceLogin()
        {
            return IsPsia && !IsChannel;
        }

        /// <summary>
        /// The server's failure code for the camera (ServerCameraFailure).
        /// </summary>
        public int FailureCode
        {
            get { return _camera.failure; }
            set { _camera.failure = value; }
        }

        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        public bool UserInfoObtained
        {
            get { return _userInfoObtained; }
            set { _userInfoObtained = value; }
        }

        public bool RulesUpdated
        {
            get { return _rulesUpdated; }
            set { _rulesUpdated = value; }
        }

        public bool IsMonitoringAlarms
        {
            get { return _isMonitoringAlarms; }
            set
            {
                if (value != _isMonitoringAlarms)
                {
                    _isMonitoringAlarms = value;
                    NotifyPropertyChanged("IsMonitoringAlarms");
                    UpdateImageUri();
                }
            }
        }

        /// <summary>
        /// Channels keep their own enabled state (RawChannel.IsEnabled); every other device is
        /// enabled unless set otherwise.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                RawChannel ch = _camera as RawChannel;
                return ch != null ? ch.IsEnabled : (_isEnabled ?? true);
            }
            set
            {
                RawChannel ch = _camera as RawChannel;
                if (ch != null) ch.IsEnabled = value; else _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        public bool Rebooting
        {
            get { return _rebooting; }
            set
            {
                _rebooting = value;
                NotifyPropertyChanged("Rebooting");
                UpdateImageUri();
            }
        }

        /// <summary>
        /// Shows the device as rebooting until the server reports a new state for it.
        /// </summary>
        public void PresentAsRebooting()
        {
            _rebooting = true;
            EventBroadcaster.FireEventCameraRebooting(this);
            NotifyPropertyChanged("Rebooting");
            UpdateImageUri();
        }

        public string Message
        {
            get { return _message; }
            set { _message = value ?? ""; NotifyPropertyChanged("Message"); }
        }

        public int MessageMask
        {
            get { return _messageMask | _camera.messages; }
            set { _messageMask = value; _camera.messages = value; }
        }

        /// <summary>
        /// Takes the state the server now reports for the camera from a freshly read copy.
        /// </summary>
        public void UpdateState(UICamera other)
        {
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }
            ServerCamera raw = other._camera;
            _camera.SetInitState(raw.initState);
            _camera.failure = raw.failure;
            _camera.failureState = raw.failureState;
            _camera.capabilities = raw.capabilities;
            _camera.armedStates = raw.armedStates;
            _camera.hardDriveState = raw.hardDriveState;
            _camera.messages = raw.messages;
            _rebooting = false;
            _initialized = true;
            State = raw.state;
            NotifyPropertyChanged("Capabilities");
            UpdateImageUri();
        }

        /// <summary>
        /// Picks the tree icon for the kind of device, and the overlay for its state.
        /// </summary>
        public void UpdateImageUri()
        {
            string image = "CameraIconSmall.png";
            if (IsFoundation) image = "FoundationIconSmall.png";
            else if (IsVideoServer) image = "VideoServerIconSmall.png";
            else if (IsChannel) image = "ChannelIconSmall.png";
            NodeImageURI = image;

            string overlay = "OLNone.png";
            if (_rebooting) overlay = "OLRebooting.png";
            else if (IsDisconnected) overlay = "OLDisconnected.png";
            else if (HasLoginFailed || State == CONNECTED_NOT_LOGGED_IN) overlay = "OLNotLoggedIn.png";
            else if (!_isMonitoringAlarms) overlay = "OLIgnoreAlarms.png";
            OverlayImageURI = overlay;
            SuperOverlayImageURI = MessageMask != 0 ? "OLMessage.png" : "OLNone.png";
        }

        #endregion State

        #region Relations

        /// <summary>
        /// A channel's video server, a blade's foundation; for any other device its own ID.
        /// </summary>
        public ServerViqID ParentID
        {
            get
            {
                if (ID == null) return null;
                if (IsChannel)
                {
                    ServerViqID id = ID.Clone();
                    id.channelId = null;
                    id.objectId = null;
                    return id;
                }
                if (IsSubFoundation)
                {
                    return ServerViqID.CreateFromShortCameraIdString(ChassisID);
                }
                return ID;
            }
        }

        public UICamera MyParent
        {
            get { return ParentID == null ? null : dm.FindCamera(ParentID); }
        }

        public List<ServerViqID> ChannelIDs
        {
            get
            {
                RawVideoServer vs = _camera as RawVideoServer;
                return vs == null ? new List<ServerViqID>() : vs.ChannelIDs;
            }
        }

        public int NumChannels
        {
            get
            {
                RawVideoServer vs = _camera as RawVideoServer;
                return vs == null ? 0 : vs.NumChannels;
            }
        }

        public int Channel
        {
            get
            {
                RawChannel ch = _camera as RawChannel;
                return ch == null ? -1 : ch.Channel;
            }
        }

        /// <summary>
        /// A video server's known channels in channel order, a foundation's blades; empty for
        /// anything else.
        /// </summary>
        public List<UICamera> SubCameras
        {
            get
            {
                if (IsFoundation)
                {
                    return Blades;
                }
                List<UICamera> subs = new List<UICamera>();
                foreach (ServerViqID id in ChannelIDs)
                {
                    UICamera channel = dm.FindCamera(id);
                    if (channel != null)
                    {
                        subs.Add(channel);
                    }
                }
                return subs;
            }
        }

        public override List<ServerViqID> ChildrenIDs
        {
            get { return ChannelIDs; }
        }

        /// <summary>
        /// MAC addresses of the blades the foundation has taken in.
        /// </summary>
        public List<string> BladeIds
        {
            get { return _bladeIds; }
        }

        public List<UICamera> Blades
        {
            get
            {
                string myId = ID == null ? null : ID.ToStringShort();
                return dm.AllCameras.Where(c => c.IsVideoServer && c.ChassisID == myId).OrderBy(c => c.SlotId).ToList();
            }
        }

        public UICamera BladeZero
        {
            get { return Blades.FirstOrDefault(b => b.SlotId == 0); }
        }

        /// <summary>
        /// A logged-in blade, or null when no blade is.
        /// </summary>
        public UICamera AnyGoodBlade
        {
            get { return Blades.FirstOrDefault(b => b.IsLoggedIn); }
        }

        public List<UICamera> FoundationChannels
        {
            get
            {
                List<UICamera> channels = new List<UICamera>();
                UICamera foundation = MyFoundation;
                if (foundation != null)
                {
                    foreach (UICamera blade in foundation.Blades)
                    {
                        channels.AddRange(blade.SubCameras);
                    }
                }
                return channels;
            }
        }

        public UICamera MyFoundation
        {
            get
            {
                if (IsFoundation) return this;
                UICamera device = IsChannel ? MyParent : this;
                if (device != null && device.IsSubFoundation)
                {
                    return dm.FindCamera(ServerViqID.CreateFromShortCameraIdString(device.ChassisID));
                }
                return null;
            }
        }

        /// <summary>
        /// The folder name a blade's channels go to when nothing else holds them.
        /// </summary>
        public string DefaultRialtoName
        {
            get
            {
                string id = MacAddress;
                return "RIALTO_" + (id.Length >= 12 ? id.Substring(8, 4) : id);
            }
        }

        /// <summary>
        /// Builds the foundation a blade reveals through its chassis ID.
        /// </summary>
        public UICamera HatchFoundation()
        {
            if (!IsSubFoundation)
            {
                return null;
            }
            RawFoundation raw = new RawFoundation();
            raw.id = ServerViqID.CreateFromShortCameraIdString(ChassisID);
            raw.data = new ServerCameraData();
            raw.data.name = "Foundation_" + ChassisID;
            raw.firmwareVersion = _camera.firmwareVersion;
            raw.model = _camera.model;
            raw.enableHttps = _camera.enableHttps;
            raw.cameraConnection = _camera.cameraConnection;
            raw.state = _camera.state;
            UICamera foundation = new UICamera(raw);
            foundation.BladeIds.Add(MacAddress);
            return foundation;
        }

        public void FireEventFoundationHatched()
        {
            EventsHelper.Fire(EventFoundationHatched, this);
        }

        /// <summary>
        /// Builds a camera for each channel of the video server that the tree doesn't hold yet, or
        /// holds from the saved tree only (not yet Initialized), so that one takes the server's data.
        /// </summary>
        public List<UICamera> HatchChannels()
        {
            List<UICamera> channels = new List<UICamera>();
            RawVideoServer vs = _camera as RawVideoServer;
            if (vs == null)
            {
                return channels;
            }
            List<ServerViqID> ids = vs.ChannelIDs;
            for (int i = 0; i < ids.Count; i++)
            {
                if (dm.FindCamera(ids[i])?.Initialized == true)
                {
                    continue;
                }
                RawChannel raw = (i < vs.Channels.Length && vs.Channels[i]?.data != null) ? vs.Channels[i].Clone() as RawChannel : RawChannel.CreateFrom(vs);
                raw.id = ids[i];
                raw.Channel = i;
                if (raw.data == null || string.IsNullOrEmpty(raw.data.name))
                {
                    raw.data = new ServerCameraData();
                    raw.data.name = RawName + "-Camera-" + (i + 1);
                }
                channels.Add(new UICamera(raw));
            }
            if (channels.Count > 0)
            {
                EventsHelper.Fire(EventVideoServerChannelsHatched, this);
            }
            return channels;
        }

        #endregion Relations

        #region Regions and lines

        public List<UIRoi> Rois { get { return _rois; } }
        public List<UILoi> Lois { get { return _lois; } }

        public List<UISoi> AllSois
        {
            get
            {
                List<UISoi> sois = new List<UISoi>(_rois);
                sois.AddRange(_lois);
                return sois;
            }
        }

        public void AddRoi(UIRoi roi)
        {
            if (roi != null && !_rois.Contains(roi))
            {
                _rois.Add(roi);
                NotifyPropertyChanged("Rois");
            }
        }

        public void AddLoi(UILoi loi)
        {
            if (loi != null && !_lois.Contains(loi))
            {
                _lois.Add(loi);
                NotifyPropertyChanged("Lois");
            }
        }

        public void RemoveRoi(UIRoi roi)
        {
            if (_rois.Remove(roi))
            {
                NotifyPropertyChanged("Rois");
            }
        }

        public void RemoveLoi(UILoi loi)
        {
            if (_lois.Remove(loi))
            {
                NotifyPropertyChanged("Lois");
            }
        }

        /// <summary>
        /// The region covering the whole view, whose object id is "-1"; made once and kept with
        /// the regions.
        /// </summary>
        public UIRoi FindOrCreateFullFieldOfView()
        {
            UIRoi full = _rois.FirstOrDefault(r => r.IsCameraFullFieldOfView);
            if (full == null)
            {
                ServerRoi raw = new ServerRoi();
                raw.data = new ServerRoiData();
                raw.data.name = UIText.Get("FullFieldOfView");
                raw.id = ID.Clone();
                raw.id.objectId = "-1";
                raw.cameraId = ID;
                full = new UIRoi(raw);
                full.Polygon = new List<System.Windows.Point> { new System.Windows.Point(0, 0), new System.Windows.Point(ResolutionWidth, 0),
                    new System.Windows.Point(ResolutionWidth, ResolutionHeight), new System.Windows.Point(0, ResolutionHeight) };
                _rois.Add(full);
            }
            return full;
        }

        /// <summary>
        /// baseName (or the kind's default name) followed by the lowest number no SOI of this camera
        /// uses, e.g. "Region 3".
        /// </summary>
        public string MakeUniqueSoiName(string baseName, SoiMode mode)
        {
            if (string.IsNullOrEmpty(baseName))
            {
                baseName = UIText.Get(mode == SoiMode.Loi ? "DefaultLoiName" : "DefaultRoiName");
            }
            HashSet<string> names = new HashSet<string>(AllSois.Select(s => s.Name));
            int n = 1;
            while (names.Contains(baseName + " " + n))
            {
                n++;
            }
            return baseName + " " + n;
        }

        #endregion Regions and lines

        #region Tree object

        public override bool Accessible
        {
            get { return _accessible; }
            set
            {
                _accessible = value;
                NotifyPropertyChanged("Accessible");
            }
        }

        public override string ToolTipText
        {
            get { return string.IsNullOrEmpty(_message) ? IPAddress : _message; }
            set { }
        }

        /// <summary>
        /// A copy to edit (its regions and lines too), which leaves this camera unchanged.
        /// </summary>
        public object Clone()
        {
            UICamera copy = new UICamera(_camera.Clone());
            copy._camera.UpdateFrom(_camera);
            copy._name = _name;
            copy._initialized = _initialized;
            copy._isEnabled = _isEnabled;
            copy._resolutionWidth = _resolutionWidth;
            copy._resolutionHeight = _resolutionHeight;
            // The copy holds this camera's regions and lines, not those its server object lists.
            copy._rois.Clear();
            copy._lois.Clear();
            foreach (UIRoi roi in _rois)
            {
                copy._rois.Add((UIRoi)roi.Clone());
            }
            foreach (UILoi loi in _lois)
            {
                // A cloned line has no id; it takes the original's, so the edit updates it.
                UILoi loiCopy = (UILoi)loi.Clone();
                loiCopy.UpdateFrom(loi);
                copy._lois.Add(loiCopy);
            }
            return copy;
        }

        /// <summary>
        /// The server object as it is to be sent back.
        /// </summary>
        public ServerCamera ConvertToRaw()
        {
            return _camera;
        }

        public override void UpdateFrom(TreeNodeObject obj)
        {
            UICamera other = obj as UICamera;
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }
            if (_camera.GetType() == other._camera.GetType())
            {
                _camera.UpdateFrom(other._camera);
            }
            else
            {
                _camera = other._camera.Clone();
            }
            _rebooting = false;
            _initialized = _initialized || other._initialized;
            // The regions and lines the server lists: known ones take its data, others are added.
            foreach (UISoi soi in other.AllSois)
            {
                UISoi known = AllSois.FirstOrDefault(s => s.ID != null && s.ID.Equals(soi.ID));
                if (known != null) known.UpdateFrom(soi);
                else if (soi is UIRoi) AddRoi(soi as UIRoi); else AddLoi(soi as UILoi);
            }
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("State");
            UpdateImageUri();
        }

        protected override void NotifyPropertyChanged(string info)
        {
            base.NotifyPropertyChanged(info);
            EventsHelper.Fire(EventPropertyChanged, this, info);
        }

        public override string ToString()
        {
            return NameForLog;
        }

        #endregion Tree object

        #region Static helpers

        /// <summary>
        /// The camera that owns the object (region, line) of the given id.
        /// </summary>
        public static UICamera FindCameraByObjectId(ServerViqID objectId)
        {
            if (objectId == null)
            {
                return null;
            }
            ServerViqID id = objectId.Clone();
            id.objectId = null;
            return DataManager.GetInstance().FindCamera(id);
        }

        /// <summary>
        /// The name of the camera of a short id string, or the string itself if no camera has it.
        /// </summary>
        public static string FindCameraNameFromStringId(string cameraId)
        {
            if (string.IsNullOrEmpty(cameraId))
            {
                return "";
            }
            UICamera camera = DataManager.GetInstance().FindCamera(ServerViqID.CreateFromShortCameraIdString(cameraId));
            return camera == null ? cameraId : camera.Name;
        }

        /// <summary>
        /// The device whose login and rights a camera id goes by: the video server of a channel,
        /// the foundation of a blade, else the device itself.
        /// </summary>
        public static ServerViqID GetTopDeviceID(ServerViqID cameraId)
        {
            if (cameraId == null)
            {
                return null;
            }
            ServerViqID id = cameraId.Clone();
            id.objectId = null;
            id.channelId = null;
            UICamera device = DataManager.GetInstance().FindCamera(id);
            if (device != null && device.IsSubFoundation)
            {
                return ServerViqID.CreateFromShortCameraIdString(device.ChassisID);
            }
            return id;
        }

        /// <summary>
        /// The device of the id and every camera below it (channels, blades and their channels).
        /// </summary>
        public static List<UICamera> GetAllRelatedSubcameras(ServerViqID relatedId)
        {
            List<UICamera> answer = new List<UICamera>();
            UICamera top = DataManager.GetInstance().FindCamera(GetTopDeviceID(relatedId));
            if (top != null)
            {
                addWithSubcameras(top, answer);
            }
            return answer;
        }

        /// <summary>
        /// The cameras with everything related to them: parents and sub-cameras, each once.
        /// </summary>
        public static List<UICamera> GetAllRelatedCameras(List<UICamera> cameras)
        {
            List<UICamera> answer = new List<UICamera>();
            foreach (UICamera camera in cameras)
            {
                foreach (UICamera related in GetAllRelatedSubcameras(camera.ID))
                {
                    if (!answer.Contains(related))
                    {
                        answer.Add(related);
                    }
                }
            }
            return answer;
        }

        private static void addWithSubcameras(UICamera camera, List<UICamera> answer)
        {
            if (answer.Contains(camera))
            {
                return;
            }
            answer.Add(camera);
            foreach (UICamera sub in camera.SubCameras)
            {
                addWithSubcameras(sub, answer);
            }
        }

        /// <summary>
        /// The cameras whose firmware is outside minVersion..maxVersion (keepInRange false), or
        /// inside it (keepInRange true).
        /// </summary>
        public static List<UICamera> FilterCamerasByVersion(List<UICamera> cameras, string minVersion, string maxVersion, bool keepInRange)
        {
            return cameras.Where(c => c.IsVersion(minVersion, maxVersion) == keepInRange).ToList();
        }

        public static string GetStringOfCameraIDs(List<UICamera> cameras)
        {
            return string.Join(", ", cameras.Where(c => c != null && c.ID != null).Select(c => c.ID.ToStringShort()));
        }

        public static string GetStringOfCameraNames(List<UICamera> cameras)
        {
            return string.Join(", ", cameras.Where(c => c != null).Select(c => c.Name));
        }

        public static string GetStringOfCameraNamesFromIDs(List<ServerViqID> cameraIds)
        {
            return string.Join(", ", cameraIds.Select(id => FindCameraNameFromStringId(id == null ? null : id.ToStringShort())));
        }

        /// <summary>
        /// At most MAX_NAMES_SHOWN names, then "..." when there are more.
        /// </summary>
        public static string GetIncompleteStringOfCameraNames(List<UICamera> cameras)
        {
            const int MAX_NAMES_SHOWN = 10;
            string names = GetStringOfCameraNames(cameras.Take(MAX_NAMES_SHOWN).ToList());
            return cameras.Count > MAX_NAMES_SHOWN ? names + ", ..." : names;
        }

        /// <summary>
        /// Sorted names; a channel's name is followed by its video server's in brackets.
        /// </summary>
        public static List<string> GetSortedListOfCameraNamesWithChannels(List<UICamera> cameras)
        {
            List<string> names = new List<string>();
            foreach (UICamera camera in cameras)
            {
                UICamera parent = camera.IsChannel ? camera.MyParent : null;
                names.Add(parent == null ? camera.Name : string.Format("{0} ({1})", camera.Name, parent.Name));
            }
            names.Sort(StringComparer.CurrentCultureIgnoreCase);
            return names;
        }

        /// <summary>
        /// Reads the camera's time zone setting, and its current time into cameraTime.
        /// </summary>
        public static string GetCameraTimeZoneFromSettings(UICamera camera, ref string cameraTime)
        {
            cameraTime = CameraSettingsManager.ReadOneSettingFromCamera(camera, ServerCameraSettingNames.SYSTEM_TIME_DATETIME);
            return CameraSettingsManager.ReadOneSettingFromCamera(camera, ServerCameraSettingNames.SYSTEM_TIME_TIMEZONE);
        }

        #endregion Static helpers
    }
}
