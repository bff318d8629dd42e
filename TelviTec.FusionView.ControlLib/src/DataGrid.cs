using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelviTec.FusionView.Utilities;
using Xceed.Wpf.DataGrid;

namespace TelviTec.FusionView.ControlLib
{
    /// <summary>
    /// The program's table: an Xceed DataGridControl that finds the row under the mouse, scrolls
    /// to an item index, shades alternate rows and reports selection changes without arguments.
    /// </summary>
    public class DataGrid : DataGridControl
    {
        private static readonly Brush _evenRowBrush = Brushes.Transparent;
        private static readonly Brush _oddRowBrush = new SolidColorBrush(Color.FromArgb(0x20, 0x80, 0x80, 0x80));

        public event GenericEventHandler SelectedItemsChanged;

        /// <summary>The row under the mouse pointer, or null.</summary>
        public DataRow FindRowAtMousePoint()
        {
            DependencyObject hit = InputHitTest(Mouse.GetPosition(this)) as DependencyObject;
            while (hit != null && !(hit is DataRow) && hit != this)
                hit = hit is Visual ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            return hit as DataRow;
        }

        public void ScrollToIndex(int index)
        {
            if (index >= 0 && index < Items.Count)
                ScrollIntoView(Items[index]);
        }

        /// <summary>The index of the first row in view; -1 when there is none.</summary>
        public int GetTopVisibleIndex()
        {
            if (Items.Count == 0)
                return -1;
            ScrollViewer viewer = findScrollViewer(this);
            // Rows scroll one item at a time, so the offset counts items.
            return viewer == null ? 0 : Math.Min((int)viewer.VerticalOffset, Items.Count - 1);
        }

        /// <summary>How many rows fit in view.</summary>
        public double GetNumItemsPerPage()
        {
            ScrollViewer viewer = findScrollViewer(this);
            return viewer == null ? 0 : viewer.ViewportHeight;
        }

        /// <summary>Shades every other row of those shown.</summary>
        public void SetRowBackgrounds()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                DataRow row = GetContainerFromIndex(i) as DataRow;
                if (row != null)
                    row.Background = i % 2 == 0 ? _evenRowBrush : _oddRowBrush;
            }
        }

        private static ScrollViewer findScrollViewer(DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                ScrollViewer viewer = child as ScrollViewer ?? findScrollViewer(child);
                if (viewer != null)
                    return viewer;
            }
            return null;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemsChanged?.Invoke();
        }
    }
}
