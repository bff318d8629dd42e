/*
 * Keeps two name-to-value sets for one camera: a working set that the user edits and a server
 * mirror of the values last read from or written to the device, and pushes only the names whose
 * values differ between them. Assigning Camera picks a settings provider by camera kind, and every
 * read, write, factory reset, save and email-recipient or notification-server call goes through
 * that provider. A type map built in the constructor decides how each name is normalized and what
 * type it is sent with. Settings can also be serialized to a file and replayed onto a camera.
 * Static flags shared by every instance track whether changes need a reboot and what the user has
 * been told about it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    /// <summary>
    /// There are two sets of settings: one in the camera, and the image that the user is working with. When a
    /// camera is open the image has the same settings as the camera. When the user changes settings, 
    /// the image is changed and then the "Apply" button becomes enabled.
    /// When apply is clicked, only the changes are sent to the camera. This happens by comparing each setting in the
    /// image with the corresponding setting in the camera. 
    /// </summary>
    public class CameraSettingsManager {
        /// <summary>
        /// Used to write to the input time field in camera settings control
        /// </summary>
        public const string SETTINGS_DATE_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// Registered as a Bool in the type map and watched by CheckIfRebootRequired, so a change
        /// to this setting on its own is enough to set UserChangesRequireReboot.
        /// </summary>
        public const string COMPATIBILITY_ANALYTICS_INDOOR = "Analytics.Indoor";

        /// <summary>
        /// These settings in the file reference the old firmware names that we are changing
        /// to new ones in the feb release. We will need to apply the old values into new parameters
        /// for those cameras that are still runnung the old code. 
        /// </summary>
        public class OldNames
        {
            /// <summary>
            /// Fallback names returned by GetJpegResolutionSettingName, GetJpegFramerateSettingName
            /// and GetJpegBitrateSettingName when the newer Streaming.Jpeg setting has an empty
            /// working value.
            /// </summary>
            public const string STREAMING_FRAMERATE_MOBILE = "Streaming.FrameRate.Mobile";
            public const string STREAMING_IMAGESIZE_MOBILE = "Streaming.ImageSize.Mobile";
            public const string STREAMING_BITRATE_MOBILE = "Streaming.BitRate.Mobile";
        }

        /// <summary>
        /// These settings are new that we've brought in to the overall UI and the old
        /// firmware uses a different term or they don't exist.
        /// </summary>
        public class ExtraNames
        {
            /// <summary>
            /// Only some of these names are in the type map built by InitSettingsMap; for example
            /// ALARM_INPUT_NAME is not, because the map holds the numbered Alarm.Input1.Name and
            /// Alarm.Input2.Name instead. Unregistered names are skipped by IsChanged and by
            /// loading unless SuffixedName.Is accepts them, and setting them through the indexer
            /// goes to Logger.Fail.
            /// </summary>
            public const string AUDIO_ENABLE = "Audio.Enable";
            public const string AUDIO_OUTPUT_BOOST = "Audio.Output.Boost";

            public const string ALARM_INPUT_NORMALSTATE = "Alarm.Input.ActiveMode";
            public const string ALARM_INPUT_NAME = "Alarm.Input.Name";
            public const string ALARM_OUTPUT_MANUALACTIVATE_ENABLE = "Alarm.Output.ManualActivate.Enable";
            public const string ALARM_OUTPUT_NORMALSTATE = "Alarm.Output.ActiveMode";
            public const string ALARM_OUTPUT_MODE = "Alarm.Output.Mode";
            public const string ALARM_OUTPUT_MOMENTARY_DURATION = "Alarm.Output.Momentary.Duration";
            public const string ALARM_OUTPUT_NAME = "Alarm.Output.Name";

            //Analytics
            public const string ANALYTICS_CALIBRATION_LEARNING_STOP = "Analytics.CalibrationLearningStop";
            public const string ANALYTICS_CALIBRATION_STATUS = "Analytics.CalibrationStatus";
            public const string ANALYTICS_IS_SUPPORTING_OUTDOOR_HIGH_SENSITIVITY = "Analytics.IsSupportingOutdoorHighSensitivity";

            //DVR
            public const string DVR_RECORD_AUDIO_ON_ALARM = "DVR.RecordAudioOnAlarm";

            //Streaming
            public const string STREAMING_RECORDING_MIN_FRAMERATE = "Streaming.Recording.Min.FrameRate";
            public const string STREAMING_RECORDING_MIN_BITRATE = "Streaming.Recording.Min.BitRate";

            //VideoEncoder
            public const string VIDEO_ENCODER_IP_MODEL = "Video.Encoder.IpCamera.Model";
            public const string VIDEO_ENCODER_IP_URL = "Video.Encoder.IpCamera.Url";
            public const string VIDEO_ENCODER_IP_STREAM_OVER = "Video.Encoder.IpCamera.StreamOver";
            public const string VIDEO_ENCODER_IP_WIDTH = "Video.Encoder.IpCamera.Width";
            public const string VIDEO_ENCODER_IP_HEIGHT = "Video.Encoder.IpCamera.Height";
            public const string VIDEO_ENCODER_IP_PTZ_WEB_PORT = "Video.Encoder.IpCamera.PtzWebPort";
            public const string VIDEO_ENCODER_IP_PTZ_WEB_PROTOCOL = "Video.Encoder.IpCamera.PtzWebProtocol";
            public const string VIDEO_ENCODER_IP_USE_IP_CAMERA_TIME = "Video.Encoder.IpCamera.UseIpCameraTime";

            //PTZ
            public const string PTZ_SERIAL_ID = "PTZ.SerialId";

            //This is a convenience name for streaming in the view.
            public const string VIDEO_ENCODER_ENABLED = "Video.Encoder.Enabled";     
        }
        
        /// <summary>
        /// Codes for Video.Encoder.Camera.Type, kept as strings because they are compared directly
        /// with the string values in the settings dictionaries. CheckIfFlirChangeRequiresReboot
        /// compares the working and camera values against CAMERA_TYPE_FLIR.
        /// </summary>
        public class EncoderCameraType
        {
            public const string CAMERA_TYPE_COLOR = "0";
            public const string CAMERA_TYPE_BW = "1";
            public const string CAMERA_TYPE_DAYNIGHT = "2";
            public const string CAMERA_TYPE_FLIR = "3";
        }

        /// <summary>
        /// Value used when actual camera firmware not supported (e.g. 0x80000004)
        /// </summary>
        public class InputVideoStandard
        {
            /// <summary>
            /// The three codes are strings so that they compare directly with stored setting
            /// values; MAX_VALUE is an int equal to the largest of them, PAL's code.
            /// </summary>
            public const string AUTO = "0";
            public const string NTSC = "1";
            public const string PAL = "2";
            public const int MAX_VALUE = 2;
        }

        // The camera settings source
        CameraSettingsProvider _provider;

        /// <summary>
        /// The field is public, but assigning it directly does not create a provider; assign
        /// through the Camera property so that _provider matches the camera.
        /// </summary>
        public UICamera _camera;
        /// <summary>
        /// Clone copies this flag; pushing settings from a file checks Camera.IsMegapixel instead.
        /// </summary>
        public bool IsCameraMegapixel = false;

        /// <summary>
        /// These reboot flags are static, so every manager shares them. ClearSettings resets all
        /// five, and it runs from every constructor and from OpenCamera. CheckIfRebootRequired,
        /// CheckIfFlirChangeRequiresReboot and ForceImminentReboot set them.
        /// </summary>
        public static bool UserChangesRequireReboot = false;    

        /// <summary>
        /// Indicates the camera needs to be rebooted after the user changes motion/rules,
        /// regardless of whether the user chooses to reboot or not
        /// </summary>
        public static bool UserAbsolutelyMustReboot = false;    
        
        /// <summary>
        /// Does the user want the camera to be rebooted (if necessary)
        /// </summary>
        public static bool UserWantsToReboot = false;           

        /// <summary>
        /// Has the user been asked about whether they want to reboot the camera (if necessary)
        /// </summary>
        public static bool UserWasAskedToReboot = false;        

        /// <summary>
        /// Has the user been informed about cases when the camera must be necessarily rebooted
        /// </summary>
        public static bool UserWasToldAboutReboot = false;      
        public bool UserWantsAutoDNS = false;
        /// <summary>
        /// Set by ResetImagerToDefault and cleared again by Save and SaveImager once the camera has
        /// stored its settings.
        /// </summary>
        public bool WasVideoReset = false;

        /// <summary>
        /// ClearSettings puts new empty lists here, so these fields are non-null after
        /// construction. They become null only if a caller assigns null through the
        /// ServerEmailRecipients or ServerNotificationServers setters.
        /// </summary>
        List<UIEmailRecipient> _serverEmailRecipients = null;
        List<UINotificationServerConfig> _serverNotificationServers = null;

        DataManager _dm;

        Logger _log;

        /// <summary>
        /// Set to true by SetSingleParameter after a successful single-setting send; nothing in
        /// this class sets it back except the property setter.
        /// </summary>
        bool _wasParameterForced = false;

        /// <summary>
        /// Fired once for each group name returned by the provider's CollapseGroupNames, and only
        /// after LoadSettingsFromCamera has loaded every group without an exception.
        /// </summary>
        public event GenericEventHandler<string>  EventSettingsGroupLoaded;

        /// <summary>
        /// InitSettingsMap has to run first, because later calls that store or compare values ask
        /// the type map for each name's type. ClearSettings also resets the static reboot flags, so
        /// creating any manager, including one made by Clone or by the static
        /// ReadOneSettingFromCamera, clears reboot state for all instances.
        /// </summary>
        public CameraSettingsManager() {
            InitSettingsMap();
            ClearSettings();
            _dm = DataManager.GetInstance();
            _log = Logger.GetInstance();
            _log.WriteVerbose("INITIALIZED SETTINGS MANAGER");
        }

        public UICamera Camera {
            get {
                return _camera;
            }
            // The new value must not be null, because its IsPsia2 is read at once. PSIA2 cameras
            // get a PsiaSettingsProvider and all others a WebServiceSettingsProvider. The settings
            // dictionaries are left as they are; OpenCamera clears them before switching cameras.
            set {
                _camera = value;
                if (_camera.IsPsia2) {
                    _provider = new PsiaSettingsProvider(_camera);
                } else {
                    _provider = new WebServiceSettingsProvider(_camera);
                }
            }
        }

        public string this[string name] {
            // A missing name reads as the empty string, so an absent setting and an empty one look
            // the same here; use Contains to tell them apart.
            get {
                if (_workingSettings.ContainsKey(name)) {
                    return _workingSettings[name];
                } else {
                    return string.Empty;
                }
            }
            // Bool settings are stored in lower case, for example "True" becomes "true", so string
            // comparisons in IsChanged and ConvertToBoolean see one spelling. For Bool names the
            // value must be non-null because ToLower is called on it. The stored value is then
            // echoed to the provider's Feedback when a provider exists.
            set {
                int settingType = GetSettingType(name);
                if (settingType == SettingType.Bool) {
                    _workingSettings[name] = value.ToLower();
                } else {
                    _workingSettings[name] = value;
                }

                if (_provider != null) {
                    _provider.Feedback(name, _workingSettings[name]);
                }
            }
        }

        /// <summary>
        /// Logs both dictionaries, then reports true at the first defined name whose working value
        /// differs from the camera value. If enumerating throws, it logs the error, waits 50 ms and
        /// tries again, up to three passes; if all three fail it returns true, so callers treat the
        /// settings as changed instead of silently dropping edits.
        /// </summary>
        public bool UserSettingsAreDifferentFromCameraSettings {
            get {
                if (_workingSettings.Count > 0 || _serverSettings.Count > 0) {
                    _log.WriteVerbose("S E T T I N G S : UserSettingsAreDifferentFromCameraSettings: device: {0}"
                        , Camera.ID.ToStringShort());
                    LogInputSettings();
                    LogWorkingSettings();
                }
                for (int i = 0; i < 3; i++) {
                    try {
                        foreach (string name in _workingSettings.Keys) {
                            if (IsChanged(name)) {
                                return true;
                            }
                        }

                        return false;
                    } catch (Exception ex) {
                        _log.WriteError("UserSettingsAreDifferentFromCameraSettings: Exception: " + ex.Message);
                    }
                    Thread.Sleep(50);
                }

                return true;
            }
        }

        /// <summary>
        /// Settings files are named after the physical device: foundation and sub-foundation
        /// cameras use MyFoundation, and a channel uses its parent when DataManager finds it,
        /// otherwise the channel itself. For a camera named Lobby the path is the config folder
        /// followed by \Lobby.settings; a null name gives Camera.settings.
        /// </summary>
        public string SettingsFilePath {
            get {
                string cameraName;
                UICamera camera = Camera;
                if (camera.IsFoundation || camera.IsSubFoundation) {
                    camera = camera.MyFoundation;
                } else if (camera.IsChannel) {
                    UICamera foundationCamera = _dm.FindCamera(camera.ParentID);
                    if (foundationCamera != null) {
                        camera = foundationCamera;
                    }
                }
                if (camera.Name != null) {
                    cameraName = Util.GetRidOfCharactersForbiddenInFileName(camera.Name);
                } else {
                    cameraName = "Camera";
                }
                string path = Config.GetInstance().GetConfigFolder() + "\\" + cameraName + ".settings";
                return path;
            }
        }

        /// <summary>
        /// The setter replaces the list itself and accepts null; SaveEmailRecipients returns
        /// without doing anything while this is null.
        /// </summary>
        public List<UIEmailRecipient> ServerEmailRecipients {
            get {
                return _serverEmailRecipients;
            }
            set {
                _serverEmailRecipients = value;
            }
        }

        /// <summary>
        /// Same contract as ServerEmailRecipients: replaced wholesale, and a null list makes
        /// SaveNotificationServers return early.
        /// </summary>
        public List<UINotificationServerConfig> ServerNotificationServers {
            get {
                return _serverNotificationServers;
            }
            set {
                _serverNotificationServers = value;
            }
        }

        /// <summary>
        /// Reports false when no camera has been assigned, instead of dereferencing a null Camera.
        /// </summary>
        public bool IsSeawolf {
            get {
                if (Camera != null && Camera.IsSeawolf) {
                    return true;
                }
                return false;
            }
        }

        public bool WasParameterForced {
            get {
                return _wasParameterForced;
            }
            set {
                _wasParameterForced = value;
            }
        }

        /// <summary>
        /// Makes a copy of this manager with the same camera, settings and recipient lists.
        /// </summary>
        /// <returns></returns>
        public CameraSettingsManager Clone() {
            // Constructing the clone builds its own type map and runs ClearSettings, which resets
            // the static reboot flags shared by all managers. Assigning Camera then gives the
            // clone its own provider. Only the members copied below carry over; WasVideoReset,
            // UserWantsAutoDNS and WasParameterForced start with their defaults.
            CameraSettingsManager clone = new CameraSettingsManager();
            clone.Camera = _camera;
            clone.IsCameraMegapixel = IsCameraMegapixel;
            // The dictionaries are copied entry by entry into the clone's own dictionaries, so
            // later edits to one manager's working set do not show up in the other.
            foreach (string name in _settingTypeMap.Keys) {
                clone._settingTypeMap[name] = _settingTypeMap[name];
            }
            foreach (string name in _workingSettings.Keys) {
                clone._workingSettings[name] = _workingSettings[name];
            }
            foreach (string name in _serverSettings.Keys) {
                clone._serverSettings[name] = _serverSettings[name];
            }
            // The clone's constructor has already added the same exempt names; HashSet.Add ignores
            // duplicates, so this leaves the set unchanged in that case.
            foreach (string name in _exemptFromAutoToggle) {
                clone._exemptFromAutoToggle.Add(name);
            }
            // New lists are created, holding the same element objects as the originals; a null
            // list stays as the empty list that ClearSettings gave the clone.
            if (_serverEmailRecipients != null) {
                clone._serverEmailRecipients = new List<UIEmailRecipient>();
                foreach (UIEmailRecipient recipient in _serverEmailRecipients) {
                    clone._serverEmailRecipients.Add(recipient);
                }
            }
            if (_serverNotificationServers != null) {
                clone._serverNotificationServers = new List<UINotificationServerConfig>();
                foreach (UINotificationServerConfig server in _serverNotificationServers) {
                    clone._serverNotificationServers.Add(server);
                }
            }
            return clone;
        }

        /// <summary>
        /// Maps each known setting name to its SettingType code. Together with SuffixedName.Is, its
        /// keys decide which names count as defined settings for loading, pushing and change
        /// detection.
        /// </summary>
        Dictionary<string, int> _settingTypeMap = new Dictionary<string, int>();
        /// <summary>
        /// Names that Add marked as exempt from automatic toggling of Video.Encoder.Enabled; this
        /// class only stores them and answers IsSettingExempt.
        /// </summary>
        HashSet<string> _exemptFromAutoToggle = new HashSet<string>();
        /// <summary>
        /// The user's image of the camera: values edited in the UI, keyed by setting name.
        /// </summary>
        Dictionary<string, string> _workingSettings = new Dictionary<string, string>();
        /// <summary>
        /// Mirror of what the camera holds, filled when settings are read and updated after
        /// successful writes; IsChanged compares the working set against it.
        /// </summary>
        Dictionary<string, string> _serverSettings = new Dictionary<string, string>();

        /// <summary>
        /// Every camera write, factory reset and save below runs only while this is true.
        /// </summary>
        bool _real = true;
        /// <summary>
        /// Prefixes for the synthetic file entries that MakeSerializedSettings creates for email
        /// recipients and notification servers. GetSettingType does not report these names as
        /// missing definitions, and PushCameraSettingsArrayToCamera routes entries by these
        /// prefixes.
        /// </summary>
        string _baseRecipientSettingName = "Email.Recipient";
        string _baseNotificationServerSettingName = "NotificationServer";
        /// <summary>
        /// Groups read from a standalone camera. A video server reads only the first list below and
        /// a channel only the second, which uses Video.Encoder in place of Video.
        /// </summary>
        string[] _allGroupNames = new string[] {
            "System.Time",
            "Network",
            "Video",
            "PTZ",
            "Analytics",
            "Streaming",
            "Audio",
            "Alarm",
            "DVR",
            "Email"
        };
        string[] _videoServerGroupNames = new string[] {
            "System.Time",
            "Network",
            "Audio",
            "Alarm",
            "Email",
        };
        string[] _channelGroupNames = new string[] {
            "Video.Encoder",
            "PTZ",
            "Analytics",
            "Streaming",
            "DVR",
        };

        /// <summary>
        /// Builds the database of all the settings we might need to look at
        /// </summary>
        void InitSettingsMap() {
            // Add keeps only each definition's name and type; the default value passed to
            // TypedCameraSetting is not stored by this class.
            _settingTypeMap.Clear();

            Add(new TypedCameraSetting("System.Bootloader.Version", SettingType.String, ""));

            // Network.Address
            Add(new TypedCameraSetting("Network.Address.EnableDHCP", SettingType.Bool, "true"));
            Add(new TypedCameraSetting("Network.Address.StaticIP", SettingType.String, ""));
            Add(new TypedCameraSetting("Network.Address.StaticSubnet", SettingType.String, ""));
            Add(new TypedCameraSetting("Network.Address.DefaultRouter", SettingType.String, ""));
            Add(new TypedCameraSetting("Network.Address.DNSDHCP", SettingType.Bool, ""));
            Add(new TypedCameraSetting("Network.Address.PrimaryDNSServer", SettingType.String, ""));
            Add(new TypedCameraSetting("Network.Address.SecondaryDNSServer", SettingType.String, ""));
            Add(new TypedCameraSetting("Network.Address.HostNameDHCP", SettingType.Bool, ""));
            Add(new TypedCameraSetting("Network.Address.HostNameValue", SettingType.String, "TelviTec Server"));

            // Network.HTTP
            Add(new TypedCameraSetting("Network.HTTP.Port", SettingType.Integer, "80"));
            Add(new TypedCameraSetting("Network.HTTP.EnableHTTPS", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Network.HTTP.HTTPSPort", SettingType.Integer, "443"));
            Add(new TypedCameraSetting("Network.HTTP.Authentication", SettingType.Integer, "0"));

            Add(new TypedCameraSetting("Network.Control.Port", SettingType.Integer, "80"));

            // Network.RTSP
            Add(new TypedCameraSetting("Network.RTSP.Port", SettingType.Integer, "554"));

            // Network.AudioOutput
            Add(new TypedCameraSetting("Network.AudioOutput.Port", SettingType.Integer, "20022"));

            // Network.Firewall
            Add(new TypedCameraSetting("Network.Firewall.EnableIPFiltering", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Network.Firewall.AllowedIPAddresses", SettingType.String, ""));

            // Network.Webui
            Add(new TypedCameraSetting("Network.Webui.Anonymous.Enabled", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Network.Webui.Anonymous.Settings.Enabled", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Network.Webui.Anonymous.Advanced.Enabled", SettingType.Bool, "false"));

            // Email.Smtp
            Add(new TypedCameraSetting("Email.Smtp.Server", SettingType.String, ""));
            Add(new TypedCameraSetting("Email.Smtp.Port", SettingType.Integer, "25"));
            Add(new TypedCameraSetting("Email.Smtp.Username", SettingType.String, ""));
            Add(new TypedCameraSetting("Email.Smtp.Password", SettingType.String, ""));
            Add(new TypedCameraSetting("Email.Smtp.From", SettingType.String, ""));

            // Email
            Add(new TypedCameraSetting("Email.SubjectPrefix", SettingType.String, ""));
            Add(new TypedCameraSetting("Email.ReplyTo", SettingType.String, ""));

            // Email.External
            Add(new TypedCameraSetting("Email.External.Address", SettingType.String, ""));
            Add(new TypedCameraSetting("Email.External.HttpsPort", SettingType.Integer, "0"));
            
            Add(new TypedCameraSetting("Email.Enabled", SettingType.Bool, "true"));

            // Audio
            Add(new TypedCameraSetting("Audio.Input.Enable", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Audio.Output.Enable", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Audio.Input.Gain", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Audio.Output.Gain", SettingType.Integer, "0"));

            // DVR
            Add(new TypedCameraSetting("DVR.Record.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("DVR.Cleanup.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("DVR.Record.Hiq.Preframe", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("DVR.Record.Lowq.Preframe", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("DVR.Storage.SizeGB", SettingType.Integer, "0"));

            // Streaming
            Add(new TypedCameraSetting("Streaming.EnableMPEG4", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Streaming.ImageSize.Alarm", SettingType.Integer, "2"));
            Add(new TypedCameraSetting("Streaming.ImageSize.NonAlarm", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.ImageSize.Mobile", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.FrameRate.Alarm", SettingType.Integer, "15"));
            Add(new TypedCameraSetting("Streaming.FrameRate.NonAlarm", SettingType.Integer, "15"));
            Add(new TypedCameraSetting("Streaming.FrameRate.Mobile", SettingType.Integer, "15"));
            Add(new TypedCameraSetting("Streaming.BitRate.Alarm", SettingType.Integer, "1000"));
            Add(new TypedCameraSetting("Streaming.BitRate.NonAlarm", SettingType.Integer, "250"));
            Add(new TypedCameraSetting("Streaming.BitRate.Mobile", SettingType.Integer, "250"));
            Add(new TypedCameraSetting("Streaming.Profile.NonAlarm", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Profile.Alarm", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Jpeg.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Jpeg.ImageSize", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Jpeg.Periodic.FramePeriod", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Jpeg.Periodic.Quality", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Jpeg.Motion.FrameRate", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Jpeg.Motion.BitRate", SettingType.Integer, "0"));

            Add(new TypedCameraSetting("Streaming.Boxes", SettingType.Bool, "false"));

            // Video
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.CameraTitle.Text", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.CameraTitle.Location", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.DateTime.Enabled", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.DateTime.Location", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.DateTime.Format", SettingType.String, "1"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Standard", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Whitebalance.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Flip", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Daynight.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Blacklevels", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Exposure.Auto", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Binning.Enabled", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Framerate", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Framerate.Enabled", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Daynight.Threshold.In", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Daynight.Threshold.Out", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Daynight.Threshold.Minseparation", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Day.Exposure", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Day.Constrast", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Day.Sharpen", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Day.Smooth", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Day.Saturation", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Day.Brightness", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Exposure", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Constrast", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Sharpen", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Smooth", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Saturation", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Night.Brightness", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Iris.Auto", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Iris.Auto.Shutter.Target", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Gain", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Icvrhd.Basic.Gain.Limit", SettingType.Integer, "0"));

            Add(new TypedCameraSetting("Video.Pixim.Basic.Standard", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Pixim.Basic.Presets", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Basic.CameraTitle.Text", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Pixim.Basic.CameraTitle.Location", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Basic.Firmware.Version", SettingType.String, "0"));

            // "Video.Pixim.Advanced.Gain.Mode" doesn't exist in old firmwares. Treat all codes as exempt for this setting.
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Gain.Mode", SettingType.Integer, "1"), true);

            Add(new TypedCameraSetting("Video.Pixim.Advanced.Gain.Manual", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Gain.AGC.Mode", SettingType.Integer, "2"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.DayNight.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.DayNight.Night.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.DayNight.Gain.Boost", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.DayNight.Gain.Limit", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.DayNight.Gain.In.Threshold", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.DayNight.Gain.Out.Threshold", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Night.Mode.Gamma.Manual", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Night.Mode.Toe.Control", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.AutoIris.Type", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.AutoIris.DCGain", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.AutoIris.Threshold", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Detail.Boost.Enabled", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Range.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.NoiseReduction", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Resolution", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Sharpness.Bias", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Sharpness.Control", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Sharpness.Extend", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Shutter.Limit", SettingType.Integer, "1"));
            Add(new TypedCameraSetting("Video.Pixim.Advanced.Whitebalance.Mode", SettingType.Integer, "1"));

            // "Video.Encoder.Camera.Type" doesn't exist in old firmwares. Treat all codes as exempt for this setting.
            Add(new TypedCameraSetting("Video.Encoder.Camera.Type", SettingType.Integer, "0"), true);
            Add(new TypedCameraSetting("Video.Encoder.Standard", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Video.Encoder.DayNight.DayTime", SettingType.String, "0"));
            Add(new TypedCameraSetting("Video.Encoder.DayNight.NightTime", SettingType.String, "0"));

            // PTZ
            Add(new TypedCameraSetting("PTZ.Enabled", SettingType.Bool, "false"));
            // Registered as String, but GetSettingType reports Integer for this name on any camera
            // that is not PSIA2.
            Add(new TypedCameraSetting("PTZ.Protocol", SettingType.String, "0"));
            Add(new TypedCameraSetting("PTZ.BaudRate", SettingType.Integer, "2400"));
            Add(new TypedCameraSetting("PTZ.HomeTimeout", SettingType.Integer, "-1"));
            Add(new TypedCameraSetting("PTZ.HalfDuplex", SettingType.Bool, "false"));

            // Analytics
            Add(new TypedCameraSetting("Analytics.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.NoiseFiltering", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Analytics.Calibration", SettingType.Bool, "false"));
            Add(new TypedCameraSetting(COMPATIBILITY_ANALYTICS_INDOOR, SettingType.Bool, "false"));

            Add(new TypedCameraSetting("Analytics.Filter.Minwidth.Person", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Minheight.Person", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Maxwidth.Person", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Maxheight.Person", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Minwidth.Vehicle", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Minheight.Vehicle", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Maxwidth.Vehicle", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Maxheight.Vehicle", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Minwidth.Suspicious", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Minheight.Suspicious", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Maxwidth.Suspicious", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.Filter.Maxheight.Suspicious", SettingType.Integer, "0"));

            // System.Time
            Add(new TypedCameraSetting("System.Time.Timezone", SettingType.String, "EST"));
            Add(new TypedCameraSetting("System.Time.DateTime", SettingType.String, ""));
            Add(new TypedCameraSetting("System.Time.EnableNTP", SettingType.Bool, "true"));
            Add(new TypedCameraSetting("System.Time.EnableDHCPNTP", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("System.Time.NTPServer", SettingType.String, ""));

            // Alarm
            Add(new TypedCameraSetting("Alarm.Input1.ActiveMode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Alarm.Input1.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Alarm.Input1.Name", SettingType.String, ""));

            Add(new TypedCameraSetting("Alarm.Input2.ActiveMode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Alarm.Input2.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Alarm.Input2.Name", SettingType.String, ""));

            Add(new TypedCameraSetting("Alarm.Output1.ActiveMode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Alarm.Output1.Mode", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Alarm.Output1.Momentary.Duration", SettingType.Integer, "2000"));
            Add(new TypedCameraSetting("Alarm.Output1.Name", SettingType.String, ""));
            Add(new TypedCameraSetting("Alarm.Output1.ManualActivate.Enable", SettingType.Bool, "false"));
            // This unnumbered output name is a String, while the numbered
            // Alarm.Output1.ManualActivate.Enable above it is a Bool, so only the numbered one is
            // lower-cased by the indexer.
            Add(new TypedCameraSetting("Alarm.Output.ManualActivate.Enable", SettingType.String, ""));

            Add(new TypedCameraSetting("Audio.Enable", SettingType.String, ""));
            Add(new TypedCameraSetting("Audio.Output.Boost", SettingType.String, ""));

            Add(new TypedCameraSetting("DVR.RecordAudioOnAlarm", SettingType.Bool, "false"));
            // DVR.RetainNoLongerThan in old code; DVR.Cleanup.Retention in new code       
            Add(new TypedCameraSetting("DVR.Cleanup.Retention", SettingType.Integer, "0"));

            Add(new TypedCameraSetting("Streaming.Recording.Min.FrameRate", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Streaming.Recording.Min.BitRate", SettingType.Integer, "0"));

            //IP Cmaera settings
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.Model", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.Url", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.StreamOver", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.Width", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.Height", SettingType.String, ""));
            // Registered as String even though it holds "true" or "false", so the indexer stores
            // it exactly as given instead of lower-casing it.
            Add(new TypedCameraSetting("Video.Encoder.Enabled", SettingType.String, "false"));

            //IP Ptz support
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.PtzWebPort", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.PtzWebProtocol", SettingType.String, ""));
            Add(new TypedCameraSetting("Video.Encoder.IpCamera.UseIpCameraTime", SettingType.String, ""));
            Add(new TypedCameraSetting("PTZ.SerialId", SettingType.String, ""));

            Add(new TypedCameraSetting("Analytics.CalibrationLearningStop", SettingType.Bool, "false"));
            Add(new TypedCameraSetting("Analytics.CalibrationStatus", SettingType.Integer, "0"));
            Add(new TypedCameraSetting("Analytics.IsSupportingOutdoorHighSensitivity", SettingType.Bool, "false"));

            Add(new TypedCameraSetting("Network.RTSP.Authentication.Enabled", SettingType.Bool, "false"));
        }

        void Add(TypedCameraSetting settingDef) {
            // Plain registrations are not exempt from the automatic toggling of
            // Video.Encoder.Enabled.
            Add(settingDef, false);
        }

        /// <summary>
        /// Add a setting to the map.  Optionally mark the setting as exempt from automatic
        /// toggling of the Video.Encoder.Enabled setting.
        /// </summary>
        /// <param name="settingDef"></param>
        /// <param name="isExempt"></param>
        void Add(TypedCameraSetting settingDef, bool isExempt) {
            // Adding the same name again overwrites its type, and the later registration wins. An
            // exempt flag is only ever added here, never removed.
            String name = settingDef.Name;

            // Go ahead and put it in the map anyway, since we've got the setting type hardcoded
            // since we have to update all branches when this or a bundled setting changes.
            _settingTypeMap[name] = settingDef.Type;

            if (isExempt) {
                _exemptFromAutoToggle.Add(name);
            }
        }

        /// <summary>
        /// Reset all the working settings, including the ones we mailed out from the server.
        /// </summary>
        public void ClearSettings() {
            // The two recipient lists are replaced with new empty lists instead of being cleared,
            // so a list handed out earlier through a property keeps its contents.
            _workingSettings.Clear();
            _serverSettings.Clear();
            _serverEmailRecipients = new List<UIEmailRecipient>();
            _serverNotificationServers = new List<UINotificationServerConfig>();
            // Added as part of 3.1's motion support in which the flag is being set in this method
            // The issue is this method is being called too many times (as of now 4 times)
            // Because of which when we are warning the user abt the camera reboot it is not showing the messages
            // Fixed the issue by putting checks in user flow
            UserChangesRequireReboot = false;
            UserAbsolutelyMustReboot = false;
            UserWantsToReboot = false;
            UserWasAskedToReboot = false;
            UserWasToldAboutReboot = false;
        }

        /// <summary>
        /// switch the internal record of the camera, but clear settings
        /// </summary>
        /// <param name="camera"></param>
        public void OpenCamera(UICamera camera) {
            // Settings are cleared before the provider switches, so no values from the previous
            // camera can be compared with or sent to the new one.
            ClearSettings();
            Camera = camera;
        }


        public bool IsSettingExempt(String name) {
            // True only for names registered with isExempt; currently
            // Video.Pixim.Advanced.Gain.Mode and Video.Encoder.Camera.Type.
            return _exemptFromAutoToggle.Contains(name);
        }

        int GetSettingType(string name) {
            // Work around an incompatibility in the command string - shut up in non-ptz firmwares.
            if (name == "PTZ.Protocol") {
                if (Camera != null && !Camera.IsPsia2) {
                    return SettingType.Integer;
                }
            }

            // Any name that SuffixedName.Is accepts is typed as String before the map is
            // consulted, and IsDefinedSetting treats the same names as defined.
            if (SuffixedName.Is(name)) {
                return SettingType.String;
            }

            if (_settingTypeMap.ContainsKey(name)) {
                return _settingTypeMap[name];
            } else {
                // Syntetic settings don't have to be defined.
                if (!name.StartsWith(_baseRecipientSettingName) && !name.StartsWith(_baseNotificationServerSettingName)) {
                    Logger.Fail("Settings definition file does not contain setting " + name);
                }
                return 0;
            }
        }

        bool IsDefinedSetting(string settingName) {
            // A name is defined when SuffixedName.Is accepts it or the type map has it; loading,
            // pushing and IsChanged all skip names that fail this test.
            if (SuffixedName.Is(settingName)) {
                return true;
            }
            return _settingTypeMap.ContainsKey(settingName);
        }

        /// <summary>
        /// Find all the settings that are prefixed with a string from an array.
        /// </summary>
        /// <param name="prefixesSeparatedByComma"></param>
        /// <returns></returns>
        public List<string> GetListOfSettingNamesByPrefix(string prefixesSeparatedByComma) {
            // Get an array of prefixes and trim the whitespace on each one.
            // We assume we are dealing with smallish arrays and small strings, so
            // creating garbage for once and for all is ok.
            string[] seps = prefixesSeparatedByComma.Split(new char[] { ',' });
            // Trimming lets callers write spaces after commas: "Audio, DVR" gives the prefixes
            // Audio and DVR.
            for (int i = 0; i < seps.Length; i++) {
                seps[i] = seps[i].Trim();
            }

            // Now find settings whose names start with the above prefixes
            List<string> names = new List<string>();
            // Matching is a plain StartsWith, and each name is added at most once because the
            // inner loop stops at its first match. With prefixes Audio and DVR the result includes
            // Audio.Input.Enable, Audio.Enable and DVR.RecordAudioOnAlarm; a prefix Video would
            // match Video.Encoder names as well. The order follows the map's enumeration.
            foreach (string name in _settingTypeMap.Keys) {
                // Check if any of the prefixes match.
                foreach (string pref in seps) {
                    if (name.StartsWith(pref)) {
                        names.Add(name);
                        break;
                    }
                }
            }
            return names;
        }

        public bool Contains(string settingName) {
            // Checks the working set only; a name read from the camera is also in the working set
            // unless loading skipped it.
            return _workingSettings.ContainsKey(settingName);
        }

        public bool ServerSettingsContains(string settingName) {
            return _serverSettings.ContainsKey(settingName);
        }

        /// <summary>
        /// Returns the empty string when the camera value was never read, so a caller cannot tell a
        /// missing value from an empty one.
        /// </summary>
        public string GetServerSetting(string settingName) {
            if (ServerSettingsContains(settingName)) {
                return _serverSettings[settingName];
            }
            return "";
        }

        public void ResetToCameraValue(string settingName) {
            // The value goes back through the indexer, so a Bool is lower-cased and the provider
            // gets Feedback. A null or empty name, or one never read from the camera, leaves
            // everything unchanged.
            if (!String.IsNullOrEmpty(settingName) && _serverSettings.ContainsKey(settingName)) {
                string value = _serverSettings[settingName];
                _log.WriteVerbose("ResetToCameraValue: set setting: {0} to camera value: {1}", settingName, protectValue(settingName, value));
                this[settingName] = value;
            }
        }

        /// <summary>
        /// Restores all camera's settings to factory default.
        /// </summary>
        /// <param name="err"></param>
        /// <returns> true, if no problems </returns>
        public bool ResetToDefault(out CyvitixError err) {
            bool ret = false;
            String camName = "";
            err = null;
            // While _real is false nothing is sent and the result is false with err still null.
            if (_real) {
                try {
                    camName = Camera.Name;
                    _log.WriteInfo("ResetToDefaut for camera {0}", camName);
                    // Any exception other than CyvitixException propagates to the caller, because
                    // only CyvitixException is caught below.
                    _provider.RestoreFactoryCameraSettings();

                    // If we are dealing with a standalone camera, we must also reset the imager.
                    // When we are dealing with video servers, the imager has already been reset as part of
                    // the camera settings reset operation.
                    if (!Camera.IsVideoServer) {
                        _log.WriteInfo("ResetToDefaut: reset imager for camera {0}", camName);
                        _provider.RestoreFactoryCameraImagerSettings();
                    }

                    ret = true;
                } catch (CyvitixException ex) {
                    string errorDesc = camName + " - " + ex.Message;
                    _log.WriteError("ResetToDefaut failed for camera {0}", errorDesc);
                    err = new CyvitixError("ErrCameraSettingsWrite", errorDesc);
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Restores just imager settings to factory defaults.
        /// </summary>
        /// <param name="err"></param>
        /// <returns> true, if no problems </returns>
        public bool ResetImagerToDefault(out CyvitixError err) {
            bool ret = false;
            String camName = "";
            err = null;
            if (_real) {
                try {
                    camName = Camera.Name;

                    // On success WasVideoReset is raised until Save or SaveImager clears it; on a
                    // caught failure the flag and the result stay false.
                    _provider.RestoreFactoryCameraImagerSettings();
                    ret = true;
                    
                    WasVideoReset = true;
                } catch (CyvitixException ex) {
                    string errorDesc = camName + " - " + ex.Message;
                    _log.WriteError("ResetToDefaut failed for camera {0}", errorDesc);
                    err = new CyvitixError("ErrCameraSettingsWrite", errorDesc);
                }
            }
            return ret;
        }

        /// <summary>
        /// Load all the camera settings
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool LoadAllSettingsFromCamera(out CyvitixError err) {
            string[] settingGroups;

            // Video servers read only server-wide groups, channels only per-channel groups, and
            // any other camera reads every group. No settings are excluded.
            if (Camera.IsVideoServer) {
                settingGroups = _videoServerGroupNames;
            } else if (Camera.IsChannel) {
                settingGroups = _channelGroupNames;
            } else {
                //a standalone camera
                settingGroups = _allGroupNames;
            }

            return LoadSettingsFromCamera(settingGroups, null, out err);
        }

        public bool LoadSettingsFromCamera(string[] settingsGroups, List<string> excludedSettingsList, out CyvitixError err) {
            ServerTypedNamedValue[] settings = null;
            String text = "";
            // Joins the group names for the log line only; for example {"Network", "Audio"} gives
            // "Network, Audio".
            for (int i = 0; i < settingsGroups.Length; i++) {
                if (text != "") {
                    text += ", ";
                }
                text += settingsGroups[i];
            }
            try {
                _log.WriteVerbose("Reading settings from camera {0} : {1}", Camera.NameForLog, text);
                // The provider can replace the requested group names. The resulting names are read
                // one request per group, appended into a single array that starts as null, and are
                // also the names later announced through EventSettingsGroupLoaded.
                settingsGroups = _provider.CollapseGroupNames(settingsGroups);
                foreach (String settingGroup in settingsGroups) {
                    ServerTypedNamedValue[] groupSettings = _provider.GetCameraSettings(new String[] { settingGroup });
                    settings = MiscUtils.ConcatenateArrays(settings, groupSettings);
                }
                LoadSettingsFromCameraSettings(settings, excludedSettingsList);
                err = null;
                if (settingsGroups != null) {
                    foreach (String settingGroup in settingsGroups) {
                        EventsHelper.Fire<String>(EventSettingsGroupLoaded, settingGroup);
                    }
                }
                return true;
            } catch (CyvitixException ex) {
                err = new CyvitixError("ErrCameraSettingsRead", Camera.Name);
                err.SetInnerError(ex.Error);
                return false;
            }
        }

        public static string ReadOneSettingFromCamera(UICamera camera, string settingName)
        {
            // OpenCamera, and the constructor before it, call ClearSettings, which resets the
            // static reboot flags shared by every manager. The flags are saved before the
            // temporary manager is made and restored afterwards, so reading one value does not
            // wipe the reboot state of the settings being edited.
            string value = "";
            bool changesRequireReboot = UserChangesRequireReboot;
            bool absolutelyMustReboot = UserAbsolutelyMustReboot;
            bool wantsToReboot = UserWantsToReboot;
            bool wasAskedToReboot = UserWasAskedToReboot;
            bool wasToldAboutReboot = UserWasToldAboutReboot;
            CameraSettingsManager csm = new CameraSettingsManager();
            csm.OpenCamera(camera);
            UserChangesRequireReboot = changesRequireReboot;
            UserAbsolutelyMustReboot = absolutelyMustReboot;
            UserWantsToReboot = wantsToReboot;
            UserWasAskedToReboot = wasAskedToReboot;
            UserWasToldAboutReboot = wasToldAboutReboot;
            value = csm.ReadOneSettingFromCamera(settingName);
            return value;
        }

        /// <summary>
        /// Provider exceptions are logged and swallowed, which gives an empty string. With exactly
        /// one result its value is used whatever its name, with null read as the empty string; with
        /// several, the first result whose name matches is used, and if none matches the value
        /// stays empty.
        /// </summary>
        public String ReadOneSettingFromCamera(String settingName, bool updateStorage = false) {
            String settingValue = "";
            string[] settingNamesArray = { settingName };
            ServerTypedNamedValue[] settings = null;
            _log.WriteVerbose("Reading one setting from camera {0}, setting name: {1}", Camera.NameForLog, settingName);
            try {
                settings = _provider.GetCameraSettings(settingNamesArray);
            } catch (System.Exception e) {
                _log.WriteError("ReadOneSettingFromCamera: exception: " + e.Message);
            }
            if (settings != null) {
                if (settings.Length == 1) {
                    ServerTypedNamedValue setting = settings[0];
                    if (setting != null) {
                        settingValue = setting.value;
                        if (settingValue == null) {
                            settingValue = "";
                        }
                    }
                } else if (settings.Length > 1) {
                    for (int i = 0; i < settings.Length; i++) {
                        if (settings[i].name == settingName) {
                            settingValue = settings[i].value;
                            break;
                        }
                    }
                }
            }

            // With updateStorage, the value read is written to the camera mirror and through the
            // indexer to the working set, so IsChanged sees the two agree. Nothing is stored when
            // the provider call failed.
            if (updateStorage && settings != null) {
                this[settingName] = _serverSettings[settingName] = settingValue;
            }
            return settingValue;
        }

        //Camera settings getters
        void LoadSettingsFromCameraSettings(ServerTypedNamedValue[] settings, List<string> excludedSettingsList) {
            // We used to clear _serverSettings, but it is easier to just rewrite it.
            _log.WriteVerbose("LOAD SETTINGS FROM CAMERA");
            // Only defined settings that are not in excludedSettingsList are taken.
            // _serverSettings is not cleared first, so entries from earlier reads stay and are
            // overwritten only when the camera returns the same name again.
            if (settings != null) {
                foreach (ServerTypedNamedValue setting in settings) {
                    if (IsDefinedSetting(setting.name)) {
                        if (excludedSettingsList == null || !excludedSettingsList.Contains(setting.name)) {
                            // For the time being, do not overwrite the client settings for the common settings.
                            if (!_commonSettingsAlreadyChanged.Contains(setting.name)) {
                                // The chained assignment stores the camera value in the mirror
                                // and, through the indexer, in the working set, which also sends
                                // provider Feedback. Names in the static
                                // CommonSettingsAlreadyChanged list are skipped, so edits the user
                                // made for all cameras stay in place.
                                this[setting.name] = _serverSettings[setting.name] = setting.value;
                            }
                        }
                    }
                }
            }
            logSettingsDictionary("Load Settings From Camera", _serverSettings);
        }

        public void LoadEmailRecipientsFromCamera(bool force = false) {
            // Channels return at once and keep their current list.
            if (Camera.IsChannel) {
                return; //Channels do not have email recipients  
            }
            // The camera is queried only when forced or when no recipients are held yet; a null
            // answer becomes an empty list, so the field never ends up null here.
            if (force || _serverEmailRecipients == null || _serverEmailRecipients.Count == 0) {
                _serverEmailRecipients = _provider.GetCameraEmailRecipients();
                if (_serverEmailRecipients == null) {
                    _serverEmailRecipients = new List<UIEmailRecipient>();
                }
            }
        }

        public void LoadNotificationServersFromCamera(bool force = false, bool skipUnselectable = false) {
            if (Camera.IsChannel) {
                return; //Channels do not have  notification servers
            }
            // Refetches only when forced or when the list is null or empty. With skipUnselectable,
            // servers whose IsSelectable is false are dropped; a null answer becomes an empty
            // list.
            if (force || _serverNotificationServers == null || _serverNotificationServers.Count == 0) {
                _serverNotificationServers = _provider.GetCameraNotificationServers();
                if (_serverNotificationServers != null) {
                    if (skipUnselectable) {
                        List<UINotificationServerConfig> selectableServers = new List<UINotificationServerConfig>();
                        foreach (UINotificationServerConfig serverConfig in _serverNotificationServers) {
                            if (serverConfig.IsSelectable) {
                                selectableServers.Add(serverConfig);
                            }
                        }
                        _serverNotificationServers = selectableServers;
                    }
                }
                if (_serverNotificationServers == null) {
                    _serverNotificationServers = new List<UINotificationServerConfig>();
                }
            }
        }

        /// <summary>
        /// Serialize and write the settings to a file
        /// </summary>
        public void SaveToFile(string filePath) {
            // The root name "CameraSettings" is the one TransferFromFileToCamera passes to
            // DeSerialize, so the two must match for a saved file to be read back.
            List<CameraSetting> settingsList = MakeSerializedSettings();

            ObjectSerializer<CameraSetting[]>.Serialize(settingsList.ToArray(), "CameraSettings", filePath);
        }
        
        public List<CameraSetting> MakeSerializedSettings() {
            List<CameraSetting> settingsList = new List<CameraSetting>();
            CameraSetting setting;
            foreach (string name in _workingSettings.Keys) {
                // Values are read through the indexer, so a name present in the working set gives
                // its stored value, including Bool values already lower-cased.
                string val = this[name];
                // A null String value is written as the text "null";
                // PushCameraSettingsArrayToCamera turns that marker back into an empty string.
                if ((GetSettingType(name) == SettingType.String) && (val == null)) {
                    val = "null";
                }

                setting = new CameraSetting(name, val);
                settingsList.Add(setting);
            }

            // Sorting uses CameraSetting's own ordering and covers only the plain settings; the
            // recipient and notification-server entries are appended afterwards in list order.
            settingsList.Sort();

            // Add recepients and notification servers to the list, without sorting, as we consider them a group
            int i = 0;
            if (_serverEmailRecipients != null) {
                foreach (UIEmailRecipient recipient in _serverEmailRecipients) {
                    if (!recipient.IsEmpty) {
                        string val = Util.SerializeObjectToXmlString(recipient);
                        if (val != "") {
                            // At most seven non-empty recipients are written, named
                            // Email.Recipient0 to Email.Recipient6. The counter advances only when
                            // an entry is actually added, so a recipient that serializes to an
                            // empty string does not use a number.
                            if (i < 7) {
                                setting = new CameraSetting(_baseRecipientSettingName + i.ToString(), val);
                                i++;
                                settingsList.Add(setting);
                            }
                        }
                    }
                }
            }

            // Notification servers have a limit specific to each type
            int ftpCnt = 0;
            int nonFtpCnt = 0;

            if (_serverNotificationServers != null) {
                foreach (UINotificationServerConfig server in _serverNotificationServers) {
                    if (!server.IsEmpty) {
                        // Unselectable servers are left out, and at most three FTP and three
                        // non-FTP servers are written. A slot is counted before serializing, so a
                        // server that serializes to an empty string still uses one of the three.
                        if (!server.IsSelectable) {
                            continue;
                        }

                        if (server.IsFtpServer) {
                            if (ftpCnt >= 3) {
                                continue;
                            }
                            ftpCnt++;
                        } else {
                            if (nonFtpCnt >= 3) {
                                continue;
                            }
                            nonFtpCnt++;
                        }
                        string val = Util.SerializeObjectToXmlString(server);
                        if (val != "") {
                            setting = new CameraSetting(_baseNotificationServerSettingName + i.ToString(), val);
                            settingsList.Add(setting);
                        }
                    }
                }
            }

            return settingsList;
        }

        /// <summary>
        /// Deserialize the settings from a file and push them to the camera
        /// </summary>
        public bool TransferFromFileToCamera(string filePath) {
            // Returns false when the file cannot be deserialized and also when pushing throws any
            // exception, so the caller gets no error detail either way.
            CameraSetting[] settings = ObjectSerializer<CameraSetting[]>.DeSerialize("CameraSettings", filePath);

            if (settings == null) {
                return false;
            }

            try {
                PushCameraSettingsArrayToCamera(settings);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        public void PushCameraSettingsArrayToCamera(CameraSetting[] settingsIn) {
            ServerTypedNamedValue setting;
            List<ServerTypedNamedValue> settings = new List<ServerTypedNamedValue>();
            List<CameraSetting> emailRecipients = new List<CameraSetting>();
            List<UIEmailRecipient> vettedEmailRecipients = new List<UIEmailRecipient>();
            List<CameraSetting> notificationServers = new List<CameraSetting>();
            List<UINotificationServerConfig> vettedNotificationServers = new List<UINotificationServerConfig>();
            bool firewallEnableIPFiltering = false;
            string addressList = "";
            foreach (CameraSetting settingIn in settingsIn) {
                // Files written with the older retention name are mapped to DVR.Cleanup.Retention,
                // so they still match the type map.
                if (settingIn.Name == "DVR.RetainNoLongerThan") {
                    settingIn.Name = "DVR.Cleanup.Retention";
                }
                if (IsDefinedSetting(settingIn.Name)) {
                    // Part of the normal setting triad
                    setting = new ServerTypedNamedValue();
                    setting.name = settingIn.Name;
                    // Do not try to send a few properties that may be read-only
                    if ((setting.name == "System.Time.DateTime") ||
                         (setting.name == "DVR.Storage.SizeGB") ||
                         (setting.name == "Network.Address.EnableDHCP") ||
                         (setting.name == "Network.Address.StaticIP") ||
                         (setting.name == "Network.Address.HostNameDHCP") ||
                         (setting.name == "Network.Address.HostNameValue")
                        ) {
                        continue;
                    }
                    // Only the text "true" in any letter case turns filtering on. The
                    // EnableIPFiltering entry itself is still sent with the other settings.
                    if (settingIn.Name == "Network.Firewall.EnableIPFiltering") {
                        if (settingIn.Value.ToLower() == "true") {
                            firewallEnableIPFiltering = true;
                        }
                    }
                    // The address list is held back here and sent below only when filtering is
                    // enabled; with filtering off the list from the file is not sent at all.
                    if (settingIn.Name == "Network.Firewall.AllowedIPAddresses") {
                        addressList = settingIn.Value;
                        continue;
                    }
                    //Ignore setting 'Video.Encoder.Camera.Type' for megapixel cameras
                    if (Camera.IsMegapixel && (setting.name == "Video.Encoder.Camera.Type")) {
                        continue;
                    }

                    setting.type = GetSettingType(settingIn.Name);
                    
                    string val = settingIn.Value;
                    // Turns the "null" marker written by MakeSerializedSettings back into an empty
                    // string for String settings.
                    if ((setting.type == SettingType.String) && (val == "null")) {
                        val = "";
                    }
                    setting.value = val;
                    settings.Add(setting);
                } else if (settingIn.Name.StartsWith(_baseRecipientSettingName)) {
                    emailRecipients.Add(settingIn);
                } else if (settingIn.Name.StartsWith(_baseNotificationServerSettingName)) {
                    notificationServers.Add(settingIn);
                }
            }

            // This machine's local address is added to the allowed list when missing, so turning
            // filtering on does not cut this client off. For example, with the list "A,B," and
            // local address C the trailing comma is trimmed and the result is "A,B,C"; an empty
            // list becomes just "C". Channels do not get the firewall setting.
            if (firewallEnableIPFiltering) {
                string myportWstr = TelviTec.FusionView.Utilities.MiscUtils.GetLocalIPAddress();
                string[] addresses = addressList.Split(',');
                bool found = false;
                foreach (string address in addresses) {
                    if (address == myportWstr) {
                        found = true;
                        break;
                    }
                }
                if (!found) {

                    addressList = addressList.TrimEnd(',');
                    if (addressList.Length > 0) {
                        addressList += ",";
                    }
                    addressList += myportWstr;
                }

                if (!Camera.IsChannel) {
                    setting = new ServerTypedNamedValue();
                    setting.name = "Network.Firewall.AllowedIPAddresses";
                    setting.value = addressList;
                    setting.type = GetSettingType(setting.name);
                    settings.Add(setting);
                }

            }

            try {
                logSettings("TransferFromFileToCamera " + Camera.ID.ToStringShort(), settings);

                // For a non-channel camera every email recipient and notification server is
                // deleted on the device and the local lists are cleared before the file's entries
                // are deserialized; entries that fail to deserialize are dropped.
                if (!Camera.IsChannel) {
                    _log.WriteInfo("Email Recipients");
                    _provider.DeleteAllCameraEmailRecipients(Camera.ID);
                    if (ServerEmailRecipients != null) {
                        ServerEmailRecipients.Clear();
                    }
                    foreach (CameraSetting emailRecipient in emailRecipients) {
                        _log.WriteInfo("  {0}: {1}", emailRecipient.Name, protectValue(emailRecipient.Name, emailRecipient.Value));
                        UIEmailRecipient recipient = Util.DeserializeObjectFromXmlString(emailRecipient.Value, typeof(UIEmailRecipient)) as UIEmailRecipient;
                        if (recipient != null) {
                            vettedEmailRecipients.Add(recipient);
                        }
                    }

                    _log.WriteInfo("Notification Servers");
                    _provider.DeleteAllCameraNotificationServers(Camera.ID);
                    if (ServerNotificationServers != null) {
                        ServerNotificationServers.Clear();
                    }
                    foreach (CameraSetting notificationServer in notificationServers) {
                        _log.WriteInfo("  {0}: {1}", notificationServer.Name, protectValue(notificationServer.Name, notificationServer.Value));
                        UINotificationServerConfig server = Util.DeserializeObjectFromXmlString(notificationServer.Value, typeof(UINotificationServerConfig)) as UINotificationServerConfig;
                        if (server != null) {
                            vettedNotificationServers.Add(server);
                        }
                    }
                }

                if (_real) {
                    // The pushed values are copied into the working set before the send. Because
                    // the local recipient and server lists were just cleared for a non-channel
                    // camera, SaveEmailRecipients and SaveNotificationServers then add every
                    // vetted entry as new. SaveAsync finally asks the camera to store the result.
                    settingsListToDictionary(settings, _workingSettings);

                    _provider.SetCameraSettings(settings.ToArray(), _workingSettings);

                    SaveEmailRecipients(vettedEmailRecipients);
                    SaveNotificationServers(vettedNotificationServers);

                    SaveAsync();
                }
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Push settings to camera
        /// </summary>
        /// <param name="settingNames">settings that will be applied</param>
        /// <returns></returns>
        public bool ApplyChanges(IEnumerable<String> settingNames = null, bool force = false, bool allowThrowException = false) {
            //Push to camera
            ServerTypedNamedValue setting;
            List<ServerTypedNamedValue> settings = new List<ServerTypedNamedValue>();
            // With no explicit names every working setting is considered; force sends them whether
            // or not they differ from the camera values.
            IEnumerable<String> iterOverNames = settingNames != null ? settingNames : _workingSettings.Keys;
            foreach (string name in iterOverNames) {
                if (force || IsChanged(name)) {
                    setting = new ServerTypedNamedValue();
                    setting.name = name;
                    setting.type = GetSettingType(name);
                    setting.value = this[name];
                    // A null String value is sent as an empty string instead of null.
                    if ((setting.type == SettingType.String) && (setting.value == null)) {
                        setting.value = "";
                    }
                    settings.Add(setting);
                }
            }

            if (settings.Count > 0) {
                try {
                    logSettings("ApplyChanges to camera " + Camera.ID.ToStringShort(), settings);
                    if (_real) {
                        _log.WriteInfo("CameraSettingsManager:ApplyChanges:SetCameraSettings");
                        _provider.SetCameraSettings(settings.ToArray(), _workingSettings);  // servers call set function synchronously
                        // After a successful send the mirror is set for every iterated name, not
                        // only the ones that were sent, so IsChanged reports them as equal
                        // afterwards.
                        foreach (string name in iterOverNames) {
                            _serverSettings[name] = this[name];
                        }
                    }
                } catch (CyvitixException ex) {
                    // If in anonymous mode, this exception is thrown after successfully applying and reboot happens
                    if (UserAbsolutelyMustReboot) {
                        string msg = "";
                        //look at the message for "The remote server returned an error: (504) Gateway Timeout."
                        //This is how we find out if the connection is lost after we rebooted the camera.
                        if (ex.Message == "The remote server returned an error: (504) Gateway Timeout.") {
                            msg = ex.Message;
                        } else if (ex.Error != null && ex.Error.ErrorDescriptionForLogOnly != null) {
                            if (ex.Error.ErrorDescriptionForLogOnly.Contains("responseCode=504")) {
                                msg = ex.Error.ErrorDescriptionForLogOnly;
                            }
                        }
                        if (!String.IsNullOrEmpty(msg)) {
                            _log.WriteError("CameraSettingsManager:ApplyChanges:Error ignored: {0}", msg);
                            return true;
                        }
                    }
                    // Other failures either go to the caller or are shown to the user with a false
                    // result, depending on allowThrowException.
                    if (allowThrowException) {
                        throw ex;
                    } else {
                        showSetError(Camera, ex);
                        return false;
                    }
                }
                return true;
            }
            // False also means nothing was sent because no setting differed, so a caller cannot
            // tell this case from a failure by the return value alone.
            return false;
        }

        /// <summary>
        /// This method to save a single parameter asynchronously without allowing the user to
        /// change windows until the setting is saved. If a user is doing heavy I/O at this time
        /// the event can get lost
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public bool SetSingleParameter(string settingName) {
            ServerTypedNamedValue[] settings;
            // Sends only when IsChanged is true, which requires the name to be defined and present
            // in both dictionaries. The mirror is set to the working value before the provider
            // call. Returns false when nothing changed, when _real is false or when the send
            // fails.
            if (IsChanged(settingName)) {
                settings = new ServerTypedNamedValue[1];
                settings[0] = new ServerTypedNamedValue();
                settings[0].name = settingName;
                settings[0].type = GetSettingType(settingName);
                settings[0].value = _serverSettings[settingName] = this[settingName];
                try {
                    if (_real) {
                        _log.WriteInfo("Sent setting to camera {0} - {1}: {2}", Camera.Name, settingName, protectValue(settingName, settings[0].value));
                        _provider.SetCameraSettings(settings, _workingSettings);
                        WasParameterForced = true;
                        return true;
                    }
                } catch (CyvitixException ex) {
                    showSetError(Camera, ex);
                }
            }
            return false;
        }

        /// <summary>
        /// For setting more than one parameter at once - used by Echo to turn on streaming after
        /// the camera has booted up.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        public void ImposeSetting(string settingName, string settingValue) {
            // Writes both dictionaries directly, so IsChanged reports no difference, no Bool
            // lower-casing is applied and no provider Feedback is sent.
            _workingSettings[settingName] = settingValue;
            _serverSettings[settingName] = settingValue;
        }

        /// <summary>
        /// Tell camera to save the settings to non-volatile memory
        /// </summary>
        /// <returns></returns>
        public CyvitixError Save() {
            // Returns null on success. Only this exception type is turned into an
            // ErrCameraSettingsSave error; others escape to the caller.
            CyvitixError err = null;
            try {
                _log.WriteVerbose("Save CameraSettings for {0}: SaveCameraSettings started", Camera.ID.ToStringShort());
                _provider.SaveCameraSettings();  //this is synchronouse call
                _log.WriteVerbose("Save CameraSettings for {0}: came back", Camera.ID.ToStringShort());
                WasVideoReset = false;//If controls were cancelled we went back to original values
            } catch (CyvitixException ex) {
                err = new CyvitixError("ErrCameraSettingsSave", Camera.Name);
                // Only CyvitixException becomes an error result. Any other exception propagates to
                // the caller.
                err.InnerErrorDescription = ex.Error.ErrorDescription;
                //Currently, if the saving of the settings of one camera is not successful, we do not give up on others
            }
            return err;
        }

        public void SaveAsync() {
            // Saving needs a camera, which is asserted before anything is logged or sent.
            Logger.Assert(Camera != null);
            CyvitixError err = null;
            _log.WriteInfo("Save Settings to Camera: {0}, id = {1}", Camera.Name, Camera.ID.ToStringShort());
            if (_real) {
                // On the GUI thread the save runs on a worker thread behind a progress message so
                // the window stays responsive. On any other thread it runs inline, and a failure
                // is rethrown as a plain Exception carrying the full error description.
                bool isInGui = Util.IsInGuiThread;
                if (isInGui) {
                    InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...");
                    
                    string progrMsg = "SavingSettings";
                    //max 100 sec
                    int timeoutMs = 100000;
                    // Both lambdas capture err: the worker stores the Save result in it, and the
                    // completion handler on the GUI side shows it.
                    GenericEventHandler gehf = () => {
                        _log.WriteVerbose("CameraSettingsSave: Thread started");
                        //Give enough time for the type of InfoMessageShow to take effect
                        Thread.Sleep(500);
                        err = Save();
                    };
                    // The completion handler closes the progress message first. A
                    // ThreadAbortException is reported as a timeout; any other exception replaces
                    // err with a save error built from its message.
                    GenericEventHandler<Exception> gehfComplet = (ex) => {
                        InfoMessageWindow.CloseMessage();
                        _log.WriteVerbose("CameraSettingsSave: back in GUI");
                        if (ex is ThreadAbortException) {
                            CyvitixMessageBox.ShowError("OperationTimedOut");
                        } else if (ex != null) {
                            err = new CyvitixError("ErrCameraSettingsSave", Camera.Name);
                            err.InnerErrorDescription = UIText.Format("ErrCameraSettingsSave", ex.Message);
                        }
                        if (err != null) {
                            CyvitixMessageBox.Show(err);
                        }
                    };
                    // The worker runs at below-normal priority with a limit of 100000 ms, which is
                    // 100 seconds.
                    MiscUtils.DoThread(progrMsg, timeoutMs, gehf, gehfComplet, ThreadPriority.BelowNormal);
                } else {
                    err = Save();
                    if (err != null) {
                        throw new Exception(err.FullErrorDescription);
                    }
                }
            }
        }

        /// <summary>
        /// this is trivial anyway for now
        /// </summary>
        public void SaveImager() {
            // Unlike Save, there is no try block here, so any provider exception goes straight to
            // the caller and WasVideoReset stays set.
            if (_real) {
                _log.WriteInfo("Save Imager settings to Camera: {0}, id = {1}", Camera.Name, Camera.ID.ToStringShort());
                _provider.SaveCameraImagerSettings();  //this is synchronous call
                WasVideoReset = false;//If controls were cancelled we went back to original values
            }
        }

        public bool IsChanged(string settingName) {
            // A difference counts only for a defined name present in both dictionaries; a name
            // that was never read from the camera is never reported as changed. Null on either
            // side is treated as the empty string, so a null camera value and an empty working
            // value are equal.
            if (!IsDefinedSetting(settingName)) {
                return false;
            }
            // Old code forgave the disparity if the server did not have any settings, and compared
            // the setting value to the empty string.  No longer required, as we now always get the 
            // server settings initially.
            bool isInWorkingSettings = Contains(settingName);
            bool isInServerSettings = ServerSettingsContains(settingName);
            if (isInWorkingSettings) {
                if (isInServerSettings) {
                    string serverSetting = _serverSettings[settingName];
                    string workingSetting = this[settingName];
                    if (serverSetting == null) {
                        serverSetting = "";
                    }
                    if (workingSetting == null) {
                        workingSetting = "";
                    }
                    if (serverSetting != workingSetting) {
                        _log.WriteVerbose("Different {0}: on Camera: '{1}', in View: '{2}'"
                            , settingName, protectValue(settingName, serverSetting), protectValue(settingName, workingSetting));
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsPeriodicJpeg() {
            bool isJpeg = false;
            // Periodic JPEG mode is the exact string "1"; an absent setting reads as the empty
            // string and gives false.
            if (this["Streaming.Jpeg.Mode"] == "1") {
                isJpeg = true;
            }
            return isJpeg;
        }

        /// <summary>
        /// This is to check setting name
        /// </summary>
        /// <returns></returns>
        public string GetJpegResolutionSettingName() {
            string jpegResolutionSettingName = "Streaming.Jpeg.ImageSize";
            // Picks whichever name the camera actually uses: if the working value of
            // Streaming.Jpeg.ImageSize is empty or missing, the older Streaming.ImageSize.Mobile
            // name is returned. The two getters below apply the same rule to frame rate and bit
            // rate.
            if (String.IsNullOrEmpty(this[jpegResolutionSettingName])) {//for old SW
                jpegResolutionSettingName = CameraSettingsManager.OldNames.STREAMING_IMAGESIZE_MOBILE;
            }
            return jpegResolutionSettingName;
        }
        public string GetJpegFramerateSettingName() {
            string jpegFramerateSettingName = "Streaming.Jpeg.Motion.FrameRate";
            if (String.IsNullOrEmpty(this[jpegFramerateSettingName])) {//for old SW
                jpegFramerateSettingName = CameraSettingsManager.OldNames.STREAMING_FRAMERATE_MOBILE;
            }
            return jpegFramerateSettingName;
        }
        public string GetJpegBitrateSettingName() {
            string jpegBitrateSettingName = "Streaming.Jpeg.Motion.BitRate";
            if (String.IsNullOrEmpty(this[jpegBitrateSettingName])) {//for old SW
                jpegBitrateSettingName = CameraSettingsManager.OldNames.STREAMING_BITRATE_MOBILE;
            }
            return jpegBitrateSettingName;
        }

        public bool ConvertToBoolean(string settingName, out bool boolValue) {
            boolValue = false;
            // The indexer never returns null, so this check does not fire for names missing from
            // the working set; those read as empty and fail conversion below.
            string settingValue = this[settingName];
            if (settingValue == null) {
                return false;
            }
            // Bool settings are parsed as text: "true" gives true, while "" or "1" throw and give
            // false with a false result. Integer settings go through int conversion, so "0" gives
            // false and any other integer, such as "2", gives true. Settings of other types return
            // false.
            if (GetSettingType(settingName) == SettingType.Bool) {
                try {
                    boolValue = Convert.ToBoolean(settingValue);
                } catch {
                    boolValue = false;
                    return false;
                }
                return true;
            }
            int i;
            if (GetSettingType(settingName) == SettingType.Integer) {
                if (MiscUtils.ConvertTextToInt32(settingValue, out i)) {
                    boolValue = Convert.ToBoolean(i);
                    return true;
                }
                return false;
            }
            return false;
        }

        public void SetValueFromBoolean(string settingName, bool boolValue) {
            // Bool settings store "True" or "False", which the indexer lower-cases; Integer
            // settings store "1" or "0". Other types are left untouched.
            if (GetSettingType(settingName) == SettingType.Bool) {
                this[settingName] = boolValue.ToString();
                return;
            }
            if (GetSettingType(settingName) == SettingType.Integer) {
                this[settingName] = Convert.ToInt32(boolValue).ToString();
                return;
            }
        }

        #region Logging

        public void LogInputSettings() {
            // Writes the camera mirror to the log; password values are masked by protectValue.
            logSettingsDictionary("Log Server Settings", _serverSettings);
        }

        public void LogWorkingSettings() {
            logSettingsDictionary("Log Working Settings", _workingSettings);
        }

        #endregion

        /// <summary>
        /// Detects changes in Analytics.Mode: Indoor/Outdoor/Hybrid
        /// If the analytics mode is changed ,  the camera must be rebooted for the new mode to have effect
        /// </summary>
        /// <returns> True If True analytics mode was changed </returns>
        public bool CheckIfRebootRequired() {

            //Special case for Analytics Mode.
            if (IsChanged("Analytics.Mode")) {
                // The flag is only raised here, never cleared, and the method returns it, so a
                // true from an earlier change stays true. The FLIR check runs only when neither
                // analytics setting changed.
                UserChangesRequireReboot = true;
            }
            //Special case for the Analytics Indoor/Outdoor.
            else if (IsChanged(COMPATIBILITY_ANALYTICS_INDOOR)) {
                UserChangesRequireReboot = true;
            } else {
                CheckIfFlirChangeRequiresReboot();
            }
            return UserChangesRequireReboot;
        }

        /// <summary>
        /// Special case for reboot:
        /// -Flir cameras automatically reboot when changing setting "Video.Encoder.Camera.Type" from/to FLIR
        /// mode. To avoid this behaviour due to side-effect, we need to inform user.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfFlirChangeRequiresReboot() {
            // Reports a change whenever exactly one side is the FLIR code. For example, a camera
            // value of "0" and a working value of "3" require a reboot, while "3" on both sides
            // does not; a camera value that was never read counts as empty, so switching to "3"
            // then also requires one.
            bool flirRebootRequired = false;
            string newValue = this["Video.Encoder.Camera.Type"];
            string oldValue = GetServerSetting("Video.Encoder.Camera.Type");

            if (((newValue == CameraSettingsManager.EncoderCameraType.CAMERA_TYPE_FLIR) &&
                 (oldValue != CameraSettingsManager.EncoderCameraType.CAMERA_TYPE_FLIR))
                ||
                ((newValue != CameraSettingsManager.EncoderCameraType.CAMERA_TYPE_FLIR) &&
                 (oldValue == CameraSettingsManager.EncoderCameraType.CAMERA_TYPE_FLIR))
                ) {
                UserChangesRequireReboot = flirRebootRequired = true;
            }
            return flirRebootRequired;
        }

        #region E M A I L

        /// <summary>
        /// Add new recipients, delete missing ones, and update changed ones.  Assumptions: IDs will be emptyr for new recipients,
        /// but will be set to a sensible value for save ones.
        /// </summary>
        /// <param name="newRecipients"></param>
        public void SaveEmailRecipients(List<UIEmailRecipient> newRecipients) {
            // Works out the difference between the camera's recipients and the new list by
            // recipient ID. Recipients whose ID is found are updated only when HasSameData reports
            // a difference, unmatched new ones are added, and old ones left unmatched are deleted.
            // Processed non-empty entries are removed from the caller's list, so only null or
            // empty entries are left in it afterwards.
            if ((newRecipients == null) || (ServerEmailRecipients == null)) {
                return;
            }
            // The working copy of old recipients is consumed while matching; what remains after
            // the loop is the set to delete.
            List<UIEmailRecipient> oldRecipients = new List<UIEmailRecipient>();
            foreach (UIEmailRecipient recipient in ServerEmailRecipients) {
                oldRecipients.Add(recipient);
            }

            List<UIEmailRecipient> newBornRecipients = new List<UIEmailRecipient>();
            List<UIEmailRecipient> updatedRecipients = new List<UIEmailRecipient>();

            // Go backwards because the removal is absolutely required.
            for (int j = newRecipients.Count - 1; j >= 0; j--) {
                UIEmailRecipient newRecipient = newRecipients[j];
                if (!((newRecipient == null) || newRecipient.IsEmpty)) {
                    bool isNew = true;
                    // Example: with old IDs A and B, a new list of an edited B and a C with no ID
                    // marks B as updated, adds C as new and leaves A to be deleted. The inner loop
                    // walks backwards because it removes the matched entry.
                    for (int i = oldRecipients.Count - 1; i >= 0; i--) {
                        UIEmailRecipient oldRecipient = oldRecipients[i];
                        if (newRecipient.getID() == oldRecipient.getID()) {
                            // The server doesn't really care if this is the exact same email address 
                            // that the user gave us, just that the ID is the same.
                            isNew = false;
                            if (!newRecipient.HasSameData(oldRecipient)) {
                                updatedRecipients.Add(newRecipient);
                            }
                            // There cant be duplicates, so we can remove the recipient from the old list
                            oldRecipients.Remove(oldRecipient);
                        }
                    }
                    if (isNew) {
                        newBornRecipients.Add(newRecipient);
                    }
                    // Remove the recipient from our working list, so we wont check other recipients
                    // against it again.
                    newRecipients.Remove(newRecipient);
                }
            }
            List<UIEmailRecipient> recipients = new List<UIEmailRecipient>();

            //First do all the deletions, so we can free recipient slots, then do additions, then updates
            foreach (UIEmailRecipient recipient in oldRecipients) {
                // When a delete fails, the camera's existing recipient is looked up and kept,
                // since it is presumably still on the device.
                if (!_provider.DeleteCameraEmailRecipient(recipient)) {
                    UIEmailRecipient r = findEmailRecipient(recipient.getID());
                    if (r != null) {
                        recipients.Add(r);
                    } else {
                        // We didn't get the entire list of recipients for some reason. Lets be cautious
                        // and assume nothing will work. We expect the deletes to fail, lets not pretend
                        // we know what happened.
                        Logger.Fail("1. Original email recipient is null!");
                    }
                }
            }

            foreach (UIEmailRecipient recipient in newBornRecipients) {
                // A recipient counts as added only when the provider returns a non-null result.
                if (_provider.AddCameraEmailRecipient(recipient) != null) {
                    recipients.Add(recipient);
                }
            }

            foreach (UIEmailRecipient recipient in updatedRecipients) {
                // When an update fails, the camera's current version of that recipient is looked
                // up and kept in its place.
                if (_provider.UpdateCameraEmailRecipient(recipient) != null) {
                    recipients.Add(recipient);
                } else {
                    UIEmailRecipient r = findEmailRecipient(recipient.getID());
                    if (r != null) {
                        recipients.Add(r);
                    } else {
                        // We didn't get the entire list of recipients for some reason. Lets be cautious
                        // and assume nothing will work. We expect the deletes to fail, lets not pretend
                        // we know what happened.
                        Logger.Fail("Original email recipient is null!");
                    }
                }
            }
        }

        /// <summary>
        /// Add new notification servers, delete missing ones, and update changed ones.  Assumptions: IDs will be emptyr for new notification servers,
        /// but will be set to a sensible value for save ones.
        /// </summary>
        /// <param name="newServers"></param>
        public void SaveNotificationServers(List<UINotificationServerConfig> newServers) {
            // Same matching rules as SaveEmailRecipients, keyed by GetID, except that Equals
            // decides whether a matched server needs an update. Processed non-empty servers are
            // also removed from the caller's list.
            if ((newServers == null) || (ServerNotificationServers == null)) {
                return;
            }
            List<UINotificationServerConfig> oldServers = new List<UINotificationServerConfig>();
            foreach (UINotificationServerConfig server in ServerNotificationServers) {
                oldServers.Add(server);
            }

            List<UINotificationServerConfig> newBornServers = new List<UINotificationServerConfig>();
            List<UINotificationServerConfig> updatedServers = new List<UINotificationServerConfig>();

            // Go backwards because the removal is absolutely required.
            for (int j = newServers.Count - 1; j >= 0; j--) {
                UINotificationServerConfig newServer = newServers[j];
                if (!((newServer == null) || newServer.IsEmpty)) {
                    bool isNew = true;
                    for (int i = oldServers.Count - 1; i >= 0; i--) {
                        UINotificationServerConfig oldServer = oldServers[i];
                        if (newServer.GetID() == oldServer.GetID()) {
                            // The server doesn't really care if this is the exact same server 
                            // that the user gave us, just that the ID is the same.
                            isNew = false;
                            if (!newServer.Equals(oldServer)) {
                                updatedServers.Add(newServer);
                            }
                            // There cant be duplicates, so we can remove the server from the old list
                            oldServers.Remove(oldServer);
                        }
                    }
                    if (isNew) {
                        newBornServers.Add(newServer);
                    }
                    // Remove the server from our working list, so we wont check other servers
                    // against it again.
                    newServers.Remove(newServer);
                }
            }
            List<UINotificationServerConfig> servers = new List<UINotificationServerConfig>();

            //First do all the deletions, so we can free server slots, then do additions, then updates
            foreach (UINotificationServerConfig recipient in oldServers) {
                // A server whose delete fails is looked up and kept, in the same way as
                // recipients.
                if (!_provider.DeleteCameraNotificationServer(recipient)) {
                    UINotificationServerConfig r = findNotificationServer(recipient.GetID());
                    if (r != null) {
                        servers.Add(r);
                    } else {
                        // We didn't get the entire list of servers for some reason. Lets be cautious
                        // and assume nothing will work. We expect the deletes to fail, lets not pretend
                        // we know what happened.
                        Logger.Fail("1. Original notification server is null!");
                    }
                }
            }

            foreach (UINotificationServerConfig server in newBornServers) {
                if (_provider.AddCameraNotificationServer(server) != null) {
                    servers.Add(server);
                }
            }

            foreach (UINotificationServerConfig server in updatedServers) {
                if (_provider.UpdateCameraNotificationServer(server) != null) {
                    servers.Add(server);
                } else {
                    UINotificationServerConfig r = findNotificationServer(server.GetID());
                    if (r != null) {
                        servers.Add(r);
                    } else {
                        // We didn't get the entire list of servers for some reason. Lets be cautious
                        // and assume nothing will work. We expect the deletes to fail, lets not pretend
                        // we know what happened.
                        Logger.Fail("Original notification server is null!");
                    }
                }
            }
        }
        #endregion
        public int CalculateDaysOfStorage() {
            // Passes the storage estimate straight through from the provider; nothing is computed
            // here.
            return _provider.CalculateDaysOfStorage();
        }


        /// <summary>
        /// Force User wants Reboot, UserAbsolutelyMustReboot, UserChangesRequireReboot settings.
        /// Do not ask user for permission to change these settings.
        /// </summary>
        public static void ForceImminentReboot() {
            // Raises the static reboot flags without asking the user. The information message is
            // shown at most once, until ClearSettings resets UserWasToldAboutReboot.
            UserChangesRequireReboot = true;
            UserWantsToReboot = UserAbsolutelyMustReboot = true;
            //we need to warn user that reboot is about to happen anyway, because event will not be generated at the end.
            if (!UserWasToldAboutReboot) {
                UserWasToldAboutReboot = true;
                CyvitixMessageBox.ShowInfo("RebootCameraWithoutQuestions");
            }
        }
        #region Private methods

        //
        // Internal implementations
        //
        private void cameraSettingCompletionHandler(ServerViqID cameraId, AsynchTransactionData token, CyvitixError err) {
            bool isCompleted = token.IsCompleted;
            // Only an error result shows a message; the camera is looked up by ID, and when it is
            // not found showSetError reports it as Unknown.
            if (err != null) {
                //camera will be returned if exists
                UICamera camera = _dm.FindCamera(cameraId);
                showSetError(camera);
            }
        }

        private void showSetError(UICamera camera, Exception exception = null) {
            // The message box is shown through the GUI thread, so this can be called from the
            // worker thread used by SaveAsync. Any open progress message is closed first.
            MiscUtils.DoInGuiThread(() => {
                InfoMessageWindow.CloseMessage();
                string excepMsg = "";
                if (exception != null) {
                    excepMsg = exception.Message;
                }
                if (camera != null) {
                    CyvitixMessageBox.ShowErrorText(UIText.Format("ErrCameraSettingsWrite", camera.Name)
                        + "  " + excepMsg);
                } else {
                    CyvitixMessageBox.ShowErrorText(UIText.Format("ErrCameraSettingsWrite", "Unknown")
                        + "  " + excepMsg);
                }
            });
        }

        private UIEmailRecipient findEmailRecipient(ServerViqID id) {
            // Returns the first recipient whose ID equals the given one, or null when none matches
            // or the list is null.
            if (_serverEmailRecipients != null) {
                foreach (UIEmailRecipient recipient in _serverEmailRecipients) {
                    if (recipient.getID() == id) {
                        return recipient;
                    }
                }
            }
            return null;
        }

        private UINotificationServerConfig findNotificationServer(ServerViqID id) {
            // Returns the first server whose GetID equals the given one, or null when none matches
            // or the list is null.
            if (_serverNotificationServers != null) {
                foreach (UINotificationServerConfig server in _serverNotificationServers) {
                    if (server.GetID() == id) {
                        return server;
                    }
                }
            }
            return null;
        }

        private string cyvitixIdListToString(List<ServerViqID> cyvitixList) {
            // Each ID is written in short form with a leading space, so two IDs give " a b", and a
            // null or empty list gives the empty string.
            string res = "";
            if (cyvitixList != null) {
                foreach (ServerViqID id in cyvitixList) {
                    res += " " + id.ToStringShort();
                }
            }
            return res;
        }

        private void logSettings(string title, List<ServerTypedNamedValue> settingsList) {
            _log.WriteInfo(title);
            foreach (ServerTypedNamedValue setting in settingsList) {
                logOneSetting(setting);
            }
        }

        private void logOneSetting(ServerTypedNamedValue setting) {
            // Setting values go through protectValue, so password fields never appear in plain
            // text in the log.
            _log.WriteInfo("  {0}: {1}", setting.name, protectValue(setting.name, setting.value));
        }

        private void logSettingsDictionary(string title, Dictionary<string, string> dict) {
            _log.WriteInfo("{0} {1}", title, Camera.ID.ToStringShort());
            // If enumerating throws, for example because the dictionary is modified while it is
            // being read, the whole pass is retried, up to three attempts in total. Lines already
            // written are logged again on each retry.
            int retriesInCaseOfError = 3;
            bool isCompleted = false;
            do {
                try {
                    if (dict != null) {
                        foreach (string name in dict.Keys) {
                            logSettingPair(name, dict[name]);
                        }
                    }
                    isCompleted = true;
                } catch (Exception ex) {
                    --retriesInCaseOfError;
                    _log.WriteInfo("logSettingsDictionary: Conflict: will retry {0} more times after getting: {1}"
                        , retriesInCaseOfError, ex.Message);
                }
            } while (!isCompleted && (retriesInCaseOfError > 0));
        }

        private void logSettingPair(string name, string val) {
            _log.WriteInfo("  {0}: {1}", name, protectValue(name, val));
        }

        private string protectValue(string name, string val) {
            // Any name containing "password" in any letter case, such as Email.Smtp.Password, has
            // a non-empty value replaced by asterisks; an empty value is logged as it is.
            if (name.ToLower().Contains("password") && (!String.IsNullOrEmpty(val))) {
                val = "********";
            }
            return val;
        }

        private void settingsListToDictionary(List<ServerTypedNamedValue> list, Dictionary<string, string> dict) {
            foreach (ServerTypedNamedValue setting in list) {
                // Later entries overwrite earlier ones with the same name, and names not in the
                // list keep their existing values.
                dict[setting.name] = setting.value;
            }
        }
       
        public static List<string> CommonSettingsAlreadyChanged {
            get {
                // Returns the live static list shared by all managers, so callers add names to it
                // directly; LoadSettingsFromCameraSettings then leaves those names' working values
                // alone.
                return _commonSettingsAlreadyChanged;
            }
        }
        
        // List of settings that were modified by the user for all cameras after initialization.
        private static List<string> _commonSettingsAlreadyChanged = new List<string>();

        #endregion

    }
}
