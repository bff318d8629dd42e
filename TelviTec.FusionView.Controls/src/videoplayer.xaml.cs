/*
 * Provides a WPF video player control that hosts a WinForms image control (WinFormsImage) inside a
 * WindowsFormsHost, creating that pair lazily through useWinForm the first time a play, open,
 * thumbnail or PTZ call needs it. Every open path follows the same order: size the host, prepare
 * the URI suffix for the RTSP transport flags, set HighlightID, Open, then Play, Pause or Seek.
 * Events from the form image come back through the on_ handlers, which update crop, status and
 * retry state and re-raise them as this control's own events. The Status text doubles as a
 * visibility switch: any non-empty status hides the video host, and clearing it shows the host
 * again. Auto zoom runs off a DispatcherTimer that turns the latest metadata box into a smoothed
 * crop. Close unsubscribes and queues the host in a static queue, which is drained one host at a
 * time when a form image reports that it was disposed.
 */
namespace TelviTec.FusionView.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    using System.Windows.Forms.Integration;

    using TelviTec.FusionView.Resources;
    using TelviTec.FusionView.Audio;
    using TelviTec.FusionView.ControlLib;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.UISupport;
    using TelviTec.FusionView.Utilities;
    using TelviTec.FusionView.WindowsFormsControls;
    using TelviTec.WebServiceProxy;
    using TelviTecMediaPlayerAXLib;


    // =========================================================================================
    /// <summary>
    /// A non-windowed video player <b>UserControl</b>.
    /// </summary>
    public partial class VideoPlayer : UserControl
    {
        // ======================================================================================
        #region Constants
        // ======================================================================================
        private const double QCIF_WIDTH = 176;
        private const double QCIF_HEIGHT = 120;
        public const double D1_WIDTH = 704;
        public const double D1_HEIGHT = 480;

        public const int MIN_THUMBNAIL_WIDTH = 240;
        public const int MIN_THUMBNAIL_HEIGHT = 135;

        private const int MAX_OLDEST_RESTARTS = 10;
        private const int MAX_RECENT_RESTARTS = 2;
        private const int MAX_OLDEST_SECONDS = 3600;
        private const int MAX_RECENT_SECONDS = 60;

        private const double MIN_ZOOM_CONTROL_SCALE = 0.4;
        /// <summary>
        /// Below this Height, IsTooSmallForZooming is true and UpdateZoomControl hides the PTZ
        /// panel instead of showing the zoom control; for example, a 100-pixel-high mosaic tile
        /// gets no zoom buttons.
        /// </summary>
        private const double MIN_IMAGE_HEIGHT_FOR_ZOOMING = 110;

        /// <summary>
        /// Every AUTO_ZOOM_ value except the timer interval is in seconds and is read by
        /// calculateAutoZoomArea. A change in box count starts a 1 s transition. When the box count
        /// drops to zero, the zoom-out waits 2 s and then lasts 2 s. A move with an unchanged box
        /// count gets a 0.3 s transition.
        /// </summary>
        private const double AUTO_ZOOM_SMOOTHING_DELAY = 2;
        private const double AUTO_ZOOM_SMOOTHING_PERIOD = 1;
        private const double AUTO_ZOOM_RESPONSE_TIME = 0.3;
        private const double AUTO_ZOOM_SMOOTH_FULL_OUT_PERIOD = 2.0;
        /// <summary>
        /// The timer ticks every 50 ms (20 Hz). Because that tick is longer than the 33 ms minimum
        /// checked in on_autoZoomTimer_Tick, ticks arriving on schedule pass the throttle.
        /// </summary>
        private const int AUTO_ZOOM_TIMER_INTERVAL_MSEC = 50;
        private const int MIN_AUTO_ZOOM_DISPLAY_INTERVAL_MSEC = 33; // Don't want to update display more than 30Hz.

        private const int FLAGS_MASK_IS_DSP_RENDERING_ON = 0x0080;

        #endregion Constants
        // ======================================================================================
        #region Public Static Attributes
        public static readonly Rect NonCrop = new Rect(0, 0, 1, 1);
        /// <summary>
        /// This FIFO is shared by every player. putHostToDisposal appends a player's host on Close,
        /// and disposeOfHost removes index 0 whenever any form image raises its disposed event. The
        /// host disposed at that moment is therefore the oldest one queued, not necessarily the one
        /// belonging to the form image that fired.
        /// </summary>
        private static List<WindowsFormsHost> _hostDisposalQueue = new List<WindowsFormsHost>();

        public static bool PauseForTest = false;
        private static double _dpi = NativeMethods.DPI;
        public static int NumFramesToSkipInQCIF = 0;
        /// <summary>
        /// This is the source for _num. It starts at 1 and each constructed player takes the
        /// current value and increments it, so the numbers in Close and useWinForm log lines tell
        /// instances apart.
        /// </summary>
        private static int _next_num = 1;

        /// <summary>
        /// Holds players whose Close arrived while a thumbnail fetch was still running, keeping
        /// them referenced. The thumbnail handler removes the player from this list just before
        /// calling Close again.
        /// </summary>
        private static List<VideoPlayer> _doomedPlayers = new List<VideoPlayer>();

        /// <summary>
        /// A single process-wide WinFormsImage that initializes the codec and its log. InitActiveX
        /// creates it and WeShallNoMoreUseActiveX shuts it down and sets it to null. While it is
        /// null, the static log-level members do nothing and GetCodecLogLevelString returns "".
        /// </summary>
        private static WinFormsImage _activeXanchor;
        #endregion Public Static Attributes
        // ======================================================================================
        #region Public Instance Attributes
        #endregion Public Instance Attributes
        // ======================================================================================
        #region Protected Instance Attributes

        protected string _sourceUrl = "";
        /// <summary>
        /// PlayLive sets this to true, and PlayStream and PlayStreamAndSeek set it to false. It
        /// decides whether a failed or terminated state triggers automatic restart and whether
        /// ResumeDisplay restarts playback.
        /// </summary>
        protected bool _isLiveStream;
        private bool _isPlaying = false;
        private bool _freeze = false;
        protected double _startingSecond = 0;
        protected double _currentStreamSecond;
        protected double _reportedStreamSecond;
        protected int _skipInitialFrames = 0;
        protected bool _hideBoundingBoxes = false;
        protected bool _showLoadingStatus = true;
        protected bool _showInvalidStatus = false;
        protected bool _stillImage = false;
        protected string _title = "";
        protected bool _bad;
        /// <summary>
        /// Set only when a frame size arrives for the current URL, and cleared by every non-empty
        /// Status. EventCanAutoZoom(true) and UpdateZoomControl both require it, so zoom is offered
        /// only after real video has arrived.
        /// </summary>
        protected bool _atLeastOneFrameArrived;

        protected bool _listening = false;
        protected BoundingBox[] _lastMetadata;
        protected int _lastCalibrationStatus;
        protected bool _isDspRenderingOn;

        private Logger _log = Logger.GetInstance();
        private Config _config = Config.GetInstance();
        private bool _synchronizeStream = true;

        /// <summary>
        /// A value of -1 means no tracked target. OnTrackingTargetSelected sets it, and turning
        /// IsAutoZooming off resets it to -1.
        /// </summary>
        private int _mainTargetId = -1;
        #endregion Protected Instance Attributes
        // ======================================================================================
        #region Private Instance Attributes
        private DateTime _startSmoothZoomTime;
        private DateTime _endSmoothZoomTime;
        /// <summary>
        /// Length in seconds of the current blend window and the divisor of the smoothing factor;
        /// it is 1, 2 or 0.3 depending on which case in calculateAutoZoomArea started the window.
        /// </summary>
        private double _currentSmoothZoomPeriod = AUTO_ZOOM_SMOOTHING_PERIOD;
        /// <summary>
        /// Time of the last automatic Reopen. Its default DateTime.MinValue lets the first retry
        /// through, and later retries are at least 5 seconds apart.
        /// </summary>
        private DateTime _lastAutoRetry;

        private bool _isThumbnailImage;
        private bool _isIframing = false;
        /// <summary>
        /// True from GetThumbnail until the thumbnail handler runs. While it is set, Close only
        /// queues the player in _doomedPlayers.
        /// </summary>
        private bool _isGettingThumbnail = false;
        /// <summary>
        /// The value 4, together with PTZ control, is the only combination that shows the PTZ
        /// optional panel (see the SizeInQcif and Status setters).
        /// </summary>
        private int _sizeInQcif = 1;
        /// <summary>
        /// Stream frame dimensions in pixels as reported by the codec. They stay 0 until the first
        /// frame size event, so until then makeAbsoluteCrop returns a zero-sized rect and the auto
        /// zoom tick does nothing.
        /// </summary>
        private double _streamFrameWidth;
        private double _streamFrameHeight;

        /// <summary>
        /// Crop as fractions of the frame, where NonCrop (0,0,1,1) shows the whole picture. It is
        /// written through RelativeCrop (which also pushes the crop to the form image) or through
        /// innerSetRelativeCrop (which only stores it).
        /// </summary>
        private Rect _relativeCrop;

        /// <summary>
        /// Pixel crop that auto zoom is moving toward. It starts as an empty Rect, so the first
        /// ticks after enabling produce no visible crop.
        /// </summary>
        private Rect _targetStreamCrop;

        private bool _isZoomable = true;
        private bool _isAutoZooming;
        /// <summary>
        /// Created by EnableClickAndTrack(true) and set to null by EnableClickAndTrack(false). The
        /// play, resume and seek paths re-add its Tick handler whenever IsAutoZooming is set, so
        /// they rely on the timer already existing.
        /// </summary>
        private DispatcherTimer _autoZoomTimer;
        /// <summary>
        /// Short camera ID used to look up the target mask and magnification limit. While it is
        /// empty, the defaults apply: mask 3 and a limit of 4.
        /// </summary>
        private string _autoZoomShortCameraId = "";
        private DateTime _lastAutoZoomTick;
        /// <summary>
        /// Latest box count and union rectangle from the metadata event. The metadata handler only
        /// stores them, and the timer tick reads them.
        /// </summary>
        private int _lastAutoZoomNumBoxes;
        /// <summary>
        /// Box count seen by the previous calculateAutoZoomArea call, used to detect a change in
        /// the number of boxes and a drop to zero.
        /// </summary>
        private int _prevAutoZoomNumBoxes;
        private Rect _lastAutoZoomEncompasser;

        private object _frameLocker = new object();
        /// <summary>
        /// Created lazily by useWinForm and set to null by Close. Play(double), ReportTimeChanged
        /// and IsHuntingForAppearance use it without a null check, so they need an earlier call
        /// that created it.
        /// </summary>
        internal WinFormsImage _winFormsImage;
        /// <summary>
        /// A new host is made each time useWinForm runs and added to xVideoArea. putHostToDisposal
        /// removes it from the tree and queues it.
        /// </summary>
        internal WindowsFormsHost xFormsHost;
        /// <summary>
        /// PrepareUriSuffix receives these two transport flags before every Open. PreparePlayer
        /// resets them and then copies them from the camera.
        /// </summary>
        private bool _isInterleavingRTSPOverTCP = false;
        private bool _isTunnelingRTSPOverHTTP = false;
        private bool _reportFrequently = false;


        /// <summary>
        /// Created once by EnableAppearanceHunt with the first camera ID it is given. The
        /// object-picked handler calls it without a null check.
        /// </summary>
        private BoundingBoxHunter _boxHunter = null;

        // Used for debugging only.
        public int _num;

        // This is an optimization that allows one to avoid porting zoomControl
        // to the form player and back. The form player can subscribe to events
        // of the WPF control and can do anything else that it needs to do there.
        private Button _zoomControlHomeButton;

        // Local to VideoPlayer.
        private bool _isAllowedToOpenZoomContext = true;
        private bool _isForFutureStreamer = false;
        /// <summary>
        /// When set, size changes of the host skip the hide-then-show cycle in
        /// xFormsHost_SizeChanged.
        /// </summary>
        private bool _isIntendedForManyCameras = false;

        // Handle for the Image shown when this object
        // is created in thumbnail mode.
        private Image _thumbnailImage;
        /// <summary>
        /// These panels are detached from the XAML tree by stealPanels and handed to the
        /// non-thumbnail WinFormsImage constructor, which owns them from then on.
        /// </summary>
        private StackPanel _zoomControl;
        private StackPanel _ptzOptional;

        // Once closed, not allow to restart again.
        private bool _isClosed;

        // For some things we can't use WinForms.
        private bool _neverUseWinForm;
        #endregion Private Instance Attributes
        // ======================================================================================
        #region Events
        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Occurs when the video edge is reached.
        /// </summary>
        public event GenericEventHandler<string, bool, double> EventEdgeReached;

        /// <summary>
        /// Occurs when player menves from not being zoomable to being zoomable.
        /// </summary>
        public event GenericEventHandler<bool> EventCanAutoZoom;

        /// <summary>
        /// Occurs when player stops being AutoZoomable.
        /// </summary>
        public event GenericEventHandler EventEndAutoZoom;
        /// <summary>
        /// These events re-raise the form image's main events through the on_ handlers, which only
        /// non-thumbnail players subscribe. EventFrameSizeObtained and EventPlayerThumbnailObtained
        /// come from the basic subscription, so thumbnail players raise them too.
        /// </summary>
        public event GenericEventHandler EventPlayerMouseLeftButtonDown;
        public event GenericEventHandler EventPlayerMouseRightButtonUp;
        public event GenericEventHandler<short> EventPlayerMouseWheel;
        public event GenericEventHandler EventPlayerMouseEnter;
        public event GenericEventHandler EventPlayerMouseLeave;
        public event GenericEventHandler<double> EventTimeChanged;
        public event GenericEventHandler<string, double> EventDurationChanged;
        public event GenericEventHandler<MovieState> EventPlayerStateChanged;
        public event GenericEventHandler<BitmapSource> EventPlayerThumbnailObtained;
        public event GenericEventHandler<string, int, int> EventFrameSizeObtained;
        #endregion Events
        // ======================================================================================
        #region Public Properties
        // --------------------------------------------------------------------------------------
        public string VideoName
        {
            // Both VideoName and FullVideoName return SourceUrl, so neither ever returns null.
            get
            {
                return SourceUrl;
            }
        }

        // --------------------------------------------------------------------------------------
        public string FullVideoName
        {
            get
            {
                return SourceUrl;
            }
        }

        // --------------------------------------------------------------------------------------
        public double StartingSecond
        {
            get
            {
                return _startingSecond;
            }
            set
            {
                _startingSecond = value;
            }
        }

        // --------------------------------------------------------------------------------------
        public string SourceUrl
        {
            get
            {
                // A null URL is reported as "" so that callers can use string methods on the
                // result without checking.
                if (_sourceUrl == null)
                {
                    return "";
                }
                return _sourceUrl;
            }
            set
            {
                // The URL is stored even when it is empty, but only a non-empty value creates or
                // opens anything. Setting "" does not stop the current stream.
                _sourceUrl = value;
                if (!string.IsNullOrEmpty(_sourceUrl))
                {
                    // useWinForm can leave the image null when NeverUseWinForm is set. In that
                    // case the URL stays stored and nothing is opened.
                    if (_winFormsImage == null)
                    {
                        useWinForm();
                    }
                    if (_winFormsImage == null)
                    {
                        return;
                    }

                    // The host and form image are sized before Open so the codec has the control's
                    // dimensions from the first frame.
                    SetSize(this.Width, this.Height);
                    // Thumbnail players only store the URL here; GetThumbnail then fetches the
                    // single frame itself instead of opening a stream.
                    if (!IsThumbnail)
                    {
                        // This reenables the zoom controls when a new URL
                        // is opened. Things like SizeInQcif will not let
                        // it appear.
                        xZoomControl.Visibility = Visibility.Visible;
                        xZoomControl.Visibility = Visibility.Visible;
                        // Same order as in every open path: transport suffix, then HighlightID,
                        // then Open, so the codec receives both before the URL.
                        _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);
                        _winFormsImage.HighlightID = HighlightID;
                        _winFormsImage.Open(_sourceUrl);
                    }
                }
            }
        }

        // --------------------------------------------------------------------------------------
        public bool IsLiveStream
        {
            set
            {
                _isLiveStream = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsPlaylist
        {
            get
            {
                string source = _sourceUrl;
                if (source != null)
                {
                    source = source.ToUpper();
                    if (source.StartsWith("RTSP://") && source.EndsWith(".PLAYLIST"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsValidUrl
        {
            get
            {
                // Only checks that the URL is non-empty; the URL format is not checked.
                return IsValidString(_sourceUrl);
            }
        }




        // --------------------------------------------------------------------------------------
        private string SourceName
        {
            get
            {
                return _sourceUrl;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool Freeze
        {
            get
            {
                return _freeze;
            }
            set
            {
                _freeze = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool HideAllBoundingBoxes
        {
            set
            {
                _hideBoundingBoxes = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                _isPlaying = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsStreaming
        {
            get
            {
                // _isPlaying alone can be true after a stream failed, so this also requires that
                // the codec's last reported state is Running.
                if (_isPlaying && _winFormsImage != null && _winFormsImage.LastState == MovieState.Running)
                {
                    return true;
                }
                return false;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsPaused
        {
            get
            {
                return false;
            }

        }
        // --------------------------------------------------------------------------------------
        public string Status
        {
            get
            {
                return StatusTextBlock.Text;
            }
            set
            {
                // The text is measured against at least QCIF_WIDTH. For example, a 100-wide video
                // area is measured as 176 wide. If the text is taller than the area it is anchored
                // top-left so its start stays visible; otherwise it is centered.
                double width = QCIF_WIDTH;
                if (xVideoArea.Width != double.NaN && xVideoArea.Width > width)
                {
                    width = xVideoArea.Width;
                }

                double textHeight = MiscUtils.TextHeight(value, width, StatusTextBlock.FontSize);
                if (textHeight > xVideoArea.Height)
                {
                    StatusTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    StatusTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }
                else
                {
                    StatusTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    StatusTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }

                // A non-empty status means there is no usable picture: the PTZ panel is hidden,
                // the frame flag is reset and listeners are told auto zoom is unavailable.
                // Clearing the status signals that auto zoom is available only after a frame has
                // arrived, which the frame size handler ensures by setting the flag before
                // clearing the status.
                if (value != "")
                {
                    HideZoomAndPtzControls();
                    _atLeastOneFrameArrived = false;
                    EventsHelper.Fire(EventCanAutoZoom, false);
                }
                else
                {
                    if (IsControllingPTZ && SizeInQcif == 4)
                    {
                        xPTZOptional.Visibility = Visibility.Visible;
                    }

                    if (IsZoomable && _atLeastOneFrameArrived)
                    {
                        EventsHelper.Fire(EventCanAutoZoom, true);
                    }
                }
                StatusTextBlock.Text = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // The too-many-connections message is logged only when system logging is on,
                    // while every other non-empty status is always logged verbosely.
                    if (Logger.DoLogSystem || value != UIText.Get("TooManyCameraConnections"))
                    {
                        _log.WriteVerbose("VideoPlayer Status: '{0}' player: {1}", value, Title);
                    }
                }
                else if (Logger.DoLogSystem && Logger.InDebugMode)
                {
                    _log.WriteDebug("VideoPlayer Status: EMPTY. player: {0}", Title);
                }
                // While status text is shown the WinForms host is collapsed, because hosted
                // WinForms content draws over WPF elements and would hide the text. Thumbnail
                // players are never made visible here.
                if (xFormsHost != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        xFormsHost.Visibility = Visibility.Collapsed;
                    }
                    else if (!IsThumbnail)
                    {
                        xFormsHost.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        // ======================================================================================
        #region Static methods

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Must be called as program startup time.
        /// </summary>
        public static void InitActiveX(string storageRootFolder)
        {
            // Codec logs go into a "Codec Logs" subfolder of the storage root. Secondary processes
            // prefix the file name with their instance ID, for example "Ext2-codec" for instance
            // 2, so several processes do not write to the same log name.
            string codecLogFolder = System.IO.Path.Combine(storageRootFolder, "Codec Logs");
            Util.CreateDirectory(codecLogFolder);

            string codecLogPrefix = "codec";
            if (!MiscUtils.IsMasterProcess)
            {
                codecLogPrefix = "Ext" + MiscUtils.InstanceID.ToString() + "-" + codecLogPrefix;
            }

            _activeXanchor = new WinFormsImage();
            // All codec logs go to the clips folder
            _activeXanchor.InitActiveX(codecLogFolder, codecLogPrefix);

            // Share the dispacher with these objects, can only be
            // constructed after _activeXanchor is created first.
            UISupport.ClipHeaderInfo.SetActiveXanchor(_activeXanchor);
            TrainingDataExtractor.SetActiveXanchor(_activeXanchor);
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Set the log level of the Codec log.
        /// Return if the log level input is invalid.
        /// </summary>
        public static void SetCodecLogLevel(string logLevelName)
        {
            // This does nothing before InitActiveX or after WeShallNoMoreUseActiveX, since the
            // anchor is null in both cases.
            if (_activeXanchor != null)
            {
                _activeXanchor.SetCodecLogLevel(logLevelName);
            }
        }
        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Return the log level of the Codec log.
        /// Return empty string if there is any error.
        /// </summary>
        public static string GetCodecLogLevelString()
        {
            string logLevelName = "";
            if (_activeXanchor != null)
            {
                logLevelName = _activeXanchor.GetCodecLogLevelString();
            }
            return logLevelName;
        }


        public static bool FlushCodecLog
        {
            set
            {
                if (_activeXanchor != null)
                {
                    _activeXanchor.FlushCodecLog = value;
                }
            }
        }
        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Must be called as program termination time.
        /// </summary>
        public static void WeShallNoMoreUseActiveX()
        {
            // Setting the anchor to null makes a second call a no-op and turns the static
            // log-level members into no-ops too.
            if (_activeXanchor != null)
            {
                _activeXanchor.ShutDown();
                _activeXanchor = null;
            }
        }
        #endregion    // Static methods
        // ======================================================================================

        // --------------------------------------------------------------------------------------
        public bool Bad
        {
            get
            {
                return _bad;
            }
            set
            {
                _bad = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public BoundingBox[] LastMetadata
        {
            get
            {
                return _lastMetadata;
            }
        }
        // --------------------------------------------------------------------------------------
        public int MainTargetId
        {
            get { return _mainTargetId; }
            set { _mainTargetId = value; }
        }

        // --------------------------------------------------------------------------------------
        public int SizeInQcif
        {
            get { return _sizeInQcif; }
            set
            {
                // The value is stored before the null check, so it is kept even if no form image
                // exists yet; the PTZ panel is only updated when one does. The panel is first
                // hidden and disallowed, and is turned back on only for size 4 under PTZ control.
                _sizeInQcif = value;
                if (_winFormsImage == null)
                {
                    return;
                }
                xPTZOptional.Visibility = Visibility.Hidden;
                _winFormsImage.IsPtzOptionalAllowed = false;
                if (_sizeInQcif == 4 && IsControllingPTZ)
                {
                    xPTZOptional.Visibility = Visibility.Visible;
                    _winFormsImage.IsPtzOptionalAllowed = true;
                }
            }
        }
        // --------------------------------------------------------------------------------------
        public bool ShowLoadingStatus
        {
            set
            {
                _showLoadingStatus = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool ShowInvalidStatus
        {
            set
            {
                _showInvalidStatus = value;
            }
        }

        // --------------------------------------------------------------------------------------
        public int SkipInitialFrames
        {
            get { return _skipInitialFrames; }
            set { _skipInitialFrames = value; }
        }

        // --------------------------------------------------------------------------------------
        public bool StillImage
        {
            get { return _stillImage; }
            set
            {
                _stillImage = value;
                // A still image detaches from the main window's Closing event, so closing the
                // window does not Close this player. Setting the flag back to false does not
                // re-attach the handler.
                if (_stillImage)
                {
                    if (System.Windows.Application.Current != null && MiscUtils.ApplicationWindow != null)
                    {
                        MiscUtils.ApplicationWindow.Closing -= on_MainWindow_Closing;
                    }
                }
            }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// True -- Synchronize stream.
        /// False -- Don't synchronize.
        /// </summary>
        public bool SynchronizeStream
        {
            set
            {
                // Repeating the current value returns early. A change is forwarded to
                // EnableBuffering only here and only when a form image already exists.
                if (_synchronizeStream == value)
                {
                    return;
                }
                _synchronizeStream = value;
                if (_winFormsImage != null)
                {
                    _winFormsImage.EnableBuffering = _synchronizeStream;
                }
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsInterleavingRTSPOverTCP
        {

            get
            {
                return _isInterleavingRTSPOverTCP;
            }
            set
            {
                _isInterleavingRTSPOverTCP = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsTunnelingRTSPOverHTTP
        {

            get
            {
                return _isTunnelingRTSPOverHTTP;
            }
            set
            {
                _isTunnelingRTSPOverHTTP = value;
            }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// True -- Modify minimum reporting period based on number of times reported.
        /// False -- Any increasing minimum reporting period is constant.
        /// </summary>
        public bool ReportFrequently
        {
            set
            {
                _reportFrequently = value;
            }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Only works when the _player is WinFormPlayer.
        /// </summary>
        public bool Listening
        {
            get { return _listening; }
            set
            {
                // Stored as well as forwarded, because ResumeDisplay and Resume apply EnableAudio
                // again after each Play.
                _listening = value;
                if (_winFormsImage != null)
                {
                    _winFormsImage.EnableAudio = _listening;
                }
            }

        }

        // --------------------------------------------------------------------------------------
        public bool IsControllingPTZ
        {
            get { return xZoomControl.IsControllingPTZ; }
            set
            {
                // All four soft zoom handlers are removed first, so repeated sets never add
                // duplicates. They are added back only when PTZ is off, which means the zoom
                // buttons drive soft zoom only when the camera is not being steered.
                xZoomControl.EventZoomIn -= on_SoftZoomIn;
                xZoomControl.EventZoomOut -= on_SoftZoomOut;
                xZoomControl.EventZoomStop -= on_SoftZoomStop;
                xZoomControl.EventZoomHome -= on_SoftZoomHome;

                xZoomControl.IsControllingPTZ = value;

                // The handler changes above have already been made before the image check, so they
                // take effect even if useWinForm leaves the image null.
                if (_winFormsImage == null)
                {
                    useWinForm();
                }
                if (_winFormsImage == null)
                {
                    return;
                }

                if (value == true)
                {
                    // With PTZ on, soft zoom is switched off, and through the IsZooming setter the
                    // crop returns to NonCrop.
                    IsZooming = false;
                    _winFormsImage.IsPTZ = true;
                }
                else
                {
                    xZoomControl.EventZoomIn += on_SoftZoomIn;
                    xZoomControl.EventZoomOut += on_SoftZoomOut;
                    xZoomControl.EventZoomStop += on_SoftZoomStop;
                    xZoomControl.EventZoomHome += on_SoftZoomHome;
                    _winFormsImage.IsPTZ = false;
                }
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsZooming
        {
            get
            {
                // Under PTZ control, soft zoom is always reported as off.
                if (IsControllingPTZ)
                {
                    return false;
                }
                return xZoomControl.IsZooming;
            }
            set
            {
                if (IsControllingPTZ)
                {
                    xZoomControl.IsZooming = false;
                }
                else
                {
                    xZoomControl.IsZooming = value;
                }
                // Whenever the resulting state is not zooming, the crop resets to NonCrop, which
                // also clears the crop in the form image through RelativeCrop.
                if (!IsZooming)
                {
                    RelativeCrop = NonCrop;
                }
            }
        }

        // --------------------------------------------------------------------------------------
        public bool IsAutoZooming
        {
            get
            {
                return _isAutoZooming;
            }
            set
            {
                // Teardown and EventEndAutoZoom happen only on a real change from on to off. Any
                // set to true calls startSoftZoom, even if auto zoom was already on.
                if (value != _isAutoZooming)
                {
                    _isAutoZooming = value;
                    if (!_isAutoZooming)
                    {
                        _mainTargetId = -1;
                        xZoomControl.IsZooming = false;
                        IsZooming = false;
                        SoftZoomContextController.ExitSoftZoom(this);
                        EventsHelper.Fire(EventEndAutoZoom);
                    }
                }

                if (value)
                {
                    startSoftZoom();
                }
            }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// If on, allows player to open zoom context window. Soft zoom will still work.
        /// </summary>
        public bool IsAllowedToOpenZoomContext
        {
            get
            {
                return _isAllowedToOpenZoomContext;
            }
            set
            {
                _isAllowedToOpenZoomContext = value;
            }
        }

        /// <summary>
        /// Get or set title.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        // --------------------------------------------------------------------------------------
        public bool IsZoomable
        {
            get { return _isZoomable; }
            set
            {
                // Making the player unzoomable hides the PTZ panel at once. Turning it back on
                // shows nothing until Status or UpdateZoomControl runs.
                _isZoomable = value;
                if (!value)
                {
                    HideZoomAndPtzControls();
                }
            }

        }

        /// <summary>
        /// Height is to small to zoom on.
        /// </summary>
        public bool IsTooSmallForZooming
        {
            get
            {
                // Compares this control's Height, not the frame size. A NaN Height compares false,
                // so an unsized control is not treated as too small.
                return this.Height < MIN_IMAGE_HEIGHT_FOR_ZOOMING;
            }
        }

        // --------------------------------------------------------------------------------------
        public double StreamFrameWidth
        {
            get { return _streamFrameWidth; }
        }

        // --------------------------------------------------------------------------------------
        public double StreamFrameHeight
        {
            get { return _streamFrameHeight; }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Crop of the stream in pixels, 2-tuple.
        /// </summary>
        public Rect StreamCrop
        {
            get
            {
                // Relative values are multiplied by the frame size. For example, (0.25, 0.25, 0.5,
                // 0.5) on a 704x480 stream gives (176, 120, 352, 240). Before the first frame size
                // event the result is zero-sized.
                Rect absoluteStreamCrop = makeAbsoluteCrop(RelativeCrop);

                return absoluteStreamCrop;
            }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Crop of the stream as percent of width and percent of height,
        /// 1.0, 1.0 means no crop.
        /// </summary>
        public Rect RelativeCrop
        {
            get { return _relativeCrop; }
            set
            {
                // A crop with zero or negative width or height is silently ignored, which includes
                // Rect.Empty. Otherwise the crop is stored and the matching pixel crop is pushed
                // to the form image.
                if (value.Width <= 0 || value.Height <= 0)
                {
                    return;
                }

                innerSetRelativeCrop(value);
                if (_winFormsImage != null)
                {
                    Rect crop = makeAbsoluteCrop(value);
                    _winFormsImage.SetCrop(crop.X, crop.Y, crop.Width, crop.Height);
                }
            }
        }

        // --------------------------------------------------------------------------------------
        public BoundingBoxHunter MyAppearanceHunter
        {
            get { return _boxHunter; }
        }

        // --------------------------------------------------------------------------------------
        public bool IsDspRenderingOn
        {
            get { return _isDspRenderingOn; }
        }

        // --------------------------------------------------------------------------------------
        public bool IsHovered
        {
            get
            {
                if (_winFormsImage == null)
                {
                    return false;
                }
                return _winFormsImage.IsHovered;
            }
        }

        // --------------------------------------------------------------------------------------
        public bool IsThumbnail
        {
            get
            {
                return _isThumbnailImage;
            }
            set
            {
                // This setter can only turn thumbnail mode on; false is ignored. It must be set
                // before useWinForm runs to get the thumbnail flavor of the form image.
                if (value)
                {
                    _isThumbnailImage = true;
                    xPTZOptional.Visibility = Visibility.Hidden;
                }
            }
        }
        // --------------------------------------------------------------------------------------

        public bool IsHuntingForAppearance
        {
            get
            {
                // Reads and writes the form image directly, so it needs useWinForm to have run.
                return _winFormsImage.EnableSelection;
            }
            set
            {
                _log.WriteVerbose("IsHuntingForAppearance: {0}", value);
                _winFormsImage.EnableSelection = value;
            }
        }
        // --------------------------------------------------------------------------------------
        public bool IsForFutureStreamer
        {
            get { return _isForFutureStreamer; }
            set { _isForFutureStreamer = value; }
        }
        // --------------------------------------------------------------------------------------
        public bool IsIntendedForManyCameras
        {
            set { _isIntendedForManyCameras = value; }
        }

        // --------------------------------------------------------------------------------------
        public bool NeverUseWinForm
        {
            set { _neverUseWinForm = value; }
        }

        // --------------------------------------------------------------------------------------
        public uint HighlightID { get; set; }
        #endregion Public Properties
        // ======================================================================================
        #region Constructors
        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Default constructor for the <b>VideoPlayer</b> class.
        /// </summary>
        public VideoPlayer()
        {
            // The object count added here is removed in the finalizer.
            Utilities.ObjectCounter.Add("VideoPlayer");
            InitializeComponent();

            // A player that is playing closes itself when the main window closes; see
            // on_MainWindow_Closing.
            if (MiscUtils.ApplicationWindow != null)
            {
                MiscUtils.ApplicationWindow.Closing += on_MainWindow_Closing;
            }
            _num = _next_num++;

            // Initialization of the relative crop must be done before
            // anything else will work.
            RelativeCrop = NonCrop;

            // Must run after InitializeComponent, since it moves XAML-created panels out of
            // xVideoArea before any form image is built.
            stealPanels();
        }

        // --------------------------------------------------------------------------------------
        ~VideoPlayer()
        {
            Utilities.ObjectCounter.Remove("VideoPlayer");
        }
        #endregion    // Constructors
        // ======================================================================================
        #region Public Methods
        // --------------------------------------------------------------------------------------
        public void PreparePlayer(UILogic.UICamera camera, bool isNetwork = true)
        {
            // The flags are reset first, so a non-network source or a null camera opens with both
            // transport options off.
            IsInterleavingRTSPOverTCP = false;
            IsTunnelingRTSPOverHTTP = false;

            if (isNetwork && camera != null)
            {
                IsInterleavingRTSPOverTCP = camera.IsInterleavingRTSPOverTCP;
                IsTunnelingRTSPOverHTTP = camera.IsTunnelingRTSPOverHTTP;
                if (_winFormsImage == null)
                {
                    useWinForm();
                }

                // Credentials are set only for a camera the user is logged into. Otherwise the
                // form image keeps whatever it had before.
                if (camera.IsLoggedIn)
                {
                    UserCredentials userCreds = SecurityManager.GetInstance().GetUserCredentialsForCamera(camera.ID);
                    _winFormsImage.Username = userCreds.Name;
                    _winFormsImage.Password = userCreds.Password;
                }
            }
        }

        // --------------------------------------------------------------------------------------
        public bool Play()
        {
            return Play(0);
        }

        // --------------------------------------------------------------------------------------
        public bool PlayLive(string sourceUrl)
        {
            return PlayLive(sourceUrl, true);
        }

        // --------------------------------------------------------------------------------------
        public void PlayLiveUnlessAlreadyPlaying(string sourceUrl)
        {
            // Optimization: Particularly in EMS Multiplexed Mosaic Mode, the OpenSource and Play event is presumably
            // enought to keep this image up to date. We don't want to reopen the source unless it is different.
            if (sourceUrl != _sourceUrl || IsStreaming == false)
            {
                // The old stream is stopped before reopening. A stream with the same URL that is
                // no longer streaming, for example one that failed, is also restarted.
                StopPlaying();
                PlayLive(sourceUrl);
            }
        }

        // --------------------------------------------------------------------------------------
        public void OpenPause(string sourceUrl, double startingSecond, double endingSecond)
        {
            if (_winFormsImage == null)
            {
                useWinForm();
            }
            // Writes the field rather than SourceUrl, because the setter would open the URL itself
            // before the range suffix could be added.
            _sourceUrl = sourceUrl;
            SetSize(this.Width, this.Height);
            _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);

            string mediaSource = _sourceUrl;
            // Only playlists get a time range, formatted with InvariantCulture so the decimal
            // point does not depend on the locale. For example, start 12.5 and end 70 give
            // "...playlist,12.500,70.000;".
            if (IsPlaylist)
            {
                string startTime = startingSecond.ToString("F3", CultureInfo.InvariantCulture);
                string endTime = endingSecond.ToString("F3", CultureInfo.InvariantCulture);
                mediaSource = _sourceUrl + "," + startTime + "," + endTime + ";";
            }
            _winFormsImage.HighlightID = HighlightID;
            _winFormsImage.Open(mediaSource);
            _winFormsImage.ReportTimeChanged();
            // Play followed directly by Pause leaves the stream opened and paused at its start
            // instead of running.
            _winFormsImage.Play();
            _winFormsImage.Pause();
        }

        // --------------------------------------------------------------------------------------
        public void Reopen()
        {
            // Reopens the stored URL; automatic retries from on_Pulse_EventTenSeconds go through
            // here.
            Reopen(_sourceUrl);
        }

        /// <summary>
        /// This method is only meant to be called once for updating the codec
        /// with the status of things like the whether hardware zoom is turned on
        /// or off. Such state cannot be updated by setting other events and the
        /// exit state is determined without updating the codec. Right now we
        /// are restarting the stream and putting the old source in place.
        /// </summary>
        public void Reopen(string sourceString)
        {
            // Reopens sourceString without changing _sourceUrl, so frame size events are still
            // matched against the stored URL.
            if (_winFormsImage == null)
            {
                useWinForm();
            }
            xZoomControl.Visibility = Visibility.Visible;
            SetSize(this.Width, this.Height);
            _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);

            _winFormsImage.HighlightID = HighlightID;
            _winFormsImage.Open(sourceString);
            _winFormsImage.Play();
            // The handler is removed before being added so the timer keeps a single subscription.
            // This assumes EnableClickAndTrack(true) has already created the timer.
            if (IsAutoZooming)
            {
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                _autoZoomTimer.Tick += on_autoZoomTimer_Tick;
            }
        }

        // --------------------------------------------------------------------------------------
        public bool PlayLive(string sourceUrl, bool playNow)
        {
            _log.WriteVerbose("PlayLive: {0}, playNow: {1}", sourceUrl, playNow);
            if (_winFormsImage == null)
            {
                useWinForm();
            }
            xZoomControl.Visibility = Visibility.Visible;
            SetSize(this.Width, this.Height);
            // The URL is stored after sizing and before Open. The playing and live flags are set
            // before any frame arrives, while IsStreaming still waits for the Running state.
            _sourceUrl = sourceUrl;
            _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);

            _winFormsImage.HighlightID = HighlightID;
            _winFormsImage.Open(sourceUrl);
            _winFormsImage.Play();
            _isPlaying = true;
            _isLiveStream = true;
            if (IsAutoZooming)
            {
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                _autoZoomTimer.Tick += on_autoZoomTimer_Tick;
            }
            return true;
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Start in paused mode.
        /// </summary>
        public bool PlayStream(string sourceUrl, double startingSecond, double endingSecond)
        {
            _sourceUrl = sourceUrl;
            _isLiveStream = false;
            if (_winFormsImage == null)
            {
                useWinForm();
            }

            string startTime = startingSecond.ToString("F3", CultureInfo.InvariantCulture);
            string endTime = endingSecond.ToString("F3", CultureInfo.InvariantCulture);
            // Unlike OpenPause, the time range is always appended here, whether or not the source
            // is a playlist.
            string mediaSource = sourceUrl + "," + startTime + "," + endTime + ";";
            _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);

            _winFormsImage.HighlightID = HighlightID;
            _winFormsImage.Open(mediaSource);

            _winFormsImage.ReportTimeChanged();

            // Play(double) only starts the codec and, when auto zooming, re-attaches the timer
            // handler.
            return Play(startingSecond);
        }

        /// <summary>
        /// This method will open a time stamped stream and seek directly
        /// to the offset you specify, which corresponds with the thumbnail
        /// just retrieved for the video area of the Video Player GUI.
        /// Using this method eliminates the need for a separate Seek.
        /// </summary>
        public void PlayStreamAndSeek(
            string sourceUrl,
            double startingSecond,
            double endingSecond,
            double seekSecond)
        {
            // Opens with the same range suffix as PlayStream but calls Seek instead of Play, so no
            // separate seek is needed after opening.
            _sourceUrl = sourceUrl;
            _isLiveStream = false;
            if (_winFormsImage == null)
            {
                useWinForm();
            }

            string startTime = startingSecond.ToString("F3", CultureInfo.InvariantCulture);
            string endTime = endingSecond.ToString("F3", CultureInfo.InvariantCulture);
            string mediaSource = sourceUrl + "," + startTime + "," + endTime + ";";
            _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);

            _winFormsImage.HighlightID = HighlightID;
            _winFormsImage.Open(mediaSource);

            _winFormsImage.ReportTimeChanged();

            _winFormsImage.Seek(seekSecond);
        }


        // --------------------------------------------------------------------------------------
        public bool Play(double startingSecond)
        {
            // Calls the form image without a null check, so an open call must have created it
            // first.
            _winFormsImage.Play();
            if (IsAutoZooming)
            {
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                _autoZoomTimer.Tick += on_autoZoomTimer_Tick;
            }
            return true;
        }

        // --------------------------------------------------------------------------------------
        public void PlayLocalMovie(string title, string reelString)
        {
            if (_winFormsImage == null)
            {
                useWinForm();
            }
            // The movie title stands in as the source URL, so frame size events are matched
            // against the title.
            _sourceUrl = title;
            _winFormsImage.ReportTimeChanged();
            _winFormsImage.OpenLocalMovie(title, reelString);
            _winFormsImage.Play();
        }

        // --------------------------------------------------------------------------------------
        public void GetThumbnail(string url, float time, double width, double height)
        {
            // The flag is set first so that a Close during the fetch is deferred. The host and
            // form image stay hidden because only the resulting bitmap is shown.
            _isGettingThumbnail = true;

            if (xFormsHost != null)
            {
                xFormsHost.Visibility = Visibility.Hidden;
            }
            if (_winFormsImage == null)
            {
                useWinForm();
            }
            _winFormsImage.Visible = false;
            // On a thumbnail player the setter only creates and sizes; on a normal player it also
            // opens the URL.
            SourceUrl = url;

            _winFormsImage.PrepareUriSuffix(IsInterleavingRTSPOverTCP, IsTunnelingRTSPOverHTTP);

            // The result comes back in on_EventFormPlayerThumbnailObtained, which shows the bitmap
            // and then closes this player after 100 ms. A thumbnail fetch therefore ends the
            // player's life.
            _winFormsImage.GetThumbnail(url, time, width, height);
        }

        // --------------------------------------------------------------------------------------
        public void RefreshLiveThumbnail()
        {
            // useWinForm runs unconditionally: a thumbnail player gets a new form image and host
            // on each call, while a normal player that already has one just logs an error and
            // keeps it.
            useWinForm();
            GetThumbnail(SourceUrl, 0, this.Width, this.Height);
        }

        // --------------------------------------------------------------------------------------
        public bool ShowFrame()
        {
            return ShowFrame(true);
        }
        // --------------------------------------------------------------------------------------
        public bool ShowFrame(bool checkMetadata)
        {
            // Marks the player as a thumbnail and checks that a URL is stored, without opening
            // anything. The "Invalid URL" status appears only when ShowInvalidStatus is set.
            _isThumbnailImage = true;
            if (string.IsNullOrEmpty(_sourceUrl))
            {
                _log.WriteError("Source URL is null or empty");
                if (_showInvalidStatus == true)
                {
                    Status = String.Format("Invalid URL: {0}", _sourceUrl);
                    _log.WriteInfo(Status);
                }
                return false;
            }
            // Setting a non-empty Status hides the host and clears the frame flag until a frame
            // size event clears the status again.
            Status = UIText.Get("Loading");

            _log.WriteVerbose("START PLAYING FRAME OF URL: {0}", _sourceUrl);
            bool ret = true;
            return ret;
        }

        // --------------------------------------------------------------------------------------
        public void StopPlaying()
        {
            // Soft zoom is left first, even when there is no form image, so the shared context
            // window never keeps monitoring a stopped player.
            if (SoftZoomContext.MonitoredPlayer == this)
            {
                SoftZoomContextController.ExitSoftZoom();
            }
            if (_winFormsImage == null || xFormsHost == null)
            {
                return;
            }
            // After stopping, the flags and starting second are reset and the host is hidden. The
            // form image and host are kept so the player can be played again.
            _winFormsImage.StopPlayer();
            IsPlaying = false;
            _startingSecond = 0;
            Freeze = false;
            xFormsHost.Visibility = Visibility.Hidden;
        }
        // --------------------------------------------------------------------------------------
        public void PauseDisplay()
        {
            Pause();
        }
        // --------------------------------------------------------------------------------------
        public void ResumeDisplay()
        {
            if (_winFormsImage == null)
            {
                return;
            }
            // Only live streams restart here. Recorded playback that was paused stays paused until
            // Resume.
            if (_isLiveStream)
            {
                _winFormsImage.Play();
                _winFormsImage.EnableAudio = _listening;
            }
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Transitively undoes ResumeDisplay.
        /// </summary>
        public void Pause()
        {
            // Removing the Tick handler stops crop updates while paused. Play, PlayLive, Reopen,
            // Resume and Seek add it back.
            if (_autoZoomTimer != null)
            {
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
            }
            if (_winFormsImage == null)
            {
                return;
            }
            _winFormsImage.Pause();
        }

        // --------------------------------------------------------------------------------------
        public void Resume(float speedScale)
        {
            if (_winFormsImage == null)
            {
                return;
            }
            // The speed is set before Play so playback resumes at the new rate. Audio follows
            // Listening again.
            _winFormsImage.Speed = speedScale;
            _winFormsImage.Play();
            _winFormsImage.EnableAudio = _listening;
            if (IsAutoZooming)
            {
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                _autoZoomTimer.Tick += on_autoZoomTimer_Tick;
            }
        }

        // --------------------------------------------------------------------------------------
        public void Seek(double second, float speedScale)
        {
            if (_winFormsImage == null)
            {
                return;
            }
            // Reached only when the form image exists, so SetSpeed does not create one here.
            SetSpeed(speedScale);
            _winFormsImage.Seek(second);
            if (IsAutoZooming)
            {
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                _autoZoomTimer.Tick += on_autoZoomTimer_Tick;
            }
        }

        // --------------------------------------------------------------------------------------
        public void SetSpeed(float speedScale)
        {
            // Creates the form image if needed so the speed can be set before a stream is opened.
            if (_winFormsImage == null)
            {
                useWinForm();
            }
            _winFormsImage.Speed = speedScale;
        }

        // --------------------------------------------------------------------------------------
        public void TerminateZooming()
        {
            IsZooming = false;
        }
        // --------------------------------------------------------------------------------------
        public static bool IsValidString(string Url)
        {
            return !string.IsNullOrEmpty(Url);
        }
        // --------------------------------------------------------------------------------------
        public void EnableAppearanceHunt(ServerViqID cameraID)
        {
            // The hunter is created only once; a later call with a different camera ID keeps the
            // first hunter and only resets its purpose to Appearance.
            if (_boxHunter == null)
            {
                _boxHunter = new BoundingBoxHunter(cameraID);
            }
            _boxHunter.HuntPurpose = BoundingBoxHunter.HuntFor.Appearance;
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// cameraID can be null.
        /// </summary>
        public void EnableClickAndTrack(bool indeed, ServerViqID cameraID)
        {
            if (indeed == true)
            {
                if (_winFormsImage == null)
                {
                    // Without a form image, enabling does nothing: no timer is started and no
                    // state is reset.
                    return;
                }

                // Mask 3 is used when no camera is given. Otherwise the camera's configured mask
                // is looked up, and either way it is converted to the codec's important target
                // types.
                int maskForCamera = 3;
                if (cameraID != null)
                {
                    _autoZoomShortCameraId = cameraID.ToStringShort();
                    maskForCamera = ConfigureAutoZoom.TargetMaskForCamera(_autoZoomShortCameraId);
                }
                ushort importantTargetTypes = ConfigureAutoZoom.ConvertServerTargetTypeMaskToImportantTargetTypes(maskForCamera);
                _winFormsImage.ImportantTargetTypes = importantTargetTypes;

                // Default DateTime values put the blend window in the past, so the first ticks use
                // _targetStreamCrop directly. That target is still empty at first, so no crop is
                // applied until a goal has been computed.
                _startSmoothZoomTime = new DateTime();
                _endSmoothZoomTime = new DateTime();

                _prevAutoZoomNumBoxes = 0;
                _lastAutoZoomNumBoxes = 0;
                // Without metadata, the encompassing box is the whole frame, which makes the first
                // goal a full-frame view.
                _lastAutoZoomEncompasser = new Rect(0, 0, _streamFrameWidth, _streamFrameHeight);

                RelativeCrop = NonCrop;

                // The timer is created once per enable cycle, and the off branch discards it. A
                // later enable builds a new one.
                if (_autoZoomTimer == null)
                {
                    _autoZoomTimer = new DispatcherTimer();

                    // .05 sec is 20Hz.
                    _autoZoomTimer.Interval = new TimeSpan(AUTO_ZOOM_TIMER_INTERVAL_MSEC * TimeSpan.TicksPerMillisecond);
                }

                // On release you are supposed to limit the number of handlers.
                _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                _autoZoomTimer.Tick += on_autoZoomTimer_Tick;

                _autoZoomTimer.Start();

                _winFormsImage.StartAutoZoom();
            }
            else
            {
                // Disabling stops the codec side and the timer, but IsAutoZooming and the current
                // crop stay as they are.
                if (_winFormsImage != null)
                {
                    _winFormsImage.EndAutoZoom();
                }
                if (_autoZoomTimer != null)
                {
                    _autoZoomTimer.Tick -= on_autoZoomTimer_Tick;
                    _autoZoomTimer.Stop();
                    _autoZoomTimer = null;
                }
            }
        }

        public void SetIFramingRequest(bool indeed)
        {
            _isIframing = indeed;
        }

        // --------------------------------------------------------------------------------------
        public void Close()
        {
            // A repeated Close returns at once. Only non-thumbnail players log it, since thumbnail
            // players are closed by their own handler as well.
            if (_isClosed)
            {
                if (!_isThumbnailImage)
                {
                    // Currently, something calls this player's Close() twice. No harm done.
                    _log.WriteError("In Close: Second Close for: {0}, num: {1}", SourceUrl, _num);
                    _log.WriteDebug("In Close: Second Close for: {0}, num: {1}, stack: {2}", SourceUrl, _num, Util.GetCallStack(10));
                }
                return;
            }

            // _isClosed is not set yet, so the Close queued by the thumbnail handler performs the
            // real teardown later.
            if (_isGettingThumbnail)
            {
                _doomedPlayers.Add(this);
                return;
            }

            // Set before teardown so that any Close reached again during the steps below returns
            // early.
            _isClosed = true;

            // Notice that this registration comes in frequently and we probably have more registrations than players.
            // Opportunistic unregistration is an expedient solution to an otherwise whole can of worms.
            Pulse.EventTenSeconds -= on_Pulse_EventTenSeconds;

            _log.WriteVerbose("In Close: StopPlaying: {0}, num: {1}", SourceUrl, _num);

            // Teardown happens only while the application and its main window are still alive.
            // Otherwise only the closed flag and the Pulse unsubscription take effect.
            if (Config.Alive && System.Windows.Application.Current != null && MiscUtils.ApplicationWindow != null)
            {
                // Thumbnail players are not stopped because they never started a stream.
                if (!_isThumbnailImage)
                {
                    StopPlaying();
                }

                // Handlers are removed before Close so no other event from the closing form image
                // reaches this player. Only Disposed stays, to dispose an older queued host; its
                // own host is queued after Close.
                if (_winFormsImage != null)
                {
                    // Both handler sets are removed before the form image is closed.
                    unsubscribeFromBasicEvents(_winFormsImage);
                    unsubscribeFromMainEvents(_winFormsImage);
                    _winFormsImage.EventFormPlayerDisposed += on_EventFormPlayerDisposed;
                    _winFormsImage.Close();
                    _winFormsImage = null;
                }

                // Leaving soft zoom and switching auto zoom off releases the shared context
                // window. EventEndAutoZoom fires only if auto zoom was on.
                if (IsZooming)
                {
                    SoftZoomContextController.ExitSoftZoom(this);
                }
                IsAutoZooming = false;

                // The host is queued only after the form image's Close. It is disposed later, by a
                // form image's disposed event.
                putHostToDisposal();

                MiscUtils.ApplicationWindow.Closing -= on_MainWindow_Closing;
            }
        }

        // --------------------------------------------------------------------------------------
        public void HideZoomAndPtzControls()
        {
            // Only the PTZ panel is hidden; the zoom control panel belongs to the form image.
            xPTZOptional.Visibility = Visibility.Hidden;
        }

        // --------------------------------------------------------------------------------------
        public void UpdateZoomControl()
        {
            // The zoom control is offered only when no status text is shown, the player is
            // zoomable, auto zoom is off and a frame has arrived.
            if (Status != "" || !IsZoomable || IsAutoZooming || !_atLeastOneFrameArrived)
            {
                return;
            }

            if (IsTooSmallForZooming)
            {
                HideZoomAndPtzControls();
                return;
            }
            xZoomControl.Visibility = Visibility.Visible;
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Non-virtual function that is called when video size changes.
        /// </summary>
        public void SetSize(double width, double height)
        {
            // The WPF sizes are always updated. The host and form image are sized only once they
            // exist, and the form image gets truncated integers, for example 352.7 becomes 352.
            this.Width = width;
            this.Height = height;
            xVideoArea.Width = width;
            xVideoArea.Height = height;
            if (_winFormsImage == null || xFormsHost == null)
            {
                return;
            }
            xFormsHost.Width = width;
            xFormsHost.Height = height;
            _winFormsImage.SetSize((int)width, (int)height);
        }

        // --------------------------------------------------------------------------------------
        public void Eclipse()
        {
            // Collapses the video without stopping it; clearing Status or a size change of a
            // playing player can make it visible again.
            if (xFormsHost != null)
            {
                xFormsHost.Visibility = Visibility.Collapsed;
            }
        }

        // --------------------------------------------------------------------------------------
        public void ReportTimeChanged()
        {
            // Calls the form image without a null check, so it requires a prior open call.
            _winFormsImage.ReportTimeChanged();
        }

        // --------------------------------------------------------------------------------------

        /// <summary>
        /// Translate class ID from the .vob file to something 
        /// that the server can understand -- from VisibleObjectType to TargetType.
        /// </summary>
        public static ushort ConvertClassIdMaskToServerTargetType(ushort mask)
        {
            // Only an exact single class value is translated. Any other value, including combined
            // masks and PERSON_OR_BICYCLE, is returned unchanged.
            ushort converted = mask;
            switch ((VisibleObjectType)mask)
            {
                case VisibleObjectType.PERSON:
                    converted = (ushort)TargetType.Person;
                    break;
                case VisibleObjectType.BICYCLE:
                    converted = (ushort)TargetType.Bicycle;
                    break;
                case VisibleObjectType.VEHICLE:
                    converted = (ushort)TargetType.Car;
                    break;
                case VisibleObjectType.TRUCK:
                    converted = (ushort)TargetType.Truck;
                    break;
                case VisibleObjectType.PERSON_OR_BICYCLE:
                    // The server does not recognize this class as a recognized target type.
                    break;
            }
            return converted;
        }
        // --------------------------------------------------------------------------------------
        /// <summary>
        /// In pixels, relative to stream frame size.
        /// </summary>
        public static Rect MakeRelativeCrop(Rect absoluteCrop, double fullWidth, double fullHeight)
        {
            // Missing frame or crop sizes give NonCrop. A negative origin becomes 0 and each
            // component is capped at 1. For example, (176, 120, 352, 240) in a 704x480 frame gives
            // (0.25, 0.25, 0.5, 0.5).
            Rect relCrop = NonCrop;
            if (fullWidth > 0 && fullHeight > 0 && absoluteCrop.Width > 0 && absoluteCrop.Height > 0)
            {
                double left = 0;
                double top = 0;
                if (absoluteCrop.X > 0)
                {
                    left = absoluteCrop.X / fullWidth;
                }
                if (absoluteCrop.Y > 0)
                {
                    top = absoluteCrop.Y / fullHeight;
                }
                double width = absoluteCrop.Width / fullWidth;
                double height = absoluteCrop.Height / fullHeight;
                left = Math.Min(left, 1);
                top = Math.Min(top, 1);
                width = Math.Min(width, 1);
                height = Math.Min(height, 1);
                relCrop = new Rect(left, top, width, height);
            }
            return relCrop;
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// If false, hides the context window and stops making it for this player. Do to this, this calls
        /// a method that was designed for another purpose -- to turn off the context window when a player
        /// drops out of soft zoom. If true, puts the context window back.
        /// </summary>
        public void EnableContextWindow(bool indeed, double width, double height)
        {
            // Does nothing before a form image exists; the setting is not stored for later.
            if (_winFormsImage != null)
            {
                _winFormsImage.EnableContextWindow(indeed, width, height);
            }
        }

        // --------------------------------------------------------------------------------------
        private void stealPanels()
        {
            // This claims ownership of the panel dynamically.
            xVideoArea.Children.Remove(xZoomControl);
            xZoomControl.Visibility = Visibility.Visible;
            _zoomControl = xZoomControl.xStackPanel;

            // Clearing Content detaches the inner stack panel from xZoomControl, since a WPF
            // element can have only one parent. The panel can then be handed to the form image
            // with a transparent background.
            xZoomControl.Content = null;
            _zoomControl.Background = Brushes.Transparent;

            _ptzOptional = xPTZOptional;
            // The PTZ panel is removed from the video area in the same way. Both panels are
            // visible when handed over, and from then on the setters toggle only the PTZ panel.
            xVideoArea.Children.Remove(xPTZOptional);
            _ptzOptional.Visibility = Visibility.Visible;
        }

        
        public void RefreshTimeline(double expectedEndTime)
        {
            // Forwarded only when a form image exists; otherwise the call is dropped.
            if (_winFormsImage != null)
            {
                _winFormsImage.RefreshTimeline(expectedEndTime);
            }
        }
        #endregion    // Public Methods
        // ======================================================================================
        #region Private Methods
        // --------------------------------------------------------------------------------------
        private void useWinForm()
        {
            // With NeverUseWinForm set, nothing is created. Callers then see a null image and
            // either return or skip opening.
            if (_neverUseWinForm)
            {
                return;
            }
            _zoomControlHomeButton = xZoomControl.xZoomHome;

            // A thumbnail player always gets a fresh image, replacing any earlier one, with only
            // the basic events. A normal player refuses a second image and gets the panels and
            // main events.
            if (IsThumbnail)
            {
                _winFormsImage = new WinFormsImage();
            }
            else
            {
                if (_winFormsImage != null)
                {
                    _log.WriteError("_winFormsImage already exists");
                    return;
                }

                // Creation still goes ahead after Close; this branch only logs the call with a
                // stack trace.
                if (_isClosed)
                {
                    _log.WriteError("In useWinForm: is closed: {0}, num: {1}", SourceUrl, _num);
                    _log.WriteDebug("In useWinForm: is closed: {0}, num: {1}, stack: {2}", SourceUrl, _num, Util.GetCallStack(10));
                }
                _winFormsImage = new WinFormsImage(_zoomControl, _ptzOptional);
                subscribeToMainEvents(_winFormsImage);
            }
            // Both flavors subscribe to frame size, thumbnail and disposed events.
            subscribeToBasicEvents(_winFormsImage);

            // Each call builds a new host, sized before being added. It starts hidden, along with
            // the form image, until a frame size event clears Status and the Status setter shows
            // it.
            xFormsHost = new WindowsFormsHost();
            SetSize(this.Width, this.Height);

            xFormsHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            xFormsHost.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            xFormsHost.Margin = new Thickness(0);
            xFormsHost.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0x3e, 0x51, 0x63));
            xVideoArea.Children.Add(xFormsHost);
            xFormsHost.Child = _winFormsImage;
            xFormsHost.Visibility = Visibility.Hidden;
            _winFormsImage.Visible = false;

            // Could be fixed in a different manner, possibly targeted at WPF adapter behavior.
            if (!IsThumbnail)
            {
                xFormsHost.SizeChanged += xFormsHost_SizeChanged;
            }
        }

        /// <summary>
        /// Removes the host from the visual tree and queues it instead of disposing it here. The
        /// next disposed event from any form image disposes the oldest queued host.
        /// </summary>
        private void putHostToDisposal()
        {
            if (xFormsHost != null)
            {
                xVideoArea.Children.Remove(xFormsHost);
                _hostDisposalQueue.Add(xFormsHost);
                xFormsHost = null;
            }
        }

        /// <summary>
        /// Takes the oldest queued host and detaches its child before disposing it. An empty queue
        /// makes this a no-op, and each event disposes at most one host.
        /// </summary>
        private void disposeOfHost()
        {
            if (_hostDisposalQueue.Count > 0)
            {
                WindowsFormsHost host = _hostDisposalQueue[0];
                _hostDisposalQueue.RemoveAt(0);
                host.Child = null;
                host.Dispose();
            }
        }
        #region Event triggered thank you for the size.

        private void xFormsHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Players intended for many cameras skip this step entirely.
            if (_isIntendedForManyCameras)
            {
                return;
            }
            if (xFormsHost != null)
            {
                // A playing host is hidden and shown again after 10 ms, but only if it still
                // exists and no status text appeared in between.
                if (IsPlaying)
                {
                    xFormsHost.Visibility = Visibility.Hidden;
                    MiscUtils.DoAfterMilliseconds(10, () =>
                    {
                        if (xFormsHost != null && (string.IsNullOrEmpty(Status)))
                        {
                            xFormsHost.Visibility = Visibility.Visible;
                        }
                    });
                }
            }
        }
        #endregion Event triggered thank you for the size.

        // --------------------------------------------------------------------------------------
        private void unsubscribeFromBasicEvents(WinFormsImage formPlayer)
        {
            // Safe to call with handlers that were never added, because removing a delegate that
            // is not subscribed is a no-op in C#.
            if (formPlayer == null)
            {
                return;
            }
            formPlayer.EventFormPlayerFrameSizeObtained -= on_EventFormPlayerFrameSizeObtained;
            formPlayer.EventFormPlayerThumbnailObtained -= on_EventFormPlayerThumbnailObtained;
            formPlayer.EventFormPlayerDisposed -= on_EventFormPlayerDisposed;
        }

        // --------------------------------------------------------------------------------------
        private void subscribeToBasicEvents(WinFormsImage formPlayer)
        {
            if (formPlayer == null)
            {
                return;
            }
            // Unsubscribing first makes a repeated subscribe leave exactly one handler per event.
            unsubscribeFromBasicEvents(formPlayer);

            // Used for all flavors.
            formPlayer.EventFormPlayerDisposed += on_EventFormPlayerDisposed;
            formPlayer.EventFormPlayerFrameSizeObtained += on_EventFormPlayerFrameSizeObtained;
            formPlayer.EventFormPlayerThumbnailObtained += on_EventFormPlayerThumbnailObtained;
        }

        // --------------------------------------------------------------------------------------
        private void unsubscribeFromMainEvents(WinFormsImage formPlayer)
        {
            if (formPlayer == null)
            {
                return;
            }
            formPlayer.EventFormPlayerMouseLeftButtonDown -= on_EventFormPlayerMouseLeftButtonDown;
            formPlayer.EventFormPlayerMouseWheel -= on_EventFormPlayerMouseWheel;
            formPlayer.EventFormPlayerMouseRightButtonUp -= on_EventFormPlayerMouseRightButtonUp;
            formPlayer.EventFormPlayerMouseEnter -= on_EventFormPlayerMouseEnter;
            formPlayer.EventFormPlayerMouseLeave -= on_EventFormPlayerMouseLeave;

            formPlayer.EventFormPlayerTimeChanged -= on_EventFormPlayerTimeChanged;
            formPlayer.EventFormPlayerDurationChanged -= on_EventFormPlayerDurationChanged;
            formPlayer.EventFormPlayerStateChanged -= on_EventFormPlayerStateChanged;
            formPlayer.EventFormPlayerMetadataChanged -= on_EventFormPlayerMetadataChanged;

            formPlayer.EventCropChanged -= on_EventCropChanged;
            formPlayer.EventFormPlayerEdgeReached -= on_EventFormPlayerEdgeReached;
            formPlayer.EventFormPlayerObjectPicked -= on_EventFormPlayerObjectPicked;
            formPlayer.EventFormPlayerFrameReady -= on_EventFormPlayerFrameReady;
        }

        // --------------------------------------------------------------------------------------
        private void subscribeToMainEvents(WinFormsImage formPlayer)
        {
            if (formPlayer == null)
            {
                return;
            }
            // Same remove-then-add pattern as the basic events. These events are only wired for
            // non-thumbnail players.
            unsubscribeFromMainEvents(formPlayer);

            // Used only for the main player.
            formPlayer.EventFormPlayerMouseLeftButtonDown += on_EventFormPlayerMouseLeftButtonDown;
            formPlayer.EventFormPlayerMouseWheel += on_EventFormPlayerMouseWheel;
            formPlayer.EventFormPlayerMouseRightButtonUp += on_EventFormPlayerMouseRightButtonUp;
            formPlayer.EventFormPlayerMouseEnter += on_EventFormPlayerMouseEnter;
            formPlayer.EventFormPlayerMouseLeave += on_EventFormPlayerMouseLeave;

            formPlayer.EventFormPlayerTimeChanged += on_EventFormPlayerTimeChanged;
            formPlayer.EventFormPlayerDurationChanged += on_EventFormPlayerDurationChanged;
            formPlayer.EventFormPlayerStateChanged += on_EventFormPlayerStateChanged;
            formPlayer.EventFormPlayerMetadataChanged += on_EventFormPlayerMetadataChanged;

            formPlayer.EventCropChanged += on_EventCropChanged;
            formPlayer.EventFormPlayerEdgeReached += on_EventFormPlayerEdgeReached;
            formPlayer.EventFormPlayerObjectPicked += on_EventFormPlayerObjectPicked;
            // Used for Thumbnail Soft Zoom Context window.
            formPlayer.EventFormPlayerFrameReady += on_EventFormPlayerFrameReady;
        }

        // --------------------------------------------------------------------------------------
        private void innerSetRelativeCrop(Rect relativeCrop)
        {
            // Stores the crop without pushing it to the form image. It is used when the crop came
            // from the form image itself, so it is not sent back.
            _relativeCrop = relativeCrop;
        }

        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Input is relative in percent, output is absolute in pixels, 2-tuple.
        /// </summary>
        private Rect makeAbsoluteCrop(Rect relativeCrop)
        {
            // Each fraction is multiplied by the frame size, so the result stays zero-sized until
            // the first frame size event.
            Rect absoluteCrop = new Rect(relativeCrop.X * _streamFrameWidth, relativeCrop.Y * _streamFrameHeight, relativeCrop.Width * _streamFrameWidth, relativeCrop.Height * _streamFrameHeight);

            return absoluteCrop;
        }

        // --------------------------------------------------------------------------------------
        private BitmapSource makeBitmapSource(byte[] bytes, int strideInBytes, int heightInPixels)
        {
            // Bitmaps are built as 24-bit BGR at 96 dpi, with the width taken as stride divided by
            // 3. For example, a stride of 2112 bytes gives 704 pixels.
            const double dpi = 96;
            const int BYTES_PER_PIXEL = 3;
            int pixelsPerRow = strideInBytes / BYTES_PER_PIXEL;
            BitmapSource source = BitmapSource.Create(
                            pixelsPerRow, heightInPixels, dpi, dpi, PixelFormats.Bgr24, null, bytes, strideInBytes);
            return source;
        }
        // --------------------------------------------------------------------------------------
        private void automaticallyRestartLiveStream()
        {
            // Only visible live players retry. The status message depends on whether the codec
            // failed to open or failed later.
            if (this.IsVisible && _isLiveStream)
            {
                _log.WriteVerbose("Will be automatically restarting {0}", SourceUrl);
                if (_winFormsImage != null && _winFormsImage.LastState == MovieState.MovieFailedToOpen)
                {
                    Status = UIText.Get("ErrStreamingClientsLimitExceeded");
                }
                else
                {
                    Status = UIText.Get("StreamingFailureWillRetry");
                }
                // After 100 ms a direct retry runs if the last one was over 5 seconds ago, with
                // the loading status suppressed during that call. A single Pulse subscription then
                // keeps retrying every ten seconds until the Running state removes it.
                MiscUtils.DoAfterMilliseconds(100, () =>
                {
                    // This call will possibly put "Looking for.." status message.
                    bool orig_showLoadingStatus = _showLoadingStatus;
                    _showLoadingStatus = false; // Disabling loading status message.
                    if (_lastAutoRetry.AddSeconds(5) < DateTime.Now)
                    {
                        on_Pulse_EventTenSeconds();
                    }
                    _showLoadingStatus = orig_showLoadingStatus;

                    // On release you are supposed to limit the number of handlers.
                    Pulse.EventTenSeconds -= on_Pulse_EventTenSeconds;
                    Pulse.EventTenSeconds += on_Pulse_EventTenSeconds;
                });
            }
        }
        // --------------------------------------------------------------------------------------
        /// <summary>
        /// Convert input rect coordinates from being with respec to zoom context window to
        /// being with respect to output frame of the video.
        /// </summary>
        private Rect makeSourceCropFromContextCrop(Rect zoomer, double zoomContextWidth)
        {
            // Every component is scaled by frame width over context width, so the context window
            // is taken to have the frame's aspect. For example, a 704 frame and a 176 context give
            // ratio 4, and (10, 5, 40, 30) becomes (40, 20, 160, 120). A zero context width
            // returns an empty rect.
            Rect source = new Rect(0, 0, 0, 0);
            if (zoomContextWidth != 0)
            {
                double ratio = _streamFrameWidth / zoomContextWidth;
                source.X = zoomer.X * ratio;
                source.Y = zoomer.Y * ratio;
                source.Width = zoomer.Width * ratio;
                source.Height = zoomer.Height * ratio;
            }
            return source;
        }
        // --------------------------------------------------------------------------------------

        /// <summary>
        /// Set the RelativeCrop area. The numBBoxes is to determine change in number of boxes from
        /// last time.
        /// </summary>
        private void calculateAutoZoomArea(int numBBoxes, double srcImageWidth, double srcImageHeight, Rect encompasser)
        {
            // Nothing happens for a hidden player or one without a form image, and timing state is
            // not updated either.
            if (!this.IsVisible)
            {
                return;
            }

            if (_winFormsImage == null)
            {
                return;
            }

            // Smooth any zoom area change by time with a exponential function.

            Rect smoothed = new Rect(0, 0, 0, 0);
            double smoothing;
            // Inside the window, the factor is the remaining time divided by the period, and the
            // result is blended that far back from the target toward the current crop. For
            // example, with a 1 s period and 0.25 s left, the crop moves 75% of the way to the
            // target. Before the window starts the factor is 1, which holds the current crop;
            // after it ends the target is used.
            if (DateTime.Now <= _endSmoothZoomTime)
            {
                smoothing = 1;
                if (DateTime.Now >= _startSmoothZoomTime)
                {
                    smoothing = Math.Max(0.0d, (_endSmoothZoomTime - DateTime.Now).TotalSeconds / _currentSmoothZoomPeriod);
                }
                smoothed.X = _targetStreamCrop.Left - (_targetStreamCrop.Left - StreamCrop.Left) * smoothing;
                smoothed.Y = _targetStreamCrop.Top - (_targetStreamCrop.Top - StreamCrop.Top) * smoothing;
                smoothed.Width = _targetStreamCrop.Width - (_targetStreamCrop.Width - StreamCrop.Width) * smoothing;
                smoothed.Height = _targetStreamCrop.Height - (_targetStreamCrop.Height - StreamCrop.Height) * smoothing;
            }
            else
            {
                smoothed = _targetStreamCrop;
            }
            // Starts as a copy of the current crop, but all four fields are overwritten below.
            Rect goal = StreamCrop;
            // From vectors pointing at the bottom corners, find size of a box capable of encompassing those two corners.
            double proppingFactor = 1.0;
            // One box, or none, doubles the encompassing size; several boxes enlarge it by only
            // 20%.
            if (numBBoxes > 1)
            {
                proppingFactor = 0.2;
            }

            bool newBoxes = false;
            bool changedBoxNumbers = false;
            // Any change in box count shortens the next transition to the standard period. A drop
            // to zero also marks newBoxes, which delays and lengthens the zoom-out.
            if (_prevAutoZoomNumBoxes != numBBoxes)
            {
                if (numBBoxes == 0)
                {
                    newBoxes = true;
                }
                changedBoxNumbers = true;
            }
            _prevAutoZoomNumBoxes = numBBoxes;

            double center_X = encompasser.Left;
            double center_Y = encompasser.Top;
            double bbCenter_X = encompasser.Left + encompasser.Width / 2;
            double bbCenter_Y = encompasser.Top + encompasser.Height / 2;
            double aspectRatio = srcImageWidth / srcImageHeight;
            double propped_width = Math.Min((1 + proppingFactor) * encompasser.Width, srcImageWidth);
            double propped_height = Math.Min((1 + proppingFactor) * encompasser.Height, srcImageHeight);

            // The default magnification limit of 4 is replaced by the camera's configured limit
            // when a camera ID is known.
            double magnificationLimit = 4;
            if (!string.IsNullOrWhiteSpace(_autoZoomShortCameraId))
            {
                magnificationLimit = ConfigureAutoZoom.MagnificationLimitForCamera(_autoZoomShortCameraId);
            }

            // This calculation is messy because _winFormsImage.FrameWidth is a buggy number
            // which doesn't represent the source image width for the purposes of this calculation.
            double widthScale = this.Width / srcImageWidth;
            double clickZoom = magnificationLimit / widthScale;

            // At least 25% zoom-in after clicking.
            clickZoom = Math.Max(clickZoom, 1.25);

            double minCropWidth = srcImageWidth / clickZoom;
            double minCropHeight = srcImageHeight / clickZoom;

            propped_width = Math.Max(propped_width, minCropWidth);
            propped_height = Math.Max(propped_height, minCropHeight);

            // The shorter side grows to match the source aspect, capped at the source size. For
            // example, on 704x480 a 200x300 box becomes 440x300.
            if (propped_width < propped_height * aspectRatio)
            {
                propped_width = Math.Min(srcImageWidth, propped_height * aspectRatio);
            }
            else
            {
                propped_height = Math.Min(srcImageHeight, propped_width / aspectRatio);
            }

            // The goal is centered on the encompassing box with its origin clamped at 0, then
            // passed to MiscUtils.PositionRectWithinSize with the source size.
            goal.X = Math.Max(0, bbCenter_X - propped_width / 2);
            goal.Y = Math.Max(0, bbCenter_Y - propped_height / 2);
            goal.Width = propped_width;
            goal.Height = propped_height;

            goal = MiscUtils.PositionRectWithinSize(goal, srcImageWidth, srcImageHeight);

            // Timing changes only when the goal moves. A change in box count starts a fresh 1 s
            // window; a drop to zero starts it 2 s later and lasts 2 s.
            if (goal != _targetStreamCrop)
            {
                _targetStreamCrop = goal;
                if (changedBoxNumbers)
                {
                    _startSmoothZoomTime = DateTime.Now;
                    _currentSmoothZoomPeriod = AUTO_ZOOM_SMOOTHING_PERIOD;

                    // Use a more prolonged response time going from one bounding box to none.
                    if (newBoxes)
                    {
                        _startSmoothZoomTime = _startSmoothZoomTime.AddSeconds(AUTO_ZOOM_SMOOTHING_DELAY);

                        // Override default AUTO_ZOOM_SMOOTHING_PERIOD graduality when zooming back location to 'full 1x'.
                        _currentSmoothZoomPeriod = AUTO_ZOOM_SMOOTH_FULL_OUT_PERIOD;
                    }
                    _endSmoothZoomTime = _startSmoothZoomTime.AddSeconds(_currentSmoothZoomPeriod);
                }
                else
                {
                    // To prevent glitches, make sure that we don't disturb a number of steps that are already in progress.
                    DateTime someDateInFuture = DateTime.Now.AddSeconds(AUTO_ZOOM_RESPONSE_TIME);
                    // With an unchanged box count, a new 0.3 s window replaces the current one
                    // only if it would end no earlier, so a longer transition already under way is
                    // not cut short.
                    if (someDateInFuture >= _endSmoothZoomTime)
                    {
                        _currentSmoothZoomPeriod = AUTO_ZOOM_RESPONSE_TIME;
                        _startSmoothZoomTime = DateTime.Now;
                        _endSmoothZoomTime = someDateInFuture;
                    }
                }
            }

            // Zero-sized blends, such as those in the first ticks after enabling, are skipped.
            // Otherwise the crop goes through RelativeCrop, which also pushes it to the form
            // image.
            if (smoothed.Width > 0 && smoothed.Height > 0)
            {
                Rect smoothCrop = MakeRelativeCrop(smoothed, _streamFrameWidth, _streamFrameHeight);
                RelativeCrop = smoothCrop;
            }
        }
        // --------------------------------------------------------------------------------------
        private void startSoftZoom()
        {
            // The context window opens only when allowed, but soft zoom is turned on either way;
            // under PTZ control IsZooming forces it off.
            if (IsAllowedToOpenZoomContext)
            {
                SoftZoomContextController.EnterSoftZoom(Title, this);
            }
            IsZooming = true;
        }
        #endregion    // Private Methods
        // ======================================================================================
        #region Event Handlers

        // --------------------------------------------------------------------------------------
        private void on_MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If an earlier Closing handler cancelled the window close, the player keeps running.
            if (e.Cancel)
            {
                return;
            }

            // Only players that are playing close here. Stopped ones stay until they are closed
            // explicitly.
            if (IsPlaying)
            {
                Close();
                _log.WriteInfo("MAIN WINDOW CLOSING - VideoPlayer - done");
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerEdgeReached(string videoName, bool rightEdgeReached, double currentSecond)
        {
            _log.WriteVerbose("EventEdgeReached: {0} rightEdgeReached: {1} currentSecond: {2}", videoName, rightEdgeReached, currentSecond);
            EventsHelper.Fire(EventEdgeReached, videoName, rightEdgeReached, currentSecond);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventCropChanged(Rect absoluteStreamCrop)
        {
            // Under PTZ control the crop is the camera's own view, so crop reports are ignored.
            if (IsControllingPTZ)
            {
                return;
            }

            Rect relativeCrop = MakeRelativeCrop(absoluteStreamCrop, _streamFrameWidth, _streamFrameHeight);
            // Stored without echo, because the crop came from the form image itself.
            innerSetRelativeCrop(relativeCrop);

            if (!IsAutoZooming)
            {
                _log.WriteDebug("EventCropChanged: {0}, RelativeCrop: {1}", SourceUrl, RelativeCrop);
            }

            if (_winFormsImage == null)
            {
                return;
            }
            double fullVideoWidth = _winFormsImage.FrameWidth;

            // Don't allow zooming out beyond full zoom.
            if (_winFormsImage.EnableZoom)
            {
                // A crop as wide as the full frame means fully zoomed out: the home button is
                // disabled and, if this player is monitored, soft zoom ends before the context is
                // updated.
                if (absoluteStreamCrop.Width == fullVideoWidth)
                {
                    Misc.Enable(_zoomControlHomeButton, false);
                    if (SoftZoomContext.MonitoredPlayer == this)
                    {
                        SoftZoomContextController.ExitSoftZoom(this);
                        return;
                    }
                }
                else
                {
                    Misc.Enable(_zoomControlHomeButton, true);
                }
            }

            // A monitored player forwards the crop to the context window. Otherwise, a manual zoom
            // to anything other than the full frame opens soft zoom mode.
            if (SoftZoomContext.MonitoredPlayer == this)
            {
                SoftZoomContext.ProcessCropChangedInPlayer(relativeCrop);
            }
            else
            {
                if (!IsAutoZooming && RelativeCrop != NonCrop)
                {
                    // End result of selecting a new area for zooming two is automatically entering
                    // the soft zoom context mode.
                    _log.WriteDebug("on_EventCropChanged: EnterSoftZoom: {0}", Title);
                    SoftZoomContextController.EnterSoftZoom(Title, this);
                }
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_EventRestartingStream(int attempt)
        {
            // The first attempt shows a plain restarting message. Later ones show a 1-based retry
            // number, so attempt 1 is shown as retry 2.
            if (attempt == 0)
            {
                Status = UIText.Get("RestartingStream");
            }
            else
            {
                Status = string.Format(TelviTec.FusionView.Resources.UIText.Get("RetryingOpen"), attempt + 1);
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_Pulse_EventTenSeconds()
        {
            // Check a lot of conditions before allowing the automatic retry to occur.
            if (!string.IsNullOrEmpty(SourceUrl) && this.IsVisible && _winFormsImage != null)
            {
                // The status is refreshed on every pulse, even when a retry is throttled below.
                if (_winFormsImage.LastState == MovieState.MovieFailedToOpen)
                {
                    Status = UIText.Get("ErrStreamingClientsLimitExceeded");
                }
                else
                {
                    Status = UIText.Get("StreamingFailureWillRetry");
                }
                // Reopening is limited to one attempt every 5 seconds and only after a failed open
                // or an error. Terminated or not-ready streams show the status but are not
                // reopened here.
                if (_lastAutoRetry.AddSeconds(5) <= DateTime.Now)
                {
                    if (_winFormsImage.LastState == MovieState.MovieFailedToOpen || _winFormsImage.LastState == MovieState.MovieError)
                    {
                        _log.WriteInfo("Automatically restarting {0}", SourceUrl);
                        _lastAutoRetry = DateTime.Now;
                        Reopen();
                    }
                }
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_SoftZoomIn()
        {
            if (_winFormsImage == null)
            {
                return;
            }
            _log.WriteVerbose("on_SoftZoomIn");
            // Starts codec zoom and then enters soft zoom mode, opening the context window if
            // allowed.
            _winFormsImage.StartZoomIn();

            startSoftZoom();
        }

        // --------------------------------------------------------------------------------------
        private void on_SoftZoomOut()
        {
            if (_winFormsImage == null)
            {
                return;
            }
            _log.WriteVerbose("on_SoftZoomOut");
            _winFormsImage.StartZoomOut();

            startSoftZoom();
        }

        // --------------------------------------------------------------------------------------
        private void on_SoftZoomStop()
        {
            if (_winFormsImage == null)
            {
                return;
            }
            _log.WriteVerbose("on_SoftZoomStop");
            // Stops the zoom motion but stays in soft zoom mode.
            _winFormsImage.StopZoom();
        }

        // --------------------------------------------------------------------------------------
        private void on_SoftZoomHome()
        {
            if (_winFormsImage == null)
            {
                return;
            }
            _log.WriteVerbose("on_SoftZoomHome");

            // Unzooms the codec. If another player is being monitored, the context is first shown
            // for this player; then soft zoom is exited for it and the home button disabled.
            _winFormsImage.Unzoom();
            // BUGBUG: Everything else indicates that this is supposed to be off.
            if (SoftZoomContext.MonitoredPlayer != this)
            {
                SoftZoomContext.ShowZoomerContext(this);
            }

            SoftZoomContextController.ExitSoftZoom(this);
            Misc.Enable(_zoomControlHomeButton, false);
        }

        // --------------------------------------------------------------------------------------
        public void OnTrackingTargetSelected(int targetId)
        {
            // Only stores and logs the ID; turning auto zoom off resets it to -1.
            _mainTargetId = targetId;
            _log.WriteAction("Tracking Target Selected: {0}", _mainTargetId);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerMouseWheel(short delta)
        {
            EventsHelper.Fire(EventPlayerMouseWheel, delta);
        }
        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerMouseLeftButtonDown()
        {
            _log.WriteVerbose("on_EventFormPlayerMouseLeftButtonDown: Hunt: {0}, Zoom: {1}, AutoZoom: {2}", IsHuntingForAppearance, IsZooming, IsAutoZooming);
            // Appearance hunting takes the click first, for another component to handle.
            if (IsHuntingForAppearance)
            {
                // Let the database viewer take this event.
                return;
            }
            // While zooming, a click brings this player into the soft zoom context instead of
            // raising EventPlayerMouseLeftButtonDown.
            if (IsZooming || IsAutoZooming)
            {
                if (SoftZoomContext.MonitoredPlayer != this)
                {
                    SoftZoomContextController.EnterSoftZoom(Title, this);
                }
            }
            else
            {
                EventsHelper.Fire(EventPlayerMouseLeftButtonDown);
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerMouseRightButtonUp()
        {
            EventsHelper.Fire(EventPlayerMouseRightButtonUp);
        }
        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerMouseEnter()
        {
            EventsHelper.Fire(EventPlayerMouseEnter);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerMouseLeave()
        {
            EventsHelper.Fire(EventPlayerMouseLeave);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerTimeChanged(double time)
        {
            EventsHelper.Fire(EventTimeChanged, time);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerDurationChanged(string stream, double duration)
        {
            EventsHelper.Fire(EventDurationChanged, stream, duration);
        }
        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerStateChanged(MovieState state)
        {
            // A failed open shows the client limit message and schedules a restart for live
            // streams. Terminated, not-ready and error states restart live streams, while a
            // recorded stream shows the error message only for MovieError.
            if (state == MovieState.MovieFailedToOpen)
            {
                Status = UIText.Get("ErrStreamingClientsLimitExceeded");

                if (_isLiveStream)
                {
                    automaticallyRestartLiveStream();
                }
            } 
            else if (state == MovieState.MovieTerminated
                  || state == MovieState.NotReady
                  || state == MovieState.MovieError )
            {
                if (_isLiveStream)
                {
                    automaticallyRestartLiveStream();
                }
                else if (state == MovieState.MovieError)
                {
                    // non-live stream movie error - could be a corrupted .vob segment somewhere in the .playlist.
                    Status = UIText.Get("ErrStreaming");
                }
            }
            else if (state == MovieState.Running)
            {
                // 10-seconds periodic retry is no longer needed. We're running.
                Pulse.EventTenSeconds -= on_Pulse_EventTenSeconds;
            }
            else if (state == MovieState.NoData)
            {
                Status = UIText.Get("VideoUnavailableForTheWholeMovie");
            }
            // Listeners get every state change after the local handling above.
            EventsHelper.Fire(EventPlayerStateChanged, state);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerFrameSizeObtained(string streamUrl, int width, int height)
        {
            // A prefix match is used because the stream URL can carry an appended range, for
            // example "x.playlist,12.000,70.000;" matches "x.playlist". An empty stored URL
            // matches every stream.
            if (streamUrl.StartsWith(_sourceUrl))
            {
                _streamFrameWidth = width;
                _streamFrameHeight = height;
                // The frame flag is set before Status is cleared, so clearing it signals that auto
                // zoom is available and shows the host.
                _atLeastOneFrameArrived = true;
                _isPlaying = true;
                // An existing crop is pushed again now that the frame size is known, since earlier
                // pushes used a zero frame size.
                if (RelativeCrop != NonCrop)
                {
                    // Update the zoom crop
                    Rect crop = StreamCrop;
                    _winFormsImage.SetCrop(crop.X, crop.Y, crop.Width, crop.Height);
                }
                _log.WriteDebug("on_EventFormPlayerFrameSizeObtained: _sourceUrl: {0}, streamUrl: {1}", _sourceUrl, streamUrl);

                Status = "";

                EventsHelper.Fire(EventFrameSizeObtained, streamUrl, width, height);
            }
            else
            {
                _log.WriteDebug("on_EventFormPlayerFrameSizeObtained: not for me: _sourceUrl: {0}, streamUrl: {1}", _sourceUrl, streamUrl);
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerMetadataChanged(int numOfBoxes, Rect rect)
        {
            // Only stores the values; the next timer tick uses them to compute the crop.
            _lastAutoZoomNumBoxes = numOfBoxes;
            _lastAutoZoomEncompasser = rect;
        }

        // --------------------------------------------------------------------------------------
        private void on_autoZoomTimer_Tick(object sender, EventArgs e)
        {
            // Nothing is done until a frame size has arrived, since every crop needs it.
            if (_streamFrameWidth <= 0 || _streamFrameHeight <= 0)
            {
                return;
            }

            TimeSpan difference = DateTime.Now - _lastAutoZoomTick;

            // Only bother WinFormsImage object for performance reasons.
            // More than 30 times a second is unnecessary - the display is 60 Hz.
            if (difference.TotalMilliseconds >= MIN_AUTO_ZOOM_DISPLAY_INTERVAL_MSEC)
            {
                _lastAutoZoomTick = DateTime.Now;
                // A zero-sized box, meaning no metadata yet, becomes the full frame, which makes
                // the goal zoom back out.
                if (_lastAutoZoomEncompasser.Width == 0 || _lastAutoZoomEncompasser.Height == 0)
                {
                    _lastAutoZoomEncompasser.X = 0;
                    _lastAutoZoomEncompasser.Y = 0;
                    _lastAutoZoomEncompasser.Width = _streamFrameWidth;
                    _lastAutoZoomEncompasser.Height = _streamFrameHeight;
                }
                calculateAutoZoomArea(_lastAutoZoomNumBoxes, _streamFrameWidth, _streamFrameHeight, _lastAutoZoomEncompasser);
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerThumbnailObtained(byte[] bytes, int strideInBytes, int heightInPixels)
        {
            BitmapSource image = null;
            // A valid bitmap clears the status and is shown in a single Image that is created once
            // and reused for later thumbnails.
            if ((bytes != null) && (strideInBytes > 0) && (heightInPixels > 0))
            {
                Status = "";

                image = makeBitmapSource(bytes, strideInBytes, heightInPixels);
                if (_thumbnailImage == null)
                {
                    _thumbnailImage = new Image();
                    xVideoArea.Children.Add(_thumbnailImage);
                }
                _thumbnailImage.Source = image;
                _thumbnailImage.Height = heightInPixels;
            }
            else
            {
                // On failure the message depends on whether the codec reported no data. Listeners
                // then receive a null bitmap.
                if (_winFormsImage.LastState == MovieState.NoData)
                {
                    Status = UIText.Get("VideoUnavailableForTheWholeMovie");
                }
                else
                {
                    Status = UIText.Get("ErrCannotGetThumbnail");
                }
            }
            EventsHelper.Fire(EventPlayerThumbnailObtained, image);
            // The flag is cleared before the delayed Close, so that Close is not deferred again.
            // The player is removed from _doomedPlayers just before closing.
            _isGettingThumbnail = false;
            // Close the thumbnail after a delay.
            MiscUtils.DoAfterMilliseconds(100, () =>
            {
                _doomedPlayers.Remove(this);
                Close();
            });
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerObjectPicked(byte[] bytes, int strideInBytes, int heightInPixels, BoundingBox box)
        {
            _log.WriteVerbose("on_EventFormPlayerObjectPicked");
            // Requires EnableAppearanceHunt to have created the hunter first.
            _boxHunter.ExtractAppearance(bytes, strideInBytes, heightInPixels, box);
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerFrameReady(byte[] bytes, int strideInBytes, int heightInPixels)
        {
            // Frames are converted to bitmaps only while the context window monitors this player.
            if (SoftZoomContext.MonitoredPlayer == this)
            {
                BitmapSource source = makeBitmapSource(bytes, strideInBytes, heightInPixels);

                SoftZoomContext.ShowImage(source);
            }
        }

        // --------------------------------------------------------------------------------------
        private void on_EventFormPlayerDisposed()
        {
            // Disposes the oldest queued host, which may belong to a player closed earlier.
            disposeOfHost();
        }
        #endregion    // Event Handlers
    }
}
