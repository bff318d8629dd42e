using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// Chooses the template of a camera tree node: its name, dimmed where the tree does not allow
    /// it, over its children; under a camera only the sights of CameraNodeSoiDisplayMode.
    /// </summary>
    public class NodeTemplateSelector : DataTemplateSelector, IValueConverter
    {
        private readonly HierarchicalDataTemplate _template;

        public NodeTemplateSelector()
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            text.SetBinding(UIElement.OpacityProperty, new Binding { Converter = this, ConverterParameter = "opacity" });
            _template = new HierarchicalDataTemplate { VisualTree = text, ItemsSource = new Binding { Converter = this } };
        }

        public SoiMode CameraNodeSoiDisplayMode { get; set; } = SoiMode.SoiModeAll;

        internal CameraTree Tree { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return _template;
        }

        /// <summary>A node's children to show, or (parameter "opacity") how opaque its name is.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TreeNode node = value as TreeNode;
            if (node == null)
                return null;
            if ("opacity".Equals(parameter))
                return Tree == null || Tree.CheckOperationsAllowed(node) ? 1.0 : 0.4;
            if (!(node.Tag is UICamera))
                return node;
            List<TreeNode> shown = new List<TreeNode>();
            foreach (TreeNode child in node)
                if (isShown(child.Tag))
                    shown.Add(child);
            return shown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private bool isShown(TreeNodeObject sight)
        {
            UIRoi roi = sight as UIRoi;
            switch (CameraNodeSoiDisplayMode)
            {
                case SoiMode.SoiModeAll: return true;
                case SoiMode.SoiModeRoi: return roi != null && !roi.IsOOI;
                case SoiMode.SoiModeOoi: return roi != null && roi.IsOOI;
                case SoiMode.SoiModeLoi: return sight is UILoi;
                default: return !(sight is UISoi);
            }
        }
    }

    /// <summary>
    /// The camera tree: the groups, cameras and sights under the root of the camera grove.
    /// Nodes can be selected several at once (Ctrl+click), only where CheckOperationsAllowed
    /// lets them; groups and cameras can be renamed in place, and dragged nodes dropped on a group
    /// moved into it, while AllowNodeEditing. The selected nodes drag as a TreeNodesCollection. It
    /// builds the camera explorer's context menu for its selection (IMenuRequestor).
    /// </summary>
    public class CameraTree : TreeView, IMenuRequestor
    {
        public static readonly RoutedEvent NodeSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "NodeSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CameraTree));
        public static readonly RoutedEvent CameraTreeDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "CameraTreeDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CameraTree));

        private readonly TreeNodesCollection _selectedNodes = new TreeNodesCollection();
        private readonly List<TreeViewItem> _markedItems = new List<TreeViewItem>();
        private List<UICamera> _greyCameras = new List<UICamera>();
        private readonly DeviceMenuHelper _menu;
        private SoiMode _soiMode = SoiMode.SoiModeAll;
        private TreeNode _root;
        private Point? _dragStart;

        public CameraTree()
        {
            ItemTemplateSelector = new NodeTemplateSelector { Tree = this };
            _menu = new DeviceMenuHelper(this);
            AllowDrop = true;
        }

        public event RoutedEventHandler NodeSelectionChanged
        {
            add { AddHandler(NodeSelectionChangedEvent, value); }
            remove { RemoveHandler(NodeSelectionChangedEvent, value); }
        }

        public event RoutedEventHandler CameraTreeDoubleClick
        {
            add { AddHandler(CameraTreeDoubleClickEvent, value); }
            remove { RemoveHandler(CameraTreeDoubleClickEvent, value); }
        }

        public TreeNode Root
        {
            get { return _root; }
        }

        public bool AllowNodeEditing { get; set; }
        public bool DisableChannelNodes { get; set; }
        public bool EnableMegapixelCamerasOnly { get; set; }
        public bool IsVideoServerDisallowed { get; set; }
        public bool OnlyVideoServerAllowed { get; set; }
        /// <summary>Lets nodes be selected that are marked not selectable.</summary>
        public bool OverrideNodeNotSelectable { get; set; }
        /// <summary>The rights (bit mask) the user must have on a camera to select it; 0 for none.</summary>
        public long RequiredPermissions { get; set; }
        /// <summary>The object whose node Init selects.</summary>
        public object NodeToSelect { get; set; }

        public SoiMode CameraNodeSoiDisplayMode
        {
            get { return _soiMode; }
            set
            {
                _soiMode = value;
                NodeTemplateSelector selector = ItemTemplateSelector as NodeTemplateSelector;
                if (selector != null)
                    selector.CameraNodeSoiDisplayMode = value;
            }
        }

        /// <summary>The selected node when exactly one is selected, else null.</summary>
        public TreeNode SelectedTreeNode
        {
            get { return _selectedNodes.Count == 1 ? _selectedNodes[0] : null; }
        }

        public TreeNodesCollection SelectedTreeNodes
        {
            get { return _selectedNodes; }
        }

        /// <summary>Shows the camera grove's tree and selects NodeToSelect.</summary>
        public void Init()
        {
            _root = DataManager.GetInstance().RootCameraTreeNode;
            Refresh();
            if (NodeToSelect != null)
                SelectNode(NodeToSelect, true);
        }

        /// <summary>Empties the tree (after log-off or disconnection).</summary>
        public void Initialize()
        {
            UnselectAll();
            _root = null;
            ItemsSource = null;
        }

        /// <summary>Shows the tree again, after the nodes or the rules for allowing them changed.</summary>
        public void Refresh()
        {
            ItemsSource = null;
            if (_root != null)
                ItemsSource = new List<TreeNode> { _root };
        }

        public void RefreshTreeNode(ServerViqID id)
        {
            TreeViewItem item = showNode(findNode(id), false);
            if (item != null)
            {
                object header = item.Header;
                item.Header = null;
                item.Header = header;
            }
        }

        /// <summary>Sorts the nodes of every group, from the root down.</summary>
        public void Sort()
        {
            if (_root != null)
                sort(_root);
        }

        public void ForceCamerasGrey(List<UICamera> cameras)
        {
            _greyCameras = cameras ?? new List<UICamera>();
            Refresh();
        }

        /// <summary>Whether the node may be selected and acted on in this tree.</summary>
        public bool CheckOperationsAllowed(TreeNode node)
        {
            if (node == null || node.Tag == null)
                return false;
            if (!OverrideNodeNotSelectable && !node.Selectable)
                return false;
            UICamera camera = node.Tag as UICamera;
            if (camera == null)
                return true;
            return !_greyCameras.Contains(camera)
                && !(DisableChannelNodes && camera.IsChannel)
                && !(IsVideoServerDisallowed && camera.IsVideoServer)
                && !(OnlyVideoServerAllowed && !camera.IsVideoServer)
                && !(EnableMegapixelCamerasOnly && !camera.IsMegapixel)
                && (RequiredPermissions == 0 || SecurityManager.GetInstance().IsAllowed(RequiredPermissions, camera.ID));
        }

        public void UnselectAll()
        {
            clearSelection();
            TreeViewItem selected = SelectedItem == null ? null : showNode(SelectedItem as TreeNode, false);
            if (selected != null)
                selected.IsSelected = false;
        }

        /// <summary>Selects the node of an object (a tree node object, a tree node or an ID).</summary>
        public void SelectNode(object target, bool scrollItem = false)
        {
            TreeViewItem item = showNode(findNode(target), false);
            if (item == null)
                return;
            item.IsSelected = true;
            if (scrollItem)
                item.BringIntoView();
        }

        public void SelectTreeNodes(IEnumerable<TreeNode> nodes)
        {
            UnselectAll();
            if (nodes == null)
                return;
            foreach (TreeNode node in nodes)
            {
                TreeViewItem item = showNode(node, false);
                if (item != null && CheckOperationsAllowed(node))
                    mark(item, node);
            }
            RaiseNodeSelectionChangedEvent();
        }

        /// <summary>Shows the node of an object in the tree (its branch expanded), expanding the node
        /// itself if asked, and with makeVisible scrolls to it and makes it the selection.</summary>
        public void ShowTreeNode(object target, bool expandCamera, bool makeVisible = false)
        {
            TreeViewItem item = showNode(findNode(target), expandCamera);
            if (item == null || !makeVisible)
                return;
            item.IsSelected = true;
            item.BringIntoView();
        }

        public void ExpandBranch(TreeNode node)
        {
            TreeViewItem item = showNode(node, true);
            if (item != null)
                expandAll(item);
        }

        public void EditSelectedNodeName()
        {
            Edit(SelectedTreeNode);
        }

        /// <summary>Opens the name of the node of an object for renaming in place.</summary>
        public void Edit(object target)
        {
            TreeNode node = findNode(target);
            TreeViewItem item = showNode(node, false);
            if (!AllowNodeEditing || item == null)
                return;
            TextBox box = new TextBox { Text = node.Name, MinWidth = 120 };
            Popup popup = new Popup { PlacementTarget = item, Placement = PlacementMode.Relative, Child = box, StaysOpen = false };
            bool done = false;
            Action<bool> finish = keep =>
            {
                if (done)
                    return;
                done = true;
                popup.IsOpen = false;
                if (keep && box.Text.Trim() != "" && box.Text != node.Name)
                    rename(node, box.Text.Trim());
            };
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                    finish(e.Key == Key.Enter);
            };
            box.LostKeyboardFocus += (s, e) => finish(true);
            popup.IsOpen = true;
            box.SelectAll();
            box.Focus();
        }

        public void RaiseNodeSelectionChangedEvent()
        {
            RaiseEvent(new RoutedEventArgs(NodeSelectionChangedEvent, this));
        }

        public void RaiseCameraTreeDoubleClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(CameraTreeDoubleClickEvent, this));
        }

        #region IMenuRequestor

        /// <summary>The objects of the selected nodes, unless set otherwise.</summary>
        public List<TreeNodeObject> MenuTargets
        {
            get { return _menu.MenuTargets; }
            set { _menu.MenuTargets = value; }
        }

        public void CreateContextMenu()
        {
            _menu.CreateContextMenu();
        }

        public void RemoveContextMenu()
        {
            _menu.RemoveContextMenu();
        }

        public void AddContextMenuItem(MenuItem menuItem)
        {
            _menu.AddContextMenuItem(menuItem);
        }

        /// <summary>Enables the tool bar button of a feature and shows or hides its menu item.</summary>
        public void EnableContextFeature(Button btn, MenuItem menuItem, bool isEnabled)
        {
            if (btn != null)
                btn.IsEnabled = isEnabled;
            if (menuItem != null)
                _menu.EnableContextFeature(btn, menuItem, isEnabled);
        }

        #endregion

        /// <summary>True when a click adds to the selection or takes a node out of it.</summary>
        protected virtual bool isAddingClick()
        {
            return (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            TreeNode node = e.NewValue as TreeNode;
            if (node == null || isAddingClick())
                return;
            clearSelection();
            if (CheckOperationsAllowed(node))
            {
                _selectedNodes.Add(node);
                _menu.MenuTargets.Add(node.Tag);
            }
            RaiseNodeSelectionChangedEvent();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            TreeViewItem item = itemAt(e.OriginalSource as DependencyObject);
            TreeNode node = item == null ? null : item.DataContext as TreeNode;
            if (node == null || !isAddingClick() || !CheckOperationsAllowed(node) || onExpander(item))
                return;
            if (_selectedNodes.Contains(node))
            {
                _selectedNodes.Remove(node);
                _menu.MenuTargets.Remove(node.Tag);
                item.ClearValue(Control.BackgroundProperty);
                _markedItems.Remove(item);
            }
            else
                mark(item, node);
            e.Handled = true;
            RaiseNodeSelectionChangedEvent();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (itemAt(e.OriginalSource as DependencyObject) != null)
                RaiseCameraTreeDoubleClickEvent();
        }

        /// <summary>A right-click outside the selection selects the node under the mouse, so the
        /// menu that opens acts on it.</summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            TreeViewItem item = itemAt(e.OriginalSource as DependencyObject);
            TreeNode node = item == null ? null : item.DataContext as TreeNode;
            if (node != null && !isAddingClick() && !_selectedNodes.Contains(node))
                SelectTreeNodes(new[] { node });
        }

        /// <summary>Pressing on a node and moving the mouse drags the selected nodes.</summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            Point at = e.GetPosition(this);
            if (e.LeftButton != MouseButtonState.Pressed || _dragStart == null)
            {
                bool onNode = e.LeftButton == MouseButtonState.Pressed && itemAt(e.OriginalSource as DependencyObject) != null;
                _dragStart = onNode ? at : (Point?)null;
                return;
            }
            if (_selectedNodes.Count == 0 || (Math.Abs(at.X - _dragStart.Value.X) <= Constants.DragMovementThreshold
                && Math.Abs(at.Y - _dragStart.Value.Y) <= Constants.DragMovementThreshold))
                return;
            _dragStart = null;
            TreeNodesCollection dragged = new TreeNodesCollection();
            dragged.AddRange(_selectedNodes);
            DragDrop.DoDragDrop(this, new DataObject(typeof(TreeNodesCollection), dragged), DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = dropTarget(e) == null ? DragDropEffects.None : DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>Moves each dragged camera or group into the group dropped on.</summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            UICameraGroup group = dropTarget(e);
            if (group == null)
                return;
            e.Handled = true;
            DataManager dm = DataManager.GetInstance();
            foreach (TreeNode node in (TreeNodesCollection)e.Data.GetData(typeof(TreeNodesCollection)))
            {
                if (node.Tag is UICamera)
                    dm.MoveCamera((UICamera)node.Tag, group);
                else if (node.Tag is UICameraGroup)
                    dm.MoveCameraGroup((UICameraGroup)node.Tag, group);
            }
        }

        /// <summary>The group of the node under a drag of tree nodes, when that node allows the drop
        /// and is none of the dragged nodes nor below them; else null.</summary>
        private UICameraGroup dropTarget(DragEventArgs e)
        {
            TreeViewItem item = itemAt(e.OriginalSource as DependencyObject);
            TreeNode target = item == null ? null : item.DataContext as TreeNode;
            TreeNodesCollection dragged = e.Data.GetData(typeof(TreeNodesCollection)) as TreeNodesCollection;
            if (!AllowNodeEditing || target == null || dragged == null || !target.AllowDrop)
                return null;
            for (TreeNode n = target; n != null; n = n.ContainerNode)
                if (dragged.Contains(n))
                    return null;
            return target.Tag as UICameraGroup;
        }

        private void clearSelection()
        {
            foreach (TreeViewItem item in _markedItems)
                item.ClearValue(Control.BackgroundProperty);
            _markedItems.Clear();
            _selectedNodes.Clear();
            _menu.MenuTargets = null;
        }

        private void mark(TreeViewItem item, TreeNode node)
        {
            _selectedNodes.Add(node);
            _menu.MenuTargets.Add(node.Tag);
            item.Background = SystemColors.HighlightBrush;
            _markedItems.Add(item);
        }

        /// <summary>Renames a group at once, a device through the server: the new name shows once
        /// the server took it, else the error is told (as RenameDevice does).</summary>
        private void rename(TreeNode node, string name)
        {
            UICamera camera = node.Tag as UICamera;
            if (camera == null)
            {
                node.Name = name;
                return;
            }
            DataManager dm = DataManager.GetInstance();
            GenericEventHandler<string, UICamera, CyvitixError> renamed = null;
            renamed = (oldName, renamedCamera, error) =>
            {
                if (renamedCamera == null || !camera.ID.Equals(renamedCamera.ID))
                    return;
                dm.EventCameraNameChanged -= renamed;
                if (error != null)
                    CyvitixMessageBox.ShowError("ErrRenameNodeFormat", camera.Name);
                else
                    camera.Name = name;
            };
            dm.EventCameraNameChanged += renamed;
            dm.RenameCameraAsync(this, camera, name);
        }

        private static void sort(TreeNode node)
        {
            node.Sort();
            foreach (TreeNode child in node)
                if (child.Tag is UICameraGroup)
                    sort(child);
        }

        private static TreeViewItem itemAt(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as TreeViewItem;
        }

        /// <summary>True while the mouse is over the item's expander, whose click only opens or closes it.</summary>
        private static bool onExpander(TreeViewItem item)
        {
            ToggleButton expander = item.Template == null ? null : item.Template.FindName("Expander", item) as ToggleButton;
            return expander != null && expander.IsMouseOver;
        }

        private static void expandAll(TreeViewItem item)
        {
            item.IsExpanded = true;
            item.UpdateLayout();
            foreach (object child in item.Items)
            {
                TreeViewItem childItem = item.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (childItem != null)
                    expandAll(childItem);
            }
        }

        /// <summary>The node of a tree node, tree node object or ID, searched from the root.</summary>
        private TreeNode findNode(object target)
        {
            if (target == null || _root == null)
                return null;
            Stack<TreeNode> pending = new Stack<TreeNode>();
            pending.Push(_root);
            while (pending.Count > 0)
            {
                TreeNode node = pending.Pop();
                if (node == target || (node.Tag != null && node.Tag == target) || (target is ServerViqID && target.Equals(node.ID)))
                    return node;
                foreach (TreeNode child in node)
                    pending.Push(child);
            }
            return null;
        }

        /// <summary>The item showing the node, its ancestors expanded so it exists; null when not shown.</summary>
        private TreeViewItem showNode(TreeNode node, bool expand)
        {
            if (node == null)
                return null;
            List<TreeNode> path = new List<TreeNode>();
            for (TreeNode n = node; n != null; n = n.ContainerNode)
                path.Insert(0, n);
            ItemsControl parent = this;
            TreeViewItem item = null;
            foreach (TreeNode n in path)
            {
                parent.UpdateLayout();
                item = parent.ItemContainerGenerator.ContainerFromItem(n) as TreeViewItem;
                if (item == null)
                    continue;
                if (n != node || expand)
                    item.IsExpanded = true;
                parent = item;
            }
            return item != null && item.DataContext == node ? item : null;
        }
    }

    /// <summary>A camera tree where every click adds a node to the selection or takes it out.</summary>
    public class CheckBoxCameraTree : CameraTree
    {
        protected override bool isAddingClick()
        {
            return true;
        }
    }
}
