using System.Windows;
using System.Windows.Controls;

namespace TelviTec.FusionView.CloudSetup
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage: CloudSetupPage
    {
        public FinishPage()
        {
            // Loads the controls defined in FinishPage.xaml; named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
