/*
 * Dialog for creating one camera user, or for editing several camera users together as if they
 * were one account. Each constructor fills _cameraUsers with either a single blank user or clones
 * of the given users, and then calls initControls. initControls shows the first user's values and,
 * for each field where another user disagrees, clears that field and shows its "differ" marker.
 * Editing a field hides its marker, and any password edit flags every user's raw password as clear
 * text. On OK the values are written into the users, skipping fields whose marker still shows; the
 * role choice is exposed only through IsAdministrator.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;


namespace TelviTec.FusionView
{
    public partial class EditUser : Window
    {
        /// <summary>
        /// Set when any given user is the one currently logged on for its camera; initControls then
        /// locks the name, password and role controls.
        /// </summary>
        bool _isSelfEditing;
        bool _isCloudAware;
        List<UICameraUser> _cameraUsers = new List<UICameraUser>(); //assume all users have the same name or just different cameras        
        /// <summary>
        /// Stays false unless OK is pressed while all users share one role; then it is true exactly
        /// when Supervisor is checked. It is never written into the users.
        /// </summary>
        bool? _isAdministrator = false;
        SecurityManager _sm = SecurityManager.GetInstance();

        public EditUser()
        {
            InitializeComponent();
            _cameraUsers.Add(new UICameraUser());
            Title = UIText.Get("CreateUser");
            initControls();
        }

        /// <summary>
        /// The flag must be set before initControls runs, because that method switches the title
        /// and labels for cloud accounts.
        /// </summary>
        public EditUser(bool isCloudAware)
        {
            _isCloudAware = isCloudAware;

            InitializeComponent();
            _cameraUsers.Add(new UICameraUser());
            Title = UIText.Get("CreateUser");
            initControls();
        }

        public EditUser(List<UICameraUser> cameraUsers)
        {
            InitializeComponent();
            foreach (UICameraUser cu in cameraUsers)
            {
                // Self-editing is checked against the given object before it is cloned.
                if (_sm.GetCurrentUserOnCamera(cu.CameraID) == cu)
                {
                    _isSelfEditing = true;
                }

                _cameraUsers.Add(cu.Clone());
            }
            initControls();
        }

        public List<UICameraUser> CameraUsers
        {
            get
            {
                return _cameraUsers;
            }
        }

        public bool? IsAdministrator
        {
            get
            {
                return _isAdministrator;
            }
        }

        void initControls()
        {
            // Only the list constructor can leave the list empty; then every control keeps its
            // XAML state.
            if (CameraUsers.Count == 0)
            {
                return;
            }

            if (_isCloudAware == true)
            {
                Title = "Create Cloud User Account";
                xUserNameLabel.Text = "Logon Name (Email Address):";
                xFullNameLabel.Text = "Display Name:";
            }
            
            //make all "different" descriptions invisible, nothing is different at this moment
            if (xRolesDiffer.Visibility != Visibility.Collapsed)
            {
                // Hidden keeps the marker's layout space; a marker that is already Collapsed is
                // left as it is.
                xRolesDiffer.Visibility = Visibility.Hidden;
            }
            if (xFullNamesDiffer.Visibility != Visibility.Collapsed)
            {
                xFullNamesDiffer.Visibility = Visibility.Hidden;
            }
            if (xPasswordsDiffer.Visibility != Visibility.Collapsed)
            {
                xPasswordsDiffer.Visibility = Visibility.Hidden;
            }


            // Work out which panels to enable, and what values to show.
            UICameraUser firstUser = CameraUsers[0];

            xUserName.Text = firstUser.Name;

            // Use the first user and set as initial values, then determine if the other users have different bits.
            xFullName.Text = firstUser.FullName;

            // password keeps the value read before hashing. The boxes still show it, while the
            // first user's raw data now holds an MD5 value of the name and trimmed password, with
            // the clear-text flag off.
            string password = firstUser.Password;
            if (firstUser.IsClearTextPassword)
            {
                firstUser.RawUser.data.clearTextPassword = false;
                firstUser.RawUser.data.password = MiscUtils.ComputeMD5Password(firstUser.RawUser.data.name, password.Trim());
            }
            xPassword.Password = password;
            xConfirmPassword.Password = password;

            // Role names match case-insensitively; any other role leaves both options as XAML sets
            // them.
            string firstRoleName = firstUser.RoleName.ToLower();
            if (string.Compare(firstRoleName, "Supervisors", /* ignoreCase */ true) == 0)
            {
                xSupervisor.IsChecked = true;
            }
            else if (string.Compare(firstRoleName, "Operators", /* ignoreCase */ true) == 0)
            {
                xOperator.IsChecked = true;
            }

            // Now iterate through the remaining users
            for (int i = 1; i < CameraUsers.Count; i++)
            {
                // Names are compared trimmed and upper-cased, so " Night Desk " and "night desk"
                // count as equal.
                if (firstUser.FullName.Trim().ToUpper() != CameraUsers[i].FullName.Trim().ToUpper())
                {
                    xFullName.Text = "";
                    xFullNamesDiffer.Visibility = Visibility.Visible;
                }

                if (CameraUsers[i].Password != firstUser.Password)
                {
                    xPassword.Password = "";
                    xConfirmPassword.Password = "";
                    xPasswordsDiffer.Visibility = Visibility.Visible;
                }

                // Both sides are lower-cased, so roles are also compared case-insensitively; a
                // mismatch unchecks both options.
                string thisRoleName = CameraUsers[i].RoleName.ToLower();
                if (firstRoleName != thisRoleName)
                {
                    xOperator.IsChecked = false;
                    xSupervisor.IsChecked = false;
                    xRolesDiffer.Visibility = Visibility.Visible;
                }
            }

            // The handler is attached only after the boxes are filled, so the assignments above
            // don't run on_PasswordChanged and mark every user as holding a clear-text password.
            xPassword.PasswordChanged += new RoutedEventHandler(on_PasswordChanged);

            if (_isSelfEditing)
            {
                Misc.Enable(xRolePanel, false);
                Misc.Enable(xPassword, false);
                Misc.Enable(xConfirmPassword, false);
                Misc.Enable(xUserName, false);
                xCannotEditYourselfPrompt.Visibility = Visibility.Visible;
            }
            // Once a name is shown it can't be edited; only a blank new user gets an editable name
            // field.
            if (xUserName.Text != String.Empty)
            {
                Misc.Enable(xUserName, false);
            }
        }

        /// <summary>
        /// Validates the input, writes the shared values into every user and closes with
        /// DialogResult true. A failed check shows an error and keeps the dialog open.
        /// </summary>
        void xOK_Click(object sender, RoutedEventArgs e)
        {
            if (xUserName.Text.Trim() == String.Empty)
            {
                CyvitixMessageBox.ShowError("ErrInvalidUserName");
                xUserName.SelectAll();
                xUserName.Focus();
                return;
            }

            // Length isn't enforced while the differ marker shows, because the boxes are then
            // empty and each user keeps its own password.
            if (xPasswordsDiffer.Visibility != Visibility.Visible && xPassword.Password.Length < Constants.MinPasswordLength)
            {
                CyvitixMessageBox.ShowError("ErrPasswordTooShortFormat", Constants.MinPasswordLength.ToString());
                xPassword.Password = "";
                xConfirmPassword.Password = "";
                xPassword.Focus();
                return;
            }

            if (xPassword.Password != xConfirmPassword.Password)
            {
                CyvitixMessageBox.ShowError("ErrPasswordsDonotMatch");
                xPassword.Password = "";
                xConfirmPassword.Password = "";
                xPassword.Focus();
                return;
            }

            foreach (UICameraUser cu in _cameraUsers)
            {
                cu.Name = xUserName.Text.Trim();
                if (xFullNamesDiffer.Visibility != Visibility.Visible)
                {
                    cu.FullName = xFullName.Text.Trim();
                }
                // initControls clears the flag only for the first user, and on_PasswordChanged
                // sets it for all users. The typed value is stored trimmed, with the flag left on.
                if (xPasswordsDiffer.Visibility != Visibility.Visible)
                {
                    if (cu.RawUser.data.clearTextPassword)
                    {
                        // Only update the password if it's changed, otherwise we'll end up re-encrypting it.
                        cu.RawUser.data.password = xPassword.Password.Trim();
                    }
                }

                if (xRolesDiffer.Visibility != Visibility.Visible)
                {
                    // Each pass writes the same value; when roles differ, the field keeps its
                    // earlier value.
                    _isAdministrator = false;
                    if (xSupervisor.IsChecked == true)
                    {
                        _isAdministrator = true;                        
                    }
                }
            }

            DialogResult = true;
            Close();
        }

        void xCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        void on_roleChanged(object sender, RoutedEventArgs e)
        {
            // The null check covers the handler running while InitializeComponent is still
            // connecting named elements.
            if (xRolesDiffer != null && xRolesDiffer.Visibility != Visibility.Collapsed)
            {
                xRolesDiffer.Visibility = Visibility.Hidden;
            }
        }

        void xFullName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (xFullNamesDiffer != null && xFullNamesDiffer.Visibility != Visibility.Collapsed)
            {
                xFullNamesDiffer.Visibility = Visibility.Hidden;
            }
        }

        void on_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any edit, even deleting one character, marks all users as clear text; xOK_Click uses
            // that flag to decide whether to overwrite a stored password.
            foreach (UICameraUser cu in _cameraUsers)
            {
                cu.RawUser.data.clearTextPassword = true;
            }
            if (xPasswordsDiffer != null && xPasswordsDiffer.Visibility != Visibility.Collapsed)
            {
                xPasswordsDiffer.Visibility = Visibility.Hidden;
            }
        }

        void on_ContentRendered(object sender, EventArgs e)
        {
            Activate();
            // Focus goes to the full name when the name box doesn't take hit tests.
            if (xUserName.IsHitTestVisible)
            {
                xUserName.Focus();
            }
            else
            {
                xFullName.Focus();
            }
        }

        void on_UserNameChanged(object sender, TextChangedEventArgs e)
        {
            // In cloud mode an empty display name is filled from the logon name.
            if (_isCloudAware == true && xFullName.Text.Trim() == String.Empty)
            {
                xFullName.Text = xUserName.Text;
            }
        }
    }
}
