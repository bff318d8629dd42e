/*
 * Hosts a single PlaybackPanel inside xPlaybackPanelHolder in a window that is reached through a
 * lazily created static instance. The Open overloads either swap in a new panel or configure the
 * current one. They then show the window and size the holder to LayoutRoot. Visibility and
 * rendering events restore size and position from PlaybackLayoutData and hook the size and
 * location handlers, and a location change writes the position back. Events raised by the panel
 * drive maximize and restore, docking (which detaches the panel and closes the window), live-video
 * width changes, and hiding while LiveVideoFullScreen is open. Event subscriptions must follow
 * _playbackPanel, so every swap goes through RemovePlaybackPanel and
 * subscribeToPlaybackPanelEvents.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Screen = System.Windows.Forms.Screen;  // for calculating bounds around the active monitor

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// The PlaybackWindow class hosts the PlaybackPanel in a dockable and floating window.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class PlaybackWindow : Window
    {
        /// <summary>
        /// The minimum width depends on whether live video is shown. on_LayoutRootSizeChanged uses
        /// the wider value whenever ShowLiveVideo is set, but on_IsVisibleChanged uses it only in
        /// dockable mode.
        /// </summary>
        const double MIN_WIDTH_NO_LIVEVIDEO = 545;     
        const double MIN_WIDTH_WITH_LIVEVIDEO = 790;    
        const double MIN_HEIGHT = 339;
        /// <summary>
        /// Shared instance; docking and closing reset it to null, so the next GetInstance call
        /// builds a fresh window.
        /// </summary>
        static PlaybackWindow _me = null;

        /// <summary>
        /// Set for a full-screen panel or by SetWindowState. While true, showing the window
        /// maximizes it, and a request for any non-maximized state docks the panel instead of
        /// restoring the window.
        /// </summary>
        bool _usedMaximizedOnly = false;
        /// <summary>
        /// Holds the style from before maximizing so restoring can put it back; until a maximize
        /// happens it keeps the enum default, WindowStyle.None.
        /// </summary>
        WindowStyle _windowStyle;
        /// <summary>
        /// The hosted panel, or null after RemovePlaybackPanel; most handlers return early when it
        /// is null.
        /// </summary>
        PlaybackPanel _playbackPanel = null;

        /// <summary>
        /// Initializes a new instance of the PlaybackWindow class.
        /// </summary>
        public PlaybackWindow()
        {
            InitializeComponent();
            // Adopts the panel declared in XAML, so the overloads that configure the existing
            // panel work before any panel is passed to Open.
            _playbackPanel = xPlaybackPanel;
            _playbackPanel.Initialize();

            Loaded += on_Loaded;
            IsVisibleChanged += on_IsVisibleChanged;
            ContentRendered += on_ContentRendered;
            PreviewKeyUp += on_PreviewKeyUp;
            // Runs after the field is set, so the handlers attach to the XAML panel.
            subscribeToPlaybackPanelEvents();
        }
    
        /// <summary>
        /// This method sets the PlaybackWindow singleton (if it has not been instantiated yet) 
        /// and returns a reference to it.
        /// </summary>
        /// <returns>PlaybackWindow</returns>
        public static PlaybackWindow GetInstance()
        {
            // The outer check skips the lock once the instance exists; the inner check stops two
            // callers that both saw null from creating two windows.
            if (_me == null)
            {
                lock (typeof(PlaybackWindow))
                {
                    if (_me == null)
                    {
                        _me = new PlaybackWindow();
                    }
                }
            }
            return _me;
        }

        /// <summary>
        /// Closes the playback window
        /// </summary>
        public static void CloseWindow()
        {
            // Closes only an existing instance and never creates one.
            if (_me != null)
            {
                _me.Close();
            }
        }

        /// <summary>
        /// Opens the playback window, sets its layout based on the playbackPanel.PlaybackMode and displays the window.
        /// </summary>
        public void Open(PlaybackPanel playbackPanel)
        {
            if (playbackPanel == null) return;
            // Detaches the current panel and its handlers first. Cleanup runs only when it is a
            // different panel, so reopening the same panel keeps its state.
            var oldPlaybackPanel = RemovePlaybackPanel();
            if (oldPlaybackPanel != null && oldPlaybackPanel != playbackPanel)
            {
                oldPlaybackPanel.Cleanup();
            }
            xPlaybackPanelHolder.Children.Add(playbackPanel);
            playbackPanel.SetParent(xPlaybackPanelHolder);

            _playbackPanel = playbackPanel;

            // Resubscribes for the new panel; the subscribe method unsubscribes first, so handlers
            // are never attached twice.
            subscribeToPlaybackPanelEvents();
            // A non-full-screen panel is marked floating. A full-screen panel instead sets
            // _usedMaximizedOnly and takes the saved dockable location, so on_IsVisibleChanged
            // maximizes the window when it appears.
            if (!_playbackPanel.IsFullScreen)
            {
                _playbackPanel.IsDocked = false;
            }
            else
            {
                _usedMaximizedOnly = true;
                PlaybackLayoutData PlaybackLayoutData = PlaybackLayoutData.GetInstance();
                Left = PlaybackLayoutData.DockableWindowLocation.X;
                Top = PlaybackLayoutData.DockableWindowLocation.Y;
                MiscUtils.EnsureWindowOnVisibleScreen(this, PlaybackLayoutData.DockableSize.Width, PlaybackLayoutData.DockableSize.Height);
            }
            Misc.ShowModeless(this);
        }

        /// <summary>
        /// Opens the playback window, sets its playback mode based on isDockable and enableAppearanceHunt,
        /// shows the indicated incident, and displays the window.
        /// </summary>
        public void Open(UIIncident incident, bool isDockable, bool enableAppearanceHunt)
        {
            // Needs a hosted panel; after RemovePlaybackPanel this returns silently.
            if (_playbackPanel == null) return;
            _playbackPanel.IsDockable = isDockable;
            _playbackPanel.EnableAppearanceHunt = enableAppearanceHunt;
            // The window is shown before the incident loads, then the holder is sized to
            // LayoutRoot's current actual size.
            Misc.ShowModeless(this);

            if (incident != null)
            {
                _playbackPanel.ShowIncident(incident);
            }
            updatePlaybackSizeForNewStream();
        }

        /// <summary>
        /// Opens the playback window as a non-dockable window without appearance hunt,
        /// shows the indicated training incident, and displays the window.
        /// </summary>
        public void Open(UITrainingIncident incident)
        {
            if (_playbackPanel == null) return;
            // Training incidents always open non-dockable and without appearance hunt.
            _playbackPanel.IsDockable = false;
            _playbackPanel.EnableAppearanceHunt = false;
            Misc.ShowModeless(this);

            if (incident != null)
            {
                _playbackPanel.ShowTrainingIncident(incident);
            }
            updatePlaybackSizeForNewStream();
        }

        /// <summary>
        /// Opens the playback window, sets its playback mode based on enableAppearanceHunt,
        /// opens the indicated movie, and displays the window.
        /// </summary>
        public void OpenWithHistoricalStream(Movie movie, bool enableAppearanceHunt)
        {
            if (_playbackPanel == null || movie == null) return;
            _playbackPanel.IsDockable = false;
            _playbackPanel.EnableAppearanceHunt = enableAppearanceHunt;

            // The window is shown only when ShowMovie returns true; otherwise it is left as it
            // was, although the dockable and hunt settings have already been changed.
            if (_playbackPanel.ShowMovie(movie, enableAppearanceHunt))
            {
                Misc.ShowModeless(this);
                updatePlaybackSizeForNewStream();
            }
        }

        /// <summary>
        /// Opens the playback window for a saved clip.
        /// </summary>
        /// <param name="clip">the saved clip to show</param>
        public void OpenSavedClip(string clip)
        {
            // A null or empty clip string is ignored.
            if (_playbackPanel == null || clip == null || clip == "")
            {
                return;
            }

            _playbackPanel.IsDockable = false;
            _playbackPanel.ShowClip(clip);
            Misc.ShowModeless(this);
            updatePlaybackSizeForNewStream();
        }

        /// <summary>
        /// Remove the PlaybackPanel from the playback window
        /// </summary>
        /// <returns>the removed PlaybackPanel</returns>
        public PlaybackPanel RemovePlaybackPanel()
        {
            // Returns the previous panel, or null if there was none. The panel is not cleaned up
            // here; the caller decides its fate.
            PlaybackPanel playbackPanel = _playbackPanel;
            if (_playbackPanel != null)
            {
                unsubscribeFromPlaybackPanelEvents();
                xPlaybackPanelHolder.Children.Remove(_playbackPanel);
                _playbackPanel = null;
            }
            return playbackPanel;
        }
        
        /// <summary>
        /// Maximizing acts only when the window is not already maximized. It saves the location
        /// unless usedMaximizedOnly is set, stores the style, removes chrome and resizing, switches
        /// to manual sizing and maximizes. Any other state restores the stored style, resizing and
        /// size-to-content, then re-lays out the panel, even if the window is already in that
        /// state.
        /// </summary>
        public void SetWindowState(WindowState state, bool usedMaximizedOnly)
        {
            if (state == WindowState.Maximized)
            {
                if (state != WindowState)
                {
                    this._usedMaximizedOnly = usedMaximizedOnly;
                    if (!this._usedMaximizedOnly)
                    {
                        // The position is recorded before maximizing, so the saved value is the
                        // floating position and not the maximized coordinates.
                        refreshLayoutData();
                    }
                    _windowStyle = WindowStyle;
                    WindowStyle = WindowStyle.None;
                    ResizeMode = ResizeMode.NoResize;
                    SizeToContent = SizeToContent.Manual;
                    // Removing before adding keeps exactly one subscription when this runs
                    // repeatedly.
                    LayoutRoot.SizeChanged -= on_LayoutRootSizeChanged;
                    LayoutRoot.SizeChanged += on_LayoutRootSizeChanged;
                    WindowState = state;
                    
                }
            }
            else
            {
                WindowStyle = _windowStyle;
                ResizeMode = ResizeMode.CanResize;
                SizeToContent = SizeToContent.WidthAndHeight;
                WindowState = state;
                if (_playbackPanel != null)
                {
                    _playbackPanel.InitLayout();
                }
            }
        }

        /// <summary>
        /// Updates the property on the PlaybackLayoutData, to be saved, regardless of what happens to
        /// us since the last save point.
        /// </summary>
        private void refreshLayoutData()
        {
            // Reads _playbackPanel without a null check, so callers need a hosted panel.
            PlaybackLayoutData PlaybackLayoutData = PlaybackLayoutData.GetInstance();

            // Dockable and floating positions are stored separately, so each mode reopens where it
            // last was.
            if (_playbackPanel.IsDockable)
            {
                PlaybackLayoutData.DockableWindowLocation = new Point(Left, Top);
            }

            else
            {
                PlaybackLayoutData.PlaybackWindowLocation = new Point(Left, Top);
            }
        }

        /// <summary>
        /// Subscribes to PlaybackPanel specific events
        /// </summary>
        private void subscribeToPlaybackPanelEvents()
        {
            if (_playbackPanel == null) return;
            // Unsubscribing first makes repeated calls harmless, for example the constructor
            // followed by Open with the same panel.
            unsubscribeFromPlaybackPanelEvents();
            _playbackPanel.EventPlaybackPanelDocked += on_PlaybackPanelDocked;
            _playbackPanel.EventShowLiveVideoChanged += on_EventShowLiveVideoChanged;
            _playbackPanel.EventChangePanelState += on_EventChangePlaybackPanelState;
            _playbackPanel.EventLiveVideoFullScreen += on_EventLiveVideoFullScreen;
        }

        private void unsubscribeFromPlaybackPanelEvents()
        {
            if (_playbackPanel == null) return;
            _playbackPanel.EventPlaybackPanelDocked -= on_PlaybackPanelDocked;
            _playbackPanel.EventShowLiveVideoChanged -= on_EventShowLiveVideoChanged;
            _playbackPanel.EventChangePanelState -= on_EventChangePlaybackPanelState;
            _playbackPanel.EventLiveVideoFullScreen -= on_EventLiveVideoFullScreen;
        }

        private void updatePlaybackSizeForNewStream()
        {
            // Uses LayoutRoot's current actual size. MaxHeight caps the panel at that height;
            // _playbackPanel must be non-null, which every caller checks.
            xPlaybackPanelHolder.Height = LayoutRoot.ActualHeight;
            _playbackPanel.MaxHeight = LayoutRoot.ActualHeight;
            xPlaybackPanelHolder.Width = LayoutRoot.ActualWidth;
        }

        /// <summary>
        /// Limits the maximum width of the PlaybackWindow to the width of the monitor it is on.
        /// </summary>
        private void limitWindowWidth()
        {
            // Only a normal window is limited; maximized and minimized windows are left alone.
            if (WindowState != WindowState.Normal)
            {
                return;
            }
            // Converts to an integer System.Drawing rectangle to compare against Screen.Bounds.
            // The loop keeps the last intersecting screen and stops at the first one that contains
            // the window's centre. Example: screens 1920 and 1280 wide and a window spanning x
            // 1800–2400 with its centre at 2100. The first screen intersects without holding the
            // centre, the second holds it and breaks the loop, so MaxWidth becomes 1280.
            Rect windowRect = Win32.GetWindowRect(this);
            System.Drawing.Rectangle r = new System.Drawing.Rectangle((int)windowRect.Left, (int)windowRect.Top, (int)windowRect.Width, (int)windowRect.Height);
            System.Drawing.Point windowCenterPoint = new System.Drawing.Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);
            Screen[] screens = Screen.AllScreens;

            double totalWidth = 0;
            Screen activeMonitor = null;
            foreach (Screen screen in screens)
            {
                if (r.IntersectsWith(screen.Bounds))
                {
                    activeMonitor = screen;
                    if (screen.Bounds.Contains(windowCenterPoint))
                    {
                        break;
                    }
                }
                else
                {
                    totalWidth += screen.Bounds.Width;
                }
            }
            // If no screen intersects the window, MaxWidth stays unchanged.
            if (activeMonitor != null)
            {
                this.MaxWidth = activeMonitor.Bounds.Width;
            }
        }

        private void on_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the primary screen's height is considered. Example: with a height of 1080 and a
            // window 1070 high, 1070+30 exceeds 1080, so the height becomes 1050.
            var height = SystemParameters.PrimaryScreenHeight;
            var calculatedHeight = height;
            var buffer = 30;

            if ((this.Height + buffer) > calculatedHeight)
            {
                this.Height = calculatedHeight - buffer;
            }

            MiscUtils.EnsureWindowOnVisibleScreen(this, this.Width, this.Height);
            Misc.SuppressSecondClick(this);
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_playbackPanel == null) return;        

            if (IsVisible)
            {
                // Runs on every show. A maximized-only window goes straight to maximized;
                // otherwise the holder size and window position come from the saved layout for the
                // panel's mode.
                Win32.SetWindowWithoutMinimizeOrMaximize(this);
                if (this._usedMaximizedOnly)
                {
                    SetWindowState(WindowState.Maximized, this._usedMaximizedOnly);
                }
                else
                {
                    PlaybackLayoutData PlaybackLayoutData = PlaybackLayoutData.GetInstance();

                    if (_playbackPanel.IsDockable)
                    {
                        xPlaybackPanelHolder.Width = PlaybackLayoutData.DockableSize.Width;
                        xPlaybackPanelHolder.Height = PlaybackLayoutData.DockableSize.Height;
                    }
                    else
                    {
                        xPlaybackPanelHolder.Width = PlaybackLayoutData.PlaybackSize.Width;
                        xPlaybackPanelHolder.Height = PlaybackLayoutData.PlaybackSize.Height;
                    }

                    // Minimums are reset on each show, so a previous wider value does not carry
                    // over.
                    MinHeight = MIN_HEIGHT;
                    MinWidth = MIN_WIDTH_NO_LIVEVIDEO;
                    if (_playbackPanel.IsDockable)
                    {
                        Left = PlaybackLayoutData.DockableWindowLocation.X;
                        Top = PlaybackLayoutData.DockableWindowLocation.Y;

                        if (_playbackPanel.ShowLiveVideo)
                        {
                            MinWidth = MIN_WIDTH_WITH_LIVEVIDEO;
                        }
                    }
                    else
                    {
                        Left = PlaybackLayoutData.PlaybackWindowLocation.X;
                        Top = PlaybackLayoutData.PlaybackWindowLocation.Y;
                        // Only floating mode gets the on-screen check here, using the saved
                        // floating size.
                        MiscUtils.EnsureWindowOnVisibleScreen(this, PlaybackLayoutData.PlaybackSize.Width, PlaybackLayoutData.PlaybackSize.Height);
                    }
                    _playbackPanel.InitFloatingLayout();
                }
            }
        }

        private void on_ContentRendered(object sender, EventArgs e)
        {
            if (_playbackPanel == null) return;        
            // The size handler is attached only while visible, and it is removed first so at most
            // one subscription exists.
            LayoutRoot.SizeChanged -= on_LayoutRootSizeChanged;
            if (IsVisible)
            {
                LayoutRoot.SizeChanged += on_LayoutRootSizeChanged;
            }

            // The location handler is always attached; every move saves the position through
            // refreshLayoutData.
            LocationChanged -= on_LocationChanged;
            LocationChanged += on_LocationChanged;

            try
            {
                // Reactivates the main application window after 300 ms; the catch covers only
                // exceptions from this scheduling call and logs them.
                MiscUtils.DoAfterMilliseconds(300, delegate { MiscUtils.ApplicationWindow.Activate(); });
            }
            catch
            {
                Logger.GetInstance().WriteError("Could not activate MainWindow after rendering PlaybackWindow");
            }
        }

#pragma warning disable 168
        /// <summary>
        /// Recomputes the minimum sizes, sizes the holder and caps the panel height to LayoutRoot's
        /// new size, then limits the width to the current monitor.
        /// </summary>
        private void on_LayoutRootSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_playbackPanel == null) return;
            MinHeight = MIN_HEIGHT;
            MinWidth = MIN_WIDTH_NO_LIVEVIDEO;
            if (_playbackPanel.ShowLiveVideo)
            {
                MinWidth = MIN_WIDTH_WITH_LIVEVIDEO;
            }
            xPlaybackPanelHolder.Height = e.NewSize.Height;
            _playbackPanel.MaxHeight = e.NewSize.Height;
            xPlaybackPanelHolder.Width = e.NewSize.Width;
            limitWindowWidth();
        }
#pragma warning restore 168

        private void on_LocationChanged(object sender, EventArgs e)
        {
            // A move may change monitors, so the width limit is recomputed before the position is
            // saved.
            limitWindowWidth();
            refreshLayoutData();
        }

        private void on_EventShowLiveVideoChanged()
        {
            if (_playbackPanel == null) return;
            // Pins LayoutRoot to the holder width, then after 500 ms clears it (NaN means auto),
            // returns to size-to-content and stretch, and reactivates the main window so the
            // window re-fits its new content.
            refreshLayoutData();
            LayoutRoot.Width = xPlaybackPanelHolder.Width;
            MiscUtils.DoAfterMilliseconds(500, delegate
                                                 {
                                                     LayoutRoot.Width = double.NaN;
                                                     SizeToContent = SizeToContent.WidthAndHeight;
                                                     LayoutRoot.HorizontalAlignment = HorizontalAlignment.Stretch;
                                                     MiscUtils.ApplicationWindow.Activate();
                                                 });
        }

        /// <summary>
        /// Detaches the panel without cleaning it up, closes the window with on_Closing unhooked so
        /// its save and Cleanup do not run, and clears _me.
        /// </summary>
        private void on_PlaybackPanelDocked()
        {
            // Make sure our location data is current before we're closed
            if (_playbackPanel != null && !_usedMaximizedOnly)
            {
                refreshLayoutData();
            }

            unsubscribeFromPlaybackPanelEvents();

            // Remove the playback panel before closing the window
            RemovePlaybackPanel();
            Closing -= on_Closing;        // "unsubscribe"
            Close();
            _me = null;
        }

        /// <summary>
        /// Closing in the normal state saves the location and panel layout and cleans up the panel;
        /// in any other state none of that happens. _me is cleared so GetInstance creates a new
        /// window.
        /// </summary>
        private void on_Closing(object sender, CancelEventArgs e)
        {
            if (_playbackPanel != null && (WindowState == WindowState.Normal))
            {
                refreshLayoutData();
                _playbackPanel.SaveLayoutData();
                _playbackPanel.Cleanup();
            }
            unsubscribeFromPlaybackPanelEvents();
            _me = null;
        }

        private void on_EventChangePlaybackPanelState(WindowState state)
        {
            if (_playbackPanel == null) return;

            // A request for maximize, or any request on a window not opened maximized-only, is
            // applied directly. Otherwise the panel is docked back: it is captured first because
            // on_PlaybackPanelDocked clears _playbackPanel, and the broadcast needs it.
            if ((!_usedMaximizedOnly) || (state == WindowState.Maximized))
            {
                SetWindowState(state, this._usedMaximizedOnly);
                if (state != WindowState.Maximized)
                {
                    // Reapplied after restoring, since SetWindowState has put the previous style
                    // back.
                    Win32.SetWindowWithoutMinimizeOrMaximize(this);
                }
            }
            else
            {
                PlaybackPanel playbackPanel = _playbackPanel;
                on_PlaybackPanelDocked();
                EventBroadcaster.FireEventPlaybackPanelDockedChanged(playbackPanel);
            }
        }

        private void on_EventLiveVideoFullScreen()
        {
            // Hidden until LiveVideoFullScreen closes; the closing handler is added for each event
            // and removes itself.
            Visibility = Visibility.Hidden;
            LiveVideoFullScreen.GetInstance().Closing += on_LiveVideoFullScreenClosing;
        }

        private void on_LiveVideoFullScreenClosing(object sender, CancelEventArgs e)
        {
            LiveVideoFullScreen.GetInstance().Closing -= on_LiveVideoFullScreenClosing;
            (this).IsVisibleChanged -= on_IsVisibleChanged;
            this.Visibility = Visibility.Visible;
            Win32.SetWindowWithoutMinimizeOrMaximize(this);
            this.IsVisibleChanged += on_IsVisibleChanged;
        }

        /// <summary>
        /// Handle key presses
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">Key Event Args</param>
        private void on_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a plain Escape with no modifiers acts, and only on a maximized window, by
            // delegating to the panel's ForceRestoreDown.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    Logger.GetInstance().WriteAction("Escape Key pressed");
                    if (_playbackPanel != null && WindowState == WindowState.Maximized)
                    {
                        Logger.GetInstance().WriteAction("Playback window shall be restored down.");
                        _playbackPanel.ForceRestoreDown();
                    }
                }
            }
        }
    }
}
