/*
 * Declares completion events for camera email, notification-server, connection, login, logoff and
 * PTZ operations, hooks one proxy callback, and runs logoff and peer-to-peer sends off the
 * caller's thread. Session logoff clears the logged-in flag first. Then, if the server is
 * connected and a session id exists, it starts the proxy's asynchronous logoff and blanks the
 * session id. Camera logoff and peer messages run through MiscUtils.DoThread with a timeout and
 * below-normal priority.
 */
#region

using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Web.Services.Protocols;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

#endregion

namespace TelviTec.FusionView.UILogic
{
    public partial class WebServiceWrapper
    {
        #region Events

        public event GenericEventHandler<UIEmailRecipient, CyvitixError> EventDeleteCameraEmailRecipientCompleted;

        public event GenericEventHandler<CyvitixError> EventSendTestEmailMessageCompleted;

        // Camera Notification servers
        public event GenericEventHandler<ServerViqID, List<UINotificationServerConfig>, CyvitixError> EventGetCameraNotificationServersCompleted;
        public event GenericEventHandler<UINotificationServerConfig, CyvitixError>                   EventAddCameraNotificationServerCompleted; 
        public event GenericEventHandler<UINotificationServerConfig, CyvitixError>                   EventUpdateCameraNotificationServerCompleted; 
        public event GenericEventHandler<UINotificationServerConfig, CyvitixError>                   EventDeleteCameraNotificationServerCompleted; 
        public event GenericEventHandler<CyvitixError>                                               EventTestNotificationServerCompleted; 

        public event GenericEventHandler<UICamera, AsynchTransactionData, CyvitixError> EventUpdateCameraConnectionCompleted;
        public event GenericEventHandler<UICamera, ImportCameraInfo,      CyvitixError>  EventImportCameraCompleted;
        public event GenericEventHandler<ServerViqID, CyvitixError>                      EventLoginCameraCompleted;
        /// <summary>
        /// Fired by LogoffCameraAsync with the camera id and a null error on success, or the
        /// handled server error on failure.
        /// </summary>
        public event GenericEventHandler<ServerViqID, CyvitixError>                      EventLogoffFromCameraCompleted;
        public event GenericEventHandler<ServerViqID, ServerPtzPreset[], CyvitixError>   EventPtzGetPresetsCompleted;
        #endregion


        #region Subscribe to async

        /// <summary>
        /// Attaches only the archiver camera configuration handler; with a null proxy it logs
        /// through Logger.Fail and attaches nothing.
        /// </summary>
        private void subscribeToAsyncEvents()
        {
            if (_wsProxy != null)
            {
                _wsProxy.setArchiverCameraConfigurationCompleted += on_SetArchiverCameraConfigurationCompleted;
                return;
            }
            Logger.Fail("Web Service Proxy is null");
        }
        #endregion

        #region Logoff

        public void LogoffAsync()
        {
            if (!_isLoggedIn)
            {
                _log.WriteInfo("No need to Log off - was not logged in.");
                return;
            }
            // The flag is cleared before the connection check, so a later call returns early at
            // the first test even when no server logoff was sent.
            _isLoggedIn = false;

            if (!_serverConnected)
            {
                return;
            }

            _log.WriteInfo("--> LogoffAsync");
            try
            {
                // The begin call passes no callback or state, so the request's outcome is never
                // observed; the empty catch only absorbs exceptions thrown while starting it.
                if (_sessionID != null && _sessionID != string.Empty)
                {
                    _wsProxy.Beginlogoff(_sessionID, null, null);
                    // Blanking the session id makes pending camera logoff callbacks see a changed
                    // SessionID and drop their results.
                    setSessionId("");
                }
            }
            catch
            {
            }
        }


        public void LogoffCameraAsync(ServerViqID cameraId)
        {
            _log.WriteInfo("--> LogoffCameraAsync: {0}", cameraId);
            // The session id is captured at start so the callback can detect a logoff that
            // happened meanwhile; the worker lambda itself reads the _sessionID field when it
            // runs.
            var sessionId = SessionID;
            MiscUtils.DoThread("LogoffCamera" + cameraId.ToStringShort(), AsyncTimeoutMilliseconds,
                               () => _wsProxy.logoffCamera(_sessionID, cameraId),
                               ex =>
                               {
                                   // For example, if LogoffAsync runs during the call, SessionID
                                   // becomes empty, differs from the captured value, and no event
                                   // fires.
                                   if (sessionId != SessionID)
                                   {
                                       _log.WriteSystem("Callback ingnored, server was logged off during operation");
                                       return;
                                   }
                                   CyvitixError failureData = null;
                                   // A null exception means success: failureData stays null and
                                   // the event reports completion.
                                   if (ex != null) failureData = HandleServerExceptions(ex, false, cameraId.ToStringShort());
                                   _log.WriteSystem("<-- LogoffCameraAsync: {0} {1}", cameraId, failureData == null ? "completed" : "failed");
                                   EventsHelper.Fire(EventLogoffFromCameraCompleted, cameraId, failureData);
                               },
                               ThreadPriority.BelowNormal
                );
        }

        #endregion

        #region Peer to peer reccording notification

        public void SendPeerToPeerMessageAsync(ServerNotification notif)
        {
            // Both the log line and SendPeerToPeerMessage run on the worker thread, and the
            // callback ignores its exception, so send failures and timeouts surface nowhere.
            MiscUtils.DoThread("SendPeerToPeerMessage", AsyncTimeoutMilliseconds, 
                () =>
                    {
                        _log.WriteInfo(string.Format("--> SendPeerToPeerMessageAsync message {0} from {1} to {2}",
                            notif.objectType, _sessionID, notif.sessionId));
                        SendPeerToPeerMessage(notif);
                    },
                ex => // we don't need to report back to UI about this operation complete
                    {
                    },
                ThreadPriority.BelowNormal
            );
        }

        #endregion
    }
}
