/*
 * Starts camera web service operations without blocking the caller and turns their completions
 * into UI events. Most calls run a synchronous proxy or wrapper call on a worker thread through
 * MiscUtils.DoThread, which takes a timeout and a callback that gets the exception, or null on
 * success. The PTZ clear, go-to, focus and iris calls use the proxy's Begin methods with no
 * completion handler. Callbacks compare a session ID captured before the thread started, or check
 * _isLoggedIn, and drop their results after a logoff. Manual alarm requests are queued per camera
 * and IO key in a bit-flag dictionary, so only one request per key is in flight and at most one
 * waits behind it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using ViqProxy = TelviTec.WebServiceProxy;
using TelviTec.WebServiceProxy;
using TelviTec.FusionView.Utilities;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.UILogic
{
    public partial class WebServiceWrapper
    {
        #region Member Fields

        /// <summary>
        /// Bit flags for the values in _manualAlarmState. REQUEST_PENDING marks an activate request
        /// and REQUEST_CANCEL a deactivate request. REQUEST_POSTPONE is ORed in when that request
        /// must wait for the one in flight, so a state of 6 means "deactivate, waiting".
        /// </summary>
        private const int REQUEST_PENDING = 0x01;
        private const int REQUEST_CANCEL = 0x02;
        private const int REQUEST_POSTPONE = 0x04;
        #endregion


        #region PTZ

        /// <summary>
        /// Runs the blocking PtzSetPreset on a worker thread. The completion callback only writes
        /// log entries and does not pass the exception to HandleServerExceptions, so a failure
        /// shows up only in the log.
        /// </summary>
        public void PtzSetPresetAsync(UICamera camera, int presetNum)
        {
            if (camera == null || camera.ID == null)
            {
                _log.WriteError("--> PtzSetPresetAsync: invalid camera ");
                return;
            }

            var threadId = "PtzSGetPresets_" + camera.ID.ToStringShort();
            // Captured before the thread starts. If the user logs off, or logs off and on again,
            // before the callback runs, SessionID differs from this value and the callback returns
            // early.
            var tokenSessionId = SessionID;

            MiscUtils.DoThread(threadId, AsyncTimeoutMilliseconds,
                ()=>
                    {
                        _log.WriteInfo("--> PtzSetPresetAsync {0}", camera.ID.ToStringShort());
                        PtzSetPreset(camera.ID, presetNum);																	    
                    },
                (ex) =>
                {
                    // User by now could have logged off. Then session ID will chnage and we will return 
                    // without performing GUI work
                    if (tokenSessionId != SessionID)
                    {
                        _log.WriteSystem("Callback ingnored, server was logged off during operation");
                        return;
                    }

                    _log.WriteInfo("<-- PtzSetPresetAsync error {0}", camera.ID.ToStringShort());
                },
                System.Threading.ThreadPriority.BelowNormal);
        }
	
	    /// <summary>
	    /// Preset number 1 is used as the home position. PtzGoHomeAsync uses the same number for
	    /// the go-to call.
	    /// </summary>
	    public void PtzSetHomeAsync(UICamera camera)
        {
            PtzSetPresetAsync(camera, 1);
        }

        // An interface to webservice
        public void PtzClearPresetAsync(UICamera camera, int presetNum)
        {
            if (camera == null || camera.ID == null)
            {
                _log.WriteError("--> PtzClearPresetAsync: invalid camera ");
                return;
            }

            try
            {
                _log.WriteInfo("--> PtzClearPresetAsync {0}", camera.ID.ToStringShort());

                // The call is started with no callback and no state object, so no completion is
                // ever collected for it. Only exceptions thrown while the request is being started
                // reach the catch below.
                _wsProxy.BeginptzClearPreset(_sessionID, camera.ID, presetNum, null, null);
            }
            catch (Exception ex)
            {
                _log.WriteInfo("<-- PtzClearPresetAsync error {0}", camera.ID.ToStringShort());
                HandleServerExceptions(ex, false, camera.ID.ToStringShort());
            }
        }


        // An interface to webservice
        public void PtzGoToPresetAsync(UICamera camera, int presetNum)
        {
            if (camera == null || camera.ID == null)
            {
                _log.WriteError("--> PtzGoToPresetAsync: invalid camera ");
                return;
            }

            try
            {
                _log.WriteInfo("--> PtzGoToPresetAsync {0}", camera.ID.ToStringShort());

                // Started the same way as the clear-preset call, with no callback or state, so
                // only start-up exceptions are handled here.
                _wsProxy.BeginptzGoToPreset(_sessionID, camera.ID, presetNum, null, null);
            }
            catch (Exception ex)
            {
                _log.WriteInfo("<-- PtzGoToPresetAsync error {0}", camera.ID.ToStringShort());
                HandleServerExceptions(ex, false, camera.ID.ToStringShort());
            }
        }

	    public void PtzGoHomeAsync(UICamera camera)
        {
            PtzGoToPresetAsync(camera, 1);
        }

        // An interface to webservice
        public void PtzFocusAsync(UICamera camera, bool near)
        {
            if (camera == null || camera.ID == null)
            {
                _log.WriteError("--> PtzFocusAsync: invalid camera ");
                return;
            }

            try
            {
                _log.WriteInfo("--> PtzFocusAsync {0}", camera.ID.ToStringShort());

                // The near flag passes straight through to the proxy as the focus direction;
                // nothing is awaited afterwards.
                _wsProxy.BeginptzFocus(_sessionID, camera.ID, near, null, null);
            }
            catch (Exception ex)
            {
                _log.WriteInfo("<-- PtzFocusAsync error {0}", camera.ID.ToStringShort());
                HandleServerExceptions(ex, false, camera.ID.ToStringShort());
            }
        }

        // An interface to webservice
        public void PtzSetIrisOpenAsync(UICamera camera, bool open)
        {
            if (camera == null || camera.ID == null)
            {
                _log.WriteError("--> PtzSetIrisOpenAsync: invalid camera ");
                return;
            }

            try
            {
                _log.WriteInfo("--> PtzSetIrisOpenAsync {0}", camera.ID.ToStringShort());

                // The open flag is forwarded unchanged. As with the other Begin calls, a failure
                // on the server side after start-up does not reach this method.
                _wsProxy.BeginptzSetIrisOpen(_sessionID, camera.ID, open, null, null);
            }
            catch (Exception ex)
            {
                _log.WriteInfo("<-- PtzSetIrisOpenAsync error {0}", camera.ID.ToStringShort());
                HandleServerExceptions(ex, false, camera.ID.ToStringShort());
            }
        }

        #endregion

        // An interface to webservice
        // Determines if analytics is going to run for a camera.
        public void PauseAnalyticsAsync(UICamera camera, bool pause)
        {
            if (camera == null || camera.ID == null)
            {
                _log.WriteError("--> PauseAnalyticsAsync: invalid camera ");
                return;
            }

            // Unlike PtzSetPresetAsync, the callback sends any exception to HandleServerExceptions
            // after the session check.
            var threadId = "PauseAnalytics_" + camera.ID.ToStringShort();
            var tokenSessionId = SessionID;

            MiscUtils.DoThread(threadId, AsyncTimeoutMilliseconds,
                ()=>
                    {
                        _log.WriteInfo("--> PauseAnalyticsAsync {0}", camera.ID.ToStringShort());	
                        _wsProxy.pauseAnalytics(_sessionID, camera.ID, pause);													
                    },
                (ex) =>
                {
                    // User by now could have logged off. Then session ID will chnage and we will return 
                    // without performing GUI work
                    if (tokenSessionId != SessionID)
                    {
                        _log.WriteSystem("Callback ingnored, server was logged off during operation");
                        return;
                    }

                    _log.WriteInfo("<-- PauseAnalyticsAsync {0}", camera.ID.ToStringShort());
                    HandleServerExceptions(ex, false, camera.ID.ToStringShort());
                },
                System.Threading.ThreadPriority.BelowNormal);
        }

        // An interface to webservice
        public void GetCameraUserInfoAsync(ServerViqID cameraId)
        {
            // A null ID is reported through Logger.Fail and nothing is started, so
            // EventCameraLoggedIn does not fire for it.
            if (cameraId == null)
            {
                Logger.Fail("GetCameraUserInfoAsync: cameraId is null");
                return;
            }

            //In case of error
            ServerUser rawCurrentUser = null;     
            // Both stay null if GetCameraUserInfo throws or times out before assigning them. The
            // callback still fires the event with the nulls in that case.
            ServerUserGroup rawGroup = null;

            var threadId = "GetCameraUserInfo_" + cameraId;
            var tokenSessionId = SessionID;

            // The worker is given twice the usual timeout, for example 2 ×
            // AsyncTimeoutMilliseconds.
            MiscUtils.DoThread(threadId, AsyncTimeoutMilliseconds * 2, //Twice the default TimeOut
                ()=>
                    {
                        GetCameraUserInfo(cameraId, out rawCurrentUser, out rawGroup);											
                    },
                (ex) =>
                {
                    // User by now could have logged off. Then session ID will chnage and we will return 
                    // without performing GUI work
                    if (tokenSessionId != SessionID)
                    {
                        _log.WriteSystem("Callback ingnored, server was logged off during operation");
                        return;
                    }

                    // Fires on success and on failure alike, with whatever user and group values
                    // were read. The error is only logged afterwards.
                    EventBroadcaster.FireEventCameraLoggedIn(cameraId, rawCurrentUser, rawGroup);

                    // A CyvitixException is logged with its server error description and any other
                    // exception with its Message. A null exception means success, and nothing is
                    // logged.
                    var viqEx = ex as CyvitixException; 
                    if (viqEx != null)
                    {
                        _log.WriteError("Could not read from camera reported as logged in: {0}", viqEx.Error.ErrorDescription);
                    }
                    else if (ex != null)
                    {
                        _log.WriteError("Could not read from camera reported as logged in: {0}", ex.Message);                        
                    }
                },
                System.Threading.ThreadPriority.BelowNormal);
        }

        public void DismissServerMessageAsync(ServerViqID cameraId, int serverMessageType)
        {
            // cameraId is used without a null check, so the caller must pass a valid ID.
            var threadId = "DismissServerMessageAsync_" + cameraId.ToStringShort();
            var tokenSessionId = SessionID;

            MiscUtils.DoThread(threadId, AsyncTimeoutMilliseconds,
                ()=>
                    {
                        _log.WriteSystem("--> DismissServerMessageAsync: {0}", cameraId.ToStringShort());													
                        _wsProxy.removeMessage(_sessionID, cameraId, serverMessageType);						
                    },
                ex =>
                {
                    // User by now could have logged off. Man session ID will chnage and we will return 
                    // without performing GUI work
                    if (tokenSessionId != SessionID)
                    {
                        _log.WriteSystem("Callback ingnored, server was logged off during operation");
                        return;
                    }

                    // A null exception is the success case, logged as the end of the operation.
                    if (ex == null)
                    {
                        _log.WriteSystem("<-- DismissServerMessageAsync: Camera {0}", cameraId.ToStringShort());
                        return;
                    }
                    // A ThreadAbortException is logged as a timeout of the worker; every other
                    // exception is logged with its message.
                    if (ex is System.Threading.ThreadAbortException)
                    {
                        _log.WriteError("DismissServerMessageAsync: Camera {0}: Exception: Timeout", cameraId.ToStringShort());
                        return;
                    }
                    _log.WriteError("DismissServerMessageAsync: Camera {0}: Exception: {1}", cameraId.ToStringShort(), ex.Message);
                },
                System.Threading.ThreadPriority.BelowNormal);
        }

        #region eventSetArchiverCameraConfigurationCompleted

        /// <summary>
        /// Completion handler for the archiver camera configuration request. After a logoff it
        /// clears every subscriber of EventSetArchiverCameraConfigurationCompleted rather than
        /// firing it.
        /// </summary>
        void on_SetArchiverCameraConfigurationCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!_isLoggedIn)
            {
                _log.WriteSystem("Callback ingnored, logging off"); 
                EventSetArchiverCameraConfigurationCompleted = null;
                return;
            }

            CyvitixError error = null;
            ArchiverCameraConfiguration configuration = null;

            if (e.Error != null) 
            {
                // The exception is turned into a CyvitixError through HandleServerExceptions and
                // passed on with the event. The event still fires, so subscribers have to check
                // the error.
                error = HandleServerExceptions(e.Error, false, "");
                _log.WriteSystem("<--- SetArchiverCameraConfigurationAsync completed with error");
            }
            else
            {
                _log.WriteSystem("<--- SetArchiverCameraConfigurationAsync completed");
            }

            // conf can be null, which means error and will be supplied by caller
            var token = e.UserState as AsynchTransactionData;
            if(token != null) 
                configuration = token.Parameter as ArchiverCameraConfiguration;

            EventSetArchiverCameraConfigurationCompleted.Fire(configuration,error);
        }
        #endregion 

        /// <summary>
        /// Writes under _sessionIdLocker, the same lock the SessionID getter takes, so readers on
        /// worker threads see either the old ID or the new one.
        /// </summary>
        void setSessionId(string newId)
        {
            lock (_sessionIdLocker)
            {
                _log.WriteInfo("setting _sessionID = {0}", newId);
                _sessionID = newId;
            }
        }

        #region Event Firing

        /// <summary>
        /// Finishes a GetCamera-style request. It reads a fresh local copy of the camera on a
        /// worker thread and copies its state into the live UICamera. It then fires the event
        /// chosen by the token's transaction type, unless the copy looks inconsistent; in that case
        /// it schedules a delayed GetCameraAsync retry instead.
        /// </summary>
        void fireGetCameraCompletion(ServerViqID cameraId, UICamera camera, object token, CyvitixError error)
        {
            if (token == null)
            {
                string errorString = "Invalid asynchronous syncrhronization object for GetCameraAsync completion";
                Logger.Fail(errorString);
                _log.WriteError(errorString);

                return;
            }

            // Runs before the login and error checks, so a pending camera ID change message is
            // requested for any non-null camera passed in.
            obtainCameraMessageIfAny(camera);

            {
                if (!_isLoggedIn)
                {
                    _log.WriteSystem("Callback ingnored, logging off");
                    return; 
                }
            
                AsynchTransactionData transData;

                // Nothing fires when an error came in, the camera is null or its ID is invalid.
                // Subscribers get no event for those completions.
                if (error == null && camera != null && camera.ID.IsValid())
                {
                    Logger.Assert(token is AsynchTransactionData);
                    transData = token as AsynchTransactionData;
                    var transType = transData.TransactionType;

                    // To reproduce the state of the camera object when it is sent.
                    // Otherwise it can change state during the delay and will cause a mismatch
                    // We cannot check for camera / ID with tokenCamera->ID, since it can be different 
                    // because of GetCameraAsync use to refresh camera which was uninitialized bemfore 
                    // loggin off and relogging on.  
                    UICamera clonedCamera = null;
                    // Taken before UpdateState below can change camera.Capabilities. The check
                    // near the end can then tell that the camera had zero capabilities before this
                    // update.
                    var capabilities = camera.Capabilities;
                    

                    MiscUtils.DoThread(
                        "GetCameraLocal_" + camera.ID.ToStringShort(),
                        AsyncTimeoutMilliseconds,
                        ()=>
                        {
                            _log.WriteDebugCamera("fireGetCameraCompletion: call GetCameraLocal for {0}", camera.Ident);
                            // The camera is read again by ID, not from the incoming object, so the
                            // comparison below is made against the server's current view.
                            clonedCamera = this.GetCameraLocal(camera.ID);

                            if (clonedCamera == null)
                            {
                               _log.WriteError("fireGetCameraCompletion: call GetCameraLocal for {0} failed", camera.Ident); }
                        },
                        ex=>
                        {
                            // Reassigns the outer error parameter, so the event fired below
                            // carries this result rather than the one passed in.
                            error = HandleServerExceptions(ex, false, camera.ID.ToStringShort());

                            if (error != null)
                            {
                                _log.WriteError("fireGetCameraCompletion: GetCameraLocal for {0} returned error: {1}", camera.Ident, error.FullErrorDescription);
                            }

                            //In rare situations you can receives completion event for a camera which 
                            // connects and then disconnects in a moment. Such camera sends you
                            // disconnected state, which you have set, then it sends you connected state
                            // and when you are ready to update your state to connected, the camera is 
                            // already off-line and sends you disconnected state. This will result in a mismatch
                            // between your state and state of the camera and will result in some collections
                            // unsynchronized. To overcome this situation we will resend the Get Camera message
                            if (clonedCamera == null || 
                                camera == null || 
                                clonedCamera.State != camera.State && clonedCamera.State == (int)UICamera.DeviceState.Disconnected)
                            {
                                retryGetCameraAsync(cameraId);
                                return; 
                            }

                            // Another situation when we have to issue a GetCameraAsync to the server is when 
                            // currrently the server has a camera with 0 capabilities. 
                            //
                            // If camera is ready we will suppose that for some reason camera sends wrong or missing 
                            // capabilites. This may happen in case of temporary disconnection. 
                            // In such cases sending message to ask for camera directly may have bett results 
                            // Or camera is not ready. Then we will quey the camera with delay depending on
                            // version
                            if (clonedCamera.Capabilities == 0 && !clonedCamera.IsVersion("2.0.0", "2.99.99"))
                            {		
                                var hasNoCapabilities = true;
                                retryGetCameraAsync(cameraId, hasNoCapabilities);
                                return; 
                            }

                            _log.WriteDebugCamera("fireGetCameraCompletion: call camera.UpdateState for {0}", clonedCamera.Ident);
                            // Copies the fresh state into the live camera object, which is the
                            // instance the event below hands to subscribers.
                            camera.UpdateState(clonedCamera);

                            GenericEventHandler<ServerViqID, UICamera, AsynchTransactionData, CyvitixError> evToFire;
                            String eventName;
                            // GetCameraAsync and GetVideoServerEssentialsAsync both fire
                            // EventGetCamera and differ only in the logged name. Group-content
                            // requests fire their own event. Any other type hits Logger.Fail and
                            // fires nothing.
                            switch (transType)
                            {
                                case AsyncTransactionType.GetCameraAsync:
                                    eventName = "GetCameraAsync";
                                    evToFire = EventGetCamera;
                                    break;
                                case AsyncTransactionType.GetVideoServerEssentialsAsync:
                                    eventName = "GetVideoServerWithNoSoisAsync";
                                    evToFire = EventGetCamera;
                                    break;
                                case AsyncTransactionType.GetCameraGroupContentAsync:
                                    eventName = "GetCameraFor_GetCameraGroupContent";
                                    evToFire = EventGetCameraFor_GetCameraGroupContent;
                                    break;
                                default:
                                    Logger.Fail("Invalid asynchronous transaction type");
                                    return;
                            }
        
                            if (camera == null)
                            {
                                _log.WriteSysDebug("<-- {0} completed, camera is NULL", eventName);
                                _log.WriteDebugCamera("fireGetCameraCompletion: sending Event{0} for {1}, error: {2}", eventName, "null", error);
                            }
                            else
                            {
                                _log.WriteDebugCamera("<-- {0} for {1} completed, state: {2}", eventName, camera.ID.ToStringShort(), camera.State);
                                _log.WriteDebugCamera("fireGetCameraCompletion: sending Event{0} for {1}", eventName, camera.ID);                                
                            }

                            //Halts DnD on UICamera.Capablities. 
                            //Otherwise Capabilities will not be available when Center calls
                            //its EventHandler_AnyCameraChanged after we fre the event below
                            //so Center's state machine will not work well
                            if (clonedCamera != null && capabilities == 0 && 
                                clonedCamera.Capabilities != capabilities)
                            {
                                camera.Capabilities = clonedCamera.Capabilities;
                            }

                            // Fired first, then the logged-in event below for a camera whose
                            // IsLoggedIn is set. Subscribers can rely on that order.
                            evToFire.Fire(cameraId, camera, token as AsynchTransactionData, error);

                            if (camera != null && camera.IsLoggedIn)
                            {
                                EventGetCameraCompleted_LoggedIn.Fire(camera);                                
                            }
                        },
                        System.Threading.ThreadPriority.BelowNormal);
                }
                
            }
        }

        /// <summary>
        /// Schedules a new GetCameraAsync for the camera instead of firing an event now. The delay
        /// is 5000 ms by default, or the value from GetDelayForGetCameraAsync when the camera
        /// reported no capabilities.
        /// </summary>
        private void retryGetCameraAsync(ServerViqID cameraId, bool hasNoCapabilities = false)
        {
            // Return Async now (Event 0) and tell that we are querying the camera again 
            // observ <--- GetCameraAsync for D04534 completed, state: 4. It could be not ready camera
            // or camera with no capabilities
            // And schedule to call Get after a while (1st version)
            var properSleep = 5 * 1000;
            if (hasNoCapabilities)
            {
                _log.WriteError("fireGetCameraCompletion: CAMERA {0} HAS NO CAPABILITIES", cameraId.ToStringShort());
                properSleep = GetDelayForGetCameraAsync(cameraId.ToStringShort());
            }

            // The new token always has type GetCameraAsync. A retried group-content or essentials
            // request therefore completes later through EventGetCamera.
            var tokenForGetCameraAsync = new AsynchTransactionData(this, cameraId, AsyncTransactionType.GetCameraAsync, false);
            // Seconds are logged with integer division, so 5000 ms prints 5 and 1500 ms would
            // print 1.
            _log.WriteDebugCamera("fireGetCameraCompletion: inconsistent state for {0}. Will call GetCameraAsync in {1} sec", cameraId.ToStringShort(), properSleep / 1000);
            MiscUtils.DoAfterMilliseconds(
                properSleep, ()=>
                {
                        _log.WriteDebugCamera("fireGetCameraCompletion: Calling again GetCameraAsync for {0} after delay of {1} sec", cameraId.ToStringShort(), properSleep/1000);
                        GetCameraAsync(cameraId, tokenForGetCameraAsync);
                });
        }

        /// <summary>
        /// Sends a rules result to one of two events by the runtime type of the token. A plain
        /// AsynchTransactionData goes to EventGetCameraRules; a token with a parameter goes to the
        /// camera-group rules event. Any other token fires nothing.
        /// </summary>
        void fireGetCameraRulesCompletion(List<UIRule> rules, object token, CyvitixError error)
        {
            if (token == null)
            {
                string error1 = "Invalid asynchronous syncrhronization object for GetCameraRulesAsync completion";
                Logger.Fail(error1);
                _log.WriteError(error1);

                return;
            }
            
            // After logoff the result is dropped without firing either event.
            if (!_isLoggedIn)
            {
                _log.WriteSystem("Callback ingnored, logging off");
                return; 
            }

            AsynchTransactionData transData;
            AsynchTransactionDataWithParameter transDataWithParam;
 
            if (token is AsynchTransactionData)
            {
                transData = token as AsynchTransactionData;
                Logger.Assert(transData.TransactionType == AsyncTransactionType.GetCameraRulesAsync);
                EventGetCameraRules.Fire(rules, transData, error);
            }
            else if (token is AsynchTransactionDataWithParameter)
            {
                transDataWithParam = token as AsynchTransactionDataWithParameter;
                Logger.Assert(transDataWithParam.TransactionData != null);
                Logger.Assert(transDataWithParam.TransactionData.TransactionType == AsyncTransactionType.GetRulesForCameraGroupAsync);
                EventGetCameraRulesFor_GetRulesForCameraGroup.Fire(rules, transDataWithParam, error);
            }
        }

        /// <summary>
        /// Returns the camera ID stored as the parameter of the AsynchTransactionData token. It
        /// returns null when the user state is not such a token or the parameter is not a
        /// ServerViqID.
        /// </summary>
        ServerViqID getCameraIdFromAsyncCompleted(AsyncCompletedEventArgs e)
        {
            ServerViqID cameraId = null;
            
            var transData = e.UserState as AsynchTransactionData;
            if(transData != null)
            {
                cameraId = transData.Parameter as ServerViqID;
            }
            return cameraId;
        }
        
        #endregion

        #region error processing
        
        /// <summary>
        /// Builds a modeless message from the localized ErrAsyncMethodForCamera pattern. The
        /// pattern gets the method name, the short camera ID (empty for a null ID) and the full
        /// error text. err is dereferenced, so it must not be null.
        /// </summary>
        void issueModelessMessageBox(string nameOfAsyncMethod, CyvitixError err, ServerViqID cameraID)
        {            
            var idStr = cameraID == null ? "" : cameraID.ToStringShort();
            var errStr = err.FullErrorDescription;
            string pattern = UIText.Get("ErrAsyncMethodForCamera");
            string msgStr = string.Format(pattern, nameOfAsyncMethod, idStr, errStr);

            CyvitixMessageBox.ShowModelessText(msgStr);
        }

        #endregion

        #region manual alarm related

        /// <summary>
        /// Returns false when the key is idle and records the request as in flight; the caller may
        /// then send it. Returns true when the request must not be sent now. Example: activate in
        /// flight (1), then deactivate arrives, giving 2|4 = 6 and waiting. Another activate then
        /// writes 1, which drops the waiting deactivate and keeps only the one in flight.
        /// </summary>
        bool mayPostponeManualAlarmRequest(string key, int onOrOff)
        {
            if (ensuredManualAlarmState(key) == 0)
            {
                // The bits stored here without REQUEST_POSTPONE stand for the request now in
                // flight.
                _manualAlarmState[key] = onOrOff; // request not pending - proceed
                return false;
            }

            // Used only for the log text: "De" unless the request is an activate
            // (REQUEST_PENDING).
            var onOrOffStr = "De";
            if(onOrOff == REQUEST_PENDING) 
                onOrOffStr = "";
            
            // A second waiting request cancels the first. The stored value loses its POSTPONE bit,
            // so nothing replays when the in-flight request completes.
            if((_manualAlarmState[key] & REQUEST_POSTPONE) != 0) // another request already postponed - overwrite 
            {
                _manualAlarmState[key] = onOrOff;
                _log.WriteSystem("--- Cancel {0}ActivateManualAlarmOutputAsync for camera: {1} and stay with current request in progress", onOrOffStr, key);
                return true;
            }
            // pending - postpone
            _manualAlarmState[key] = onOrOff | REQUEST_POSTPONE;
            _log.WriteSystem("--- Postpone {0}ActivateManualAlarmOutputAsync for camera: {1}", onOrOffStr, key);
            return true;
        }

        /// <summary>
        /// Creates the dictionary and a zero entry on first use, so callers can index the key
        /// directly afterwards. It returns the current flags, 0 meaning idle.
        /// </summary>
        int ensuredManualAlarmState(string key)
        {
            if(_manualAlarmState == null) 
                _manualAlarmState = new Dictionary<string,int>();
            if(!_manualAlarmState.ContainsKey(key))
            {
                _manualAlarmState[key] = 0; 
            }
            return _manualAlarmState[key];
        }

        void resetManualAlarmState(string key)
        {
            // Called first so the dictionary exists before the indexer assignment.
            ensuredManualAlarmState(key);
            _manualAlarmState[key] = 0;
        }

        /// <summary>
        /// Called when a manual alarm request for the key has finished. It reads the flags, clears
        /// them, and replays a waiting request if there is one.
        /// </summary>
        void manualAlarmRequestCompleted(ServerViqID cameraID, string ioid="")
        {
            var key = makeAlarmStateKey(cameraID, ioid);
            var state = ensuredManualAlarmState(key);
            // Cleared before the replay, so the key already reads 0 (idle) when the replayed
            // activate or deactivate starts.
            resetManualAlarmState(key);
            if((state & REQUEST_POSTPONE) != 0)
            {
                _log.WriteSystem("--- Now will execute postponed (De)ActivateManualAlarmOutputAsync request for camera: {0}", cameraID.ToStringShort());
                // The activate bit is checked first. A stored 5 (1|4) replays an activate and a 6
                // (2|4) replays a deactivate.
                if((state & REQUEST_PENDING) != 0)
                {
                    ActivateManualAlarmOutputAsync(cameraID, ioid);
                }
                else if((state & REQUEST_CANCEL) != 0)
                {
                    DeactivateManualAlarmOutputAsync(cameraID, ioid);
                }
            }
        }

        /// <summary>
        /// Builds the dictionary key from the short camera ID, plus "/" and the IO id when one is
        /// given. Requests for different outputs of one camera are therefore queued separately,
        /// while the default empty ioid shares one key per camera.
        /// </summary>
        string makeAlarmStateKey(ServerViqID cameraID, string ioid="")
        {
            var key = cameraID.ToStringShort();
            if(ioid != "") 
                key += "/"+ioid;
            return key;
        }
        #endregion


        #region Server Messaging

        void obtainCameraMessageIfAny(UICamera camera)
        {
            // Runs only when the camera's message mask has the camera-ID-changed bit. The mask !=
            // 0 test is already implied by that bit test.
            if (camera != null && camera.MessageMask != 0 && (camera.MessageMask & UICamera.MessageMask_CameraIDChanged) != 0)
            {
                ServerMessage serverMessage = null;
                
                MiscUtils.DoThread(
                    "ObtainCameraMessage_" + camera.ID.ToStringShort(),
                    AsyncTimeoutMilliseconds,
                    ()=>
                    {
                        // Runs on the worker thread; the result is read only in the callback after
                        // the worker finishes.
                        serverMessage = _wsProxy.getMessage(_sessionID, camera.ID, ServerMessageType.CAMERA_ID_CHANGED);
                    },
                    ex=>
                        {
                            if (ex == null)
                            {
                                if (serverMessage == null)
                                {
                                    _log.WriteSystem("obtainCameraMessageIfAny: Camera {0}: serverMessage == null", camera.NameForLog);
                                    return;
                                }

                                _log.WriteSystem("obtainCameraMessageIfAny: Camera {0}: Success", camera.NameForLog);

                                // Only a ServerMessageIdChange carries the old and new IDs and
                                // names. Any other message type is logged and ignored.
                                var message = serverMessage as ServerMessageIdChange;						
                                if (message == null)
                                {
                                    _log.WriteSystem("obtainCameraMessageIfAny: Camera {0}: ServerMessageIdChange == null", camera.NameForLog);
                                    return;
                                }

                                string str = "";
                                // The name note is added only when the name changed. Otherwise the
                                // placeholder gets the empty string.
                                if (message.oldCameraName != message.newCameraName)
                                {
                                    str = "(" + UIText.Format("CameraNameReplaced", message.oldCameraName, message.newCameraName) + ")";
                                }

                                camera.Message = UIText.Format("CameraReplaced", message.oldCameraId, message.cameraId, str);
                                
                                // Message is set - update the uri to generate warning message
                                camera.UpdateImageUri();
				                return;
                            }
                            
                            // A ThreadAbortException is logged as a timeout of the worker; every
                            // other exception is logged with its message.
                            if (ex is System.Threading.ThreadAbortException)
                            {
                                _log.WriteError("obtainCameraMessageIfAny: Camera {0}: Exception: Timeout", camera.NameForLog);
				                return;
                            }

                            _log.WriteError("obtainCameraMessageIfAny: Camera {0}: Exception: {1}", camera.NameForLog, ex.Message);
                            return;
                        },
                    System.Threading.ThreadPriority.BelowNormal);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Loaded lazily on first access. If GetRootCameraGroup returns null, the field stays null
        /// and the next access tries again.
        /// </summary>
        public UIDeviceGroup RootCameraGroup
        {
            get
            {
                if (_rootCameraGroup == null)
                {
                    _rootCameraGroup = GetRootCameraGroup();
                    Logger.Assert(_rootCameraGroup != null, "Could not read root camera group");
                }
                return _rootCameraGroup;
            }
        }
    
        /// <summary>
        /// True only while logged in, from the same _isLoggedIn flag the completion handlers check.
        /// </summary>
        public bool CanProcess
        {
           get
           {
               return _isLoggedIn;
           }
        }

        public bool ServerConnected
        {
            get
            {
                return _serverConnected;
            }
        }


        /// <summary>
        /// Read under _sessionIdLocker to pair with setSessionId. Callbacks compare it with the
        /// value they captured to spot a logoff.
        /// </summary>
        public string SessionID { get{ lock(_sessionIdLocker) return _sessionID;} }

        /// <summary>
        /// Explicit add and remove accessors store handlers in the private
        /// _eventReceivedRecentIncidents delegate, which is what other code must use to raise the
        /// event.
        /// </summary>
        public event GenericEventHandler<List<UIIncident>> EventReceivedRecentIncidents
        {
            add { _eventReceivedRecentIncidents += value; }
            remove { _eventReceivedRecentIncidents -= value; }
        }

        /// <summary>
        /// Forwards subscriptions to _eventIncidentSearchResults in the same way as the
        /// recent-incidents event.
        /// </summary>
        public event GenericEventHandler<List<UIIncidentSearchResult>, List<CyvitixError>, ServerCameraSearchStatus[], int, CyvitixError> EventIncidentSearchResults
        {
            add { _eventIncidentSearchResults += value; }
            remove { _eventIncidentSearchResults -= value; }
        }

        #endregion
    }
}
