using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    /// <summary>
    /// The view behind Teach: the training incidents collected for the camera selected in the
    /// explorer, and Train, which builds the camera's metadata filter from the incidents marked
    /// for training and stores it in the camera's result folder.
    /// </summary>
    public class TeachView : CameraExplorerClient
    {
        private readonly TrainingDataGrid _grid = new TrainingDataGrid();
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(4) };
        private readonly Button _train = new Button { Content = UIText.Get("Train"), Margin = new Thickness(4), IsEnabled = false };
        private string _cameraId;
        private List<UITrainingIncident> _incidents = new List<UITrainingIncident>();

        public TeachView()
        {
            DockPanel panel = new DockPanel();
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(_train);
            bar.Children.Add(_status);
            DockPanel.SetDock(bar, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(_grid);
            Content = panel;
            _train.Click += delegate { train(); };
        }

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
            _cameraId = SelectedCameras.Count == 1 ? SelectedCameras[0].ID.ToString() : null;
            _incidents = _cameraId == null ? new List<UITrainingIncident>() : TrainingHelper.GetTrainingIncidents(_cameraId);
            _grid.TrainingIncidents = new ObservableCollection<UITrainingIncident>(_incidents);
            _train.IsEnabled = _incidents.Count > 0;
            _status.Text = "";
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
            Util.StoreAnsiTextFile(Path.Combine(TrainingHelper.GetResultFolder(_cameraId), "MetadataFilter.xml"),
                trainer.GenerateMetadataFilterXML(description));
            _status.Text = description;
        }
    }
}
