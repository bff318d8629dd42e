/*
 * Lets the user pick one activity type as a search criterion and keeps that choice in step with a
 * shared SearchManager. The constructor fills the combo box with an "Any" entry tagged 0 and one
 * entry per activity code that has display text. A selection either adds that code to the
 * manager's criteria or, for "Any", removes the code already there. When the manager reports that
 * the activity criterion was removed, the combo box goes back to "Any", unless this control caused
 * the removal itself.
 */
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    public partial class Activity : UserControl
    {
        #region Activity types

        // The rule wizard's names of the activity codes (ServerIncidentActivityType).
        public const int typeOBJECT_PRESENT = ServerIncidentActivityType.OBJECT_PRESENT;
        /// <summary>
        /// Each value is copied from ServerIncidentActivityType, so the wizard's names always match
        /// the server's codes.
        /// </summary>
        public const int typeOBJECT_CROSSED = ServerIncidentActivityType.OBJECT_CROSSED;
        public const int typeOBJECT_ENTERS = ServerIncidentActivityType.OBJECT_ENTERS;
        public const int typeOBJECT_LEAVES = ServerIncidentActivityType.OBJECT_LEAVES;
        public const int typeTOO_MANY = ServerIncidentActivityType.TOO_MANY;
        public const int typeTOO_FEW = ServerIncidentActivityType.TOO_FEW;
        public const int typeDIRECTION_VIOLATED = ServerIncidentActivityType.DIRECTION_VIOLATED;
        public const int typeSOI_SCHEDULE = ServerIncidentActivityType.SCHEDULE_STARTED;
        public const int typeALARM = ServerIncidentActivityType.ALARM_INPUT;
        public const int typeOBJECT_MISSING = ServerIncidentActivityType.MONITORED_OBJECT_MISSING;
        public const int typeOBJECT_LOITERING = ServerIncidentActivityType.OBJECT_LOITERING;
        public const int typeOBJECT_STOPPED = ServerIncidentActivityType.OBJECT_STOPPED;
        public const int typeOBJECT_APPEARS = ServerIncidentActivityType.OBJECT_APPEARS;
        public const int typeOBJECT_DISAPPEARS = ServerIncidentActivityType.OBJECT_DISAPPEARS;
        public const int typeOBJECTS_ENTER_COUNT = ServerIncidentActivityType.ENTER_COUNTING;
        public const int typeOBJECTS_LEAVE_COUNT = ServerIncidentActivityType.LEAVE_COUNTING;
        public const int typeOBJECTS_CROSS_AXIS_COUNT_POSITIVE = ServerIncidentActivityType.CROSSED_COUNTING;
        public const int typeOBJECT_NOT_PRESENT = ServerIncidentActivityType.OBJECT_NOT_PRESENT;
        public const int typeVIDEO_LOST = ServerIncidentActivityType.VIDEO_LOSS;
        public const int typeSCENE_CHANGE = ServerIncidentActivityType.SCENE_CHANGE;

        #endregion

        #region Constructors

        public Activity()
        {
            InitializeComponent();
            
            // The list must be filled before the removal handler is attached, because that handler
            // sets SelectedIndex and expects the "Any" entry to exist at index 0.
            fillActivity();
            
            _searchMgr.EventCriterionRemoved += SearchMgr_EventCriterionRemoved;
        }

        #endregion

        #region Private Methods

        private void fillActivity()
        {
            ActivityComboBox.Items.Clear();
            
            // "any" activity case
            ComboBoxItem anyItem = new ComboBoxItem();
            anyItem.Content = UIText.Get("Any");
            // Tag 0 marks the "Any" entry; the selection handler reads the Tag back as a boxed
            // int.
            anyItem.Tag = 0;
            ActivityComboBox.Items.Add(anyItem);
            
            for (int type = 1; type <= ServerIncidentActivityType.MAX_VALUE;
                 type++)
            {
                // Codes run from 1 to MAX_VALUE inclusive, and the schedule code is skipped.
                if (type != typeSOI_SCHEDULE)   // Not searched by activity
                {
                    addActivity(type);
                }
            }
            
            // Scene change and video loss are appended after the loop, so they come after the
            // numbered codes in the list.
            addActivity(typeSCENE_CHANGE);
            addActivity(typeVIDEO_LOST);
          
            ActivityComboBox.SelectedIndex = 0;
        }
        
        private void addActivity(int activityType)
        {
            ComboBoxItem newItem = new ComboBoxItem();
            
            string activityString = ConstantToStringConverter.GetActivityString(activityType);
            
            // A code whose text is null or empty gets no item at all, so the combo box holds only
            // codes with display text.
            if (activityString != null && activityString != "")
            {
                newItem.Content = activityString;
                newItem.Tag     = activityType;
                ActivityComboBox.Items.Add(newItem);
            }
        }
        
        private void SearchMgr_EventCriterionRemoved(SearchCriteria criterion)
        {
            // The flag stops a removal that this control started from resetting the combo box
            // while the "Any" selection is still being handled.
            if (criterion == SearchCriteria.Activity
                && !_selfInflicting)
            {
                ActivityComboBox.SelectedIndex = 0;  // "any" activity case
            }
        }

        #endregion

        #region Event Handlers

        private void on_ActivityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = ActivityComboBox.SelectedItem as ComboBoxItem;
            if (item != null && item.Tag != null)
            {
                int activityType = (int)item.Tag;
                
                // Choosing "Any" clears the current activity criterion, if there is one, instead
                // of adding code 0.
                if (activityType == 0)   // "any" activity case
                {
                    int existingType = _searchMgr.CurrentSearchCriteria.ActivityType;
                    
                    if (existingType != 0)
                    {
                        // The flag is raised only for the duration of the call, so a removal event
                        // fired during RemoveActivityType is ignored here, but later removals
                        // still reset the combo box.
                        _selfInflicting = true;
                        _searchMgr.RemoveActivityType(existingType);
                        _selfInflicting = false;
                    }
                }
                else
                {
                    _searchMgr.AddActivityType(activityType);
                }
            }
        }

        #endregion

        #region Private Data

        private bool _selfInflicting;

        private SearchManager _searchMgr = SearchManager.GetInstance();

        #endregion
    }
}
