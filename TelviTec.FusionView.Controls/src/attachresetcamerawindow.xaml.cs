/*
 * Offers to reset sub-cameras on up to four channels of a video server before an IP camera is
 * attached to one of them. The constructor labels one checkbox per channel from the
 * channel-indexed resolution, width and height arrays. It enables only channels whose resolution
 * level is above zero. The channel being attached is pre-checked and locked. Delete collects the
 * checked channels, then detaches and resets each on a background thread behind a progress window,
 * setting Success and closing only if no exception occurs.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Interaction logic for AttachResetCameraWindow.xaml
	/// </summary>
	public partial class AttachResetCameraWindow : Window
	{
		private UICamera _videoServer;
		private int _channel;
		private List<UICamera> _subcameras;
		private CheckBox[] _checkBoxes;
		/// <summary>
		/// Channels chosen for reset. The list is rebuilt on each Delete click on the UI thread and
		/// then read by the worker thread.
		/// </summary>
		private List<int> _doom;

		public AttachResetCameraWindow( Window owner, UICamera videoServer, int channel, int level, int[] cameraResolutionLevel,
			int[] cameraWidth, int[] cameraHeight )
		{
			InitializeComponent();
			Owner = owner;
			_videoServer = videoServer;
			_channel = channel;
			_subcameras = videoServer.SubCameras;
			CameraResolutionLevel = cameraResolutionLevel;
			CameraWidth = cameraWidth;
			CameraHeight = cameraHeight;

			// WARNING:  This is fixed at 4 channels for the current DM-64 and DM-16.
			_checkBoxes = new CheckBox[] { xCheckBox0, xCheckBox1, xCheckBox2, xCheckBox3 };

			// Every box starts disabled so channels with no sub-camera, or with no positive
			// resolution level, cannot be picked.
			foreach( CheckBox cb in _checkBoxes )
			{
				cb.Enable( false );
			}

			foreach( UICamera subcamera in _subcameras )
			{
				// The channel indexes both the checkbox array and the three camera arrays, hence
				// the bounds checks that follow; channels of 4 or more get no checkbox.
				int ch = subcamera.Channel;

				// sanity checks
				if( ch < 4 && ch < CameraResolutionLevel.Length && ch < CameraWidth.Length && ch < CameraHeight.Length )
				{
					// If the resolution of the subcamera is properly set (resolution level > 0)
					// then prepare to delete (well, reset) that subcamera.
					if( CameraResolutionLevel[ch] > 0 )
					{
						string resolutionLevelText = resolutionLevelToText( CameraResolutionLevel[ch] );
						string wxh = CameraWidth[ch] + " x " + CameraHeight[ch];
						// A sub-camera named "Lobby" at 1280 by 720 is labelled "Lobby - <level
						// text> - 1280 x 720".
						string base_string = subcamera.Name + " - " + resolutionLevelText + " - " + wxh;
						_checkBoxes[ch].Content = base_string;
						_checkBoxes[ch].Enable( true );
					}

					// Specially note the channel that's supposed to have the attachment working.
					if( ch == channel )
					{
						// The attempted channel is checked and then disabled, so it cannot be
						// unticked and Delete always includes it in the reset list.
						string levelText = resolutionLevelToText( level );
						string content = _checkBoxes[ch].Content as string;
						string youAttempt = UIText.Format( "YouAttemptToAttach", levelText );
						_checkBoxes[ch].Content = content + " - " + youAttempt;
						_checkBoxes[ch].IsChecked = true;
						_checkBoxes[ch].Enable( false );
					}
				}
			}
		}

		/// <summary>
		/// Indexed by channel number and supplied by the constructor.
		/// </summary>
		public int[] CameraResolutionLevel { get; set; }
		public int[] CameraWidth { get; set; }
		public int[] CameraHeight { get; set; }
		/// <summary>
		/// Set only after every selected channel has been detached and reset without an exception.
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Detaches the IP camera on the channel first, then resets it on the encoder. An exception
		/// here ends the worker's loop, so any remaining channels are left untouched.
		/// </summary>
		private void devastateCamera( int channel )
		{
			PsiaSettingsProvider.DetachIpCamera( _videoServer, channel.ToString() );
			Encoder.DevastateCamera( _videoServer, channel );
		}

		/// <summary>
		/// A level that matches none of the four constants returns an empty string, leaving a blank
		/// part in the checkbox label.
		/// </summary>
		private string resolutionLevelToText( int resolutionLevel )
		{
			string s = "";

			switch( resolutionLevel )
			{
				case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_LOW:
					s = UIText.Get( "LowDefinition" );
					break;
				case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_INTERMEDIATE:
					s = UIText.Get( "IntermediateDefinition" );
					break;
				case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_HIGH:
					s = UIText.Get( "HighDefinition" );
					break;
				case PsiaSettingsProvider.IP_RESOLUTION_LEVEL_HIGHEST:
					s = UIText.Get( "HighestDefinition" );
					break;
			}

			return s;
		}

		#region event handlers
		private void on_ContentRendered( object sender, EventArgs e )
		{
			if( Config.Alive == false )
			{
				return;
			}
		}

		private void Window_Closing( object sender, CancelEventArgs e )
		{
		}

		private void on_xDeleteSelected_Click( object sender, RoutedEventArgs e )
		{
			if( _videoServer == null )
			{
				CyvitixMessageBox.ShowErrorText( this, UIText.Get( "FailedToFindBlade" ) );
				return;
			}

			// The list is built here because WPF controls may only be read by the thread that
			// created them, and the worker cannot touch the checkboxes.
			_doom = new List<int>();

			foreach( UICamera subcamera in _subcameras )
			{
				int ch = subcamera.Channel;

				if( ch < 4 )
				{
					if( _checkBoxes[ch].IsChecked == true )
					{
						_doom.Add( ch );
					}
				}
			}

			ProgressWindow progressWindow = ProgressWindow.OpenSimpleAsymptotic( this, UIText.Get( "OperationIsInProgress" ), false );

			// The completion callback treats a ThreadAbortException as the operation timing out
			// and shows any other exception's message. In both cases the window stays open.
			MiscUtils.DoThread( "DevastateIpCameras", 500000, delegate()
			{
				foreach ( int ch in _doom )
				{
					devastateCamera( ch );
				}
			}
			, delegate( Exception ex )
			{
				// Closed before any message box appears, whatever the outcome.
				progressWindow.Close();

				if( ex != null )
				{
					if( ex is System.Threading.ThreadAbortException )
					{
						CyvitixMessageBox.ShowErrorText( this, UIText.Get( "OperationTimedOut" ) );
					}
					else
					{
						CyvitixMessageBox.ShowErrorText( this, ex.Message );
					}
					return;
				}

				Success = true;
				Close();
			}, System.Threading.ThreadPriority.BelowNormal );
		}

		private void on_xCancel_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}
		#endregion

	}
}
