/*
 * User control that lists rule groups from the DataManager in an Xceed data grid and drives
 * creating, editing and deleting rules. Selected groups are resolved to rules by ID through the
 * DataManager and cached in _selectedRules. checkRuleSelectionChanged compares that cache with the
 * grid to decide when to raise EventRuleSelectionChanged. UpdateControls enables the buttons from
 * the selection and per-camera permissions. On first becoming visible, UpdateRuleList steps the
 * selection through every group on a timer before listening to selection changes; later calls
 * refresh rows and controls after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;
using Xceed.Wpf.DataGrid;

namespace TelviTec.FusionView
{
    public partial class RulesList : UserControl
    {
        /// <summary>
        /// Set only through MayUserCreateNewRules and read only by UpdateControls to enable the New
        /// Rule button.
        /// </summary>
        bool _mayUserCreateNewRules;
        /// <summary>
        /// Rebuilt on every read of SelectedRules and emptied when checkRuleSelectionChanged sees a
        /// change.
        /// </summary>
        List<UIRule> _selectedRules = new List<UIRule>();

        DataManager _dm = DataManager.GetInstance();
        SecurityManager _sm = SecurityManager.GetInstance();
        Logger _log = Logger.GetInstance();

        /// <summary>
        /// Selects the warm-up path in UpdateRuleList; UserControl_IsVisibleChanged clears it only
        /// after that first call.
        /// </summary>
        bool _firstTimeVisible = true;

        public RulesList()
        {
            InitializeComponent();

            DataGridCollectionView cv = new DataGridCollectionView(_dm.FilteredRuleGroups);
            xRulesDataGrid.ItemsSource = cv;

            // Each rule deletion re-runs the selection check so the cache and buttons follow the
            // grid.
            _dm.EventRuleDeleted += new GenericEventHandler<UIRule>(on_EventRuleDeleted);
        }

        /// <summary>
        /// Return a list of selected rules on UI
        /// Some rules may haven't been deleted yet
        /// </summary>
        public List<UIRule> SelectedRules
        {
            get
            {
                // Each rule of each selected group is looked up by ID; missing IDs are skipped,
                // and a rule reached through two groups is added once.
                _selectedRules.Clear();
                if (xRulesDataGrid.SelectedItems != null)
                {
                    foreach (UIRuleGroup group in xRulesDataGrid.SelectedItems)
                    {
                        foreach (UIRule rule in group.Rules)
                        {
                            UIRule realRule = _dm.FindRule(rule.ID);
                            if (realRule != null && !_selectedRules.Contains(realRule))
                            {
                                _selectedRules.Add(realRule);
                            }
                        }
                    }
                }
                return _selectedRules;
            }
        }

        public List<UIRuleGroup> SelectedRuleGroups
        {
            get
            {
                // Returns a fresh list, so OnDeleteRule can remove groups from the source
                // collection while iterating it.
                List<UIRuleGroup> groups = new List<UIRuleGroup>();
                if (xRulesDataGrid.SelectedItems != null)
                {
                    foreach (UIRuleGroup group in xRulesDataGrid.SelectedItems)
                    {
                        groups.Add(group);
                    }
                }
                return groups;
            }
        }

        public bool MayUserCreateNewRules
        {
            set
            {
                _mayUserCreateNewRules = value;
            }
        }

        public event GenericEventHandler EventRuleSelectionChanged;

        public void UpdateRuleList()
        {
            if (_firstTimeVisible)
            {
                // Snapshot of the grid's rows, taken now because the timer callbacks run later.
                List<UIRuleGroup> visibleRuleGroups = new List<UIRuleGroup>();
                foreach (UIRuleGroup group in xRulesDataGrid.Items)
                {
                    visibleRuleGroups.Add(group);
                }
                int numRuleGroups = visibleRuleGroups.Count;

                // Runs numRuleGroups + 1 callbacks 10 ms apart. With three groups, i = 0..2 select
                // each group in turn, and i = 3 sets enough, clears the selection and only then
                // hooks SelectedItemsChanged, so these selections never reach
                // checkRuleSelectionChanged through that event.
                MiscUtils.DoRepeatAfterMilliseconds(10, numRuleGroups + 1, 
                    (int i, RefBool enough) =>
                    {
                        if (i < numRuleGroups)
                        {
                            xRulesDataGrid.SelectedItem = visibleRuleGroups[i];
                        }
                        else
                        {
                            enough.Indeed = true;
                            xRulesDataGrid.SelectedItem = null;
                            xRulesDataGrid.SelectedItemsChanged += xRulesDataGrid_SelectedItemsChanged;
                        }
                    }
                );                
            }
            else
            {
                // Later calls only ask each group to raise its property change, so its row rereads
                // its values.
                foreach (UIRuleGroup group in xRulesDataGrid.Items)
                {
                    group.SendPropertyChanged();
                }

                // The delay lets the grid apply those notifications before the buttons are
                // recomputed.
                const int DELAY_TO_UPDATE_CONTROLS = 10;
                MiscUtils.DoAfterMilliseconds(DELAY_TO_UPDATE_CONTROLS, 
                    delegate() 
                    {
                        UpdateControls();
                        EventsHelper.Fire(EventRuleSelectionChanged);
                    });
            }
        }

        public void OnEditRule(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Edit Rule(s) button clicked");
            editSelectedRules();
        }

        void editSelectedRules()
        {
            // SelectedRules rebuilds on each read, here twice; nothing opens when no selected
            // group resolves to a rule.
            if (SelectedRules.Count != 0)
            {
                RuleEditor editor = new RuleEditor(SelectedRules);
                MainWindow mw = Application.Current.MainWindow as MainWindow;
                editor.Owner = mw;
                bool? success = Misc.ShowModalDialog(editor);
                // Only an accepted editor refreshes the list.
                if (success == true)
                {
                    UpdateRuleList();
                }
            }            
        }

        /// <summary>
        /// Edit is enabled by any selection. Delete is enabled only when every rule in every
        /// selected group has a camera on which the current user holds permission 2048L; a group
        /// with no rules doesn't block it. Example: if one selected rule has no camera, delete
        /// becomes false, and the edit button stays enabled but reads ViewRule.
        /// </summary>
        public void UpdateControls()
        {
            bool edit = false;
            bool delete = false;

            if (xRulesDataGrid.SelectedItems != null && xRulesDataGrid.SelectedItems.Count != 0)
            {
                edit = true;
                delete = true;
                foreach (UIRuleGroup ruleGroup in xRulesDataGrid.SelectedItems)
                {
                    foreach (UIRule rule in ruleGroup.Rules)
                    {
                        UICamera camera = rule.Camera;
                        if (camera == null)
                        {
                            delete = false;
                            break;
                        }
                        if (!_sm.IsAllowed(2048L, camera.ID))
                        {
                            delete = false;
                            break;
                        }
                    }
                    // The break above leaves only the inner loop; this check ends the outer loop
                    // as well.
                    if (!delete)
                    {
                        break;
                    }
                }
            }

            xDeleteRuleBtn.IsEnabled = delete;
            xNewRuleBtn.IsEnabled = _mayUserCreateNewRules;
            xEditRuleBtn.IsEnabled = edit || delete;

            if (delete)
            {
                xEditRuleBtn.Content = UIText.Get("EditRulesMenuItem");
            }
            else
            {
                xEditRuleBtn.Content = UIText.Get("ViewRule");
            }
        }

        #region private event handling routines
        /// <summary>
        /// A change is seen when the grid has no selection but the cache is non-empty, when the
        /// number of selected groups differs from the number of cached rules, or when a rule
        /// resolved from a selected group is null or missing from the cache. On a change the cache
        /// is emptied and listeners are notified.
        /// </summary>
        void checkRuleSelectionChanged()
        {
            bool ruleSelectionChanged = false;

            if (xRulesDataGrid.SelectedItems == null)
            {
                if (_selectedRules.Count != 0)
                {
                    ruleSelectionChanged = true;
                }
            }
            else if (xRulesDataGrid.SelectedItems.Count != _selectedRules.Count)
            {
                ruleSelectionChanged = true;
            }
            else
            {
                foreach (UIRuleGroup group in xRulesDataGrid.SelectedItems)
                {
                    foreach (UIRule rule in group.Rules)
                    {
                        UIRule selectedRule = _dm.FindRule(rule.ID);
                        if (selectedRule == null || !_selectedRules.Contains(selectedRule))
                        {
                            ruleSelectionChanged = true;
                            break;
                        }
                    }
                }
            }

            if (ruleSelectionChanged)
            {
                // Emptied rather than refilled; the next read of SelectedRules rebuilds it.
                _selectedRules.Clear();
                EventsHelper.Fire(EventRuleSelectionChanged);
            }
            //always update UI in case a new rule is just added
            UpdateControls();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        void OnCreateNewRule(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("New Rule button clicked");
            RuleEditor editor = new RuleEditor();
            MainWindow mw = Application.Current.MainWindow as MainWindow;
            editor.Owner = mw;
            bool? success = Misc.ShowModalDialog(editor);
            if (success == true)
            {
                UpdateRuleList();
            }
        }

        void OnDeleteRule(object sender, RoutedEventArgs e)
        {
            _log.WriteAction("Delete Rule(s) button clicked");
            if (xRulesDataGrid.SelectedItems != null)
            {
                // Copied before the loop, because removing rows can change the grid's selection
                // while the loop runs.
                List<UIRuleGroup> groupsToDelete = SelectedRuleGroups;
                foreach (UIRuleGroup group in groupsToDelete)
                {
                    _dm.FilteredRuleGroups.Remove(group);
                }
                
                //let the dataGrid update UI, so it feels responsive
                MiscUtils.DoAfterMilliseconds(10, delegate()
                    {
                        // Each group is deleted separately; a failure shows its error and the loop
                        // goes on with the rest, then the list is refreshed once.
                        foreach (UIRuleGroup group in groupsToDelete)
                        {
                            CyvitixError error;
                            if (!_dm.DeleteRuleGroup(group, out error))
                            {
                                CyvitixMessageBox.Show(error, false);
                            }
                        }
                        UpdateRuleList();
                    }
                );
            }
        }

        private const int DELAY_TO_END_INITIAL_ANIMATION = 500;
        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (_firstTimeVisible)
                {
                    xRulesDataGrid.Visibility = Visibility.Hidden;  //so smooth animation
                }
                // Runs while _firstTimeVisible is still true, so the first call takes the warm-up
                // path; clearing the flag earlier would skip it.
                UpdateRuleList();

                if (_firstTimeVisible)
                {
                    _firstTimeVisible = false;
                    // The grid is shown again after 500 ms, whether or not the warm-up selections
                    // have finished by then.
                    MiscUtils.DoAfterMilliseconds(DELAY_TO_END_INITIAL_ANIMATION, 
                        delegate()
                        {
                            xRulesDataGrid.Visibility = Visibility.Visible; 
                        });
                }
            }
        }

        void onMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Re-checks on every left-button release, including before the warm-up has hooked
            // SelectedItemsChanged.
            checkRuleSelectionChanged();
        }

        void onDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a TextBlock source opens the editor, and the TextBlock holding the grid's
            // group-by prompt is excluded. isOnRuleLineItem is true exactly for that prompt.
            TextBlock textBlock = e.OriginalSource as TextBlock;
            if (textBlock != null)
            {
                bool isOnRuleLineItem = false;
                if (textBlock.Text == "Drag a column header here to group by that column.")
                {
                    isOnRuleLineItem = true;
                }

                if (!isOnRuleLineItem)
                {
                    editSelectedRules();
                }
            }
        }

        private void xRulesDataGrid_SelectedItemsChanged()
        {
            // Hooked only at the end of the first UpdateRuleList warm-up.
            checkRuleSelectionChanged();
        }

        private void on_EventRuleDeleted(UIRule rule)
        {
            // The deleted rule itself isn't used; the re-check compares the grid against the
            // cache.
            checkRuleSelectionChanged();
        }
        #endregion
    }
}
