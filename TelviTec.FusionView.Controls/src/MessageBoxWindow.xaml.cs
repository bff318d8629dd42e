/*
 * Asks the user to confirm or cancel in a modal dialog with a caller-supplied title, message and
 * button labels. Show builds the dialog, owns it to the active window, blocks in ShowDialog and
 * then returns the OK field.
 */
#region Using Directives

using System.Windows;

using Utils = TelviTec.FusionView.UISupport.Misc;

#endregion // Using Directives

namespace TelviTec.FusionView.Controls
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        // *** PUBLIC ***

        #region Fields

        public bool OK;

        #endregion // Fields
        #region Constructor

        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        #endregion // COnstructor
        #region Methods

        /// <summary>
        /// Returns true only when the OK button closed the dialog; Cancel or any other way of
        /// closing leaves OK false.
        /// </summary>
        public static bool Show(string title, string text, string okText, string cancelText)
        {
            bool bRes = false;
            MessageBoxWindow dlg = new MessageBoxWindow();
            dlg.Owner = Utilities.MiscUtils.GetActiveWindow();
            dlg.Title = title;
            dlg.Text  = text;
            dlg.OKText = okText;
            dlg.CancelText  = cancelText;
            dlg.ShowDialog();
            bRes = dlg.OK;
            return bRes;
        }

        #endregion // Methods
        #region Properties

        public string Text
        {
            get { return xText.Text; }
            set { xText.Text = value; }
        }

        public string OKText
        {
            // Gives null if the button content was set to something other than a string.
            get { return xOK.Content as string; } 
            set { xOK.Content = value; } 
        }

        public string CancelText
        {
            get { return xCancel.Content as string;  } 
            set { xCancel.Content = value; }
        }

        #endregion // Properties

        #region Event Handlers

        /// <summary>
        /// OK is set before Close so that Show reads true once ShowDialog returns.
        /// </summary>
        private void onOK(object sender, RoutedEventArgs e)
        {
            this.OK = true;
            this.Close();
        }

        private void onCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion // Event Handlers
    }
}
