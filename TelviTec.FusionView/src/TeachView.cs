using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    /// <summary>
    /// The view behind Teach: the training incidents collected for the camera selected in the
    /// explorer, Collect, which records the camera's incidents of a chosen span as training
    /// incidents, and Train, which builds the camera's metadata filter from the incidents marked
    /// for training and uploads it to the camera through the filter history window.
    /// </summary>
    public class TeachView : CameraExplorerClient
    {
        private readonly TrainingDataGrid _grid = new TrainingDataGrid();
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(4) };
        private readonly Button _collect = new Button { Content = UIText.Get("CollectTrainingData"), Margin = new Thickness(4), IsEnabled = false };
        private readonly Button _train = new Button { Content = UIText.Get("Train"), Margin = new Thickness(4), IsEnabled = false };
        private readonly CollectTrainingData _collectWindow = new CollectTrainingData();
        private readonly List<ServerViqID> _demandedClips = new List<ServerViqID>();
        private bool _collecting;
        private string _cameraId;
        private List<UITrainingIncident> _incidents = new List<UITrainingIncident>();

        public TeachView()
        {
            DockPanel panel = new DockPanel();
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(_collect);
            bar.Children.Add(_train);
            bar.Children.Add(_status);
            DockPanel.SetDock(bar, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(_grid);
            Content = panel;
            _collect.Click += delegate { Misc.ShowModeless(_collectWindow); };
            _train.Click += delegate { train(); };
            _collectWindow.EventSelectionCompleted += on_CollectSelectionCompleted;
            SearchManager.GetInstance().EventIncidentCameraSearchResults += on_IncidentCameraSearchResults;
            SearchManager.GetInstance().EventSearchInProgressStatus += inProgress => _collecting &= inProgress;
            TrainingDataGrid.EventIncidentDoubleClicked += incident => PlaybackWindow.GetInstance().Open(incident);
            EventBroadcaster.EventTrainingIncidentAcknowledged += on_TrainingIncidentAcknowledged;
        }

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
            _cameraId = SelectedCameras.Count == 1 ? SelectedCameras[0].ID.ToStringShort() : null;
            _collect.IsEnabled = _cameraId != null;
            _demandedClips.Clear();
            load();
        }

        /// <summary>
        /// TrainingHelper's list is copied, as recording an incident replaces its entry there: the
        /// grid's rows stay the incidents Train reads.
        /// </summary>
        private void load()
        {
            _incidents = _cameraId == null ? new List<UITrainingIncident>() : new List<UITrainingIncident>(TrainingHelper.GetTrainingIncidents(_cameraId));
            _grid.TrainingIncidents = new ObservableCollection<UITrainingIncident>(_incidents);
            _train.IsEnabled = _incidents.Count > 0;
            _status.Text = "";
        }

        /// <summary>
        /// OK in the collect window searches the camera's incidents of the chosen span.
        /// </summary>
        private void on_CollectSelectionCompleted(bool ok)
        {
            if (!ok || _cameraId == null)
                return;
            UISearchCriteria criteria = new UISearchCriteria();
            criteria.AddCamera(SelectedCameras[0]);
            criteria.SetTime(_collectWindow.From, _collectWindow.To, false, false, 0);
            ClipManager.GetInstance().EventClipSaved -= on_ClipSaved;
            ClipManager.GetInstance().EventClipSaved += on_ClipSaved;
            CyvitixError err = null;
            bool started = false;
            _collecting = true;
            MiscUtils.DoThread("CollectTrainingData", 60000,
                () => { started = SearchManager.GetInstance().StartIncidentSearch(false, criteria, out err); },
                ex =>
                {
                    _collecting &= started;
                    _status.Text = err != null ? err.ErrorDescription : ex != null ? ex.Message : "";
                });
        }

        /// <summary>
        /// Each incident found is learnt once its clip is on disk: at once, or when it is saved.
        /// </summary>
        private void on_IncidentCameraSearchResults(ServerViqID cameraId, List<UIIncident> incidents)
        {
            if (!_collecting || cameraId.ToStringShort() != _cameraId)
                return;
            ClipManager cm = ClipManager.GetInstance();
            foreach (UIIncident incident in incidents)
            {
                if (cm.IsClipFileReady(cm.DemandClip(incident)))
                    learn(incident);
                else
                    _demandedClips.Add(incident.ID);
            }
        }

        private void on_ClipSaved(ClipManager.IncidentClipInfo info)
        {
            if (_demandedClips.Remove(info.Incident.ID))
                learn(info.Incident);
        }

        /// <summary>
        /// Copies the clip to the teach folder, asks for its metadata and records the incident, among
        /// its camera's records read afresh, with the verdict the alarm already has (none while it
        /// is unacknowledged).
        /// </summary>
        private void learn(UIIncident incident)
        {
            TrainingDataExtractor.Me.LearnTruth(incident);
            TrainingHelper.GetTrainingIncidents(incident.PrimaryCameraIdStringShort);
            TrainingHelper.RecordTrainingIncident(new UITrainingIncident
            {
                AlarmID = incident.ID,
                CameraID = incident.PrimaryCameraIdStringShort,
                ClipName = Path.GetFileName(ClipManager.GetInstance().GetClipFileNameOnDisk(incident)),
                TargetID = incident.PrincipalActorID,
                CameraTime = incident.CameraClipTimeElseStartTime,
                ObjectType = incident.ObjectType,
                IsTP = incident.Acknowledged ? !incident.FalseAlarm : (bool?)null
            });
            load();
        }

        /// <summary>
        /// A verdict given in the playback window (which works on a copy) shows on the grid's row;
        /// the grid's own batch sets its rows itself, and a refresh then would clear the selection
        /// the batch goes through. IncidentManager.AcknowledgeIncident, called by both, records it.
        /// </summary>
        private void on_TrainingIncidentAcknowledged(UITrainingIncident acknowledged)
        {
            bool copied = false;
            foreach (UITrainingIncident incident in _incidents)
            {
                if (!ReferenceEquals(incident, acknowledged) && TrainingHelper.GetUniqueID(incident) == TrainingHelper.GetUniqueID(acknowledged))
                {
                    incident.IsTP = acknowledged.IsTP;
                    copied = true;
                }
            }
            if (copied)
                _grid.ApplyFilter();
        }

        private void train()
        {
            List<TrainingAlarm> alarms = new List<TrainingAlarm>();
            int tpBefore = 0;
            foreach (UITrainingIncident incident in _incidents)
            {
                incident.LearnedConfidence = -1;
                incident.InitIncidentType();
                if (!incident.UseForIraining)
                    continue;
                TrainingAlarm alarm = incident.CreateTrainingAlarm();
                alarms.Add(alarm);
                if (alarm.IsTP == true)
                    tpBefore++;
            }

            Trainer trainer = Trainer.GetInstance();
            List<TrainingResult> results;
            TrainingStatus status;
            TrainingErrorCode code = trainer.Train(alarms, TrainingHelper.GetAllTrainingObjects(_cameraId),
                TrainingHelper.GetClipFrameSizes(_cameraId), TrainingHelper.GetFrameMetadata(_cameraId), out results, out status);
            if (code != TrainingErrorCode.OK)
            {
                _status.Text = UIText.Get(code.ToString());
                return;
            }

            string description = trainer.CreateFilterInfo(tpBefore, alarms.Count - tpBefore, results);
            // The history window stores the filter in the camera's Knowledge folder and sends it to
            // the camera, where its list offers the earlier filters and the factory default. It is
            // hidden first, as it reads that list only on becoming visible: one still open on
            // another camera would keep that camera's list.
            TBEUpdateHistory.Me.Camera = SelectedCameras[0];
            TBEUpdateHistory.Me.Hide();
            TBEUpdateHistory.Me.Show();
            TBEUpdateHistory.Me.SaveAndUploadTrainingXml(trainer.GenerateMetadataFilterXML(description));
            _status.Text = description;
        }
    }
}
