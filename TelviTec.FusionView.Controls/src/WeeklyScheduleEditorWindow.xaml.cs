/*
 * Hosts a time interval editor inside a schedule window. Opening the editor disables the window's
 * button groups, and closing it hides the editor and turns the buttons back on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls {
  /// <summary>
  /// Interaction logic for WeeklyScheduleEditorWindow.xaml
  /// </summary>
  public partial class WeeklyScheduleEditorWindow : Window {
    public WeeklyScheduleEditorWindow() {
      InitializeComponent();

      xTimeIntervalEditor.EventTimeRangeClosed += on_EventTimeRangeClosed;
    }


    /// <summary>
    /// Turns the left buttons, the right buttons and Save on or off together, so the user cannot
    /// act on the schedule while the interval editor is open.
    /// </summary>
    private void enableButtons(bool indeed) {
      Misc.Enable(xRightButtons, indeed);
      Misc.Enable(xLeftButtons, indeed);
      Misc.Enable(xSave, indeed);
    } // enableButtons


    private void on_xSave_Click(object sender, RoutedEventArgs e) {
    } // on_xSave_Click


    private void on_xCancel_Click(object sender, RoutedEventArgs e) {
    }


    private void on_xCopyToCameras_Click(object sender, RoutedEventArgs e) {
    }


    private void on_xEditInterval_Click(object sender, RoutedEventArgs e) {
      xTimeIntervalEditor.Visibility = Visibility.Visible;
      enableButtons(false);
    }


    /// <summary>
    /// The ok flag is not read, so both outcomes hide the editor and turn the buttons back on.
    /// </summary>
    private void on_EventTimeRangeClosed(bool ok) {
      xTimeIntervalEditor.Visibility = Visibility.Collapsed;
      enableButtons(true);
    } // on_EventTimeRangeClosed

  }
}
