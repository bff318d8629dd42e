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

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemsChanged?.Invoke();
        }
    }
}
