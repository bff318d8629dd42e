using System;
using System.Collections.Generic;
using System.Windows.Controls;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    /// <summary>
    /// The timeline under the live-video wall (the lower row MainWindow sizes as the timeline
    /// part): the incidents raised since the start, placed on a TimelinePanel that follows the
    /// current time. Clicking an incident plays it; clicking a crowded spot opens SelectIncident
    /// with its incidents. While viewing alarming cameras is on, a new active incident opens its
    /// camera's live popup, unless the popup is pinned, has shown a camera for less than the
    /// minimum live popup time, or (with "no live popup for alarms in a row") the alarm follows
    /// one of the same camera.
    /// </summary>
    public class LiveVideoIncidents : UserControl
    {
        private static LiveVideoIncidents _me;
        private readonly TimelinePanel _timeline = new TimelinePanel();
        private bool _viewAlarmingCameras;
        private ServerViqID _lastAlarmCameraID;
        private DateTime _popupOpenedAt;

        public static LiveVideoIncidents Me { get { return _me; } }

        public LiveVideoIncidents()
        {
            _me = this;
            Content = _timeline;
            _timeline.OnIncidentClick += on_IncidentClick;
            _timeline.OnMultipleIncidentsClick += delegate(string cameraID, List<ServerViqID> incidentIDs) { new SelectIncident(incidentIDs).Show(); };
        }

        public void Initialize()
        {
            _viewAlarmingCameras = Utilities.Config.GetInstance().LivePopup;
            _timeline.SetTime(DateTime.Now.AddHours(-1), DateTime.Now);
            IncidentManager.GetInstance().EventIncidentAdded += on_EventIncidentAdded;
            // The live popup's alarm buttons ask the live area to play its latest incident, or to
            // switch to the incidents view.
            LivePopup.EventLivePopupOpenSingleAlarm += id => Dispatcher.BeginInvoke((Action)(() => on_IncidentClick(null, id)));
            LivePopup.EventLivePopupOpenAlarmList += camera => Dispatcher.BeginInvoke((Action)(() => ((MainWindow)App.Current.MainWindow).IncidentsToggle.IsChecked = true));
        }

        public void SetViewAlarmingCameras(bool view)
        {
            _viewAlarmingCameras = view;
            if (!view)
                LivePopup.ForceHide();
        }

        private void on_IncidentClick(string cameraID, ServerViqID incidentId)
        {
            UIIncident incident = IncidentManager.GetInstance().GetIncidentFromID(incidentId);
            if (incident != null && incident.IsReviewable)
                PlaybackWindow.GetInstance().Open(incident, false, false);
        }

        private void on_EventIncidentAdded(UIIncident incident)
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                _timeline.AddIncident(incident);
                if (_viewAlarmingCameras && incident.Active == true)
                {
                    Utilities.Config config = Utilities.Config.GetInstance();
                    bool inRow = incident.PrimaryCameraID == _lastAlarmCameraID;
                    _lastAlarmCameraID = incident.PrimaryCameraID;
                    UICamera camera = DataManager.GetInstance().FindCamera(incident.PrimaryCameraID);
                    if (camera != null && !LivePopup.IsPinned && !(inRow && config.LivePopupUnlessInRow)
                        && (LivePopup.MyCamera == null || DateTime.Now >= _popupOpenedAt.AddSeconds(config.LivePopupMinimumTime)))
                    {
                        LivePopup.LatestIncident = incident;
                        LivePopup.OpenWithCamera(camera);
                        _popupOpenedAt = DateTime.Now;
                    }
                }
            });
        }
    }
}
