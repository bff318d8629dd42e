/*
 * A combo box lets the user pick a rule name to search by, with an "Any" entry first. On the first
 * Loaded event it gets the SearchManager, listens for criterion removal and shows only "Any". Each
 * time the drop-down opens, it fetches the unique rule names for the current criteria's cameras
 * and rebuilds the items, keeping the earlier choice if it is still listed. SelectedRule exposes
 * the chosen item's display text, which goes back to "Any" when the RuleName criterion is removed.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class RuleSelector : UserControl
    {
        Logger _log = Logger.GetInstance();
        SearchManager _searchMgr;
        DataManager _dataMgr = DataManager.GetInstance();
        /// <summary>
        /// Maps each upper-cased rule name to its title-case display text, so names differing only
        /// in case share one entry; the key " " holds the "Any" entry.
        /// </summary>
        SortedList<string, string> _ruleNames = new SortedList<string, string>();
        string _selectedRuleName = "";
        /// <summary>
        /// WPF can raise Loaded more than once, so this stops the handler from subscribing twice
        /// and from adding " " again, which would throw on the duplicate key.
        /// </summary>
        bool _loadedOnce = false;
        /// <summary>
        /// True only while fillRuleNamesUIList rebuilds the items, which raises SelectionChanged
        /// through Clear and SelectedIndex.
        /// </summary>
        public bool UpdatingRuleNamesInternally = false;

        public RuleSelector()
        {
            InitializeComponent();
            this.Loaded +=new RoutedEventHandler(UserControl_Loaded);
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loadedOnce)
            {
                _searchMgr = SearchManager.GetInstance();
                _searchMgr.EventCriterionRemoved += new GenericEventHandler<SearchCriteria>(SearchMgr_EventCriterionRemoved);
                _loadedOnce = true;
                _ruleNames.Add(" ", UIText.Get("Any"));
                fillRuleNamesUIList();
            }
        }

        public string SelectedRule
        {
            get { return _selectedRuleName; }
        }

        void updateSelectedRuleName()
        {
            ListBoxItem item = RuleNameSelector.SelectedItem as ListBoxItem;
            // A null selection, such as during Items.Clear, keeps the previous name so
            // fillRuleNamesUIList can restore it.
            if (item != null)
            {
                _selectedRuleName = item.Content as string;
                if (_selectedRuleName == null)
                {
                    _selectedRuleName = "";
                }
            }
        }

        void getUniqueRuleNames()
        {
            List<string> uniqueNames = _dataMgr.GetAllUniqueRuleNames(_searchMgr.CurrentSearchCriteria.CameraIds);
            // A null result leaves the old list as it was; otherwise Clear also drops "Any", so it
            // is added back.
            if (uniqueNames != null)
            {
                _ruleNames.Clear();
                _ruleNames.Add(" ", UIText.Get("Any"));
                foreach (string ruleName in uniqueNames)
                {
                    mayAddRuleName(ruleName);
                }
            }
        }

        void fillRuleNamesUIList()
        {
            UpdatingRuleNamesInternally = true;
            // Use the current selection if it exists in the items to fill,
            // else choose the no-selection-special-case item " " (Any).
            int selectionIndex = -1;
            int index = 0;
            RuleNameSelector.Items.Clear();
            foreach (string s in _ruleNames.Values)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = s;
                RuleNameSelector.Items.Add(item);
                // The match ignores case. For example, a stored "Motion Alarm" with values ["Any",
                // "Motion Alarm", "Zone"] gives index 1.
                if ((selectionIndex < 0) && (s.ToUpper() == _selectedRuleName.ToUpper()))
                {
                    selectionIndex = index;
                }
                index++;
            }
            if (selectionIndex < 0)
            {
                selectionIndex = 0;
            }
            if (RuleNameSelector.Items.Count > selectionIndex)
            {
                RuleNameSelector.SelectedIndex = selectionIndex;
            }
            UpdatingRuleNamesInternally = false;
        }

        void mayAddRuleName(string name)
        {
            if ((name != null) && (name != "") && !(_ruleNames.Keys.Contains(name.ToUpper())))
            {
                // ToTitleCase leaves all-caps words unchanged, so "MOTION ALARM" is shown as
                // written while "motion alarm" becomes "Motion Alarm".
                string titleCaseRuleName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name);
                _ruleNames.Add(name.ToUpper(), titleCaseRuleName);
            }
        }

        void SearchMgr_EventCriterionRemoved(SearchCriteria criterion)
        {
            if (criterion == SearchCriteria.RuleName)
            {
                // Selecting index 0 raises SelectionChanged, which resets the stored name to the
                // "Any" text.
                RuleNameSelector.SelectedIndex = 0;
            }
        }

        private void RuleNameSelector_DropDownOpened(object sender, EventArgs e)
        {
            // Refetching on every open keeps the list in step with the current camera criteria.
            getUniqueRuleNames();
            fillRuleNamesUIList();
        }

        private void RuleNameSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateSelectedRuleName();
        }
    }
}
