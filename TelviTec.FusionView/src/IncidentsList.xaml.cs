/*
 * Shows the incidents of the incident manager's shared data view in an Xceed data grid and narrows
 * them with two filter strings on that view. The dynamic filter is rebuilt from the camera
 * selection, and the static filter is edited by the show-acknowledged and show-inactive toggles.
 * Acknowledgement is sent as one batch through the incident manager. The control keeps the IDs it
 * asked for and re-raises each matching acknowledgement or completion as its own event, once per
 * ID. A double click on a row's text or image raises an event carrying the selected incident.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;

using Xceed.Wpf.DataGrid;

using Xceed.Wpf.DataGrid.Views;
using System.Windows.Controls.Primitives;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for the incidents list.
    /// </summary>
    public partial class IncidentsList : UserControl
    {
        /// <summary>
        /// OnCamerasSelected applies this first, so an empty camera selection leaves the list empty
        /// instead of unfiltered.
        /// </summary>
        const string ProhibitiveFilter = "CameraID = '-1'"; // nothing shows up with CameraID = '-1'

        public const int RowHeight = 22;

        /// <summary>
        /// Same view object the incident manager exposes, so the filters set here change what the
        /// manager's view holds.
        /// </summary>
        private IncidentsDataView _incidents;

        private IncidentManager _incidentManager = IncidentManager.GetInstance();
        private List<UICamera> _selectedCameras = new List<UICamera>();
        /// <summary>
        /// IDs sent for acknowledgement and not yet reported; each handler removes an ID before
        /// firing, so a later event for the same ID fires nothing.
        /// </summary>
        List<ServerViqID> _incidentIDsToAcknowledge = new List<ServerViqID>();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();

        public event GenericEventHandler<ServerViqID, CyvitixError> EventIncidentAcknowledged;
        public event GenericEventHandler<UIIncident> EventIncidentDoubleClicked;

        private Logger _log = Logger.GetInstance();

        public IncidentsList()
        {
            // With MiniView set no visual tree is built and nothing is subscribed; _incidents
            // stays null.
            if (DebugIni.MiniView)
            {
            }
            else
            {
                this.InitializeComponent();
                _incidents = _incidentManager.IncidentListIncidents;
                // Wrapped in an Xceed collection view, which the ItemsSource setter hands to the
                // inner grid.
                DataGridCollectionView dataViewSource = new DataGridCollectionView(_incidents);
                this.ItemsSource = dataViewSource;

                // All three manager events end up raising this control's
                // EventIncidentAcknowledged.
                _incidentManager.EventIncidentAcknowledged += on_EventIncidentAcknowledged;
                _incidentManager.EventIncidentAckCompleted += on_EventIncidentAckCompleted;
                _incidentManager.EventCameraIncidentsAckCompleted += on_EventCameraIncidentsAckCompleted;
            }
        }

        #region Public Properties
        /// <summary>
        /// Returns the live list, which OnCamerasSelected clears and refills, so callers see later
        /// changes.
        /// </summary>
        public List<UICamera> SelectedCameras
        {
            get { return _selectedCameras; }
        }

        /// <summary>
        /// Write-only; the value goes straight to the inner grid.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public System.Collections.IEnumerable ItemsSource
        {
            set { this.incidentList.ItemsSource = value; }
        }

        public IncidentsDataSet.IncidentsRow SelectedRow
        {
            // Null when several rows are selected, none is, or the selected item is not an
            // IncidentsRow.
            get
            {
                if (incidentList.SelectedItems.Count > 1)
                    return null;

                if (incidentList.SelectedItem == null || incidentList.SelectedItem is IncidentsDataSet.IncidentsRow == false)
                    return null;

                return incidentList.SelectedItem as IncidentsDataSet.IncidentsRow;
            }
        }

        public UIIncident SelectedUIIncident
        {
            get
            {
                if (SelectedRow == null)
                    return null;

                // Null in the same cases as SelectedRow, which is evaluated twice here.
                return IncidentManager.UIIncidentFromIncidentRow(SelectedRow);
            }
        }

        public List<UIIncident> SelectedUIIncidents
        {
            get
            {
                // Builds a new list on every read, casting each selected item to IncidentsRow.
                List<UIIncident> incidents = new List<UIIncident>();
                foreach (IncidentsDataSet.IncidentsRow row in incidentList.SelectedItems)
                {
                    incidents.Add(IncidentManager.UIIncidentFromIncidentRow(row));
                }
                return incidents;
            }
        }

        #endregion

        #region public interface
        public int AcknowledgeSelectedIncidents()
        {
            // Only non-null selected incidents that are acknowledgeable and not yet acknowledged
            // are sent.
            List<UIIncident> unAckedIncidents = new List<UIIncident>();
            foreach (UIIncident incident in SelectedUIIncidents)
            {
                if (incident != null && incident.IsAcknowledgeable && !incident.Acknowledged)
                    unAckedIncidents.Add(incident);
            }

            _incidentManager.BatchAcknowledgeIncidentsAsync(unAckedIncidents, "", false);

            foreach (UIIncident incident in unAckedIncidents)
            {
                _incidentIDsToAcknowledge.Add(incident.ID);
            }

            // Counts every outstanding ID, including ones from earlier calls not yet reported: 2
            // still pending plus 3 new gives 5.
            return _incidentIDsToAcknowledge.Count;
        }

        public void OnCamerasSelected(List<UICamera> selectedCameras)
        {
            _incidents.DynamicFilter = ProhibitiveFilter;
            _selectedCameras.Clear();

            // An empty selection returns here with the prohibitive filter still in place and no
            // scroll.
            if (selectedCameras.Count == 0)
                return;

            string dynamicFilter = "";
            if (selectedCameras.Count > 100) // Chances are they selected all
            {
                // Over 100 cameras the filter has no camera clauses, only excluding Activity 0;
                // all non-null cameras are still recorded.
                dynamicFilter = "Activity <> 0";
                foreach (var cam in selectedCameras)
                {
                    if (cam != null)
                        _selectedCameras.Add(cam);
                }
            }
            else
            {
                // The chain starts with logged-off incidents, so they show whatever cameras are
                // chosen, and every camera adds an OR clause.
                dynamicFilter = "Activity = " + UIIncident.USER_LOGGED_OFF_ACTIVITY;

                List<UICamera> parentVSOfSelectedChannels = new List<UICamera>();

                foreach (UICamera camera in selectedCameras)
                {
                    if(camera != null)
                    {

                        _selectedCameras.Add(camera);
                        // Commas are needed on both sides of the ID, so ID 12 matches ",12," but
                        // not ",112,".
                        dynamicFilter += string.Format(" OR CameraID LIKE '%,{0},%'", camera.ID);

                        if (camera.IsVideoServer)
                        {
                            // Channels of a selected video server are added unless the channel is
                            // itself selected (it gets its own clause) or DataManager does not
                            // find it.
                            foreach (ServerViqID channelID in camera.ChannelIDs)
                            {
                                UICamera ch = DataManager.GetInstance().FindCamera(channelID);
                                if (ch == null || !selectedCameras.Contains(ch)) // So we don't add it twice
                                    dynamicFilter += string.Format(" OR CameraID LIKE '%,{0},%'", channelID);
                            }
                        }
                        else if (camera.IsChannel)
                        {
                            // A selected channel's parent server, if found and not selected, is
                            // collected once and later adds only two activity types.
                            UICamera vs = DataManager.GetInstance().FindCamera(camera.ParentID);
                            if (vs != null && !selectedCameras.Contains(vs) && !parentVSOfSelectedChannels.Contains(vs))
                                parentVSOfSelectedChannels.Add(vs);
                        }
                    }
                }

                foreach (UICamera vs in parentVSOfSelectedChannels)
                {
                    // Each clause relies on AND binding before OR, so it reads as this server's ID
                    // combined with one activity.
                    dynamicFilter += string.Format(" OR CameraID LIKE '%,{0},%' AND Activity = {1}", vs.ID, ServerIncidentActivityType.REBOOT_AFTER_ABRUPT_SHUTDOWN);
                    dynamicFilter += string.Format(" OR CameraID LIKE '%,{0},%' AND Activity = {1}", vs.ID, ServerIncidentActivityType.CAMERA_DISCONNECTED);
                }
            }

            // DynamicFilter was set to ProhibitiveFilter above, so this compares with that value
            // rather than the filter before the call.
            if (_incidents.DynamicFilter != dynamicFilter)
            {
                _incidents.DynamicFilter = dynamicFilter;

                const int delayInterval = 100;

                // The grid scrolls to the first row 100 ms later, after the view has refilled for
                // the new filter.
                MiscUtils.DoAfterMilliseconds(delayInterval, new GenericEventHandler(() => // Need to do this because the incident manager receives a dynamic filter update which causes the IncidentTableAdapter to fill which causes the ItemsSource to update which causes and we want to scroll to the top
                {
                    this.incidentList.ScrollToIndex(0);
                }));
            }
        }

        #endregion

        #region event handlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Clears the static filter on load, dropping any acknowledged or inactive clause
            // applied before loading.
            _incidents.StaticFilter = string.Empty;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Row backgrounds are reapplied after every layout pass.
            incidentList.SetRowBackgrounds();
        }

        private void incidentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void IncidentsListScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void IncidentsList_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if ((incidentList.ItemsSource as IncidentsDataView).FilterChanged)
            {
                this.incidentList.SelectedIndex = -1;
                (incidentList.ItemsSource as IncidentsDataView).FilterChanged = false;
            }
        }

        public void ShowAcknowledgedAlarms(bool show)
        {
            // Hiding appends the clause; showing removes it in its " AND " form first, else in its
            // bare form.
            string staticFilter = _incidents.StaticFilter;
            if (show == false)
            {
                if (staticFilter == string.Empty)
                {
                    staticFilter += "Acknowledged = FALSE";
                }
                else
                {
                    staticFilter += " AND Acknowledged = FALSE";
                }
            }
            else
            {
                int index;
                if ((index = staticFilter.IndexOf(" AND Acknowledged = FALSE")) != -1)
                {
                    staticFilter = staticFilter.Remove(index, " AND Acknowledged = FALSE".Length);
                }
                else if ((index = staticFilter.IndexOf("Acknowledged = FALSE")) != -1)
                {
                    staticFilter = staticFilter.Remove(index, "Acknowledged = FALSE".Length);
                }
            }

            // Removing a leading bare clause leaves a leading " AND ": "Acknowledged = FALSE AND
            // Active = TRUE" becomes " AND Active = TRUE", then "Active = TRUE".
            if (staticFilter.StartsWith(" AND "))
            {
                staticFilter = staticFilter.Remove(0, 5);
            }
            // Assigned even when unchanged, and no scroll is scheduled, unlike ShowInactiveAlarms.
            _incidents.StaticFilter = staticFilter;
        }

        public void ShowInactiveAlarms(bool show)
        {
            // Same add-or-remove editing as ShowAcknowledgedAlarms, applied to the "Active = TRUE"
            // clause.
            string staticFilter = _incidents.StaticFilter;
            if (show == false)
            {
                if (staticFilter == string.Empty)
                {
                    staticFilter += "Active = TRUE";
                }
                else
                {
                    staticFilter += " AND Active = TRUE";
                }
            }
            else
            {
                int index;
                if ((index = staticFilter.IndexOf(" AND Active = TRUE")) != -1)
                {
                    staticFilter = staticFilter.Remove(index, " AND Active = TRUE".Length);
                }
                else if ((index = staticFilter.IndexOf("Active = TRUE")) != -1)
                {
                    staticFilter = staticFilter.Remove(index, "Active = TRUE".Length);
                }
            }

            if (staticFilter.StartsWith(" AND "))
            {
                staticFilter = staticFilter.Remove(0, 5);
            }

            // Only need to do all this stuff if we actually update the static filter.
            if (_incidents.StaticFilter != staticFilter)
            {
                _incidents.StaticFilter = staticFilter;
                
                const int delayInterval = 100;

                MiscUtils.DoAfterMilliseconds(delayInterval, new GenericEventHandler(() => // Need to do this because the incident manager receives a static filter update which causes the IncidentTableAdapter to fill which causes the ItemsSource to update which causes and we want to scroll to the top
                {
                    this.incidentList.ScrollToIndex(0);
                }));
            }            
        }

        private void on_EventIncidentAcknowledged(ServerViqID incidentId, bool isFalseAlarm)
        {
            // Reports success with a null error; isFalseAlarm is not passed on.
            if (_incidentIDsToAcknowledge.Contains(incidentId))
            {
                _incidentIDsToAcknowledge.Remove(incidentId);
                EventsHelper.Fire(EventIncidentAcknowledged, incidentId, null);
            }
        }

        private void on_EventIncidentAckCompleted(UIIncident incident, CyvitixError err)
        {
            // Passes the manager's error on for a single incident.
            if (_incidentIDsToAcknowledge.Contains(incident.ID))
            {
                _incidentIDsToAcknowledge.Remove(incident.ID);
                EventsHelper.Fire(EventIncidentAcknowledged, incident.ID, err);
            }
        }

        private void on_EventCameraIncidentsAckCompleted(ServerViqID[] incidentIDs, CyvitixError err)
        {
            // Each ID of the batch is checked on its own; IDs this control did not request are
            // ignored.
            foreach (var incidentID in incidentIDs)
            {
                if (_incidentIDsToAcknowledge.Contains(incidentID))
                {
                    _incidentIDsToAcknowledge.Remove(incidentID);
                    EventsHelper.Fire(EventIncidentAcknowledged, incidentID, err);
                }
            }
        }

        public void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when several rows are selected, though e.Handled is not set on this
            // path.
            if (SelectedUIIncidents.Count > 1)
                return;

            // Only clicks on text or images count; other sources are marked handled without
            // firing.
            if (e.OriginalSource is TextBlock || e.OriginalSource is Image)
            {
                bool bIsHeader = false;
                TextBlock tb = e.OriginalSource as TextBlock;
                // This text is the grid's group-by panel prompt, so double clicks on it are not
                // treated as a row.
                if (tb != null && tb.Text == "Drag a column header here to group by that column.")
                {
                    bIsHeader = true;
                }

                if (bIsHeader == false)
                {
                    // SelectedUIIncident may be null here, for example with no selected row.
                    EventsHelper.Fire(EventIncidentDoubleClicked, this.SelectedUIIncident);
                }
            }
            // Marked handled so the double click does not go on to parent elements.
            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// Carries one incident, fixed at construction and read-only after.
    /// </summary>
    public class IncidentSelectionEventArgs : EventArgs
    {
        private UIIncident _incident;
        public IncidentSelectionEventArgs(UIIncident incident)
        {
            _incident = incident;
        }

        public UIIncident Incident
        {
            get { return _incident; }
        }
    }
}
