using System.Collections.Generic;
using System.Linq;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The nodes of the camera tree the camera explorer shows: a root logical group holding the
    /// user's folders and the cameras. Nodes are found by walking the tree, so a node is known
    /// exactly while it is displayed.
    /// </summary>
    public class UICameraTree
    {
        public static readonly UICameraTree Me = new UICameraTree();

        /// <summary>
        /// True while the tree is being rebuilt from the saved camera tree file; a second root
        /// then is an error.
        /// </summary>
        public static bool IsTryingToTrustCamerasFile;

        /// <summary>
        /// Fires once the root node exists (true) or could not be made (false).
        /// </summary>
        public event GenericEventHandler<bool> EventRootInitialized;

        private TreeNode _root;

        public TreeNode Root
        {
            get { return _root; }
        }

        /// <summary>
        /// Makes a new root group and its node, registered with the DataManager, and announces it.
        /// </summary>
        public UILogicalGroup CreateInitialRootNode()
        {
            UILogicalGroup root = new UILogicalGroup(UIText.Get("TreeRootName"), true);
            DataManager.GetInstance().AddTreeNodeObjectToCollection(root);
            _root = new TreeNode(root);
            EventsHelper.Fire(EventRootInitialized, true);
            return root;
        }

        /// <summary>
        /// Every node below the root, depth first, the root itself not included.
        /// </summary>
        public List<TreeNode> AllDisplayedNodes
        {
            get
            {
                List<TreeNode> nodes = new List<TreeNode>();
                if (_root != null)
                {
                    collect(_root, nodes);
                }
                return nodes;
            }
        }

        private static void collect(TreeNode node, List<TreeNode> nodes)
        {
            foreach (TreeNode child in node.Nodes)
            {
                nodes.Add(child);
                collect(child, nodes);
            }
        }

        public TreeNode FindNode(ServerViqID id)
        {
            if (_root == null || id == null)
            {
                return null;
            }
            if (id.Equals(_root.ID))
            {
                return _root;
            }
            return AllDisplayedNodes.FirstOrDefault(n => id.Equals(n.ID));
        }

        /// <summary>
        /// The node holding the node of id, or null when id isn't displayed.
        /// </summary>
        public TreeNode FindParentNode(ServerViqID id)
        {
            TreeNode node = FindNode(id);
            return node == null ? null : node.ContainerNode;
        }

        public TreeNode FindParentNode(TreeNodeObject obj)
        {
            return obj == null ? null : FindParentNode(obj.ID);
        }
    }

    /// <summary>
    /// Keeps the camera tree's nodes in step with the groups and cameras the DataManager knows:
    /// adds, moves and deletes nodes, each under the node of its group.
    /// </summary>
    public class UIGrove
    {
        private static UIGrove _me;
        private static Logger _log = Logger.GetInstance();

        public static UIGrove GetInstance()
        {
            lock (typeof(UIGrove))
            {
                if (_me == null)
                {
                    _me = new UIGrove();
                }
            }
            return _me;
        }

        public UICameraTree CameraTree
        {
            get { return UICameraTree.Me; }
        }

        public TreeNode Root
        {
            get { return CameraTree.Root; }
        }

        /// <summary>
        /// Starts a new tree with a fresh root group, laid out as the saved camera tree file has it,
        /// then asks the server for the cameras of its groups, which are placed in the tree as they
        /// arrive.
        /// </summary>
        public void InitTree()
        {
            DataManager dm = DataManager.GetInstance();
            dm.CreateRootCameraGroup();
            dm.LoadCameraTreeFromFile();
            UICameraGroup deviceRoot = dm.GetRootDeviceGroup();
            if (deviceRoot == null)
            {
                return;
            }
            CyvitixError error;
            List<UICameraGroup> subgroups = dm.GetAllSubgroups(deviceRoot, out error);
            dm.GetCameraGroupContentAsync(this, deviceRoot);
            foreach (UICameraGroup subgroup in subgroups ?? new List<UICameraGroup>())
            {
                dm.GetCameraGroupContentAsync(this, subgroup);
            }
        }

        public void Cleanup()
        {
            if (Root != null)
            {
                Root.Clear();
            }
        }

        public TreeNode FindNode(ServerViqID id)
        {
            return CameraTree.FindNode(id);
        }

        /// <summary>
        /// Shows obj under the node of the group that lists it, or under the root when no group
        /// does. An object already shown is left where it is.
        /// </summary>
        public TreeNode AddNode(TreeNodeObject obj)
        {
            if (obj == null || Root == null)
            {
                return null;
            }
            TreeNode node = FindNode(obj.ID);
            if (node != null)
            {
                return node;
            }
            TreeNode parent = findContainerNode(obj.ID) ?? Root;
            node = new TreeNode(obj);
            node.AllowDrop = parent.AllowDrop;
            parent.Add(node, obj is UICameraGroup ? TreeNode.NameUniqueness.RejectDuplicates : TreeNode.NameUniqueness.AllowDuplicates);
            // a group shows the cameras and subgroups it already lists
            UICameraGroup group = obj as UICameraGroup;
            if (group != null)
            {
                DataManager dm = DataManager.GetInstance();
                foreach (ServerViqID id in group.SubgroupIds.Concat(group.CameraIds).ToList())
                {
                    TreeNodeObject child = dm.FindTreeNodeObject(id);
                    if (child != null && FindNode(id) == null)
                    {
                        node.Add(new TreeNode(child), TreeNode.NameUniqueness.AllowDuplicates);
                    }
                }
            }
            return node;
        }

        private TreeNode findContainerNode(ServerViqID id)
        {
            foreach (TreeNode candidate in new[] { Root }.Concat(CameraTree.AllDisplayedNodes))
            {
                UICameraGroup group = candidate.Tag as UICameraGroup;
                if (group != null && (group.CameraIds.Contains(id) || group.SubgroupIds.Contains(id)))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the node of id off the tree; with butLeaveInGroup the group still lists it. A
        /// group's cameras and subgroups stay in the tree, under the group's parent, as
        /// DeleteCameraGroup hands them over, and the tree is saved.
        /// </summary>
        public void DeleteNode(ServerViqID id, bool notify, bool butLeaveInGroup)
        {
            DeleteNode(FindNode(id), notify, butLeaveInGroup);
        }

        public void DeleteNode(TreeNode node, bool notify, bool butLeaveInGroup)
        {
            if (node == null || node.ContainerNode == null)
            {
                return;
            }
            TreeNode parent = node.ContainerNode;
            bool isGroup = node.Tag is UICameraGroup;
            if (isGroup)
            {
                foreach (TreeNode child in node.ToList())
                {
                    node.Remove(child);
                    parent.Add(child, TreeNode.NameUniqueness.AllowDuplicates);
                }
            }
            parent.Remove(node, butLeaveInGroup);
            node.NodeDeleted();
            if (isGroup)
            {
                DataManager.SaveCameraTreeToFile();
            }
        }

        /// <summary>
        /// Moves obj's node, or a new one, under the node of toGroup.
        /// </summary>
        public void Move(TreeNodeObject obj, UICameraGroup toGroup)
        {
            TreeNode target = FindNode(toGroup.ID);
            if (target == null)
            {
                _log.WriteError("UIGrove.Move: group {0} is not in the tree", toGroup.Name);
                return;
            }
            TreeNode node = FindNode(obj.ID);
            if (node != null)
            {
                if (node.ContainerNode == target)
                {
                    return;
                }
                node.ContainerNode.Remove(node);
            }
            else
            {
                node = new TreeNode(obj);
            }
            target.Add(node, TreeNode.NameUniqueness.AllowDuplicates);
            DataManager.SaveCameraTreeToFile();
        }

        public void AllowDropInCameraTree(bool allow)
        {
            if (Root == null)
            {
                return;
            }
            Root.AllowDrop = allow;
            foreach (TreeNode node in CameraTree.AllDisplayedNodes)
            {
                node.AllowDrop = allow;
            }
        }

        /// <summary>
        /// Writes the groups under the root, with their camera counts, to the tree log.
        /// </summary>
        public static void LogGroupsUnderRoot()
        {
            TreeNode root = GetInstance().Root;
            if (root == null)
            {
                return;
            }
            foreach (TreeNode node in root.Nodes)
            {
                UICameraGroup group = node.Tag as UICameraGroup;
                if (group != null)
                {
                    _log.WriteDebugTree("Group under root: {0} ({1}), {2} cameras, {3} subgroups", group.Name,
                        group.ID.ToStringShort(), group.CameraIds.Count, group.SubgroupIds.Count);
                }
            }
        }
    }
}
