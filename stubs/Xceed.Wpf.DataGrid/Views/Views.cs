// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): the view/theme types
// that 001 names. The stand-in always shows a table (GridView), so a theme adds nothing to it.
using System;

namespace Xceed.Wpf.DataGrid.Views
{
    public class TableView
    {
    }

    public abstract class Theme
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TargetViewAttribute : Attribute
    {
        public TargetViewAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; private set; }
    }
}
