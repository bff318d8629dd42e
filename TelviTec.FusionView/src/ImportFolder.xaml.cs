/*
 * WPF control code-behind that, after loading its XAML, gives its item list the current import
 * manager.
 */
using System.Windows.Controls;
using System.Windows;

namespace TelviTec.FusionView
{
    public partial class ImportFolder : UserControl
    {
        public ImportFolder()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because ItemsList exists only once the XAML has
            // loaded.
            ItemsList.Manager = UILogic.ExportedItemsManager.CurrentImportManager;
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void on_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
