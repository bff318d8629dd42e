/*
 * Serializable holder for a main window's state and bounds and for a soft-zoom context window's
 * bounds, with defaults set by the constructor.
 */
using System;
using System.Windows;

namespace TelviTec.FusionView.UILogic
{
	[Serializable]
	public class PersistentWindowPosition
	{
		public WindowState WindowState;
		public Rect WindowPosition;
		public Rect SoftZoomContextWindowPosition;

		public PersistentWindowPosition()
		{
			WindowState = WindowState.Normal;
			WindowPosition.Width = 1024;
			WindowPosition.Height = 768;
			
			// Start off in middle of primary monitor
			WindowPosition.X = (SystemParameters.PrimaryScreenWidth - WindowPosition.Width) / 2;
			// On a 1920x1080 screen, X = (1920 - 1024) / 2 = 448 and Y = (1080 - 768) / 2 = 156. A
			// screen narrower than 1024 gives a negative X.
			WindowPosition.Y = (SystemParameters.PrimaryScreenHeight - WindowPosition.Height) / 2;

			SoftZoomContextWindowPosition = new Rect(0, 0, 300, 250);
		}
	}
}
