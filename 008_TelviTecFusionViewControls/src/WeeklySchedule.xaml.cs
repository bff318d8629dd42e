namespace TelviTec.FusionView.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using TelviTec.FusionView.UILogic;
    using TelviTec.TelviTecWS;
    using TelviTec.FusionView.UILogic.Models;

    /// <summary>
    /// Interaction logic for WeeklySchedule.xaml
    /// </summary>
    public partial class WeeklySchedule : UserControl
    {
        public WeeklySchedule()
        {
            // Loads the look defined in this control's markup file.
            InitializeComponent();
        }
    }
}
