using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraImageRange : UserControl
    {
        public CameraImageRange()
        {
            InitializeComponent();
        }


        // Executes when one of the color choies is selected
        private void OnRangeSelect( object sender, RoutedEventArgs e )
        {
            // Actions
            switch ( RangeSelector.SelectedIndex )
            {
                // Zero-based, so 3 is the fourth, custom choice.
                case 3:
                    {
                        // Show the custom range grid panel
                        CustomRangePanel.Visibility = Visibility.Visible;
                        break;
                    }
                // Also runs for -1 when the selection is cleared, so the panel hides whenever the
                // custom choice is not selected.
                default:
                    {
                        // Hide the custom range grid panel
                        CustomRangePanel.Visibility = Visibility.Collapsed;
                        break;
                    }
            }
        }
    }
}
