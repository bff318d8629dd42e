/*
 * Settings page control that shows a camera's live video and lets the user step its motorized
 * focus and zoom. When the control becomes visible, it enables the panel if the user has
 * permission, shows only the focus and zoom panels the camera supports, and starts the
 * high-resolution live stream. Hiding the control stops playback. The eight button handlers pass a
 * signed step to performFocus or performZoom, which lock their control group, run the web service
 * call on a background thread, and unlock, log and report the outcome in the completion callback.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView.Controls
{
    public partial class MotorizedFocusZoom : SettingsControl
    {
        /// <summary>
        /// Step sizes sent to the service, with the sign giving direction: "in" buttons pass
        /// positive values and "out" buttons negative ones, so Zoom Out Large sends -50.
        /// </summary>
        private const int SMALL_FOCUS_ZOOM_CHANGE = 2;
        private const int LARGE_FOCUS_ZOOM_CHANGE = 50;

        /// <summary>
        /// The base class uses this panel as the root of the page's controls; here it is the XAML
        /// LayoutRoot.
        /// </summary>
        protected override Panel ControlsRoot
        {
            get
            {
                return this.LayoutRoot;
            }
        }

        public MotorizedFocusZoom()
        {
            // The flag stays false while the XAML tree, player size and page name are set up, and
            // becomes true only after all three are done.
            this._initialized = false;

            InitializeComponent();

            this.xPlayer.SetSize(xPlayer.Width, xPlayer.Height);
            this._pageName = TelviTec.FusionView.Resources.UIText.Get("VideoPage");

            this._initialized = true;

            // Playback starts and stops only from this handler, so it follows the control being
            // shown or hidden.
            this.IsVisibleChanged += this.on_IsVisibleChanged;
        }


        /// <summary>
        /// Nothing to prepare here; camera-dependent setup happens each time the control becomes
        /// visible.
        /// </summary>
        public override void Init()
        {
        }


        public override void RefreshUI()
        {

        }


        /// <summary>
        /// Sends one relative focus step for the current camera; the call runs off the UI thread
        /// and the focus buttons stay locked until it ends.
        /// </summary>
        private void performFocus(int amount)
        {
            _log.WriteAction("MechanicalFocus: Camera {0}: Focus: {1}",  _currentCamera.NameForLog, amount);

            // Blocks further focus clicks while a request is pending, so steps cannot pile up
            // against the camera.
            Misc.Enable(xFocusControls, false);

            // The callback gets null on success, a ThreadAbortException when the 100000 limit
            // passed to DoThread cuts the work off, or the service's exception otherwise.
            MiscUtils.DoThread("Focus", 100000,
                            () => { WebServiceWrapper.GetInstance().MechanicalFocus(_currentCamera, amount); },
                            (ex) =>
                            {
                                // Unlocks before branching, so the buttons come back after
                                // success, timeout or failure alike.
                                Misc.Enable(xFocusControls, true);
                                if (ex == null)
                                {
                                    _log.WriteVerbose("MechanicalFocus: Camera {0}: Success", _currentCamera.NameForLog);
                                }
                                else if (ex is ThreadAbortException)
                                {
                                    _log.WriteError("MechanicalFocus: Camera {0}: Exception: Timeout", _currentCamera.NameForLog);
                                    CyvitixMessageBox.ShowErrorText(TelviTec.FusionView.Resources.UIText.Get("OperationTimedOut"));
                                }
                                else
                                {
                                    _log.WriteError("MechanicalFocus: Camera {0}: Exception: {1}", _currentCamera.NameForLog, ex.Message);
                                    CyvitixMessageBox.ShowErrorText(TelviTec.FusionView.Resources.UIText.Get("SrvErrException"));
                                }
                            },
                            ThreadPriority.BelowNormal);
        }


        /// <summary>
        /// Same flow as performFocus but for zoom. It locks only xZoomControls, so a zoom request
        /// can run while a focus request is pending.
        /// </summary>
        private void performZoom(int amount)
        {
            _log.WriteAction("MechanicalZoom: Camera {0}: Zoom: {1}", _currentCamera.NameForLog, amount);

            Misc.Enable(xZoomControls, false);

            MiscUtils.DoThread("Zoom", 100000,
                            () => { WebServiceWrapper.GetInstance().MechanicalZoom(_currentCamera, amount); },
                            (ex) =>
                            {
                                Misc.Enable(xZoomControls, true);
                                if (ex == null)
                                {
                                    _log.WriteVerbose("MechanicalZoom: Camera {0}: Success", _currentCamera.NameForLog);
                                }
                                else if (ex is ThreadAbortException)
                                {
                                    _log.WriteError("MechanicalZoom: Camera {0}: Exception: Timeout", _currentCamera.NameForLog);
                                    CyvitixMessageBox.ShowErrorText(TelviTec.FusionView.Resources.UIText.Get("OperationTimedOut"));
                                }
                                else
                                {
                                    _log.WriteError("MechanicalZoom: Camera {0}: Exception: {1}", _currentCamera.NameForLog, ex.Message);
                                    CyvitixMessageBox.ShowErrorText(TelviTec.FusionView.Resources.UIText.Get("SrvErrException"));
                                }
                            },
                            ThreadPriority.BelowNormal);
        }


        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Does nothing once Config.Alive is false.
            if (!Config.Alive) return;

            if (this.IsVisible)
            {
                // The whole focus and zoom panel is enabled only if the security check with value
                // 256 passes for this camera.
                Misc.Enable(this.xFocusAndZoomPanel, SecurityManager.GetInstance().IsAllowed(256L, _currentCamera.ID));

                xFocusPanel.Visibility = _currentCamera.HasMotorizedFocus ? Visibility.Visible : Visibility.Collapsed;
                xZoomPanel.Visibility = _currentCamera.HasMotorizedZoom ? Visibility.Visible : Visibility.Collapsed;

                // The player is prepared and configured before PlayLive is called, so the stream
                // starts with these settings.
                this.xPlayer.PreparePlayer(_currentCamera, true);
                this.xPlayer.SizeInQcif = 4;
                this.xPlayer.IsControllingPTZ = false;
                this.xPlayer.IsZoomable = true;
                this.xPlayer.SynchronizeStream = false;
                this.xPlayer.PlayLive(_currentCamera.HiResLiveStreamURL);
            }
            else
            {
                // Stops the stream when the page is hidden, so no video keeps playing off-screen.
                this.xPlayer.StopPlaying();
            }
        }


        private void on_xPreviewType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes while hidden, so changing the selection cannot start a stream on a
            // page that is not shown.
            if (!this.IsVisible)
                return;

            // The alarm choice plays the high-resolution stream and any other choice the
            // low-resolution one; the current stream is stopped before the new one starts.
            if (this.xPreviewType.SelectedItem == this.xPreviewTypeAlarm)
            {
                this.xPlayer.StopPlaying();
                this.xPlayer.PlayLive(_settingsMgr.Camera.HiResLiveStreamURL);
            }
            else
            {
                this.xPlayer.StopPlaying();
                this.xPlayer.PlayLive(_settingsMgr.Camera.LoResLiveStreamURL);
            }
        }


        /// <summary>
        /// Each button handler below passes its fixed signed step, and all locking and error
        /// handling happen in performFocus or performZoom.
        /// </summary>
        private void on_xFocusInLarge_Click(object sender, RoutedEventArgs e)
        {
            this.performFocus(LARGE_FOCUS_ZOOM_CHANGE);
        }


        private void on_xFocusInSmall_Click(object sender, RoutedEventArgs e)
        {
            this.performFocus(SMALL_FOCUS_ZOOM_CHANGE);
        }


        private void on_xFocusOutSmall_Click(object sender, RoutedEventArgs e)
        {
            this.performFocus(-SMALL_FOCUS_ZOOM_CHANGE);
        }


        private void on_xFocusOutLarge_Click(object sender, RoutedEventArgs e)
        {
            this.performFocus(-LARGE_FOCUS_ZOOM_CHANGE);
        }


        private void on_xZoomInLarge_Click(object sender, RoutedEventArgs e)
        {
            this.performZoom(LARGE_FOCUS_ZOOM_CHANGE);
        }


        private void on_xZoomInSmall_Click(object sender, RoutedEventArgs e)
        {
            this.performZoom(SMALL_FOCUS_ZOOM_CHANGE);
        }


        private void on_xZoomOutSmall_Click(object sender, RoutedEventArgs e)
        {
            this.performZoom(-SMALL_FOCUS_ZOOM_CHANGE);
        }


        private void on_xZoomOutLarge_Click(object sender, RoutedEventArgs e)
        {
            this.performZoom(-LARGE_FOCUS_ZOOM_CHANGE);
        }
    }
}
