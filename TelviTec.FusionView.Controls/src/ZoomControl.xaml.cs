/*
 * A WPF user control that turns presses on its zoom buttons into zoom-in, zoom-out, zoom-stop and
 * zoom-home events for listeners. It also keeps the home button enabled while zooming or PTZ
 * control is active. Both flag setters apply this shared rule, so each one recomputes the home
 * button's state from both flags.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TelviTec.FusionView.Utilities;


namespace TelviTec.FusionView.Controls
{
    public partial class ZoomControl : UserControl
    {
        public ZoomControl()
        {
            InitializeComponent();
        }

        public bool IsZooming
        {
            get
            {
                return _isZooming;
            }
            set
            {
                _isZooming = value;
                // Home stays enabled while PTZ control is on, whatever value is given. For
                // example, IsControllingPTZ true with value false still enables it.
                bool e = (IsControllingPTZ) ? true : value;
                UISupport.Misc.Enable(xZoomHome, e);
            }
        }

        public bool IsControllingPTZ
        {
            get
            {
                return _isControllingPTZ;
            }
            set
            {
                _isControllingPTZ = value;
                // This is the same rule as the IsZooming setter, so whichever setter ran last
                // decides the button's state from both flags.
                bool e = (value || IsZooming);
                UISupport.Misc.Enable(xZoomHome, e);
            }
        }

        /* zoom */
        private void xZoomIn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EventsHelper.Fire(EventZoomIn);
        }

        private void xZoomOut_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EventsHelper.Fire(EventZoomOut);
        }

        private void on_ZoomStop(object sender, MouseButtonEventArgs e)
        {
            EventsHelper.Fire(EventZoomStop);
        }

        private void xZoomHome_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            EventsHelper.Fire(EventZoomHome);
        }

        public event GenericEventHandler EventZoomIn;
        public event GenericEventHandler EventZoomOut;
        public event GenericEventHandler EventZoomStop;
        public event GenericEventHandler EventZoomHome;

        private bool _isControllingPTZ;
        private bool _isZooming;
    }
}
