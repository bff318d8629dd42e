/*
 * Dialog that collects a user name and password for one or more cameras. The constructors store
 * the cameras and call init. For a single camera, init swaps a channel for its parent, hides the
 * camera panel unless the camera is a video server, and puts the camera's name into the title and
 * prompt. The list then shows the sorted names. On OK, if logging in is enabled, channels are
 * replaced by their parents without duplicates and login starts on each camera with the typed
 * credentials. Otherwise the dialog returns true so the caller can read UserName and Password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.UISupport;

namespace TelviTec.FusionView
{
    /// <summary>
    /// Interaction logic for LoginToCamera.xaml
    /// </summary>
    public partial class LoginToCamera : Window, ICanBeActivatedFromAnotherProcess
    {
        private bool _isActivatedFromAnotherProcess;
        /// <summary>
        /// Stored for the ICanBeActivatedFromAnotherProcess interface; this class only holds the
        /// value.
        /// </summary>
        public bool IsActivatedFromAnotherProcess
        {
            get { return _isActivatedFromAnotherProcess; }
            set { _isActivatedFromAnotherProcess = value; }
        }

        /// <summary>
        /// True by default, so OK logs in directly; when false, OK only sets DialogResult and
        /// leaves the login to the caller.
        /// </summary>
        private bool _loginOnOK = true;

        private List<UICamera> _cameras = new List<UICamera>();

        private SecurityManager _sm = SecurityManager.GetInstance();

        private DataManager _dm = DataManager.GetInstance();

        #region constructors
        public LoginToCamera()
        {
            // This constructor only builds the UI and does not call init, so the title, prompt and
            // camera list stay unset.
            InitializeComponent();
        }

        public LoginToCamera(UICamera camera)
            : this()
        {
            _cameras.Add(camera);
            init();
        }

        public LoginToCamera(UICamera camera, bool loginOnOK)
            : this()
        {
            _loginOnOK = loginOnOK;

            _cameras.Add(camera);
            init();
        }

        public LoginToCamera(List<UICamera> cameras, bool loginOnOK = true)
            : this()
        {
            _loginOnOK = loginOnOK;

            // A new list is made so that replacing channels on OK does not change the caller's
            // list.
            _cameras = new List<UICamera>();
            foreach (UICamera c in cameras)
            {
                _cameras.Add(c);
            }
            init();
        }
        #endregion constructors

        private void init()
        {
            if (_cameras.Count == 1)
            {
                UICamera c = _cameras[0];
                if (c != null)
                {
                    // A channel is replaced by its parent when the parent is found, so the login
                    // targets the whole system.
                    if (c.IsChannel)
                    {
                        UICamera parent = _dm.FindCamera(c.ParentID);
                        if (parent != null)
                        {
                            c = parent;
                        }
                    }
                    _cameras.Clear();
                    _cameras.Add(c);
                }

                // The camera panel stays visible only for a video server.
                if (!c.IsVideoServer)
                    xCamerasPanel.Visibility = Visibility.Collapsed;

                Title += c.Name;
                xUserPrompt.Text = string.Format(UIText.Get("LoginToCameraPromptFormat"), c.Name);
            }

            // The names come from _cameras after any replacement above.
            List<string> cameraNames = UICamera.GetSortedListOfCameraNamesWithChannels(_cameras);
            foreach (string n in cameraNames)
            {
                xCameras.Items.Add(n);
            }
        }

        public string UserName
        {
            // Trimmed, unlike Password, which is returned exactly as typed.
            get { return xLogonName.Text.Trim(); }
        }

        public string Password
        {
            get { return xPassword.Password; }
        }

        //------------------- events -------------------------
        private void onOK(object sender, RoutedEventArgs e)
        {
            if (_loginOnOK)
            {
                // OK could be clicked with only channels selected. Convert any channels into
                // their parent closed circuit systems
                for (int i = _cameras.Count - 1; i >= 0; i--)
                {
                    UICamera c = _cameras[i];
                    if (c.IsChannel)
                    {
                        _cameras.RemoveAt(i);
                        UICamera parentCamera = _dm.FindCamera(c.ParentID) ?? c;
                        if (!_cameras.Contains(parentCamera))
                        {
                            _cameras.Add(parentCamera);
                        }
                    }
                }

                foreach (UICamera camera in _cameras)
                {
                    // No result is checked here; the dialog closes right after the calls start.
                    _sm.StartGoodMorningCamera(camera.ID, UserName, Password, true);
                }
            }
            else
            {
                // Only this branch sets DialogResult, so a caller using ShowDialog sees true only
                // when it must do the login itself.
                DialogResult = true;
            }
            
            Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Activated once rendered to bring the window to the front, then the user name box
            // gets keyboard focus.
            Activate();
            xLogonName.Focus();
        }

        private void on_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
