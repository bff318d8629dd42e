/*
 * Starts asynchronous camera and rule operations for the DataManager and handles their
 * completions. Some methods run blocking web-service calls on a background thread through
 * MiscUtils.DoThread, whose second delegate receives the thrown exception or null. Others pass an
 * AsynchTransactionData token to the _wsw async methods and let handlers such as
 * getCameraCompleted finish the work. The token carries the caller, a parameter and Parameter2,
 * and counts expected completions through TotalNumberOfOperations and AtomicOperationCompleted.
 * Wake-up login threads are registered in _goodMorningThreads, keyed by short camera ID, so that
 * only one per camera stays registered at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Threading;

using TelviTec.WebServiceProxy;
using TelviTec.FusionView;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

using Progress = TelviTec.FusionView.Utilities.ProgressController;



namespace TelviTec.FusionView.UILogic
{
    public partial class DataManager
    {

        #region Public methods

        // Delete camera:
        public void DeleteCameraAsync(object caller, UICamera camera)
        {
            // A null camera or an invalid ID returns silently, without starting progress or
            // raising any event.
            if (camera == null || !camera.ID.IsValid())
            {
                return;
            }

            // abortGoodMorning is called with the ID before the token and the delete thread are
            // created.
            abortGoodMorning(camera.ID);

            // The token is not passed to _wsw. It is completed only in the completion delegate
            // below, and Progress.Start here is paired with Progress.Finish there.
            AsynchTransactionData token = new AsynchTransactionData(caller, (object)camera, AsyncTransactionType.Simple, false);
            Progress.Start();

            // DoThread takes a thread name, a timeout, the work delegate, a completion delegate
            // that receives the exception (or null) and a priority.
            MiscUtils.DoThread("DeleteCamera_" + camera.ID, WebServiceWrapper.AsyncTimeoutMilliseconds, delegate()
                                                                                                {
                                                                                                    _wsw.DeleteCamera(camera);
                                                                                                },
            (ex) =>
            {
                // The completion runs whether or not the delete threw, so the token and progress
                // bar are always closed first.
                token.AtomicOperationCompleted();
                Progress.Finish();
                // The exception is turned into a CyvitixError only so that it can be logged.
                // Callers get no error back.
                CyvitixError err = null;
                if (ex != null)
                {
                    err = new CyvitixError(ex.Message);
                }
                if (err != null)
                {
                    _log.WriteError("Error in DeleteCameraAsync for {0}: {1}", camera.ID.ToStringShort(), err.FullErrorDescription);
                }
                // Cleanup runs even after a failed server delete, so the camera leaves the local
                // tree in both cases.
                handleCameraDeleted(camera.ID);
                RemoveCamera(camera.ID);
            },
            ThreadPriority.BelowNormal);
        }

        // Rename camera:
        public void RenameCameraAsync(object caller, UICamera camera, string newName)
        {
            // The token records this DataManager as its caller, and Parameter2 keeps the old name
            // for whichever handler completes the rename.
            AsynchTransactionData token = new AsynchTransactionData(this, (object)camera, AsyncTransactionType.Simple, false);
            string oldName = camera.Name;
            token.Parameter2 = oldName;
            _log.WriteSysDebug("--> RenameCameraAsync from {0} to {1}", oldName, newName);

            // Set before any branch, so every path below, including the two early returns, starts
            // with the camera marked not accessible.
            camera.Accessible = false;

            // If the name is unchanged or the camera is not logged in, no server call is made.
            // updateCameraCompleted runs synchronously with a null error.
            if (oldName == newName)
            {
                updateCameraCompleted(camera, token, null);
                return;
            }
            if (camera.IsLoggedIn == false)
            {
                updateCameraCompleted(camera, token, null);    // raise the event anyway 
                return;
            }

            // Channels and video servers get the new name as a separate argument. A plain camera
            // has RawName changed locally first, because UpdateCameraAsync sends the whole camera
            // object.
            if (camera.IsChannel)
            {
                _log.WriteVerbose(String.Format("Renaming channel {0} from {1} to {2}", camera.ID.ToStringShort(), camera.Name, newName));
                _wsw.RenameChannelAsync(camera, newName, token);
            }
            else if (camera.IsVideoServer)
            {
                _log.WriteVerbose(String.Format("Renaming Video Server {0} from {1} to {2}", camera.ID.ToStringShort(), camera.Name, newName));
                _wsw.RenameVideoServerAsync(camera, newName, token);
            }
            else
            {
                _log.WriteVerbose(String.Format("Renaming camera {0} from {1} to {2}", camera.ID, camera.Name, newName));
                camera.RawName = newName;
                _wsw.UpdateCameraAsync(camera, token);
            }
        }

        // Get camera group content:
        public bool GetCameraGroupContentAsync(object caller, UICameraGroup group)
        {
            // Convenience overload: always lets the transaction control the progress bar and
            // discards the error.
            CyvitixError err;
            return GetCameraGroupContentAsync(caller, group, true, out err);
        }

        public bool GetCameraGroupContentAsync(object caller, UICameraGroup group, bool controlProgressBar, out CyvitixError err)
        {
            // A null group or an invalid ID sets err, returns false and starts no thread.
            if (group == null || ServerViqID.IsValid(group.ID) == false)
            {
                err = new CyvitixError("ErrInvalidParameter", "group");
                _log.WriteError("--->GetCameraGroupContentAsync: " + err.FullErrorDescription);
                return false;
            }

            _log.WriteSystem("--->GetCameraGroupContentAsync: group name: '" + group.Name + "', group ID: " + group.ID);
            // err is null once the thread is queued. Later failures inside the thread are only
            // logged, so true means "started", not "succeeded".
            err = null;

            MiscUtils.DoThread("GetCameraGroupContentAsyncThread", 10000,
                delegate()
                {
                    // The token is created on the worker thread, so each call gets its own token.
                    AsynchTransactionData token = new AsynchTransactionData(caller, (object)group, AsyncTransactionType.GetCameraGroupContentAsync, controlProgressBar);

				    List<ServerViqID> cameras = new List<ServerViqID>();

                    // CamerasInProgress is shared state. Each call clears it and refills it with
                    // this group's non-channel cameras.
                    CamerasInProgress.Clear();

				    foreach (ServerViqID cameraId in group.AllCameraIDs)
				    {
                        // Entries with a channelId are skipped, so only whole cameras are fetched
                        // here.
                        if (cameraId != null && string.IsNullOrEmpty(cameraId.channelId))
					    {
						    // When DebugIni.DontAutoDiscover is set and CamerasFromCamerasXml
						    // exists, only IDs listed in that dictionary are kept. Otherwise every
						    // non-channel ID is kept.
						    if (!DebugIni.DontAutoDiscover || this.CamerasFromCamerasXml == null || this.CamerasFromCamerasXml.ContainsKey(cameraId))
						    {
							    cameras.Add(cameraId);
                                CamerasInProgress.Add(cameraId);
						    }
					    }
				    }
                    // With no cameras left, the thread returns before TotalNumberOfOperations is
                    // set, and no completion goes through the token.
                    if (cameras == null || cameras.Count == 0)
                    {
                        return;
                    }

                    // One completion is expected per kept camera. For example, three kept IDs mean
                    // the token waits for three AtomicOperationCompleted calls.
                    token.TotalNumberOfOperations = cameras.Count;

                    foreach (ServerViqID cameraId in cameras)
                    {
                        UICamera cam = FindCamera(cameraId);

                        // Unknown or uninitialized cameras are fetched from the server. Cameras
                        // that are already initialized skip the server and are queued to
                        // getCameraFor_GetCameraGroupContentCompleted on the UI dispatcher with a
                        // null error.
                        if (cam == null || cam.Initialized == false)
                        {
                            _log.WriteDebugCamera("GetCameraGroupContentAsync: got camera ID: {0}", cameraId);
                            _wsw.GetCameraAsync(cameraId, token);
                        }
                        else
                        {
                            // BeginInvoke queues the handler and returns at once, so the loop does
                            // not wait for the UI thread.
                            Dispatcher disp = EventsHelper.UIDispatcher;
                            disp.BeginInvoke(new GenericEventHandler<ServerViqID, UICamera, AsynchTransactionData, CyvitixError>(getCameraFor_GetCameraGroupContentCompleted),
                                cameraId, cam, token, null);
                        }
                    }
                },
                delegate(Exception ex)
                {
                    // The completion only logs. An exception thrown inside the worker is not
                    // reported to the caller.
                    if (ex != null)
                    {
                        _log.WriteError("Exception in GetCameraGroupContentAsync: " + ex.Message);
                    }
                    _log.WriteSysDebug("<--- GetCameraGroupContentAsync");
                },
                ThreadPriority.BelowNormal);
            return true;
        }

        // Get rules for camera group:
        public bool GetRulesForCameraGroupAsync(object caller, UICameraGroup group, bool addRulesToFiltered)
        {
            CyvitixError err;
            // The public entry point always controls the progress bar and discards the error
            // detail.
            return getRulesForCameraGroupAsync(caller, group, addRulesToFiltered, true, out err);
        }

        // Update rule:
        public void UpdateRuleAsync(UIRule rule)
        {
            _log.WriteDebugRule("--->UpdateRuleAsync");
            AsynchTransactionData token = new AsynchTransactionData(this, rule, AsyncTransactionType.Simple, false);
            // Progress is started here, but _wsw.UpdateRuleAsync receives only the rule.
            Progress.Start();

            _wsw.UpdateRuleAsync(rule);
        }


        public bool GoodMorningCameraAsync(ServerViqID cameraId, string userName, string password, bool reLoginToCamera)
        {
            // The checks before the thread returns false without starting one in these cases: the
            // camera is unknown; the camera is deleted; or the camera is already logged in with
            // user info and reLoginToCamera is false. When reLoginToCamera is false, a failed
            // login and a busy, not-connected camera also return false.
            UICamera knownCamera = FindCamera(cameraId);
            if (knownCamera == null)
            {
                _log.WriteError("GoodMorningCamera: Did not find camera {0}", cameraId.ToStringShort());
                return false;
            }
            if (reLoginToCamera == false && knownCamera.IsLoggedIn && knownCamera.UserInfoObtained)
            {
                _log.WriteDebugCamera("Ignoring GoodMorningCamera {0}: camera is loggged in and user info obtained", cameraId.ToStringShort());
                return false;
            }
            if (isCameraDeleted(cameraId))
            {
                _log.WriteDebugCamera("Ignoring GoodMorningCamera {0}: camera is deleted", cameraId.ToStringShort());
                return false;
            }
            if (reLoginToCamera == false)
            {
                if (knownCamera.HasLoginFailed)
                {
                    _log.WriteDebugCamera("Ignoring GoodMorningCamera {0}: camera state = {1}", cameraId.ToStringShort(), knownCamera.StateText);
                    return false;
                }
                if (knownCamera.IsBusy && knownCamera.State == UICamera.NOT_CONNECTED)
                {
                    _log.WriteDebugCamera("Ignoring GoodMorningCamera {0}: camera is Busy", cameraId.ToStringShort());
                    return false;
                }
            }

            // The thread name includes a prefix, while the registry below is keyed by the short ID
            // alone.
            string key = "GoodMorningCamera_" + cameraId.ToStringShort();

            // This check is a quick rejection only. The lock is released before the thread starts,
            // so two callers can both pass it, and the second check inside the thread decides.
            lock (_goodMorningThreads)
            {
                if (_goodMorningThreads.ContainsKey(cameraId.ToStringShort()))
                {
                    _log.WriteDebugCamera("Cannot start GoodMorningCamera {0}: it's a duplicate request", cameraId.ToStringShort());
                    return false;
                }
            }

            // Captured by both delegates. It lets the completion of a rejected duplicate skip
            // cleanup, so it does not remove the entry of the thread that did register.
            bool duplicated = false;

            // A timeout of 10,000,000 ms is about 2.8 hours, which leaves room for a slow login
            // followed by several server calls.
            MiscUtils.DoThread(key, 10000000,
                delegate()
                {
                    // The check, the registration and the event happen under one lock, so only one
                    // thread per short ID can register.
                    lock (_goodMorningThreads)
                    {
                        if (_goodMorningThreads.ContainsKey(cameraId.ToStringShort()))
                        {
                            _log.WriteDebugCamera("Cannot start GoodMorningCamera {0}: it's a duplicate request", cameraId.ToStringShort());
                            duplicated = true;
                            return;
                        }
                        _log.WriteDebugCamera("Starting GoodMorningCamera {0}", cameraId.ToStringShort());
                        // The running thread is stored, and _eventCameraWakingUpChanged fires on
                        // registration here and again on removal in the completion.
                        _goodMorningThreads[cameraId.ToStringShort()] = Thread.CurrentThread;
                        EventsHelper.Fire(_eventCameraWakingUpChanged, cameraId);
                    }
                    _log.WriteDebugCamera("GoodMorningCamera {0}: initial camera state = {1}", cameraId.ToStringShort(), knownCamera.StateText);
                    // A login is attempted only when the camera is connected but not logged in, or
                    // when a re-login is forced.
                    if (knownCamera.State == UICamera.CONNECTED_NOT_LOGGED_IN || reLoginToCamera)
                    {
                        _sm.LoginToCamera(cameraId, userName, password);
                        // An empty user name and password are treated as a logoff. The thread ends
                        // right after LoginToCamera, and the completion still unregisters it.
                        if (userName == "" && password == "")
                        {
                            _log.WriteDebugCamera("GoodMorningCamera {0}: finishing thread due to logoff from camera", cameraId.ToStringShort());
                            return;
                        }
                    }


                    // Deletion is rechecked before and after the server fetch and after restoring
                    // incidents. Throwing ErrCameraDeleted ends the thread through the exception
                    // path of the completion.
                    if (isCameraDeleted(cameraId))
                    {
                        throw new CyvitixException("ErrCameraDeleted", cameraId.ToStringShort());
                    }

                    UICamera camera = _wsw.GetCamera(cameraId);

                    if (isCameraDeleted(cameraId))
                    {
                        throw new CyvitixException("ErrCameraDeleted", cameraId.ToStringShort());
                    }

                    // A null result is only logged here. It still goes through updateCameraInTree,
                    // and the check below ends the thread.
                    if (camera == null)
                    {
                        _log.WriteDebugCamera("GoodMorningCamera {0}: failed to get camera - returning", cameraId.ToStringShort());
                    }

                    // knownCamera now refers to the object returned by updateCameraInTree, and its
                    // IsChannel value is used below.
                    knownCamera = updateCameraInTree(camera);
                    if (camera == null || knownCamera == null)
                    {
                        _log.WriteDebugCamera("GoodMorningCamera {0}: detected camera was deleted - returning", cameraId.ToStringShort());
                        return;
                    }

                    _log.WriteDebugCamera("GoodMorningCamera {0}: camera state = {1}", cameraId.ToStringShort(), camera.StateText);
                    // A camera that is not logged in ends the thread before its incidents are
                    // restored or user info is requested.
                    if (camera.State != UICamera.CONNECTED_LOGGED_IN)
                    {
                        _log.WriteDebugCamera("GoodMorningCamera {0}: camera is not logged in - returning", cameraId.ToStringShort());
                        return;
                    }

                    IncidentManager.GetInstance().RestoreIncidentsForCamera(camera.ID);

                    if (isCameraDeleted(cameraId))
                    {
                        throw new CyvitixException("ErrCameraDeleted", cameraId.ToStringShort());
                    }

                    // Channels skip user info. Only non-channel cameras that are logged in fire
                    // the logged-in event and save the camera tree.
                    if (knownCamera.IsChannel == false)
                    {
                        ServerUser myUser;
                        ServerUserGroup myGroup;
                        _wsw.GetCameraUserInfo(cameraId, out myUser, out myGroup);
                        if (camera.IsLoggedIn)
                        {
                            EventBroadcaster.FireEventCameraLoggedIn(cameraId, myUser, myGroup);

                            _log.WriteVerbose("GoodMorningCameraAsync: camera.IsLoggedIn - SaveCameraTreeToFile()");
                            SaveCameraTreeToFile();
                        }
                    }
                },
                delegate(Exception ex)
                {
                    // A duplicate never registered itself, so it returns without touching
                    // _goodMorningThreads.
                    if (duplicated)
                    {
                        // Quit, don't clean up global tables
                        return;
                    }
                    // The entry is removed and the event fired after any registered run, whether
                    // it finished, returned early or threw.
                    lock (_goodMorningThreads)
                    {
                        _goodMorningThreads.Remove(cameraId.ToStringShort());
                        EventsHelper.Fire(_eventCameraWakingUpChanged, cameraId);
                    }
                    if (ex != null)
                    {
                        _log.WriteError("Exception in GoodMorningCamera {0}: {1}", cameraId.ToStringShort(), ex.Message);
                        // Only a CyvitixException with ErrorId "ErrCommunicationError" starts a
                        // logoff thread. Its completion shows the error text whether or not the
                        // logoff itself threw. Other exceptions are only logged.
                        if (ex is CyvitixException)
                        {
                            CyvitixError err = (ex as CyvitixException).Error;
                            if (err != null)
                            {
                                if (err.ErrorId == "ErrCommunicationError")
                                {
                                    MiscUtils.DoThread("LogoffCamera_" + cameraId.ToStringShort(), 10000,
                                        delegate()
                                        {
                                            _wsw.LogoffFromCamera(cameraId);
                                        },
                                        delegate(Exception exx) 
                                        { 
                                            CyvitixMessageBox.ShowErrorText(UIText.Format("ErrGoodMorningCommunicationError", cameraId)); 
                                        },
                                        System.Threading.ThreadPriority.BelowNormal);
                                }
                            }
                        }
                        return;
                    }
                    // When nothing was thrown, the final state is looked up again and logged, and
                    // UpdateImageUri runs if the camera still exists.
                    UICamera camera = FindCamera(cameraId);
                    if (camera != null)
                    {
                        if (camera.State == UICamera.CONNECTED_LOGGED_IN)
                        {
                            _log.WriteDebugCamera("GoodMorningCamera {0} finished OK", cameraId.ToStringShort());
                        }
                        else if (camera.State == UICamera.CONNECTED_NOT_LOGGED_IN && camera.IsBusy == false)
                        {
                            _log.WriteWarning("GoodMorningCamera {0} finished, but camera is still Connected", cameraId.ToStringShort());
                        }
                        else
                        {
                            _log.WriteWarning("GoodMorningCamera {0} finished with camera state: {1}", cameraId.ToStringShort(), camera.StateText);
                        }
                        camera.UpdateImageUri();
                    }
                    else
                    {
                        _log.WriteWarning("GoodMorningCamera {0} finished, but camera doesn't exist anymore", cameraId.ToStringShort());
                    }
                },
                ThreadPriority.BelowNormal);
            return true;
        }
    
        // Get camera state
        public void UpdateCameraStateAsync(ServerViqID cameraId, bool postProcess = true)
        {
            // Captured so the worker can fetch the camera with GetCameraLocal and the completion
            // can apply it.
            UICamera camera = null;
            MiscUtils.DoThread("UpdateCameraState_" + cameraId.ToStringShort(), WebServiceWrapper.AsyncTimeoutMilliseconds,
                delegate()
                {
                    _log.WriteDebugCamera("--> UpdateCameraStateAsync {0}", cameraId.ToStringShort());
                    camera = _wsw.GetCameraLocal(cameraId);
                },
                delegate(Exception ex)
                {
                    // Exceptions go to HandleServerExceptions with false and the short ID. The
                    // state is not changed.
                    if (ex != null)
                    {
                        _wsw.HandleServerExceptions(ex, false, cameraId.ToStringShort());
                    }
                    else if (camera != null)
                    {
                        UICamera uiCamera = FindCamera(cameraId);
                        if (uiCamera != null)
                        {
                            uiCamera.UpdateState(camera);
                            // postProcess defaults to true. Passing false updates the state
                            // without postProcesCameraStateChanged.
                            if (postProcess)
                            {
                                postProcesCameraStateChanged(uiCamera);
                            }
                            _log.WriteVerbose("UpdateCameraStateAsync {0} completed. State: {1}; Busy: {2}", cameraId.ToStringShort(), uiCamera.StateText, uiCamera.IsBusy);
                        }
                    }
                    else
                    {
                        _log.WriteError("UpdateCameraStateAsync {0}: didn't find known camera. Ignoring", cameraId.ToStringShort());
                    }
                    _log.WriteDebugCamera("<-- UpdateCameraStateAsync {0} completed", cameraId.ToStringShort());
                },
                ThreadPriority.BelowNormal);
        }

        // private methods:

        // Get a rule async:
        void getRuleAsync(ServerViqID ruleID, int type)
        {
            // Here the token's Parameter is the integer type, not a camera.
            AsynchTransactionData token = new AsynchTransactionData(this, type, AsyncTransactionType.GetRuleAsync, false);
            _wsw.GetRuleAsync(ruleID, token);
        }

        // Get camera rules:
        bool getCameraRules(UICamera camera, AsynchTransactionData token)
        {
            // Returns false only for a null camera or an invalid ID. Rights or state failures
            // still return true after firing the error event.
            _log.WriteDebugRule("--> getCameraRules for {0}", camera == null ? "NULL" : camera.ID.ToStringShort());

            if (camera != null && ServerViqID.IsValid(camera.ID))
            {
                // Both the CONNECTED_LOGGED_IN state and the RulesRead right are required.
                // Otherwise the failure branch below reports which one was missing.
                if (camera.State == UICamera.CONNECTED_LOGGED_IN && _sm.IsAllowed(OperatorRights.RulesRead, camera.ID))
                {
                    // A video server counts as up to date only when it and every sub-camera are.
                    // For example, if the server is updated but one channel is not, the rules are
                    // fetched again.
                    bool rulesUpdated = camera.RulesUpdated;
                    if (camera.IsVideoServer)
                    {
                        foreach (UICamera channel in camera.SubCameras)
                        {
                            if (channel.RulesUpdated == false)
                            {
                                rulesUpdated = false;
                                break;
                            }
                        }
                    }

                    // Cached path: the token is completed first, then the event fires with
                    // whatever _ruleManager holds, which may be null.
                    if (rulesUpdated)
                    {
                        token.AtomicOperationCompleted();
                        List<UIRule> rules = _ruleManager.FindRulesForCamera(camera);
                        if (rules != null)
                        {
                            _log.WriteDebugRule("--> getCameraRules for {0} ignored, RulesUpdated.  Found {1} rules", camera.ID.ToStringShort(), rules.Count);
                        }
                        else
                        {
                            _log.WriteDebugRule("--> getCameraRules for {0} ignored, RulesUpdated. No rules", camera.ID.ToStringShort());
                        }

                        // The event depends on the transaction type. The group variant also passes
                        // token.Parameter as a UICameraGroup.
                        if (token.TransactionType == AsyncTransactionType.GetCameraRulesAsync)
                        {
                            EventsHelper.Fire(EventGetCameraRules, rules, camera, token, (CyvitixError)null);
                        }
                        else if (token.TransactionType == AsyncTransactionType.GetRulesForCameraGroupAsync)
                        {
                            EventsHelper.Fire(EventGetCameraRulesFor_GetRulesForCameraGroup, rules, token.Parameter as UICameraGroup, camera, token, (CyvitixError)null);
                        }
                        else
                        {
                            Logger.Fail("Invalid transaction type");
                        }
                    }
                    else
                    {
                        // For group requests, the token is wrapped with the camera, so each
                        // response can be tied to its camera while sharing the group's operation
                        // count.
                        switch (token.TransactionType)
                        {
                            case AsyncTransactionType.GetCameraRulesAsync:
                                _wsw.GetCameraRulesAsync(camera, token);
                                break;

                            case AsyncTransactionType.GetRulesForCameraGroupAsync:
                                AsynchTransactionDataWithParameter newToken = new AsynchTransactionDataWithParameter(token, camera);
                                _wsw.GetCameraRulesAsync(camera, newToken);
                                break;

                            default:
                                Logger.Fail("Invalid transaction type");
                                break;
                        }
                    }
                }
                else
                {
                    // RulesUpdated is reset. The error is chosen as follows:
                    // connected-not-logged-in with IsLoggedIn false gives ErrCameraNotLoggedOn,
                    // and with IsLoggedIn true leaves the error null; any other non-logged-in
                    // state gives ErrCameraDisconnected; logged in without rights gives
                    // ErrUserHasNoRights.
                    camera.RulesUpdated = false;
                    CyvitixError err = null;
                    if (camera.State != UICamera.CONNECTED_LOGGED_IN)
                    {
                        _log.WriteError("getCameraRules: camera {0} state {1} is not CONNECTED_LOGGED_IN", camera.ID.ToStringShort(), camera.State);
                        if (camera.State == UICamera.CONNECTED_NOT_LOGGED_IN)
                        {
                            if (!camera.IsLoggedIn)
                            {
                                err = new CyvitixError("ErrCameraNotLoggedOn");
                            }
                        }
                        else
                        {
                            err = new CyvitixError("ErrCameraDisconnected");
                        }
                    }
                    else
                    {
                        _log.WriteError("getCameraRules: user on camera {0} doesn't have READ_RULES rights.", camera.ID.ToStringShort());
                        err = new CyvitixError("ErrUserHasNoRights");
                    }

                    if (token.TransactionType == AsyncTransactionType.GetCameraRulesAsync)
                    {
                        EventsHelper.Fire(EventGetCameraRules, (List<UIRule>)null, camera, token, err);
                    }
                    else if (token.TransactionType == AsyncTransactionType.GetRulesForCameraGroupAsync)
                    {
                        EventsHelper.Fire(EventGetCameraRulesFor_GetRulesForCameraGroup, (List<UIRule>)null, token.Parameter as UICameraGroup, camera, token, err);
                    }
                    else
                    {
                        Logger.Fail("Invalid transaction type");
                    }

                    // On this path the token is completed after the event fires, while the cached
                    // path completes it before.
                    token.AtomicOperationCompleted();
                }
                
                return true;
            }
            else
            {
                // For a null camera the error names "camera". This path fires the error event and
                // returns false without calling AtomicOperationCompleted.
                string name = (camera == null) ? "camera" : camera.Name;
                CyvitixError err = new CyvitixError("ErrInvalidParameter", name);
                _log.WriteError(err.FullErrorDescription);
                if (token.TransactionType == AsyncTransactionType.GetCameraRulesAsync)
                {
                    EventsHelper.Fire(EventGetCameraRules, (List<UIRule>)null, camera, token, err);
                }
                else if (token.TransactionType == AsyncTransactionType.GetRulesForCameraGroupAsync)
                {
                    EventsHelper.Fire(EventGetCameraRulesFor_GetRulesForCameraGroup, (List<UIRule>)null, token.Parameter as UICameraGroup, camera, token, err);
                }
                else
                {
                    Logger.Fail("Invalid transaction type");
                }
                return false;
            }
        }

        // Get rules for camera group:
        bool getRulesForCameraGroupAsync(object caller, UICameraGroup group, bool addRulesToFiltered, bool controlProgressBar, out CyvitixError err)
        {
            _log.WriteSystem("--->getRulesForCameraGroupAsync for {0}", group == null ? "NULL" : group.Name);
            if (group == null || ServerViqID.IsValid(group.ID) == false)
            {
                err = new CyvitixError("ErrInvalidParameter", "group");
                _log.WriteError(err.FullErrorDescription);
                return false;
            }

            err = null;

            // Recorded before the empty-group check, so even an empty group becomes the current
            // group.
            _currentGroup2GetRulesFor = group;

            AsynchTransactionData token = new AsynchTransactionData(caller, (object)group, AsyncTransactionType.GetRulesForCameraGroupAsync, controlProgressBar);

            // Stores the bool addRulesToFiltered, which is read back with a cast when filling the
            // filter.
            token.Parameter2 = addRulesToFiltered;

            // An empty group returns true without firing events or completing the token.
            if (group.AllCameraIDs == null || group.AllCameraIDs.Count == 0)
            {
                // no need to get the rules for this group...
                return true;
            }
            // First set to the raw ID count. It is replaced by the unique device count below only
            // if at least one camera passes the checks.
            token.TotalNumberOfOperations = group.AllCameraIDs.Count;

            List<UICamera> uniqueCameras = new List<UICamera>();
            List<UICamera> filteredCameras = new List<UICamera>();
            // Unknown cameras and cameras without RulesRead are skipped. Non-server cameras go to
            // the filter list, and channels are replaced by their parent, so rules are fetched
            // once per device. Example: channels A1 and A2 of server A plus camera B give filter
            // {A1, A2, B} and unique {A, B}, so two operations.
            foreach (ServerViqID cameraId in group.AllCameraIDs)
            {
                UICamera cameraObject = FindCamera(cameraId);
                if (cameraObject != null && _sm.IsAllowed(OperatorRights.RulesRead, cameraObject.ID))
                {
                    if (cameraObject.IsVideoServer == false)
                    {
                        filteredCameras.Add(cameraObject);
                    }

                    if (cameraObject.IsChannel)  // channel -> get its parent instead
                    {
                        // If the parent is not found, null is added once and getCameraRules
                        // reports it as an invalid parameter.
                        UICamera parent = FindCamera(cameraObject.ParentID);

                        if (uniqueCameras.Contains(parent) == false)
                        {
                            uniqueCameras.Add(parent);
                        }
                    }
                    else if (uniqueCameras.Contains(cameraObject) == false) // not a channel - add it to the new list
                    {
                        uniqueCameras.Add(cameraObject);
                    }
                }
            }

            if (uniqueCameras.Count > 0)
            {
                token.TotalNumberOfOperations = uniqueCameras.Count;
                foreach (UICamera camera in filteredCameras)
                {
                    // Cameras are added to the rule filter only when addRulesToFiltered was true.
                    if ((bool)token.Parameter2)
                    {
                        _ruleManager.AddCameraToFilter(camera);
                    }
                }

                foreach (UICamera camera in uniqueCameras)
                {
                    // Each call fires its own event, and its return value is ignored.
                    getCameraRules(camera, token);
                }
            }

            return true;
        }

        // Get presets for camera:
        void ptzGetPresetsAsync(ServerViqID cameraId)
        {
            _wsw.PtzGetPresetsAsync(cameraId);
        }

        /// <summary>
        /// Final step of async camera retrieval
        /// </summary>
        /// <param name="cameraId">Requested camera ID</param>
        /// <param name="camera">Retrieved camera</param>
        /// <param name="token">Token</param>
        /// <param name="error">Error</param>
        void getCameraCompleted(ServerViqID cameraId, UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            // When the token's Parameter is the int CONNECTED_NOT_LOGGED_IN, the camera is treated
            // as new and attached to the tree unless it is being imported. Any other Parameter,
            // including a non-int, takes the update path.
            Logger.Assert(token != null);
            UICamera newUiCamera = null;
            if (camera != null)
            {
                _log.WriteVerbose("--> getCameraCompleted for id {0}, name: {1}; state = {2}, rtsp: {3}, stream: {4}, audio out: {5}, alarm out: {6}, ptz: {7}",
                    camera.ID.ToStringShort(), camera.Name, camera.StateText, camera.RtspPort, camera.StreamingProtocol, camera.HasAudioOutput, camera.HasAlarmOutput, camera.IsPtz);
                camera.Initialized = true;
                if (token.Parameter as int? == UICamera.CONNECTED_NOT_LOGGED_IN)
                {
                    if (UITreeExport.IsCameraBeingImported(camera.ID) == false)
                    {
                        newUiCamera = attachCameraToTree(camera, null, false, true);
                    }
                }
                else
                {
                    newUiCamera = FindCamera(camera.ID);
                    // -1 means the state did not change or the camera was not yet in the tree, so
                    // no state-change processing runs.
                    int oldState = -1;
                    if (newUiCamera != null && newUiCamera.State != camera.State)
                    {
                        oldState = newUiCamera.State;
                    }

                    // token.Parameter is passed as a UIDeviceGroup, which is null when the
                    // Parameter is not one.
                    newUiCamera = updateCameraInTree(camera, token.Parameter as UIDeviceGroup);
                    if (oldState >= 0)
                    {
                        processCameraStateChange(newUiCamera, oldState, false);
                    }

                    if (newUiCamera != null)
                    {
                        _log.WriteDebugCamera("getCameraCompleted: fire EventCameraModified for camera: {0}", newUiCamera.ID.ToStringShort());
                        EventsHelper.Fire(_eventCameraModified, newUiCamera);
                        // For video servers, a modified event also fires for each sub-camera of
                        // the received camera object.
                        if (newUiCamera.IsVideoServer)
                        {
                            foreach (UICamera channel in camera.SubCameras)
                            {
                                EventsHelper.Fire(_eventCameraModified, channel);
                            }
                        }
                    }
                }
            }
            else if (cameraId != null)
            {
                // We didn't find this camera - check if it has disappeared
                checkIfUnknownCameraValid(cameraId);
            }
            // Completed on every path, including a null camera, after the tree update and before
            // any rules refresh.
            token.AtomicOperationCompleted();
            // Rules are requested only when the camera's rules are not already marked updated.
            if (newUiCamera != null && !newUiCamera.RulesUpdated)
            {
                RefreshCameraRules(newUiCamera);
            }
        }

        void addCameraCompleted(UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            Logger.Assert(token != null);
            // The token is completed before the camera is attached and before EventAddCamera
            // fires.
            token.AtomicOperationCompleted();
            if (camera != null)
            {
                _log.WriteDebugCamera("--> Data manager:addCameraCompleted for {0}", camera.ID);
                handleCameraAppeared(camera.ID);
                camera.Initialized = true;

                UICamera newCamera;
                UICameraGroup newParent = null;
                bool checkSize = true;
                // The new camera is attached with no parent group and checkSize set to true. The
                // error is passed on even when a camera arrived.
                newCamera = attachCameraToTree(camera, newParent, checkSize);

                EventsHelper.Fire(EventAddCamera, newCamera, token, error);
            }
            else
            {
                EventsHelper.Fire(EventAddCamera, (UICamera)null, token, error);
            }
        }

        void on_wsw_EventImportCameraCompleted(UICamera camera, ImportCameraInfo info, CyvitixError error)
        {
            UICamera newCamera = null;
            UICameraGroup newParent = null;
            if (info != null)
            {
                newParent = info.ParentGroup;
            }
            // When the server returned no camera but info exists, a camera built by
            // info.CreateCamera is attached instead. If both are null, the event fires with a null
            // camera.
            if (camera != null)
            {
                _log.WriteSystem("--> Data manager:ImportCameraCompleted for {0}", camera.ID.ToStringShort());
                newCamera = attachCameraToTree(camera, newParent);
            }
            else if (info != null)
            {
                _log.WriteSystem("--> Data manager:ImportCameraCompleted for artificial camera {0}", info.CameraID.ToStringShort());
                camera = info.CreateCamera();
                newCamera = attachCameraToTree(camera, newParent);
            }
            EventsHelper.Fire(EventImportCameraCompleted, newCamera, info, error);
        }

        void on_wsw_EventUpdateCameraConnectionCompleted(UICamera camera, AsynchTransactionData token, CyvitixError error)
        {
            Logger.Assert(token != null);
            token.AtomicOperationCompleted();
            if (camera != null)
            {
                _log.WriteSystem("--> Data manager:on_wsw_EventUpdateCameraConnectionCompleted for {0}", camera.ID);
                // The connection data comes from Parameter2. It replaces the camera's connection
                // only when it is present and the call had no error.
                ServerCameraConnection connectionInfo = token.Parameter2 as ServerCameraConnection;
                if (connectionInfo == null)
                {
                    _log.WriteError("Data manager:on_wsw_EventUpdateCameraConnectionCompleted: connectionInfo is null");
                }
                else
                {
                    if (error == null)
                    {
                        camera.ReplaceServerCameraConnection(connectionInfo);
                    }
                }

                // The event fires whether or not the connection was replaced, so listeners must
                // check the error.
                EventsHelper.Fire(EventUpdateCameraConnection, camera, token, error);
            }
            else
            {
                EventsHelper.Fire(EventUpdateCameraConnection, (UICamera)null, token, error);
            }
        }

        #endregion Public methods
    }
}
