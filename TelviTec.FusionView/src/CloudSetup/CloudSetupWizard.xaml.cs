/*
 * Drives a cloud setup wizard whose pages sit in a fixed ordered list, with only one visible at a
 * time and a Next button that moves to the next enabled page. All navigation goes through the
 * CurrentPage setter, which can redirect to device-fix pages or log into the cloud on a background
 * thread before switching. Each Next click first sorts the cameras into three problem lists and
 * enables or disables the matching fix pages. Side toggle buttons track the pages; a shared button
 * stays enabled while any page in its group is enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using System.ServiceProcess;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Linq;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.CloudSetup
{
    /// <summary>
    /// Interaction logic for CloudSetupWizard.xaml
    /// </summary>
    public partial class CloudSetupWizard : Window
    {
        #region Members and Variables
        private bool _userRegistered = false;
        /// <summary>
        /// Order matters: on_NextPage walks this list by index, and changePage treats its last
        /// entry as the final page.
        /// </summary>
        private List<CloudSetupPage> _pages = new List<CloudSetupPage>();
        private CloudSetupPage _currentPage = null;

        /// <summary>
        /// These three lists are rebuilt by checkForProblemDevices on every Next click, and each
        /// device lands in at most one of them.
        /// </summary>
        private List<UICamera> _devicesToReconnect = new List<UICamera>();
        private List<UICamera> _devicesToLogin = new List<UICamera>();
        private List<UICamera> _devicesToForceLogin = new List<UICamera>();

        private DataManager _dm = DataManager.GetInstance();
        private SecurityManager _sm = SecurityManager.GetInstance();

        private Logger _log = Logger.GetInstance();
        #endregion

        #region Constructors
        public CloudSetupWizard()
        {
            InitializeComponent();

            // The insertion order below is the order in which Next visits the pages.
            _pages.Add(xRegistrationPage);
            _pages.Add(xLoginPage);
            _pages.Add(xReconnectDevicesPage);
            _pages.Add(xReloginDevicesPage);
            _pages.Add(xForceLoginDevicesPage);
            _pages.Add(xTreeSetupPage);
            _pages.Add(xUserGroupsPage);
            _pages.Add(xUsersPage);
            _pages.Add(xFinishPage);

            xRegistrationPage.Tag = xRegistration;
            xLoginPage.Tag = xLogin;
            xTreeSetupPage.Tag = xTreeSetup;
            xReconnectDevicesPage.Tag = xResolveProblems;
            xReloginDevicesPage.Tag = xResolveProblems;
            xForceLoginDevicesPage.Tag = xResolveProblems;
            // A toggle button shared by several pages holds that page list in its Tag, and
            // updateToggleButton reads it there.
            xResolveProblems.Tag = new List<CloudSetupPage>() {xReconnectDevicesPage, xReloginDevicesPage, xForceLoginDevicesPage};
            xUserGroupsPage.Tag = xUsers;
            xUsersPage.Tag = xUsers;
            xUsers.Tag = new List<CloudSetupPage>() { xUserGroupsPage, xUsersPage };

            xLoginPage.xLogonName.TextChanged += new TextChangedEventHandler(on_UserNameChanged);
            xLoginPage.xPassword.PasswordChanged += new RoutedEventHandler(on_UserPasswordChanged);

            // Set through the property so the first page goes through handlePageChange; with no
            // current page yet, it falls through to changePage.
            CurrentPage = xRegistrationPage;
        }
        #endregion

        #region Public Properties
        public bool UserRegistered
        {
            get
            {
                return _userRegistered;
            }

            set
            {
                _userRegistered = value;

                // If the registration page is the current page, disabling it through EnablePage
                // also moves the wizard to the next enabled page.
                if (_userRegistered)
                {
                    // once the user is registered with the cloud, she cannot go back to that page
                    EnablePage(xRegistrationPage, false);
                }
            }
        }

        public CloudSetupPage CurrentPage
        {
            get
            {
                return _currentPage;
            }

            set
            {
                handlePageChange(value);
            }
        }

        private Boolean isLoggedInCloud
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A page counts as disabled when its IsHitTestVisible is false, and on_NextPage and
        /// updateToggleButton test that same flag.
        /// </summary>
        public void EnablePage(CloudSetupPage page, bool enable)
        {
            // Disabling a page that is already disabled returns early, so navigation is not run
            // again for it.
            if (!enable && !page.IsHitTestVisible)
            {
                return;
            }

            Misc.Enable(page, enable);

            updateToggleButton(page.ToggleButton, enable);

            if (_currentPage == page)
            {
                if (!enable)
                {
                    // Disabling the page being shown moves on at once, so the user is never left
                    // on a page that cannot be used.
                    on_NextPage(null, null);
                }
                else
                {
                    if (page.ToggleButton != null)
                    {
                        page.ToggleButton.IsPressed = true;
                    }
                }
            }
        }

        private void handlePageChange(CloudSetupPage newPage)
        {
            // when moving to the tree setup screen, check if any devices that need fixing
            if (newPage == xTreeSetupPage && newPage != _currentPage)
            {
                if (_devicesToLogin.Count > 0 || _devicesToForceLogin.Count > 0)
                {
                    if (CyvitixMessageBox.ShowQuestion("WantToFixDeviceProblems") == MessageBoxResult.Yes)
                    {
                        // The detour goes straight through changePage, so none of the branches
                        // below run for it.
                        changePage(xReloginDevicesPage);
                        return;
                    }
                }
            }

            // when  leaving the login page, log into cloud first
            if (_currentPage == xLoginPage)
            {
                // The page changes only after the cloud login completes, inside
                // loginToCloudAndChangePage.
                loginToCloudAndChangePage(newPage);
            }
            else if (_currentPage == xUserGroupsPage)
            {
                // Operator rights are pushed to the cameras as the user leaves the user groups
                // page, whatever page comes next.
                updateOperatorPermissionsOnDevices();
                changePage(newPage);
            }
            else if (_currentPage == xUsersPage)
            {
                changePage(newPage);
            }
            else
            {
                changePage(newPage);
            }
        }

        /// <summary>
        /// Next is disabled first; with an empty name or password the method stops there and the
        /// page stays put.
        /// </summary>
        private void loginToCloudAndChangePage(CloudSetupPage newPage)
        {
            Misc.Enable(xNext, false);

            if (!string.IsNullOrEmpty(xLoginPage.xLogonName.Text) && !string.IsNullOrEmpty(xLoginPage.xPassword.Password))
            {
                // The credentials are copied into locals on the UI thread so the background work
                // does not read the WPF controls.
                string userName = xLoginPage.xLogonName.Text;
                string password = xLoginPage.xPassword.Password;

                ProgressWindow progressWnd = new ProgressWindow();
                progressWnd.IsCloseButtonVisible = true;
                progressWnd.AutoClose = true;
                progressWnd.IsCancellable = true;
                progressWnd.ProgressIsAsymptotic = true;
                progressWnd.Owner = Window.GetWindow(this);

                Misc.ShowModeless(progressWnd);

                MiscUtils.DoThread("LoginToCloud", 100000,
                    () =>
                    {
                        loginToCloud(userName, password);
                    },
                    (ex) =>
                    {
                        progressWnd.Close();

                        CyvitixError error = null;

                        if (ex != null)
                        {
                            error = new CyvitixError("LoginToCloudFailed");
                            error.InnerErrorMessage = ex.Message;
                        }
                        else if (!isLoggedInCloud)
                        {
                            error = new CyvitixError("LoginToCloudFailed");
                        }

                        if (error != null)
                        {
                            // The login to cloud failed
                            CyvitixMessageBox.Show(error, false);
                            // On failure the password is cleared and the wizard stays on the login
                            // page.
                            xLoginPage.xPassword.Clear();
                        }
                        else
                        {
                            Misc.Enable(xNext, true);

                            // Calls changePage rather than the CurrentPage setter, so the login
                            // branch in handlePageChange is not entered again.
                            changePage(newPage);
                        }
                    },
                    ThreadPriority.BelowNormal);
            }
        }

        private void updateOperatorPermissionsOnDevices()
        {
            // Builds the complete admin list first so that every per-device call gets the same
            // full set of administered cameras.
            List<UICamera> adminDevices = new List<UICamera>();

            foreach (UICamera device in _dm.AllCameras)
            {
                // Channels, cameras that are not logged in, and cameras where the user is not
                // administrator are skipped.
                if (!device.IsChannel && device.IsLoggedIn && _sm.IsAdministratorOnCamera(device.ID))
                {
                    adminDevices.Add(device);
                }
            }

            foreach (UICamera device in adminDevices)
            {
                updateDeviceOperatorPermissions(device, adminDevices);
            }
        }

        private void updateDeviceOperatorPermissions(UICamera device, List<UICamera> devices)
        {
        }

        private void loginToCloud(string name, string password)
        {
        }

        private void changePage(CloudSetupPage newPage)
        {
            // Re-selecting the current page or passing null leaves the page as it is, though the
            // toggle button below is still pressed.
            if (_currentPage != newPage && newPage != null)
            {
                _currentPage = newPage;

                if (!_currentPage.IsVisible)
                {
                    showPage(_currentPage);
                }

                int index = _pages.IndexOf(_currentPage);

                // Next starts disabled on the login page; the credential change handlers turn it
                // on once the fields are valid.
                Misc.Enable(xNext, _currentPage != xLoginPage);

                // if this is the last page, disable the next button
                if (index == _pages.Count - 1)
                {
                    Misc.Enable(xNext, false);
                }
            }

            if (_currentPage != null && _currentPage.ToggleButton != null)
            {
                _currentPage.ToggleButton.IsPressed = true;
            }
        }

        private void showPage(CloudSetupPage thePage)
        {
            // Every page except the target is collapsed, so exactly one page in the list is
            // visible afterwards.
            foreach (CloudSetupPage page in _pages)
            {
                if (page == thePage)
                {
                    // this page cannot be accessed to until she logged into the cloud.
                    if (page == xLoginPage)
                    {
                        // Next is disabled only when the login page is first made visible, not
                        // when it is already shown.
                        if (page.Visibility != Visibility.Visible)
                        {
                            Misc.Enable(xNext, false);
                        }
                    }

                    page.Visibility = Visibility.Visible;
                    xPageTitle.Text = page.PageTitle;
                }
                else
                {
                    page.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void updateToggleButton(ViqTextToggleButton toggleButton, bool enable)
        {
            if (toggleButton == null)
            {
                return;
            }

            // For a shared button the enable argument is ignored; the button is enabled if any
            // page in its group is enabled, for example when only the relogin page of the three
            // problem pages is enabled.
            List<CloudSetupPage> pageList = toggleButton.Tag as List<CloudSetupPage>;

            if (pageList != null)
            {
                enable = false;

                foreach (CloudSetupPage page in pageList)
                {
                    if (page.IsHitTestVisible)
                    {
                        enable = true;
                        break;
                    }
                }
            }

            Misc.Enable(toggleButton, enable);

            // if disabling the button 
            if (!enable)
            {
                // A disabled toggle button is also released so it does not appear selected.
                toggleButton.IsPressed = false;
            }
        }

        private void checkForProblemDevices()
        {
            _devicesToReconnect.Clear();
            _devicesToLogin.Clear();
            _devicesToForceLogin.Clear();

            foreach (UICamera device in _dm.AllCameras)
            {
                // ignore channels
                if (!device.IsChannel)
                {
                    // The checks run in order, so a device goes into the first list it matches: a
                    // disconnected camera that is not busy needs reconnecting, even if its login
                    // also failed.
                    if (device.IsDisconnected && !device.IsBusy)
                    {
                        _devicesToReconnect.Add(device);
                    }
                    else if (device.HasLoginFailed || (device.IsLoggedIn && !_sm.IsAdministratorOnCamera(device.ID)))
                    {
                        _devicesToLogin.Add(device);
                    }
                    else if (device.IsBusy)
                    {
                        _devicesToForceLogin.Add(device);
                    }
                }
            }

            // Fix pages with no devices are disabled, so on_NextPage skips them.
            EnablePage(xReconnectDevicesPage, _devicesToReconnect.Count > 0);
            EnablePage(xReloginDevicesPage, _devicesToLogin.Count > 0);
            EnablePage(xForceLoginDevicesPage, _devicesToForceLogin.Count > 0);
        }
        #endregion

        #region Event Handlers

        private void on_NextPage(object sender, RoutedEventArgs e)
        {
            // Problem lists are refreshed before choosing the next page so that the fix pages'
            // enabled state is current.
            checkForProblemDevices();

            if (_currentPage != null)
            {
                int index = _pages.IndexOf(_currentPage);

                // use the next available page
                int nextPageIndex = index + 1;
                // Skips disabled pages: from the login page at index 1, with the reconnect and
                // relogin pages disabled, the force-login page at index 4 is chosen.
                while (nextPageIndex < _pages.Count)
                {
                    if (_pages[nextPageIndex].IsHitTestVisible) {
                        // Assigning through the property runs handlePageChange, which may log in,
                        // detour to the relogin page, or update permissions.
                        CurrentPage = _pages[nextPageIndex];
                        break;
                    }

                    nextPageIndex++;
                }

                // if this is the last page, disable the next button
                if (nextPageIndex >= _pages.Count)
                {
                    Misc.Enable(xNext, false);
                }
            }
        }

        private void on_Finish(object sender, RoutedEventArgs e)
        {
            // The wizard closes only after the user confirms.
            if (CyvitixMessageBox.ShowQuestionText("Are you sure?") == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private void on_UserNameChanged(object sender, TextChangedEventArgs e)
        {
            // Next follows credential validity as the user types, for both the name field and the
            // password field.
            Misc.Enable(xNext, xLoginPage.AreUserCredentialsValid);
        }

        private void on_UserPasswordChanged(object sender, RoutedEventArgs e)
        {
            Misc.Enable(xNext, xLoginPage.AreUserCredentialsValid);
        }
        #endregion
    }
}
