/*
 * Lets the user change the password of the account currently logged in on one or more selected
 * cameras. Each selection change runs updateControls, which enables the password fields only when
 * the selected cameras agree on one user. On OK, every camera must have a current user, and the
 * old password is checked on each camera. The new password is then checked for length and
 * confirmation. The dialog then closes, and the change runs on a worker thread under a progress
 * message. A failed check shows an error and clears the fields through initControls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for ChangeUserPassword.xaml
    /// </summary>
    public partial class ChangeUserPassword : Window
    {
        private SecurityManager _sm = SecurityManager.GetInstance();

        private DataManager _dm = DataManager.GetInstance();

        public ChangeUserPassword()
        {
            InitializeComponent();
            xCameraList.GroupCamerasBy = GroupCamerasBy.Folders;

            initControls();
        }

        private void initControls()
        {
            // The list is filled only when empty, so calls from the error paths in onOK do not
            // assign it again.
            if (xCameraList.Cameras.Count == 0)
            {
                xCameraList.Cameras = _dm.AllCameras;
            }
            xOldPassword.Password = "";
            xNewPassword.Password = "";
            xConfirmNewPassword.Password = "";
            // Passing nulls is fine because the handler ignores its arguments; it reruns the
            // enable and warning logic on the cleared fields.
            xCameraList_SelectionChanged(null, null);
        }

        private void enableControls(bool indeed)
        {
            Misc.Enable(xOldPassword, indeed);
            Misc.Enable(xNewPassword, indeed);
            Misc.Enable(xConfirmNewPassword, indeed);
            Misc.Enable(xOK, indeed);
        }

        private void updateControls()
        {
            enableControls(true);

            xWarning.Visibility = Visibility.Collapsed;

            UICameraUser theUser = null;
            // From the first camera that reports a user, each later camera must report a user with
            // the same name, ignoring case, and an equal password. A mismatch shows the warning,
            // clears theUser and stops the loop.
            foreach (UICamera c in xCameraList.SelectedCameras)
            {
                if (theUser == null)
                {
                    theUser = _sm.GetCurrentUserOnCamera(c.ID);
                }
                else
                {
                    UICameraUser theOtherUser = _sm.GetCurrentUserOnCamera(c.ID);
                    if (theOtherUser == null ||
                        theOtherUser.Name.ToLower() != theUser.Name.ToLower() ||
                        !theOtherUser.IsPasswordEqual(theUser))
                    {
                        xWarning.Visibility = Visibility.Visible;
                        theUser = null; // we use that as a flag that the users and
                                  // passwords are not equal across cameras
                        break;
                    }
                }
            }

            // Null here covers an empty selection, no user found, or a mismatch. The fields and OK
            // are then disabled, and the name is cleared.
            if (theUser == null)
            {
                enableControls(false);
                xUserName.Text = "";
                return;
            }

            xUserName.Text = theUser.Name;
            xOldPassword.Focus();
        }

        private void onOK(object sender, RoutedEventArgs e)
        {
            // Users are gathered first, so a camera with no current user aborts before any
            // password is checked.
            Dictionary<UICamera, UICameraUser> camerasToChangeTheUserOn =
                new Dictionary<UICamera, UICameraUser>();

            foreach (UICamera c in xCameraList.SelectedCameras)
            {
                UICameraUser cameraUserToChangePassword = _sm.GetCurrentUserOnCamera(c.ID);
                if (cameraUserToChangePassword == null)
                {
                    CyvitixMessageBox.ShowErrorText("Current user for " + c.Name + " is null");
                    return;
                }

                camerasToChangeTheUserOn[c] = cameraUserToChangePassword;
            }

            // Trimming writes back into the boxes, so every later comparison and the values sent
            // use the trimmed text.
            xOldPassword.Password = xOldPassword.Password.Trim();
            xNewPassword.Password = xNewPassword.Password.Trim();
            xConfirmNewPassword.Password = xConfirmNewPassword.Password.Trim();

            foreach (UICamera c in camerasToChangeTheUserOn.Keys)
            {
                UICameraUser cu = camerasToChangeTheUserOn[c];
                // The stored password is compared in hashed form, computed from the user name and
                // the typed old password. One camera that does not match rejects the whole change.
                if (MiscUtils.ComputeMD5Password(cu.Name, xOldPassword.Password) != cu.Password)
                {
                    CyvitixMessageBox.ShowError("ErrOldPasswordIncorrect");
                    initControls();
                    return;
                }
            }

            // Only the length is checked here: a new password one character shorter than
            // Constants.MinPasswordLength is rejected, and one of exactly that length passes.
            if (xNewPassword.Password.Length < Constants.MinPasswordLength)
            {
                CyvitixMessageBox.ShowError("ErrPasswordTooShortFormat", Constants.MinPasswordLength.ToString());
                initControls();
                return;
            }

            if (xNewPassword.Password != xConfirmNewPassword.Password)
            {
                CyvitixMessageBox.ShowError("ErrPasswordsDonotMatch");
                initControls();
                return;
            }

            // The passwords and selection are copied to locals before Close, so the worker does
            // not read controls of the closed dialog.
            string newPassword = xNewPassword.Password;
            string oldPassword = xOldPassword.Password;
            var selectedCameras = xCameraList.SelectedCameras;

            Close();

            InfoMessageWindow.ShowMessageOnTop(UIText.Get("OperationIsInProgress") + "...", null);
            CyvitixError err = null;
            bool result = true;
            // The first lambda runs on the worker thread. The second gets any exception, closes
            // the progress message, and then shows either the exception text or err when
            // ChangeUserPassword returned false.
            MiscUtils.DoThread("ChangeUserPassword", 100000,
                () => {
                    result = _sm.ChangeUserPassword(
                                newPassword, 
                                oldPassword,
                                selectedCameras,
                                out err);
                }, 
                (ex) => {
                    InfoMessageWindow.CloseMessage();
                    if (ex != null)
                    {
                        CyvitixMessageBox.ShowErrorText(ex.Message);
                    }
                    else if (!result)
                    {
                        CyvitixMessageBox.Show(err, false);
                    }
                }, System.Threading.ThreadPriority.BelowNormal);
        }

        private void xCameraList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }
    }
}
