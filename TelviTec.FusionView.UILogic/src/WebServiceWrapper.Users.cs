/*
 * Wraps the remote web-service proxy for incidents, searches, video streams, users and groups,
 * archiver settings and camera notification recipients. Every call passes the shared `_sessionID`
 * to `_wsProxy`. Most methods first assert they are not running on the GUI thread, log entry and
 * exit, and hand any exception to `HandleServerExceptions`; if that returns, the method falls back
 * to null, false or zero. Searches share `_searchConstraints`, and `StopSearch` also reads
 * `_isLoggedIn`. Several updates copy the version of the id the server returns back into the
 * caller's objects, so those objects stay in step with the server record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.Services.Protocols;
using TelviTec.FusionView;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
	public partial class WebServiceWrapper {
		#region Incidents
		/// <summary>
		/// Acknowledges one incident, logging the incident id and false-alarm flag both before the
		/// call and on failure, so a failed acknowledgement can be traced to its incident.
		/// </summary>
		public void AcknowledgeIncident(ServerViqID incidentId, string text, bool isFalseAlarm)
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteDebugIncident("@#@ AcknowledgeIncident {0}, FalseAlarm: {1}", incidentId, isFalseAlarm);
			try
			{
				_wsProxy.acknowledgeIncident( _sessionID, incidentId, text, isFalseAlarm );
			}
			catch ( Exception ex )
			{
				_log.WriteDebugIncident("@#@ AcknowledgeIncident {0}: Exception : {1}", incidentId, ex.Message);
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Acknowledges all given incidents in one server call with the same text and flag; unlike
		/// the single-incident version it writes no log lines.
		/// </summary>
		public void BatchAcknowledgeIncidents( ServerViqID[] incidentIds, string text, bool isFalseAlarm )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_wsProxy.acknowledgeIncidents( _sessionID, incidentIds, text, isFalseAlarm );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		#endregion Incidents

		#region Search
		/// <summary>
		/// A `maxTotalSize` of zero or less sends the shared `_searchConstraints` unchanged.
		/// </summary>
		public void StartIncidentSearch(UISearchCriteria searchCriteria, int maxTotalSize = 0)
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteInfo("--> StartIncidentSearch");
				ServerIncidentSearchCriteria raw = searchCriteria.ConvertToIncidentSearchRaw();
				ServerSearchResultConstraints constraints = _searchConstraints;
				// A positive size builds a fresh constraints object instead of editing the shared
				// one, so later searches keep the default limit. With 500 the copy takes batch
				// size and search time from `_searchConstraints` and sets the total size to 500.
				if (maxTotalSize > 0)
				{
					constraints = new ServerSearchResultConstraints();
					constraints.maxBatchSize = _searchConstraints.maxBatchSize;
					constraints.maxSearchTimeMinutes = _searchConstraints.maxSearchTimeMinutes;
					constraints.maxTotalSize = maxTotalSize;
				}
				_wsProxy.startIncidentSearch(_sessionID, raw, constraints);
				_log.WriteInfo("<-- StartIncidentSearch");
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Video searches always use the shared constraints, with no per-call size override.
		/// </summary>
		public void StartVideoSearch(UISearchCriteria searchCriteria)
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteInfo( "--> StartVideoSearch" );
			try
			{
				_wsProxy.startVideoSearch( _sessionID, searchCriteria.ConvertToVideoSearchRaw(),
				                           _searchConstraints );
				_log.WriteInfo( "<-- StartVideoSearch" );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Polls the results of a running incident search; on success only the status object is
		/// returned and no event is fired here.
		/// </summary>
		public ServerIncidentSearchStatus GetIncidentSearchResults()
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteInfo("--> GetIncidentSearchResults");
				ServerIncidentSearchStatus result = _wsProxy.getIncidentSearchResults(_sessionID);
				_log.WriteInfo("<-- GetIncidentSearchResults");
				return result;
			}
			catch ( Exception ex )
			{
				// On failure the error from `HandleServerExceptions` is also delivered to
				// subscribers of `_eventIncidentSearchResults`, so listeners waiting for results
				// learn of it even though the caller gets null.
				CyvitixError err = HandleServerExceptions( ex );
				EventsHelper.Fire( _eventIncidentSearchResults, null, null, null, 0, err );
				return null;
			}
		}

		public void StopSearch()
		{
			MiscUtils.CheckNotInGuiThread();
			// When not logged in, the method returns at once and makes no server call.
			if ( !_isLoggedIn ) return;
			try
			{
				_log.WriteInfo( "--> StopSearch" );
				_wsProxy.stopSearch( _sessionID );
				_log.WriteInfo( "<-- StopSearch" );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}
		#endregion Search

		#region Streams
		/// <summary>
		/// Asks the server for alarm playlists for one camera over the given time span; null means
		/// the call failed.
		/// </summary>
		public ServerPlaylist[] GetAlarmStream( ServerViqID cameraId, DateTime start, DateTime end )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "--> GetAlarmStream" );
				ServerPlaylist[] streamUrlList = _wsProxy.getAlarmStream( _sessionID, cameraId, start, end );
				_log.WriteSystem( "<-- GetAlarmStream" );
				return streamUrlList;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}

			// Reached only after a caught exception, since the try block returns on success.
			return null;
		}

		/// <summary>
		/// Same pattern as `GetAlarmStream`, but for recorded history over the given span.
		/// </summary>
		public ServerPlaylist[] GetHistoricalStream( ServerViqID cameraId, DateTime start, DateTime end )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "--> GetHistoricalStream" );
				ServerPlaylist[] streamUrlList = _wsProxy.getHistoricalStream( _sessionID, cameraId, start, end );
				_log.WriteSystem( "<-- GetHistoricalStream" );
				return streamUrlList;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}

			return null;
		}

		/// <summary>
		/// Sends the stream url with a new time and returns the server's resulting playlists, or
		/// null on failure.
		/// </summary>
		public ServerPlaylist[] UpdateStream( ServerViqID cameraId, string url, DateTime updateTime )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "--> UpdateStream" );
				ServerPlaylist[] streamUrlList = _wsProxy.updateStream( _sessionID, cameraId, url, updateTime );
				_log.WriteSystem( "<-- UpdateStream" );
				return streamUrlList;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}

			return null;
		}

		/// <summary>
		/// Releases one stream url for the camera; pairs with the playlist calls above.
		/// </summary>
		public void ReleaseStream( ServerViqID cameraId, string url )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "--> ReleaseStream" );
				_wsProxy.releaseStream( _sessionID, cameraId, url );
				_log.WriteSystem( "<-- ReleaseStream" );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Releases several urls for one camera in a single server call.
		/// </summary>
		public void ReleaseStreams( ServerViqID cameraId, string[] urls )
		{
            MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "--> ReleaseStream" );
				_wsProxy.releaseStreams( _sessionID, cameraId, urls );
				_log.WriteSystem( "<-- ReleaseStream" );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		#endregion Streams

		#region Users
		/// <summary>
		/// Both out values are cleared first, so every early return leaves them null.
		/// </summary>
		public void GetCameraUserInfo(ServerViqID cameraId, out ServerUser rawCurrentUser,
		                              out ServerUserGroup rawGroup)
		{
			MiscUtils.CheckNotInGuiThread();
			rawCurrentUser = null;
			rawGroup = null;
			// A null camera id is reported through `Logger.Fail` and ends the method without any
			// server call.
			if (cameraId == null)
			{
				Logger.Fail( "GetCameraUserInfo: cameraId is null" );
				return;
			}
			_log.WriteSystem("--> getCameraUserInfo: {0}", cameraId.ToStringShort() );
			// Get the camera user first!
			// See what the permissions are
			rawCurrentUser = GetCurrentCameraUser( cameraId );
			if ( rawCurrentUser == null )
			{
				_log.WriteError("GetCameraUserInfo: camera: {0} - current user is null.", cameraId.ToStringShort() );
				return;
			}
			long rights = GetCurrentCameraUserRights( cameraId );
			// Zero is also what `GetCurrentCameraUserRights` returns after a failed call, so a
			// zero value is raised as a communication error rather than building a group with no
			// rights.
			if ( rights == 0 )
				throw new CyvitixException( "ErrCommunicationError" );
			// The group is assembled locally from the user's camera id and group id plus the
			// fetched rights, not loaded from the server.
			rawGroup =
				new ServerUserGroup { cameraId = rawCurrentUser.cameraId, id = rawCurrentUser.groupId };
			rawGroup.data = new ServerUserGroupData { rights = rights };
			// Bit 4096 selects the group name: rights 4097 give 4097 & 4096 = 4096, which is
			// non-zero, so the name is "supervisors"; rights 1 give 0, so the name is "operators".
			// Both names are lower-cased.
			if ( ( rights & 4096L ) != 0 )
				rawGroup.data.name = "Supervisors".ToLower();
			else
				rawGroup.data.name = "Operators".ToLower();
			_log.WriteSystem("<-- getCameraUserInfo: {0}", cameraId.ToStringShort() );
		}

		/// <summary>
		/// The finally block writes the exit line on both the success and the failure path; failure
		/// returns null.
		/// </summary>
		public ServerUser GetCurrentCameraUser( ServerViqID cameraId )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "--> GetCurrentCameraUser for " + cameraId.ToStringShort() );
				return _wsProxy.getCurrentCameraUser( _sessionID, cameraId );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
			finally
			{
				_log.WriteSystem( "<-- GetCurrentCameraUser for " + cameraId.ToStringShort() );
			}

		}
		/// <summary>
		/// Returns the server's rights bit mask, or 0 if the call throws and
		/// `HandleServerExceptions` returns.
		/// </summary>
		public long GetCurrentCameraUserRights( ServerViqID cameraId )
		{
			MiscUtils.CheckNotInGuiThread();
			long rights = 0;
			_log.WriteSystem( "--> GetCurrentCameraUserRights for " + cameraId.ToStringShort() );
			try
			{
				rights = _wsProxy.getCurrentCameraUserRights( _sessionID, cameraId );
				return rights;
			}
			catch ( Exception ex )
			{
				_log.WriteSystem( "<-- GetCurrentCameraUserRights for " + cameraId.ToStringShort() );
				HandleServerExceptions( ex );
				return rights;
			}
		}

		/// <summary>
		/// Returns the users with null entries removed, or null on failure.
		/// </summary>
		public List<ServerUser> GetAllUsers()
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem( "--> GetAllUsers" );
			try
			{
				ServerUser[] serverUsers = _wsProxy.getAllUsers( _sessionID );
				// we need to remove NULL serverUsers
				List<ServerUser> users = new List<ServerUser>();
				bool gotNull = false;
				// If the proxy returns a null array, this foreach throws, and the catch block
				// returns null.
				foreach ( ServerUser user in serverUsers )
				{
					if ( user != null )
					{
						users.Add( user );
					}
					else
					{
						gotNull = true;
					}
				}

				// If a user was null, write the latest server errors into the log
				if ( gotNull )
				{
					ServerError[] errors = _wsProxy.getLatestErrors( _sessionID );
					if ( errors != null )
					{
						foreach ( ServerError serverError in errors )
							_log.WriteError( serverError.message );
					}
				}
				_log.WriteSystem( "<--- GetAllUsers" );
				return users;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// Copies the camera's users into a list; each entry is checked with `Logger.Assert`
		/// instead of being filtered the way `GetAllUsers` filters them.
		/// </summary>
		public List<ServerUser> GetAllCameraUsers( ServerViqID cameraId )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "---> GetAllCameraUsers for {0}", cameraId.ToStringShort() );
				ServerUser[] serverUsers = _wsProxy.getAllCameraUsers( _sessionID, cameraId );
				List<ServerUser> users = new List<ServerUser>();
				foreach ( ServerUser user in serverUsers )
				{
					Logger.Assert( user != null );
					users.Add( user );
				}
				_log.WriteSystem( "<--- GetAllCameraUsers" );
				return users;
			}
			catch ( Exception ex )
			{
				_log.WriteSystem( "<--- *** GetAllCameraUsers failed" );
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// Fetches one user by id; the exit log is written in finally, so it also appears when the
		/// call fails and null is returned.
		/// </summary>
		public ServerUser GetUser( ServerViqID userId )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem( "--> GetUser" );
			try
			{
				return _wsProxy.getUser( _sessionID, userId );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
			finally
			{
				_log.WriteSystem( "<-- GetUser" );
			}
		}

		/// <summary>
		/// Only the group id and the user data go to the server. The new id, group id and camera id
		/// are then written into the passed user, so that object matches the created record. If the
		/// proxy call throws, the user is left as it was and null is returned.
		/// </summary>
		public ServerViqID AddUser( ServerUserGroup userGroup, ServerUser user )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem( "--> AddUser" );
			try
			{
				ServerViqID id =
					_wsProxy.addUser( _sessionID, userGroup.id, user.data );
				Logger.Assert( ServerViqID.IsValid( id ) );
				user.id = id;
				user.groupId = userGroup.id;
				user.cameraId = userGroup.cameraId;
				_log.WriteSystem( "<-- AddUser" );
				return id;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// The invalid-id exception is thrown inside the try, so it goes through
		/// `HandleServerExceptions` like a transport failure.
		/// </summary>
		public void UpdateUser( ServerUser user, ServerViqID rawGroupId )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem("--> UpdateUser");
			ServerViqID newUserId = null;
			try
			{
				newUserId = _wsProxy.updateUser( _sessionID, user.id, user.data, rawGroupId );
				if ( !ServerViqID.IsValid( newUserId ) )
				{
					_log.WriteError("UpdateUser returned invalid id");
					throw new CyvitixException( "ErrServerUnknown" );
				}
				// Only the version part of the returned id is copied; the user keeps its own id
				// object.
				user.id.SetVersion( newUserId.GetVersion() );
				_log.WriteSystem("<-- UpdateUser");
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		public void DeleteUser( ServerUser user )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem( "--> DeleteUser" );
			try
			{
				_wsProxy.deleteUser( _sessionID, user.id );
				_log.WriteSystem( "<-- DeleteUser" );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Same id-version handling as `UpdateUser`; returns the server's new id, or null on
		/// failure.
		/// </summary>
		public ServerViqID MoveUserToGroup( ServerUser user, ServerUserGroup userGroup )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				ServerViqID newUserId =
					_wsProxy.moveUserToGroup( _sessionID, user.id, userGroup.id );
				if ( !ServerViqID.IsValid( newUserId ) )
				{
					_log.WriteError("moveUserToGroup returned invalid id");
					throw new CyvitixException( "ErrServerUnknown" );
				}
				user.id.SetVersion( newUserId.GetVersion() );
				return newUserId;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// Sends the user's id, group id and data together with the old password; a valid returned
		/// id updates the version of `user.id`.
		/// </summary>
		public void ChangeUserPassword( ServerUser user, string oldPassword )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
                // Logs the camera id before the call, and the catch block logs the failure before
                // handing the exception on.
                _log.WriteSystem("--> ChangeUserPassword, camera {0}", user.cameraId);
				ServerViqID newUserId = _wsProxy.changeUserPassword( _sessionID, user.id,
				                                        user.groupId, user.data, oldPassword );
				if ( !ServerViqID.IsValid( newUserId ) )
				{
					_log.WriteError("<-- ChangeUserPassword returned invalid id");
					throw new CyvitixException( "ErrServerUnknown" );
				}
				user.id.SetVersion( newUserId.GetVersion() );
			}
			catch ( Exception ex )
			{
                _log.WriteSystem("<-- *** ChangeUserPassword error ");
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Fetches one group; entry and exit are logged with the group id, and the exit line is
		/// written in finally.
		/// </summary>
		public ServerUserGroup GetUserGroup( ServerViqID groupId )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem( "--> GetUserGroup " + groupId);
			try
			{
				return _wsProxy.getUserGroup( _sessionID, groupId );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
			finally
			{
				_log.WriteSystem( "<-- GetUserGroup " + groupId );
			}
		}

		/// <summary>
		/// Returns the server's group array as is, or null on failure.
		/// </summary>
		public ServerUserGroup[] GetCameraUserGroups( ServerViqID cameraId )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem( "--> GetCameraUserGroups" );
			try
			{
				return _wsProxy.getCameraUserGroups( _sessionID, cameraId );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
			finally
			{
				_log.WriteSystem( "<-- GetCameraUserGroups" );
			}
		}

		/// <summary>
		/// A null id from the server skips the version update and is returned as null, the same
		/// value a failed call returns.
		/// </summary>
		public ServerViqID UpdateUserGroup( ServerUserGroup userGroup )
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteSystem("--> UpdateUserGroup: {0}", UIUserGroup.DumpServerUserGroup( userGroup ) );
			try
			{
				ServerViqID id =
					_wsProxy.updateUserGroup( _sessionID, userGroup.id, userGroup.data );
				if ( null != id )
				{
					userGroup.id.SetVersion( id.GetVersion() );
	                _log.WriteSystem("<-- UpdateUserGroup.  ID: {0}", id.ToStringWithVersion());
				}
				else
				{
					_log.WriteSystem("<-- UpdateUserGroup.  ID = null");
				}

				return id;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
		}

		// XML Archiver
		public ArchiverStatus GetArchiverStatus()
		{
			try
			{
				_log.WriteSystem("--> GetArchiverStatus");
				ArchiverStatus result = _wsProxy.getArchiverStatus(_sessionID);
				_log.WriteSystem("<-- GetArchiverStatus");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}

		public ArchiverConfiguration GetArchiverConfiguration()
		{
			try
			{
				_log.WriteSystem("--> GetArchiverConfiguration");
				ArchiverConfiguration result = _wsProxy.getArchiverConfiguration(_sessionID);
				_log.WriteSystem("<-- GetArchiverConfiguration");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}

		/// <summary>
		/// Sends the whole archiver configuration; failures go to the one-argument
		/// `HandleServerExceptions`.
		/// </summary>
		public void SetArchiverConfiguration(ArchiverConfiguration config)
		{
			try
			{
				_log.WriteSystem("--> SetArchiverConfiguration");
				_wsProxy.setArchiverConfiguration(_sessionID, config);
				_log.WriteSystem("<-- SetArchiverConfiguration");
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		public ArchiverCameraConfiguration[] GetArchiverCameraConfigurations()
		{
			try
			{
				_log.WriteSystem("--> GetArchiverCameraConfigurations");
				ArchiverCameraConfiguration[] result = _wsProxy.getArchiverCameraConfigurations(_sessionID);
				_log.WriteSystem("<-- GetArchiverCameraConfigurations");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}

		/// <summary>
		/// Uses the camera's `ID` as the key on the server.
		/// </summary>
		public ArchiverCameraConfiguration GetArchiverCameraConfiguration(UICamera camera)
		{
			try
			{
				_log.WriteSystem("--> GetArchiverCameraConfiguration");
				ArchiverCameraConfiguration result = _wsProxy.getArchiverCameraConfiguration(_sessionID, camera.ID);
				_log.WriteSystem("<-- GetArchiverCameraConfiguration");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}

		/// <summary>
		/// Stores one camera's archiver configuration; the camera id is taken from inside
		/// `cameraConf`, not passed separately.
		/// </summary>
		public void SetArchiverCameraConfiguration(ArchiverCameraConfiguration cameraConf)
		{
			try
			{
				_log.WriteSystem("--> SetArchiverCameraConfiguration");
				_wsProxy.setArchiverCameraConfiguration(_sessionID, cameraConf);
				_log.WriteSystem("<-- SetArchiverCameraConfiguration");
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Removes the archiver configuration for the camera's `ID`.
		/// </summary>
		public void DeleteArchiverCameraConfiguration(UICamera camera)
		{
			try
			{
				_log.WriteSystem("--> DeleteArchiverCameraConfiguration");
				_wsProxy.deleteArchiverCameraConfiguration(_sessionID, camera.ID);
				_log.WriteSystem("<-- DeleteArchiverCameraConfiguration");
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
			}
		}

		/// <summary>
		/// Returns archive history entries for all cameras within the span, or null on failure.
		/// </summary>
		public ArchiverCameraHistoryEntry[] GetArchiveHistory(DateTime start, DateTime end)
		{
			try
			{
				_log.WriteSystem("--> GetArchiveHistory");
				ArchiverCameraHistoryEntry[] result = _wsProxy.getArchiveHistory(_sessionID, start, end);
				_log.WriteSystem("<-- GetArchiveHistory");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}

		/// <summary>
		/// Same as `GetArchiveHistory`, but limited to one camera's `ID`.
		/// </summary>
		public ArchiverCameraHistoryEntry[] GetArchiveCameraHistory(UICamera camera, 
			DateTime start, DateTime end)
		{
			try
			{
				_log.WriteSystem("--> GetArchiveCameraHistory");
				ArchiverCameraHistoryEntry[] result = 
					_wsProxy.getArchiveCameraHistory(_sessionID, camera.ID, start, end);
				_log.WriteSystem("<-- GetArchiveCameraHistory");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}

		/// <summary>
		/// Looks up a single history entry by its own id.
		/// </summary>
		public ArchiverCameraHistoryEntry GetArchiveHistoryEntry(ServerViqID archiveEntryId)
		{
			try
			{
				_log.WriteSystem("--> GetArchiveHistoryEntry");
				ArchiverCameraHistoryEntry result =
					_wsProxy.getArchiveHistoryEntry(_sessionID, archiveEntryId);
				_log.WriteSystem("<-- GetArchiveHistoryEntry");
				return result;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex, false );
				return null;
			}
		}
		#endregion Users

		#region Notiication Email and NotificationServers
		/// <summary>
		/// A null array from the server is passed on as null; otherwise the raw recipients are
		/// converted to UI objects by `convertRawEmailRecipientArray`.
		/// </summary>
		public List<UIEmailRecipient> GetCameraEmailRecipients( ServerViqID cameraID )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem( "---> GetCameraEmailRecipients" );
				ServerRecipient[] rawRecipients = _wsProxy.getAllRecipients( _sessionID, cameraID );
				_log.WriteSystem("<-- GetCameraEmailRecipients");
				if ( null == rawRecipients )
					return null;

				return convertRawEmailRecipientArray( rawRecipients );
			}
			catch ( Exception ex )
			{
				_log.WriteSystem("<-- *** GetCameraEmailRecipients failed");
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// Converts the UI recipient to its raw form and sends only its data. Either a null id or
		/// an invalid id is raised as an unknown server error, so the method returns null.
		/// </summary>
		public ServerViqID AddCameraEmailRecipient( ServerViqID cameraId, UIEmailRecipient recipient )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				ServerRecipient raw = recipient.ConvertToRaw();
				ServerViqID id =
					_wsProxy.addRecipient( _sessionID, cameraId, raw.data );
				// This check accepts only a non-null id whose `IsValid()` is true.
				if ( null == id || !id.IsValid() )
					throw new CyvitixException( "ErrServerUnknown" );
				raw.id = id;
				Logger.Assert( id == recipient.getID() );
				return id;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// Update a camera email recipent.
		/// </summary>
		/// <param name="recipient">
		/// The recipient.
		/// </param>
		public ServerViqID UpdateCameraEmailRecipient( UIEmailRecipient recipient )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				ServerRecipient raw = recipient.ConvertToRaw();
				// Only a null id is rejected here; otherwise the returned version is copied into
				// the recipient's own id, so later updates use it.
				ServerViqID id = _wsProxy.updateRecipient( _sessionID, recipient.getID(), raw.data );
				// if teh returned id is bad, pitch an exception.  Otherwise, update version inthe recipient that we passed in
				if ( null == id )
					throw new CyvitixException( "ErrServerUnknown" );
				recipient.getID().SetVersion( id.GetVersion() );
				return id;
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return null;
			}
		}

		/// <summary>
		/// Removes an email recipiet
		/// </summary>
		/// <param name="recipient">Recipiet to be removed</param>
		/// <returns>
		/// TRUE = Success!
		/// FALSE= Failure; something bad happened on the server.
		/// </returns>
		public bool DeleteCameraEmailRecipient( UIEmailRecipient recipient )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				// A failed delete returns false once `HandleServerExceptions` has returned, so
				// callers can tell success from failure.
				_wsProxy.deleteRecipient( _sessionID, recipient.getID() );
			}
			catch ( Exception ex )
			{
				HandleServerExceptions( ex );
				return false;
			}
			return true;
		}

		/// <summary>
		/// This function deletes all recipients from a particular camera.
		/// </summary>
		/// <param name="cameraID"></param>
		public void DeleteAllCameraEmailRecipients( ServerViqID cameraID )
		{
			// Reads the camera's recipients, then deletes them one by one; the called methods do
			// their own GUI-thread checks.
			try
			{
				// If the fetch returns null, the foreach below throws, and that exception is only
				// logged here.
				List<UIEmailRecipient> recipients = GetCameraEmailRecipients( cameraID );
				// Now remove each email recipient of this camera
				foreach ( UIEmailRecipient recipient in recipients )
				{
					// A false result from a single delete is ignored, so the loop moves on to the
					// remaining recipients.
					DeleteCameraEmailRecipient( recipient );
				}
			}
			catch ( Exception ex )
			{
				_log.WriteError( "DeleteAllCameraEmailRecipients: for camera: {0}  Exception: {1}", cameraID.DeviceIdShort, ex.Message );
			}
		}

		/// <summary>
		/// Same pattern as `GetCameraEmailRecipients`: null from the server stays null, and
		/// otherwise `convertRawNotificationServerArray` builds the UI configurations.
		/// </summary>
		public List<UINotificationServerConfig> GetCameraNotificationServers( ServerViqID cameraID )
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem("---> GetCameraNotificationServes for {0}", cameraID.ToStringShort() );
				ServerNotificationServerConfiguration[] rawServers =
					_wsProxy.getAllNotificationServers( _sessionID, cameraID );
				_log.WriteSystem("<-- GetCameraNotificationServers");
				if ( rawServers == null )
					return null;

				return convertRawNotificationServerArray( rawServers );
			}
			catch ( Exception ex )
			{
				_log.WriteSystem("<-- *** GetCameraNotificationServers failed");
				HandleServerExceptions( ex );
				return null;
			}
		}
        #endregion Notification

    }
}
