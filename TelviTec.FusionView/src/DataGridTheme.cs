/*
 * An empty Xceed DataGrid theme, tied to the table view by its target-view attribute.
 */
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;
using System.Windows;

namespace TelviTec.FusionView
{
    [TargetViewAttribute(typeof(TableView))]
    public class DataGridTheme : Theme
    {
        public DataGridTheme()
        {
        }
    }
}
