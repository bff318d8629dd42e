/*
 * Switches the two ATW setting panels of this camera control to match the index chosen in
 * ATWModeSelector. Each selection event sets both panels' visibility, so what is shown depends
 * only on the current index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class CameraATW : UserControl
    {
        public CameraATW()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void OnATWModeSelect(object sender, RoutedEventArgs e)
        {
            // Indexes 0 and 1 show the normal panel, 2 hides both, and 3 shows only the manual
            // panel. Any other index, such as -1 with no selection, leaves both panels as they
            // were.
            if (ATWModeSelector.SelectedIndex == 0)
            {
                ATWNormalPanel.Visibility = Visibility.Visible;
                ATWManualPanel.Visibility = Visibility.Hidden;
            }
            if (ATWModeSelector.SelectedIndex == 1)
            {
                ATWNormalPanel.Visibility = Visibility.Visible;
                ATWManualPanel.Visibility = Visibility.Hidden;
            }
            if (ATWModeSelector.SelectedIndex == 2)
            {
                ATWNormalPanel.Visibility = Visibility.Hidden;
                ATWManualPanel.Visibility = Visibility.Hidden;
            }
            if (ATWModeSelector.SelectedIndex == 3)
            {
                ATWNormalPanel.Visibility = Visibility.Hidden;
                ATWManualPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
