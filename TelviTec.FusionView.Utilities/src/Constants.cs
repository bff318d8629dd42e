/*
 * Shared values for the whole program: command-line switches, camera-tree file markers, network
 * and device defaults, protocol version, rule and incident codes, UI sizes and limits, PTZ timing,
 * known message strings and text separators. Nearly every member is const, so its value is copied
 * into callers at compile time. InvalidPoint and Always are the exceptions.
 */
using System;
using System.Windows;

namespace TelviTec.FusionView.Utilities
{
    public class Constants
    {
        public const string CommandLineExtendedView = "EXTENDEDVIEW";
        public const string CommandLineRestartingView = "RESTARTINGVIEW";

        /// <summary>
        /// Prefix, version number and suffix read together as an XML comment, for example
        /// "&lt;!--CyvitixVersion:3--&gt;".
        /// </summary>
        public const string CameraTreeVersionPrefix = "<!--CyvitixVersion:";
        public const int CameraTreeVersion = 3;
        public const int CameraTreeVersionForUIGroup = 3;
        public const string CameraTreeVersionSuffix = "-->";

        /// <summary>
        /// Public resolver addresses used as the DNS defaults.
        /// </summary>
        public const string DefaultPrimaryDns = "8.8.8.8";
        public const string DefaultSecondaryDns = "8.8.4.4";

        public const string DefaultFirmwareUpgradeURL = "maintenance/FirmwareUpgrade";
        public const string DefaultRebootURL = "reboot.cgi";

        // constants for the WebSVC protocol
        public const int ProtocolVersionMajor = 1;
        public const int ProtocolVersionMinor = 0;

        public const int NameMaxLength = 60;

        public const int RuleActiveTimeAllTimes = 0;
        public const int RuleActiveTimeSelect = 1;

        public const int RuleSensitivityDefault = 8;

        public const int RuleSensitivityDefaultForSceneChange = 5;

        public const int MaxNumAlarmOutputs = 5;

        // Virtual cameras (channels) of a video server.
        public const int NUM_VIRTUAL_CAMERAS = 4;

        /// <summary>
        /// -1 marks a rule with no timeout.
        /// </summary>
        public const int RuleTimeoutInfinite = -1;

        /// <summary>
        /// Each special incident state is a distinct negative number from -1 to -6, so any one of
        /// them can sit in the duration field without matching another.
        /// </summary>
        public const int ActiveIncidentDuration = -1;
        public const int UnknownIncidentDuration = -2;
        public const int DisabledCameraIncidentDuration = -3;
        public const int CompletedIncidentDuration = -4;
        public const int RestoredIncidentDuration = -5;
        public const int HiddenIncidentDuration = -6;

        public const int UnlimitedIncidentNumber = -1;

        // Moving a video element or the annotation bar requires a minimum drag before a DoDragDrop will start.
        public const int DragMovementThreshold = 4;

        public const int MinGridColumnWidth = 30;

        public const double QcifImageWidth = 176.0;
        public const double QcifImageHeight = 120.0;

        public const double MinThumbnailImageWidth = 100;
        public const double MinThumbnailImageHeight = 100;

        // non-OS specific constants
        public const uint MaxNumFtpServers = 3;
        public const uint MaxNumHttpServers = 3;

        /// <summary>
        /// Equals 180 / π; multiplying 0.5 rad by it gives about 28.65°.
        /// </summary>
        public const double DegreesInRadian = 57.2957795130823210;

        public const int DaysInWeek = 7;
        /// <summary>
        /// 24 * 60 * 60 = 86,400.
        /// </summary>
        public const int SECONDS_PER_DAY = 24 * 60 * 60;

        // critical error codes
        public const int CriticalDecoderError    = -1000;

        /// <summary>
        /// Point is a struct, so each read yields its own copy of (-10000, -10000).
        /// </summary>
        public static Point InvalidPoint { get { return new Point(-10000.0, -10000.0); } }
        
        /// <summary>
        /// Because this is static readonly and not const, it is not a compile-time constant, and
        /// branches on it are not flagged as unreachable.
        /// </summary>
        public static readonly Boolean Always = true;

        public const string UnknownServerError        = "ErrServerUnknown";

        public const string UnknownError              = "ErrUnknown";

        /// <summary>
        /// This value and the two that follow hold the English wording of .NET exception messages:
        /// a thread abort, a 504 WebException and a corrupted DataTable index.
        /// </summary>
        public const string ThreadWasBeingAborted     =  "Thread was being aborted";

        public const string TheRemoteServerReturned504 = "The remote server returned an error: (504) Gateway Timeout.";

        public const string ResponseCode504 = "responseCode=504";

        public const string DataTableInternalIndexIsCorrupted = "DataTable internal index is corrupted";

        public const int MinPasswordLength = 4;

        public const double OpacityDisabled = 0.6;

        public const string localhost = "localhost";

        public const string localIP   = "127.0.0.1";

        public const string TelviTec   = "Galrarel";
        public const string SoundStreamUri = @"alarm_high.wav";

        public const int StartSoundDelayMilliseconds = 200;

        public const int PtzAtomicCommandDuration = 100;
        public const int PtzRepeatCommandInterval = 500;

        public const int PtzInactivityTimeout = 10000;

        public const int MinIntervalBetweenPtzMoves = 500;

        public const int MaxPTSpeed = 63;

        public const int MaxEmailAddressLength = 321;

        public const int MaxNumOfEmailRecipients = 7;

        public const string ReservedCameraFieldOfViewRoiName = "";

        /// <summary>
        /// Recording modes numbered 0, 1 and 2, from none up to video with audio.
        /// </summary>
        public const int ContinuousRecordingNone = 0;
        public const int ContinuousRecordingVideo = 1;
        public const int ContinuousRecordingVideoAndAudio = 2;

        public const int PreMegapixelCameraWidth = 704;
        public const int PreMegapixelCameraHeight = 480;
        public const int MegapixelCameraWidth = 1920;
        public const int MegapixelCameraHeight = 1080;

        public const string UserGroupSupervisors = "Supervisors";
        public const string UserGroupOperators = "Operators";

        public const string DragColumnHeader = "Drag a column header here to group by that column.";

        public const string IcvrMacPrefix = "001F92";

        public const int MaxPtzPresetNumber = 8;
        public const string MinVersionSupportingPtzPresets = "2.3";

        public const string MDash = "—";

        /// <summary>
        /// Single control characters (codes 1, 2 and 3) that serve as a separator and as CDATA open
        /// and close markers.
        /// </summary>
        public const string UnprintableSeparator = "\x01";
        public const string CdataOpener = "\x02";
        public const string CdataCloser = "\x03";

        public const int MaxNumDeviceAlarmOutputs = 5;

        /// <summary>
        /// Together these cap a live grid at 4 × 4 = 16 cameras.
        /// </summary>
        public const int MaxLiveVideoCameraRows = 4;
        public const int MaxLiveVideoCameraColumns = 4;

        public const string CloudViewNamePrefix = "$cloudview";

        public const string SpecialChannelIdForIpCameraTest = "99";
    }
}
