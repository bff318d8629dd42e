// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): the view a grid shows
// its source collection through (sorting via SortDescriptions, live updates from the source).
// Like the library, over a DataView it hands out the DataRows themselves, not DataRowViews.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IList source)
            : base(source is DataView ? new DataViewRows((DataView)source) : source)
        {
        }
    }

    /// <summary>
    /// The rows a DataView shows, in its order, following the rows it adds, changes, removes and filters;
    /// its item properties are the view's columns.
    /// </summary>
    internal class DataViewRows : ObservableCollection<object>, ITypedList
    {
        private readonly DataView _view;

        internal DataViewRows(DataView view)
        {
            _view = view;
            reload();
            _view.ListChanged += on_ListChanged;
        }

        private void reload()
        {
            Items.Clear();
            foreach (DataRowView row in _view)
                Items.Add(row.Row);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void on_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    Insert(e.NewIndex, _view[e.NewIndex].Row);
                    break;
                case ListChangedType.ItemDeleted:
                    RemoveAt(e.NewIndex);
                    break;
                case ListChangedType.ItemChanged:
                    // a DataRow tells nobody of its changes: the rows are shown again, keeping the selection a Replace drops
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
                case ListChangedType.ItemMoved:
                    Move(e.OldIndex, e.NewIndex);
                    break;
                case ListChangedType.Reset:
                    reload();
                    break;
            }
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return ((ITypedList)_view).GetItemProperties(listAccessors);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return ((ITypedList)_view).GetListName(listAccessors);
        }
    }
}
