/*
 * Code-behind for a CloudSetupPage whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace TelviTec.FusionView.CloudSetup
{
  public partial class TreeSetupPage : CloudSetupPage
  {
    public TreeSetupPage()
    {
      InitializeComponent();
    }
  }
}
