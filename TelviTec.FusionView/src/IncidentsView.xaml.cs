/*
 * Runs an alarm list screen with a playback panel that can be docked below the list or shown in a
 * separate PlaybackWindow. The constructor wires list, splitter, broadcaster and singleton events.
 * Selection changes enable Acknowledge and Review, and Review or a double-click sends an incident
 * either to the docked panel or to the window, depending on PlaybackLayoutData. LayoutRoot row 0
 * sits on top, row 1 holds the list and row 2 holds the panel holder; opening and closing animate
 * row 2 through timer steps that share the animation fields, and _playbackPanelOpen decides how
 * the final step ends. Refresh builds a search over eligible cameras, starts it on a worker thread
 * and mirrors SearchManager progress into xProgress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    public partial class IncidentsView
    {
        #region FIELDS

        /// <summary>
        /// Each animation lasts 200 ms split into 10 steps, so animateHeight schedules a step every
        /// 200 / 10 = 20 ms by integer division.
        /// </summary>
        private const int OPENNING_DURATION_IN_MILLISECONDS = 200;
        private const int CLOSING_DURATION_IN_MILLISECONDS = 200;
        private const int ANIMATION_STEPS_NUMBER = 10;

        private SearchManager _sm;
        private Logger _log;

        /// <summary>
        /// Set true when an incident is shown or the panel is docked in; set false after a close or
        /// an undock. doAnimation reads it at its final step to choose between collapsing the panel
        /// and re-enabling the splitter.
        /// </summary>
        private bool _playbackPanelOpen;
        private PlaybackPanel _playbackPanel;

        /// <summary>
        /// Shared by every doAnimation callback. animateHeight overwrites all four fields, so a
        /// step already scheduled by an earlier animation reads the new values.
        /// </summary>
        private double _fromHeight;
        private double _toHeight;
        private int _animationInterval;
        private int _animationCounter;

        #endregion

        #region INIT

        public IncidentsView()
        {
            // In mini view the constructor returns before InitializeComponent, so no controls
            // exist, no handlers are attached and _sm, _log and _playbackPanel stay null.
            if (DebugIni.MiniView)
                return;

            InitializeComponent();

            _optimumWidth = 884;
            // The panel declared in XAML becomes the initial panel and stays collapsed until an
            // incident is shown.
            _playbackPanel = xPlaybackPanel;
            _playbackPanel.Collapse();

            // Events
            xIncidentsList.incidentList.SelectedItemsChanged += on_SelectedIncidentsChanged;
            // Acknowledgement results drive xAckProgress, and a double-click goes straight to
            // showIncident, as the Review button does.
            xIncidentsList.EventIncidentAcknowledged += on_EventIncidentAcknowledged;
            xIncidentsList.EventIncidentDoubleClicked += showIncident;
            // Only drag start is hooked here; list size tracking is attached at drag start and
            // removed on mouse-up.
            xHorizontalSplitter.DragStarted += xHorizontalSplitter_DragStarted;

            // Docking changes re-route the panel, cleanup requests and main window closing save
            // the panel layout, and channel discovery on video servers extends the camera
            // selection.
            EventBroadcaster.EventPlaybackPanelDockedChanged += on_PlaybackPanelDockedChanged;
            SecurityManager.GetInstance().EventRequestCleanup += on_EventRequestCleanup;
            MiscUtils.ApplicationWindow.Closing += on_MainWindowClosing;
            UICamera.EventVideoServerChannelsHatched += on_EventVideoServerChannelsHatched;

            _sm = SearchManager.GetInstance();
            _log = Logger.GetInstance();
        }

        private void on_MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the master process saves the playback layout on close, through the same path as
            // a cleanup request.
            if (MiscUtils.IsMasterProcess)
                on_EventRequestCleanup();
        }

        #endregion

        #region LAYOUTROOT

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
            // After the base handler runs, the list is refreshed with the view's _selectedCameras
            // collection.
            xIncidentsList.OnCamerasSelected(_selectedCameras);
        }

        public void AdjustControls()
        {
            // Height left under row 0 is shared by rows 1 and 2; Max with 0 keeps it non-negative
            // when row 0 reports more than the root.
            double freeHeight = Math.Max(LayoutRoot.ActualHeight - LayoutRoot.RowDefinitions[0].ActualHeight, 0);

            // adjust playbackpanel holder height.
            double playbackpanelHolderHeight = LayoutRoot.RowDefinitions[2].ActualHeight;

            // Clamps row 2 to min(free, MaxHeight). Example: free 600, row 2 at 500 and MaxHeight
            // 400 gives row 2 = 400 and the list 600 - 400 = 200.
            if (playbackpanelHolderHeight > freeHeight ||
                playbackpanelHolderHeight > _playbackPanel.MaxHeight)
            {
                playbackpanelHolderHeight = Math.Min(freeHeight, _playbackPanel.MaxHeight);
                // Star units with pixel-sized values make rows 1 and 2 split space in proportion,
                // which equals these pixel heights when the two add up to the free height.
                LayoutRoot.RowDefinitions[2].Height = new GridLength(playbackpanelHolderHeight, GridUnitType.Star);
            }

            // An open panel below its maximum is counted at min(free, MaxHeight) only in the local
            // value, so the list row shrinks while row 2 itself is not written here.
            if (_playbackPanelOpen && playbackpanelHolderHeight < _playbackPanel.MaxHeight)
                playbackpanelHolderHeight = Math.Min(freeHeight, _playbackPanel.MaxHeight);

            double incidentListHeight = Math.Max(0, freeHeight - playbackpanelHolderHeight);
            LayoutRoot.RowDefinitions[1].Height = new GridLength(incidentListHeight, GridUnitType.Star);
        }

        /// <summary>
        /// Removes itself from LayoutRoot.SizeChanged on its first call, so it acts at most once
        /// per subscription and makes no other change.
        /// </summary>
        private void doInitialAdjustments(object sender, SizeChangedEventArgs e)
        {
            // after the first run, unsubscribe from the event.
            LayoutRoot.SizeChanged -= doInitialAdjustments;
        }

        #endregion

        #region VIDEO PLAYER

        public void PauseArchiveVideo()
        {
            if (_playbackPanel != null)
                _playbackPanel.PauseArchiveVideo();
        }

        /// <summary>
        /// A null panel is ignored. Otherwise the current panel is detached and cleaned up unless
        /// it is the same instance being re-inserted, which keeps its state; the new one is added,
        /// parented, marked dockable and docked, subscribed and laid out.
        /// </summary>
        private void implantPlaybackPanel(PlaybackPanel panel)
        {
            if (panel != null)
            {
                // if we have dockable panel already, dispose of it first
                var prevPanel = removePlaybackPanel();
                if (prevPanel != panel)
                    prevPanel.Cleanup();

                // add the new one to the tree and set as parent
                xPlaybackPanelHolder.Children.Add(panel);
                panel.SetParent(xPlaybackPanelHolder);
                _playbackPanel = panel;

                _playbackPanel.IsDockable = true;
                _playbackPanel.IsDocked = true;
                // Must follow the assignment to _playbackPanel, because subscription works on the
                // field, not on the parameter.
                subscribeToPlaybackPanelEvents();
                _playbackPanel.InitLayout();
            }
        }

        /// <summary>
        /// Returns the previous panel, or null if there was none. Handlers are removed before the
        /// field is cleared, because unsubscribing also works on the field.
        /// </summary>
        private PlaybackPanel removePlaybackPanel()
        {
            PlaybackPanel panelToBeRemoved = _playbackPanel;

            if (_playbackPanel != null)
            {
                // remove the existing one from the tree
                xPlaybackPanelHolder.Children.Remove(_playbackPanel);
                unsubscribeFromPlaybackPanelEvents();
                _playbackPanel = null;
            }

            return panelToBeRemoved;
        }

        private void subscribeToPlaybackPanelEvents()
        {
            if (_playbackPanel != null)
            {
                // Removing first means repeated calls, such as on every visibility change, never
                // attach a handler twice; removing a handler that is not attached does nothing.
                unsubscribeFromPlaybackPanelEvents();
                _playbackPanel.EventClosePanel += on_closePlaybackPanel;
                _playbackPanel.EventChangePanelState += on_EventChangePlaybackPanelState;
            }
        }

        private void unsubscribeFromPlaybackPanelEvents()
        {
            if (_playbackPanel != null)
            {
                _playbackPanel.EventClosePanel -= on_closePlaybackPanel;
                _playbackPanel.EventChangePanelState -= on_EventChangePlaybackPanelState;
            }
        }

        /// <summary>
        /// Handlers are always dropped first. On becoming visible the view logs, refreshes panel
        /// controls, recomputes button states and reattaches only if the panel is docked, so an
        /// undocked panel's close and state events do not reach this view. The panel is told of the
        /// new visibility in both cases.
        /// </summary>
        private void onIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_playbackPanel == null)
                return;

            unsubscribeFromPlaybackPanelEvents();
            
            if (IsVisible)
            {
                _log.WriteAction("Switched to Alarm View.");
                _playbackPanel.UpdateControls();
                on_SelectedIncidentsChanged();
                if (_playbackPanel != null && _playbackPanel.IsDocked)
                    subscribeToPlaybackPanelEvents();
            }

            _playbackPanel.HandleParentIsVisibleChanged(IsVisible);        
        }

        /// <summary>
        /// Grows row 2 from its current actual height to min(free, MaxHeight); for example 30 to
        /// 400 when free is 700 and MaxHeight is 400.
        /// </summary>
        private void smoothOpen()
        {
            if (_playbackPanel == null)
                return;

            double freeHeight = LayoutRoot.ActualHeight - LayoutRoot.RowDefinitions[0].ActualHeight;
            double panelHolderHeight = LayoutRoot.RowDefinitions[2].ActualHeight;
            double optimumPanelholderHeight = Math.Min(freeHeight, _playbackPanel.MaxHeight);

            animateHeight(panelHolderHeight, optimumPanelholderHeight, OPENNING_DURATION_IN_MILLISECONDS);
        }

        /// <summary>
        /// Shrinks row 2 from its set height to the panel's MinHeight. The splitter is hidden and
        /// the holder size handler is detached at once, so the shrinking heights are not forwarded
        /// to the panel.
        /// </summary>
        private void smoothClose()
        {
            if (_playbackPanel == null)
                return;

            double freeHeight = LayoutRoot.ActualHeight;
            double topRowHeight = LayoutRoot.RowDefinitions[0].ActualHeight;
            double currentHeight = LayoutRoot.RowDefinitions[2].Height.Value;

            animateHeight(currentHeight, _playbackPanel.MinHeight, CLOSING_DURATION_IN_MILLISECONDS);
            xHorizontalSplitter.Visibility = Visibility.Hidden;
            xPlaybackPanelHolder.SizeChanged -= _playbackPanel.On_SizeChanged;
        }

        private void animateHeight(double fromHeight, double toHeight, int milliseconds)
        {
            _log.WriteVerbose("animateHeight from {0} to {1}", fromHeight, toHeight);
            // Negative heights are clamped to 0. The counter restarts and the first step runs
            // after one interval.
            _fromHeight = Math.Max(0, fromHeight);
            _toHeight = Math.Max(0, toHeight);
            _animationInterval = milliseconds / ANIMATION_STEPS_NUMBER;
            _animationCounter = 0;

            MiscUtils.DoAfterMilliseconds(_animationInterval, doAnimation);
        }

        /// <summary>
        /// Each call advances the counter and sets row 2 to from + (to - from) / 10 * counter,
        /// giving the list the rest. Example from 30 to 400: step 1 is 67, step 5 is 215, step 10
        /// is 400. The call after step 10 takes the end branch, so a full animation is 11
        /// callbacks.
        /// </summary>
        private void doAnimation()
        {
            if (_playbackPanel == null)
                return;

            _log.WriteVerbose("doAnimation: _animationCounter: {0}", _animationCounter);
            if (_animationCounter >= ANIMATION_STEPS_NUMBER) // end animation
            {
                if (!_playbackPanelOpen)
                {
                    // The close path ends by collapsing the panel; no further step is scheduled.
                    _playbackPanel.Collapse();
                    return;
                }
                else
                {
                    xHorizontalSplitter.Visibility = Visibility.Visible;
                    // Remove-then-add keeps exactly one size handler attached once the open
                    // animation has finished.
                    xPlaybackPanelHolder.SizeChanged -= _playbackPanel.On_SizeChanged;
                    xPlaybackPanelHolder.SizeChanged += _playbackPanel.On_SizeChanged;
                    return;
                }
            }
            else
            {
                _animationCounter++;
            }

            double currentHeight = _fromHeight + ((_toHeight - _fromHeight) / ANIMATION_STEPS_NUMBER * _animationCounter);
            LayoutRoot.RowDefinitions[2].Height = new GridLength(Math.Max(0, currentHeight), GridUnitType.Star);

            // Holds the height below row 0, which the list row receives minus the panel row's
            // current height.
            double topRowHeight = LayoutRoot.ActualHeight - LayoutRoot.RowDefinitions[0].ActualHeight;

            LayoutRoot.RowDefinitions[1].Height = new GridLength(Math.Max(0, topRowHeight - currentHeight), GridUnitType.Star);
            _log.WriteVerbose("_targetContainer.RowDefinitions[1].Height = {0}", LayoutRoot.RowDefinitions[1].Height.Value);

            // The counter is at most 10 here, so another call is scheduled and that call reaches
            // the end branch.
            if (_animationCounter <= ANIMATION_STEPS_NUMBER)
                MiscUtils.DoAfterMilliseconds(_animationInterval, doAnimation);
        }

        #endregion

        #region SEARCH OPERATIONS

        /// <summary>
        /// Checks that no search is running and that cameras are selected, filters those cameras,
        /// asks for confirmation if needed, reads the period, then starts the search off the UI
        /// thread.
        /// </summary>
        private void xRefresh_Click(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Refresh Alarms button clicked");

            // verify that refresh is applicable
            if (_sm.InProgress)
            {
                CyvitixMessageBox.Show("SearchInProgressWarning");
                return;
            }

            if (xIncidentsList.SelectedCameras.Count == 0)
            {
                Logger.Fail("No selected cameras");
                return;
            }

            var cameras = new List<UICamera>();
            bool eventLogonAlertAcknowledged = false;
            // Null cameras, cameras not monitoring alarms, cameras not logged in and video servers
            // are skipped. Video servers are covered by their channels, which
            // on_EventVideoServerChannelsHatched adds to the selection.
            foreach (UICamera camera in xIncidentsList.SelectedCameras)
            {
                if (camera == null)
                {
                    Logger.Fail("Null camera in xIncidentsList.SelectedCameras");
                    continue;
                }

                if (!camera.IsMonitoringAlarms)
                {
                    if (camera.IsEnabled)
                    {
                        // An enabled camera that is not monitoring alarms triggers a confirmation
                        // prompt before the search.
                        eventLogonAlertAcknowledged = true;
                        _log.WriteInfo("Refreshing alarms: Camera: {0} is enabled but is not monitoring alarms. Ignoring", camera.Name);
                    }
                    continue;
                }

                if (!camera.IsLoggedIn)
                {
                    _log.WriteInfo("Refreshing alarms: Camera: {0} is not logged in. Ignoring", camera.Name);
                    continue;
                }

                if (camera.IsVideoServer)
                {
                    // don't search server; add its channels instead
                    continue;
                }

                cameras.Add(camera);
            }

            // A No answer cancels the refresh. The prompt comes before the check for an empty
            // camera list, so it can appear even when nothing would be searched.
            if (eventLogonAlertAcknowledged && MessageBoxResult.Yes != CyvitixMessageBox.ShowWarningQuestion("RefreshAlarmsWarning"))
            {
                return;
            }

            if (cameras.Count == 0)
            {
                _log.WriteInfo("Refreshing alarms: All selected cameras are either not logged in or disabled.");
                return;
            }

            // get time interval
            int timeInterval = 0;
            // The period comes from the Tag text of the selected item; no selection, or a tag that
            // yields 0, ends the refresh.
            var item = xRefreshPeriod.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                MiscUtils.ConvertTextToInt32(item.Tag as string, out timeInterval);
                if (timeInterval == 0)
                {
                    Logger.Fail("Refresh period is 0");
                    return;
                }
            }
            else
            {
                Logger.Fail("Refresh period is not selected");
                return;
            }

            _log.WriteInfo("SEARCH FOR Incidents");
            _log.WriteInfo("  SearchTimeInterval: {0}", timeInterval.ToString());
            var query = new UISearchCriteria();
            query.Initialize();
            query.SetTimeInterval(timeInterval);
            foreach (UICamera camera in cameras)
            {
                _log.WriteInfo("  Camera: {0}", camera.Name);
                query.AddCamera(camera);
            }

            // see search progress
            _sm.EventSearchProgress += on_EventSearchProgress;

            CyvitixError err = null;
            bool ok = false;
            // The start call runs with a 60000 ms limit at BelowNormal priority. In the completion
            // callback an exception or a returned error forces ok to false, and only success swaps
            // Refresh for Cancel and shows progress at 5.
            MiscUtils.DoThread("StartSearchToRefreshAlarms", 60000, // shouldn't take more than 1 min to start search!
                () => { ok = _sm.StartIncidentSearch(true, query, out err, 0); },
                (ex) =>
                    {
                        if (ex != null || err != null)
                            ok = false;
                        if (ok)
                        {
                            xRefresh.Visibility = Visibility.Collapsed;
                            xCancel.Visibility = Visibility.Visible;

                            // progress circle
                            xProgress.Visibility = Visibility.Visible;
                            xProgress.Value = 5;
                        }
                    }, ThreadPriority.BelowNormal);            
        }

        private void xCancel_Click(object sender, RoutedEventArgs e)
        {
            // Buttons and progress are restored at once, without waiting for a progress event.
            _sm.StopSearch();

            xCancel.Visibility = Visibility.Collapsed;
            xRefresh.Visibility = Visibility.Visible;
            xProgress.Visibility = Visibility.Hidden;
        }

        private void on_EventSearchProgress(int percentCompleted)
        {
            // Maps 0 to 100 percent onto 5 to 100, keeping the 5 shown at start; 50 percent gives
            // 5 + 47.5 = 52.5.
            xProgress.Value = 5 + 0.95 * percentCompleted;

            if (percentCompleted == 100)
            {
                _sm.EventSearchProgress -= on_EventSearchProgress;
                
                // The full circle stays visible for one second before the buttons are restored.
                MiscUtils.DoAfterMilliseconds(1000, () =>
                    {
                        xCancel.Visibility = Visibility.Collapsed;
                        xRefresh.Visibility = Visibility.Visible;
                        xProgress.Visibility = Visibility.Hidden;
                    });
            }
        }

        #endregion

        #region ACKNOWLEDGE

        private void hideAcknowledgedAlarmsChanged(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as CheckBox;
            if (chkBox != null)
                xIncidentsList.ShowAcknowledgedAlarms(chkBox.IsChecked != true);
        }

        private void hideInactiveAlarmsChanged(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as CheckBox;
            if (chkBox != null)
                xIncidentsList.ShowInactiveAlarms(chkBox.IsChecked != true);
        }

        /// <summary>
        /// Acknowledge is reset to disabled only when no acknowledgement is in progress; during one
        /// it keeps its state. Review needs exactly one selected incident. Acknowledge is enabled
        /// if any selected incident is acknowledgeable, has a camera, and the user has both
        /// historic video and acknowledge rights on its first camera.
        /// </summary>
        private void on_SelectedIncidentsChanged()
        {
            if (xAckProgress.Visibility == Visibility.Hidden)
                xAcknowledge.IsEnabled = false;
            xReview.IsEnabled = true;

            // user has not selected any incident
            if (xIncidentsList.SelectedUIIncidents.Count == 0)
            {
                xReview.IsEnabled = false;
                return;
            }

            // user has selected more than one incident
            if (xIncidentsList.SelectedUIIncidents.Count > 1)
                xReview.IsEnabled = false;

            SecurityManager sm = SecurityManager.GetInstance();

            foreach (UIIncident uiIncident in xIncidentsList.SelectedUIIncidents)
            {
              if (uiIncident.IsAcknowledgeable && uiIncident.CameraIDs.Length > 0 &&
                  sm.IsAllowed(ServerUserGroupData.RIGHTS_VIEW_HISTORIC_VIDEO,  uiIncident.CameraIDs[0]) &&
                  sm.IsAllowed(ServerUserGroupData.RIGHTS_ACK_ALARM, uiIncident.CameraIDs[0]))
              {
                xAcknowledge.IsEnabled = true;
                break;
              }
            }
        }

        private void xAcknowledge_Click(object sender, RoutedEventArgs e)
        {
            // The returned count of incidents sent becomes the progress maximum; a count of 0
            // shows nothing.
            xAckProgress.Maximum = xIncidentsList.AcknowledgeSelectedIncidents();
            if (xAckProgress.Maximum > 0)
            {
                xAckProgress.Value = 0;
                xAckProgress.Visibility = Visibility.Visible;
                // The button ignores clicks until every result has been counted in
                // on_EventIncidentAcknowledged.
                xAcknowledge.IsHitTestVisible = false; // disallow clicking, but keep looking the same
            }
        }

        private void on_EventIncidentAcknowledged(ServerViqID id, CyvitixError err)
        {
            // Successes and errors both count, so the bar reaches its maximum once every sent
            // incident has reported.
            xAckProgress.Value += 1;

            if (xAckProgress.Value == xAckProgress.Maximum)
            {
                const int ERROR_MILLISECONDS = 200;

                // After 200 ms the bar is hidden, clicks are allowed again and the button states
                // are re-evaluated against the current selection.
                MiscUtils.DoAfterMilliseconds(ERROR_MILLISECONDS, () =>
                    {
                        xAckProgress.Visibility = Visibility.Hidden;
                        xAcknowledge.IsHitTestVisible = true;
                        on_SelectedIncidentsChanged();
                    });
            }
        }

        #endregion

        #region REVIEW

        private void showIncident(UIIncident incident)
        {
            if (_playbackPanel == null)
                return;

            var playbackLayoutData = PlaybackLayoutData.GetInstance();
            // With an undocked layout the incident opens in PlaybackWindow, and panel events are
            // detached so its close and state events bypass this view.
            if (!playbackLayoutData.IsDocked)
            {
                unsubscribeFromPlaybackPanelEvents();
                PlaybackWindow.GetInstance().Open(incident, true, false);
                return;
            }

            // A closed docked panel is laid out first, even when the incident turns out to be
            // null.
            if (!_playbackPanelOpen)
                _playbackPanel.InitLayout();

            if (incident == null)
                return;

            _log.WriteInfo("SHOW INCIDENT {0}.  Acknowledged: {1}", incident.ID.ToStringShort(), incident.Acknowledged);

            // if the activity is COUNT_ICDT_ERROR, this is an old error incident.
            // It has incorrect time information, so show a message that suggests you refresh the list.
            const int COUNT_ICDT_ERROR = -100; // from FEATURE_COUNTING.h
            if (incident.Activity == COUNT_ICDT_ERROR)
            {
                CyvitixMessageBox.Show("MayNeedRefreshAlarms"); // let the user know.
                return;
            }

            _playbackPanel.ShowIncident(incident);
            // The panel animates open only on the first show while docked; later shows reuse the
            // open panel.
            if (!_playbackPanelOpen && _playbackPanel.IsDocked)
                smoothOpen();
            _playbackPanelOpen = true;
        }

        private void on_closePlaybackPanel()
        {
            // The animation starts before the flag is cleared, but its final step runs on a later
            // timer callback, so it sees false and collapses the panel.
            smoothClose();
            _playbackPanelOpen = false;
        }

        private void xReview_Click(object sender, RoutedEventArgs e)
        {
            showIncident(xIncidentsList.SelectedUIIncident);
        }

        #endregion

        #region CAMERA INTERACTION

        /// <summary>
        /// When a selected video server reports its channels, each channel camera not yet selected
        /// is added, and the list is refreshed only if something was added.
        /// </summary>
        private void on_EventVideoServerChannelsHatched(UICamera videoServer)
        {
            if (_selectedCameras.Contains(videoServer))
            {
                bool updated = false;
                foreach (ServerViqID id in videoServer.ChannelIDs)
                {
                    UICamera channel = DataManager.GetInstance().FindCamera(id);

                    if (!_selectedCameras.Contains(channel))
                    {
                        _selectedCameras.Add(channel);
                        updated = true;
                    }
                }

                if (updated)
                    xIncidentsList.OnCamerasSelected(_selectedCameras);
            }
        }

        #endregion

        #region HORIZONTAL SPLITTER

        private void xHorizontalSplitter_DragStarted(object sender, DragStartedEventArgs e)
        {
            // List size is tracked only between drag start and the next left mouse-up on the
            // splitter.
            xHorizontalSplitter.PreviewMouseLeftButtonUp += xHorizontalSplitter_DragEnded;
            xIncidentsList.SizeChanged += xIncidentsList_SizeChanged;
        }

        private void xHorizontalSplitter_DragEnded(object sender, MouseButtonEventArgs e)
        {
            xHorizontalSplitter.PreviewMouseLeftButtonUp -= xHorizontalSplitter_DragEnded;
            xIncidentsList.SizeChanged -= xIncidentsList_SizeChanged;
        }

        /// <summary>
        /// While docked, the panel gets the height below the list with a floor of 350. Example:
        /// available 800 with list 500 leaves 300, so MaxHeight is 350 and row1 gets a fixed 350
        /// pixels; list 300 leaves 500. The holder follows MaxHeight in both cases.
        /// </summary>
        private void xIncidentsList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_playbackPanel == null)
                return;

            double availableHeight = Math.Max(LayoutRoot.ActualHeight - LayoutRoot.RowDefinitions[0].ActualHeight, 0);
            if (_playbackPanel.IsDocked)
            {
                if (availableHeight - e.NewSize.Height < 350)
                {
                    // adjust the playpanelholder and the grid row (row1) that it resides in
                    _playbackPanel.MaxHeight = 350;
                    row1.Height = new GridLength(350);
                }
                else
                {
                    // adjust the playbackpanel holder size
                    _playbackPanel.MaxHeight = availableHeight - e.NewSize.Height;
                }
            }

            xPlaybackPanelHolder.Height = _playbackPanel.MaxHeight;
        }

        #endregion

        #region PLAYBACK PANEL DOCKING

        /// <summary>
        /// An argument that is not a PlaybackPanel is replaced by a new initialized panel.
        /// </summary>
        private void on_PlaybackPanelDockedChanged(UserControl panel)
        {
            // If null, something's wrong. Try to fake it.
            var playbackPanel = panel as PlaybackPanel;
            if (playbackPanel == null)
            {
                Logger.Fail("on_PlaybackPanelDockedChanged: playbackpanel is null");
                playbackPanel = new PlaybackPanel();
                playbackPanel.Initialize();
            }

            var playbackLayoutData = PlaybackLayoutData.GetInstance();
            // With an undocked layout or full screen, the current field panel leaves the holder
            // and its size handler, the rows reset to list 1* and row 2 30 pixels, and the panel
            // opens in PlaybackWindow.
            if (!playbackLayoutData.IsDocked || playbackPanel.IsFullScreen)
            {
                xPlaybackPanelHolder.Children.Remove(_playbackPanel);
                xPlaybackPanelHolder.SizeChanged -= _playbackPanel.On_SizeChanged;             
                LayoutRoot.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                LayoutRoot.RowDefinitions[2].Height = new GridLength(30);
                _playbackPanelOpen = false;
                PlaybackWindow.GetInstance().Open(_playbackPanel);
                return;
            }

            // Otherwise the argument is docked in, marked open, sized from the saved DockableSize,
            // stretched, and the splitter is shown.
            implantPlaybackPanel(playbackPanel);
            _playbackPanelOpen = true;
            xPlaybackPanelHolder.Height = playbackLayoutData.DockableSize.Height;
            _playbackPanel.InitLayout();
            _playbackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            _playbackPanel.VerticalAlignment = VerticalAlignment.Stretch;
            xHorizontalSplitter.Visibility = Visibility.Visible;

            // Row 2 gets MaxHeight and row 1 gets the rest, floored at 0, as star weights; the
            // size handler is then reattached exactly once.
            LayoutRoot.RowDefinitions[2].Height = new GridLength(_playbackPanel.MaxHeight, GridUnitType.Star);

            double availableHeight = LayoutRoot.ActualHeight - LayoutRoot.RowDefinitions[0].ActualHeight;
            LayoutRoot.RowDefinitions[1].Height = new GridLength(Math.Max(0, availableHeight - _playbackPanel.MaxHeight), GridUnitType.Star);
            xPlaybackPanelHolder.SizeChanged -= _playbackPanel.On_SizeChanged;
            xPlaybackPanelHolder.SizeChanged += _playbackPanel.On_SizeChanged;
        }

        #endregion

        #region DATA AND LAYOUT PERSISTENCY

        private void on_EventRequestCleanup()
        {
            if (_playbackPanel == null)
                return;
            // Saves the panel layout; reached from cleanup requests and, in the master process,
            // from main window closing.
            _playbackPanel.SaveLayoutData();
        }

        private void on_EventChangePlaybackPanelState(WindowState state)
        {
            if (_playbackPanel == null)
                return;

            // Only Maximized is acted on: the window state is applied with the docking flag, then
            // the docking logic reruns with the current panel, so its undocked or full-screen
            // branch can move the panel into PlaybackWindow.
            if (state == WindowState.Maximized)
            {
                var window = PlaybackWindow.GetInstance();
                window.SetWindowState(state, _playbackPanel.IsDocked);
                on_PlaybackPanelDockedChanged(_playbackPanel);
            }
        }

        #endregion
    }
}
