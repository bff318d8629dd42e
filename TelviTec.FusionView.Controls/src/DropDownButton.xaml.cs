/*
 * Manages a button with a drop-down list of string-tagged entries: the first entry added fills the
 * main button, and every entry, the first included, becomes a button in a popup list. Pressing a
 * list entry captures the mouse, may copy that entry onto the main button, and raises a down event
 * with its tag and text. The release, seen by the control's own preview handler, clears the
 * pressed entry, releases capture, raises an up event and closes the popup. The pressed entry
 * field is shared between these handlers and also keeps the popup open while an entry is held.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for DropDownButton.xaml
	/// </summary>
	public partial class DropDownButton : UserControl
	{
        /// <summary>
        /// Raised with the pressed entry's tag and text as soon as the left button goes down on it.
        /// </summary>
        public event GenericEventHandler<string, string> EventDropDownButtonDown;
        /// <summary>
        /// Raised with the same tag and text on release, just before the popup closes.
        /// </summary>
        public event GenericEventHandler<string, string> EventDropDownButtonUp;

        #region Private
        Logger _log = Logger.GetInstance();
        /// <summary>
        /// Entries added since the last Clear; zero means the next Add also fills the main button.
        /// </summary>
        int _count = 0;
        bool _isPromotingLastUsed = false;
        /// <summary>
        /// Non-null only between pressing a list entry and the next left-button release.
        /// </summary>
        Button _buttonOnDuty = null;
		#endregion

        #region Constructor(s)

        public DropDownButton()
		{
			// Required to initialize variables
			InitializeComponent();

            // Hooked on the whole control so the release is seen wherever the mouse is over the
            // control, including after it has captured the mouse.
            this.PreviewMouseLeftButtonUp += on_MouseLeftButtonUp;
		}
		#endregion

        #region Public
        public bool IsPromotingLastUsed
        {
            get { return _isPromotingLastUsed; }
            set { _isPromotingLastUsed = value; }
        }

        public string MainID
        {
            // Empty until an entry has put a string tag on the main button.
            get { return (xMainButton.Tag as string) ?? ""; }
        }

        public void Clear()
        {
            // The popup starts one control height tall and each added entry adds another.
            xPopup.Height = this.Height;
            xRest.Children.Clear();
            xDropperGrid.Visibility = Visibility.Hidden;
            _count = 0;
        }

        public void Add(string tag, string name)
        {
            // With Height 30, three Adds leave the popup 120 tall, and the dropper is shown from
            // the second Add on.
            if (_count == 0)
            {
                xPopup.Height = this.Height;

                fillMainButton(tag, name);
                
                addButtonToTheRest(tag, name);
            }
            else
            {
                addButtonToTheRest(tag, name);

                xDropperGrid.Visibility = Visibility.Visible;
            }
            _count++;
        }

        #endregion

        #region Private
        private void fillMainButton(string tag, string name)
        {
            xMainButton.Tag = tag;
            xMainButton.Content = makeTextBlock(name);

            xMainButtonAlias.Tag = tag;
            xMainButtonAlias.Content = makeTextBlock(name);
        }

        private void addButtonToTheRest(string tag, string name)
        {
            var button = new Button();
            button.Style = xMainButton.Style;
            button.Width = this.Width;
            button.Height = this.Height;
            button.PreviewMouseLeftButtonDown += on_MouseLeftButtonDown;
            button.Content = makeTextBlock(name, true);
            button.Tag = tag;
            xRest.Children.Add(button);

            // Keeps the popup tall enough to show every entry.
            xPopup.Height += button.Height;
        }

        private TextBlock makeTextBlock(string text, bool leftAlign = false)
        {
            var tb = new TextBlock();
            // The text is 30 units narrower than the control.
            tb.Width = this.Width - 30;
            tb.Text = text;
            if(leftAlign)
            {
                tb.TextAlignment = TextAlignment.Left;
            }
            else
            {
                tb.TextAlignment = TextAlignment.Center;
            }
            tb.Padding = new Thickness(2);
            return (tb); 
        }

        private void on_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var id = (button.Tag as string);
                _log.WriteAction("DropDownButton: on_MouseLeftButtonDown: {0}", id);

                var name = "";
                var tb = button.Content as TextBlock;
                if (tb != null)
                {
                    // Remembered so the release handler knows which entry to report.
                    _buttonOnDuty = button;

                    // While an entry is held, mouse moves and double clicks on the control are
                    // swallowed.
                    this.PreviewMouseMove += on_PreviewMouseMove;
                    this.PreviewMouseDoubleClick += on_PreviewMouseDoubleClick;
                    // Capturing lets the release reach this control even if the pointer has moved
                    // off it.
                    this.CaptureMouse();

                    name = tb.Text;

                    // An entry with empty text is never copied onto the main button.
                    if (IsPromotingLastUsed && !string.IsNullOrEmpty(name))
                    {
                        fillMainButton(id, name);
                    }

                    EventsHelper.Fire(EventDropDownButtonDown, id, name);
                }
            }
        }

        private void on_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void on_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void on_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var button = _buttonOnDuty;
            // Cleared first so the popup's mouse-leave handler may close it again.
            _buttonOnDuty = null;

            // Runs on every left release, so the handlers and the capture are undone even when no
            // entry was pressed.
            this.PreviewMouseMove -= on_PreviewMouseMove;
            this.PreviewMouseDoubleClick -= on_PreviewMouseDoubleClick;
            this.ReleaseMouseCapture();

            if (button != null)
            {
                var id = (button.Tag as string);
                _log.WriteAction("DropDownButton: on_MouseLeftButtonUp: {0}", id);

                var name = "";
                var tb = button.Content as TextBlock;
                if (tb != null)
                {
                    name = tb.Text;
                }
                EventsHelper.Fire(EventDropDownButtonUp, id, name);

                // Only a release that follows a pressed entry closes the popup.
                xPopup.IsOpen = false;
            }
        }

        private void on_xDropper_MouseEnter(object sender, MouseEventArgs e)
        {
            xPopup.IsOpen = true;
        }
        
        private void on_xPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            // Keeps the popup open while an entry is held down.
            if(_buttonOnDuty == null)
            {
                xPopup.IsOpen = false;
            }
        }
        
        private void on_Loaded(object sender, RoutedEventArgs e)
        {
            // The chained assignment gives all three buttons the control's height.
            xMainButton.Height = 
            xMainButtonAlias.Height = 
            xDropper.Height = 
                this.Height;

            // One unit wider than the control.
            xPopup.Width = 
                this.Width + 1;
        }

        private void on_xDropperAlias_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse press as handled so it goes no further.
            e.Handled = true;
        }
        #endregion
    }
}
