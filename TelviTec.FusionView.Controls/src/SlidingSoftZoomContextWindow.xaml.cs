using System;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for SoftZoomContextWindow.xaml
	/// </summary>
	public partial class SoftZoomContextWindow : Window
	{
		public event GenericEventHandler<bool> EventSoftZoomContextEnableChanged;
		/// <summary>
		/// Class from which the soft zoomer (zoomer context) is driven.
		/// </summary>
		private SoftZoomContext _softZoomContext;
		/// <summary>
		/// Single static instance for the whole application.
		/// </summary>
		private static SoftZoomContextWindow _me;

		#region CONSTRUCTOR

        public SoftZoomContextWindow()
		{
		    // In the master process no window is built, so _me stays null and every static entry
		    // point does nothing.
		    if (MiscUtils.IsMasterProcess)
				return;

			// Only one instance may exist; a second construction logs and returns before
			// InitializeComponent, leaving that object empty.
			if (_me != null)
			{
				Logger.Fail("Double initialization of SlidingSoftZoomContext");
				return;
			}

			InitializeComponent();

			this.Owner = MiscUtils.ApplicationWindow;	// needed so that it has the proper rendering context

            _softZoomContext = new SoftZoomContext();
            _softZoomContext.HorizontalAlignment = HorizontalAlignment.Center; // Correcting the initial position, which was on the left
            _softZoomContext.VerticalAlignment = VerticalAlignment.Center; // Correcting the initial position, which was on the left
            this.LayoutRoot.Children.Add(_softZoomContext);

			_me = this;

            int duration = 100;
            // The window is shown modeless after a short delay and then hidden at once, so later
            // Visibility changes act on a window that already exists.
            MiscUtils.DoAfterMilliseconds(duration, delegate
            {
				Misc.ShowModeless(_me);
                this.Visibility = Visibility.Hidden;
            });
		}
		#endregion CONSTRUCTOR

		#region STATIC METHODS

        public static void EnterSoftZoom(string cameraName, VideoPlayer videoPlayer)
		{
			if (_me != null)
			{
                _me.enterSoftZoom(cameraName, videoPlayer);
			}
		}

		public static void ExitSoftZoom(VideoPlayer requestor)
		{
			// Only the player being monitored can end soft zoom; requests from other players are
			// ignored.
			if (null != _me && requestor == SoftZoomContext.MonitoredPlayer)
			{
				ExitSoftZoom();
			}
		}

		public static void ExitSoftZoom()
		{
			if (_me != null)
			{
                SoftZoomContext.HideZoomerContext();
				if (_me.Visibility == Visibility.Visible)
				{
					_me.Visibility = Visibility.Collapsed;
				}
			}
		}
		#endregion STATIC METHODS
		#region METHODS

		public void ToggleSoftZoomContext()
		{
			_softZoomContext.CanExpand = ! _softZoomContext.CanExpand;
			if (! _softZoomContext.CanExpand)
			{
				Visibility = Visibility.Hidden;
			}
			else if (SoftZoomContext.MonitoredPlayer != null)
			{
				Visibility = Visibility.Visible;
			}
			EventsHelper.Fire(EventSoftZoomContextEnableChanged, _softZoomContext.CanExpand);
		}
		#endregion METHODS
		#region EVENT HANDLERS

		private void on_ContentRendered(object sender, EventArgs e)
		{
			Win32.SetWindowWithoutMinimizeOrMaximize(this);
			SizeChanged += on_SizeChanged;
			EventsHelper.Fire(EventSoftZoomContextEnableChanged, _softZoomContext.CanExpand);
		}

		private void on_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double height = LayoutRoot.ActualHeight;
			// Width is rounded down to a multiple of 4 pixels, then height is recomputed from the
			// width if the window is too narrow. Example: height 300, aspect 1.777 gives 533.1,
			// then 532.
			double width = (int)(height * _softZoomContext.AspectRatio / 4d) * 4;
			if (width > LayoutRoot.ActualWidth)
			{
				width = LayoutRoot.ActualWidth;
				height = (int)(width / 4d) * 4 / _softZoomContext.AspectRatio;
			}
			_softZoomContext.Height = height;
		}

		private void on_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled so the single instance survives; the window is only hidden and
			// zoom expansion is turned off, which listeners learn through the event.
			e.Cancel = true;
			_softZoomContext.CanExpand = false;
			Visibility = Visibility.Hidden;
			EventsHelper.Fire(EventSoftZoomContextEnableChanged, false);
		}
		#endregion EVENT HANDLERS
		#region PRIVATE METHODS

		/// <summary>
		/// Called when Zoom In is opened, so we can update the Title and the soft zoomer to the proper CCTV camera.
		/// This allows it to remain open while the user switches from one camera to another.
		/// </summary>
		/// <param name="cameraName">Name of the current camera viewing .</param>
		/// <param name="videoPlayer">Player of the current camera viewing</param>
        private void enterSoftZoom(string cameraName, VideoPlayer videoPlayer)
		{
			Logger.GetInstance().Write(string.Format("enterSoftZoom: _softZoomContext.Height={0}; videoPlayer.Height={1}", _softZoomContext.Height, videoPlayer.Height));
            SoftZoomContext.InitZoomerContext(_softZoomContext, videoPlayer);
			// Called with null arguments to size the zoomer for the new player's aspect ratio
			// before it is shown; the handler does not read its arguments.
			on_SizeChanged(null, null);
            SoftZoomContext.ShowZoomerContext(videoPlayer);	// does the binding to MonitoredPlayer - needed for adjusting pan and zoom
            Title = UIText.Get("SoftZoomContextWindowTitle") + cameraName;
			if (_softZoomContext.CanExpand)
			{
				Visibility = Visibility.Visible;
	            // Putting focus back in the main window (MonitoredPlayer) allows keyboard control.
	            int duration = 100;
	            // After a delay the main window and the video player take focus back, so keyboard
	            // control keeps going to the monitored player.
	            MiscUtils.DoAfterMilliseconds(duration, delegate
	            {
	                MiscUtils.ApplicationWindow.Activate();
	                videoPlayer.Focus();
	            });
			}
		}
		#endregion PRIVATE METHODS
	}
}
