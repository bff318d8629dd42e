// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): the container of one
// item (row) of a DataGridControl.
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public class DataRow : ListViewItem
    {
    }
}
