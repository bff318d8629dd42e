/*
 * Static helpers for the WPF user interface, holding process-wide state in static fields. Its main
 * job is to track open dialogs in three lists (real modal, quasi-modal shown with Show, and
 * modeless) and to keep their stacking order right by briefly toggling Topmost. The same event
 * handlers are attached to each tracked dialog: they restore a per-type screen position when the
 * dialog first appears, save it when the dialog closes, and remove the dialog from its list. The
 * lists also decide whether another process may open a modal dialog and whether live video may
 * play. Smaller helpers cover file and folder dialogs, soft-disabling elements, building text
 * geometry, making one checkbox listen at a time, adding menu entries without adjacent separators,
 * selecting combo items and checking machine strength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading; // DispatcherTimer
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;

using RES = TelviTec.FusionView.Resources;
using JOYSTICK = ZenlaTia;


namespace TelviTec.FusionView.UISupport
{
    public class Misc
    {
        private static Logger _log = Logger.GetInstance();

        /// <summary>
        /// Once a save has copied a file, later save dialogs no longer get the desktop as
        /// InitialDirectory, so the dialog is left to pick its own starting folder.
        /// </summary>
        private static bool _saveDialogHasBeenSuccessfullyUsedBefore = false;
        /// <summary>
        /// Set once an open dialog returns a file; after that, later open dialogs ignore the
        /// initialDirectory argument.
        /// </summary>
        private static bool _openDialogHasBeenSuccessfullyUsedBefore = false;

        /// <summary>
        /// Stack of real modal dialogs in opening order; the newest visible entry becomes the owner
        /// of the next modal dialog. Entries leave the list on Closed, when ShowDialog returns or
        /// throws, or when they are found hidden during a walk of the list.
        /// </summary>
        private static List<Window> _modalDialogs = new List<Window>();
        /// <summary>
        /// Dialogs shown non-blocking with Show but counted like modal ones by canOpenModalDialog,
        /// MayLivePlayNow and the bring-to-front helpers.
        /// </summary>
        private static List<Window> _quasiModalDialogs = new List<Window>();
        /// <summary>
        /// Modeless windows, kept only for re-stacking and for finding topmost windows.
        /// </summary>
        private static List<Window> _modelessDialogs = new List<Window>();

        /// <summary>
        /// Last top-left corner per exact runtime type of dialog. It is written on Closing and
        /// applied the first time a dialog of that type becomes visible, so all instances of a type
        /// share one position for the life of the process.
        /// </summary>
        private static Dictionary<Type, Point> _dialogTypeToLocation = new Dictionary<Type, Point>();

        public static JOYSTICK.JoystickManager JoystickManager
        {
            get { return JOYSTICK.JoystickManager.Instance; }
        }

        //------------------------------------------------------------------------------
        public static void Enable(FrameworkElement element, bool indeed)
        {
            // Disables without touching IsEnabled: hit testing is turned off, opacity is dimmed
            // and key presses are swallowed. A null element is ignored.
            if (element == null)
            {
                return;
            }

            // Unsubscribing first means repeated calls with false attach the handler only once,
            // and a call with true leaves no handler attached.
            element.PreviewKeyDown -= on_elementPreviewKeyDown;

            if (indeed)
            {
                element.IsHitTestVisible = true;
                element.Opacity = 1.0;
            }
            else
            {
                element.IsHitTestVisible = false;
                element.Opacity = Constants.OpacityDisabled;

                element.PreviewKeyDown += on_elementPreviewKeyDown;
            }
        }

        //------------------------------------------------------------------------------
        private static void on_elementPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the tunnelling preview event handled stops the key from reaching the
            // element, its children and the bubbling KeyDown.
            e.Handled = true;
        }

        //------------------------------------------------------------------------------
        public static void SaveClipDialog(string clipName, string title, Window owner)
        {
            // Only the clip's file name seeds the dialog. The clip itself is copied, not moved, to
            // the chosen path.
            string fileName = Path.GetFileName(clipName);
            Microsoft.Win32.SaveFileDialog fileDlg = new Microsoft.Win32.SaveFileDialog();
            fileDlg.AddExtension = true;
            fileDlg.FileName = fileName;
            fileDlg.DefaultExt = "mp4";
            fileDlg.OverwritePrompt = true;
            fileDlg.CheckPathExists = true;
            fileDlg.Title = title;
            fileDlg.ValidateNames = true;
            fileDlg.Filter = RES.UIText.Get("FileDialogFilterMP4Files") + "|*.mp4";

            // The desktop is the starting folder only until the first successful save.
            if (!_saveDialogHasBeenSuccessfullyUsedBefore)
            {
                fileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }

            // Listeners are told before ShowDialog, which blocks until the user answers.
            EventBroadcaster.FireEventFileDialogOpen();
            if (fileDlg.ShowDialog(owner) == true)
            {
                string theNewFile = fileDlg.FileName;
                if (theNewFile != null && theNewFile.Length > 0)
                {
                    // Overwrite is allowed because OverwritePrompt has already asked the user.
                    // Exceptions from the copy reach the caller, and the flag is set only after
                    // the copy succeeds.
                    File.Copy(clipName, theNewFile, true);
                    _saveDialogHasBeenSuccessfullyUsedBefore = true;
                }
            }
        }

        //------------------------------------------------------------------------------
        public static string OpenFileDialog(string title, Window owner, string filter, string initialDirectory)
        {
            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog();
            fileDlg.Title = title;
            // A null or empty title is replaced by a localized application title.
            if (title == null || title == "")
            {
                fileDlg.Title = Resources.UIText.Get("TelviTecView");
            }
            fileDlg.Filter = filter;
            fileDlg.CheckPathExists = true;
            fileDlg.ValidateNames = true;

            // Without an owner, the dialog is attached to whatever window is active.
            if (owner == null)
            {
                owner = MiscUtils.GetActiveWindow();
            }

            // Example: on the first call with initialDirectory "" the desktop is used; after one
            // file has been picked, no initial directory is set at all.
            if (!_openDialogHasBeenSuccessfullyUsedBefore)
            {
                fileDlg.InitialDirectory = string.IsNullOrEmpty(initialDirectory) ?
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : initialDirectory;
            }

            EventBroadcaster.FireEventFileDialogOpen();
            if (fileDlg.ShowDialog(owner) == true)
            {
                _openDialogHasBeenSuccessfullyUsedBefore = true;
                return fileDlg.FileName;
            }

            // A cancelled dialog returns an empty string, never null.
            return "";
        }

        public static string OpenFolderDialog(string text, string initialFolder, bool showMakeFolderButton)
        {
            string folder = "";

            // The Windows Forms folder browser is shown without an owner window.
            var folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.Description = text;
            folderDlg.ShowNewFolderButton = showMakeFolderButton;
            // An initial folder that is missing on disk is ignored, not an error.
            if (!string.IsNullOrEmpty(initialFolder) && Directory.Exists(initialFolder))
            {
                folderDlg.SelectedPath = initialFolder;
            }
            var result = folderDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                folder = folderDlg.SelectedPath;
            }
            // The dialog is disposed after its path has been read. Cancel leaves folder as "".
            folderDlg.Dispose();

            return folder;
        }

        //------------------------------------------------------------------------------
        public static bool canOpenModalDialog()
        {
            // Any tracked modal or quasi-modal dialog blocks, even a hidden one that has not yet
            // been pruned from the list.
            if (_modalDialogs.Count > 0 || _quasiModalDialogs.Count > 0)
            {
                return false;
            }

            return true;
        }

        public static bool? ShowModalDialog
            (
                Window dlg,
                Window owner
            )
        {
            // The owner set here is kept only when no visible modal dialog is on the stack,
            // because the other overload replaces it with the newest visible one.
            if (dlg == null)
            {
                return null;
            }

            dlg.Owner = owner;
            return ShowModalDialog(dlg);
        }

        public static bool? ShowModalDialog(Window dlg)
        {
            if (dlg == null)
            {
                return null;
            }

            // Only dialogs activated from another process are refused while a modal or quasi-modal
            // dialog is open. The existing dialogs are raised instead and null is returned. Other
            // dialogs open on top regardless.
            if (dlg is ICanBeActivatedFromAnotherProcess &&
                (dlg as ICanBeActivatedFromAnotherProcess).IsActivatedFromAnotherProcess &&
                canOpenModalDialog() == false)
            {
                BringModalDialogsToFront();
                return null;
            }

            try
            {
                _log.WriteAction("Open modal dialog: {0}", dlg.GetType());

                // Key presses in the dialog are reported as keyboard activity before the dialog
                // handles them.
                dlg.PreviewKeyDown += EventBroadcaster.FireKeyboardInputDetected;
                MiscUtils.RemindWpfToRedrawWindow(dlg);

                //------------
                // We find the previous modal to be its owner. If it is not visible we remove it from the stack and find newer modal.
                //------------
                if (_modalDialogs.Count > 0)
                {
                    // Walks from newest to oldest, dropping hidden entries until a visible one is
                    // found. Example: stack [A visible, B hidden, C hidden] removes C, then B, and
                    // makes A the owner. Removing at index i does not disturb the lower indices
                    // still to be visited.
                    int i;
                    for (i = _modalDialogs.Count - 1; i >= 0; --i)
                    {
                        Window prev = _modalDialogs[i];
                        if (prev.Visibility == Visibility.Visible)
                        {
                            dlg.Owner = prev;
                            break;
                        }
                        else
                        {
                            CyvitixMessageBox.SetDialogActive(prev, false);
                            _modalDialogs.Remove(prev);
                        }
                    }
                }

                // If neither the walk nor the caller supplied an owner, the main application
                // window is used.
                if (dlg.Owner == null)
                {
                    dlg.Owner = MiscUtils.ApplicationWindow;
                }
                dlg.FontFamily = MiscUtils.GetOurFontFamily();

                CyvitixMessageBox.SetDialogActive(dlg, true);

                dlg.FontFamily = MiscUtils.GetOurFontFamily();

                // Detaching before attaching keeps one handler per event when the same window
                // object is shown again.
                dlg.IsVisibleChanged -= on_modalDialogIsVisibleChanged;
                dlg.ContentRendered -= on_modalDialogContentRendered;
                dlg.Closing -= on_modalDialogClosing;
                dlg.Closed -= on_dialogClosed;

                dlg.IsVisibleChanged += on_modalDialogIsVisibleChanged;
                dlg.ContentRendered += on_modalDialogContentRendered;
                dlg.Closing += on_modalDialogClosing;
                dlg.Closed += on_dialogClosed;

                // The dialog is pushed before ShowDialog so that a modal dialog opened from inside
                // it finds it as owner.
                _modalDialogs.Add(dlg);

                // Blocks in a nested message loop until the dialog closes.
                bool? res = dlg.ShowDialog();

                return res;
            }
            catch (CyvitixException cyvitixExc)
            {
                if (dlg != null)
                {
                    _log.WriteError("CyvitixException in dialog: {0}", dlg.GetType());
                }
                // Application errors are shown to the user and the method falls through to return
                // null.
                CyvitixMessageBox.Show(cyvitixExc.Error, false);
            }
            catch (Exception exc)
            {
                if (dlg != null)
                {
                    _log.WriteError("Exception in dialog: {0}", dlg.GetType());
                }
                _log.WriteError(exc.ToString());

                // For any other exception the dialog is closed. A failure while closing is only
                // logged, so the internal-error message is still shown.
                if (dlg != null)
                {
                    try
                    {
                        dlg.Close();
                    }
                    catch (Exception subExc)
                    {
                        _log.WriteError(subExc.ToString());
                    }
                }

                CyvitixMessageBox.Show(new CyvitixError("ErrInternal", exc.Message), false);
            }
            finally
            {
                // Runs on both normal and failing paths. on_dialogClosed may already have removed
                // the dialog, and List.Remove on a missing entry does nothing.
                if (dlg != null)
                {
                    CyvitixMessageBox.SetDialogActive(dlg, false);
                    _modalDialogs.Remove(dlg);
                }
            }

            // Reached only after an exception was handled.
            return null;
        }

        // Call this function to show a Modeless Window. When this function is called
        // all the dialogs are bounce brought to front. This is a trick to bring the new
        // dialog to the front and place it closes to the front dialog as possible in the stack.
        public static void ShowModeless(Window win)
        {
            // A null window is ignored, and a missing owner defaults to the application window.
            if (win != null)
            {
                if (win.Owner == null)
                {
                    win.Owner = MiscUtils.ApplicationWindow;
                }

                _log.WriteAction("Open modeless dialog: {0}", win.GetType());

                // Modeless windows get only the Closed handler, so their positions are neither
                // saved nor restored.
                win.Closed -= on_dialogClosed;
                win.Closed += on_dialogClosed;

                BringAllDialogsToFront();

                // The new window is not yet in the list when the existing dialogs are raised, so
                // it is raised separately after Show.
                _modelessDialogs.Add(win);
                win.Show();
                BringToFront(win);
            }
        }

        public static bool ShowQuasiModal(Window dlg)
        {
            // Returns false when the dialog is null or refused; returns true when it is shown or
            // was already shown.
            if (dlg == null)
            {
                return false;
            }

            if (dlg is ICanBeActivatedFromAnotherProcess &&
                (dlg as ICanBeActivatedFromAnotherProcess).IsActivatedFromAnotherProcess &&
                canOpenModalDialog() == false)
            {
                BringModalDialogsToFront();
                return false;
            }

            _log.WriteAction("Open quasi-modal dialog: {0}", dlg.GetType());

            // If already shown do nothing
            foreach (Window win in _quasiModalDialogs)
            {
                // Matching is by reference. An already tracked dialog is only raised, with no new
                // handlers and no second entry in the list.
                if (win == dlg)
                {
                    BringToFront(dlg);
                    return true;
                }
            }

            // Added before Show so that the visibility handler, which checks list membership,
            // sends the quasi-modal notification on the first show.
            _quasiModalDialogs.Add(dlg);

            dlg.IsVisibleChanged -= on_modalDialogIsVisibleChanged;
            dlg.ContentRendered -= on_modalDialogContentRendered;
            dlg.Closing -= on_modalDialogClosing;
            dlg.Closed -= on_dialogClosed;

            dlg.IsVisibleChanged += on_modalDialogIsVisibleChanged;
            dlg.ContentRendered += on_modalDialogContentRendered;
            dlg.Closing += on_modalDialogClosing;
            dlg.Closed += on_dialogClosed;

            if (dlg.Owner == null)
            {
                dlg.Owner = MiscUtils.ApplicationWindow;
            }

            CyvitixMessageBox.SetDialogActive(dlg, true);
            MiscUtils.RemindWpfToRedrawWindow(dlg);
            // Show returns at once; removal from the list happens later in on_dialogClosed.
            dlg.Show();
            BringToFront(dlg);

            return true;
        }

        public static void SuppressSecondClick(Window window)
        {
            // Mouse input goes to this window for 500 ms, so a fast second click lands here and
            // not on what lies beneath. After that, capture is released and the window gets focus.
            window.CaptureMouse();
            MiscUtils.DoAfterMilliseconds(500, () =>
                {
                    window.ReleaseMouseCapture();
                    window.Focus();
                }
            );
        }

        //------------------------------------------------------------------------------
        public static Geometry MakeTextGeometry(string text, int fontSize, bool bold, bool italic)
        {
            FontStyle fontStyle = FontStyles.Normal;
            // The default weight is Medium, not Normal.
            FontWeight weight = FontWeights.Medium;
            if (bold == true)
            {
                weight = FontWeights.Bold;
            }
            if (italic == true)
            {
                fontStyle = FontStyles.Italic;
            }

            // The culture is fixed to en-us and the brush plays no part in the outline. Building
            // at (0,0) puts the text's layout box at the geometry origin, with fontSize in
            // device-independent units.
            FormattedText ft = new FormattedText
                (
                    text,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(MiscUtils.GetOurFontFamily(), fontStyle, weight, FontStretches.Normal),
                    fontSize,
                    Brushes.Black
                );

            Geometry g = ft.BuildGeometry(new Point(0, 0));
            return g;
        }

        //------------------------------------------------------------------------------
        private static CheckBox _currentListener;

        public static void Listen(bool indeed, CheckBox listener)
        {
            // At most one checkbox listens at a time. Example: with A listening, Listen(true, B)
            // unchecks A and makes B current. Listen(false, X) unchecks whichever box is current,
            // whatever X is, and clears the field.
            if (indeed)
            {
                if (_currentListener != null && _currentListener != listener)
                {
                    // Unchecking may run the checkbox's own handlers; they run while the field
                    // still points at the old box.
                    _currentListener.IsChecked = false;
                }

                _currentListener = listener;
            }
            else
            {
                if (_currentListener != null)
                {
                    _currentListener.IsChecked = false;
                }

                _currentListener = null;
            }
        }

        public static void TellListenerWeAreTalking(bool indeed)
        {
            // True unchecks the listening box and false checks it again. The field is saved and
            // restored so it points at the same box after the change, whatever the change's
            // handlers did to it.
            if (_currentListener != null)
            {
                CheckBox cb = _currentListener;
                _currentListener.IsChecked = !indeed;
                _currentListener = cb;
            }
        }

        //------------
        // AddMenuItem && AddMenuSeparator functions wrap all the logic to
        // add menu items and separators from one place with all the edge cases
        // handled in one place. Please refer to these methods instead of rolling your own. Tks
        // -- Misc.AddMenuItem
        // -- Misc.AddMenuSeparator
        //------------
        private static bool _justAddedSeparator = false;  // flag to ensure not to add double separators in sequence

        //------------------------------------------------------------------------------
        public static void AddMenuItem(ItemCollection items, MenuItem item)
        {
            // Nothing is done when either argument is null or the item is already in this
            // collection. An item owned by a ContextMenu is moved; one owned by any other kind of
            // parent is logged and left where it is.
            if (items != null && item != null && !items.Contains(item))
            {
                try
                {
                    if (item.Parent != null)
                    {
                        ContextMenu oldParent = item.Parent as ContextMenu;
                        if (oldParent == null)
                        {
                            _log.WriteError("Menu item {0} already has parent {1} but the parent is not a ContextMenu", item.ToString(), item.Parent.ToString());
                            return;
                        }

                        // An element can have only one logical parent, so it is detached from the
                        // old menu before Add.
                        if (oldParent.Items.Contains(item))
                        {
                            oldParent.Items.Remove(item);
                        }
                    }

                    items.Add(item);
                    // Resetting the shared flag lets the next separator be added.
                    _justAddedSeparator = false;
                }
                catch (Exception exc)
                {
                    _log.WriteError("Failed to add Menu item " + item.ToString() + " Exception: " + exc.Message);
                }
            }
        }
        public static void AddMenuSeparator(ItemCollection items, Separator item)
        {
            // The flag is static and shared by all menus, so a separator is skipped whenever the
            // last successful add on any collection was a separator. Example: item, separator,
            // separator keeps only the first separator. A separator that comes first in a menu is
            // not suppressed.
            if (_justAddedSeparator)
            {
                return;
            }

            if (items != null && item != null && !items.Contains(item))
            {
                try
                {
                    if (item.Parent != null)
                    {
                        ContextMenu oldParent = item.Parent as ContextMenu;
                        if (oldParent == null)
                        {
                            _log.WriteError("Menu Separator item {0} already has parent {1} but the parent is not a ContextMenu", item.ToString(), item.Parent.ToString());
                            return;
                        }

                        if (oldParent.Items.Contains(item))
                        {
                            oldParent.Items.Remove(item);
                        }
                    }

                    items.Add(item);
                    // Set only after a successful add, so a rejected or failing separator does not
                    // block the next one.
                    _justAddedSeparator = true;
                }
                catch (Exception exc)
                {
                    _log.WriteError("Failed to add Menu Separator item " + item.ToString() + " Exception: " + exc.Message);
                }
            }
        }

        public static void RemoveMenuItem(ItemCollection items, MenuItem item)
        {
            // Unlike the add methods, items must not be null here, and the separator flag is left
            // unchanged.
            if (items.Contains(item))
            {
                items.Remove(item);
            }
        }

        /*
         * A machine counts as strong with at least four processors and more than 4000 MB of RAM.
         * Otherwise the user is asked whether to go on anyway.
         */
        public static bool IsStrongMachine()
        {
            bool isStrong = false;

            // Exactly 4000 MB counts as weak. For a weak machine the question is asked on every
            // call, and any answer but Yes gives false.
            int processorCount = SysInfo.NumberOfProcessors;
            int totalRamMegaBytes = SysInfo.TotalPhysicalMemory;

            if (processorCount >= 4 && totalRamMegaBytes > 4000)
            {
                isStrong = true;
            }
            else
            {
                MessageBoxResult result = CyvitixMessageBox.ShowWarningQuestion("StrongMachineWarningQuestion");
                if (result == MessageBoxResult.Yes)
                {
                    isStrong = true;
                }
            }

            return isStrong;
        }

        //------------------------------------------------------------------------------
        public static void SetComboToString(ComboBox combo, string text)
        {
            ComboBoxItem matchingItem = null;

            // Every entry in Items must be a ComboBoxItem for the foreach cast to succeed. Entries
            // whose Content is not a string are skipped.
            if (combo != null && !string.IsNullOrEmpty(text))
            {
                string str;
                foreach (ComboBoxItem comboItem in combo.Items)
                {
                    if (comboItem.Content is String)
                    {
                        str = comboItem.Content as string;
                        // Case-insensitive by upper-casing in the current culture; example: "mp4"
                        // matches "MP4". The first match wins, and no match leaves the selection
                        // unchanged.
                        if (str.ToUpper() == text.ToUpper())
                        {
                            matchingItem = comboItem as ComboBoxItem;
                            break;
                        }
                    }
                }
            }

            if (matchingItem != null)
            {
                combo.SelectedItem = matchingItem;
            }
        }

        //------------------------------------------------------------------------------
        public static bool SetComboByTag(ComboBox combo, string text)
        {
            ComboBoxItem matchingItem = null;

            // Same matching as SetComboToString but against Tag, and the result reports whether a
            // selection was made.
            if (combo != null && !string.IsNullOrEmpty(text))
            {
                string str;
                foreach (ComboBoxItem comboItem in combo.Items)
                {
                    if (comboItem.Tag != null && comboItem.Tag is String)
                    {
                        str = comboItem.Tag as string;
                        if (str.ToUpper() == text.ToUpper())
                        {
                            matchingItem = comboItem as ComboBoxItem;
                            break;
                        }
                    }
                }
            }

            if (matchingItem != null)
            {
                combo.SelectedItem = matchingItem;
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------------------------------
        public static void BringToFront(Window win)
        {
            if (win == null) return;

            // Toggling Topmost and toggling it back 50 ms later lifts the window above its peers
            // and then restores its own setting. Example: false becomes true, then false again,
            // leaving the window at the top of the normal windows. A topmost window goes true,
            // false, true.
            win.Topmost = !win.Topmost;

            MiscUtils.DoAfterMilliseconds(50, () =>
                {
                    win.Topmost = !win.Topmost;
                });
        }

        private static bool isTopmost(Window dlg)
        {
            // Topmost here means the dialog declares itself so through IAmTopmostWindow, not the
            // Window.Topmost property.
            return ((dlg is IAmTopmostWindow) && (dlg as IAmTopmostWindow).IsTopmostWindow);
        }

        //---------------------------------------------------------------------------------------
        public static void BringToFrontBehindTopmostWindows(Window win)
        {
            // Raises win at once; after 500 ms, topmost modeless and quasi-modal dialogs and
            // visible modal dialogs are raised over it again. The topmost list is captured now,
            // while the modal list is read when the callback runs.
            if (isTopmost(win))
            {
                BringToFront(win);
                return;
            }

            List<Window> topmostWindows = new List<Window>();

            foreach (Window dlg in _modelessDialogs)
            {
                if (isTopmost(dlg))
                {
                    topmostWindows.Add(dlg);
                }
            }

            foreach (Window dlg in _quasiModalDialogs)
            {
                if (isTopmost(dlg))
                {
                    topmostWindows.Add(dlg);
                }
            }

            BringToFront(win);

            GenericEventHandler cb = null;
            // The delayed pass is scheduled only when there is something to lift back over win.
            if (topmostWindows.Count > 0 || _modalDialogs.Count > 0)
            {
                int delayMs = 500;
                if (cb == null)
                {
                    cb = () =>
                    {
                        foreach (Window dlg in topmostWindows)
                        {
                            BringToFront(dlg);
                        }

                        BringRealModalDialogsToFront();
                    };
                }
                MiscUtils.DoAfterMilliseconds(delayMs, cb);
            }
        }

        //---------------------------------------------------------------------------------------
        public static void BringRealModalDialogsToFront()
        {
            // An index loop is used because hidden entries are removed while walking. The
            // decrement keeps the next entry from being skipped. Example: [A hidden, B] removes A
            // at index 0, then visits B at index 0.
            for (int i = 0; i < _modalDialogs.Count; ++i)
            {
                Window dlg = _modalDialogs[i];
                if (dlg.Visibility == Visibility.Visible)
                {
                    BringToFront(dlg);
                }
                else
                {
                    CyvitixMessageBox.SetDialogActive(dlg, false);
                    _modalDialogs.Remove(dlg);
                    --i;
                }
            }
        }

        //---------------------------------------------------------------------------------------
        public static void BringModalDialogsToFront()
        {
            // Real modal dialogs are raised first and quasi-modal ones after them.
            BringRealModalDialogsToFront();

            foreach (Window dlg in _quasiModalDialogs)
            {
                BringToFront(dlg);
            }
        }

        //---------------------------------------------------------------------------------------
        public static void BringAllDialogsToFront()
        {
            // Modeless dialogs are raised first, so the modal and quasi-modal ones are raised
            // after them.
            foreach (Window dlg in _modelessDialogs)
            {
                BringToFront(dlg);
            }

            BringModalDialogsToFront();
        }

        //---------------------------------------------------------------------------------------
        private static void on_modalDialogIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Window dlg = sender as Window;
            // The handler detaches itself on first becoming visible, so the saved position is
            // applied once and later hide or show changes do not reach here. Closing is reported
            // by on_dialogClosed instead.
            if (dlg.IsVisible)
            {
                dlg.IsVisibleChanged -= on_modalDialogIsVisibleChanged;

                //try to load last position
                if (_dialogTypeToLocation.ContainsKey(dlg.GetType()))
                {
                    // Startup location is set to Manual and the saved corner is applied as Left
                    // and Top.
                    dlg.WindowStartupLocation = WindowStartupLocation.Manual;
                    Point lastKnownLocation = _dialogTypeToLocation[dlg.GetType()];
                    dlg.Left = lastKnownLocation.X;
                    dlg.Top = lastKnownLocation.Y;
                }
            }

            if (_quasiModalDialogs.Contains(dlg))
            {
                // The second argument is true when the dialog does not implement
                // IHaveAccessToCellar.
                EventBroadcaster.FireEventQuasiModalDialogVisibleChanged(dlg.IsVisible,
                        (dlg is IHaveAccessToCellar) == false);
            }
        }

        //---------------------------------------------------------------------------------------
        private static void on_modalDialogContentRendered(object sender, EventArgs e)
        {
            Window dlg = sender as Window;
            // One-shot handler: the dialog is raised once, after its first render.
            dlg.ContentRendered -= on_modalDialogContentRendered;

            BringToFront(dlg);
        }

        //---------------------------------------------------------------------------------------
        private static void on_modalDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Window dlg = sender as Window;

            //save position
            _dialogTypeToLocation[dlg.GetType()] = new Point(dlg.Left, dlg.Top);
        }

        //---------------------------------------------------------------------------------------
        private static void on_dialogClosed(object sender, EventArgs e)
        {
            Window dlg = sender as Window;
            // This handler is shared by all three kinds of dialog and removes the window from
            // whichever list holds it. The visibility and render handlers are not removed here
            // because they detach themselves.
            Logger.Assert(dlg != null);

            dlg.Closing -= on_modalDialogClosing;
            dlg.Closed -= on_dialogClosed;

            if (_modalDialogs.Contains(dlg))
            {
                CyvitixMessageBox.SetDialogActive(dlg, false);
                _modalDialogs.Remove(dlg);
            }
            if (_quasiModalDialogs.Contains(dlg))
            {
                if (_quasiModalDialogs.Contains(dlg))
                {
                    // The not-visible notification is sent before the dialog leaves the list.
                    EventBroadcaster.FireEventQuasiModalDialogVisibleChanged(false, (dlg is IHaveAccessToCellar) == false);
                }

                CyvitixMessageBox.SetDialogActive(dlg, false);
                _quasiModalDialogs.Remove(dlg);
            }
            _modelessDialogs.Remove(dlg);

            // For a nested dialog, its owner, such as the previous modal dialog, is raised again.
            // A null owner is ignored by BringToFront.
            if (dlg.Owner != MiscUtils.ApplicationWindow)
            {
                BringToFront(dlg.Owner);
            }
        }

        //---------------------------------------------------------------------------------------
        public static bool MayLivePlayNow()
        {
            // Live play is refused if any tracked modal or quasi-modal dialog asks for a pause.
            // Modeless windows are not consulted, and empty lists give true.
            foreach (Window dlg in _modalDialogs)
            {
                if (dlg is IRequirePauseLiveVideo &&
                    ((dlg as IRequirePauseLiveVideo).RequirePauseLiveVideo == true))
                {
                    return false;
                }
            }

            foreach (Window dlg in _quasiModalDialogs)
            {
                if (dlg is IRequirePauseLiveVideo &&
                    ((dlg as IRequirePauseLiveVideo).RequirePauseLiveVideo == true))
                {
                    return false;
                }
            }

            return true;
        }

        //---------------------------------------------------------------------------------------
        public static bool IsMouseOver(FrameworkElement el)
        {
            // The position is relative to the element's top-left corner.
            Point p = Mouse.GetPosition(el);

            if (el.ActualWidth == Double.NaN || el.ActualHeight == Double.NaN)
            {
                //weird, but this is how WPF is limited. If we have been shown at least a little,
                //do the best we can.
                return el.IsMouseDirectlyOver;
            }

            // Edges count as inside. Example: with ActualWidth 100, x = 100 is over the element
            // and x = 100.5 is not.
            if (p.X < 0 || p.X > el.ActualWidth || p.Y < 0 || p.Y > el.ActualHeight)
            {
                return false;
            }

            return true;
        }

        //---------------------------------------------------------------------------------------
        public static System.Windows.Forms.Screen GetScreenOfWindow(Window window)
        {
            // The point (1,1) inside the window is converted to screen pixels and truncated to
            // integers. The window must already be shown, because PointToScreen needs a
            // presentation source.
            Point point = window.PointToScreen(new Point(1, 1));
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)point.X, (int)point.Y));

            return screen;
        }

    }
}
