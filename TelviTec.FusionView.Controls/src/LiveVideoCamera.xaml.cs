using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using System.Threading;

namespace TelviTec.FusionView.Controls
{
    public partial class LiveVideoCamera : UserControl, IUniqueIdOwner, IMenuRequestor
    {
        #region Member Variables and constants

        public const int MAX_PT_SPEED = 63;
        private const int MIN_PT_SPEED = 20;
        private const int PERIODIC_PT_SPEED = 15;
        private const int MIN_JOYSTICK_XY_SPEED = 10;
        private const double MIN_JOYSTICK_Z = 0.1;
        private const double JOYSTICK_XY_COEF = 0.8;
        private const double JOYSTICK_Z_COEF = 25;
        private const double PT_SPEED_DISTANCE = 30;
        private const double PT_SPEED_COEF_DISTANCE = 43;

        private const int STATE_UNKNOWN = 0;
        private const int STATE_CONNECTING = 1;
        private const int STATE_RUNNING = 2;
        private const int STATE_LOGIN_FAILED = 3;
        private const int FAILURE_TOO_FEW_LICENSES = 5;

        public enum PtzMoveDirection: int {Left=0, Right, Up, Down}

        /// <summary>
        /// Tile spans, in QCIF units, that Resize takes (1, 2 or 4).
        /// </summary>
        public static class WindowSizes
        {
            public const int Smallest = 1;
        }

        private UniqueID _uniqueId;

        private static DispatcherTimer _ptzCommandTimer = null;
        private static EventHandler _ptzTimerTickHandler = null;
        private static object _ptzCommandParameter = null;

        private const double _titleRowHeight = 20;
        private bool _stripped = false;

        private UICamera _camera;

        private int _cameraState = STATE_UNKNOWN;
        bool _isIntendedForManyCameras = false;

        public event GenericEventHandler<bool> EventListening;
        public event EventHandler<LiveVideoResizeEventArgs> ResizeClicked;
        public event EventHandler<EventArgs> CloseClicked;

        private bool _independentResize = true;
        protected int _span = 1;

        private bool _inPtzMode = false;
        private int _totalDelta = 0;
        private bool _hideAllBoundingBoxes = false;
        private bool _hideZoomControls = false;
        private bool _isAutoZooming = false;

        Config _config;
        SecurityManager _sm;
        DataManager _dm;
        WebServiceWrapper _wsw;
        Logger _log;
        PtzController _ptz;
        private int _lastJoystickHorSpeed = 0;
        private int _lastJoystickVertSpeed = 0;
        protected bool _showIncidentInProgress = false;
        private bool _isVisuallySelected = false;
        private bool _isAlarmingCamera = false;
        private bool _isPermissionToPlayNeeded = false;
        private bool _isPlayProhibited = false;
        private bool _hasMenu = false;

        private SolidColorBrush _visualSelectionColor = new SolidColorBrush(Color.FromArgb(125, 10, 24, 106));

        // only set once, when camera is set. cached for items that don't get camera, like popup FullScreen window
        private string _cameraIdString = "";

#if DEBUG
		public static bool DebuggingOnly = true;
#else
		public static bool DebuggingOnly = false;
#endif
        #endregion Member Variables and constants

        #region Constructors

        public LiveVideoCamera()
        {
            _uniqueId = new UniqueID(this);

            ObjectCounter.Add("LiveVideoCamera");
            _log = Logger.GetInstance();
            _sm = SecurityManager.GetInstance();
            _dm = DataManager.GetInstance();
            _wsw = WebServiceWrapper.GetInstance();
            _config = Config.GetInstance();

            InitializeComponent();

            xVideoPlayer.NeverUseWinForm = DebugIni.DontShowOtherLiveCameras;
            xSecondButtonRow.Visibility = Visibility.Hidden;

            EventBroadcaster.EventPreferencesChanged += new GenericEventHandler(on_EventPreferencesChanged);
            _sm.EventRequestCleanup += new GenericEventHandler(onCleanupRequest);
            _sm.EventUserRightsChanged += new GenericEventHandler<ServerViqID>(on_EventUserRightsChanged);
            _sm.EventUserLoggedOnToCamera += new GenericEventHandler<ServerViqID>(on_EventUserRightsChanged);
            _sm.EventUserLoggedOffCamera += new GenericEventHandler<ServerViqID>(on_EventUserLoggedOffCamera);
            _dm.EventCameraModified += new GenericEventHandler<UICamera>(onCameraModified);
            _dm.EventCameraSettingsModified += new GenericEventHandler<UICamera>(onCameraModified);
            xVideoPlayer.EventPlayerMouseEnter += new GenericEventHandler(on_EventPlayerMouseEnter);
            xVideoPlayer.EventPlayerMouseLeave += new GenericEventHandler(on_EventPlayerMouseLeave);

            xTalk.ToolTip = UIText.Get("ToolTipForTalkButton");

            if (_ptzCommandTimer == null)
            {
                _ptzCommandTimer = new System.Windows.Threading.DispatcherTimer();
                _ptzCommandTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }

            SizeChanged += new SizeChangedEventHandler(LiveVideoCamera_SizeChanged);

            xVideoPlayer.EventCanAutoZoom += new GenericEventHandler<bool>(on_VideoPlayerCanAutoZoom);
            xVideoPlayer.EventEndAutoZoom += new GenericEventHandler(on_VideoPlayerEndAutoZoom);
            xVideoPlayer.EventPlayerMouseRightButtonUp += new GenericEventHandler(on_EventPlayerMouseRightButtonUp);
            xManual.EventDropDownButtonDown += on_xManual_ButtonDown;
            xManual.EventDropDownButtonUp += on_xManual_ButtonUp;
            // Go to buffering mode when preparing to connect
            xVideoPlayer.Status = UIText.Get("WaitingForConnection") + "...";
        }

        ~LiveVideoCamera()
        {
            ObjectCounter.Remove("LiveVideoCamera");
        }

        public LiveVideoCamera(UICamera camera) : this()
        {
            Camera = camera;
        }

        #endregion Constructors

        #region Properties

        public VideoPlayer Player
        {
            get { return xVideoPlayer; }
        }
        
        public UICamera Camera
        {
            get { return _camera; }

            set
            {
                if (_camera != value)
                {
                    _cameraState = STATE_UNKNOWN;

                    if (_camera != null)
                    {
                        _camera.PropertyChanged -= onCameraPropertyChanged;
                        _dm.EventRuleEngineArmed -= onRuleEngineArmed;
                        _dm.EventCameraStateChanged -= on_EventCameraStateChanged;
                        UICamera.EventCameraArmedStateChanged -= on_EventCameraArmedStateChanged;

                        _ptz = null;
                    }

                    if (value != null)
                    {
                        value.PropertyChanged -= onCameraPropertyChanged;
                        value.PropertyChanged += onCameraPropertyChanged;

                        _cameraState = value.State;

						_dm.EventCameraStateChanged -= on_EventCameraStateChanged;
						_dm.EventCameraStateChanged += on_EventCameraStateChanged;
                    }

                    _camera = value;

                    if (_camera != null)
                    {
                        CameraIdString = _camera.ID.ToString();

                        Title = _camera.Name;
                        xVideoPlayer.Title = _camera.Name;

                        isPtz = _camera.IsPtz;

                        UpdateStatus();
                    }

                    // just in case
                    setPtzMode(_inPtzMode);
                }
            }
        }

        public string CameraIdString
        {
            get 
            {
                string nuVal = "";
                if (null != _camera && _camera.ID != null)
                {
                    nuVal = _camera.ID.ToString();
                }
                else
                {
                    nuVal = _cameraIdString;
                }
                return nuVal;
            }

            set { _cameraIdString = value; }
        }

        public string Title
        {
            get { return xTitle.Text; }

            set
            {
                xTitle.Text = "";
                if (value == null)
                {
                    ToolTip = null;
                    return;
                }

                xTitle.Text = value;
                if (Span == 1)
                {
                    // No title bar - show title as tooltip instead to know which camera it is
                    ToolTip = value;
                }
            }
        }

        public string StreamUrl
        {
            get { return xVideoPlayer.SourceUrl; }
            set { xVideoPlayer.SourceUrl = value; }
        }

        public string NormalQualityStreamURL 
        {
            get
            {
                Logger.Assert(null != _camera);

                return _camera.LoResLiveStreamURL; 
            }
        }

        public string HighQualityStreamURL
        {
            get
            {
                Logger.Assert(null != _camera);

                return _camera.HiResLiveStreamURL;
            }
        }

        public string ProperQualityStreamURL
        {
            get
            {
                string nuVal = "";
                if (null != _camera)
                {
                    nuVal = chooseProperQualityStream();
                }
                return nuVal;
            }
        }

        public bool Freeze
        {
            get { return xVideoPlayer.Freeze; }
            set { xVideoPlayer.Freeze = value; }
        }

        public bool ShowIncidentInProgress
        {
            get { return _showIncidentInProgress; }
            set { _showIncidentInProgress = value; }
        }

        public bool StillImage
        {
            get { return xVideoPlayer.StillImage; }
            set
            {
				xVideoPlayer.StillImage = value;
                if (value)
                {
                    _sm.EventRequestCleanup -= onCleanupRequest;
                    _sm.EventUserLoggedOnToCamera -= on_EventUserRightsChanged;
                    _sm.EventUserRightsChanged -= on_EventUserRightsChanged;
                    _dm.EventCameraModified -= onCameraModified;
                }
            }
        }

        public double AreaWidth
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
                Player.xVideoArea.Width = value;
            }
        }
        public double AreaHeight
        {
            get
            {
                return Height;
            }
            set
            {
                if (!_stripped)
                {
                    Height = value + xTitleRow.Height.Value;
                }
                else
                {
                    Height = value + 1;
                }
                
                Player.xVideoArea.Height = value;
            }
        }

        public int Span
        {
            get
            {
                return _span;
            }
            set
            {
                _span = value;

                xAutoZoom.Visibility = Visibility.Collapsed;
                if (_span > 1)
                {
                    ToolTip = null;

                    xAutoZoom.Visibility = Visibility.Visible;
                    if (_span == 4)
                    {
                        if(xVideoPlayer.IsZooming) 
                        {
                            SoftZoomContext.ShowZoomerContext(xVideoPlayer);
                        }
                    }
                }
                else
                {
                    ToolTip = Title;
                }

                if (_ptz != null)
                {
                    // lock PTZ mode if mouse is already over the camera - otherwise we won't know that it's in
                    InPtzMode = IsMouseOver || xVideoPlayer.IsHovered || _stripped;
                }
                xVideoPlayer.SizeInQcif = value;
                maySetIFraming();
            }
        }

        public bool HideAllBoundingBoxes
        {
            set 
            { 
                _hideAllBoundingBoxes = value; 
                xVideoPlayer.HideAllBoundingBoxes = value;
            }
        }

        public bool Stripped
        {
            get { return _stripped; }

            set
            {
                _stripped = value;

                if (_stripped)
                {
                    BorderThickness = new Thickness(0);
                    LayoutRoot.RowDefinitions[0].Height = new GridLength(0);
                }
                else
                {
                    if (Span == 1)
                    {
                        LayoutRoot.RowDefinitions[0].Height = new GridLength(_titleRowHeight);
                    }
                    else
                    {
                        LayoutRoot.RowDefinitions[0].Height = new GridLength(40);
                    }
                }
            }
        }

        private int CameraState
        {
            get { return _cameraState; }
            set { _cameraState = value; }
        }

        public bool InPtzMode
        {
            get { return _inPtzMode; }
            set
            {
                setPtzMode(value);
                updateZoomAndPtzControls();
            }
        }

        public bool HideZoomControls
        {
            set
            {
                _hideZoomControls = value;
                updateZoomAndPtzControls();
            }
        }

        private bool isPtz
        {
            set
            {
                xVideoPlayer.xZoomControl.EventZoomIn     -= on_PtzZoomIn;
                xVideoPlayer.xZoomControl.EventZoomOut    -= on_PtzZoomOut;
                xVideoPlayer.xZoomControl.EventZoomStop   -= on_PtzZoomStop;
                xVideoPlayer.xZoomControl.EventZoomHome   -= PtzGoHome;

                xVideoPlayer.xFocusIn.GotMouseCapture     -= xFocusIn_GotMouseCapture;
                xVideoPlayer.xFocusIn.LostMouseCapture	  -= on_PtzButtonLostMouseCapture;
                xVideoPlayer.xFocusOut.GotMouseCapture    -= xFocusOut_GotMouseCapture;
                xVideoPlayer.xFocusOut.LostMouseCapture   -= on_PtzButtonLostMouseCapture;

                xVideoPlayer.xIrisOpen.GotMouseCapture    -= xIrisOpen_GotMouseCapture;
                xVideoPlayer.xIrisOpen.LostMouseCapture   -= on_PtzButtonLostMouseCapture;
                xVideoPlayer.xIrisClose.GotMouseCapture   -= xIrisClose_GotMouseCapture;
                xVideoPlayer.xIrisClose.LostMouseCapture  -= on_PtzButtonLostMouseCapture;

                if (!_inPtzMode)
                {
                    Misc.JoystickManager.EventJoystickPosition -= on_EventJoystickPosition;
                }

                if (!value)
                {
                    _ptz = null;
                    xVideoPlayer.IsControllingPTZ = false;

                    xVideoPlayer.SizeInQcif = xVideoPlayer.SizeInQcif;

                    _dm.EventRuleEngineArmed -= onRuleEngineArmed;
                    UICamera.EventCameraArmedStateChanged -= on_EventCameraArmedStateChanged;

                    synchronizeStream(true);

                    updateZoomAndPtzControls();
                    return;
                }

                xVideoPlayer.xZoomControl.EventZoomIn     += on_PtzZoomIn;
                xVideoPlayer.xZoomControl.EventZoomOut    += on_PtzZoomOut;
                xVideoPlayer.xZoomControl.EventZoomStop   += on_PtzZoomStop;
                xVideoPlayer.xZoomControl.EventZoomHome   += PtzGoHome;

                xVideoPlayer.xFocusIn.GotMouseCapture     += xFocusIn_GotMouseCapture;
                xVideoPlayer.xFocusIn.LostMouseCapture	  += on_PtzButtonLostMouseCapture;
                xVideoPlayer.xFocusOut.GotMouseCapture    += xFocusOut_GotMouseCapture;
                xVideoPlayer.xFocusOut.LostMouseCapture   += on_PtzButtonLostMouseCapture;

                xVideoPlayer.xIrisOpen.GotMouseCapture    += xIrisOpen_GotMouseCapture;
                xVideoPlayer.xIrisOpen.LostMouseCapture   += on_PtzButtonLostMouseCapture;
                xVideoPlayer.xIrisClose.GotMouseCapture   += xIrisClose_GotMouseCapture;
                xVideoPlayer.xIrisClose.LostMouseCapture  += on_PtzButtonLostMouseCapture;

                if (_ptz == null && Camera != null && Camera.IsPtz)
                {
                    _ptz = PtzController.GetInstance();
                    xVideoPlayer.IsControllingPTZ = true;
                    // ensure that the player is properly configured for PTZ
                    xVideoPlayer.SizeInQcif = xVideoPlayer.SizeInQcif;

                    if (_stripped && Span == 4)
                    {
                        // Automatically enter PTZ mode
                        InPtzMode = true;
                    }
                    _dm.EventRuleEngineArmed -= onRuleEngineArmed;
                    _dm.EventRuleEngineArmed += onRuleEngineArmed;
                    UICamera.EventCameraArmedStateChanged -= on_EventCameraArmedStateChanged;
                    UICamera.EventCameraArmedStateChanged += on_EventCameraArmedStateChanged;

                    updateZoomAndPtzControls();
                }
            }
        }

        public bool IsAutoZooming
        {
            get { return _isAutoZooming; }
            set
            {
                if (null == _camera)
                {
                    return;
                }

                if (value == true && _ptz != null)
                {
                    _ptz.GoHome(Camera);
                }

                xVideoPlayer.EnableClickAndTrack(value, _camera.ID);
                _isAutoZooming = value;
                xVideoPlayer.IsAutoZooming = value;
                xAutoZoom.IsChecked = value;
                updateZoomAndPtzControls();
            }
        }

        public bool HasMenu
        {
            get { return _hasMenu; }
            set
            {
                _hasMenu = value;

                PreviewMouseRightButtonUp -= on_PreviewMouseRightButtonUp;
                if (value)
                {
                    PreviewMouseRightButtonUp += on_PreviewMouseRightButtonUp;
                }
            }
        }

        public bool IsVisuallySelected
        {
            get { return _isVisuallySelected; }
            set
            {
                _isVisuallySelected = value;
                if (_isVisuallySelected)
                {
                    xHead.Background = _visualSelectionColor;
                }
                else
                {
                    xHead.Background = null;
                }
            }
        }

        public bool IsAlarmingCamera
        {
            get { return _isAlarmingCamera; }
            set
            {
                _isAlarmingCamera = value;
                if (_isAlarmingCamera)
                {
                    xVideoPlayer.NeverUseWinForm = DebugIni.DontShowAlarmingCameras;

                    Margin = new Thickness(8, 0, 8, 0);
                    xVideoPlayer.SizeInQcif = 1;
                    Span = 1;

                    xSmallSizer.IsChecked = true;
                    xSmallSizer.IsEnabled = false;
                    xLargeSizer.Visibility = Visibility.Collapsed;
                    xFullScreen.Visibility = Visibility.Collapsed;

                    ShowIncidentInProgress = true;
                    _visualSelectionColor = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                }
            }
        }

        public bool IsPermissionToPlayNeeded
        {
            set { _isPermissionToPlayNeeded = value; }
        }

        public bool IsPlayProhibited
        {
            set { _isPlayProhibited = value; }
        }

        public bool IsIntendedForManyCameras
        {
            get { return _isIntendedForManyCameras; }
            set
            {
                _isIntendedForManyCameras = value;
                if (null != xVideoPlayer)
                {
                    xVideoPlayer.IsIntendedForManyCameras = true;
                }
            }
        }

        public int MyUniqueID { get {return _uniqueId.ID;} }

        public List<TreeNodeObject> MenuTargets
        {
            get
            {
                if (null == Camera)
                {
                    return null;
                }

                return new List<TreeNodeObject> { Camera };
            }
        }

        ContextMenu IMenuRequestor.ContextMenu
        {
            get { return ContextMenu; }
            set { ContextMenu = value; }
        }

        #endregion Properties

        #region Public Methods

        public void ProcessSizeChanged(double width, double height)
        {
            if (null == LayoutRoot) return;
            if (width < MinWidth || height < MinHeight) return;

            MiscUtils.DoRarely(100, "ProcessSizeChanged" + MyUniqueID.ToString(), delegate
            {
                double videoHeight = Math.Max(0, (int)(height - xVideoPlayer.Margin.Top - xVideoPlayer.Margin.Bottom));
                double videoWidth = Math.Max(0, (int)(width - xVideoPlayer.Margin.Left - xVideoPlayer.Margin.Right));

                if (!Stripped)
                {
                    videoHeight = Math.Max(0, (int)(videoHeight - xTitleRow.Height.Value));
                }

                // resize this dude
                xVideoPlayer.SetSize(videoWidth, videoHeight);
                setCameraSize(width, height);
            });
        }

        public void Play()
        {
            if (_isAlarmingCamera && DebugIni.DontShowAlarmingCameras || !_isAlarmingCamera && DebugIni.DontShowOtherLiveCameras)
            {
                return;
            }

            if (!IsVisible)
            {
                return;
            }

            if (null == Camera)
            {
                return;
            }

            // Sync position, port, isPtz
            xVideoPlayer.PreparePlayer(_camera);

            if (mayPlayNow() && !String.IsNullOrEmpty(xVideoPlayer.SourceUrl) )
            {
                xVideoPlayer.Status = UIText.Get("Loading") + "...";
                xVideoPlayer.Play();

                if (_camera != null && _camera.IsPtz)
                {
                    synchronizeStream(_camera.RuleEngineArmed);
                }
            }
            else
            {
                UpdateStatus();
                if (Camera.State != STATE_RUNNING)
                {
                    return;
                }
                switchToProperQualityStream();
            }
        }

        public bool PlayLive(string streamURL)
        {
            if (_isAlarmingCamera && DebugIni.DontShowAlarmingCameras || !_isAlarmingCamera && DebugIni.DontShowOtherLiveCameras)
            {
                return false;
            }

            if (!mayPlayNow())
            {
                return false;
            }

            Prepare();
            xVideoPlayer.Status = UIText.Get("Loading") + "...";
            bool playingStarted = xVideoPlayer.PlayLive(streamURL, mayPlayNow());

            if (_camera != null && _camera.IsPtz)
            {
                synchronizeStream(_camera.RuleEngineArmed);
            }

            return playingStarted;
        }

        public void Prepare()
        {
            xVideoPlayer.PreparePlayer(_camera);

            updateVisibilityOfTalkAndSignal();
        }

        public void Resize(int span)
        {
            if (!_stripped)
            {
                if (_independentResize)
                {
                    if (span == 1)
                    {
                        xTitleRow.Height = new GridLength(_titleRowHeight);
                    }
                    else
                    {
                        xTitleRow.Height = new GridLength(40);
                    }
                }
                else
                {
                    // default for all cameras is _titleRowHeight
                    xTitleRow.Height = new GridLength(_titleRowHeight);
                }
            }

            int prevSpan = Span;
            Span = span;
            xVideoPlayer.SizeInQcif = span;
            ConfigureSizerButtons();

            Prepare();

            if (prevSpan != span)
            {
                switchToProperQualityStream();
            }

            if (span == 4)
            {
                xFullScreen.Visibility = Visibility.Visible;
            }
            else
            {
                xFullScreen.Visibility = Visibility.Collapsed;
            }
        }

        public void ConfigureSizerButtons()
        {
            xSmallSizer.IsEnabled = true;
            xMediumSizer.IsEnabled = true;
            xLargeSizer.IsEnabled = true;

            switch (Span)
            {
                case 1:
                    xSmallSizer.IsEnabled = false;
                    xSmallSizer.IsChecked = true;
                    break;
                case 2:
                    xMediumSizer.IsEnabled = false;
                    xMediumSizer.IsChecked = true;
                    break;
                case 4:
                    xLargeSizer.IsEnabled = false;
                    xLargeSizer.IsChecked = true;
                    break;
            }
        }
        public void DisableIndependentResize(UICamera camera, string caption, int span, Brush background)
        {
            _independentResize = false;
            Camera = camera;
            Title = caption;
            xVideoPlayer.Title = caption;
            xResizeButtons.Visibility = Visibility.Hidden;
            Background = xVideoPlayer.Background = background;
            xVideoPlayer.IsZooming = false;
            Span = span;
        }

        public void UpdateIncidentInProgress(int numberOfAlarmsForCamera)
        {
            if (_showIncidentInProgress && numberOfAlarmsForCamera > 0)
            {
                xIncidentInProgress.Visibility = Visibility.Visible;
            }
            else
            {
                xIncidentInProgress.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Pause (without restarting) the camera's playback display. For when the LiveCameras window is being hidden.
        /// </summary>
        public void Pause()
        {
            xVideoPlayer.PauseDisplay();
        }

        public void Resume()
        {
            if (_camera != null && !_camera.IsEnabled)
            {
                return;
            }
            _isPlayProhibited = false;
            if (xVideoPlayer.SourceUrl == "")
            {
                Play();
            }
            else
            {
                xVideoPlayer.ResumeDisplay();
            }

            if (_camera != null)
            {
                if (_camera.IsPtz)
                {
                    synchronizeStream(_camera.RuleEngineArmed);
                }

                if (IsAutoZooming)
                {
                    xVideoPlayer.IsAllowedToOpenZoomContext = false;
                    IsAutoZooming = true;
                    xVideoPlayer.IsAllowedToOpenZoomContext = true;
                }

                if (xVideoPlayer.IsZooming)
                {
                    if (null == SoftZoomContext.MonitoredPlayer || SoftZoomContext.MonitoredPlayer == xVideoPlayer)
                    {
                        SoftZoomContextController.EnterSoftZoom(xVideoPlayer.Title, xVideoPlayer);
                    }
                }
            }
        }

        // this needs to happen since the audio streaming isn't part of the actual video player
        public void ForceListen(bool listen)
        {
            xListen.IsChecked = listen;
        }

        public void StopPlaying()
        {
            if (_isAlarmingCamera && DebugIni.DontShowAlarmingCameras || !_isAlarmingCamera && DebugIni.DontShowOtherLiveCameras)
            {
                return;
            }

            xVideoPlayer.StopPlaying();
            xVideoPlayer.SourceUrl = "";
        }

        public void Close()
        {
            if (_ptzCommandTimer != null)
            {
                _ptzCommandTimer.Tick -= _ptzTimerTickHandler;
            }

            if (_ptz != null)
            {
                StopAllPtzMoves();
            }
            unsubscribeFromEvents();

            if (!IsIntendedForManyCameras)
            {
                MiscUtils.DoAfterMilliseconds(MIN_JOYSTICK_XY_SPEED, delegate()
                {
                    if (LayoutRoot != null)
                    {
                        xVideoPlayer.Close();

                        LayoutRoot.Children.Remove(xVideoPlayer);
                        Content = null;
                        LayoutRoot = null;
                    }
                });
            }
        }

        public void StopAllPtzMoves()
        {
            StopPtzMove();
            StopPtzFocus();
            StopPtzIris();
        }

        public void StopPtzMove()
        {
            PreviewMouseMove -= on_PreviewMouseMove;
            PreviewMouseLeftButtonUp -= on_PreviewMouseLeftButtonUp;
            ReleaseMouseCapture();

            if (_ptz != null)
            {
                if (_camera != null && _camera.IsLoggedIn)
                {
                    _ptz.StopPTZ(_camera);
                }
            }
        }

        public void StopPtzFocus()
        {
            if (_ptz == null || !_ptz.IsInFocusMotion) return;

            if (_ptz != null)
            {
                if (_camera != null && _camera.IsLoggedIn)
                {
                    _ptz.StopFocus(_camera);
                }
            }
        }

        public void StopPtzIris()
        {
            if (_ptz == null || !_ptz.IsInIrisMotion) return;

            if (_ptz != null)
            {
                if (_camera != null && _camera.IsLoggedIn)
                {
                    _ptz.StopIris(_camera);
                }
            }
        }

        public void ShowMenu()
        {
            if (_ptz != null)
            {
                if (_camera != null && _camera.IsLoggedIn)
                {
                    _ptz.ShowMenu(_camera);
                }
            }
        }

        public void Move(int horSpeed, int vertSpeed)
        {
            startPtzOperation();
            if (_ptz != null)
            {
                if (_camera != null && _camera.IsLoggedIn)
                {
                    _ptz.Move(_camera, horSpeed, vertSpeed);
                }
            }
        }

        public void PeriodicPtzMove(PtzMoveDirection direction)
        {
            startPeriodicPtzCommand(movePtz, direction);
        }

        public void StopPeriodicPtzMove()
        {
            stopPtzTimer();
        }

        public void CreateContextMenu()
        {
            RemoveContextMenu();
            ContextMenu = new ContextMenu();
        }

        public void RemoveContextMenu()
        {
            if (null != ContextMenu)
            {
                ContextMenu.Items.Clear();
                ContextMenu = null;
            }
        }

        public void AddContextMenuItem(MenuItem menuItem)
        {
            if (null != ContextMenu)
            {
                Misc.AddMenuItem(ContextMenu.Items, menuItem);
            }
		}

        public void EnableContextFeature(System.Windows.Controls.Button btn, System.Windows.Controls.MenuItem menuItem, bool isEnabled)
        {
            if (null == ContextMenu)
            {
                return;
            }
            if (isEnabled)
            {
                Misc.AddMenuItem(ContextMenu.Items, menuItem);
            }
            else
            {
                Misc.RemoveMenuItem(ContextMenu.Items, menuItem);
            }
        }
        #endregion Public Methods
        #region Private Methods

        private bool mayPlayNow()
        {
            if (_isPlayProhibited)
                return false;

            if (_isPermissionToPlayNeeded &&
                ! Misc.MayLivePlayNow())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// If the player can't get the stream, this func attempts to get the camera and retry.
        /// </summary>
        private void forceGetCameraAndRestartPlay()
        {
            if (null == _camera || _camera.State != STATE_RUNNING)
                return;

            _log.WriteVerbose("LiveVideoCamera.forceGetCamera: {0}", _camera.NameForLog);
            xVideoPlayer.Status = UIText.Get("RestartingStream");

			UICamera cam = null;

            MiscUtils.DoThread("LiveVideoCamera_forceGetCamera" + _camera.Name, 60 * 1000,
            delegate
            {
                System.Threading.Thread.Sleep(10);

                cam = _wsw.GetCamera(_camera.ID);
            },
            delegate(Exception ex)
            {
				if (null != ex || null == cam)
				{
					_log.WriteVerbose("LiveVideoCamera.forceGetCamera: failed.");
					return;
				}
                _camera.UpdateFrom(cam);

                if (String.IsNullOrEmpty(HighQualityStreamURL) || String.IsNullOrEmpty(NormalQualityStreamURL))
                {
                    _log.WriteError("No stream URL in camera {0}", _camera.NameForLog);
                    xVideoPlayer.Status = UIText.Get("ErrLiveCameraCannotOpenStream") + "\r\n\r\n" + UIText.Get("TryReopenCamera");
                    return;
                }

                _log.WriteVerbose("LiveVideoCamera.forceGetCamera: forcing Play on camera: {0}", _camera.NameForLog);
                onCameraModified(_camera);
            },
            System.Threading.ThreadPriority.BelowNormal);
        }

        private string chooseProperQualityStream()
        {
            string nuURL = "";
            if (null != Camera)
            {
                bool doHighQuality = false;

                if (Camera.IsMegapixel)
                {
                    if (Span == 2 && _config.HighQualityMidsizeLiveCamerasHD ||
                        Span == 4 && _config.HighQualityLargeLiveCamerasHD)
                    {
                        doHighQuality = true;
                    }
                }
                else
                {
                    if (Span == 2 && _config.HighQualityMidsizeLiveCameras ||
                        Span == 4 && _config.HighQualityLargeLiveCameras)
                    {
                        doHighQuality = true;
                    }
                }

                if (doHighQuality)
                {
                    if (String.IsNullOrEmpty(HighQualityStreamURL))
                    {
                        forceGetCameraAndRestartPlay();
                    }
                    else
                    {
                        nuURL = HighQualityStreamURL;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(NormalQualityStreamURL))
                    {
                        forceGetCameraAndRestartPlay();
                    }
                    else
                    {
                        nuURL = NormalQualityStreamURL;
                    }
                }
            }
            return nuURL;
        }

        private void switchToProperQualityStream()
        {
            if (_camera == null || !_camera.IsLoggedIn)
                return;

            string url = chooseProperQualityStream();

            if (VideoPlayer.IsValidString(url))
            {
                if (StreamUrl != url || !xVideoPlayer.IsPlaying)
                {
                    // cache the zoom state because when we stop the stream, zoom is reset
                    Rect relativeCrop = xVideoPlayer.RelativeCrop;
                    bool tempIsZooming = xVideoPlayer.IsZooming;

                    xVideoPlayer.StopPlaying();
                    Prepare();
                    PlayLive(url);

                    // Restore the actual zoomed crop region
                    if (tempIsZooming)
                    {
                        SoftZoomContextController.EnterSoftZoom(xVideoPlayer.Title, xVideoPlayer);
                        xVideoPlayer.IsZooming = true;
                        xVideoPlayer.RelativeCrop = relativeCrop;
                    }

                    // restart zooming camera if need be
                    if (IsAutoZooming)
                    {
                        IsAutoZooming = true;
                    }
                }
            }
        }

        private void LiveVideoCamera_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        public void UpdateStatus()
        {
            if (null != _camera)
            {
                if (_camera.State == STATE_RUNNING)
                {
                    xSecondButtonRow.Visibility = Visibility.Visible;
                    Misc.Enable(xAutoZoom, true);
                }
                else
                {
                    xSecondButtonRow.Visibility = Visibility.Hidden;
                    Misc.Enable(xAutoZoom, false);
                    if (_camera.FailureCode == FAILURE_TOO_FEW_LICENSES)
                    {
                        xVideoPlayer.Status = UIText.Get("TooManyCameraConnections");
                    }
                    else if (_camera.State == STATE_LOGIN_FAILED)
                    {
                        xVideoPlayer.Status = UIText.Get("ErrLogin");
                    }
                    else if (_camera.State == STATE_CONNECTING)
                    {
                        xVideoPlayer.Status = UIText.Get("CameraConnecting") + "...";
                    }
                    else
                    {
                        xVideoPlayer.Status = UIText.Get("CheckConnection");
                    }
                }
            }
        }

        private void doPtzMove(Point pt)
        {
            if (_ptz == null || _camera == null || !Camera.IsLoggedIn)
            {
                InPtzMode = false;
                return;
            }

            double dx = pt.X - xVideoPlayer.ActualWidth / 2;
            double dy = pt.Y - xVideoPlayer.ActualHeight / 2;

            // calc the distance to the mouse from the center of the screen
            double distance = Math.Sqrt(dx * dx + dy * dy);

            double maxWidthDistance = Player.ActualWidth / 2;

            // which side of the screen did we click on?
            int xSide = dx >= 0 ? 1 : -1;
            int ySide = dy >= 0 ? 1 : -1;

            double xSpeed_Y_Speed_coef = PT_SPEED_COEF_DISTANCE / maxWidthDistance;

            int horSpeed = 0;
            int vertSpeed = 0;
            if (distance != 0)
            {
                horSpeed = (int)((distance * xSpeed_Y_Speed_coef + _titleRowHeight) * dx / distance);
                vertSpeed = (int)((distance * xSpeed_Y_Speed_coef + _titleRowHeight) * dy / distance);
            }

            if (Math.Abs(horSpeed) > MAX_PT_SPEED)
            {
                horSpeed = MAX_PT_SPEED * xSide;
            }
            if (Math.Abs(vertSpeed) > MAX_PT_SPEED)
            {
                vertSpeed = MAX_PT_SPEED * ySide;
            }

            Move(horSpeed, vertSpeed);
        }

        private void setPtzMode(bool inPtzMode)
        {
            _inPtzMode = inPtzMode;

            if (null == Camera)
            {
                return;
            }

            if (!Camera.IsLoggedIn)
            {
                _inPtzMode = false;
                // temporarily, so that we don't issue PTZ commands to cameras that we don't have with a password we don't have
                return;
            }

            if (_ptz != null)
            {
                xVideoPlayer.EventPlayerMouseLeftButtonDown -= on_EventPlayerMouseLeftButtonDown;
                xVideoPlayer.EventPlayerMouseWheel          -= on_EventPlayerMouseWheel;
                Misc.JoystickManager.EventJoystickPosition  -= on_EventJoystickPosition;

                if (_inPtzMode)
                {
                    xVideoPlayer.EventPlayerMouseLeftButtonDown += on_EventPlayerMouseLeftButtonDown;
                    xVideoPlayer.EventPlayerMouseWheel += on_EventPlayerMouseWheel;
                    Misc.JoystickManager.EventJoystickPosition += on_EventJoystickPosition;
                }
                else
                {
                    if (null != Camera)
                    {
                        PreviewMouseMove -= on_PreviewMouseMove;
                        PreviewMouseLeftButtonUp -= on_PreviewMouseLeftButtonUp;
                        ReleaseMouseCapture();

                        _ptz.HandlePtzControlToCameraLost(Camera.ID);
                    }
                }
            }
            else
            {
                _inPtzMode = false;
                return;
            }
        }

        private void startPeriodicPtzCommand(EventHandler handler, object parameter)
        {
            if (_ptz == null || _camera == null || !_camera.IsLoggedIn) return;

            stopPtzTimer();

            _ptzTimerTickHandler = handler;
            if (_ptzTimerTickHandler != null)
            {
                _ptzCommandParameter = parameter;
                _ptzCommandTimer.Tick -= _ptzTimerTickHandler;
                _ptzCommandTimer.Tick += _ptzTimerTickHandler;
                _ptzCommandTimer.Start();
                // Invoke timer function so that PTZ action starts immediately.
                // Else, there is a 500 msec. delay before PTZ kicks in.
                _ptzTimerTickHandler(null, null);
            }
        }

        private void stopPtzTimer()
        {
            _ptzCommandTimer.Stop();
            StopAllPtzMoves();
            if (_ptzTimerTickHandler != null)
            {
                _ptzCommandTimer.Tick -= _ptzTimerTickHandler;
                _ptzTimerTickHandler = null;
            }
        }

        private void changeCameraIris(object sender, EventArgs e)
        {
            if (_camera == null)
                return;

            startPtzOperation();

            bool open = (bool)_ptzCommandParameter;

            _ptz.IrisOpen(Camera, open);

            MiscUtils.DoAfterMilliseconds(100, delegate()
            {
                StopPtzIris();
            });
        }

        private void changeCameraFocus(object sender, EventArgs e)
        {
            if (_camera == null)
                return;

            startPtzOperation();
            bool far = (bool)_ptzCommandParameter;

            _ptz.Focus(Camera, far);

            MiscUtils.DoAfterMilliseconds(100, delegate()
            {
                StopPtzFocus();
            });
        }

        private void movePtz(object sender, EventArgs e)
        {
            PtzMoveDirection dir = (PtzMoveDirection)_ptzCommandParameter;

            switch (dir)
            {
                case PtzMoveDirection.Left:
                    Move(-PERIODIC_PT_SPEED, 0);
                    break;
                case PtzMoveDirection.Right:
                    Move(PERIODIC_PT_SPEED, 0);
                    break;
                case PtzMoveDirection.Up:
                    Move(0, -PERIODIC_PT_SPEED);
                    break;
                case PtzMoveDirection.Down:
                    Move(0, PERIODIC_PT_SPEED);
                    break;
                default:
                    Logger.Fail("Unknown PTZ move direction");
                    return;
            }

            MiscUtils.DoAfterMilliseconds(100, delegate()
            {
                StopPtzMove();
            });
        }

        private void updateZoomAndPtzControls()
        {
            if (_hideZoomControls)
            {
                xVideoPlayer.HideZoomAndPtzControls();
                setPtzMode(false);
                return;
            }

            if (null == Camera || !Camera.IsLoggedIn)
            {
                xVideoPlayer.HideZoomAndPtzControls();
                return;
            }
            if (xVideoPlayer.Status != "")
            {
                xVideoPlayer.HideZoomAndPtzControls();
                return;
            }

            if (IsAutoZooming || xVideoPlayer.IsTooSmallForZooming)
            {
                xVideoPlayer.HideZoomAndPtzControls();
            }
            if (IsAutoZooming)
            {
                return;
            }
            if (_ptz != null)
            {
                if (xVideoPlayer.IsHovered || _stripped)
                {
                    if (Span == 4)
                    {
                        xVideoPlayer.xPTZOptional.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        xVideoPlayer.xPTZOptional.Visibility = Visibility.Hidden;
                    }
                    xVideoPlayer.UpdateZoomControl();
                }
                else
                {
                    xVideoPlayer.xPTZOptional.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool CanStartDrag()
        {
            bool nuOK = Span < 4;
            if (MiscUtils.IsMasterProcess)
            {
                nuOK |= ExtendedViewManager.GetInstance().IsExtendedViewOpen;
            }
            else
            {
                nuOK = true;
            }
            if (nuOK)
            {
                Point pt = Mouse.GetPosition(xTitleRow);
                if (pt.Y >= 0 && pt.Y <= xTitleRow.ActualHeight)
                {
                    return true;
                }
            }
            return false;
        }

        private void startTalking()
        {
            if (null != _camera)
            {
                Misc.TellListenerWeAreTalking(true);

                ResultString result = Audio.AudioManagerHelper.StartSendingFromMikeToCamera(_camera);
                if (result.OK)
                {
                    xTalk.Content = result.Message;

                    Audio.AudioManager.GetInstance().EventAudioStateChanged -= on_EventAudioStateChanged;
                    Audio.AudioManager.GetInstance().EventAudioStateChanged += on_EventAudioStateChanged;
                }
                else
                {
                    CyvitixMessageBox.ShowErrorText(result.Message);
                }
            }
        }

        private void stopTalking()
        {
            Misc.TellListenerWeAreTalking(false);
            Audio.AudioManager audioManager = Audio.AudioManager.GetInstance();
			audioManager.EventAudioStateChanged -= on_EventAudioStateChanged;
            audioManager.StopSendingFromMikeToCamera();
            xTalk.Content = xTalkText.Text;
        }
		

        private bool isCameraModifiedRequiresRestartingStream()
        {
            if (null == _camera)
            {
                return false;
            }
            return xVideoPlayer.IsInterleavingRTSPOverTCP != _camera.IsInterleavingRTSPOverTCP ||
                xVideoPlayer.IsTunnelingRTSPOverHTTP != _camera.IsTunnelingRTSPOverHTTP ||
                doesCameraNeedListenButton() != (xListen.Visibility == Visibility.Visible);
        }

        private void updateVisibilityOfTalkAndSignal()
        {
            if (null == _camera)
            {
                return;
            }

            MiscUtils.DoRarely(3000, "updateVisibilityOfTalkAndSignal_" + _camera.ID.ToStringShort(),
                delegate
                {
                    xTalkAndSignal.ColumnDefinitions[2].Width = new GridLength(0);
                    xSignal.Visibility = Visibility.Collapsed;

                    PsiaProxy.ManualOutputs manuals = null;
                    PsiaProxy.ManualOutputs nuManuals = null;

                    if (null != _camera && xCloseButton.Visibility == Visibility.Visible && !_stripped)
                    {
                        _log.WriteDebugCamera("updateVisibilityOfTalkAndSignal: camera: {0}, capabilities: {1}", _camera.ID.ToStringShort(), _camera.Capabilities);
                        //************************************************************
                        // Enable audio output (i.e., PA)
                        if (_camera.HasAudioOutput)
                        {
                            if (xVideoPlayer.SizeInQcif == 2 || xVideoPlayer.SizeInQcif == 4)
                            {
                                xTalkAndSignal.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                xTalkAndSignal.ColumnDefinitions[0].Width = new GridLength(0);
                            }
                        }
                        else
                        {
                            xTalkAndSignal.ColumnDefinitions[0].Width = new GridLength(0);
                        }

                        //************************************************************
                        // Enable Manual or channel interface
                        if (_camera.IsChannel && (xVideoPlayer.SizeInQcif == 2 || xVideoPlayer.SizeInQcif == 4))
                        {
                            // use the outputs from the Tag if they are unchanged, else take the ones from the server
                            MiscUtils.DoThread("GettingManualAlarmsFor_" + _camera.ID.ToStringShort(), 199 * 1000,
                                delegate
                                {
                                    nuManuals = PsiaProxy.Me.GetCameraManualOutputs(_camera.ID);
                                },
                                delegate(Exception ex)
                                {
                                    if (null != ex)
                                    {
                                        _log.WriteError("updateVisibilityOfTalkAndSignal: GettingManualAlarmsFor_{0}: Exception: {1}", _camera.ID.ToStringShort(), ex.Message);
                                        xTalkAndSignal.ColumnDefinitions[1].Width = new GridLength(0);
                                        return;
                                    }

                                    if (null != xManual.Tag)
                                    {
                                        manuals = xManual.Tag as PsiaProxy.ManualOutputs;
                                    }
                                    if (false == nuManuals.IsSameAs(manuals))
                                    {
                                        xManual.Tag = manuals = nuManuals;
                                        xManual.Clear();
                                        for (int i = 0; i < manuals.Manual.Length; ++i)
                                        {
                                            xManual.Add(manuals.Manual[i].ID, manuals.Manual[i].Name);
                                        }
                                    }
                                    if (manuals.Manual.Length > 0)
                                    {
                                        xSignal.Visibility = Visibility.Collapsed;
                                        xManual.Visibility = Visibility.Visible;
                                        bool mayUse = mayEnableAlarmOutput();
                                        Misc.Enable(xManual, mayUse);
                                    }
                                    else
                                    {
                                        xTalkAndSignal.ColumnDefinitions[1].Width = new GridLength(0);
                                    }
                                },
                                ThreadPriority.BelowNormal);
                        }
                        else if (_camera.HasAlarmOutput && (xVideoPlayer.SizeInQcif == 2 || xVideoPlayer.SizeInQcif == 4))
                        {
                            xManual.Visibility = Visibility.Collapsed;
                            xSignal.Visibility = Visibility.Visible;

                            string alarmOutputName = _camera.AlarmOutputName.Trim();
                            if (alarmOutputName == "")
                            {
                                alarmOutputName = UIText.Get("AlarmOutputDefaultName");
                            }
                            xSignal.Content = alarmOutputName;

                            Misc.Enable(xSignal, mayEnableAlarmOutput());
                        }
                        else
                        {
                            xTalkAndSignal.ColumnDefinitions[1].Width = new GridLength(0);
                        }

                        if (Camera.IsSupportingPtzPresets && Camera.IsLoggedIn)
                        {
                            xGoToPreset.Camera = Camera;
                            xTalkAndSignal.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                        }
                        else
                        {
                            xGoToPreset.Camera = null;
                        }

                    }
                    else
                    {
                        xTalkAndSignal.ColumnDefinitions[0].Width = new GridLength(0);
                        xTalkAndSignal.ColumnDefinitions[1].Width = new GridLength(0);
                    }

                    if (doesCameraNeedListenButton())
                    {
                        xListen.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        xListen.Visibility = Visibility.Collapsed;
                    }
                });
        }

        private bool mayEnableAlarmOutput()
        {
            xTalkAndSignal.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            bool enableUsage = false;

            if (null != Camera)
            {
                //************************************************************
                // Check if user is allowed to trigger an alarm out
                enableUsage = _sm.IsAllowed(Right.Audio_ActivateAlarmOutputOnDemand, Camera.ID);
            }
            if (!enableUsage)
            {
                _log.WriteVerbose("Alarm Output button disabled for user {0} on camera {1}", _sm.CurrentLoginUsername, _camera.ID.ToStringShort());
            }

            return enableUsage;
        }

        private bool doesCameraNeedListenButton()
        {
            if (null != _camera)
            {
                bool hasListen = _camera.HasAudioInput;
                bool mayUse = _sm.IsAllowed(Right.Audio_Listen, Camera.ID);
                return hasListen && mayUse && (xVideoPlayer.SizeInQcif == 2 || xVideoPlayer.SizeInQcif == 4);
            }

            return false;
        }

        #endregion Private Methods

        #region Helper methods

        private void startPtzOperation()
        {
            SoftZoomContextController.ExitSoftZoom(xVideoPlayer);
            synchronizeStream(false);
        }

        private void synchronizeStream(bool synchronize)
        {
            _log.WriteDebug("Camera {0}: synchronizeStream {1}", Camera.ID.ToStringShort(), synchronize);
            Player.SynchronizeStream = synchronize;
        }

        private void maySetIFraming()
        {
            xVideoPlayer.SetIFramingRequest(xVideoPlayer.SizeInQcif == 1 && !IsAlarmingCamera && Config.GetInstance().IFrameSmallSizeLiveCameras);
        }

        private void unsubscribeFromEvents()
        {
            xVideoPlayer.EventCanAutoZoom -= on_VideoPlayerCanAutoZoom;
            xVideoPlayer.EventEndAutoZoom -= on_VideoPlayerEndAutoZoom;
            xVideoPlayer.EventPlayerMouseRightButtonUp -= on_EventPlayerMouseRightButtonUp;

            xVideoPlayer.EventPlayerMouseEnter              -= on_EventPlayerMouseEnter;
            xVideoPlayer.EventPlayerMouseLeave              -= on_EventPlayerMouseLeave;
            xVideoPlayer.EventPlayerMouseLeftButtonDown     -= on_EventPlayerMouseLeftButtonDown;

            xVideoPlayer.EventPlayerMouseWheel              -= on_EventPlayerMouseWheel;
            xVideoPlayer.xZoomControl.EventZoomIn           -= on_PtzZoomIn;
            xVideoPlayer.xZoomControl.EventZoomOut          -= on_PtzZoomOut;
            xVideoPlayer.xZoomControl.EventZoomStop         -= on_PtzZoomStop;
            xVideoPlayer.xZoomControl.EventZoomHome         -= PtzGoHome;
            xVideoPlayer.xFocusIn.GotMouseCapture           -= xFocusIn_GotMouseCapture;
            xVideoPlayer.xFocusIn.LostMouseCapture          -= on_PtzButtonLostMouseCapture;
            xVideoPlayer.xFocusOut.GotMouseCapture          -= xFocusOut_GotMouseCapture;
            xVideoPlayer.xFocusOut.LostMouseCapture         -= on_PtzButtonLostMouseCapture;
            xVideoPlayer.xIrisOpen.GotMouseCapture          -= xIrisOpen_GotMouseCapture;
            xVideoPlayer.xIrisOpen.LostMouseCapture         -= on_PtzButtonLostMouseCapture;
            xVideoPlayer.xIrisClose.GotMouseCapture         -= xIrisClose_GotMouseCapture;
            xVideoPlayer.xIrisClose.LostMouseCapture        -= on_PtzButtonLostMouseCapture;

            if (_ptzCommandTimer != null && _ptzTimerTickHandler != null)
            {
                _ptzCommandTimer.Tick -= _ptzTimerTickHandler;
            }
            PreviewMouseMove            -= on_PreviewMouseMove;
            PreviewMouseLeftButtonUp    -= on_PreviewMouseLeftButtonUp;
            PreviewMouseRightButtonUp   -= on_PreviewMouseRightButtonUp;

            Misc.JoystickManager.EventJoystickPosition -= on_EventJoystickPosition;
            SizeChanged -= new SizeChangedEventHandler(LiveVideoCamera_SizeChanged);

            EventBroadcaster.EventPreferencesChanged -= on_EventPreferencesChanged;
            _sm.EventRequestCleanup -= onCleanupRequest;
            _sm.EventUserLoggedOnToCamera -= on_EventUserRightsChanged;
            _sm.EventUserRightsChanged -= on_EventUserRightsChanged;
            _sm.EventUserLoggedOffCamera -= on_EventUserLoggedOffCamera;
            _dm.EventCameraModified -= onCameraModified;
            _dm.EventRuleEngineArmed -= onRuleEngineArmed;
            UICamera.EventCameraArmedStateChanged -= on_EventCameraArmedStateChanged;

            if (Audio.AudioManager.IsInitialized)
            {
                Audio.AudioManager.GetInstance().EventAudioStateChanged -= on_EventAudioStateChanged;
            }

            if (_camera != null)
            {
                _camera.PropertyChanged -= onCameraPropertyChanged;
            }

			_dm.EventCameraStateChanged -= on_EventCameraStateChanged;

            xGoToPreset.Camera = null;
        }

        private void setCameraSize(double width, double height)
        {
            width = Math.Max(0, (int)width);
            height = Math.Max(0, (int)height);

            Width = width;
            Height = height;
            LayoutRoot.Width = width;
            LayoutRoot.Height = height;
            string camNameForLog = "";
            if (null != Camera)
            {
                camNameForLog = Camera.NameForLog;
            }
            _log.WriteDebug("setCameraSize: width: {0}, height: {1} on camera {2}", width, height, camNameForLog);
        }
        #endregion Helper methods

        #region UI event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _sm.EventUserLoggedOffCamera -= on_EventUserLoggedOffCamera;
            _sm.EventUserLoggedOffCamera += on_EventUserLoggedOffCamera;
        }

        private void LiveVideoCamera_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double videoWidth = Math.Max(0, (int)(ActualWidth - xVideoPlayer.Margin.Left - xVideoPlayer.Margin.Right));
            double videoHeight = Math.Max(0, (int)(ActualHeight - xVideoPlayer.Margin.Top - xVideoPlayer.Margin.Bottom));

            if (!Stripped)
            {
                videoHeight = Math.Max(0, (int)(videoHeight - xTitleRow.Height.Value));
            }

            xVideoPlayer.SetSize(videoWidth, videoHeight);
        }

        public void SmallSizer_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("LiveVideoCamera: small size button clicked");
            if (IsAutoZooming)
            {
                IsAutoZooming = false;
            }
            HandleResizeClick(1);
        }

        public void MediumSizer_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("LiveVideoCamera: medium size button clicked");
            HandleResizeClick(2);
        }

        public void LargeSizer_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("LiveVideoCamera: large size button clicked");
            HandleResizeClick(4);
        }

        private void HandleResizeClick(int span)
        {
            if (ResizeClicked != null)
            {
                ResizeClicked(this, new LiveVideoResizeEventArgs(span));
            }
        }

        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            HandleCloseClick();
        }

        private void HandleCloseClick()
        {
            if (CloseClicked != null)
            {
                CloseClicked(this, EventArgs.Empty);
            }
            else
            {
                Close();
            }
        }
        #endregion UI event handlers

        #region Event handlers

        private void on_EventCameraStateChanged(UICamera camera)
        {
			if (null != Camera && null != camera && Camera.ParentID == camera.ParentID)
			{
				onCameraModified(Camera);
			}
		}
        
		private void onCameraModified(UICamera camera)
        {
            // make sure the modified camera is the current camera! it may have been reused by another widget!
            if (null != Camera && camera.ID == _camera.ID)
            {
                CameraState = camera.State;
                _camera = camera;
                UpdateStatus();
                if (_camera.State != STATE_RUNNING)
                {
                    isPtz = false;
                    xVideoPlayer.StopPlaying();
                    xVideoPlayer.SourceUrl = "";
                    return;
                }

                if (!_camera.IsEnabled)
                {
                    isPtz = false;
                    xVideoPlayer.StopPlaying();
                    xVideoPlayer.SourceUrl = "";
                    xVideoPlayer.Status = UIText.Get("Disabled");
                    return;
                }

                isPtz = Camera.IsPtz;

                if (isCameraModifiedRequiresRestartingStream())
                {
                    xVideoPlayer.StopPlaying();
                    xVideoPlayer.PreparePlayer(_camera);
                }

                updateVisibilityOfTalkAndSignal();

                if (!xVideoPlayer.IsPlaying)
                {
                    MiscUtils.DoAfterMilliseconds(500, delegate()
                    {
                        if (!xVideoPlayer.IsPlaying)
                        {
                            _log.WriteInfo("Camera was modified, so now we can restart stream {0}", xVideoPlayer.SourceUrl);
                            xVideoPlayer.SourceUrl = "";
                            Play();
                        }
                    });
                }
            }
        }

        private void on_EventUserRightsChanged(ServerViqID cameraId)
        {
            if (null != Camera && Camera.ID == cameraId)
            {
                updateVisibilityOfTalkAndSignal();
            }
        }

        private void on_EventUserLoggedOffCamera(ServerViqID cameraId)
        {
            if (null != Camera && Camera.ParentID == cameraId)
            {
                StopPlaying();
                UpdateStatus();
            }
        }

		private void onRuleEngineArmed(UICamera camera)
		{
			if (null != camera && camera.ID == Camera.ParentID)
			{
				_log.WriteInfo($"camera {camera.Name}, ID {camera.ID}: Rule engine {(camera.RuleEngineArmed ? "armed" : "disarmed")} - updating stream synchronization");
				synchronizeStream(camera.RuleEngineArmed);
			}
		}

        private void on_EventCameraArmedStateChanged(ServerViqID cameraId)
        {
            if (null != Camera && cameraId == Camera.ID)
            {
                _log.WriteInfo($"camera {Camera.Name}, ID {Camera.ID}: Rule engine {(Camera.RuleEngineArmed ? "armed" : "disarmed")} - updating stream synchronization");
                synchronizeStream(Camera.RuleEngineArmed);
            }
        }

        private void onCameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                if (null == _camera)
                {
                    _log.WriteError("onCameraPropertyChanged: Name changed but camera is null.");
                    return;
                }

                Title = _camera.Name;

                EventBroadcaster.FireEventLiveVideoCameraNameChanged(this);
            }
        }

        private void on_xTalk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startTalking();
        }

        private void on_EventAudioStateChanged(string message)
		{
			xTalk.Content = message;
        }

        private void on_xTalk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            stopTalking();
        }

        private void onCleanupRequest()
        {
            Close();
        }

        private void on_EventPlayerMouseWheel(short delta)
        {
            if (_camera == null || !Camera.IsLoggedIn)
            {
                InPtzMode = false;
                return;
            }

            doPtzZoom(delta);
        }

        private void on_EventPlayerMouseLeftButtonDown()
        {
            if (IsAutoZooming) return;

            CaptureMouse();
            PreviewMouseMove -= on_PreviewMouseMove;
            PreviewMouseMove += on_PreviewMouseMove;
            PreviewMouseLeftButtonUp -= on_PreviewMouseLeftButtonUp;
            PreviewMouseLeftButtonUp += on_PreviewMouseLeftButtonUp;

            Point pos = MiscUtils.GetMousePositionRelativeTo(xVideoPlayer);

            doPtzMove(pos);
        }

        private void on_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessMouseLeftButtonUp();
        }

        private void on_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ProcessMouseMove(e);
        }

        public void ProcessMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                PreviewMouseMove -= on_PreviewMouseMove;
                PreviewMouseLeftButtonUp -= on_PreviewMouseLeftButtonUp;
                ReleaseMouseCapture();
                return;
            }

            if (IsAutoZooming)
            {
                return;
            }

            Point pos = e.GetPosition(xVideoPlayer);

            doPtzMove(pos);

            e.Handled = true;
        }

        public void ProcessMouseLeftButtonUp()
        {
            if (_ptz == null) return;
            StopPtzMove();
        }

        private void on_PtzZoomIn()
        {
            _log.WriteVerbose("on_PtzZoomIn");

            if (_ptz != null)
            {
                if (_camera == null || !Camera.IsLoggedIn)
                {
                    InPtzMode = false;
                    return;
                }

                startPtzOperation();

                _ptz.Zoom(Camera, false);
            }
        }

        private void on_PtzZoomOut()
        {
            _log.WriteVerbose("on_PtzZoomOut");

            if (_ptz != null)
            {
                if (_camera == null || !Camera.IsLoggedIn)
                {
                    InPtzMode = false;
                    return;
                }

                startPtzOperation();

                _ptz.Zoom(Camera, true);
            }
        }

        private void on_PtzZoomStop()
        {
            _log.WriteVerbose("on_PtzZoomStop");

            if (_camera == null || !Camera.IsLoggedIn)
            {
                InPtzMode = false;
                return;
            }

            StopPtzMove();
        }

        public void PtzGoHome()
        {
            _log.WriteVerbose("PtzGoHome");

            if (_ptz == null || _camera == null || !Camera.IsLoggedIn)
            {
                InPtzMode = false;
                return;
            }

            startPtzOperation();

            _ptz.GoHome(Camera);

            MiscUtils.DoAfterMilliseconds(1000,
               delegate() { synchronizeStream(true); });
        }

        public void PtzGoToPreset(int preset)
        {
            _log.WriteAction("PtzGoToPreset " + preset);

            if (_ptz == null || !Camera.IsLoggedIn)
            {
                InPtzMode = false;
                return;
            }

            startPtzOperation();

            _ptz.GoToPreset(Camera, preset);

            if (preset != 1)
            {
                return;
            }

            MiscUtils.DoAfterMilliseconds(1000,
               delegate() { synchronizeStream(true); });
        }

        private void on_EventPlayerMouseEnter()
        {
            if (_camera != null && Camera.IsLoggedIn && xVideoPlayer.Status == "")
            {
                if (_camera.IsPtz)
                {
                    InPtzMode = true;
                }
                else
                {
                    updateZoomAndPtzControls();
                }
            }
            else
            {
                updateZoomAndPtzControls();
            }
        }

        private void on_EventPlayerMouseLeave()
        {
            if (_camera != null && Camera.IsLoggedIn && xVideoPlayer.Status == "")
            {
                if (_ptz != null)
                {
                    if (!_stripped && !_ptz.IsMovingXY)
                    {
                        if (xVideoPlayer.xPTZOptional.Visibility == Visibility.Visible)
                        {
                            if (Misc.IsMouseOver(xVideoPlayer.xFocusControls) || Misc.IsMouseOver(xVideoPlayer.xIrisControls))
                            {
                                // Sometimes leave can be told out of order, so we don't know that we are completely gone
                                return;
                            }
                        }
                        InPtzMode = false;
                    }
                }
                else
                {
                    updateZoomAndPtzControls();
                }
            }
            else
            {
                updateZoomAndPtzControls();
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                if (null != Camera && Camera.IsPtz)
                {
                    StopAllPtzMoves();
                }
                if (true == xListen.IsChecked)
                {
                    xListen.IsChecked = false;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (null != Camera && Camera.IsPtz)
            {
                StopAllPtzMoves();
            }

            unsubscribeFromEvents();
        }

        private void on_EventJoystickPosition(Int32 pressedButton, Double xPos, Double yPos, Double zPos)
        {
            if (Util.IsInvokeRequired)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                                      new GenericEventHandler<Int32, Double, Double, Double>(on_EventJoystickPosition), pressedButton, xPos, yPos, zPos);
                return;
            }

            if (_ptz == null) return;

            if (pressedButton != 0)
            {
                PtzGoToPreset(pressedButton);
            }
            else
            {
                Int32 horSpeed = (Int32)(xPos * MAX_PT_SPEED * JOYSTICK_XY_COEF);
                if (Math.Abs(horSpeed) < MIN_JOYSTICK_XY_SPEED) horSpeed = 0;
                Int32 vertSpeed = (Int32)(yPos * MAX_PT_SPEED * JOYSTICK_XY_COEF);
                if (Math.Abs(vertSpeed) < MIN_JOYSTICK_XY_SPEED) vertSpeed = 0;

                if ((horSpeed != 0 || vertSpeed != 0) && false == ZenlaTia.JoystickManager.IsJoystickStationary)
                {
                    _lastJoystickHorSpeed = horSpeed;
                    _lastJoystickVertSpeed = vertSpeed;

                    Move(horSpeed, vertSpeed);
                }
                else if (_ptz.IsMovingXY)
                {
                    if (_lastJoystickHorSpeed != 0 || _lastJoystickVertSpeed != 0)
                    {
                        _lastJoystickHorSpeed = 0;
                        _lastJoystickVertSpeed = 0;

                        Move(0, 0);
                    }
                }

                if (Math.Abs(zPos) > MIN_JOYSTICK_Z)
                {
                    Int32 zDelta = (Int32)(zPos * JOYSTICK_Z_COEF);
                    doPtzZoom(zDelta);
                }
            }
        }

        private void doPtzZoom(int zoomDelta)
        {
            if (_totalDelta * (_totalDelta + zoomDelta) < 0)
            {
                zoomDelta = _totalDelta + zoomDelta;
                _totalDelta = 0;
                StopPtzMove();
            }

            if (_totalDelta == 0)
            {
                if (_ptz != null)
                {
                    startPtzOperation();
                    _ptz.Zoom(Camera, zoomDelta < 0);
                }

                int dt = Math.Abs(zoomDelta);
                MiscUtils.DoAfterMilliseconds(dt,
                    delegate()
                    {
                        onZoomTimeout(zoomDelta);
                    });
            }

            _totalDelta += zoomDelta;
        }

        private void onZoomTimeout(int delta)
        {
            if (!Camera.IsLoggedIn)
            {
                InPtzMode = false;
                return;
            }

            int remainedDelta = _totalDelta - delta;
            if (remainedDelta * delta <= 0)   // different signs or one is 0
            {
                _totalDelta = 0;
                if (_ptz != null)
                {
                    StopPtzMove();
                }
            }
            else
            {
                _totalDelta = remainedDelta;
                int dt = Math.Abs(_totalDelta);
                MiscUtils.DoAfterMilliseconds(dt,
                    delegate()
                    {
                        onZoomTimeout(_totalDelta);
                    });
            }
        }

        private void xFocusIn_GotMouseCapture(object sender, MouseEventArgs e)
        {
            startPeriodicPtzCommand(changeCameraFocus, true);
        }

        private void xFocusOut_GotMouseCapture(object sender, MouseEventArgs e)
        {
            startPeriodicPtzCommand(changeCameraFocus, false);
        }

        private void xIrisOpen_GotMouseCapture(object sender, MouseEventArgs e)
        {
            startPeriodicPtzCommand(changeCameraIris, true);
        }

        private void xIrisClose_GotMouseCapture(object sender, MouseEventArgs e)
        {
            startPeriodicPtzCommand(changeCameraIris, false);
        }

        private void on_PtzButtonLostMouseCapture(object sender, MouseEventArgs e)
        {
            stopPtzTimer();
        }

        #region Top Button Click Handlers

        private void on_xFullScreen_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Full Screen clicked");
            LiveVideoFullScreen.GetInstance().SetLiveVideoCamera(this);
            LiveVideoFullScreen.GetInstance().Show();
        }
        #endregion Top Button Click Handlers

        #region Bottom Button Click Handlers

        private void on_xSignal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            xSignal.CaptureMouse();
            if (null != _camera)
            {
                if (true == _camera.IsChannel)
                {
                    _log.WriteError("on_xSignal_MouseLeftButtonDown: camera {0} is a Channel: execution should not have come here.", _camera.ID.ToString());
                }
                else
                {
                    _wsw.ActivateManualAlarmOutputAsync(_camera.ID, "");
                }
            }
        }

        private void on_xSignal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (null != _camera)
            {
                if (_camera.IsChannel)
                {
                    _log.WriteError("on_xSignal_MouseLeftButtonUp: camera {0} is a Channel: execution should not have come here.", _camera.ID.ToString());
                }
                else
                {
                    _wsw.DeactivateManualAlarmOutputAsync(_camera.ID, "");
                }
            }
            xSignal.ReleaseMouseCapture();
        }


        private void on_xListen_Changed(object sender, RoutedEventArgs e)
        {
            bool nuVal = xListen.IsChecked == true;
            xVideoPlayer.Listening = nuVal;

            Misc.Listen(nuVal, xListen);

            EventsHelper.Fire(EventListening, nuVal);
        }

        private void on_AutoZoomCheckedChanged(object sender, RoutedEventArgs e)
        {
            IsAutoZooming = xAutoZoom.IsChecked == true;
        }

        private void on_VideoPlayerCanAutoZoom(bool indeed)
        {
            xAutoZoom.IsEnabled = indeed;
        }

        private void on_VideoPlayerEndAutoZoom()
        {
            IsAutoZooming = false;
        }

        private void on_EventPlayerMouseRightButtonUp()
        {
            on_PreviewMouseRightButtonUp(null, null);
        }

        private void on_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_hasMenu)
            {
                return;
            }

            if (null == Camera)
            {
                if (false == String.IsNullOrWhiteSpace(CameraIdString))
                {
                    ServerViqID id = ServerViqID.CreateFromString(CameraIdString);
                    if (null != id)
                    {
                        Camera = _dm.FindCamera(id);
                        if (null != Camera)
                        {
                            EventBroadcaster.FireEventRequestShowContextMenu(this);
                        }
                    }
                }
                return;
            }

            EventBroadcaster.FireEventRequestShowContextMenu(this);
        }
        #endregion Bottom Button Click Handlers

        #region events from MainWindow

        private void on_EventPreferencesChanged()
        {
            maySetIFraming();
            switchToProperQualityStream();
        }
        private void on_xManual_ButtonDown(string tag, string name)
        {
            _wsw.ActivateManualAlarmOutputAsync(Camera.ID, tag);
        }

        private void on_xManual_ButtonUp(string tag, string name)
        {
            _wsw.DeactivateManualAlarmOutputAsync(Camera.ID, tag);
        }
        #endregion events from MainWindow

        #endregion Event handlers
    }
}
