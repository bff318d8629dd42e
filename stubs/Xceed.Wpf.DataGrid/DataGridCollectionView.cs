// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): the view a grid shows
// its source collection through (sorting via SortDescriptions, live updates from the source).
using System.Collections;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IEnumerable source)
            : base(source as IList ?? toList(source))
        {
        }

        private static IList toList(IEnumerable source)
        {
            ArrayList list = new ArrayList();
            foreach (object item in source)
                list.Add(item);
            return list;
        }
    }
}
