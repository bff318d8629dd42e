/*
 * Turns each show-message-list request from CyvitixMessageBox into a MessageListWindow, shown
 * either modal or modeless, and reports the window's MessageBoxResult through the static
 * EventMessageWindowClosed event. Initialize must run first to attach the request handler. Both
 * display paths end in on_MessageWindowClosed, which fires the event and then clears the list from
 * the window.
 */
using System;
using System.Windows;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView.Controls
{
    public class MessageBoxLauncher
    {
        #region Event Declarations

        /// <summary>
        /// Set once under the lock in Initialize and never reset, so later calls do nothing.
        /// </summary>
        static private bool _initialized = false;

        #endregion

        #region Events

        static public event GenericEventHandler<MessageList, MessageBoxResult> EventMessageWindowClosed;

        #endregion

        #region Event Subscriptions

        static public void Initialize()
        {
            lock(typeof(MessageBoxLauncher))
            {
                if (!_initialized)
                {
                    _initialized = true;

					// Removing before adding keeps this handler from being attached twice.
					CyvitixMessageBox.EventShowMessageListWindow -= on_EventShowMessageListWindow;
					CyvitixMessageBox.EventShowMessageListWindow += on_EventShowMessageListWindow;
                }
            }
        }

        #endregion

        #region Event Handlers

        static private void on_EventShowMessageListWindow(MessageList messageList, string title, bool isModal)
        {
            MessageListWindow messageListWindow = new MessageListWindow(messageList, title);

            if (isModal)
            {
                Logger.GetInstance().WriteVerbose("Opening modal MessageListWindow for message list {0}", messageList.MyUniqueID);
                // The modal path never subscribes to Closed; after this call returns it runs the
                // close handler directly, passing the window as sender.
                Misc.ShowModalDialog(messageListWindow);

                // Go thru the same procedure for handling the message window closed event below.
                on_MessageWindowClosed(messageListWindow, null);
            }
            else
            {
                Logger.GetInstance().WriteVerbose("Opening modeless MessageListWindow for message list {0}", messageList.MyUniqueID);
                // Attached before the window is shown so its close is reported; the handler
                // detaches itself.
                messageListWindow.Closed += on_MessageWindowClosed;
                Misc.ShowModeless(messageListWindow);
            }
        }

        static private void on_MessageWindowClosed(object sender, EventArgs e)
        {
            MessageListWindow messageWindow = sender as MessageListWindow;
            // A sender that is not a MessageListWindow is ignored and no event fires.
            if (messageWindow != null)
            {
                messageWindow.Closed -= on_MessageWindowClosed;

                MessageBoxResult messageBoxResult = messageWindow.MessageBoxResult;
                Logger.GetInstance().WriteVerbose("MessageListWindow for message list {0} closed, result = {1}", 
                                                        messageWindow.MessageList.MyUniqueID, messageBoxResult);

                // Fired before the list and its Parameter are cleared, so subscribers still
                // receive them.
                EventsHelper.Fire(EventMessageWindowClosed, messageWindow.MessageList, messageBoxResult);

                // remove event generated from CyvitixMessageBox.On_ShowMessageListWindow.
                messageWindow.MessageList.Parameter = null;
                messageWindow.MessageList = null;
            }
        }

        #endregion
    }
}
