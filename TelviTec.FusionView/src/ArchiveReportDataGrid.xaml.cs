/*
 * Shows a grid of archive reports for a chosen set of cameras and keeps it current. Setting
 * Cameras rebuilds the set of tracked IDs, using channel IDs for video servers and the camera's
 * own ID otherwise, then loads the whole archive history and keeps only entries for those IDs.
 * AddCamera extends the set and loads one camera's history. While the control is visible,
 * history-changed notifications for tracked cameras fetch the entry again. Every entry, from any
 * of these paths, goes through handleNewEntry, which creates, updates or removes the report for
 * that history ID and keeps the lookup map and the displayed collection in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using wph = TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    public partial class ArchiveReportDataGrid : UserControl
    {
        private List<UICamera> _cameras = new List<UICamera>();
        private List<wph.ServerViqID> _cameraIDs = new List<wph.ServerViqID>();
        /// <summary>
        /// Keyed by each entry's historyId, not the camera ID, so repeated entries for one archive
        /// run update a single report. It holds the same reports as _reportCollection.
        /// </summary>
        private Dictionary<wph.ServerViqID, UICameraArchiveReport> _idToReportMap = new Dictionary<wph.ServerViqID, UICameraArchiveReport>(); 
        /// <summary>
        /// The grid reads this through the collection view, so adds and removes here show up in the
        /// grid.
        /// </summary>
        private ObservableCollection<UICameraArchiveReport> _reportCollection = new ObservableCollection<UICameraArchiveReport>();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        /// <summary>
        /// Read only inside handleNewEntry, so a new value affects entries handled after it is set;
        /// reports already listed are left as they are.
        /// </summary>
        private bool _showFailuresOnly;
        private Logger _log;

        public ArchiveReportDataGrid()
        {
            InitializeComponent();
            _log = Logger.GetInstance();

            DataGridCollectionView dataview = new DataGridCollectionView(_reportCollection);
            xArchiveReportTable.ItemsSource     = dataview;
        }

        public List<UICamera> Cameras
        {
            set
            {
                // Both are emptied before the rebuild, and the map is cleared below before any
                // entry is handled, so no report from the previous camera set survives.
                _cameraIDs.Clear();
                _reportCollection.Clear();
                
                _cameras = value;
                foreach( UICamera camera in _cameras )
                {
                    if( camera.IsVideoServer )
                    {
                        foreach( wph.ServerViqID id in camera.ChannelIDs )
                        {
                            // A channel ID shared by several cameras is listed only once.
                            if( false == _cameraIDs.Contains(id) )
                            {
                                _cameraIDs.Add(id);
                            }
                        }
                    }
                    else
                    {
                        if( false == _cameraIDs.Contains(camera.ID) )
                        {
                            _cameraIDs.Add(camera.ID);
                        }
                    }
                }

                _idToReportMap.Clear();
                // A start of DateTime(0) asks for the full history up to now; it is then filtered
                // here against the tracked IDs.
                wph.ArchiverCameraHistoryEntry[] entries = _wsw.GetArchiveHistory( new DateTime(0), DateTime.Now);
                // A null result adds nothing, so the grid stays empty after the reset above.
                if( entries != null )
                {
                    foreach( wph.ArchiverCameraHistoryEntry entry in entries )
                    {
                        if( _cameraIDs.Contains( entry.cameraId ) )
                        {
                            handleNewEntry(entry);
                        }
                    }
                }
            }
        }

        public bool ShowFailuresOnly
        {
            set
            {
                _showFailuresOnly = value;
            }
        }

        public void AddCamera( UICamera camera )
        {
            if( false == _cameras.Contains(camera) )
            {
                // A video server is tracked through its channel IDs, other cameras through their own
                // ID; neither is checked against duplicates here.
                if( camera.IsVideoServer )
                {
                    foreach( wph.ServerViqID id in camera.ChannelIDs )
                    {
                        _cameraIDs.Add(id);
                    }
                }
                else
                {
                    _cameraIDs.Add(camera.ID);
                }
                // Only this camera's history is requested, so the entries are passed on without
                // checking them against _cameraIDs.
                wph.ArchiverCameraHistoryEntry[] entries = _wsw.GetArchiveCameraHistory(camera, new DateTime(0), DateTime.Now);
                if( entries != null )
                {
                    foreach (wph.ArchiverCameraHistoryEntry entry in entries)
                    {
                        handleNewEntry(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribing on show and unsubscribing on hide means a hidden control gets no live
        /// updates. It also means the service does not keep a handler pointing at it.
        /// </summary>
        private void on_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if( IsVisible )
            {
                _wsw.EventArchiverCameraHistoryChanged += this.on_ArchiverCameraHistoryChanged;
            }
            else
            {
                _wsw.EventArchiverCameraHistoryChanged -= this.on_ArchiverCameraHistoryChanged;
            }
        }

        private void on_ArchiverCameraHistoryChanged(wph.ServerViqID entryId, wph.ServerViqID cameraId, int notiicationType)
        {
            if( false == _cameraIDs.Contains(cameraId) )
            {
                return;
            }

            // Other notification types are ignored. Each accepted one costs a separate call to
            // fetch the entry by its ID.
            if (notiicationType == (int)WebServiceEventHandler.ArchiverCameraHistoryInfoEventType.ADDED ||
                notiicationType == (int)WebServiceEventHandler.ArchiverCameraHistoryInfoEventType.QUERIED)
            {
                wph.ArchiverCameraHistoryEntry entry = _wsw.GetArchiveHistoryEntry(entryId);
                handleNewEntry(entry);
            }
        }

        /// <summary>
        /// With failures-only set, an entry whose error is 0 is hidden if it is STARTING or
        /// WORKING. It is also hidden if it is FINISHED with every file archived: totals 3+2
        /// against archived 4+1 gives 5 = 5, so it is hidden, while archived 4+0 = 4 keeps it. An
        /// entry with a nonzero error is always kept.
        /// </summary>
        private void handleNewEntry( wph.ArchiverCameraHistoryEntry entry )
        {
            if (null == entry)
            {
                // After logging, it returns without touching the map or the collection.
                Logger.Fail("Archiver Camera History Entry is null");
                return;
            }

            _log.WriteVerbose("handleNewEntry: {0}", entry.ToString());

            bool keep = true;
            if (_showFailuresOnly && entry.error == 0)
            {
                if (entry.state == wph.ArchiverCameraHistoryState.STARTING ||
                    entry.state == wph.ArchiverCameraHistoryState.WORKING)
                {
                    keep = false;
                    _log.WriteVerbose("Starting or working: do not show archive entry.");
                }
                else if (entry.state == wph.ArchiverCameraHistoryState.FINISHED &&
                    entry.totalEventFiles + entry.totalNonEventFiles == entry.archivedEventFiles + entry.archivedNonEventFiles)
                {
                    keep = false;
                    _log.WriteVerbose("Finished: do not show archive entry.");
                }
            }

            UICameraArchiveReport report = null;
            if (_idToReportMap.ContainsKey(entry.historyId))
            {
                report = _idToReportMap[entry.historyId];
                if (null == report)
                {
                    Logger.Fail("Existing UICameraArchiveReport is null");
                    return;
                }

                // A report that is already listed and no longer passes the filter is removed from
                // both the map and the collection. This keeps the two in step.
                if (keep)
                {
                    report.Update(entry);
                    _log.WriteVerbose("Updated archive report: {0}", report.ToString());
                }
                else
                {
                    _idToReportMap.Remove(entry.historyId);
                    _reportCollection.Remove(report);
                }
            }
            else if (keep)
            {
                // A new entry that is filtered out is never added, so nothing is created only to
                // be removed.
                report = new UICameraArchiveReport(entry);
                _log.WriteVerbose("New archive report: {0}", report.ToString());
                _reportCollection.Add(report);
                _idToReportMap[entry.historyId] = report;
            }
        }
    }
}
