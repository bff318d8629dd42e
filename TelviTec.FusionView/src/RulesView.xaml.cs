using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
    using TreeNode = TelviTec.FusionView.UILogic.TreeNode;
    using TreeNodesCollection = TelviTec.FusionView.UILogic.TreeNodesCollection;

    /// <summary>
    /// UI for a user to scan the rules and sensors of cameras and camera groups.
    /// </summary>
    public partial class RulesView : CameraExplorerClient
    {
        #region Members Variables
        private DataManager _dm;
        private SecurityManager _sm;
        private Logger _log;
        /// <summary>
        /// Created with no argument and shared with xRulesDescription below, so the description
        /// always shows the rules this view assigns to this manager.
        /// </summary>
        private RuleEditManager _ruleEditManager = RuleEditManager.CreateRuleEditManager(null);
        private MenuItem _editRulesMenuItem;
        private MenuItem _enableRulesMenuItem;
        private MenuItem _disableRulesMenuItem;
        private ContextMenu _menu = new ContextMenu();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RulesView"/> class.
        /// </summary>
        public RulesView()
        {
            this.InitializeComponent();

            this._editRulesMenuItem = this.Resources["EditRulesMenuItem"] as MenuItem;
            this._enableRulesMenuItem = this.Resources["EnableRulesMenuItem"] as MenuItem;
            this._disableRulesMenuItem = this.Resources["DisableRulesMenuItem"] as MenuItem;

            this.xRulesDescription.RuleEditManager = _ruleEditManager;

            // Register needed events.
            this.xRulesList.EventRuleSelectionChanged += new GenericEventHandler(OnRuleSelectionChanged);
            // A Preview handler runs before WPF opens the context menu, so the menu items are
            // rebuilt for the current selection before it appears.
            this.xRulesList.PreviewMouseRightButtonDown += new MouseButtonEventHandler(xRulesList_PreviewMouseRightButtonDown);

            this._dm = DataManager.GetInstance();
            this._sm = SecurityManager.GetInstance();
            this._log = Logger.GetInstance();

            // All three events go to onNodeChanged, which refreshes only when the changed object
            // is one of the selected tree nodes.
            this._dm.EventCameraCreated += this.onNodeChanged;
            this._dm.EventCameraGroupDeleted += this.onNodeChanged;
            this._dm.EventCameraModified += this.onNodeChanged;

            this._sm.EventCameraUserInfoObtained += this.on_EventCameraUserInfoObtained;
            
            // Rules start as null, so nothing is shown until the first rule selection.
            this._ruleEditManager.IsDynamicallyUpdated = true;
            this._ruleEditManager.Rules = null;
        }

        /// <summary>
        /// Updates the rule description to show the rule selected in the rules list.
        /// </summary>
        public void OnRuleSelectionChanged()
        {
            // While hidden, selection changes are ignored; UserControl_IsVisibleChanged rebuilds
            // the filter when the view is shown again.
            if(!IsVisible)
            {
                return;
            }
            this._ruleEditManager.Rules = this.xRulesList.SelectedRules;

            // Update the sois for rendering in the thumbnails
            List<UISensor> sois = new List<UISensor>();
            foreach(UIRule r in xRulesList.SelectedRules)
            {

                // Each selected rule is expected to carry a sensor, because its zone is built from
                // the rule.
                Logger.Assert(r.Sensor != null);
                sois.Add(new UISensor(r));
            }
            this.xRulesDescription.DisplaySois(sois);

        }

        /// <summary>
        /// Called when a camera is added or modified or a camera group is deleted.
        /// Updates the rules to reflect any changes.
        /// </summary>
        /// <param name="obj">the camera or camera group modified.</param>
        private void onNodeChanged(MajorCameraTreeObject obj)
        {
            if(this.IsVisible == false
               || obj == null)
            {
                return;
            }
            foreach(TreeNode selectedNode in this.SelectedCameraTreeNodes)
            {
                // The break keeps this to one refresh per event, even if several selected nodes
                // match the ID.
                if(selectedNode != null && selectedNode.ID == ((TreeNodeObject)obj).ID)
                {
                    // Force a rule list refresh.
                    this.xRulesList.MayUserCreateNewRules =
                        this.filterRulesBySelectedTreeNodes(true);
                    break;
                }
            }
        }
        #endregion

        private void xRulesList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.updateContextMenu();
        }

        /// <summary>
        /// Changes the rule list filter.
        /// </summary>
        /// <param name="selectedNodes">The selected nodes.</param>
        /// <remarks>Only called when the user changes the camera selection.</remarks>
        public override void OnCameraNodesSelected(TreeNodesCollection selectedNodes)
        {
            base.OnCameraNodesSelected(selectedNodes);
            this.xRulesList.MayUserCreateNewRules = this.filterRulesBySelectedTreeNodes();
            // An empty list clears the zones shown for the previous selection, which may no longer
            // be in the list.
            List<UISensor> sois = new List<UISensor>();
            this.xRulesDescription.DisplaySois(sois);
            this.xRulesList.UpdateRuleList();

        }
        /// <summary>
        /// One ContextMenu instance and three MenuItems are reused. Each rebuild clears the items
        /// before adding, so they never repeat.
        /// </summary>
        private void updateContextMenu()
        {
            // Looking to determine if user is only editing, only viewing,
            // is doing bulk edit, or neither. This influences which buttons show up
            // in the contextual rule menu.
            int SelectionCount = this.xRulesList.SelectedRuleGroups.Count;
            bool IsEditable = SelectionCount > 0;
            bool IsReadable = SelectionCount == 1;
            if(IsReadable || IsEditable) // SelectionCount !=0
            {
                foreach(UIRuleGroup group in this.xRulesList.SelectedRuleGroups)
                {
                    // A null group leaves both flags false, so the list gets no context menu at
                    // all.
                    if(group == null)
                    {
                        Logger.Fail("Rule group in Rules List is null");
                        IsReadable = IsEditable = false;
                        break;
                    }
                    IsEditable &= group.IsEditable;
                    IsReadable |= group.IsReadable;
                }
            }
            if(!IsReadable && !IsEditable)
            {
                // With nothing readable or editable, removing the menu stops an empty one from
                // opening.
                this.xRulesList.ContextMenu = null;
                return;
            }
            this.xRulesList.ContextMenu = this._menu;
            this.xRulesList.ContextMenu.Visibility = Visibility.Visible;
            this.xRulesList.ContextMenu.Items.Clear();
            // With one selection, the edit item doubles as a view item, and a single toggle
            // matches the group's current Enabled state. With several, both enable and disable are
            // offered because the states can be mixed.
            if(this.xRulesList.SelectedRuleGroups.Count == 1)
            {
                if(IsEditable)
                {
                    this._editRulesMenuItem.Header = UIText.Get("EditOneRuleMenuItem");
                    this.xRulesList.ContextMenu.Items.Add(this._editRulesMenuItem);
                }
                else if(IsReadable)
                {
                    this._editRulesMenuItem.Header = UIText.Get("ViewRule");
                    this.xRulesList.ContextMenu.Items.Add(this._editRulesMenuItem);
                }

                if(IsEditable)
                {
                    if(this.xRulesList.SelectedRuleGroups[0].Enabled)
                    {
                        this._disableRulesMenuItem.Header = UIText.Get("DisableOneRuleMenuItem");
                        this.xRulesList.ContextMenu.Items.Add(this._disableRulesMenuItem);
                    }
                    else
                    {
                        this._enableRulesMenuItem.Header = UIText.Get("EnableOneRuleMenuItem");
                        this.xRulesList.ContextMenu.Items.Add(this._enableRulesMenuItem);
                    }
                }
            }
            else
            {
                if(IsEditable)
                {
                    this._editRulesMenuItem.Header = UIText.Get("EditRulesMenuItem");
                    this.xRulesList.ContextMenu.Items.Add(this._editRulesMenuItem);
                    this._enableRulesMenuItem.Header = UIText.Get("EnableRulesMenuItem");
                    this.xRulesList.ContextMenu.Items.Add(this._enableRulesMenuItem);
                    this._disableRulesMenuItem.Header = UIText.Get("DisableRulesMenuItem");
                    this.xRulesList.ContextMenu.Items.Add(this._disableRulesMenuItem);
                }
                else if(IsReadable)
                {
                    this._editRulesMenuItem.Header = UIText.Get("ViewRules");
                    this.xRulesList.ContextMenu.Items.Add(this._editRulesMenuItem);
                }
            }
        }

        /// <summary>
        /// Changes the rule list filter to match the nodes selected in the camera selection tree.
        /// </summary>
        /// <returns>bool indicating if the user may edit the rules of any camera in the selection.</returns>
        /// <remarks>Any cameras selected are preserved in the rule list filter</remarks>
        /// <param name="preserveCameraFilter">bool indicating whether prior camera
        /// filter should be preserved.</param>
        private bool filterRulesBySelectedTreeNodes(bool preserveCameraFilter = false)
        {
            // A hidden view returns false, so rule creation is not offered until the filter is
            // rebuilt on becoming visible.
            if(!this.IsVisible)
            {
                return false;
            }
            // Clearing first drops cameras that are no longer selected. Cameras from this pass are
            // then added again.
            if(!preserveCameraFilter)
            {
                // User must have selected new cameras so update the camera filter by
                // clearing it before next call to other methods.
                this._dm.ClearRuleFilter();
            }
            bool IsControllable = false;
            foreach(TreeNode node in this.SelectedCameraTreeNodes)
            {
                if(node.Tag is UICameraGroup)
                {
                    UICameraGroup group = node.Tag as UICameraGroup;
                    // Once any camera grants the 2048 right, the remaining group members are not
                    // checked.
                    if(!IsControllable)
                    {
                        foreach(ServerViqID cameraId in group.AllCameraIDs)
                        {
                            if(this._sm.IsAllowed(2048L, cameraId))
                            {
                                IsControllable = true;
                                break;
                            }
                        }
                    }

                    // Get all rules for this camera group from the server.
                    // Because there is a filter, the rule list view is not immediately updated
                    // after a new list is received from the server.
                    this._dm.GetRulesForCameraGroupAsync(this, group, true);
                }
                else if(node.Tag is UICamera)
                {
                    UICamera camera = node.Tag as UICamera;

                    // Cameras without the 64 right are left out of the filter and have their rules
                    // removed from the list.
                    if(this._sm.IsAllowed(64L, node.ID))
                    {
                        // Add camera to rule filter list.
                        this._dm.AddCameraToRuleFilter(camera);
                    }
                    else
                    {
                        // Do not show camera under any circumstances.
                        this._dm.RemoveRulesForCamera(camera);
                    }
                    // The result is true if at least one selected camera, or a camera in a
                    // selected group, passes the 2048 check.
                    if(!IsControllable && this._sm.IsAllowed(2048L, node.ID))
                    {
                        IsControllable = true;
                    }
                }
            }
            // The server will send all rules for this camera (group) in an asynchronous event.
            // The rule list recalculates what it is displaying in that event handler.
            return IsControllable;
        }

        /// <summary>
        /// Called when the UserControl becomes visible to the user.
        /// </summary>
        /// <param name="sender">the object sending this event.</param>
        /// <param name="e">the event's arguments.</param>
        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if(this.IsVisible)
            {
                Logger.GetInstance().WriteAction("Switched to Rules View.");
                // The default argument clears the filter, so the view is rebuilt from the current
                // tree selection each time it is shown.
                this.filterRulesBySelectedTreeNodes();
            }
        }

        /// <summary>
        /// Called when the Edit Rules context menu item is clicked.
        /// </summary>
        /// <param name="sender">the object sending this event.</param>
        /// <param name="e">the event's arguments.</param>
        private void onEditRule(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.GetInstance().WriteAction("Edit rules menu clicked.");
            this.xRulesList.OnEditRule(sender, e);
        }

        /// <summary>
        /// Called when the enable rule context menu item is clicked.
        /// </summary>
        /// <param name="sender">the object sending this event.</param>
        /// <param name="e">the event's arguments.</param>
        private void onEnableRules(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.GetInstance().WriteAction("Enable rules menu clicked.");
            foreach(UIRuleGroup group in this.xRulesList.SelectedRuleGroups)
            {
                // This applies to every selected group, whatever its current state.
                group.Enabled = true;
            }
        }

        /// <summary>
        /// Called when the disable rule context menu item is clicked.
        /// </summary>
        /// <param name="sender">the object sending this event.</param>
        /// <param name="e">the event's arguments.</param>
        private void onDisableRules(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.GetInstance().WriteAction("Disable rules menu clicked.");
            foreach(UIRuleGroup group in this.xRulesList.SelectedRuleGroups)
            {
                group.Enabled = false;
            }
        }

        /// <summary>
        /// Called when the server reports it added a new user and their rights.
        /// </summary>
        /// <param name="cameraId">the id of the camera.</param>
        /// <param name="err">the error, if one occured.</param>
        private void on_EventCameraUserInfoObtained(ServerViqID cameraId, CyvitixError err)
        {
            // On error the filter is left as it was.
            if(null != err)
            {
                return;
            }
            foreach(UICamera camera in this._selectedCameras)
            {
                // Only selected cameras whose ParentID matches the reported ID are added back to
                // the filter.
                if(camera.ParentID == cameraId)
                {
                    this._dm.AddCameraToRuleFilter(camera);
                }
            }
        }
    }
}
