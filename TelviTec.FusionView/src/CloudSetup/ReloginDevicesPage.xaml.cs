namespace TelviTec.FusionView.CloudSetup
{
    /// <summary>
    /// Interaction logic for ReloginDevicesPage.xaml
    /// </summary>
    public partial class ReloginDevicesPage : CloudSetupPage
    {
        public ReloginDevicesPage()
        {
            // Builds the XAML content, including xResolver, so access xResolver only afterwards.
            InitializeComponent();
        }
    }
}
