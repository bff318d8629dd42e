// Stand-in for the Xceed DataGrid for WPF (see Xceed.Wpf.DataGrid.csproj): assembly attributes.
using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: InternalsVisibleTo("FusionView.Tests")]
