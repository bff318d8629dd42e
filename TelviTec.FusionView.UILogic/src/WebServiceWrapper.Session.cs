/*
 * Manages the client's session with the server through the `_wsProxy` web-service proxy: proxy
 * setup, connect, login, logoff, camera login and logoff, and single calls for cameras, searches
 * and analytics. Each server call passes the current `_sessionID`, so `ConnectToServer` must run
 * before `Login`, and `Login` before most camera calls. A background thread repeatedly calls
 * `PollingHandler`, which fetches server notifications and turns them into events.
 * `_pollingInEffect` is a manual gate shared by `StartPolling`, `StopPolling`, the thread loop and
 * the handler's loops. Most failures go through `HandleServerExceptions`, and the method then
 * returns null or false. A polling failure stops polling and tries to reconnect.
 */
using System;
using System.Web;
using System.Windows;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;
using System.Text;

namespace TelviTec.FusionView.UILogic
{
	public partial class WebServiceWrapper
	{
		/// <summary>
		/// Writes the IDs to the verbose log in chunks instead of one long line. A chunk is flushed
		/// only when it is already over 100 characters before the next ID is added, so a chunk can
		/// exceed 100 by one ID plus its two spaces. With 10-character IDs (12 characters each with
		/// separators), nine IDs reach 108 and are flushed together.
		/// </summary>
		public static void LogCameraIdStrings(string title, List<string> list)
		{
			// A null list logs one line and returns; an empty list logs only "Count: 0", because
			// nothing is added to logStrings.
			if (list == null)
			{
				_log.WriteVerbose(title + " - the list is null");
				return;
			}
			_log.WriteVerbose(title + " Count: " + list.Count);

			List<string> logStrings = new List<string>();
			StringBuilder logString = new StringBuilder("");

			foreach (string cameraId in list)
			{
				if(logString.Length > 100)
				{
					logStrings.Add(logString.ToString());
					// Clears the builder so it can be reused for the next chunk.
					logString.Remove(0, logString.Length);
				}

				logString.Append(cameraId);
				logString.Append("  ");
			}

			// Flushes the final partial chunk, which the in-loop check never reaches.
			if(logString.Length > 0)
			{
				logStrings.Add(logString.ToString());
			}

			foreach(string s in logStrings)
			{
				_log.WriteVerbose(s);
			}
		}

		/// <summary>
		/// `timeout` is in seconds. The proxy receives it unchanged, while
		/// `AsyncTimeoutMilliseconds` stores it times 1000 (30 becomes 30000).
		/// </summary>
		public void SetupWebServiceProxy(string url, string userName, string password, int timeout)
		{
			try
			{
				AsyncTimeoutMilliseconds = timeout * 1000; // becuse we keep it in msec
				_wsProxy = new UIProxy(url, userName, password, timeout);
				// Runs only after `_wsProxy` has been assigned the new proxy.
				subscribeToAsyncEvents();
			}
			catch (Exception err)
			{
				_log.WriteError(err.ToString());
				MessageBox.Show("ErrWebService", err.Message);
				_log.WriteError("Shutting down...");
                // A proxy that cannot be built is treated as fatal: after logging and showing the
                // error, the stop event is raised.
                MiscUtils.ThrowStopEvent();
		    }
		}

		/// <summary>
		/// Builds a fresh constraints object on every call, replacing any earlier limits rather
		/// than merging with them.
		/// </summary>
		public void SetupSearchConstraints(int maxBatchSize, int maxTotalSize, int maxTimeMin)
		{
			_searchConstraints = new ServerSearchResultConstraints();
			_searchConstraints.maxBatchSize = maxBatchSize;
			_searchConstraints.maxSearchTimeMinutes = maxTimeMin;
			_searchConstraints.maxTotalSize = maxTotalSize;
		}

		/// <summary>
		/// A failed ping is only logged and handed to `HandleServerExceptions`; nothing is returned
		/// to the caller.
		/// </summary>
		private void pingServer()
		{
			try
			{
				_log.WriteSystem("---> pingServer");
				_wsProxy.ping(_sessionID);
				_log.WriteSystem("<--- pingServer");
			}
			catch (Exception err)
			{
				_log.WriteSystem("<--- *** Error in pingServer");
				HandleServerExceptions(err, false);
			}
		}

		/// <summary>
		/// Returns null both when the call fails and when the proxy itself returns null;
		/// `PollingHandler` treats either as "no news".
		/// </summary>
		public ServerNotification[] GetLatestNotifications()
		{
			try
			{
				ServerNotification[] ret = _wsProxy.getLatestNotifications(_sessionID);
				return ret;
			}
			catch (Exception err)
			{
				_log.WriteSystem("<--- *** error in GetLatestNotifications");
				HandleServerExceptions(err, true);
				return null;
			}
		}

		/// <summary>
		/// Gives a per-camera retry delay in milliseconds that doubles on each call. The first call
		/// stores 60 and returns 60000. Later calls double the stored value while it is at most
		/// 30000: 120, 240, and so on. At 15360 it doubles to 30720, which is over the limit, so
		/// every call after that returns 30720000.
		/// </summary>
		public int GetDelayForGetCameraAsync(string id)
		{
			int delay = 60;
			int ret;
			// `_incapableCameras` is both the lock object and the per-ID store, so concurrent
			// callers for the same ID see one consistent doubling sequence.
			lock (_incapableCameras)
			{
				if (!_incapableCameras.ContainsKey(id))
				{
					_incapableCameras[id] = delay;
				}
				else
				{
					delay = _incapableCameras[id];
					// double the delay next time we try
					if (delay <= 30000)
					{
						delay = delay * 2;
						_incapableCameras[id] = delay;
					}
				}
			}
			ret = delay * 1000; // becuse we sleep for msecs
			return ret;
		}

        /// <summary>
        /// Opening the gate resumes a paused polling thread. Only the first call creates a thread;
        /// later calls just reopen the gate. The `period` argument is only logged and does not set
        /// the interval.
        /// </summary>
        public void StartPolling(int period)
        {
			// Closes any modeless message box before polling starts.
			CyvitixMessageBox.CloseModeless();
            _pollingInEffect.Set();

            if (_pollingThread != null)
                return; // already started
            int tm1, tm2;
            ThreadPool.GetAvailableThreads(out tm1, out tm2);
            _log.WriteSystem(String.Format("-- Threads remaining in pool = {0}, {1}", tm1, tm2));
            // A background thread, so it does not keep the process alive on exit.
            _pollingThread = new Thread(pollingThreadLoop);
            _pollingThread.IsBackground = true;
            _pollingThread.Name = "PollingThread";
            _pollingThread.Priority = ThreadPriority.Normal;
            _pollingThread.Start();
            _log.WriteInfo("Server polling started, period {0} seconds", period.ToString());
        }

        /// <summary>
        /// Only closes the gate. The thread keeps running and blocks in `WaitOne`, and the
        /// handler's loops stop at their next notification check.
        /// </summary>
        public void StopPolling()
        {
			_pollingInEffect.Reset();
			_log.WriteInfo("Server polling stopped");
        }


		/// <summary>
		/// Runs until `Config.Alive` is false. Each pass does one full poll, a 10 ms pause, then
		/// waits on the gate, so between polls there is no other delay beyond the server call
		/// itself.
		/// </summary>
		private void pollingThreadLoop()
		{
            while (Config.Alive)
            {
                PollingHandler(null);
                Thread.Sleep(10);
                _pollingInEffect.WaitOne();
            }
		}

		/// <summary>
		/// One polling pass: fetch notifications, deliver peer-to-peer messages first in server
		/// order, then dispatch the remaining notifications by object type after collapsing bursts.
		/// `tm1` and `tm2` only add notes to the timing line written in `finally`.
		/// </summary>
		public void PollingHandler(Object state)
		{
			DateTime polTime = DateTime.Now;
			string tm1 = "";
			string tm2 = "";
			if (DebugIni.ShowPolling)
				_log.WriteVerbose("===> Polling start");

			try
			{
				// A debug switch that fires once: it clears itself and throws, exercising the
				// reconnect path below.
				if (DebugBag.LandMine)
				{
					DebugBag.LandMine = false;
					throw new CyvitixException("Hit the LandMine");
				}

				// `TickCount` is in milliseconds, so the difference is compared in milliseconds.
				// The warning divides by 1000 with integer division, so 2500 ms is logged as 2
				// sec.
				int preNotifTick = System.Environment.TickCount;
				ServerNotification[] serverNotifs = GetLatestNotifications();
				int postNotifTick = System.Environment.TickCount;
				// How long is the server waiting before it sends us its notifications?
				if (postNotifTick - preNotifTick > ACCEPTABLE_SERVER_DELAY)
				{
					_log.WriteWarning("=== Server delay for GetLatestNotifications = {0} sec", ((postNotifTick - preNotifTick) / 1000).ToString());
				}

				if (serverNotifs == null || serverNotifs.Length == 0)
				{
					tm1 = String.Format("  There were no notifications  ");
					// Returning here still runs `finally`, but skips the `_reloadCounter` reset at
					// the end of the try block.
					return; // no news, nothing to do
				}

				// send PtP messages 
				foreach (ServerNotification notif in serverNotifs)
				{
					// Is this pinoting altogether or only handling of notifications?
					if (!_pollingInEffect.WaitOne(0))
					{
						tm2 = String.Format("  Already Stopped  ");
						return;
					}
					if (notif.notificationType == (int)NotificationType.PEER_TO_PEER)
					{
						if(notif.parameter != null)
							_log.WriteSystem(String.Format(": Received P-T-P message {0}: {1}", (MessageType)notif.objectType, notif.parameter));
						else
							_log.WriteSystem(String.Format(": Received P-T-P message {0}", (MessageType)notif.objectType));
						// Peer-to-peer notifications are handled only here; `filterNotifications`
						// leaves them out of the second loop.
						EventsHelper.Fire(EventPeerToPeerMessage, notif);
					}
				}

				// Collapses repeated camera-session notifications for the same camera to the last
				// one, so a burst causes one EventCameraStatusChanged instead of many.
				List<ServerNotification> serverNotifications = filterNotifications(serverNotifs);
				foreach (ServerNotification notif in serverNotifications)
				{
					// check again whether polling was stopped
					if (!_pollingInEffect.WaitOne(0))
					{
						tm2 = String.Format("  Already Stopped  ");
						return;
					}
					switch (notif.objectType)
					{
						case (int)NotificationObjectType.INCIDENT:
							if (notif.notificationType == (int)NotificationEventType.EVENT_CREATED &&
								!DebugIni.NoIncidentNotify)
								notifyNewIncidents();
							break;

						case (int)NotificationObjectType.SEARCH_FOR_INCIDENT:
							notifyIncidentSearch();
							break;

						case (int)NotificationObjectType.SEARCH_FOR_ALERT:
							notifyVideoSearch();
							break;

						case (int)NotificationObjectType.USER:
							notifyUser(notif);
							break;

						case (int)NotificationObjectType.USER_GROUP:
							notifyUserGroup(notif);
							break;

						case (int)NotificationObjectType.CAMERA_SESSION:
							// my own session causing a broadcast notification?
							if (_sessionID == notif.sessionId)
								break;
							EventsHelper.Fire(EventCameraStatusChanged, notif);
							break;

						case (int)NotificationObjectType.SET:
							EventsHelper.Fire(EventCameraAbilitiesChanged, notif);
							break;

						case (int)NotificationObjectType.CAMERA_GROUP:
							EventsHelper.Fire(EventObjectModified, notif);
							break;

						case (int)NotificationObjectType.USER_SUBSCRIPTION:
							EventsHelper.Fire(EventSubscriptionPinged);
							break;

						case (int)NotificationObjectType.ARCHIVER_STATUS:
							EventsHelper.Fire(EventArchiverStatusChanged);
							break;

						// the entry, its camera, and how it changed (WebServiceEventHandler.ArchiverCameraHistoryInfoEventType)
						case (int)NotificationObjectType.ARCHIVER_CAMERA_HISTORY:
							// Passes the entry ID, its camera (`parentId`) and the kind of change
							// (`notificationType`) as separate arguments.
							EventsHelper.Fire(EventArchiverCameraHistoryChanged, notif.objectId, notif.parentId, notif.notificationType);
							break;

						case (int)NotificationObjectType.INVALID:
							_log.WriteError("Invalid notification object type");
							break;

						// covered in client-side state-by-state scanning
						case (int)NotificationObjectType.SNAPSHOT:
						case (int)NotificationObjectType.ANALYTICS_FILTER:
						case (int)NotificationObjectType.ANALYTICS_RESULT:
						case (int)NotificationObjectType.CALIBRATION:
						case (int)NotificationObjectType.SERVER_RULE:
							EventsHelper.Fire(EventObjectModified, notif);
							break;
						
						// have to scan every time
						case (int)NotificationObjectType.RECORDING:
						case (int)NotificationObjectType.RECORDING_DELETED:
							break;

						// Changed OOI state is always forwarded. Any other unlisted type is
						// forwarded only when another session caused it.
						default:
							// but we do need to scan for specific ooi, if it has changed
							if (notif.objectType == (int)NotificationObjectType.OOI && notif.notificationType == (int)NotificationEventType.EVENT_STATE_CHANGED)
							{
								EventsHelper.Fire(EventObjectModified, notif);
							}
							else if (_sessionID != notif.sessionId)
							{
								EventsHelper.Fire(EventObjectModified, notif);
							}

							break;
					} // switch
				} // foreach

				// Reached only after a pass that had notifications and was not stopped midway.
				_reloadCounter = 0; // reset this failure counter
			}
			catch (CyvitixException viqerr)
			{
				// for security reasons, the server may have logged us off the session
				// only the server knows, so if our session expired, we have no choice but to log out and log back in
				// stop the polling first
				StopPolling();
				_log.WriteError("CyvitixException: {0}", viqerr.ToString());
				// try to reconnect for a while
				if (reconnectServer())
				{
					// succeeded, announce the connection again
					_log.WriteInfo("PollingHandler: reconnectServer succeeded - fire events");
					EventsHelper.Fire(EventServerConnected, ServerConnectionState.Connected, false);
                    EventsHelper.Fire(EventServerRestartRequest, false);
				}
				else
				{
					// fialed
					reloadServer(UIText.Get("ErrServerConnectionLost"));
				}
			}
			catch (Exception err)
			{
				StopPolling();
				_log.WriteError("Exception: {0}", err.ToString());
				reloadServer(UIText.Get("ErrServerConnectionLost"));
			}
			finally
			{
				if (DebugIni.ShowPolling)
					_log.WriteVerbose("<=== Polling done.  took {0} msec. {1} {2}", (int)(DateTime.Now - polTime).TotalMilliseconds, tm1, tm2);
			}
		}


		/// <summary>
		/// Keeps only the last camera-session notification per camera ID and leaves all other
		/// non-peer-to-peer notifications in their original order. `_cameraStateNotificationsDict`
		/// is an instance field and is cleared on every call, so it holds only this batch's
		/// grouping. Peer-to-peer notifications are never added to the result.
		/// </summary>
		private List<ServerNotification> filterNotifications(ServerNotification[] notifObjects)
		{

			this._cameraStateNotificationsDict.Clear();
			List<ServerNotification> returnNotifs = new List<ServerNotification>(notifObjects.Length);

			// Find camera state notifications
			foreach(ServerNotification notif in notifObjects)
			{
				if (notif.notificationType != (int)NotificationType.PEER_TO_PEER)
				{
					if (notif.objectType == (int)NotificationObjectType.CAMERA_SESSION)
					{
						ServerViqID id = notif.objectId;
						Logger.Assert(ServerViqID.IsValid(id));

						// The first notification for an ID starts a new list; later ones for the
						// same ID are appended, so each list keeps arrival order.
						if (notif.objectId != null && _cameraStateNotificationsDict.Contains(notif.objectId))
						{
							List<ServerNotification> list = _cameraStateNotificationsDict[id] as List<ServerNotification>;
							Logger.Assert(list != null);
							list.Add(notif);
						}
						else
						{
							List<ServerNotification> list = new List<ServerNotification>();
							list.Add(notif);
							_cameraStateNotificationsDict.Add(id, list);
						}
					}
					returnNotifs.Add(notif);
				}
			}

			if (_cameraStateNotificationsDict.Count > 0)
			{
				foreach (List<ServerNotification> list in _cameraStateNotificationsDict.Values)
				{
					if (list.Count > 1)
					{
						// Removes the first Count-1 entries and keeps the last. With 3 entries, x
						// becomes 1 after the first removal (1 < 2, continue), then 2 after the
						// second (2 >= 2, break), so the third stays. With 2 entries, one removal
						// gives x = 1 >= 1.
						int x = 0;
						bool removed = false;
						foreach (ServerNotification notif in list)
						{
							removed = returnNotifs.Remove(notif);
							Logger.Assert(removed);
							if (++x >= (list.Count - 1))
							{
								break;
							} // if
						}
					}
				}
			}

			return returnNotifs;
		}


		public ServerError[] GetLatestServerErrors()
		{
			try
			{
				ServerError[] ret = _wsProxy.getLatestErrors(_sessionID);
				return ret;
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
				return null;
			}
		}

		/// <summary>
		/// Checks the protocol version, then opens a session and stores its ID.
		/// `EventServerConnected` fires with Connecting first and then Connected or Disconnected.
		/// With `silent` true, the failure event still fires but no error box is shown.
		/// </summary>
		public bool ConnectToServer(bool silent = false)
		{
			try
			{
				_log.WriteInfo("Connecting to server {0}", _wsProxy.Url);
                EventsHelper.Fire(EventServerConnected, ServerConnectionState.Connecting, false);

				// check that the protocol version matches
				// we cannot check that before, becase getServerInfo does not require a sessionID
				ServerInfo serverInfo = _wsProxy.getServerInfo();
				Logger.Assert(serverInfo != null);
				ServerVersion ver = serverInfo.protocolVersion;
				// Only major protocol version 1 is accepted; any minor version passes. A mismatch
				// shows both versions and leaves the client disconnected.
				if (1 != ver.major)
				{
					ServerVersion clientVersion = new ServerVersion();
					clientVersion.major = 1;
					clientVersion.minor = 0;
					CyvitixMessageBox.Show("ErrProtocol", ver.ToString(), clientVersion.ToString());
					_serverConnected = false;
                    EventsHelper.Fire(EventServerConnected, ServerConnectionState.Disconnected, false);
					return false;
				}

				ServerSessionInfo sessionInfo = _wsProxy.connect(null);
				setSessionId(sessionInfo.sessionId);
				_log.WriteInfo("Connected to server {0}  Session ID: {1}", _wsProxy.Url, _sessionID);
				_serverConnected = true;
                EventsHelper.Fire(EventServerConnected, ServerConnectionState.Connected, false);
				return true;
			}
			catch (Exception err)
			{
				// Adds the inner exception's message so the log shows the underlying cause.
				string innerMessage = err.Message;
				if (err.InnerException != null)
				{
					innerMessage += "Inner Exception: " + err.InnerException.Message;
				}
				_log.WriteError("Failed to connect to server {0}: exception: {1}", _wsProxy.Url, innerMessage);
				_serverConnected = false;
                EventsHelper.Fire(EventServerConnected, ServerConnectionState.Disconnected, false);
				if (!silent)
				{
					CyvitixError innerError = HandleServerExceptions(err, false);

					CyvitixError clientError = new CyvitixError("ErrConnection", _wsProxy.Url);
					clientError.SetInnerError(innerError);
					CyvitixMessageBox.Show(clientError, false);
				}
			}
			return false;
		}

		/// <summary>
		/// Makes at most two login attempts. Before the second, `reconnectServer` runs to get a new
		/// session, and its result is not checked. Only the second failure reports an error and
		/// returns false; success sets `_isLoggedIn` and stores the returned server info in
		/// `_serverInfo`.
		/// </summary>
		public bool Login(string name, string password)
		{
			int loginRetries = 0;
			while (loginRetries < 2)
			{
				if (loginRetries > 0)
				{
					reconnectServer();
				}

				_log.WriteInfo("---> Logging in as {0}", name);
				// The name and password are sent as bytes from `Util.GetBytes`, not as strings.
				byte[] bytesName = Util.GetBytes(name);
				byte[] bytesPassword = Util.GetBytes(password);
				try
				{
					ServerClientCharacteristics clientInfo = new ServerClientCharacteristics();
					clientInfo.clientHostname = Dns.GetHostName();
					clientInfo.widowsLoginName = Environment.UserName;
					clientInfo.clientIpAddress = MiscUtils.GetLocalIPAddress();
					// ignore lastLoginTime. GUI currently does not use it (or care about it)
					_serverInfo = _wsProxy.login(_sessionID, bytesName, bytesPassword, clientInfo);
					Logger.Assert(_serverInfo != null);
					_isLoggedIn = true;
					_log.WriteInfo("<--- Log in");
					return true;
				}
				catch (Exception err)
				{
					_isLoggedIn = false;
					_log.WriteError("Login failed, exception {0}", err.Message);

					loginRetries++;
					if (loginRetries >= 2)
					{
						// Problem is related to login
						// may be caused by bad sessionID, a reconnect is safe
						// if so, reconnect, and retry login
						// otherwise error, say some.
						_log.WriteError("Login error");
						CyvitixError innerError = HandleServerExceptions(err, false);
						CyvitixError clientError = new CyvitixError("ErrLogin", name);
						clientError.SetInnerError(innerError);
                        clientError.LogError();

						// session id is bad, stop related stuff
						if (innerError.ErrorId == "SrvErrInvalidSession")
						{
                            EventsHelper.Fire(EventServerConnected, ServerConnectionState.Disconnected, false);
							setSessionId("");
							_serverConnected = false;
						}

						CyvitixMessageBox.Show(clientError, false);
						return false;
					}
				}
			} // while

			return false;
		}

		/// <summary>
		/// `_isLoggedIn` is cleared even when the client is not connected. Any exception from the
		/// logoff call is swallowed, and then the session ID and `_serverConnected` keep their old
		/// values.
		/// </summary>
		public void Logoff()
		{
			_isLoggedIn = false;
			if (!_serverConnected)
				return;
			_log.WriteInfo("Logging off");
			try
			{
				if (_sessionID != null && _sessionID != string.Empty)
				{
					_wsProxy.logoff(_sessionID);
					setSessionId("");
					_serverConnected = false;
                    // Fires with the `true` flag after the session is cleared, unlike the `false`
                    // passed on the other connection paths.
                    EventsHelper.Fire(EventServerConnected, ServerConnectionState.Connected, true);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns false on failure. `EventLoginCameraCompleted` fires from `finally` on both
		/// paths, with a null error on success and the converted error on failure.
		/// </summary>
		public bool LoginToCamera(ServerViqID cameraId, string name, string password)
		{
			MiscUtils.CheckNotInGuiThread();
			CyvitixError cyvitixError = null;
			bool rval = true;
            DateTime start = DateTime.Now;
            try
            {
                _log.WriteDebugCamera("---> LoginToCamera {0} user: {1}", cameraId.ToStringShort(), name);
                byte[] bytesName = Util.GetBytes(name);
                byte[] bytesPassword = Util.GetBytes(password);
                _wsProxy.loginCamera(_sessionID, cameraId, bytesName, bytesPassword);
                _log.WriteDebugCamera("<--- LoginToCamera {0}", cameraId.ToStringShort());
            }
            catch (Exception err)
            {
                cyvitixError = HandleServerExceptions(err, false);
                _log.WriteSystem("<--- *** Error in LoginToCamera {0}: {1}",
                    cameraId.ToStringShort(), cyvitixError.FullErrorDescription);
                rval = false;
            }
            finally
            {
                _log.WriteDebugCamera("LoginToCamera {0}. LoginToCamera took {1} msec",
                    cameraId.ToStringShort(), (int)(DateTime.Now - start).TotalMilliseconds);
                EventsHelper.Fire(EventLoginCameraCompleted, cameraId, cyvitixError);
            }
            return rval;
		} // LoginToCamera

		public void LogoffFromCamera(ServerViqID cameraId)
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteInfo("Logging off from camera {0}", cameraId.ToStringShort());
			try
			{
				_wsProxy.logoffCamera(_sessionID, cameraId);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
			}
		}

		/// <summary>
		/// Sends the same name and password bytes as `LoginToCamera` through `forceLoginCamera`,
		/// but fires no completion event.
		/// </summary>
		public bool ForceLoginToCamera(ServerViqID cameraId, string name, string password)
		{
			MiscUtils.CheckNotInGuiThread();
			try
			{
				_log.WriteSystem("---> ForceLoginToCamera {0}", cameraId.ToStringShort());
				byte[] bytesName = Util.GetBytes(name);
				byte[] bytesPassword = Util.GetBytes(password);
				_wsProxy.forceLoginCamera(_sessionID, cameraId, bytesName, bytesPassword);
				_log.WriteSystem("<--- ForceLoginToCamera");
			}
            catch (Exception err)
			{
				_log.WriteSystem("<--- *** Error in ForceLoginToCamera");
				HandleServerExceptions(err, true);
				return false;
			}
			return true;
		}

		public void CloseUserConnection(ServerViqID cameraId, string cameraSessionId)
		{
			MiscUtils.CheckNotInGuiThread();
			_log.WriteInfo(String.Format("Closing session {0} on camera {1}", cameraSessionId, cameraId.ToStringShort()));
			try
			{
				_wsProxy.closeUserConnection(_sessionID, cameraId, cameraSessionId);
			}
			catch (Exception err)
			{
				_log.WriteSystem("<--- *** Error in CloseUserConnection");
				HandleServerExceptions(err, false);
			}
		}

		/// <summary>
		/// Returns null on failure and sets `err` to the converted error. On success `err` stays
		/// null, because it is cleared first.
		/// </summary>
		public ServerCameraSessionCharacteristics[] GetAllCameraConnections(ServerViqID cameraId, out CyvitixError err)
		{
			MiscUtils.CheckNotInGuiThread();
			err = null;
			_log.WriteInfo("getting all connections for camera {0}", cameraId.ToStringShort());
			try
			{
				return _wsProxy.getAllLoggedInSessions(_sessionID, cameraId);
			}
			catch (Exception ex)
			{
				err = HandleServerExceptions(ex, false);
			}
			return null;
		}

		public void DiscoverCameras()
		{
			try
			{
				_wsProxy.discoverCameras(_sessionID);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
			}
		}

		public bool ResetOOI(ServerViqID ooiID)
		{
			try
			{
				_wsProxy.resetOoi(_sessionID, ooiID);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, false);
				return false;
			}
			return true;
		}

		public void SubscribeToEvents(List<int> flags)
		{

			try
			{
				// Copies the flag list to an array because the proxy takes `int[]`.
				int[] list = flags.ToArray();
				_log.WriteInfo("--> SubscribeToEvents");
				_wsProxy.subscribeToNotifications(_sessionID, list);
				_log.WriteInfo("<-- SubscribeToEvents");
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
			}
		}

		public String[] GetVideoFiles(ServerViqID cameraId, DateTime start, DateTime end, int quality)
		{
            MiscUtils.CheckNotInGuiThread();
			try
			{
				return _wsProxy.getVideoFiles(_sessionID, cameraId, start, end, quality);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, false);
				return null;
			}
		}

		public bool SendPeerToPeerMessage(ServerNotification notif)
		{
            MiscUtils.CheckNotInGuiThread();
			_log.WriteInfo(String.Format("--> SendPeerToPeerMessage from {0} to {1}", _sessionID, notif.sessionId));
			try
			{
				_wsProxy.sendNotification(_sessionID, notif);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, false);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns an empty string when the server has no filter, so callers never get null.
		/// Exceptions from this method and the three below are not caught here and reach the
		/// caller.
		/// </summary>
		public string GetAnalyticsFilter(UICamera camera)
		{
			string xml = _wsProxy.getAnalyticsFilter(_sessionID, camera.ID);
			if (xml == null)
				xml = "";
			return xml;
		}

		public void SetAnalyticsFilter(UICamera camera, string xml)
		{
			_wsProxy.setAnalyticsFilter(_sessionID, camera.ID, xml);
		}

		public void RestoreFactoryAnalyticsFilter(UICamera camera)
		{
			_wsProxy.restoreFactoryAnalyticsFilter(_sessionID, camera.ID);
		}

		public void ResetCalibration(UICamera camera)
		{
			_wsProxy.resetCalibration(_sessionID, camera.ID);
		}

		/// <summary>
		/// Returns null with no server call when no proxy has been set up. A null root from the
		/// server is turned into an exception so it goes through the same error handling.
		/// </summary>
		public UIDeviceGroup GetRootCameraGroup()
		{
			try
			{
                if (_wsProxy == null)
                    return null;
				ServerCameraGroup rootGroup = _wsProxy.getRootCameraGroup(_sessionID);
				if (rootGroup == null)
				{
					throw new CyvitixException("ErrServerUnknown");
				}
				UIDeviceGroup group = new UIDeviceGroup(rootGroup);
				group.IsRoot = true;
				return group;
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
			}
			return null;
		}

		public UICamera GetCamera(ServerViqID id)
		{
            MiscUtils.CheckNotInGuiThread();
			if (!_isLoggedIn)
			{
				_log.WriteSystem("GetCamera ignored, not logged into Server");
				return null;
			}

			// Foundation IDs are answered from `DataManager`'s local copy without a server call,
			// and return null if not found there.
			if (DataManager.GetInstance().IsIdOfFoundation(id))
			{
				UICamera foundCamera = DataManager.GetInstance().FindCamera(id);
				_log.WriteDebugCamera("GetCamera issued against foundation: id {0}, camera was {1} found",
					id.ToStringShort(), (foundCamera == null) ? "NOT" : "");
				return foundCamera;
			}
			try
			{
				ServerCamera serverCam = _wsProxy.getCamera(_sessionID, id);
				if (serverCam == null)
				{
					throw new CyvitixException("ErrServerUnknown");
				}
				return makeCamera(serverCam);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true, id.ToStringShort());
				return null;
			}
		}

		/// <summary>
		/// Calls the proxy's `GetVideoServerEssentials` instead of `getCamera`; like `GetCamera`, a
		/// null result is raised as an error before `makeCamera` runs.
		/// </summary>
		public UICamera GetVideoServerEssentials(ServerViqID id)
		{
			MiscUtils.CheckNotInGuiThread();
			if (!_isLoggedIn)
			{
				_log.WriteSystem("GetVideoServerEssentials ingnored, not logged in");
				return null;
			}
			try
			{
				_log.WriteDebugCamera("--> GetVideoServerEssentials {0}", id.ToStringShort());
				ServerCamera serverCam = _wsProxy.GetVideoServerEssentials(_sessionID, id);
				if (serverCam == null)
				{
					throw new CyvitixException("ErrServerUnknown");
				}
				return makeCamera(serverCam);
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true, id.ToStringShort());
				return null;
			}
		}

		/// <summary>
		/// Returns the server object without `makeCamera`. A null from the server is passed
		/// straight back instead of being treated as an error.
		/// </summary>
		public ServerCamera GetRawCamera(ServerViqID id)
		{
			MiscUtils.CheckNotInGuiThread();
			if (!_isLoggedIn)
			{
				_log.WriteSystem("GetRawCamera ignored, not logged in");
				return null;
			}
			try
			{
				ServerCamera serverCam = _wsProxy.getCamera(_sessionID, id);
				return serverCam;
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, false, id.ToStringShort());
				return null;
			}
		}

		public UICamera GetCameraLocal(ServerViqID id)
		{
			MiscUtils.CheckNotInGuiThread();
			if (!_isLoggedIn)
			{
				_log.WriteSystem("GetCameraLocal ignored, not logged into Server");
				return null;
			}

			if (DataManager.GetInstance().IsIdOfFoundation(id))
			{
				UICamera foundCamera = DataManager.GetInstance().FindCamera(id);
				_log.WriteDebugCamera("GetCameraLocal issued against foundation: id {0}, camera was {1} found",
					id.ToStringShort(), (foundCamera == null) ? "NOT" : "");
				return foundCamera;
			}
			try
			{
				_log.WriteDebugCamera("--> GetCameraLocal {0}", id.ToStringShort());
				ServerCamera serverCam = _wsProxy.getCameraLocal(_sessionID, id);
				// A null here is taken to mean the camera no longer exists on the server, so
				// deletion listeners are notified instead of an error being raised.
				if (serverCam == null)
				{
					_log.WriteWarning("GetCameraLocal for {0} returned null. Sending EventCameraDeleted", id);
					EventsHelper.Fire(EventCameraDeleted, id);
					return null;
				}

				// Logs disconnected cameras, except those whose failure is the reconnect limit.
				if (serverCam.state == ServerCameraState.DISCONNECTED && serverCam.failure != (int)CameraError.FAIL_REACHED_RECONNECT_LIMIT)
				{
					_log.WriteDebugCamera("GetCameraLocal found camera disconnected with failure: {0} - camera: {1} - {2}",
						serverCam.failure, serverCam.id.ToStringShort(), serverCam.data.name);
				}

				UICamera ret = makeCamera(serverCam);

				_log.WriteVerbose("<-- GetCameraLocal: id: {0}, name: {1}, state = {2}, rtsp: {3}, stream: {4}, audio out: {5}, alarm out: {6}, ptz: {7}", ret.ID.ToStringShort(), ret.Name, ret.StateText, ret.RtspPort, ret.StreamingProtocol, ret.HasAudioOutput, ret.HasAlarmOutput, ret.IsPtz);

				return ret;
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
				return null;
			}
		}

		public void MoveCamera(UICamera cam, UIDeviceGroup toGroup)
		{
			try
			{
				_log.WriteInfo("--> MoveCamera {0}", cam.Name);
				// The server returns the ID with a new version. Only the version is copied into
				// the existing ID object, so every holder of `cam.ID` sees the change.
				ServerViqID newID = _wsProxy.moveCamera(_sessionID, cam.ID, toGroup.ID);
				// the server returns a new object with an updated version
				cam.ID.SetVersion(newID.GetVersion());
				Logger.Assert(cam.ID == newID);
				_log.WriteInfo("<-- MoveCamera");
			}
			catch (Exception err)
			{
				HandleServerExceptions(err, true);
			}
		}

		public void DeleteCamera(UICamera camera)
		{
			// Channel IDs are collected before the delete call. After it succeeds, a deletion
			// event fires for each channel and then the camera. If the call throws, no events
			// fire.
			if (camera.ID != null && camera.ID.IsValid())
			{
				List<ServerViqID> orphanIDs = new List<ServerViqID>();
				orphanIDs.AddRange(camera.ChannelIDs);
				orphanIDs.Add(camera.ID);

				try
				{
					_log.WriteInfo("--> DeleteCamera {0}, {1}", camera.Name, camera.MacAddress);
					_wsProxy.deleteCamera(_sessionID, camera.ID);
					_log.WriteInfo("<-- DeleteCamera {0}, {1}", camera.Name, camera.MacAddress);

					foreach (ServerViqID id in orphanIDs)
					{
						EventsHelper.Fire(EventCameraDeleted, id);
					}
				}
				catch (Exception err)
				{
					HandleServerExceptions(err, true);
				}
			}
		}

		/// <summary>
		/// Fires a single deletion event for the given ID; unlike the overload above, no channel
		/// IDs are included.
		/// </summary>
		public void DeleteCamera(ServerViqID cameraId)
		{
			if (cameraId != null && cameraId.IsValid())
			{
				try
				{
					_log.WriteInfo("--> DeleteCamera {0}", cameraId.ToStringShort());
					_wsProxy.deleteCamera(_sessionID, cameraId);
					_log.WriteInfo("<-- DeleteCamera {0}", cameraId.ToStringShort());

					EventsHelper.Fire(EventCameraDeleted, cameraId);
				}
				catch (Exception err)
				{
					HandleServerExceptions(err, true);
				}
			}
		}
	} // class WebServiceWrapper
} // namespace
