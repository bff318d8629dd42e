/*
 * Code-behind for a wizard page where the user picks the activity type for one or more rules held
 * by a RuleEditManager, and edits the sensitivity, object types and per-activity parameters. The
 * constructor fills the activity list box with one item per supported type, each tagged with its
 * type. The RuleEditManager setter must run once before the page is shown, because nearly every
 * handler reads _ruleEditManager without a null check. A change in the list runs
 * xActivity_SelectionChanged, which may warn, clear or replace rules, then installs a new
 * ServerActivity and calls UpdateControls to show the panels for that type. Each panel loads its
 * inputs from the manager when it becomes visible, and the input handlers write edits back only
 * once the page is loaded or initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
    public partial class RulesWizardActivity
    {
        /// <summary>
        /// Activity type value with no Activity constant here. addActivityItem refuses it, so it
        /// never gets a list item. UpdateControls, getRequiredSoiTypeName and
        /// getCamerasNotSupportingActivity still treat it the same as typeOBJECT_MISSING.
        /// </summary>
        private const int ActivityTypeObjectRemoved = 10;

        /// <summary>
        /// Assigned once through the RuleEditManager property. UpdateControls and the handlers
        /// dereference it directly, so the page must not be shown or edited before it is set.
        /// </summary>
        private RuleEditManager _ruleEditManager;
        /// <summary>
        /// Set to true at the end of the first UpdateControls. Until then the sensitivity and
        /// object-type handlers ignore events, so values pushed into the controls during setup are
        /// not written back to the manager.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Raised around the clear-rules request in xActivity_SelectionChanged. Any UpdateControls
        /// that runs while it is set leaves the list selection alone instead of resyncing it from
        /// the manager's activity.
        /// </summary>
        private bool _ignoreActivityWhenUpdatingControls;

        private DataManager _dm = DataManager.GetInstance();
        /// <summary>
        /// Maps each activity type to its list item so that SelectedActivityType can select by
        /// type. Types whose item could not be built are absent, and setting one of those types
        /// clears the selection.
        /// </summary>
        private Dictionary<int, ListBoxItem> _activityTypeToSelection = new Dictionary<int, ListBoxItem>();
        /// <summary>
        /// Holds the person, vehicle and suspicious check boxes, in that order.
        /// </summary>
        private List<CheckBox> _objectTypeButtons = new List<CheckBox>();
        /// <summary>
        /// Clamp bounds in seconds for the max-time inputs. xMaxTimePanel_IsVisibleChanged sets
        /// them per activity type, and validateMaxTime applies them.
        /// </summary>
        private int _maxTimeSecondsMin = -1;
        private int _maxTimeSecondsMax = -1;
        private Logger _log = Logger.GetInstance();

        /// <summary>
        /// Builds the activity list in the order of the array below, which is the order the user
        /// sees, then attaches the numeric-input handlers.
        /// </summary>
        public RulesWizardActivity()
        {
            InitializeComponent();

            int[] activityTypes = {
                    Activity.typeOBJECT_PRESENT,
                    Activity.typeOBJECT_NOT_PRESENT,
                    Activity.typeTOO_MANY,
                    Activity.typeTOO_FEW,
                    Activity.typeOBJECT_CROSSED,
                    Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE,
                    Activity.typeOBJECT_APPEARS,
                    Activity.typeOBJECT_DISAPPEARS,
                    Activity.typeOBJECT_ENTERS,
                    Activity.typeOBJECT_LEAVES,
                    Activity.typeOBJECTS_ENTER_COUNT,
                    Activity.typeOBJECTS_LEAVE_COUNT,
                    Activity.typeOBJECT_LOITERING,
                    Activity.typeOBJECT_STOPPED,
                    Activity.typeDIRECTION_VIOLATED,
                    Activity.typeSOI_SCHEDULE,
                    Activity.typeALARM,
                    Activity.typeOBJECT_MISSING,
                    Activity.typeSCENE_CHANGE,
                    Activity.typeVIDEO_LOST,
            };
            // addActivityItem returns null for a type it has no label for. Such a type is left out
            // of the lookup, so SelectedActivityType treats it as unknown.
            foreach (int activityType in activityTypes)
            {
                ListBoxItem lbi = addActivityItem(activityType);
                if (lbi != null)
                {
                    _activityTypeToSelection[activityType] = lbi;
                }
            }

            // UpdateControls detaches these two handlers and re-attaches them around its
            // programmatic update. It does this through the same method references, so the
            // handlers must stay attached as method groups.
            xMaxTimeMinutes.ValueChanged += onMaxTimeMinutesChanged;
            xMaxTimeSeconds.ValueChanged += onMaxTimeSecondsChanged;

            // Both limit inputs write the same ActivityLimit. xAmount belongs to the too-few grid
            // and xExactAmount to xTooManyGrid, which the count activities reuse.
            xAmount.ValueChanged += onActivityLimitChanged;
            xExactAmount.ValueChanged += onActivityLimitChanged;

            // The missing and occluded times each have a minutes input and a seconds input. They
            // write ActivityTime1Sec and ActivityTime2Sec respectively.
            xObjectMissingMinutes.ValueChanged += this.xObjectMissingMinutes_ValueChanged;
            xObjectMissingSeconds.ValueChanged += this.xObjectMissingSeconds_ValueChanged;

            xObjectOccludedMinutes.ValueChanged += this.xObjectOccludedMinutes_ValueChanged;
            xObjectOccludedSeconds.ValueChanged += this.xObjectOccludedSeconds_ValueChanged;

            _objectTypeButtons.Add(this.xObjectTypePerson);
            _objectTypeButtons.Add(this.xObjectTypeVehicle);
            _objectTypeButtons.Add(this.xObjectTypeSuspicious);
        }

        #region Event Handlers

        /// <summary>
        /// Raised after a selection change leaves a non-null activity on the manager. It is also
        /// raised when SelectedActivityType selects an item while the list had no selection.
        /// </summary>
        public event GenericEventHandler ActivitySelected;

        /// <summary>
        /// Carries the full-field regions gathered for each camera when switching to an activity
        /// that needs the camera itself. It is raised after the rules have been removed and the
        /// controls refreshed.
        /// </summary>
        public event GenericEventHandler<List<UISoi>> AddSoisRequest;

        /// <summary>
        /// Raised after the user accepts a warning about changing the activity. The selected type
        /// is saved before and restored after, because listeners may change it.
        /// </summary>
        public event GenericEventHandler EventClearRulesRequest;

        /// <summary>
        /// Raised at the end of an accepted activity change, after a second UpdateControls.
        /// </summary>
        public event GenericEventHandler EventSwitchToCamerasPageRequested;

        #endregion Event Handlers

        #region Control Properties

        /// <summary>
        /// Write-only and single-use. The first assignment stores the manager, enables or disables
        /// the whole layout by EditingAllowed, and copies the sensitivity and the all-or-select
        /// object-type choice into the controls. A second assignment is reported through
        /// Logger.Fail and the first manager is kept.
        /// </summary>
        public RuleEditManager RuleEditManager
        {
            set
            {
                if (_ruleEditManager == null)
                {
                    this._ruleEditManager = value;

                    LayoutRoot.Enable(_ruleEditManager.EditingAllowed);

                    this.xSensitivity.Value = (double)this._ruleEditManager.Sensitivity;

                    // Only a mask exactly equal to ALL_OBJECT_TYPES picks the all option. Any
                    // other mask picks the select option.
                    if (_ruleEditManager.ObjectTypes == UIRule.ALL_OBJECT_TYPES)
                    {
                        xAllObjectTypes.IsChecked = true;
                    }
                    else
                    {
                        xSelectObjectTypes.IsChecked = true;
                    }
                }
                else
                {
                    Logger.Fail("Rule edit manager is already initialized");
                }
            }
        }

        /// <summary>
        /// Reads the boxed int from the selected item's Tag, or returns 0 when nothing is selected.
        /// 0 also serves in xActivity_SelectionChanged as the no-previous-activity value.
        /// </summary>
        public int SelectedActivityType
        {
            get
            {
                if (xActivities.SelectedItem != null)
                {
                    return (int)((ListBoxItem)xActivities.SelectedItem).Tag;
                }
                else
                {
                    return 0;
                }
            }

            // Assigning SelectedItem raises the list's SelectionChanged just as a click does, so
            // xActivity_SelectionChanged runs again. ActivitySelected is raised here only when the
            // list had no selection before.
            set
            {
                if (_activityTypeToSelection.ContainsKey(value))
                {
                    if (xActivities.SelectedIndex == -1)
                    {
                        xActivities.SelectedItem = _activityTypeToSelection[value];

                        EventsHelper.Fire(ActivitySelected);
                    }
                    else
                    {
                        xActivities.SelectedItem = _activityTypeToSelection[value];
                    }
                }
                else
                {
                    // Unknown types, 0 included, clear the selection. That selection change makes
                    // xActivity_SelectionChanged set the manager's activity to null.
                    xActivities.SelectedItem = null;
                }
            }
        }
        #endregion Control Properties

        #region Methods

        /// <summary>
        /// Syncs the controls from the manager. It sets the activity selection (unless suppressed),
        /// the enabled states, sensitivity and the object-type boxes. It then collapses every
        /// parameter panel and shows only those for the selected type. Showing a panel raises its
        /// IsVisibleChanged handler, which loads that panel's values, so the panels are refreshed
        /// as a side effect of this call.
        /// </summary>
        public void UpdateControls()
        {
            // When Config.Alive is false, the method returns before touching the manager or any
            // control.
            if (!Config.Alive)
            {
                return;
            }

            // activity
            if (!this._ignoreActivityWhenUpdatingControls)
            {
                // Setting SelectedActivityType here can raise SelectionChanged and so re-enter
                // xActivity_SelectionChanged.
                ServerActivity activity = _ruleEditManager.Activity;

                if (activity == null)
                {
                    xActivities.SelectedIndex = -1;
                }
                else
                {
                    SelectedActivityType = activity.type;
                }
            }
            // The list is editable only when all edited rules share one activity type.
            xActivities.IsEnabled = _ruleEditManager.ActivityTypeCommon;

            // sensitivity
            xSensitivity.IsEnabled = _ruleEditManager.SensitivityLevelCommon;

            // same sensitivity value for everyone. will be ignored if not enabled
            xSensitivity.Value = _ruleEditManager.Sensitivity;

            // objectTypes is a bit mask, and each check box below shows one bit of it.
            var objectTypes = _ruleEditManager.ObjectTypes;

            // object types
            this.xObjectTypePerson.IsChecked = ((objectTypes & UIRule.OBJECT_TYPE_PERSON) != 0);
            this.xObjectTypeVehicle.IsChecked = ((objectTypes & UIRule.OBJECT_TYPE_VEHICLE) != 0);
            this.xObjectTypeSuspicious.IsChecked = ((objectTypes & UIRule.OBJECT_TYPE_SUSPICIOUS) != 0);

            // Defaults to the select option. The block below switches to the all option, and
            // disables the single-type boxes, only when the mask equals ALL_OBJECT_TYPES exactly.
            this.xAllObjectTypes.IsChecked = false;
            this.xSelectObjectTypes.IsChecked = true;

            bool objectTypeButtonsEnable = true;
            if (_ruleEditManager.ObjectTypes == UIRule.ALL_OBJECT_TYPES)
            {
                this.xAllObjectTypes.IsChecked = true;
                this.xSelectObjectTypes.IsChecked = false;
                objectTypeButtonsEnable = false;
            }

            this.xObjectTypePerson.IsEnabled = objectTypeButtonsEnable;
            this.xObjectTypeVehicle.IsEnabled = objectTypeButtonsEnable;
            this.xObjectTypeSuspicious.IsEnabled = objectTypeButtonsEnable;

            // activity params
            xRuleObjects.Visibility = Visibility.Collapsed;
            // Every parameter panel is collapsed first, so switching activity never leaves the
            // previous type's panel visible. The switch below shows only the ones the selected
            // type needs.
            xMaxTimePanel.Visibility = Visibility.Collapsed;

            xTooManyGrid.Visibility = Visibility.Collapsed;
            xTooFewGrid.Visibility = Visibility.Collapsed;

            xNoParameters.Visibility = Visibility.Collapsed;

            xObjectRemovedParametersPanel.Visibility = Visibility.Collapsed;

            //Controls for all rules.
            this.xActivityParametersHeader.Visibility = Visibility.Visible;
            this.xSensitivityGrid.Visibility = Visibility.Visible;

            // Resets the label text, which the count activities replace with the number-of-objects
            // text.
            xLimit.Text = UIText.Get("Limit");

            // The group-matching flag is cleared on every sync and set again only in the
            // object-missing case of the switch, so it follows the selected activity type.
            _ruleEditManager.ActivityFlags &= ~UIRule.ACTIVITY_FLAG_VIQBRAIN_GROUP_MATCHING;

            // Detaching keeps this programmatic split of ActivityTime1Sec from being written back
            // and clamped. For example, 125 seconds shows as 2 minutes and 5 seconds.
            xMaxTimeMinutes.ValueChanged -= onMaxTimeMinutesChanged;
            xMaxTimeSeconds.ValueChanged -= onMaxTimeSecondsChanged;
            xMaxTimeMinutes.Value = _ruleEditManager.ActivityTime1Sec / 60;
            xMaxTimeSeconds.Value = _ruleEditManager.ActivityTime1Sec % 60;
            xMaxTimeMinutes.ValueChanged += onMaxTimeMinutesChanged;
            xMaxTimeSeconds.ValueChanged += onMaxTimeSecondsChanged;

            // A type not listed here, such as scene change, leaves all parameter panels collapsed
            // and keeps the sensitivity grid visible.
            switch (SelectedActivityType)
            {
                case Activity.typeOBJECT_PRESENT:
                case Activity.typeDIRECTION_VIOLATED:
                case Activity.typeOBJECT_LOITERING:
                case Activity.typeOBJECT_STOPPED:
                case Activity.typeOBJECT_NOT_PRESENT:
                    xRuleObjects.Visibility = Visibility.Visible;
                    xMaxTimePanel.Visibility = Visibility.Visible;
                    break;
                case Activity.typeTOO_MANY:
                    xRuleObjects.Visibility = Visibility.Visible;
                    xTooManyGrid.Visibility = Visibility.Visible;
                    xMaxTimePanel.Visibility = Visibility.Visible;
                    break;
                case Activity.typeTOO_FEW:
                    xRuleObjects.Visibility = Visibility.Visible;
                    xTooFewGrid.Visibility = Visibility.Visible;
                    xMaxTimePanel.Visibility = Visibility.Visible;
                    break;

                case Activity.typeOBJECTS_ENTER_COUNT:
                case Activity.typeOBJECTS_LEAVE_COUNT:
                case Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE:
                    xRuleObjects.Visibility = Visibility.Visible;
                    xTooManyGrid.Visibility = Visibility.Visible;
                    xLimit.Text = UIText.Get("NumberOfObjects");
                    xMaxTimePanel.Visibility = Visibility.Visible;
                    break;

                case Activity.typeOBJECT_ENTERS:
                case Activity.typeOBJECT_LEAVES:
                case Activity.typeOBJECT_APPEARS:
                case Activity.typeOBJECT_DISAPPEARS:
                case Activity.typeOBJECT_CROSSED:
                    xRuleObjects.Visibility = Visibility.Visible;
                    break;

                // These activities have no tunable parameters, so they show the no-parameters note
                // and also hide the sensitivity grid.
                case Activity.typeSOI_SCHEDULE:
                case Activity.typeALARM:
                case Activity.typeVIDEO_LOST:
                    xNoParameters.Visibility = Visibility.Visible;
                    this.xSensitivityGrid.Visibility = Visibility.Collapsed;
                    break;

                // Object missing uses its own panel for the missing and occluded times instead of
                // the max-time panel.
                case ActivityTypeObjectRemoved:
                case Activity.typeOBJECT_MISSING:
                    xObjectRemovedParametersPanel.Visibility = Visibility.Visible;
                    _ruleEditManager.ActivityFlags |= UIRule.ACTIVITY_FLAG_VIQBRAIN_GROUP_MATCHING;
                    break;
            }

            // Marks the page ready, which lets the sensitivity and object-type handlers write to
            // the manager.
            _isInitialized = true;
        }

        /// <summary>
        /// Returns the localized name of the scene-item kind that a rule of this activity needs:
        /// region, line, object or camera. Any other type gives an empty string.
        /// xActivity_SelectionChanged compares these names to decide whether an activity change
        /// needs a warning or a rule replacement.
        /// </summary>
        private string getRequiredSoiTypeName(int activityType)
        {
            switch (activityType)
            {
                case Activity.typeOBJECT_PRESENT:
                case Activity.typeOBJECT_NOT_PRESENT:
                case Activity.typeOBJECT_APPEARS:
                case Activity.typeOBJECT_DISAPPEARS:
                case Activity.typeOBJECT_ENTERS:
                case Activity.typeOBJECT_LEAVES:
                case Activity.typeOBJECTS_ENTER_COUNT:
                case Activity.typeOBJECTS_LEAVE_COUNT:
                case Activity.typeOBJECT_LOITERING:
                case Activity.typeOBJECT_STOPPED:
                case Activity.typeTOO_MANY:
                case Activity.typeTOO_FEW:
                case Activity.typeDIRECTION_VIOLATED:
                    return UIText.Get("Region");

                case Activity.typeOBJECT_CROSSED:
                case Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE:
                    return UIText.Get("Line");

                case ActivityTypeObjectRemoved:
                case Activity.typeOBJECT_MISSING:
                    return UIText.Get("Object");

                case Activity.typeALARM:
                case Activity.typeVIDEO_LOST:
                case Activity.typeSOI_SCHEDULE:
                case Activity.typeSCENE_CHANGE:
                    return UIText.Get("Camera");
            }

            return "";
        }

        /// <summary>
        /// Builds the list item for one activity type: its localized label sits in a fixed-height
        /// grid and the type is stored as its Tag. The item is appended to xActivities. For types
        /// without a label, ActivityTypeObjectRemoved included, it logs a failure, adds nothing and
        /// returns null.
        /// </summary>
        private ListBoxItem addActivityItem(int activityType)
        {
            string str = null;
            switch (activityType)
            {
                case Activity.typeOBJECT_PRESENT:
                    str = UIText.Get("RuleActivityObjectPresent");
                    break;
                case Activity.typeOBJECT_NOT_PRESENT:
                    str = UIText.Get("RuleActivityObjectNotPresent");
                    break;
                case Activity.typeOBJECT_APPEARS:
                    str = UIText.Get("RuleActivityObjectAppears");
                    break;
                case Activity.typeOBJECT_DISAPPEARS:
                    str = UIText.Get("RuleActivityObjectDisappears");
                    break;
                case Activity.typeOBJECT_ENTERS:
                    str = UIText.Get("RuleActivityObjectEnters");
                    break;
                case Activity.typeOBJECT_LEAVES:
                    str = UIText.Get("RuleActivityObjectLeaves");
                    break;
                case Activity.typeOBJECTS_ENTER_COUNT:
                    str = UIText.Get("RuleActivityObjectsEnterCount");
                    break;
                case Activity.typeOBJECTS_LEAVE_COUNT:
                    str = UIText.Get("RuleActivityObjectsLeaveCount");
                    break;
                case Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE:
                    str = UIText.Get("RuleActivityObjectsCrossCount");
                    break;
                case Activity.typeOBJECT_LOITERING:
                    str = UIText.Get("RuleActivityObjectLoitering");
                    break;
                case Activity.typeOBJECT_STOPPED:
                    str = UIText.Get("RuleActivityObjectStopped");
                    break;
                case Activity.typeOBJECT_CROSSED:
                    str = UIText.Get("RuleActivityObjectCrossed");
                    break;
                case Activity.typeDIRECTION_VIOLATED:
                    str = UIText.Get("RuleActivityDirectionViolated");
                    break;
                case Activity.typeTOO_MANY:
                    str = UIText.Get("RuleActivityTooMany");
                    break;
                case Activity.typeTOO_FEW:
                    str = UIText.Get("RuleActivityTooFew");
                    break;
                case Activity.typeSOI_SCHEDULE:
                    str = UIText.Get("RuleActivityScheduleStarted");
                    break;
                case Activity.typeALARM:
                    str = UIText.Get("RuleActivityAlarmInput");
                    break;
                case Activity.typeOBJECT_MISSING:
                    str = UIText.Get("RuleActivityObjectMissing");
                    break;
                case Activity.typeSCENE_CHANGE:
                    str = UIText.Get("RuleActivitySceneChange");
                    break;
                case Activity.typeVIDEO_LOST:
                    str = UIText.Get("RuleActivityVideoLost");
                    break;
                case ActivityTypeObjectRemoved:
                default:
                    Logger.Fail("Unsupported activity type: " + activityType);
                    return null;
            }

            ListBoxItem lbi = new ListBoxItem();
            lbi.Width = xActivities.Width - 4; // minus scrollbar, otherwise horizontal scrollbar is shown
            lbi.Padding = new Thickness();
            // SelectedActivityType and warnNotToUseObjectPresentRule cast this Tag back to int, so
            // it must stay a boxed int.
            lbi.Tag = activityType;

            Grid grid = new Grid();
            grid.Height = 25;
            grid.Width = lbi.Width;

            TextBlock tb = new TextBlock();
            tb.Text = str;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.Margin = new Thickness(6, 0, 0, 0);
            // The selected and unselected handlers recolor this grid and read its first child as
            // the TextBlock, so the TextBlock must stay at index 0.
            grid.Children.Add(tb);

            lbi.Content = grid;
            lbi.Selected += on_ActivityItemSelected;
            lbi.Unselected += on_ActivityItemUnselected;
            xActivities.Items.Add(lbi);

            return lbi;
        }

        /// <summary>
        /// Walks the edited rules from last to first and collects the cameras that cannot run the
        /// selected activity. Null rules are removed along the way, and walking backward keeps the
        /// remaining indexes valid after RemoveAt. A camera is listed when its parsed firmware
        /// version is below the required one, or when its IsChannel value does not fit the
        /// activity.
        /// </summary>
        private List<UICamera> getCamerasNotSupportingActivity()
        {
            var camerasNotSupportingActivity = new List<UICamera>();
            for (int i = this._ruleEditManager.NumberOfRules - 1; i >= 0; i--)
            {
                var rule = this._ruleEditManager.Rules[i];
                if (rule == null)
                {
                    this._ruleEditManager.Rules.RemoveAt(i);
                    continue;
                }

                var camera = rule.Camera;

                // Baseline requirement is 2.0, or 3.0 for a megapixel camera, and the switch may
                // raise it. For example, a megapixel camera on the enters activity needs 3.1, so
                // one whose firmware parses below 3.1 is listed.
                string requiredFirmwareVersion = "2.0"; // default
                if (camera.IsMegapixel)
                {
                    requiredFirmwareVersion = "3.0";
                }

                // a-priori knowledge about version of firmware needed to support a particular activity
                switch (this.SelectedActivityType)
                {
                    case Activity.typeOBJECT_ENTERS:
                    case Activity.typeOBJECT_LEAVES:
                    case Activity.typeOBJECT_STOPPED:
                    case Activity.typeOBJECT_APPEARS:
                    case Activity.typeOBJECT_DISAPPEARS:
                    case Activity.typeOBJECTS_ENTER_COUNT:
                    case Activity.typeOBJECTS_LEAVE_COUNT:
                    case Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE:
                    case Activity.typeOBJECT_NOT_PRESENT:
                        requiredFirmwareVersion = "2.1";
                        if (camera.IsMegapixel)
                        {
                            requiredFirmwareVersion = "3.1";
                        }
                        break;
                    // Loitering keeps the megapixel baseline and needs 2.1 for other cameras.
                    case Activity.typeOBJECT_LOITERING:
                        if (!camera.IsMegapixel)
                        {
                            requiredFirmwareVersion = "2.1";
                        }
                        break;

                    // Object-missing activities list cameras whose IsChannel is true. Video lost,
                    // below, lists cameras whose IsChannel is false.
                    case ActivityTypeObjectRemoved:
                    case Activity.typeOBJECT_MISSING:

                        if (camera.IsChannel)
                        {
                            camerasNotSupportingActivity.Add(camera);
                        }
                        break;

                    case Activity.typeVIDEO_LOST:

                        if (!camera.IsChannel)
                        {
                            camerasNotSupportingActivity.Add(camera);
                        }
                        break;
                }

                // This firmware check runs for every type, after the switch's own checks.
                if (MiscUtils.ParseEssentialVersion(camera.FirmwareVersion) < MiscUtils.ParseEssentialVersion(requiredFirmwareVersion))
                {
                    camerasNotSupportingActivity.Add(camera);
                }
            }

            return camerasNotSupportingActivity;
        }

        /// <summary>
        /// Runs shortly after the object-present item is selected and asks the user to confirm. On
        /// any answer other than Yes, that item is deselected and the too-many item is selected
        /// instead, which starts a new selection change.
        /// </summary>
        private void warnNotToUseObjectPresentRule(ListBoxItem oldLbi)
        {
            MessageBoxResult result = CyvitixMessageBox.ShowWarningQuestion("WarnNotToUseObjectPresentRule");
            if (result != MessageBoxResult.Yes)
            {
                oldLbi.IsSelected = false;
                foreach (ListBoxItem item in xActivities.Items)
                {
                    if (item.Tag != null && (int)item.Tag == Activity.typeTOO_MANY)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Main handler for a change in the activity list. It compares the new type with the
        /// manager's current one and may warn about unsupported cameras or a change of scene-item
        /// kind. It may then clear the rules or replace them with full-field regions. Finally it
        /// installs a new ServerActivity with per-type defaults on every rule and refreshes the
        /// page. Events while the page is hidden are ignored, and UpdateControls resyncs the list
        /// from the manager when it becomes visible.
        /// </summary>
        private void xActivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                return;
            }

            // activity
            int oldActivityType = 0;
            // The manager's Activity is read only when rules exist; otherwise the previous type
            // stays 0.
            if (_ruleEditManager.Rules != null && _ruleEditManager.NumberOfRules != 0 && _ruleEditManager.Activity != null)
            {
                oldActivityType = _ruleEditManager.Activity.type;
            }

            int selectedIndex = xActivities.SelectedIndex;

            List<UISoi> newSoisToCreate = new List<UISoi>();
            bool displaySensLevelWarning = false;
            string warningMessage = "";

            if (selectedIndex >= 0)
            {
                // Warnings are considered only when the type really changes and there are rules to
                // affect.
                if (SelectedActivityType != oldActivityType)
                {
                    if (_ruleEditManager.NumberOfRules > 0)
                    {
                        var camerasNotSupingActivity = getCamerasNotSupportingActivity();
                        if (camerasNotSupingActivity.Count > 0)
                        {
                            // Unsupported cameras take priority. Their names go into the question,
                            // and the scene-kind comparison below is skipped.
                            string serverNames = UICamera.GetIncompleteStringOfCameraNames(camerasNotSupingActivity);

                            warningMessage = string.Format(UIText.Get("DoYouWantSetUnsupportedRuleActivityQuestion"), serverNames);
                        }
                        else
                        {
                            // With no previous activity there is nothing to become incompatible,
                            // so no question is asked.
                            if (oldActivityType != 0)
                            {
                                // newSoiName holds the kind needed by the old type and oldSoiName
                                // the kind needed by the new type. The question receives the new
                                // type's kind first.
                                string newSoiName = getRequiredSoiTypeName(oldActivityType);
                                string oldSoiName = getRequiredSoiTypeName(this.SelectedActivityType);

                                // Nothing happens when both types need the same kind or the new
                                // type needs none. For example, switching from enters to crossed
                                // compares region with line and asks.
                                if (newSoiName != oldSoiName && oldSoiName != "")
                                {
                                    // When the new type needs the camera itself, no question is
                                    // asked. Instead every rule is removed, and one full-field
                                    // region per camera is queued.
                                    if (oldSoiName != UIText.Get("Camera"))
                                    {
                                        warningMessage = string.Format(UIText.Get("DoYouWantChangeRuleActivityQuestion"), oldSoiName, newSoiName);
                                    }
                                    else
                                    {
                                        // don't warn, but delete all rules. 

                                        List<UICamera> appliedCams = new List<UICamera>();
                                        // Walks backward so removals do not shift indexes not yet
                                        // visited. Rules with no camera, or with a camera already
                                        // handled, are dropped without a region, so each camera
                                        // yields at most one.
                                        for (int i = this._ruleEditManager.NumberOfRules - 1; i >= 0; i--)
                                        {
                                            var rule = this._ruleEditManager.Rules[i];
                                            if (rule == null)
                                            {
                                                this._ruleEditManager.Rules.RemoveAt(i);
                                                continue;
                                            }

                                            var camera = rule.Camera;
                                            if (camera == null || appliedCams.Contains(camera))
                                            {
                                                this._ruleEditManager.Rules.Remove(rule);
                                                continue;
                                            }

                                            appliedCams.Add(camera);

                                            // A region that was found or created is queued and
                                            // raised through AddSoisRequest after UpdateControls,
                                            // once the rules are gone.
                                            UIRoi roi = camera.FindOrCreateFullFieldOfView();
                                            if (roi != null)
                                            {
                                                newSoisToCreate.Add(roi);
                                            }

                                            this._ruleEditManager.Rules.Remove(rule);
                                        }

                                        // Called once after all the removals, so the manager
                                        // updates after its rule list changed.
                                        this._ruleEditManager.UpdateAfterSoiModeChange();
                                    }
                                }
                            }
                        }

                        // Any warning needs the user's agreement to go on.
                        if (warningMessage != "")
                        {
                            MessageBoxResult result = CyvitixMessageBox.ShowQuestionText(warningMessage);
                            // On No, the list goes back to the old type. That reselect raises
                            // another selection change, which finds no type change and only
                            // refreshes the controls.
                            if (result == MessageBoxResult.No)
                            {
                                SelectedActivityType = oldActivityType;
                                return;
                            }

                            // Suppresses the activity resync in UpdateControls while the rules are
                            // cleared and the selection is restored.
                            _ignoreActivityWhenUpdatingControls = true;

                            int selectedActivityType = SelectedActivityType; // save it, as Fire may change it if cameras cover more than one SOI type. don't know if all SOIs are of same type yet
                            EventsHelper.Fire(EventClearRulesRequest);

                            SelectedActivityType = selectedActivityType;
                            // Later causes a second UpdateControls and the request to switch to
                            // the cameras page.
                            displaySensLevelWarning = true;

                            _ignoreActivityWhenUpdatingControls = false;
                        }
                    }
                }

                // A new activity is built only when the manager has none or has a different type,
                // so reselecting the same type keeps the edited parameters.
                if (_ruleEditManager.Activity == null || _ruleEditManager.Activity.type != SelectedActivityType)
                {

                    // Sensitivity is reset only when an activity already existed; the first
                    // activity chosen keeps the manager's sensitivity and object types.
                    if(_ruleEditManager.Activity != null)
                    {
                        //Set the default level for all activities
                        _ruleEditManager.Sensitivity = 8;


                        // Scene change starts at sensitivity 5 instead of 8.
                        if (SelectedActivityType == Activity.typeSCENE_CHANGE)
                        {
                            _ruleEditManager.Sensitivity = 5;
                        }
                        // Schedule, alarm, scene change and video lost count as having no
                        // sensitivity level. Going from one of them to a type that has one also
                        // resets the object types to person plus vehicle.
                        bool oldHasSensLevel = true;
                        if((oldActivityType == Activity.typeSOI_SCHEDULE) || (oldActivityType == Activity.typeALARM) || (oldActivityType == Activity.typeSCENE_CHANGE) || (oldActivityType == Activity.typeVIDEO_LOST))
                        {
                            oldHasSensLevel = false;
                        }
                        bool newHasSensLevel = true;
                        if ((SelectedActivityType == Activity.typeSOI_SCHEDULE) || (SelectedActivityType == Activity.typeALARM) || (SelectedActivityType == Activity.typeSCENE_CHANGE) || (SelectedActivityType == Activity.typeVIDEO_LOST))
                        {
                            newHasSensLevel = false;
                        }

                        if ((!oldHasSensLevel) && (oldHasSensLevel != newHasSensLevel))
                        {
                            _ruleEditManager.ObjectTypes = UIRule.OBJECT_TYPE_PERSON + UIRule.OBJECT_TYPE_VEHICLE;
                            _ruleEditManager.Sensitivity = 8;
                        }
                    }

                    // Fresh activity with per-type defaults. Fields not set in the switch keep
                    // ServerActivity's own initial values. For example, too few gets time1Sec 20
                    // and limit 2.
                    ServerActivity activity = new ServerActivity();
                    activity.type = SelectedActivityType;

                    // set up default values for activity params

                    switch (activity.type)
                    {
                        case Activity.typeOBJECT_PRESENT:
                            activity.time1Sec = 0;
                            break;
                        case Activity.typeOBJECT_NOT_PRESENT:
                            activity.time1Sec = 2;
                            break;
                        case Activity.typeDIRECTION_VIOLATED:
                            activity.time1Sec = 2;
                            break;
                        case Activity.typeOBJECT_LOITERING:
                            activity.time1Sec = 5;
                            break;
                        case Activity.typeOBJECT_STOPPED:
                            activity.time1Sec = 10;
                            break;
                        case Activity.typeTOO_MANY:
                            activity.time1Sec = 0;
                            break;
                        case Activity.typeTOO_FEW:
                            activity.time1Sec = 20;
                            activity.limit = 2;
                            break;
                        case Activity.typeOBJECTS_ENTER_COUNT:
                            activity.time1Sec = 10;
                            activity.limit = 2;
                            break;
                        case Activity.typeOBJECTS_LEAVE_COUNT:
                            activity.time1Sec = 10;
                            activity.limit = 2;
                            break;
                        case Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE:
                            activity.time1Sec = 10;
                            activity.limit = 2;
                            break;
                        // Object missing also gets time2Sec, which the object-removed panel shows
                        // as the occlusion time. It also gets the group-matching flag, which
                        // UpdateControls keeps set for this type.
                        case Activity.typeOBJECT_MISSING:
                            activity.time1Sec = 10;
                            activity.time2Sec = 10;
                            activity.flags = UIRule.ACTIVITY_FLAG_VIQBRAIN_GROUP_MATCHING;
                            break;
                    }

                    // This one ServerActivity object is also assigned to every rule below.
                    _ruleEditManager.Activity = activity;

                    // Maximum alarm duration in seconds: Int32.MaxValue for schedule, 300 for
                    // alarm, scene change and object missing, and 3600 for every other type.
                    if (SelectedActivityType == Activity.typeSOI_SCHEDULE)
                    {
                        _ruleEditManager.MaxAlarmDurationSec = Int32.MaxValue;
                    }
                    else if ((SelectedActivityType == Activity.typeALARM) || (SelectedActivityType == Activity.typeSCENE_CHANGE) || (SelectedActivityType == Activity.typeOBJECT_MISSING))
                    {
                        _ruleEditManager.MaxAlarmDurationSec = 300;
                    }
                    else
                    {
                        _ruleEditManager.MaxAlarmDurationSec = 3600;
                    }

                    if (_ruleEditManager.Rules != null)
                    {
                        // All rules end up sharing the same ServerActivity object.
                        foreach (UIRule rule in _ruleEditManager.Rules)
                        {
                            rule.Activity = activity;
                        }
                    }
                }
            }
            else
            {
                // No selection clears the manager's activity.
                _ruleEditManager.Activity = null;
            }

            // The controls are refreshed before any of the events below is raised.
            UpdateControls();

            if (_ruleEditManager.Activity != null)
            {
                EventsHelper.Fire(this.ActivitySelected);
            }

            if (newSoisToCreate.Count > 0)
            {
                EventsHelper.Fire(this.AddSoisRequest, newSoisToCreate);
            }

            // For a schedule activity, action types 1 and 256 are removed from the user-known set.
            // The remaining types are then disabled on the manager, and the two removed ones are
            // left as they were.
            if (_ruleEditManager.Activity != null && _ruleEditManager.Activity.type == Activity.typeSOI_SCHEDULE)
            {
                int naTypes = UIRule.GetUserKnownActionTypes();
                UIRule.RemoveActionType(ref naTypes, 1);
                UIRule.RemoveActionType(ref naTypes, 256);
                _ruleEditManager.SetActionTypeEnabled(naTypes, false);
            }

            // Second refresh after the events, because their listeners may have changed the rules.
            if (displaySensLevelWarning)
            {
                UpdateControls();
                EventsHelper.Fire(this.EventSwitchToCamerasPageRequested);
            }

            // Keeps the selected item in view after the list may have been repopulated or
            // scrolled.
            if (xActivities.SelectedItem != null)
            {
                xActivities.ScrollIntoView(xActivities.SelectedItem);
            }
        }

        /// <summary>
        /// Note: assumes that SelectedActivityType is set in advance
        /// </summary>
        private UISoi getUnusedDefaultSoi(UICamera camera, SoiMode soiMode)
        {
            // Collects the camera's lines for crossing activities, or its regions otherwise, and
            // drops those already used by any of its rules. It returns the first remaining one
            // that equals the default shape. Failing that, it creates a default line or a
            // full-frame region through the data manager and returns it if it received a valid ID,
            // or null otherwise.
            List<UIRule> rules = _dm.FindRulesForCamera(camera);

            List<UISoi> soisToCheck = new List<UISoi>();

            if (SelectedActivityType == Activity.typeOBJECT_CROSSED || SelectedActivityType == Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE)
            {
                foreach (UISoi soi in camera.Lois)
                {
                    soisToCheck.Add(soi);
                }
            }
            else
            {
                foreach (UISoi soi in camera.Rois)
                {
                    soisToCheck.Add(soi);
                }
            }

            if (rules != null)
            {
                foreach (UIRule rule in rules)
                {
                    UISoi soi;

                    if (rule.SoiId != null)
                    {
                        soi = _dm.FindSoi(rule.SoiId);
                        // List.Remove with a soi not in the list, or null, leaves the list
                        // unchanged.
                        soisToCheck.Remove(soi);
                    }
                }
            }

            // Only unused items are checked against the default shape, so a default item already
            // bound to a rule is never returned.
            if (soisToCheck.Count > 0)
            {
                foreach (UISoi soi in soisToCheck)
                {
                    if (soi.IsEqualToDefault())
                    {
                        return soi;
                    }
                }
            }

            // error receives the data manager's result and is not read here; success is judged
            // only by a valid ID on the new item.
            CyvitixError error;

            if (SelectedActivityType == Activity.typeOBJECT_CROSSED || SelectedActivityType == Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE)
            {
                UILoi loi = new UILoi();
                loi.Name = camera.MakeUniqueSoiName(null, SoiMode.LOI);
                loi.CameraID = camera.ID;

                // The default line is built from the camera's resolution, and ConvertToRaw is
                // applied before the line is saved.
                var defaultLine = SOIDraw.GetDefaultLineInCameraCoordinates(camera.ResolutionWidth, camera.ResolutionHeight);
                loi.Point1 = defaultLine[0];
                loi.Point2 = defaultLine[1];
                loi.ConvertToRaw();

                _dm.AddLoi(camera, loi, out error);

                if (loi.ID != null && loi.ID.IsValid())
                {
                    return loi;
                }
            }
            else
            {
                UIRoi roi = new UIRoi();
                roi.Name = camera.MakeUniqueSoiName(null, SoiMode.ROI);
                roi.CameraID = camera.ID;

                // The polygon covers the full default region in the camera's resolution.
                roi.Polygon = SOIDraw.GetFullDefaultROIInCameraCoordinates(camera.ResolutionWidth, camera.ResolutionHeight);

                _dm.AddRoi(camera, roi, out error);

                if (roi.ID != null && roi.ID.IsValid())
                {
                    return roi;
                }
            }

            return null;
        }

        #endregion
        /// <summary>
        /// Refreshes the controls each time the page becomes visible, since
        /// xActivity_SelectionChanged ignores events while the page is hidden.
        /// </summary>
        private void xActivities_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                UpdateControls();
                if (xActivities.SelectedItem != null)
                {
                    xActivities.ScrollIntoView(xActivities.SelectedItem);
                }
            }
        }

        // Object present time

        private void onMaxTimeMinutesChanged(NumericUpDown sender, int newValue)
        {
            Logger.Assert(sender == xMaxTimeMinutes);
            // Changes arriving while the page is not loaded are ignored and not written to the
            // manager.
            if (!IsLoaded)
            {
                //Ignore the event if the control was programatically loaded
                return;
            }
            // Keeps the seconds part of the stored time and replaces the minutes. For example,
            // stored 125 with minutes set to 3 gives 180 + 5 = 185, which validateMaxTime then
            // clamps and redisplays.
            var seconds = xMaxTimeMinutes.Value * 60 + _ruleEditManager.ActivityTime1Sec % 60;
            _ruleEditManager.ActivityTime1Sec = validateMaxTime(seconds);
        }

        private void onMaxTimeSecondsChanged(NumericUpDown sender, int newValue)
        {
            Logger.Assert(sender == xMaxTimeSeconds);

            if (!IsLoaded)
            {
                //Ignore the event if the control was programatically loaded
                return;
            }
            
            // Keeps the whole minutes of the stored time and replaces the seconds. For example,
            // stored 125 with seconds set to 40 gives 120 + 40 = 160.
            var seconds = 60 * (_ruleEditManager.ActivityTime1Sec / 60) + xMaxTimeSeconds.Value;
            _ruleEditManager.ActivityTime1Sec = validateMaxTime(seconds);
        }

        /// <summary>
        /// Clamps to the current bounds, upper bound first and then lower, so the lower bound wins
        /// if they cross. The result is redisplayed as minutes and seconds. For example, 1900 with
        /// an 1800 maximum becomes 1800, shown as 30 minutes and 0 seconds.
        /// </summary>
        private int validateMaxTime(int timeInSeconds)
        {
            timeInSeconds = Math.Min(_maxTimeSecondsMax, timeInSeconds);
            timeInSeconds = Math.Max(_maxTimeSecondsMin, timeInSeconds);

            xMaxTimeMinutes.Value = timeInSeconds / 60;
            xMaxTimeSeconds.Value = timeInSeconds % 60;

            return timeInSeconds;
        }

        #region Object Removed
        /// <summary>
        /// Stores the missing time as the new minutes plus the seconds part of the stored
        /// ActivityTime1Sec. No clamping is applied, unlike the max-time handlers.
        /// </summary>
        private void xObjectMissingMinutes_ValueChanged(NumericUpDown sender, int newValue)
        {
            if (this.IsLoaded)
            {
                int timeInMinutesToSet = this.xObjectMissingMinutes.Value * 60 + this._ruleEditManager.ActivityTime1Sec % 60;
                this._ruleEditManager.ActivityTime1Sec = timeInMinutesToSet;
            }
        }

        /// <summary>
        /// Stores the missing time as the whole minutes of the stored ActivityTime1Sec plus the new
        /// seconds.
        /// </summary>
        private void xObjectMissingSeconds_ValueChanged(NumericUpDown sender, int newValue)
        {
            if (this.IsLoaded)
            {
                int timeInSecondsToSet = 60 * (this._ruleEditManager.ActivityTime1Sec / 60) + this.xObjectMissingSeconds.Value;
                this._ruleEditManager.ActivityTime1Sec = timeInSecondsToSet;
            }
        }

        /// <summary>
        /// The occlusion-time handlers do the same split on ActivityTime2Sec. For example, stored
        /// 70 with minutes set to 2 gives 120 + 10 = 130.
        /// </summary>
        private void xObjectOccludedMinutes_ValueChanged(NumericUpDown sender, int newValue)
        {
            if (this.IsLoaded)
            {
                int timeInSecondsToSet = this.xObjectOccludedMinutes.Value * 60
                    + this._ruleEditManager.ActivityTime2Sec % 60;

                this._ruleEditManager.ActivityTime2Sec = timeInSecondsToSet;
            }
        }

        private void xObjectOccludedSeconds_ValueChanged(NumericUpDown sender, int newValue)
        {
            if (this.IsLoaded)
            {
                int timeInSecondsToSet = 60 * (this._ruleEditManager.ActivityTime2Sec / 60)
                    + this.xObjectOccludedSeconds.Value;

                this._ruleEditManager.ActivityTime2Sec = timeInSecondsToSet;
            }
        }
        #endregion

        /// <summary>
        /// Configures the max-time inputs for the current activity when the panel becomes visible:
        /// the label, the clamp bounds, whether minutes are shown, and then the current value. It
        /// relies on UpdateControls showing this panel only for types handled in the switch; any
        /// other type reaches Logger.Fail.
        /// </summary>
        private void xMaxTimePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!xMaxTimePanel.IsVisible)
            {
                return;
            }

            // Defaults before the switch: 0 to 3600 seconds in total, at most 60 minutes, and
            // seconds from 0 to 59.
            _maxTimeSecondsMax = 3600;
            _maxTimeSecondsMin = 0;

            Logger.Assert(_ruleEditManager.Activity != null && _ruleEditManager.ActivityTypeCommon);
            xMaxTimeMinutes.Max = 60;
            xMaxTimeSeconds.Max = 59;
            xMaxTimeSeconds.Min = 0;

            switch (_ruleEditManager.Activity.type)
            {
                case Activity.typeOBJECT_PRESENT:
                case Activity.typeOBJECT_LOITERING:
                    xMaxTimeDescription.Content = UIText.Get("MinTimeBeforeTriggeringLabelText");
                    _maxTimeSecondsMax = 1800;
                    xMinutesPanel.Visibility = Visibility.Visible;
                    break;
                case Activity.typeOBJECT_NOT_PRESENT:
                    xMaxTimeDescription.Content = UIText.Get("MinTimeBeforeTriggeringLabelText");
                    _maxTimeSecondsMax = 3600;
                    _maxTimeSecondsMin = 1;
                    xMinutesPanel.Visibility = Visibility.Visible;
                    break;
                case Activity.typeOBJECT_STOPPED:
                    xMaxTimeDescription.Content = UIText.Get("MinTimeBeforeTriggeringLabelText");
                    _maxTimeSecondsMax = 900;
                    _maxTimeSecondsMin = 2;
                    xMinutesPanel.Visibility = Visibility.Visible;
                    break;
                // Too many and too few hide the minutes and allow up to 60 seconds in total.
                case Activity.typeTOO_MANY:
                case Activity.typeTOO_FEW:
                    xMaxTimeDescription.Content = UIText.Get("MinTimeBeforeTriggeringLabelText");
                    xMinutesPanel.Visibility = Visibility.Collapsed;
                    _maxTimeSecondsMax = 60;
                    xMaxTimePanel.Enable(true);
                    break;
                // Direction violation hides the minutes and caps the seconds input at 15, while
                // the clamp bounds stay at 0 to 3600.
                case Activity.typeDIRECTION_VIOLATED:
                    xMaxTimeDescription.Content = UIText.Get("MinDirectionViolationTimeLabelText");
                    xMinutesPanel.Visibility = Visibility.Collapsed;
                    xMaxTimeMinutes.Max = 0;
                    xMaxTimeSeconds.Max = 15;
                    xMaxTimePanel.Enable(true);
                    break;
                case Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE:
                case Activity.typeOBJECTS_ENTER_COUNT:
                case Activity.typeOBJECTS_LEAVE_COUNT:
                    xMaxTimeDescription.Content = UIText.Get("ActivityOccursWithinTimeSpanLabelText");
                    _maxTimeSecondsMax = 900;
                    _maxTimeSecondsMin = 1;
                    xMinutesPanel.Visibility = Visibility.Visible;
                    break;
                default:
                    Logger.Fail();
                    break;
            }

            // A negative stored time blanks both inputs. With minutes hidden, the whole time goes
            // into the seconds input, so 20 seconds shows as 20 rather than 0 and 20.
            if (_ruleEditManager.ActivityTime1Sec < 0)
            {
                xMaxTimeMinutes.SetTextEmpty();
                xMaxTimeSeconds.SetTextEmpty();
            }
            else
            {
                if (this.xMinutesPanel.Visibility == Visibility.Visible)
                {
                    xMaxTimeMinutes.Value = _ruleEditManager.ActivityTime1Sec / 60;
                    xMaxTimeSeconds.Value = _ruleEditManager.ActivityTime1Sec % 60;
                }
                else
                {
                    xMaxTimeSeconds.Value = _ruleEditManager.ActivityTime1Sec;
                }
            }
        }

        /// <summary>
        /// Loads the shared limit into xExactAmount when the grid appears, for too many and for the
        /// count activities that reuse this grid.
        /// </summary>
        private void xTooManyGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!xTooManyGrid.IsVisible)
            {
                return;
            }

            Logger.Assert(_ruleEditManager.ActivityTypeCommon);
            Logger.Assert(_ruleEditManager.Activity.type == Activity.typeTOO_MANY
                || _ruleEditManager.Activity.type == Activity.typeOBJECTS_ENTER_COUNT
                || _ruleEditManager.Activity.type == Activity.typeOBJECTS_LEAVE_COUNT
                || _ruleEditManager.Activity.type == Activity.typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE);

            xExactAmount.Value = _ruleEditManager.ActivityLimit;
        }

        /// <summary>
        /// Loads the object-missing panel when it appears: the occlusion check box state, then each
        /// time split into minutes and seconds, or blanked when negative.
        /// </summary>
        private void xObjectRemovedParametersPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!xObjectRemovedParametersPanel.IsVisible)
            {
                return;
            }

            Logger.Assert(_ruleEditManager.ActivityTypeCommon);
            Logger.Assert(_ruleEditManager.Activity.type == Activity.typeOBJECT_MISSING);


            // Left indeterminate unless every rule has the same flags; then it shows the
            // ignore-occlusion bit.
            this.xMonitoredObjectOccluded.IsChecked = null;
            if (_ruleEditManager.ActivityFlagsCommon)
            {
                this.xMonitoredObjectOccluded.IsChecked = (_ruleEditManager.ActivityFlags & UIRule.ACTIVITY_FLAG_IGNORE_OCCLUSION_PERIOD) != 0;
            }

            // For example, a stored ActivityTime1Sec of 10 shows as 0 minutes and 10 seconds.
            if (_ruleEditManager.ActivityTime1Sec < 0)
            {
                this.xObjectMissingMinutes.SetTextEmpty();
                this.xObjectMissingSeconds.SetTextEmpty();
            }

            else
            {
                this.xObjectMissingMinutes.Value = _ruleEditManager.ActivityTime1Sec / 60;
                this.xObjectMissingSeconds.Value = _ruleEditManager.ActivityTime1Sec % 60;
            }


            if (_ruleEditManager.ActivityTime2Sec < 0)
            {
                this.xObjectOccludedMinutes.SetTextEmpty();
                this.xObjectOccludedSeconds.SetTextEmpty();
            }

            else
            {
                this.xObjectOccludedMinutes.Value = _ruleEditManager.ActivityTime2Sec / 60;
                this.xObjectOccludedSeconds.Value = _ruleEditManager.ActivityTime2Sec % 60;
            }
        }

        /// <summary>
        /// Loads the shared limit into xAmount when the too-few grid appears.
        /// </summary>
        private void xTooFewGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!xTooFewGrid.IsVisible)
            {
                return;
            }

            Logger.Assert(_ruleEditManager.ActivityTypeCommon);
            Logger.Assert(_ruleEditManager.Activity.type == Activity.typeTOO_FEW);

            xAmount.Value = _ruleEditManager.ActivityLimit;
        }

        /// <summary>
        /// Shared by xAmount and xExactAmount. The new value is stored directly without clamping,
        /// and only once the page is loaded.
        /// </summary>
        private void onActivityLimitChanged(NumericUpDown sender, int newValue)
        {
            if (IsLoaded)
            {
                _ruleEditManager.ActivityLimit = newValue;
            }
        }

        /// <summary>
        /// Handles only the exact-amount radio button. When it is checked, the exact amount is
        /// copied into the limit and ActivityLimitDensity is set to -1. The null check guards the
        /// named button.
        /// </summary>
        private void onRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            if (xExceedsExactAmount != null && xExceedsExactAmount.IsChecked == true)
            {
                _ruleEditManager.ActivityLimit = xExactAmount.Value;
                _ruleEditManager.ActivityLimitDensity = -1;
            }
            
        }
        /// <summary>
        /// Ignored until UpdateControls first completes, so the value set in the RuleEditManager
        /// setter is not written back. The slider's double value is truncated to an int.
        /// </summary>
        private void RuleSensitivityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isInitialized)
            {
                this._ruleEditManager.Sensitivity = (int)this.xSensitivity.Value;
            }
        }

        /// <summary>
        /// Stores ALL_OBJECT_TYPES; UpdateControls then checks the boxes from the mask bits and
        /// disables them.
        /// </summary>
        private void OnAllTypesSelected(Object seneder, RoutedEventArgs e)
        {
            if (!_isInitialized)
            {
                return;
            }

            _ruleEditManager.ObjectTypes = UIRule.ALL_OBJECT_TYPES;
            UpdateControls();
        }

        /// <summary>
        /// Rebuilds the mask from the three check boxes. An empty mask is refused, and the boxes
        /// are reset from the manager's mask so that at least one type stays selected. The boxes
        /// end up enabled, as in the select mode.
        /// </summary>
        private void OnObjectTypeSelected(Object seneder, RoutedEventArgs e)
        {
            if (!_isInitialized)
            {
                return;
            }

            int objectTypes = 0;

            if (this.xObjectTypePerson.IsChecked == true)
            {
                objectTypes |= UIRule.OBJECT_TYPE_PERSON;
            }
       
            if (this.xObjectTypeVehicle.IsChecked == true)
            {
                objectTypes |= UIRule.OBJECT_TYPE_VEHICLE;
            }
     
            if (this.xObjectTypeSuspicious.IsChecked == true)
            {
                objectTypes |= UIRule.OBJECT_TYPE_SUSPICIOUS;
            }
         

            // For example, person and vehicle checked give OBJECT_TYPE_PERSON |
            // OBJECT_TYPE_VEHICLE. Unchecking the last box gives 0, which restores the previous
            // boxes.
            if (objectTypes != 0)
            {
                _ruleEditManager.ObjectTypes = objectTypes;
            }
            else
            {
                // restore
                objectTypes = _ruleEditManager.ObjectTypes;

                this.xObjectTypePerson.IsChecked = ((objectTypes & UIRule.OBJECT_TYPE_PERSON) != 0);
                this.xObjectTypeVehicle.IsChecked = ((objectTypes & UIRule.OBJECT_TYPE_VEHICLE) != 0);
                this.xObjectTypeSuspicious.IsChecked = ((objectTypes & UIRule.OBJECT_TYPE_SUSPICIOUS) != 0);
            }

            this.xObjectTypePerson.IsEnabled = true;
            this.xObjectTypeVehicle.IsEnabled = true;
            this.xObjectTypeSuspicious.IsEnabled = true;
        }

        /// <summary>
        /// Each per-type click rebuilds the mask from all three boxes, so the sender and arguments
        /// are not passed on.
        /// </summary>
        private void OnPersonObjectClick(object sender, RoutedEventArgs e)
        {
            OnObjectTypeSelected(null, null);
        }

        private void OnVehicleObjectClick(object sender, RoutedEventArgs e)
        {
            OnObjectTypeSelected(null, null);
        }

        private void OnSuspiciousObjectClick(object sender, RoutedEventArgs e)
        {
            OnObjectTypeSelected(null, null);
        }

        /// <summary>
        /// Checking the box sets the ignore-occlusion flag. Unchecking clears it, unless no flag
        /// apart from group matching is set; in that case the box is checked again and the flags
        /// stay unchanged.
        /// </summary>
        private void onMonitoredObjectOccludedClicked(object sender, RoutedEventArgs e)
        {
            if (this.xMonitoredObjectOccluded.IsChecked == true)
            {
                this._ruleEditManager.ActivityFlags |= UIRule.ACTIVITY_FLAG_IGNORE_OCCLUSION_PERIOD;
            }
            else if ((this._ruleEditManager.ActivityFlags & ~UIRule.ACTIVITY_FLAG_VIQBRAIN_GROUP_MATCHING) == 0)
            {
                this.xMonitoredObjectOccluded.IsChecked = true;
            }
            else
            {
                this._ruleEditManager.ActivityFlags &= ~UIRule.ACTIVITY_FLAG_IGNORE_OCCLUSION_PERIOD;
            }
        }

        #region Private

        /// <summary>
        /// Highlights the selected item's grid and text and logs the item's type. For object
        /// present it also schedules warnNotToUseObjectPresentRule.
        /// </summary>
        private void on_ActivityItemSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = (sender as ListBoxItem);
            if ((sender as ListBoxItem) != null)
            {
                _log.WriteAction("on_ActivityItemSelected: {0}", (lbi.Tag == null) ? "" : ((int)lbi.Tag).ToString());

                // warn not to use object present rule
                if (lbi.Tag != null && (int)lbi.Tag == Activity.typeOBJECT_PRESENT)
                {
                    // hopefully this will delay until after the others are deselected, invalidated, etc
                    // (need a meaningful selected index)

                    int delayMilliseconds = 100;
                    MiscUtils.DoAfterMilliseconds(delayMilliseconds, () =>
                    {
                        warnNotToUseObjectPresentRule(lbi);
                    });
                }

                Grid grid = lbi.Content as Grid;
                if (grid != null)
                {
                    grid.Background = MiscUtils.OurHighlightBrush;
                    // Assumes the first child is the TextBlock that addActivityItem added.
                    TextBlock tb = grid.Children[0] as TextBlock;
                    tb.Foreground = new SolidColorBrush(Colors.White);
                }
            }
        }

        /// <summary>
        /// Undoes the selection highlight with a transparent background and black text, and logs
        /// the item's type.
        /// </summary>
        private void on_ActivityItemUnselected(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = (sender as ListBoxItem);
            if ((sender as ListBoxItem) != null)
            {
                _log.WriteAction("on_ActivityItemUnselected: {0}", (lbi.Tag == null) ? "" : ((int)lbi.Tag).ToString());
                Grid grid = lbi.Content as Grid;
                if (grid != null)
                {
                    grid.Background = new SolidColorBrush(Colors.Transparent);
                    TextBlock tb = grid.Children[0] as TextBlock;
                    tb.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
        }
        #endregion
    }
}
