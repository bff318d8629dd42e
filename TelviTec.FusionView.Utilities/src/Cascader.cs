using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TelviTec.FusionView.Utilities
{
    public static class Cascader
    {
        #region Static Methods
        //-----------------------------------------------------------------------------------
        //    Method: Cascade
        /// <summary>
        /// Cascades windows. The caller creates a Window
        /// object and calls Cascade, which sets the correct location. The
        /// method's parameters determine where the window starts and
        /// if future windows of the same type cascade down and to the right, or should reset to the
        /// initial point if the top and left of the window are no longer on the same screen as the 
        /// initial window was.  useful for cascaded menus and dock panels.
        /// </summary>
        /// <param name="win">The window we're cascading.</param>
        /// <param name="windowKind">
        ///     This is a string to let this code know this is a different type of window from those that might have been
        ///     cascaded at another time.  This allows us to track where the last of a particular kind was located and either
        ///     cascade down-and-to-the-right or reset to the original if needed.
        ///     
        ///     This is how we distinguish between dockpanels and identical menus at the top level.
        /// </param>
        /// <param name="initialPoint">
        ///     This is the top and left where the first of the outer wrapper windows should appear, in
        ///     absolute screen coordinates.
        ///     
        ///     For a dockpanel, this is normally the point that the mouseup event occurred that caused the menubar window to be created
        ///     .
        /// 
        ///     For a menu, it would normally be the point that the menu or menuitem was right clicked on or the
        ///     the point from where the Menu accelerator key (alt+hotkey) was pushed.
        /// </param>
        /// <param name="relativeWindowRect">
        /// This is the relative point from the location of the current window to where the next window should be
        /// placed if we are to cascade.  For example, (6, 20, 16,16) means that every window should cascade 6 pixels
        /// to the right and 20 pixels toward the bottom.  The width and height are mostly
        /// here to let us know about the size to compare with the current screen to see
        /// if the window should be reset.
        /// </param>
        //-----------------------------------------------------------------------------------
        public static void Cascade( Window        win, 
                                    string        windowKind, 
                                    Point         initialPoint,
                                    Rect          relativeWindowRect )
        {
            // The first call for a kind fixes its initial point, offset and screen; later calls
            // ignore the initialPoint and relativeWindowRect they pass. A null windowKind throws
            // from the dictionary.
            if ( _cascadeMap.ContainsKey( windowKind ) ) {
                regularCascade( win, _cascadeMap[ windowKind ] );
            }
            else {
                firstCascade( win, windowKind, initialPoint, relativeWindowRect );
            }
        }
        //-----------------------------------------------------------------------------------
        //    Method: firstCascade
        /// <summary>
        /// 
        /// This function plants position one cascaded window, setting up information in a static variable
        /// so that all of the windows with the same "windowKind" will be cascaded below and to the right
        /// until the screen gets too full.
        /// 
        /// </summary>
        /// <param name="win"></param>
        /// <param name="windowKind"></param>
        /// <param name="initialPoint"></param>
        /// <param name="relativeWindowRect"></param>
        //-----------------------------------------------------------------------------------
        private static void firstCascade( Window    win, 
                                          string    windowKind, 
                                          Point     initialPoint,
                                          Rect      relativeWindowRect )
        {
            // Screen.FromPoint takes integer coordinates, so fractional parts of the point are
            // dropped; a point outside every screen maps to the nearest one.
            Screen        relevantScreen = Screen.FromPoint( new System.Drawing.Point( (int)initialPoint.X, (int)initialPoint.Y ) );
            CascadeInfo   info = new CascadeInfo();

            // LastAnchor starts at the initial point so the second window of this kind lands one
            // offset away from the first.
            info.LastAnchor = info.InitialPoint = initialPoint;
            info.RelativeWindowRect         = relativeWindowRect;

            // The screen is captured once per kind and never refreshed, so later windows are
            // measured against this screen even if the display layout changes. Bounds are in
            // device pixels, while Window.Left and Top are in WPF units, so the two agree only at
            // 96 DPI.
            info.RelevantScreenRect = new Rect(   relevantScreen.Bounds.Left,
                                                    relevantScreen.Bounds.Top,
                                                    relevantScreen.Bounds.Width,
                                                    relevantScreen.Bounds.Height );

            _cascadeMap[ windowKind ] = info;

            // Manual startup is required, or WPF would ignore Left and Top and place the window
            // itself.
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Left = initialPoint.X;
            win.Top = initialPoint.Y;

            // ActualWidth and ActualHeight are zero before the window is laid out, so on an
            // unshown window only the top-left corner is really tested.
            MiscUtils.EnsureWindowOnVisibleScreen(win, win.ActualWidth, win.ActualHeight);
        }
        //-----------------------------------------------------------------------------------
        //    Method: regularCascade
        /// <summary>
        /// 
        /// This function is called when this is not the first window of its kind that
        /// is being shown.
        /// 
        /// We will cascade it down a little and to the right, but if it no longer will
        /// be on the same screen as the original (based upon the relativeWindowRect specified
        /// in the first firstCascade call, we will reset the window's placement to the original
        /// and then we will start cascading again following that.
        /// 
        /// </summary>
        /// <param name="win"></param>
        /// <param name="info"></param>
        //-----------------------------------------------------------------------------------
        private static void regularCascade( Window win, CascadeInfo info )
        {
            // Each offset builds on the last stored anchor, not on where the window actually ended
            // up after being kept on screen. Example: anchor (100, 100) with offset (6, 20) gives
            // (106, 120).
            Point   anchor = new Point( info.LastAnchor.X + info.RelativeWindowRect.X,
                                        info.LastAnchor.Y + info.RelativeWindowRect.Y );


            // Resets when the next window, sized by RelativeWindowRect's width and height, would
            // pass the right or bottom edge of the screen captured on the first call. Example:
            // screen right 1920, width 16, anchor X 1910 gives 1926 > 1920, so placement returns
            // to InitialPoint. Only right and bottom are checked, since the offset is expected to
            // move down and to the right.
            if (    anchor.X + info.RelativeWindowRect.Width  > info.RelevantScreenRect.Right ||
                    anchor.Y + info.RelativeWindowRect.Height > info.RelevantScreenRect.Bottom ) {
                anchor = info.InitialPoint;
            }

            // Stored before the window is positioned, so the next call continues from here even if
            // this window is moved later.
            info.LastAnchor = anchor;

            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Left = anchor.X;
            win.Top = anchor.Y;

            MiscUtils.EnsureWindowOnVisibleScreen(win, win.ActualWidth, win.ActualHeight);
        }
        #endregion // Static Methods

        public class CascadeInfo
        {
            public Point InitialPoint;
            public Point LastAnchor;
            public Rect  RelevantScreenRect;
            public Rect  RelativeWindowRect;
        }

        /// <summary>
        /// One entry per window kind, kept for the life of the process. The map is static and
        /// unlocked, so calls are expected on the UI thread only.
        /// </summary>
        static Dictionary<string, CascadeInfo>  _cascadeMap = new Dictionary<string, CascadeInfo>();
    }
}
