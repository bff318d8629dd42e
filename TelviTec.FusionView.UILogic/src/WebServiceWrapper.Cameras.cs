/*
 * Wraps the camera-related calls of the web-service proxy for the UI layer. Each method sends the
 * shared _sessionID, plus a camera, group, rule, ROI, LOI, privacy-mask or incident ID, to
 * _wsProxy, and converts between UI objects and their raw server forms through ConvertToRaw and
 * the UI constructors. Failures follow one of four paths. Most methods hand the exception to
 * HandleServerExceptions and return null or nothing. The rename methods and UpdateCamera log and
 * rethrow. A few calls have no catch at all, and GetOldestAvailableVideoTime only logs. Update and
 * move calls copy the version from the server's returned ID into the local object's ID.
 */
using System;
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;
using System.Collections.Generic;
using TelviTec.FusionView.Resources;
using System.Linq;
using C = System.Collections.Concurrent;
using Z = System.Diagnostics;
using System.Security.Principal;
using System.Windows;
using System.Security.Cryptography;
using D = System.DateTime;
using B = TelviTec.FusionView.Utilities.Util;
namespace TelviTec.FusionView.UILogic
{
    public partial class WebServiceWrapper
    {
        /// <summary>
        /// Forwards a reboot request. Any exception goes to HandleServerExceptions with the flag
        /// true, as most group, rule and settings methods do; the PTZ motion calls pass no flag.
        /// </summary>
        public void RebootCamera( ServerViqID cameraId)
        {
            try
            {
                _wsProxy.rebootCamera(_sessionID, cameraId);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Asks the server for the earliest recorded video of the camera within a window running
        /// from a fixed start constant to one day after the local now. Returns DateTime.MinValue
        /// when the call fails.
        /// </summary>
        public DateTime GetOldestAvailableVideoTime(UICamera camera)
        {
            // Requires a caller off the GUI thread; the guard runs before any server call.
            MiscUtils.CheckNotInGuiThread();

            DateTime ret = DateTime.MinValue;

            DateTime startTime = new DateTime(2011, 1, 1, 1, 1, 1);
            // Because the window ends one day past now, times up to a day ahead of the local clock
            // still fall inside it.
            DateTime endTime = DateTime.Now.AddDays(1);

            try
            {
                ret = _wsProxy.getOldestAvailableVideoTime(_sessionID, camera.ID, startTime, endTime);
            }
            catch (Exception ex)
            {
                // Failures are only logged here, not passed to HandleServerExceptions, so callers
                // detect them by the MinValue result.
                _log.WriteError("GetOldestAvailableVideoTime: {0} Exception: {1}", camera.ID.ToStringShort(), ex.Message);
            }

            return ret;
        }
        #region Camera Methods

        /// <summary>
        /// Has no try/catch, so a failing server call propagates to the caller. The local copy is
        /// replaced only after the call returns, so the camera keeps its old connection data when
        /// the call throws.
        /// </summary>
        public void UpdateCameraConnection(UICamera camera, ServerCameraConnection connectionInfo)
        {
            MiscUtils.CheckNotInGuiThread();

            _wsProxy.updateCameraConnection(_sessionID, camera.ID, connectionInfo);
            // The camera's local connection info is replaced with exactly the object sent to the
            // server.
            camera.ReplaceServerCameraConnection(connectionInfo);
        }
        #endregion
        #region New Methods

        /// <summary>
        /// Changes the name of a Channel on the server.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="newName">The new name.</param>
        /// <exception cref="System.Exception">camera not found in server inventory or web service exception</exception>
        public void RenameChannel(UICamera camera, string newName)
        {
            try
            {
                // The arrow markers bracket the server call in the debug log, so a missing closing
                // line shows the call did not return.
                _log.WriteDebugCamera( "--->RenameChannel for {0} from {1} to {2}", camera.ID.ToStringShort(), camera.Name, newName);
                // The proxy receives the whole UICamera rather than the session and ID used by the
                // other calls.
                _wsProxy.RenameChannel(camera, newName);
                _log.WriteDebugCamera("<---RenameChannel for {0}", camera.ID.ToStringShort());
            }
            catch (Exception ex)
            {
                _log.WriteError("Exception in RenameChannel for {0}: {1}", camera.ID.ToStringShort(), ex.Message);
                // Rethrows after logging, so the caller still sees the failure instead of the
                // HandleServerExceptions path used elsewhere.
                throw ex;
            }
        }

        /// <summary>
        /// Changes the name of a RTSP device on the server.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="newName">The new name.</param>
        /// <exception cref="System.Exception">camera not found in server inventory or web service exception</exception>
        public void RenameVideoServer(UICamera camera, string newName)
        {
            try
            {
                _log.WriteDebugCamera( "--->RenameVideoServer for {0} from {1} to {2}", camera.ID.ToStringShort(), camera.Name, newName);
                // Same shape as RenameChannel but calls the video-server rename on the proxy,
                // again passing the whole camera.
                _wsProxy.RenameVideoServer(camera, newName);
                _log.WriteDebugCamera( "<---RenameVideoServer for {0}", camera.ID.ToStringShort());
            }
            catch (Exception ex)
            {
                _log.WriteError("Exception in RenameVideoServer for {0}: {1}", camera.ID.ToStringShort(), ex.Message);
                // Rethrown after logging, as in RenameChannel.
                throw ex;
            }
        }

        /// <summary>
        /// Sends the camera's raw data under its current ID and returns the ID the server gives
        /// back. camera.ID itself is left as it is; the caller receives the server's ID only as the
        /// return value.
        /// </summary>
        public ServerViqID UpdateCamera(UICamera camera)
        {
            ServerViqID resultID = null;

            try
            {
                _log.WriteDebugCamera( "--->UpdateCamera for {0}", camera.ID.ToStringShort());
                ServerCamera rawCamera = camera.ConvertToRaw();
                // Only the data part of the raw camera is sent; the ID travels separately as
                // camera.ID.
                resultID = _wsProxy.updateCamera(_sessionID, camera.ID, rawCamera.data);

                _log.WriteDebugCamera("<---UpdateCamera for {0}", camera.ID.ToStringShort());
            }
            catch (Exception ex)
            {
                _log.WriteError("Exception in UpdateCamera for {0}: {1}", camera.ID.ToStringShort(), ex.Message);
                // Logged and rethrown, so resultID is returned only when the update succeeded.
                throw ex;
            }

            return resultID;
        }

        /// <summary>
        /// Starts a pan/tilt motion at the given horizontal and vertical speeds. The speeds go to
        /// the server unchecked.
        /// </summary>
        public void PtzMove(ServerViqID cameraId, int horzSpeed, int vertSpeed)
        {
            try
            {
                _wsProxy.ptzMove(_sessionID, cameraId, horzSpeed, vertSpeed);
            }
            catch (Exception ex)
            {
                // The PTZ calls pass no flag to HandleServerExceptions, unlike RebootCamera and
                // PtzUpdatePreset, which pass true.
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// Stops the motion started by PtzMove. Focus and iris have their own stop calls below.
        /// </summary>
        public void PtzStop(ServerViqID cameraId )
        {
            try
            {
                _wsProxy.ptzStop(_sessionID, cameraId);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// Separate stop for a focus motion started through PtzFocus.
        /// </summary>
        public void PtzStopFocus(ServerViqID cameraId)
        {
            try
            {
                _wsProxy.ptzStopFocus(_sessionID, cameraId);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// Separate stop for an iris motion started through PtzSetIrisOpen.
        /// </summary>
        public void PtzStopIris(ServerViqID cameraId)
        {
            try
            {
                _wsProxy.ptzStopIris(_sessionID, cameraId);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// The boolean wide selects the zoom direction. No speed is given, unlike PtzMove.
        /// </summary>
        public void PtzZoom(ServerViqID cameraId, bool wide )
        {
            try
            {
                _wsProxy.ptzZoom(_sessionID, cameraId, wide);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// Stores a preset under presetNum. Number 1 is also the home position used by PtzSetHome
        /// and PtzGoHome, so storing preset 1 moves home as well.
        /// </summary>
        public void PtzSetPreset(ServerViqID cameraId, int presetNum)
        {
            try
            {
                _wsProxy.ptzSetPreset(_sessionID, cameraId, presetNum);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// Sends a whole ServerPtzPreset object rather than a number. Errors go to
        /// HandleServerExceptions with true, unlike the other preset calls.
        /// </summary>
        public void PtzUpdatePreset(ServerViqID cameraId, ServerPtzPreset preset)
        {
            try
            {
                _wsProxy.ptzUpdatePreset(_sessionID, cameraId, preset);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Sets the home position.  Note that home position is for most PTZ's just a standard preset.
        /// For PTZ drivers where home is special, we should handle it specially here as well.
        /// So by convention, preset #1 is always the home position.
        /// </summary>
        /// <param name="cameraId">The camera guid.</param>
        public void PtzSetHome( ServerViqID cameraId)
        {
            // Home is preset 1, the same number PtzGoHome goes to.
            PtzSetPreset(cameraId, 1);
        }

        /// <summary>
        /// Clearing preset number 1 also clears the home position used by PtzSetHome and PtzGoHome.
        /// </summary>
        public void PtzClearPreset(ServerViqID cameraId, int presetNum )
        {
            try
            {
                _wsProxy.ptzClearPreset(_sessionID, cameraId, presetNum);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// Moves the camera to a stored preset. PtzGoHome reuses this method with number 1, so both
        /// share its error handling.
        /// </summary>
        public void PtzGoToPreset(ServerViqID cameraId, int presetNum )
        {
            try
            {
                _wsProxy.ptzGoToPreset(_sessionID, cameraId, presetNum);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        public void PtzGoHome(ServerViqID cameraId)
        {
            // Counterpart of PtzSetHome: goes to preset 1 through PtzGoToPreset.
            PtzGoToPreset(cameraId, 1);
        }

        /// <summary>
        /// The boolean near selects the focus direction. PtzStopFocus ends the motion.
        /// </summary>
        public void PtzFocus(ServerViqID cameraId, bool near )
        {
            try
            {
                _wsProxy.ptzFocus(_sessionID, cameraId, near);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }

        /// <summary>
        /// The boolean open selects the iris direction. PtzStopIris ends the motion.
        /// </summary>
        public void PtzSetIrisOpen(ServerViqID cameraId, bool open )
        {
            try
            {
                _wsProxy.ptzSetIrisOpen(_sessionID, cameraId, open);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex);
            }
        }
        #endregion
        #region CameraGroup Methods

        /// <summary>
        /// Adds the new camera group.
        /// </summary>
        /// <param name="group">The UIDeviceGroup containing the new group</param>
        /// <param name="parentId">The ID of the parent group</param>
        /// <returns>The ViqID of the new group, or null if the operation failed or it is
        /// unknown whether it succeeded.</returns>
        public ServerViqID AddCameraGroup(UIDeviceGroup group, ServerViqID parentId)
        {
            try
            {
                _log.WriteInfo( "--> AddCameraGroup {0}", group.Name);
                ServerCameraGroup rawGroup = group.ConvertToRaw();
                // Creates the group under parentId by sending only the raw data part; the ID comes
                // back from the server.
                ServerViqID groupId = _wsProxy.addCameraGroup(_sessionID, parentId, rawGroup.data);

                // A null or invalid ID yields null, the documented "unknown" result, without
                // calling HandleServerExceptions.
                if (groupId == null || !groupId.IsValid())
                {
                    _log.WriteError( "AddCameraGroup returned null or invalid id");
                    return null;
                }

                rawGroup.id = groupId;

                // The returned ID is expected to equal the one the group already carries. The
                // method returns the server's value either way.
                Logger.Assert(groupId == group.ID);

                _log.WriteInfo("<-- AddCameraGroup");
                return groupId;
            }
            catch (Exception ex)
            {
                // After the exception is handled, null is returned, the same as for an invalid ID.
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Updates the COM with the data in the given camera group object.
        /// </summary>
        /// <param name="group">The UIGroup with new data.</param>
        public void UpdateCameraGroup(UIDeviceGroup group)
        {
            try
            {
                _log.WriteInfo( "--> UpdateCameraGroup {0}", group.Name);
                ServerCameraGroup rawGroup = group.ConvertToRaw();

                // The group's current ID, including its version, identifies the copy being
                // replaced.
                ServerViqID newID = _wsProxy.updateCameraGroup(_sessionID, group.ID, rawGroup.data);
                // An invalid result becomes a CyvitixException with the ErrServerUnknown key, so
                // it takes the same HandleServerExceptions path as a transport failure.
                if (newID == null || !newID.IsValid())
                {
                    _log.WriteError( "UpdateCameraGroup returned invalid id");
                    throw new CyvitixException("ErrServerUnknown");
                }
                // Only the version part is copied. group.ID keeps its identity and picks up the
                // server's new version, which later updates and moves then send.
                group.ID.SetVersion(newID.GetVersion());
                _log.WriteInfo( "<-- UpdateCameraGroup");
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Gets the camera group.
        /// </summary>
        /// <param name="id">The ViqID.</param>
        /// <returns>The ViewModel object</returns>
        public UIDeviceGroup GetCameraGroup(ServerViqID id)
        {
            try
            {
                _log.WriteInfo("--> GetCameraGroup");
                ServerCameraGroup rawGroup = _wsProxy.getCameraGroup(_sessionID, id);
                // A null group becomes ErrServerUnknown. After handling, the method returns null,
                // which getSubGroups treats as a missing subgroup.
                if (rawGroup == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }

                UIDeviceGroup retVal = new UIDeviceGroup(rawGroup);
                _log.WriteInfo("<-- GetCameraGroup");
                return retVal;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Deletes the camera group.
        /// </summary>
        /// <param name="grp">The UI group.</param>
        public void DeleteCameraGroup(UIDeviceGroup grp)
        {
            // Delegates by ID, so a group whose ID is null or invalid is skipped by the check in
            // the overload.
            DeleteCameraGroup(grp.ID);
        }

        /// <summary>
        /// Deletes the camera group.
        /// </summary>
        /// <param name="groupID">The ViqID.</param>
        public void DeleteCameraGroup(ServerViqID groupID)
        {
            // A group with a null or invalid ID returns before any server call, so deleting a
            // group that was never saved is a no-op.
            if (groupID == null || !groupID.IsValid())
            {
                return;
            }
            try
            {
                _log.WriteInfo( "--> DeleteCameraGroup");
                _wsProxy.deleteCameraGroup(_sessionID, groupID);
                _log.WriteInfo( "<-- DeleteCameraGroup");
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Gets all camera subgroups.
        /// </summary>
        /// <param name="parentGroup">The parent group.</param>
        public List<UIDeviceGroup> GetAllCameraSubgroups(UIDeviceGroup parentGroup)
        {
            // Collects every descendant of parentGroup, but not parentGroup itself. Null is
            // returned only when the walk throws.
            List<UIDeviceGroup> groupList = new List<UIDeviceGroup>();
            try
            {
                _log.WriteInfo( "--> GetAllCameraSubgroups");
                getSubGroups(parentGroup, groupList);
                _log.WriteInfo( "<-- GetAllCameraSubgroups");
                return groupList;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
            return null;
        }

        /// <summary>
        /// Depth-first walk that adds each subgroup before its own subgroups, then moves on to the
        /// next sibling. For A with subgroups B and C, where B has D, the list becomes B, D, C.
        /// Each ID costs one GetCameraGroup call. A group that comes back null is skipped together
        /// with everything beneath it, because its SubgroupIds are never read.
        /// </summary>
        void getSubGroups(UIDeviceGroup parentGroup, List<UIDeviceGroup> groupList)
        {
            UIDeviceGroup grp;
            foreach (ServerViqID id in parentGroup.SubgroupIds)
            {
                grp = GetCameraGroup(id);
                if (grp != null)
                {
                    groupList.Add(grp);
                    getSubGroups(grp, groupList);
                }
            }
        }

        /// <summary>
        /// Gets the camera groups matching the specified array of ViqIDs.
        /// </summary>
        /// <param name="ids">The viq ids.</param>
        /// <returns>The corresponding UIGroup objects</returns>
        public List<UIDeviceGroup> GetCameraGroups(ServerViqID[] ids)
        {
            try
            {
                // Fetches all requested groups in one call, unlike the one-call-per-ID walk of
                // getSubGroups.
                ServerCameraGroup[] rawGroups = _wsProxy.getCameraGroups(_sessionID, ids);
                _log.WriteInfo("--> GetCameraGroups");

                // A null or empty server reply gives null, not an empty list, so callers must
                // check for null.
                if (rawGroups != null && rawGroups.Length > 0)
                {
                    List<UIDeviceGroup> grouplist = new List<UIDeviceGroup>();
                    foreach (ServerCameraGroup raw in rawGroups)
                    {
                        // Each raw group is wrapped in order, so the list follows the server's
                        // order, not necessarily the order of ids.
                        var vm = new UIDeviceGroup(raw);
                        grouplist.Add(vm);
                    }
                    _log.WriteInfo( "<-- GetCameraGroups");
                    return grouplist;
                }
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }

            return null;
        }

        /// <summary>
        /// Gets the camera groups.
        /// </summary>
        /// <param name="ids">The ids.</param>
        public List<UIDeviceGroup> GetCameraGroups(List<ServerViqID> ids)
        {
            // Converts the list and delegates to the array overload, sharing its null result for
            // an empty reply.
            return GetCameraGroups(ids.ToArray());
        }

        /// <summary>
        /// Moves a camera group to the specified parent group
        /// </summary>
        /// <param name="group">The group being moved.</param>
        /// <param name="targetGroup">The target parent group.</param>
        public void MoveCameraGroup(UIDeviceGroup group, UIDeviceGroup targetGroup)
        {
            try
            {
                _log.WriteInfo( "--> MoveCameraGroup");
                // The server returns the group's ID after the move. A null reply fails at
                // GetVersion inside the try and goes to HandleServerExceptions.
                ServerViqID newID = _wsProxy.moveCameraGroup(_sessionID, group.ID, targetGroup.ID);
                // Only the version is copied into group.ID; the assert then checks that the
                // identity is unchanged.
                group.ID.SetVersion(newID.GetVersion());
                Logger.Assert(group.ID == newID);
                _log.WriteInfo( "<-- MoveCameraGroup");
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        #endregion CameraGroup Methods

        #region Private Methods


        /// <summary>
        /// Fills cameras (which must not be null) with UI objects made from rawCameras, and fills
        /// errorList, when given, with the server's latest errors. Both lists are cleared first, so
        /// they hold only this call's results even when rawCameras is null or empty. A null entry
        /// is skipped and marks that errors must be fetched. With three raw cameras of which one is
        /// null, cameras gets two entries and getLatestErrors is called once, after the loop.
        /// </summary>
        void convertCameras(ServerCamera[] rawCameras, List<UICamera> cameras, List<CyvitixError> errorList)
        {
            Logger.Assert(cameras != null);
            cameras.Clear();
            if (errorList != null)
            {
                errorList.Clear();
            }
            // convert to ViewModel objects
            if (rawCameras != null && rawCameras.Length > 0)
            {
                bool bolGetErrors = false;

                foreach (ServerCamera rawCam in rawCameras)
                {
                    if (rawCam == null)
                    {
                        bolGetErrors = true;
                        continue;
                    }

                    // Each non-null raw camera becomes one UI camera through makeCamera, in input
                    // order.
                    var vm = makeCamera(rawCam);

                    cameras.Add(vm);
                }

                if (bolGetErrors)
                {
                    // This call sits outside any try, so its failure propagates to the caller of
                    // convertCameras.
                    ServerError[] errors = _wsProxy.getLatestErrors(_sessionID);
                    if (errors != null)
                    {
                        foreach (ServerError error in errors)
                        {
                            var convertedError = convertServerErrorToViqError(error);
                            if (errorList != null)
                            {
                                errorList.Add(convertedError);
                            }
                            // Each server error is logged even when no errorList was supplied.
                            _log.WriteError( error.message);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds a CyvitixError whose description is the UIText entry for the server's errorID,
        /// with up to three argument values filled in as format items.
        /// </summary>
        CyvitixError convertServerErrorToViqError(ServerError serverError)
        {
            CyvitixError viqError = new CyvitixError();

            // With null arguments only the description is set. Parameters and InnerErrorMessage
            // are not assigned in that case.
            if (serverError.arguments == null)
                viqError.InnerErrorDescription = UIText.Get(serverError.errorID);
            else
            {
                // Arguments beyond the third are not passed to string.Format. With five arguments,
                // only the first three format items can be filled, though all five still go into
                // Parameters below.
                switch (serverError.arguments.Length)
                {
                    case 0:
                        viqError.InnerErrorDescription = UIText.Get(serverError.errorID);
                        break;
                    case 1:
                        viqError.InnerErrorDescription = string.Format(UIText.Get(serverError.errorID),
                                                                       serverError.arguments[0].value);
                        break;
                    case 2:
                        viqError.InnerErrorDescription = string.Format(UIText.Get(serverError.errorID),
                                                                       serverError.arguments[0].value,
                                                                       serverError.arguments[1].value);
                        break;
                    case 3:
                        viqError.InnerErrorDescription = string.Format(UIText.Get(serverError.errorID),
                                                                       serverError.arguments[0].value,
                                                                       serverError.arguments[1].value,
                                                                       serverError.arguments[2].value);
                        break;
                    default:
                        viqError.InnerErrorDescription = string.Format(UIText.Get(serverError.errorID),
                                                                       serverError.arguments[0].value,
                                                                       serverError.arguments[1].value,
                                                                       serverError.arguments[2].value);
                        break;
                }
                // Parameters is created only when there is at least one argument; for an empty
                // array it is not assigned.
                if (serverError.arguments.Length > 0)
                {
                    viqError.Parameters = new List<string>();
                    for (int i = 0; i < serverError.arguments.Length; i++)
                    {
                        viqError.Parameters.Add(serverError.arguments[i].value);
                    }
                }
                viqError.InnerErrorMessage = serverError.message;
                // A null server message is stored as an empty string.
                if (viqError.InnerErrorMessage == null)
                {
                    viqError.InnerErrorMessage = "";
                }
            }
            return viqError;
        }
        #endregion



        #region Rule Methods

        /// <summary>
        /// Adds the rule.
        /// </summary>
        /// <param name="cameraID">The camera ID.</param>
        /// <param name="rule">The rule.</param>
        public ServerViqID AddRule(ServerViqID cameraID, UIRule rule)
        {
            ServerViqID retVal;

            try
            {
                _log.WriteInfo( "--> AddRule {0}: {1}", rule.Name, rule.ToString());
                // The rule is sent in raw form, and the returned ID is stored on the rule. After
                // success, rule.ID names the server's copy.
                retVal = _wsProxy.addRule(_sessionID, cameraID, rule.ConvertToRaw());
                rule.ID = retVal;

                _log.WriteInfo("<-- AddRule");
            }
            catch (Exception ex)
            {
                // Returns null on failure. rule.ID is only assigned if addRule itself returned.
                HandleServerExceptions(ex, true);
                return null;
            }

            return retVal;
        }

        /// <summary>
        /// Updates the rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public ServerViqID UpdateRule(UIRule rule)
        {
            ServerViqID newID;
            // The rule's current ID, with its version, identifies the copy being replaced. On
            // success only the version is copied back from the returned ID.
            ServerViqID origID = rule.ID;

            try
            {
                _log.WriteInfo("--> UpdateRule {0}", rule.Name);
                newID = _wsProxy.updateRule(_sessionID, origID, rule.ConvertToRaw());
                // An invalid reply is turned into ErrServerUnknown so it takes the common handling
                // path and returns null.
                if (!ServerViqID.IsValid(newID))
                {
                    _log.WriteError("UpdateRule returned invalid id");
                    throw new CyvitixException("ErrServerUnknown");
                }

                rule.ID.SetVersion(newID.GetVersion());
                _log.WriteInfo("<-- UpdateRule");
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
            return newID;
        }

        /// <summary>
        /// Deletes the rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public void DeleteRule(UIRule rule)
        {
            // A null rule, or one whose ID is null or invalid, is skipped with no server call and
            // no log entry.
            if (rule == null)
                return;
            ServerViqID ruleID = rule.ID;
            if (ruleID == null || !ruleID.IsValid())
                return;

            _log.WriteInfo("--> DeleteRule {0}", rule.Name);
            try
            {
                _wsProxy.deleteRule(_sessionID, ruleID);

                _log.WriteInfo("<-- DeleteRule");
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Gets the rule.
        /// </summary>
        /// <param name="id">The id.</param>
        public UIRule GetRule(ServerViqID id)
        {
            // Requires a caller off the GUI thread.
            MiscUtils.CheckNotInGuiThread();

            RawRule rawRule = null;
            try
            {
                _log.WriteInfo( "--> GetRule {0}", id.ToString());
                rawRule = _wsProxy.getRule(_sessionID, id);
                if (rawRule == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }
                _log.WriteInfo( "<-- GetRule");
            }
            catch (Exception ex)
            {
                // Passes false where the neighbouring methods pass true; the flag is interpreted
                // inside HandleServerExceptions.
                HandleServerExceptions(ex, false);
                return null;
            }
            // The conversion happens after the try, so an exception from the UIRule constructor
            // reaches the caller.
            return new UIRule(rawRule);

        }

        public List<UIRule> GetCameraRules(ServerViqID cameraID)
        {
            MiscUtils.CheckNotInGuiThread();

            try
            {
                _log.WriteInfo( "--> GetCameraRules");
                RawRule[] raws = _wsProxy.getCameraRules(_sessionID, cameraID);
                _log.WriteInfo("<-- GetCameraRules");
                // The array goes to convertRawRuleArray inside the try, whether or not it is null,
                // so conversion failures also go to HandleServerExceptions.
                return convertRawRuleArray(raws);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        #endregion

        #region Camera Websettings Methods

        /// <summary>
        /// Gets the camera web setting values to the UI for the specific camera.
        /// </summary>
        /// <param name="camera">The camera whose web settings are to be retrieved.</param>
        /// <returns>The currently cached web settings</returns>
        public ServerTypedNamedValue[] GetCameraSettings(UICamera camera, String[] settingNames)
        {
            try
            {
                // Returns the server's array as it arrives, for the named settings only, or null
                // on failure.
                ServerTypedNamedValue[] settings = _wsProxy.getCameraSettings(_sessionID, camera.ID, settingNames);
                return settings;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Applies the changed camera settings to the cameras for the all the cameras that were in the edit group.
        /// </summary>
        /// <param name="camera">The camera whose settings are to be updted.</param>
        /// <param name="values">The view model's list of new current settings</param>
        public void SetCameraSettings(UICamera camera, ServerTypedNamedValue[] values)
        {
            try
            {
                // The values are sent as given. Nothing on the UICamera is changed locally.
                _wsProxy.setCameraSettings(_sessionID, camera.ID, values);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        public void RestoreFactoryCameraSettings(UICamera camera)
        {
            try
            {
                // Asks the server to reset the camera's settings. The local UICamera is not
                // refreshed here.
                _wsProxy.restoreFactoryCameraSettings(_sessionID, camera.ID);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Restores the specified camera to factory imager settings
        /// </summary>
        /// <param name="camera">The camera.</param>
        public void RestoreFactoryCameraImagerSettings(UICamera camera)
        {
            try
            {
                // Separate reset for imager settings. It leaves the settings covered by
                // RestoreFactoryCameraSettings to that method.
                _wsProxy.restoreFactoryCameraImagerSettings(_sessionID, camera.ID);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Saves factory settings permanently
        /// </summary>
        /// <param name="camera">The camera whose settings are to be saved permanently.</param>
        public void SaveCameraImagerSettings(UICamera camera)
        {
            // PSIA cameras return before any server call, so this is a no-op for them.
            // SaveCameraSettings does the same.
            if (camera.IsPsia)
            {
                return;
            }

            try
            {
                _wsProxy.saveCameraImagerSettings(_sessionID, camera.ID);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Saves factory settings permanently
        /// </summary>
        /// <param name="camera">The camera whose settings are to be saved permanently.</param>
        public void SaveCameraSettings(UICamera camera)
        {
            // Same PSIA skip as in SaveCameraImagerSettings.
            if (camera.IsPsia)
            {
                return;
            }

            try
            {
                _wsProxy.saveCameraSettings(_sessionID, camera.ID);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }
        /// <summary>
        /// Manually focus a camera
        /// </summary>
        public void MechanicalFocus(UICamera camera, int focus)
        {
            // Has no try/catch: proxy exceptions go straight to the caller, unlike the PTZ calls.
            _wsProxy.setCameraFocus(_sessionID, camera.ID, focus);
        }

        /// <summary>
        /// Manually zoom a camera
        /// </summary>
        public void MechanicalZoom(UICamera camera, int zoom)
        {
            // Has no try/catch, like MechanicalFocus. The zoom value is passed unchecked.
            _wsProxy.setCameraZoom(_sessionID, camera.ID, zoom);
        }

        /// <summary>
        /// Request to calibrate the iris
        /// </summary>
        public void CalibrateIris(UICamera camera)
        {
            // Has no try/catch, like the two mechanical calls above.
            _wsProxy.calibrateIris(_sessionID, camera.ID);
        }
        #endregion Camera WebSettings methods

        #region ROI Methods
        /// <summary>
        /// Gets the roi.
        /// </summary>
        /// <param name="roiId">The roi id.</param>
        public UIRoi GetRoi(ServerViqID roiId)
        {
            // Requires a caller off the GUI thread.
            MiscUtils.CheckNotInGuiThread();

            try
            {
                ServerRoi serverRoi = _wsProxy.getRoi(_sessionID, roiId);
                // A null reply becomes ErrServerUnknown, and null is returned after handling.
                if (serverRoi == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }
                else
                {
                    return new UIRoi(serverRoi);
                }
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Adds the roi.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="roi">The roi.</param>
        public ServerViqID AddRoi(UICamera camera, UIRoi roi)
        {
            try
            {
                ServerRoi serverRoi = roi.ConvertToRaw();
                // Only the raw data is sent. The returned ID is checked before any local state
                // changes, so a failed add leaves roi.CameraID untouched.
                ServerViqID newID = _wsProxy.addRoi(_sessionID, camera.ID, serverRoi.data);
                if (newID == null || !newID.IsValid())
                {
                    throw new CyvitixException("ErrServerUnknown");
                }

                serverRoi.id = newID;
                serverRoi.cameraId = camera.ID;
                // The UI object gains its camera link only after the server accepted it.
                roi.CameraID = camera.ID;
                // The server's ID is expected to equal the ID the roi already has. newID is
                // returned either way.
                Logger.Assert(newID == roi.ID);
                return newID;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Updates the roi.
        /// </summary>
        /// <param name="roi">The roi.</param>
        public ServerViqID UpdateRoi(UIRoi roi)
        {
            try
            {
                ServerRoi serverRoi = roi.ConvertToRaw();
                ServerViqID newID = _wsProxy.updateRoi(_sessionID, roi.ID, serverRoi.data);

                // Here only a null reply is turned into ErrServerUnknown. A non-null reply has its
                // version copied into roi.ID.
                if (newID == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }
                roi.ID.SetVersion(newID.GetVersion());
                return newID;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Deletes the roi.
        /// </summary>
        /// <param name="roiId">The roi id.</param>
        public void DeleteRoi(ServerViqID roiId)
        {
            try
            {
                // The ID is passed through as given and errors go to HandleServerExceptions.
                _wsProxy.deleteRoi(_sessionID, roiId);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Deletes the roi.
        /// </summary>
        /// <param name="roi">The roi.</param>
        public void DeleteRoi(UIRoi roi)
        {
            // Delegates by ID to the overload above, sharing its error handling.
            DeleteRoi(roi.ID);
        }

        #endregion

        #region LOI Methods
        /// <summary>
        /// Gets the loi.
        /// </summary>
        /// <param name="loiId">The loi id.</param>
        public UILoi GetLoi(ServerViqID loiId)
        {
            try
            {
                // Same shape as GetRoi, without the GUI-thread guard: a null reply becomes
                // ErrServerUnknown and null is returned.
                ServerLoi serverLoi = _wsProxy.getLoi(_sessionID, loiId);
                if (serverLoi == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }
                else
                {
                    return new UILoi(serverLoi);
                }
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Adds the loi.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="loi">The loi.</param>
        public ServerViqID AddLoi(UICamera camera, UILoi loi)
        {
            try
            {
                ServerLoi serverLoi = loi.ConvertToRaw();
                // Same steps as AddRoi: the data is sent, and the ID is checked before
                // loi.CameraID is set.
                ServerViqID newID = _wsProxy.addLoi(_sessionID, camera.ID, serverLoi.data);
                if (newID == null || !newID.IsValid())
                {
                    throw new CyvitixException("ErrServerUnknown");
                }

                serverLoi.id = newID;
                serverLoi.cameraId = camera.ID;
                loi.CameraID = camera.ID;
                // The server's ID is expected to equal loi.ID already; newID is returned either
                // way.
                Logger.Assert(newID == loi.ID);
                return newID;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Updates the loi.
        /// </summary>
        /// <param name="loi">The loi.</param>
        public ServerViqID UpdateLoi(UILoi loi)
        {
            try
            {
                ServerLoi serverLoi = loi.ConvertToRaw();
                ServerViqID newID = _wsProxy.updateLoi(_sessionID, loi.ID, serverLoi.data);
                // Only a null reply counts as failure. Otherwise the version is copied into
                // loi.ID, as in UpdateRoi.
                if (newID == null)
                {
                    throw new CyvitixException("ErrServerUnknown");
                }
                loi.ID.SetVersion(newID.GetVersion());
                return newID;
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Deletes the Loi.
        /// </summary>
        /// <param name="loiId">The loi id.</param>
        public void DeleteLoi(ServerViqID loiId)
        {
            try
            {
                _wsProxy.deleteLoi(_sessionID, loiId);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Deletes the LOI.
        /// </summary>
        /// <param name="loi">The loi.</param>
        public void DeleteLoi(UILoi loi)
        {
            // Delegates by ID to the overload above.
            DeleteLoi(loi.ID);
        }
        #endregion

        #region Privacy Masks Methods
        /// <summary>
        /// Gets all privacy mask rois.
        /// </summary>
        public List<UIRoi> GetAllPrivacyMasks(UICamera camera)
        {
            // Returns a list in every case. It is empty when the server has no masks or the call
            // fails, and it holds the masks converted so far if a UIRoi constructor throws part
            // way.
            List<UIRoi> rois = new List<UIRoi>();

            try
            {
                ServerRoi[] serverRois = _wsProxy.getAllPrivacyMasks(_sessionID, camera.ID);
                if ((serverRois != null) && (serverRois.Length > 0))
                {
                    foreach (ServerRoi roi in serverRois)
                    {
                        UIRoi uiroi = new UIRoi(roi);
                        rois.Add(uiroi);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }

            return rois;
        }

        /// <summary>
        /// Deletes the privacy mask.
        /// </summary>
        /// <param name="uiroi">The roi.</param>
        public void DeletePrivacyMask(UIRoi uiroi)
        {
            try
            {
                // Privacy masks are UIRoi objects but are removed through their own server call,
                // not DeleteRoi.
                _wsProxy.deletePrivacyMask(_sessionID, uiroi.ID);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }

        /// <summary>
        /// Adds the privacy mask.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="uiroi">The roi.</param>
        public void AddPrivacyMask(UICamera camera, UIRoi uiroi)
        {
            try
            {
                // Like AddRoi but returns nothing. Success shows only through uiroi.CameraID being
                // set.
                ServerRoi newcopyRoi = uiroi.ConvertToRaw();

                ServerViqID viqResult = _wsProxy.addPrivacyMask(_sessionID, camera.ID, newcopyRoi.data);

                if (viqResult == null || !viqResult.IsValid())
                {
                    throw new CyvitixException("ErrServerUnknown");
                }

                newcopyRoi.id = viqResult;
                newcopyRoi.cameraId = camera.ID;
                uiroi.CameraID = camera.ID;
                Logger.Assert(viqResult == uiroi.ID);
            }
            catch (Exception ex)
            {
                HandleServerExceptions(ex, true);
            }
        }
        #endregion
        #region Incident Methods

        /// <summary>
        /// Gets the active camera incidents.
        /// </summary>
        /// <param name="cameraId">The camera id.</param>
        public List<UIIncident> GetActiveCameraIncidents(ServerViqID cameraId)
        {
            // Requires a caller off the GUI thread.
            MiscUtils.CheckNotInGuiThread();

            try
            {
                _log.WriteSystem( "---> GetActiveCameraIncidents for {0}", cameraId.ToStringShort());
                ServerIncident[] rawIncidents = _wsProxy.getActiveCameraIncidents(_sessionID, cameraId);
                _log.WriteSystem( "<-- GetActiveCameraIncidents for {0}", cameraId.ToStringShort());

                // A null server reply gives null rather than an empty list.
                if (rawIncidents == null)
                {
                    return null;
                }

                // convert to ViewModel objects
                var vms = convertRawIncidentArray(rawIncidents);

                return vms;
            }
            catch (Exception ex)
            {
                // The failure is logged as the closing marker, so the log still pairs with the
                // opening line.
                _log.WriteSystem("<-- *** GetActiveCameraIncidents for {0} failed", cameraId.ToStringShort());
                HandleServerExceptions(ex, true);
                return null;
            }
        }

        public List<UIIncident> GetLatestIncidents()
        {
            MiscUtils.CheckNotInGuiThread();

            // Returns null without contacting the server while the session is not logged in.
            if (!_isLoggedIn)
            {
                return null;
            }

            try
            {
                // ForceServerException injects a single failure. It is reset before throwing, so
                // only the next call fails, and that call takes the normal catch path.
                if (ForceServerException)
                {
                    ForceServerException = false;
                    throw new Exception("Forced Server Exception");
                }


                ServerIncident[] rawIncidents = _wsProxy.getLatestIncidents(_sessionID);
                if (rawIncidents == null)
                {
                    return null;
                }

                // convert to ViewModel objects
                var vms = convertRawIncidentArray(rawIncidents);

                return vms;

            }
            catch (Exception ex)
            {
                // A FormatException wrapped in an InvalidOperationException is inspected for a bad
                // incident timestamp before the general handling.
                if (ex is InvalidOperationException && ex.InnerException != null && ex.InnerException is FormatException)
                {
                    // NOTE: Known issue with the camera sometimes outputting bad time values:  Example:
                    // Problem deserializing: <?xml version="1.0" encoding="utf-16"?><dateTime>2000-0</dateTime>

                    string msg = ex.InnerException.Message;

                    // The successive B.Rip calls on msg, first with a quote and then with '-',
                    // produce houseOfCards and firstNum from the exception text.
                    B.Rip(ref msg, "'");

                    string houseOfCards = B.Rip(ref msg, "'");
                    string firstNum = B.Rip(ref houseOfCards, "-");
                    // Two candidate timestamps are built: the remainder behind a fixed year
                    // prefix, and firstNum joined to the remainder as received.
                    string DefaultTime_SelectOne = "2000-" + houseOfCards;
                    string ZeroYear_Problem = firstNum + "-" + houseOfCards;

                    int intfn = B.ParseIntNeutral(firstNum);
                    int currYear = D.Now.Year;

                    string xmlDefaultTime = "<?xml version=\"1.0\" encoding=\"utf-16\"?><dateTime>" + DefaultTime_SelectOne + "</dateTime>";
                    string xmlProblemTime = "<?xml version=\"1.0\" encoding=\"utf-16\"?><dateTime>" + ZeroYear_Problem + "</dateTime>";
                    D? defaultTime = B.DeserializeObjectFromXmlString(xmlDefaultTime, typeof(D?), false) as D?;
                    D? problemTime = B.DeserializeObjectFromXmlString(xmlProblemTime, typeof(D?), true) as D?;

                    // The timestamp counts as bad only if the fixed-year form deserializes and the
                    // received form does not. Then a leading number of 0, or one beyond next year,
                    // is logged and null is returned without HandleServerExceptions. With current
                    // year Y, firstNum Y+1 falls through and Y+2 returns early.
                    if (defaultTime.HasValue && !problemTime.HasValue)
                    {
                        if (intfn == 0 || intfn > currYear + 1)
                        {
                            _log.WriteError("!!! GetLatestIncidents failed.  Incident time is bad: " + ex.InnerException.Message);
                            return null;
                        }
                    }

                }

                // Every other failure, including bad-time cases that do not meet the year test, is
                // logged and handled, and null is returned.
                _log.WriteInfo("<--- *** GetLatestIncidents failed");
                HandleServerExceptions(ex, true);
                return null;
            }
        }


        #endregion
    }
}
