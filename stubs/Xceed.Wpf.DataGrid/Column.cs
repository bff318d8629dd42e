// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): a grid column, shown
// through a WPF GridViewColumn bound to the item property (or DataRow field) named by FieldName.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class Column
    {
        private bool _visible = true;
        internal readonly GridViewColumn ViewColumn = new GridViewColumn();
        internal event EventHandler VisibleChanged;

        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                _fieldName = value;
                // a DataRow (the item over a DataView) has its fields behind its indexer
                ViewColumn.DisplayMemberBinding = new PriorityBinding { Bindings = { new Binding(value), new Binding("[" + value + "]") } };
                if (ViewColumn.Header == null)
                    ViewColumn.Header = value;
            }
        }
        private string _fieldName;

        public object Title
        {
            get { return ViewColumn.Header; }
            set { ViewColumn.Header = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ColumnCollection : ObservableCollection<Column>
    {
        public Column this[string fieldName]
        {
            get
            {
                foreach (Column column in this)
                    if (column.FieldName == fieldName)
                        return column;
                return null;
            }
        }
    }
}
