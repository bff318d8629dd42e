/*
 * Shows a bitmap from a monitored VideoPlayer with a draggable rectangle, the zoomer, whose
 * position and size relative to the container mirror the player's relative crop. Static methods
 * act on the one instance registered by InitZoomerContext, so the monitored player and the
 * double-click flags are shared. Wheel, drag, click and double-click handlers move or resize the
 * zoomer, then push the new crop to the player through updateMonitoredPlayer.
 * ProcessCropChangedInPlayer and getCurrentZoomStateOfMonitoredPlayer carry crops the other way.
 * The zoom steps keep _zoomingFactor equal to the container width divided by the zoomer width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for SoftZoomContext.xaml
	/// </summary>
	public partial class SoftZoomContext : UserControl
	{
		// MEMBERS
		private const int MIN_ZOOMER_WIDTH = 30;
		/// <summary>
		/// Percent change per zoom step: zoomIn multiplies the factor by 1.05 and zoomOut divides
		/// it by 1.05.
		/// </summary>
		private const double ZOOM_PERCENT = 5;

		/// <summary>
		/// Size requested for a newly monitored player's context window; the height works out to
		/// 270.
		/// </summary>
		private const double GOOD_CONTEXT_WIDTH = 480.0;
		private const double GOOD_CONTEXT_HEIGHT = 67.5 * 4.0;

		/// <summary>
		/// Instance that the static methods act on; until InitZoomerContext sets it,
		/// ShowZoomerContext, ShowImage, HideZoomerContext and ProcessCropChangedInPlayer do
		/// nothing.
		/// </summary>
		private static SoftZoomContext _me = null;
		private static VideoPlayer _monitoredPlayer = null;
		private static Utilities.Logger _log = null;

		/// <summary>
		/// Container point of the last press; it is the base for drag offsets and for the
		/// double-click distance test.
		/// </summary>
		private Point _lastMouseDownPointInZoomerContainter = new Point();
		/// <summary>
		/// Zoomer top-left saved at a press that cannot be the second click of a double-click;
		/// dragging and recentering are computed from it.
		/// </summary>
		private Point _origZoomerAnchor = new Point();
		private bool _mouseLandedWithinZoomer = false;

		private static bool _couldBeDoubleClick = false;
		private static bool _dragOccurred = false;
		private static bool _doubleClickOccurred = false;

		private static int _doubleClickTimeInMilliseconds = 0;
		private static Size _doubleClickSize = new Size();

		private static DateTime _lastMouseDownTime = DateTime.MinValue;

		private bool _isZooming = false;

		private double _zoomingFactor = 1.0;
		/// <summary>
		/// Stream width over height; it stays at 704/480, about 1.467, until a player supplies its
		/// frame size.
		/// </summary>
		private double _aspectRatio = 704.0 / 480.0;

		public SoftZoomContext()
		{
			InitializeComponent();

			_log = Utilities.Logger.GetInstance();

			_doubleClickTimeInMilliseconds = System.Windows.Forms.SystemInformation.DoubleClickTime;
			_doubleClickSize = new Size(System.Windows.Forms.SystemInformation.DoubleClickSize.Width,
				System.Windows.Forms.SystemInformation.DoubleClickSize.Height);

			_lastMouseDownTime = DateTime.MinValue;
		}

		// Properties
		public static VideoPlayer MonitoredPlayer
		{
			get { return (_monitoredPlayer); }
		}

		public double AspectRatio
		{
			get
			{
				return (_aspectRatio);
			}
			set
			{
				if (_aspectRatio != value)
				{
					_aspectRatio = value;

					_log.Write("AspectRatio: Height = {0}", Height);

					// Re-assigning Height reruns the Height setter, which lays out the image width
					// again from the new ratio; a Height that is not positive, including the NaN
					// of an unset WPF height, falls back to 100.
					if (Height > 0)
					{
						Height = Height;
					}
					else
					{
						Height = 100;
					}
				}
			}
		}

		/// <summary>
		/// Hides FrameworkElement.Height, so only sets made through this type also size the image,
		/// the container and the zoomer.
		/// </summary>
		public new double Height
		{
			get	{ return (base.Height); }
			set	
			{
				if (value < 0)
				{
					Utilities.Logger.Fail("SoftZoomContext: Height is less than 0: " + value);
					return;
				}

				base.Height = value;
				
				xZoomerContextImage.Height = (int)value;
				// Example: height 100 at ratio 704/480 gives 146.67; divided by 4 and truncated
				// that is 36, and times 4 it is 144.
				xZoomerContextImage.Width = (int)((value * AspectRatio) / 4.0) * 4;	// round down to a multiple of four since it is also used as width of zoomer .. 

				xZoomerContainer.Width = xZoomerContextImage.Width;
				xZoomerContainer.Height = value;

				// set zoomer size and margin to current values adjusted by change of ratio in the container's size.
				Thickness currentThickness = xZoomer.Margin;
				double oldLeft = currentThickness.Left;
				double oldTop = xZoomer.Margin.Top;

				// Zoomer size implied by the current factor for the new image width; its ratio to
				// the zoomer's actual size rescales the margin so the zoomer keeps its relative
				// position.
				double oldWidth = xZoomerContextImage.Width / _zoomingFactor;
				double oldHeight = (oldWidth / AspectRatio);

				// Skips rescaling while the zoomer has no size yet (NaN or zero), which also
				// avoids dividing by zero.
				if (!Double.IsNaN(xZoomer.Width) && !Double.IsNaN(xZoomer.Height) &&
									oldWidth != 0 && oldHeight != 0 && xZoomer.Width != 0 && xZoomer.Height != 0 &&
									xZoomer.Width != Double.NaN && xZoomer.Height != Double.NaN)
				{
					double xCorrectionFactor = oldWidth / xZoomer.Width;
					double yCorrectionFactor = oldHeight / xZoomer.Height;

					setZoomerMargin( new Thickness((oldLeft * xCorrectionFactor), (oldTop * yCorrectionFactor), 0, 0) );
				}

				// Math.Min keeps this resize from making the zoomer larger than the image.
				setZoomerSize(Math.Min(oldWidth, xZoomerContextImage.Width), Math.Min(oldHeight, xZoomerContextImage.Height));
			}
		}

		public bool CanExpand
		{
			get	{ return (Utilities.Config.GetInstance().SoftZoomContextEnabled); }
			set	{ Utilities.Config.GetInstance().SoftZoomContextEnabled = value; }
		}

		public bool IsZooming
		{
			get	{ return (_isZooming); }
			set 
			{ 
				_isZooming = value;

				// Turning zooming off releases the monitored player and closes its context window;
				// turning it on only sets the flag.
				if (false == _isZooming)
				{
					VideoPlayer previousPlayer = _monitoredPlayer;
					_monitoredPlayer = null;

					if (null != previousPlayer)
					{
						previousPlayer.EnableContextWindow(false, 0, 0);
					}
				}
			}
		}

		// Public methods

		public static void InitZoomerContext(SoftZoomContext context, VideoPlayer videoPlayer)
		{
			_me = context;

			// The ratio changes only when the player has a nonzero frame height; otherwise the
			// previous ratio stays.
			if (null != videoPlayer && 0 != videoPlayer.StreamFrameHeight)
			{
				_me.AspectRatio = videoPlayer.StreamFrameWidth / videoPlayer.StreamFrameHeight;
			}
		}

		public static void ShowZoomerContext(VideoPlayer playerToMonitor)
		{
			if (null == _me)
			{
				return;
			}

			// When a different player takes over, the old player's context window is closed first.
			if (_monitoredPlayer != null && _monitoredPlayer != playerToMonitor)
			{
				_monitoredPlayer.EnableContextWindow(false, 0, 0);
			}

			bool monitoredPlayerIsNew = false;
			// Computed before the field is overwritten; only a new non-null player gets its
			// context window enabled below, so repeated calls for the same player do not enable it
			// again.
			if (playerToMonitor != null && _monitoredPlayer != playerToMonitor)
			{
				monitoredPlayerIsNew = true;
			}

			_me.Visibility = Visibility.Visible;
			_me.IsZooming = true;

			_monitoredPlayer = playerToMonitor;
			
			if (null != _monitoredPlayer)
			{
				// Syncs the factor and the zoomer from the player's current crop before the ratio
				// update, which can resize the zoomer again through Height.
				_me.getCurrentZoomStateOfMonitoredPlayer();
				// update playerAspectRatio
				if (0 != _monitoredPlayer.StreamFrameHeight)
				{
					_me.AspectRatio = playerToMonitor.StreamFrameWidth / playerToMonitor.StreamFrameHeight;
				}
				_monitoredPlayer.IsZooming = true;

				if (monitoredPlayerIsNew)
				{
					_monitoredPlayer.EnableContextWindow(true, GOOD_CONTEXT_WIDTH, GOOD_CONTEXT_HEIGHT);
				}
			}
		}

		public static void ShowImage(BitmapSource bitmap)
		{
			// Bitmaps that arrive while no player is monitored are dropped.
			if (null != _me && null != _monitoredPlayer)
			{
				_me.xZoomerContextImage.Source = bitmap;
			}
		}

		public static void HideZoomerContext()
		{
			if (null != _me)
			{
				_me.IsZooming = false;
			}
		}

		public static void ProcessCropChangedInPlayer(Rect relativeCrop)
		{
			if (null != _me && null != _monitoredPlayer)
			{
				// Turns the relative crop into container pixels: an X of 0.25 on a 144-wide
				// container puts the zoomer 36 from the left. _zoomingFactor is not changed here.
				double left = relativeCrop.X * _me.xZoomerContainer.Width;
				double top = relativeCrop.Y * _me.xZoomerContainer.Height;
				double width = relativeCrop.Width * _me.xZoomerContainer.Width;
				double height = relativeCrop.Height * _me.xZoomerContainer.Height;
				_me.updateZoomer(new Rect(left, top, width, height));
			}
		}

		// Private methods

		private void getCurrentZoomStateOfMonitoredPlayer()
		{
			if (null != _monitoredPlayer)
			{
				Rect monitoredRect = _monitoredPlayer.RelativeCrop;
				_zoomingFactor = 1.0;

				if (monitoredRect.Width > 0)
				{
					// The factor is the inverse of the crop width: a crop 0.25 wide gives factor
					// 4, and a crop with no width keeps factor 1.
					_zoomingFactor = 1.0 / monitoredRect.Width;
				}

				updateZoomerFromMonitoredPlayer(monitoredRect);
			}
		}

		private void zoomIn()
		{
			// don't allow recursive zoom in if maximal zoom-level has been reached already ...
			if (xZoomer.Width > MIN_ZOOMER_WIDTH)
			{
				// Grows the factor by 5%, capped so the zoomer stays at least MIN_ZOOMER_WIDTH
				// wide; a 144-wide container caps the factor at 4.8.
				_zoomingFactor *= (1 + (ZOOM_PERCENT / 100.0));

				_zoomingFactor = Math.Min((xZoomerContainer.Width / MIN_ZOOMER_WIDTH), _zoomingFactor);

				double resizeFactorWidth = (xZoomerContainer.Width / _zoomingFactor);
				double resizeFactorHeight = (xZoomerContainer.Height / _zoomingFactor);

				double shrinkX = (xZoomer.Width - resizeFactorWidth);
				double shrinkY = (xZoomer.Height - resizeFactorHeight);

				setZoomerSize(resizeFactorWidth, resizeFactorHeight);
				// Moving the margin by half of the shrink keeps the center in place: a 144-wide
				// zoomer shrinking to 137.14 moves 3.43 to the right.
				setZoomerMargin(new Thickness(xZoomer.Margin.Left + (shrinkX / 2.0), xZoomer.Margin.Top + (shrinkY / 2.0), 0, 0));

				updateMonitoredPlayer();
			}
		}

		private void zoomOut()
		{
			// The factor shrinks by 5% but not below 1, which shows the whole frame.
			_zoomingFactor /= (1 + (ZOOM_PERCENT / 100.0));

			if (_zoomingFactor < 1)
			{
				_zoomingFactor = 1;
			}

			double resizeFactorWidth = (xZoomerContainer.Width / _zoomingFactor);
			double resizeFactorHeight = (xZoomerContainer.Height / _zoomingFactor);

			double growX = (resizeFactorWidth - xZoomer.Width);
			double growY = (resizeFactorHeight - xZoomer.Height);

			Rect newZoomerRect = new Rect(xZoomer.Margin.Left - (growX / 2.0),	xZoomer.Margin.Top - (growY / 2.0), resizeFactorWidth, resizeFactorHeight);

			// figure out if the big resizeFactor rect created will be larger than videoArea
			if (resizeFactorWidth > xZoomerContextImage.Width)
			{
				// If the grown zoomer would be wider than the image, zooming out resets to the
				// full container instead of shifting the rect.
				_zoomingFactor = 1;

				newZoomerRect = new Rect(0, 0, xZoomerContainer.Width, xZoomerContainer.Height);
			}
			else
			{
				// position newZoomerRect to be completely inside the container.
				newZoomerRect = Utilities.MiscUtils.PositionRectWithinSize(newZoomerRect, xZoomerContainer.Width, xZoomerContainer.Height);
			}

			setZoomerSize(newZoomerRect.Width, newZoomerRect.Height);
			setZoomerMargin(new Thickness(newZoomerRect.X, newZoomerRect.Y, 0, 0));

			updateMonitoredPlayer();
		}

		private Point positionZoomerInsideContainter(Point zoomerAnchor)
		{
			// Builds the zoomer rect at the proposed anchor and lets
			// MiscUtils.PositionRectWithinSize adjust it against the container size; only the
			// resulting top-left is used.
			Rect adjustedZoomer = new Rect(zoomerAnchor, new Size(xZoomer.Width, xZoomer.Height));

			adjustedZoomer = Utilities.MiscUtils.PositionRectWithinSize(adjustedZoomer, xZoomerContainer.Width, xZoomerContainer.Height);

			return(adjustedZoomer.TopLeft);
		}

		private bool isMouseInsideZoomer(Point mousePoint)
		{
			// Edges count as inside; the zoomer's margin is its top-left in container coordinates.
			if (mousePoint.X >= xZoomer.Margin.Left &&
				mousePoint.X <= xZoomer.Margin.Left + xZoomer.Width &&
				mousePoint.Y >= xZoomer.Margin.Top &&
				mousePoint.Y <= xZoomer.Margin.Top + xZoomer.Height)
			{
				return (true);
			}
			else
			{
				return (false);
			}
		}

		private bool isMouseInTheSamePlace(Point pt)
		{
			double deltaX = Math.Abs(_lastMouseDownPointInZoomerContainter.X - pt.X);
			double deltaY = Math.Abs(_lastMouseDownPointInZoomerContainter.Y - pt.Y);

			// Strict comparison on both axes: with a 4x4 double-click size, a move of 3 pixels
			// counts as the same place and a move of 4 does not.
			if (deltaX < _doubleClickSize.Width && deltaY < _doubleClickSize.Height)
			{
				return (true);
			}

			return (false);
		}

		void updateMonitoredPlayer()
		{
			if (null != _monitoredPlayer && xZoomerContainer.Width > 0 && xZoomerContainer.Height > 0)
			{
				// Nothing is pushed while the zoomer has a negative margin or no size.
				if (xZoomer.Margin.Left >= 0 && xZoomer.Margin.Top >= 0 && xZoomer.Width > 0 && xZoomer.Height > 0)
				{
					Rect currentZoomerRect = new Rect(xZoomer.Margin.Left,
			                                          xZoomer.Margin.Top,
			                                          xZoomer.Width,
			                                          xZoomer.Height);

					// The player's crop is the zoomer rect made relative to the container size by
					// VideoPlayer.MakeRelativeCrop.
					Rect relativeCrop = VideoPlayer.MakeRelativeCrop(currentZoomerRect, xZoomerContainer.Width, xZoomerContainer.Height);

					_monitoredPlayer.RelativeCrop = relativeCrop;
				}
			}
		}

		private void updateZoomerFromMonitoredPlayer(Rect playerRelativeCrop)
		{
			// Needs a laid-out container at least MIN_ZOOMER_WIDTH wide; otherwise the zoomer is
			// left as it is.
			if (xZoomerContainer.Width > 0 && xZoomerContainer.Height > 0 && xZoomerContainer.Width >= MIN_ZOOMER_WIDTH)
			{
				double containerSizeX = xZoomerContainer.Width;
				double containerSizeY = xZoomerContainer.Height;

				setZoomerSize(playerRelativeCrop.Width * containerSizeX, playerRelativeCrop.Height * containerSizeY);
				setZoomerMargin(new Thickness(playerRelativeCrop.X * containerSizeX, playerRelativeCrop.Y * containerSizeY, 0, 0));
			}
		}

		private Point translateZoomerToNewCenter(Point newCenter)
		{
			// Returns the anchor that centers the zoomer on newCenter, starting from
			// _origZoomerAnchor: anchor (10,10) with a 100x60 zoomer has center (60,40), so
			// newCenter (200,100) gives anchor (150,70).
			Point currentCenterOfZoomer = new Point( (this._origZoomerAnchor.X + xZoomer.Width / 2.0),
				( (this._origZoomerAnchor.Y + xZoomer.Height / 2.0) ) );

			double deltaX = newCenter.X - currentCenterOfZoomer.X;
			double deltaY = newCenter.Y - currentCenterOfZoomer.Y;

			double translatedX = (this._origZoomerAnchor.X + deltaX);
			double translatedY = (this._origZoomerAnchor.Y + deltaY);

			Point translatedPointInZoomer = new Point(translatedX, translatedY);

			return (translatedPointInZoomer);
		}

		private void centerPointInArea(Point pt)
		{
			// translate Zoomer to new center
			Point translatedPointInZoomer = translateZoomerToNewCenter(pt);

			// make sure it fits in videoArea and position accordingly
			translatedPointInZoomer = positionZoomerInsideContainter(translatedPointInZoomer);

			setZoomerMargin(new Thickness(translatedPointInZoomer.X, translatedPointInZoomer.Y, 0, 0));

			updateMonitoredPlayer();
		}

		private void doubleZoomAndCenterInArea(Point pt)
		{
			// translate Zoomer to new center
			Point translatedPointInZoomer = translateZoomerToNewCenter(pt);

			// Doubles only when the zoomer is at least twice the minimum width; otherwise a
			// double-click just recenters.
			if (xZoomer.Width >= (MIN_ZOOMER_WIDTH *2))
			{
				_zoomingFactor *= 2;

				_zoomingFactor = Math.Min((xZoomerContainer.Width / MIN_ZOOMER_WIDTH), _zoomingFactor);

				double oldWidth = xZoomer.Width;
				double oldHeight = xZoomer.Height;

				setZoomerSize((xZoomerContainer.Width / _zoomingFactor), (xZoomerContainer.Height / _zoomingFactor));

				// Shifts the anchor by half of the shrink so the center stays at pt: a 120-wide
				// zoomer halving to 60 moves the anchor 30 to the right.
				translatedPointInZoomer.X += (oldWidth - xZoomer.Width) / 2.0;
				translatedPointInZoomer.Y += (oldHeight - xZoomer.Height) / 2.0;
			}

			// make sure it fits in videoArea and position accordingly
			translatedPointInZoomer = positionZoomerInsideContainter(translatedPointInZoomer);

			setZoomerMargin(new Thickness(translatedPointInZoomer.X, translatedPointInZoomer.Y, 0, 0));

			updateMonitoredPlayer();
		}

		private void commonMouseDown(Point pt)
		{
			_lastMouseDownPointInZoomerContainter = pt;
			// Decided once per press: only a press that lands inside the zoomer lets the later
			// moves drag it.
			_mouseLandedWithinZoomer = isMouseInsideZoomer(pt);

			_lastMouseDownTime = DateTime.Now;

			_dragOccurred = false;
		}

		private void commonMouseMove(Point pt)
		{		
			// Once the pointer leaves the double-click area, the press counts as a drag, even if
			// the pointer comes back.
			if (!isMouseInTheSamePlace(pt))
			{
				_dragOccurred = true;
			}

			// The offset from the press point is added to the anchor saved at press time, so the
			// zoomer follows the pointer without jumping.
			double deltaX = pt.X - _lastMouseDownPointInZoomerContainter.X;
			double deltaY = pt.Y - _lastMouseDownPointInZoomerContainter.Y;

			double translatedX = _origZoomerAnchor.X + deltaX;
			double translatedY = _origZoomerAnchor.Y + deltaY;

			Point translatedZoomerAnchor = new Point(translatedX, translatedY);

			// make sure it fits in videoArea and position accordingly
			translatedZoomerAnchor = positionZoomerInsideContainter(translatedZoomerAnchor);

			setZoomerMargin(new Thickness(translatedZoomerAnchor.X, translatedZoomerAnchor.Y, 0, 0));

			updateMonitoredPlayer();
		}

		private void commonMouseUp(Point pt, bool isDoubleClick)
		{
			// A double-click zooms and recenters. The first single release after it is ignored and
			// clears the flag. A drag has already moved the zoomer. A plain click recenters on pt.
			if (isDoubleClick)
			{
				_log.WriteVerbose("commonMouseUp: DBLCLICK at {0}, {1}", pt.X, pt.Y);
				_doubleClickOccurred = true;
				doubleZoomAndCenterInArea(pt);
			}
			else if (_doubleClickOccurred == true)
			{
				_log.WriteVerbose("commonMouseUp: IGNORING at {0}, {1}", pt.X, pt.Y);
				_doubleClickOccurred = false;
			}
			else if (_dragOccurred)
			{
				_log.WriteVerbose("commonMouseUp: DRAGGING at {0}, {1}", pt.X, pt.Y);
			}
			else
			{
				_log.WriteVerbose("commonMouseUp: CLICKING at {0}, {1}", pt.X, pt.Y);
				_doubleClickOccurred = false;
				centerPointInArea(pt);
			}

			_dragOccurred = false;
		}

		private void setZoomerSize(double width, double height)
		{
			// The underliner follows the zoomer in size and margin.
			xZoomerUnderliner.Width = xZoomer.Width = width;
			xZoomerUnderliner.Height = xZoomer.Height = height;
		}

		private void setZoomerMargin(Thickness margin)
		{
			// Exceptions from setting the margin are logged and not rethrown.
			try
			{
				xZoomerUnderliner.Margin = xZoomer.Margin = margin;
			}
			catch (Exception ex)
			{
				_log.WriteError("setZoomerMargin: " + ex.Message + " margin: " + margin.Left + ", " + margin.Top);
				// Do nothing ..
			}
		}

		void updateZoomer(Rect rect)
		{
			setZoomerSize(rect.Width, rect.Height);
			setZoomerMargin(new Thickness(rect.X, rect.Y, 0, 0));
		}

		// Event handlers
		void xZoomerContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(this.xZoomerContainer);

			// A press counts as a possible second click when it comes within the system
			// double-click time of the previous press and within its double-click area.
			_couldBeDoubleClick = (_lastMouseDownTime.AddMilliseconds(_doubleClickTimeInMilliseconds) > DateTime.Now &&
				isMouseInTheSamePlace(pt));

			// A possible second click keeps the anchor saved at the earlier press.
			if (_couldBeDoubleClick == false)
			{				
				_origZoomerAnchor = new Point(xZoomer.Margin.Left, xZoomer.Margin.Top);
			}

			commonMouseDown(pt);

			if (isMouseInsideZoomer(pt))
			{
				Cursor = Cursors.Hand;
			}

			// Capturing the mouse keeps move and release events arriving while the pointer is
			// outside the container; the release handler frees the capture.
			this.xZoomerContainer.CaptureMouse();
		}

		void xZoomerContainer_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			Point pt = e.GetPosition(this.xZoomerContainer);

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (_mouseLandedWithinZoomer)
				{
					Cursor = Utilities.CustomCursors.ClosedHand;
		
					commonMouseMove(pt);
				}
				else
				{
					Cursor = Cursors.Arrow;
				}
			}
			else
			{
				if (isMouseInsideZoomer(pt))
				{
					Cursor = Utilities.CustomCursors.OpenHand;
				}
				else
				{
					Cursor = Cursors.Arrow;
				}
			}
		}

		void xZoomerContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			xZoomerContainer.ReleaseMouseCapture();

			Point pt = e.GetPosition(this.xZoomerContainer);

			if (isMouseInsideZoomer(pt))
			{
				Cursor = Utilities.CustomCursors.OpenHand;
			}
			else
			{
				Cursor = Cursors.Arrow;
			}

			// For a double-click, the release must also fall within the double-click area of the
			// press.
			bool doubleClickOccured = (_couldBeDoubleClick && isMouseInTheSamePlace(pt));

			commonMouseUp(pt, doubleClickOccured);
		}

		void on_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel input is ignored when no player is monitored or while it auto-zooms.
			if (null == _monitoredPlayer || _monitoredPlayer.IsAutoZooming)
			{
				return;
			}

			// Show the zoom context when we get mouseWheel-Events
			_me.IsZooming = true;

			// Each notch applies several 5% steps: 5 steps multiply the factor by about 1.276, and
			// the 2 used when the event comes from the monitored player multiply it by 1.1025.
			int numberOfSteps = 5;
			if (sender == _monitoredPlayer)
			{
				numberOfSteps = 2;
			}

			for( int i = 0; i < numberOfSteps; i++)
			{
				// Only the sign of Delta matters; its size does not change the number of steps.
				if (e.Delta > 0)
				{
					zoomIn();
				}
				else
				{
					zoomOut();
				}
			}
		}
	}
}
