/*
 * A TreeNode list that raises NodeAdded and NodeRemoved through EventsHelper.Fire for each node it
 * adds or removes, ignoring null and already present nodes. Its Add, Remove and Clear hide the
 * List versions, so only calls made through this type raise events.
 */
using System.Collections.Generic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class TreeNodesCollection : List<TreeNode>
    {
        public event GenericEventHandler<TreeNode> NodeAdded;
        public event GenericEventHandler<TreeNode> NodeRemoved;

        public void Add(TreeNode node)
        {
            if (node == null || Contains(node)) return;

            base.Add(node);
            EventsHelper.Fire(NodeAdded, node);
        }

        public void Remove(TreeNode node)
        {
            if (node == null || !Contains(node)) return;
            
            base.Remove(node);
            EventsHelper.Fire(NodeRemoved, node);
        }

        public void Clear()
        {
            // Walks from the end so each removal leaves the remaining lower indices valid, and
            // NodeRemoved fires once per node.
            for (var i = Count - 1; i >= 0; i--)
            {
                var node = this[i];
                Remove(node);
            }
        }
    }
}
