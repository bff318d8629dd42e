/*
 * Shows the current search's results as a page of video thumbnails, or hands off to a list view,
 * and drives the page navigation around them. Initialize connects the control to the search, data,
 * clip and security managers and to timer, window and combo-box events. StartingSearch must be
 * called before each search so the search manager's status and update events reach this control.
 * Updates from the manager arrive in on_sm_EventIncidentOrVideoSearchUpdate, which throttles
 * redraws through renderPageModerately; renderPage then fetches the current page and
 * fillThumbnails rebuilds the VideoResult children of the wrap panel. The page number, last
 * rendered page, completion flag, postponed flag and last-update time are shared by these paths to
 * decide when a redraw is needed and which navigation buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;
using Microsoft.Win32;
using System.ComponentModel;

namespace TelviTec.FusionView.Controls
{
    // ==============================================================================
    public partial class SearchResults : UserControl
    {
        /// <summary>
        /// Raised with true when the combo box switches to thumbnails and with false when it
        /// switches to the list, so the host can swap the main view.
        /// </summary>
        public event GenericEventHandler<bool> EventPresentationTypeChanged;
        /// <summary>
        /// Raised after switching to list mode, carrying the incident at the start of the current
        /// page so the list can start from it.
        /// </summary>
        public event GenericEventHandler<UIIncident> EventSwitchIncidentThumbnailToList;
        /// <summary>
        /// Same as the incident event, but for video searches: carries the video result at the
        /// start of the current page.
        /// </summary>
        public event GenericEventHandler<ServerVideoSearchResult> EventSwitchVideoThumbnailToList;

        /// <summary>
        /// Seconds that must pass after the last render before a successful update is rendered; it
        /// is also used to backdate the last-update time at search start, so the first update of a
        /// search is not postponed.
        /// </summary>
        private const int TOO_FEW_SECONDS_PASSED_SINCE_PRIOR_UPDATE = 10;
        /// <summary>
        /// Delay handed to renderPageModerately for paging, mode switches and the render at search
        /// completion.
        /// </summary>
        private const int DELAY_BETWEEN_PAGING_MILLISECONDS = 2000;
        /// <summary>
        /// Longer delay used for renders that come from search updates or from postponed updates.
        /// </summary>
        private const int DELAY_BETWEEN_UPDATES_MILLISECONDS = 20000;

        // ---------------------------------------------------------------------
        private int _currentPageNum = -1;
        /// <summary>
        /// Page last filled with thumbnails, or -1 after a search starts; fillThumbnails compares
        /// it with _currentPageNum to skip redrawing the same page.
        /// </summary>
        private int _lastRenderedThumbnailPageNumber = -1;

        // ---------------------------------------------------------------------
        private SecurityManager   _securityMgr;
        /// <summary>
        /// The manager references are fetched in Initialize, so they stay null until it runs.
        /// </summary>
        private DataManager       _dm;
        private SearchManager     _sm;
        private ClipManager       _cm;

        /// <summary>
        /// Filled by renderPage from the search manager and consumed by fillThumbnails; only the
        /// list that matches the result type is read.
        /// </summary>
        private List<UIIncidentSearchResult> _currentPageIncidentResults;
        /// <summary>
        /// Video counterpart of the incident page list, set only when the result type is not
        /// Incidents.
        /// </summary>
        private List<ServerVideoSearchResult> _currentPageVideoResults;

        /// <summary>
        /// Time of the last renderPage call, used to throttle renders from search updates and the
        /// ten-second pulse.
        /// </summary>
        private DateTime _timeOfLastSearchUpdate;
        /// <summary>
        /// Set by searchCompleted when results are not frozen and cleared by searchStarted; it lets
        /// fillThumbnails skip a redraw of an unchanged page after the search ends.
        /// </summary>
        private bool _searchCompleted;
        /// <summary>
        /// True when an update arrived too soon to render; the ten-second pulse later renders it,
        /// and renderPage clears it.
        /// </summary>
        private bool _atLeastOneSearchUpdatePostponed;

        /// <summary>
        /// Style put back on page-number buttons that are not the current page, because the current
        /// page's button has its Style set to null.
        /// </summary>
        private Style _navigationButtonStyle;

        // ---------------------------------------------------------------------
        private SearchResultsWrapPanel _resultsPanel;

        /// <summary>
        /// Logger used for the RENDER PAGE and SEARCH STARTED/COMPLETED/FAILED trace lines.
        /// </summary>
        private Logger _log = Logger.GetInstance();

        /// <summary>
        /// Set by the constructor, so GetInstance returns the most recently constructed control, or
        /// null before any exists.
        /// </summary>
        private static SearchResults _instance = null;

        /// <summary>
        /// Created only when DebugIni.SearchFeedback is on, and otherwise null; every
        /// debug-feedback path checks it for null. It maps each incident result to the Y/N answer
        /// given with its checkbox.
        /// </summary>
        private Dictionary<UIIncidentSearchResult, SearchFeedback> _debugSearchFeedback;

        // ---------------------------------------------------------------------
        public SearchResults()
        {
            // Named parts referenced below, such as xSaveSearchFeedback, exist only after
            // InitializeComponent.
            InitializeComponent();

            // With search feedback debugging on, the dictionary is created and the save button is
            // shown, which turns on the checkboxes in mayAddSearchFeedback.
            if (DebugIni.SearchFeedback)
            {
                _debugSearchFeedback = new Dictionary<UIIncidentSearchResult, SearchFeedback>();
                xSaveSearchFeedback.Visibility = Visibility.Visible;
            }

            // Registers this control for GetInstance; a later instance replaces it.
            _instance = this;
        }

        // ---------------------------------------------------------------------
        public static SearchResults GetInstance()
        {
            // Returns null until a SearchResults has been constructed.
            return _instance;
        }

        // ---------------------------------------------------------------------
        public void Initialize()
        {
            // Initialize must run before any search path, since cleanup and every handler
            // dereference these managers.
            _securityMgr = SecurityManager.GetInstance();

            _dm = DataManager.GetInstance();
            _sm = SearchManager.GetInstance();
            _cm = ClipManager.GetInstance();

            // The wrap panel is built in code and made the scroller's content; VisibleResults
            // returns its children.
            _resultsPanel = new SearchResultsWrapPanel();
            _resultsPanel.HorizontalAlignment = HorizontalAlignment.Left;

            xScroller.Content = _resultsPanel;

            // FindResource throws if the key is not found; the cast leaves null if the resource is
            // not a Style.
            _navigationButtonStyle = FindResource("FusionTextButton") as Style;

            // Each call to Initialize adds these handlers again, so it is meant to run once per
            // instance.
            _securityMgr.EventRequestCleanup += new GenericEventHandler(on_securityMgr_EventRequestCleanup);
            xChooseThumbnails.SelectionChanged += new SelectionChangedEventHandler(on_xChooseThumbnails_SelectionChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(on_SearchResults_IsVisibleChanged);
            // The pulse drives on_Pulse_EventTenSeconds, which renders updates that were
            // postponed.
            Pulse.EventTenSeconds += new GenericEventHandler(on_Pulse_EventTenSeconds);
            MiscUtils.ApplicationWindow.Closing += on_MainWindow_Closing;

            // Starts from an empty state: any running search is stopped, the manager is
            // re-initialized and the UI is reset.
            cleanup();

            _log.WriteInfo("SearchResults initialized.");
        }

        // ---------------------------------------------------------------------
        public void StartingSearch()
        {
            // Removing before adding leaves a single subscription even when StartingSearch is
            // called for several searches in a row; delegates compare equal by target and method,
            // so the new instance removes the earlier one.
            _sm.EventSearchInProgressStatus -= new GenericEventHandler<bool>(on_EventSearchInProgressStatus);
            _sm.EventSearchInProgressStatus += new GenericEventHandler<bool>(on_EventSearchInProgressStatus);

            // The video update event is attached here, while the incident update event is attached
            // in searchStarted once the manager reports the search in progress.
            _sm.EventVideoSearchUpdate -= new GenericEventHandler<bool>(on_sm_EventIncidentOrVideoSearchUpdate);
            _sm.EventVideoSearchUpdate += new GenericEventHandler<bool>(on_sm_EventIncidentOrVideoSearchUpdate);
        }

        // ---------------------------------------------------------------------
        // this is not the best name. indeed, it is used to also reset for a new search!
        private void cleanup()
        {
            // Called from Initialize and from the security manager's cleanup request.
            if (_sm.InProgress)
            {
                // if a search completes too soon the search update events are discarded!
                // upon cleanup, because another search is about to occur further down
                // the code, we can stop this prior search right away
                _sm.StopSearch();
            }
            // Init runs after StopSearch, so the manager is cleared only after any running search
            // has stopped.
            _sm.Init();
            // searchReset with defaults hides the message and disables the thumbnail chooser.
            searchReset();

            // reset the thumbnail mode when we setup for a new search or enter the multi camera window
            xChooseThumbnails.SelectedIndex = 0;
        }

        // ---------------------------------------------------------------------------
        private UIElementCollection VisibleResults
        {
            get
            {
                // All children are VideoResult controls added by addThumbnail; clearThumbnails
                // casts each one to that type.
                return _resultsPanel.Children;
            }
        }

        // ---------------------------------------------------------------------------
        public Grid PlaceholderForIncidentShortList
        {
            get
            {
                // Exposed so the host can put the incident list into this grid; renderPage shows
                // it in list mode.
                return xPlaceholderForIncidentShortList;
            }
        }

        // ---------------------------------------------------------------------------
        public Grid PlaceholderForVideoResultsTable
        {
            get
            {
                // Exposed so the host can put the video results table into this grid; renderPage
                // shows it in list mode for video searches.
                return xPlaceholderForVideoResultsTable;
            }
        }

        // ---------------------------------------------------------------------------
        public void SetCurrentPage(object resultToDisplay)
        {
            // resultToDisplay can be either an IncidentRow or a VideoResultRow

            _currentPageNum = 0;

            // Only moves _currentPageNum to the page holding the given row; nothing is rendered
            // here. If the row is not found, or its type does not match the result type, page 0 is
            // kept.
            if (_sm.ResultType == SearchType.Incidents)
            {
                IncidentRow incidentResult = resultToDisplay as IncidentRow;
                if (incidentResult != null)
                {
                    // we need to figure out where the result designated
                    // by incidentResult lies in the search result list.

                    List<UIIncidentSearchResult> incidentSearchResults = _sm.GetIncidentSearchResults(0, _sm.TotalNumberOfRecords);

                    // A null result list leaves the page at 0.
                    if (incidentSearchResults != null)
                    {
                        for (int i = 0; i < incidentSearchResults.Count; i++)
                        {
                            UIIncidentSearchResult item = incidentSearchResults[i];
                            // Incidents are matched by camera id string and clip time, not by
                            // reference, since the row holds its own incident object.
                            if (item.Incident.CameraIdString == incidentResult.Incident.CameraIdString
                                && item.Incident.ClipTime == incidentResult.Incident.ClipTime)
                            {
                                // Integer division gives the zero-based page: index 45 with
                                // PageSize 20 gives page 2, shown as "3".
                                _currentPageNum = i/_sm.PageSize;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                VideoResultRow videoResult = resultToDisplay as VideoResultRow;
                if (videoResult != null)
                {
                    // we need to figure out where the result designated
                    // by videoResult lies in the search result list.

                    List<ServerVideoSearchResult> videoSearchResults = _sm.GetVideoSearchResults(0, _sm.TotalNumberOfRecords);

                    if (videoSearchResults != null)
                    {
                        for (int i = 0; i < videoSearchResults.Count; i++)
                        {
                            ServerVideoSearchResult item = videoSearchResults[i];
                            // Video rows are matched by reference against the row's Origin object.
                            if ( item == videoResult.Origin)
                            {
                                _currentPageNum = i / _sm.PageSize;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /*--------------------------------------------------------------*/
        public void CompleteSearch()
        {
            // searchCompleted runs first so the completed flag and count text are set before
            // searchUpdated redraws the navigation.
            searchCompleted();
            searchUpdated();
        }

        /*--------------------------------------------------------------*/
        public void ResetSearch()
        {
            // Clears thumbnails, count and navigation without touching the search manager.
            searchReset();
        }

        /*--------------------------------------------------------------*/
        private void renderPage()
        {
            // Memory and object counts are logged on every render as a trace.
            SysInfo.LogMemory("in render page");
            ObjectCounter.Log();

            // Wait cursor for the duration of the fetch and thumbnail rebuild; it is restored at
            // the end.
            this.Cursor = Cursors.Wait;

            _log.WriteInfo("");
            _log.WriteInfo("RENDER PAGE: {0}", _currentPageNum+1);
            _log.WriteInfo("");

            // Clears VideoResult's static queues before the page's thumbnails are rebuilt.
            VideoResult.ClearQueues();

            if (_sm.ResultType == SearchType.Incidents)
            {
                // A page of -1 comes from list mode; it is raised to 0 so a page can be fetched.
                if (_currentPageNum < 0)
                {
                    // Necessary in case a search returned no results and
                    // we're switching from list to thumbnails.
                    _currentPageNum = 0;
                }

                // With zero records nothing is shown or hidden here, but searchUpdated still runs
                // below.
                if ( _sm.TotalNumberOfRecords > 0 )
                {
                    // Thumbnail mode fetches one page and fills the wrap panel; list mode just
                    // shows the placeholder the host fills, and hides the scroller.
                    if (isShowThumbnails())
                    {
                        _currentPageIncidentResults = _sm.GetIncidentSearchPage(_currentPageNum);
                
                        // A null page leaves the previous thumbnails and visibilities in place.
                        if (_currentPageIncidentResults != null)
                        {
                            xPlaceholderForIncidentShortList.Visibility = Visibility.Collapsed;
                            xScroller.Visibility = Visibility.Visible;

                            fillThumbnails();
                        }
                    }
                    else
                    {
                        xPlaceholderForIncidentShortList.Visibility = Visibility.Visible;
                        xScroller.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                if ( _sm.TotalNumberOfRecords > 0 )
                {
                    if (isShowThumbnails())
                    {
                        // In the video branch the page is raised from -1 to 0 only in thumbnail
                        // mode, since list mode does not use it.
                        if (_currentPageNum < 0)
                        {
                            _currentPageNum = 0;
                        }

                        // A null page again leaves the previous display unchanged.
                        _currentPageVideoResults = _sm.GetVideoSearchPage(_currentPageNum);

                        if (_currentPageVideoResults != null)
                        {
                            xPlaceholderForVideoResultsTable.Visibility = Visibility.Collapsed;
                            xScroller.Visibility = Visibility.Visible;

                            fillThumbnails();
                        }
                    }
                    else
                    {
                        xPlaceholderForVideoResultsTable.Visibility = Visibility.Visible;
                        xScroller.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Navigation and count are refreshed after every render, even when nothing was
            // fetched.
            searchUpdated();
            // Any postponed update is now shown, so the pulse no longer needs to render; the time
            // restarts the throttle window.
            _atLeastOneSearchUpdatePostponed = false;
            _timeOfLastSearchUpdate = DateTime.Now;

            this.Cursor = Cursors.Arrow;
        }

        // -----------------------------------------------------------------------------
        private void fillThumbnails()
        {
            // Freezing keeps the previous thumbnails; _lastRenderedThumbnailPageNumber is not
            // updated, so a later unfrozen render redraws.
            if (_sm.Paused)
            {
                // User has requested that search results be frozen.
                // Don't fill in any thumbnails.
                return;
            }

            // All four conditions must hold to skip: the search is done, no update is pending, and
            // this page is already drawn. For example, after completion, re-rendering page 3 while
            // page 3 is shown does nothing.
            if (_searchCompleted 
                && !_atLeastOneSearchUpdatePostponed
                && _lastRenderedThumbnailPageNumber >= 0
                && _lastRenderedThumbnailPageNumber == _currentPageNum)
            {
                _log.WriteInfo("no need to redo thumbnails.");
                return; // avoid extra unnecessary rendering
            }

            // Stays -1 unless ShowPlayerDebug supplies each result's target id.
            int id = -1;

            // Old thumbnails are closed and removed before the new page is built.
            clearThumbnails();

            if (_sm.ResultType == SearchType.Incidents)
            {
                foreach (UIIncidentSearchResult searchResult in _currentPageIncidentResults)
                {
                    UIIncident incident = searchResult.Incident;

                    VideoResult videoResult = new VideoResult();

                    // Without a server end time the end falls back to the start, giving a
                    // zero-length clip.
                    DateTime start = incident.ServerStartTime.utcDate.Value;
                    DateTime end = start;
                    if (incident.ServerEndTime != null && incident.ServerEndTime.utcDate != null)
                    {
                        end = incident.ServerEndTime.utcDate.Value;
                    }

                    if (DebugIni.ShowPlayerDebug)
                    {
                        id = searchResult.TargetId;
                    }

                    // The debug checkbox is added to the thumbnail before StartVideoResult is
                    // called.
                    mayAddSearchFeedback(searchResult, videoResult);

                    // Incident thumbnails pass the incident itself, so addThumbnail can add the
                    // debug button, with the camera start time as the shown time and the server
                    // times as the clip range.
                    videoResult.StartVideoResult(
                        incident,
                        incident.PrimaryCameraID,
                        incident.CameraName,
                        incident.CameraStartTime,
                        start,
                        end,
                        (int)searchResult.Confidence, 
                        id
                        );

                    addThumbnail(videoResult);
                }
            }
            else
            {
                foreach (ServerVideoSearchResult searchResult in _currentPageVideoResults)
                {
                    VideoResult videoResult = new VideoResult();

                    // Without a start time, start, end and the shown time default to the current
                    // time.
                    DateTime start = DateTime.Now.ToUniversalTime();
                    DateTime end = DateTime.Now.ToUniversalTime();
                    DateTime adjustedStart = DateTime.Now;

                    if (searchResult.start != null)
                    {
                        start = searchResult.start.utcDate.Value;
                        adjustedStart = start;
                        // The offset is applied only when start is not MinValue and the offset is
                        // under one day either way. For example, 12:00 UTC with offset 120 shows
                        // as 14:00, while an offset of 1500 is ignored and 12:00 is shown.
                        if (adjustedStart != DateTime.MinValue && searchResult.start.offsetMinutes > -1440 && searchResult.start.offsetMinutes < 1440)
                        {
                            adjustedStart = start.AddMinutes(searchResult.start.offsetMinutes);
                        }
                    }
                    // End falls back to the current time only when the result has no end date.
                    if (searchResult.end != null && searchResult.end.utcDate != null)
                    {
                        end = searchResult.end.utcDate.Value;
                    }

                    string cameraName = searchResult.cameraName;
                    // The data manager's camera name is preferred; the name in the result is used
                    // only if the camera is not found.
                    UICamera cameraHolder = _dm.FindCamera(searchResult.cameraID);
                    if (cameraHolder != null)
                    {
                        cameraName = cameraHolder.Name;
                    }

                    // A null incident means no debug button is added, and -1 is the target id.
                    videoResult.StartVideoResult(
                        null,
                        searchResult.cameraID,
                        cameraName, 
                        adjustedStart,
                        start,
                        end,
                        searchResult.confidence, 
                        -1);

                    addThumbnail(videoResult);
                }
            }

            // Recorded only after a full rebuild, so the skip check above matches only a page that
            // was really drawn.
            _lastRenderedThumbnailPageNumber = _currentPageNum;
        }

        /*--------------------------------------------------------------*/
        private void addThumbnail(VideoResult videoResult)
        {
            // Only incident thumbnails can get the debug button; video thumbnails have no
            // incident.
            if (videoResult.Incident != null)
            {
                if (DebugIni.DebugAlarm)
                {
                    // The button is added inside the thumbnail's root panel, not to the wrap
                    // panel.
                    videoResult.xRoot.Children.Add(createDebugMessageButton(videoResult.Incident));
                }
            }
            VisibleResults.Add(videoResult);
        }

        /*--------------------------------------------------------------*/
        private Button createDebugMessageButton(UIIncident incident)
        {
            // Small "more" button in the bottom-right corner that opens the incident's debug
            // message.
            ViqButton button = new ViqButton();

            // The style comes from application resources here, unlike _navigationButtonStyle,
            // which is found from this control.
            button.Style = System.Windows.Application.Current.Resources["FusionTextButton"] as System.Windows.Style;

            button.Content = "more";

            button.Width = 40;
            button.Height = 15;

            button.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            button.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            button.Click += on_Debug_Click;

            // The incident is stored in Tag so on_Debug_Click can read it back.
            button.Tag = incident;
            return button;
        }

        // -----------------------------------------------------------------------------
        // This is just for debugging
        private void mayAddSearchFeedback(UIIncidentSearchResult originalResult, VideoResult videoResult)
        {
            // Does nothing unless search feedback debugging created the dictionary.
            if (_debugSearchFeedback != null)
            {
                int conf = (int)originalResult.Confidence;
                string YN = "";
                // A result seen before reuses its stored answer; a new one is stored with its
                // confidence and an empty answer, so answers survive paging back and forth.
                if (_debugSearchFeedback.ContainsKey(originalResult))
                {
                    YN = _debugSearchFeedback[originalResult].YN;
                }
                else
                {
                    _debugSearchFeedback.Add(originalResult, new SearchFeedback(conf, YN));
                }

                CheckBox checkBox = new CheckBox();

                // Null, the indeterminate state, means no answer yet; "Y" checks the box and "N"
                // clears it.
                checkBox.IsChecked = null;
                if (YN == "Y")
                {
                    checkBox.IsChecked = true;
                }
                else if (YN == "N")
                {
                    checkBox.IsChecked = false;
                }

                checkBox.HorizontalAlignment = HorizontalAlignment.Right;
                checkBox.VerticalAlignment = VerticalAlignment.Bottom;
                checkBox.Margin = new Thickness(0, 0, 50, 0);

                checkBox.Tag = originalResult;  // this way we can find the saved feedback in the checked callback below
                // Checked and Unchecked share one handler; Indeterminate is not handled, so a
                // stored answer only ever becomes Y or N.
                checkBox.Checked += on_debugSearchFeedback_Checked;
                checkBox.Unchecked += on_debugSearchFeedback_Checked;

                // The checkbox sits in the thumbnail's root panel, 50 pixels in from the right so
                // it does not cover the debug button.
                videoResult.xRoot.Children.Add(checkBox);
            }
        }

        /*--------------------------------------------------------------*/
        private void clearThumbnails()
        {
            // Each thumbnail is closed before the children are removed; the loop casts every child
            // to VideoResult.
            if ((VisibleResults != null) && (VisibleResults.Count > 0))
            {
                foreach (VideoResult result in VisibleResults)
                {
                    result.Close();
                }

                VisibleResults.Clear();
                // A full garbage collection runs only when thumbnails were actually removed.
                GC.Collect();
            }
        }

        /*--------------------------------------------------------------*/
        private void searchStarted()
        {
            // Both handlers are removed first, so they are never attached twice and stay detached
            // during an alarm refresh.
            _sm.EventIncidentSearchUpdate -= new GenericEventHandler<bool>(on_sm_EventIncidentOrVideoSearchUpdate);
            _sm.EventSearchProgress -= new GenericEventHandler<int>(on_sm_EventSearchProgress);

            // During an alarm refresh nothing is reset, so the shown results stay in place.
            if (!_sm.RefreshAlarmsInProgress)
            {
                _sm.EventIncidentSearchUpdate += new GenericEventHandler<bool>(on_sm_EventIncidentOrVideoSearchUpdate);
                _sm.EventSearchProgress += new GenericEventHandler<int>(on_sm_EventSearchProgress);

                bool checkthumbnails = false;
                // Hides the message and keeps the thumbnail chooser disabled until searchUpdated
                // enables it.
                searchReset(false, checkthumbnails);

                xTopLineCenter.Visibility = Visibility.Visible;
                _searchCompleted = false;
                // Forces the next fillThumbnails call to redraw even the same page number.
                _lastRenderedThumbnailPageNumber = -1;

                _atLeastOneSearchUpdatePostponed = false;
                // Backdated by the throttle interval so the first update is not postponed: a
                // search started at 12:00:00 records 11:59:50, and an update at 12:00:01 is 11
                // seconds later, so it renders.
                _timeOfLastSearchUpdate = DateTime.Now.AddSeconds(-TOO_FEW_SECONDS_PASSED_SINCE_PRIOR_UPDATE);

                // Feedback answers apply to a single search, so they are dropped here.
                if(_debugSearchFeedback != null)
                    _debugSearchFeedback.Clear();

                _log.WriteInfo("SEARCH STARTED.");
            }
        }

        /*--------------------------------------------------------------*/
        private void searchUpdated()
        {
            // Every update re-enables the thumbnail chooser that searchReset disabled.
            Misc.Enable(xChooseThumbnails, true);

            if (_sm.TotalNumberOfRecords > 0)
            {
                xCount.Text = "" + _sm.TotalNumberOfRecords;
                xCount.Visibility = Visibility.Visible;

                // Freeze is enabled only for incident and appearance searches with at least one
                // record.
                if (_sm.ResultType == SearchType.Incidents || _sm.ResultType == SearchType.Appearance)
                {
                    // when freezing is supported for video search, remove the above condition
                    Misc.Enable(xFreeze, true);
                }
            }

            // When the search is neither running nor paused there is nothing to freeze, so this
            // overrides the enable above.
            if (false == _sm.InProgress && false == _sm.Paused)
            {
                Misc.Enable(xFreeze, false);
            }

            _log.WriteVerbose("SearchResults: {0}  Number of pages is {1}  _currentPageNum: {2}", _sm.TotalNumberOfRecords, _sm.TotalNumberOfPages, _currentPageNum);

            // One page or none hides the navigation entirely, as does list mode below.
            if (_sm.TotalNumberOfPages <= 1)
            {
                xNavigation.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (isShowThumbnails())
                {
                    xNavigation.Visibility = Visibility.Visible;

                    // First and previous need a page before this one; next needs a page after it.
                    Misc.Enable(xFirstPage, _currentPageNum > 0);
                    Misc.Enable(xPreviousPage, _currentPageNum > 0);
                    Misc.Enable(xNextPage, _sm.TotalNumberOfPages - 1 > _currentPageNum);

                    // The last-page button shows the total count, for example "Last (12)".
                    xLastPage.Content = xLastPageText.Text + " (" + _sm.TotalNumberOfPages + ")";

                    int numButtons = xPageNumbers.Children.Count;

                    // A page of -1 from list mode is treated as page 0 for numbering.
                    int pageToDisplay = Math.Max(_currentPageNum, 0);
                    
                    // Centres the current page among the number buttons, then clamps the range
                    // inside the pages. With 5 buttons and 20 pages: page 7 starts at 5 (pages 6
                    // to 10); page 19 gives 17, clamped to 15 (pages 16 to 20); with 3 pages the
                    // start clamps to 0.
                    int firstNumButtonPageNumber = pageToDisplay - numButtons / 2;
                    firstNumButtonPageNumber = Math.Min(firstNumButtonPageNumber, _sm.TotalNumberOfPages - numButtons);
                    firstNumButtonPageNumber = Math.Max(firstNumButtonPageNumber, 0);

                    for (int i = 0; i < numButtons; i++)
                    {
                        Button button = xPageNumbers.Children[i] as Button;
                        if (button != null)
                        {
                            // Buttons beyond the total page count are hidden but keep their layout
                            // space.
                            if (i < _sm.TotalNumberOfPages)
                            {
                                if (firstNumButtonPageNumber + i == pageToDisplay)
                                {
                                    // The current page's button loses its style, turns white on
                                    // dark blue and is disabled so it cannot be clicked.
                                    button.Style = null;
                                    button.Background = System.Windows.Media.Brushes.White;
                                    button.Foreground = System.Windows.Media.Brushes.DarkBlue;
                                    button.IsEnabled = false;
                                }
                                else
                                {
                                    button.Style = _navigationButtonStyle;
                                    button.Foreground = System.Windows.Media.Brushes.White;
                                    button.IsEnabled = true;
                                }
                                button.Visibility = Visibility.Visible;
                                // The one-based page number shown here is parsed back by
                                // on_xSomePageClick.
                                button.Content = "" + (firstNumButtonPageNumber + i + 1);
                            }
                            else
                            {
                                button.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
                else
                {
                    xNavigation.Visibility = Visibility.Collapsed;
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void searchCompleted()
        {
            // Enabled whether or not results are frozen.
            Misc.Enable(xChooseThumbnails, true);

            // While frozen no render is scheduled and _searchCompleted stays false, so a later
            // render still redraws.
            if (!_sm.Paused)
            {
                renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);
                _searchCompleted = true;

                Misc.Enable(xFreeze, false);
            }

            // The count is shown even when zero.
            xCount.Text = "" + _sm.TotalNumberOfRecords;
            xCount.Visibility = Visibility.Visible;

            xMessage.Visibility = Visibility.Collapsed;

            // With no records and no errors, incident and appearance searches suggest the matching
            // archive search; video searches show no message.
            if (_sm.TotalNumberOfRecords <= 0 && !_sm.LastSearchHadErrors)
            {
                if (_sm.ResultType == SearchType.Incidents || _sm.ResultType == SearchType.Appearance)
                {
                    string searchArchiveTypeText = _sm.GetSearchTypeToText(SearchType.ArchivedIncidents);

                    if (_sm.ResultType == SearchType.Appearance)
                    {
                        searchArchiveTypeText = _sm.GetSearchTypeToText(SearchType.ArchivedAppearance);
                    }

                    xTopLineCenter.Visibility = Visibility.Collapsed;
                    // The format text from the XAML gets the archive search type name.
                    xMessage.Text = String.Format(xSuggestSearchArchiveTextFormat.Text, searchArchiveTypeText);
                    xMessage.Visibility = Visibility.Visible;
                }
            }
            else if (_sm.TotalNumberOfRecords > 0 && _sm.LastSearchTruncated == true)
            {
                // A truncated search states the shown count in the message, which replaces the
                // top-line centre area.
                xTopLineCenter.Visibility = Visibility.Collapsed;
                xMessage.Text = String.Format(xSearchTruncatedTextFormat.Text, xCount.Text);
                xMessage.Visibility = Visibility.Visible;
            }

            _log.WriteInfo("SEARCH COMPLETED.");
        }

        /*--------------------------------------------------------------*/
        private void searchFailed()
        {
            _log.WriteInfo("SEARCH FAILED.");

            // Keeps any message shown and leaves the thumbnail chooser disabled after a failure.
            bool butKeepMessage = true;
            bool checkthumbnails = false;
            searchReset(butKeepMessage, checkthumbnails);
        }

        /*--------------------------------------------------------------*/
        private void searchReset(bool butKeepMessage = false, bool enableChooseThumbnails = false)
        {
            // The chooser is disabled by default and re-enabled by searchUpdated or
            // searchCompleted.
            Misc.Enable(xChooseThumbnails, enableChooseThumbnails);

            Misc.Enable(xFreeze, false);
            // The freeze button's label is put back to the freeze text in case it was showing the
            // unfreeze text.
            xFreeze.Content = xFreezeText.Text;

            xPlaceholderForIncidentShortList.Visibility = Visibility.Collapsed;
            xPlaceholderForVideoResultsTable.Visibility = Visibility.Collapsed;
            xNavigation.Visibility = Visibility.Collapsed;

            xCount.Text = "";
            xCount.Visibility = Visibility.Collapsed;

            // Page is set back to 0; _lastRenderedThumbnailPageNumber is reset only in
            // searchStarted.
            _currentPageNum = 0;

            clearThumbnails();
            // The message is kept only when requested, as after a failed search.
            if (!butKeepMessage)
            {
                xMessage.Visibility = Visibility.Collapsed;
           }
        }

        /*--------------------------------------------------------------*/
        private bool isShowThumbnails()
        {
            ComboBoxItem item = xChooseThumbnails.SelectedItem as ComboBoxItem;
            // Thumbnail mode is chosen by the selected item's Tag being the string "THUMBNAILS",
            // not by its index.
            if(item != null && item.Tag != null && item.Tag as string == "THUMBNAILS")
            {
                return true;
            }

            return false;
        }

        /*--------------------------------------------------------------*/
        private void updateCurrentPageNumber()
        {
            // Reads the manager's page mode, so in the selection handler it reflects the mode in
            // effect before the switch is applied.
            if (_sm.PageMode != SearchPageMode.ThumbNails)
            {
                // Page numbers are not used for list view.
                _currentPageNum = -1;
            }
            else
            {
                if (_sm.TotalNumberOfRecords > 0)
                {
                    // Example: FirstRecordNumber 60 with PageSize 20 gives page 3.
                    _currentPageNum = _sm.FirstRecordNumber / _sm.PageSize;
                }
                else
                {
                    _currentPageNum = 0;
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void renderPageModerately(int moderationMilliseconds = DELAY_BETWEEN_PAGING_MILLISECONDS)
        {
            _log.WriteVerbose("renderPageModerately: will render in " + moderationMilliseconds + " milliseconds.");

            // Navigation is disabled until the scheduled render runs, so paging clicks cannot
            // stack up while it is pending.
            Misc.Enable(xNavigation, false);

            // The render goes through MiscUtils.DoRarely with a fixed key and the given delay; the
            // delegate renders and then re-enables navigation.
            MiscUtils.DoRarely(moderationMilliseconds, "SearchResults_renderPageModerately", delegate
            {
                renderPage();
                Misc.Enable(xNavigation, true);
            }, false);
        }

        /*--------------------------------------------------------------*/
        private void on_securityMgr_EventRequestCleanup()
        {
            // Resets results and stops any running search when the security manager asks for
            // cleanup.
            cleanup();
        }

        /*--------------------------------------------------------------*/
        private void on_EventSearchInProgressStatus(bool inProgress)
        {
            // A start notification resets the view; the status handler stays subscribed.
            if (inProgress)
            {
                searchStarted();
                return;
            }

            // Once the search stops, the status handler is removed until StartingSearch attaches
            // it again.
            _sm.EventSearchInProgressStatus -= new GenericEventHandler<bool>(on_EventSearchInProgressStatus);

             // temporary timer to ensure we catch search finished
            MiscUtils.DoAfterMilliseconds(TOO_FEW_SECONDS_PASSED_SINCE_PRIOR_UPDATE, delegate
            {
                // The video update handler is removed only after the short delay, so a final
                // update arriving right after the stop is still handled.
                _sm.EventVideoSearchUpdate -= new GenericEventHandler<bool>(on_sm_EventIncidentOrVideoSearchUpdate);
            });
        }

        /*--------------------------------------------------------------*/
        void on_sm_EventSearchProgress(int percent)
        {
            // Progress during an alarm refresh leaves the display untouched.
            if (_sm.RefreshAlarmsInProgress)
            {
                return;
            }

            // 0 and 100 percent are only logged; every progress report refreshes count and
            // navigation.
            if (percent == 0)
            {
                _log.WriteVerbose("Search progress still 0...");
            }
            else if (percent == 100)
            {
                _log.WriteVerbose("Search progress reached 100%");
            }

            // Only count, freeze and navigation are refreshed; no thumbnails are rendered on
            // progress.
            searchUpdated();
        }

        /*--------------------------------------------------------------*/
        private void on_sm_EventIncidentOrVideoSearchUpdate(bool success)
        {
            _log.WriteInfo("Search Update {0} Total records: {1}", success, _sm.TotalNumberOfRecords);

            if (success)
            {
                // An update within the throttle interval is not rendered; it is flagged for the
                // pulse, and only count and navigation are refreshed.
                if ((DateTime.Now - _timeOfLastSearchUpdate).TotalSeconds < TOO_FEW_SECONDS_PASSED_SINCE_PRIOR_UPDATE)
                {
                    _atLeastOneSearchUpdatePostponed = true;
                    _log.WriteInfo("Search Update came too soon.  Postponing it...");
                    // Keeps the count current even though the thumbnails wait.
                    searchUpdated();
                }
                else
                {
                    // Don't update too often.  Try again later (often times the search slows down later in the search).
                    renderPageModerately(DELAY_BETWEEN_UPDATES_MILLISECONDS);
                }
            }
            else
            {
                // A failed update that still has records renders them; with none the search is
                // treated as failed.
                if (_sm.TotalNumberOfRecords > 0)
                {
                    // we've got some result(s)
                    renderPageModerately(DELAY_BETWEEN_UPDATES_MILLISECONDS);
                }
                else
                {
                    // Resets the view but keeps any message shown.
                    searchFailed();
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void on_Pulse_EventTenSeconds()
        {
            // Only a visible control that already shows thumbnails and has a postponed update
            // renders on the pulse.
            if (IsVisible && VisibleResults != null && VisibleResults.Count > 0 && _atLeastOneSearchUpdatePostponed)
            {
                // Renders once the throttle interval has passed; renderPage then clears the
                // postponed flag.
                if ((DateTime.Now - _timeOfLastSearchUpdate).TotalSeconds > TOO_FEW_SECONDS_PASSED_SINCE_PRIOR_UPDATE)
                {
                    _log.WriteInfo("At least one Search Update was postponed.  Now is the time...");
                    renderPageModerately(DELAY_BETWEEN_UPDATES_MILLISECONDS);
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void on_Debug_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // The incident comes from the Tag set in createDebugMessageButton.
                UIIncident incident = btn.Tag as UIIncident;
                if (incident != null)
                {
                    // Opened modeless, so the results stay usable while the message is open.
                    CyvitixMessageBox.ShowModelessText(incident.DebugMessage);
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void on_debugSearchFeedback_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk != null && _debugSearchFeedback != null)
            {
                // The result comes from the Tag set in mayAddSearchFeedback; results not in the
                // dictionary are ignored.
                UIIncidentSearchResult originalResult = chk.Tag as UIIncidentSearchResult;
                if (originalResult != null && _debugSearchFeedback.ContainsKey(originalResult))
                {
                    // A null state changes nothing, so only explicit checks and unchecks are
                    // stored.
                    if (chk.IsChecked == true)
                    {
                        _debugSearchFeedback[originalResult].YN = "Y";
                    }
                    else if (chk.IsChecked == false)
                    {
                        _debugSearchFeedback[originalResult].YN = "N";
                    }
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void on_xSaveSearchFeedback(object sender, RoutedEventArgs e)
        {
            //first get all the search results from search manager
            int TotalConfScoreCount = _sm.TotalNumberOfRecords;
            // All results of the search are written, not just the current page.
            List<UIIncidentSearchResult> incidentResults = _sm.GetIncidentSearchResults(0, TotalConfScoreCount);
            if (incidentResults != null && _debugSearchFeedback != null)
            {
                // "Unknown" is written when the criteria have no target ids; otherwise only the
                // first target's camera and id are used.
                string cameraIdStr = "Unknown";
                string appearTargetId = "Unknown";
                UISearchCriteria searchCriteria = _sm.CurrentSearchCriteria;
                if (searchCriteria != null)
                {
                    List<ServerSearchAppearanceTargetID> targetIds = searchCriteria.TargetIds;
                    if (targetIds != null && targetIds.Count > 0)
                    {
                        ServerSearchAppearanceTargetID firstTargetId = targetIds[0];
                        cameraIdStr = firstTargetId.cameraId.ToStringShort();
                        appearTargetId = "" + firstTargetId.targetId;
                    }
                }

                String content = "";

                foreach (UIIncidentSearchResult searchResult in incidentResults)
                {
                    int retrievedTargetId = searchResult.TargetId;
                    int confScore = (int)searchResult.Confidence;
                    // Results never shown, or shown but not answered, are written as "U".
                    String YN = "U";

                    //get the YN by searching the dictionary, default value would be undefined i.e. "U"
                    if (_debugSearchFeedback.ContainsKey(searchResult))
                    {
                        YN = _debugSearchFeedback[searchResult].YN;
                    }
                    if (YN == "")
                    {
                        YN = "U";
                    }

                    // One CSV row per result, for example "cam, 5, 17, 83, Y" for camera, searched
                    // target, found target, confidence and answer.
                    content = content + cameraIdStr + ", " + appearTargetId + ", " + retrievedTargetId + ", " + confScore + ", " + YN + "\r\n";
                }
                // The file sits in the executable's directory.
                String filePath = Path.Combine(Config.GetExecutableDirectory(), "SearchFeedback.csv");
                {
                    //load the csv file first
                    //then append the new searchResults.
                    String loadedContent = Util.LoadTextFile(filePath);
                    // Rows are appended to the existing content and the whole file is rewritten,
                    // so each save adds the full result set again.
                    loadedContent = loadedContent + content;
                    Util.StoreTextFile(filePath, loadedContent);
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void on_xPreviousPageClick(object sender, RoutedEventArgs e)
        {
            // Does nothing on the first page; otherwise the previous page is scheduled with the
            // paging delay.
            if (_currentPageNum > 0)
            {
                _currentPageNum--;
                renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);
            }
        }

        /*--------------------------------------------------------------*/
        private void on_xNextPageClick(object sender, RoutedEventArgs e)
        {
            // Does nothing on the last page.
            if (_sm.TotalNumberOfPages - 1 > _currentPageNum)
            {
                _currentPageNum++;
                renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);
            }
        }

        /*--------------------------------------------------------------*/
        private void on_xSomePageClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                string buttonContent = btn.Content as string;
                // The button text is the one-based page number set in searchUpdated.
                if (buttonContent != null && buttonContent != "")
                {
                    int pageToDisplay = -1;
                    try
                    {
                        // Text that does not parse leaves -1, which the range check below rejects.
                        pageToDisplay = int.Parse(buttonContent);
                    }
                    catch
                    {
                        pageToDisplay = -1;
                    }

                    // Only pages 1 through TotalNumberOfPages are accepted; the number is made
                    // zero-based.
                    if (pageToDisplay > 0 && pageToDisplay <= _sm.TotalNumberOfPages)
                    {
                        _currentPageNum = pageToDisplay - 1;
                        renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);
                    }
                }
            }
        }

        /*--------------------------------------------------------------*/
        private void on_xFirstPageClick(object sender, RoutedEventArgs e)
        {
            // Always renders, even when already on the first page.
            _currentPageNum = 0;
            renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);
        }

        /*--------------------------------------------------------------*/
        private void on_xLastPageClick(object sender, RoutedEventArgs e)
        {
            // With zero pages this sets -1, which renderPage raises back to 0.
            _currentPageNum = _sm.TotalNumberOfPages - 1;
            renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);
        }

        /*--------------------------------------------------------------*/
        private void on_xChooseThumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // signal0: notify the Layout control that the main presentation type has changed from "thumbnails"
            // to "incident list", which causes the main video area  to be replaced with the "list"

            updateCurrentPageNumber();

            // The host is told first, then the manager's page mode is changed to match.
            if (isShowThumbnails())
            {
                EventsHelper.Fire(EventPresentationTypeChanged, true);
                _sm.PageMode = SearchPageMode.ThumbNails;
            }
            else
            {
                EventsHelper.Fire(EventPresentationTypeChanged, false);
                _sm.PageMode = SearchPageMode.List;
            }

            // Note: renderPageModerately() has the side effect of  calling searchUpdated() when a search is not in progress.
            // Whereas if we just want to  to refresh the incidents on the page (because the incidents may have been updated).  
            // you should call renderPage() instead of renderPageModerately() so you don't re-render an empty page.
            renderPageModerately(DELAY_BETWEEN_PAGING_MILLISECONDS);

            // signal1: notify the Layout control that the main presentation type has changed from "thumbnails"
            // to "incident list", which causes the main video area to be replaced with the "list"
            if (_sm.PageMode == SearchPageMode.List)
            {
                // A -1 left from the page update is raised to 0 so the start index below is not
                // negative.
                if (_currentPageNum < 0)
                {
                    _currentPageNum = 0;
                }

                if (_sm.ResultType == SearchType.Incidents)
                {
                    // The incident at the first index of the current page is sent; for example
                    // page 2 with PageSize 20 sends result 40.
                    List<UIIncidentSearchResult> incidentresults = _sm.GetIncidentSearchResults(0, _sm.TotalNumberOfRecords);
                    UIIncident incident = null;
                    if (incidentresults != null && incidentresults.Count > 0)
                    {
                        // The index is current page times page size and is taken from the full
                        // result list.
                        incident = incidentresults[_currentPageNum * _sm.PageSize].Incident;
                        EventsHelper.Fire(EventSwitchIncidentThumbnailToList, incident);
                    }
                }
                else
                {
                    List<ServerVideoSearchResult> videoresults = _sm.GetVideoSearchResults(0, _sm.TotalNumberOfRecords);
                    ServerVideoSearchResult videoresult = null;
                    // The video index is checked against the list length before the result is read
                    // and the event raised.
                    int videoindex = _currentPageNum * _sm.PageSize;
                    if (videoresults != null && videoresults.Count > videoindex)
                    {
                        videoresult = videoresults[videoindex];
                        EventsHelper.Fire(EventSwitchVideoThumbnailToList, videoresult);
                    }
                }
            }
        
        }

        /*--------------------------------------------------------------*/
        private void on_SearchResults_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /*--------------------------------------------------------------*/
        private void on_xFreezeClick(object sender, RoutedEventArgs e)
        {
            // Pause toggles freezing in the manager; the button label then follows the new Paused
            // state.
            _sm.Pause();

            if (_sm.Paused)
            {
                xFreeze.Content = xUnfreezeText.Text;
            }
            else
            {
                xFreeze.Content = xFreezeText.Text;
            }
        }


        /*-------------------------------------------------------------------*/
        private void on_MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Another handler may cancel closing; thumbnails are released only when the window
            // really closes.
            if(e.Cancel == true)
                return;

            _log.WriteInfo("MAIN WINDOW CLOSING - SearchResults");
            // Closes and removes all thumbnails so their resources are released before shutdown.
            clearThumbnails();
            _log.WriteInfo("MAIN WINDOW CLOSING - SearchResults - done");
        }

        /*--------------------------------------------------------------*/
    }
}
