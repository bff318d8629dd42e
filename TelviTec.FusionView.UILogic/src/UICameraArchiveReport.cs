/*
 * Turns one archiver camera history entry from the web service into read-only display values for a
 * camera's archive job: start time, archive period, status text and elapsed work time. The
 * constructor resolves the camera through the shared data manager and fetches archiver
 * configurations, then init fills every derived field from the entry. Update re-runs the same init
 * on a newer entry and raises change notifications so bound views refresh. Status and work time
 * are stored as finished strings, built from localized text and the entry's file counters and
 * timestamps.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.UILogic
{
    public class UICameraArchiveReport
        : INotifyPropertyChanged
    {
        UICamera _camera;
        DateTime _startTime;
        DateTime _archivePeriodStart;
        DateTime _archivePeriodEnd;
        string _status;
        string _workTime;
        WebServiceProxy.ArchiverCameraConfiguration[] _configs;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by all instances and set once, on the first construction; later instances reuse
        /// the same data manager and web service wrapper.
        /// </summary>
        static DataManager _dm;
        static WebServiceWrapper _wsw;

        public UICameraArchiveReport(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            if (_dm == null)
            {
                _dm = DataManager.GetInstance();
                _wsw = WebServiceWrapper.GetInstance();
            }

            // Configurations are fetched for every new report and kept for later Update calls,
            // which do not fetch them again.
            _configs = _wsw.GetArchiverCameraConfigurations();
            _camera = _dm.FindCamera(entry.cameraId);
            // When the camera is unknown, init is skipped, so all times stay at default(DateTime)
            // and Status and WorkTime stay null until Update is called.
            if (_camera != null)
                init(entry);
        }

        public UICamera Camera
        {
            get { return _camera; }
        }

        public string CameraName
        {
            // Falls back to localized text when the entry's camera ID did not match any known
            // camera.
            get { return _camera != null ? _camera.Name : UIText.Get("UnknownCameraName"); }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
        }

        public DateTime ArchivePeriodStart
        {
            get { return _archivePeriodStart; }
        }

        public DateTime ArchivePeriodEnd
        {
            get { return _archivePeriodEnd; }
        }

        public string Status
        {
            get { return _status; }
        }

        public string WorkTime
        {
            get { return _workTime; }
        }

        /// <summary>
        /// Recomputes with the camera and configurations captured at construction, then notifies
        /// listeners.
        /// </summary>
        public void Update(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            init(entry);
            NotifyPropertyChanged("StartDate");
            NotifyPropertyChanged("StartTime");
            NotifyPropertyChanged("ArchivePeriod");
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("WorkTime");
        }

        /// <summary>
        /// Builds a single-line diagnostic summary; the camera ID part is empty when no camera was
        /// found.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Camera: {0} ({1}); ", CameraName, _camera != null ? _camera.ID : null);
            sb.Append("Period: ");
            sb.AppendFormat("start: {0}, end {1}; ", _archivePeriodStart, _archivePeriodEnd);
            sb.AppendFormat("Archiving started at: {0}; ", _startTime);
            sb.Append("Elapsed time: ");
            sb.Append(_workTime);
            sb.Append("; Status: ");
            sb.Append(_status);
            return sb.ToString();
        }

        /// <summary>
        /// Order matters only in that initArchivePeriod uses _camera and _configs, which the
        /// constructor sets before calling this.
        /// </summary>
        private void init(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            _startTime = initStartTime(entry);
            initArchivePeriod(entry);
            _status = initStatus(entry);
            _workTime = initWorkTime(entry);
        }

        private DateTime initStartTime(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            // A null entry is logged as a failure and yields default(DateTime), the same result as
            // a missing creation time.
            if (entry == null)
            {
                Logger.Fail("Null archive history entry");
            }
            else if (entry.created != null)
            {
                return entry.created.Value.ToLocalTime();
            }
            return default(DateTime);
        }

        private void initArchivePeriod(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            if (entry != null && _configs != null && entry.startPeriod != null)
            {
                _archivePeriodStart = entry.startPeriod.Value.ToLocalTime();
                // The first configuration whose camera ID matches sets the period end; with no
                // match the end keeps its previous value. Example: start 10:00 and periodMinutes
                // 90 give an end of 11:30.
                foreach (var c in _configs)
                    if (_camera != null && c.cameraId == _camera.ID)
                    {
                        _archivePeriodEnd = _archivePeriodStart + new TimeSpan(c.periodMinutes * TimeSpan.TicksPerMinute);
                        break;
                    }
            }
        }

        private string initStatus(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            if (entry != null)
            {
                var sb = new StringBuilder();
                var progress = 0;

                // STARTING and FAILED return at once without a percentage; WORKING, FINISHED and
                // any other state fall through to the percentage step.
                switch (entry.state)
                {
                    case WebServiceProxy.ArchiverCameraHistoryState.STARTING:
                        return UIText.Get("ArchiverHistoryStarting");
                    case WebServiceProxy.ArchiverCameraHistoryState.WORKING:
                        sb.Append(UIText.Get("ArchiverHistoryWorking"));
                        break;
                    case WebServiceProxy.ArchiverCameraHistoryState.FINISHED:
                        if (entry.totalEventFiles == entry.archivedEventFiles && entry.totalNonEventFiles == entry.archivedNonEventFiles)
                            sb.Append(UIText.Get("Success"));
                        else
                            sb.Append(UIText.Get("ArchiverHistoryFinished"));
                        // This 100 is used only when both file totals are zero; otherwise the
                        // computation below replaces it.
                        progress = 100;
                        break;
                    case WebServiceProxy.ArchiverCameraHistoryState.FAILED:
                        sb.Append(UIText.Get("ArchiverHistoryFailed"));
                        switch (entry.error)
                        {
                            case WebServiceProxy.ArchiverCameraHistoryError.AUTHORIZATION_FAILED:
                                sb.Append(UIText.Get("ErrArchiverAuthorization"));
                                break;
                            case WebServiceProxy.ArchiverCameraHistoryError.CONNECTION_FAILED:
                                sb.Append(UIText.Get("ErrArchiverConnection"));
                                break;
                            case WebServiceProxy.ArchiverCameraHistoryError.ABORTED:
                                sb.Append(UIText.Get("ErrArchiverAborted"));
                                break;
                        }
                        return sb.ToString();
                }

                // The small offset keeps a ratio that should be exact from truncating one below,
                // e.g. 3 of 4 archived files gives 75.
                if (entry.totalEventFiles + entry.totalNonEventFiles != 0)
                {
                    double progressD = (double)(entry.archivedEventFiles + entry.archivedNonEventFiles);
                    double totalD = (double)(entry.totalEventFiles + entry.totalNonEventFiles);
                    progress = (int)(0.0001 + 100 * progressD / totalD);
                }

                sb.Append(string.Format(UIText.Get("ArchiverPercentCompletedFormat"), progress));
                return sb.ToString();
            }
            return "";
        }

        /// <summary>
        /// Hours come from TotalHours, so they are not wrapped at 24: 26 hours, 5 minutes and 7
        /// seconds format as 26:05:07. Both timestamps are subtracted as stored, without local
        /// conversion.
        /// </summary>
        private string initWorkTime(WebServiceProxy.ArchiverCameraHistoryEntry entry)
        {
            if (entry.lastUpdated != null && entry.created != null)
            {
                TimeSpan ts = entry.lastUpdated.Value - entry.created.Value;
                var hr = (int)ts.TotalHours;
                var min = ts.Minutes;
                var sec = ts.Seconds;
                return string.Format("{0}:{1}:{2}", hr.ToString("00"), min.ToString("00"), sec.ToString("00"));
            }
            return "00:00:00";
        }

        /// <summary>
        /// The null check skips raising the event when no listener is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
