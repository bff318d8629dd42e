using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

using TelviTec.WebServiceProxy;

using Misc = TelviTec.FusionView.UISupport.Misc;
using Text = TelviTec.FusionView.Resources.UIText;

namespace TelviTec.FusionView.Controls
{
	public partial class LivePopup : Window
	{
		//=================================== members

		public static UIIncident LatestIncident;

		//==================================== private

		private int SMOOTH_OPEN_INTERVAL_MILLISECONDS = 20;
		private int SMOOTH_OPEN_MAX_ITERATIONS = 3;  // AKA number of frames

		private double LIVE_POPUP_MIN_WIDTH = 200;
		private double LIVE_POPUP_MIN_HEIGHT = 100;

		private double WIDTH_MARGIN = 2;
		private double HEIGHT_MARGIN = 4;

		private double PLAYER_TOP_MARGIN = 20;
		private double PLAYER_BOTTOM_MARGIN = 4;
		private double PLAYER_HORIZONTAL_MARGIN = 9;

		/// <summary>
		/// Static, so the remembered bounds and window state outlast any single instance.
		/// </summary>
		private static Rect _rect = new Rect(0, 0, 0, 0);
		private static WindowState _priorWindowState = WindowState.Normal;
		private static Rect _rectBeforeMaximized = new Rect(0, 0, 0, 0);

		private Logger _log = Logger.GetInstance();
		private Config _config = Config.GetInstance();


		//=================================== construction

		public LivePopup()
		{
			ObjectCounter.Add("LivePopup");

			InitializeComponent();

			Owner = MiscUtils.ApplicationWindow;

			double screenWidth = SystemParameters.PrimaryScreenWidth;
			// With a 1920-pixel primary screen, the popup is 768 wide, the player is 759 x about
			// 427 at 16:9, and the video area is about 451 high.
			double popupWidth = screenWidth * 2 / 5;
			double playerWidth = popupWidth - PLAYER_HORIZONTAL_MARGIN;
			double playerHeight = playerWidth * 9 / 16;  // 16:9 video
			double popupHeight = playerHeight + PLAYER_TOP_MARGIN + PLAYER_BOTTOM_MARGIN;

			// Add the button column, both borders and a margin. processSizeChanged subtracts the
			// same terms to get the player size back.
			Width = popupWidth + xButtons.Width + SystemParameters.BorderWidth * 2 + WIDTH_MARGIN;
			Height = SystemParameters.CaptionHeight + popupHeight + SystemParameters.BorderWidth * 2 + HEIGHT_MARGIN;

			xLiveCamera.Span = 2;
			xLiveCamera.xVideoPlayer.SizeInQcif = 2;
			xLiveCamera.xFirstButtonRow.Visibility = Visibility.Collapsed;
			xLiveCamera.xSecondButtonRow.Margin = new Thickness(0, 0, 0, 0);
			xLiveCamera.xTitleRow.Height = new GridLength(PLAYER_TOP_MARGIN);

			// move the AutoZoom button from the resize buttons into the second button row
			ToggleButton autoZoom = xLiveCamera.xAutoZoom;
			autoZoom.HorizontalAlignment = HorizontalAlignment.Right;
			autoZoom.VerticalAlignment = VerticalAlignment.Bottom;
			autoZoom.Margin = new Thickness(0, 0, 4, 0);
			xLiveCamera.xResizeButtons.Children.Remove(autoZoom);
			xLiveCamera.xSecondButtonRow.Children.Add(autoZoom);

			// Removing before adding leaves at most one subscription.
			xLiveCamera.xVideoPlayer.EventCanAutoZoom -= on_EventCanAutoZoom;
			xLiveCamera.xVideoPlayer.EventCanAutoZoom += on_EventCanAutoZoom;

			xLiveCamera.xAutoZoom.Click -= on_xAutoZoom_Click;
			xLiveCamera.xAutoZoom.Click += on_xAutoZoom_Click;

			// Pin state is static and outlives the window, so the checkbox starts from it.
			xPin.IsChecked = _isPinned;

			Visibility = Visibility.Hidden;

			Closing += on_Closing;
		}

		~LivePopup()
		{
			// Pairs with ObjectCounter.Add in the constructor.
			ObjectCounter.Remove("LivePopup");
		}


		//=================================== public

		public static UICamera MyCamera
		{ get
		  {
				if (_me != null &&
				    _me.xLiveCamera != null)
				{
					return _me.xLiveCamera.Camera;
				}

				return null;
			}
		}

		public static bool IsPinned
		{ get
		  {
				return _isPinned;
			}

			set
			{
			  	_isPinned = value;
				// Keeps the checkbox in step when pinning comes from code.
				if (_me != null)
				{
					_me.xPin.IsChecked = _isPinned;
				}
			}
		}

		public static bool PopupIsOpening
		{ get
		  {
				return _popupIsOpening;
			}
		}

		public static void OpenWithCamera(UICamera camera)
		{
			// Requests that arrive during the animation are dropped, not queued.
			if (_popupIsOpening)
				return;

			// One instance is created lazily and reused for every camera.
			if (_me == null)
			{
				_me = new LivePopup();
			}

			_me.openSmoothly(camera);
		}

		public static void ForceHide()
		{
			if (_me != null)
			{
				_me.innerForceHide();
			}
		}

		#region methods

		private void openSmoothly(UICamera camera)
		{
			if (camera == null)  // Let's not crash the code, OK?
				return;

			// An empty static _rect means no earlier open, so the first position is aligned top
			// right of the application window. Later opens reuse the remembered rect and keep the
			// soft zoom context.
			if (_rect.Width <=0 || _rect.Height <= 0)
				_rect = MiscUtils.PrepareRectToPositionWindow(
					this, MiscUtils.WindowPosition.TopRight, MiscUtils.ApplicationWindow);

			else
			{
				doneWithCurrentCamera(false);
				setThisWindowPositionAndSize(_rect);
			}

			xLiveCamera.Camera = camera;
			xLiveCamera.Prepare();  // call here, so that it can show up/intercept alarm

			Rect rect = _rect;
			// Falls back to the constructor size when no usable rect exists.
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				rect.Width = Width;
				rect.Height = Height;
			}

			// to avoid FWeb-2137 'LCV AutoZoom button moves after clicking Fullscreen and then Smart On'
			processSizeChanged(rect.Width, rect.Height);

			xLiveCamera.Player.Status = Text.Get("RestartingStream");

			if (_popupIsOpening)
				return;

			double goodLeft = rect.Left;
			double goodTop = rect.Top;
			double goodWidth = rect.Width;
			double goodHeight = rect.Height;

			Point center = new Point(goodLeft + Width / 2, goodTop + Height / 2);

			Title = string.Format(Text.Get("AlarmOnCamera"), camera.Name);

			_popupIsOpening = true;  // done to prevent re-entry into openSmoothly()
			                         // see it being used in on_SizeChanged()
			
			MiscUtils.DoRepeatAfterMilliseconds(SMOOTH_OPEN_INTERVAL_MILLISECONDS,
			                                    SMOOTH_OPEN_MAX_ITERATIONS,
			                                    delegate(int iteration, RefBool enough)
			{
				try
				{
					if (iteration < SMOOTH_OPEN_MAX_ITERATIONS)
					{
						// should open and grow the popup smoothly from its center
						double left = center.X - LIVE_POPUP_MIN_WIDTH / 2 - (goodWidth - LIVE_POPUP_MIN_WIDTH) / 2 / SMOOTH_OPEN_MAX_ITERATIONS * iteration;
						double top = center.Y - LIVE_POPUP_MIN_HEIGHT / 2 - (goodHeight - LIVE_POPUP_MIN_HEIGHT) / 2 / SMOOTH_OPEN_MAX_ITERATIONS * iteration;
						double width = LIVE_POPUP_MIN_WIDTH + (goodWidth - LIVE_POPUP_MIN_WIDTH) / SMOOTH_OPEN_MAX_ITERATIONS * iteration;
						double height = LIVE_POPUP_MIN_HEIGHT + (goodHeight - LIVE_POPUP_MIN_HEIGHT) / SMOOTH_OPEN_MAX_ITERATIONS * iteration;

						resizePopup(left, top, width, height);

						if (iteration == 1)
						{
							// Start the player at this point
							Show();
							// Show waits for the first animated frame, so the window never appears
							// at its constructor size; it stays hidden until then.
							Win32.SetWindowWithoutMinimize(this);  // forces minimizebox style *removal*
						}
					}
					else
					{
						resizePopup(goodLeft, goodTop, goodWidth, goodHeight);

						// Bring player to top
						Misc.BringToFrontBehindTopmostWindows(this);
						if (_priorWindowState == WindowState.Maximized)
						{
							// _forced tells on_StateChanged not to replace _rectBeforeMaximized.
							// _rect may still hold the maximized bounds saved when the popup was
							// hidden.
							_forced = true;
							WindowState = WindowState.Maximized;  // simulate earlier maximized state
							_forced = false;
						}

						if (_config.HighQualityLivePopup)
						{
							xLiveCamera.PlayLive(camera.HiResLiveStreamURL);
						}
						else
						{
							xLiveCamera.PlayLive(camera.LoResLiveStreamURL);
						}

						_popupIsOpening = false;
					}
				}
				catch (Exception e)
				{
					_popupIsOpening = false;
					// Clearing the flag and stopping the repeat keeps a failed frame from blocking
					// every later OpenWithCamera call.
					enough.Indeed = true;
					_log.WriteVerbose("openSmoothly: some difficulty: {0}", e.Message);
				}
			});
		}

		private void setThisWindowPositionAndSize(Rect rect)
		{
			Left = rect.Left;
			Top = rect.Top;
			Width = rect.Width;
			Height = rect.Height;
		}

		private void resizePopup(double left, double top, double width, double height)
		{
			Win32.SetWindowPosition(this, left, top, width, height);  // sizing
			processSizeChanged(width, height);  // layout
		}

		// bool andCloseSoftZoomContext: close = true, cancel = false
		// bool andCloseSoftZoomContext: is true when this_popup is exiting...when this new parameter is false,
		// then we are simply *reusing* this popup for a new/different camera; we do NOT want to lose our prior
		// soft zoom context, since we will revisit that when the user "steps back through" the prior camerras
		// (when clicking LVA Previous buttons).
		private void doneWithCurrentCamera(bool andCloseSoftZoomContext)
		{
			if (!andCloseSoftZoomContext)
			{
				SlidingSoftZoomContext.WhenExitingClose = false;
			}

			xLiveCamera.xAutoZoom.IsChecked = false;  // GC: attempt to "release" resources of current camera
			xLiveCamera.StopPlaying();  // causes SoftZoomContext to be closed
			xLiveCamera.Camera = null;  // GC: release resources of current camera

			// Auto-zoom may only be revived after the next camera raises EventCanAutoZoom.
			_allowedToReviveAutoZoom = false;

			Rect rect = Win32.GetWindowRect(this);
			// Mid-animation bounds are never remembered, and neither are empty ones from a hidden
			// or not-yet-shown window.
			if (!_popupIsOpening && rect.Width > 0 && rect.Height > 0)
				_rect = rect;
		}

		/// <summary>
		/// Releases the current camera, unpins the popup, remembers its window state and hides it.
		/// </summary>
		private void innerForceHide()
		{
			doneWithCurrentCamera(true);
			IsPinned = false;
			// Cleared so a hide during the animation does not block the next open.
			_popupIsOpening = false;

			// Recorded before Hide so the next open can restore maximized.
			_priorWindowState = WindowState;

			Hide();
		}

		private void mayReviveAutoZoom()
		{
			// this method is *dependent* on the timing between when this popup closed and reopens (ideally
			// reopening fairly quickly after closing; this method absolutely requires a delay before the attempt
			// to reenable auto-zoom.  Without this delay, the video switch does not complete before this method
			// is invoked, meaning that the video source is not changed (it's supposed to happen just prior to this
			// method being invoked), but it is also *not* turned on...the result is a frozen live popup where
			// the video doesn't animate; when design called for the video to animated.

			// wait until we are *certain* the LiveCamera Player has assigned its next camera's CameraID to
			// its CYVITIXPlayer.CameraId, so the accompanying Can_Soft_Zoom() result will be valid.  That means we
			// need to delay after requesting a new player source, until after the new camera video animates,
			// before we can "ask" it can soft_zoom.  Alas, that is *cross-thread* call, so we must wait for
			// a callback from ActiveAlarmList...
			if (_allowedToReviveAutoZoom && _userWantsAutoZoom)
			{
				const int DELAY = 100;  // <<< SITUATION CRITICAL; do not alter without good reason; observed evidence!

				MiscUtils.DoAfterMilliseconds(DELAY,
				                              delegate()
				                              {
				                              	xLiveCamera.xAutoZoom.IsChecked = true;
				                              }
				                             );
			} 
		}

		private void processSizeChanged(double windowWidth, double windowHeight)
		{
			// Reverses the window-size formula of the constructor, leaving the area available to
			// the player.
			double width = windowWidth - xButtons.Width - SystemParameters.BorderWidth * 2 - WIDTH_MARGIN;
			double height = windowHeight - SystemParameters.CaptionHeight - SystemParameters.BorderWidth * 2 - HEIGHT_MARGIN;

			xLiveCamera.ProcessSizeChanged(width, height);
		}


		#endregion methods

		#region event handlers

		private void on_EventCanAutoZoom(bool indeed)
		{
			_allowedToReviveAutoZoom = indeed;
			mayReviveAutoZoom();
		}

		private void on_xAutoZoom_Click(object sender, RoutedEventArgs e)
		{
			// Setting IsChecked in code does not raise Click, so this user choice survives the
			// unchecking done on each camera switch.
			_userWantsAutoZoom = xLiveCamera.xAutoZoom.IsChecked.GetValueOrDefault();
		}

		private void on_Closing(object sender, CancelEventArgs e)
		{
			// The single static instance is reused, so closing only hides it.
			e.Cancel = true;  // is not "this" programmer's intent to actually exit the application

			// Fired before innerForceHide, because that clears xLiveCamera.Camera and listeners
			// would otherwise get null.
			EventsHelper.Fire(EventLivePopupHidden, xLiveCamera.Camera);

			innerForceHide();  // we are going to auto-hide this window whenever we must close it (since it's a tool)
		}

		private void on_xAddToLiveArea_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("LivePopup: Add To Live Video");  // does not provide zero arg variation

			if (xLiveCamera.Camera != null)
			{
				EventsHelper.Fire(EventLivePopupAddToLive, xLiveCamera.Camera);
			}
			else
			{
				_log.WriteVerbose("LivePopup: Add To Live Video...but the xLiveCamera.Camera was null");
			}
		}

		private void on_xViewLastAlarm_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("LivePopup: View Last Alarm");

			if (LatestIncident != null)
			{
				// Pinned before firing, so handlers see the popup pinned.
				IsPinned = true;

				EventsHelper.Fire(EventLivePopupOpenSingleAlarm, LatestIncident.ID);  // ask the LVA to play the LatestIncident
			}
			else
			{
				_log.WriteVerbose("LivePopup: View Last Alarm...but the LatestIncident was null");
			}
		}

		private void on_xViewRecentAlarms_Click(object sender, RoutedEventArgs e)
		{
			_log.WriteAction("LivePopup: View Recent Alarms");

			if (xLiveCamera.Camera != null)
			{
				IsPinned = true;

				EventsHelper.Fire(EventLivePopupOpenAlarmList, xLiveCamera.Camera);  // ask the LVA to switch views to show recent alarms from henceforth
			}
			else
			{
				_log.WriteVerbose("LivePopup: View Recent Alarms...but the xLiveCamera.Camera was null");
			}
		}

		private void on_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// While opening, resizePopup already lays out each frame with its target size.
			if (!_popupIsOpening)  // <<< test protects against reentry of this site of use
			{
				processSizeChanged(Width, Height);
			}
		}

		private void on_xPin_Click(object sender, RoutedEventArgs e)
		{
			_isPinned = xPin.IsChecked.GetValueOrDefault();

			_log.WriteAction("LivePopup: Pin: {0}", _isPinned);
		}

		private void on_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Maximized)
			{
				if (!_forced)
				{
					// Only a user-driven maximize records the current normal bounds, which a later
					// restore to Normal goes back to.
					_rectBeforeMaximized = _rect;
				}
				_rect = Win32.GetWindowRect(this);
				setThisWindowPositionAndSize(_rect);

				resizePopup(_rect.Left, _rect.Top, _rect.Width, _rect.Height);
			}
			else if (WindowState == WindowState.Normal)
			{
				_rect = _rectBeforeMaximized;
				setThisWindowPositionAndSize(_rect);

				resizePopup(_rect.Left, _rect.Top, _rect.Width, _rect.Height);
			}
		}

		#endregion event handlers


		#region event notifications

		public static event GenericEventHandler<UICamera> EventLivePopupHidden;

		//-- 4 cross reference to VPXView

		public static event GenericEventHandler<ServerViqID> EventLivePopupOpenSingleAlarm;

		public static event GenericEventHandler<UICamera> EventLivePopupOpenAlarmList;

		public static event GenericEventHandler<UICamera> EventLivePopupAddToLive;

		#endregion event notifications


		#region static and members

		static private LivePopup _me;

		static private bool _userWantsAutoZoom = false;

		static private bool _isPinned = false;

		static private bool _popupIsOpening = false;

		private bool _allowedToReviveAutoZoom = false;
		private bool _forced = false;

		#endregion static and members
	}
}
