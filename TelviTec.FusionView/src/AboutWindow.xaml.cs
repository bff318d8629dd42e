/*
 * Shows an about dialog that fills its text from a localized format string with the entry
 * assembly's version and the last write time of its executable, and lets the user open the link
 * shown or close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Reflection;
using System.IO;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            System.Reflection.Assembly me = System.Reflection.Assembly.GetEntryAssembly();
            Version meVer = me.GetName().Version;
            // The date shown is the file's timestamp, so the path is built from the startup folder
            // plus the assembly name with an .exe extension.
            string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, me.GetName().Name + ".exe");
            FileInfo fi = new FileInfo(path);

            // xAbout exists only after InitializeComponent runs, so the text is set after it.
            InitializeComponent();
            xAbout.Text = string.Format(UIText.Get("AboutTextFormat"), meVer, fi.LastWriteTime);
        }

        private void xTelviTecUrl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = xTelviTecUrl.Text;
            // UseShellExecute hands the link text to the shell, which picks the program that opens
            // it.
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }

        private void on_xClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
