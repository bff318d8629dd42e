/*
 * Shows training incidents in an Xceed grid, filtered and sorted newest first, and lets the user
 * choose which incidents are used for training or acknowledge many at once. The source list comes
 * in through TrainingIncidents. ApplyFilter rebuilds _filteredIncidents in place, and the grid's
 * view wraps that one collection, so the grid follows every rebuild. Use-for-training changes come
 * from the context menu, the xUseSelected check box, or a Shift-click range on the row check
 * boxes, and the paths that change a value end by calling saveUseForTraining. Batch
 * acknowledgement runs on a background thread and reports progress back on the GUI thread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;
using Xceed.Wpf.DataGrid;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Controls;

namespace TelviTec.FusionView
{
    public partial class TrainingDataGrid
	{
        /// <summary>
        /// Unfiltered source, held by reference: AddTrainingIncident adds to the caller's own
        /// collection.
        /// </summary>
        ObservableCollection<UITrainingIncident> _trainingIncidents = null;
        /// <summary>
        /// Static, so every grid instance raises the same event; handlers receive the single
        /// selected incident.
        /// </summary>
        public static event GenericEventHandler<UITrainingIncident> EventIncidentDoubleClicked;

        /// <summary>
        /// The two most recently clicked rows, shifted on every left-button release over a row; the
        /// older one is the anchor for a Shift-click range.
        /// </summary>
        UITrainingIncident _lastSelected;
        UITrainingIncident _oldLastSelected;
        MenuItem _selectMenuItem;
        MenuItem _unselectMenuItem;
        MenuItem _batchAcknowledgeMenuItem;
        MenuItem _batchMarkFalseMenuItem;
        /// <summary>
        /// One menu shared by every right-click; it is attached to the control only while rows are
        /// selected.
        /// </summary>
        ContextMenu _menu = new ContextMenu();

        public TrainingDataGrid()
        {
            InitializeComponent();

            // The view wraps _filteredIncidents itself, so ApplyFilter must clear and refill that
            // instance rather than assign a new one.
            DataGridCollectionView view = new DataGridCollectionView(_filteredIncidents);
            xDataGrid.ItemsSource = view;

            view.SortDescriptions.Add(
                new System.ComponentModel.SortDescription("CameraTime", System.ComponentModel.ListSortDirection.Descending));

            _selectMenuItem = Resources["SelectMenuItem"] as MenuItem;
            _unselectMenuItem = Resources["UnselectMenuItem"] as MenuItem;
            _batchAcknowledgeMenuItem = Resources["BatchAcknowledgeMenuItem"] as MenuItem;
            _batchMarkFalseMenuItem = Resources["BatchMarkFalseMenuItem"] as MenuItem;

            _menu.Items.Add(_selectMenuItem);
            _menu.Items.Add(_unselectMenuItem);
            // The two batch items are only offered when this debug setting is on; otherwise the
            // menu holds just select and unselect.
            if (DebugIni.BatchAcknowledgeTBE)
            {
                _menu.Items.Add(_batchAcknowledgeMenuItem);
                _menu.Items.Add(_batchMarkFalseMenuItem);
            }

            PreviewMouseLeftButtonUp += new MouseButtonEventHandler(TrainingDataGrid_PreviewMouseLeftButtonUp);
        }

        public ObservableCollection<UITrainingIncident> TrainingIncidents
        {
            set
            {
                // Replacing the source refilters at once, so the grid never shows rows from the
                // previous list.
                _trainingIncidents = value;
                ApplyFilter();
            }
        }

        public bool ShowUseColumn
        {
            set
            {
                // Only hiding is supported: true does nothing and a removed column is not put
                // back.
                if (!value)
                {
                    xDataGrid.Columns.Remove(xUseColumn);
                }
            }
        }

        List<TrainingDataFilterCondition> _filter = new List<TrainingDataFilterCondition>();
        /// <summary>
        /// Setting the list refilters, but changing the returned list in place does not; call
        /// ApplyFilter after doing so.
        /// </summary>
        public List<TrainingDataFilterCondition> Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
                ApplyFilter();
            }
        }

        ObservableCollection<UITrainingIncident> _filteredIncidents = new ObservableCollection<UITrainingIncident>();
        public void ApplyFilter()
        {
            // Clearing first means a null source leaves the grid empty instead of showing stale
            // rows.
            _filteredIncidents.Clear();
            if (_trainingIncidents == null)
            {
                return;
            }

            foreach (UITrainingIncident ti in _trainingIncidents)
            {
                if (passFilter(ti))
                {
                    _filteredIncidents.Add(ti);
                }
            }

            if (_filteredIncidents.Count > 0)
            {
                xDataGrid.ScrollToIndex(0);
            }

            // The selection may have lost rows to the filter, so the xUseSelected check box state
            // is recomputed.
            on_SelectedItemsChanged();
        }

        /// <summary>
        /// TrainingIncidents must have been set first. Unlike ApplyFilter, this neither scrolls nor
        /// refreshes the check box.
        /// </summary>
        public void AddTrainingIncident(UITrainingIncident incident)
        {
            _trainingIncidents.Add(incident);
            if (passFilter(incident))
            {
                _filteredIncidents.Add(incident);
            }
        }
       
        bool passFilter(UITrainingIncident incident)
        {
            // No conditions means no filtering at all, so even acknowledged rows not used for
            // training are shown.
            if (_filter.Count == 0)
            {
                return true;
            }

            // With any condition set, an acknowledged incident excluded from training is always
            // hidden.
            if (incident.Acknowledged && !incident.UseForIraining)
            {
                return false;
            }

            // Conditions are OR-ed. A negative Hour matches any hour; otherwise the hour must
            // match too. Example: Hour 14 with type X passes an X incident at 14:30 but not one at
            // 15:00.
            foreach (TrainingDataFilterCondition cond in _filter)
            {
                if (cond.Hour >= 0)
                {
                    if (cond.Hour != incident.CameraTime.Hour)
                    {
                        continue;
                    }
                }
                if (cond.IncidentType == incident.IncidentType)
                {
                    return true;
                }
            }
            return false;
        }

        void on_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass, so row colours are reapplied whenever the grid redraws,
            // but only while it is on screen.
            if (IsVisible)
            {
                xDataGrid.SetRowBackgrounds();
            }
        }

        void on_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (xDataGrid.SelectedItems.Count != 1)
            {
                return;
            }

            // Only clicks on cell content count; the group-by hint text in the header panel is a
            // TextBlock too, so it is excluded by its text.
            if (e.OriginalSource is TextBlock || e.OriginalSource is Image || e.OriginalSource is Border)
            {
                bool isManageCell = false;
                TextBlock title = e.OriginalSource as TextBlock;
                if (title != null)
                {
                    if (title.Text == "Drag a column header here to group by that column.")
                    {
                        isManageCell = true;
                    }
                }
                if (!isManageCell)
                {
                    EventsHelper.Fire(EventIncidentDoubleClicked, xDataGrid.SelectedItem as UITrainingIncident);
                }
            }
            // Marked handled even when nothing was fired, so the grid does no default double-click
            // handling of its own.
            e.Handled = true;
        }
        void on_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (xDataGrid.SelectedItems.Count == 0)
            {
                // With nothing selected no menu is shown, since every menu action works on the
                // selection.
                ContextMenu = null;
                return;
            }
            ContextMenu = _menu;
            ContextMenu.Visibility = Visibility.Visible;
        }

        static Logger _log = Logger.GetInstance();
        void batchAcknowledgeTrainingIncidents(IList trainIncidents, bool isFalseAlarm)
        {
            if (trainIncidents == null)
            {
                return;
            }
            // Copying the selection gives the worker thread a fixed list that later selection
            // changes in the grid cannot alter.
            trainIncidents = new ArrayList(trainIncidents);
            _log.WriteAction("@#@ Batch Acknowledging Training Incidents: Count: {0}, FalseAlarm: {1}", trainIncidents.Count, isFalseAlarm);

            ProgressWindow progress = new ProgressWindow();
            progress.Title = "Batch Acknowledging Training Incidents";
            progress.Owner = System.Windows.Window.GetWindow(this);
            progress.ProgressMaximum = trainIncidents.Count;
            progress.ProgressValue = 0;
            progress.IsCloseButtonVisible = false;
            progress.IsCancellable = true;
            progress.Show();

            // The time allowance grows by 10000 per incident. The first delegate does the work off
            // the GUI thread at below-normal priority, and the second runs afterwards to close the
            // progress window and log.
            MiscUtils.DoThread("BatchAcknowledgeTrainingIncidents", 10000*trainIncidents.Count,
            delegate
            {
                int i = 0;
                foreach (UITrainingIncident incident in trainIncidents)
                {
                    // IsTP is the inverse of the false-alarm flag, set before the acknowledgement
                    // is broadcast and passed on.
                    incident.IsTP = isFalseAlarm == false;
                    EventBroadcaster.FireEventTrainingIncidentAcknowledged(incident);
                    IncidentManager.GetInstance().AcknowledgeIncident(incident, isFalseAlarm);
                    i++;

                    // The progress window belongs to the GUI thread, so its value is set there.
                    MiscUtils.DoInGuiThread(delegate
                    {
                        progress.ProgressValue = i;
                    });
                    _log.WriteAction("@#@ Batch Acknowledging Training Incidents: Did: {0}", i);
                }
            }, 
            delegate(Exception ex)
            {
                progress.Close();
                MiscUtils.LogException("BatchAcknowledgeTrainingIncidents", ex);
                _log.WriteAction("@#@ Batch Acknowledging Training Incidents: Completed");
            }, 
            System.Threading.ThreadPriority.BelowNormal);
        }

        void on_menuItemClicked(object sender, RoutedEventArgs e)
        {
            // The batch items act on the selection and return without touching the
            // use-for-training choice.
            if (sender == _batchAcknowledgeMenuItem)
            {
                batchAcknowledgeTrainingIncidents(xDataGrid.SelectedItems, false);
                return;
            }

            if (sender == _batchMarkFalseMenuItem)
            {
                batchAcknowledgeTrainingIncidents(xDataGrid.SelectedItems, true);
                return;
            }

            bool select = true;
            if (sender == _unselectMenuItem)
            {
                select = false;
            }
            // Select and unselect overwrite the choice on every selected row, acknowledged or not,
            // before saving.
            foreach (UITrainingIncident ti in xDataGrid.SelectedItems)
            {
                ti.UseForIraining = select;
            }
            saveUseForTraining();
        }

        /// <summary>
        /// Saves the rows' use-for-training choice in their camera's records, which are read again
        /// first: a verdict since the rows were loaded may have read them afresh, or another
        /// camera's. The verdicts are the records'; only the choice is the rows'.
        /// </summary>
        void saveUseForTraining()
        {
            // Takes the camera from the first row, so the list must be non-empty and all rows are
            // treated as one camera's. Records with no matching row keep their stored choice.
            string cameraId = _trainingIncidents[0].CameraID;
            foreach (UITrainingIncident record in TrainingHelper.GetTrainingIncidents(cameraId))
            {
                foreach (UITrainingIncident row in _trainingIncidents.Where(ti => TrainingHelper.GetUniqueID(ti) == TrainingHelper.GetUniqueID(record)))
                {
                    record.UseForIraining = row.UseForIraining;
                }
            }
            TrainingHelper.UpdateTrainingIncidentRecords(cameraId);
        }

        void on_UseSelectedChanged(object sender, RoutedEventArgs e)
        {
            // The check box only acts when at least one selected row is acknowledged; when it
            // acts, it sets every selected row.
            var all = _filteredIncidents.Where(ti => xDataGrid.SelectedItems.Contains(ti) && ti.Acknowledged);
            if (all.Count() > 0)
            {
                // An indeterminate check box (null) applies nothing.
                if (xUseSelected.IsChecked != null)
                {
                    foreach (UITrainingIncident ti in xDataGrid.SelectedItems)
                    {
                        ti.UseForIraining = xUseSelected.IsChecked.Value;
                    }
                    saveUseForTraining();
                }
            }
            else
            {
                // With no acknowledged row selected, a click is undone by resetting the box to
                // unchecked.
                xUseSelected.IsChecked = false;
            }
        }

        void on_SelectedItemsChanged()
        {
            // Throttled under a shared key so bursts of selection changes recompute the check box
            // at most once per 50-unit interval.
            MiscUtils.DoRarely(50, "SelectedTrainingIncidents", delegate
            {
                var all = _filteredIncidents.Where(ti => xDataGrid.SelectedItems.Contains(ti) && ti.Acknowledged);
                if (all.Count() > 0)
                {
                    UITrainingIncident ti = all.First(); 
                    bool? useForTraining = ti.UseForIraining;

                    // Any disagreement among the acknowledged selected rows makes the box
                    // indeterminate. Example: true, true gives checked; true, false gives null.
                    foreach (UITrainingIncident i in all)
                    {
                        if (i.Acknowledged && (i.UseForIraining != useForTraining || !useForTraining.HasValue))
                        {
                            useForTraining = null;
                            break;
                        }
                    }
                    xUseSelected.Opacity = 1.0;
                    xUseSelected.IsChecked = useForTraining;
                }
                else
                {
                    // Dimmed and unchecked when no acknowledged row is selected, matching
                    // on_UseSelectedChanged, which ignores clicks then.
                    xUseSelected.Opacity = Constants.OpacityDisabled;
                    xUseSelected.IsChecked = false;
                }
            }, false);
        }

        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // The handler listens to a static event, so it is attached only while visible;
                // hidden grids do not react to check boxes elsewhere. A new delegate of the same
                // method and target still removes the earlier one.
                ViqCheckBox.EventPreviewMouseLeftButtonUp += new GenericEventHandler<ViqCheckBox>(ViqCheckBox_EventPreviewMouseLeftButtonUp);
            }
            else
            {
                ViqCheckBox.EventPreviewMouseLeftButtonUp -= new GenericEventHandler<ViqCheckBox>(ViqCheckBox_EventPreviewMouseLeftButtonUp);
            }
        }

        void ViqCheckBox_EventPreviewMouseLeftButtonUp(ViqCheckBox cb)
        {
            // Only Shift-clicks fill a range; plain clicks are left to the check box.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                return;
            }

            DataRow dataRow = xDataGrid.FindRowAtMousePoint();
            if (dataRow == null)
            {
                return;
            }
            UITrainingIncident clickedIncident = dataRow.DataContext as UITrainingIncident;
            // Indexes come from the grid's Items, that is, in the view's sorted order, not the
            // source order.
            int clickedIndex = xDataGrid.Items.IndexOf(clickedIncident);
            if (clickedIndex < 0)
            {
                return;
            }

            // Deferred so that the row shift in TrainingDataGrid_PreviewMouseLeftButtonUp has
            // taken place; _oldLastSelected then holds the row clicked before this one, the
            // anchor.
            MiscUtils.DoAfterMilliseconds(10, delegate
            {
                if (_oldLastSelected == null)
                {
                    return;
                }

                UITrainingIncident lastIncident = _oldLastSelected;
                int lastIndex = xDataGrid.Items.IndexOf(lastIncident);
                if (lastIndex < 0)
                {
                    return;
                }

                int step = 1;
                if (lastIndex > clickedIndex)
                {
                    step = -1;
                }
                // Walks from the anchor towards the clicked row, stopping before it. Example:
                // anchor 2, clicked 5 sets rows 2, 3, 4; anchor 5, clicked 2 steps -1 through 5,
                // 4, 3. Each row takes the anchor's value and is added to the selection.
                for (int i = lastIndex; i != clickedIndex; i += step)
                {
                    UITrainingIncident between = xDataGrid.Items[i] as UITrainingIncident;

                    between.UseForIraining = lastIncident.UseForIraining;
                    if (!xDataGrid.SelectedItems.Contains(between))
                    {
                        xDataGrid.SelectedItems.Add(between);
                    }
                }
                // The clicked row is set last, overriding whatever its own check box toggled it
                // to.
                clickedIncident.UseForIraining = lastIncident.UseForIraining;
                saveUseForTraining();
            });
        }

        private void TrainingDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataRow dataRow = xDataGrid.FindRowAtMousePoint();
            if (dataRow == null)
            {
                return;
            }
            UITrainingIncident clickedIncident = dataRow.DataContext as UITrainingIncident;

            // clickedIncident may be null when the row's data is not a training incident; it is
            // stored as is.
            _oldLastSelected = _lastSelected;
            _lastSelected = clickedIncident;
        }
	}
}
