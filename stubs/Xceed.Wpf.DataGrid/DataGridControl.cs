// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): the grid, a WPF
// ListView showing its Columns in a GridView. Like the library it stands for, it creates a column
// for each property of its items that no column names yet, and it refuses to start unlicensed.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ListView
    {
        private readonly ColumnCollection _columns = new ColumnCollection();
        private readonly GridView _gridView = new GridView();

        public DataGridControl()
        {
            Licenser.CheckLicense(GetType());
            SelectionMode = SelectionMode.Extended;
            View = _gridView;
            _columns.CollectionChanged += on_ColumnsChanged;
        }

        public ColumnCollection Columns
        {
            get { return _columns; }
        }

        public DependencyObject GetContainerFromIndex(int index)
        {
            return ItemContainerGenerator.ContainerFromIndex(index);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRow;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            var properties = ((IItemProperties)Items).ItemProperties;
            if (properties == null)
                return;
            foreach (ItemPropertyInfo property in properties)
            {
                if (_columns[property.Name] == null)
                    _columns.Add(new Column { FieldName = property.Name });
            }
        }

        private void on_ColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (Column column in e.NewItems)
                    column.VisibleChanged += (s, a) => showColumns();
            showColumns();
        }

        private void showColumns()
        {
            _gridView.Columns.Clear();
            foreach (Column column in _columns)
            {
                if (column.Visible)
                    _gridView.Columns.Add(column.ViewColumn);
            }
        }
    }
}
