/*
 * A camera tree panel control turns the tree nodes the user selects into a flat list of cameras
 * and raises EventSelectedCamerasChanged when that list really changes. Selection starts in
 * OnCameraNodesSelected, which keeps the nodes whose tag is a MajorCameraTreeObject, expands
 * camera and group tags into cameras through the DataManager, and compares the result with the
 * previous selection. Cameras created later are added when their parent node is among the selected
 * nodes. The selected nodes and selected cameras lists are shared state that these handlers update
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    public class CameraExplorerClient : UserControl
    {
        #region Constructor

        public CameraExplorerClient()
            : base()
        {
            // Both managers come from singletons, and the constructor subscribes to logoff cleanup
            // and camera creation on them.
            _sm = SecurityManager.GetInstance();
            _dm = DataManager.GetInstance();

            _sm.EventRequestCleanup += new GenericEventHandler(OnUserLoggedOff);
            _dm.EventCameraCreated += new GenericEventHandler<UICamera>(on_EventCameraCreated);
        }

        ~CameraExplorerClient()
        {
            _sm.EventRequestCleanup -= new GenericEventHandler(OnUserLoggedOff);
        }
        #endregion

        #region Properties
        public double OptimumWidth
        {
            get { return _optimumWidth; }
        }

        public double RowHeightRatio
        {
            get { return _rowHeightRatio; }
            set { _rowHeightRatio = value; }
        }

        public List<TreeNode> SelectedCameraTreeNodes
        {
            get { return _selectedCameraTreeNodes; }
        }

        public List<UICamera> SelectedCameras
        {
            get { return _selectedCameras; }
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised with the shared _selectedCameras list itself, so handlers see later in-place
        /// changes to it.
        /// </summary>
        public event GenericEventHandler<List<UICamera>> EventSelectedCamerasChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds both selection lists from the given nodes and fires EventSelectedCamerasChanged
        /// only if the set of camera IDs differs from before.
        /// </summary>
        public virtual void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            _selectedCameraTreeNodes.Clear();
            foreach (TreeNode node in selectedNodes)
            {
                if (node.Tag is MajorCameraTreeObject)
                {
                    _selectedCameraTreeNodes.Add(node);
                }
            }

            // Takes the IDs of the old selection before the list is cleared, for the change check
            // at the end.
            var selectedCamIDs = new List<ServerViqID>();
            foreach (UICamera c in _selectedCameras)
            {
                if (c != null)
                {
                    selectedCamIDs.Add(c.ID);
                }
            }

            _selectedCameras.Clear();
            foreach (TreeNode node in SelectedCameraTreeNodes)
            {
                UICamera camera = node.Tag as UICamera;
                // A plain camera not yet listed is added directly. A video server, or a camera
                // already listed, falls through to the group check below.
                if (camera != null && !camera.IsVideoServer)
                {
                    if (!_selectedCameras.Contains(camera))
                    {
                        _selectedCameras.Add(camera);
                        continue;
                    }
                }

                UICameraGroup group = node.Tag as UICameraGroup;
                if (group != null)
                {
                    foreach (ServerViqID id in group.AllCameraIDs)
                    {
                        UICamera cam = _dm.FindCamera(id);
                        if (cam != null)
                        {
                            if (cam.IsVideoServer)
                            {
                                OnVideoServerNodeSelected(cam);
                            }
                            else if (cam.IsChannel)
                            {
                                // Selecting a channel also selects its parent video server.
                                UICamera VideoServer = cam.MyParent;
                                if( !_selectedCameras.Contains(cam))
                                    _selectedCameras.Add(cam);

                                if (!_selectedCameras.Contains(VideoServer))
                                    _selectedCameras.Add(VideoServer);
                            }
                            else
                            {
                                if (!_selectedCameras.Contains(cam))
                                    _selectedCameras.Add(cam);
                            }
                        }
                    }
                }
            }

            // With equal counts, each new camera's ID is removed from the old IDs, and any ID left
            // over means the sets differ. For example, old {A,B} and new {A,C} both have count 2;
            // removing A and C leaves B, so the event fires. Unequal counts always fire.
            if (selectedCamIDs.Count == _selectedCameras.Count)
            {
                // Could be the same set.
                foreach (var c in _selectedCameras)
                {
                    selectedCamIDs.Remove(c.ID);
                }

                if (selectedCamIDs.Count != 0)
                {
                    EventsHelper.Fire(EventSelectedCamerasChanged, _selectedCameras);
                }
            }
            else
            {
                EventsHelper.Fire(EventSelectedCamerasChanged, _selectedCameras);
            }
        }

        /// <summary>
        /// Adds the server and every channel the DataManager can resolve. It does nothing when the
        /// server is already listed, including when an earlier channel added it as its parent.
        /// </summary>
        private void OnVideoServerNodeSelected(UICamera videoServer)
        {
            if (!_selectedCameras.Contains(videoServer))
            {
                _selectedCameras.Add(videoServer);
                foreach (ServerViqID camId in videoServer.ChannelIDs)
                {
                    UICamera cam = _dm.FindCamera(camId);
                    if (cam != null)
                        if (!_selectedCameras.Contains(cam))
                            _selectedCameras.Add(cam);
                }
            }
        }

        public virtual void OnCameraTreeDoubleClick(Object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears only the node list; _selectedCameras keeps its contents and no event is raised.
        /// </summary>
        public virtual void OnUserLoggedOff()
        {
            _selectedCameraTreeNodes.Clear();
        }

        /// <summary>
        /// A newly created camera joins the selection when its parent node in the camera tree is
        /// currently selected. The event fires only if the camera was not already listed.
        /// </summary>
        protected virtual void on_EventCameraCreated(UICamera camera)
        {
            TreeNode parentNode = UIGrove.GetInstance().CameraTree.FindParentNode(camera);

            if (parentNode != null)
            {
                if (_selectedCameraTreeNodes.Contains(parentNode))
                {
                    if (!_selectedCameras.Contains(camera))
                    {
                        _selectedCameras.Add(camera);
                        EventsHelper.Fire(EventSelectedCamerasChanged, _selectedCameras);
                    }
                }
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// Default returned by OptimumWidth. There is no setter, so only subclasses can change it.
        /// </summary>
        protected Double _optimumWidth = 640.0;
        protected Double _rowHeightRatio = -1.0;
        private SecurityManager _sm;
        private DataManager _dm;
        private List<TreeNode> _selectedCameraTreeNodes = new List<TreeNode>();
        protected List<UICamera> _selectedCameras = new List<UICamera>();
        #endregion
    }
}
