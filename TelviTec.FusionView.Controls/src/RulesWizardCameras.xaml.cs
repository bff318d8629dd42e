/*
 * Lets the user build a rule's list of cameras and regions by moving items from a camera tree into
 * a two-column list of selected items. When the control becomes visible, the rule's activity type
 * decides which kind of region the tree shows, and updateButtons relabels and enables the buttons
 * to match. Add gathers regions from the selected tree nodes, hands them to the rule edit
 * manager's ValidateFilter, then adds them to _selectedSois and raises AddSoiToRuleRequest; Remove
 * raises RemoveSoiFromRuleRequest. OnSoiCollectionChanged brings the list in line with the saved
 * sensors without raising events. RuleEditManager must be assigned before the control loads or
 * becomes visible, because those handlers dereference it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    public partial class RulesWizardCameras : UserControl
    {
        #region Constants

        /// <summary>
        /// Total width shared by the two list columns. The default 134 + 134 adds up to it, and
        /// full-view mode gives all 268 to the camera column.
        /// </summary>
        private const double SOI_LIST_VIEW_WIDTH = 268;

        /// <summary>
        /// Lower bound for either list column when the user drags a column edge.
        /// </summary>
        private const double MIN_COLUMN_WIDTH = 30;

        #endregion

        #region Fields

        /// <summary>
        /// Used to turn rule SOI ids into SOIs on load and video-server channel IDs into cameras on
        /// Add.
        /// </summary>
        private DataManager _dm = DataManager.GetInstance();

        /// <summary>
        /// Checks the permission value 2048 per camera before its regions can be added.
        /// </summary>
        private SecurityManager _sm = SecurityManager.GetInstance();

        /// <summary>
        /// Manager for the state of rule editing
        /// </summary>
        private RuleEditManager _ruleEditManager = null;

        /// <summary>
        /// Items source of xSelectedSois, so Add and Remove show up in the list at once. selectSoi
        /// keeps entries unique by ID.
        /// </summary>
        private ObservableCollection<UISoi> _selectedSois = new ObservableCollection<UISoi>();

        private Point _lastMousePt = new Point(-10, -10);

        #endregion

        public RulesWizardCameras()
        {
            // The named parts used below exist only after InitializeComponent.
            InitializeComponent();

            xSoiPreview.xVideoPlayer.ShowInvalidStatus = false;

            // Width handlers are hooked only when the list uses a GridView with exactly two
            // columns. GridViewColumn implements INotifyPropertyChanged, which is what lets its
            // ActualWidth changes be watched.
            xSelectedSois.ItemsSource = _selectedSois;
            var gv = xSelectedSois.View as GridView;
            Logger.Assert(gv != null);
            if (gv.Columns.Count == 2)
            {
                ((INotifyPropertyChanged)gv.Columns[0]).PropertyChanged += new PropertyChangedEventHandler(onColumnPropertyChanged);
                ((INotifyPropertyChanged)gv.Columns[1]).PropertyChanged += new PropertyChangedEventHandler(onColumnPropertyChanged);
            }
        }

        /// <summary>
        /// Manager for the state of rule editing
        /// </summary>
        public RuleEditManager RuleEditManager
        {
            // Write-once: the first assignment is kept and enables or disables the whole layout
            // from EditingAllowed. Any later assignment only logs a failure.
            set
            {
                if (_ruleEditManager == null)
                {
                    _ruleEditManager = value;
                    Misc.Enable(LayoutRoot, _ruleEditManager.EditingAllowed);
                }
                else
                {
                    Logger.Fail("Rule edit manager is already initialized");
                }
            }
        }

        public UICamera Camera
        {
            get
            {
                // Resolves the owning camera of the selected node. A camera node returns itself,
                // an ROI or LOI node returns its Camera, and any other tag or no selection gives
                // null. xNewSoi_Click passes this to the editor, so it may pass null.
                TreeNode selected = xCameraTree.SelectedTreeNode;
                if (selected == null)
                {
                    return null;
                }
                else if (selected.Tag is UICamera)
                {
                    return selected.Tag as UICamera;
                }
                else if (selected.Tag is UIRoi)
                {
                    return (selected.Tag as UIRoi).Camera;
                }
                else if (xCameraTree.SelectedTreeNode.Tag is UILoi)
                {
                    return (selected.Tag as UILoi).Camera;
                }
                else
                {
                    return null;
                }
            }
        }

        public UIRoi Roi
        {
            get
            {
                // Null when nothing is selected or the selected tag is not a UIRoi.
                if (xCameraTree.SelectedTreeNode != null)
                {
                    return xCameraTree.SelectedTreeNode.Tag as UIRoi;
                }
                return null;
            }
        }

        public UILoi Loi
        {
            get
            {
                // Null when nothing is selected or the selected tag is not a UILoi.
                if (xCameraTree.SelectedTreeNode != null)
                {
                    return xCameraTree.SelectedTreeNode.Tag as UILoi;
                }
                return null;
            }
        }

        /// <summary>
        /// This event fires when an SOI has been selected by the user.
        /// </summary>
        public event GenericEventHandler<TreeNodeObject> AddSoiToRuleRequest;

        /// <summary>
        /// This event fires when an SOI has been unselected by the user.
        /// </summary>
        public event GenericEventHandler<UISoi> RemoveSoiFromRuleRequest;

        private Window OwnerWindow
        {
            get
            {
                // Walks up from this control to the Window that contains it, which is used as the
                // owner of the region editor dialogs.
                return UIHelper.SearchForContainingObjectOfClass(this, typeof(Window)) as Window;
            }
        }
        
        /// <summary>
        /// Called from Rule Wizard after the rule edit has been saved.
        /// </summary>
        public void OnSoiCollectionChanged(List<UISensor> sensors)
        {
            // First adds every sensor's SOI with fireEvent false, so the wizard is not told about
            // items it already has. Then it drops entries that match no sensor. For example,
            // selected {A,B,C} and sensors {A,C} gives counts 3 and 2, so the backward pass
            // removes B. A null sensors list leaves the selection as it is and only refreshes the
            // buttons.
            if (sensors != null)
            {
                foreach (UISensor sensor in sensors)
                {
                    selectSoi(sensor.Soi, false);
                }

                // Remove any unselected items from selected sensors
                if (_selectedSois.Count != sensors.Count)
                {
                    // Walks backward so that removing an entry does not shift entries that have
                    // not been checked yet.
                    for (int i = _selectedSois.Count - 1; i >= 0; i--)
                    {
                        UISoi currentSoi = _selectedSois[i];
                        bool found = false;
                        foreach (UISensor sensor in sensors)
                        {
                            if (sensor.Soi.ID == currentSoi.ID)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            _selectedSois.Remove(currentSoi);
                        }
                    }
                }
            }

            updateButtons();
        }

        public void CloseSoiPreview()
        {
            xSoiPreview.xVideoPlayer.Close();
        }

        /// <summary>
        /// Keeps tree selection, button state and mode-dependent labels in step. It runs after
        /// every selection, add, remove or sync, and each time the control becomes visible.
        /// </summary>
        private void updateButtons()
        {
            // If the permissions change, need to check the tree selection
            foreach (TreeNode node in xCameraTree.SelectedTreeNodes)
            {
                // If any selected node fails the tree's operation check, the whole selection is
                // cleared rather than only that node.
                if (!xCameraTree.CheckOperationsAllowed(node))
                {
                    xCameraTree.UnselectAll();
                    break;
                }
            }

            if(_ruleEditManager.EditingAllowed)
            {
                // Update buttons
                if (xCameraTree.SelectedTreeNode == null)
                {
                    // With nothing selected, both buttons are disabled and the label and column
                    // updates below are skipped.
                    Misc.Enable(xNewSoi, false);
                    Misc.Enable(xEditSoi, false);
                    return;
                }

                xNewSoi.Visibility = Visibility.Visible;
                xEditSoi.Visibility = Visibility.Visible;

                UICamera camera = xCameraTree.SelectedTreeNode.Tag as UICamera;
                Misc.Enable(xNewSoi, camera != null && camera.State == UICamera.CONNECTED_LOGGED_IN);

                UISoi soi = xCameraTree.SelectedTreeNode.Tag as UISoi;
                // In full-view mode a selected camera node hides both buttons.
                if (soi == null && xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeFullView && camera != null)
                {
                    // Never show the edit button for full field of view
                    xNewSoi.Visibility = Visibility.Hidden;
                    xEditSoi.Visibility = Visibility.Hidden;
                }

                // Video servers disable both buttons. For anything else, New is enabled, and Edit
                // stays enabled only for an SOI on a connected, logged-in camera that is not the
                // full field of view.
                if (camera != null && camera.IsVideoServer)
                {
                    Misc.Enable(xNewSoi, false);
                    Misc.Enable(xEditSoi, false);
                }
                else
                {
                    Misc.Enable(xNewSoi, true);
                    Misc.Enable(xEditSoi, true);

                    if (soi != null && soi.Camera.State == UICamera.CONNECTED_LOGGED_IN)
                    {
                        if (soi.IsCameraFullFieldOfView)
                        {
                            Misc.Enable(xEditSoi, false);
                        }
                    }
                    else
                    {
                        Misc.Enable(xEditSoi, false);
                    }
                }
            }
            else
            {
                Misc.Enable(xNewSoi, false);
                Misc.Enable(xEditSoi, false);
            }

            // Field names and such
            GridViewColumnHeader listViewirectionColumn = (xSelectedSois.View as GridView).Columns[1].Header as GridViewColumnHeader;
            // Widths reset to 134 each (268 in all) on every call. Full view then widens the
            // camera column to 268 and collapses the SOI column to 0. SoiModeAll matches no case,
            // so the texts set earlier stay in place.
            xCameraColumn.Width = 134;
            xSoiColumn.Width = 134;
            switch (xCameraTree.CameraNodeSoiDisplayMode)
            {
                case SoiMode.SoiModeLoi:
                    xNewSoi.Content = UIText.Get("NewLOIButtonText");
                    xEditSoi.Content = UIText.Get("EditLOIButtonText");
                    xSoiPreviewName.Text = UIText.Get("SelectedLOI");
                    listViewirectionColumn.Content = UIText.Get("SelectedLois");
                    xSensorRegionLabel.Content = UIText.Get("AvailableLois");
                    break;

                case SoiMode.SoiModeRoi:
                    xNewSoi.Content = UIText.Get("NewROIButtonText");
                    xEditSoi.Content = UIText.Get("EditROIButtonText");
                    xSoiPreviewName.Text = UIText.Get("SelectedROI");
                    listViewirectionColumn.Content = UIText.Get("SelectedRois");
                    xSensorRegionLabel.Content = UIText.Get("AvailableRois");
                    break;

                case SoiMode.SoiModeOoi:
                    xNewSoi.Content = UIText.Get("NewOOIButtonText");
                    xEditSoi.Content = UIText.Get("EditOOIButtonText");
                    xSoiPreviewName.Text = UIText.Get("SelectedOOI");
                    listViewirectionColumn.Content = UIText.Get("SelectedOois");
                    xSensorRegionLabel.Content = UIText.Get("AvailableOois");
                    break;

                case SoiMode.SoiModeFullView:
                    xCameraColumn.Width = SOI_LIST_VIEW_WIDTH;
                    xSoiColumn.Width = 0;
                    xSoiPreviewName.Text = UIText.Get("SelectedCamera");
                    xSensorRegionLabel.Content = UIText.Get("AvailableCameras");
                    break;
            }
        }

        /// <summary>
        /// Null input is ignored, and an SOI whose ID is already listed is not added twice and
        /// raises no event. AddSoiToRuleRequest fires only when fireEvent is true, which is the
        /// default.
        /// </summary>
        private void selectSoi(UISoi soi, bool fireEvent = true)
        {
            if (soi == null)
            {
                return;
            }

            // If the OOI to insert is already checked, no need to continue
            foreach (UISoi currentSoi in _selectedSois)
            {
                if (currentSoi.ID == soi.ID)
                {
                    return;
                }
            }

            _selectedSois.Add(soi);

            if (fireEvent)
            {
                EventsHelper.Fire(AddSoiToRuleRequest, soi);
            }
        }

        /// <summary>
        /// Removes the first entry with a matching ID and raises RemoveSoiFromRuleRequest with the
        /// SOI that was passed in. Nothing happens on null input or when no ID matches.
        /// </summary>
        private void unselectSoi(UISoi soi)
        {
            if (soi == null)
            {
                return;
            }

            for (int i = _selectedSois.Count - 1; i >= 0; i--)
            {
                UISoi currentSoi = _selectedSois[i];
                if (currentSoi.ID == soi.ID)
                {
                    _selectedSois.Remove(currentSoi);
                    EventsHelper.Fire(RemoveSoiFromRuleRequest, soi);
                    return;
                }
            }
        }

        private void preSelectSoisFromCamera(UICamera camera, List<TreeNodeObject> preSelectedSois)
        {
            // Picks a camera's regions by tree mode. ROI mode takes non-OOI regions that are not
            // the full field of view. OOI mode takes only OOIs. Full view takes the full-field
            // region, and only for a connected, logged-in camera. LOI and All modes take the
            // camera's LOIs. The casts assume Rois holds UIRoi items.
            if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeRoi)
            {
                foreach (UISoi rect in camera.Rois)
                {
                    if (!(rect as UIRoi).IsOOI)
                    {
                        if (!(rect.IsCameraFullFieldOfView))
                        {
                            preSelectSoi(rect, preSelectedSois);
                        }
                    }
                }
            }
            else if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeOoi)
            {
                foreach (UISoi rect in camera.Rois)
                {
                    if ((rect as UIRoi).IsOOI)
                    {
                        preSelectSoi(rect, preSelectedSois);
                    }
                }
            }
            else if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeFullView)
            {
                if (camera.State == UICamera.CONNECTED_LOGGED_IN)
                {
                    // May create the full-field region. A null result adds nothing.
                    UIRoi roi = camera.FindOrCreateFullFieldOfView();
                    if (roi != null)
                    {
                        preSelectSoi(roi, preSelectedSois);
                    }
                }
            }
            else
            {
                foreach (UISoi rect in camera.Lois)
                {
                    preSelectSoi(rect, preSelectedSois);
                }
            }
        }

        private void preSelectSoi(UISoi soi, List<TreeNodeObject> preSelectedSois)
        {
            // Contains uses the list's equality check, so repeats within one Add click are skipped
            // here. selectSoi later also skips anything whose ID is already selected.
            if (!preSelectedSois.Contains(soi))
            {
                preSelectedSois.Add(soi);
            }
        }

        private void xNewSoi_Click(object sender, RoutedEventArgs e)
        {
            // LOI and OOI modes open the editor for a new region of their kind. Every other mode,
            // including full view and All, opens a new ROI.
            if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeLoi)
            {
                EditROI.OpenWithNewLOI(Camera, OwnerWindow);
            }
            else if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeOoi)
            {
                EditROI.OpenWithNewOOI(Camera, OwnerWindow);
            }
            else
            {
                EditROI.OpenWithNewROI(Camera, OwnerWindow);
            }
        }

        private void xEditSoi_Click(object sender, RoutedEventArgs e)
        {
            // Only ROI and LOI nodes open the editor. Camera nodes and other tags do nothing.
            if (xCameraTree.SelectedTreeNode == null)
            {
                return;
            }

            if (xCameraTree.SelectedTreeNode.Tag is UIRoi)
            {
                EditROI.OpenSpecificROI(Roi.Camera, OwnerWindow, Roi);
            }
            else if (xCameraTree.SelectedTreeNode.Tag is UILoi)
            {
                EditROI.OpenSpecificLOI(Loi.Camera, OwnerWindow, Loi);
            }
        }

        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns early when Config.Alive is false.
            if (!Config.Alive)
            {
                return;
            }
            // The permission value and the template selector's ROI mode are set before Init so the
            // tree is built with them.
            xCameraTree.RequiredPermissions = 2048;
            if (xCameraTree.ItemTemplateSelector is NodeTemplateSelector)
            {
                (xCameraTree.ItemTemplateSelector as NodeTemplateSelector).CameraNodeSoiDisplayMode = SoiMode.SoiModeRoi;
            }
            xCameraTree.Init();

            // Re-selects the SOI of each existing rule. Unknown ids give null and are skipped by
            // selectSoi. Each new one raises AddSoiToRuleRequest, since fireEvent is left at its
            // default.
            if (_ruleEditManager.Rules != null)
            {
                // Since this is how the rule edit dialog alerts the rule wizard to what has been selected
                foreach (UIRule rule in _ruleEditManager.Rules)
                {
                    var soi = _dm.FindSoi(rule.SoiId);
                    selectSoi(soi);
                }
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!Config.Alive)
            {
                return;
            }
            // Runs each time the control becomes visible. Expanding and selecting tree nodes is
            // delayed, and the region mode is reset from the current activity.
            if (IsVisible)
            {
                // Expand and select the appropriate camera in the tree
                if (_ruleEditManager.CamerasToExpand.Count != 0 ||
                    _ruleEditManager.CameraToSelect != null)
                {
                    if (_ruleEditManager.CameraToSelect != null)
                    {
                        // Clears any pending tree selection so the deferred selection below
                        // decides which node ends up selected.
                        xCameraTree.NodeToSelect = null;
                    }

                    // This does not happen immediately due to not all of the cameras being loaded.
                    int millisecondsToWait = 100;
                    // Runs about 100 ms later. It expands each queued camera, then selects and
                    // scrolls to CameraToSelect. Clearing both queues means a later visibility
                    // change does not repeat the work.
                    GenericEventHandler runAfterWaiting =
                    delegate
                    {
                        foreach (TreeNodeObject obj in _ruleEditManager.CamerasToExpand)
                        {
                            xCameraTree.ShowTreeNode(obj, expandCamera: false, makeVisible: false);
                        }
                        _ruleEditManager.CamerasToExpand.Clear();

                        if (_ruleEditManager.CameraToSelect != null)
                        {
                            xCameraTree.ShowTreeNode(_ruleEditManager.CameraToSelect,
                                                     expandCamera: false, makeVisible: false);
                            xCameraTree.SelectNode(_ruleEditManager.CameraToSelect, scrollItem: true);
                            _ruleEditManager.CameraToSelect = null;
                        }
                    };
                    MiscUtils.DoAfterMilliseconds(millisecondsToWait, runAfterWaiting);
                }
                
                if (_ruleEditManager.Activity != null)
                {
                    // The three tree filters are reset first, so only the branch taken below
                    // switches one on.
                    xCameraTree.EnableMegapixelCamerasOnly = false;
                    xCameraTree.IsVideoServerDisallowed = false;
                    xCameraTree.OnlyVideoServerAllowed = false;
                    // Pick the right type of SOI to show in the tree for this rule
                    if (_ruleEditManager.Activity.type == Activity.typeOBJECT_CROSSED ||
                        _ruleEditManager.Activity.type == Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE)
                    {
                        xCameraTree.CameraNodeSoiDisplayMode = SoiMode.SoiModeLoi;
                    }
                    else if (_ruleEditManager.Activity.type == Activity.typeOBJECT_MISSING ||
                        _ruleEditManager.Activity.type == ServerIncidentActivityType.MONITORED_OBJECT_OCCLUDED)
                    {
                        xCameraTree.CameraNodeSoiDisplayMode = SoiMode.SoiModeOoi;
                        xCameraTree.IsVideoServerDisallowed = true;
                    }
                    else if (_ruleEditManager.Activity.type == Activity.typeSOI_SCHEDULE ||
                        _ruleEditManager.Activity.type == Activity.typeALARM ||
                        _ruleEditManager.Activity.type == Activity.typeSCENE_CHANGE)
                    {
                        xCameraTree.CameraNodeSoiDisplayMode = SoiMode.SoiModeFullView;
                    }
                    else if (_ruleEditManager.Activity.type == Activity.typeVIDEO_LOST)
                    {
                        xCameraTree.CameraNodeSoiDisplayMode = SoiMode.SoiModeFullView;
						xCameraTree.OnlyVideoServerAllowed = true;
                    }
                    else
                    {
                        xCameraTree.CameraNodeSoiDisplayMode = SoiMode.SoiModeRoi;
                    }
                }
                else
                {
                    xCameraTree.CameraNodeSoiDisplayMode = SoiMode.SoiModeAll;
                }

                // The tree is refreshed for the new mode before the buttons and labels are updated
                // to match it.
                xCameraTree.Refresh();
                updateButtons();
            }
        }

        private void xCameraTree_NodeSelectionChanged(object sender, RoutedEventArgs e)
        {
            updateButtons();

            if (xCameraTree.SelectedTreeNode == null)
            {
                return;
            }

            // An SOI node previews its own image. In full-view mode a camera node previews its
            // full-field region, which may be created here. Any other node dims the preview to
            // half opacity and clears it.
            if (xCameraTree.SelectedTreeNode.Tag is UISoi)
            {
                xPreviewPlace.Opacity = 1;
                xSoiPreview.Soi = xCameraTree.SelectedTreeNode.Tag as UISoi;
                xSoiPreview.ShowImage();
            }
            else if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeFullView &&
                     xCameraTree.SelectedTreeNode.Tag is UICamera)
            {
                xPreviewPlace.Opacity = 1;
                UICamera camera = xCameraTree.SelectedTreeNode.Tag as UICamera;
                xSoiPreview.Soi = camera.FindOrCreateFullFieldOfView();
                xSoiPreview.ShowImage();
            }
            else
            {
                xPreviewPlace.Opacity = 0.5;
                xSoiPreview.Soi = null;
                xSoiPreview.xVideoPlayer.Status = "";
            }
        }

        private void xCameraTree_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release as handled stops the tree from processing it
            // further.
            e.Handled = true;
        }

        private void xAdd_Click(object sender, RoutedEventArgs e)
        {
            List<TreeNodeObject> preSelectedSois = new List<TreeNodeObject>();

            // Camera nodes add regions only when permission 2048 is allowed for that camera. Video
            // servers expand to each channel camera that FindCamera resolves. LOI and ROI nodes
            // are added directly, and only when their kind matches the current mode.
            foreach (TreeNode node in xCameraTree.SelectedTreeNodes)
            {
                if (node != null)
                {
                    UICamera camera = node.Tag as UICamera;

                    if (camera != null)
                    {
                        // A camera was selected from tree
                        if (_sm.IsAllowed(2048, camera.ID))
                        {
                            if (!camera.IsVideoServer)
                            {
                                preSelectSoisFromCamera(camera, preSelectedSois);
                            }
                            else
                            {
                                foreach (ServerViqID cameraID in camera.ChannelIDs)
                                {
                                    UICamera camera1 = _dm.FindCamera(cameraID);
                                    if (camera1 != null)
                                    {
                                        preSelectSoisFromCamera(camera1, preSelectedSois);
                                    }
                                }
                            }
                        }
                    }
                    else if (node.Tag is UILoi &&
                        (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeLoi))
                    {
                        // LOI - add it to the list
                        UILoi loi = node.Tag as UILoi;
                        preSelectedSois.Add(loi);
                    }
                    else if (node.Tag is UIRoi)
                    {
                        // ROI/OOI
                        UIRoi roi = node.Tag as UIRoi;
                        // An ROI node counts only when it is an OOI in OOI mode, or a plain ROI in
                        // ROI mode.
                        if ((roi.IsOOI && xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeOoi) ||
                           (!roi.IsOOI && xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeRoi))
                        {
                            // Those were the conditions for which a button would be visible for it.

                            UISoi soi = node.Tag as UISoi;
                            preSelectedSois.Add(soi);
                        }
                    }
                }
            }

            // The gathered list goes through the rule edit manager's ValidateFilter before
            // anything is selected.
            _ruleEditManager.ValidateFilter(preSelectedSois);

            foreach (UISoi soi in preSelectedSois)
            {
                // selectSoi drops any entry whose ID is already selected. Each new entry raises
                // AddSoiToRuleRequest.
                selectSoi(soi);
            }
            updateButtons();
        }

        private void xRemove_Click(object sender, RoutedEventArgs e)
        {
            // Remove button is only available in one mode, hence, always single selection
            if (xSelectedSois.SelectedItem != null)
            {
                UISoi soi = xSelectedSois.SelectedItem as UISoi;
                unselectSoi(soi);
            }

            updateButtons();
        }

        private void onColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Outside full view, the camera column is held between 30 and 238, and the SOI column
            // gets the rest of 268. For example, dragging the camera column to 250 gives 238 and
            // 30, dragging it to 10 gives 30 and 238, and 100 gives 100 and 168. In full view the
            // columns are pinned at 268 and 0.
            if (e.PropertyName == "ActualWidth")
            {
                if (xCameraTree.CameraNodeSoiDisplayMode == SoiMode.SoiModeFullView)
                {
                    xCameraColumn.Width = SOI_LIST_VIEW_WIDTH;
                    xSoiColumn.Width = 0;
                }
                else
                {
                    xCameraColumn.Width = xCameraColumn.ActualWidth;
                    if (xCameraColumn.Width > 238)
                    {
                        xCameraColumn.Width = 238;
                    }
                    else if (xCameraColumn.ActualWidth < MIN_COLUMN_WIDTH)
                    {
                        xCameraColumn.Width = MIN_COLUMN_WIDTH;
                    }

                    xSoiColumn.Width = xSoiColumn.ActualWidth;
                    if (xSoiColumn.Width > 238)
                    {
                        xSoiColumn.Width = 238;
                    }
                    else if (xSoiColumn.ActualWidth < MIN_COLUMN_WIDTH)
                    {
                        xSoiColumn.Width = MIN_COLUMN_WIDTH;
                    }

                    // This final assignment sets the SOI column width, overriding the clamping
                    // just above.
                    xSoiColumn.Width = SOI_LIST_VIEW_WIDTH - xCameraColumn.Width;
                }
            }
        }

        private void on_xSelectedSois_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            common_on_xSelectedSois_selection();
        }

        private void on_xSelectedSois_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            common_on_xSelectedSois_selection();
        }

        private void common_on_xSelectedSois_selection()
        {
            // Selection can change too late and be null as click updates the field
            if (xSelectedSois.SelectedItem != null)
            {
                Util.Touch(xSelectedSois.SelectedItem);
                UISoi soi = xSelectedSois.SelectedItem as UISoi;
                if (soi != null)
                {
                    xCameraTree.SelectNode(soi, false);
                }
            }

            updateButtons();
        }
        #endregion
    }
}
