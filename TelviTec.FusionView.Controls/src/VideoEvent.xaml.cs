/*
 * Search-criteria panel for video events that sends the user's choices to the SearchManager
 * singleton. It also enables or disables its controls according to which criteria the current
 * search allows. The manager and its criteria are captured on the first Loaded only. Before that,
 * the handlers that need the manager return early. While a search is in progress every control is
 * disabled, and when it ends updateControls enables them again according to the criteria. When the
 * manager removes the alarm-input or scene-change criterion, the matching don't-care option is
 * checked so the panel agrees with it.
 */
using System.Windows.Controls;
using System.Windows;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    public partial class VideoEvent
    {
        /// <summary>
        /// Guards UserControl_Loaded so the manager is captured and its events are subscribed once,
        /// even though WPF raises Loaded each time the control enters the visual tree.
        /// </summary>
        private bool _loaded = false;
        private SearchManager _searchMgr;
        private UISearchCriteria _searchCriteria;
        /// <summary>
        /// Set from the rule selector's index when the user picks a rule.
        /// </summary>
        private int _rule = 0;

        public VideoEvent()
        {
            InitializeComponent();
            Activity.ActivityComboBox.SelectionChanged += 
                new SelectionChangedEventHandler(on_ActivityComboBoxSelectionChanged);
        }

        private void updateControls()
        {
            // A rule can only be chosen for Basic searches, and only when the criteria are not
            // using an activity instead.
            RuleSelector.IsEnabled = (_searchMgr.CriteriaType == SearchType.Basic) && !_searchCriteria.UseActivity;
            AckDelay.IsEnabled = _searchCriteria.IsAllowed(SearchCriteria.AcknowledgeDelay);
            Activity.IsEnabled = _searchCriteria.IsAllowed(SearchCriteria.Activity);
            Misc.Enable(PersonOrObjectSelector, _searchCriteria.IsAllowed(SearchCriteria.Objects));
            DwellTime.IsEnabled = _searchCriteria.IsAllowed(SearchCriteria.DwellTime);
            // These two checks read the manager's current criteria rather than _searchCriteria,
            // which was captured at load.
            Misc.Enable(xAlarmInputGroup, _searchMgr.CurrentSearchCriteria.IsAllowed(SearchCriteria.AlarmInput));
            Misc.Enable(xSceneChange, _searchMgr.CurrentSearchCriteria.IsAllowed(SearchCriteria.SceneChange));
        }

        //***********************************************************
        // Disable all our controls
        //***********************************************************
        private void disableControls()
        {
            // Called while a search runs; updateControls later restores each control from the
            // criteria.
            RuleSelector.IsEnabled = false;
            AckDelay.IsEnabled = false;
            Activity.IsEnabled = false;
            if (PersonOrObjectSelector.IsHitTestVisible)    // don't want to turn it off the first time
                Misc.Enable( PersonOrObjectSelector, false);
            DwellTime.IsEnabled = false;
            if (xAlarmInputGroup.IsHitTestVisible)          // don't want to turn it off the first time
                Misc.Enable(xAlarmInputGroup, false);

            if (xSceneChange.IsHitTestVisible) 
                Misc.Enable(xSceneChange, false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;
            _loaded = true;

            _searchMgr = SearchManager.GetInstance();
            // Cached criteria object; updateControls reads it for most of its checks.
            _searchCriteria = _searchMgr.CurrentSearchCriteria;

            _searchMgr.EventCriterionRemoved += new GenericEventHandler<SearchCriteria>(on_EventCriterionRemoved);
            RuleSelector.RuleNameSelector.SelectionChanged += new SelectionChangedEventHandler(RuleNameSelector_SelectionChanged);
            _searchMgr.EventSearchInProgressStatus += new GenericEventHandler<bool>(on_EventSearchInProgressStatus);
        }

        public void SearchCategory_Changed()
        {
            // Nothing to do until Loaded has captured the manager.
            if (_searchMgr == null)
                return;
            if (_searchMgr.CriteriaType == SearchType.Basic)
            {
                RuleSelector.RuleNameSelector.SelectedIndex = 0;    // set to "Any" in case it wasn't
            }

            // Re-evaluates the enabled state, since the category decides whether rule choice is
            // allowed at all.
            updateControls();
        }

        private void RuleNameSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes the rule selector makes while refilling its own list, so
            // only user picks reach the search manager.
            if ( !RuleSelector.UpdatingRuleNamesInternally)
            {
                _rule = RuleSelector.RuleNameSelector.SelectedIndex;
                // The localized "Any" entry is sent to the manager as an empty rule name, not as
                // its display text.
                if (RuleSelector.SelectedRule == UIText.Get("Any"))
                {
                    _searchMgr.AddRuleName("");
                }
                else
                {
                    _searchMgr.AddRuleName(RuleSelector.SelectedRule);
                }
                updateControls();
            }
        }

        private void on_ActivityComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Activity choice decides whether the rule selector may be used, so the enabled state
            // is recomputed.
            updateControls();
        }

        //****************************************************
        // Handle events
        //****************************************************
        private void on_EventCriterionRemoved(SearchCriteria criterion)
        {
            if ( criterion == SearchCriteria.AlarmInput )
            {
                // Checking don't-care keeps the radio buttons in step with the criterion the
                // manager dropped.
                AlarmDontCare.IsChecked = true;
            } else if (criterion == SearchCriteria.SceneChange)
            {
                SceneChangeDontCare.IsChecked = true;
            }
        }


        //**********************************************
        // Alarm Input
        //**********************************************

        private void on_Alarm_Changed(object sender, RoutedEventArgs e)
        {
            // Skipped until Loaded has captured the manager, since checked-state events can arrive
            // earlier.
            if ( _searchMgr != null )
                _searchMgr.SetAlarmInput(AlarmOn.IsChecked == true, AlarmDontCare.IsChecked != true);
        }

        private void on_SceneChange_Changed(object sender, RoutedEventArgs e)
        {
            if (_searchMgr != null)
                _searchMgr.SetSceneChange(SceneChangeOn.IsChecked == true, SceneChangeDontCare.IsChecked != true);
        }

        private void on_EventSearchInProgressStatus(bool inProgress)
        {
            if (inProgress)
            {
                // A running search locks every criterion so the user cannot change it mid-search.
                disableControls();
            } else
            {
                updateControls();
            }
        }

    }
}
