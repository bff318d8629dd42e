/*
 * Asks the user to re-enter credentials for cameras they administer, showing one entry per
 * distinct credential set. The constructor groups non-channel admin cameras by their
 * UserCredentials from the passed dictionary. It then adds a VerifyCredentialsEntry for each
 * group, with horizontal lines between entries. On OK, each entry's typed name and password are
 * rebuilt into a UserCredentials and looked up in that grouping. Matches add their cameras to
 * VerifiedCameras, which stays null until OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Resources;
using System.Windows.Markup;
using TelviTec.FusionView.ControlLib;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView
{
	public partial class VerifyCredentials : Window
	{

		List<UICamera> _verifiedCameras;
		/// <summary>
		/// Keyed by credentials so that cameras sharing one login need a single entry; grouping and
		/// the lookup in on_OK depend on how UserCredentials defines equality.
		/// </summary>
		Dictionary<UserCredentials, List<UICamera>> _sortedCredentials = new Dictionary<UserCredentials, List<UICamera>>();
		SecurityManager _sm = SecurityManager.GetInstance();
		DataManager _dm = DataManager.GetInstance();

		#region Constructor

		public VerifyCredentials( ThreadSafeDictionary<ServerViqID, UserCredentials> cameraUserCredentials )
		{
			Owner = MiscUtils.ApplicationWindow;	// Even on this window for .ShowDialog()

			InitializeComponent();

			// Extract from the cameraUserCredentials dictionary a dictionary of credentials that maps uniquely to a list of cameras.
			foreach( UICamera camera in _dm.AllCameras )
			{
				if ( _sm.IsAdministratorOnCamera( camera.ID ) )
				{
					if ( camera.IsChannel )
						continue;

					UserCredentials credentials = null;

					// Foundation cameras missing from the dictionary are skipped quietly; any
					// other missing camera is logged as a failure and skipped.
					if ( cameraUserCredentials.ContainsKey( camera.ID ) )
						credentials  = cameraUserCredentials[ camera.ID ];
					else if (camera.IsFoundation)
						continue;
					else
					{
						Logger.Fail("Unknown login credentials");
						continue;
					}

					// A null value is tolerated for foundation cameras but logged otherwise;
					// either way the camera joins no group.
					if ( credentials == null )
					{
						if ( !camera.IsFoundation )
                        {
							Logger.Fail("Login credentials were null");
                        }
					}
					else if ( _sortedCredentials.ContainsKey( credentials ) )
					{
						_sortedCredentials[credentials].Add( camera );
					}
					else
					{
						List<UICamera> cameras = new List<UICamera>();
						cameras.Add(camera);
						_sortedCredentials[credentials] = cameras;
					}
				}
			}

			foreach( UserCredentials credentials in _sortedCredentials.Keys )
			{
				// A separator goes before every entry but the first, so two groups give entry,
				// line, entry.
				if ( xCredentialsPanel.Children.Count > 0 )
				{
					HorizontalLine line = new HorizontalLine();
					line.Margin = new Thickness( 18, 8, 12, 8 );
					xCredentialsPanel.Children.Add( line );
				}

				VerifyCredentialsEntry entry = new VerifyCredentialsEntry( credentials );
				// The panel is empty only before the first entry, so only that one gets the
				// DebugIni password.
				if ( (xCredentialsPanel.Children.Count == 0) && !string.IsNullOrEmpty( DebugIni.Password ) )
					entry.Password = DebugIni.Password;

				xCredentialsPanel.Children.Add( entry );
			}

			// With a single group the prompt text from the markup stays unchanged.
			if ( _sortedCredentials.Keys.Count > 1 )
			{
				xUserPrompt.Text = UIText.Get("VerifyMultipleCredentialsPrompt");
			}
		}
		#endregion

		public List<UICamera> VerifiedCameras
		{
			get
			{
				return _verifiedCameras;
			}
		}

		#region Event Handlers

		private void on_OK( object sender, RoutedEventArgs e )
		{
			_verifiedCameras = new List<UICamera>();

			// Separator lines fail the cast and are skipped; an entry whose rebuilt credentials
			// match no key adds no cameras.
			foreach( UIElement element in xCredentialsPanel.Children )
			{
				VerifyCredentialsEntry entry = element as VerifyCredentialsEntry;
				if ( entry != null )
				{
					UserCredentials credentials = new UserCredentials( entry.UserName, entry.Password );
					if ( _sortedCredentials.ContainsKey( credentials ) )
						_verifiedCameras.AddRange( _sortedCredentials[credentials] );
				}
			}

			DialogResult = true;
			Close();
		}

		private void on_ContentRendered( object sender, EventArgs e )
		{
			foreach( UIElement element in xCredentialsPanel.Children )
			{
				if ( element is VerifyCredentialsEntry )
				{
					(element as VerifyCredentialsEntry).SetFocus();
					return;
				}
			}
		}
		#endregion
	}
}
