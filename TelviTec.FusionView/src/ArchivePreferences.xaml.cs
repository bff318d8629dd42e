/*
 * Lets the user view and edit the archiver settings held by the server. Window_ContentRendered
 * fetches the configuration through the web service wrapper, fills in retention defaults when no
 * user is stored, and passes it to updateControls to fill the form. Typing or browsing a root
 * folder runs it through pathToConfigPath, which writes both the path as entered and its universal
 * name straight into the shared _config object. On OK, validateConfig checks the credentials, root
 * path and cleanup choice, and then the form values are copied into _config and sent back with
 * SetArchiverConfiguration. Every handler reads _config, so they depend on the content-rendered
 * fetch having run first.
 */
namespace TelviTec.FusionView
{
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using TelviTec.FusionView.ControlLib;
    using TelviTec.FusionView.UILogic;
    using TelviTec.FusionView.UISupport;
    using TelviTec.FusionView.Utilities;
    using TelviTec.FusionView.Resources;
    using TelviTec.WebServiceProxy;

    public partial class ArchivePreferences : Window
    {
        /// <summary>
        /// Only gets the shared wrapper and security manager; the configuration itself is not
        /// fetched until the window content has been rendered.
        /// </summary>
        public ArchivePreferences()
        {
            InitializeComponent();
            _wsw = WebServiceWrapper.GetInstance();
            _sm = SecurityManager.GetInstance();
        }

        /// <summary>
        /// Copies _config into the form. The folder box shows the path as the user entered it, and
        /// the tooltip shows the resolved path only when the two differ ignoring case, for example
        /// a drive path whose universal name is a share path. FIXED_PERIOD checks the days option;
        /// any other type sets the size and never options from equality tests, so an unrecognised
        /// type leaves all three unchecked.
        /// </summary>
        private void updateControls()
        {
            string path = "";
            string userPath = "";

            if (_config == null)
            {
                Logger.Fail("Archiver configuration is null");
                xOK.IsEnabled = false;
            }

            // storeUserPath is trimmed only when storePath is set; a null storeUserPath
            // alongside a non-null storePath is taken as empty.
            if (_config.storePath != null)
            {
                path = _config.storePath.Trim();
                userPath = (_config.storeUserPath ?? "").Trim();
            }

            // With no stored user path, the folder box keeps whatever text it already had.
            if (userPath != string.Empty)
            {
                // Assigning Text raises xArchiveRootFolder_TextChanged, which resolves this path
                // again through pathToConfigPath and rewrites both storeUserPath and storePath.
                xArchiveRootFolder.Text = userPath;
                if (userPath.ToLower() != path.ToLower())
                {
                    xArchiveRootFolder.ToolTip = path;
                }
            }
            if (_config.user != null)
            {
                xUserName.Text = _config.user;
            }
            if (_config.password != null)
            {
                xPassword.Password = _config.password;
            }
            xEventsAgingDays.Value = _config.keepEventDays;
            xNonEventsAgingDays.Value = _config.keepNoneventDays;
            if (_config.cleanupType == ArchiverCleanupType.FIXED_PERIOD)
            {
                xRadioAgingDays.IsChecked = true;
            }
            else
            {
                xRadioAgingSize.IsChecked = _config.cleanupType == ArchiverCleanupType.DISK_FULL;
                xRadioAgingNever.IsChecked = _config.cleanupType == ArchiverCleanupType.STOP_ARCHIVING;
            }
        }

        /// <summary>
        /// Stores a non-empty path in _config: storeUserPath gets the trimmed text and storePath
        /// its universal name. When GetUniversalName throws Win32Exception, storePath falls back to
        /// the user path, so both fields are still set and true is returned. Only an empty string
        /// returns false and leaves _config unchanged. A whitespace-only path passes the check and
        /// stores empty strings, which validateConfig then rejects. logError affects only logging.
        /// </summary>
        private bool pathToConfigPath(string path, bool logError)
        {
            if (path != "")
            {
                _config.storeUserPath = path.Trim();
                try
                {
                    _config.storePath = NativeMethods.GetUniversalName(_config.storeUserPath);
                }
                catch (Win32Exception ex)
                {
                    if (logError)
                    {
                        Logger.GetInstance().WriteError("Exception in getting UNC path :" + ex.Message);
                        Logger.GetInstance().Write("\n" + ex.StackTrace);
                    }
                    _config.storePath = _config.storeUserPath;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the credentials, then the root folder, then the cleanup choice, and stops at the
        /// first failure: it shows that error, focuses the control involved and returns false.
        /// Credentials are read from the form but the folder from _config, so the folder must
        /// already have gone through pathToConfigPath.
        /// </summary>
        private bool validateConfig()
        {
            if (_config == null)
            {
                return false;
            }

            if (!_sm.IsKnownUser(xUserName.Text.Trim(), xPassword.Password.Trim()))
            {
                CyvitixMessageBox.ShowError("ErrInvalidUserCredentials");
                xUserName.SelectAll();
                xUserName.Focus();
                return false;
            }

            if (_config.storeUserPath == null ||
                _config.storePath == null ||
                _config.storeUserPath == "" ||
                _config.storePath == "")
            {
                CyvitixMessageBox.ShowError("ErrInvalidArchiverRoot");
                xArchiveRootFolder.SelectAll();
                xArchiveRootFolder.Focus();
                return false;
            }
            else if (_config.storeUserPath.Contains(':'))
            {
                string root = Path.GetPathRoot(_config.storeUserPath);

                if (!Directory.Exists(root))
                {
                    CyvitixMessageBox.ShowError("ErrInvalidArchiverRoot");
                    xArchiveRootFolder.SelectAll();
                    xArchiveRootFolder.Focus();
                    return false;
                }
            }

            // A null IsChecked counts as unchecked, so this fails only when no option is true.
            if ((xRadioAgingDays.IsChecked != true) &&
                (xRadioAgingSize.IsChecked != true) &&
                (xRadioAgingNever.IsChecked != true))
            {
                CyvitixMessageBox.ShowError("ErrInvalidArchiverCleanupType");
                xRadioAgingDays.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// If the box differs from the stored user path, the box is pushed into _config first. An
        /// empty box makes pathToConfigPath return false and aborts with the root-folder error.
        /// Because the stored value is trimmed, trailing spaces in the box also count as a
        /// difference.
        /// </summary>
        private void xOK_Click(object sender, RoutedEventArgs e)
        {
            if (xArchiveRootFolder.Text != _config.storeUserPath &&
                !pathToConfigPath(xArchiveRootFolder.Text, false))
            {
                CyvitixMessageBox.ShowError("ErrInvalidArchiverRoot");
                return;
            }

            if (validateConfig())
            {
                _config.user = xUserName.Text.Trim();
                _config.password = xPassword.Password.Trim();

                // The free-space threshold is always overwritten: 5 * 1024 = 5120 MB, whatever the
                // server held before.
                _config.minFreeSpaceMB = 5 * 1024;

                _config.keepEventDays = xEventsAgingDays.Value;
                _config.keepNoneventDays = xNonEventsAgingDays.Value;

                // validateConfig has made sure one option is checked, so the final else stands for
                // the never option.
                if (xRadioAgingDays.IsChecked == true)
                {
                    _config.cleanupType = ArchiverCleanupType.FIXED_PERIOD;
                }
                else if (xRadioAgingSize.IsChecked == true)
                {
                    _config.cleanupType = ArchiverCleanupType.DISK_FULL;
                }
                else
                {
                    _config.cleanupType = ArchiverCleanupType.STOP_ARCHIVING;
                }

                // On a server error the message is shown and the window stays open, with the
                // edited values still in _config, so OK can be pressed again.
                try
                {
                    _wsw.SetArchiverConfiguration(_config);
                }
                catch (CyvitixException vex)
                {
                    CyvitixMessageBox.Show(vex.Error, false);
                    return;
                }
                Close();
            }
        }

        /// <summary>
        /// An empty dialog result changes nothing. Otherwise the chosen folder is resolved, and the
        /// resolved path is shown only when it differs from the chosen one. Setting the folder box
        /// afterwards raises TextChanged, which resolves the same path once more.
        /// </summary>
        private void xBrowseBtn_Click(object sender, RoutedEventArgs e)
        {
            string path = Misc.OpenFolderDialog(UIText.Get("SelectArchiveFolder"), null, true);
            if (path != "")
            {
                xUniversalPath.Text = "";
                if (pathToConfigPath(path, true))
                {
                    if (_config.storeUserPath != _config.storePath)
                    {
                        xUniversalPath.Text = _config.storePath;
                    }
                    xArchiveRootFolder.Text = _config.storeUserPath;
                }              
            }
        }

        /// <summary>
        /// Resolves on every text change, so _config follows the box contents. Clearing the box
        /// does nothing here and leaves the previous path in _config; xOK_Click then sees the
        /// difference and rejects the empty text.
        /// </summary>
        private void xArchiveRootFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            string folder = xArchiveRootFolder.Text.Trim();
            if (folder != "")
            {
                xUniversalPath.Text = "";
                if (pathToConfigPath(folder, true))
                {
                    if (_config.storeUserPath != _config.storePath)
                    {
                        xUniversalPath.Text = _config.storePath;
                    }
                }
            }
        }

        /// <summary>
        /// A null configuration is asserted and reported, and the window closes. When no user is
        /// stored, both retention periods are set to 30 days before the form is filled. A user who
        /// is not administrator on any camera gets every control and OK disabled, so the window
        /// only displays the settings.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            _config = _wsw.GetArchiverConfiguration();
            Logger.Assert(_config != null, "Server returned null Archiver Configuration");
            if (_config == null)
            {
                CyvitixMessageBox.ShowError("ErrGetArchiverConfigFailed");
                Close();
                return;
            }
            if (_config.user == null || _config.user == "")
            {
                _config.keepEventDays = 30;
                _config.keepNoneventDays = 30;
            }

            updateControls();

            if (!_sm.IsAdministratorOnAtLeastOneCamera)
            {
                Misc.Enable(xControls, false);
                xOK.IsEnabled = false;
            }
        }

        private WebServiceWrapper _wsw;
        private SecurityManager _sm;
        /// <summary>
        /// Filled by Window_ContentRendered, edited in place by the folder handlers and OK, and
        /// sent back whole to the server.
        /// </summary>
        private ArchiverConfiguration _config;
    }
}
