/*
 * Keeps three checkboxes in step with the object-type bit flags held by the shared search manager.
 * Checking any box adds the flag of every box that is currently checked, while unchecking a box
 * removes only that box's flag. When the manager reports that the objects criterion was removed,
 * all boxes are cleared and then re-checked from the manager's current ObjectTypes. The
 * _selfInflicting field stops these handlers from acting on changes that this control makes
 * itself.
 */
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Shown for new search to select the types of objects to search for.
    /// </summary>
    public partial class PersonOrObjectSelector : UserControl
    {
        /// <summary>
        /// Each value is a distinct bit, so several types combine with OR; for example, ObjectTypes
        /// 5 means Person plus SuspiciousObject.
        /// </summary>
        private const int ObjectTypePerson = 1;
        private const int ObjectTypeVehicle = 2;
        private const int ObjectTypeSuspiciousObject = 4;

        /// <summary>
        /// True while this control is itself changing boxes or removing a type, so the handlers
        /// skip those changes instead of passing them back to the manager.
        /// </summary>
        private bool _selfInflicting;
        private SearchManager _searchMgr = SearchManager.GetInstance();

        public PersonOrObjectSelector()
        {
            InitializeComponent();
            _searchMgr.EventCriterionRemoved += on_searchMgr_EventCriterionRemoved;

        }

        private bool IsChecked(object obj)
        {
            CheckBox selection = obj as CheckBox;
            if (selection != null)
            {
                bool? state = selection.IsChecked;
                return state.GetValueOrDefault() && state.HasValue;
            }
            return false;
        }

        private void PersonOrObject_Checked(object sender, RoutedEventArgs e)
        {
            if (!_selfInflicting)
            {
                // Adds the flag of every checked box, not only the sender, so types that were
                // checked earlier are passed to AddObjectType again.
                bool? isChecked = Person.IsChecked;
                if (isChecked.GetValueOrDefault() && isChecked.HasValue)
                {
                    _searchMgr.AddObjectType(ObjectTypePerson);
                }
                isChecked = Vehicle.IsChecked;
                if (isChecked.GetValueOrDefault() && isChecked.HasValue)
                {
                    _searchMgr.AddObjectType(ObjectTypeVehicle);
                }
                isChecked = SuspiciousObject.IsChecked;
                if (isChecked.GetValueOrDefault() && isChecked.HasValue)
                {
                    _searchMgr.AddObjectType(ObjectTypeSuspiciousObject);
                }
            }
        }

        private void PersonOrObject_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_selfInflicting)
            {
                // Raised before the removal, so any EventCriterionRemoved raised during
                // RemoveObjectType is ignored here instead of resetting the boxes.
                _selfInflicting = true;
                if (Person == sender)
                {
                    _searchMgr.RemoveObjectType(ObjectTypePerson);
                }
                else if (Vehicle == sender)
                {
                    _searchMgr.RemoveObjectType(ObjectTypeVehicle);
                }
                else if (SuspiciousObject == sender)
                {
                    _searchMgr.RemoveObjectType(ObjectTypeSuspiciousObject);
                }
                _selfInflicting = false;
            }
        }
        private void on_searchMgr_EventCriterionRemoved(SearchCriteria criterion)
        {
            if (!_selfInflicting)
            {
                if (criterion == SearchCriteria.SrchObjects)
                {
                    _selfInflicting = true;
                    // Clearing a box raises Unchecked, and the flag makes that handler skip, so
                    // the manager's types stay unchanged.
                    foreach (object obj in SelectionsPanel.Children)
                    {
                        if (obj is CheckBox)
                        {
                            (obj as CheckBox).IsChecked = false;
                        }
                    }
                    // For example, ObjectTypes 3 re-checks Person and Vehicle and leaves
                    // SuspiciousObject cleared.
                    int objectTypes = _searchMgr.CurrentSearchCriteria.ObjectTypes;

                    if ((objectTypes & ObjectTypePerson) != 0)
                    {
                        Person.IsChecked = true;
                    }
                    if ((objectTypes & ObjectTypeVehicle) != 0)
                    {
                        Vehicle.IsChecked = true;
                    }
                    if ((objectTypes & ObjectTypeSuspiciousObject) != 0)
                    {
                        SuspiciousObject.IsChecked = true;
                    }
                    _selfInflicting = false;
                }
            }
        }
    }
}
