/*
 * Shows one camera's live stream full-screen on the monitor that holds the main application
 * window, then hands it back. GetInstance keeps a single shared window in the static _me, and
 * IsOpen reports whether that reference is set. SetLiveVideoCamera must be called before the
 * window can be restored: it sizes the window, pauses the source camera and copies its stream,
 * listen, crop and auto-zoom state across. Escape or the restore-down button calls restoreDown,
 * which stops playback, closes the window, clears _me and copies the state back before resuming
 * the source.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Input;

using Util = TelviTec.FusionView.Utilities;
using Utils = TelviTec.FusionView.UISupport.Misc;

#endregion // Using Directives

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for LiveVideoFullScreen.xaml
    /// </summary>
    public partial class LiveVideoFullScreen : Window
    {
        // *** PUBLIC ***

        #region Properties

        public static LiveVideoFullScreen GetInstance()
        {
            // Double-checked creation: the outer test skips the lock once the window exists, and
            // the inner test keeps two threads that both passed the outer test from each
            // constructing a window.
            if (_me == null)
            {
                lock (typeof(LiveVideoFullScreen))
                {
                    if (_me == null)
                    {
                        _me = new LiveVideoFullScreen();
                    }
                }
            }
            return _me;
        }

        #endregion // Properties
        #region Construction

        private Util.Logger _log = Util.Logger.GetInstance();

        public LiveVideoFullScreen()
        {
            InitializeComponent();
            // Owner is only assigned when an Application is running.
            if (Application.Current != null)
            {
                this.Owner = Util.MiscUtils.ApplicationWindow;
            }
            // A preview handler tunnels, so the window sees Escape before any child control can
            // handle it.
            PreviewKeyUp += new KeyEventHandler(on_PreviewKeyUp);

            // Whenever there is a new window opened in the app, all gated open dialogs should be brought to the front.
            Utils.BringAllDialogsToFront();
        }

        #endregion // Construction

        public static bool IsOpen
        {
            get { return _me != null; }
        }

        /// <summary>
        /// The window is sized before any camera state is copied, and the source is paused so the
        /// same stream is not played in both places.
        /// </summary>
        public void SetLiveVideoCamera( LiveVideoCamera sourceLiveCamera)
        {
            makeItBig();
            _sourceLiveCamera = sourceLiveCamera;
            _sourceLiveCamera.Pause();

            xFullScreenCamera.StreamUrl = _sourceLiveCamera.StreamUrl;
            xFullScreenCamera.Camera = _sourceLiveCamera.Camera;
            xFullScreenCamera.Resize(4);
            xFullScreenCamera.Stripped = true;
            xFullScreenCamera.HasMenu = true;

            xListen.Visibility   = _sourceLiveCamera.xListen.Visibility;
            xListen.IsChecked    = _sourceLiveCamera.xListen.IsChecked;

            // A crop is copied only for a manual zoom; an automatic zoom is restored through the
            // auto-zoom toggle below instead.
            if (_sourceLiveCamera.xVideoPlayer.IsZooming && !_sourceLiveCamera.xVideoPlayer.IsAutoZooming)
            {
                xFullScreenCamera.xVideoPlayer.RelativeCrop = _sourceLiveCamera.xVideoPlayer.RelativeCrop;
                SoftZoomContext.ShowZoomerContext(xFullScreenCamera.xVideoPlayer);
            }

            xAutoZoom.Visibility = _sourceLiveCamera.xAutoZoom.Visibility;
            xAutoZoom.IsEnabled  = _sourceLiveCamera.xAutoZoom.IsEnabled;
            // IsChecked is nullable, so an indeterminate state counts as unchecked here; when it
            // is checked, the toggle is switched on after a delay of 100 ms rather than
            // immediately.
            if (_sourceLiveCamera.xAutoZoom.IsChecked == true)
            {
                int delay = 100;
                Util.MiscUtils.DoAfterMilliseconds(delay, delegate() { xAutoZoom.IsChecked = true; });
            }
        }

        // *** PRIVATE ***

        #region Fields

        private static LiveVideoFullScreen _me;
        private LiveVideoCamera _sourceLiveCamera;

        #endregion // Fields
        #region Implementation

        /// <summary>
        /// Converts point (1,1) of the main window to screen coordinates, picks the screen
        /// containing it and fills that screen's bounds. The camera is given the full width and the
        /// height less its top margin, so a 1080-high screen with a top margin of 40 leaves 1040.
        /// </summary>
        private void makeItBig()
        {
            Window w = Util.MiscUtils.ApplicationWindow;
            var p = w.PointToScreen(new Point(1,1));                        
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)p.X, (int)p.Y));

            Left = screen.Bounds.Left;
            Top  = screen.Bounds.Top;
            Width  = screen.Bounds.Width;
            Height = screen.Bounds.Height;

            Util.Win32.SetWindowPosition(this, screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height);

            xFullScreenCamera.ProcessSizeChanged(screen.Bounds.Width, screen.Bounds.Height - xFullScreenCamera.Margin.Top);
        }

        /// <summary>
        /// The listen, auto-zoom and crop state is read first, because it lives in this window's
        /// controls and is gone once playback stops and the window closes. Clearing _me lets the
        /// next GetInstance build a fresh window.
        /// </summary>
        private void restoreDown()
        {
            Boolean autoZoomWasChecked  = (xAutoZoom.IsChecked == true);
            Boolean listenWasChecked         = xFullScreenCamera.Player.Listening;
            Boolean cropWasActive       = xFullScreenCamera.xVideoPlayer.IsZooming;
            Rect cropRect                    = xFullScreenCamera.xVideoPlayer.RelativeCrop;

            xFullScreenCamera.Player.StopPlaying();
            Close();
            _me = null;
            _sourceLiveCamera.xListen.IsChecked = listenWasChecked;

            _sourceLiveCamera.xAutoZoom.IsChecked  = autoZoomWasChecked;

            _sourceLiveCamera.Resume(); // Note: It is critical that the auto zoom be set and then Resume called
                                        //       otherwise the camera being reconnected won't get it from the still  
                                        //       active _sourceLiveCamera
            _sourceLiveCamera.xVideoPlayer.IsAutoZooming = autoZoomWasChecked;
            // A crop is copied back only when the full-screen player was zooming at the time of
            // restoring.
            if (cropWasActive)
            {
                _sourceLiveCamera.xVideoPlayer.RelativeCrop = cropRect;
                SoftZoomContext.ShowZoomerContext(_sourceLiveCamera.xVideoPlayer);
            }
        }

        #endregion // Implementation
        #region Event Handlers
    
        private void on_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a plain Escape with no modifier keys restores the view.
            if (Keyboard.Modifiers == ModifierKeys.None && (e.Key == Key.Escape))
            {
                _log.WriteAction("Escape Key pressed");
                this.restoreDown();
            }
        }

        private void on_xRestoreDown_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Restore Down clicked");
            this.restoreDown();
        }

        private void on_xListen_Changed(object sender, RoutedEventArgs e)
        {
            Boolean doListen = (xListen.IsChecked == true);
            xFullScreenCamera.ForceListen(doListen);            
        }

        /// <summary>
        /// Keeps the embedded camera's own auto-zoom toggle in step with this window's toggle. The
        /// delayed check in SetLiveVideoCamera also reaches the camera this way.
        /// </summary>
        private void on_AutoZoomCheckedChanged(object sender, RoutedEventArgs e)
        {
            xFullScreenCamera.xAutoZoom.IsEnabled = xAutoZoom.IsEnabled;
            xFullScreenCamera.xAutoZoom.IsChecked = xAutoZoom.IsChecked;
        }

        private void on_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Whenever there is a new window opened in the app, all gated open dialogs should be brought to the front.
            Utils.BringAllDialogsToFront();
        }

        #endregion // Event Handlers


    }
}
