/*
 * Routes camera, video-server and configuration requests to one of two back ends: the inherited
 * web-service client, reached through _liteServer, or a PsiaProxy built around this same object.
 * The choice comes from a process-wide table that records, per device key, whether a device has
 * been marked PSIA2, and devices missing from the table go to the lite back end. Marks are set by
 * getCamera, GetVideoServerEssentials and getCameraLocal when the lite server reports capability
 * bit 8192, or by calling MarkPsia2 directly. Until one of these has run for a device, every call
 * on it goes to the lite server. connect is where the proxy receives the lite session id, and
 * calls such as login, messages, moves and deletes always go to the lite server.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Web.Services.Protocols;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic {
    /// <summary>
    /// Routes each request either to the lite server (the parent FusionService) or to the PSIA proxy,
    /// depending on whether the target device is known to be PSIA2.
    /// </summary>
    public class UIProxy : FusionService {

        /// <summary>
        /// Capability bit tested by mustBePsia2. 8192 is bit 13, so a capabilities value of 8193
        /// has it set and a value of 4096 does not.
        /// </summary>
        const int PahoRealTimeMetadata = 8192;

        /// <summary>
        /// Set to this same object in the constructor. Because the field is typed FusionService and
        /// the methods below are not declared override, calls through it bind to the inherited
        /// FusionService members rather than to the same-named routing methods here. That binding
        /// is what keeps each routing method from calling itself.
        /// </summary>
        FusionService _liteServer;
        /// <summary>
        /// Target for every request whose device is marked PSIA2. It is created in the constructor
        /// with this object passed in.
        /// </summary>
        PsiaProxy _psiaProxy;

        /// <summary>
        /// Field initializers run before the constructor body, so the catch block below can already
        /// log through this logger.
        /// </summary>
        Logger _log = Logger.GetInstance();

        /// <summary>
        /// Remembers, per device, whether it has been marked as PSIA2.
        /// </summary>
        static Dictionary<string, bool> _isPsia2 = new Dictionary<string, bool>();

        /// <summary>
        /// Constructor required by WSD model.  Caught only in order to display MessageBox and post debug message.
        /// </summary>
        public UIProxy(string url, string userName, string password, int timeout) {

            // Any exception while wiring the two back ends is logged, shown in a message box and
            // followed by MiscUtils.ThrowStopEvent, instead of being rethrown from here.
            try {

                // The lite path is the inherited client itself, so no second connection object is
                // created for it.
                _liteServer = this;

                // The proxy receives this instance, so both back ends are built on the same object
                // and its Url and Timeout settings.
                _psiaProxy = new PsiaProxy(this);

                // A url is applied only when it is non-null and longer than six characters. A null
                // or shorter value leaves the inherited Url unchanged.
                if ((null != url) && (6 < url.Length)) {
                    _liteServer.Url = url;
                }

                // A zero or negative timeout keeps the inherited Timeout. A positive value is
                // multiplied by 1000, so 30 becomes 30000.
                if (0 < timeout) {
                    _liteServer.Timeout = timeout * 1000;
                }

            } catch (Exception e) {

                // The log receives the full exception text including its stack trace, while the
                // message box shows only e.Message.
                _log.WriteError(e.ToString());
                MessageBox.Show("ErrWebService", e.Message);
                _log.WriteError("Shutting down...");
                MiscUtils.ThrowStopEvent();
            }
        }

        /// <summary>
        /// Marks the device as psia2 or not. Once a device has been marked psia2, it stays marked.
        /// </summary>
        /// <param name="deviceId">The camera or vs server to mark</param>
        /// <param name="indeed">Boolean as to whether it is psia2</param>
        public static void MarkPsia2(ServerViqID deviceId, bool indeed) {

            // Entries are keyed by the short string form of the id, so two ids with the same short
            // form share one entry.
            string key = deviceId.ToStringShort();

            lock (_isPsia2) {

                // OR-ing with the current entry makes the mark sticky: marking true and then false
                // stores false | true, which is true. The nested IsPsia2 call takes the same lock
                // again, which Monitor permits on the thread that already holds it.
                indeed |= UIProxy.IsPsia2(deviceId);

                // Indexer assignment adds the key or overwrites its entry, so marking the same
                // device twice does not throw.
                _isPsia2[key] = indeed;
            }
        }

        /// <summary>
        /// Used by the main frame to determine whether we can discsuss Paho etc w/ the device (or vsServer)
        /// </summary>
        /// <param name="deviceId">The camera or vs server to check</param>
        /// <returns>Boolean as to whether it is psia2</returns>
        public static bool IsPsia2(ServerViqID deviceId) {

            string key = deviceId.ToStringShort();

            var isPsia = false;

            lock (_isPsia2) {

                // An unknown key reads as false, which is the same answer as a device explicitly
                // marked not PSIA2. IsPsia2Known is what tells these two cases apart.
                if (_isPsia2.ContainsKey(key))
                    isPsia = _isPsia2[key];
            }

            return isPsia;
        }

        /// <summary>
        /// Reports only whether the key has an entry, whatever value that entry holds. isLiteCamera
        /// relies on this so that unmarked devices default to the lite path.
        /// </summary>
        public bool IsPsia2Known(ServerViqID deviceId) {

            string key = deviceId.ToStringShort();

            var isPsia = false;

            lock (_isPsia2) {

                if (_isPsia2.ContainsKey(key))
                    isPsia = true;

            }

            return isPsia;
        }



        /// <summary>
        /// Renames go straight to the PSIA proxy, with no lite or PSIA2 routing check.
        /// </summary>
        public void RenameChannel(UICamera camera, string newName) {

            _psiaProxy.RenameChannel(camera, newName);
        }


        /// <summary>
        /// Like RenameChannel, this is passed to the proxy whatever mark the device carries.
        /// </summary>
        public void RenameVideoServer(UICamera camera, string newName) {

            _psiaProxy.RenameVideoServer(camera, newName);
        }


        /// <summary>
        /// Routing is decided on the incident id itself. isLiteCamera reduces it to its device key
        /// before looking it up.
        /// </summary>
        public void acknowledgeIncident(string sessionId, ServerViqID incidentId, string text, bool isFalseAlarm) {

            if (isLiteCamera(incidentId)) {
                _liteServer.acknowledgeIncident(sessionId, incidentId, text, isFalseAlarm);
            } else {
                _psiaProxy.acknowledgeIncident(sessionId, incidentId, text, isFalseAlarm);
            }
        }

        public void acknowledgeIncidents(string sessionId, ServerViqID[] incidentIds, string text, bool isFalseAlarm) {

            // The array is copied element by element into a list. A null array throws at Length
            // before anything is sent.
            List<ServerViqID> tmp = new List<ServerViqID>();

            for (int i = 0; i < incidentIds.Length; i++) {
                tmp.Add(incidentIds[i]);
            }
            // An empty array sends nothing to either back end.
            if (0 < tmp.Count) {

                incidentIds = tmp.ToArray();

                // The whole batch follows the classification of the first id, so every incident in
                // the array goes to the back end chosen for incidentIds[0].
                if (isLiteCamera(incidentIds[0])) {
                    _liteServer.acknowledgeIncidents(sessionId, incidentIds, text, isFalseAlarm);
                } else {
                    _psiaProxy.acknowledgeIncidents(sessionId, incidentIds, text, isFalseAlarm);
                }

            }
        }

        /// <summary>
        /// Like the other add methods, this routes on the owning camera id and returns the new id
        /// that the chosen back end reports.
        /// </summary>
        public ServerViqID addLoi(string sessionId, ServerViqID cameraId, ServerLoiData data) {

            ServerViqID id = null;

            if (isLiteCamera(cameraId)) {
                id = _liteServer.addLoi(sessionId, cameraId, data);
            } else {
                id = _psiaProxy.addLoi(sessionId, cameraId, data);
            }

            return id;
        }

        public ServerViqID addNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data) {

            ServerViqID id = null;

            if (isLiteCamera(cameraId)) {
                id = _liteServer.addNotificationServer(sessionId, cameraId, data);
            } else {
                id = _psiaProxy.addNotificationServer(sessionId, cameraId, data);
            }

            return id;
        }

        public ServerViqID addRecipient(string sessionId, ServerViqID cameraId, ServerRecipientData data) {

            ServerViqID id = null;

            if (isLiteCamera(cameraId)) {
                id = _liteServer.addRecipient(sessionId, cameraId, data);
            } else {
                id = _psiaProxy.addRecipient(sessionId, cameraId, data);
            }

            return id;
        }

        public ServerViqID addRoi(string sessionId, ServerViqID cameraId, ServerRoiData data) {

            ServerViqID id = null;

            if (isLiteCamera(cameraId)) {
                id = _liteServer.addRoi(sessionId, cameraId, data);
            } else {
                id = _psiaProxy.addRoi(sessionId, cameraId, data);
            }

            return id;
        }

        public ServerViqID addRule(string sessionId, ServerViqID cameraId, RawRule rawRule) {

            ServerViqID id = null;

            // The lite server receives the data of the ServerRule built by
            // RawRule.CreateServerRule, while the PSIA proxy receives the RawRule unchanged.
            if (isLiteCamera(cameraId)) {
                id = _liteServer.addRule(sessionId, cameraId, rawRule.CreateServerRule().data);
            } else {
                id = _psiaProxy.addRule(sessionId, cameraId, rawRule);
            }

            return id;
        }

        public ServerViqID addSchedule(string sessionId, ServerViqID cameraId, ServerSchedule data) {

            ServerViqID id = null;

            if (isLiteCamera(cameraId)) {
                id = _liteServer.addSchedule(sessionId, cameraId, data);
            } else {
                id = _psiaProxy.addSchedule(sessionId, cameraId, data);
            }

            return id;
        }

        public ServerViqID addUser(string sessionId, ServerViqID groupId, ServerUserData userData) {

            ServerViqID id = null;

            // A user is routed on the id of the group it is added to, not on a camera id.
            if (isLiteCamera(groupId)) {
                id = _liteServer.addUser(sessionId, groupId, userData);
            } else {
                id = _psiaProxy.addUser(sessionId, groupId, userData);
            }

            return id;
        }

        public ServerViqID changeUserPassword(string sessionId, ServerViqID userId, ServerViqID groupId, ServerUserData userData, string oldPassword) {

            // Only the PSIA proxy takes groupId, and the lite call drops it. The id returned by
            // the back end replaces userId for the caller.
            if (isLiteCamera(userId)) {
                userId = _liteServer.changeUserPassword(sessionId, userId, userData, oldPassword);
            } else {
                userId = _psiaProxy.changeUserPassword(sessionId, userId, groupId, userData, oldPassword);
            }

            return userId;
        }


        public void closeUserConnection(string sessionId, ServerViqID cameraId, string cameraSessionId) {

            // We trim because of the bug where Fusion/Paho connections are only to the video server.

            if (!isLiteCamera(cameraId)) {
                // For a PSIA2 device the id is cut back to device level before the lite server is
                // called. channelId is cleared on what Clone returns, not on the argument.
                cameraId = cameraId.Clone();
                cameraId.channelId = null;
            }
            // but we always go the Lite server if that is all we have
            _liteServer.closeUserConnection(sessionId, cameraId, cameraSessionId);
        }

        public ServerSessionInfo connect(ClientInfo clientInfo) {

            ServerSessionInfo info = null;


            // The lite server alone opens the session, and no PSIA call is made here.
            info = _liteServer.connect(null);

            // On a non-null reply the lite session id is handed to the PSIA proxy. This is the
            // only place in this class that assigns LiteSessionId, and a null reply is returned
            // without touching the proxy.
            if (null != info) {
                _psiaProxy.LiteSessionId = info.sessionId;
            }

            return info;
        }

        public void deleteLoi(string sessionId, ServerViqID loiId) {

            // Delete calls route on the id of the object being removed. isLiteCamera clears its
            // object and channel parts, so the decision is made per device.
            if (isLiteCamera(loiId)) {
                _liteServer.deleteLoi(sessionId, loiId);
            } else {
                _psiaProxy.deleteLoi(sessionId, loiId);
            }
        }

        public void deleteNotificationServer(string sessionId, ServerViqID notfServerId, string uri) {

            // The uri is used only by the PSIA proxy, while the lite server deletes by id alone.
            if (isLiteCamera(notfServerId)) {
                _liteServer.deleteNotificationServer(sessionId, notfServerId);
            } else {
                _psiaProxy.deleteNotificationServer(sessionId, notfServerId, uri);
            }
        }

        public void deleteRecipient(string sessionId, ServerViqID recipientId) {

            if (isLiteCamera(recipientId)) {
                _liteServer.deleteRecipient(sessionId, recipientId);
            } else {
                _psiaProxy.deleteRecipient(sessionId, recipientId);
            }
        }

        public void deleteRoi(string sessionId, ServerViqID roiId) {

            if (isLiteCamera(roiId)) {
                _liteServer.deleteRoi(sessionId, roiId);
            } else {
                _psiaProxy.deleteRoi(sessionId, roiId);
            }
        }

        public void deleteRule(string sessionId, ServerViqID ruleId) {

            if (isLiteCamera(ruleId)) {
                _liteServer.deleteRule(sessionId, ruleId);
            } else {
                _psiaProxy.deleteRule(sessionId, ruleId);
            }
        }

        public void deleteSchedule(string sessionId, ServerViqID scheduleId) {

            if (isLiteCamera(scheduleId)) {
                _liteServer.deleteSchedule(sessionId, scheduleId);
            } else {
                _psiaProxy.deleteSchedule(sessionId, scheduleId);
            }
        }

        public void deleteUser(string sessionId, ServerViqID userId) {

            if (isLiteCamera(userId)) {
                _liteServer.deleteUser(sessionId, userId);
            } else {
                _psiaProxy.deleteUser(sessionId, userId);
            }
        }

        public ServerIncident[] getActiveCameraIncidents(string sessionId, ServerViqID cameraId) {

            // Active incidents always come from the lite server, whether or not the device is
            // marked PSIA2.
            ServerIncident[] incidents = _liteServer.getActiveCameraIncidents(sessionId, cameraId);

            return incidents;
        }

        public ServerUser[] getAllCameraUsers(string sessionId, ServerViqID cameraId) {

            ServerUser[] users = null;

            if (isLiteCamera(cameraId)) {
                users = _liteServer.getAllCameraUsers(sessionId, cameraId);
            } else {
                users = _psiaProxy.getAllCameraUsers(sessionId, cameraId);
            }

            return users;
        }

        public ServerCameraSessionCharacteristics[] getAllLoggedInSessions(string sessionId, ServerViqID cameraId) {

            ServerCameraSessionCharacteristics[] sessions = null;

            // We proactive, trim because of the bug ... destine to pay for this hack because this 
            // is a bug for us and we must also remember to trim in other cases. :(. :(
            if (!isLiteCamera(cameraId)) {
                // Lite devices keep their channel, while PSIA2 ids are trimmed on the clone so the
                // caller's id stays as passed.
                cameraId = cameraId.Clone();
                cameraId.channelId = null;
            }

            // but we always go the Lite server if that is all we have
            sessions = _liteServer.getAllLoggedInSessions(sessionId, cameraId);
            return sessions;
        }

        public ServerNotificationServerConfiguration[] getAllNotificationServers(string sessionId, ServerViqID cameraId) {

            ServerNotificationServerConfiguration[] notifServers = null;

            if (isLiteCamera(cameraId)) {

                notifServers = _liteServer.getAllNotificationServers(sessionId, cameraId);

            } else {
                notifServers = _psiaProxy.getAllNotificationServers(sessionId, cameraId);
            }

            return notifServers;
        }

        public ServerRecipient[] getAllRecipients(string sessionId, ServerViqID cameraId) {

            ServerRecipient[] recipients = null;

            if (isLiteCamera(cameraId)) {
                recipients = _liteServer.getAllRecipients(sessionId, cameraId);
            } else {
                recipients = _psiaProxy.getAllRecipients(sessionId, cameraId);
            }

            return recipients;
        }

        public ServerSchedule[] getAllSchedules(string sessionId, ServerViqID cameraId) {

            ServerSchedule[] schedules = null;

            if (isLiteCamera(cameraId)) {

                schedules = _liteServer.getAllSchedules(sessionId, cameraId);
            } else {
                schedules = _psiaProxy.getAllSchedules(sessionId, cameraId);
            }

            return schedules;
        }

        public ServerCamera getCamera(string sessionId, ServerViqID cameraId) {

            _log.WriteSysDebug("getCamera: {0}", cameraId.ToStringShort());

            ServerCamera camera = null;

            // The lite server is always asked with the channel removed. clean modifies the clone,
            // not the caller's cameraId.
            cameraId = clean(cameraId);

            // this honestly gets serious all around if you are mixing stream and non-stream id
            // but we do not do that anywhere (without channel at all that is required in PSIA2), we may need to fix this
            camera = _liteServer.getCamera(sessionId, cameraId);

            // camera is dereferenced here and in mustBePsia2, so a null reply from the lite
            // server returns null first.
            if (null == camera) {
                return null;
            }

            if (null != camera.chassisId) {
                _log.WriteInfo("G E T   C A M E R A : chassis: {0}, ID: {1}", camera.chassisId, camera.id.ToStringShort());
            }

            // A device already marked PSIA2 takes this branch on every call. An unmarked or
            // lite-marked device takes it only when the reply has bit 8192 set. For example,
            // capabilities of 8200 give 8200 & 8192 = 8192, so the device is marked and the proxy
            // is asked for its video server.
            if ((!isLiteCamera(cameraId)) || (mustBePsia2(camera))) {

                MarkPsia2(cameraId, true);

                if (null != camera) {
                    _log.WriteSysDebug("getCamera: {0} came back.  Its name is '{1}'", cameraId.ToStringShort(), camera.data.name);
                }

                // If the proxy returns no video server, execution falls through to return the lite
                // reply, but the PSIA2 mark set above remains.
                ServerCamera videoServer = _psiaProxy.GetVideoServer(camera, true);

                if (null != videoServer) {
                    return videoServer;
                }
            }

            // Reached for lite devices and whenever the proxy produced no video server.
            return camera;
        }

        /// <summary>
        /// We bully through to the video server. In the process of bullying through, we click the "mark as psia2" button
        /// </summary>
        public ServerCamera GetVideoServerEssentials(string sessionId, ServerViqID cameraId) {

            ServerCamera camera = null;

            cameraId = clean(cameraId);

            // Same lite lookup as getCamera, with the channel-less id from clean.
            camera = _liteServer.getCamera(sessionId, cameraId);

            if (null == camera) {
                return null;
            }

            // Same test as getCamera. Here, however, a lite device, or a PSIA2 device whose video
            // server comes back null, yields null rather than the lite camera.
            if ((!isLiteCamera(cameraId)) || (mustBePsia2(camera))) {

                MarkPsia2(cameraId, true);

                // Uses GetVideoServerWithNoSois instead of the GetVideoServer(camera, true) call
                // made by getCamera.
                var videoServer = _psiaProxy.GetVideoServerWithNoSois(camera);

                if (null != videoServer) {
                    return videoServer;
                }
            }

            return null;
        }



        public string getCameraFirmwareUpgradeURL(string sessionId, ServerViqID cameraId) {

            string url = null;

            // Firmware upgrade URLs are available only on the lite path. For a PSIA2 device the
            // call is reported through Logger.Fail, and if that returns, null comes back.
            if (isLiteCamera(cameraId)) {
                url = _liteServer.getCameraFirmwareUpgradeURL(sessionId, cameraId);

            } else {
                Logger.Fail("getCameraFirmwareUpgradeURL called on Video Server");
            }

            return url;
        }

        public RawRule[] getCameraRules(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {

                ServerRule[] rawRules = _liteServer.getCameraRules(sessionId, cameraId);

                // A null rule list passes through as null.
                if (null == rawRules) {
                    return null;
                }

                // Each ServerRule is wrapped one to one, so three server rules become a
                // three-element RawRule array and an empty array stays empty.
                RawRule[] rules = new RawRule[rawRules.Length];

                for (int index = 0; index < rawRules.Length; ++index) {
                    rules[index] = new RawRule(rawRules[index]);
                }

                return rules;
            } else {
                return _psiaProxy.getCameraRules(sessionId, cameraId);
            }
        }

        public ServerTypedNamedValue[] getCameraSettings(string sessionId, ServerViqID cameraId, string[] names) {

            ServerTypedNamedValue[] settings = null;

            // As with the firmware URL, only the lite path returns settings. A PSIA2 device gets
            // Logger.Fail and null.
            if (isLiteCamera(cameraId)) {
                settings = _liteServer.getCameraSettings(sessionId, cameraId, names);
            } else {
                Logger.Fail("getCameraSettings called for Video Server directly");
            }

            return settings;
        }


        public ServerUserGroup[] getCameraUserGroups(string sessionId, ServerViqID cameraId) {

            ServerUserGroup[] userGroups = null;

            if (isLiteCamera(cameraId)) {
                userGroups = _liteServer.getCameraUserGroups(sessionId, cameraId);
            } else {
                userGroups = _psiaProxy.getCameraUserGroups(sessionId, cameraId);
            }

            return userGroups;
        }

        public ServerUser getCurrentCameraUser(string sessionId, ServerViqID cameraId) {

            ServerUser user = null;

            if (isLiteCamera(cameraId)) {
                user = _liteServer.getCurrentCameraUser(sessionId, cameraId);
            } else {
                user = _psiaProxy.getCurrentCameraUser(sessionId, cameraId);
            }

            return user;
        }

        public long getCurrentCameraUserRights(string sessionId, ServerViqID cameraId) {

            long rights = 0;

            if (isLiteCamera(cameraId)) {
                rights = _liteServer.getCurrentCameraUserRights(sessionId, cameraId);
            } else {

                rights = _psiaProxy.getCurrentCameraUserRights(sessionId, cameraId);
            }

            return rights;
        }

        public ServerLoi getLoi(string sessionId, ServerViqID loiId) {

            ServerLoi loi = null;

            if (isLiteCamera(loiId)) {
                loi = _liteServer.getLoi(sessionId, loiId);
            } else {
                loi = _psiaProxy.getLoi(sessionId, loiId);
            }

            return loi;
        }

        public ServerMessage getMessage(string sessionId, ServerViqID cameraId, int messageType) {

            ServerMessage message = null;

            // Messages are always read from the lite server with no routing check. removeMessage
            // below follows the same rule.
            message = _liteServer.getMessage(sessionId, cameraId, messageType);

            return message;
        }

        public DateTime getOldestAvailableVideoTime(string sessionId, ServerViqID cameraId, DateTime start, DateTime end) {

            DateTime oldestTime = DateTime.MinValue;

            // The oldest available video time is always taken from the lite server. The MinValue
            // start is replaced by its answer.
            oldestTime = _liteServer.getOldestAvailableVideoTime(sessionId, cameraId, start, end);

            return oldestTime;
        }

        public ServerRoi getRoi(string sessionId, ServerViqID roiId) {

            ServerRoi roi = null;

            if (isLiteCamera(roiId)) {
                roi = _liteServer.getRoi(sessionId, roiId);
            } else {
                roi = _psiaProxy.getRoi(sessionId, roiId);
            }

            return roi;
        }

        public RawRule getRule(string sessionId, ServerViqID ruleId) {

            if (isLiteCamera(ruleId)) {

                // The lite reply is wrapped in a RawRule, and a null reply passes through as null.
                // The PSIA proxy already returns a RawRule.
                ServerRule rawRule = _liteServer.getRule(sessionId, ruleId);
                if (null == rawRule) {
                    return null;
                }
                return new RawRule(rawRule);
            } else {
                return _psiaProxy.getRule(sessionId, ruleId);
            }
        }

        public ServerUser getUser(string sessionId, ServerViqID userId) {

            ServerUser user = null;

            if (isLiteCamera(userId)) {
                user = _liteServer.getUser(sessionId, userId);
            } else {
                user = _psiaProxy.getUser(sessionId, userId);
            }

            return user;
        }

        public ServerUserGroup getUserGroup(string sessionId, ServerViqID groupId) {

            ServerUserGroup group = null;

            if (isLiteCamera(groupId)) {

                group = _liteServer.getUserGroup(sessionId, groupId);
            } else {
                group = _psiaProxy.getUserGroup(sessionId, groupId);
            }

            return group;
        }

        public string[] getVideoFiles(string sessionId, ServerViqID cameraId, DateTime start, DateTime end, int videoType) {

            string[] urls = null;

            if (isLiteCamera(cameraId)) {
                urls = _liteServer.getVideoFiles(sessionId, cameraId, start, end, videoType);
            } else {
                urls = _psiaProxy.getVideoFiles(sessionId, cameraId, start, end, videoType);
            }

            return urls;
        }

        public void forceLoginCamera(string sessionId, ServerViqID cameraId, byte[] loginName, byte[] password) {

            // Applies the same device-level trimming as closeUserConnection before the lite call.
            if (!isLiteCamera(cameraId)) {
                cameraId = cameraId.Clone();
                cameraId.channelId = null;
            }
            // but we always go the Lite server if that is all we have
            _liteServer.forceLoginCamera(sessionId, cameraId, loginName, password);
        }

        public void loginCamera(string sessionId, ServerViqID cameraId, byte[] loginName, byte[] password) {

            // Unlike forceLoginCamera, login and logoff send the id to the lite server unchanged.
            _liteServer.loginCamera(sessionId, cameraId, loginName, password);
        }

        public void logoffCamera(string sessionId, ServerViqID cameraId) {

            _liteServer.logoffCamera(sessionId, cameraId);
        }

        public void ptzClearPreset(string sessionId, ServerViqID cameraId, int preset) {

            // PTZ commands route per device, and each proxy call receives the same arguments as
            // its lite counterpart.
            if (isLiteCamera(cameraId)) {
                _liteServer.ptzClearPreset(sessionId, cameraId, preset);
            } else {
                _psiaProxy.ptzClearPreset(sessionId, cameraId, preset);
            }
        }

        public void ptzFocus(string sessionId, ServerViqID cameraId, bool near) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzFocus(sessionId, cameraId, near);
            } else {
                _psiaProxy.ptzFocus(sessionId, cameraId, near);
            }
        }

        public ServerPtzPreset[] ptzGetPresets(string sessionId, ServerViqID cameraId) {

            ServerPtzPreset[] presets = null;

            if (isLiteCamera(cameraId)) {
                presets = _liteServer.ptzGetPresets(sessionId, cameraId);
            } else {
                presets = _psiaProxy.ptzGetPresets(sessionId, cameraId);
            }

            return presets;
        }

        public void ptzGoToPreset(string sessionId, ServerViqID cameraId, int preset) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzGoToPreset(sessionId, cameraId, preset);
            } else {
                _psiaProxy.ptzGoToPreset(sessionId, cameraId, preset);
            }
        }

        public void ptzMove(string sessionId, ServerViqID cameraId, int horzSpeed, int vertSpeed) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzMove(sessionId, cameraId, horzSpeed, vertSpeed);
            } else {
                _psiaProxy.ptzMove(sessionId, cameraId, horzSpeed, vertSpeed);
            }
        }

        public void ptzSetIrisOpen(string sessionId, ServerViqID cameraId, bool open) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzSetIrisOpen(sessionId, cameraId, open);
            } else {
                _psiaProxy.ptzSetIrisOpen(sessionId, cameraId, open);
            }
        }

        public void ptzSetPreset(string sessionId, ServerViqID cameraId, int preset) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzSetPreset(sessionId, cameraId, preset);
            } else {
                _psiaProxy.ptzSetPreset(sessionId, cameraId, preset);
            }
        }

        public void ptzStop(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzStop(sessionId, cameraId);
            } else {
                _psiaProxy.ptzStop(sessionId, cameraId);
            }
        }

        public void ptzStopFocus(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {
                // The lite server has no separate focus stop, so we send a general Stop
                _liteServer.ptzStop(sessionId, cameraId);
            } else {

                _psiaProxy.ptzStopFocus(sessionId, cameraId);
            }
        }

        public void ptzStopIris(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {
                // The lite server has no separate iris stop, so we send a general Stop
                _liteServer.ptzStop(sessionId, cameraId);
            } else {

                _psiaProxy.ptzStopIris(sessionId, cameraId);
            }
        }

        public void ptzUpdatePreset(string sessionId, ServerViqID cameraId, ServerPtzPreset preset) {

            if (isLiteCamera(cameraId)) {

                _liteServer.ptzUpdatePreset(sessionId, cameraId, preset);
            } else {
                _psiaProxy.ptzUpdatePreset(sessionId, cameraId, preset);
            }
        }

        public void ptzZoom(string sessionId, ServerViqID cameraId, bool wide) {

            if (isLiteCamera(cameraId)) {
                _liteServer.ptzZoom(sessionId, cameraId, wide);
            } else {
                _psiaProxy.ptzZoom(sessionId, cameraId, wide);
            }
        }
        public void rebootCamera(string sessionId, ServerViqID cameraId) {

            // Reboot is lite-only. For a PSIA2 device the call is reported through Logger.Fail,
            // and neither back end is called here.
            if (isLiteCamera(cameraId)) {
                _liteServer.rebootCamera(sessionId, cameraId);
            } else {
                Logger.Fail("rebootCamera called on Video Server");
            }
        }

        public void removeMessage(string sessionId, ServerViqID cameraId, int messageType) {

            // Always sent to the lite server, matching getMessage.
            _liteServer.removeMessage(sessionId, cameraId, messageType);
        }

        public void resetOoi(string sessionId, ServerViqID ooiId) {

            if (isLiteCamera(ooiId)) {
                _liteServer.resetOoi(sessionId, ooiId);
            } else {
                _psiaProxy.resetOoi(sessionId, ooiId);
            }
        }

        public void restoreFactoryCameraImagerSettings(string sessionId, ServerViqID cameraId) {

            // Only imager settings are lite-only. restoreFactoryCameraSettings below also has a
            // PSIA path.
            if (isLiteCamera(cameraId)) {
                _liteServer.restoreFactoryCameraImagerSettings(sessionId, cameraId);
            } else {
                Logger.Fail("restoreFactoryCameraImagerSettings called on Video Server");
            }
        }

        public void restoreFactoryCameraSettings(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {
                _liteServer.restoreFactoryCameraSettings(sessionId, cameraId);
            } else {
                _psiaProxy.restoreFactoryCameraSettings(sessionId, cameraId);
            }
        }

        public void saveCameraImagerSettings(string sessionId, ServerViqID cameraId) {

            // Both save calls are lite-only, and for PSIA2 devices they only report through
            // Logger.Fail.
            if (isLiteCamera(cameraId)) {
                _liteServer.saveCameraImagerSettings(sessionId, cameraId);
            } else {
                Logger.Fail("saveCameraImagerSettings called on Video Server");
            }
        }

        public void saveCameraSettings(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {
                _liteServer.saveCameraSettings(sessionId, cameraId);
            } else {
                Logger.Fail("saveCameraSettings called on Video Server");
            }
        }

        public void sendTestMessage(string sessionId, ServerViqID cameraId, ServerRecipientData data, ServerViqID recipientId) {

            // recipientId reaches only the PSIA proxy, while the lite server tests from the
            // recipient data alone.
            if (isLiteCamera(cameraId)) {
                _liteServer.sendTestMessage(sessionId, cameraId, data);
            } else {
                _psiaProxy.sendTestMessage(sessionId, cameraId, data, recipientId);
            }
        }

        public void setCameraFocus(string sessionId, ServerViqID cameraId, int focus) {

            // Focus, settings and zoom writes are lite-only in the same way as the save calls.
            if (isLiteCamera(cameraId)) {
                _liteServer.setCameraFocus(sessionId, cameraId, focus);
            } else {
                Logger.Fail("setCameraFocus called on Video Server");
            }
        }

        public void setCameraSettings(string sessionId, ServerViqID cameraId, ServerTypedNamedValue[] values) {

            if (isLiteCamera(cameraId)) {
                _liteServer.setCameraSettings(sessionId, cameraId, values);
            } else {
                Logger.Fail("setCameraSettings called on Video Server");
            }
        }

        public void setCameraZoom(string sessionId, ServerViqID cameraId, int zoom) {

            if (isLiteCamera(cameraId)) {
                _liteServer.setCameraZoom(sessionId, cameraId, zoom);
            } else {
                Logger.Fail("setCameraZoom called on Video Server");
            }
        }

        public ServerViqID updateLoi(string sessionId, ServerViqID loiId, ServerLoiData data) {

            // The update methods return the id reported by the chosen back end, which replaces the
            // id that was passed in.
            if (isLiteCamera(loiId)) {
                loiId = _liteServer.updateLoi(sessionId, loiId, data);
            } else {
                loiId = _psiaProxy.updateLoi(sessionId, loiId, data);
            }

            return loiId;
        }

        public void startAudioTestTone(string sessionId, ServerViqID cameraId, string speakerId, int timeout) {

            // speakerId is forwarded only to the PSIA proxy. The lite tone calls take just the
            // camera and the timeout.
            if (isLiteCamera(cameraId)) {
                _liteServer.startAudioTestTone(sessionId, cameraId, timeout);
            } else {
                _psiaProxy.startAudioTestTone(sessionId, cameraId, speakerId, timeout);
            }
        }

        public void stopAudioTestTone(string sessionId, ServerViqID cameraId, string speakerId) {

            if (isLiteCamera(cameraId)) {
                _liteServer.stopAudioTestTone(sessionId, cameraId);
            } else {
                _psiaProxy.stopAudioTestTone(sessionId, cameraId, speakerId);
            }
        }

        public void testNotificationServer(string sessionId, ServerViqID cameraId, ServerNotificationServerConfigurationData data) {

            if (isLiteCamera(cameraId)) {
                _liteServer.testNotificationServer(sessionId, cameraId, data);
            } else {
                _psiaProxy.testNotificationServer(sessionId, cameraId, data);
            }
        }

        public ServerViqID updateNotificationServer(string sessionId, ServerViqID notifServerId, ServerNotificationServerConfigurationData data) {

            if (isLiteCamera(notifServerId)) {
                notifServerId = _liteServer.updateNotificationServer(sessionId, notifServerId, data);
            } else {
                notifServerId = _psiaProxy.updateNotificationServer(sessionId, notifServerId, data);
            }

            return notifServerId;
        }

        public ServerViqID updateRecipient(string sessionId, ServerViqID recipientId, ServerRecipientData data) {

            if (isLiteCamera(recipientId)) {
                recipientId = _liteServer.updateRecipient(sessionId, recipientId, data);
            } else {
                recipientId = _psiaProxy.updateRecipient(sessionId, recipientId, data);
            }

            return recipientId;
        }

        public ServerViqID updateRoi(string sessionId, ServerViqID roiId, ServerRoiData data) {

            if (isLiteCamera(roiId)) {
                roiId = _liteServer.updateRoi(sessionId, roiId, data);
            } else {
                roiId = _psiaProxy.updateRoi(sessionId, roiId, data);
            }

            return roiId;
        }

        public ServerViqID updateRule(string sessionId, ServerViqID ruleID, RawRule rawRule) {

            // As in addRule, the lite server receives ServerRule data from CreateServerRule while
            // the proxy receives the RawRule.
            if (isLiteCamera(ruleID)) {
                ruleID = _liteServer.updateRule(sessionId, ruleID, rawRule.CreateServerRule().data);
            } else {

                ruleID = _psiaProxy.updateRule(sessionId, ruleID, rawRule);
            }

            return ruleID;
        }

        public ServerViqID updateSchedule(string sessionId, ServerViqID scheduleId, ServerSchedule data) {

            if (isLiteCamera(scheduleId)) {
                scheduleId = _liteServer.updateSchedule(sessionId, scheduleId, data);
            } else {

                scheduleId = _psiaProxy.updateSchedule(sessionId, scheduleId, data);
            }

            return scheduleId;
        }

        public ServerViqID updateUser(string sessionId, ServerViqID userId, ServerUserData userData, ServerViqID rawGroupId) {

            // rawGroupId is used only on the PSIA path.
            if (isLiteCamera(userId)) {
                userId = _liteServer.updateUser(sessionId, userId, userData);

            } else {

                userId = _psiaProxy.updateUser(sessionId, userId, userData, rawGroupId);
            }

            return userId;
        }

        public ServerViqID updateUserGroup(string sessionId, ServerViqID groupId, ServerUserGroupData groupData) {

            if (isLiteCamera(groupId)) {
                groupId = _liteServer.updateUserGroup(sessionId, groupId, groupData);

            } else {

                groupId = _psiaProxy.updateUserGroup(sessionId, groupId, groupData);
            }

            return groupId;
        }

        public string getAnalyticsFilter(string sessionId, ServerViqID cameraId) {

            string xml = "";

            // Returns the filter XML string produced by whichever back end the device routes to.
            if (isLiteCamera(cameraId)) {
                xml = _liteServer.getAnalyticsFilter(sessionId, cameraId);
            } else {
                xml = _psiaProxy.getAnalyticsFilter(sessionId, cameraId);
            }

            return xml;
        }

        public void setAnalyticsFilter(string sessionId, ServerViqID cameraId, string xml) {

            if (isLiteCamera(cameraId)) {

                _liteServer.setAnalyticsFilter(sessionId, cameraId, xml);
            } else {

                _psiaProxy.setAnalyticsFilter(sessionId, cameraId, xml);
            }
        }

        public void restoreFactoryAnalyticsFilter(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {

                _liteServer.restoreFactoryAnalyticsFilter(sessionId, cameraId);

            } else {

                _psiaProxy.restoreFactoryAnalyticsFilter(sessionId, cameraId);
            }
        }

        public void resetCalibration(string sessionId, ServerViqID cameraId) {

            if (isLiteCamera(cameraId)) {

                _liteServer.resetCalibration(sessionId, cameraId);

            } else {

                _psiaProxy.resetCalibration(sessionId, cameraId);
            }
        }

        public ServerCamera getCameraLocal(string sessionId, ServerViqID cameraId) {

            _log.WriteDebugCamera("getCameraLocal: {0} ", cameraId.ToStringShort());

            // Unlike getCamera, the id is sent unchanged and no video server is fetched. The lite
            // camera is always the result.
            ServerCamera camera = _liteServer.getCameraLocal(sessionId, cameraId);

            if (null == camera) {
                return null;
            }

            // A PSIA2 capability here only sets the mark, which changes routing for later calls on
            // this device.
            if (mustBePsia2(camera)) {

                // mark it psia2, for the sake of our server page
                MarkPsia2(cameraId, true);
            }

            return camera;

        }

        public ServerViqID moveCamera(string sessionId, ServerViqID cameraId, ServerViqID targetGroupId) {

            // Moves and deletes go only to the lite server, whatever mark the device carries.
            ServerViqID newId = _liteServer.moveCamera(sessionId, cameraId, targetGroupId);

            return newId;
        }

        public void deleteCamera(string sessionId, ServerViqID cameraId) {

            _liteServer.deleteCamera(sessionId, cameraId);
        }

        public void updateCameraConnection(string sessionId, ServerViqID cameraId, ServerCameraConnection connection) {

            string overTransport = "UDP";

            // The transport name is used only in the log line below. Bit 1 is checked first, so
            // options of 3 give TCP, 2 gives HTTP(S) and 0 gives UDP.
            if ((connection.connectionOptions & 1) != 0) {

                overTransport = "TCP";

            } else if ((connection.connectionOptions & 2) != 0) {

                overTransport = "HTTP(S)";
            }

            _log.WriteVerbose("updateCameraConnection for {0}: IP: {1}, Control: {2}, Web: {3}, RTSP: {4}, Audio: {5}, Stream over {6}",
                cameraId.ToStringShort(), connection.address, connection.controlPort, connection.webPort, connection.rtspPort, connection.audioOutputPort, overTransport);

            // The connection is always updated on the lite server, with the id unchanged.
            _liteServer.updateCameraConnection(sessionId, cameraId, connection);

        }

        public void pauseAnalytics(string sessionId, ServerViqID cameraId, bool pause) {

            if (isLiteCamera(cameraId)) {
                _liteServer.pauseAnalytics(sessionId, cameraId, pause);

            } else {

                _psiaProxy.pauseAnalytics(sessionId, cameraId, pause);
            }
        }

        private bool isLiteCamera(ServerViqID viq) {

            // A null id counts as lite.
            if (null != viq) {
                // The lookup key is built at device level, with objectId null and channelId empty.
                // Ids that differ only in object or channel therefore share one classification.
                ServerViqID test = viq.Clone();
                test.objectId = null;
                test.channelId = "";

                // Only a known entry holding true sends the call to the PSIA proxy. A device
                // marked false gives !false, which is true, so it stays lite.
                if (IsPsia2Known(test)) {
                    return !IsPsia2(test);
                }
            }
            // Unknown devices fall through to here and are treated as lite.
            return true;
        }

        private bool mustBePsia2(ServerCamera camera) {

            // camera must be non-null, since its id and capabilities are read here and on the next
            // line.
            _log.WriteDebugCamera("CAPABILITIES OF {0} ARE: {1}", camera.id.ToStringShort(), camera.capabilities);

            // Any capabilities value with bit 8192 set counts as PSIA2. For example, 12288 & 8192
            // = 8192 gives true, while 4096 & 8192 = 0 gives false.
            return !((camera.capabilities & PahoRealTimeMetadata) == 0);
        }

        private ServerViqID clean(ServerViqID cameraId) {

            // Returns the channel-less form of the id. The change is made on what Clone returns
            // rather than on the argument, so the caller's id keeps its channel.
            cameraId = cameraId.Clone();
            cameraId.channelId = null;
            return cameraId;
        }

    }

}
