/*
 * Shows a MessageList as a dialog with a header, optional pre and post texts, a list of per-camera
 * messages, an icon, an optional progress bar and buttons. The window follows the list's cleared,
 * item-added and updated events, rebuilding the list box or the whole layout as they fire. It
 * drops those subscriptions when the list is replaced or when it is closed through its own Close.
 * The button that closes it is kept in MessageBoxResult, which stays Cancel when the window closes
 * any other way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;
using res = TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
    public partial class MessageListWindow : Window
    {
        private static string _defaultTitle = res.UIText.Get("TelviTecView");

        public MessageList _messageList;
        MessageBoxResult _result = MessageBoxResult.Cancel;
        private Logger _log = Logger.GetInstance();

        public MessageListWindow() : this(new MessageList(), _defaultTitle) { }
        public MessageListWindow(MessageList messageList, string title)
        {
            // Paired with the Remove in the finalizer, so ObjectCounter counts instances that have
            // not yet been collected.
            ObjectCounter.Add("MessageListWindow");

            InitializeComponent();

            if (string.IsNullOrEmpty(title)) title = _defaultTitle;
            this.Title = title;
            // The setter subscribes to the list's events but does not add its existing items, so
            // they are replayed next; messageList must not be null because its Items are
            // enumerated.
            MessageList = messageList;

            foreach (var item in _messageList.Items) on_EventMessageListItemAdded(_messageList, item);

            Closing += on_Closing;
            on_EventMessageListUpdated(_messageList);
        }
        ~MessageListWindow()
        {
            ObjectCounter.Remove("MessageListWindow");
        }

        public MessageList MessageList
        {
            get { return _messageList; }
            set
            {
                if (_messageList != value)
                {
                    if (_messageList != null)
                    {
                        _messageList.EventMessageListCleared -= on_EventMessageListCleared;
                        _messageList.EventMessageListItemAdded -= on_EventMessageListItemAdded;
                        _messageList.EventMessageListUpdated -= on_EventMessageListUpdated;
                        // Runs while _messageList still refers to the old list, so the sender
                        // check passes and the list box is emptied before the new list is
                        // attached; items already in the new list are not added here.
                        on_EventMessageListCleared(_messageList);
                    }
                    _messageList = value;
                    if (_messageList != null)
                    {
                        _messageList.EventMessageListCleared += on_EventMessageListCleared;
                        _messageList.EventMessageListItemAdded += on_EventMessageListItemAdded;
                        _messageList.EventMessageListUpdated += on_EventMessageListUpdated;
                    }

                    // With a null list this call returns at once and leaves the previous layout in
                    // place.
                    on_EventMessageListUpdated(_messageList);
                }
            }
        }
        public MessageBoxResult MessageBoxResult
        {
            get { return _result; }
        }
        /// <summary>
        /// Hides Window.Close, so only calls made through this type unsubscribe from the list; a
        /// title-bar close or a call through a Window reference runs only on_Closing.
        /// </summary>
        public new void Close()
        {
            if (_messageList != null)
            {
                _messageList.EventMessageListCleared -= on_EventMessageListCleared;
                _messageList.EventMessageListItemAdded -= on_EventMessageListItemAdded;
                _messageList.EventMessageListUpdated -= on_EventMessageListUpdated;
            }
            base.Close();
        }

        private void on_EventMessageListUpdated(MessageList sender)
        {
            // Events from a list that has since been replaced are ignored.
            if (sender != _messageList || _messageList == null) return;

            if (_messageList.Close)
            {
                this.Close();
                return;
            }

            // icon is an image
            string image = "info.png";
            // Warning, Error and Stop share values with Exclamation and Hand, so they get the same
            // images; Information and None fall through to info.png.
            switch (_messageList.Image)
            {
                case MessageBoxImage.Exclamation: image = "warning.png"; break;
                case MessageBoxImage.Hand: image = "error.png"; break;
                case MessageBoxImage.Question: image = "help.png"; break;

                case MessageBoxImage.Asterisk:
                default: break;
            }
            this.xImage.Source = new BitmapImage(new Uri("pack://application:,,,/FusionView.UIResources;component/Images/" + image));

            // pre/post texts and list
            xPreText.Visibility = Visibility.Collapsed;
            // Each section starts collapsed and is shown again only when it has content, so an
            // update that empties a text or the list hides it.
            xListBox.Visibility = Visibility.Collapsed;
            xPostText.Visibility = Visibility.Collapsed;

            xHeader.Text = "";
            xPreText.Text = "";
            if (_messageList != null)
            {
                xHeader.Text = MessageList.HeaderText;
                xPreText.Text = MessageList.PreText;
                xPostText.Text = MessageList.PostText;
                if (!string.IsNullOrEmpty(xPreText.Text)) xPreText.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(xPostText.Text)) xPostText.Visibility = Visibility.Visible;
                if (_messageList.Items.Count > 0) xListBox.Visibility = Visibility.Visible;
            }

            // progress bar
            xProgress.Visibility = Visibility.Collapsed;
            // Removing the handler before possibly adding it keeps repeated updates from stacking
            // subscriptions and stops the ticking once the bar is determinate.
            Pulse.EventOneSecond -= on_EventOneSecond;
            if (_messageList.ShowProgressBar)
            {
                xProgress.Visibility = Visibility.Visible;
                if (_messageList.ProgressIsIndeterminate)
                {
                    Pulse.EventOneSecond += on_EventOneSecond;
                    // Each tick closes 1/40 of the gap to 10000, so the bar slows and never
                    // reaches the end: starting from 0 it shows 250 after one tick and about 6370
                    // after forty.
                    xProgress.Maximum = 10000;
                }
                else
                {
                    xProgress.Maximum = _messageList.TotalCount;
                    // Clamped so that a processed count above the total, such as 12 of 10, shows a
                    // full bar at 10.
                    xProgress.Value = Math.Min(_messageList.ProcessedCount, _messageList.TotalCount);
                }
            }

            // buttons
            xButtonYesHost.Visibility = Visibility.Visible;
            xButtonNoHost.Visibility = Visibility.Collapsed;
            xButtonCancelHost.Visibility = Visibility.Collapsed;
            // Returning here skips the switch, so the first button is not relabelled while it is
            // hidden.
            if (_messageList.HideOKButton)
            {
                xButtonYesHost.Visibility = Visibility.Collapsed;
                if (_messageList.AllowShowCancel) xButtonCancelHost.Visibility = Visibility.Visible;
                return;
            }

            switch (_messageList.Buttons)
            {
                case MessageBoxButton.OK:
                    // Only the OK layouts relabel the first button, and the Yes layouts keep
                    // whatever text it already has, including an earlier OK.
                    xYes.Text = res.UIText.Get("OK");
                    break;
                case MessageBoxButton.OKCancel:
                    xYes.Text = res.UIText.Get("OK");
                    xButtonCancelHost.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    xButtonNoHost.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    xButtonNoHost.Visibility = Visibility.Visible;
                    xButtonCancelHost.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void on_EventOneSecond()
        {
            const double DIV = 40.0;
            xProgress.Value += (xProgress.Maximum - xProgress.Value) / DIV;
        }

        private void on_EventMessageListItemAdded(MessageList sender, MessageListItem messageItem)
        {
            if (sender != _messageList) return;

            this.xListBox.Visibility = Visibility.Visible;

            var text = messageItem.CameraName + "  " + messageItem.Message;
            ListBoxItem item = new ListBoxItem();
            var box = new TextBlock();
            // Keeping the text 30 units narrower than the list box makes long messages wrap inside
            // it.
            box.MaxWidth = this.xListBox.Width - 30;
            box.TextWrapping = System.Windows.TextWrapping.Wrap;
            box.Text = text;
            item.Content = box;
            this.xListBox.Items.Add(item);
        }
        private void on_EventMessageListCleared(MessageList sender)
        {
            if (sender != _messageList) return;

            this.xListBox.Items.Clear();
        }
        private void on_xYesClick(object sender, EventArgs e)
        {
            // Only a Windows Forms button sender is logged; any other sender closes the window
            // without a log entry.
            if (sender is System.Windows.Forms.Button)
            {
                var button = sender as System.Windows.Forms.Button;
                _log.WriteAction("MessageListWindow: Button {0}, '{1}' clicked", button.Name, button.Text);
            }

            if (_messageList.Buttons == MessageBoxButton.OK || _messageList.Buttons == MessageBoxButton.OKCancel)
            {
                _result = MessageBoxResult.OK;
            }
            else _result = MessageBoxResult.Yes;

            this.Close();
        }
        private void on_xNoClick(object sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.Button)
            {
                var button = sender as System.Windows.Forms.Button;
                _log.WriteAction("MessageListWindow: Button {0}, '{1}' clicked", button.Name, button.Text);
            }

            _result = MessageBoxResult.No;
            this.Close();
        }
        private void on_xCancelClick(object sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.Button)
            {
                var button = sender as System.Windows.Forms.Button;
                _log.WriteAction("MessageListWindow: Button {0}, '{1}' clicked", button.Name, button.Text);
            }

            _result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void on_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close path, and the window's own Close does not touch Pulse, so this
            // is where the one-second handler is detached.
            Pulse.EventOneSecond -= on_EventOneSecond;
        }
    }
}
