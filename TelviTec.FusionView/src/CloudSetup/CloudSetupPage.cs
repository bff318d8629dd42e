/*
 * Serves as the base for pages shown inside a CloudSetupWizard window. On each visibility change
 * it looks up its hosting wizard until one is found, registers itself as the wizard's current page
 * when none is set yet, and mirrors its visibility onto the toggle button kept in its Tag.
 */
using System.Windows.Controls;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.ControlLib;


namespace TelviTec.FusionView.CloudSetup
{
    public class CloudSetupPage : UserControl
    {
        private string _pageTitle;
        protected CloudSetupWizard _wizard;
        protected Logger _log = Logger.GetInstance();

        public CloudSetupPage()
        {
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(on_IsVisibleChanged);
        }
        /// <summary>
        /// Callback for IsVisible change
        /// </summary>
        void on_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                _log.Write("Page {0} is visible", this.GetType());

                // The lookup waits for the page to become visible because Window.GetWindow finds
                // no window before the page is in one; if it still returns null, the next visible
                // change tries again.
                if (_wizard == null)
                {
                    _wizard = Window.GetWindow(this) as CloudSetupWizard;
                    // Handle the case when the first page presented is the page who's visibility changed first
                    if( _wizard != null && _wizard.CurrentPage == null)
                    {
                        _wizard.CurrentPage = this;
                    }
                }
            }
            // This runs on hide as well as show, so the button is released when the page is
            // hidden; a Tag that is not a ViqTextToggleButton skips it.
            if (ToggleButton != null)
            {
                ToggleButton.IsPressed = this.IsVisible;
            }
        }

        public ViqTextToggleButton ToggleButton
        {
            get
            {
                return Tag as ViqTextToggleButton;
            }
        }
        public string PageTitle
        {
            get { return _pageTitle; }
            set { this._pageTitle = value; }
        }
    }
}
