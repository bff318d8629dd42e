using System.Windows;
using System.Windows.Controls;

namespace TelviTec.FusionView
{
	/// <summary>
	/// Interaction logic for Reports.xaml
	/// </summary>
	public partial class Reports : Window
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public Reports()
		{
			// Loads Reports.xaml; OK_Button and LayoutRoot stay null until this runs.
			this.InitializeComponent();
		}
	}
	
}
