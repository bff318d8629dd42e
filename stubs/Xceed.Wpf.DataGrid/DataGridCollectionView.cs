// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): the view a grid shows
// its source collection through (sorting via SortDescriptions, live updates from the source).
using System.Collections;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IList source)
            : base(source)
        {
        }
    }
}
