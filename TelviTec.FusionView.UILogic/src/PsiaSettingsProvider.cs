/*
 * Reads and writes a video server's or camera channel's settings as PSIA XML resources,
 * translating between flat dotted setting names with string values and the typed objects that Load
 * fetches and Send puts over HTTP. GetCameraSettings collapses the requested names into categories
 * and runs one loader per category, and each loader returns name/value pairs. SetCameraSettings
 * stores incoming values as pending, groups them into categories and runs one sender per category;
 * most senders load the device object, patch it and put it back. When a sender reads a value, a
 * pending value in _settingsToSet wins over the working set in _allWorkingSettings. loadStorage
 * caches virtual cameras, streaming channels and storage capacity, which sendStorage and
 * CalculateDaysOfStorage reuse, so storage must be loaded before the days estimate gives a result.
 */
using System;
using System.Collections.Generic;
using TelviTec.WebServiceProxy;
using TelviTec.PSIA;
using System.Globalization;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// PSIA supplier of camera settings.
    /// </summary>
    public class PsiaSettingsProvider : CameraSettingsProvider
    {
        /// <summary>
        /// Written into the version field of the IO port extension objects that sendIO has to
        /// create from scratch because the device returned none.
        /// </summary>
        public const string PSIA_VERSION = "1.0";
        /// <summary>
        /// Caps the audio loops in loadAudio and sendAudio: at most the first two entries of the
        /// device's audio channel list are read or written, however long the list is.
        /// </summary>
        public const int NUMBER_OF_AUDIO_CHANNELS = 2;

        /// <summary>
        /// Level codes returned by GetIpResolutionLevel, where a higher number means a larger
        /// height. NONE marks a size beyond 1920x1080, and GetIpResolutionsAndLevel also leaves it
        /// in slots that have no IP camera.
        /// </summary>
        public const int IP_RESOLUTION_LEVEL_NONE = 0;
        public const int IP_RESOLUTION_LEVEL_LOW = 1;
        public const int IP_RESOLUTION_LEVEL_INTERMEDIATE = 2;
        public const int IP_RESOLUTION_LEVEL_HIGH = 3;
        public const int IP_RESOLUTION_LEVEL_HIGHEST = 4;

        /// <summary>
        /// Cache filled by loadStorage and reused by sendStorage, fillRecordingMode and
        /// totalBitRate; it is indexed by channel number, so position i is taken to be virtual
        /// camera i.
        /// </summary>
        private TelviTec.PSIA.CyvitixVirtualCamera[] _virtualCameras = null;
        /// <summary>
        /// Full streaming channel list of the device, not just this camera's; getThreeStreams picks
        /// a camera's three streams out of it by input channel id, and fillStreamChannelsOfCamera
        /// edits them in place.
        /// </summary>
        private TelviTec.PSIA.StreamingChannel[] _streamChannels = null;
        /// <summary>
        /// Capacity of the first storage volume in gigabytes; it stays 0 when the device does not
        /// specify it, which makes CalculateDaysOfStorage return 0.
        /// </summary>
        private Double _storageInGigabytes = 0;

        /// <summary>
        /// Categories recognized by prefix in CollapseGroupNames and SetCameraSettings. The entries
        /// are compile-time constants, so listing them above their declarations is fine. Every
        /// entry a name starts with adds its category.
        /// </summary>
        private string[] _prefixes = new string[] {
            PREFIX_NETWORK,
            PREFIX_VIDEO,
            PREFIX_AUDIO,
            PREFIX_ALARM,
            PREFIX_DVR,
            PREFIX_STREAMING,
            PREFIX_TIME,
            PREFIX_ANALYTICS,
            PREFIX_EMAIL
        };
        /// <summary>
        /// Setting names are dotted paths whose leading segment picks the category, e.g.
        /// Network.HTTP.Port; the time category uses the two-segment prefix System.Time.
        /// </summary>
        private const string PREFIX_NETWORK = "Network";
        private const string PREFIX_VIDEO = "Video";
        private const string PREFIX_AUDIO = "Audio";
        private const string PREFIX_ALARM = "Alarm";
        private const string PREFIX_DVR = "DVR";
        /// <summary>
        /// PTZ names are not in _prefixes; SetCameraSettings routes them to the Video category,
        /// whose loader and sender also handle the channel's PTZ resource.
        /// </summary>
        private const string PREFIX_PTZ = "PTZ";
        private const string PREFIX_STREAMING = "Streaming";
        private const string PREFIX_TIME = "System.Time";
        private const string PREFIX_ANALYTICS = "Analytics";
        private const string PREFIX_EMAIL = "Email";

        /// <summary>
        /// Values passed in the current SetCameraSettings call, keyed by full setting name. present
        /// and anyOfTheseChanged test only this dictionary, so it decides which parts of a device
        /// object get touched.
        /// </summary>
        private Dictionary<string, string> _settingsToSet = new Dictionary<string, string>();
        /// <summary>
        /// Fallback source for getString. After SetCameraSettings this field holds the caller's
        /// dictionary itself, not a copy, so Feedback writes land in the caller's working set.
        /// </summary>
        private Dictionary<string, string> _allWorkingSettings = new Dictionary<string, string>();

        private Logger _log = Logger.GetInstance();

        /// <summary>
        /// The camera given here is the one the private load and send wrappers address; the static
        /// helpers build a throwaway instance just to reach those wrappers.
        /// </summary>
        public PsiaSettingsProvider(UICamera camera) : base(camera)
        {
        }

        // For the IP Cameras

        /// <summary>
        /// Get the Ip resolutions and "level" for each IP Camera.
        /// 
        /// Level values are such that higher number is higher resolution.
        /// They don't necessarily correspond to any preset we use for the VA-IPCameras.
        /// </summary>
        /// <param name="videoServer">The unit</param>
        /// <param name="widths">Out parameter gives the horizontal dimension of IP cameras with ID 0 .. 3 in the unit, or 0 if no IP Camera</param>
        /// <param name="heights">Out parameter gives the vertical dimension of IP cameras with ID 0 .. 3 in the unit, or 0 if no IP Camera</param>
        /// <returns></returns>
        public static int[] GetIpResolutionsAndLevel(UICamera videoServer, out int[] widths, out int[] heights)
        {
            // The out arrays are allocated before the null check. Callers therefore always get
            // four zeros for width and height, even when the method returns null for a device that
            // is not a video server.
            int[] levels = new int[4];
            widths = new int[4];
            heights = new int[4];
            if (videoServer == null || !videoServer.IsVideoServer)
            {
                return null;
            }
            PsiaSettingsProvider psiaSettings = new PsiaSettingsProvider(videoServer);
            // Load throws on a failed fetch or parse, and this method does not catch it, so such
            // errors reach the caller; the null checks below cover a missing element in the parsed
            // list.
            VideoInputChannelList vicList = psiaSettings.load("PSIA/System/Video/inputs/channels", typeof(VideoInputChannelList)) as VideoInputChannelList;
            if (vicList != null && vicList.VideoInputChannel != null) 
            {
                // Positions follow channel ids. For example, channels 0 and 2 with URLs at
                // 1280x720 and 640x480 give levels {2,0,1,0}, widths {1280,0,640,0} and heights
                // {720,0,480,0}; slots 1 and 3 stay 0 because no IP camera fills them.
                VideoInputChannel[] channels = LineUpVideoInputChannels(vicList.VideoInputChannel);
                for (int i = 0; i < channels.Length; i++)
                {
                    VideoInputChannel channel = channels[i];
                    if (channel != null && channel.Extensions != null && channel.Extensions.CyvitixVideoInputChannel != null && channel.Extensions.CyvitixVideoInputChannel.ip != null)
                    {
                        CyvitixIpVideoInputChannel ipChannel = channel.Extensions.CyvitixVideoInputChannel.ip;
                        // A channel with an empty or blank URL has no IP camera attached. Its slot
                        // keeps level 0 and size 0x0 even if the device reports a width and
                        // height.
                        if (!string.IsNullOrWhiteSpace(ipChannel.url))
                        {
                            levels[i] = GetIpResolutionLevel(ipChannel.width, ipChannel.height);
                            widths[i] = ipChannel.width;
                            heights[i] = ipChannel.height;
                        }
                    }

                }
            }
            return levels;
        }

        /// <summary>
        /// Places each channel at the index given by its numeric id, so that array position equals
        /// channel number. Ids outside 0..3 are dropped, a later duplicate id overwrites an earlier
        /// one, and missing ids leave null slots. For example, ids "3","0" give
        /// {ch0,null,null,ch3}.
        /// </summary>
        public static VideoInputChannel[] LineUpVideoInputChannels(VideoInputChannel[] videos)
        {
            VideoInputChannel[] output = new VideoInputChannel[4];
            for (int i = 0; i < videos.Length; i++)
            {
                string id = videos[i].id;
                int n = Util.ParseIntNeutral(id);
                if (0 <= n && n < 4)
                {
                    output[n] = videos[i];
                }
            }
            return output;
        }

        /// <summary>
        /// Return a level code given a width and height.
        /// 
        /// Level code should be:
        /// <ul>
        /// 	<li>0 for resolutions larger than the supported maximum</li>
        /// 	<li>1 for heights below 720</li>
        /// 	<li>2 for height 720</li>
        /// 	<li>3 for heights 721 to 1080</li>
        /// 	<li>4 for heights above 1080</li>
        /// </ul>		
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <returns>An indicator of Level</returns>
        public static int GetIpResolutionLevel(int width, int height)
        {
			// The size check runs first, so a 2560x1440 camera gets NONE (0) rather than a high
			// level. Traces: 640x480 gives 1, 1280x720 gives 2, and 1920x1080 gives 3, because its
			// height is above 720 but not above 1080.
			if (!IsIpResolutionSupported(width, height))
			{
				return IP_RESOLUTION_LEVEL_NONE;
			}
            if (height > 1080)
            {
                return IP_RESOLUTION_LEVEL_HIGHEST;
            }
            if (height > 720)
            {
                return IP_RESOLUTION_LEVEL_HIGH;
            }
			if (height == 720)
			{
				return IP_RESOLUTION_LEVEL_INTERMEDIATE;
			}
			return IP_RESOLUTION_LEVEL_LOW;
        }
		
		/// <summary>
		/// Return true if the given width and height are within the largest we support (which is 1920x1080).
		/// 
		/// We don't necessarily support all resolutions up to that max; but we won't produce a level code for
		/// something larger than that max.
		/// </summary>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		/// <returns>True iff supported</returns>
		public static bool IsIpResolutionSupported(int width, int height)
		{
			// Both limits must hold: 1920x1200 fails on height and 2048x1080 fails on width. Any
			// smaller size, down to 0x0, passes.
			if (width <= 1920 && height <= 1080)
			{
				return true;
			}
			return false;
		}

        public static void GetIpCameraData(UICamera videoServer, string channel, out string ipCameraModel, out string ipCameraURL, out string ipCameraStreamOver, out int width, out int height, out int status)
        {
            // Defaults are assigned first, so every out value is set on the early return and when
            // the channel has no IP block: empty strings and zeros.
            ipCameraModel = ipCameraURL = ipCameraStreamOver = "";
            width = height = status = 0;
            if (videoServer == null || !videoServer.IsVideoServer)
            {
                return;
            }
            PsiaSettingsProvider psiaSettings = new PsiaSettingsProvider(videoServer);
            // channel is appended to the path as given, so it must be the device's channel id
            // text, such as "0".
            VideoInputChannel isolateIpCameraChannel = psiaSettings.load("PSIA/System/Video/inputs/channels/" + channel, typeof(VideoInputChannel)) as VideoInputChannel;
            if (isolateIpCameraChannel != null && isolateIpCameraChannel.Extensions != null && isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel != null && isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel.ip != null)
            {
                CyvitixIpVideoInputChannel ip = isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel.ip;
                ipCameraModel = ip.model;
                ipCameraURL = ip.url;
                // Any transport other than HTTP or TCP is reported as "UDP". SetIpCameraData maps
                // these strings back but sends unknown text as TCP.
                ipCameraStreamOver = ip.transport == StreamTransportType.HTTP ? "HTTP" : ip.transport == StreamTransportType.TCP ? "TCP" : "UDP";
                width = ip.width;
                height = ip.height;
                status = ip.statusCode;
            }
        }

        /// <summary>
        /// Builds a fresh input channel object holding only the IP camera block and puts it to the
        /// device, so fields not set here are not sent. Channel "99" is the test slot: it gets no
        /// size or time flag and is never enabled. For a real channel with a URL, the matching
        /// virtual camera is enabled afterwards, and when ptzWebPort is positive the PTZ channel's
        /// web port and protocol are patched.
        /// </summary>
        public static void SetIpCameraData(UICamera videoServer, string channel,
            string ipCameraModel, string ipCameraURL, string ipCameraStreamOver,
            string ipCameraColorType,
            string username, string password, int width, int height,
            int ptzWebPort = 0, bool isPtzHttps = false, bool isUseIpCameraTime = false)
        {
            if (videoServer == null || !videoServer.IsVideoServer)
            {
                return;
            }
            PsiaSettingsProvider psiaSettings = new PsiaSettingsProvider(videoServer);
            // The whole nesting is created by hand because nothing is loaded from the device
            // first.
            VideoInputChannel isolateIpCameraChannel = new VideoInputChannel();
            isolateIpCameraChannel.Extensions = new VideoInputChannelExt();
            isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel = new CyvitixVideoInputChannel();
            CyvitixIpVideoInputChannel ip = new CyvitixIpVideoInputChannel();
            isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel.ip = ip;
            // Both id and inputPort carry the channel text, and a null channel becomes an empty
            // id.
            isolateIpCameraChannel.id = isolateIpCameraChannel.inputPort = channel ?? "";
            CameraType cameraType = CameraType.Auto;
            // These codes match loadVideo's Encoder.Camera.Type values: "0" color, "1" black and
            // white, "2" auto, "3" thermal. Any other text, including the empty string
            // DetachIpCamera passes, leaves Auto.
            switch (ipCameraColorType)
            {
                case "1":
                    cameraType = CameraType.BlackandWhite;
                    break;
                case "0":
                    cameraType = CameraType.Color;
                    break;
                case "2":
                    cameraType = CameraType.Auto;
                    break;
                case "3":
                    cameraType = CameraType.Thermal;
                    break;
            }
            isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel.cameraType = cameraType;
            isolateIpCameraChannel.Extensions.CyvitixVideoInputChannel.cameraTypeSpecified = true;
            ip.model = ipCameraModel;
            ip.url = ipCameraURL;
            // Only "HTTP" and "UDP" are matched exactly; everything else, the empty string
            // included, selects TCP.
            ip.transport = ipCameraStreamOver == "HTTP" ? StreamTransportType.HTTP : ipCameraStreamOver == "UDP" ? StreamTransportType.UDP : StreamTransportType.TCP;
            // Width and height must be omitted for the TEST command
            if (channel != "99") // Skip (width, height) for TEST
            {
                ip.width = width;
                ip.height = height;
                ip.widthSpecified = ip.heightSpecified = true;
                // Whether to use the IP camera's own timestamp.
                ip.useIpCameraTime = isUseIpCameraTime ? 1:0;
                ip.useIpCameraTimeSpecified = true; 
            }
            ip.username = username;
            ip.password = password;
            // This put comes before enabling and the PTZ update. A failure here throws out of Send
            // and skips both.
            psiaSettings.send("PSIA/System/Video/inputs/channels/" + channel, isolateIpCameraChannel);

            // An empty URL means detaching, so nothing is enabled, and the test channel is
            // excluded as well.
            if (channel != "99" && !string.IsNullOrWhiteSpace(ipCameraURL))
            {
                EnableIpCamera(videoServer, channel, true);
                if (ptzWebPort > 0)
                {
                    // The PTZ channel is loaded and patched rather than rebuilt, so its other
                    // settings survive. Only the port, its Specified flag and the protocol change,
                    // and the object is put back under its own id.
                    PTZChannel ptzChannel = psiaSettings.load("PSIA/PTZ/channels/" + channel, typeof(PTZChannel)) as PTZChannel;
                    if (ptzChannel == null || ptzChannel.Extensions == null || ptzChannel.Extensions.CyvitixPTZChannel == null)
                    {
                        // A missing PTZ extension is only logged; the IP camera data sent above
                        // stays in place.
                        Logger.GetInstance().WriteError("SetIpCameraData: failed to load PTZChannel {0}", channel);
                    }
                    else
                    {
                        ptzChannel.Extensions.CyvitixPTZChannel.ptzWebPort = ptzWebPort;
                        ptzChannel.Extensions.CyvitixPTZChannel.ptzWebPortSpecified = true;
                        // isPtzHttps selects the lowercase scheme text the device field holds:
                        // "https" or "http".
                        ptzChannel.Extensions.CyvitixPTZChannel.ptzWebProtocol = isPtzHttps ? "https" : "http";
                        psiaSettings.send("PSIA/PTZ/channels/" + ptzChannel.id, ptzChannel);
                    }
                }
            }
        }

        public static void TestIpCameraData(UICamera videoServer, string channel)
        {
            if (videoServer == null || !videoServer.IsVideoServer)
            {
                return;
            }
            PsiaSettingsProvider psiaSettings = new PsiaSettingsProvider(videoServer);
            // No channel object is passed along; the request only targets the channel's test
            // resource.
            psiaSettings.send("PSIA/System/Video/inputs/channels/" + channel + "/test", null);
        }

        /// <summary>
        /// Forgets ipCamera associated with 'channel' in 'videoServer'
        /// </summary>
        /// <param name="videoServer">to which the ipCamera to be detached is associated</param>
        /// <param name="channel">The channel denoting the ip camera to be detached</param>
        public static void DetachIpCamera(UICamera videoServer, string channel)
        {
            // Empty model, URL, credentials and color type plus a 0x0 size overwrite the channel's
            // IP block. With an empty URL, SetIpCameraData neither enables the virtual camera nor
            // touches PTZ.
            SetIpCameraData(videoServer, channel, "", "", "", "", "", "", 0, 0);

            //Set resolution 0x0 in subcamera of videoServer manually, to avoid a useless startup error video.
            List<UICamera> subCameras = videoServer.SubCameras;
            // Sub-cameras are matched by comparing channel numbers as text, and only the first
            // match is reset.
            foreach(UICamera subCam in subCameras)
            {
              if(subCam.Channel.ToString() == channel)
              {
                subCam.ResolutionWidth = 0;
                subCam.ResolutionHeight = 0;
                break;
              }
            }
        }

        public static void EnableIpCamera(UICamera videoServer, string channel, bool indeed)
        {
            if (videoServer == null || !videoServer.IsVideoServer)
            {
                return;
            }
            PsiaSettingsProvider psiaSettings = new PsiaSettingsProvider(videoServer);
            // Load-modify-send on the virtual camera resource keeps its other fields. If the
            // loaded object is not a virtual camera, nothing is sent.
            CyvitixVirtualCamera virtualCamera = psiaSettings.load("PSIA/CYVITIX/System/VirtualCamera/channels/" + channel, typeof(CyvitixVirtualCamera)) as CyvitixVirtualCamera;
            if (virtualCamera != null)
            {
                virtualCamera.enabled = indeed;
                psiaSettings.send("PSIA/CYVITIX/System/VirtualCamera/channels/" + channel, virtualCamera);
            }
        }

        public static bool[] GetEnabledness(UICamera videoServer)
        {
            // Every slot starts enabled. The device list is read only when IsVersion accepts
            // VERSION_4_3_0, and then position i of the list fills slot i. A list shorter than
            // NUM_VIRTUAL_CAMERAS leaves the tail true, and extra entries are ignored.
            bool[] enableness = new bool[Constants.NUM_VIRTUAL_CAMERAS];
            for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS; i++)
            {
                enableness[i] = true;
            }
            if (videoServer != null && videoServer.IsVideoServer && videoServer.IsVersion(UICamera.VERSION_4_3_0, ""))
            {
                PsiaSettingsProvider psiaSettings = new PsiaSettingsProvider(videoServer);
                CyvitixVirtualCameraList virtualCameraList = psiaSettings.load("PSIA/CYVITIX/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
                if (virtualCameraList != null && virtualCameraList.CyvitixVirtualCamera != null)
                {
                    for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS && i < virtualCameraList.CyvitixVirtualCamera.Length; i++)
                    {
                        enableness[i] = virtualCameraList.CyvitixVirtualCamera[i].enabled;
                    }
                }
            }
            return enableness;
        }

        /// <summary>
        /// Gets alarm IO names
        /// </summary>
        /// <param name="camera">Camera</param>
        /// <param name="inputs">Out parameter, se below</param>
        /// <param name="outputs">Out parameter, see below</param>
        /// <remarks>Input and output names are returned as an outparameter.  The array will
        /// be null if there was an error talking to the server.  Individual array elements
        /// will be null if there is no name for that input or output.</remarks>
        public static void GetAlarmIoNames(UICamera camera, out string[] inputs, out string[] outputs)
        {
            inputs = outputs = null;
            if (camera == null || !camera.IsVideoServer)
            {
                return;
            }
            var psiaSettings = new PsiaSettingsProvider(camera);
            var list = psiaSettings.load("PSIA/System/IO", typeof(IOPortList)) as IOPortList;
            if (list != null)
            {
                if (list.IOInputPortList != null)
                {
                    var inputPorts = list.IOInputPortList.IOInputPort;
                    // Inputs stay null for an empty input array, while an empty output array
                    // yields a zero-length array below. Callers must therefore handle both shapes.
                    if (inputPorts != null && inputPorts.Length > 0)
                    {
                        inputs = new string[inputPorts.Length];
                        for (int i = 0; i < inputPorts.Length; i++)
                        {
                            var inputPort = inputPorts[i];
                            if (inputPort != null && inputPort.CyvitixIOInputPort != null)
                            {
                                // Input names sit in the port's own extension field, output names
                                // one level deeper under Extensions; entries lacking them stay
                                // null.
                                inputs[i] = inputPort.CyvitixIOInputPort.name;
                            }
                        }
                    }
                }
                if (list.IOOutputPortList != null)
                {
                    var outputPorts = list.IOOutputPortList.IOOutputPort;
                    if (outputPorts != null)
                    {
                        outputs = new string[outputPorts.Length];
                        for (int i = 0; i < outputPorts.Length; i++)
                        {
                            var outputPort = outputPorts[i];
                            if (outputPort != null && outputPort.Extensions != null && outputPort.Extensions.CyvitixIOOutputPort != null)
                            {
                                outputs[i] = outputPort.Extensions.CyvitixIOOutputPort.name;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the device info has no Cyvitix extension. A failed load throws.
        /// </summary>
        public static CyvitixDeviceState GetDeviceState(UICamera camera)
        {
            CyvitixDeviceState deviceState = null;
            DeviceInfo deviceInfo = Load(camera, "PSIA/System/deviceInfo", typeof(DeviceInfo)) as DeviceInfo;
            // The nested checks let only a present extension through; deviceState itself can still
            // be null if the device leaves it out.
            if (deviceInfo != null && deviceInfo.Extensions != null && deviceInfo.Extensions.CyvitixDeviceInfo != null)
            {
                deviceState = deviceInfo.Extensions.CyvitixDeviceInfo.deviceState;
            }
            return deviceState;
        }

        /// <summary>
        /// Take a list of detailed group names, and collapse it to a smaller set of group names,
        /// rearrange a bit by moving analytics settings away from streaming, and dvr settings into
        /// streaming.  The result is a list of prefixes for our category names.
        /// </summary>
        /// <param name="groupNames">Input list of group names</param>
        /// <returns>The output.</returns>
        public override string[] CollapseGroupNames(string[] groupNames)
        {
            // A set keeps each category once, however many detailed names map to it. Its
            // enumeration order is not defined, so callers must not rely on category order. Trace:
            // {"Network.HTTP.Port","Network.RTSP.Port","DVR.Record.Mode"} gives {Network,
            // Streaming}.
            HashSet<string> names = new HashSet<string>();
            foreach(string name in groupNames)
            {
                // loadAnalytics produces Streaming.Boxes and sendAnalytics consumes it, so it maps
                // to the analytics category despite its prefix. The continue skips the prefix scan
                // that would also add Streaming.
                if (name == "Streaming.Boxes")
                {
                    names.Add(PREFIX_ANALYTICS);
                    continue;
                }
                foreach (string prefix in _prefixes)
                {
                    // StartsWith is a plain prefix test, so any name beginning with a prefix's
                    // text matches, e.g. "Video.Encoder.Enabled" matches Video. A name matching
                    // nothing adds no category.
                    if (name.StartsWith(prefix))
                    {
                        if (prefix == PREFIX_PTZ)
                        {
                            names.Add(PREFIX_VIDEO);
                        } else if (prefix == PREFIX_DVR) {
                            // DVR names are stored with the streaming data: loadStorage and
                            // sendStorage read and write both.
                            names.Add(PREFIX_STREAMING);
                        }
                        else
                        {
                            names.Add(prefix);
                        }
                    }
                }
            }
            string[] rtn = new string[names.Count];
            names.CopyTo(rtn);
            return rtn;
        }

        /// <summary>
        /// Get a list of settings.  Note that if the setting names are detailed, we'll
        /// get general names, and will fill the result appropriately.  This is in
        /// keeping with how PSIA works, and how we created IWS.
        /// </summary>
        /// <param name="settingNames">List of names</param>
        /// <returns>List of values</returns>
        public override ServerTypedNamedValue[] GetCameraSettings(string[] settingNames)
        {
            // Whole categories are fetched, not single names. Each collapsed prefix runs one
            // loader that returns every value it knows for that category, so the result can hold
            // far more names than were requested. Each loader catches its own errors, shows them
            // through bad and returns what it gathered, so one failing category does not stop the
            // rest.
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            string[] properPrefixes = CollapseGroupNames(settingNames);
            foreach (string prefix in properPrefixes)
            {
                switch (prefix)
                {
                    // PTZ values arrive through loadVideo and DVR values through loadStorage,
                    // which is why those prefixes have no cases.
                    case PREFIX_NETWORK:
                        res.AddRange(loadNetwork());
                        break;
                    case PREFIX_VIDEO:
                        res.AddRange(loadVideo());
                        break;
                    case PREFIX_AUDIO:
                        res.AddRange(loadAudio());
                        break;
                    case PREFIX_ALARM:
                        res.AddRange(loadIO());
                        break;
                    case PREFIX_STREAMING:
                        res.AddRange(loadStorage());
                        break;
                    case PREFIX_TIME:
                        res.AddRange(loadTime());
                        break;
                    case PREFIX_ANALYTICS:
                        res.AddRange(loadAnalytics());
                        break;
                    case PREFIX_EMAIL:
                        res.AddRange(loadEmail());
                        break;
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Implement the feedback method of the base class.
        /// </summary>
        /// <param name="name">Name of the setting</param>
        /// <param name="val">Value of the setting</param>
        public override void Feedback(string name, string val)
        {
            // The dictionary is recreated if null, since SetCameraSettings replaces this field
            // with whatever dictionary its caller passes.
            if(_allWorkingSettings == null)
            {
                _allWorkingSettings = new Dictionary<string, string>();
            }
            // An existing entry of the same name is overwritten; getString still prefers a pending
            // value in _settingsToSet over this one.
            _allWorkingSettings[name] = val;
        }

        /// <summary>
        /// Fetches a resource as XML with a 60-second timeout and parses it as typ. A result that
        /// cannot be parsed is thrown as a CyvitixException, never returned as null, so the null
        /// checks after load calls only cover a failed cast.
        /// </summary>
        public static object Load(UICamera camera, string uri, Type typ)
        {
            // Resource paths are relative to the camera's base URL: base + "/" + uri, e.g. base +
            // "/PSIA/System/time".
            string uiCamUrl = UIHttp.GetCameraBaseURL(camera);
            string xmlString = UIHttp.GetXml(uiCamUrl + "/" + uri, 60);
            object info = Util.DeserializeObjectFromXmlString(xmlString, typ);
            if (info == null)
            {
                throw new CyvitixException("load failed: " + uri);
            }
            return info;
        }

        /// <summary>
        /// Puts the object to the device as XML without namespaces. Any failure is rethrown as a
        /// CyvitixException that keeps only the message.
        /// </summary>
        public static string Send(UICamera camera, string uri, object info)
        {
            string uiCamUrl, xml, result;
            try
            {
                uiCamUrl = UIHttp.GetCameraBaseURL(camera);
				bool suppressNamespace = true;
                xml = Util.SerializeObjectToXmlString(info, suppressNamespace);
				bool ieBug = true;
                result = UIHttp.PutXml(uiCamUrl + "/" + uri, xml, "PUT", ieBug);
            } catch (Exception e)
            {
                throw new CyvitixException(e.Message);
            }
            // The PUT reply text is returned unchanged; the callers in this class ignore it.
            return result;
        }

        public static string ExtractMainNtpServer(NTPServerList list)
        {
            string host = "";
            // Only the first server counts. The host is hostName when the format says hostname and
            // ipAddress otherwise, and a specified port is appended after a colon. A hostname
            // "host" with port 123 gives "host:123", the form sendTime splits apart again.
            if (list != null && list.NTPServer != null && list.NTPServer.Length > 0
                && list.NTPServer[0] != null)
            {
                NTPServer[] nlist = list.NTPServer;
                NTPServer first = nlist[0];
                if (first.addressingFormatType == AddressingFormat.hostname)
                {
                    host = first.hostName;
                }
                else
                {
                    host = first.ipAddress;
                }
                if (first.portNoSpecified)
                {
                    host += ":" + first.portNo;
                }
            }
            return host;
        }

        /// <summary>
        /// Load a particular setting from the video server.  The uri determines setting,
        /// and typ (type) determines how xml is parsed to a setting object.
        /// </summary>
        /// <param name="uri">The setting</param>
        /// <param name="typ">The expected type.</param>
        /// <returns>An object that can be cast to the expected type</returns>
        private object load(string uri, Type typ)
        {
            // The instance wrappers bind the static Load and Send to this provider's Camera; every
            // loader and sender goes through them.
            return Load(Camera, uri, typ);
        }

        private string send(string uri, object info)
        {
            return Send(Camera, uri, info);
        }

        private void add(List<ServerTypedNamedValue> res, string name, string value)
        {
            // Appends one name/value pair in call order. Duplicates are not checked, so a name
            // added twice appears twice.
            ServerTypedNamedValue snv = new ServerTypedNamedValue();
            snv.name = name;
            snv.value = value;
            res.Add(snv);
        }

        private string boolText(bool trueOrFalse)
        {
            // The lowercase text matches what getBool tests for, so boolean values round-trip
            // through the settings dictionaries.
            return trueOrFalse ? "true" : "false";
        }

        private string getString(string key)
        {
            // Lookup order is: a value pending in this SetCameraSettings call, then the working
            // set, then "". The empty fallback means a sender that reads a setting the caller
            // never had still writes something, such as false from getBool or an empty string
            // field.
            string value = "";
            if (_settingsToSet.ContainsKey(key))
            {
                value = _settingsToSet[key];
            } else if (_allWorkingSettings.ContainsKey(key))
            {
                value = _allWorkingSettings[key];
            }
            return value;
        }

        private int getInt(string key)
        {
            // Every integer setting goes through here, including ports, gains, bitrates, durations
            // and periods.
            int result = Util.ParseIntNeutral(getString(key));
            return result;
        }

        private bool getBool(string key)
        {
            // Only the exact lowercase text "true" counts; "True", "1" or an empty string give
            // false.
            return getString(key) == "true";
        }

        private bool present(string key)
        {
            // Pending means sent in this SetCameraSettings call; a value that exists only in the
            // working set is not present. Senders use this to decide whether to touch a field at
            // all.
            return _settingsToSet.ContainsKey(key);
        }

        private bool anyOfTheseChanged(params string[] names)
        {
            // Returns true as soon as one of the names is pending. fillStreamChannelsOfCamera uses
            // it to skip streams none of whose settings changed.
            foreach (string name in names)
            {
                if (present(name))
                {
                    return true;
                }
            }
            return false;
        }

        private void bad(string what, Exception ex)
        {
            // Every failing loader both logs the failure and shows an error box to the user. The
            // name stays empty when no camera is set.
            String name = "";
            if (Camera != null) { name = Camera.NameForLog; }
            _log.WriteError("Failed: " + what + " for Camera: " + name + " Exception: " + ex.Message);
            CyvitixMessageBox.ShowErrorText(UIText.Format("ErrReadingSettings", what, name, ex.Message));
        }

        private float getFramerate(string key)
        {
            // The setting is read as an integer and widened to float, so frame rates written
            // through here are whole numbers.
            float result = getInt(key);
            return result;
        }

        private string loadFramerate(float framerate)
        {
            // The F0 format rounds to a whole number, e.g. 12.6 becomes "13", matching the integer
            // parse in getFramerate. loadStorage does not use it for MJPEG rates, which can be
            // below 1.
            return framerate.ToString("F0");
        }
		
		/// <summary>
		/// Is this camera in the VA setting automatic DNS (the context menu item "Obtain DNS Server Address Automatically").
		/// 
		/// "Primary and Secondary" assumes "static" selected, and not "automatic").
		/// </summary>
		public static bool IsAutoDNS(UICamera camera)
		{
			// Reads the first network interface only, and Load throws on failure instead of
			// returning a value. Without the extension block the answer is true, the same default
			// loadNetwork uses for DNSDHCP.
			TelviTec.PSIA.NetworkInterfaceList interfaces = Load(camera, "PSIA/System/Network/interfaces", typeof(TelviTec.PSIA.NetworkInterfaceList)) as TelviTec.PSIA.NetworkInterfaceList;
			TelviTec.PSIA.NetworkInterface nic = interfaces.NetworkInterface[0];
			TelviTec.PSIA.IPAddress ip = nic.IPAddress;
			if (ip.Extensions != null && ip.Extensions.CyvitixIPAddress != null) // Which it should be
			{
				bool isAutoDNS = (ip.Extensions.CyvitixIPAddress.dnsAddressingType == TelviTec.PSIA.IpAddressingType1.dynamic);
				return isAutoDNS;
			}
			return true;
		}

        private List<ServerTypedNamedValue> loadNetwork()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                DeviceInfo info = load("PSIA/System/deviceInfo", typeof(DeviceInfo)) as DeviceInfo;
                // A missing object anywhere in this chain throws into the catch below, which keeps
                // the pairs already added. The caller then sees a partial Network category plus an
                // error box.
                CyvitixDeviceInfo cyvitixDeviceInfo = info.Extensions.CyvitixDeviceInfo;

                add(res, PREFIX_NETWORK + ".HTTP.Port", "" + cyvitixDeviceInfo.httpPort);
                add(res, PREFIX_NETWORK + ".HTTP.HTTPSPort", "" + cyvitixDeviceInfo.httpsPort);
                add(res, PREFIX_NETWORK + ".HTTP.EnableHTTPS", boolText(cyvitixDeviceInfo.httpsEnabled));

                HttpAuthenticationType infoAuthen = cyvitixDeviceInfo.webAuthenticationType;
                // Authentication code "0" means basic and "1" anything else. sendNetwork maps "0"
                // back to basic and any other text to digest.
                add(res, PREFIX_NETWORK + ".HTTP.Authentication", (infoAuthen == HttpAuthenticationType.basic ? "0" : "1"));
                // RTSP authentication reads as false unless the device marks it specified.
                add(res, PREFIX_NETWORK + ".RTSP.Authentication.Enabled", cyvitixDeviceInfo.rtspAuthenticationEnabledSpecified &&
                    cyvitixDeviceInfo.rtspAuthenticationEnabled ? "true" : "false");
                add(res, PREFIX_NETWORK + ".RTSP.Port", "" + cyvitixDeviceInfo.rtspPort);
                add(res, PREFIX_NETWORK + ".AudioOutput.Port", "" + cyvitixDeviceInfo.audioOutputPort);

                NetworkInterfaceList interfaces = load("PSIA/System/Network/interfaces", typeof(NetworkInterfaceList)) as NetworkInterfaceList;
                // Only the first interface is shown and edited; sendNetwork puts it back to
                // interfaces/0.
                NetworkInterface nic = interfaces.NetworkInterface[0];
                TelviTec.PSIA.IPAddress ip = nic.IPAddress;
                IpAddressingType at = ip.addressingType;
                // DHCP reads as on only when addressingType is dynamic. The static address fields
                // are reported either way.
                add(res, PREFIX_NETWORK + ".Address.EnableDHCP", boolText(at == IpAddressingType.dynamic));
                add(res, PREFIX_NETWORK + ".Address.StaticIP", ip.ipAddress);
                add(res, PREFIX_NETWORK + ".Address.StaticSubnet", ip.subnetMask);
                string defaultRouter = "";
                // Gateway and DNS objects may be absent, and their values then read as empty
                // strings. sendNetwork writes whatever strings it finds back, empty ones included.
                if (ip.DefaultGateway != null) { defaultRouter = ip.DefaultGateway.ipAddress; }
                add(res, PREFIX_NETWORK + ".Address.DefaultRouter", defaultRouter);
                string pri = "", sec ="";
                if (ip.PrimaryDNS != null) { pri = ip.PrimaryDNS.ipAddress; }
                if (ip.SecondaryDNS != null) { sec = ip.SecondaryDNS.ipAddress; }
                add(res, PREFIX_NETWORK + ".Address.PrimaryDNSServer", pri);
                add(res, PREFIX_NETWORK + ".Address.SecondaryDNSServer", sec);
				string isAutoDNS = boolText(true); // default, if not found
				// HostNameValue is reported only when the extension exists; otherwise the category
				// carries no hostname entry at all.
				if (ip.Extensions != null && ip.Extensions.CyvitixIPAddress != null)
				{
					isAutoDNS = boolText(ip.Extensions.CyvitixIPAddress.dnsAddressingType == TelviTec.PSIA.IpAddressingType1.dynamic);
                    add(res, PREFIX_NETWORK + ".Address.HostNameValue", ip.Extensions.CyvitixIPAddress.hostname);
				}
                add(res, PREFIX_NETWORK + ".Address.DNSDHCP", isAutoDNS);
                // The firewall pairs come from the interface's filter; obtainIPFilter flattens its
                // entries to a comma list.
                res.AddRange(obtainIPFilter(nic.IPFilter));

                CyvitixAnonymousWebAccess webAccess = load("PSIA/CYVITIX/Security/AAA/Anonymous/web", typeof(CyvitixAnonymousWebAccess)) as CyvitixAnonymousWebAccess;
                if (webAccess != null)
                {
                    // Each anonymous-access flag reads false unless the device marks it specified.
                    add(res, PREFIX_NETWORK + ".Webui.Anonymous.Enabled", webAccess.enabledSpecified ? boolText(webAccess.enabled) : boolText(false));
                    add(res, PREFIX_NETWORK + ".Webui.Anonymous.Settings.Enabled", webAccess.settingsEnabledSpecified ? boolText(webAccess.settingsEnabled) : boolText(false));
                    add(res, PREFIX_NETWORK + ".Webui.Anonymous.Advanced.Enabled", webAccess.advancedEnabledSpecified ? boolText(webAccess.advancedEnabled) : boolText(false));
                }
            } catch (Exception ex)
            {
                bad("loadNetwork", ex);
            }
            return res;
        }

        private List<ServerTypedNamedValue> obtainIPFilter(IPFilter filter)
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            // With no filter or no address list, filtering is reported off with an empty allowed
            // list, whatever the filter's enabled flag says.
            if (filter == null || filter.IPFilterAddressList == null)
            {
                add(res, PREFIX_NETWORK + ".Firewall.EnableIPFiltering", "false");
                add(res, PREFIX_NETWORK + ".Firewall.AllowedIPAddresses", "");
                return res;
            } 
            // The comma list can only express single addresses that are let through. The filter's
            // enabled flag is therefore reported as is, and non-allow permission types are logged
            // and treated as allow.
            add(res, PREFIX_NETWORK + ".Firewall.EnableIPFiltering", (boolText(filter.enabled)));
            if (filter.permissionTypeSpecified && filter.permissionType != Permission.allow)
            {
              _log.WriteError("IPFilter.permissionType other than 'allow' is not supported.  'Allow' is assumed.");
            }

            IPFilterAddress[] addresses = filter.IPFilterAddressList.IPFilterAddress;
            string allowedIps = "";
            foreach (IPFilterAddress addr in addresses)
            {
                if (allowedIps != "")
                {
                    allowedIps += ",";
                }
                if (addr.permissionTypeSpecified && filter.permissionType != Permission.allow)
                {
                    _log.WriteError("IPFilter.permissionType other than 'allow' is not supported.  'Allow' is assumed.");
                }
                IpAddressFilterType filterType = addr.addressFilterType;
                // Only range entries whose start and end are equal make it into the list. Masks,
                // other item types and multi-address ranges are logged and left out.
                if (filterType != IpAddressFilterType.range)
                {
                    _log.WriteError("IpAddressFilterType.mask is not supported");
                    continue;
                }
                IPFilterAddressAddressRange range = addr.Item as IPFilterAddressAddressRange;
                if (range == null)
                {
                    _log.WriteError("IPFilterAddress.Item is not a IPFilterAddressAddressRange");
                    continue;
                }
                if (range.startIPAddress != range.endIPAddress)
                {
                    _log.WriteError("IPFilterAddressAddressRange with length > 1 is not supported");
                    continue;
                }
                allowedIps += range.startIPAddress;
            }
            add(res, PREFIX_NETWORK + ".Firewall.AllowedIPAddresses", allowedIps);
            return res;
        }

        private List<ServerTypedNamedValue> loadVideo()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                // Only a camera channel has video input, PTZ and virtual camera resources, so for
                // the server itself the Video category comes back empty.
                if (Camera.IsChannel)
                {
                    // Encoder.Enabled is reported only when the virtual camera loads; sendVideo
                    // writes it back only when it is pending.
                    CyvitixVirtualCamera virtualCam = load("PSIA/CYVITIX/System/VirtualCamera/channels/" + Camera.Channel, typeof(CyvitixVirtualCamera)) as CyvitixVirtualCamera;
                    if (virtualCam != null)
                    {
                        add(res, PREFIX_VIDEO + ".Encoder.Enabled", virtualCam.enabled ? "true" : "false");
                    }
                    VideoInputChannel info = load("PSIA/System/Video/inputs/channels/" + Camera.Channel, typeof(VideoInputChannel)) as VideoInputChannel;
                    if (info.DayNightFilter != null)
                    {
                        // Times are formatted as HH:mm:ss, the exact format sendVideo parses back.
                        add(res, PREFIX_VIDEO + ".Encoder.DayNight.DayTime", info.DayNightFilter.endTime.ToString("HH:mm:ss")); // endTime == DayTime
                        add(res, PREFIX_VIDEO + ".Encoder.DayNight.NightTime", info.DayNightFilter.beginTime.ToString("HH:mm:ss"));
                    }

                    // Defaults used when the extension is missing are type "2" (auto) and standard
                    // "0" (auto). The codes mirror the switches in sendVideo and SetIpCameraData.
                    string camType = "2";
                    string standard = "0";

                    string ipCameraModel = "";
                    string ipCameraURL = "";
                    string ipCameraTransport = "";
                    string ipCameraIpWidth = "";
                    string ipCameraIpHeight = "";
                    string ipCameraIpUseIpCameraTime = "";

                    if (info.Extensions != null && info.Extensions.CyvitixVideoInputChannel != null)
                    {
                        switch (info.Extensions.CyvitixVideoInputChannel.cameraType)
                        {
                            case CameraType.Auto:
                                camType = "2";
                                break;
                            case CameraType.BlackandWhite:
                                camType = "1";
                                break;
                            case CameraType.Color:
                                camType = "0";
                                break;
                            case CameraType.Thermal:
                                camType = "3";
                                break;
                        }

                        if (info.Extensions.CyvitixVideoInputChannel.standardSpecified)
                        {
                            switch (info.Extensions.CyvitixVideoInputChannel.standard)
                            {
                                case VideoStandard.Auto:
                                    standard = "0";
                                    break;
                                case VideoStandard.NTSC:
                                    standard = "1";
                                    break;
                                case VideoStandard.PAL:
                                    standard = "2";
                                    break;
                            }
                        }
                        // The IP camera fields stay empty strings for an input with no IP block.
                        // Width and height are turned into text, so a 1280x720 camera yields
                        // "1280" and "720".
                        if (info.Extensions.CyvitixVideoInputChannel.ip != null)
                        {
                            CyvitixIpVideoInputChannel ip = info.Extensions.CyvitixVideoInputChannel.ip;
                            ipCameraModel = ip.model;
                            ipCameraURL = ip.url;
                            ipCameraTransport = ip.transport == StreamTransportType.HTTP ? "HTTP" : ip.transport == StreamTransportType.TCP ? "TCP" : "UDP";
                            ipCameraIpWidth = "" + ip.width;
                            ipCameraIpHeight = "" + ip.height;
                            // UseIpCameraTime stays empty unless specified; otherwise it is the
                            // device's integer flag as text, such as "1".
                            if (ip.useIpCameraTimeSpecified)
                            {
                                ipCameraIpUseIpCameraTime = "" + ip.useIpCameraTime;
                            }
                        }
                    }

                    add(res, PREFIX_VIDEO + ".Encoder.Camera.Type", camType);
                    add(res, PREFIX_VIDEO + ".Encoder.Standard", standard);
                    add(res, PREFIX_VIDEO + ".Encoder.IpCamera.Model", ipCameraModel);
                    add(res, PREFIX_VIDEO + ".Encoder.IpCamera.Url", ipCameraURL);
                    add(res, PREFIX_VIDEO + ".Encoder.IpCamera.StreamOver", ipCameraTransport);
                    add(res, PREFIX_VIDEO + ".Encoder.IpCamera.Width", ipCameraIpWidth);
                    add(res, PREFIX_VIDEO + ".Encoder.IpCamera.Height", ipCameraIpHeight);
                    add(res, PREFIX_VIDEO + ".Encoder.IpCamera.UseIpCameraTime", ipCameraIpUseIpCameraTime);

                    // PTZ values are appended to the Video result because SetCameraSettings folds
                    // PTZ names into the Video category.
                    PTZChannel ptz = load("PSIA/PTZ/channels/" + Camera.Channel, typeof(PTZChannel)) as PTZChannel;
                    if (ptz != null)
                    {
                        loadPTZ(ptz, res);
                    }
                }
            } catch (Exception ex)
            {
                bad("loadVideo", ex);
            }
            return res;
        }

        private void loadPTZ(PTZChannel ptz, List<ServerTypedNamedValue> res)
        {
            // These defaults stand in for values that cannot be read: baud 2400, home timeout -1,
            // full duplex, and empty web port, web protocol and serial id.
            string enabled = ptz.enabled ? "true" : "false";
            string protocol = "";
            string baudRate = "2400";
            string homeTimeout = "-1";
            string halfDuplex = "false";
            string ptzWebPort = "";
            string ptzWebProtocol = "";
            string ptzSerialId = "";

            // controlProtocol is a comma-separated list, and the first entry that is one of the
            // four known names wins, e.g. "x,pelco-p,onvif" gives "1". Pelco protocols are
            // reported as codes "0" (D) and "1" (P), the other two by name, which sendPTZ maps
            // back.
            string[] protocols = ptz.controlProtocol.Split(new char[] { ',' });
            if (protocols != null && protocols.Length > 0)
            {
                foreach (string pro in protocols)
                {
                    if (pro == "vapix")
                    {
                        protocol = "vapix";
                        break;
                    }

                    if (pro == "onvif")
                    {
                        protocol = "onvif";
                        break;
                    }

                    if (pro == "pelco-d")
                    {
                        protocol = "0";
                        break;
                    }

                    if (pro == "pelco-p")
                    {
                        protocol = "1";
                        break;
                    }
                }
            }
            // A list with no known entry leaves the protocol empty, and that is only logged.
            if (protocol == "")
            {
                _log.WriteError("Unknown PTZ protocol for camera {0}", Camera.ID);
            }
            if (ptz.Extensions != null && ptz.Extensions.CyvitixPTZChannel != null)
            {
                CyvitixPTZChannel cyvitixPtzChannel = ptz.Extensions.CyvitixPTZChannel;
                // homeTimeout reads -1 when the device does not specify it.
                homeTimeout = "" + (cyvitixPtzChannel.homeTimeoutSpecified ? cyvitixPtzChannel.homeTimeout : -1);
                if (cyvitixPtzChannel.ptzWebPortSpecified)
                {
                    ptzWebPort = "" + cyvitixPtzChannel.ptzWebPort;
                }
                ptzWebProtocol = cyvitixPtzChannel.ptzWebProtocol;
                if (cyvitixPtzChannel.serialIdSpecified)
                {
                    ptzSerialId = "" + cyvitixPtzChannel.serialId;
                }
            }
            try
            {
                // Baud and duplex describe serial port 0, the same port sendPTZ writes for every
                // enabled Pelco camera. Half duplex reads as "true".
                SerialPort serial = load("PSIA/System/Serial/ports/0", typeof(SerialPort)) as SerialPort;
                if (serial != null)
                {
                    baudRate = "" + serial.baudRate;
                    halfDuplex = (serial.duplexMode == SerialDuplexMode.half) ? "true" : "false";
                }
            } catch {
                // Loading serial ports fails on units without them; keep the defaults.
            }
            add(res, PREFIX_PTZ + ".Enabled", enabled);
            add(res, PREFIX_PTZ + ".Protocol", protocol);
            add(res, PREFIX_PTZ + ".BaudRate", baudRate);
            add(res, PREFIX_PTZ + ".HomeTimeout", homeTimeout);
            add(res, PREFIX_PTZ + ".HalfDuplex", halfDuplex);
            // These two values come from the PTZ channel but are named under the Video prefix.
            add(res, PREFIX_VIDEO + ".Encoder.IpCamera.PtzWebPort", ptzWebPort);
            add(res, PREFIX_VIDEO + ".Encoder.IpCamera.PtzWebProtocol", ptzWebProtocol);
            add(res, PREFIX_PTZ + ".SerialId", ptzSerialId);
        }

        private List<ServerTypedNamedValue> loadAudio()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                // A device that returns no channel array skips the per-channel pairs and goes
                // straight to the usage matrix.
                AudioChannelList list = load("PSIA/System/Audio/channels", typeof(AudioChannelList)) as AudioChannelList;
                AudioChannel[] audios = list.AudioChannel;
                if (audios != null)
                {
                    bool speakerEnabled = false;
                    bool micEnabled = false;
                    // Only the first two entries, and only one-character ids, are used; the id
                    // becomes the name suffix through SuffixedName.Make, e.g. id "1" marks the
                    // gain entries of channel 1. A longer id stops the loop and keeps the channels
                    // before it.
                    for (int i = 0; i < NUMBER_OF_AUDIO_CHANNELS && i < audios.Length; i++)
                    {
                        AudioChannel audio = audios[i];
                        string suffix = audio.id;
                        if (suffix.Length > 1) {
                            _log.WriteError("loadAudio: Found Audio with too high id: {0}", suffix);
                            break;
                        }
                        // The enable flags are ORed over the channels, so one enabled microphone
                        // makes Audio.Input.Enable true. sendAudio writes that single value to
                        // every channel.
                        micEnabled |= audio.microphoneEnabled;
                        speakerEnabled |= audio.speakerEnabled;
                        add(res, SuffixedName.Make(PREFIX_AUDIO + ".Input.Gain", suffix), "" + audio.microphoneVolume);
                        add(res, SuffixedName.Make(PREFIX_AUDIO + ".Output.Gain", suffix), "" + audio.speakerVolume);
                        if (i == 0)
                        {
                            // Boost is read from the first channel only and needs IsVersion to
                            // accept VERSION_4_3_0 plus a specified value; otherwise it reports
                            // false.
                            if (Camera.IsVersion(UICamera.VERSION_4_3_0, "") && audio.Extensions != null && audio.Extensions.CyvitixAudioChannel != null && audio.Extensions.CyvitixAudioChannel.speakerBoostSpecified)
                            {
                                add(res, PREFIX_AUDIO + ".Output.Boost", audio.Extensions.CyvitixAudioChannel.speakerBoost ? "true" : "false");
                            }
                            else
                            {
                                add(res, PREFIX_AUDIO + ".Output.Boost", "false");
                            }
                        }
                    }
                    add(res, PREFIX_AUDIO + ".Input.Enable", micEnabled ? "true" : "false");
                    add(res, PREFIX_AUDIO + ".Output.Enable", speakerEnabled ? "true" : "false");
                }

                CyvitixVirtualCameraList virtualCams = load("PSIA/CYVITIX/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
                if (virtualCams != null && virtualCams.CyvitixVirtualCamera != null)
                {
                    // The usage matrix has one row per virtual camera. Columns 0 and 1 mark
                    // microphone 0 or 1, and columns 2 and 3 mark speaker 0 or 1. A camera listing
                    // mic ids {"1"} and speaker ids {"0","1"} gets the row
                    // {false,true,true,true,false}.
                    IOUsageMatrix usageMatrix = new IOUsageMatrix();
                    for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS && i < virtualCams.CyvitixVirtualCamera.Length; ++i)
                    {
                        if (virtualCams.CyvitixVirtualCamera[i].audioInputChannelIDs != null)
                        {
                            string[] micIds = virtualCams.CyvitixVirtualCamera[i].audioInputChannelIDs.id;
                            if (micIds != null)
                            {
                                for (int n = 0; n < micIds.Length; ++n)
                                {
                                    int m = Util.ParseIntNeutral(micIds[n]);
                                    if (0 <= m && m <= 1) 
                                    {
                                        usageMatrix.Check[i][m] = true;
                                        // Only the first valid microphone id is marked, matching
                                        // sendAudio, which assigns at most one microphone per
                                        // camera; every valid speaker id is marked.
                                        break;
                                    }
                                }
                            }
                        }
                        if (virtualCams.CyvitixVirtualCamera[i].audioOutputChannelIDs != null)
                        {
                            string[] speakerIds = virtualCams.CyvitixVirtualCamera[i].audioOutputChannelIDs.id;
                            if (speakerIds != null)
                            {
                                for (int n = 0; n < speakerIds.Length; ++n)
                                {
                                    string speakerId = speakerIds[n];
                                    int s = Util.ParseIntNeutral(speakerId);
                                    if (0 <= s && s <= 1)
                                    {
                                        usageMatrix.Check[i][2 + s] = true;
                                    }
                                }
                            }
                        }
                    }
                    // The matrix travels as serialized XML inside a single setting value, and
                    // sendAudio deserializes it again.
                    string usageMatrixSerialized = Util.SerializeObjectToXmlString(usageMatrix);
                    add(res, PREFIX_AUDIO + ".Enable", usageMatrixSerialized);
                }
            }
            catch (Exception ex)
            {
                bad("loadAudio", ex);
            }
            return res;
        }

        private List<ServerTypedNamedValue> loadIO()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                IOPortList io = load("PSIA/System/IO", typeof(IOPortList)) as IOPortList;
                if (io != null)
                {
                    if (io.IOInputPortList != null)
                    {
                        IOInputPort[] inputs = io.IOInputPortList.IOInputPort;
                        if (inputs != null)
                        {
                            string prefix = SuffixedName.Make(PREFIX_ALARM + ".Input.ActiveMode");
                            // Names are suffixed with the array position i, not the port id, and
                            // sendIO addresses ports by the same position.
                            for (int i = 0; i < inputs.Length; i++)
                            {
                                IOInputPort input = inputs[i];
                                if (input != null)
                                {
                                    // Triggering high is reported as "1" and low as "0". Any other
                                    // value is logged and gives no ActiveMode entry for that
                                    // input.
                                    if (input.triggeringType == IOTriggeringType.high)
                                    {
                                        add(res, SuffixedName.Make(prefix, "" + i), "1"); // IO mode = Normally closed
                                    } else if (input.triggeringType == IOTriggeringType.low)
                                    {
                                        add(res, SuffixedName.Make(prefix, "" + i), "0"); // IO mode = Normally open
                                    } else {
                                        _log.WriteError("loadIO: Invalid IOTriggeringType: {0}", input.triggeringType);
                                    }
                                    if (input.CyvitixIOInputPort != null)
                                    {
                                        add(res, SuffixedName.Make(PREFIX_ALARM + ".Input.Name", "" + i), input.CyvitixIOInputPort.name);
                                    }
                                }
                            }
                        }
                    }
                    if (io.IOOutputPortList != null)
                    {
                        IOOutputPort[] outputs = io.IOOutputPortList.IOOutputPort;
                        for (int i = 0; i < outputs.Length; i++)
                        {
                            IOOutputPort output = outputs[i];
                            if (output != null)
                            {
                                // A low power-on default reads "1" and any other default "0".
                                // Latch mode reads "0" and anything else "1". Name, mode and
                                // duration are reported only when the extension block exists.
                                if (output.PowerOnState != null)
                                {
                                    if (output.PowerOnState.defaultState == IOState.low)
                                    {
                                        add(res, SuffixedName.Make(PREFIX_ALARM + ".Output.ActiveMode", "" + i), "1"); // IO mode = Normally closed
                                    } else {
                                        add(res, SuffixedName.Make(PREFIX_ALARM + ".Output.ActiveMode", "" + i), "0"); // IO mode = Normally open
                                    }
                                }
                                if (output.Extensions != null && output.Extensions.CyvitixIOOutputPort != null)
                                {
                                    CyvitixIOOutputPort cyvitixOut = output.Extensions.CyvitixIOOutputPort;
                                    add(res, SuffixedName.Make(PREFIX_ALARM + ".Output.Name", "" + i), cyvitixOut.name);
                                    if (cyvitixOut.mode == IOOutputMode.latch)
                                    {
                                        add(res, SuffixedName.Make(PREFIX_ALARM + ".Output.Mode", "" + i), "0");
                                    } else {
                                        add(res, SuffixedName.Make(PREFIX_ALARM + ".Output.Mode", "" + i), "1");
                                    }
                                    add(res, SuffixedName.Make(PREFIX_ALARM + ".Output.Momentary.Duration", "" + i), "" + cyvitixOut.duration);
                                }
                            }
                        }
                    }
                }

                CyvitixVirtualCameraList virtualCams = load("PSIA/CYVITIX/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
                if (virtualCams != null && virtualCams.CyvitixVirtualCamera != null)
                {
                    // One row per virtual camera and one column per alarm output 0..4; ids outside
                    // that range are ignored. For example, ids {"0","3"} mark columns 0 and 3.
                    IOUsageMatrix usageMatrix = new IOUsageMatrix();
                    for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS && i < virtualCams.CyvitixVirtualCamera.Length; ++i)
                    {
                        if (virtualCams.CyvitixVirtualCamera[i].alarmOutputChannelIDs != null)
                        {
                            string[] outputIds = virtualCams.CyvitixVirtualCamera[i].alarmOutputChannelIDs.id;
                            if (outputIds != null)
                            {
                                for (int n = 0; n < outputIds.Length; ++n)
                                {
                                    int outputNo = Util.ParseIntNeutral(outputIds[n]);
                                    if (0 <= outputNo && outputNo <= 4)
                                    {
                                        usageMatrix.Check[i][outputNo] = true;
                                    }
                                }
                            }
                        }
                    }
                    string usageMatrixSerialized = Util.SerializeObjectToXmlString(usageMatrix);
                    add(res, PREFIX_ALARM + ".Output.ManualActivate.Enable", usageMatrixSerialized);
                }
            } catch (Exception ex)
            {
                bad("loadIO", ex);
            }
            return res;
        }

        private double totalBitRate(TelviTec.PSIA.StreamingChannel[] streamChannels)
        {
            // Estimates the total recording rate in bits per second over all virtual cameras. The
            // cached virtual cameras are needed for the record-mode checks, and without them the
            // result is 0.
            if (_virtualCameras == null)
            {
                return 0.0;
            }
            double total = 0.0;
            for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS; ++i)
            {
                TelviTec.PSIA.StreamingChannel hiQ = null, lowQ = null, mjpeg = null;
                // The loop stops at the first camera lacking a high- or low-quality stream and
                // returns the sum so far, so later cameras are not counted.
                getThreeStreams(streamChannels, i, ref hiQ, ref lowQ, ref mjpeg);
                if (hiQ == null || lowQ == null)
                {
                    return total;
                }

                // Model: continuous high-quality recording at its minimum bitrate, plus 5% of the
                // high-quality maximum stretched by pre-record time, plus the low-quality stream
                // scaled by motionScale and its frame-rate share.
                double motionScale = 0.05;
                double alarmVBR = getMinBitrate(hiQ.Video); // Average bit rate in kilobits per second when there is motion
                double alarmMax = getMaxBitrate(hiQ.Video); // Maximum VBR
                double nonAlarmVBR = getBitrate(lowQ.Video);
                double alarmPF = 30.0; // Actual frame rate is lower, but irrelevant at this point
                double nonAlarmPF = 10.0;

                double alarmPRD = 0.0, nonAlarmPRD = 0.0;
                if (hiQ.Video.Extensions != null && hiQ.Video.Extensions.CyvitixVideo != null)
                {
                    alarmPRD = hiQ.Video.Extensions.CyvitixVideo.preRecordDuration;
                }
                if (lowQ.Video.Extensions != null && lowQ.Video.Extensions.CyvitixVideo != null)
                {
                    nonAlarmPRD = lowQ.Video.Extensions.CyvitixVideo.preRecordDuration;
                }

                // Worked example: alarmVBR 2000, alarmMax 4000 and nonAlarmVBR 500 kbit/s, with
                // pre-record 3 and 5. Then alarmSeconds = 1 + 3/30 = 1.1, nonAlarmSeconds = 1 +
                // 5/10 = 1.5 and nonAlarmMix = 0.05*10/30 ≈ 0.0167.
                double alarmSeconds = 1.0 + alarmPRD / alarmPF;
                double nonAlarmSeconds = 1.0 + nonAlarmPRD / nonAlarmPF;
                double nonAlarmMix = motionScale * nonAlarmPF / alarmPF;

                // Kilobits are scaled by 1000 to bits. In the example cAvg = 2,000,000, and it
                // drops to 0 when the camera records only on alarms.
                double cAvg = alarmVBR * 1000.0;
                if (!_virtualCameras[i].continuousRecordEnabled)
                {
                    cAvg = 0;      // Ignore it if Record mode is Alarms
                }
                // In the example cMax = 4,000,000*0.05*1.1 = 220,000 and nonAlarmBitRate =
                // 500,000*0.0167*1.5 = 12,500.
                double cMax = alarmMax * 1000.0 * motionScale * alarmSeconds;
                double nonAlarmBitRate = nonAlarmVBR * 1000.0 * nonAlarmMix * nonAlarmSeconds;
                if (_virtualCameras[i].audioRecordModeSpecified &&	_virtualCameras[i].audioRecordMode == AudioRecordMode.Alarms)
                {
                    cMax *= 2; // Enabling alarm audio record doubles the max bitrate
                }

                // The example camera adds 2,232,500 bits/s; with alarm audio recording on, cMax
                // doubles to 440,000 and the camera adds 2,452,500.
                total += cAvg + cMax + nonAlarmBitRate;
            }
            return total;
        }

        private int getDaysOfStorage(TelviTec.PSIA.StreamingChannel[] streamChannels, double storageInGigabytes)
        {
            // Example: 500 GB = 500*1024^3*8 ≈ 4.295e12 bits. At 2,232,500 bits/s that lasts about
            // 1,923,800 s, or 22.3 days, truncated to 22. A zero rate returns 0 rather than
            // dividing by it.
            double bitsPerSecond = totalBitRate(streamChannels);
            if (bitsPerSecond > 0.0)
            {
                // Gigabytes are taken as 1024^3 bytes, times 8 bits.
                double storageBits = storageInGigabytes * 1024.0 * 1024.0 * 1024.0 * 8.0;
                double totalSeconds = storageBits / bitsPerSecond;
                return (int)(totalSeconds / (24 * 60 * 60)); // Truncate
            }
            return 0;
        }

        private void loadRecordingMode(List<ServerTypedNamedValue> res)
        {
            int recordModeValue = 0;
            // Indexes the cached virtual cameras by this camera's channel number, so the list must
            // be ordered by channel and long enough. Mode "1" means continuous recording is on and
            // "0" means it is not.
            if (_virtualCameras[Camera.Channel].continuousRecordEnabledSpecified &&
                _virtualCameras[Camera.Channel].continuousRecordEnabled)
            {
                recordModeValue = 1;
            }
            add(res, PREFIX_DVR + ".Record.Mode", "" + recordModeValue);

            // RecordAudioOnAlarm is "true" only for a specified Alarms audio mode.
            if (_virtualCameras[Camera.Channel].audioRecordModeSpecified &&
                _virtualCameras[Camera.Channel].audioRecordMode == AudioRecordMode.Alarms)
            {
                add(res, PREFIX_DVR + ".RecordAudioOnAlarm", "true");
            }
            else
            {
                add(res, PREFIX_DVR + ".RecordAudioOnAlarm", "false");
            }
        }

        /// <summary>
        /// Load Storage Settings
        /// </summary>
        /// <returns></returns>
        private List<ServerTypedNamedValue> loadStorage()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                // The caches are cleared first. A failure later in this method then leaves them
                // empty, and CalculateDaysOfStorage returns 0 instead of using data from an
                // earlier load.
                _virtualCameras = null;
                _streamChannels = null;
                _storageInGigabytes = 0.0;
                CyvitixVirtualCameraList virt = load("PSIA/CYVITIX/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
                if (virt != null && virt.CyvitixVirtualCamera != null)
                {
                    _virtualCameras = virt.CyvitixVirtualCamera;
                    // Record-mode pairs are added only when the virtual camera list loads.
                    loadRecordingMode(res);
                }
                StreamingChannelList strm = load("PSIA/Streaming/channels",typeof(StreamingChannelList)) as StreamingChannelList;
                if (strm != null)
                {
                    _streamChannels = strm.StreamingChannel;
                    StreamingChannel hiQ = null, lowQ = null, mjpeg = null;
                    // The first three streams for this channel, in device list order, are taken as
                    // high quality (alarm), low quality (non-alarm) and MJPEG.
                    getThreeStreams(_streamChannels, Camera.Channel, ref hiQ, ref lowQ, ref mjpeg);
                    if (hiQ != null && hiQ.Video != null && hiQ.Video.Extensions != null && hiQ.Video.Extensions.CyvitixVideo != null)
                    {
                        add(res, PREFIX_STREAMING + ".ImageSize.Alarm", getResolutionCode(hiQ.Video));
                        add(res, PREFIX_STREAMING + ".FrameRate.Alarm", loadFramerate(hiQ.Video.maxFrameRate));
                        add(res, PREFIX_STREAMING + ".Recording.Min.FrameRate", loadFramerate(hiQ.Video.Extensions.CyvitixVideo.minFrameRate));
                        // Max BitRate = CBR is obsolete, therefore getBitrate uses vbrUpper if no CBR
                        add(res, PREFIX_STREAMING + ".BitRate.Alarm", "" + getBitrate(hiQ.Video));
                        // Min BitRate = V Min is obsolete, therefore getMinBitrate uses CBR if no vbrLower
                        add(res, PREFIX_STREAMING + ".Recording.Min.BitRate", "" + getMinBitrate(hiQ.Video));
                        add(res, PREFIX_STREAMING + ".Profile.Alarm", getProfile(hiQ.Video.Extensions.CyvitixVideo.profile));
                        // preRecordDuration is in seconds and the Preframe setting in
                        // milliseconds: 3 becomes "3000", and fillStreamChannelsOfCamera divides
                        // by 1000 on the way back.
                        add(res, PREFIX_DVR + ".Record.Hiq.Preframe", "" + (hiQ.Video.Extensions.CyvitixVideo.preRecordDuration * 1000));
                    }
                    if (lowQ != null && lowQ.Video != null && lowQ.Video.Extensions != null && lowQ.Video.Extensions.CyvitixVideo != null)
                    {
                        add(res, PREFIX_STREAMING + ".ImageSize.NonAlarm", getResolutionCode(lowQ.Video));
                        add(res, PREFIX_STREAMING + ".FrameRate.NonAlarm", loadFramerate(lowQ.Video.maxFrameRate));
                        add(res, PREFIX_STREAMING + ".BitRate.NonAlarm", "" + getBitrate(lowQ.Video));
                        add(res, PREFIX_STREAMING + ".Profile.NonAlarm", getProfile(lowQ.Video.Extensions.CyvitixVideo.profile));
                        add(res, PREFIX_DVR + ".Record.Lowq.Preframe", "" + (lowQ.Video.Extensions.CyvitixVideo.preRecordDuration * 1000));
                    }
                    if (mjpeg != null && mjpeg.Video != null)
                    {
                        add(res, PREFIX_STREAMING + ".Jpeg.ImageSize", getResolutionCode(mjpeg.Video));
                        // A rate of at least 1 frame/s counts as motion mode "0". Below that the
                        // stream is in periodic mode "1", and its rate is turned into a period.
                        if (mjpeg.Video.maxFrameRate >= 1.0)
                        {
                            add(res, PREFIX_STREAMING + ".Jpeg.Mode", "0");
                            add(res, PREFIX_STREAMING + ".Jpeg.Motion.FrameRate", "" + mjpeg.Video.maxFrameRate);
                            add(res, PREFIX_STREAMING + ".Jpeg.Motion.BitRate", "" + getBitrate(mjpeg.Video));
                        }
                        else // Periodic mode
                        {
                            add(res, PREFIX_STREAMING + ".Jpeg.Mode", "1");
                            // Ugly conversion between rep rate (in frames/second) used by PSIA, and period (in seconds) used by 1.x:
                            double periodic = 60.0;
                            // The period is 1/rate rounded to whole seconds: 0.1 gives 10, and 0.4
                            // gives 2.5, which rounds to 3. A rate of 0 keeps the 60-second
                            // default.
                            if (mjpeg.Video.maxFrameRate > 0.0)
                            {
                                periodic = 1.0 / mjpeg.Video.maxFrameRate;
                            }
                            add(res, PREFIX_STREAMING + ".Jpeg.Periodic.FramePeriod", "" + (int)((periodic)+0.5)); // +0.5 to round
                            int quality = mjpeg.Video.fixedQuality;
                            add(res, PREFIX_STREAMING + ".Jpeg.Periodic.Quality", "" + quality);
                            // Periodic mode requires these fields set to zero (and they always are in device)
                            add(res, PREFIX_STREAMING + ".Jpeg.Motion.FrameRate", "" + 0);
                            add(res, PREFIX_STREAMING + ".Jpeg.Motion.BitRate", "" + 0);
                        }
                    }
                    // Storage is read only when the streaming list loaded, and only the first
                    // volume is used. Retention reads 0 when the device does not specify it.
                    CyvitixVideoStorageList storage = load("PSIA/CYVITIX/System/Storage/volumes", typeof(CyvitixVideoStorageList)) as CyvitixVideoStorageList;
                    if (storage != null)
                    {
                        CyvitixVideoStorage[] volumes = storage.CyvitixVideoStorage;
                        if (volumes != null && volumes.Length > 0)
                        {
                            CyvitixVideoStorage volume = volumes[0];
                            // SizeGB is reported even when the capacity is unspecified, but only a
                            // specified capacity feeds _storageInGigabytes.
                            if (volume.capacitySpecified)
                            {
                                _storageInGigabytes = volume.capacity;
                            }
                            add(res, PREFIX_DVR + ".Storage.SizeGB", "" + volume.capacity);
                            int retentionDays = 0;
                            if (volume.retentionDaysSpecified)
                            {
                                retentionDays = volume.retentionDays;
                            }
                            add(res, PREFIX_DVR + ".Cleanup.Retention", "" + retentionDays);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bad("loadStorage", ex);
            }
            return res;
        }

        private void getThreeStreams(TelviTec.PSIA.StreamingChannel[] streamChannels, int channel,
            ref TelviTec.PSIA.StreamingChannel hiQ, ref TelviTec.PSIA.StreamingChannel lowQ, ref TelviTec.PSIA.StreamingChannel mjpeg)
        {
            // The outputs are reset first, so a null list or a channel with no streams yields
            // three nulls. A stream matches when its video input id equals the channel number as
            // text. Matches after the third are ignored, and with only two matches mjpeg stays
            // null.
            hiQ = lowQ = mjpeg = null;
            if (streamChannels != null)
            {
                foreach (TelviTec.PSIA.StreamingChannel s in streamChannels)
                {
                    if (s.Video != null && s.Video.videoInputChannelID == "" + channel)
                    {
                        if (hiQ == null)
                        {
                            hiQ = s;
                        }
                        else if (lowQ == null)
                        {
                            lowQ = s;
                        }
                        else if (mjpeg == null)
                        {
                            mjpeg = s;
                        }
                    }
                }
            }
        }

        #region stream channels fiddling

        private int getMaxBitrate(StreamingChannelVideo video)
        {
            // Reads vbrUpper regardless of its Specified flag; a null video gives 0.
            if (video == null)
            {
                return 0;
            }
            return video.vbrUpper;
        }

        private int getBitrate(StreamingChannelVideo video)
        {
            // A specified constant bitrate wins, then a specified VBR upper bound, else 0. For
            // example, CBR unset and vbrUpper 4000 give 4000.
            int bitrate = 0;
            if (video.constantBitRateSpecified)
            {
                bitrate = video.constantBitRate;
            } else if (video.vbrUpperSpecified)
            {
                bitrate = video.vbrUpper;
            }
            return bitrate;
        }

        private int getMinBitrate(StreamingChannelVideo video)
        {
            // Same order as getBitrate, but the fallback is the specified VBR lower bound.
            int bitrate = 0;
            if (video.constantBitRateSpecified)
            {
                bitrate = video.constantBitRate;
            }
            else if (video.vbrLowerSpecified)
            {
                bitrate = video.vbrLower;
            }
            return bitrate;
        }

        private string getProfile(ProfileType psiaProfile)
        {
            // Profile codes are Baseline "0", Main "1" and High "2"; any other profile reads as
            // "0". getPsiaProfile is the inverse and sends unknown codes as Baseline.
            string profile = "0";
            switch(psiaProfile)
            {
                case ProfileType.Baseline:
                    profile = "0";
                    break;
                case ProfileType.Main:
                    profile = "1";
                    break;
                case ProfileType.High:
                    profile = "2";
                    break;
            }
            return profile;
        }

        private ProfileType getPsiaProfile(string profile)
        {
            ProfileType psiaProfile = ProfileType.Baseline;
            switch (profile)
            {
                case "0":
                    psiaProfile = ProfileType.Baseline;
                    break;
                case "1":
                    psiaProfile = ProfileType.Main;
                    break;
                case "2":
                    psiaProfile = ProfileType.High;
                    break;
            }
            return psiaProfile;
        }

        private string getResolutionCode(StreamingChannelVideo video)
        {
            // Packs width and height with Res, then maps known sizes to codes; other sizes come
            // out as "WxH" text.
            int resVal = Res(video.videoResolutionWidth, video.videoResolutionHeight);
            string code = ResToCode(resVal);
            return code;
        }

        private void setResolution(string resolutionSettingName, StreamingChannelVideo video)
        {
            // The code comes from pending or working settings. A "WxH" string is parsed by
            // CodeToRes and unpacked back into the video's width and height.
            string code = getString(resolutionSettingName);
            int resVal = CodeToRes(code);
            video.videoResolutionWidth = ResWidth(resVal);
            video.videoResolutionHeight = ResHeight(resVal);
        }
        #endregion

        #region Resolution calculations
        // ***************************************
        // Resolution manipulation

        /// <summary>
        /// Map from resolution value to code
        /// </summary>
        /// <param name="resVal"></param>
        /// <returns></returns>
        public static string ResToCode(int resVal)
        {
            // Known codes: "0" 704x480, "1" 1920x1080, "2" 1280x720, "3" 960x540, "4" 480x270, "5"
            // 352x240. Any other size is written as width, "x", height, e.g. 640x360 gives
            // "640x360".
            string code = "";
            if (resVal == Res(704, 480))
            {
                code = "0";
            }
            else if (resVal == Res(1920, 1080))
            {
                code = "1";
            }
            else if (resVal == Res(1280, 720))
            {
                code = "2";
            }
            else if (resVal == Res(960, 540))
            {
                code = "3";
            }
            else if (resVal == Res(480, 270))
            {
                code = "4";
            }
            else if (resVal == Res(352, 240))
            {
                code = "5";
            }
            else
            {
                int width = ResWidth(resVal);
                int height = ResHeight(resVal);
                code = width + "x" + height;
            }
            return code;
        }

        /// <summary>
        /// Map from a resolution code to its value
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static int CodeToRes(string code)
        {
            // Inverse of ResToCode. For any other code, the width comes from the text Rip returns
            // for the "x" split and the height from what Rip leaves in code, so "640x360" packs to
            // 64,000,360.
            int resVal = 0;
            switch (code)
            {
                case "0":
                    resVal = Res(704, 480);
                    break;
                case "1":
                    resVal = Res(1920, 1080);
                    break;
                case "2":
                    resVal = Res(1280, 720);
                    break;
                case "3":
                    resVal = Res(960, 540);
                    break;
                case "4":
                    resVal = Res(480, 270);
                    break;
                case "5":
                    resVal = Res(352, 240);
                    break;
                default:
                    string widthStr = Util.Rip(ref code, "x");
                    int width = Util.ParseIntNeutral(widthStr);
                    int height = Util.ParseIntNeutral(code);
                    resVal = Res(width, height);
                    break;
            }
            return resVal;
        }

        /// <summary>
        /// Pack a width and height into an int
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static int Res(int width, int height)
        {
            // Decimal packing of width*100000 + height, e.g. 1920x1080 gives 192,001,080. The
            // height must stay below 100000 to unpack, and widths from 21475 upward overflow int.
            return width * 100000 + height;
        }

        /// <summary>
        /// Unpack a width and height from resolution.
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        public static int ResWidth(int res)
        {
            // Integer division drops the height: 192,001,080 / 100000 = 1920.
            return (res / 100000);
        }

        /// <summary>
        /// Unpack height from a resolution
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        public static int ResHeight(int res)
        {
            // The remainder keeps the height: 192,001,080 % 100000 = 1080.
            return (res % 100000);
        }
        #endregion



	public static int GetCalibrationStatus(UICamera camera)
	{
		// Takes the analytics entry at this camera's channel position in the list. Unlike the
		// loaders, an error is only logged, with no dialog, and the result stays 0; a non-channel
		// camera also gets 0.
		int calibrationStatus = 0;
		try {
			if (camera.IsChannel) {
				CyvitixAnalyticsList list = Load(camera, "PSIA/CYVITIX/Analytics/channels", typeof(CyvitixAnalyticsList)) as CyvitixAnalyticsList;
				CyvitixAnalytics analytics = null;
				if (list != null && list.CyvitixAnalytics != null && list.CyvitixAnalytics.Length > camera.Channel) {
					analytics = list.CyvitixAnalytics[camera.Channel];
				}
				if (null != analytics && analytics.calibrationStatusSpecified) {
					calibrationStatus = analytics.calibrationStatus;
				}
			}
		} catch (Exception ex) {
			string name = "";
			if (camera != null) { name = camera.NameForLog; }
			Logger.GetInstance().WriteError("GetCalibrationStatus failed for Camera: " + name + " Exception: " + ex.Message);
		}
		return calibrationStatus;
	}

        private List<ServerTypedNamedValue> loadTime()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                Time time = load("PSIA/System/time", typeof(Time)) as Time;
                add(res, PREFIX_TIME + ".Timezone", time.timeZone);
                // The date and time are formatted as yyyy/MM/dd HH:mm:ss in the neutral culture;
                // sendTime reads the value back through Util.GetTimeFromString.
                add(res, PREFIX_TIME + ".DateTime", time.localTime.ToString("yyyy/MM/dd HH:mm:ss", Util.NeutralCulture));
                // EnableNTP is true only in NTP mode; EnableDHCPNTP appears only when the
                // extension is present.
                add(res, PREFIX_TIME + ".EnableNTP", boolText(time.timeMode == TimeMode.NTP));
                if (time.CyvitixTime != null)
                {
                    add(res, PREFIX_TIME + ".EnableDHCPNTP", boolText(time.CyvitixTime.ntpDhcp));
                }
                NTPServerList ntpServers = load("PSIA/System/time/ntpServers", typeof(NTPServerList)) as NTPServerList;
                // Only the first NTP server is shown, as host or host:port.
                string mainServer = ExtractMainNtpServer(ntpServers);

                add(res, PREFIX_TIME + ".NTPServer", mainServer);
            } catch (Exception ex)
            {
                bad("loadTime", ex);
            }
            return res;
        }

        private List<ServerTypedNamedValue> loadAnalytics()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                if (Camera.IsChannel)
                {
                    CyvitixAnalyticsList list = load("PSIA/CYVITIX/Analytics/channels", typeof(CyvitixAnalyticsList)) as CyvitixAnalyticsList;
                    CyvitixAnalytics analytics = null;
                    // Analytics exist per channel, and the list entry at the channel position is
                    // used. A list that is too short yields no pairs.
                    if (list != null && list.CyvitixAnalytics != null && list.CyvitixAnalytics.Length > Camera.Channel)
                    {
                        analytics = list.CyvitixAnalytics[Camera.Channel];
                    }
                    if (analytics != null)
                    {
                        // Mode codes are "1" Indoor, "2" Overhead, "3" ConfinedArea, "4"
                        // OutdoorHighSensitivity, and "0" for any mode not listed. sendAnalytics
                        // maps them back and sends unknown numbers as Outdoor.
                        switch (analytics.mode)
                        {
                            case AnalyticsMode.ConfinedArea:
                                add(res, PREFIX_ANALYTICS + ".Mode", "3");
                                break;
                            case AnalyticsMode.Indoor:
                                add(res, PREFIX_ANALYTICS + ".Mode", "1");
                                break;
                            case AnalyticsMode.Overhead:
                                add(res, PREFIX_ANALYTICS + ".Mode", "2");
                                break;
                            case AnalyticsMode.OutdoorHighSensitivity:
                                add(res, PREFIX_ANALYTICS + ".Mode", "4");
                                break;
                            default:
                                add(res, PREFIX_ANALYTICS + ".Mode", "0");
                                break;
                        }
                        add(res, PREFIX_ANALYTICS + ".NoiseFiltering", boolText(analytics.noiseFiltering));
                        add(res, PREFIX_ANALYTICS + ".Calibration", boolText(analytics.calibration));
                        // Flags with a Specified twin read true only when both the value and its
                        // Specified flag are set.
                        add(res, PREFIX_ANALYTICS + ".CalibrationLearningStop", boolText(analytics.calibrationLearningStop && analytics.calibrationLearningStopSpecified));
                        add(res, PREFIX_ANALYTICS + ".IsSupportingOutdoorHighSensitivity", boolText(analytics.isSupportingOutdoorHighSensitivity && analytics.isSupportingOutdoorHighSensitivitySpecified));
                        // This value is emitted under the Streaming.Boxes name, which
                        // CollapseGroupNames and SetCameraSettings route to the analytics
                        // category.
                        add(res, "Streaming.Boxes", boolText(analytics.boxes));
                        add(res, PREFIX_ANALYTICS + ".Filter.Minheight.Person", "" + analytics.personMinHeight);
                        add(res, PREFIX_ANALYTICS + ".Filter.Maxheight.Person", "" + analytics.personMaxHeight);
                        add(res, PREFIX_ANALYTICS + ".Filter.Minwidth.Person", "" + analytics.personMinWidth);
                        add(res, PREFIX_ANALYTICS + ".Filter.Maxwidth.Person", "" + analytics.personMaxWidth);
                        add(res, PREFIX_ANALYTICS + ".Filter.Minheight.Vehicle", "" + analytics.vehicleMinHeight);
                        add(res, PREFIX_ANALYTICS + ".Filter.Maxheight.Vehicle", "" + analytics.vehicleMaxHeight);
                        add(res, PREFIX_ANALYTICS + ".Filter.Minwidth.Vehicle", "" + analytics.vehicleMinWidth);
                        add(res, PREFIX_ANALYTICS + ".Filter.Maxwidth.Vehicle", "" + analytics.vehicleMaxWidth);
                        add(res, PREFIX_ANALYTICS + ".Filter.Minheight.Suspicious", "" + analytics.suspiciousMinHeight);
                        add(res, PREFIX_ANALYTICS + ".Filter.Maxheight.Suspicious", "" + analytics.suspiciousMaxHeight);
                        add(res, PREFIX_ANALYTICS + ".Filter.Minwidth.Suspicious", "" + analytics.suspiciousMinWidth);
                        add(res, PREFIX_ANALYTICS + ".Filter.Maxwidth.Suspicious", "" + analytics.suspiciousMaxWidth);

                        // CalibrationStatus falls back to 0 when unspecified, as in
                        // GetCalibrationStatus.
                        int calibrationStatus = 0;
                        if (analytics.calibrationStatusSpecified) {
                            calibrationStatus = analytics.calibrationStatus;
                        }
                        add(res, PREFIX_ANALYTICS + ".CalibrationStatus", "" + calibrationStatus);
                    }
                }
            } catch (Exception ex)
            {
                bad("loadAnalytics", ex);
            }
            return res;
        }

        private List<ServerTypedNamedValue> loadEmail()
        {
            List<ServerTypedNamedValue> res = new List<ServerTypedNamedValue>();
            try
            {
                MailingNotificationList list = load("PSIA/Custom/Event/notification/mailing", typeof(MailingNotificationList)) as MailingNotificationList;
                // Only the first mailing notification is shown. The server field carries either
                // the hostname or the IP address text, depending on the format type, and the port
                // is empty when unspecified.
                if (list != null && list.MailingNotification != null && list.MailingNotification.Length > 0)
                {
                    MailingNotification mailing = list.MailingNotification[0];
                    if (mailing != null)
                    {
                        if (mailing.addressingFormatType == AddressingFormat.hostname)
                        {
                            add(res, PREFIX_EMAIL + ".Smtp.Server", mailing.hostName);
                        }
                        else
                        {
                            add(res, PREFIX_EMAIL + ".Smtp.Server", mailing.ipAddress);
                        }
                        if (mailing.portNoSpecified)
                        {
                            add(res, PREFIX_EMAIL + ".Smtp.Port", "" + mailing.portNo);
                        }
                        else
                        {
                            add(res, PREFIX_EMAIL + ".Smtp.Port", "");
                        }
                        // Username and password go into the result as plain values, like any other
                        // setting.
                        add(res, PREFIX_EMAIL + ".Smtp.Username", mailing.accountName);
                        add(res, PREFIX_EMAIL + ".Smtp.Password", mailing.password);
                        if (mailing.Extensions != null && mailing.Extensions.CyvitixMailingNotification != null)
                        {
                            CyvitixMailingNotification cyvitix = mailing.Extensions.CyvitixMailingNotification;
                            add(res, PREFIX_EMAIL + ".Smtp.From", cyvitix.fromField);
                            add(res, PREFIX_EMAIL + ".SubjectPrefix", cyvitix.subjectPrefix);
                            add(res, PREFIX_EMAIL + ".External.Address", cyvitix.externAddress);
                            add(res, PREFIX_EMAIL + ".External.HttpsPort", cyvitix.externPortSpecified ? "" + cyvitix.externPort : "");
                            add(res, PREFIX_EMAIL + ".Enabled", boolText(cyvitix.enabled));
                        }
                    }
                }
            } catch (Exception ex)
            {
                bad("loadEmail", ex);
            }
            return res;
        }

        public override void SetCameraSettings(ServerTypedNamedValue[] values, Dictionary<string, string> allWorkingSettings)
        {
            // The pending values are reset on every call. The caller's dictionary becomes the
            // working set by reference, so later Feedback calls write into it.
            _settingsToSet.Clear();
            _allWorkingSettings = allWorkingSettings;
            HashSet<string> detectedCategories = new HashSet<string>();
            // Each name adds routed categories: Streaming.Boxes goes to Analytics, DVR to
            // Streaming and PTZ to Video, and any other name to every prefix it starts with. A
            // repeated name keeps its last value.
            foreach(ServerTypedNamedValue value in values)
            {
                if (value.name == "Streaming.Boxes")
                {
                    detectedCategories.Add(PREFIX_ANALYTICS);
                }
                else if (value.name.StartsWith(PREFIX_DVR))
                {
                    detectedCategories.Add(PREFIX_STREAMING);
                } else if (value.name.StartsWith(PREFIX_PTZ)) {
                    detectedCategories.Add(PREFIX_VIDEO);
                }
                else
                {
                    foreach (string prefix in _prefixes)
                    {
                        if (value.name.StartsWith(prefix))
                        {
                            detectedCategories.Add(prefix);
                        }
                    }
                }
                _settingsToSet[value.name] = value.value;
            }
            // One sender runs per category and reads every field it needs through getString, so
            // unchanged values come from the working set. Exceptions from the senders are not
            // caught here: a failure stops the categories not yet sent, and the set's order is not
            // defined.
            foreach(string prefix in detectedCategories)
            {
                switch (prefix)
                {
                    case PREFIX_NETWORK:
                        sendNetwork();
                        break;
                    case PREFIX_VIDEO:
                        sendVideo();
                        break;
                    case PREFIX_AUDIO:
                        sendAudio();
                        break;
                    case PREFIX_ALARM:
                        sendIO();
                        break;
                    case PREFIX_STREAMING:
                        sendStorage();
                        break;
                    case PREFIX_TIME:
                        sendTime();
                        break;
                    case PREFIX_ANALYTICS:
                        sendAnalytics();
                        break;
                    case PREFIX_EMAIL:
                        sendEmail();
                        break;
                }
            }
        }

        private void sendNetwork()
        {
            // Device info is loaded and patched, so fields this class does not manage are sent
            // back as they were. The port and HTTPS fields are marked specified only when pending,
            // but their values are always filled from getString.
            DeviceInfo info = load("PSIA/System/deviceInfo", typeof(DeviceInfo)) as DeviceInfo;
            if (info.Extensions == null)
            {
                info.Extensions = new DeviceInfoExt();
            }
            if (info.Extensions.CyvitixDeviceInfo == null)
            {
                info.Extensions.CyvitixDeviceInfo = new CyvitixDeviceInfo();
            }
            info.Extensions.CyvitixDeviceInfo.httpsEnabledSpecified = present(PREFIX_NETWORK + ".HTTP.EnableHTTPS");
            info.Extensions.CyvitixDeviceInfo.httpPortSpecified = present(PREFIX_NETWORK + ".HTTP.Port");
            info.Extensions.CyvitixDeviceInfo.httpsPortSpecified = present(PREFIX_NETWORK + ".HTTP.HTTPSPort");
            info.Extensions.CyvitixDeviceInfo.rtspPortSpecified = present(PREFIX_NETWORK + ".RTSP.Port");
            info.Extensions.CyvitixDeviceInfo.httpsEnabled = getBool(PREFIX_NETWORK + ".HTTP.EnableHTTPS");
            info.Extensions.CyvitixDeviceInfo.httpPort = getInt(PREFIX_NETWORK + ".HTTP.Port");
            info.Extensions.CyvitixDeviceInfo.httpsPort = getInt(PREFIX_NETWORK + ".HTTP.HTTPSPort");
            info.Extensions.CyvitixDeviceInfo.rtspPort = getInt(PREFIX_NETWORK + ".RTSP.Port");
            if (present(PREFIX_NETWORK + ".HTTP.Authentication"))
            {
                info.Extensions.CyvitixDeviceInfo.webAuthenticationTypeSpecified = true;
                string val = getString(PREFIX_NETWORK + ".HTTP.Authentication");
                // Authentication "0" selects basic, and any other text, "1" included, selects
                // digest.
                info.Extensions.CyvitixDeviceInfo.webAuthenticationType = (val == "0" ? HttpAuthenticationType.basic : HttpAuthenticationType.digest);
            }
            if (present(PREFIX_NETWORK + ".RTSP.Authentication.Enabled"))
            {
                info.Extensions.CyvitixDeviceInfo.rtspAuthenticationEnabledSpecified = true;
                string val = getString(PREFIX_NETWORK + ".RTSP.Authentication.Enabled");
                info.Extensions.CyvitixDeviceInfo.rtspAuthenticationEnabled = (val == "true");
            }

            send("PSIA/System/deviceInfo", info);

            NetworkInterfaceList interfaces = load("PSIA/System/Network/interfaces", typeof(NetworkInterfaceList)) as NetworkInterfaceList;
            NetworkInterface nic = interfaces.NetworkInterface[0];
            TelviTec.PSIA.IPAddress ip = nic.IPAddress;
            if (ip.Extensions == null)
            {
                ip.Extensions = new IPAddressExt();
            }
            if (ip.Extensions.CyvitixIPAddress == null)
            {
                ip.Extensions.CyvitixIPAddress = new CyvitixIPAddress();
            }
            // The addressing mode, static IP and subnet change only when pending; otherwise the
            // loaded values go back unchanged.
            if (present(PREFIX_NETWORK + ".Address.EnableDHCP"))
            {
                bool val = getBool(PREFIX_NETWORK + ".Address.EnableDHCP");
                ip.addressingType = val ? IpAddressingType.dynamic : IpAddressingType.@static;
            }
            if (present(PREFIX_NETWORK + ".Address.StaticIP"))
            {
                ip.ipAddress = getString(PREFIX_NETWORK + ".Address.StaticIP");
            }
            if (present(PREFIX_NETWORK + ".Address.StaticSubnet"))
            {
                ip.subnetMask = getString(PREFIX_NETWORK + ".Address.StaticSubnet");
            }

            // The gateway and DNS objects are always replaced with strings from getString, so a
            // value missing from both dictionaries is sent as an empty string.
            ip.DefaultGateway = new IPAddressDefaultGateway();
            ip.DefaultGateway.ipAddress = getString(PREFIX_NETWORK + ".Address.DefaultRouter");

            ip.PrimaryDNS = new IPAddressPrimaryDNS();
            ip.PrimaryDNS.ipAddress = getString(PREFIX_NETWORK + ".Address.PrimaryDNSServer");

            ip.SecondaryDNS = new IPAddressSecondaryDNS();
            ip.SecondaryDNS.ipAddress = getString(PREFIX_NETWORK + ".Address.SecondaryDNSServer");

            if (present(PREFIX_NETWORK + ".Address.DNSDHCP"))
            {
                bool val = getBool(PREFIX_NETWORK + ".Address.DNSDHCP");
                ip.Extensions.CyvitixIPAddress.dnsAddressingType = val ? IpAddressingType1.dynamic : IpAddressingType1.@static;
                ip.Extensions.CyvitixIPAddress.dnsAddressingTypeSpecified = true;
            }
            if (present(PREFIX_NETWORK + ".Address.HostNameValue"))
            {
                ip.Extensions.CyvitixIPAddress.hostname = getString(PREFIX_NETWORK + ".Address.HostNameValue");
            }
            // If enable is pending and true, or an allowed-address list is pending, the filter is
            // rebuilt from that list. If enable is pending and false, a disabled empty filter is
            // installed. With neither pending, the loaded filter goes back untouched.
            bool filterEnablePresent = present(PREFIX_NETWORK + ".Firewall.EnableIPFiltering");
            bool filterEnablePositive = getBool(PREFIX_NETWORK + ".Firewall.EnableIPFiltering");
            bool filterPresent = present(PREFIX_NETWORK + ".Firewall.AllowedIPAddresses");
            _log.WriteInfo("IP Filtering: filterEnablePresent: {0}, filterEnablePositive: {1}, filterPresent: {2}",
                filterEnablePresent, filterEnablePositive, filterPresent);
            if ((filterEnablePresent && filterEnablePositive != false) || filterPresent)
            {
                nic.IPFilter = makeIPFilter();
            } else if (filterEnablePresent && !filterEnablePositive)
            {
                nic.IPFilter = makeEmptyIPFilter();
            }

            // Only the first interface is written, matching the index 0 that loadNetwork reads.
            send("PSIA/System/Network/interfaces/0", nic);

            // Anonymous web access is rebuilt and sent on every Network save, with all three flags
            // marked specified, even when none of them is pending.
            CyvitixAnonymousWebAccess webAccess = new CyvitixAnonymousWebAccess();
            webAccess.enabled = getBool(PREFIX_NETWORK + ".Webui.Anonymous.Enabled");
            webAccess.settingsEnabled = getBool(PREFIX_NETWORK + ".Webui.Anonymous.Settings.Enabled");
            webAccess.advancedEnabled = getBool(PREFIX_NETWORK + ".Webui.Anonymous.Advanced.Enabled");
            webAccess.enabledSpecified = webAccess.settingsEnabledSpecified = webAccess.advancedEnabledSpecified = true;
            send("PSIA/CYVITIX/Security/AAA/Anonymous/web", webAccess);
        }

        private IPFilter makeIPFilter()
        {
            // Each comma-separated entry becomes a single-address range with ids counting from 1;
            // "A,B" gives ids "1" and "2", each with start and end set to the same text. The
            // filter is enabled with allow permission.
            IPFilter filter = new IPFilter();
            string whitelist = getString(PREFIX_NETWORK + ".Firewall.AllowedIPAddresses");
            string[] addresses = whitelist.Split(new char[] { ',' });
            if (addresses != null && addresses.Length > 0)
            {
                filter.enabled = true;
                filter.permissionTypeSpecified = true;
                filter.permissionType = Permission.allow;
                filter.IPFilterAddressList = new IPFilterAddressList();
                filter.IPFilterAddressList.IPFilterAddress = new IPFilterAddress[addresses.Length];
                for (int i = 0; i < addresses.Length; i++)
                {
                    filter.IPFilterAddressList.IPFilterAddress[i] = new IPFilterAddress();
                    filter.IPFilterAddressList.IPFilterAddress[i].id = ""+(i+1);
                    filter.IPFilterAddressList.IPFilterAddress[i].addressFilterType = IpAddressFilterType.range;
                    IPFilterAddressAddressRange range = new IPFilterAddressAddressRange();
                    range.startIPAddress = range.endIPAddress = addresses[i];
                    filter.IPFilterAddressList.IPFilterAddress[i].Item = range;
                }
            }
            return filter;
        }

        private IPFilter makeEmptyIPFilter()
        {
            // Disabled, allow permission and no address list: this is what sendNetwork installs
            // when filtering is switched off.
            return (new IPFilter()
                    {
                        enabled = false,
                        permissionTypeSpecified = true,
                        permissionType = Permission.allow
                    });
        }

        private void sendVideo()
        {
            if (Camera.IsChannel)
            {
                // The input channel is built fresh rather than loaded, so only id, inputPort, the
                // day/night times, the camera type and, on suitable versions, the standard are
                // sent.
                VideoInputChannel info = new VideoInputChannel();
                info.id = info.inputPort = "" + Camera.Channel;
                // Day/night times apply to non-IP inputs only. Each time must parse exactly as
                // HH:mm:ss in the neutral culture; either one parsing turns the schedule on, and a
                // time that does not parse is left unset.
                if (!Camera.IsIpCamera)
                {
                    string endTimeKey = PREFIX_VIDEO + ".Encoder.DayNight.DayTime";
                    string startTimeKey = PREFIX_VIDEO + ".Encoder.DayNight.NightTime";
                    string dayTime = getString(endTimeKey);
                    info.DayNightFilter = new VideoInputChannelDayNightFilter();
                    DateTime when;
                    if (DateTime.TryParseExact(dayTime, "HH:mm:ss", Util.NeutralCulture, DateTimeStyles.NoCurrentDateDefault, out when))
                    {
                        info.DayNightFilter.endTime = MiscUtils.StupidifyTime(when);
                        info.DayNightFilter.endTimeSpecified = true;
                        info.DayNightFilter.switchScheduleEnabledSpecified = info.DayNightFilter.switchScheduleEnabled = true;
                    }
                    dayTime = getString(startTimeKey);
                    if (DateTime.TryParseExact(dayTime, "HH:mm:ss", Util.NeutralCulture, DateTimeStyles.NoCurrentDateDefault, out when))
                    {
                        info.DayNightFilter.beginTime = MiscUtils.StupidifyTime(when);
                        info.DayNightFilter.beginTimeSpecified = true;
                        info.DayNightFilter.switchScheduleEnabledSpecified = info.DayNightFilter.switchScheduleEnabled = true;
                    }
                }
                info.Extensions = new VideoInputChannelExt();
                info.Extensions.CyvitixVideoInputChannel = new CyvitixVideoInputChannel();
                CameraType camType = CameraType.Auto;
                string camTypeValue = getString(PREFIX_VIDEO + ".Encoder.Camera.Type");
                switch (camTypeValue)
                {
                    case "1":
                        camType = CameraType.BlackandWhite;
                        break;
                    case "0":
                        camType = CameraType.Color;
                        break;
                    case "2":
                        camType = CameraType.Auto;
                        break;
                    case "3":
                        camType = CameraType.Thermal;
                        break;
                }
                info.Extensions.CyvitixVideoInputChannel.cameraType = camType;
                info.Extensions.CyvitixVideoInputChannel.cameraTypeSpecified = true;
                // The video standard is written only when IsVersion accepts VERSION_4_0_1 and the
                // input is not an IP camera. Codes are "0" auto, "1" NTSC and "2" PAL; anything
                // else gives auto.
                if (Camera.IsVersion(UICamera.VERSION_4_0_1, "") && !Camera.IsIpCamera)
                {
                    VideoStandard standard = VideoStandard.Auto;
                    string standardValue = getString(PREFIX_VIDEO + ".Encoder.Standard");
                    switch (standardValue)
                    {
                        case "0":
                            standard = VideoStandard.Auto;
                            break;
                        case "1":
                            standard = VideoStandard.NTSC;
                            break;
                        case "2":
                            standard = VideoStandard.PAL;
                            break;
                    }
                    info.Extensions.CyvitixVideoInputChannel.standard = standard;
                    info.Extensions.CyvitixVideoInputChannel.standardSpecified = true;
                }
                send("PSIA/System/Video/inputs/channels/" + Camera.Channel, info);

                // The PTZ channel is loaded only to check that one exists; sendPTZ builds its own
                // object.
                PTZChannel ptz = load("PSIA/PTZ/channels/" + Camera.Channel, typeof(PTZChannel)) as PTZChannel;
                if (ptz != null)
                {
                    sendPTZ();
                }

                // The virtual camera is written only when Encoder.Enabled is pending and differs
                // from the device's value.
                if (present(PREFIX_VIDEO + ".Encoder.Enabled"))
                {
                    bool enabled = getBool(PREFIX_VIDEO + ".Encoder.Enabled");
                    CyvitixVirtualCamera virtualCam = load("PSIA/CYVITIX/System/VirtualCamera/channels/" + Camera.Channel, typeof(CyvitixVirtualCamera)) as CyvitixVirtualCamera;
                    if (virtualCam != null && virtualCam.enabled != enabled)
                    {
                        virtualCam.enabled = enabled;
                        send("PSIA/CYVITIX/System/VirtualCamera/channels/" + Camera.Channel, virtualCam);
                    }
                }
            }
        }

        private void sendPTZ()
        {
            // The PTZ object is built fresh, so it carries only id, enabled, protocol, home
            // timeout and the optional serial id. An unknown protocol code leaves controlProtocol
            // unset.
            PTZChannel ptz = new PTZChannel();
            ptz.id = "" + Camera.Channel;
            ptz.enabled = getBool(PREFIX_PTZ + ".Enabled");
            string protocolValue = getString(PREFIX_PTZ + ".Protocol");

            switch (protocolValue)
            {
                case "0":
                    ptz.controlProtocol = "pelco-d";
                    break;
                case "1":
                    ptz.controlProtocol = "pelco-p";
                    break;
                case "vapix":
                    ptz.controlProtocol = "vapix";
                    break;
                case "onvif":
                    ptz.controlProtocol = "onvif";
                    break;
            }

            ptz.Extensions = new PTZChannelExt();
            ptz.Extensions.CyvitixPTZChannel = new CyvitixPTZChannel();
            ptz.Extensions.CyvitixPTZChannel.homeTimeoutSpecified = true;
            // Home timeout is always marked specified, so a value is sent even when the user did
            // not change it.
            ptz.Extensions.CyvitixPTZChannel.homeTimeout = getInt(PREFIX_PTZ + ".HomeTimeout");

            if (ptz.enabled)
            {
                // Serial port 0 is configured only for an enabled Pelco camera. The baud rate is
                // set only when a value exists, and the port is always enabled in half duplex.
                if (ptz.controlProtocol == "pelco-d" || ptz.controlProtocol == "pelco-p")
                {
                    SerialPort serial = load("PSIA/System/Serial/ports/0", typeof(SerialPort)) as SerialPort;
                    if (serial != null)
                    {
                        string baudRateValue = getString(PREFIX_PTZ + ".BaudRate");

                        if (baudRateValue != "")
                        {
                            serial.baudRate = getInt(PREFIX_PTZ + ".BaudRate");
                        }
                        serial.enabled = true;
                        serial.duplexMode = SerialDuplexMode.half;
                        send("PSIA/System/Serial/ports/0", serial);
                    }
                }
            }

            // Generally, changing serial protocol changes all existing serial cameras
            if (present(PREFIX_PTZ + ".Protocol"))
            {
                // Other channels are switched only when the protocol was changed in this call and
                // is a Pelco one; onvif and vapix stay per camera.
                if (ptz.controlProtocol == "pelco-d" || ptz.controlProtocol == "pelco-p")
                {
                    ensureCommonProtocol(ptz.id, ptz.controlProtocol);
                }
            }

            // Serial ids 1..255 are accepted. 0 or 256 is logged and left out, while "12" is sent
            // as 12.
            if (ptz.controlProtocol == "pelco-d" || ptz.controlProtocol == "pelco-p")
            {
                if (present(PREFIX_PTZ + ".SerialId"))
                {
                    string ptzSerialIdValue = getString(PREFIX_PTZ + ".SerialId");
                    if (!string.IsNullOrWhiteSpace(ptzSerialIdValue))
                    {
                        int serialId = Util.ParseIntNeutral(ptzSerialIdValue);
                        if (1 <= serialId && serialId <= 255)
                        {
                            ptz.Extensions.CyvitixPTZChannel.serialId = serialId;
                            ptz.Extensions.CyvitixPTZChannel.serialIdSpecified = true;
                        } else
                        {
                            _log.WriteError("PsiaSettingsProvider: sendPTZ: Internal error: Serial ID '{0}' out of range.", ptzSerialIdValue);
                        }
                    }
                }
            }

            // This put comes last, after ensureCommonProtocol has updated the other channels.
            send("PSIA/PTZ/channels/" + Camera.Channel, ptz);
        }

        private void ensureCommonProtocol(string initiatorId, string protocol)
        {
            // Loads every PTZ channel and puts each one except the initiator back with the new
            // protocol, one request per channel. Ids are compared as text, and sendPTZ writes the
            // initiator afterwards.
            PTZChannelList list = load("PSIA/PTZ/channels", typeof(PTZChannelList)) as PTZChannelList;
            if (list != null && list.PTZChannel != null)
            {
                foreach (PTZChannel ch in list.PTZChannel)
                {
                    if (ch.id != initiatorId)
                    {
                        ch.controlProtocol = protocol;
                        send("PSIA/PTZ/channels/" + ch.id, ch);
                    }
                }
            }
        }

        private void sendAudio()
        {
            // The audio channels are loaded and patched, so their other fields survive. The same
            // two-entry and one-character id limits as in loadAudio apply.
            AudioChannelList list = load("PSIA/System/Audio/channels", typeof(AudioChannelList)) as AudioChannelList;
            AudioChannel[] audios = list.AudioChannel;
            if (audios != null)
            {
                for (int i = 0; i < NUMBER_OF_AUDIO_CHANNELS && i < audios.Length; i++)
                {
                    AudioChannel audio = audios[i];
                    string suffix = audio.id;
                    if (suffix.Length > 1)
                    {
                        _log.WriteError("sendAudio: Found Audio with too high id: {0}", suffix);
                        break;
                    }
                    audio.microphoneVolume = getInt(SuffixedName.Make(PREFIX_AUDIO + ".Input.Gain", suffix));
                    audio.speakerVolume = getInt(SuffixedName.Make(PREFIX_AUDIO + ".Output.Gain", suffix));
                    // The enable flags are category-wide, so both channels get the same microphone
                    // and speaker enable.
                    audio.microphoneEnabled = getBool(PREFIX_AUDIO + ".Input.Enable");
                    audio.speakerEnabled = getBool(PREFIX_AUDIO + ".Output.Enable");
                    audio.microphoneVolumeSpecified = audio.speakerVolumeSpecified = audio.speakerEnabledSpecified = audio.microphoneEnabledSpecified = true;
                    if (audio.Extensions == null)
                    {
                        audio.Extensions = new AudioChannelExt();
                    }
                    if (audio.Extensions.CyvitixAudioChannel == null)
                    {
                        audio.Extensions.CyvitixAudioChannel = new CyvitixAudioChannel();
                    }
                    // Boost is written to each patched channel from the one setting.
                    audio.Extensions.CyvitixAudioChannel.speakerBoostSpecified = true;
                    audio.Extensions.CyvitixAudioChannel.speakerBoost = getBool (PREFIX_AUDIO + ".Output.Boost");
                    send("PSIA/System/Audio/channels/" + suffix, audio);
                }
            }

            // Routing is written only when the matrix setting is pending and non-empty. A value
            // that does not come back as an IOUsageMatrix skips the routing.
            if (present(PREFIX_AUDIO + ".Enable"))
            {
                string usageMatrixEncoded = getString(PREFIX_AUDIO + ".Enable");
                if (usageMatrixEncoded != "")
                {
                    IOUsageMatrix usageMatrix = Util.DeserializeObjectFromXmlString(usageMatrixEncoded, typeof(IOUsageMatrix)) as IOUsageMatrix;
                    CyvitixVirtualCameraList virtualCams = load("PSIA/CYVITIX/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
                    if (virtualCams != null && virtualCams.CyvitixVirtualCamera != null && usageMatrix != null)
                    {
                        for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS && i < virtualCams.CyvitixVirtualCamera.Length; ++i)
                        {
                            CyvitixVirtualCamera virtualCam = virtualCams.CyvitixVirtualCamera[i];

                            virtualCam.audioInputChannelIDs = new IdList();
                            virtualCam.audioInputChannelIDs.id = new string[0];
                            // Each virtual camera gets at most one microphone, and column 0 wins
                            // over column 1, so a row starting {true,true} sends only "0".
                            // Speakers 0 and 1 may both be listed. Each virtual camera is put back
                            // under its list position i.
                            if (usageMatrix.Check[i][0])
                            {
                                virtualCam.audioInputChannelIDs.id = new string[1];
                                virtualCam.audioInputChannelIDs.id[0] = "0";
                            }
                            else if (usageMatrix.Check[i][1])
                            {
                                virtualCam.audioInputChannelIDs.id = new string[1];
                                virtualCam.audioInputChannelIDs.id[0] = "1";
                            }

                            List<string> selectedSpeakers = new List<string>();
                            if (usageMatrix.Check[i][2])
                            {
                                selectedSpeakers.Add("0");
                            }
                            if (usageMatrix.Check[i][3])
                            {
                                selectedSpeakers.Add("1");
                            }
                            virtualCam.audioOutputChannelIDs = new IdList();
                            virtualCam.audioOutputChannelIDs.id = new string[0];
                            if (selectedSpeakers.Count > 0)
                            {
                                virtualCam.audioOutputChannelIDs.id = selectedSpeakers.ToArray();
                            }
                            send("PSIA/CYVITIX/System/VirtualCamera/channels/" + i, virtualCam);
                        }
                    }
                }
            }
        }

        private void sendIO()
        {
            // Ports are addressed by array position in the loaded lists, the same index loadIO
            // used in the names. A port is sent only when one of its settings is pending.
            IOPortList ios = load("PSIA/System/IO", typeof(IOPortList)) as IOPortList;
            for (int i = 0; i < ios.IOInputPortList.IOInputPort.Length; i++)
            {
                IOInputPort port = ios.IOInputPortList.IOInputPort[i];
                if (port != null)
                {
                    if (present(SuffixedName.Make(PREFIX_ALARM + ".Input.ActiveMode", i+"")) ||
                        present(SuffixedName.Make(PREFIX_ALARM + ".Input.Name", i+"")))
                    {
                        if (present(SuffixedName.Make(PREFIX_ALARM + ".Input.ActiveMode", i + "")))
                        {
                            // ActiveMode 0 selects low triggering and any other number high, the
                            // inverse of loadIO.
                            port.triggeringType = (getInt(SuffixedName.Make(PREFIX_ALARM + ".Input.ActiveMode", i+"")) == 0 ? IOTriggeringType.low:IOTriggeringType.high); // IO mode = Normally open == 0
                        }
                        if (present(SuffixedName.Make(PREFIX_ALARM + ".Input.Name", i + "")))
                        {
                            if (port.CyvitixIOInputPort == null)
                            {
                                port.CyvitixIOInputPort = new CyvitixIOInputPort();
                                // New extension objects carry PSIA_VERSION in their version field.
                                port.CyvitixIOInputPort.version = PSIA_VERSION;
                            }
                            port.CyvitixIOInputPort.name = getString(SuffixedName.Make(PREFIX_ALARM + ".Input.Name", i+""));
                        }
                        send("PSIA/System/IO/inputs/"+(i), port);
                    }
                }
            }
            for (int i = 0; i < ios.IOOutputPortList.IOOutputPort.Length; i++)
            {
                IOOutputPort port = ios.IOOutputPortList.IOOutputPort[i];
                if (port != null)
                {
                    bool isActiveMethod = present(SuffixedName.Make(PREFIX_ALARM + ".Output.ActiveMode", i + ""));
                    bool isName = present(SuffixedName.Make(PREFIX_ALARM + ".Output.Name", i + ""));
                    bool isMode = present(SuffixedName.Make(PREFIX_ALARM + ".Output.Mode", i + ""));
                    bool isDuration = present(SuffixedName.Make(PREFIX_ALARM + ".Output.Momentary.Duration", i + ""));
                    if (isActiveMethod || isName || isMode || isDuration)
                    {
                        if (isActiveMethod)
                        {
                            if (port.PowerOnState == null)
                            {
                                port.PowerOnState = new IOOutputPortPowerOnState();
                            }
                            // Output ActiveMode 0 sets the power-on default high and the output
                            // state low; other values set the default low and the output high.
                            // loadIO reports a low default as "1", so the code round-trips.
                            port.PowerOnState.defaultState = (getInt(SuffixedName.Make(PREFIX_ALARM + ".Output.ActiveMode", i + "")) == 0 ? IOState.high: IOState.low); // IO mode = Normally open == 0
                            port.PowerOnState.outputState = (getInt(SuffixedName.Make(PREFIX_ALARM + ".Output.ActiveMode", i + "")) == 0 ? IOOutputState.low : IOOutputState.high);
                        }
                        if (isName || isMode || isDuration)
                        {
                            if (port.Extensions == null)
                            {
                                port.Extensions = new IOOutputPortExt();
                            }
                            if (port.Extensions.CyvitixIOOutputPort == null)
                            {
                                port.Extensions.CyvitixIOOutputPort = new CyvitixIOOutputPort();
                                port.Extensions.CyvitixIOOutputPort.version = PSIA_VERSION;
                            }
                            CyvitixIOOutputPort cyvitix = port.Extensions.CyvitixIOOutputPort;
                            if (isName)
                            {
                                cyvitix.name = getString(SuffixedName.Make(PREFIX_ALARM + ".Output.Name", i + ""));
                            }
                            if (isMode)
                            {
                                // Mode 0 selects latch and anything else momentary; the duration
                                // is written as given.
                                cyvitix.mode = ( getInt(SuffixedName.Make(PREFIX_ALARM + ".Output.Mode", i + "")) == 0 ? IOOutputMode.latch : IOOutputMode.momentary);
                            }
                            if (isDuration)
                            {
                                cyvitix.duration = getInt(SuffixedName.Make(PREFIX_ALARM + ".Output.Momentary.Duration", i + ""));
                            }
                        }
                        send("PSIA/System/IO/outputs/" + (i), port);
                    }
                }
            }

            if (present(PREFIX_ALARM + ".Output.ManualActivate.Enable"))
            {
                string usageMatrixEncoded = getString(PREFIX_ALARM + ".Output.ManualActivate.Enable");
                if (usageMatrixEncoded != "")
                {
                    IOUsageMatrix usageMatrix = Util.DeserializeObjectFromXmlString(usageMatrixEncoded, typeof(IOUsageMatrix)) as IOUsageMatrix;
                    CyvitixVirtualCameraList virts = load("PSIA/CYVITIX/System/VirtualCamera/channels", typeof(CyvitixVirtualCameraList)) as CyvitixVirtualCameraList;
                    if (virts != null && virts.CyvitixVirtualCamera != null && usageMatrix != null)
                    {
                        for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS && i < virts.CyvitixVirtualCamera.Length; ++i)
                        {
                            // Each checked column j becomes alarm output id j, e.g. row
                            // {true,false,false,true,false} sends {"0","3"}. An unchecked row
                            // sends an empty list, which clears that camera's outputs.
                            List<string> selected = new List<string>();
                            for (int j = 0; j < usageMatrix.Check[i].Length; j++)
                            {
                                if (usageMatrix.Check[i][j])
                                {
                                    selected.Add(j + "");
                                }
                            }
                            virts.CyvitixVirtualCamera[i].alarmOutputChannelIDs = new IdList();
                            virts.CyvitixVirtualCamera[i].alarmOutputChannelIDs.id = new string[0];
                            if (selected.Count > 0)
                            {
                                virts.CyvitixVirtualCamera[i].alarmOutputChannelIDs.id = selected.ToArray();
                            }
                            send("PSIA/CYVITIX/System/VirtualCamera/channels/" + i, virts.CyvitixVirtualCamera[i]);
                        }
                    }
                }
            }
        }

        private void fillRecordingMode(int virtualCameraNum, CyvitixVirtualCamera[] virtualCameras)
        {
            // Edits the cached virtual camera at the given index in place and forces both
            // Specified flags on. Record.Mode 1 turns continuous recording on and any other value
            // turns it off; RecordAudioOnAlarm chooses Alarms or Disabled. An index beyond the
            // cache does nothing.
            if (_virtualCameras != null && _virtualCameras.Length > virtualCameraNum)
            {
                _virtualCameras[virtualCameraNum].continuousRecordEnabledSpecified = true;
                _virtualCameras[virtualCameraNum].continuousRecordEnabled =
                    getInt(PREFIX_DVR + ".Record.Mode") == 1;

                _virtualCameras[virtualCameraNum].audioRecordModeSpecified = true;
                if (getBool(PREFIX_DVR + ".RecordAudioOnAlarm"))
                {
                    _virtualCameras[virtualCameraNum].audioRecordMode = AudioRecordMode.Alarms;
                }
                else
                {
                    _virtualCameras[virtualCameraNum].audioRecordMode = AudioRecordMode.Disabled;
                }
            }
        }

        /// <summary>
        /// Fills in the record levels of streaming channel settings.
        /// </summary>
        /// <param name="virtualCameraNum">Virtual camera for which storage is being written</param>
        /// <param name="streamChannels">Streaming channels that need to reflect the changes made by user directly.</param>
        /// <param name="onlyIfChanged">true iff we should only fill in HiQ, LowQ, and/or MJPG if they have actually changed.</param>
        private List<StreamingChannel> fillStreamChannelsOfCamera(int virtualCameraNum, TelviTec.PSIA.StreamingChannel[] streamChannels, bool onlyIfChanged = false)
        {
            // Writes settings into the camera's three cached streams in place and returns the ones
            // it edited. With onlyIfChanged, a stream is edited only if one of its own settings is
            // pending; CalculateDaysOfStorage passes false, so the estimate uses all current
            // values.
            List<TelviTec.PSIA.StreamingChannel> uploads = new List<TelviTec.PSIA.StreamingChannel>();
            TelviTec.PSIA.StreamingChannel hiQ = null, lowQ = null, mjpeg = null;
            getThreeStreams(streamChannels, virtualCameraNum, ref hiQ, ref lowQ, ref mjpeg);
            if (hiQ != null && hiQ.Video != null && hiQ.Video.Extensions != null && hiQ.Video.Extensions.CyvitixVideo != null)
            {
                if (!onlyIfChanged || anyOfTheseChanged(PREFIX_STREAMING + ".ImageSize.Alarm", PREFIX_STREAMING + ".FrameRate.Alarm",
                    PREFIX_STREAMING + ".BitRate.Alarm", PREFIX_DVR + ".Record.Hiq.Preframe", PREFIX_STREAMING + ".Profile.Alarm",
                    PREFIX_STREAMING + ".Recording.Min.FrameRate", PREFIX_STREAMING + ".Recording.Min.BitRate"))
                {
                    // High quality keeps separate bounds: BitRate.Alarm becomes the VBR upper
                    // bound and Recording.Min.BitRate the lower bound, with the minimum frame rate
                    // set on its own.
                    setResolution(PREFIX_STREAMING + ".ImageSize.Alarm", hiQ.Video);
                    hiQ.Video.maxFrameRate = getFramerate(PREFIX_STREAMING + ".FrameRate.Alarm");
                    hiQ.Video.Extensions.CyvitixVideo.minFrameRateSpecified = true;
                    hiQ.Video.Extensions.CyvitixVideo.minFrameRate = getFramerate(PREFIX_STREAMING + ".Recording.Min.FrameRate");
                    hiQ.Video.vbrUpper = getInt(PREFIX_STREAMING + ".BitRate.Alarm");
                    hiQ.Video.vbrLower = getInt(PREFIX_STREAMING + ".Recording.Min.BitRate");
                    hiQ.Video.vbrUpperSpecified = hiQ.Video.vbrLowerSpecified = hiQ.Video.Extensions.CyvitixVideo.profileSpecified = true;
                    hiQ.Video.Extensions.CyvitixVideo.profile = getPsiaProfile(getString(PREFIX_STREAMING + ".Profile.Alarm"));
                    // Milliseconds become seconds by integer division, so 2500 goes back as 2.
                    hiQ.Video.Extensions.CyvitixVideo.preRecordDuration = getInt(PREFIX_DVR + ".Record.Hiq.Preframe") / 1000;
                    uploads.Add(hiQ);
                }
            }
            if (lowQ != null && lowQ.Video != null && lowQ.Video.Extensions != null && lowQ.Video.Extensions.CyvitixVideo != null)
            {
                if (!onlyIfChanged || anyOfTheseChanged(PREFIX_STREAMING + ".ImageSize.NonAlarm", PREFIX_STREAMING + ".FrameRate.NonAlarm",
                    PREFIX_STREAMING + ".BitRate.NonAlarm", PREFIX_DVR + ".Record.Lowq.Preframe", PREFIX_STREAMING + ".Profile.NonAlarm"))
                {
                    setResolution(PREFIX_STREAMING + ".ImageSize.NonAlarm", lowQ.Video);
                    // Low quality uses one value for both bitrate bounds and one for both minimum
                    // and maximum frame rate.
                    lowQ.Video.maxFrameRate = getFramerate(PREFIX_STREAMING + ".FrameRate.NonAlarm");
                    lowQ.Video.Extensions.CyvitixVideo.minFrameRate = getFramerate(PREFIX_STREAMING + ".FrameRate.NonAlarm");
                    lowQ.Video.Extensions.CyvitixVideo.minFrameRateSpecified = true;
                    lowQ.Video.vbrUpper = lowQ.Video.vbrLower = getInt(PREFIX_STREAMING + ".BitRate.NonAlarm");
                    lowQ.Video.vbrUpperSpecified = lowQ.Video.vbrLowerSpecified = lowQ.Video.Extensions.CyvitixVideo.profileSpecified = true;
                    lowQ.Video.Extensions.CyvitixVideo.profile = getPsiaProfile(getString(PREFIX_STREAMING + ".Profile.NonAlarm"));
                    lowQ.Video.Extensions.CyvitixVideo.preRecordDuration = getInt(PREFIX_DVR + ".Record.Lowq.Preframe") / 1000;
                    uploads.Add(lowQ);
                }
            }
            if (mjpeg != null && mjpeg.Video != null && mjpeg.Video.Extensions != null && mjpeg.Video.Extensions.CyvitixVideo != null)
            {
                if (!onlyIfChanged || anyOfTheseChanged(PREFIX_STREAMING + ".Jpeg.ImageSize", PREFIX_STREAMING + ".Jpeg.Mode",
                    PREFIX_STREAMING + ".Jpeg.Motion.FrameRate", PREFIX_STREAMING + ".Jpeg.Motion.BitRate", PREFIX_STREAMING + ".Jpeg.Periodic.FramePeriod",
                    PREFIX_STREAMING + ".Jpeg.Periodic.Quality"))
                {
                    setResolution(PREFIX_STREAMING + ".Jpeg.ImageSize", mjpeg.Video);
                    // Mode "0" copies the motion frame rate and bitrate into both bounds. Any
                    // other mode treats the period as seconds per frame, e.g. 10 gives 0.1
                    // frames/s, and writes the fixed quality. A period of 0 or less leaves the
                    // frame rate as it was.
                    if (getString(PREFIX_STREAMING + ".Jpeg.Mode") == "0")
                    {
                        mjpeg.Video.maxFrameRate = getInt(PREFIX_STREAMING + ".Jpeg.Motion.FrameRate");
                        mjpeg.Video.Extensions.CyvitixVideo.minFrameRate = mjpeg.Video.maxFrameRate;
                        mjpeg.Video.Extensions.CyvitixVideo.minFrameRateSpecified = true;
                        mjpeg.Video.vbrUpper = mjpeg.Video.vbrLower = getInt(PREFIX_STREAMING + ".Jpeg.Motion.BitRate");
                        mjpeg.Video.vbrUpperSpecified = mjpeg.Video.vbrLowerSpecified = true;
                    }
                    else
                    {
                        int periodInSeconds = getInt(PREFIX_STREAMING + ".Jpeg.Periodic.FramePeriod");
                        if (periodInSeconds > 0)
                        {
                            mjpeg.Video.maxFrameRate = 1.0f / periodInSeconds;
                            mjpeg.Video.Extensions.CyvitixVideo.minFrameRate = mjpeg.Video.maxFrameRate;
                            mjpeg.Video.Extensions.CyvitixVideo.minFrameRateSpecified = true;
                        }
                        int quality = getInt(PREFIX_STREAMING + ".Jpeg.Periodic.Quality");
                        mjpeg.Video.fixedQuality = quality;
                        mjpeg.Video.fixedQualitySpecified = true;
                    }
                    uploads.Add(mjpeg);
                }
            }
            return uploads;
        }

        private void sendStorage()
        {
            // Recording mode goes to the device only when storage was loaded and a mode setting is
            // pending; the cached virtual camera for this channel is patched and sent.
            if (_virtualCameras != null)
            {
                if (present(PREFIX_DVR + ".Record.Mode") || present(PREFIX_DVR + ".RecordAudioOnAlarm"))
                {
                    fillRecordingMode(Camera.Channel, _virtualCameras);
                    send("PSIA/CYVITIX/System/VirtualCamera/channels/" + Camera.Channel, _virtualCameras[Camera.Channel]);
                }
            }
            //Send streaming channel settings.
            StreamingChannelList strm = load("PSIA/Streaming/channels", typeof(StreamingChannelList)) as StreamingChannelList;
            if (strm != null)
            {
                // The freshly loaded list is used only when nothing is cached; otherwise the
                // cached streams, which CalculateDaysOfStorage may already have edited, are filled
                // and sent. Only streams with pending changes are uploaded, each to its own id.
                if (_streamChannels == null)
                {
                    _streamChannels = strm.StreamingChannel;
                }
                if (_streamChannels != null)
                {
                    List<StreamingChannel> uploads = fillStreamChannelsOfCamera(Camera.Channel, _streamChannels, true);
                    foreach (StreamingChannel ch in uploads)
                    {
                        send("PSIA/Streaming/channels/" + ch.id, ch);
                    }
                }
            }

            // Retention is written to volume 0, and only when it is pending.
            if (present(PREFIX_DVR + ".Cleanup.Retention"))
            {
                CyvitixVideoStorageList storage = load("PSIA/CYVITIX/System/Storage/volumes", typeof(CyvitixVideoStorageList)) as CyvitixVideoStorageList;
                if (storage != null)
                {
                    CyvitixVideoStorage[] volumes = storage.CyvitixVideoStorage;
                    if (volumes != null && volumes.Length > 0)
                    {
                        CyvitixVideoStorage volume = volumes[0];
                        int retentionDays = getInt(PREFIX_DVR + ".Cleanup.Retention");
                        volume.retentionDaysSpecified = true;
                        volume.retentionDays = retentionDays;       // zero for forever
                        send("PSIA/CYVITIX/System/Storage/volumes/" + 0, volume);
                    }
                }
            }
        }

        private void sendTime()
        {
            // The time object is rebuilt on every Time save: zone, local time, NTP mode and the
            // DHCP NTP flag all come from getString, pending or working.
            Time t = new Time();
            t.timeZone = getString(PREFIX_TIME + ".Timezone");

            t.localTime = Util.GetTimeFromString(getString(PREFIX_TIME + ".DateTime"));
            t.timeMode = (getBool(PREFIX_TIME + ".EnableNTP") ? TimeMode.NTP : TimeMode.manual);
            t.CyvitixTime = new CyvitixTime();
            t.CyvitixTime.ntpDhcpSpecified = true;
            t.CyvitixTime.ntpDhcp = getBool(PREFIX_TIME + ".EnableDHCPNTP");
            send("PSIA/System/time", t);

            string hostName = getString(PREFIX_TIME + ".NTPServer");
            int port = 0;
            if (hostName.Contains("://"))
            {
                Util.Rip(ref hostName, "://");
            }
            if (hostName.Contains(":"))
            {
                string portStr = hostName;
                hostName = Util.Rip(ref portStr, ":");
                port = Util.ParseIntNeutral(portStr);
            }
            NTPServer ntp = new NTPServer();
            ntp.id = "0";
            // Text that UIHttp accepts as an IP address is sent in IP format, anything else as a
            // hostname. Server 0 is overwritten.
            if (UIHttp.IsValidIpAddress(hostName))
            {
                ntp.addressingFormatType = AddressingFormat.ipaddress;
                ntp.ipAddress = hostName;
            } else
            {
                ntp.addressingFormatType = AddressingFormat.hostname;
                ntp.hostName = hostName;
            }
            if (port > 0)
            {
                ntp.portNoSpecified = true;
                ntp.portNo = port;
            }
            send("PSIA/System/time/ntpServers/0", ntp);
        }

        private void sendAnalytics()
        {
            if (Camera.IsChannel)
            {
                // The analytics object is built fresh for this channel with every field marked
                // specified, so all analytics values are sent together.
                CyvitixAnalytics analytics = new CyvitixAnalytics();
                analytics.id = "" + Camera.Channel;
                int mode = getInt(PREFIX_ANALYTICS + ".Mode");
                // Mode numbers map back to modes, with 0 and unknown values giving Outdoor; for
                // example, 4 gives OutdoorHighSensitivity.
                switch (mode)
                {
                    case 0:
                    default:
                        analytics.mode = AnalyticsMode.Outdoor;
                        break;
                    case 1:
                        analytics.mode = AnalyticsMode.Indoor;
                        break;
                    case 2:
                        analytics.mode = AnalyticsMode.Overhead;
                        break;
                    case 3:
                        analytics.mode = AnalyticsMode.ConfinedArea;
                        break;
                    case 4:
                        analytics.mode = AnalyticsMode.OutdoorHighSensitivity;
                        break;
                }
                analytics.noiseFiltering = getBool(PREFIX_ANALYTICS + ".NoiseFiltering");
                analytics.calibration = getBool(PREFIX_ANALYTICS + ".Calibration");
                // CalibrationLearningStop is read only with calibration on; otherwise it stays
                // false but is still sent as specified.
                if(analytics.calibration)
                {
                  analytics.calibrationLearningStop = getBool(PREFIX_ANALYTICS + ".CalibrationLearningStop");
                }
                // Boxes comes from the Streaming.Boxes name that loadAnalytics produced.
                analytics.boxes = getBool(PREFIX_STREAMING + ".Boxes");
                analytics.personMinHeight = getInt(PREFIX_ANALYTICS + ".Filter.Minheight.Person");
                analytics.personMaxHeight = getInt(PREFIX_ANALYTICS + ".Filter.Maxheight.Person");
                analytics.personMinWidth = getInt(PREFIX_ANALYTICS + ".Filter.Minwidth.Person");
                analytics.personMaxWidth = getInt(PREFIX_ANALYTICS + ".Filter.Maxwidth.Person");
                analytics.vehicleMinHeight = getInt(PREFIX_ANALYTICS + ".Filter.Minheight.Vehicle");
                analytics.vehicleMaxHeight = getInt(PREFIX_ANALYTICS + ".Filter.Maxheight.Vehicle");
                analytics.vehicleMinWidth = getInt(PREFIX_ANALYTICS + ".Filter.Minwidth.Vehicle");
                analytics.vehicleMaxWidth = getInt(PREFIX_ANALYTICS + ".Filter.Maxwidth.Vehicle");
                analytics.suspiciousMinHeight = getInt(PREFIX_ANALYTICS + ".Filter.Minheight.Suspicious");
                analytics.suspiciousMaxHeight = getInt(PREFIX_ANALYTICS + ".Filter.Maxheight.Suspicious");
                analytics.suspiciousMinWidth = getInt(PREFIX_ANALYTICS + ".Filter.Minwidth.Suspicious");
                analytics.suspiciousMaxWidth = getInt(PREFIX_ANALYTICS + ".Filter.Maxwidth.Suspicious");
                analytics.modeSpecified = analytics.noiseFilteringSpecified = analytics.calibrationSpecified = analytics.boxesSpecified = true;
                analytics.personMinHeightSpecified = analytics.personMaxHeightSpecified = analytics.personMinWidthSpecified = analytics.personMaxWidthSpecified = true;
                analytics.vehicleMinHeightSpecified = analytics.vehicleMaxHeightSpecified = analytics.vehicleMinWidthSpecified = analytics.vehicleMaxWidthSpecified = true;
                analytics.suspiciousMinHeightSpecified = analytics.suspiciousMaxHeightSpecified = analytics.suspiciousMinWidthSpecified = analytics.suspiciousMaxWidthSpecified = true;
                analytics.calibrationLearningStopSpecified = true;
                send("PSIA/CYVITIX/Analytics/channels/" + Camera.Channel, analytics);
            }
        }

        private void sendEmail()
        {
            // A one-entry list with id "1" replaces the mailing configuration. The server is
            // always sent in hostname format, even when the text holds an IP address.
            MailingNotificationList list = new MailingNotificationList();
            list.MailingNotification = new MailingNotification[1];
            MailingNotification mailing = new MailingNotification();
            list.MailingNotification[0] = mailing;
            mailing.id = "1";
            mailing.authenticationMode = MailingAuthenticationMode.SMTP;
            mailing.addressingFormatType = AddressingFormat.hostname;
            mailing.hostName = getString(PREFIX_EMAIL + ".Smtp.Server");
            mailing.portNo = getInt(PREFIX_EMAIL + ".Smtp.Port");
            // The SMTP port and the external port are each marked specified only when positive, so
            // 0 or an empty value leaves them out.
            mailing.portNoSpecified = (mailing.portNo > 0);
            mailing.accountName = getString(PREFIX_EMAIL + ".Smtp.Username");
            mailing.password = getString(PREFIX_EMAIL + ".Smtp.Password");
            mailing.Extensions = new MailingNotificationExt();
            mailing.Extensions.CyvitixMailingNotification = new CyvitixMailingNotification();
            CyvitixMailingNotification cyvitix = mailing.Extensions.CyvitixMailingNotification;
            cyvitix.fromField = getString(PREFIX_EMAIL + ".Smtp.From");
            cyvitix.subjectPrefix = getString(PREFIX_EMAIL + ".SubjectPrefix");
            cyvitix.externAddress = getString(PREFIX_EMAIL + ".External.Address");
            cyvitix.externPort = getInt(PREFIX_EMAIL + ".External.HttpsPort");
            cyvitix.externPortSpecified = (cyvitix.externPort > 0);
            cyvitix.enabled = getBool(PREFIX_EMAIL + ".Enabled");
            cyvitix.enabledSpecified = true;
            send("PSIA/Custom/Event/notification/mailing", list);
        }

        /// <summary>
        /// No op in PSIA.
        /// </summary>
        public override void SaveCameraSettings()
        {
        }

        /// <summary>
        /// No op in PSIA.  
        /// </summary>
        public override void SaveCameraImagerSettings()
        {
        }

        public override int CalculateDaysOfStorage()
        {
            // Needs a prior loadStorage: without cached streams, cached virtual cameras or a
            // positive capacity it returns 0. Before estimating, it applies the current settings
            // to the cached objects in place, all three streams changed or not, so a later
            // sendStorage sends those edited objects.
            int days = 0;
            if (_streamChannels != null && _storageInGigabytes > 0.0 && _virtualCameras != null)
            {
                fillRecordingMode(Camera.Channel, _virtualCameras);
                fillStreamChannelsOfCamera(Camera.Channel, _streamChannels, false);
                days = getDaysOfStorage(_streamChannels, _storageInGigabytes);
            }
            return days;
        }

        /// <summary>
        /// One row per virtual camera with five boolean columns each. Audio routing uses columns
        /// 0..3 and alarm outputs use 0..4. The matrix travels as serialized XML inside a single
        /// setting value, so both ends must agree on these sizes.
        /// </summary>
        public class IOUsageMatrix
        {
            public bool[][] Check;

            public IOUsageMatrix()
            {
                // Rows are indexed [camera][column]; the loaders set entries and the senders read
                // them after deserializing.
                this.Check = new bool[Constants.NUM_VIRTUAL_CAMERAS][];
                for (int i = 0; i < Constants.NUM_VIRTUAL_CAMERAS; ++i)
                {
                    this.Check[i] = new bool[5];
                }
            }
        }

    }
}
