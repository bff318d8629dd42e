/*
 * Lets the operator pick which kind of search to run and keeps the shared SearchManager's criteria
 * type in step with that choice, firing SearchCategory_Changed after each change. On first load it
 * registers each item's label as the display text for its search type, applies the current
 * operator rights and subscribes to SecurityManager events. A rights change can disable the
 * all-video choice and force the first item. A cleanup request resets the selection to the first
 * item and the criteria to rule violations.
 */
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UISupport;


namespace TelviTec.FusionView.Controls
{
    public partial class SearchCategory : UserControl
    {
        /// <summary>
        /// WPF raises Loaded each time the control re-enters the visual tree, so this flag limits
        /// registration and event subscriptions to a single run.
        /// </summary>
        private bool _loaded = false;

        public event GenericEventHandler SearchCategory_Changed;

        public SearchCategory()
        {
            InitializeComponent();
            // Rights changes that arrived while hidden are applied when the control is shown again.
            IsVisibleChanged += delegate(object s, DependencyPropertyChangedEventArgs args)
            {
                if ((bool)args.NewValue) on_EventUserRightsChanged(null);
            };
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;
            _loaded = true;

            SearchManager manager = SearchManager.GetInstance();
            // The labels are read from the XAML item content, so the text SearchManager holds for
            // each type follows what the combo box displays.
            manager.SetSearchTypeToText(SearchType.RULE_VIOLATIONS, xRuleViolations.Content as string);
            manager.SetSearchTypeToText(SearchType.ALL_VIDEO, xAllVideo.Content as string);
            manager.SetSearchTypeToText(SearchType.ARCHIVED_ALARMS, xArchivedAlarms.Content as string);
            manager.SetSearchTypeToText(SearchType.ALL_ARCHIVED_VIDEO, xAllArchivedVideo.Content as string);

            // Rights are applied once before subscribing, so the initial state matches the current
            // operator.
            on_EventUserRightsChanged(null);
            SecurityManager.GetInstance().EventUserRightsChanged += new GenericEventHandler<ServerViqID>(on_EventUserRightsChanged);
            SecurityManager.GetInstance().EventRequestCleanup += new GenericEventHandler(on_EventRequestCleanup);

            // Subscribed last, so an index change made by the rights check during setup neither
            // pushes a criteria type nor raises the event.
            SearchCategoryComboBox.SelectionChanged += new SelectionChangedEventHandler(on_SearchCategoryComboBox_SelectionChanged);
        }

        private void on_EventUserRightsChanged(ServerViqID cameraId)
        {
            if (!this.IsVisible) return;

            if (SecurityManager.GetInstance().IsForbidden(OperatorRights.PLAY_VIDEO_RIGHT))
            {
                Misc.Enable(xAllVideo, false);
                // Moves off the forbidden all-video choice; once the selection handler is
                // subscribed, an actual index change here also updates the criteria and raises
                // SearchCategory_Changed.
                SearchCategoryComboBox.SelectedIndex = 0;
            }
            else
            {
                Misc.Enable(xAllVideo, true);
            }
        }

        private void on_SearchCategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchType type = SearchType.RULE_VIOLATIONS;
            // The cases compare the index with the enum values, so the item order must match the
            // SearchType numbering; an index with no match, such as -1 for no selection, falls
            // back to RULE_VIOLATIONS.
            switch (SearchCategoryComboBox.SelectedIndex)
            {
                case (int)SearchType.RULE_VIOLATIONS:
                    type = SearchType.RULE_VIOLATIONS;
                    break;
                case (int)SearchType.ALL_VIDEO:
                    type = SearchType.ALL_VIDEO;
                    break;
                case (int)SearchType.ARCHIVED_ALARMS:
                    type = SearchType.ARCHIVED_ALARMS;
                    break;
                case (int)SearchType.ALL_ARCHIVED_VIDEO:
                    type = SearchType.ALL_ARCHIVED_VIDEO;
                    break;
            }
            SearchManager.GetInstance().CriteriaType = type;

            EventsHelper.Fire(SearchCategory_Changed);
        }

        private void on_EventRequestCleanup()
        {
            // If the index was not already 0, the selection handler runs as well, and the event is
            // raised once from there before the explicit fire below.
            SearchCategoryComboBox.SelectedIndex = 0;
            SearchManager.GetInstance().CriteriaType = SearchType.RULE_VIOLATIONS;
            EventsHelper.Fire(SearchCategory_Changed);
        }

    }
}
