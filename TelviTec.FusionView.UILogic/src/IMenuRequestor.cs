using System.Collections.Generic;
using System.Windows.Controls;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Something that asks the camera explorer for a context menu over MenuTargets (a tree node, a
    /// live video pane); the explorer builds the menu through these members and opens it.
    /// </summary>
    public interface IMenuRequestor
    {
        ContextMenu ContextMenu { get; set; }
        List<TreeNodeObject> MenuTargets { get; }
        void CreateContextMenu();
        void RemoveContextMenu();
        void AddContextMenuItem(MenuItem menuItem);
        void EnableContextFeature(Button btn, MenuItem menuItem, bool isEnabled);
    }
}
