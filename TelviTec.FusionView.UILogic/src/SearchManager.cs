using System;
using System.Collections.Generic;
using System.Text;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;
using System.Windows;
using System.Threading;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Provides a central location to manage all incident and video search criteria and results.
    /// The search manager communicates with the Web Service wrapper to configure the web service
    /// and obtain search results.
    /// </summary>
    public class SearchManager
    {
        #region Constants
        /// <summary>
        /// Tabular mode, defines the amount of results displayed on one page
        /// tabular mode is not designed to be used in this release
        /// so it is set to a default 
        /// </summary>
        private const int DefaultTabularPageSize = 15;
        /// <summary>
        /// Thumbnail mode, defines the amount of results displayed on one page
        /// </summary>
        /// <remarks>
        /// We can't load all of the results upon completion of a search
        /// because some of the results (i.e. activity score, scene change) 
        /// are expensive to retrieve even at 4 per page.  One of the changes
        /// that we need to make within the C# layer for future releases
        /// is to have a view of the current page of results only or all results
        /// to avoid overloading the memory and cpu on the client running the search.
        /// </remarks>
        private const int DefaultThumbnailPageSize = 10;
        #endregion

        private static SearchManager _searchManager; // singleton

        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance(); // web service wrapper is a singleton 
        private Logger _log;
        private int _maxBatchSize;
        private UISearchCriteria _currentSearchCriteria = new UISearchCriteria();
        private int _lastPercDone;
        private SearchPageMode _pageMode;

        private int _tabularPageSize = DefaultTabularPageSize;
        private int _thumbnailPageSize = DefaultThumbnailPageSize;

        private int _firstResultIndex;
        private bool _paused;
        private bool _inProgress;
        private bool _refreshAlarmsInProgress;

        private bool _lastSearchTruncated;
        private bool _lastSearchCanceled;
        private bool _lastSearchHadErrors;

        private SearchType _searchResultType;

        /// Incident search results, use GetIncidentSearchXXX method to
        /// get incident search results, do not use them directly.
        /// The key is the clip ID
        /// Note: this is a sorted list based on clip's key - see constructor:
        ///       _incidentSearchResults = new SortedList<string, UIIncidentSearchResult>(
        ///        new DescendingStringComparer());
        private List<UIIncidentSearchResult> _allIncidentSearchResults = new List<UIIncidentSearchResult>();
        private SortedList<string, UIIncidentSearchResult> _incidentSearchResults = new SortedList<string, UIIncidentSearchResult>(
            new DescendingStringComparer());

        /// Video search results, use GetVideoSearchXXX method to
        /// get video search results, do not use them directly
        /// The key is the clip ID
        /// Note: this is a sorted list based on clip's key - see constructor:
        ///       _videoSearchResults = new SortedList<string, ServerVideoSearchResult>(
        ///        new DescendingStringComparer());
        private SortedList<string, ServerVideoSearchResult> _videoSearchResults = new SortedList<string, ServerVideoSearchResult>(
            new DescendingStringComparer());

        /// Incident search results buffer for pause - we don't add incident search results to search results list -
        /// use this buffer instead. When window is unpaused, this buffer will be added to the search results
        private Dictionary<string, UIIncidentSearchResult> _incidentSearchResultsBuffer = new Dictionary<string, UIIncidentSearchResult>();
        /// Video search results buffer for pause - we don't add video search results to search results list -
        /// use this buffer instead. When window is unpaused, this buffer will be added to the search results
        private List<ServerVideoSearchResult> _videoSearchResultsBuffer = new List<ServerVideoSearchResult>();
        /// During search we might get events that clip is updated,
        /// we cannot process them because search results are in the pause mode.
        /// We'll accumulate such results here instead of _incidentSearchResults
        private List<UIIncidentSearchResult> _unreportedIncidents = new List<UIIncidentSearchResult>();

        /// Incident search criteria text, we need to preserve this
        /// because we remove this from search criteria list but still may
        /// need to show it when search is completed.
        /// The text doesn't depend on chosen language so it's ok to store it 
        private Dictionary<SearchType, string> _searchTypeToText = new Dictionary<SearchType, string>();

        /// <summary>
        /// Class constructor
        /// </summary>
        private SearchManager()
        {
            _log = Logger.GetInstance();

            _uniqueClips = new Dictionary<string, UIIncidentSearchResult>();

            _wsw.EventIncidentSearchResults += new GenericEventHandler<List<UIIncidentSearchResult>, List<CyvitixError>, ServerCameraSearchStatus[], int, CyvitixError>(incidentSearchHandler);
            _wsw.EventVideoSearchResults += new GenericEventHandler<List<ServerVideoSearchResult>, List<CyvitixError>, ServerCameraSearchStatus[], int, CyvitixError>(videoSearchHandler);

            // Archive results share videoSearchHandler with web service video results, so both
            // fill the same list and use the same progress logic.
            VideoArchiveManager.GetInstance().EventArchiveSearchResults += 
                new GenericEventHandler<List<ServerVideoSearchResult>, List<CyvitixError>, ServerCameraSearchStatus[], int, CyvitixError>(videoSearchHandler);
            VideoArchiveManager.GetInstance().EventForce100Percent += new GenericEventHandler(on_EventForce100Percent);

            _log.WriteInfo("Completed Search manager initialization");
        }

        /// <summary>
        /// Returns an instance of the Search Manager
        /// </summary>
        /// <returns>The search manager singleton</returns>
        public static SearchManager GetInstance()
        {
            // Double-checked locking. The constructor subscribes to the web service and archive
            // events, so it must run only once.
            if (_searchManager == null)
            {
                lock (typeof(SearchManager))
                {
                    if (_searchManager == null)
                    {
                        _searchManager = new SearchManager();
                    }
                }
            }
            return _searchManager;
        }

        /// <summary>
        /// Sets the search criteria type
        /// </summary>
        public SearchType CriteriaType
        {
            get
            {
                return _currentSearchCriteria.Type;
            }
            set
            {
                // Fires with SearchNone, since a type change is not a single criterion.
                _currentSearchCriteria.Type = value;
                // inform all listeners of the change
                EventsHelper.Fire(EventCriterionChanged, SearchCriteria.None);
            }
        }

        /// <summary>
        /// Returns the type of results returned by the last search
        /// </summary>
        public SearchType ResultType
        {
            get
            {
                return _searchResultType;
            }
        }

        /// <summary>
        /// Indicates if search is in progress
        /// </summary>
        private bool InProgressStatus
        {
            set
            {
                // The event fires only on an actual change, so setting the same value twice sends
                // nothing.
                if (_inProgress != value)
                {
                    _inProgress = value;
                    EventsHelper.Fire(EventSearchInProgressStatus, _inProgress);
                }
            }
        }

        /// <summary>
        /// Returns indication of search is in progress
        /// </summary>
        public bool InProgress
        {
            get { return _inProgress; }
        }

        /// <summary>
        /// Returns indication if search is in progress
        /// that was started to check off-line alarms
        /// </summary>
        public bool RefreshAlarmsInProgress
        {
            get { return _refreshAlarmsInProgress; }
        }

        /// <summary>
        /// Indicates if the last search was truncated
        /// </summary>
        public bool LastSearchTruncated
        {
            get { return _lastSearchTruncated; }
            set { _lastSearchTruncated = value; }
        }

        /// <summary>
        /// Indicates if last search was canceled
        /// </summary>
        public bool LastSearchCanceled
        {
            get { return _lastSearchCanceled; }
            set { _lastSearchCanceled = value; }
        }

        /// <summary>
        /// Indicates if last search had errors
        /// </summary>
        public bool LastSearchHadErrors
        {
            get { return _lastSearchHadErrors; }
            set { _lastSearchHadErrors = value; }
        }

        /// <summary>
        /// Returns the search criteria associated with the last search
        /// </summary>
        public UISearchCriteria CurrentSearchCriteria
        {
            get { return _currentSearchCriteria; }
        }

        /// <summary>
        /// Sets/gets the tabular page size
        /// tabular mode is not supported in this release
        /// </summary>
        public int TabularPageSize
        {
            get { return _tabularPageSize; }
            set { _tabularPageSize = value; }
        }

        /// <summary>
        /// Sets/gets the thumbnail page size
        /// </summary>
        public int ThumbnailPageSize
        {
            get { return _thumbnailPageSize; }
            set { _thumbnailPageSize = value; }
        }

        /// <summary>
        /// Sets/gets thd page mode
        /// </summary>
        public SearchPageMode PageMode
        {
            get { return _pageMode; }
            set { _pageMode = value; }
        }

        /// <summary>
        /// Indicates if the search was paused
        /// </summary>
        public bool Paused
        {
            get { return _paused; }
        }

        /// <summary>
        /// Returns the index in the list of search results that was returned as
        /// the first record of the last paged search action.
        /// </summary>
        public int FirstRecordNumber
        {
            get { return _firstResultIndex; }
        }

        /// <summary>
        /// Returns the total number of records
        /// </summary>
        public int TotalNumberOfRecords
        {
            get
            {
                 // Counts the list for the last search's result type, so use the paging getters
                 // that match that type.
                 return ResultType == SearchType.Incidents ?
                        _incidentSearchResults.Count : _videoSearchResults.Count;
            }
        }

        /// <summary>
        /// Returns the total number of pages
        /// </summary>
        public int TotalNumberOfPages
        {
            get
            {
                // Integer division rounds up: 23 records with pages of 10 give 22/10+1 = 3. With
                // no records, -1/10 truncates to 0, so one page is still reported.
                return (TotalNumberOfRecords - 1) / PageSize + 1;
            }
        }

        /// <summary>
        /// Max search batch size
        /// </summary>
        public int MaxBatchSize
        {
            set { _maxBatchSize = value; }
        }

        /// <summary>
        /// Current page size
        /// </summary>
        public int PageSize
        {
            get
            {
                // Always the thumbnail size. PageMode and TabularPageSize do not affect paging.
                return _thumbnailPageSize;
            }
        }

        #region events we send out

        /// <summary>
        /// Dispatched with the incidents received for a camera.
        /// </summary>
        public event GenericEventHandler<ServerViqID, List<UIIncident>> EventIncidentCameraSearchResults;
        /// <summary>
        /// Dispatched when search is completed or has failed for the camera.
        /// </summary>
        public event GenericEventHandler<ServerViqID, bool> EventCameraSearchCompleted;
        /// <summary>
        /// Dispacthed when the search manager has incident search results.
        /// </summary>
        public event GenericEventHandler<List<UIIncidentSearchResult>> EventIncidentSearchResults;

        /// <summary>
        /// Dispacthed when the search manager has video search results.
        /// </summary>
        public event GenericEventHandler<List<ServerVideoSearchResult>> EventVideoSearchResults;

        /// <summary>
        /// Dispatched when search starts to go or stops
        /// </summary>
        public event GenericEventHandler<bool> EventSearchInProgressStatus;

        /// <summary>
        /// Used by any client that changes search criteria
        /// </summary>
        public event GenericEventHandler<SearchCriteria> EventCriterionChanged;

        /// <summary>
        /// Used by any client that removes search criteria
        /// </summary>
        public event GenericEventHandler<SearchCriteria> EventCriterionRemoved;

        /// <summary>
        /// Dispatched when the list of video search results has been updated
        /// </summary>
        public event GenericEventHandler<bool> EventVideoSearchUpdate;

        /// <summary>
        /// Dispatched when the list of incident search results has been updated
        /// </summary>
        public event GenericEventHandler<bool> EventIncidentSearchUpdate;

        /// <summary>
        /// Dispatched with the search progress in percent
        /// </summary>
        public event GenericEventHandler<int> EventSearchProgress;

        #endregion

        #region handling search criteria

        public void AddActivityType(int type)
        {
            _currentSearchCriteria.AddActivityType(type);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.Activity);
        }

        public void RemoveActivityType(int type)
        {
            _currentSearchCriteria.RemoveActivityType(type);
            EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.Activity);
        }

        public void SetAlarmInput(bool state, bool use)
        {
            _currentSearchCriteria.SetAlarmInput(state, use);

            // use=false sends EventCriterionRemoved instead of EventCriterionChanged. The
            // acknowledgement, dwell time and scene change setters follow the same rule.
            if (use)
            {
                EventsHelper.Fire(EventCriterionChanged, SearchCriteria.AlarmInput);
            }
            else
            {
                EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.AlarmInput);
            }
        }

        public void AddCamera(UICamera camera)
        {
            AddCamera(camera.ID);
        }
        public void AddCamera(ServerViqID cameraId)
        {
            _currentSearchCriteria.AddCamera(cameraId);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.Camera);
        }

        public void RemoveCamera(UICamera camera)
        {
            RemoveCamera(camera.ID);
        }

        public void RemoveCamera(ServerViqID cameraId)
        {
            _currentSearchCriteria.RemoveCamera(cameraId);
            EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.Camera);
        }

        public void SetAcknowledgement(int delayMin, bool use)
        {
            _currentSearchCriteria.SetAcknowledgement(delayMin, use);

            if (use)
            {
                EventsHelper.Fire(EventCriterionChanged, SearchCriteria.AcknowledgementDelay);
            }
            else
            {
                EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.AcknowledgementDelay);
            }
        }

        public void SetTime(DateTime startTime, DateTime endTime, bool useLocalCameraTime)
        {
            _currentSearchCriteria.SetTime(startTime, endTime, useLocalCameraTime, false, 0);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.Time);
        }

        public void SetTimeInterval(int numHours)
        {
            _currentSearchCriteria.SetTimeInterval(numHours);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.Time);
        }

        public void AddObjectType(int type)
        {
            _currentSearchCriteria.AddObjectType(type);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.ObjectType);
        }
        
        public void RemoveObjectType(int type)
        {
            _currentSearchCriteria.RemoveObjectType(type);
            EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.ObjectType);
        }

        public void AddRuleName(string name)
        {
            _currentSearchCriteria.AddRuleName(name);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.RuleName);
        }

        public void RemoveRuleName(string name)
        {
            _currentSearchCriteria.RemoveRuleName(name);
            EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.RuleName);
        }
        public void AddTargetObject(ServerSearchAppearanceTargetID id)
        {
            _currentSearchCriteria.AddTargetObject(id);
            EventsHelper.Fire(EventCriterionChanged, SearchCriteria.ObjectAppearance);
        }

        public void RemoveTargetObject(ServerSearchAppearanceTargetID id)
        {
            _currentSearchCriteria.RemoveTargetObject(id);
            EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.ObjectAppearance);
        }

        public void SetDwellTime(int nDwelltimeSec, bool use)
        {
            _currentSearchCriteria.SetDwellTime(nDwelltimeSec, use);

            if (use)
            {
                EventsHelper.Fire(EventCriterionChanged, SearchCriteria.DwellTime);
            }
            else
            {
                EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.DwellTime);
            }
        }

        public void SetSceneChange(bool state, bool use)
        {
            _currentSearchCriteria.SetSceneChange(state, use);

            if (use)
            {
                EventsHelper.Fire(EventCriterionChanged, SearchCriteria.SceneChange);
            }
            else
            {
                EventsHelper.Fire(EventCriterionRemoved, SearchCriteria.SceneChange);
            }
        }

        /// <summary>
        /// Things used to indicate that search criteria has changed - this is only a wrapper,
        /// used to change SearchCriteria UI.
        /// </summary>
        /// <param name="type"></param>
        public void SearchCriteriaChanged(SearchCriteria type)
        {
            EventsHelper.Fire(EventCriterionChanged, type);
        }

        /// <summary>
        /// Things used to indicate that search criteria has changed - this is only a wrapper,
        /// used to change SearchCriteria UI.
        /// </summary>
        /// <param name="type"></param>
        public void SearchCriteriaRemoved(SearchCriteria type)
        {
            EventsHelper.Fire(EventCriterionRemoved, type);
        }
        /// <summary>
        /// Set incident search type text
        /// </summary>
        /// <param name="type"></param>
        /// <param name="text"></param>
        public void SetSearchTypeToText(SearchType type, string text)
        {
            // Null or empty text leaves any earlier text for the type in place.
            if (!string.IsNullOrEmpty(text))
            {
                _searchTypeToText[type] = text;
            }
        }
        /// <summary>
        /// Get incident search type text
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetSearchTypeToText(SearchType type)
        {
            // Returns an empty string when no text was stored for the type.
            string ss = "";
            if (_searchTypeToText.ContainsKey(type))
            {
                ss = _searchTypeToText[type];
            }
            return ss;
        }
        #endregion

        /// <summary>
        /// Returns all incident search result
        /// </summary>
        /// <returns>List of incident search results</returns>
        public List<UIIncidentSearchResult> GetAllIncidentSearchResults()
        {
            return _allIncidentSearchResults;
        }

        /// <summary>
        /// Returns a filtered list of incident search results starting at the specified index and including the
        /// specified number of matching results
        /// </summary>
        /// <param name="firstResultIndex">Index of the first matching result to be returned</param>
        /// <param name="numResults">Total number of matching incidents to be returned</param>
        /// <returns>List of incident search results</returns>
        public List<UIIncidentSearchResult> GetIncidentSearchResults(int firstResultIndex, int numResults)
        {
            // Returns null, not an empty list, when out of range. A negative start is clamped to
            // 0, so asking for the page before the first returns the first page again. Example: 23
            // records with page size 10, page 2 starts at 20 and returns 3 results.
            // TotalNumberOfRecords follows ResultType, so call this only after an incident search.
            int totalNumberOfRecords = TotalNumberOfRecords;

            // firstResultIndex is the 0-based index, so if it's equal to or larger than the number
            // of results, then it's out of range... 
            if (firstResultIndex >= totalNumberOfRecords)
            {
                return null;
            }
            if (firstResultIndex < 0)
            {
                _firstResultIndex = 0;
            }
            else
            {
                // _firstResultIndex moves here even when the count check below then returns null.
                _firstResultIndex = firstResultIndex;
            }

            if (_firstResultIndex + numResults > totalNumberOfRecords)
            {
                numResults = totalNumberOfRecords - _firstResultIndex;
            }

            if (numResults <= 0)
            {
                return null;
            }

            List<UIIncidentSearchResult> results = new List<UIIncidentSearchResult>(numResults);
            for (int i = _firstResultIndex; i < _firstResultIndex + numResults; i++)
            {
                results.Add(_incidentSearchResults.Values[i]);
            }

            return results;
        }

        /// <summary>
        /// Returns a filtered list of incident search results that fit into an indexed page.  If the page number
        /// extends past the end of the (filtered) list of incident search results, an empty list will be returned.
        /// </summary>
        /// <param name="pageNumber">Page number - zero based page number that must fall within a range 
        /// of [0..TotalNumberOfPages]</param>
        /// <returns>List of incident search results</returns>
        public List<UIIncidentSearchResult> GetIncidentSearchPage(int pageNumber)
        {
            return GetIncidentSearchResults(pageNumber * PageSize, PageSize);
        }

        /// <summary>
        /// Returns a filtered list of incident search results for the page immediately following the most recently
        /// requested page of results.  If the page number extends past the end of the (filtered) list of incident
        /// search results, an empty list will be returned.
        /// </summary>
        /// <returns>List of incident search results</returns>
        public List<UIIncidentSearchResult> GetIncidentSearchNextPage()
        {
            return GetIncidentSearchResults(_firstResultIndex + PageSize, PageSize);
        }

        /// <summary>
        /// Returns a filtered list of incident search results for the page immediately preceding the most recently
        /// requested page of results.  If the page number extends past the end of the (filtered) list of incident
        /// search results, an empty list will be returned.
        /// </summary>
        /// <returns>List of incident search results</returns>
        public List<UIIncidentSearchResult> GetIncidentSearchPreviousPage()
        {
            return GetIncidentSearchResults(_firstResultIndex - PageSize, PageSize);
        }

        /// <summary>
        /// Returns a filtered list of video search results starting at the specified index and including the
        /// specific number of matching results
        /// </summary>
        /// <param name="firstResultIndex">Index of the first matching result to be returned</param>
        /// <param name="numResults">Total number of matching incidents to be returned</param>
        /// <returns>List of incident search results</returns>
        public List<ServerVideoSearchResult> GetVideoSearchResults(int firstResultIndex, int numResults)
        {
            // Same rules as GetIncidentSearchResults. Call this only when ResultType is a video,
            // archive or events search.
            int totalNumberOfRecords = TotalNumberOfRecords;

            // firstResultIndex is the 0-based index, so if it's equal to or larger than the number
            // of results, then it's out of range... 
            if (firstResultIndex >= totalNumberOfRecords)
            {
                return null;
            }

            if (firstResultIndex < 0)
            {
                _firstResultIndex = 0;
            }
            else
            {
                _firstResultIndex = firstResultIndex;
            }

            if (_firstResultIndex + numResults > totalNumberOfRecords)
            {
                numResults = totalNumberOfRecords - _firstResultIndex;
            }

            if (numResults <= 0)
            {
                return null;
            }

            List<ServerVideoSearchResult> results = new List<ServerVideoSearchResult>(numResults);
            for (int i = _firstResultIndex; i < _firstResultIndex + numResults; i++)
            {
                results.Add(_videoSearchResults.Values[i]);
            }

            return results;
        }

        /// <summary>
        /// Returns a filtered list of video results that fit into an indexed page.  If the page number
        /// extends past the end of the (filtered) list of video search results, an empty list will be returned.
        /// </summary>
        /// <param name="pageNumber">Page number - zero based page number that must fall within a range 
        /// of [0..TotalNumberOfPages]</param>
        /// <returns>List of video search results</returns>
        public List<ServerVideoSearchResult> GetVideoSearchPage(int pageNumber)
        {
            return GetVideoSearchResults(pageNumber * PageSize, PageSize);
        }

        /// <summary>
        /// Returns a filtered list of video search results for the page immediately following the most recently
        /// requested page of results.  If the page number extends past the end of the (filtered) list of incident
        /// search results, an empty list will be returned.
        /// </summary>
        /// <returns>List of incident search results</returns>
        public List<ServerVideoSearchResult> GetVideoSearchNextPage()
        {
            return GetVideoSearchResults(_firstResultIndex + PageSize, PageSize);
        }

        /// <summary>
        /// Returns a filtered list of video search results for the page immediately preceding the most recently
        /// requested page of results.  If the page number extends past the end of the (filtered) list of incident
        /// search results, an empty list will be returned.
        /// </summary>
        /// <returns>List of incident search results</returns>
        public List<ServerVideoSearchResult> GetVideoSearchPreviousPage()
        {
            return GetVideoSearchResults(_firstResultIndex - PageSize, PageSize);
        }

        /// <summary>
        /// Returns an incident, searching. for it if needed
        /// <remarks>
        /// Currently, we have only this method - getting incident by id.
        /// It seems more efficient to combine search by alarm start
        /// and alarm's ID into one search
        /// </remarks>
        /// </summary>
        /// <returns>List of incident search results</returns>
        public UIIncident GetIncidentByStartAndID(UICamera camera, DateTime cameraStartTime, ServerViqID incidentID)
        {
            UIIncident res = null;
            // Returns null without searching while another search is running.
            if (InProgress == false)
            {
                UISearchCriteria searchCriteria = new UISearchCriteria();
                searchCriteria.Initialize();    
                searchCriteria.AddCamera(camera);
                searchCriteria.UseTimeInterval = false;
                searchCriteria.UseLocalCameraTime = true;
                // Searches a window of 10 seconds either side of the incident start, in camera
                // local time.
                searchCriteria.StartTime = cameraStartTime.AddSeconds(-10);
                searchCriteria.EndTime = cameraStartTime.AddSeconds(10);

                // Removing first keeps a single subscription when this method is called more than
                // once.
                EventSearchProgress -= on_GetIncidentByStartAndID_EventSearchProgress;
                EventSearchProgress += on_GetIncidentByStartAndID_EventSearchProgress;
                _getIncidentByStartAndIdComplete = false;
 
                CyvitixError err;
                _log.WriteVerbose("GetIncidentByStartAndID: camera: {0}, cameraStartTime: {1}, incidentID: {2}",
                    camera.ID.ToStringShort(), 
                    cameraStartTime.ToString("G"),
                    incidentID.ToString());

                // This replaces the current sorted incident results with the results of this
                // narrow search.
                StartIncidentSearch(false, searchCriteria, out err, 0);

                // Blocks the caller for up to 60 one-second sleeps. After that, the results found
                // so far are scanned even if the search has not finished.
                const int maxWaitSec = 60;
                for (int i = 0; i < maxWaitSec; i++)
                {
                    if (_getIncidentByStartAndIdComplete)
                    {
                        break;
                    }
                    _log.WriteVerbose("GetIncidentByStartAndID: still sleeping...");
                    Thread.Sleep(1000);
                }
                _log.WriteVerbose("GetIncidentByStartAndID: enough sleeping.  Found: {0} results", GetAllIncidentSearchResults().Count);

                // The overload used here does not clear _allIncidentSearchResults, so results from
                // earlier searches are scanned too.
                foreach (UIIncidentSearchResult result in GetAllIncidentSearchResults())
                {
                    if (result.Incident.ID == incidentID)
                    {
                        _log.WriteVerbose("GetIncidentByStartAndID: found requested result");
                        res = result.Incident;
                        break;
                    }
                }
            }
            _log.WriteVerbose("GetIncidentByStartAndID: leaving");
            return res;
        }

        private void on_GetIncidentByStartAndID_EventSearchProgress(int percent)
        {
            if (!InProgress)
            {
                _getIncidentByStartAndIdComplete = true;
            }
        }

        bool _getIncidentByStartAndIdComplete;

        /// <summary>
        /// Clear previous search results
        /// </summary>
        public void Init()
        {
            // Fires EventSearchInProgressStatus if a search was running. _unreportedIncidents and
            // _uniqueClips are not cleared here.
            InProgressStatus = false;
            _paused = false;
            _allIncidentSearchResults.Clear();
            _incidentSearchResults.Clear();
            _videoSearchResults.Clear();
            _incidentSearchResultsBuffer.Clear();
            _videoSearchResultsBuffer.Clear();
        }

        #region network calls to start/stop search and get alarm data

        /// <summary>
        /// Search for Incidents. 
        /// </summary>
        /// <param name="refreshingAlarms">True if we're searching for alarms to update the current list on the widget alarms window</param>
        /// <param name="searchCriteria">Criteria to search for including the time frame (required)</param>
        /// <param name="err">Returns the error info to the caller</param>
        /// <param name="maxTotalSize">Max size of the search results</param>
        /// <returns>If the search was started successfully or not</returns>
        public bool StartIncidentSearch(bool refreshingAlarms, 
            UISearchCriteria searchCriteria, out CyvitixError err, int maxTotalSize = 0)
        {
            // Lists are cleared before the server call, so a failed start still leaves the
            // previous incident results gone. The state fields below change only after the call
            // succeeds. Exceptions other than CyvitixException propagate to the caller.
            LastSearchCanceled = LastSearchTruncated = LastSearchHadErrors = false;
            _incidentSearchResults.Clear();
            _incidentSearchResultsBuffer.Clear();
            _uniqueClips.Clear();
            adjustTimeInterval(searchCriteria);
            try
            {
                _wsw.StartIncidentSearch(searchCriteria, maxTotalSize);
                err = null;
                _firstResultIndex = 0; 
                _searchResultType = SearchType.Incidents;
                _refreshAlarmsInProgress = refreshingAlarms;
                _lastPercDone = 0;
                InProgressStatus = true;
                return true;
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
        }
        /// <summary>
        /// Search for incidents
        /// </summary>
        /// <param name="err">Error info, returned by web service wrapper for errors, can't be null</param>
        public bool StartIncidentSearch(out CyvitixError err)
        {
            // Only this overload clears the flat list and the paused-update list. Refresh and
            // lookup searches keep them.
            _allIncidentSearchResults.Clear(); 
            _unreportedIncidents.Clear();
            return StartIncidentSearch(false, _currentSearchCriteria, out err);
        }

        /// <summary>
        /// Search for video clips
        /// </summary>
        /// <param name="err">Error info, returned by web service wrapper</param>
        public bool StartVideoSearch(out CyvitixError err)
        {
            LastSearchCanceled = LastSearchTruncated = LastSearchHadErrors = false;
            _videoSearchResults.Clear();
            _videoSearchResultsBuffer.Clear();
            adjustTimeInterval(_currentSearchCriteria);
            try
            {
                _wsw.StartVideoSearch(_currentSearchCriteria);
                err = null;
                _searchResultType = SearchType.Video;
                _firstResultIndex = 0;
                _lastPercDone = 0;
                InProgressStatus = true;
                return true;
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
        }

        private void adjustTimeInterval(UISearchCriteria searchCriteria)
        {
            // A relative interval becomes a fixed window ending now, each time a search starts.
            // For example, IntervalHours 4 at 14:00 gives 10:00 to 14:00 local time, with the kind
            // set to Unspecified.
            if (searchCriteria.UseTimeInterval)
            {
                Logger.Assert(searchCriteria.IntervalHours > 0);
                DateTime endTime = DateTime.Now;
                DateTime startTime = DateTime.Now - new TimeSpan(searchCriteria.IntervalHours, 0, 0);
                startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Unspecified);
                endTime = DateTime.SpecifyKind(endTime, DateTimeKind.Unspecified);
                searchCriteria.SetTime(startTime, endTime, false, true, 0);
            }
        }

        /// <summary>
        /// Search for video clips
        /// </summary>
        public bool StartVideoSearch()
        {
            CyvitixError err;
            return StartVideoSearch(out err);
        }

        /// <summary>
        /// Search for video clips in the archive
        /// </summary>
        /// <param name="searchingForEvents">Bool - TRUE if we're searching for events, FALSE if we're
        ///                                          searching for incidents</param>
        /// <param name="err">Error info, returned by web service wrapper</param>
        public bool StartVideoArchiveSearch(bool searchingForEvents, out CyvitixError err)
        {
            LastSearchCanceled = LastSearchTruncated = LastSearchHadErrors = false;
            _videoSearchResults.Clear();
            _videoSearchResultsBuffer.Clear();
            adjustTimeInterval(_currentSearchCriteria);
            
            // The archive search always reports a successful start. Failures on the worker thread
            // are only logged. Results come back through EventArchiveSearchResults to
            // videoSearchHandler.
            err = null;
            _searchResultType = searchingForEvents ? SearchType.ARCHIVED_ALARMS : SearchType.ALL_ARCHIVED_VIDEO;
            _firstResultIndex = 0;
            _lastPercDone = 0;
            InProgressStatus = true;

            MiscUtils.DoThread("ArchiveSearch", /*thread timeout*/ 3*60*1000 /*3 minutes*/, 
                /* the loop */
                () => {
                    // Sleep a little bit to give the UI time to get set up for dispatching UI events
                    System.Threading.Thread.Sleep(500);
                    // _currentSearchCriteria is read when the thread runs, after the 500 ms sleep,
                    // so changes made during that time are used.
                    VideoArchiveManager.GetInstance().FindResultsForCameras(
                        _currentSearchCriteria.CameraIds, searchingForEvents, _currentSearchCriteria.StartTime, 
                        _currentSearchCriteria.EndTime);
                }, 
                /* cleanup code (last to execute)*/ 
                (ex) =>
                {
                    if(ex != null)
                        _log.WriteError("Archive Search: Exception: " + ex.Message);
                },
                ThreadPriority.BelowNormal);
            return true;
        }

        /// <summary>
        /// Stop the search
        /// </summary>
        /// <param name="err">Error info, returned by web service wrapper</param>
        /// <returns>True if successful</returns>
        public bool StopSearch(out CyvitixError err)
        {
            try
            {
                // InProgress is cleared before the server call, so it stays false even when
                // stopping fails. Later callbacks then report 100 through calculateSearchProgress.
                // LastSearchCanceled is set only when the call succeeds.
                InProgressStatus = false;
                _wsw.StopSearch();
                err = null;
                LastSearchCanceled = true;
                return true;
            }
            catch (CyvitixException e)
            {
                err = e.Error;
                return false;
            }
        }

        /// <summary>
        /// Stops the incident and video search
        /// </summary>
        /// <returns>True if successful</returns>
        public bool StopSearch()
        {
            CyvitixError err;
            return StopSearch(out err);
        }

        /// <summary>
        /// Call this method after a search has completed to dispatch a EventSearchProgress event.
        /// </summary>
        public void ReportSearchCompleted()
        {
            _log.WriteVerbose("Report Search Completed");
            EventsHelper.Fire(EventSearchProgress, 100);
        }

        /// <summary>
        /// Toggle indicator of search pause
        /// </summary>
        public void Pause()
        {
            // Each call flips the state. Entering pause drops anything buffered earlier for the
            // current result type.
            _paused = !_paused;
            if (_paused)
            {
                if (ResultType == SearchType.Incidents)
                {
                    _incidentSearchResultsBuffer.Clear();
                    _unreportedIncidents.Clear(); 
                }
                else
                {
                    _videoSearchResultsBuffer.Clear();
                }
            }
            else 
            {
                if (ResultType == SearchType.Incidents)
                {
                    if (_incidentSearchResultsBuffer.Count > 0)
                    {
                        // Buffered results are merged under their ToString() key and skipped when
                        // that key is already in the list.
                        foreach (string key in _incidentSearchResultsBuffer.Keys)
                        {
                            UIIncidentSearchResult result = _incidentSearchResultsBuffer[key];
                            string resultKey = result.ToString();

                            if (!_incidentSearchResults.ContainsKey(resultKey))
                                _incidentSearchResults.Add(resultKey, result);
                        }
                        _incidentSearchResultsBuffer.Clear();
                        EventsHelper.Fire(EventIncidentSearchUpdate, true);
                    }

                    // _unreportedIncidents is not cleared here. It is emptied on the next pause or
                    // by StartIncidentSearch(out err).
                    if (_unreportedIncidents.Count > 0)
                        EventsHelper.Fire(EventIncidentSearchResults, _unreportedIncidents);
                }
                else
                {
                    if (_videoSearchResultsBuffer.Count > 0)
                    {
                        // Keyed as videoSearchHandler keys a result that arrives unpaused.
                        foreach (ServerVideoSearchResult result in _videoSearchResultsBuffer)
                        {
                            _videoSearchResults.Add(string.Format("{0:D3}_{1}_{2:D6}", result.confidence,
                                result.start.utcDate.Value.Ticks, _resultCounter++), result);
                        }
                        // The buffer is sent before it is cleared, and the same list object is
                        // passed. Listeners must use it during the event, because afterwards it is
                        // empty.
                        EventsHelper.Fire(EventVideoSearchResults, _videoSearchResultsBuffer);
                        _videoSearchResultsBuffer.Clear();
                        EventsHelper.Fire(EventVideoSearchUpdate, true);
                    }
                }
            }
        }
        #endregion
        #region event handlers

        private void incidentSearchHandler(List<UIIncidentSearchResult> results, List<CyvitixError> errors, 
            ServerCameraSearchStatus[] progress, int numResultsLeft, CyvitixError error)
        {
            // A server error ends handling of this callback before results or progress are
            // processed. No EventSearchProgress is sent for it.
            if (error != null)
            {
                _log.WriteError("Incident Search Results: Error occurred.");
                LastSearchHadErrors = true;
                EventsHelper.Fire(EventIncidentSearchUpdate, false);
                CyvitixMessageBox.Show(error, false);
                return;
            }

            // The last result on the current page is captured before the new batch is merged.
            // Afterwards, its index shows whether the batch pushed new results onto the page.
            int finalResultInPage = _firstResultIndex + PageSize - 1;
            int numResultsInPage = PageSize;

            UIIncidentSearchResult lastResult = null;
            // With fewer results than a page, the page is everything held so far. An empty list
            // gives -1, which the check further down treats as the first batch.
            if (_incidentSearchResults.Count < PageSize)
            {
                finalResultInPage = _incidentSearchResults.Count - 1;
                numResultsInPage = _incidentSearchResults.Count;
            }

            if (finalResultInPage >= 0 && finalResultInPage < _incidentSearchResults.Count)
            {
                lastResult = _incidentSearchResults.Values[finalResultInPage];
            }

            // In the CameraEventsManager, we need to know the timestamps of the clips that we've 
            // requested from the server.  We send out incident search results as they show up.
            if (results != null)
            {
                Dictionary<ServerViqID, List<UIIncident>> intermediateDictionary = new Dictionary<ServerViqID, List<UIIncident>>();

                ServerViqID curCameraId;
                foreach (UIIncidentSearchResult result in results)
                {
                    if (result != null && result.Incident != null && result.Incident.CameraIDs.Length > 0)
                    {
                        // Results are grouped by their first camera ID only. Incidents with no
                        // camera ID are not sent per camera, but are still stored and forwarded
                        // below.
                        curCameraId = result.Incident.CameraIDs[0];
                        if (!intermediateDictionary.ContainsKey(curCameraId))
                            intermediateDictionary[curCameraId] = new List<UIIncident>();

                        intermediateDictionary[curCameraId].Add(result.Incident);
                    }


                    // Refresh searches for the alarms window only feed the per-camera and results
                    // events. Nothing from them is kept in the result lists.
                    if (!_refreshAlarmsInProgress)
                    {
                         // The flat list keeps every result in arrival order, paused or not. It
                         // also keeps duplicates that are rejected from the sorted list.
                         _allIncidentSearchResults.Add(result);

                        if (_paused)
                        {
                            string key = makeClipKey(result);
                            if (_incidentSearchResultsBuffer.ContainsKey(key))
                            {
                                // Paused results are keyed by makeClipKey and running ones by
                                // ToString(). A duplicate is logged and left out of the sorted
                                // list or buffer.
                                _log.WriteError("SearchHandler: the clipKey is duplicate: {0}", key);
                            }
                            else
                            {
                                _incidentSearchResultsBuffer.Add(key, result);
                            }
                        }
                        else
                        {
                            string uniqueKey = result.ToString();
                            if (_incidentSearchResults.ContainsKey(uniqueKey))
                            {
                                _log.WriteError("SearchHandler: the result is duplicate: {0}", uniqueKey);
                            }
                            else
                            {
                                _incidentSearchResults.Add(uniqueKey, result);
                            }
                        }
                    }
                }

                // Send it out, once we aggregate all the data we need by CameraID
                foreach (ServerViqID key in intermediateDictionary.Keys)
                {
                    List<UIIncident> incidentsForCamera = intermediateDictionary[key];
                    _log.WriteVerbose("Search: Received {0} results for camera {1}", incidentsForCamera.Count, key.ToStringShort());
                    EventsHelper.Fire(EventIncidentCameraSearchResults, key, incidentsForCamera);
                }


                // While paused, the batch is held here and Pause() sends it on resume.
                if (Paused)
                {
                    _unreportedIncidents.AddRange(results);
                }
                else
                {
                    EventsHelper.Fire(EventIncidentSearchResults, results);
                }
            }

            if (errors != null)
            {
                _log.WriteError("Incident search errors:");
                foreach (CyvitixError error1 in errors)
                {                    
                    _log.WriteError(error1.FullErrorDescription);
                }
            }

            // Event out when the last result has arrived (if it's not "waiting" for Description)
            if (!_refreshAlarmsInProgress && !_paused && results != null && finalResultInPage < PageSize)
            {
                if (finalResultInPage < 0)
                {
                    _log.WriteVerbose("Incident Search Results: {0} First batch arrived", _incidentSearchResults.Count); 
                    EventsHelper.Fire(EventIncidentSearchUpdate, true);
                }
                else
                {
                    int idx = _incidentSearchResults.IndexOfValue(lastResult);
                    if (finalResultInPage != idx)
                    {
                        _log.WriteVerbose("Incident Search Results: {0} Last result on page changed", _incidentSearchResults.Count);
                        EventsHelper.Fire(EventIncidentSearchUpdate, true);
                    }
                    else if (numResultsInPage < PageSize && numResultsInPage < _incidentSearchResults.Count)
                    {
                        _log.WriteVerbose("Incident Search Results: {0} Page not full", _incidentSearchResults.Count);
                        EventsHelper.Fire(EventIncidentSearchUpdate, true);
                    }
                }
            }

            logProgress(progress, numResultsLeft, results == null ? 0 : results.Count);

            // EventSearchProgress can contain 100 percent even it's not ready
            // calculateSearchProgress() has more accurate logic
            bool isSearchCompleted;
            int percDone = calculateSearchProgress(progress, numResultsLeft, out isSearchCompleted);
            _log.WriteVerbose("calculateSearchProgress: percDone: {0}, isSearchCompleted: {1}", percDone, isSearchCompleted);
            _lastPercDone = percDone;
            
            // InProgress is cleared before EventSearchProgress fires below, so progress listeners
            // already see the search as finished. GetIncidentByStartAndID relies on this to stop
            // waiting.
            if (percDone >= 100)
            {
                InProgressStatus = false;
                checkErrors(errors, _incidentSearchResults.Count);
            }

            _log.WriteVerbose("Incident Search Progress: {0}", percDone);

            EventsHelper.Fire(EventSearchProgress, percDone);

            // continue getting results while search is not completed, but results might not show up
            if (isSearchCompleted && percDone < 100)
            {
                System.Threading.Thread.Sleep(10);
                _wsw.GetIncidentSearchResultsAsync();
            }

            if (isSearchCompleted)
            {
                // The refresh flag is cleared only on completion, so RefreshAlarmsInProgress stays
                // true until then.
                _refreshAlarmsInProgress = false;
                _log.WriteVerbose("Incident Search is completed");
            }
        }

        private void videoSearchHandler(List<ServerVideoSearchResult> results, List<CyvitixError> errors, 
            ServerCameraSearchStatus[] progress, int numResultsLeft, CyvitixError error)
        {
            if (error != null)
            {
                LastSearchHadErrors = true;
                EventsHelper.Fire(EventVideoSearchUpdate, false);
                CyvitixMessageBox.Show(error, false);
                return;
            }

            int finalResultInPage = _firstResultIndex + PageSize - 1;
            int numResultsInPage = PageSize;

            ServerVideoSearchResult lastResult = null;
            if (_videoSearchResults.Count < PageSize)
            {
                finalResultInPage = _videoSearchResults.Count-1;
                numResultsInPage = _videoSearchResults.Count;
            }

            if (finalResultInPage >= 0 && finalResultInPage < _videoSearchResults.Count)
            {
                lastResult = _videoSearchResults.Values[finalResultInPage];
            }

            if (results != null)
            {
                foreach (ServerVideoSearchResult res in results)
                {
                    // This runs before the key is built, so a widened clip is keyed by its widened
                    // start time.
                    ensureVideoResultLength(res);

                    // Key layout is confidence padded to 3 digits, then start ticks, then a
                    // 6-digit counter. For example, confidence 87 and counter 42 give
                    // "087_<ticks>_000042". The padding makes string order follow confidence, then
                    // start time, and the counter keeps equal pairs apart.
                    StringBuilder s = new StringBuilder();
                    s.AppendFormat("{0:D3}_", res.confidence);
                    s.Append(res.start.utcDate.Value.Ticks.ToString());
                    s.AppendFormat("_{0:D6}", _resultCounter++);
                    string key = s.ToString();
                    if (_paused)
                    {
                        _videoSearchResultsBuffer.Add(res);
                    }
                    else
                    {
                        if (_videoSearchResults.ContainsKey(key))
                        {
                            _log.WriteError("SearchHandler: the result is duplicate: {0}", key);
                        }
                        else
                        {
                            _videoSearchResults.Add(key, res);
                        }
                    }
                }
            }

            if (errors != null)
            {
                _log.WriteError("Video search errors:");
                foreach (CyvitixError error1 in errors)
                {
                    _log.WriteError(error1.FullErrorDescription);
                }
            }

            if (!_paused && results != null)
            {
                // Only the new batch is sent, not the whole list.
                EventsHelper.Fire(EventVideoSearchResults, results);

                if (finalResultInPage < PageSize)
                {
                    if (finalResultInPage < 0 || finalResultInPage != _videoSearchResults.IndexOfValue(
                        lastResult) || (numResultsInPage < PageSize && numResultsInPage < _videoSearchResults.Count))
                        EventsHelper.Fire(EventVideoSearchUpdate, true);
                }
            }

            logProgress(progress, numResultsLeft, results == null ? 0 : results.Count);

            // EventSearchProgress can contain 100 percent even it's not ready
            // calculateSearchProgress() has more accurate logic
            bool isSearchCompleted;
            int percDone = calculateSearchProgress(progress, numResultsLeft, out isSearchCompleted);
            _log.WriteVerbose("calculateSearchProgress: percDone: {0}, isSearchCompleted: {1}", percDone, isSearchCompleted);
            if (percDone >= 100)
            {
                InProgressStatus = false;
                checkErrors(errors, _videoSearchResults.Count);
            }
            _lastPercDone = percDone;

            EventsHelper.Fire(EventSearchProgress, percDone);

            // continue getting results while search is not completed, but results might not show up
            if (isSearchCompleted && percDone < 100)
            {
                System.Threading.Thread.Sleep(10);
                _wsw.GetVideoSearchResultsAsync();
            }
        }

        private void on_EventForce100Percent()
        {
            // Here EventSearchProgress fires before InProgress is cleared, so progress listeners
            // still see InProgress as true during this event.
            _lastPercDone = 100;
            EventsHelper.Fire(EventSearchProgress, 100);
            InProgressStatus = false;
        }

        private int calculateSearchProgress(ServerCameraSearchStatus[] progress, int numberOfResultsLeft, out bool isSearchCompleted)
        {
            // sometimes we dont get callback so it is now a logic issue.
            if (InProgress == false)
            {
                isSearchCompleted = true;
                return 100;
            }

            int totalExpFiles = 0;
            int totalProcFiles = 0;
            // With an empty array the loop adds nothing, and the zero-file branch below reports
            // 100 and completed.
            int cameras = progress.Length;
            Logger.Assert(cameras > 0);
            int waiting = 0;

            foreach (ServerCameraSearchStatus camera in progress)
            {
                switch (camera.cameraSearchState)
                {
                    // A truncated camera ends the whole calculation at once. Cameras after it in
                    // the array get no EventCameraSearchCompleted for this callback.
                    case ServerCameraSearchState.MAX_RESULTS_STOPPED: // search truncated
                        LastSearchTruncated = true;
                        isSearchCompleted = true;
                        return 100;
                    case ServerCameraSearchState.WAITING:
                        waiting++;
                        break;
                    case ServerCameraSearchState.FAILED:
                        // A failed camera leaves the count used for the estimate. When every
                        // camera has failed, the search is reported complete at 100.
                        cameras--;
                        LastSearchHadErrors = true;
                        EventsHelper.Fire(EventCameraSearchCompleted, camera.cameraId, false);
                        if (cameras == 0)
                        {
                            isSearchCompleted = true;
                            // When no cameras left, return search as completed
                            return 100;
                        }
                        break;
                    case ServerCameraSearchState.WORKING:
                    case ServerCameraSearchState.SUCCEEDED:
                        totalExpFiles += camera.totalFiles;
                        totalProcFiles += camera.processedFiles;
                        // This check runs on every callback, so listeners can get this event more
                        // than once for the same camera. It also fires for a camera that reports
                        // zero files.
                        if (camera.totalFiles == camera.processedFiles)
                            EventsHelper.Fire(EventCameraSearchCompleted, camera.cameraId, true);
                        break;
                    default:
                     Logger.Fail("Invalid camera search state");
                     break;
                }
            }

            // Reached when no working or finished camera reports any files. If nothing is waiting
            // either, there is no work left.
            if (totalExpFiles == 0)
            {
                if (waiting == 0)
                {
                    // No data from cameras and no pending requests
                    isSearchCompleted = true;
                    return 100;
                }
                else
                {
                    // Cameras is not ready yet
                    // we must avoid finishing search here because:
                    // - search can wait forever
                    // - some data will be missed if search completes here 
                    isSearchCompleted = false;
                    // Returning 1 rather than 0 or 100 keeps the search running and shows some
                    // progress while cameras have not yet reported files.
                    return 1;
                }
            }

            if (waiting > 0)
            {
                Logger.Assert(cameras > waiting);
                // Estimates the files of cameras still waiting from the average of the cameras
                // that have reported. Example: 4 active cameras with 1 waiting, and 300 files
                // expected from the other 3, gives 300 + 1*300/3 = 400. Failed cameras are already
                // out of cameras, and totalExpFiles > 0 means at least one camera is working or
                // done, so cameras - waiting is never zero here.
                totalExpFiles += waiting * totalExpFiles / (cameras - waiting);
            }

            int percDone = totalProcFiles * 100 / totalExpFiles;
            // Completion is judged on files alone, before the blend with pending results below. A
            // search can therefore be complete while the returned percentage is under 100, and the
            // handlers then poll again for the remaining results.
            isSearchCompleted = percDone == 100;

            if (numberOfResultsLeft > 0)
            {
                int currentResults = ResultType == SearchType.Incidents ? _incidentSearchResults.Count : _videoSearchResults.Count;
                // Blends file progress with result delivery. Example: 80% of files done, with 30
                // results held and 70 left, gives 30*100/100 = 30 and then (80 + 30) / 2 = 55.
                // Integer division truncates, so 99.9% reads as 99.
                int numberOfResultsPerc = currentResults * 100 / (numberOfResultsLeft + currentResults);
                percDone = (percDone + numberOfResultsPerc) / 2;

                // Only in this branch is the value held at or above the last one reported. Outside
                // it the value follows the file ratio alone and may be lower than before.
                if (percDone < _lastPercDone)
                {
                    percDone = _lastPercDone;
                }
            }
            _lastPercDone = percDone;
            return percDone;
        }

        private void checkErrors(List<CyvitixError> errors, int numResults)
        {
            if (errors != null && errors.Count > 0)
            {
                // Only the first error is reported. The message is the failed one when no results
                // came back, and the partial one otherwise.
                CyvitixError err = errors[0];
                CyvitixError newError;
                if (numResults == 0)
                {
                    newError = new CyvitixError("ErrSearchFailed");
                }
                else
                {
                    newError = new CyvitixError("ErrSearchPartial");
                }
                newError.InnerErrorDescription = err.ErrorDescription;

                // process special case errors
                if( (err.ErrorId == "SrvErrCameraSearch") ||
                    (err.ErrorId == "SrvErrCameraFileSearch") )
                {
                    // if the error is a camera search specific error, parse the error description to get camera specific data
                    if (err.Parameters != null && err.Parameters.Count > 0)
                    {
                        // The first parameter is a camera ID string. The camera name found from it
                        // is formatted into the localized text for the error ID.
                        string faultyCameraId = err.Parameters[0];
                        string faultyCameraName = UICamera.FindCameraNameFromStringId(faultyCameraId);
                        newError.ErrorDescription = String.Format(UIText.Get(err.ErrorId), faultyCameraName);
                    }

                    // if camera log search, add details from inner error
                    if (err.ErrorId == "SrvErrCameraSearch" && !string.IsNullOrEmpty(err.InnerErrorMessage))
                    {
                        newError.ErrorDescription += "\r\n(" + err.InnerErrorMessage + ")";
                    }
                    
                    // hide the plugin search specific inner error that relates to the camera name and reason - not enough space
                    // in error dialog to show this information
                    newError.InnerErrorDescription = "";
                }

                LastSearchHadErrors = true;
                CyvitixMessageBox.Show(newError, true);
            }
        }
        #endregion

        #region private methods

        // used to eliminate duplicates
        Dictionary<string, UIIncidentSearchResult> _uniqueClips;

        /// <summary>
        /// Static and never reset in this class, so the suffix keeps growing across searches. Keys
        /// stay distinct even when confidence and start time match.
        /// </summary>
        static int _resultCounter = 0;
        // incident search results are keyed by the string representation of the result

        private string makeClipKey(UIIncidentSearchResult result)
        {
            // An empty key means there is no incident to key on.
            if (result == null)
            {
                return "";
            }

            UIIncident incident = result.Incident;

            if (incident == null)
            {
                return "";
            }

            // No longer weed out duplicates, per FV-11504.  Validation thinks that we should
            // just show the duplicates in the list, since they'd rather see 9/10 clips than 3/10.
            return result.ToString();
        }

        /// <summary>
        ///  there's a case when 2 clips might be sent with the same key, we add
        ///  only the first one and store in _uniqueClips.
        ///  Rarely (on basement search only) 2 clips might have the same key
        ///  but come in different order. We'll add the last one.
        /// </summary>
        /// <param name="result"></param>
        /// <remarks>
        /// if there's a possibility of duplicates, some event should arrive
        /// later with updated data.
        /// </remarks>
        /// <returns>true if duplicate was found and resolved</returns>
        private bool ensureUniqueClip(UIIncidentSearchResult result)
        {
            string key = makeClipKey(result);

            if (key != "")
            {
                if (!_uniqueClips.ContainsKey(key))
                {
                    _uniqueClips.Add(key, result);
                    return true;
                }
                else
                {
                    UIIncidentSearchResult existing = _uniqueClips[key];
                    if (result.Incident != null && result.Incident.ServerStartTime != null &&
                        existing.Incident != null && existing.Incident.ServerStartTime != null 
                        // Both incidents have a server start time at this point, but no need to worry about
                        // comparing the local camera start time, since those two clips aren't going to be
                        // duplicates if the server itself thinks they're different
                        )
                    {
                        DateTime oldResultStartTime = existing.Incident.ServerStartTime.utcDate.GetValueOrDefault();
                        DateTime newResultStartTime = result.Incident.ServerStartTime.utcDate.GetValueOrDefault();
                        if (newResultStartTime < oldResultStartTime)
                        {
                            // this second result is actually older than the first result, keep the
                            // second but do not show it - we won't know until later that they are duplicates
                            // and have different durations
                            _uniqueClips.Remove(key);
                            _uniqueClips.Add(key, result);
                            string resultKey = existing.ToString();

                            _incidentSearchResults.Remove(resultKey);
                            _incidentSearchResultsBuffer.Remove(key);

                            // force the duration to be the longest, in seconds, that we have
                            if (existing.Incident.ServerEndTime != null && result.Incident.ServerEndTime != null)
                            {
                                DateTime oldResultEndTime = existing.Incident.ServerEndTime.utcDate.GetValueOrDefault();
                                DateTime newResultEndTime = result.Incident.ServerEndTime.utcDate.GetValueOrDefault();

                                if (oldResultEndTime != DateTime.MinValue &&
                                    oldResultEndTime != DateTime.MaxValue &&
                                    newResultEndTime != DateTime.MinValue &&
                                    newResultEndTime != DateTime.MaxValue &&
                                    oldResultEndTime > newResultEndTime)
                                {
                                    result.Incident.ServerEndTime.utcDate = oldResultEndTime;
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void ensureVideoResultLength(ServerVideoSearchResult res)
        {
            // we can get result where start == end and we do not play it
            if (res.start != null && res.start.utcDate != null &&
                res.end != null && res.end.utcDate != null)
            {
                DateTime start = res.start.utcDate.GetValueOrDefault();
                DateTime end = res.end.utcDate.GetValueOrDefault();
                // Clips under 2 seconds are widened by 5 seconds on each side. A clip with start
                // equal to end at 12:00:00 becomes 11:59:55 to 12:00:05. The result object is
                // changed in place, so listeners see the widened times.
                if ((end - start).TotalSeconds < 2)
                {
                    res.start.utcDate = start.AddSeconds(-5);
                    res.end.utcDate = end.AddSeconds(5);
                }
            }
        }

        private void logProgress(ServerCameraSearchStatus[] progress, int numberOfResultsLeft, int numberOfResultsReceived)
        {
            // Example output: "3 (<id> Work 5 of 10) Left: 7" for 3 results received, one camera
            // with 5 of 10 files done, and 7 results left.
            string progressState = $"{numberOfResultsReceived} ";

            foreach (ServerCameraSearchStatus status in progress)
            {
                string cameraSearchState = "";

                switch (status.cameraSearchState)
                {
                    case ServerCameraSearchState.WAITING:
                        cameraSearchState = "Wait";
                        break;
                    case ServerCameraSearchState.FAILED:
                        cameraSearchState = "Fail";
                        break;
                    case ServerCameraSearchState.WORKING:
                        cameraSearchState = "Work";
                        break;
                    case ServerCameraSearchState.SUCCEEDED:
                        cameraSearchState = "Succ";
                        break;
                    case ServerCameraSearchState.MAX_RESULTS_STOPPED:
                        cameraSearchState = "Stop";
                        break;
                }
                var cameraProgressState = "(" + status.cameraId.ToStringShort() + " " + cameraSearchState + " "
                                          + status.processedFiles + " of " + status.totalFiles + ")";
                progressState += cameraProgressState;
            }
            progressState += " Left: " + numberOfResultsLeft;

            _log.WriteVerbose("logProgress: " + progressState);
        }

        #endregion
    }
}
