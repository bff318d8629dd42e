using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;

namespace TelviTec.FusionView
{
    /// <summary>
    /// One login of VerifyCredentials: the user name the cameras were logged in with and a box
    /// for its password, which the user types again to confirm it.
    /// </summary>
    public class VerifyCredentialsEntry : UserControl
    {
        private readonly TextBox _userName = new TextBox { MinWidth = 160, Margin = new Thickness(4) };
        private readonly PasswordBox _password = new PasswordBox { MinWidth = 160, Margin = new Thickness(4) };

        public VerifyCredentialsEntry(UserCredentials credentials)
        {
            _userName.Text = credentials.Name;
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            addRow(grid, 0, UIText.Get("UserName"), _userName);
            addRow(grid, 1, UIText.Get("Password"), _password);
            Content = grid;
        }

        public string UserName
        {
            get { return _userName.Text; }
        }

        public string Password
        {
            get { return _password.Password; }
            set { _password.Password = value; }
        }

        public void SetFocus()
        {
            _password.Focus();
        }

        private static void addRow(Grid grid, int row, string label, Control box)
        {
            TextBlock text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
            Grid.SetRow(text, row);
            Grid.SetRow(box, row);
            Grid.SetColumn(box, 1);
            grid.Children.Add(text);
            grid.Children.Add(box);
        }
    }

    /// <summary>
    /// The thin line VerifyCredentials draws between two logins.
    /// </summary>
    public class HorizontalLine : Separator
    {
    }
}
