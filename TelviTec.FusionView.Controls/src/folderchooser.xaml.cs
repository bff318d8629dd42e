/*
 * Dialog window that lets the user pick a folder, either from a list of recent folders or through
 * the system folder browser, and tracks whether that choice is usable. The window is its own data
 * context, so SelectedFolder, RecentFolders and IsValidFolder are what the XAML bindings see, and
 * change notifications keep them current. Key presses, loss of focus and selection changes each
 * re-check the path. OK closes the dialog with a true DialogResult only when no element in the
 * logical tree has a validation error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

using System.IO;
using System.Windows.Forms;

namespace TelviTec.FusionView.Controls
{
    public partial class FolderChooser : Window,INotifyPropertyChanged
    {
        protected List<string> _recentFolders;
        protected string _selectedFolder = "";

        /// <summary>
        /// One browser instance is kept for the window, so each Browse click reuses it.
        /// </summary>
        FolderBrowserDialog folderDialog = new FolderBrowserDialog();

        /// <summary>
        /// The first recent folder becomes the initial selection. With an empty list the selection
        /// stays an empty string, which IsValidFolder rejects. DataContext is set before
        /// InitializeComponent so that bindings created from the XAML resolve against this window.
        /// </summary>
        public FolderChooser(List<string> recentFolders)
        {
            this.DataContext = this;

            _recentFolders = recentFolders;
            if (_recentFolders.Count > 0)
            {
                _selectedFolder = _recentFolders[0];
            }

            InitializeComponent();
        }

        public List<string> RecentFolders
        {
            get
            {
                // Created on first read so callers get an empty list rather than null.
                if (_recentFolders == null)
                {
                    _recentFolders = new List<string>();
                }
                return _recentFolders;
            }
            set
            {
                _recentFolders = value;
                if (_recentFolders.Count > 0)
                {
                    // Setting pathCombo here requires InitializeComponent to have already run.
                    pathCombo.SelectedIndex = 0;
                }
                NotifyPropertyChanged("RecentFolders");
            }
        }

        public string SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }
            set
            {
                _selectedFolder = value;
                NotifyPropertyChanged("SelectedFolder");
                // IsValidFolder is derived from the selected folder, so it is announced as well to
                // refresh its bindings.
                NotifyPropertyChanged("IsValidFolder");
            }
        }

        public bool IsValidFolder
        {
            get
            {
                // The checks run in order: an empty value is rejected, an existing directory is
                // accepted, and a name failing Util.ValidateFileName is rejected. Otherwise the
                // path is accepted only if it equals a drive's root directory, ignoring case, e.g.
                // "d:\" matches root "D:\".
                if (String.IsNullOrEmpty(_selectedFolder))
                {
                    return false;
                }

                if (Directory.Exists(_selectedFolder))
                {
                    return true;
                }

                if (Util.ValidateFileName(_selectedFolder) == false)
                {
                    return false;
                }

                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    if (d.RootDirectory.FullName.Equals(this._selectedFolder, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised when there are no subscribers.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // Seeding the browser with the typed text opens it at that location. If the browser is
            // cancelled, the combo box is left unchanged.
            folderDialog.SelectedPath = pathCombo.Text;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string selectedPath = folderDialog.SelectedPath;
                pathCombo.Text = selectedPath;
                pathCombo.SelectedValue = selectedPath;

                pathCombo.Focus();
            }
        }

        private void pathCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            // Typed text is only re-checked for validity when focus leaves the combo box.
            NotifyPropertyChanged("IsValidFolder");
        }

        private void pathCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // xMessage may still be null if this fires before that named element is assigned.
            if (xMessage != null)
            {
                xMessage.Text = "";
            }

            NotifyPropertyChanged("IsValidFolder");
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            xMessage.Text = "";
            // This check uses WPF validation errors in the element tree, not IsValidFolder. If it
            // fails and the typed path does not exist, the not-found text is shown; otherwise the
            // dialog stays open with no message.
            if (IsValid(this))
            {
                this.DialogResult = true;
                Close();
            }
            else if (!Directory.Exists(pathCombo.Text))
            {
                xMessage.Text = xFolderDoesNotExistText.Text;
            }
        }

        /// <summary>
        /// Walks the logical tree depth-first from node. The first element with a validation error
        /// gets keyboard focus if it is an input element, and the walk stops there and returns
        /// false. Children that are not DependencyObjects are skipped.
        /// </summary>
        bool IsValid(DependencyObject node)
        {
            if (node != null)
            {
                if (Validation.GetHasError(node))
                {
                    if (node is IInputElement)
                    {
                        Keyboard.Focus((IInputElement)node);
                    }
                    return false;
                }
            }
            foreach (object subnode in LogicalTreeHelper.GetChildren(node))
            {
                if ((subnode is DependencyObject) && (!IsValid((DependencyObject)subnode)))
                {
                    return false;
                }
            }
            return true;
        }

        private void on_pathCombo_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Runs on every key release, so the OK button state and the invalid-name message
            // follow the text as it is typed.
            if (Util.ValidateFileName(pathCombo.Text))
            {
                xMessage.Text = "";
                Misc.Enable(okButton, true);
            }
            else
            {
                xMessage.Text = xInvalidFolderNameText.Text;
                Misc.Enable(okButton, false);
            }
        }
    }
}
