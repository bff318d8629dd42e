using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    /// <summary>
    /// The live-video wall behind the Live button: a tile of live video for each camera selected
    /// in the camera explorer. The wall's cameras are kept as the live video layout, so the next
    /// start shows them again as soon as each camera is logged in.
    /// </summary>
    public class LiveVideoOutput : CameraExplorerClient
    {
        private readonly UniformGrid _wall = new UniformGrid();
        private readonly Dictionary<string, LiveVideoCamera> _tiles = new Dictionary<string, LiveVideoCamera>();
        private readonly DataManager _dm = DataManager.GetInstance();
        private List<LiveVideoCameraInfo> _layout = new List<LiveVideoCameraInfo>();
        private bool _isShown = true;

        public LiveVideoOutput()
        {
            Content = _wall;
        }

        /// <summary>
        /// Loads the saved layout and shows its cameras as they log in.
        /// </summary>
        public void Initialize()
        {
            _layout = LiveVideoCameraInfo.LoadLiveVideoOutputLayout();
            SecurityManager.GetInstance().EventUserLoggedOnToCamera += on_EventUserLoggedOnToCamera;
            LivePopup.EventLivePopupAddToLive += camera => Dispatcher.BeginInvoke((System.Action)(() => addToLayout(camera)));
            EventBroadcaster.EventPauseLiveVideo += delegate(bool pause) { Dispatcher.BeginInvoke((System.Action)(() => HandleIsVisibleChanged(!pause))); };
        }

        /// <summary>
        /// The tiles stop drawing while the wall can't be seen and resume when it can.
        /// </summary>
        public void HandleIsVisibleChanged(bool isVisible)
        {
            _isShown = isVisible;
            foreach (LiveVideoCamera tile in _tiles.Values)
            {
                if (isVisible)
                    tile.Resume();
                else
                    tile.Pause();
            }
        }

        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
            if (SelectedCameras.Count == 0)
                return;

            foreach (string id in new List<string>(_tiles.Keys))
                removeTile(id);
            _layout = new List<LiveVideoCameraInfo>();
            foreach (UICamera camera in SelectedCameras)
            {
                _layout.Add(new LiveVideoCameraInfo(camera.ID.ToString(), camera.Name, _layout.Count, 1));
                addTile(camera);
            }
            LiveVideoCameraInfo.RecordLiveVideoOutputLayout(_layout);
        }

        /// <summary>
        /// The tiles close with the session; the layout stays for the next logon.
        /// </summary>
        public override void OnUserLoggedOff()
        {
            base.OnUserLoggedOff();
            Dispatcher.BeginInvoke((System.Action)delegate
            {
                foreach (string id in new List<string>(_tiles.Keys))
                    removeTile(id);
            });
        }

        private void addToLayout(UICamera camera)
        {
            if (camera == null || _tiles.ContainsKey(camera.ID.ToString()))
                return;
            _layout.Add(new LiveVideoCameraInfo(camera.ID.ToString(), camera.Name, _layout.Count, 1));
            addTile(camera);
            LiveVideoCameraInfo.RecordLiveVideoOutputLayout(_layout);
        }

        private void on_EventUserLoggedOnToCamera(ServerViqID cameraId)
        {
            Dispatcher.BeginInvoke((System.Action)delegate
            {
                UICamera camera = _dm.FindCamera(cameraId);
                if (camera != null && _layout.Exists(info => info.CameraID == camera.ID.ToString()))
                    addTile(camera);
            });
        }

        private void addTile(UICamera camera)
        {
            string id = camera.ID.ToString();
            if (_tiles.ContainsKey(id))
                return;
            LiveVideoCamera tile = new LiveVideoCamera(camera);
            _tiles[id] = tile;
            _wall.Children.Add(tile);
            tile.Loaded += delegate { if (_isShown) tile.Play(); };
        }

        private void removeTile(string id)
        {
            LiveVideoCamera tile = _tiles[id];
            _tiles.Remove(id);
            tile.StopPlaying();
            tile.Close();
            _wall.Children.Remove(tile);
        }
    }
}
