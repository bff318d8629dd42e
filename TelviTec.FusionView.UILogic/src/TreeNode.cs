/*
 * Builds a UI tree in which each node is an observable collection of child nodes wrapping a
 * TreeNodeObject held in Tag. Most display properties read and write through Tag, with fixed
 * defaults when Tag is null, and the Tag's property-change notices are raised again as the node's
 * own. Add keeps children in the order UICameraNodeComparer gives and copies membership into a
 * UICameraGroup tag, and Sort rebuilds the list through Add. MayMergeHomonymousGroups walks the
 * tree from a group node, keeps one group per name among siblings and refills it with cameras from
 * the DataManager registry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The node is both the visible item and the list of its own children, so binding to
    /// NodeCollection or Nodes shows the same items.
    /// </summary>
    public class TreeNode : ObservableCollection<TreeNode>, INotifyPropertyChanged, IUniqueIdOwner
    {
        public enum NameUniqueness
        {
            AllowDuplicates,
            RejectDuplicates
        }

        // membership
        public const int UnusedID = 0;
        public const int RootID = 1;
        /// <summary>
        /// Created once in the constructor and passed this node; MyUniqueID exposes its ID and Sort
        /// uses it to build a per-node key.
        /// </summary>
        private readonly UniqueID _uniqueId;
        /// <summary>
        /// Replaced only through the Tag setter, which moves the PropertyChanged subscription from
        /// the old object to the new one.
        /// </summary>
        private TreeNodeObject _tag;             // the invisible data associated with this visible node
        protected TreeNode _containerNode;       // the container logical group i.e. parent node bolonging to
        /// <summary>
        /// One comparer shared by all nodes; Add and Sort both use it, so the insert order and the
        /// sort order match.
        /// </summary>
        protected static UICameraNodeComparer _nodeComparer = new UICameraNodeComparer();

        // booleans
        protected bool _sorted;
        /// <summary>
        /// Static, so setting SuppressSorting turns Sort off for every node at once, not for one
        /// tree.
        /// </summary>
        protected static bool _suppressSorting;
        public static event GenericEventHandler<TreeNode> EventNodeSelectableChanged;
        public static event GenericEventHandler<TreeNode> TreeNodeDeleted;
        public static event GenericEventHandler EventStartSortingNodes;
        private static Logger _log = Logger.GetInstance();
        /// <summary>
        /// The ObjectCounter.Add here is paired with the Remove in the finalizer, so the count
        /// follows nodes that are live and not yet finalized.
        /// </summary>
        public TreeNode()
        {
            ObjectCounter.Add("TreeNode");
            _uniqueId = new UniqueID(this);
        }

        public TreeNode(TreeNodeObject obj)
            : this()
        {
            Tag = obj;
        }

        ~TreeNode()
        {
            ObjectCounter.Remove("TreeNode");
        }

        public int MyUniqueID
        {
            get { return _uniqueId.ID; }
        }

        public ObservableCollection<TreeNode> NodeCollection
        {
            get { return this; }
        }

        public virtual TreeNode ContainerNode
        {
            get { return _containerNode; }
            set { _containerNode = value; }
        }

        /// <summary>
        /// Linear scan of direct children only, matching by ServerViqID.Equals; grandchildren are
        /// not searched, and null means no child has that ID.
        /// </summary>
        public TreeNode this[ServerViqID id]
        {
            get
            {
                foreach (var curNode in this)
                {
                    if (curNode.ID.Equals(id))
                    {
                        return curNode;
                    }
                }
                return null;
            }
        }

        public TreeNodeObject Tag
        {
            get { return _tag; }

            // Assigning null detaches the old Tag and leaves the node with no data, so the getters
            // below fall back to their defaults.
            set
            {
                if (_tag != null)
                {
                    _tag.PropertyChanged -= on_TagPropertyChanged;
                }

                _tag = value;

                if (_tag != null)
                {
                    _tag.PropertyChanged += on_TagPropertyChanged;

                    // A Tag whose ID maps in DataManager to a different object is logged with
                    // Logger.Fail but is still kept, so two objects for one ID can coexist.
                    if (_tag.ID != null)
                    {
                        var dm = DataManager.GetInstance();
                        TreeNodeObject wellKnown = dm.FindTreeNodeObject(_tag.ID);
                        if (!ReferenceEquals(wellKnown, _tag))
                        {
                            Logger.Fail("Setting Tag to not well known object");
                        }
                    }
                }
            }
        }

        public string Name
        {
            get
            {
                if (Tag == null)
                {
                    return "";
                }

                return Tag.Name;
            }

            set
            {
                if (Tag != null)
                {
                    Tag.Name = value;
                }
            }
        }

        public ServerViqID ID
        {
            get
            {
                if (Tag == null)
                {
                    return null;
                }

                return Tag.ID;
            }
        }

        /// <summary>
        /// Built recursively through the containers, e.g. a node "Lobby" under a root "Site" gives
        /// "/Site/Lobby"; a node with no Tag adds the segment "/".
        /// </summary>
        public string Path
        {
            get
            {
                string path = "/" + Name;

                if (_containerNode != null)
                {
                    return _containerNode.Path + path;
                }
                else
                {
                    return path;
                }
            }
        }

        public static bool SuppressSorting
        {
            set { _suppressSorting = value; }
        }

        // Adding a doc tag produces wrong results.
#pragma warning disable 1591
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
#pragma warning restore 1591

        public virtual string NodeImageURI
        {
            get
            {
                if (Tag == null)
                {
                    return null;
                }

                return Tag.NodeImageURI;
            }

            set
            {
                if (Tag != null)
                {
                    Tag.NodeImageURI = value;
                }

                // Raised even when Tag is null and the value is dropped; the two overlay setters
                // below do the same.
                NotifyPropertyChanged("NodeImageURI");
            }
        }

        public virtual string OverlayImageURI
        {
            get
            {
                if (Tag == null)
                {
                    return null;
                }

                return Tag.OverlayImageURI;
            }

            set
            {
                if (Tag != null)
                {
                    Tag.OverlayImageURI = value;
                }

                NotifyPropertyChanged("OverlayImageURI");
            }
        }

        public virtual string SuperOverlayImageURI
        {
            get
            {
                if (Tag == null)
                {
                    return null;
                }

                return Tag.SuperOverlayImageURI;
            }

            set
            {
                if (Tag != null)
                {
                    Tag.SuperOverlayImageURI = value;
                }

                NotifyPropertyChanged("SuperOverlayImageURI");
            }
        }

        public bool AllowDrop
        {
            get
            {
                if (Tag == null)
                {
                    return true;
                }

                return Tag.AllowDrop;
            }

            set
            {
                if (Tag != null)
                {
                    Tag.AllowDrop = value;
                }
            }
        }

        public IList<TreeNode> Nodes
        {
            get { return Items; }
        }

        public string ToolTipText
        {
            get
            {
                if (Tag == null)
                {
                    return null;
                }

                return Tag.ToolTipText;
            }
        }

        public Visibility ToolTipVisibility
        {
            get
            {
                // Hidden, not Collapsed, for a null or empty text.
                if (ToolTipText != null && ToolTipText.Length > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public bool Accessible
        {
            get
            {
                if (Tag == null)
                {
                    return true;
                }

                return Tag.Accessible;
            }
        }

        protected bool _selectable = true;
        /// <summary>
        /// The getter reads only Tag, so with no Tag it returns true whatever _selectable holds;
        /// the event fires only when Tag exists.
        /// </summary>
        public virtual bool Selectable
        {
            get
            {
                if (Tag == null)
                {
                    return true;
                }

                return Tag.Selectable;
            }

            set
            {
                _selectable = value;
                if (Tag != null)
                {
                    Tag.Selectable = value;
                    EventsHelper.Fire(EventNodeSelectableChanged, this);
                }
            }
        }

        /// <summary>
        /// Returns false without adding in two cases: a child with the same ID already exists, or
        /// the name is taken and duplicates are rejected. Otherwise it sets the container, places
        /// the node in comparer order and, when this node's Tag is a UICameraGroup, adds the
        /// child's Tag to that group.
        /// </summary>
        public virtual bool Add(TreeNode node, NameUniqueness uniqueness = NameUniqueness.RejectDuplicates)
        {
            Logger.Assert(node.ID != null);
            // A repeat of the same ID always returns false; a Logger.Fail line is written only
            // when the existing and new Tags are different objects.
            if (Contains(node.ID))
            {
                if (!ReferenceEquals(this[node.ID].Tag, node.Tag))
                {
                    var wellKnown = DataManager.GetInstance().FindTreeNodeObject(node.ID);
                    if (!ReferenceEquals(this[node.ID].Tag, wellKnown))
                    {
                        Logger.Fail("TreeNode.Add: different node with same ID. Existing is not well known");
                    }
                    else if (!ReferenceEquals(node.Tag, wellKnown))
                    {
                        Logger.Fail("TreeNode.Add: different node with same ID. New is not well known");
                    }
                    else
                    {
                        Logger.Fail("TreeNode.Add: different node with same ID. Both Existing and New are not well known");
                    }
                }
                return false;
            }

            if (uniqueness == NameUniqueness.RejectDuplicates && NameInUse(node.Name))
            {
                // Cameras with a taken name are only logged; any other kind goes to Logger.Fail.
                // Both return false.
                if (node.Tag is UICamera)
                {
                    Logger.GetInstance().Write(string.Format("TreeNode.Add: Camera {0} has duplicate name {1}", node.ID, node.Name));
                }
                else
                {
                    Logger.Fail("Duplicate node name {0} detected", node.Name);
                }
                return false;
            }
            // ensure proper container
            node.ContainerNode = this;

            // add to the correct position
            for (int index = 0; index < Nodes.Count; ++index)
            {
                bool added = true;
                if (_nodeComparer.Compare(node, Nodes[index]) < 0)
                {
                    base.Insert(index, node);
                    if (Tag is UICameraGroup)
                    {
                        (Tag as UICameraGroup).Add(node.Tag);
                        if (node.Tag is UICameraGroup)
                        {
                            _log.WriteDebugTree("TreeNode.Add GROUP: {0}", (node.Tag as UICameraGroup).Name);
                        }
                    }
                } else
                {
                    added = false;
                }

                if (added)
                {
                    return true; // successfully added
                }
            }

            // append to the end of the list
            base.Add(node);
            // if in group update the group
            if (Tag is UICameraGroup)
            {
                (Tag as UICameraGroup).Add(node.Tag);
                if (node.Tag is UICameraGroup)
                {
                    _log.WriteDebugTree("TreeNode.Add GROUP: {0}", (node.Tag as UICameraGroup).Name);
                }
            }

            // successfully added
            return true;
        }

        /// <summary>
        /// Unlike Add, this skips the ID and name checks and the comparer order, and puts the node
        /// exactly at index.
        /// </summary>
        new public void Insert(int index, TreeNode node)
        {
            node.ContainerNode = this;
            base.Insert(index, node);
            if (Tag is UICameraGroup)
            {
                (Tag as UICameraGroup).Add(node.Tag);
            }
            // Logged whenever the inserted node is a group, even when this node's Tag is not a
            // group.
            if (node.Tag is UICameraGroup)
            {
                _log.WriteDebugTree("TreeNode.Insert GROUP: {0}", (node.Tag as UICameraGroup).Name);
            }
        }

        /// <summary>
        /// Also takes the child's Tag out of a UICameraGroup tag unless butLeaveInGroup is true;
        /// the removed node's ContainerNode still points here afterwards.
        /// </summary>
        public bool Remove(TreeNode node, bool butLeaveInGroup = false)
        {
            if (node == null)
            {
                return false;
            }

            if (!base.Remove(node))
            {
                return false;
            }
            // if in group update the group
            if (Tag is UICameraGroup && !butLeaveInGroup)
            {
                (Tag as UICameraGroup).Remove(node.Tag);
            }
            return true;
        }

        /// <summary>
        /// Hides the base Clear so that the group's camera and subgroup ID lists are emptied with
        /// the children; calling ClearItems goes around this.
        /// </summary>
        new public void Clear()
        {
            base.Clear();
            if (Tag is UICameraGroup)
            {
                (Tag as UICameraGroup).CameraIds.Clear();
                (Tag as UICameraGroup).SubgroupIds.Clear();
            }
        }

        public bool Contains(ServerViqID id)
        {
            return (this[id] != null);
        }

        /// <summary>
        /// Compares names with == on direct children only; a node with no Tag has the name "".
        /// </summary>
        public bool NameInUse(string name)
        {
            foreach (TreeNode node in this)
            {
                if (node.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes a sorted copy now, then gives the rebuild to MiscUtils.DoRarely under a key unique
        /// to this node, so when the rebuild runs is decided there.
        /// </summary>
        public void Sort()
        {
            if (_suppressSorting) return;
            List<TreeNode> nodesList = new List<TreeNode>(this);
            nodesList.Sort(_nodeComparer);

            MiscUtils.DoRarely(50, "SortNode" + MyUniqueID, () =>
                {
                    EventsHelper.Fire(EventStartSortingNodes);
                    // ClearItems, not this class's Clear, so a group tag keeps its ID lists while
                    // every child is added again through Add.
                    this.ClearItems();
                    _sorted = true;
                    foreach (TreeNode node in nodesList)
                    {
                        // UISoi nodes may share a name; any other node whose name repeats is
                        // dropped from the list by Add.
                        Add(node, node.Tag is UISoi ? NameUniqueness.AllowDuplicates : NameUniqueness.RejectDuplicates);
                    }
                    _sorted = false;
                }, false);
        }

        // all code to support Homonymous groups 2.5.11
        public static void MayMergeHomonymousGroups(TreeNode node)
        {
            if (node.Tag != null && node.Tag is UICameraGroup)
            {
                _log.WriteDebugTree("MayMergeHomonymousGroups: visiting TreeNode: {0} with ID: {1}", node.Name, node.ID.ToStringShort());
                Dictionary<string, List<TreeNode>> dup = new Dictionary<string, List<TreeNode>>();
                fillHomonymousGroups(node, dup);
                foreach (var list in dup.Values)
                {
                    if (list.Count > 1)
                    {
                        bool first = true;
                        foreach (var tn in list)
                        {
                            if (first)
                            {
                                first = false;
                                // make sure they all have all the cameras
                                RepairGroupTreeNode(tn);
                            }
                            else
                            {
                                _log.WriteDebugTree("MayMergeHomonymousGroups: removing TreeNode: {0} with ID: {1}", tn.Name, tn.ID.ToStringShort());
                                // Remove also takes the dropped group's Tag out of the parent
                                // group, and its own children go with it and are not moved to the
                                // kept node.
                                node.Remove(tn);
                            }
                        }
                    }
                }
                foreach (TreeNode tn in node.Nodes)
                {
                    MayMergeHomonymousGroups(tn);
                }
            }
        }

        // find all homonymous, such nodes will go to dup named list
        private static void fillHomonymousGroups(TreeNode papa, Dictionary<string, List<TreeNode>> dup)
        {
            foreach (TreeNode tn in papa.Nodes)
            {
                if (tn.Tag != null && tn.Tag is UICameraGroup)
                {
                    string name = (tn.Tag as UICameraGroup).Name;
                    if (!dup.ContainsKey(name))
                    {
                        dup[name] = new List<TreeNode>();
                    }
                    List<TreeNode> list = dup[name];
                    list.Add(tn);
                }
            }
        }

        // make sure the node fits (has all the cameras) for its homonymous siblings
        public static void RepairGroupTreeNode(TreeNode groupNode)
        {
            UILogicalGroup group = groupNode.Tag as UILogicalGroup;
            if (group != null)
            {
                foreach (ServerViqID id in group.CameraIds)
                {
                    if (groupNode.Contains(id))
                    {
                        _log.WriteDebugTree("RepairGroupTreeNode: camera id: {0} was already in the node", id.ToStringShort());
                    }
                    else
                    {
                        UICamera cam = DataManager.GetInstance().FindCamera(id);
                        _log.WriteDebugTree("RepairGroupTreeNode: looking for camera: {0}, it is {1} found", id.ToStringShort(), cam == null ? "NOT" : "");
                        if (cam != null)
                        {
                            TreeNode node = new TreeNode(cam);
                            // Goes through Add, so a camera whose name a sibling already uses is
                            // logged and not added.
                            groupNode.Add(node);
                        }
                    }
                }
            }
        }

        public void NodeDeleted()
        {
            EventsHelper.Fire(TreeNodeDeleted, this);
        }

        /// <summary>
        /// Forwards each Tag property name unchanged, so bindings on the node see changes made
        /// straight on the Tag object.
        /// </summary>
        protected void on_TagPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        protected virtual void NotifyPropertyChanged(String info)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(info));
        }

    }

    /// <summary>
    /// Ordering used by TreeNode.Add and Sort: groups come before cameras, channels in the same
    /// container are ordered by short ID text, and everything else is ordered by name.
    /// </summary>
    public class UICameraNodeComparer : IComparer<TreeNode>
    {

        /// <summary>
        /// Checks run in order and the first match wins. Example: a group and a camera give -1,
        /// whatever their names.
        /// </summary>
        public int Compare(TreeNode obj1, TreeNode obj2)
        {
            if (obj1.Tag is UICameraGroup && obj2.Tag is UICamera)
                return -1;

            if (obj1.Tag is UICamera && obj2.Tag is UICameraGroup)
                return 1;

            // Both channels must share one ContainerNode reference; channels in different
            // containers fall through to name order.
            if (obj1.Tag is UICamera && (obj1.Tag as UICamera).IsChannel
                && obj2.Tag is UICamera && (obj2.Tag as UICamera).IsChannel && (obj1.ContainerNode == obj2.ContainerNode))
            {
                // Plain string comparison of the short ID text, culture-sensitive as
                // string.CompareTo is, not a numeric one.
                return obj1.ID.ToStringShort().CompareTo(obj2.ID.ToStringShort());
            }

            // A null Name sorts first, and two null names count as equal.
            if (obj1.Name == null)
            {
                return obj2.Name == null ? 0 : -1;
            }
            if (obj2.Name == null)
            {
                return 1;
            }

            return obj1.Name.CompareTo(obj2.Name);
        }
    }
}
