/*
 * Shows one archive-schedule row per camera in an Xceed data grid bound to an observable
 * collection, so rows added or removed later appear without rebinding. Setting Cameras rebuilds
 * every row from configurations fetched through the web service wrapper. AddCamera and
 * UpdateCamera then change single rows, and both check against the list that Cameras last stored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.ControlLib;
using Xceed.Wpf.DataGrid;

namespace TelviTec.FusionView {
    public partial class ArchiveScheduleDataGrid : UserControl {
        public ArchiveScheduleDataGrid()
            : base() {
            InitializeComponent();

            DataGridCollectionView view = new DataGridCollectionView(_scheduleCollection);

            xScheduleTable.ItemsSource = view;
        }


        public List<UICamera> Cameras {
            set {
                _idToConfigMap.Clear();
                _scheduleCollection.Clear();

                _cameras = value;
                // One call fetches every configuration; the map then lets each camera find its own
                // by ID without another request.
                ArchiverCameraConfiguration[] configurations = _wsw.GetArchiverCameraConfigurations();

                _idToConfigMap = new Dictionary<TelviTec.WebServiceProxy.ServerViqID, ArchiverCameraConfiguration>();
                foreach (ArchiverCameraConfiguration config in configurations) {
                    // If two configurations share a camera ID, the later one wins.
                    _idToConfigMap[config.cameraId] = config;
                }

                foreach (UICamera camera in value) {
                    if (_idToConfigMap.ContainsKey(camera.ID)) {
                        _scheduleCollection.Add(new UICameraArchiveSchedule(camera, _idToConfigMap[camera.ID]));
                    } else {
                        // A camera with no configuration still gets a row, with a null
                        // configuration.
                        _scheduleCollection.Add(new UICameraArchiveSchedule(camera, null));
                    }
                }
            }
        }

        public void AddCamera(UICamera camera) {
            if (!_cameras.Contains(camera)) {
                ArchiverCameraConfiguration config = _wsw.GetArchiverCameraConfiguration(camera);
                // Unlike the Cameras setter, a camera with no configuration gets no row here.
                if (config != null) {
                    _scheduleCollection.Add(new UICameraArchiveSchedule(camera, config));
                }
            }
        }

        public void UpdateCamera(UICamera camera, ArchiverCameraConfiguration config) {
            if (camera == null) {
                Logger.Fail("Updating schedule for null camera");
                return;
            }

            if (_cameras.Contains(camera)) {
                foreach (UICameraArchiveSchedule schedule in _scheduleCollection) {
                    if (schedule.CameraID == camera.ID) {
                        // Removing inside foreach works only because break leaves the loop before
                        // the enumerator moves on; only the first matching row is replaced.
                        _scheduleCollection.Remove(schedule);
                        break;
                    }
                }

                // The new row goes at the end, and is added even when no old row matched.
                _scheduleCollection.Add(new UICameraArchiveSchedule(camera, config));
            }
        }


        /// <summary>
        /// Stays empty until Cameras is set, so before that UpdateCamera changes nothing.
        /// </summary>
        private List<UICamera> _cameras = new List<UICamera>();
        private Dictionary<TelviTec.WebServiceProxy.ServerViqID, ArchiverCameraConfiguration> _idToConfigMap = new Dictionary<TelviTec.WebServiceProxy.ServerViqID, ArchiverCameraConfiguration>();
        private ObservableCollection<UICameraArchiveSchedule> _scheduleCollection = new ObservableCollection<UICameraArchiveSchedule>();
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
    }
}
