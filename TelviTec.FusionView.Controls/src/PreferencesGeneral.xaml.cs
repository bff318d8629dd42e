/*
 * Holds a connect-on-demand preference: loaded from the shared Config the first time the control
 * becomes visible, then kept in step with the checkbox and exposed read-only through
 * ConnectOnDemand.
 */
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
    public partial class PreferencesGeneral : UserControl
    {
        private bool _connectOnDemand;
        private bool _initialized;

        public PreferencesGeneral()
        {
            InitializeComponent();
            IsVisibleChanged += on_IsVisibleChanged;
        }

        public bool ConnectOnDemand
        {
            get{ return _connectOnDemand;}
        }

        private void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The _initialized flag makes the config load happen once, so hiding and reshowing the
            // control keeps the user's unsaved checkbox choice.
            if (IsVisible && _initialized == false)
            {
                _connectOnDemand = Config.GetInstance().ConnectOnDemand;
                xConnectOnDemand.IsChecked = _connectOnDemand;

                _initialized = true;
            }
        }

        private void on_xConnectOnDemand_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as false.
            _connectOnDemand = xConnectOnDemand.IsChecked == true;
        }
    }
}
