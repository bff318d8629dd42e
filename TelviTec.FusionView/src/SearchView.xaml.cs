/*
 * Hosts the search parameters panel and the search results. It builds an incident short list and a
 * video results table and places them into the placeholders of the shared SearchResults instance.
 * Video results are handled for the whole life of the view. Incident results and the in-progress
 * status are attached when a search starts and detached when it ends; the incident handler is
 * removed only after a short delay, just before CompleteSearch. Double clicking cameras or groups
 * in the camera tree adds them to the search manager's camera filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using TelviTec.FusionView.Controls;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    public partial class SearchView : CameraExplorerClient
    {
        internal IncidentShortList _shortList;
        private VideoResultsTable _videoList;

        SearchResults _searchResults;

        DataManager _dm;
        SecurityManager _sm;
        SearchManager _searchMgr;

        /// <summary>
        /// In mini view mode the constructor returns before InitializeComponent, so every field
        /// stays null and no events are attached.
        /// </summary>
        public SearchView()
        {
            // Don't construct components if in miniview mode
            if (DebugIni.MiniView)
                return;

            InitializeComponent();

            _shortList = new IncidentShortList();
            _videoList = new VideoResultsTable();

            _searchResults = SearchResults.GetInstance();

            _dm = DataManager.GetInstance();
            _sm = SecurityManager.GetInstance();
            _searchMgr = SearchManager.GetInstance();

            xSearchParams.SearchSummary.MySearchResults = _searchResults;

            // NaN is WPF's Auto size, so both tables take their size from the placeholder panel's
            // layout instead of a fixed value.
            _shortList.Width = Double.NaN;
            _shortList.Height = Double.NaN;
            _searchResults.PlaceholderForIncidentShortList.Children.Add(_shortList);

            _searchResults.EventSwitchIncidentThumbnailToList += on_xSearchResults_EventSwitchIncidentThumbnailToList;

            _videoList.Width = Double.NaN;
            _videoList.Height = Double.NaN;
            _searchResults.PlaceholderForVideoResultsTable.Children.Add(_videoList);
            _searchResults.EventSwitchVideoThumbnailToList += on_xSearchResults_EventSwitchVideoThumbnailToList;

            _searchResults.EventPresentationTypeChanged += xSearchResults_EventPresentationTypeChanged;

            // Video results stay subscribed from here on, unlike incident results, which are
            // attached per search in on_EventStartingSearch.
            _searchMgr.EventVideoSearchResults += on_sm_EventVideoSearchResults;
            xSearchParams.SearchSummary.EventStartingSearch += on_EventStartingSearch;
            xSearchParams.SearchSummary.EventSearchEnded += on_EventSearchEnded;


        }

        void xSearchResults_EventPresentationTypeChanged(bool showThumbnails)
        {
            // Only the switch to thumbnails is handled: the thumbnail view opens on the item
            // chosen by getItemToDisplayInThumbnails, which may be null.
            if (showThumbnails)
            {
                object itemToDisplay = getItemToDisplayInThumbnails();
                _searchResults.SetCurrentPage(itemToDisplay);
                
            }
        }

        void on_EventSearchInProgressStatus(bool inProgress)
        {
            // A false status is ignored, so the tables are only told when a search starts.
            if (inProgress)
            {
                _shortList.OnSearchStarted();
                _videoList.OnSearchStarted();
            }
        }

        private void on_sm_EventIncidentSearchResults(List<UIIncidentSearchResult> newResults)
        {
            // Appearance hunt is enabled only for incident result types, and the Confidence column
            // is shown only when the current criteria use appearance.
            _shortList.EnableAppearanceHunt = (_searchMgr.ResultType == SearchType.Incidents);
            if (_searchMgr.CurrentSearchCriteria.UseAppearance)
                _shortList.incidentList.Columns["Confidence"].Visible = true;
            else
                _shortList.incidentList.Columns["Confidence"].Visible = false;
            _shortList.OnIncidentSearchResults(newResults);

        }

        void on_sm_EventVideoSearchResults(List<ServerVideoSearchResult> newResults)
        {
            // Appearance hunt in the video table is enabled only when the current result type is
            // Videos.
            _videoList.EnableAppearanceHunt = (_searchMgr.ResultType == SearchType.Videos);
            _videoList.OnVideoSearchResults(newResults);
        }

        private void on_xSearchResults_EventSwitchIncidentThumbnailToList(UIIncident incident)
        {
            _shortList.ScrollToIncident(incident);
        }

        private void on_xSearchResults_EventSwitchVideoThumbnailToList(ServerVideoSearchResult resultToDisplay)
        {
            _videoList.ScrollToVideoResult(resultToDisplay);
        }

        private void ShowParamsAndResults()
        {
            // Equal star shares give each of the two rows half the grid height.
            LayoutRoot.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            LayoutRoot.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
        }

        private void HideParams()
        {
            // Collapses row 0 to zero height and gives all the space to row 1; HideResults does
            // the reverse.
            LayoutRoot.RowDefinitions[0].Height = new GridLength(0);
            LayoutRoot.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
        }
        private void HideResults()
        {
            LayoutRoot.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            LayoutRoot.RowDefinitions[1].Height = new GridLength(0);
        }
        private void onIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                Logger.GetInstance().WriteAction("Switched to Search View.");

                // Each time the view becomes visible, the rules for the root device group are
                // requested again, with this view passed to the asynchronous call.
                UICameraGroup group = _dm.GetRootDeviceGroup();
                _dm.GetRulesForCameraGroupAsync(this, group, false);
            }
        }

        void on_EventStartingSearch()
        {
            // Removing before adding keeps exactly one subscription even if a search start is
            // raised twice, since removing a handler that is not attached does nothing.
            _searchMgr.EventIncidentSearchResults -= on_sm_EventIncidentSearchResults;
            _searchMgr.EventIncidentSearchResults += on_sm_EventIncidentSearchResults;
            _searchMgr.EventSearchInProgressStatus -= on_EventSearchInProgressStatus;
            _searchMgr.EventSearchInProgressStatus += on_EventSearchInProgressStatus;
            _searchResults.StartingSearch();
        }

        void on_EventSearchEnded()
        {
            // Status is detached at once, so no further in-progress notifications reach the tables
            // after the search ends.
            _searchMgr.EventSearchInProgressStatus -= on_EventSearchInProgressStatus;

            // The incident handler stays attached for about 10 ms more, so incident results raised
            // in that window still reach the short list before CompleteSearch runs.
            MiscUtils.DoAfterMilliseconds(10, delegate()
            {
                _searchMgr.EventIncidentSearchResults -= on_sm_EventIncidentSearchResults;
                _searchResults.CompleteSearch();
            });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            xSearchParams.Results = _searchResults;
        }

        public override void OnCameraTreeDoubleClick(object sender, RoutedEventArgs e)
        {
            // Double clicks are ignored while a search is running, so the camera filter cannot
            // change mid-search.
            if (_searchMgr.InProgress)
                return;

            CameraTree tree = sender as CameraTree;
            if (tree == null)
            {
                Logger.Fail("Received DoubleClick event not from CameraTree");
                return;
            }

            // An exception ends the loop; cameras already added stay added, and nothing reaches
            // the caller.
            try
            {
                foreach (TreeNode treeViewItem in tree.SelectedTreeNodes)
                {
                    if (treeViewItem == null)
                    {
                        Logger.Fail("AddButton_Click: CameraTree.SelectedTreeNode is null!");
                        continue;
                    }

                    // A group is expanded into all of its camera IDs, and IDs that DataManager
                    // cannot resolve or that belong to disabled cameras are skipped. A single
                    // camera node has no enabled check.
                    if (treeViewItem.Tag is UICameraGroup)
                    {
                        UICameraGroup grp = treeViewItem.Tag as UICameraGroup;
                        List<ServerViqID> cameraIDList = grp.AllCameraIDs;
                        foreach (ServerViqID cameraId in cameraIDList)
                        {
                            UICamera cam = _dm.FindCamera(cameraId);
                            if ((cam != null) && cam.IsEnabled)
                            {
                                // Dwell searches in the past add cameras without the permission
                                // check; every other criteria type needs IsAllowed(512L, ...) to
                                // pass for that camera.
                                if (_searchMgr.CriteriaType == SearchType.DwellAtLocationInThePast || _searchMgr.CriteriaType == SearchType.DwellNearCameraInThePast)
                                    addCameraToSearchFilter(cam);
                                else if (_sm.IsAllowed(512L, cam.ID))
                                    addCameraToSearchFilter(cam);
                            }
                        }
                    }
                    else if (treeViewItem.Tag is UICamera)
                    {
                        UICamera cam = treeViewItem.Tag as UICamera;
                        if (_searchMgr.CriteriaType == SearchType.DwellAtLocationInThePast || _searchMgr.CriteriaType == SearchType.DwellNearCameraInThePast)
                            addCameraToSearchFilter(cam);
                        else if (_sm.IsAllowed(512L, cam.ID))
                            addCameraToSearchFilter(cam);
                    }
                }
            }
            catch (Exception)
            {
            }

            return;
        }

        private void addCameraToSearchFilter(UICamera camera)
        {
            // Video servers are never added to the filter, whichever path called this.
            if (camera.IsVideoServer)
            {
                // Do not add the camera
                return;
            }

            _searchMgr.AddCamera(camera);
        }

        private object getItemToDisplayInThumbnails()
        {
            ControlLib.DataGrid thumbnailGridView = null;
            // The grid is chosen by result type: incidents use the short list, and every other
            // type uses the video table.
            if (_searchMgr.ResultType == SearchType.Incidents)
                thumbnailGridView = _shortList.incidentList;
            else
                thumbnailGridView = _videoList.xVideoResultTable;

            if (thumbnailGridView != null)
            {
                int index = thumbnailGridView.GetTopVisibleIndex();

                if (index >= 0)
                {
                    if (thumbnailGridView.SelectedIndex >= 0)
                    {
                        double itemsPerPage = thumbnailGridView.GetNumItemsPerPage();
                        if (itemsPerPage > 0)
                        {
                            // The selection wins only if it lies on the visible page. For example,
                            // with a top index of 20 and 10 items per page, selection 25 returns
                            // the selected item, while selection 32 falls through to Items[20].
                            if (thumbnailGridView.SelectedIndex >= index && thumbnailGridView.SelectedIndex < (index + itemsPerPage))
                            {
                                return thumbnailGridView.SelectedItem;
                            }
                        }
                    }
                    return thumbnailGridView.Items[index];  //main will pick whichever thumbnail is closest to the top
                }
            }
            // Reached when the top visible index is negative, for example when nothing is visible.
            return null;
        }
    }
}
