using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.UISupport;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Controls
{
	/// <summary>
	/// Perform an acknowledgement of an incident - and put in a comment.
	///
	/// This is separate from the PlayBack code for the same reasons that the PlayBack code
	/// is separate from the playback time line controls: windows with windows don't get
	/// along very well.
	/// </summary>
	public partial class AcknowledgeComment : Window
	{
		public event GenericEventHandler<UIIncident> IncidentAcknowledged;

		private UIIncident _incident;
		private IncidentManager _incidentManager = IncidentManager.GetInstance();
		private Logger _log = Logger.GetInstance();

		public AcknowledgeComment()
		{
			InitializeComponent();
		}

		// Public access method
		public void Open( UIIncident incident, Window owner )
		{
			if( incident != null )
			{
				// The incident is refreshed first, so the buttons and notes show its current state
				// rather than a stale copy.
				_incident = _incidentManager.RefreshIncident( incident );

				if( owner == null )
				{
					owner = MiscUtils.ApplicationWindow;
				}

				Owner = owner;

				PlaybackPanel.UpdateAckButtons( _incident, xAcknowledge, xMarkAsFalseAlarm, null );
				// Stored notes use "<br />" for line breaks and are shown with real newlines. The
				// saved text is not converted back.
				xComment.Text = _incident.AcknowledgementNotes.Replace( "<br />", "\r\n" );
				// Save only rewrites the comment of an incident that is already acknowledged.
				xSave.IsEnabled = _incident.Acknowledged;
				xComment.PreviewKeyDown += on_xComment_PreviewKeyDown;
				Misc.ShowModalDialog( this );
			}
		}

		private void acknowledgeIncident( string errorKey, bool isFalseAlarm )
		{
			if( _incident != null )
			{
				bool ok = true;
				string comment = xComment.Text;

				// ok is written on the worker thread and read in the completion callback, after
				// the work is done. An exception counts as a failure.
				MiscUtils.DoThread( "AcknowledgeIncident_" + _incident.ID, 100000, delegate()
				{
					ok = _incidentManager.AcknowledgeIncident( _incident, comment, isFalseAlarm );
				}
				, delegate( Exception ex )
				{
					if( !ok || ex != null )
					{
						_log.WriteError( UIText.Format( errorKey, _incident.ID.ToString() ) );
						CyvitixMessageBox.ShowError( errorKey, _incident.ID.ToString() );
					}
					else
					{
						_incident.Acknowledged = true;
						_incident.FalseAlarm = isFalseAlarm;
						// The text is read again here, so edits typed while the request was
						// running end up in the local copy but were not sent.
						_incident.AcknowledgementNotes = xComment.Text;

						EventsHelper.Fire( IncidentAcknowledged, _incident );
						Close();
					}
				}, System.Threading.ThreadPriority.BelowNormal );
			}
		}

		#region UI event handlers
		private void on_ContentRendered( object sender, EventArgs e )
		{
			xComment.Focus();
		}

		/// <summary>
		/// Acknowledge this incident with the given comment.
		/// </summary>
		private void on_Acknowledge_Click( object sender, RoutedEventArgs e )
		{
			bool isFalseAlarm = false;

			acknowledgeIncident( "ErrAcknowledgeIncident", isFalseAlarm );
		}

		/// <summary>
		/// Mark an incident as a false alarm, along with the given comment.
		/// </summary>
		private void on_MarkAsFalseAlarm_Click( object sender, RoutedEventArgs e )
		{
			// This button toggles the false-alarm flag. On an incident already marked false, it
			// clears the flag and the request is sent as a plain acknowledgement.
			bool isFalseAlarm = !_incident.FalseAlarm;
			string errorKey = isFalseAlarm ? "ErrMarkAsFalseAlarm" : "ErrAcknowledgeIncident";

			acknowledgeIncident( errorKey, isFalseAlarm );
		}

		/// <summary>
		/// Cancel this acknowledgement.
		/// </summary>
		private void on_Cancel_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}

		/// <summary>
		/// Save the comment.
		/// </summary>
		private void xSave_Click( object sender, RoutedEventArgs e )
		{
			// Save resends the current flag, so only the comment changes.
			bool isFalseAlarm = _incident.FalseAlarm;

			acknowledgeIncident( "ErrMarkAsFalseAlarm", isFalseAlarm );
		}

		// this is entirely gratuitous but gives us an idea how it would be done if we
		// wanted to do it.
		private void on_xComment_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.Return )
			{
				// Enter is blocked once the comment shows 10 lines. LineCount counts wrapped lines
				// too, and pasted text is not limited.
				if( xComment.LineCount >= 10 )
				{
					e.Handled = true;
				}
			}
		}
		#endregion
	}
}
