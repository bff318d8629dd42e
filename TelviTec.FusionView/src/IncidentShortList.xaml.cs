/*
 * Shows incidents in an Xceed data grid and keeps each row's acknowledged and false-alarm flags in
 * step with events from the singleton SecurityManager and IncidentManager. A search calls
 * OnSearchStarted first, which empties the backing collection and sorts newest first, and then
 * OnIncidentSearchResults, which appends one IncidentRow per result. Callers can also point
 * ItemsSource at IncidentsDataSet.IncidentsRow objects, so every lookup handles both row shapes. A
 * right-click selects the row under the mouse, records the selected incidents in _menuTargets and
 * opens a one-item context menu whose export item queues those incidents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for IncidentShortList.xaml
    /// </summary>
    public partial class IncidentShortList : UserControl
    {
        /// <summary>
        /// The event starts with an empty lambda, so OnMouseDoubleClick can raise it without a null
        /// check.
        /// </summary>
        public delegate void OnDoubleClickHandler();
        public event OnDoubleClickHandler OnDoubleClick = () => { };

        /// <summary>
        /// The constructor wraps this collection in a DataGridCollectionView, so rows added or
        /// cleared here appear in the grid only while that view is the grid's source.
        /// </summary>
        private ObservableCollection<IncidentRow> _incidentCollection;
        private SecurityManager _sm;
        private IncidentManager _incidentMgr;
        private Logger _log;
        private Window _owner;
        private bool _enableAppearanceHunt;
        private ContextMenu _contextMenu;
        /// <summary>
        /// Filled on each right-click and read by the export item, so an export always acts on the
        /// selection from the last right-click on a row.
        /// </summary>
        private List<UIIncident> _menuTargets;
        
        public IncidentShortList()
        {
            InitializeComponent();

            _incidentCollection = new ObservableCollection<IncidentRow>();
            _sm = SecurityManager.GetInstance();
            _incidentMgr = IncidentManager.GetInstance();
            _log = Logger.GetInstance();
            Xceed.Wpf.DataGrid.DataGridCollectionView dataView = new Xceed.Wpf.DataGrid.DataGridCollectionView(_incidentCollection);
            ItemsSource = dataView;

            // These subscriptions are safe to repeat because OnLoaded removes each handler before
            // adding it again, which leaves one subscription per event.
            _sm.EventRequestCleanup += onCleanupRequest;
            _incidentMgr.EventIncidentAcknowledged += onIncidentAcknowledged;
            _incidentMgr.EventIncidentUpdated += on_EventIncidentUpdated;

            //hide columns
            incidentList.Columns["Confidence"].Visible = false;

            // The menu is built once and attached to the control only while it is open.
            createDropOptionsContextMenu();
        }

        /// <summary>
        /// Gets the selected row's incident or null if there isn't one.
        /// </summary>
        public UIIncident SelectedIncident
        {
            get 
            {
                // Returns null when nothing is selected or when the selected item is neither row
                // type.
                UIIncident incident = getIncidentFromRow(incidentList.SelectedItem);
                return incident;
            }
        }

        /// <summary>
        /// An IncidentRow yields its stored incident, and a dataset row is converted through
        /// IncidentManager.UIIncidentFromIncidentRow. Null or any other object yields null.
        /// </summary>
        private UIIncident getIncidentFromRow(object incidentListRow)
        {
            UIIncident incident = null;

            IncidentRow row = incidentListRow as IncidentRow;
            if (row != null)
            {
                incident = row.Incident;
            }
            else
            {
                IncidentsDataSet.IncidentsRow resultsRow = incidentListRow as IncidentsDataSet.IncidentsRow;
                if (resultsRow != null)
                {
                    incident = IncidentManager.UIIncidentFromIncidentRow(resultsRow);
                }
            }
            return incident;
        }

        public Window Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public bool EnableAppearanceHunt
        {
            get { return _enableAppearanceHunt; }
            set { _enableAppearanceHunt = value; }
        }

        /// <summary>
        /// Setter only. Assigning another enumerable detaches the grid from _incidentCollection, so
        /// Clear and OnIncidentSearchResults then change a collection the grid no longer shows.
        /// </summary>
        public IEnumerable ItemsSource
        {
            set { incidentList.ItemsSource = value; }
        }

        public void Clear()
        {
            _incidentCollection.Clear();
        }

        public void OnSearchStarted()
        {
            Clear();

            //sort the results by timestamp
            incidentList.Items.SortDescriptions.Clear();
            // The old sort descriptions are cleared first so that repeated searches do not stack
            // duplicate sorts. Descending on TimeStamp puts the newest incident at the top.
            incidentList.Items.SortDescriptions.Add(new SortDescription("TimeStamp", ListSortDirection.Descending));
        }

        public void OnIncidentSearchResults(List<UIIncidentSearchResult> incidentResults)
        {
            // A null or empty list changes nothing. Results are appended to the current rows, and
            // a result whose Incident is null is skipped.
            if (incidentResults != null && incidentResults.Count > 0)
            {
                UIIncident incident;
                
                foreach (UIIncidentSearchResult incidentResult in incidentResults)
                {

                    incident = incidentResult.Incident;
                    if (incident != null)
                    {
                        _incidentCollection.Add(new IncidentRow(incident.CameraIdString, incident, incidentResult.Confidence));
                    }
                }
            }
        }

        /// <summary>
        /// Scroll the view to a specific result
        /// </summary>
        /// <param name="incidentToDisplay"></param>
        public void ScrollToIncident(UIIncident incidentToDisplay)
        {
            if (incidentToDisplay != null)
            {
                // The grid is searched after this delay, not at once, so rows added just before
                // the call can reach incidentList.Items first.
                const int WAIT_TIME = 200;
                GenericEventHandler our_event = new GenericEventHandler(() =>
                {
                    // Only IncidentRow items can match, and incidents are compared with ==. The
                    // first match is scrolled to, and if no row matches, nothing scrolls.
                    for(int i = 0; i < incidentList.Items.Count; i++)
                    {
                        IncidentRow thisIncident = incidentList.Items[i] as IncidentRow;
                        if(thisIncident != null && thisIncident.Incident == incidentToDisplay)
                        {
                           incidentList.ScrollToIndex(i);
                           return;
                        }
                    }
                });
                MiscUtils.DoAfterMilliseconds(WAIT_TIME, our_event);
            }
        }

        public void ShowIncident()
        {
            UIIncident incident = SelectedIncident;
            // Playback opens only for a selected incident that is reviewable and has at least one
            // camera ID. In every other case the call does nothing.
            if (incident != null && incident.IsReviewable && incident.CameraIDs.Length > 0)
            {
                // The playback window is shared. Its Owner is replaced only when this control has
                // an owner, so a null _owner leaves the previous owner in place.
                PlaybackWindow playbackWin = PlaybackWindow.GetInstance();
                if (_owner != null)
                {
                    playbackWin.Owner = _owner;
                }

                playbackWin.Open(incident, false, EnableAppearanceHunt);
            }
        }

        public Boolean IsIncidentSelected()
        {
            return incidentList.SelectedItem != null;
        }

        #region Event Handlers

       
        private void createDropOptionsContextMenu()
        {
            _contextMenu = new ContextMenu();

            MenuItem menuItemExport2 = new MenuItem();
            menuItemExport2.Header = UIText.Get("ExportFullAlarmEvent");
            menuItemExport2.Click += on_menuItemExport_Click;
            _contextMenu.Items.Add(menuItemExport2);

            _contextMenu.Closed += on_DropOptionsContextMenu_Closed;
        }

        /// <summary>
        /// Attaching the menu here and detaching it in on_DropOptionsContextMenu_Closed means it
        /// appears only through on_MouseRightButtonUp.
        /// </summary>
        private void showDropOptionsContextMenu()
        {
            this.ContextMenu = _contextMenu;
            this.ContextMenu.IsOpen = true;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing each handler before adding it keeps exactly one subscription, whether the
            // constructor already subscribed or onUnloaded removed them.
            _sm.EventRequestCleanup -= onCleanupRequest;
            _sm.EventRequestCleanup += onCleanupRequest;
            _incidentMgr.EventIncidentAcknowledged -= onIncidentAcknowledged;
            _incidentMgr.EventIncidentAcknowledged += onIncidentAcknowledged;
            _incidentMgr.EventIncidentUpdated -= on_EventIncidentUpdated;
            _incidentMgr.EventIncidentUpdated += on_EventIncidentUpdated;
        }

        void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass, so row backgrounds are reapplied whenever the grid lays
            // out again.
            incidentList.SetRowBackgrounds();
        }

        public void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
            //dgrid also needs this -- if a column is containing text or an image... 
            if (e.OriginalSource is TextBlock || e.OriginalSource is Image)
            {
                ShowIncident();
                OnDoubleClick();
            }

            // The event is marked handled in both cases, so it stops routing past this control.
            e.Handled = true;
        }

        private void onCleanupRequest()
        {
            _incidentCollection.Clear();
        }

        private void onIncidentAcknowledged(ServerViqID incidentId, bool isFalseAlarm)
        {

            // The call is logged before the null check, so a null ID still appears in the debug
            // log.
            _log.WriteDebugIncident("@#@ Incident {0} acknowledged, FalseAlarm: {1}", incidentId, isFalseAlarm);

            if (incidentId == null)
            {
                return;
            }

            // Go through list of incident rows in the DataGrid, if we find a matching incident id --> update acknowledged and falsealarm fields
            if (incidentList.Items.Count > 0)
            {
                // For incidents collected from the schema DataSet 
                if (incidentList.Items[0] is IncidentRow)
                {
                    // The scan runs from the last row toward the first and stops at the first
                    // match, so only one row is updated. Acknowledged is always set to true, and
                    // only the false-alarm flag comes from the event.
                    for (int i = (incidentList.Items.Count - 1); i >= 0; i--)
                    {
                        IncidentRow row = incidentList.Items[i] as IncidentRow;
                        if (row != null && row.Incident.ID == incidentId)
                        {
                            _log.WriteDebugIncident("@#@ Modifying IncidentRow for acknowledged incident {0}, FalseAlarm: {1}", incidentId, isFalseAlarm);

                            row.Acknowledged = true;
                            row.FalseAlarm = isFalseAlarm;

                            return;
                        }
                    }
                }
                else // Incidents directly cast from the DataSet --> Incidents IncidentsRow objects 
                {
                    foreach (IncidentsDataSet.IncidentsRow row in incidentList.Items)
                    {
                        // Dataset rows store the ID as a string, so the ServerViqID is compared
                        // through its ToString form.
                        if (row.ID == (incidentId).ToString())
                        {
                            _log.WriteDebugIncident("@#@ Modifying IncidentsDataSet.IncidentRow for acknowledged incident {0}, FalseAlarm: {1}", incidentId, isFalseAlarm);

                            row.Acknowledged = true;
                            row.FalseAlarm = isFalseAlarm;

                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// These handlers are detached here so the singleton managers stop holding this control
        /// after it unloads. If the control is loaded again, OnLoaded reattaches them.
        /// </summary>
        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            _sm.EventRequestCleanup -= onCleanupRequest;
            _incidentMgr.EventIncidentAcknowledged -= onIncidentAcknowledged;
            _incidentMgr.EventIncidentUpdated -= on_EventIncidentUpdated;
        }

        private void on_EventIncidentUpdated(UIIncident incident)
        {
            // A null incident is ignored.
            if (incident == null)
            {
                return;
            }

            // Go through list of incident rows in the DataGrid, if we find a matching incident id --> update acknowledged and falsealarm fields
            if (incidentList.Items.Count > 0)
            {
                // For incidents collected from the schema DataSet 
                if (incidentList.Items[0] is IncidentRow)
                {
                    for (int i = (incidentList.Items.Count - 1); i >= 0; i--)
                    {
                        IncidentRow row = incidentList.Items[i] as IncidentRow;
                        if (row != null && row.Incident.ID == incident.ID)
                        {
                            _log.WriteDebugIncident("@#@ Modifying IncidentRow for updated incident {0}: acknowledged: {1}, FalseAlarm: {2}", incident.ID, incident.Acknowledged, incident.FalseAlarm);

                            // Unlike the acknowledged handler, both flags are copied from the
                            // incident, so this update can also clear Acknowledged.
                            row.Acknowledged = incident.Acknowledged;
                            row.FalseAlarm = incident.FalseAlarm;

                            return;
                        }
                    }
                }
                else // Incidents directly cast from the DataSet --> Incidents IncidentsRow objects 
                {
                    foreach (IncidentsDataSet.IncidentsRow row in incidentList.Items)
                    {
                        if (row.ID == (incident.ID).ToString())
                        {
                            _log.WriteDebugIncident("@#@ Modifying IncidentsDataSet.IncidentRow for updated incident {0}: acknowledged: {1}, FalseAlarm: {2}", incident.ID, incident.Acknowledged, incident.FalseAlarm);

                            row.Acknowledged = incident.Acknowledged;
                            row.FalseAlarm = incident.FalseAlarm;

                            break;
                        }
                    }
                }
            }

        }

        #endregion

        #region Drop Options

        void on_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            _log.WriteAction("IncidentShortList: on_MouseRightButtonUp");

            //get associated row
            Xceed.Wpf.DataGrid.DataRow row = incidentList.FindRowAtMousePoint();
            // A right-click outside any row returns early, which leaves the previous selection and
            // _menuTargets unchanged and shows no menu.
            if (row == null)
            {
                return;
            }

            //if the row isn't selected, select it
            object sourceObject = row.DataContext;
            // A right-click on an unselected row replaces the whole selection with that row. A
            // right-click on a selected row keeps a multi-selection, so the menu acts on every
            // selected row.
            if (sourceObject != null && incidentList.SelectedItems.Contains(sourceObject) == false)
            {
                _log.WriteVerbose("IncidentShortList: on_MouseRightButtonUp: Row at mouse was not selected.  Redoing selection");
                incidentList.SelectedItems.Clear();
                incidentList.SelectedItems.Add(sourceObject);
            }

            //find selected incidents and add to menu target list
            _menuTargets = new List<UIIncident>();
            foreach (object obj in incidentList.SelectedItems)
            {
                if (obj != null)
                {
                    UIIncident incident = getIncidentFromRow(obj);
                    if (incident != null)
                    {
                        _menuTargets.Add(incident);
                    }
                }
            }

            //show menu
            showDropOptionsContextMenu();

        }

        private void on_menuItemExport_Click(object sender, RoutedEventArgs e)
        {
            // _menuTargets stays null until the first right-click on a row.
            if (_menuTargets == null)
            {
                return;
            }

            foreach (UIIncident incident in _menuTargets)
            {
                // Each target is queued separately, with null as the second argument.
                ExportedItemsManager.Current.Enqueue(incident, null);
            }
        }
       
        /// <summary>
        /// Detaching the menu here stops it from reappearing on a right-click that does not go
        /// through on_MouseRightButtonUp. _menuTargets is kept until the next right-click on a row.
        /// </summary>
        void on_DropOptionsContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            //clean-up after you're done.
            this.ContextMenu = null; //make sure you do this. 
        }

        #endregion

    }
}
