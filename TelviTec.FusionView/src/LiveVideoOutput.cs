using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TelviTec.FusionView.ControlLib;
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
        private bool _selectionChanged;
        private bool _hadSelection;

        public LiveVideoOutput()
        {
            Content = _wall;
            EventSelectedCamerasChanged += cameras => _selectionChanged = true;
            // Dispatched so the tiles see the change too; a tile that got no stream while hidden plays.
            IsVisibleChanged += delegate { Dispatcher.BeginInvoke((System.Action)(() => HandleIsVisibleChanged(IsVisible))); };
            // A camera id dragged from a tile of this or the other view's wall joins the layout.
            Background = Brushes.Transparent;
            AllowDrop = true;
            Drop += (sender, e) => addToLayout(_dm.FindCamera(ServerViqID.CreateFromString(e.Data.GetData(DataFormats.Text) as string)));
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
            // The master's commands to its extension: only an extension's manager raises these.
            ExtendedViewManager evm = ExtendedViewManager.GetInstance();
            evm.EventAddCameraCommand += id => Dispatcher.BeginInvoke((System.Action)(() => addToLayout(_dm.FindCamera(id))));
            evm.EventAddSeveralCamerasCommand += ids => Dispatcher.BeginInvoke((System.Action)(() => ids.ForEach(id => addToLayout(_dm.FindCamera(id)))));
            evm.EventCloseCameraCommand += id => Dispatcher.BeginInvoke((System.Action)(() => closeTile(id.ToString())));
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

        /// <summary>
        /// The wall is rebuilt from the selection only when the base reports the selected cameras
        /// changed, so re-selecting the same nodes when the Live view comes back keeps the tiles
        /// and their sizes. The view's first selection of a session, the tree root that the main
        /// window picks for a view with none, keeps the saved layout too.
        /// </summary>
        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            bool hadSelection = _hadSelection;
            _hadSelection = true;
            _selectionChanged = false;
            base.OnCameraNodesSelected(selectedNodes);
            if (!hadSelection || !_selectionChanged || SelectedCameras.Count == 0)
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
        /// A double-clicked camera, or each camera of a double-clicked group, joins the wall.
        /// </summary>
        public override void OnCameraTreeDoubleClick(object sender, RoutedEventArgs e)
        {
            CameraTree tree = sender as CameraTree;
            if (tree == null)
                return;
            foreach (TreeNode node in tree.SelectedTreeNodes)
            {
                UICameraGroup group = node.Tag as UICameraGroup;
                if (group != null)
                    group.AllCameraIDs.ForEach(id => addToLayout(_dm.FindCamera(id)));
                else
                    addToLayout(node.Tag as UICamera);
            }
        }

        /// <summary>
        /// The tiles close with the session; the layout stays for the next logon.
        /// </summary>
        public override void OnUserLoggedOff()
        {
            base.OnUserLoggedOff();
            _hadSelection = false;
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
            // The tile takes its span from the layout; the size buttons and X change the layout.
            tile.Resize(_layout.Find(info => info.CameraID == id).Span);
            tile.HasMenu = true;
            tile.ResizeClicked += (sender, e) =>
            {
                tile.Resize(e.Span);
                _layout.Find(info => info.CameraID == id).Span = e.Span;
                LiveVideoCameraInfo.RecordLiveVideoOutputLayout(_layout);
            };
            tile.CloseClicked += delegate { closeTile(id); };
            tile.Loaded += delegate { if (_isShown) tile.Play(); };
            tile.MouseLeftButtonDown += delegate
            {
                if (tile.CanStartDrag())
                    DragDrop.DoDragDrop(tile, new DataObject(DataFormats.Text, id), DragDropEffects.Copy);
            };
        }

        private void closeTile(string id)
        {
            if (_tiles.ContainsKey(id))
                removeTile(id);
            _layout.RemoveAll(info => info.CameraID == id);
            LiveVideoCameraInfo.RecordLiveVideoOutputLayout(_layout);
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
