/*
 * Wizard page that, once its resolver control raises EventProblemsResolved, calls the wizard's
 * EnablePage for itself with false.
 */
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.CloudSetup
{
    public partial class ForceLoginDevicesPage : CloudSetupPage
    {
        public ForceLoginDevicesPage()
        {
            InitializeComponent();

            xResolver.EventProblemsResolved += on_EventProblemsResolved;
        }

        void on_EventProblemsResolved()
        {
            // The wizard reference may be unset, in which case the resolved event changes nothing.
            if (_wizard != null)
            {
                _wizard.EnablePage(this, false);
            }
        }
    }
}
