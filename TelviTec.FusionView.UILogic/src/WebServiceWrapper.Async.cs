/*
 * Each public method here turns a blocking server call into a background operation. It captures
 * its result in a local that the worker thread writes, runs the call through doAsync, and reports
 * back by firing an event with the result, the caller's token and an error. doAsync records the
 * session id before starting and drops the completion if the session changed, so results from a
 * logged-off session never reach listeners. Exceptions become CyvitixError through
 * HandleServerExceptions. Manual alarm output requests are sequenced per camera and IO id, with a
 * request waiting until the earlier one completes. The enums mirror the server's notification
 * codes for the polling handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Test hooks the debug build sets; LandMine makes the next poll fail once.
    /// </summary>
    public static class DebugBag
    {
        public static bool LandMine;
    }

    /// <summary>
    /// The notification codes the polling handler reads, on the server's codes
    /// (ServerNotificationType, ServerNotificationObjectType); the client-only object types follow
    /// the server's last value.
    /// </summary>
    public partial class WebServiceWrapper
    {
        /// <summary>
        /// The members take the server's values, so casting between this enum and
        /// ServerNotificationType keeps the meaning.
        /// </summary>
        public enum NotificationType
        {
            NOTIF_ADD = ServerNotificationType.OBJECT_CREATED,
            NOTIF_UPDATE = ServerNotificationType.OBJECT_UPDATED,
            PEER_TO_PEER = ServerNotificationType.PTP_MESSAGE,
        }

        private enum NotificationObjectType
        {
            INVALID = ServerNotificationObjectType.UNDEFINED,
            INCIDENT = ServerNotificationObjectType.INCIDENT,
            CAMERA_GROUP = ServerNotificationObjectType.CAMERA_GROUP,
            USER = ServerNotificationObjectType.USER,
            USER_GROUP = ServerNotificationObjectType.USER_GROUP,
            SEARCH_FOR_INCIDENT = ServerNotificationObjectType.INCIDENT_SEARCH_STATUS,
            SEARCH_FOR_ALERT = ServerNotificationObjectType.VIDEO_SEARCH_STATUS,
            CAMERA_SESSION = ServerNotificationObjectType.CAMERA_STATE,
            RECORDING = ServerNotificationObjectType.RECORDING,
            ARCHIVER_CAMERA_HISTORY = ServerNotificationObjectType.ARCHIVER_CAMERA_HISTORY,
            ARCHIVER_STATUS = ServerNotificationObjectType.ARCHIVER_STATUS,
            /// <summary>
            /// SET is fixed at 100, and the members after it count up from there: USER_SUBSCRIPTION
            /// is 101 and OOI is 108.
            /// </summary>
            SET = 100,
            USER_SUBSCRIPTION,
            SNAPSHOT,
            ANALYTICS_FILTER,
            ANALYTICS_RESULT,
            CALIBRATION,
            SERVER_RULE,
            RECORDING_DELETED,
            OOI,
        }

        private enum NotificationEventType
        {
            EVENT_CREATED = ServerNotificationType.OBJECT_CREATED,
            EVENT_STATE_CHANGED = ServerNotificationType.OBJECT_UPDATED,
        }

        private GenericEventHandler<List<UIIncident>> _eventReceivedRecentIncidents;
        /// <summary>
        /// GetIncidentSearchResultsAsync fires this with the converted results, per-result errors,
        /// per-camera status, the count of results left and the call's error.
        /// </summary>
        private GenericEventHandler<List<UIIncidentSearchResult>, List<CyvitixError>, ServerCameraSearchStatus[], int, CyvitixError> _eventIncidentSearchResults;

        public event GenericEventHandler EventSubscriptionPinged;

        /// <summary>
        /// Runs work on a worker thread, unless the session ends meanwhile; done gets the error, or
        /// null.
        /// </summary>
        private void doAsync(string name, GenericEventHandler work, GenericEventHandler<CyvitixError> done)
        {
            // Captured before the thread starts and compared in the callback, to notice a logoff
            // or new login during the call.
            string tokenSessionId = SessionID;
            // The callback receives the exception thrown by work, or null when work finished.
            MiscUtils.DoThread(name, AsyncTimeoutMilliseconds, work, ex =>
            {
                // When the session changed, done is skipped entirely, so no completion event fires
                // for this request.
                if (tokenSessionId != SessionID)
                {
                    _log.WriteSystem("{0}: callback ignored, server was logged off during operation", name);
                    return;
                }
                CyvitixError error = null;
                if (ex != null)
                {
                    // Raw exceptions never reach done; they are turned into a CyvitixError first.
                    error = HandleServerExceptions(ex, false, name);
                }
                done(error);
            }, ThreadPriority.BelowNormal);
        }

        public void GetCameraAsync(ServerViqID cameraId, AsynchTransactionData token)
        {
            // Written by the worker and read by the completion; it stays null if the call throws,
            // so listeners get a null camera with the error.
            UICamera camera = null;
            doAsync("GetCameraAsync_" + cameraId.ToStringShort(), () => camera = GetCamera(cameraId),
                error => fireGetCameraCompletion(cameraId, camera, token, error));
        }

        public void GetVideoServerEssentialsAsync(ServerViqID cameraId, AsynchTransactionData token)
        {
            UICamera camera = null;
            doAsync("GetVideoServerEssentialsAsync_" + cameraId.ToStringShort(), () => camera = GetVideoServerEssentials(cameraId),
                error => fireGetCameraCompletion(cameraId, camera, token, error));
        }

        public void AddCameraAsync(ServerCameraConnection connectionInfo, AsynchTransactionData token)
        {
            UICamera camera = null;
            doAsync("AddCameraAsync_" + connectionInfo.address, () =>
            {
                // The new camera goes under the root group, or is sent with a null group while the
                // root group is not loaded.
                ServerViqID id = _wsProxy.addCamera(_sessionID, RootCameraGroup == null ? null : RootCameraGroup.ID, connectionInfo);
                // Reads the camera back by its new id, so the event carries the server's full
                // object.
                camera = GetCamera(id);
            }, error => EventsHelper.Fire(EventAddCamera, camera, token, error));
        }

        public void ImportCameraAsync(ImportCameraInfo info, ServerViqID groupId, List<string> channelNames)
        {
            UICamera camera = null;
            doAsync("ImportCameraAsync_" + info.CameraID.ToStringShort(), () =>
            {
                ServerCamera raw = info.CreateCamera().ConvertToRaw();
                ServerViqID id = _wsProxy.importCamera(_sessionID, groupId, raw);
                camera = GetCamera(id);
                if (camera != null && channelNames != null)
                {
                    // Names are applied by position and stop at the shorter list: with 4 names and
                    // 2 channels, only the first 2 are renamed.
                    for (int i = 0; i < channelNames.Count && i < camera.ChannelIDs.Count; i++)
                    {
                        UICamera channel = GetCamera(camera.ChannelIDs[i]);
                        // A missing channel or an empty name skips that position.
                        if (channel != null && !string.IsNullOrEmpty(channelNames[i]))
                        {
                            // If a rename throws, later channels are left unrenamed, and the event
                            // fires with the camera already set plus the error.
                            RenameChannel(channel, channelNames[i]);
                        }
                    }
                }
            }, error => EventsHelper.Fire(EventImportCameraCompleted, camera, info, error));
        }

        public void UpdateCameraConnectionAsync(UICamera camera, ServerCameraConnection connectionInfo, AsynchTransactionData token)
        {
            doAsync("UpdateCameraConnectionAsync_" + camera.ID.ToStringShort(), () => UpdateCameraConnection(camera, connectionInfo),
                error => EventsHelper.Fire(EventUpdateCameraConnectionCompleted, camera, token, error));
        }

        public void UpdateCameraAsync(UICamera camera, AsynchTransactionData token)
        {
            doAsync("UpdateCameraAsync_" + camera.ID.ToStringShort(), () => UpdateCamera(camera),
                error => EventsHelper.Fire(EventUpdateCamera, camera, token, error));
        }

        public void RenameChannelAsync(UICamera camera, string newName, AsynchTransactionData token)
        {
            // Both renames report through the same EventUpdateCamera as UpdateCameraAsync.
            doAsync("RenameChannelAsync_" + camera.ID.ToStringShort(), () => RenameChannel(camera, newName),
                error => EventsHelper.Fire(EventUpdateCamera, camera, token, error));
        }

        public void RenameVideoServerAsync(UICamera camera, string newName, AsynchTransactionData token)
        {
            doAsync("RenameVideoServerAsync_" + camera.ID.ToStringShort(), () => RenameVideoServer(camera, newName),
                error => EventsHelper.Fire(EventUpdateCamera, camera, token, error));
        }

        public void GetCameraRulesAsync(UICamera camera, object token)
        {
            List<UIRule> rules = null;
            doAsync("GetCameraRulesAsync_" + camera.ID.ToStringShort(), () => rules = GetCameraRules(camera.ID),
                error => fireGetCameraRulesCompletion(rules, token, error));
        }

        public void GetRuleAsync(ServerViqID ruleId, AsynchTransactionData token)
        {
            UIRule rule = null;
            doAsync("GetRuleAsync_" + ruleId.ToStringShort(), () => rule = GetRule(ruleId),
                error => EventsHelper.Fire(EventGetUIObject, (Object)rule, token, error));
        }

        public void UpdateRuleAsync(UIRule rule)
        {
            doAsync("UpdateRuleAsync_" + rule.Name, () => UpdateRule(rule),
                error => EventsHelper.Fire(EventUpdateRule, rule, error));
        }

        public void PtzGetPresetsAsync(ServerViqID cameraId)
        {
            ServerPtzPreset[] presets = null;
            doAsync("PtzGetPresetsAsync_" + cameraId.ToStringShort(), () => presets = _wsProxy.ptzGetPresets(_sessionID, cameraId),
                error => EventsHelper.Fire(EventPtzGetPresetsCompleted, cameraId, presets, error));
        }

        public void ReleaseStreamsAsync(ServerViqID cameraId, string[] urls)
        {
            // No event follows; a failure is handled only by HandleServerExceptions in doAsync.
            doAsync("ReleaseStreamsAsync_" + cameraId.ToStringShort(), () => ReleaseStreams(cameraId, urls), error => { });
        }

        public void ReconnectCameraAsync(UICamera camera)
        {
            doAsync("ReconnectCameraAsync_" + camera.ID.ToStringShort(), () => _wsProxy.reconnectCamera(_sessionID, camera.ID),
                error => EventsHelper.Fire(EventReconnectCamera, camera, error));
        }

        public void ActivateManualAlarmOutputAsync(ServerViqID cameraId, string ioid)
        {
            setManualAlarmOutputAsync(cameraId, ioid, REQUEST_PENDING);
        }

        public void DeactivateManualAlarmOutputAsync(ServerViqID cameraId, string ioid)
        {
            setManualAlarmOutputAsync(cameraId, ioid, REQUEST_CANCEL);
        }

        /// <summary>
        /// A request for an output still in flight is postponed (mayPostponeManualAlarmRequest)
        /// and sent once the current one completes. An output with an IO id is asked of the PSIA
        /// device directly; without one the server switches the camera's alarm output.
        /// </summary>
        private void setManualAlarmOutputAsync(ServerViqID cameraId, string ioid, int onOrOff)
        {
            if (mayPostponeManualAlarmRequest(makeAlarmStateKey(cameraId, ioid), onOrOff))
            {
                return;
            }
            // REQUEST_PENDING means switch on; any other value, here REQUEST_CANCEL, means switch
            // off.
            bool on = onOrOff == REQUEST_PENDING;
            bool isPsia = !string.IsNullOrEmpty(ioid);
            // The completion ignores the error and calls manualAlarmRequestCompleted, so a request
            // postponed for the same camera and IO id can go out next.
            doAsync((on ? "" : "De") + "ActivateManualAlarmOutputAsync_" + cameraId.ToStringShort(), () =>
            {
                // A PSIA output goes through PsiaProxy; otherwise the web service switches the
                // camera's output, in each case by the on flag.
                if (isPsia && on) PsiaProxy.Me.ActivateManualAlarmOutput(cameraId, ioid);
                else if (isPsia) PsiaProxy.Me.DeactivateManualAlarmOutput(cameraId, ioid);
                else if (on) _wsProxy.activateManualAlarmOutput(_sessionID, cameraId);
                else _wsProxy.deactivateManualAlarmOutput(_sessionID, cameraId);
            }, error => manualAlarmRequestCompleted(cameraId, ioid));
        }

        /// <summary>
        /// Reads the incident search results the server announced and hands them on.
        /// </summary>
        public void GetIncidentSearchResultsAsync()
        {
            ServerIncidentSearchStatus status = null;
            doAsync("GetIncidentSearchResultsAsync", () => status = GetIncidentSearchResults(), error =>
            {
                // A failed or empty read fires no event at all, unlike the video search, which
                // reports the nulls.
                if (status == null)
                {
                    return;
                }
                List<CyvitixError> errors;
                // Per-result errors are split out into errors, next to the converted results.
                List<UIIncidentSearchResult> results = convertIncidentSearchResults(status, out errors);
                EventsHelper.Fire(_eventIncidentSearchResults, results, errors, status.cameraSearchStatus, status.resultsLeft, error);
            });
        }

        public void GetVideoSearchResultsAsync()
        {
            ServerVideoSearchStatus status = null;
            doAsync("GetVideoSearchResultsAsync", () => status = _wsProxy.getVideoSearchResults(_sessionID), error =>
            {
                if (status == null)
                {
                    // The casts give the generic Fire call concrete types for the null arguments;
                    // resultsLeft is reported as 0.
                    EventsHelper.Fire(EventVideoSearchResults, (List<ServerVideoSearchResult>)null, (List<CyvitixError>)null, (ServerCameraSearchStatus[])null, 0, error);
                    return;
                }
                List<CyvitixError> errors;
                List<ServerVideoSearchResult> results = convertVideoSearchResults(status, out errors);
                EventsHelper.Fire(EventVideoSearchResults, results, errors, status.cameraSearchStatus, status.resultsLeft, error);
            });
        }

        private CyvitixError convertServerErrorToCyvitixError(ServerError error)
        {
            List<object> args = new List<object>();
            // A null argument list gives an error with an empty argument array.
            if (error.arguments != null)
            {
                foreach (ServerNamedValue arg in error.arguments)
                {
                    // Only the values are kept, in the server's order; their names are dropped.
                    args.Add(arg.value);
                }
            }
            CyvitixError result = new CyvitixError(error.errorID, args.ToArray());
            return result;
        }
    }
}
