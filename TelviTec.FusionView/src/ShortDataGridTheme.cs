/*
 * Empty Xceed theme class that the attribute ties to the table view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelviTec.FusionView
{
    [Xceed.Wpf.DataGrid.Views.TargetView(typeof(Xceed.Wpf.DataGrid.Views.TableView))]
    public class ShortDataGridTheme : Xceed.Wpf.DataGrid.Views.Theme
    {
    
    }
}
