/*
 * Every box is built here: the public methods turn an id into text with text(), or take the text
 * as given, and then call show(). show() moves the call to the GUI thread when needed, picks an
 * owner, logs the message and calls MessageBox.Show. The owner is the last dialog passed to
 * SetDialogActive, else MainWindow, else Application.Current.MainWindow. Modeless boxes are plain
 * WPF windows built by hand and tracked in a locked list so that CloseModeless can close the open
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// The program's message boxes. Methods taking an id show the text resource of that id
    /// formatted with the arguments; the ...Text methods show the text as given. They may be
    /// called from any thread: the box opens in the GUI thread. Without an owner, the box belongs
    /// to the dialog made active last (SetDialogActive), else to the main window.
    /// </summary>
    public static class CyvitixMessageBox
    {
        /// <summary>
        /// Raised to open a window for a message list; the controls library shows it.
        /// </summary>
        public static event GenericEventHandler<MessageList, string, bool> EventShowMessageListWindow;

        /// <summary>
        /// defaultOwner checks this before Application.Current.MainWindow, so setting it replaces
        /// WPF's main window as the fallback owner.
        /// </summary>
        public static Window MainWindow;

        /// <summary>
        /// The last entry is the dialog made active most recently, and defaultOwner reads only that
        /// one; all access locks the list itself.
        /// </summary>
        private static readonly List<Window> _activeDialogs = new List<Window>();
        /// <summary>
        /// Holds the boxes from ShowModelessText that are still open; each box removes itself when
        /// it closes, and all access locks the list.
        /// </summary>
        private static readonly List<Window> _modelessBoxes = new List<Window>();

        #region Errors

        public static void ShowError(string errorId, params object[] args)
        {
            // A null owner makes show fall back to defaultOwner.
            ShowErrorText(null, text(errorId, args));
        }

        public static void ShowError(Window owner, string errorId, params object[] args)
        {
            ShowErrorText(owner, text(errorId, args));
        }

        public static void ShowErrorText(string message)
        {
            ShowErrorText(null, message);
        }

        public static void ShowErrorText(Window owner, string message)
        {
            // The title argument is a resource id, which show looks up with UIText.Get.
            show(owner, message, "ErrorMessageBoxTitle", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void Show(CyvitixError error)
        {
            Show(null, error, false);
        }

        public static void Show(CyvitixError error, bool later)
        {
            Show(null, error, later);
        }

        /// <summary>
        /// Logs the error and, unless it is LogOnly, shows its full description. With later the
        /// box is queued to the GUI thread and the call returns at once.
        /// </summary>
        public static void Show(Window owner, CyvitixError error, bool later)
        {
            // A null error is neither logged nor shown.
            if (error == null)
                return;
            // Logging comes before the LogOnly check, so a LogOnly error still reaches the log.
            error.LogError();
            if (error.LogOnly)
                return;
            // If no UI dispatcher is set, later is ignored and the box opens on this call. The
            // queued action reads FullErrorDescription when it runs, so changes made to error
            // before then are shown.
            if (later && EventsHelper.UIDispatcher != null)
                EventsHelper.UIDispatcher.BeginInvoke(new Action(() => ShowErrorText(owner, error.FullErrorDescription)));
            else
                ShowErrorText(owner, error.FullErrorDescription);
        }

        /// <summary>
        /// Shows text in a box of its own, titled title. With wait the call returns once the user
        /// closed it; else it returns at once.
        /// </summary>
        public static void DispatchMessage(string message, string title, bool wait)
        {
            // title goes to show as a resource id and is looked up there, like the fixed titles.
            Action action = () => show(null, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            // With wait, or with no dispatcher, the action runs on this call. show then marshals
            // with Invoke if needed, so the caller blocks until the box is closed.
            if (!wait && EventsHelper.UIDispatcher != null)
                EventsHelper.UIDispatcher.BeginInvoke(action);
            else
                action();
        }

        #endregion

        #region Information and warnings

        public static void Show(string messageId, params object[] args)
        {
            ShowInfo(messageId, args);
        }

        public static void ShowInfo(string messageId, params object[] args)
        {
            show(null, text(messageId, args), "InfoMessageBoxTitle", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowWarning(string messageId, params object[] args)
        {
            ShowWarningText(null, text(messageId, args));
        }

        public static void ShowWarningText(Window owner, string message)
        {
            show(owner, message, "WarningMessageBoxTitle", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Raises EventShowMessageListWindow for list; with isModal the call returns when the
        /// window closed.
        /// </summary>
        public static void Show(MessageList list, string title, bool isModal)
        {
            EventsHelper.Fire(EventShowMessageListWindow, list, title, isModal);
        }

        #endregion

        #region Questions

        public static MessageBoxResult ShowQuestion(string questionId, params object[] args)
        {
            return ShowQuestionText(null, text(questionId, args));
        }

        public static MessageBoxResult ShowQuestion(Window owner, string questionId, params object[] args)
        {
            return ShowQuestionText(owner, text(questionId, args));
        }

        public static MessageBoxResult ShowQuestionText(string question)
        {
            return ShowQuestionText(null, question);
        }

        public static MessageBoxResult ShowQuestionText(Window owner, string question)
        {
            return show(owner, question, "QuestionMessageBoxTitle", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static MessageBoxResult ShowWarningQuestion(string questionId, params object[] args)
        {
            return ShowWarningQuestionText(null, text(questionId, args));
        }

        public static MessageBoxResult ShowWarningQuestion(Window owner, string questionId, params object[] args)
        {
            return ShowWarningQuestionText(owner, text(questionId, args));
        }

        public static MessageBoxResult ShowWarningQuestionText(string question)
        {
            return ShowWarningQuestionText(null, question);
        }

        public static MessageBoxResult ShowWarningQuestionText(Window owner, string question)
        {
            return show(owner, question, "WarningMessageBoxTitle", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public static MessageBoxResult ShowYesNoCancelQuestionText(string question)
        {
            // This is the only question that offers Cancel; it has no owner parameter, so
            // defaultOwner decides.
            return show(null, question, "QuestionMessageBoxTitle", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }

        #endregion

        #region Modeless boxes

        /// <summary>
        /// Opens a box that doesn't block, closed by its OK button or CloseModeless; onClosed runs
        /// when it closes.
        /// </summary>
        public static Window ShowModelessText(string message, GenericEventHandler onClosed)
        {
            Window box = ShowModelessText(message);
            // The handler is attached to the box returned above, so onClosed runs however the box
            // closes: by OK, by CloseModeless or by the title bar.
            box.Closed += (o, e) => EventsHelper.Fire(onClosed);
            return box;
        }

        public static Window ShowModelessText(string message, string title = null, bool topmost = false,
                                              MiscUtils.WindowPosition position = MiscUtils.WindowPosition.Center)
        {
            // From other threads the method calls itself through Invoke, so the window is made and
            // shown on the GUI thread while the caller waits for the box.
            if (Util.IsInvokeRequired)
                return (Window)EventsHelper.UIDispatcher.Invoke(new Func<Window>(() => ShowModelessText(message, title, topmost, position)));

            Logger.GetInstance().WriteInfo("Modeless message: {0}", message);
            Window owner = defaultOwner();
            // IsDefault and IsCancel make both Enter and Esc click OK, which closes the box.
            Button ok = new Button { Content = UIText.Get("OK"), MinWidth = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true, IsCancel = true };
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(15, 15, 15, 0) });
            panel.Children.Add(ok);
            Window box = new Window
            {
                Title = string.IsNullOrEmpty(title) ? UIText.Get("TelviTecView") : title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 600,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = topmost,
                WindowStartupLocation = WindowStartupLocation.Manual
            };
            // An owner that isn't visible is not used, and the box opens without one.
            if (owner != null && owner.IsVisible)
                box.Owner = owner;
            ok.Click += (o, e) => box.Close();
            // Removing the box on Closed keeps the list to open boxes, whatever closed them.
            box.Closed += (o, e) => { lock (_modelessBoxes) _modelessBoxes.Remove(box); };
            lock (_modelessBoxes)
                _modelessBoxes.Add(box);
            // box.Owner is used here, not owner, so a skipped invisible owner gives null.
            box.Loaded += (o, e) => MiscUtils.PositionWindow(box, position, box.Owner);
            box.Show();
            return box;
        }

        /// <summary>
        /// Closes every open modeless box.
        /// </summary>
        public static void CloseModeless()
        {
            if (Util.IsInvokeRequired)
            {
                // Invoke blocks, so when this returns every box has been closed on the GUI thread.
                EventsHelper.UIDispatcher.Invoke(new Action(CloseModeless));
                return;
            }
            List<Window> boxes;
            // The loop runs over a copy because each Close raises Closed, which removes the box
            // from _modelessBoxes; enumerating the list itself would change it mid-loop.
            lock (_modelessBoxes)
                boxes = new List<Window>(_modelessBoxes);
            foreach (Window box in boxes)
                box.Close();
        }

        #endregion

        /// <summary>
        /// Called as a dialog opens (true) and closes (false), so that boxes opened meanwhile
        /// belong to it.
        /// </summary>
        public static void SetDialogActive(Window dialog, bool active)
        {
            lock (_activeDialogs)
            {
                // Removing first means a dialog made active again moves to the end and is listed
                // once; deactivating a dialog that isn't listed does nothing.
                _activeDialogs.Remove(dialog);
                if (active)
                    _activeDialogs.Add(dialog);
            }
        }

        private static Window defaultOwner()
        {
            // Only the newest dialog counts: with A and then B active, B is the owner, and after
            // SetDialogActive(B, false) the owner is A again.
            lock (_activeDialogs)
                if (_activeDialogs.Count > 0)
                    return _activeDialogs[_activeDialogs.Count - 1];
            if (MainWindow != null)
                return MainWindow;
            // Outside a running WPF application this gives null, and show then uses the overload
            // without an owner.
            return Application.Current == null ? null : Application.Current.MainWindow;
        }

        private static string text(string id, object[] args)
        {
            string resource = UIText.Get(id);
            // Without arguments the resource is returned unformatted, so any braces in it stay as
            // they are.
            if (args == null || args.Length == 0)
                return resource;
            try
            {
                return string.Format(resource, args);
            }
            catch (FormatException)
            {
                // A format error, for example "{1}" with only one argument, gives the unformatted
                // resource instead of an exception.
                return resource;
            }
        }

        private static MessageBoxResult show(Window owner, string message, string titleId, MessageBoxButton buttons, MessageBoxImage image)
        {
            // This repeats the same call on the GUI thread through Invoke, which waits, so the
            // button the user clicked still returns to the caller.
            if (Util.IsInvokeRequired)
                return (MessageBoxResult)EventsHelper.UIDispatcher.Invoke(new Func<MessageBoxResult>(() => show(owner, message, titleId, buttons, image)));

            Logger.GetInstance().WriteInfo("Message box: {0}", message);
            // An explicit owner takes priority; defaultOwner is used only when it is null.
            owner = owner ?? defaultOwner();
            string title = UIText.Get(titleId);
            // As with modeless boxes, an owner that isn't visible is left out and the box opens
            // unowned.
            if (owner != null && owner.IsVisible)
                return MessageBox.Show(owner, message, title, buttons, image);
            return MessageBox.Show(message, title, buttons, image);
        }
    }
}
