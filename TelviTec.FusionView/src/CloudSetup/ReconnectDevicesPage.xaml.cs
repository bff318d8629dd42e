/*
 * Code-behind for a cloud setup page that adds no members beyond a constructor, so everything the
 * page shows comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using TelviTec.FusionView.Controls;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using System.Windows.Interop;
using TelviTec.FusionView.Utilities;
using System.Windows.Threading;
namespace TelviTec.FusionView.CloudSetup
{
    /// <summary>
    /// Interaction logic for ReconnectDevicesPage.xaml
    /// </summary>
    public partial class ReconnectDevicesPage : CloudSetupPage
    {

        public ReconnectDevicesPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // returns, so any code added to the constructor must come after it.
            InitializeComponent();
        }
    }
}
