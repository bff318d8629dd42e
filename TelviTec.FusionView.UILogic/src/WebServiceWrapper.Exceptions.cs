/*
 * Wraps proxy calls for camera notification servers and holiday schedules, handles asynchronous
 * server notices about incidents, searches, users and user groups, and turns caught exceptions
 * into CyvitixError values. Most calls pass the shared _sessionID to _wsProxy and first check that
 * they are not on the GUI thread, so they must run on a worker thread. Failures in the
 * notification-server methods go through HandleServerExceptions with rethrow set, while the
 * schedule methods log and then either rethrow or swallow the error. Conversion helpers turn raw
 * server arrays into UI lists. reconnectServer, reloadServer and terminateView change the shared
 * _serverConnected and _reloadCounter state and fire connection events.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// Encapsulates calls into GetDataService with UI specific CameraTreeObjects and Async calls
    /// </summary>
    public partial class WebServiceWrapper
    {
        #region Fields
        /// <summary>
        /// One Logger instance is shared by every WebServiceWrapper and by all its partial parts.
        /// </summary>
        private static readonly Logger _log = Logger.GetInstance();

        /// <summary>
        /// Codes compared with ServerNotification.notificationType in notifyUser and
        /// notifyUserGroup. Code 1 also decides whether notifyUser fetches the user's group.
        /// </summary>
        private const int NotificationTypeAdd = 1;
        private const int NotificationTypeUpdate = 2;
        /// <summary>
        /// notifyUser reports notices of this type as EventUserDeleted without fetching the user.
        /// </summary>
        private const int NotificationTypeUserAddToGroup = 3;

        /// <summary>
        /// 200000 ms is 200 seconds. The field is public, static and writable, so a change applies
        /// to every wrapper instance.
        /// </summary>
        public static int AsyncTimeoutMilliseconds = 200000;

        #endregion Fields

        #region CameraNotificationServer

        /// <summary>
        /// Converts the UI config to its raw form and sends only its data, keyed by the camera id.
        /// A null or invalid id from the server is thrown as ErrServerUnknown and is caught by this
        /// method's own catch. Because CyvitixException is not a SoapException,
        /// HandleServerExceptions rewraps it as an ErrUnknown error.
        /// </summary>
        public ServerViqID AddCameraNotificationServer(ServerViqID cameraId, UINotificationServerConfig server)
        {
            MiscUtils.CheckNotInGuiThread();

            try
            {
                _log.WriteSystem("---> AddCameraNotificationServer for {0}", cameraId.ToStringShort());
                ServerNotificationServerConfiguration rawServer = server.ConvertToRaw();
                ServerViqID rv = _wsProxy.addNotificationServer(_sessionID, cameraId, rawServer.data);

                if (rv == null || !rv.IsValid())
                {
                    throw new CyvitixException("ErrServerUnknown");
                }
                // Puts the returned id on the raw copy. The assertion then compares it with the UI
                // object's id using the == operator.
                rawServer.id = rv;
                Logger.Assert(rv == server.GetID());
                _log.WriteSystem("<--- AddCameraNotificationServer for {0}", cameraId.ToStringShort());
                return rv;
            }
            catch (Exception ex)
            {
                _log.WriteSystem("<--- AddCameraNotificationServer for {0} failed", cameraId.ToStringShort());
                // With rethrow set, HandleServerExceptions throws a CyvitixException, so the null
                // return after it is reached only when the exception is ignored there.
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Updates the server entry under the config's existing id. On a non-null result, only the
        /// version from the returned id is copied into the id object the config holds; the rest of
        /// that id stays the same.
        /// </summary>
        public ServerViqID UpdateCameraNotificationServer(UINotificationServerConfig server)
        {
            MiscUtils.CheckNotInGuiThread();

            try
            {
                _log.WriteSystem("---> UpdateCameraNotificationServer {0}", server.GetID());
                ServerNotificationServerConfiguration rawServer = server.ConvertToRaw();
                ServerViqID rv = _wsProxy.updateNotificationServer(_sessionID, server.GetID(), rawServer.data);

                if (rv == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }

                server.GetID().SetVersion(rv.GetVersion());

                _log.WriteSystem("<--- UpdateCameraNotificationServer {0}", server.GetID());

                return rv;
            }
            catch (Exception ex)
            {
                _log.WriteSystem("<--- UpdateCameraNotificationServer {0} failed", server.GetID());
                // Callers see either a thrown CyvitixException or, for ignored
                // concurrent-modification faults, a null result.
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Returns true after the proxy call succeeds. Other failures are thrown from
        /// HandleServerExceptions, so false is returned only when that handler ignores the
        /// exception and returns.
        /// </summary>
        public bool DeleteCameraNotificationServer(UINotificationServerConfig server)
        {
            MiscUtils.CheckNotInGuiThread();

            try
            {
                // delete from server
                _log.WriteSystem("---> DeleteCameraNotificationServer {0}", server.GetID());
                _wsProxy.deleteNotificationServer(_sessionID, server.GetID(), server.Url);
                _log.WriteSystem("<--- DeleteCameraNotificationServer {0}", server.GetID(), server.Url);
            }
            catch(Exception ex)
            {
                _log.WriteSystem("<--- DeleteCameraNotificationServer {0} failed", server.GetID(), server.Url);
                HandleServerExceptions(ex, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs no GUI-thread check of its own; the fetch and delete calls it makes do that check.
        /// One shared catch covers the whole loop, so the first failing delete throws, gets logged
        /// here, and leaves every later server in the list undeleted. A null list would fail at the
        /// foreach and be logged the same way.
        /// </summary>
        public void DeleteAllCameraNotificationServers(ServerViqID cameraID)
        {
            //Read all notification servers of that camera and delete them one by one.
            try
            {
                List<UINotificationServerConfig> servers = GetCameraNotificationServers(cameraID);

                foreach (UINotificationServerConfig server in servers)
                {
                    DeleteCameraNotificationServer(server);
                }
            }
            catch(Exception ex)
            {
                _log.WriteError("DeleteAllCameraNotificationServers: for camera: {0}  Exception: {1}",
                    cameraID.DeviceIdShort, ex.Message);
            }
        }

        #endregion CameraNotificationServer

        #region Schedules

        //***** This function is synchronous *****
        public ServerSchedule[] GetAllSchedules(UICamera camera)
        {
            // The result is cast with 'as', so a non-array result gives null. Exceptions are
            // logged and also give null, which means callers cannot tell "no schedules" from a
            // failed call by a null value. A zero-length array can also come back.
            MiscUtils.CheckNotInGuiThread();

            ServerSchedule[] schedules = null;

            try
            {
                object res = _wsProxy.getAllSchedules(_sessionID, camera.ID);
                schedules = res as ServerSchedule[];

                _log.WriteSystem("GetAllSchedules: camera: {0}, found {1} schedules",
                    camera.NameForLog, (schedules == null ? 0 : schedules.Length));
            }
            catch (Exception ex)
            {
                _log.WriteError("GetAllSchedules: camera: {0}: Exception: {1}", camera.NameForLog, ex.Message);
            }
            return schedules;
        }

        /// <summary>
        /// The schedule is built with a null id because the server assigns one; the returned id is
        /// passed back to the caller. A null holidays list throws at the log line, before the try.
        /// Proxy exceptions are logged and rethrown to the caller.
        /// </summary>
        public TelviTec.WebServiceProxy.ServerViqID AddSchedule(UICamera camera, List<UIHoliday> holidays)
        {
            TelviTec.WebServiceProxy.ServerViqID cyvitix = null;

            MiscUtils.CheckNotInGuiThread();

            _log.WriteSystem("AddSchedule: schedule has {0} entries", holidays.Count);

            // Built outside the try, so conversion errors reach the caller without being logged
            // here.
            ServerSchedule schedule = convertHolidayListToServerSchedule(null, holidays);

            try
            {
                cyvitix = _wsProxy.addSchedule(_sessionID, camera.ID, schedule);
            }
            catch (Exception ex)
            {
                _log.WriteError("AddSchedule: exception: {0}", ex.Message);
                throw ex;
            }
            return cyvitix;
        }

        /// <summary>
        /// Sends the full entry list under the existing schedule id, replacing the schedule as a
        /// whole. Proxy exceptions are logged and rethrown, as in AddSchedule.
        /// </summary>
        public void UpdateSchedule(UICamera camera, ServerViqID cyvitix, List<UIHoliday> holidays)
        {
            MiscUtils.CheckNotInGuiThread();

            _log.WriteSystem("UpdateSchedule: updating schedule {0} with {1} entries",
                cyvitix.ToString(), holidays.Count);

            ServerSchedule schedule = convertHolidayListToServerSchedule(cyvitix, holidays);

            try
            {
                _wsProxy.updateSchedule(_sessionID, cyvitix, schedule);
            }
            catch (Exception ex)
            {
                _log.WriteError("UpdateSchedule: exception: {0}", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike AddSchedule and UpdateSchedule, a failed delete is only logged, so the caller
        /// gets no sign that it failed.
        /// </summary>
        public void DeleteSchedule(UICamera camera, ServerViqID cyvitix)
        {
            MiscUtils.CheckNotInGuiThread();

            _log.WriteSystem("DeleteSchedule: schedule {0}", cyvitix.ToString());

            try
            {
                _wsProxy.deleteSchedule(_sessionID, cyvitix);
            }
            catch (Exception ex)
            {
                _log.WriteError("DeleteSchedule: exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The entries array is sized exactly to holidays.Count and filled in list order. For
        /// example, two holidays give scheduleEntries[0] and [1], each holding start, end and
        /// description as its name. An empty list gives a zero-length array. A null element throws
        /// NullReferenceException. cyvitix is null when the schedule is new.
        /// </summary>
        public ServerSchedule convertHolidayListToServerSchedule(ServerViqID cyvitix, List<UIHoliday> holidays)
        {
            ServerSchedule rawSchedule = new ServerSchedule();

            rawSchedule.id = cyvitix;
            rawSchedule.data = new ServerScheduleData();
            rawSchedule.data.scheduleEntries = new ServerScheduleEntry[holidays.Count];

            int i = 0;
            foreach (UIHoliday holiday in holidays)
            {
                ServerScheduleEntry entry = new ServerScheduleEntry();
                entry.startDate = holiday.Start;
                entry.endDate = holiday.End;
                entry.name = holiday.Description;
                rawSchedule.data.scheduleEntries[i++] = entry;
            }

            return rawSchedule;
        }

        #endregion Schedules

        #region AsyncHandlers

        /// <summary>
        /// Runs when the server reports new incidents. It fetches the latest incidents itself
        /// instead of reading them from the notice.
        /// </summary>
        void notifyNewIncidents()
        {
            List<UIIncident> incidentList = GetLatestIncidents();
            // New incidents go to the UI through EventReceivedRecentIncidents.
            EventsHelper.Fire(_eventReceivedRecentIncidents, incidentList);
        }

        /// <summary>
        /// The notice carries no results; the search results are fetched through
        /// GetIncidentSearchResultsAsync.
        /// </summary>
        void notifyIncidentSearch()
        {
            GetIncidentSearchResultsAsync();
        }

        /// <summary>
        /// Same pattern as notifyIncidentSearch, but for video search results.
        /// </summary>
        void notifyVideoSearch()
        {
            GetVideoSearchResultsAsync();
        }

        /// <summary>
        /// Ignores notices that came from this session and notices about cameras where the current
        /// user is not an administrator. Type 3 fires EventUserDeleted with the object and parent
        /// ids. Any other type fetches the user and fires EventUserModified with the notification
        /// type.
        /// </summary>
        void notifyUser(ServerNotification notif)
        {
            if (_sessionID == notif.sessionId)
                return; //don't notify app of its own actions
            SecurityManager smgr = SecurityManager.GetInstance();

            // The parent id is the camera id that the administrator check uses.
            ServerViqID parentCyvitix = notif.parentId;

            if ( !smgr.IsAdministratorOnCamera(parentCyvitix) )
                return;

            if (notif.notificationType == NotificationTypeUserAddToGroup)
            {
                EventsHelper.Fire(EventUserDeleted, notif.objectId, parentCyvitix);
                return;
            }

            // object of operation
            try
            {
                // Fetching a user who has since been deleted raises CyvitixException, which is
                // caught below and the notice dropped.
                ServerUser user = GetUser(notif.objectId);

                // The group is fetched only for add notices. Updates and other types fire with a
                // null group, and a failed group fetch is caught by the same handler as the user
                // fetch.
                ServerUserGroup group = null;
                if ( NotificationTypeAdd == notif.notificationType )
                {
                    group = GetUserGroup(user.groupId);
                }
                EventsHelper.Fire(EventUserModified, user, group, notif.notificationType);
            }
            catch (CyvitixException)
            {
                // user was deleted
            }
        }

        /// <summary>
        /// Non-administrators on the camera get only their recalculated rights, through
        /// EventRightsModified. Administrators get the fetched group for add and update notices;
        /// other types are ignored. Exceptions from GetUserGroup are not caught here and reach the
        /// caller.
        /// </summary>
        void notifyUserGroup(ServerNotification notif)
        {
            if (_sessionID == notif.sessionId)
                return; //don't notify app of its own actions
            SecurityManager smgr = SecurityManager.GetInstance();

            ServerViqID parentCyvitix = notif.parentId; // camera ID

            if ( !smgr.IsAdministratorOnCamera(parentCyvitix) )
            {
                // Send updated rights to non administrator user
                long rights = GetCurrentCameraUserRights(notif.parentId);
                EventsHelper.Fire(EventRightsModified, notif.objectId, rights);
                return;
            }

            switch (notif.notificationType)
            {
                case NotificationTypeAdd:
                case NotificationTypeUpdate:
                    ServerUserGroup ugroup = GetUserGroup(notif.objectId);
                    EventsHelper.Fire(EventUserGroupModified, ugroup, notif.notificationType);
                    return;
            }
        }

        #endregion AsyncHandlers

        #region Exceptions

        /// <summary>
        /// Turns a caught exception into a CyvitixError: SOAP server faults get the errorId,
        /// arguments and message from the fault detail; other exceptions become ErrUnknown. With
        /// rethrow set it throws CyvitixException instead of returning.
        /// </summary>
        public CyvitixError HandleServerExceptions(Exception ex, bool rethrow = false, string message = "")
        {
            if (ex == null)
                return null;

            // Checked before any error logging. Such an exception yields null even when rethrow is
            // set, so callers must handle a null return.
            if (ex.Message == "java.util.ConcurrentModificationException")
            {
                _log.WriteVerbose("This is java.util.ConcurrentModificationException. Let's try to ignore it.");
                return null;
            }

            _log.WriteSystem("---> handleServerExceptions: rethrow: {0}, message: {1}", rethrow, message);

            // The caller's message, if given, becomes a prefix of the logged error line.
            if (message == "")
                _log.WriteError("Exception: {0}\r\nInnerException: {1}", ex.Message, ex.InnerException);
            else
                _log.WriteError("{2}: Exception: {0}\r\nInnerException: {1}", ex.Message, ex.InnerException, message);

            string serverError = String.Empty;
            string errorDescription = string.Empty;
            string serverMessage = string.Empty;
            List<string> parameters = null;

            CyvitixError error = new CyvitixError();

            // SOAP faults are sorted by their code name: "Client" becomes ErrInvalidServerCall,
            // names starting with "Server" are parsed from the detail, and any other name is only
            // reported through Logger.Fail, so the error keeps its default fields. Every non-SOAP
            // exception becomes ErrUnknown carrying its own message.
            SoapException soapEx = ex as SoapException;
            if (soapEx != null)
            {
                XmlNode nodeMessage = null;

                if (soapEx.Code.Name == "Client")
                {
                    Logger.Fail("SoapException caused by the client: \n" + ex.Message);
                    error.ErrorId = "ErrInvalidServerCall";
                    error.ErrorDescription = "SoapException caused by the client: \n" + ex.Message;
                }
                else if (soapEx.Code.Name.StartsWith("Server"))
                {
                    // With no detail, errorDescription stays empty and ErrorId falls back to
                    // ErrInvalidServerCall below.
                    if (soapEx.Detail != null)
                    {
                        // The descendant axis finds the first errorId element at any depth under
                        // the detail.
                        XmlNode nodeError = soapEx.Detail.SelectSingleNode("descendant::errorId");
                        if (nodeError != null)
                        {
                            serverError = nodeError.InnerText;
                        }

                        parameters = new List<string>();
                        nodeMessage = soapEx.Detail.SelectSingleNode("descendant::message");

                        // Arguments are taken in document order from their value attributes, and
                        // missing or empty values are skipped, so later arguments move forward.
                        // For example, values "5", "", "x" give parameters ["5", "x"].
                        XmlNodeList list = soapEx.Detail.SelectNodes("descendant::argument");
                        if (list != null && list.Count > 0)
                        {
                            foreach (XmlNode node in list)
                            {
                                XmlAttributeCollection attributes = node.Attributes;
                                XmlNode valueAttr = attributes.GetNamedItem("value");

                                if (valueAttr != null)
                                {
                                    String curValue = valueAttr.InnerText;
                                    if (curValue != String.Empty)
                                    {
                                        parameters.Add(curValue);
                                    }
                                }
                            }

                            try
                            {
                                //Correct uin database stored "type code" param to readable string 
                                if (serverError == "SrvErrTooManyObjects")
                                {
                                    // Needs at least three parameters. The second one holds a
                                    // numeric object-type code, which is replaced by its localized
                                    // plural when the lookup returns non-empty text.
                                    if (parameters.Count > 2)
                                    {
                                        string typeCode = parameters[1];
                                        String typeString = objectTypePluralToString(typeCode);
                                        if (!string.IsNullOrEmpty(typeString))
                                        {
                                            parameters[1] = typeString;
                                        }
                                    }
                                }
                                // Fills the localized template for the error id with the
                                // parameters. If formatting throws, for example because the
                                // template needs more placeholders than there are parameters, the
                                // raw server message text is used instead.
                                errorDescription = String.Format(UIText.Get(serverError), parameters.ToArray());
                            }
                            catch (Exception)
                            {
                                errorDescription = nodeMessage.InnerText;
                            }
                        }
                        else
                        {
                            // Used when the detail has no argument nodes: the localized text for
                            // the error id, or, with no error id, the server message text or a
                            // generic SrvErrException text plus the exception message.
                            if (serverError != String.Empty)
                            {
                                errorDescription = UIText.Get(serverError);
                            }
                            else
                            {
                                Logger.Fail("Incorrect server error message");
                                if (nodeMessage != null)
                                {
                                    errorDescription = nodeMessage.InnerText;
                                }
                                else
                                {
                                    errorDescription = UIText.Get("SrvErrException") + ": " + ex.Message;
                                }
                            }
                        }
                    }

                    if (nodeMessage != null)
                    {
                        serverMessage = nodeMessage.InnerText;
                    }

                    // A missing error id means the fault could not be mapped, so a generic
                    // invalid-call id is used.
                    if (serverError != null && serverError != String.Empty)
                    {
                        error.ErrorId = serverError;
                    }
                    else
                    {
                        error.ErrorId = "ErrInvalidServerCall";
                    }

                    error.ErrorDescription = errorDescription;
                    // The exception message is appended directly with no separator. Because of the
                    // LogOnly step below, this extended text ends up only in the log-only
                    // description.
                    if ("SrvErrException" == serverError)
                    {
                        if (!string.IsNullOrEmpty(ex.Message))
                        {
                            error.ErrorDescription += ex.Message;
                        }
                        else
                        {
                            error.ErrorDescription += UIText.Get("LogDetails");
                        }
                    }
                    error.Parameters = parameters;
                }
                else
                {
                    Logger.Fail("Invalid SoapException code: " + soapEx.Message);
                }
            }
            else
            {
                error.ErrorId = "ErrUnknown";
                error.ErrorDescription = ex.Message;
            }

            _log.WriteError(error + "\n" + ex.StackTrace);
            if (!string.IsNullOrEmpty(serverMessage))
            {
                _log.WriteError("--- Server message: " + serverMessage);
            }

            // SrvErrException errors are marked LogOnly. The full description plus the inner
            // description is kept for the log, and the visible description is reset to the plain
            // localized SrvErrException text.
            if (error != null && error.ErrorId == "SrvErrException")
            {
                error.LogOnly = true;
                error.ErrorDescriptionForLogOnly = error.ErrorDescription + ": " + error.InnerErrorDescription;
                error.ErrorDescription = UIText.Get("SrvErrException");
                error.InnerErrorDescription = "";
            }

            _log.WriteSystem("<--- handleServerExceptions");

            // Applied after the LogOnly reset, so the prefix also appears on that case. For
            // example, message "Save failed" with description "D" gives "Save failed D".
            if (message != "")
            {
                error.ErrorDescription = message + " " + error.ErrorDescription;
            }

            // With rethrow set, callers never receive the error object; it reaches them inside a
            // CyvitixException.
            if (rethrow)
            {
                _log.WriteDebug("handleServerExceptions: rethrowing exception");
                throw new CyvitixException(error);
            }
            else
            {
                return error;
            }
        }
        
        #endregion Exceptions

        #region Helpers
        /// <summary>
        /// A null array gives null rather than an empty list. Null elements are skipped and the
        /// order is kept.
        /// </summary>
        private List<UIRule> convertRawRuleArray(RawRule[] rawRules)
        {
            if (rawRules == null)
                return null;

            List<UIRule> res = new List<UIRule>();
            foreach (RawRule rule in rawRules)
            {
                if ( rule == null )
                    continue;

                UIRule uiRule = new UIRule(rule);
                res.Add(uiRule);
            }

            return res;
        }

        /// <summary>
        /// A null array gives null. Unlike the other converters, null elements are not skipped;
        /// they are passed to the UIIncident constructor.
        /// </summary>
        private List<UIIncident> convertRawIncidentArray(ServerIncident[] rawIncidents)
        {
            if (rawIncidents == null)
                return null;

            List<UIIncident> res = new List<UIIncident>();
            foreach (ServerIncident incident in rawIncidents)
            {
                UIIncident uiIncident = new UIIncident(incident);
                res.Add(uiIncident);
            }

            return res;
        }

        /// <summary>
        /// Results and errors are each null, not empty, when the server sends none, so callers must
        /// null-check both. Each server error is converted with convertServerErrorToCyvitixError.
        /// </summary>
        private List<UIIncidentSearchResult> convertIncidentSearchResults(ServerIncidentSearchStatus incidentSearchRes, out List<CyvitixError> errorList)
        {
            List<UIIncidentSearchResult> rv = null;
            if (incidentSearchRes.results != null && incidentSearchRes.results.Length > 0)
            {
                rv = new List<UIIncidentSearchResult>();
                foreach (ServerIncidentSearchResult result in incidentSearchRes.results)
                {
                    rv.Add(new UIIncidentSearchResult(result));
                }
            }
            errorList = null;
            if (incidentSearchRes.errors != null && incidentSearchRes.errors.Length > 0)
            {
                errorList = new List<CyvitixError>();
                foreach (ServerError err in incidentSearchRes.errors)
                {
                    errorList.Add(convertServerErrorToCyvitixError(err));
                }
            }
            return rv;
        }

        /// <summary>
        /// Same contract as convertIncidentSearchResults, but the raw video results are kept as
        /// they are instead of being wrapped in UI objects.
        /// </summary>
        private List<ServerVideoSearchResult> convertVideoSearchResults(ServerVideoSearchStatus videoSearchRes, out List<CyvitixError> errorList)
        {
            List<ServerVideoSearchResult> rv = null;
            if (videoSearchRes.results != null && videoSearchRes.results.Length > 0)
            {
                rv = new List<ServerVideoSearchResult>();
                foreach (ServerVideoSearchResult result in videoSearchRes.results)
                {
                    rv.Add(result);
                }
            }
            if (videoSearchRes.errors != null && videoSearchRes.errors.Length > 0)
            {
                errorList = new List<CyvitixError>();
                foreach (ServerError err in videoSearchRes.errors)
                {
                    errorList.Add(convertServerErrorToCyvitixError(err));
                }
            }
            else
            {
                errorList = null;
            }

            return rv;
        }

        /// <summary>
        /// A null array gives null; null elements are skipped and the order is kept.
        /// </summary>
        private List<UIEmailRecipient> convertRawEmailRecipientArray(ServerRecipient[] rawRecipients)
        {
            if (rawRecipients == null)
                return null;

            List<UIEmailRecipient> res = new List<UIEmailRecipient>();
            foreach (ServerRecipient rawRecipient in rawRecipients)
            {
                if (rawRecipient == null)
                    continue;

                UIEmailRecipient uiRecipient = new UIEmailRecipient(rawRecipient);
                res.Add(uiRecipient);
            }

            return res;
        }

        /// <summary>
        /// A null array gives null; null elements are skipped, so the list can be shorter than the
        /// array.
        /// </summary>
        private List<UINotificationServerConfig> convertRawNotificationServerArray(ServerNotificationServerConfiguration[] rawServers)
        {
            if (rawServers == null)
                return null;

            List<UINotificationServerConfig> res = new List<UINotificationServerConfig>();
            foreach (ServerNotificationServerConfiguration rawConfig in rawServers)
            {
                if (rawConfig == null)
                    continue;

                UINotificationServerConfig uiConfig = new UINotificationServerConfig(rawConfig);
                res.Add(uiConfig);
            }

            return res;
        }

        /// <summary>
        /// Maps a numeric object-type code in text form to a localized plural name. Null, empty or
        /// unparseable text returns an empty string with a warning; for example, "abc" makes
        /// Convert.ToInt32 throw. A number that parses but matches no case gives the generic
        /// "Objects" text.
        /// </summary>
        private String objectTypePluralToString(String typeCode)
        {
            if (String.IsNullOrEmpty(typeCode))
            {
                _log.WriteWarning("Invalid object type code");
                return String.Empty;
            }

            int type;
            try
            {
                type = Convert.ToInt32(typeCode);
            }
            catch (Exception)
            {
                _log.WriteWarning("Invalid object type code");
                return String.Empty;
            }

            switch (type)
            {
                case ServerNotificationObjectType.CAMERA_GROUP:
                    return UIText.Get("CameraGroups");
                case ServerNotificationObjectType.CAMERA:
                    return UIText.Get("Cameras");
                case ServerNotificationObjectType.RULE:
                    return UIText.Get("Rules");
                case ServerNotificationObjectType.USER:
                    return UIText.Get("Users");
                case ServerNotificationObjectType.ROI:
                    return UIText.Get("Rois");
                case ServerNotificationObjectType.LOI:
                    return UIText.Get("Lois");
                case ServerNotificationObjectType.USER_GROUP:
                    return UIText.Get("UserGroups");
                default:
                    return UIText.Get("Objects");
            }
        }

        /// <summary>
        /// Returns null for a null raw camera instead of throwing, so callers get null when the
        /// server returns no camera.
        /// </summary>
        private UICamera makeCamera(ServerCamera rawCamera)
        {
            UICamera camera = null;
            if (rawCamera != null)
            {
                camera = new UICamera(rawCamera);
            }
            return camera;
        }

        #endregion Helpers

        #region Connection

        #region ReconnectServer

        /// <summary>
        /// The session id and the connected flag are cleared before connecting. A failed attempt
        /// therefore leaves an empty session and _serverConnected false. A successful connect
        /// stores the new session id and sets the flag. The result tells the caller whether it
        /// worked.
        /// </summary>
        private bool reconnectServer()
        {
            // Cleared first so that no call uses the old session while the reconnect is in
            // progress.
            setSessionId("");

            _log.WriteInfo("---> reconnectServer");
            _serverConnected = false;

            try
            {
                // connect
                ServerSessionInfo sessionInfo = _wsProxy.connect(null);
                setSessionId(sessionInfo.sessionId);

                _log.WriteInfo("Reconnected to server {0}", _wsProxy.Url);
                _serverConnected = true;
                _log.WriteInfo("<--- reconnectServer");
                return true; // success
            }
            catch (Exception e)
            {
                _log.WriteInfo("Failed to reconnect to server {0}: {1}", _wsProxy.Url, e.Message);
                return false;
            }
        }

        #endregion ReconnectServer

        #region Reload

        /// <summary>
        /// Only the first call, while _reloadCounter is 0, asks for a restart. Every later call
        /// shuts the view down with the message. The counter is not reset here.
        /// </summary>
        private void reloadServer(String msg)
        {
            if (_reloadCounter == 0)
            {
                _reloadCounter++;
                EventsHelper.Fire(EventServerRestartRequest, true);
            }
            else
            {
                terminateView(msg);
            }
        }

        /// <summary>
        /// Marks the server as disconnected and tells listeners through EventServerConnected with
        /// false. It optionally shows the fatal message, then raises the stop event.
        /// </summary>
        private void terminateView(String msg)
        {
            _log.WriteError("Starting shutdown...");

            _serverConnected = false;

            // Fired before the message box and the stop event, so listeners see the disconnect
            // first.
            EventsHelper.Fire(EventServerConnected, 0, false);
            if (!String.IsNullOrEmpty(msg))
            {
                CyvitixMessageBox.DispatchMessage(msg, UIText.Get("FatalError"), false);
                //It makes sense to pause briefly after dispatching message to MessageBox,
                //because otherwise task shut down will be executed without waiting a moment 
                //until user sees in MessageBox, the reason why app was shut down.
                System.Threading.Thread.Sleep(5000);
            }
            // The calling thread then sleeps for 2 more seconds; with a message, the method blocks
            // for about 7 seconds in total.
            MiscUtils.ThrowStopEvent();
            System.Threading.Thread.Sleep(2000);
        }

        #endregion Reload

        #endregion Connection
    }
}
