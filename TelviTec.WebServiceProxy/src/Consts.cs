/*
 * Gives fixed names to the values the proxy exchanges: dotted key strings for a camera's settings,
 * integer codes for camera state, incident activities, notifications, messages and value types,
 * and bit values for object kinds, data types and rule actions. No type here holds state or runs
 * code. Every member is a constant, a static field or an enum value, used wherever the program
 * compares or passes these values. Each class of plain integer codes declares inclusive bounds
 * MIN_VALUE and MAX_VALUE, and the incident activities add a second pair for system codes. The
 * mask types use distinct powers of two instead. Keys and codes must match exactly, so use the
 * members rather than retyped literals.
 */
namespace TelviTec.WebServiceProxy {
    /// <summary>
    /// Setting keys are dotted paths whose first segment names an area: System, Network, Video,
    /// PTZ, Analytics, Streaming, Audio, Alarm, Serial, DVR or Email. Only the string value counts,
    /// not the identifier, and several identifiers differ from their keys, as noted where they
    /// occur. Under ordinal comparison the keys are case-sensitive, so the casing inside each
    /// string must be kept exactly as written.
    /// </summary>
    public class ServerCameraSettingNames {
        public const string SYSTEM_DEVICE_TYPE = "System.Device.Type";
        public const string SYSTEM_FIRMWARE_VERSION = "System.Firmware.Version";
        public const string SYSTEM_BOOTLOADER_VERSION = "System.Bootloader.Version";
        public const string SYSTEM_TIME_TIMEZONE = "System.Time.Timezone";
        public const string SYSTEM_TIME_DATETIME = "System.Time.DateTime";
        public const string SYSTEM_TIME_ENABLENTP = "System.Time.EnableNTP";
        public const string SYSTEM_TIME_ENABLEDHCPNTP = "System.Time.EnableDHCPNTP";
        public const string SYSTEM_TIME_NTPSERVER = "System.Time.NTPServer";
        /// <summary>
        /// Latitude and longitude are each split into a degrees key and a side key, so a full
        /// position takes four keys.
        /// </summary>
        public const string SYSTEM_LOCATION_LATITUDE_DEGREES = "System.Location.Latitude.Degrees";
        public const string SYSTEM_LOCATION_LATITUDE_SIDE = "System.Location.Latitude.Side";
        public const string SYSTEM_LOCATION_LONGITUDE_DEGREES = "System.Location.Longitude.Degrees";
        public const string SYSTEM_LOCATION_LONGITUDE_SIDE = "System.Location.Longitude.Side";
        public const string NETWORK_ADDRESS_ENABLEDHCP = "Network.Address.EnableDHCP";
        public const string NETWORK_ADDRESS_STATICIP = "Network.Address.StaticIP";
        public const string NETWORK_ADDRESS_STATICSUBNET = "Network.Address.StaticSubnet";
        public const string NETWORK_ADDRESS_DEFAULTROUTER = "Network.Address.DefaultRouter";
        public const string NETWORK_ADDRESS_DNSDHCP = "Network.Address.DNSDHCP";
        public const string NETWORK_ADDRESS_DNSDOMAIN = "Network.Address.DNSDomain";
        public const string NETWORK_ADDRESS_PRIMARYDNSSERVER = "Network.Address.PrimaryDNSServer";
        public const string NETWORK_ADDRESS_SECONDARYDNSSERVER = "Network.Address.SecondaryDNSServer";
        public const string NETWORK_ADDRESS_HOSTNAMEDHCP = "Network.Address.HostNameDHCP";
        /// <summary>
        /// The key ends in "HostNameValue" although the identifier ends in HOSTNAME, so a key built
        /// from the identifier would not equal this one.
        /// </summary>
        public const string NETWORK_ADDRESS_HOSTNAME = "Network.Address.HostNameValue";
        public const string NETWORK_HTTP_PORT = "Network.HTTP.Port";
        public const string NETWORK_HTTP_ENABLEHTTPS = "Network.HTTP.EnableHTTPS";
        public const string NETWORK_HTTP_HTTPSPORT = "Network.HTTP.HTTPSPort";
        public const string NETWORK_HTTP_AUTHENTICATION = "Network.HTTP.Authentication";
        public const string NETWORK_CONTROL_PORT = "Network.Control.Port";
        public const string NETWORK_RTSP_PORT = "Network.RTSP.Port";
        public const string NETWORK_RTSP_AUTHENTICATION_ENABLED = "Network.RTSP.Authentication.Enabled";
        public const string NETWORK_FIREWALL_ENABLEIPFILTERING = "Network.Firewall.EnableIPFiltering";
        public const string NETWORK_FIREWALL_ALLOWEDIPADDRESSES = "Network.Firewall.AllowedIPAddresses";
        public const string NETWORK_AUDIOOUTPUT_PORT = "Network.AudioOutput.Port";
        public const string NETWORK_WEBUI_ANONYMOUS_ENABLED = "Network.Webui.Anonymous.Enabled";
        public const string NETWORK_WEBUI_ANONYMOUS_SETTINGS_ENABLED = "Network.Webui.Anonymous.Settings.Enabled";
        public const string NETWORK_WEBUI_ANONYMOUS_ADVANCED_ENABLED = "Network.Webui.Anonymous.Advanced.Enabled";
        /// <summary>
        /// Video keys fall into three families by their second segment: Pixim, Icvrhd and Encoder.
        /// Each family has its own key for the video standard, and Pixim and Icvrhd each have their
        /// own firmware version and camera title keys.
        /// </summary>
        public const string VIDEO_PIXIM_BASIC_FIRMWARE_VERSION = "Video.Pixim.Basic.Firmware.Version";
        public const string VIDEO_PIXIM_BASIC_STANDARD = "Video.Pixim.Basic.Standard";
        public const string VIDEO_PIXIM_BASIC_PRESETS = "Video.Pixim.Basic.Presets";
        public const string VIDEO_PIXIM_BASIC_CAMERATITLE_TEXT = "Video.Pixim.Basic.CameraTitle.Text";
        public const string VIDEO_PIXIM_BASIC_CAMERATITLE_LOCATION = "Video.Pixim.Basic.CameraTitle.Location";
        public const string VIDEO_PIXIM_ADVANCED_COLOR = "Video.Pixim.Advanced.Color";
        public const string VIDEO_PIXIM_ADVANCED_IRIS = "Video.Pixim.Advanced.Iris";
        public const string VIDEO_PIXIM_ADVANCED_SYNCHRONISATION_MODE = "Video.Pixim.Advanced.Synchronisation.Mode";
        public const string VIDEO_PIXIM_ADVANCED_BRIGHTNESS = "Video.Pixim.Advanced.Brightness";
        public const string VIDEO_PIXIM_ADVANCED_CONTRAST = "Video.Pixim.Advanced.Contrast";
        public const string VIDEO_PIXIM_ADVANCED_SHARPNESS = "Video.Pixim.Advanced.Sharpness";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_MODE = "Video.Pixim.Advanced.Whitebalance.Mode";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_ATW_MODE = "Video.Pixim.Advanced.Whitebalance.ATW.Mode";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_ATW_LOWLIMIT = "Video.Pixim.Advanced.Whitebalance.ATW.LowLimit";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_ATW_HIGHLIMIT = "Video.Pixim.Advanced.Whitebalance.ATW.HighLimit";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_MANUAL_MODE = "Video.Pixim.Advanced.Whitebalance.Manual.Mode";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_MANUAL_KELVIN = "Video.Pixim.Advanced.Whitebalance.Manual.Kelvin";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_MANUAL_RED = "Video.Pixim.Advanced.Whitebalance.Manual.Red";
        public const string VIDEO_PIXIM_ADVANCED_WHITEBALANCE_MANUAL_BLUE = "Video.Pixim.Advanced.Whitebalance.Manual.Blue";
        public const string VIDEO_PIXIM_ADVANCED_RANGE_MODE = "Video.Pixim.Advanced.Range.Mode";
        public const string VIDEO_PIXIM_ADVANCED_RANGE_CUSTOM_BIAS = "Video.Pixim.Advanced.Range.Custom.Bias";
        public const string VIDEO_PIXIM_ADVANCED_RANGE_CUSTOM_LIMIT = "Video.Pixim.Advanced.Range.Custom.Limit";
        public const string VIDEO_PIXIM_ADVANCED_GAIN_MODE = "Video.Pixim.Advanced.Gain.Mode";
        public const string VIDEO_PIXIM_ADVANCED_GAIN_MANUAL = "Video.Pixim.Advanced.Gain.Manual";
        public const string VIDEO_PIXIM_ADVANCED_GAIN_AGC_MODE = "Video.Pixim.Advanced.Gain.AGC.Mode";
        public const string VIDEO_PIXIM_ADVANCED_GAMMA_MODE = "Video.Pixim.Advanced.Gamma.Mode";
        public const string VIDEO_PIXIM_ADVANCED_GAMMA_MANUAL = "Video.Pixim.Advanced.Gamma.Manual";
        public const string VIDEO_PIXIM_ADVANCED_TOE_CONTROL = "Video.Pixim.Advanced.Toe.Control";
        public const string VIDEO_PIXIM_ADVANCED_EXPOSURE_MODE = "Video.Pixim.Advanced.Exposure.Mode";
        public const string VIDEO_PIXIM_ADVANCED_EXPOSURE_MANUAL_SHUTTERSPEED_MODE = "Video.Pixim.Advanced.Exposure.Manual.Shutterspeed.Mode";
        public const string VIDEO_PIXIM_ADVANCED_EXPOSURE_MANUAL_SHUTTERSPEED_MANUAL = "Video.Pixim.Advanced.Exposure.Manual.Shutterspeed.Manual";
        public const string VIDEO_PIXIM_ADVANCED_EXPOSURE_IRMODE = "Video.Pixim.Advanced.Exposure.IRMode";
        /// <summary>
        /// "Video.Pixim.Advanced.Exposure.AutoFocus" is also the prefix of the sensitivity key
        /// below. A prefix match on this key picks up both, so compare whole keys when one setting
        /// is meant.
        /// </summary>
        public const string VIDEO_PIXIM_ADVANCED_EXPOSURE_AUTOFOCUS = "Video.Pixim.Advanced.Exposure.AutoFocus";
        public const string VIDEO_PIXIM_ADVANCED_EXPOSURE_AUTOFOCUS_SENSITIVITY = "Video.Pixim.Advanced.Exposure.AutoFocus.Sensitivity";
        public const string VIDEO_PIXIM_ADVANCED_ENHANCEDNIGHTMODE = "Video.Pixim.Advanced.EnhancedNightMode";
        public const string VIDEO_PIXIM_ADVANCED_DAYNIGHT_MODE = "Video.Pixim.Advanced.DayNight.Mode";
        public const string VIDEO_PIXIM_ADVANCED_DAYNIGHT_NIGHT_MODE = "Video.Pixim.Advanced.DayNight.Night.Mode";
        public const string VIDEO_PIXIM_ADVANCED_DAYNIGHT_GAIN_IN_THRESHOLD = "Video.Pixim.Advanced.DayNight.Gain.In.Threshold";
        public const string VIDEO_PIXIM_ADVANCED_DAYNIGHT_GAIN_OUT_THRESHOLD = "Video.Pixim.Advanced.DayNight.Gain.Out.Threshold";
        public const string VIDEO_PIXIM_ADVANCED_DAYNIGHT_GAIN_LIMIT = "Video.Pixim.Advanced.DayNight.Gain.Limit";
        public const string VIDEO_PIXIM_ADVANCED_DAYNIGHT_GAIN_BOOST = "Video.Pixim.Advanced.DayNight.Gain.Boost";
        public const string VIDEO_PIXIM_ADVANCED_METER_BACKLIGHT = "Video.Pixim.Advanced.Meter.Backlight";
        public const string VIDEO_PIXIM_ADVANCED_METER_MODE = "Video.Pixim.Advanced.Meter.Mode";
        /// <summary>
        /// These two keys sit under "Night.Mode", not under the "DayNight" branch above. A prefix
        /// search on "Video.Pixim.Advanced.DayNight" therefore does not reach them.
        /// </summary>
        public const string VIDEO_PIXIM_ADVANCED_NIGHT_MODE_GAMMA_MANUAL = "Video.Pixim.Advanced.Night.Mode.Gamma.Manual";
        public const string VIDEO_PIXIM_ADVANCED_NIGHT_MODE_TOE_CONTROL = "Video.Pixim.Advanced.Night.Mode.Toe.Control";
        public const string VIDEO_PIXIM_ADVANCED_DETAIL_BOOST_ENABLED = "Video.Pixim.Advanced.Detail.Boost.Enabled";
        public const string VIDEO_PIXIM_ADVANCED_AUTOIRIS_TYPE = "Video.Pixim.Advanced.AutoIris.Type";
        public const string VIDEO_PIXIM_ADVANCED_AUTOIRIS_DCGAIN = "Video.Pixim.Advanced.AutoIris.DCGain";
        public const string VIDEO_PIXIM_ADVANCED_AUTOIRIS_THRESHOLD = "Video.Pixim.Advanced.AutoIris.Threshold";
        public const string VIDEO_PIXIM_ADVANCED_NOISEREDUCTION = "Video.Pixim.Advanced.NoiseReduction";
        public const string VIDEO_PIXIM_ADVANCED_RESOLUTION = "Video.Pixim.Advanced.Resolution";
        /// <summary>
        /// The plain sharpness key further up is a prefix of these three keys. It is a value of its
        /// own and also the parent of Control, Extend and Bias.
        /// </summary>
        public const string VIDEO_PIXIM_ADVANCED_SHARPNESS_CONTROL = "Video.Pixim.Advanced.Sharpness.Control";
        public const string VIDEO_PIXIM_ADVANCED_SHARPNESS_EXTEND = "Video.Pixim.Advanced.Sharpness.Extend";
        public const string VIDEO_PIXIM_ADVANCED_SHARPNESS_BIAS = "Video.Pixim.Advanced.Sharpness.Bias";
        public const string VIDEO_PIXIM_ADVANCED_SHUTTER_LIMIT = "Video.Pixim.Advanced.Shutter.Limit";
        /// <summary>
        /// "Video.Icvrhd" is a value key of its own and also the prefix of every Icvrhd key that
        /// follows, up to the encoder keys. Matching by this prefix therefore selects the whole
        /// Icvrhd family together with this key.
        /// </summary>
        public const string VIDEO_ICVRHD = "Video.Icvrhd";
        public const string VIDEO_ICVRHD_BASIC_CAMERATITLE_TEXT = "Video.Icvrhd.Basic.CameraTitle.Text";
        public const string VIDEO_ICVRHD_BASIC_CAMERATITLE_LOCATION = "Video.Icvrhd.Basic.CameraTitle.Location";
        public const string VIDEO_ICVRHD_BASIC_DATETIME_ENABLED = "Video.Icvrhd.Basic.DateTime.Enabled";
        public const string VIDEO_ICVRHD_BASIC_DATETIME_LOCATION = "Video.Icvrhd.Basic.DateTime.Location";
        public const string VIDEO_ICVRHD_BASIC_DATETIME_FORMAT = "Video.Icvrhd.Basic.DateTime.Format";
        public const string VIDEO_ICVRHD_BASIC_FIRMWARE_VERSION = "Video.Icvrhd.Basic.Firmware.Version";
        public const string VIDEO_ICVRHD_BASIC_STANDARD = "Video.Icvrhd.Basic.Standard";
        /// <summary>
        /// Most Icvrhd picture settings come as a Day key and a Night key for the same quantity.
        /// There are six such pairs: brightness, contrast, saturation, sharpen, smooth and
        /// exposure.
        /// </summary>
        public const string VIDEO_ICVRHD_BASIC_DAY_BRIGHTNESS = "Video.Icvrhd.Basic.Day.Brightness";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_BRIGHTNESS = "Video.Icvrhd.Basic.Night.Brightness";
        /// <summary>
        /// Both contrast keys are spelled "Constrast" inside the string, unlike their identifiers.
        /// A key typed by hand as "Contrast" would not equal either of them.
        /// </summary>
        public const string VIDEO_ICVRHD_BASIC_DAY_CONTRAST = "Video.Icvrhd.Basic.Day.Constrast";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_CONTRAST = "Video.Icvrhd.Basic.Night.Constrast";
        public const string VIDEO_ICVRHD_BASIC_DAY_SATURATION = "Video.Icvrhd.Basic.Day.Saturation";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_SATURATION = "Video.Icvrhd.Basic.Night.Saturation";
        public const string VIDEO_ICVRHD_BASIC_DAY_SHARPEN = "Video.Icvrhd.Basic.Day.Sharpen";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_SHARPEN = "Video.Icvrhd.Basic.Night.Sharpen";
        public const string VIDEO_ICVRHD_BASIC_DAY_SMOOTH = "Video.Icvrhd.Basic.Day.Smooth";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_SMOOTH = "Video.Icvrhd.Basic.Night.Smooth";
        public const string VIDEO_ICVRHD_BASIC_DAY_EXPOSURE = "Video.Icvrhd.Basic.Day.Exposure";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_EXPOSURE = "Video.Icvrhd.Basic.Night.Exposure";
        public const string VIDEO_ICVRHD_BASIC_EXPOSURE_AUTO = "Video.Icvrhd.Basic.Exposure.Auto";
        public const string VIDEO_ICVRHD_BASIC_WHITEBALANCE_MODE = "Video.Icvrhd.Basic.Whitebalance.Mode";
        public const string VIDEO_ICVRHD_BASIC_FLIP = "Video.Icvrhd.Basic.Flip";
        public const string VIDEO_ICVRHD_BASIC_BLACKLEVELS = "Video.Icvrhd.Basic.Blacklevels";
        public const string VIDEO_ICVRHD_BASIC_AC_FREQUENCY = "Video.Icvrhd.Basic.Ac.Frequency";
        /// <summary>
        /// This auto-iris key is a prefix of the two shutter keys below. In the same way, the gain
        /// key is a prefix of the gain-limit key.
        /// </summary>
        public const string VIDEO_ICVRHD_BASIC_IRIS_AUTO = "Video.Icvrhd.Basic.Iris.Auto";
        public const string VIDEO_ICVRHD_BASIC_IRIS_AUTO_SHUTTER_TARGET = "Video.Icvrhd.Basic.Iris.Auto.Shutter.Target";
        public const string VIDEO_ICVRHD_BASIC_IRIS_AUTO_SHUTTER_WIDTH = "Video.Icvrhd.Basic.Iris.Auto.Shutter.Width";
        public const string VIDEO_ICVRHD_BASIC_GAIN = "Video.Icvrhd.Basic.Gain";
        public const string VIDEO_ICVRHD_BASIC_GAIN_LIMIT = "Video.Icvrhd.Basic.Gain.Limit";
        /// <summary>
        /// The Icvrhd keys spell "Daynight" where the Pixim keys use "DayNight", so a
        /// case-sensitive ordinal comparison never treats them as equal.
        /// </summary>
        public const string VIDEO_ICVRHD_BASIC_DAYNIGHT_MODE = "Video.Icvrhd.Basic.Daynight.Mode";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_MODE = "Video.Icvrhd.Basic.Night.Mode";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_BINNING_ENABLED = "Video.Icvrhd.Basic.Night.Binning.Enabled";
        /// <summary>
        /// The frame-rate key on the next line is a prefix of this enabled flag, so here the flag
        /// is the longer key.
        /// </summary>
        public const string VIDEO_ICVRHD_BASIC_NIGHT_FRAMERATE_ENABLED = "Video.Icvrhd.Basic.Night.Framerate.Enabled";
        public const string VIDEO_ICVRHD_BASIC_NIGHT_FRAMERATE = "Video.Icvrhd.Basic.Night.Framerate";
        public const string VIDEO_ICVRHD_BASIC_DAYNIGHT_THRESHOLD_IN = "Video.Icvrhd.Basic.Daynight.Threshold.In";
        public const string VIDEO_ICVRHD_BASIC_DAYNIGHT_THRESHOLD_OUT = "Video.Icvrhd.Basic.Daynight.Threshold.Out";
        public const string VIDEO_ICVRHD_BASIC_DAYNIGHT_THRESHOLD_MINSEPARATION = "Video.Icvrhd.Basic.Daynight.Threshold.Minseparation";
        public const string VIDEO_ENCODER_CAMERA_TYPE = "Video.Encoder.Camera.Type";
        public const string VIDEO_ENCODER_STANDARD = "Video.Encoder.Standard";
        public const string VIDEO_ENCODER_DAYNIGHT_DAYTIME = "Video.Encoder.DayNight.DayTime";
        public const string VIDEO_ENCODER_DAYNIGHT_NIGHTTIME = "Video.Encoder.DayNight.NightTime";
        /// <summary>
        /// PTZ keys have only two segments and no subgroup beneath the area.
        /// </summary>
        public const string PTZ_ENABLED = "PTZ.Enabled";
        public const string PTZ_PROTOCOL = "PTZ.Protocol";
        public const string PTZ_BAUD_RATE = "PTZ.BaudRate";
        public const string PTZ_HOME_TIMEOUT = "PTZ.HomeTimeout";
        public const string PTZ_WEB_PORT = "PTZ.WebPort";
        public const string PTZ_WEB_PROTOCOL = "PTZ.WebProtocol";
        public const string PTZ_HALF_DUPLEX = "PTZ.HalfDuplex";
        public const string ANALYTICS_MODE = "Analytics.Mode";
        public const string ANALYTICS_NOISEFILTERING = "Analytics.NoiseFiltering";
        public const string ANALYTICS_CALIBRATION = "Analytics.Calibration";
        /// <summary>
        /// The filter keys form a grid: minimum and maximum height and width for each of three
        /// object kinds, person, vehicle and suspicious. That makes twelve keys in all.
        /// </summary>
        public const string ANALYTICS_FILTER_MINHEIGHT_PERSON = "Analytics.Filter.Minheight.Person";
        public const string ANALYTICS_FILTER_MAXHEIGHT_PERSON = "Analytics.Filter.Maxheight.Person";
        public const string ANALYTICS_FILTER_MINHEIGHT_VEHICLE = "Analytics.Filter.Minheight.Vehicle";
        public const string ANALYTICS_FILTER_MAXHEIGHT_VEHICLE = "Analytics.Filter.Maxheight.Vehicle";
        public const string ANALYTICS_FILTER_MINHEIGHT_SUSPICIOUS = "Analytics.Filter.Minheight.Suspicious";
        public const string ANALYTICS_FILTER_MAXHEIGHT_SUSPICIOUS = "Analytics.Filter.Maxheight.Suspicious";
        public const string ANALYTICS_FILTER_MINWIDTH_PERSON = "Analytics.Filter.Minwidth.Person";
        public const string ANALYTICS_FILTER_MAXWIDTH_PERSON = "Analytics.Filter.Maxwidth.Person";
        public const string ANALYTICS_FILTER_MINWIDTH_VEHICLE = "Analytics.Filter.Minwidth.Vehicle";
        public const string ANALYTICS_FILTER_MAXWIDTH_VEHICLE = "Analytics.Filter.Maxwidth.Vehicle";
        public const string ANALYTICS_FILTER_MINWIDTH_SUSPICIOUS = "Analytics.Filter.Minwidth.Suspicious";
        public const string ANALYTICS_FILTER_MAXWIDTH_SUSPICIOUS = "Analytics.Filter.Maxwidth.Suspicious";
        public const string STREAMING_BOXES = "Streaming.Boxes";
        public const string STREAMING_ENABLEMPEG4 = "Streaming.EnableMPEG4";
        /// <summary>
        /// Streaming settings come as two parallel sets, alarm and non-alarm, each with profile,
        /// frame rate, image size and bit rate. The final segment, Alarm or NonAlarm, selects the
        /// set.
        /// </summary>
        public const string STREAMING_PROFILE_ALARM = "Streaming.Profile.Alarm";
        public const string STREAMING_FRAMERATE_ALARM = "Streaming.FrameRate.Alarm";
        public const string STREAMING_IMAGESIZE_ALARM = "Streaming.ImageSize.Alarm";
        public const string STREAMING_BITRATE_ALARM = "Streaming.BitRate.Alarm";
        public const string STREAMING_PROFILE_NONALARM = "Streaming.Profile.NonAlarm";
        public const string STREAMING_FRAMERATE_NONALARM = "Streaming.FrameRate.NonAlarm";
        public const string STREAMING_IMAGESIZE_NONALARM = "Streaming.ImageSize.NonAlarm";
        public const string STREAMING_BITRATE_NONALARM = "Streaming.BitRate.NonAlarm";
        /// <summary>
        /// JPEG keys split into a Periodic branch, holding frame period and quality, and a Motion
        /// branch, holding frame rate and bit rate, next to the shared mode and image size.
        /// </summary>
        public const string STREAMING_JPEG_MODE = "Streaming.Jpeg.Mode";
        public const string STREAMING_JPEG_IMAGESIZE = "Streaming.Jpeg.ImageSize";
        public const string STREAMING_JPEG_PERIODIC_FRAMEPERIOD = "Streaming.Jpeg.Periodic.FramePeriod";
        public const string STREAMING_JPEG_PERIODIC_QUALITY = "Streaming.Jpeg.Periodic.Quality";
        public const string STREAMING_JPEG_MOTION_FRAMERATE = "Streaming.Jpeg.Motion.FrameRate";
        public const string STREAMING_JPEG_MOTION_BITRATE = "Streaming.Jpeg.Motion.BitRate";
        public const string AUDIO_MODE = "Audio.Mode";
        public const string AUDIO_INPUT_ENABLE = "Audio.Input.Enable";
        public const string AUDIO_INPUT_MODE = "Audio.Input.Mode";
        public const string AUDIO_INPUT_GAIN = "Audio.Input.Gain";
        public const string AUDIO_INPUT_SENSITIVITY = "Audio.Input.Sensitivity";
        public const string AUDIO_OUTPUT_ENABLE = "Audio.Output.Enable";
        public const string AUDIO_OUTPUT_GAIN = "Audio.Output.Gain";
        /// <summary>
        /// The NORMALSTATE identifiers map to keys ending in "ActiveMode". Inputs 1 and 2 share the
        /// same four settings and differ only in the index inside the key.
        /// </summary>
        public const string ALARM_INPUT1_NORMALSTATE = "Alarm.Input1.ActiveMode";
        public const string ALARM_INPUT1_MODE = "Alarm.Input1.Mode";
        public const string ALARM_INPUT1_USAGE = "Alarm.Input1.Usage";
        public const string ALARM_INPUT1_NAME = "Alarm.Input1.Name";
        public const string ALARM_INPUT2_NORMALSTATE = "Alarm.Input2.ActiveMode";
        public const string ALARM_INPUT2_MODE = "Alarm.Input2.Mode";
        public const string ALARM_INPUT2_USAGE = "Alarm.Input2.Usage";
        public const string ALARM_INPUT2_NAME = "Alarm.Input2.Name";
        /// <summary>
        /// Only one alarm output is named. It has a manual activation switch, a momentary duration,
        /// and the same mode, active mode and name keys as the inputs.
        /// </summary>
        public const string ALARM_OUTPUT1_MANUALACTIVATE_ENABLE = "Alarm.Output1.ManualActivate.Enable";
        public const string ALARM_OUTPUT1_NORMALSTATE = "Alarm.Output1.ActiveMode";
        public const string ALARM_OUTPUT1_MODE = "Alarm.Output1.Mode";
        public const string ALARM_OUTPUT1_MOMENTARY_DURATION = "Alarm.Output1.Momentary.Duration";
        public const string ALARM_OUTPUT1_NAME = "Alarm.Output1.Name";
        /// <summary>
        /// RS232 and RS485 carry the same four line settings under their own branch: baud rate,
        /// data bits, parity bits and stop bits.
        /// </summary>
        public const string SERIAL_RS232_BAUDRATE = "Serial.RS232.BaudRate";
        public const string SERIAL_RS232_DATABITS = "Serial.RS232.DataBits";
        public const string SERIAL_RS232_PARITYBITS = "Serial.RS232.ParityBits";
        public const string SERIAL_RS232_STOPBITS = "Serial.RS232.StopBits";
        public const string SERIAL_RS485_BAUDRATE = "Serial.RS485.BaudRate";
        public const string SERIAL_RS485_DATABITS = "Serial.RS485.DataBits";
        public const string SERIAL_RS485_PARITYBITS = "Serial.RS485.ParityBits";
        public const string SERIAL_RS485_STOPBITS = "Serial.RS485.StopBits";
        public const string DVR_RECORD_HIQ_PREFRAME = "DVR.Record.Hiq.Preframe";
        public const string DVR_RECORD_LOWQ_PREFRAME = "DVR.Record.Lowq.Preframe";
        /// <summary>
        /// The identifier says continuous, but the key is "DVR.Record.Mode", which sits beside the
        /// Hiq and Lowq preframe keys.
        /// </summary>
        public const string DVR_CONTINUOUS_RECORD_MODE = "DVR.Record.Mode";
        public const string DVR_CLEANUP_MODE = "DVR.Cleanup.Mode";
        public const string DVR_CLEANUP_RETENTION = "DVR.Cleanup.Retention";
        public const string DVR_STORAGE_SIZEGB = "DVR.Storage.SizeGB";
        /// <summary>
        /// Email keys group the SMTP connection settings under Email.Smtp and two settings under
        /// Email.External. The subject prefix and reply-to keys have only two segments.
        /// </summary>
        public const string EMAIL_ENABLED = "Email.Enabled";
        public const string EMAIL_SMTP_SERVER = "Email.Smtp.Server";
        public const string EMAIL_SMTP_PORT = "Email.Smtp.Port";
        public const string EMAIL_SMTP_USERNAME = "Email.Smtp.Username";
        public const string EMAIL_SMTP_PASSWORD = "Email.Smtp.Password";
        public const string EMAIL_SMTP_FROM = "Email.Smtp.From";
        public const string EMAIL_EXTERNAL_ADDRESS = "Email.External.Address";
        public const string EMAIL_EXTERNAL_HTTPSPORT = "Email.External.HttpsPort";
        public const string EMAIL_SUBJECT_PREFIX = "Email.SubjectPrefix";
        public const string EMAIL_REPLYTO_ADDRESS = "Email.ReplyTo";
    }

    /// <summary>
    /// Connection state of a camera, codes 0 to 4. ServerNotificationType reuses the names
    /// CONNECTED, CONNECTED_LOGGED_IN and CONNECTED_LOGIN_FAILED with other numbers: CONNECTED is 1
    /// here and 5 there. A value from one class must not be compared with the other.
    /// </summary>
    public class ServerCameraState {
        /// <summary>
        /// MIN_VALUE shares 0 with DISCONNECTED and MAX_VALUE shares 4 with FAILED. A check
        /// MIN_VALUE &lt;= v &amp;&amp; v &lt;= MAX_VALUE therefore accepts exactly the five listed
        /// states.
        /// </summary>
        public const int MIN_VALUE = 0;
        public const int DISCONNECTED = 0;
        public const int CONNECTED = 1;
        public const int CONNECTED_LOGGED_IN = 2;
        public const int CONNECTED_LOGIN_FAILED = 3;
        public const int FAILED = 4;
        public const int MAX_VALUE = 4;
    }

    /// <summary>
    /// Three density levels from 0 to 2. LOW shares 0 with MIN_VALUE and HIGH shares 2 with
    /// MAX_VALUE, so every value in the bounds names a level.
    /// </summary>
    public class ServerDensity {
        public const int MIN_VALUE = 0;
        public const int LOW = 0;
        public const int MEDIUM = 1;
        public const int HIGH = 2;
        public const int MAX_VALUE = 2;
    }

    /// <summary>
    /// Activity codes fall into two ranges. The first runs from -1 to 19, bounded by MIN_VALUE and
    /// MAX_VALUE; the second runs from 100 to 110, bounded by MIN_SYSTEM_VALUE and
    /// MAX_SYSTEM_VALUE. A check against the first pair alone rejects VIDEO_LOSS, because 101 is
    /// above 19, so a value has to be tested against both ranges.
    /// </summary>
    public class ServerIncidentActivityType {
        public const int MIN_VALUE = -1;
        /// <summary>
        /// SYSTEM_EVENT is -1 and equals MIN_VALUE, so it falls inside the first range. UNDEFINED,
        /// at 0, sits between it and OBJECT_PRESENT at 1.
        /// </summary>
        public const int SYSTEM_EVENT = -1;
        public const int UNDEFINED = 0;
        public const int OBJECT_PRESENT = 1;
        public const int OBJECT_CROSSED = 2;
        public const int OBJECT_ENTERS = 3;
        public const int OBJECT_LEAVES = 4;
        public const int TOO_MANY = 5;
        public const int TOO_FEW = 6;
        public const int DIRECTION_VIOLATED = 7;
        public const int SCHEDULE_STARTED = 8;
        public const int ALARM_INPUT = 9;
        public const int MONITORED_OBJECT_OCCLUDED = 10;
        public const int MONITORED_OBJECT_MISSING = 11;
        public const int OBJECT_LOITERING = 12;
        public const int OBJECT_STOPPED = 13;
        public const int OBJECT_APPEARS = 14;
        public const int OBJECT_DISAPPEARS = 15;
        public const int ENTER_COUNTING = 16;
        public const int LEAVE_COUNTING = 17;
        public const int CROSSED_COUNTING = 18;
        public const int OBJECT_NOT_PRESENT = 19;
        public const int MAX_VALUE = 19;
        /// <summary>
        /// No member uses the value 100 given to MIN_SYSTEM_VALUE, since the first system code is
        /// VIDEO_LOSS at 101. The value 100 therefore passes the system range check without naming
        /// an activity.
        /// </summary>
        public const int MIN_SYSTEM_VALUE = 100;
        public const int VIDEO_LOSS = 101;
        public const int CONTRAST_LOSS = 102;
        public const int SCENE_CHANGE = 103;
        public const int REBOOT_AFTER_ABRUPT_SHUTDOWN = 104;
        public const int CAMERA_CONNECTED = 105;
        public const int CAMERA_DISCONNECTED = 106;
        public const int SYSTEM_TIME_CHANGE = 107;
        public const int SYSTEM_BUSY = 108;
        public const int BOOT_FACTORY_IMAGE = 109;
        public const int NTP_SERVER_UNREACHABLE = 110;
        public const int MAX_SYSTEM_VALUE = 110;
    }

    /// <summary>
    /// Incident flags have only two values: NONE at 0 and SUPRESS_ALARM_NOTIFICATION at 1.
    /// MAX_VALUE equals that single flag.
    /// </summary>
    public class ServerIncidentFlags {
        public const int MIN_VALUE = 0;
        public const int NONE = 0;
        public const int SUPRESS_ALARM_NOTIFICATION = 1;
        public const int MAX_VALUE = 1;
    }

    /// <summary>
    /// Message types have two codes: NONE at 0 and CAMERA_ID_CHANGED at 1.
    /// </summary>
    public class ServerMessageType {
        public const int MIN_VALUE = 0;
        public const int NONE = 0;
        public const int CAMERA_ID_CHANGED = 1;
        public const int MAX_VALUE = 1;
    }

    /// <summary>
    /// Type tag of a named value: 0 for undefined, and 1 to 4 for string, integer, date and
    /// boolean. A tag outside 0 to 4 lies outside MIN_VALUE and MAX_VALUE.
    /// </summary>
    public class ServerNamedValueTypes {
        public const int MIN_VALUE = 0;
        public const int UNDEFINED = 0;
        public const int STRING = 1;
        public const int INTEGER = 2;
        public const int DATE = 3;
        public const int BOOLEAN = 4;
        public const int MAX_VALUE = 4;
    }

    /// <summary>
    /// Two notification message formats: text only at 0 and video clip at 1, bounded by MIN_VALUE 0
    /// and MAX_VALUE 1.
    /// </summary>
    public class ServerNotificationMessageFormat {
        public const int MIN_VALUE = 0;
        public static int TEXT_ONLY = 0;
        public static int VIDEO_CLIP = 1;
        public const int MAX_VALUE = 1;
    }

    /// <summary>
    /// Kind of object a notification is about, from 0 to 29. No member has the value 2, so 2 lies
    /// inside MIN_VALUE and MAX_VALUE without a name, and a range check alone does not prove that a
    /// value names a member.
    /// </summary>
    public class ServerNotificationObjectType {
        public const int MIN_VALUE = 0;
        public const int UNDEFINED = 0;
        public const int INCIDENT = 1;
        public const int CAMERA_GROUP = 3;
        public const int CAMERA = 4;
        public const int CAMERA_CONNECTION = 5;
        public const int CAMERA_CONFIGURATION = 6;
        public const int RULE = 7;
        public const int USER = 8;
        public const int ROI = 9;
        public const int LOI = 10;
        public const int USER_GROUP = 11;
        public const int INCIDENT_SEARCH_STATUS = 12;
        public const int VIDEO_SEARCH_STATUS = 13;
        public const int CAMERA_STATE = 14;
        public const int ARCHIVER_CONFIGURATION = 15;
        public const int ARCHIVER_CAMERA_CONFIGURATION = 16;
        public const int ARCHIVER_CAMERA_HISTORY = 17;
        public const int ARCHIVER_STATUS = 18;
        public const int RECIPIENT = 19;
        public const int FTP_SERVER = 20;
        public const int HTTP_SERVER = 21;
        public const int SCHEDULE = 22;
        public const int PTZ_PRESET = 23;
        public const int PUSH_SERVER = 24;
        public const int PTZ = 25;
        public const int AUDIO = 26;
        public const int ALARMIO = 27;
        public const int RECORDING = 28;
        public const int TIME = 29;
        public const int MAX_VALUE = 29;
    }

    /// <summary>
    /// Data type bits, each a distinct power of two: 1, 2, 4 and 8. Combine them with OR and test
    /// them with AND. For example, Data | Jpeg is 5, and 5 &amp; Clip is 0, so that mask holds no
    /// clip. All four bits together give 15. No MIN_VALUE or MAX_VALUE bound is declared here.
    /// </summary>
    public class ServerNotificationServerDataTypeMask {
        public const int Data = 1;
        public const int Clip = 2;
        public const int Jpeg = 4;
        public const int Update = 8;
    }

    /// <summary>
    /// Notification events, 0 to 9. The connection events 5 to 8 do not follow the order of
    /// ServerCameraState: DISCONNECTED is 6 here but 0 there, while CONNECTED is 5 here but 1
    /// there. Converting between the two classes needs an explicit mapping, not a fixed offset.
    /// </summary>
    public class ServerNotificationType {
        public const int MIN_VALUE = 0;
        public const int UNDEFINED = 0;
        public const int OBJECT_CREATED = 1;
        public const int OBJECT_UPDATED = 2;
        public const int OBJECT_DELETED = 3;
        public const int OBJECT_MOVED = 4;
        public const int CONNECTED = 5;
        public const int DISCONNECTED = 6;
        public const int CONNECTED_LOGGED_IN = 7;
        public const int CONNECTED_LOGIN_FAILED = 8;
        public const int PTP_MESSAGE = 9;
        public const int MAX_VALUE = 9;
    }

    /// <summary>
    /// Kinds of object the analytics tell apart. Each is one bit, so a rule or a search holds a
    /// set of them as a mask; an incident names a single one.
    /// </summary>
    [System.Flags]
    public enum ObjectType {
        /// <summary>
        /// PERSON | VEHICLE is 3, and all three kinds together make 7. No member has the value 0,
        /// so an empty mask prints as "0". Test membership with (mask &amp; ObjectType.PERSON) !=
        /// 0.
        /// </summary>
        PERSON = 1,
        VEHICLE = 2,
        UNKNOWN = 4
    }

    /// <summary>
    /// The actions of a rule, one bit each, combined with OR into the rule's action types.
    /// MAX_ACTION is the highest bit.
    /// </summary>
    public class EventAction {
        /// <summary>
        /// RECORD_CLIP | SEND_EMAIL gives 34. Setting every action gives 127, one less than twice
        /// MAX_ACTION, so a mask above 127 holds a bit that no action names.
        /// </summary>
        public const int ACTIVATE_ALARM_OUTPUT = 1;
        public const int RECORD_CLIP = 2;
        /// <summary>
        /// The two quality actions are separate bits, so these values allow both to appear in the
        /// same mask.
        /// </summary>
        public const int RECORD_MAXIMUM_QUALITY = 4;
        public const int RECORD_MINIMUM_QUALITY = 8;
        public const int SEND_ALARMS = 16;
        public const int SEND_EMAIL = 32;
        public const int STORE_METADATA = 64;
        public const int MAX_ACTION = 64;
    }
}
