/*
 * Shows users from a FilteredUsers collection in a ListView whose GridView has a name, second and
 * status column, and keeps their widths fitted to the list's actual width. Camera add and remove
 * calls and Clear go straight to that collection, which is the list's ItemsSource. The selection
 * handler trims the selection to one item, or clears it when selection is turned off, and raises
 * EventSelectionChanged. Layout runs once through on_SizeChanged when the control first has real
 * width, and again on each column header resize, where the last visible column absorbs the
 * leftover width.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;

using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// List of users UI. Be sure to specify the width of the parent for auto-adjust to work
    /// </summary>
    public partial class UserListView : UserControl
    {
        // User selection changed
        public event GenericEventHandler EventSelectionChanged;
        Point _lastMousePt = new Point(-10, -10);
        /// <summary>
        /// When false, the selection handler clears every selection instead of keeping one.
        /// </summary>
        bool _allowsSelection = true;

        // internal state
        bool _showStatus = false;
        /// <summary>
        /// Set while the selection handler edits SelectedItems itself, so the SelectionChanged
        /// events those edits raise return at once instead of recursing.
        /// </summary>
        bool _forced = false;

        // users
        UILogic.FilteredUsers _filteredUsers = new UILogic.FilteredUsers();

        /// <summary>
        /// Constructor
        /// </summary>
        public UserListView()
        {
            InitializeComponent();
            xUserList.ItemsSource = _filteredUsers;

            // set a size-changed event on all the columns
            GridView gridview = xUserList.View as GridView;
            Logger.Assert(gridview != null);
            // Only columns whose header is a Control get the resize hook; resizing any other
            // column does not trigger adjustRightColumnWidth.
            foreach (GridViewColumn gridColumn in gridview.Columns)
            {
                if (gridColumn.Header is Control)
                {
                    ((Control)gridColumn.Header).SizeChanged += new SizeChangedEventHandler(on_ColumnSizeChanged);
                }
            }
        }

        // Gets the selected user
        public UIUser SelectedUser
        {
            get
            {
                return xUserList.SelectedItem as UIUser;
            }
        }

        /// <summary>
        /// Hides FrameworkElement.Width, so code typed as UserListView sizes the inner list rather
        /// than the control.
        /// </summary>
        new public double Width
        {
            get
            {
                return xUserList.Width;
            }
            set
            {
                xUserList.Width = value;
            }
        }

        new public double Height
        {
            get
            {
                return xUserList.Height;
            }
            set
            {
                xUserList.Height = value;
            }
        }

        public bool ShowStatus
        {
            set
            {
                _showStatus = value;

                // Example: ActualWidth 306 gives 300 with status hidden, split 150 and 150 with
                // status at 0; with status shown it is 296, giving about 98.67 for each of the
                // three columns.
                double width = xUserList.ActualWidth - 6;
                if (value)
                    width -= 4;

                GridView gridview = xUserList.View as GridView;
                // Before the list is measured the width is negative and nothing changes;
                // on_SizeChanged applies the layout again later.
                if (gridview == null || width < 0)
                    return;

                if (!value)
                {
                    gridview.Columns[0].Width = width / 2;
                    gridview.Columns[1].Width = width - gridview.Columns[0].Width;
                    // A zero-width status column is how the status is hidden.
                    gridview.Columns[2].Width = 0;
                }
                else
                {
                    gridview.Columns[0].Width =
                        gridview.Columns[1].Width = width / 3;
                    gridview.Columns[2].Width = width - gridview.Columns[0].Width - gridview.Columns[1].Width;
                }
            }
        }

        public bool AllowsSelection
        {
            set
            {
                _allowsSelection = value;
            }
        }

        public void SetColumnWidth(int index, double width)
        {
            // Negative widths and out-of-range indexes are ignored silently.
            if (width < 0)
                return;

            GridView gridview = xUserList.View as GridView;
            Logger.Assert(gridview != null);

            if (index >= 0 && index < gridview.Columns.Count)
            {
                gridview.Columns[index].Width = width;
            }
        }

        public void AddCamera(ServerViqID cameraId)
        {
            _filteredUsers.AddCamera(cameraId);
        }

        public void RemoveCamera(ServerViqID cameraId)
        {
            _filteredUsers.RemoveCamera(cameraId);
        }

        /// <summary>
        ///  Clears all users
        /// </summary>
        public void Clear()
        {
            _filteredUsers.Clear();
        }

        /// <summary>
        /// Causes a refresh in the user-list display
        /// </summary>
        public void UpdateContent()
        {
            // Only a selected FilteredUIUser is refreshed; with no selection or another type
            // nothing happens.
            if (this.SelectedUser is FilteredUIUser)
                ((FilteredUIUser)this.SelectedUser).NotifyPropertiesChanged();
        }

        /// <summary>
        ///  Blocks multiple selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void xUserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guard against recursive selection changes
            if (_forced)
                return;

            if (_allowsSelection == true)
            {
                // Keep only the latest entry selected
                object newItem = null;
                // The newest added item survives; when the change only removed items, newItem
                // stays null and the loop below removes everything.
                if (e.AddedItems.Count > 0)
                    newItem = e.AddedItems[e.AddedItems.Count - 1];

                _forced = true;
                // Walking backwards keeps RemoveAt from shifting items not yet checked.
                for (int i = xUserList.SelectedItems.Count - 1; i >= 0; i--)
                {
                    if (xUserList.SelectedItems[i] != newItem)
                        xUserList.SelectedItems.RemoveAt(i);
                }
                xUserList.SelectedItem = newItem;
                _forced = false;

                // Fires only when selection is allowed; the clearing branch raises no event.
                EventsHelper.Fire(EventSelectionChanged);
            }
            else // does not allow selection, clear the selection
            {
                xUserList.SelectedItems.Clear();
            }
        }

        private void on_ColumnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Skips layout while hidden, when ActualWidth may not be meaningful.
            if (this.IsVisible)
            {
                adjustRightColumnWidth();
            }
        }

        // This function adjusts the ratio of columnwidths to fit the window
        private void adjustRightColumnWidth()
        {
            GridView gridview = xUserList.View as GridView;
            Logger.Assert(gridview != null);

            // Holds the index of the last visible column, which fills the leftover width; the
            // columns before it keep their own widths.
            int visibleColumns = 1;
            if (_showStatus)
                visibleColumns = 2;

            // Ten pixels are held back for the padding between columns.
            double totalColumnWidths = xUserList.ActualWidth - 10; //10px padding between 3 columns
            List<double> columnWidths = new List<double>();

            // Add the column widths
            for (int i = 0; i <= visibleColumns; i++)
            {
                columnWidths.Add(gridview.Columns[i].ActualWidth);
            }

            //Adjust the columns to fit the window
            for (int i = 0; i < visibleColumns; i++)
            {
                // Every column before the last is kept at least 30 wide.
                if (columnWidths[i] < 30)
                {
                    gridview.Columns[i].Width = 30;
                    columnWidths[i] = 30;
                }
                totalColumnWidths -= columnWidths[i];
            }

            //Look for the shifted amount
            if (totalColumnWidths < 30)
            {
                double totalshift = 30 - totalColumnWidths;
                totalColumnWidths = 30;

                //The columns need to be checked to make sure they are 
                //minimized properly, then shifted based on their remaing space.
                for (int i = visibleColumns - 1; i >= 0; i--)
                {
                    double tempWidth = columnWidths[i] - 30;
                    if (tempWidth >= totalshift)
                    {
                        gridview.Columns[i].Width = (columnWidths[i] - totalshift);
                        break;
                    }
                    else
                    {
                        gridview.Columns[i].Width = 30;
                        // A column can give up only its width above 30; the rest of the shift
                        // moves to the column to its left.
                        totalshift -= tempWidth;
                    }
                }
            }

            // The last visible column takes what remains, at least 30 when the shift branch ran.
            gridview.Columns[visibleColumns].Width = totalColumnWidths;
        }

        private void on_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Waits for a real width, applies the stored ShowStatus layout, then unsubscribes so
            // this runs only once.
            if (this.ActualWidth > 6)
            {
                ShowStatus = _showStatus;
                // Goes through the hiding Width property, so it pins xUserList to the control's
                // current width.
                this.Width = this.ActualWidth;
                this.SizeChanged -= new SizeChangedEventHandler(on_SizeChanged);
            }
        }
    }
}
