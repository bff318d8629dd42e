/*
 * Code-behind for a WPF user control whose constructor builds its XAML-defined content.
 */
namespace TelviTec.FusionView.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using TelviTec.FusionView.UILogic;

    /// <summary>
    /// Interaction logic for WeeklySchedule.xaml
    /// </summary>
    public partial class WeeklySchedule : UserControl
    {
        public WeeklySchedule()
        {
            // Loads the markup, so named elements stay null until this call.
            InitializeComponent();
        }
    }
}
