/*
 * Cloud setup page that builds its XAML-declared layout on construction and leaves its apply
 * handler empty.
 */
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView.CloudSetup
{
	public partial class CloudUserGroupsPage : CloudSetupPage
	{
		public CloudUserGroupsPage()
		{		
			// Named XAML elements stay null until this call has run.
			InitializeComponent();
		}

		void on_Apply(object sender, RoutedEventArgs e)
		{
		}
	}


}
