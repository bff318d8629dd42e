using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using TelviTec.FusionView.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
	/// <summary>
    /// RuleEditor assists the user with creating a rule for the FusionServer to use for event generation. It requests
    /// the rule edit state from the UI logic layer, and recreates the UI based on the state. The options shown on 
    /// the tabs are contingent on the state, and therefore are mutually exclusive.
	/// </summary>
	public partial class RuleEditor : System.Windows.Window, ICanBeActivatedFromAnotherProcess
	{
        #region Constructors

        public RuleEditor()
		{
            // Passing null makes the manager start a new rule rather than edit existing ones.
            _ruleEditManager = RuleEditManager.CreateRuleEditManager(null);
            Init();
            this.Title = UIText.Get("NewRuleDialogTitle");
		}

        public RuleEditor(UICamera cameraToSelect)
        {
            _ruleEditManager = RuleEditManager.CreateRuleEditManager(null);
            Init();
            this.Title = UIText.Get("NewRuleDialogTitle");
            // This is set after Init, so the initial refresh inside Init runs before the camera is
            // known to the manager.
            _ruleEditManager.CameraToSelect = cameraToSelect;
        }

		public RuleEditor(List<UIRule> rules)
		{
            // Callers must pass at least one rule; an empty list would leave the manager with no
            // rule to edit and the maps below empty.
            Logger.Assert(rules != null && rules.Count > 0);

            List<UIRule> clonedRules = new List<UIRule>();

            // Goal here is to make a copy of the rule and it's UI properties.  We don't want to change
            // the existing rule in case the user does not accept the edit.  We need to clone UI properties
            // as well as rule properties because UI properties might not change at the rule level.
            // If I have a rule applied to multiple cameras, then I'll have multiple UISensor objects that
            // point the the same rule.  This is ok because the rule that is being edited is not the rule
            // that will be saved.
            
            UIRule clone;
            foreach(UIRule rule in rules)
            {
                // Each rule is cloned so edits never touch the caller's rule objects; if the user
                // cancels, the originals are unchanged.
                clone = rule.Clone() as UIRule;
                clonedRules.Add(clone);
                Logger.Assert(clone.Sensor != null);
                // The sensors are held until Window_Loaded, because the panel adds them only once
                // the window has been loaded.
                _sensors.Add(new UISensor(clone));
                // The alarm input usage and inputs are keyed by the original rule's ID and read
                // from the original, not the clone, so SaveRules can compare against the values
                // from before editing.
                _ruleIdToAlarmInputUsageMap[rule.ID] = rule.Sensor.AlarmInputUsage;
                _ruleIdToAlarmInputsMap[rule.ID] = rule.Sensor.AlarmInputs;
            }
			_ruleEditManager = RuleEditManager.CreateRuleEditManager(clonedRules);
            Init();

            if(this._ruleEditManager.EditingAllowed)
            {
                this.Title = UIText.Get("EditRuleDialogTitle");
            }
            else
            {
                this.Title = UIText.Get("ViewRuleDialogTitle");
            }

            // The soi panel can allow editing only for new rules or for single rule groups
            xSoiPanel.UserEditable = this._ruleEditManager.IsNewRule || (this._ruleEditManager.NumberOfRuleGroups < 2);
            // A view-only or multi-group edit shows existing sensors that may repeat a region
            // across rules, so duplicates are accepted exactly when the user cannot edit the
            // panel.
            xSoiPanel.AllowsDuplicates = !xSoiPanel.UserEditable;
            
            // You also can't change your alarm selection after the initial dialog is done.
            xSoiPanel.AllowChangeAlarmInput = _ruleEditManager.IsNewRule || this._ruleEditManager.NumberOfRuleGroups == 1;
            if(_ruleEditManager.Activity != null)
            {
                int activityType = this._ruleEditManager.Activity.type;
                // Activity types 8, 101 and 103 are the camera-level types that force alarm input
                // off in xRulesActivityPanel_ActivitySelected, so they lock the alarm selection
                // here too.
                if(activityType == 8 ||
                   activityType == 103 ||
                   activityType == 101)
                {
                    // This runs after the line above, so for these activity types it overrides the
                    // new-rule or single-group allowance.
                    xSoiPanel.AllowChangeAlarmInput = false;
                }
            }
        }

		#endregion Constructors

        #region Properties

        public bool IsActivatedFromAnotherProcess
        {
            get { return _isActivatedFromAnotherProcess; }
            set { _isActivatedFromAnotherProcess = value; }
        }

		#endregion Properties

        #region Methods

        private void Init()
        {
            // InitializeComponent must come first; the named panels below are null until it runs.
            InitializeComponent();
            // Set the RuleEditManager for all the panels so they can bind their content to it.
            xRulesActivityPanel.RuleEditManager = _ruleEditManager;
            xRulesCamerasPanel.RuleEditManager = _ruleEditManager;
            xRulesDateTimePanel.RuleEditManager = _ruleEditManager;
            xRulesActionsPanel.RuleEditManager = _ruleEditManager;

            // Register for the events of interest
            _ruleEditManager.EventRuleChanged += new GenericEventHandler(onRuleChanged);
            // These handlers must be attached before the onRuleListChanged call at the end, or
            // that first refresh would be the only one.
            _ruleEditManager.EventRuleListChanged += new GenericEventHandler(onRuleListChanged);

            // Register for UI events of interest
            xRulesActivityPanel.ActivitySelected += new GenericEventHandler(xRulesActivityPanel_ActivitySelected);
            xRulesActivityPanel.EventClearRulesRequest += new GenericEventHandler(xRulesActivityPanel_EventClearRulesRequest);
            xSoiPanel.EventSoisChanged += new GenericEventHandler(onSoiPreviewCollectionChanged);
            xSoiPanel.SoisAdded += new GenericEventHandler<List<UISoi>>(onSoiPreviewSoisAdded);
            xSoiPanel.EventNodesDropped += new GenericEventHandler<List<TreeNodeObject>>(on_DropToSoiPanel);
            xRulesCamerasPanel.AddSoiToRuleRequest += new GenericEventHandler<TreeNodeObject>(onAddSoiToRuleRequest);
            xRulesCamerasPanel.RemoveSoiFromRuleRequest += new GenericEventHandler<UISoi>(onRemoveSoiFromRuleRequest);
            xRulesActivityPanel.AddSoisRequest += new GenericEventHandler<List<UISoi>>(onAddSoisRequest);
            xRulesActivityPanel.EventSwitchToCamerasPageRequested += new GenericEventHandler(on_EventSwitchToCamerasPageRequested);

            // Need to update enable states depending on which tab is visible
            this.xRulesActivityPanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(onPageVisibleChanged);
            this.xRulesCamerasPanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(onPageVisibleChanged);
            this.xRulesDateTimePanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(onPageVisibleChanged);
            this.xRulesActionsPanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(onPageVisibleChanged);

            // Don't allow objects from the tree control to be dragged into the tree control when creating a rule
            _dm.AllowDropInCameraTree(false);
            // Need to check this in order to cause an event to disable the preview area
            this.Closing += new System.ComponentModel.CancelEventHandler(RuleEditor_Closing);

            // Now do an initial refresh of the UI
            onRuleListChanged();
        }

        private bool checkDotSet()
        {
            // Only activity type 7 has a direction-of-travel requirement; every other type, or no
            // activity, passes.
            if (_ruleEditManager.Activity == null || 
                _ruleEditManager.Activity.type != 7)
            {
                return true;
            }

            List<UISensor> sensors = xSoiPanel.Sensors;
            List<UIRoi> sensorsWithDotDisabled = new List<UIRoi>();
            if (sensors.Count > 0)
            {
                // DOT can only be enabled for roi's
                foreach (UISensor sensor in sensors)
                {
                    // Every sensor of a type 7 rule must be an ROI; a non-ROI would make roi null
                    // on the next line.
                    Logger.Assert(sensor.Soi is UIRoi, "SOI for DOT rule is not an ROI");
                    UIRoi roi = sensor.Soi as UIRoi;
                    if (!roi.DirectionOfTravelEnabled)
                    {
                        sensorsWithDotDisabled.Add(roi);
                    }
                }
            }
            
            if (sensorsWithDotDisabled.Count > 0)
            {
                // One warning is shown however many regions lack direction of travel; the list is
                // only used for its count.
                CyvitixMessageBox.ShowWarning("NoDotEnabledWarning");
                return false;
            }

            return true;
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // Adds the sensors cloned in the editing constructor; for a new rule the list is empty
            // and nothing is added.
            xSoiPanel.AddSensors(_sensors);
		}

        // Callback for when the rule edit manager reports the current rule has changed. Rather than 
        // let this do multiple updates, just do one.
        private void onRuleChanged()
        {
            updateRuleDescription();
            updateControls();
        }

        // Callback for when the rule edit manager reports the set of rules has been changed - either
        // added or deleted.
        private void onRuleListChanged()
		{
            updateControls();
            xRulesActivityPanel.UpdateControls();
            updateRuleDescription();
            // OK stays disabled while the manager has no rules, e.g. after Clear List removes
            // every region.
            this.xOK.IsEnabled = _ruleEditManager.HasRules;
        }

        // Update the description summary at the bottom on the rule editor
        private void updateRuleDescription()
        {
            ActivityTextBlock.Text = "";
            ActivityParamsTextBlock.Text = "";
            ActivityParamsTextBlock.Visibility = Visibility.Visible;

            // Find specialized action types first. Common "Edit all" requested for all current selected complex 
            // rules.
            if(_ruleEditManager.Activity != null
               && _ruleEditManager.ActivityTypeCommon 
               && _ruleEditManager.Activity.type == 11)
            {
                ActivityTextBlock.Text = _ruleEditManager.ActivityObjectMissingDescription;
                ActivityParamsTextBlock.Visibility = Visibility.Collapsed; 
            }
            else
            {
                ActivityTextBlock.Text = _ruleEditManager.ActivityTypeString;
                ActivityParamsTextBlock.Text = _ruleEditManager.ActivityParamString;
            }

            ObjectTypeTextBlock.Text = _ruleEditManager.ObjectTypeString;
            SensitivityTextBlock.Text = "";
            if (_ruleEditManager.Activity != null
                && _ruleEditManager.Activity.type != 8
                && _ruleEditManager.Activity.type != 9
                && _ruleEditManager.Activity.type != 101
                && _ruleEditManager.Sensitivity >= 0)
            {
                this.SensitivityTextBlock.Text = String.Format(UIText.Get("FormatRuleSensitivity"), _ruleEditManager.Sensitivity);
            }
            ScheduleDaysTextBlock.Text = _ruleEditManager.DaysAsString;
            ScheduleTimeTextBlock.Text = _ruleEditManager.TimeIntervalsAsString;
            xScheduleHolidaysTextBlock.Text = _ruleEditManager.HolidayScheduleUsageAsString;

            this.ActionsListBox.Items.Clear();
            foreach (string actionItem in _ruleEditManager.ActionsStringList)
            {
                this.ActionsListBox.Items.Add(actionItem);
            }
            string maxDurString = this._ruleEditManager.MaxAlarmDurationString;
            // An empty string means no maximum alarm duration, so no extra line is added.
            if (maxDurString != "")
            {
                this.ActionsListBox.Items.Add(maxDurString);
            }
        }

        // Update the contents of UI input fields, including the enabled state of the field.
        private void updateControls()
        {
            // Update the rule name - won't change the name if the user has already typed something
            // in the edit box.
            if (this.xRuleNameTextBox.Text == string.Empty)
            {
                // A new rule with an empty name leaves the box empty; an existing rule fills it
                // only while the user has typed nothing.
                if (!(this._ruleEditManager.IsNewRule && (this._ruleEditManager.RuleName == string.Empty)))
                {
                    this.xRuleNameTextBox.Text = this._ruleEditManager.RuleName;
                }
            }
            // Update the enabled state. The rule name can only be changed if no more than one rule is
            // being edited.
            this.xRuleNameTextBox.IsEnabled = _ruleEditManager.IsNewRule || (_ruleEditManager.NumberOfRuleGroups <= 1);

            // Only allow the user to edit the rule if there is only one rule selected in the rules box.
            if (!this._ruleEditManager.IsNewRule && this._ruleEditManager.NumberOfRuleGroups > 1)
            {
                ActivityToggle.IsEnabled = false;
                CamerasToggle.IsEnabled = false;
                // With several rule groups only schedule and actions are editable, so a disabled
                // page that was checked is swapped for Date/Time.
                if (DatetimeToggle.IsChecked != true && ActionsToggle.IsChecked != true)
                {
                    DatetimeToggle.IsChecked = true;
                }
            }
            ActionsToggle.IsEnabled = true;
            if (this._ruleEditManager.Activity != null)
            {
                if (this._ruleEditManager.Activity.type == 8)
                {
                    this.ActionsToggle.IsEnabled = false;
                }
            }
            // If an anonymous alarm rule is currently selected, disable the alarm output configuration page.
            else if (this._ruleEditManager.Rules != null)
            {
                foreach (UIRule rule in this._ruleEditManager.Rules)
                {
                    if (rule != null && rule.Activity.type == 8)
                    {
                        this.ActionsToggle.IsEnabled = false;
                    }
                }
            }
            // Set the checked state in the enable rule checkbox
            this.xEnableRule.IsChecked = this._ruleEditManager.RuleEnabled;
            // Update the enabled state.
            this.xEnableRule.IsEnabled = _ruleEditManager.EditingAllowed;
            // Hit testing is turned off instead of disabling the box so a view-only name stays
            // readable.
            this.xRuleNameTextBox.IsHitTestVisible = _ruleEditManager.EditingAllowed;
            this.xSoiPanel.IsHitTestVisible = _ruleEditManager.EditingAllowed;
            if(!_ruleEditManager.EditingAllowed)
            {
                this.xOK.Visibility = Visibility.Hidden;
                // View-only mode hides OK and relabels Cancel; this is never undone if
                // EditingAllowed later becomes true.
                this.xCancel.Content = "Close";
            }
        }

        #region Event Handlers for input elements

        private void OnActivityLabelClick(object sender, RoutedEventArgs e)
        {
            ActivityToggle.IsChecked = true;
            this.xSoiPanel.MessageText = UIText.Get("SelectActivityPrompt");
        }

        private void OnDateTimeLabelClick(object sender, RoutedEventArgs e)
        {
            DatetimeToggle.IsChecked = true;
        }

        private void OnActionsLabelClick(object sender, RoutedEventArgs e)
        {
            ActionsToggle.IsChecked = true;
        }

        private void onPageVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender == this.xRulesCamerasPanel && this.xRulesCamerasPanel.IsVisible)
            {
                if (this._ruleEditManager.Activity == null)
                {
                    // Until an activity is selected, we can't tell what to show for the Cameras tab.
                    return;
                }
                // New rules get "new" help and show the panel enabled; edits keep the current
                // ShowEnabled state and only change the help text.
                if (this._ruleEditManager.IsNewRule)
                {
                    switch (xSoiPanel.SoiDisplayMode)
                    {
                        case SoiMode.Roi:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageNewRuleRoiHelp");
                            break;
                        case SoiMode.Loi:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageNewRuleLoiHelp");
                            break;
                        case SoiMode.Ooi:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageNewRuleOoiHelp");
                            break;
                        case SoiMode.Camera:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageNewRuleCameraHelp");
                            break;
                    }
                    xSoiPanel.ShowEnabled = true;
                }
                else
                {
                    switch (xSoiPanel.SoiDisplayMode)
                    {
                        case SoiMode.Roi:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageEditRuleRoiHelp");
                            break;
                        case SoiMode.Loi:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageEditRuleLoiHelp");
                            break;
                        case SoiMode.Ooi:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageEditRuleOoiHelp");
                            break;
                        case SoiMode.Camera:
                            xSoiPanel.MessageText = UIText.Get("RuleCamerasPageEditRuleCameraHelp");
                            break;
                    }
                }
            }
            else
            {
                // Any other page turning visible or hidden disables the SOI panel, including the
                // Cameras page being hidden.
                xSoiPanel.ShowEnabled = false;
            }

            if (sender == this.xRulesActivityPanel && this.xRulesActivityPanel.IsVisible)
            {
                xSoiPanel.MessageText = UIText.Get("RuleActivityPageHelp");
            }

            if (sender == this.xRulesDateTimePanel && this.xRulesDateTimePanel.IsVisible)
            {
                xSoiPanel.MessageText = UIText.Get("RuleDateTimePageHelp");
            }

            if (sender == this.xRulesActionsPanel && this.xRulesActionsPanel.IsVisible)
            {
                xSoiPanel.MessageText = UIText.Get("RuleActionsPageHelp");
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Rule Editor: OK button clicked");
            // Make sure that the rule name is OK
            if (xRuleNameTextBox.Text.Trim() == string.Empty && _ruleEditManager.RuleNameCommon)
            {
                CyvitixMessageBox.ShowError("ErrRuleInvalidName");
                xRuleNameTextBox.Focus();
                return;
            }
            // Checks run in this order: name, alarm outputs, then direction of travel, and the
            // first failure stops the save.
            if (!this.xRulesActionsPanel.ValidateAlarmOutputs())
            {
                // Switch to the actions panel to display the message.
                this.ActionsToggle.IsChecked = true;
                CyvitixMessageBox.ShowError("ErrRuleNoAlarmOutputSelected");
                return;
            }
            if(this._ruleEditManager.RuleMessageCommon)
            {
                this._ruleEditManager.TextMessage = this.xRulesActionsPanel.TextMessage;
            }
            // Make sure the name is in the rule, in case it was not accepted with lost focus event
            if (this._ruleEditManager.RuleNameCommon)
            {
                // The name is written again here because it may not have been committed by an
                // earlier event.
                this._ruleEditManager.RuleName = this.xRuleNameTextBox.Text;
            }

            if (!checkDotSet())
            {
                return;
            }
            
            // If there are no errors, it returns null. Otherwise we get a list back.
            List<CyvitixError> errs = _ruleEditManager.SaveRules(_ruleIdToAlarmInputUsageMap, _ruleIdToAlarmInputsMap);
            // SaveRules returns null or an empty list on success; only the first error is
            // reported.
            if (errs == null || errs.Count == 0)
            {
                // Determine whether it's going to be a dialog window or not to set DialogResult or not
                if (IsModalDialog)
                {
                    // DialogResult may only be set on a window shown with ShowDialog, so a
                    // non-modal editor just closes.
                    DialogResult = true;
                }
                Close();
            }
            else
            {
                // Report the error
                CyvitixMessageBox.Show(errs[0], false);
            }
        }

        // DragOver affects the rendering of the drag/drop operation as it occurs to provide visual feedback
        // as the drag occurs.
        private void Sois_DragOver(object sender, DragEventArgs e)
        {
        }

        // GiveFeedback affects the rendering of the drag/drop operation as it occurs to provide visual feedback
        // as the drag occurs.
        private void Sois_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        private void onSoiPreviewCollectionChanged()
        {
            if(_ruleEditManager != null)
            {
                // A different sensor count means regions were added or removed; an equal count
                // means only alarm inputs changed.
                if(this._ruleEditManager.NumberOfRules != this.xSoiPanel.Sensors.Count)
                {
                    // Normally, any changes made are committed to the rule manager on a lost focus event on the
                    // name or message field. When the set of sois changes, commit the name typed in the textbox
                    // before the selection change is passed on to the rule manager.
                    if (this.xSoiPanel.Sensors.Count > 0 && this._ruleEditManager.RuleNameCommon)
                    {
                        this._ruleEditManager.RuleName = this.xRuleNameTextBox.Text;
                    }
                    this._ruleEditManager.SoiSelectionChanged(this.xSoiPanel.Sensors);
                }
                else
                {
                    _ruleEditManager.AlarmInputsChanged(this.xSoiPanel.Sensors);
                }
                this.xRulesCamerasPanel.OnSoiCollectionChanged(this.xSoiPanel.Sensors);
                this.xRulesActionsPanel.OnSoiCollectionChanged(this.xSoiPanel.Sensors);
            }
        }
        
        // This event is thrown when soi previews are added to the soi preview panel, but
        // not when it collection changes e.g. Remove.
        private void onSoiPreviewSoisAdded(List<UISoi> addedSois)
        {
            // The return value is ignored; adding regions only warns and does not reject them.
            checkDotSet();
        }

        private void xRulesActivityPanel_ActivitySelected()
        {
            // Assume that when the user changes any selection, then the activity will be applied
            // to the rule manager.
            xSoiPanel.UserEditable = true;
            if(this._ruleEditManager.Activity == null)
            {
                Logger.Fail("Activity not set");
                return;
            }

            // The first step is to make sure the objects to select for the rule are in
            // the SOI preview panel.
            
            // Disable alarm always for rules
            xSoiPanel.AlarmInputAlways = false;
            // Turn alarm editing back on
            xSoiPanel.AllowChangeAlarmInput = true;
            // Look at the activity type selected to determine how to construct the Soi Preview

            switch (_ruleEditManager.Activity.type)
            {
                case 1:
                case 3:
                case 4:
                case 5:
                case 6:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 19:
                    this.xSoiPanel.SoiDisplayMode = SoiMode.Roi;
                    break;
                case 8:
                case 101:
                case 103:
                    this.xSoiPanel.SoiDisplayMode = SoiMode.Camera;
                    // Camera-level types 8, 101 and 103 never use an alarm input and cannot change
                    // it.
                    xSoiPanel.AlarmInputNever = true;
                    xSoiPanel.AllowChangeAlarmInput = false;
                    break;
                case 9:
                    this.xSoiPanel.SoiDisplayMode = SoiMode.Camera;
                    // Type 9 always uses an alarm input but lets the user choose which ones.
                    xSoiPanel.AlarmInputAlways = true;
                    // Allow the user to change alarm input for this type of rule
                    xSoiPanel.AllowChangeAlarmInput = true;
                    break;
                case 7:
                    this.xSoiPanel.SoiDisplayMode = SoiMode.Roi;
                    this.checkDotSet();
                    break;
                case 2:
                case 18:
                    this.xSoiPanel.SoiDisplayMode = SoiMode.Loi;
                    break;
                case 10:
                case 11:
                    this.xSoiPanel.SoiDisplayMode = SoiMode.Ooi;
                    break;
                default:
                    Logger.Fail("Wrong activity type - not supported");
                    // An unknown type falls back to the default display mode after logging.
                    this.xSoiPanel.SoiDisplayMode = default(SoiMode);
                    break;
            }
        }

        // The "Clear List" button was clicked, so remove all soi previews.
        private void xRulesActivityPanel_EventClearRulesRequest()
        {
            // Clearing the manager's rules before the panel means the panel's change event sees no
            // rules to reconcile.
            this._ruleEditManager.Rules = null;
            this.xSoiPanel.Clear();
            this.xRulesCamerasPanel.OnSoiCollectionChanged(this.xSoiPanel.Sensors);
            this.xRulesActionsPanel.OnSoiCollectionChanged(this.xSoiPanel.Sensors);
        }

        private void xRuleNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this._ruleEditManager.RuleNameCommon)
            {
                this._ruleEditManager.RuleName = this.xRuleNameTextBox.Text;
            }
        }

        private void onRuleEnabledChanged(object sender, RoutedEventArgs e)
        {
            this._ruleEditManager.RuleEnabled = this.xEnableRule.IsChecked;
        }

        private void onAddSoiToRuleRequest(TreeNodeObject obj)
        {
            if (null != obj && obj is UISoi)
            {
                UISensor sensor = new UISensor(obj as UISoi);
                xSoiPanel.AddSensor(sensor);
            }
        }

        private void onRemoveSoiFromRuleRequest(UISoi soi)
        {
            xSoiPanel.RemoveSoi(soi);
        }

        private void onAddSoisRequest(List<UISoi> sois)
        {
            if (sois == null)
            {
                Logger.Fail("Null list of sois to add to rule");
                return;
            }
            
            foreach (UISoi soi in sois)
            {
                UISensor sensor = new UISensor(soi);
                xSoiPanel.AddSensor(sensor);
            }
        }

        private void RuleEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Allow drops in the camera tree again
            _dm.AllowDropInCameraTree(true);
            // Clean up soi preview cameras
            xSoiPanel.Close();
            xRulesCamerasPanel.CloseSoiPreview();
            _log.WriteAction("Rule Editor closing");
        }

        private void on_EventSwitchToCamerasPageRequested()
        {
            this.CamerasToggle.IsChecked = true;
        }

        private void on_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void on_DropToSoiPanel(List<TreeNodeObject> droppedObjects)
        {
            if (droppedObjects == null)
            {
                // initial null drop object notification from the tree control - we can ignore this
                return;
            }

            _ruleEditManager.ValidateFilter(droppedObjects);
        }

		#endregion Event Handlers

        #endregion Methods

        private RuleEditManager _ruleEditManager;
        private DataManager _dm = DataManager.GetInstance();
        private List<UISensor> _sensors = new List<UISensor>();
        private Dictionary<ServerViqID, int> _ruleIdToAlarmInputUsageMap = new Dictionary<ServerViqID, int>();
        private Dictionary<ServerViqID, List<int>> _ruleIdToAlarmInputsMap = new Dictionary<ServerViqID, List<int>>();                
        private bool _isActivatedFromAnotherProcess = false;
        public bool IsModalDialog = true;

        private TelviTec.FusionView.Utilities.Logger _log = 
            TelviTec.FusionView.Utilities.Logger.GetInstance();
	}
}
