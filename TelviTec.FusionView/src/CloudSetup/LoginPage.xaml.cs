namespace TelviTec.FusionView.CloudSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : CloudSetupPage
    {
        private const int MIN_PASSWORD_LENGTH = 4;

        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets whether the user provided credentials are valid or not.
        /// </summary>
        public bool AreUserCredentialsValid
        {
            get
            {
                // Both values are trimmed, so a blank name fails and padding never counts toward
                // the minimum: " abc " trims to 3 and fails.
                return (this.xLogonName.Text.Trim().Length > 0 &&
                   this.xPassword.Password.Trim().Length >= MIN_PASSWORD_LENGTH);
            }
        }
    }
}
