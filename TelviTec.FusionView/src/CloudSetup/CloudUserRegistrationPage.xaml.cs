/*
 * Cloud setup page whose code only builds its XAML-defined layout when constructed.
 */
namespace TelviTec.FusionView.CloudSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CloudUserRegistrationPage.xaml
    /// </summary>
    public partial class CloudUserRegistrationPage : CloudSetupPage
    {
        public CloudUserRegistrationPage()
        {
            // Creates the XAML-declared controls; they are unusable before this call.
            InitializeComponent();
        }
    }
}
