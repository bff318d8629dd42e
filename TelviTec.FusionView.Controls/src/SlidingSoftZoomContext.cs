/*
 * Shows a zoomed view of a video player in a bottom-anchored sliding strip that hosts one
 * SoftZoomContext. The first instance built in the master process stores itself in the static _me,
 * and static EnterSoftZoom and ExitSoftZoom calls act on that instance. Setting Width recomputes
 * the strip's height from the zoom view's aspect ratio, capped at _maxHeight. The expand button
 * switches whether the zoom view may open, and its label is refreshed to match.
 */
using System.Windows;

namespace TelviTec.FusionView.Controls
{
    public class SlidingSoftZoomContext : SlidingPanel
    {
        private SoftZoomContext _softZoomContext;

        public SlidingSoftZoomContext()
        {
            // Non-master processes and any instance built after _me is set return here, so they
            // leave _softZoomContext unset and never become _me.
            if( !FusionView.Utilities.MiscUtils.IsMasterProcess )
                return;

            if( _me != null )
                return;

            _softZoomContext = new SoftZoomContext();
            _softZoomContext.HorizontalAlignment = HorizontalAlignment.Center;
            _softZoomContext.VerticalAlignment = VerticalAlignment.Top;
            _softZoomContext.Margin = new Thickness( 0, 20, 0, 0 );
            // The zoom view stays collapsed until SmoothCompleted reports that the panel has
            // opened.
            _softZoomContext.Visibility = Visibility.Collapsed;
            AddControl( _softZoomContext );

            ExpandButtonHeight = 18;

            this.VerticalAlignment = VerticalAlignment.Bottom;

            updateExpandButton();
            // The strip starts at zero height, so nothing shows until it opens.
            this.Height = 0;
            xSlidingPanel.Visibility = Visibility.Hidden;
            xResidentPanel.Visibility = Visibility.Visible;

            _me = this;
            xSlidingPanel.Height = 0;
        }


        public override void SmoothCompleted( bool isOpen )
        {
            if( isOpen )
                _softZoomContext.Visibility = Visibility.Visible;
        }


        public new double Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;

                if( _softZoomContext != null && _softZoomContext.xZoomerContainer.Visibility == Visibility.Visible )
                {
                    // The extra 20 matches the zoom view's top margin. Example: Width 400 and
                    // AspectRatio 4/3 give 300 + 20 = 320, which is capped to 250, so the zoom
                    // view gets 230.
                    double maxHeight = ( Width / _softZoomContext.AspectRatio ) + 20;
                    if( maxHeight > _maxHeight )
                        maxHeight = _maxHeight;

                    MaxHeight = maxHeight;

                    // A closed strip keeps its current height, but MaxHeight is still updated for
                    // the next open.
                    if( IsOpen )
                    {
                        xSlidingPanel.Height = maxHeight;
                        this.Height = maxHeight;
                    }
                    
                    _softZoomContext.Height = maxHeight - 20;
                }
            }
        }

        /// <summary>
        /// EnterSoftZoom resets this to true, and ExitSoftZoom closes the strip only while it is
        /// true.
        /// </summary>
        public static bool WhenExitingClose = true;

        public static void EnterSoftZoom( string cameraName, VideoPlayer videoPlayer )
        {
            WhenExitingClose = true;
            if( _me != null )
                _me.enterSoftZoom( cameraName, videoPlayer );
        }


        /// <summary>
        /// The exit happens only if the requesting player is the one being monitored, so exits from
        /// other players leave the zoom view in place.
        /// </summary>
        public static void ExitSoftZoom( VideoPlayer requestor )
        {
            if( _me != null && SoftZoomContext.MonitoredPlayer == requestor )
                ExitSoftZoom();
        }

        public static void ExitSoftZoom()
        {
            if( _me != null )
            {
                SoftZoomContext.HideZoomerContext();

                if( WhenExitingClose && _me.IsOpen )
                    _me.smoothClose();
            }
        }

        static private SlidingSoftZoomContext _me;
        private double _maxHeight = 250;


        private void enterSoftZoom( string cameraName, VideoPlayer videoPlayer )
        {
            SoftZoomContext.InitZoomerContext( _softZoomContext, videoPlayer );
            SoftZoomContext.ShowZoomerContext( videoPlayer );

            Width = Width; //resizes the maxheight based on the aspect ratio

            Title = cameraName;

            if( !IsOpen )
            {
                // The open height is the zoom view's height plus its 20 margin.
                MaxHeight = _softZoomContext.Height + 20;
            
                if( _softZoomContext.CanExpand )
                    SmoothOpen();
                else
                    this.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// The button label is refreshed after closing so that it matches CanExpand.
        /// </summary>
        protected void smoothClose()
        {
            base.SmoothClose();

            updateExpandButton();
        }


        private void updateExpandButton()
        {
            if( _softZoomContext.CanExpand )
                ExpandButtonText = FusionView.Resources.UIText.Get( "DisableSoftZoomContext" );
            else
                ExpandButtonText = FusionView.Resources.UIText.Get( "EnableSoftZoomContext" );
        }


        protected override void xExpand_Click( object sender, RoutedEventArgs e )
        {
            if( _softZoomContext == null )
                return;
            // Turning expansion off does not close the strip here. Turning it on opens the strip
            // only while a zoom is active.
            _softZoomContext.CanExpand = !_softZoomContext.CanExpand;
            updateExpandButton();
            if( _softZoomContext.CanExpand )
            {
                Width = Width; //resize the height properly

                if( _softZoomContext.IsZooming )
                {
                    MaxHeight = _softZoomContext.xZoomerContainer.Height + 20;
                    SmoothOpen();
                }
            }
        }

        protected override void xCollapse_Click( object sender, RoutedEventArgs e )
        {
            if( _softZoomContext == null )
                return;
            // Collapsing also disables expansion, so later EnterSoftZoom calls will not reopen the
            // strip until it is enabled again.
            _softZoomContext.CanExpand = false;
            smoothClose();
        }
    }
}
