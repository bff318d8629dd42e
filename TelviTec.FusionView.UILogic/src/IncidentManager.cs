/*
 * Keeps every incident the server reports in a dictionary keyed by its server id. Incidents arrive
 * from the web service's recent-incidents event, from per-camera queries for active incidents and
 * from alarm refreshes. Each add or update is mirrored into one row of a data table that both
 * incident views share. Acknowledgements go to the server first, and local flags change only once
 * it accepts. Saving writes a versioned binary file, and restoring runs in two steps:
 * PrepareIncidentRestoration reads the file into a pending list, then StartRestoringIncidents or
 * RestoreIncidentsForCamera moves each camera's entries into the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Keeps the incidents reported by the server (one row each in the incidents table that the
    /// incident lists show), acknowledges them, saves them across logons and writes the incident
    /// log.
    /// </summary>
    public class IncidentManager
    {
        /// <summary>
        /// Written into every saved list; PrepareIncidentRestoration skips a file whose version
        /// differs instead of restoring it.
        /// </summary>
        private const int PersistentListVersion = 1;

        private static IncidentManager _instance;
        /// <summary>
        /// Null until StartIncidentLog and again after StopIncidentLog; while null,
        /// WriteToIncidentLog writes nothing.
        /// </summary>
        private static SpecializedLogger _incidentLog;

        /// <summary>
        /// These settings are read when StartIncidentLog builds the logger, so they must be set
        /// before it is called.
        /// </summary>
        public static string IncidentLogDir;
        public static string IncidentLogFileName;
        public static int MaxNumberOfIncidentLogFiles;
        public static int MaxIncidentLogFileLength;

        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        private Logger _log = Logger.GetInstance();
        /// <summary>
        /// A later report with the same id replaces the stored object. Every access locks this
        /// dictionary itself.
        /// </summary>
        private Dictionary<ServerViqID, UIIncident> _incidents = new Dictionary<ServerViqID, UIIncident>();
        /// <summary>
        /// Ids whose end a caller is waiting for. Each id is removed the first time an update
        /// carrying an end time arrives, so one request yields one EventIncidentCompleted.
        /// </summary>
        private List<ServerViqID> _completionRequested = new List<ServerViqID>();
        private IncidentsDataSet _dataSet = new IncidentsDataSet();
        private IncidentsDataView _incidentListIncidents = new IncidentsDataView("");
        private SpotIncidents _spotIncidents = new SpotIncidents();
        /// <summary>
        /// Starts signalled, so a wait on BackupCompleteHandle returns at once when no save has
        /// run.
        /// </summary>
        private ManualResetEvent _backupComplete = new ManualResetEvent(true);
        /// <summary>
        /// Incidents read from the backup file but not yet added. They stay here until their camera
        /// is restored.
        /// </summary>
        private List<PersistentIncident> _toRestore = new List<PersistentIncident>();

        public event GenericEventHandler<UIIncident> EventIncidentAdded;
        public event GenericEventHandler<UIIncident> EventIncidentUpdated;
        public event GenericEventHandler<ServerViqID> EventIncidentCompleted;
        public event GenericEventHandler<ServerViqID, bool> EventIncidentAcknowledged;
        public event GenericEventHandler<UIIncident, CyvitixError> EventIncidentAckCompleted;
        public event GenericEventHandler<ServerViqID[], CyvitixError> EventCameraIncidentsAckCompleted;

        private IncidentManager()
        {
            // Both views read the same table, so a row filled by updateRow appears in each view
            // whose filter admits it.
            _incidentListIncidents.Table = _dataSet.Incidents;
            _spotIncidents.Table = _dataSet.Incidents;
            _wsw.EventReceivedRecentIncidents += on_EventReceivedRecentIncidents;
        }

        public static IncidentManager GetInstance()
        {
            // Creation happens under a lock on the type, so threads racing at first use get the
            // same instance.
            lock (typeof(IncidentManager))
            {
                if (_instance == null)
                {
                    _instance = new IncidentManager();
                }
            }
            return _instance;
        }

        #region Incident log

        public static void StartIncidentLog()
        {
            _incidentLog = new SpecializedLogger(IncidentLogDir, IncidentLogFileName, MaxNumberOfIncidentLogFiles, MaxIncidentLogFileLength);
        }

        public static void StopIncidentLog()
        {
            if (_incidentLog != null)
            {
                _incidentLog.StopLog();
                _incidentLog = null;
            }
        }

        public void WriteToIncidentLog(TraceLevel level, string text)
        {
            // Copied to a local, so a StopIncidentLog that nulls the field between the check and
            // the write can't leave a null logger in use.
            SpecializedLogger log = _incidentLog;
            if (log == null)
            {
                return;
            }
            // Each line holds the local time in general format, the level name and the text, and
            // ends with CRLF, e.g. "<time> Info: Incident added: ...".
            string line = string.Format("{0} {1}: {2}\r\n", DateTime.Now.ToString("G"), level, text);
            // Error and Verbose each have their own logger call; every other level goes through
            // plain Write.
            if (level == TraceLevel.Error)
                log.WriteError("{0}", line);
            else if (level == TraceLevel.Verbose)
                log.WriteVerbose("{0}", line);
            else
                log.Write("{0}", line);
        }

        #endregion

        #region Views

        /// <summary>All incidents, for the incidents list.</summary>
        public IncidentsDataView IncidentListIncidents
        {
            get { return _incidentListIncidents; }
        }

        /// <summary>The incidents of the chosen timeline spot.</summary>
        public SpotIncidents SpotIncidents
        {
            get { return _spotIncidents; }
        }

        /// <summary>A row filter that admits exactly the given incidents; none for an empty list.</summary>
        public string CreateFilterFromIDs(List<ServerViqID> incidentIDs)
        {
            // An empty or null list still gets a filter rather than none, so the view is not left
            // showing every row.
            if (incidentIDs == null || incidentIDs.Count == 0)
            {
                return "ID = ''";
            }
            List<string> quoted = new List<string>();
            foreach (ServerViqID id in incidentIDs)
            {
                // Single quotes inside an id are doubled so they can't end the literal early. For
                // example, ids ab'c and x give ID IN ('ab''c','x').
                quoted.Add("'" + id.ToString().Replace("'", "''") + "'");
            }
            return "ID IN (" + string.Join(",", quoted) + ")";
        }

        public static UIIncident UIIncidentFromIncidentRow(IncidentsDataSet.IncidentsRow row)
        {
            return row == null ? null : row.Incident;
        }

        #endregion

        #region Incidents

        public UIIncident GetIncidentFromID(ServerViqID incidentId)
        {
            // A null id returns null before the lookup, since a Dictionary rejects null keys.
            if (incidentId == null)
            {
                return null;
            }
            lock (_incidents)
            {
                UIIncident incident;
                _incidents.TryGetValue(incidentId, out incident);
                return incident;
            }
        }

        /// <summary>The latest known state of the incident, or the incident itself if unknown.</summary>
        public UIIncident RefreshIncident(UIIncident incident)
        {
            if (incident == null)
            {
                return null;
            }
            // Falls back to the passed object, so any non-null argument returns a non-null
            // incident.
            return GetIncidentFromID(incident.ID) ?? incident;
        }

        /// <summary>
        /// EventIncidentCompleted is raised for the incident once it has ended: now if it has, else
        /// when the server reports its end.
        /// </summary>
        public void RequestIncidentCompletionReport(ServerViqID incidentId)
        {
            UIIncident incident = GetIncidentFromID(incidentId);
            // An incident that has already ended fires the event at once and is not recorded.
            // Otherwise its id is kept once, however often it is requested.
            if (incident != null && incident.ServerEndTime != null)
            {
                EventsHelper.Fire(EventIncidentCompleted, incidentId);
                return;
            }
            lock (_completionRequested)
            {
                if (!_completionRequested.Contains(incidentId))
                {
                    _completionRequested.Add(incidentId);
                }
            }
        }

        public void GetActiveCameraIncidentsAsync(ServerViqID cameraId)
        {
            List<UIIncident> incidents = null;
            // The server query runs on a worker thread. A failure is only logged; results are
            // merged through addOrUpdate like pushed incidents.
            MiscUtils.DoThread("GetActiveCameraIncidents", 100000,
                () => { incidents = _wsw.GetActiveCameraIncidents(cameraId); },
                ex =>
                {
                    if (ex != null)
                        _log.WriteError("GetActiveCameraIncidents {0}: {1}", cameraId.ToStringShort(), ex.Message);
                    else if (incidents != null)
                        addOrUpdate(incidents);
                });
        }

        private void on_EventReceivedRecentIncidents(List<UIIncident> incidents)
        {
            if (incidents != null)
            {
                addOrUpdate(incidents);
            }
        }

        /// <summary>
        /// The incidents that a refresh of the alarms list finds (SearchManager hands them out per
        /// camera) join the list; the main window calls this once, when it sets up the managers.
        /// </summary>
        public void TakeAlarmRefreshesFrom(SearchManager searchManager)
        {
            searchManager.EventIncidentCameraSearchResults += (cameraId, incidents) =>
            {
                // Results reach the incident list only while an alarm refresh is in progress;
                // results of other searches are ignored here.
                if (searchManager.RefreshAlarmsInProgress)
                    on_EventReceivedRecentIncidents(incidents);
            };
        }

        /// <summary>Runs on the GUI thread, as the incident table is bound to the grids.</summary>
        private void addOrUpdate(List<UIIncident> incidents)
        {
            foreach (UIIncident incident in incidents)
            {
                if (incident == null || incident.ID == null)
                {
                    continue;
                }
                bool added;
                lock (_incidents)
                {
                    added = !_incidents.ContainsKey(incident.ID);
                    // ReportedTime is stamped with local time only on first sighting and only when
                    // unset, so restored incidents keep their saved time and updates don't move
                    // it.
                    if (added && incident.ReportedTime == DateTime.MinValue)
                    {
                        incident.ReportedTime = DateTime.Now;
                    }
                    _incidents[incident.ID] = incident;
                }
                // The row refresh happens after the lock is released; updateRow posts the change
                // to the GUI thread.
                updateRow(incident);

                if (added)
                {
                    WriteToIncidentLog(TraceLevel.Info, "Incident added: " + incident.ToString());
                    EventsHelper.Fire(EventIncidentAdded, incident);
                }
                else
                {
                    WriteToIncidentLog(TraceLevel.Verbose, "Incident updated: " + incident.ToString());
                    EventsHelper.Fire(EventIncidentUpdated, incident);
                }

                // The completion check follows the add or update event, so EventIncidentCompleted
                // listeners find the incident already stored.
                bool completed = false;
                if (incident.ServerEndTime != null)
                {
                    lock (_completionRequested)
                    {
                        completed = _completionRequested.Remove(incident.ID);
                    }
                }
                if (completed)
                {
                    EventsHelper.Fire(EventIncidentCompleted, incident.ID);
                }
            }
        }

        private void updateRow(UIIncident incident)
        {
            MiscUtils.DoInGuiThread(delegate
            {
                // Rows are looked up by the id's string form, so a new id appends a row and a
                // known id refills its own row; the table keeps one row per id.
                IncidentsDataSet.IncidentsRow row = _dataSet.Incidents.FindByID(incident.ID.ToString());
                if (row == null)
                {
                    row = _dataSet.Incidents.NewIncidentsRow();
                    row.Fill(incident);
                    _dataSet.Incidents.Rows.Add(row);
                }
                else
                {
                    row.Fill(incident);
                }
            });
        }

        #endregion

        #region Acknowledgement

        /// <summary>
        /// Acknowledges the incident on the server (blocking); false when the server refused, the
        /// error going out with EventIncidentAckCompleted.
        /// </summary>
        public bool AcknowledgeIncident(UIIncident incident, string notes, bool isFalseAlarm)
        {
            CyvitixError err = null;
            try
            {
                // Null notes are sent as an empty string.
                _wsw.AcknowledgeIncident(incident.ID, notes ?? "", isFalseAlarm);
            }
            catch (CyvitixException ex)
            {
                err = ex.Error;
            }

            // Local state changes only after the server accepted. EventIncidentAckCompleted fires
            // either way, carrying a null error on success.
            if (err == null)
            {
                markAcknowledged(incident, notes, isFalseAlarm);
            }
            else
            {
                _log.WriteError("AcknowledgeIncident {0}: {1}", incident.ID, err.ErrorDescription);
            }
            EventsHelper.Fire(EventIncidentAckCompleted, incident, err);
            return err == null;
        }

        /// <summary>
        /// Records the operator's verdict on a teaching alarm among its own camera's records (read
        /// first, as the shared list may hold another camera's) and acknowledges the alarm itself:
        /// through the client's incident list when it still knows the alarm, else by its id.
        /// </summary>
        public bool AcknowledgeIncident(UITrainingIncident incident, bool isFalseAlarm)
        {
            incident.IsTP = !isFalseAlarm;
            // The result is discarded; the call loads this camera's training records before the
            // verdict is added.
            TrainingHelper.GetTrainingIncidents(incident.CameraID);
            TrainingHelper.RecordTrainingIncident(incident);
            UIIncident alarm = GetIncidentFromID(incident.AlarmID);
            if (alarm != null)
            {
                // An alarm already acknowledged is not sent again, and the call returns true.
                return alarm.Acknowledged || AcknowledgeIncident(alarm, "", isFalseAlarm);
            }
            // An alarm the client no longer knows is acknowledged by id. A refusal here throws
            // CyvitixException instead of returning false.
            _wsw.AcknowledgeIncident(incident.AlarmID, "", isFalseAlarm);
            return true;
        }

        public void BatchAcknowledgeIncidentsAsync(List<UIIncident> incidents, string text, bool isFalseAlarm)
        {
            if (incidents == null || incidents.Count == 0)
            {
                return;
            }
            // Ids are copied before the thread starts, so the completion event names exactly the
            // batch that was sent.
            ServerViqID[] ids = new ServerViqID[incidents.Count];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = incidents[i].ID;
            }

            CyvitixError err = null;
            MiscUtils.DoThread("BatchAcknowledgeIncidents", 100000,
                () =>
                {
                    try
                    {
                        _wsw.BatchAcknowledgeIncidents(ids, text ?? "", isFalseAlarm);
                    }
                    catch (CyvitixException ex)
                    {
                        err = ex.Error;
                    }
                },
                ex =>
                {
                    // A server error takes precedence; any other exception from the thread is
                    // wrapped into a new error that carries its message.
                    if (ex != null && err == null)
                    {
                        err = new CyvitixError();
                        err.ErrorDescription = ex.Message;
                    }
                    // Either every incident of the batch is marked or none is; a failed batch
                    // changes no local state.
                    if (err == null)
                    {
                        foreach (UIIncident incident in incidents)
                        {
                            markAcknowledged(incident, text, isFalseAlarm);
                        }
                    }
                    EventsHelper.Fire(EventCameraIncidentsAckCompleted, ids, err);
                });
        }

        private void markAcknowledged(UIIncident incident, string notes, bool isFalseAlarm)
        {
            UIIncident known = GetIncidentFromID(incident.ID);
            // The caller's object and the stored one may be different instances, so both get the
            // flags; a null one is skipped.
            foreach (UIIncident i in new UIIncident[] { incident, known })
            {
                if (i != null)
                {
                    i.Acknowledged = true;
                    // Flags are only ever set: a false alarm stays marked, and empty notes keep
                    // any earlier notes.
                    if (isFalseAlarm)
                        i.FalseAlarm = true;
                    if (!string.IsNullOrEmpty(notes))
                        i.AcknowledgementNotes = notes;
                }
            }
            // The row is filled from the stored incident when one is known, else from the caller's
            // object.
            updateRow(known ?? incident);
            WriteToIncidentLog(TraceLevel.Info, string.Format("Incident acknowledged: {0}, false alarm: {1}", incident.ID, isFalseAlarm));
            EventsHelper.Fire(EventIncidentAcknowledged, incident.ID, isFalseAlarm);
        }

        #endregion

        #region Backup and restoration

        /// <summary>Set while no save is running; SaveIncidents resets it while it writes.</summary>
        public WaitHandle BackupCompleteHandle
        {
            get { return _backupComplete; }
        }

        private static string backupFile
        {
            get { return Path.Combine(Config.GetInstance().GetDataFolder(), "Incidents.bin"); }
        }

        /// <summary>Writes the known incidents to the data folder, for the next logon.</summary>
        public void SaveIncidents()
        {
            // Reset before writing and set again in finally, so waiters on BackupCompleteHandle
            // are released even when the save fails.
            _backupComplete.Reset();
            try
            {
                PersistentIncidentList list = new PersistentIncidentList();
                list.Version = PersistentListVersion;
                lock (_incidents)
                {
                    foreach (UIIncident incident in _incidents.Values)
                    {
                        // ReportedTime is saved beside the raw incident so that a restore can put
                        // it back.
                        list.Incidents.Add(new PersistentIncident() { ReportedTime = incident.ReportedTime, RawIncident = incident.ConvertToRaw() });
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                using (FileStream stream = File.Create(backupFile))
                {
                    new BinaryFormatter().Serialize(stream, list);
                }
                _log.WriteInfo("SaveIncidents: {0} incidents saved", list.Count);
            }
            catch (Exception ex)
            {
                _log.WriteError("SaveIncidents: {0}", ex.Message);
            }
            finally
            {
                _backupComplete.Set();
            }
        }

        /// <summary>Reads the incidents saved by the last session; they wait for their cameras.</summary>
        public void PrepareIncidentRestoration()
        {
            lock (_toRestore)
            {
                _toRestore.Clear();
                try
                {
                    if (File.Exists(backupFile))
                    {
                        using (FileStream stream = File.OpenRead(backupFile))
                        {
                            PersistentIncidentList list = new BinaryFormatter().Deserialize(stream) as PersistentIncidentList;
                            // A list of another version or of another type leaves _toRestore
                            // empty, because it was cleared first; read errors are only logged.
                            if (list != null && list.Version == PersistentListVersion)
                            {
                                _toRestore.AddRange(list.Incidents);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.WriteError("PrepareIncidentRestoration: {0}", ex.Message);
                }
            }
        }

        /// <summary>Restores the saved incidents of every camera already logged in.</summary>
        public void StartRestoringIncidents()
        {
            List<ServerViqID> cameraIds = new List<ServerViqID>();
            lock (_toRestore)
            {
                foreach (PersistentIncident saved in _toRestore)
                {
                    ServerViqID id = new UIIncident(saved.RawIncident).PrimaryCameraID;
                    // Each saved incident is rebuilt only to read its primary camera. Entries
                    // whose camera isn't known yet stay in _toRestore for a later
                    // RestoreIncidentsForCamera.
                    if (id != null && !cameraIds.Contains(id) && DataManager.GetInstance().FindCamera(id) != null)
                    {
                        cameraIds.Add(id);
                    }
                }
            }
            // Restoring runs outside the lock, because RestoreIncidentsForCamera takes the same
            // lock.
            foreach (ServerViqID cameraId in cameraIds)
            {
                RestoreIncidentsForCamera(cameraId);
            }
        }

        /// <summary>Brings back the saved incidents of the camera, marked Restored.</summary>
        public void RestoreIncidentsForCamera(ServerViqID cameraId)
        {
            List<UIIncident> restored = new List<UIIncident>();
            lock (_toRestore)
            {
                // The loop walks backwards so RemoveAt doesn't shift unvisited entries, and
                // Insert(0) keeps the file's order. For example, entries A, B, C are visited as C,
                // B, A and end up as A, B, C.
                for (int i = _toRestore.Count - 1; i >= 0; i--)
                {
                    UIIncident incident = new UIIncident(_toRestore[i].RawIncident);
                    if (incident.PrimaryCameraID == cameraId)
                    {
                        incident.ReportedTime = _toRestore[i].ReportedTime;
                        incident.Restored = true;
                        restored.Insert(0, incident);
                        _toRestore.RemoveAt(i);
                    }
                }
            }
            if (restored.Count > 0)
            {
                // addOrUpdate runs on the GUI thread. A restored incident whose id is already
                // stored replaces it and raises Updated rather than Added.
                MiscUtils.DoInGuiThread(delegate { addOrUpdate(restored); });
            }
        }

        #endregion
    }
}
