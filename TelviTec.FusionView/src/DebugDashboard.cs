using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    /// <summary>
    /// A developer's window that mirrors the values read from debug.ini.
    /// </summary>
    public static class DebugDashboard
    {
        private static Window _window;
        private static TextBlock _mirror;

        /// <summary>
        /// Reads debug.ini again and shows the dashboard.
        /// </summary>
        public static void LoadDebugIniAndOpen()
        {
            DebugIni.LoadDebugIni();
            if (_window == null)
            {
                _mirror = new TextBlock { Margin = new Thickness(8), FontFamily = new System.Windows.Media.FontFamily("Consolas") };
                _window = new Window { Title = "Debug Dashboard", SizeToContent = SizeToContent.WidthAndHeight, Content = new ScrollViewer { Content = _mirror } };
                _window.Closed += delegate { _window = null; _mirror = null; };
            }
            RefreshDebugIniDependencies();
            _window.Show();
            _window.Activate();
        }

        /// <summary>
        /// Called after debug.ini is read, so everything that shows its values is brought up to date.
        /// </summary>
        public static void RefreshDebugIniDependencies()
        {
            RefreshDebugIniMirror();
        }

        /// <summary>
        /// Shows the current DebugIni values in the open dashboard; does nothing when it is closed.
        /// </summary>
        public static void RefreshDebugIniMirror()
        {
            if (_mirror == null)
                return;
            StringBuilder text = new StringBuilder();
            foreach (PropertyInfo p in typeof(DebugIni).GetProperties(BindingFlags.Public | BindingFlags.Static))
                text.AppendLine(p.Name + " = " + p.GetValue(null, null));
            foreach (FieldInfo f in typeof(DebugIni).GetFields(BindingFlags.Public | BindingFlags.Static))
                text.AppendLine(f.Name + " = " + f.GetValue(null));
            _mirror.Text = text.ToString();
        }
    }
}
