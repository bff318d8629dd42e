using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>How a UserGrouppedCameraList groups its cameras.</summary>
    public enum GroupCamerasBy
    {
        None,
        Folders
    }

    /// <summary>
    /// A list of cameras (one item each, the camera in its Tag), grouped under the names of
    /// their folders in the camera tree if asked. Several can be selected; each camera that
    /// leaves or joins the selection is reported through EventSelectionChanged.
    /// </summary>
    public class UserGrouppedCameraList : ListBox
    {
        private List<UICamera> _cameras = new List<UICamera>();
        // The cameras of the selected items, kept as a plain list so that a worker thread can read
        // it (an item's Tag can be read on the UI thread only).
        private List<UICamera> _selectedCameras = new List<UICamera>();

        /// <summary>(item that left the selection, item that joined it); one of them is null.</summary>
        public event GenericEventHandler<ListBoxItem, ListBoxItem> EventSelectionChanged;

        public UserGrouppedCameraList()
        {
            SelectionMode = SelectionMode.Extended;
        }

        public GroupCamerasBy GroupCamerasBy { get; set; }

        public List<UICamera> Cameras
        {
            get { return _cameras; }
            set
            {
                _cameras = value ?? new List<UICamera>();
                Refresh();
            }
        }

        public List<UICamera> SelectedCameras
        {
            get { return new List<UICamera>(_selectedCameras); }
        }

        public UICamera SelectedCamera
        {
            get
            {
                ListBoxItem item = SelectedItem as ListBoxItem;
                return item == null ? null : item.Tag as UICamera;
            }
        }

        /// <summary>Lists the cameras again (their names or folders may have changed), keeping the selection.</summary>
        public void Refresh()
        {
            List<UICamera> selected = SelectedCameras;
            Items.Clear();
            string folder = null;
            foreach (UICamera camera in sorted())
            {
                if (GroupCamerasBy == GroupCamerasBy.Folders && folderOf(camera) != folder)
                {
                    folder = folderOf(camera);
                    Items.Add(new ListBoxItem { Content = folder, FontWeight = FontWeights.Bold, Focusable = false, IsHitTestVisible = false });
                }
                ListBoxItem item = new ListBoxItem { Content = camera.Name, Tag = camera };
                Items.Add(item);
                if (selected.Contains(camera))
                    SelectedItems.Add(item);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            List<UICamera> cameras = new List<UICamera>();
            foreach (ListBoxItem item in SelectedItems)
                if (item.Tag is UICamera)
                    cameras.Add((UICamera)item.Tag);
            _selectedCameras = cameras;
            base.OnSelectionChanged(e);
            foreach (object removed in e.RemovedItems)
                EventSelectionChanged?.Invoke(removed as ListBoxItem, null);
            foreach (object added in e.AddedItems)
                EventSelectionChanged?.Invoke(null, added as ListBoxItem);
        }

        private List<UICamera> sorted()
        {
            List<UICamera> cameras = new List<UICamera>(_cameras);
            if (GroupCamerasBy == GroupCamerasBy.Folders)
                cameras.Sort((a, b) => string.Compare(folderOf(a), folderOf(b)));
            return cameras;
        }

        private static string folderOf(UICamera camera)
        {
            TreeNode parent = UIGrove.GetInstance().CameraTree.FindParentNode(camera);
            return parent == null ? "" : parent.Name;
        }
    }
}
