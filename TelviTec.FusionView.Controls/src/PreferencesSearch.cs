/*
 * Search preferences panel that reads the archive-search flag from the shared Config instance,
 * shows it in a checkbox, and updates a public field on each click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls {
    public partial class PreferencesSearch : UserControl {

        private Config _config = Config.GetInstance();
        public bool IfNoCamerasSearchOnAll;
        public bool IfNoCamerasSearchOnAllInArchive;

        public PreferencesSearch() {
            InitializeComponent();

            Background = Brushes.Transparent;
            xForArchiveSearch.IsChecked = IfNoCamerasSearchOnAllInArchive = _config.IfNoCamerasSearchOnAllInArchive;
        }       

        private void on_xForArchiveSearch_Click(object sender, RoutedEventArgs e) {
            // A null (indeterminate) check state counts as false.
            IfNoCamerasSearchOnAllInArchive = xForArchiveSearch.IsChecked == true;
        }

    }
}
