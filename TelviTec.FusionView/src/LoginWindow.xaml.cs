/*
 * Collects a login name and password, prefilled from DebugIni. On OK it trims both, remembers or
 * forgets them for the current Windows user according to the remember-me box, and closes with a
 * true DialogResult. A static flag lets the DebugIni auto-login run at most once while the
 * application runs; it does this by calling the OK handler shortly after construction.
 */
using System.Windows;
using TelviTec.FusionView.UILogic;
using System.Windows.Markup;
using TelviTec.FusionView.Utilities;
using System;

namespace TelviTec.FusionView
{
	public partial class LogInWindow : Window
	{
		#region Members

		private bool _cloudEnabled = true;
        /// <summary>
        /// Static, so any later instance of this window waits for manual entry instead of
        /// submitting again.
        /// </summary>
        private static bool _didAutoLoginOnce;

		#endregion Members


		#region Constructor

		public LogInWindow()
		{
			InitializeComponent();
			xLogonName.Text = DebugIni.Username;
			xPassword.Password = DebugIni.Password;

            if (!_didAutoLoginOnce && DebugIni.AutoLogin)
            {
                _didAutoLoginOnce = true;
                // Passing null sender and args to onOK works because it reads neither.
                MiscUtils.DoAfterMilliseconds(300,
                              () => onOK(null, null));
            }
		}

		#endregion Constructor


		#region Properties 

		public bool CloudEnabled
		{
			get { return _cloudEnabled; }
			set
			{
				_cloudEnabled = value;
				// Hidden rather than Collapsed, so the panel keeps its layout space when cloud is
				// off.
				xCloudPanel.Visibility = System.Windows.Visibility.Hidden;
				if (_cloudEnabled)
				{
					xCloudPanel.Visibility = System.Windows.Visibility.Visible;
				}				
			}
		}
		#endregion Properties		

		#region Event Handlers

		private void onOK( object sender, RoutedEventArgs e )
		{
			// Trimmed values are written back into the controls, so everything read afterwards,
			// including the log line, sees the trimmed text.
			xLogonName.Text = xLogonName.Text.Trim();
			xPassword.Password = xPassword.Password.Trim();
            if (xRememberMe.IsChecked == true)
            {
                Config.RememberTelviTecCredentialsOfCurrentWindowsUser(xLogonName.Text, xPassword.Password);
            }
            else
            {
                Config.ForgetTelviTecCredentialsOfCurrentWindowsUser();
            }
            
			DialogResult = true;

			Close();
            Logger.GetInstance().WriteVerbose("Login dialog, after Close.  Login name: '" + xLogonName.Text + "'");
		}

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Activate();
            xLogonName.Focus();
        }

		private void on_RegisterToCloud( object sender, RoutedEventArgs e )
		{
		}

		private void on_ConnectToCloudChanged( object sender, RoutedEventArgs e )
		{
			if ( xCloud.IsChecked == true )
			{
				xCheckMark.Visibility = System.Windows.Visibility.Visible;
				xLogonNameLabel.Text = "Enter your Email Address:";
			}
			else
			{
				xCheckMark.Visibility = System.Windows.Visibility.Hidden;
				xLogonNameLabel.Text = "Username:";
			}
		}

		#endregion Event Handlers
	}
}
