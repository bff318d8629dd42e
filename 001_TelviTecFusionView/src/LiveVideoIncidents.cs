using System.Collections.ObjectModel;
using System.Windows.Controls;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView
{
    /// <summary>
    /// The strip under the live-video wall: the incidents raised since the start, newest first.
    /// While viewing alarming cameras is on, a new active incident opens its camera's live popup.
    /// </summary>
    public class LiveVideoIncidents : UserControl
    {
        private static LiveVideoIncidents _me;
        private readonly ObservableCollection<IncidentRow> _incidents = new ObservableCollection<IncidentRow>();
        private bool _viewAlarmingCameras;

        public static LiveVideoIncidents Me { get { return _me; } }

        public LiveVideoIncidents()
        {
            _me = this;
            Content = new ListBox { ItemsSource = _incidents, DisplayMemberPath = "RuleName" };
        }

        public void Initialize()
        {
            _viewAlarmingCameras = Utilities.Config.GetInstance().LivePopup;
            IncidentManager.GetInstance().EventIncidentAdded += on_EventIncidentAdded;
            SecurityManager.GetInstance().EventRequestCleanup += delegate { Dispatcher.BeginInvoke((System.Action)_incidents.Clear); };
        }

        public void SetViewAlarmingCameras(bool view)
        {
            _viewAlarmingCameras = view;
            if (!view)
                LivePopup.ForceHide();
        }

        private void on_EventIncidentAdded(UIIncident incident)
        {
            Dispatcher.BeginInvoke((System.Action)delegate
            {
                _incidents.Insert(0, new IncidentRow(incident.PrimaryCameraID.ToString(), incident, 0));
                if (_viewAlarmingCameras && incident.Active == true)
                {
                    UICamera camera = DataManager.GetInstance().FindCamera(incident.PrimaryCameraID);
                    if (camera != null)
                    {
                        LivePopup.LatestIncident = incident;
                        LivePopup.OpenWithCamera(camera);
                    }
                }
            });
        }
    }
}
