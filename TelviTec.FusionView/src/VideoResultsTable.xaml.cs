/*
 * Shows video search results in a grid and opens, scrolls to or exports them. OnSearchStarted
 * empties the row collection and sorts it by StartTime descending; OnVideoSearchResults then
 * appends one VideoResultRow for each server result. Double-clicking text or an image plays the
 * selected result in the playback window and raises OnDoubleClick. Right-clicking fixes the
 * selection into _menuTargets, which the Export menu item then queues for export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    public partial class VideoResultsTable : UserControl
    {
        /// <summary>
        /// This value is passed to the playback window each time ShowRow opens a recording; it
        /// defaults to true.
        /// </summary>
        public bool EnableAppearanceHunt
        {
            get
            {
                return _enableAppearanceHunt;
            }
            set
            {
                _enableAppearanceHunt = value; 
            }
        }

        #region Private Members

        /// <summary>
        /// Backing store for the grid. It changes only through Clear and OnVideoSearchResults; the
        /// sort is applied by the grid's collection view.
        /// </summary>
        private ObservableCollection<VideoResultRow> _videoResultCollection = new ObservableCollection<VideoResultRow>();

        private ContextMenu _contextMenu = null;
        /// <summary>
        /// Snapshot of the selected rows taken at the last right-click and read by Export; it is
        /// still set after the menu closes.
        /// </summary>
        private List<VideoResultRow> _menuTargets = null;
        
        #endregion
        
        private bool _enableAppearanceHunt = true;

        private Logger _log = Logger.GetInstance();
        private DataManager _dm = DataManager.GetInstance();
        private SearchManager _sm = SearchManager.GetInstance();
        
        public VideoResultsTable()
        {
            InitializeComponent();
            
            Xceed.Wpf.DataGrid.DataGridCollectionView collectionView = new Xceed.Wpf.DataGrid.DataGridCollectionView(_videoResultCollection);
            // ItemsSource only forwards to the inner grid and has no getter.
            this.ItemsSource = collectionView;  

            createDropOptionsContextMenu();
        }

        #region Public Properties
        public System.Collections.IEnumerable ItemsSource
        {
            set 
            { 
                xVideoResultTable.ItemsSource = value; 
            }
        }
        #endregion

        #region Public Methods
        public void Clear()
        {
            _videoResultCollection.Clear();
        }

        /// <summary>
        /// The sort is cleared and added again, so only the StartTime descending order remains,
        /// whatever was set before.
        /// </summary>
        public void OnSearchStarted()
        {
            // We need to be able to changed data at this point.
            this.Clear();

            // Ensure we are sorted properly.
            xVideoResultTable.Items.SortDescriptions.Clear();
            xVideoResultTable.Items.SortDescriptions.Add(new SortDescription("StartTime", ListSortDirection.Descending));
        }

        /// <summary>
        /// A null list adds nothing; rows are appended and placed by the grid's sort, not by
        /// arrival order.
        /// </summary>
        public void OnVideoSearchResults(List<ServerVideoSearchResult> videoResults)
        {
            
            if (videoResults != null)
            {
                foreach (ServerVideoSearchResult result in videoResults)
                {
                    _videoResultCollection.Add(new VideoResultRow(result));
                }
            }
        }

        /// <summary>
        /// The 200 ms delay gives the grid time to take in newly added rows before the search. Rows
        /// are matched on their Origin, and only the first match is scrolled to.
        /// </summary>
        public void ScrollToVideoResult(ServerVideoSearchResult resultToDisplay)
        {
            if (resultToDisplay == null) return;

            MiscUtils.DoAfterMilliseconds(200, delegate()
            {
                for (int i = 0; i < xVideoResultTable.Items.Count; i++)
                {
                    VideoResultRow row = xVideoResultTable.Items[i] as VideoResultRow;
                    if (row != null && row.Origin == resultToDisplay)
                    {
                        xVideoResultTable.ScrollToIndex(i);
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing unless the selected row has an origin, camera id and start, and the camera
        /// is known to the DataManager.
        /// </summary>
        public void ShowRow()
        {
            VideoResultRow resultRow = xVideoResultTable.SelectedItem as VideoResultRow;
            if (resultRow != null && 
                resultRow.Origin != null && 
                resultRow.Origin.cameraID != null && 
                resultRow.Origin.start != null)
            {
                UICamera camera = _dm.FindCamera(resultRow.Origin.cameraID);
                if (camera != null)
                {
                    DateTime startTime = resultRow.Origin.start.utcDate.Value;
                    DateTime displayTime = startTime;

                    // If we have a valid (reasonable) offset, apply the shift
                    if (displayTime != DateTime.MinValue && 
                        displayTime != DateTime.MaxValue &&
                        resultRow.Origin.start.offsetMinutes > -24 * 60 &&
                        resultRow.Origin.start.offsetMinutes < 24 * 60)
                    {
                        displayTime = displayTime.AddMinutes(resultRow.Origin.start.offsetMinutes);
                    }
            
                    // Just a temporary value - should be messaged with the server
                    DateTime endTime = startTime.AddSeconds(30);
                    if (resultRow.Origin.end != null)
                    {
                        if (resultRow.Origin.end.utcDate != null)
                        {
                            endTime = resultRow.Origin.end.utcDate.Value;
                        }
                    }

                    Movie recording = null;

                    // Notable-event and approved results both open as ArchivedMovie, and only
                    // notable events set badEvent; every other result type goes through
                    // MovieFactory.CreateHistorical.
                    switch (_sm.ResultType)
                    {
                        case SearchType.VideoNotableEvent:
                            // Fall Through                       
                        case SearchType.VideoApproved:
                            {
                                bool badEvent = _sm.ResultType == SearchType.VideoNotableEvent;  // Draw the appearance boxes in red.
                                recording = new ArchivedMovie(resultRow.Origin.cameraID, displayTime, startTime, endTime, badEvent);
                                break;
                            }
                        default:
                            {
                                recording = MovieFactory.CreateHistorical(resultRow.Origin.cameraID, displayTime, startTime, endTime);
                                break;
                            }
                    }
                    PlaybackWindow.GetInstance().OpenWithHistoricalStream(recording, this.EnableAppearanceHunt);
                }                
            }
        }

        public bool IsRowSelected()
        {
            VideoResultRow resultRow = xVideoResultTable.SelectedItem as VideoResultRow;
            return (resultRow != null);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the menu once, with a single Export item, and reuses it on every right-click.
        /// </summary>
        private void createDropOptionsContextMenu()
        {
            _contextMenu = new ContextMenu();

            MenuItem menuItem = new MenuItem();
            menuItem.Header = UIText.Get("ExportVideo");
            menuItem.Click += new System.Windows.RoutedEventHandler(on_menuItemExport_Click);
            _contextMenu.Items.Add(menuItem);


            // Closing detaches the menu from the control, so it appears only when
            // on_MouseRightButtonUp assigns it again.
            _contextMenu.Closed += new System.Windows.RoutedEventHandler(on_DropOptionsContextMenu_Closed);
        }

        private void showDropOptionsContextMenu()
        {
            this.ContextMenu = _contextMenu;
            this.ContextMenu.IsOpen = true;
        }

        #endregion
        #region Events

        /// <summary>
        /// Row backgrounds are recomputed on every layout pass, so they follow sorting and newly
        /// added rows.
        /// </summary>
        void OnLayoutUpdated(object sender, EventArgs e)
        {
            xVideoResultTable.SetRowBackgrounds();
        }

        public delegate void OnDoubleClickHandler();
        public event OnDoubleClickHandler OnDoubleClick;
        
        /// <summary>
        /// Only double-clicks whose original source is a TextBlock or an Image open the selected
        /// row. The event is marked handled in every case, including when nothing opens.
        /// </summary>
        public void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock || e.OriginalSource is Image)
            {                               
                this.ShowRow();

                if (OnDoubleClick != null)
                {
                    // Fire the event since we did a 'ShowRow' so other controls
                    // know what just happened.
                    OnDoubleClick();
                }
            }
            e.Handled = true;
        }

   
        /// <summary>
        /// If the clicked row is not already selected, it replaces the selection; otherwise the
        /// existing multi-selection is kept. The selected rows become _menuTargets before the menu
        /// opens.
        /// </summary>
        void on_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            _log.WriteAction("VideoResultsTable: on_MouseRightButtonUp");

            Xceed.Wpf.DataGrid.DataRow row = xVideoResultTable.FindRowAtMousePoint();
            if (row == null) return;
            object mouseTarget = row.DataContext;

            // We gotta select it before we can access SelectedItems
            if (mouseTarget != null && !xVideoResultTable.SelectedItems.Contains(mouseTarget))
            {
                _log.WriteVerbose("VideoResultsTable: on_MouseRightButtonUp: Row at mouse was not selected.  Redoing selection");

                xVideoResultTable.SelectedItems.Clear();
                xVideoResultTable.SelectedItems.Add(mouseTarget);
            }

            _menuTargets = new List<VideoResultRow>();
            foreach (VideoResultRow menuTarget in xVideoResultTable.SelectedItems)
            {
                if (menuTarget != null) { _menuTargets.Add(menuTarget); }
            }
            
            this.showDropOptionsContextMenu();
        }

        /// <summary>
        /// Queues one export for each target that has a camera id, start and end. Both times are
        /// marked as UTC kind, and the start's offset is used for the whole clip.
        /// </summary>
        void on_menuItemExport_Click(object sender, RoutedEventArgs e)
        {
            if (_menuTargets != null)
            {
                foreach (VideoResultRow resultRow in _menuTargets)
                {
                    ServerVideoSearchResult result = resultRow.Origin;
                    if (result != null && result.cameraID != null && result.start != null && result.end != null)
                    {
                        ServerViqID cameraId = result.cameraID;
                        DateTime startUtc = DateTime.SpecifyKind(result.start.utcDate.Value, DateTimeKind.Utc);
                        DateTime endUtc = DateTime.SpecifyKind(result.end.utcDate.Value, DateTimeKind.Utc);
                        int offsetMins = result.start.offsetMinutes;
                        ExportedItemsManager.Current.Enqueue(cameraId, startUtc, endUtc, offsetMins, null);
                    }
                }
            }
        }


        /// <summary>
        /// Clearing ContextMenu stops ordinary right-clicks from reopening the menu without a fresh
        /// _menuTargets.
        /// </summary>
        void on_DropOptionsContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.ContextMenu = null;
        }

        #endregion
    }

}
