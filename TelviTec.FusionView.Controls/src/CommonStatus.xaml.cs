using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for CommonStatus.xaml
    /// </summary>
    public partial class CommonStatus : UserControl
    {
        public CommonStatus()
        {
            InitializeComponent();
            // The static event keeps a reference to this control and is never detached here.
            CyvitixStatus.EventCyvitixStatusModified += on_EventCyvitixStatusModified;
        }

        private void on_EventCyvitixStatusModified()
        {
            // Hidden rather than Collapsed, so the strip keeps its layout space when it is empty.
            if (CyvitixStatus.Count > 0)
            {
                // We have an action of some kind it needs doing
                xCommonStatusPanel.Visibility = Visibility.Visible;
                xCommonStatusText.Text = CyvitixStatus.GetNewestShortMessage();
            }
            else
            {
                // No actions to report on
                xCommonStatusPanel.Visibility = Visibility.Hidden;
            }
        }

        private void on_xMore_Click(object sender, RoutedEventArgs e)
        {
            string fullMessage = "";

            // Get all the outstanding messages back
            System.Collections.Generic.List<string> messageList = CyvitixStatus.GetAllFullMessages();

            // Concatenate these messages into the Message Box
            foreach (string message in messageList)
            {
                // Messages are separated by a blank line with none before the first, so a single
                // message is shown unchanged.
                if (fullMessage != "")
                    fullMessage += "\r\n\r\n";
                fullMessage += message;
            }

            // Now show the modeless message box
            CyvitixMessageBox.CloseModeless();
            CyvitixMessageBox.ShowModelessText(fullMessage);
        }

    }
}
