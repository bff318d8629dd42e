/*
 * Shows one small, borderless, yellow notice at a time, tracked through the static _me, and logs
 * every text it is asked to show. ShowMessage builds a fading notice with a close button, plus Yes
 * and No buttons when a handler is given. That notice fades in on load, stands while a timer runs,
 * then fades out, and finish closes it and raises OnUserResponse. ShowMessageOnTop builds a plain,
 * fully opaque notice that stays until CloseMessage. A static handler on the main window's Closing
 * event closes any open notice and blocks all later ones.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    public class InfoMessageWindow : Window
    {
        /// <summary>
        /// Receives true only from the Yes button; the close button, No and the automatic fade-out
        /// all report false.
        /// </summary>
        public delegate void OnUserResponseHandler(bool userResponse);

        private const double MESSAGE_FONT_SIZE = 12;
        private const double MESSAGE_WIDTH = 400;
        private const double MIN_MESSAGE_HEIGHT = 20;

        private const double TOP_MARGIN = 30;
        private const double BOTTOM_MARGIN = 40;
        private const double BUTTON_SIDE_MARGIN = 100;
        private const double BUTTON_BOTTOM_MARGIN = 5;
        
        // how the animations go: fade in, stand, fade out
        private const double FADE_IN_DURATION = 2.0;
        /// <summary>
        /// Values are in seconds. An untouched notice fades in for 2, stands for 5 and fades out
        /// for 2, about 9 seconds in all.
        /// </summary>
        private const double STANDING_DURATION = 5.0;
        private const double FADE_OUT_DURATION = 2.0;

        private Brush             _backgroundBrush    = Brushes.LightYellow;
        private DoubleAnimation   _fadeInAnimation;
        private DoubleAnimation   _fadeOutAnimation;
        private DispatcherTimer   _activeTimer;

        private AutoLogButton     xClose        = new AutoLogButton();
        private TextBlock         xTitle        = new TextBlock();
        private TextBlock         xText         = new TextBlock();
        private AutoLogButton     xYes          = new AutoLogButton();
        private AutoLogButton     xNo           = new AutoLogButton();
        /// <summary>
        /// Every control is created with the instance, but the Yes and No buttons are configured
        /// and added to the grid only in the Yes/No variant.
        /// </summary>
        private Grid              grid          = new Grid();

        /// <summary>
        /// The empty starting handler lets finish raise the event without a null check, even when
        /// no handler was attached.
        /// </summary>
        public event OnUserResponseHandler OnUserResponse = userResponse =>
        {
        };

        private static Logger _log = Logger.GetInstance();
        /// <summary>
        /// Holds the notice now showing, or null. Both Show methods, CloseMessage, finish and the
        /// main window Closing handler all read or clear it.
        /// </summary>
        private static InfoMessageWindow _me = null;
        private static bool _weSubscribedToMainWindowClosing = false;
        /// <summary>
        /// Set once the main window is closing and never reset, so every later show request returns
        /// at once.
        /// </summary>
        private static bool _mainWindowClosed = false;

        /// <param name="text">Text to be displayed in message box</param>
        public static void ShowMessage(string text, OnUserResponseHandler handler)
        {
            // bail if the main window is closed
            if (_mainWindowClosed)
            {
                return;
            }
            
            _log = Logger.GetInstance();
            // Logging comes before the duplicate check, so a text dropped because another notice
            // is up is still logged.
            _log.WriteInfo("INFOMESSAGE: {0}", text);

            // just return if already showing some other message
            if (_me != null)
            {
                return;
            }
            
            // Passing a handler selects the Yes/No variant; without one, only the close button is
            // added.
            _me = new InfoMessageWindow(handler != null);
            _me.setMessage(text);
            if (handler != null)
            {
                _me.OnUserResponse += handler;
            }

		    // need to reactivate the current window since we are going to take away activation upon show
            Window currentActiveWindow = MiscUtils.GetActiveWindow();

            // Show activates the new window, so the window that was active before is reactivated
            // afterwards to keep the user's focus where it was.
            _me.Show();

            if (currentActiveWindow != null)
            {
                currentActiveWindow.Activate();
            }
        }
        
        /// <param name="text">Text to be displayed in message box</param>
        public static void ShowMessage(string text)
        {
            ShowMessage(text, null);
        }

        public static void ShowMessageOnTop(string text, Window owner = null)
        {
            // bail if the main window is closed
            if (_mainWindowClosed)
            {
                return;
            }

            _log = Logger.GetInstance();
            _log.WriteInfo("INFOMESSAGE TOPMOST: {0}", text);

            // just return if already showing some other message
            if (_me != null)
            {
                return;
            }
            
            // The parameterless constructor adds no close button, animation, Loaded handler or
            // Closing subscription, so this notice neither fades nor closes itself; CloseMessage
            // removes it.
            _me = new InfoMessageWindow();
            _me.setMessage(text);
            // Centred text with a top margin equal to the title's height replaces the left-aligned
            // layout set by the constructor.
            _me.xText.TextAlignment = TextAlignment.Center;
            _me.xText.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _me.xText.Margin = new Thickness(0, TOP_MARGIN, 0, 0);
            // Full opacity replaces the constructor's 0.8, because no fade-in runs for this
            // notice.
            _me.Opacity = 1;
            _me.Topmost = true;

            // An owner is set only when the application window exists. The notice is then centred
            // over the given owner or, by default, over the application window; otherwise the
            // constructor's Manual startup location applies.
            if (MiscUtils.ApplicationWindow != null)
            {
                if (owner != null)
                {
                    _me.Owner = owner;
                }
                else
                {
                    _me.Owner = MiscUtils.ApplicationWindow;
                }
                _me.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            _me.Show();
        }

        /// <summary>
        /// Closes the current notice without going through finish, so OnUserResponse is not raised
        /// and the main window Closing subscription stays attached.
        /// </summary>
        public static void CloseMessage()
        {
            if (_me != null)
            {
                _me.Close();
                _me = null;
            }
        }

        /// <summary>
        /// Builds the shared layout: a 400-wide window whose height setMessage recomputes later, a
        /// grey title strip and a text block below it.
        /// </summary>
        private InfoMessageWindow()
        {
            this.Visibility = System.Windows.Visibility.Visible;

            // predefined sizes
            this.Width = MESSAGE_WIDTH;
            this.Height = MIN_MESSAGE_HEIGHT;
            
            WindowStartupLocation = WindowStartupLocation.Manual;
            ShowInTaskbar = false;
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            this.Topmost = true;
            AllowsTransparency = true;

            // This 0.8 holds only until the fade-in animation or ShowMessageOnTop sets the
            // opacity.
            this.Opacity = 0.8;
            this.BorderThickness = new Thickness(1);
            this.BorderBrush = Brushes.Black;
            this.Background = _backgroundBrush;

            xTitle.Text = UIText.Get("TelviTecView");
            xTitle.Width = MESSAGE_WIDTH;
            xTitle.Height = TOP_MARGIN;
            xTitle.FontFamily = MiscUtils.GetOurFontFamily();
            xTitle.FontSize = MESSAGE_FONT_SIZE;
            xTitle.FontWeight = FontWeights.Bold;
            xTitle.Background = Brushes.Gray;
            xTitle.Foreground = Brushes.White;
            xTitle.Padding = new Thickness(5);
            xTitle.TextAlignment = TextAlignment.Center;
            xTitle.TextWrapping = TextWrapping.Wrap;
            xTitle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            xTitle.Margin = new Thickness(0, 0, 0, 0);

            xText.FontFamily = MiscUtils.GetOurFontFamily();
            xText.FontSize = MESSAGE_FONT_SIZE;
            xText.Background = _backgroundBrush;
            xText.Foreground = Brushes.Black;
            
            xText.Padding = new Thickness(5);
            xText.TextAlignment = TextAlignment.Left;
            xText.TextWrapping = TextWrapping.Wrap;
            xText.Margin = new Thickness(0, TOP_MARGIN, 0, BOTTOM_MARGIN);
            
            // Add elements
            grid.Children.Add(xText);
            grid.Children.Add(xTitle);
            this.Content = grid;
            
            // don't let the focus come to this window...
            this.Focusable = false;
        }

        /// <summary>
        /// Adds the fade animations and the buttons to the shared layout; only ShowMessage uses
        /// this constructor.
        /// </summary>
        private InfoMessageWindow(bool withYesNoButtons): this()
        {
            _fadeInAnimation = new DoubleAnimation();
            _fadeInAnimation.From = 0.0;
            _fadeInAnimation.To = 1.0;
            _fadeInAnimation.Duration = new Duration(TimeSpan.FromSeconds(FADE_IN_DURATION));

            _fadeOutAnimation = new DoubleAnimation();
            // With no From value, the fade-out starts from whatever opacity is showing when it
            // begins.
            _fadeOutAnimation.To = 0.0;
            _fadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(FADE_OUT_DURATION));
            
            xClose.Width = 24;
            xClose.Height = 24;
            xClose.Content = "X";
            fillCommonButton(xClose);
            xClose.FontWeight = FontWeights.Bold;
            xClose.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            xClose.HorizontalAlignment = HorizontalAlignment.Right;
            xClose.Margin = new Thickness(0, 0, 0, 0);

            if (withYesNoButtons)
            {
                xYes.Width = 60;
                xYes.Height = 24;
                xYes.Content = UIText.Get("Yes");
                fillCommonButton(xYes);
                xYes.FontWeight = FontWeights.Bold;
                xYes.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                xYes.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // Yes and No are each 60 wide, sit 100 in from the sides of the 400-wide window
                // and 5 above its bottom, inside the 40-unit bottom margin the text leaves free.
                xYes.Margin = new Thickness(BUTTON_SIDE_MARGIN, 0, 0, BUTTON_BOTTOM_MARGIN);

                xNo.Width = 60;
                xNo.Height = 24;
                xNo.Content = UIText.Get("No");
                fillCommonButton(xNo);
                xNo.FontWeight = FontWeights.Bold;
                xNo.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                xNo.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                xNo.Margin = new Thickness(0, 0, BUTTON_SIDE_MARGIN, BUTTON_BOTTOM_MARGIN);
            }

            // Add elements
            grid.Children.Add(xClose);
            if (withYesNoButtons)
            {
                grid.Children.Add(xYes);
                grid.Children.Add(xNo);
                
                xYes.Click += xYes_Click;
                xNo.Click += xNo_Click;
            }
            xClose.Click += xClose_Click;

            this.Loaded += on_Loaded;

            // The static flag keeps one subscription for all notices; finish removes it again once
            // no notice is showing.
            ensureSubscriptionToMainWindowClosing();
        }

        /// <summary>
        /// Attaches the static handler to the main window's Closing event unless it is already
        /// attached.
        /// </summary>
        private void ensureSubscriptionToMainWindowClosing()
        {
            // do only while not subscribed
            if (!_weSubscribedToMainWindowClosing)
            {
                // The flag is set even when no main window exists yet, in which case no handler is
                // attached.
                _weSubscribedToMainWindowClosing = true;

                // subscribe
                if ( (Application.Current != null) && (MiscUtils.ApplicationWindow != null) )
                {
                    // The handler is static, so the removal in finish detaches the same delegate
                    // whichever instance added it.
                    MiscUtils.ApplicationWindow.Closing += on_MainWindow_Closing;
                }
            }
        }

        private void setMessage(string text)
        {
            // first calculate appropriate message window height
            FormattedText formattedText = new FormattedText(text,
                                                            CultureInfo.GetCultureInfo("en-us"),
                                                            FlowDirection.LeftToRight,
                                                            new Typeface(UIText.Get("ComparisonFontFamily")),
                                                            MESSAGE_FONT_SIZE,
                                                            Brushes.Black);
            formattedText.MaxTextWidth = MESSAGE_WIDTH;
            
            // The text is measured wrapped at the 400 width. The text block gets that height plus
            // 20, and the window also adds the 30-unit title and the 40-unit button margin. Text
            // measuring 32 high gives a 52-high text block and a 122-high window.
            double textHeight = formattedText.Height + MIN_MESSAGE_HEIGHT;
            
            xText.Height = textHeight;
            this.Height = textHeight + TOP_MARGIN + BOTTOM_MARGIN;

            // finally, set text
            xText.Text = text;
        }

        /// <summary>
        /// Gives the close, Yes and No buttons the same font family, font size and text colour.
        /// </summary>
        private void fillCommonButton(AutoLogButton button)
        {
            button.FontFamily = MiscUtils.GetOurFontFamily();
            button.FontSize = MESSAGE_FONT_SIZE;
            button.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Ends the notice for every path: a button click, the close button or the end of the fade
        /// out. Only the first call while _me is this window closes it and raises OnUserResponse.
        /// </summary>
        private void finish(bool yesno)
        {
            // use singleton _me pattern to track whether we're showing

            // double check just in case
            if (_me == this)
            {
                // stop timer
                if (_activeTimer != null)
                {
                    _activeTimer.Stop();
                    _activeTimer = null;
                }

                // _me is cleared and the window closed before handlers run, so a handler can show
                // the next notice right away.
                _me = null;
                Close();

                OnUserResponse(yesno);
            }
            
            // give focus back to main window
            if (MiscUtils.ApplicationWindow != null)
            {
                // The handler is removed only when no notice is showing, and the flag is reset so
                // the next notice's ensureSubscriptionToMainWindowClosing adds it back.
                if (_me == null)
                {
                    MiscUtils.ApplicationWindow.Closing -= on_MainWindow_Closing;
                    _weSubscribedToMainWindowClosing = false;
                }
                // Focus goes back to the application window on every call, even when this window
                // was no longer the current notice.
                MiscUtils.ApplicationWindow.Focus();
            }
        }
        
        ////=================================================
        //// EVENTS
        ////=================================================
        #region Events
        private void on_Loaded(object sender, RoutedEventArgs e)
        {
            // Positioning waits for Loaded, after setMessage has fixed the window's height.
            MiscUtils.PositionWindow(this, MiscUtils.WindowPosition.Center, null);
            
            _fadeInAnimation.Completed += _fadeInAnimation_Completed;
            // Opacity is animated from 0 to 1 over 2 seconds, overriding the constructor's 0.8.
            this.BeginAnimation(UIElement.OpacityProperty, _fadeInAnimation);
        }

        private void _fadeInAnimation_Completed(object sender, EventArgs e)
        {
            // The standing period starts only after the fade-in completes; finish stops this timer
            // and drops it.
            _activeTimer = new DispatcherTimer();
            _activeTimer.Interval = TimeSpan.FromSeconds(STANDING_DURATION);
            _activeTimer.Tick += (obj, ea) =>
            {
                FadeOut();
            };
            _activeTimer.Start();
        }

        private void FadeOut()
        {
            // A Completed handler ending in finish(false) is attached on each call; finish does
            // nothing more once _me no longer points to this window.
            _fadeOutAnimation.Completed += (sender, e) =>
            {
                finish(false);
            };
            // SnapshotAndReplace starts from the opacity now showing and replaces any opacity
            // animation still running.
            this.BeginAnimation(UIElement.OpacityProperty, _fadeOutAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        private void xClose_Click(object sender, RoutedEventArgs e)
        {
            finish(false);
        }

        private void xNo_Click(object sender, RoutedEventArgs e)
        {
            finish(false);
        }

        private void xYes_Click(object sender, RoutedEventArgs e)
        {
            finish(true);
        }

        private static void on_MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Another Closing handler has already cancelled the close, so the notice and the flag
            // are left as they are.
            if (e.Cancel)
            {
                return;
            }

            _log.WriteInfo("MAIN WINDOW CLOSING - InfoMessageWindow");
            if (_me != null)
            {
                // Stopping the timer keeps a later fade-out from starting; _me itself is not
                // cleared here.
                if (_me._activeTimer != null)
                {
                    _me._activeTimer.Stop();
                }
                if (_me.IsVisible)
                {
                    _me.Close();
                }
            }
            // Set even when no notice was open, so all later notices are blocked.
            _mainWindowClosed = true;
            _log.WriteInfo("MAIN WINDOW CLOSING - InfoMessageWindow - done");
        }
        #endregion
    }
}
