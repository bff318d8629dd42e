/*
 * Tracks the server login and the login on each camera, caches the users and groups seen on
 * cameras, and answers permission questions from per-group right bits. Login and Logoff drive the
 * server session. Camera logins arrive as events from the web service wrapper and the broadcaster
 * and pass through on_CameraLoggedIn into onCameraAdded, which fills _cameraIds,
 * _currentCameraUsers and the per-camera credentials that StartGoodMorningCamera later reuses.
 * User and group edits are sent to cameras through the wrapper and copied into the shared user and
 * group collections. The single instance comes from GetInstance, and UpdateDataManager must run
 * before any member that touches the data manager.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using TelviTec.FusionView.Resources;
using TelviTec.FusionView.Utilities;
using TelviTec.WebServiceProxy;


namespace TelviTec.FusionView.UILogic {
    /// <summary>
    /// Only one instance exists, created through GetInstance because the constructor is private;
    /// every event subscription and cached login state lives on that instance.
    /// </summary>
    public class SecurityManager {
		/// <summary>
		/// Maps each OperatorRights value, used as an array index, to the single right bit that
		/// camera groups store; slots that initTranslationTable never sets stay 0, and GetUserRight
		/// and its callers read 0 as no known right.
		/// </summary>
		static long[] _translationTable = new long [17];
		

        /// <summary>
        /// Sets all 32 low bits, so a bitwise AND with any right code used here is non-zero.
        /// </summary>
        public const long FULL_RIGHTS = 0xffffffff;
        private static SecurityManager _securityManager;
        /// <summary>
        /// Every server and camera call in this class goes through this wrapper, and its events
        /// feed the handlers subscribed in the constructor.
        /// </summary>
        private WebServiceWrapper _wsw = WebServiceWrapper.GetInstance();
        private Logger _log;

        /// <summary>
        /// Cameras on which the user is currently logged in. It is locked while being changed or
        /// counted, so it is also the lock object that init uses while clearing the user caches.
        /// </summary>
        private List<ServerViqID> _cameraIds = new List<ServerViqID>();

        // data that should be cleared in init()
        private Dictionary<ServerViqID, UICameraUser> _currentCameraUsers = new Dictionary<ServerViqID, UICameraUser>();
        /// <summary>
        /// Only stored and returned by AutoLogin; nothing in this class reads it to decide
        /// anything.
        /// </summary>
        private bool _autoLogin = false;
        /// <summary>
        /// Keeps at most one modeless error box open at a time; set when a box opens and cleared by
        /// onModelessBoxClosed or init.
        /// </summary>
        private bool _messageShown = false;
        /// <summary>
        /// Credentials of the server login; they serve as the fallback for any camera without its
        /// own entry in _cameraUserCredentials and are copied into that map when a camera first
        /// logs in.
        /// </summary>
        private UserCredentials _mainUserCredentials = new UserCredentials();
        private Window _modelessMessageBox;
        /// <summary>
        /// Per-camera credentials, filled on first camera login, changed by password changes and
        /// forced logins, and reset to empty credentials on logoff from a camera.
        /// </summary>
        private ThreadSafeDictionary<ServerViqID, UserCredentials> _cameraUserCredentials = new ThreadSafeDictionary<ServerViqID, UserCredentials> ();
        /// <summary>
        /// ID of the camera currently in a forced login; a freshly constructed ID means none, and
        /// StartGoodMorningCamera and the Connected state handler skip the marked camera.
        /// </summary>
        private ServerViqID _currentForceLoginCameraId = new ServerViqID();
        /// <summary>
        /// Credentials saved by OnForceLoginStart so that OnForceLoginEnd can put them back when
        /// the forced login fails; null between forced logins.
        /// </summary>
        private UserCredentials _credentialsBeforeForceLogin;
        /// <summary>
        /// Cameras with a login in progress; handleCameraStateChanged skips starting another login
        /// for them, and completion, removal or logoff takes them out.
        /// </summary>
        private List<ServerViqID> _camerasInLogin;
        /// <summary>
        /// Cameras the user asked to connect to while connect-on-demand is on;
        /// StartGoodMorningCamera only logs in to cameras in this list unless it is re-logging in.
        /// </summary>
        private List<ServerViqID> _camerasDemandedToConnect = new List<ServerViqID>();
        private UIUserCollection _userCollection;
        private UIUserGroupCollection _userGroupCollection;
        private DataManager _dm;

        /// <summary>
        /// Reads and writes the name in the server credentials, which ReLogin and
        /// ProcessForceLoginCancel reuse.
        /// </summary>
        public string CurrentLoginUsername { 
            get { return _mainUserCredentials.Name; }
            set { _mainUserCredentials.Name = value; }
        }
        
        public string CurrentLoginPassword { 
            get { return _mainUserCredentials.Password; }
            set { _mainUserCredentials.Password = value; } 
        }
       
        /// <summary>
        /// Requires the group collection, which is left null when the constructor returns early in
        /// MiniView mode.
        /// </summary>
        public List<UIUserGroup> UserGroups {
            get { return _userGroupCollection.UserGroups; }
        }

        /// <summary>
        /// True when any cached current camera user is an administrator; returns false at once when
        /// no camera is logged in, even if stale users remain in the map.
        /// </summary>
        public bool IsAdministratorOnAtLeastOneCamera {
            get {
                if (NumLoggedInCameras == 0) { 
                    return false;
                }

                foreach (UICameraUser user in _currentCameraUsers.Values) {
                    if (user != null && user.IsAdministrator) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Does the same check as IsAdministratorOnAtLeastOneCamera over the cached current camera
        /// users.
        /// </summary>
        public bool IsAdministratorOnAtLeastOneLoggedInCamera {
            get {
                if (NumLoggedInCameras == 0) {
                    return false;
                }

                foreach (UICameraUser user in _currentCameraUsers.Values) {
                    if (user != null && user.IsAdministrator) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy; code here locks this list when changing or
        /// counting it.
        /// </summary>
        public List<ServerViqID> CameraIds {
            get { return _cameraIds; }
        }

        /// <summary>
        /// Reads the count under the same lock that guards changes, so it never sees a half-done
        /// update from onCameraAdded or handleCameraNotLoggedIn.
        /// </summary>
        public int NumLoggedInCameras {
            get {
                int num = 0;
                lock (_cameraIds) { 
                    num = _cameraIds.Count;
                }
                return num;
            }
        }

        public bool AutoLogin {
            get { return _autoLogin; }
            set { _autoLogin = value; }
        }

        public ThreadSafeDictionary<ServerViqID, UserCredentials> CameraUserCredentials {
            get { return _cameraUserCredentials; }
        }
        
        #region Events

        /// <summary>
        /// Fired per camera, and once more for each of its channels, after a camera login is
        /// recorded.
        /// </summary>
        public event GenericEventHandler<ServerViqID> EventUserLoggedOnToCamera;
        /// <summary>
        /// Fired by handleCameraNotLoggedIn each time a camera leaves _cameraIds.
        /// </summary>
        public event GenericEventHandler<ServerViqID> EventUserLoggedOffCamera;
        /// <summary>
        /// Notifies that the number of logged on cameras reached zero
        /// </summary>
        public event GenericEventHandler EventNoLoggedOnCamerasLeft;
        /// <summary>
        /// Carries the result of the server login, and false when ReLogin has no valid stored
        /// credentials.
        /// </summary>
        public event GenericEventHandler<bool> EventUserLoggedOnToServer;
        /// <summary>
        /// Fired when the logged-in camera count reaches exactly one after a camera login.
        /// </summary>
        public event GenericEventHandler EventUserLoggedOnToFirstCamera;
        /// <summary>
        /// Fired only by a synchronous Logoff, after init has cleared all cached state.
        /// </summary>
        public event GenericEventHandler EventRequestCleanup;
        /// <summary>
        /// Fired only when a group's rights really change and that group is the role of the current
        /// user on its camera.
        /// </summary>
        public event GenericEventHandler<ServerViqID> EventUserRightsChanged;
        /// <summary>
        /// Fired once per copy request, either at once when the checks refuse it or from the
        /// completion callback of the background thread.
        /// </summary>
        public event GenericEventHandler<ServerViqID, ServerViqID, CyvitixError> EventCopyUsersToCameraCompleted;
        public event GenericEventHandler<ServerViqID, ServerViqID, CyvitixError> EventCopyUserRightsToCameraCompleted;
        /// <summary>
        /// Fired with a null error when onCameraAdded finishes and with an error built from the
        /// exception when the background error handling fails.
        /// </summary>
        public event GenericEventHandler<ServerViqID, CyvitixError> EventCameraUserInfoObtained;

        #endregion

        /// <summary>
        /// In MiniView mode the constructor returns before subscribing to events or creating _log,
        /// the collections and _camerasInLogin, so those stay null and most members cannot be used.
        /// </summary>
        private SecurityManager() {
            

            if (DebugIni.MiniView) { 
                return;
            }
			
            _log = Logger.GetInstance();
         
            _userCollection = UIUserCollection.GetInstance();
            _userGroupCollection = UIUserGroupCollection.GetInstance();
            _camerasInLogin = new List<ServerViqID>();

            // These handlers keep the cached users and groups in step with change notifications
            // from cameras.
            _wsw.EventUserModified += new GenericEventHandler<ServerUser, ServerUserGroup, int>(handleModifiedUser);
            _wsw.EventUserDeleted += new GenericEventHandler<ServerViqID, ServerViqID>(handleDeletedUser);
            _wsw.EventUserGroupModified += new GenericEventHandler<ServerUserGroup, int>(handleModifiedUserGroup);
            _wsw.EventRightsModified += new GenericEventHandler<ServerViqID, long>(handleModifiedRights);
            _wsw.EventReconnectCamera += new GenericEventHandler<UICamera, CyvitixError>(handleCameraReconnect);

            // Login completion and camera-logged-in events are how camera logins reach this class;
            // the per-camera state is only built from them.
            _wsw.EventLoginCameraCompleted += new GenericEventHandler<ServerViqID,CyvitixError>(on_EventLoginCameraCompleted);
            EventBroadcaster.EventCameraLoggedIn += new GenericEventHandler<ServerViqID, ServerUser, ServerUserGroup>(on_CameraLoggedIn);
			
            EventBroadcaster.EventConnectOnDemandChanged += new GenericEventHandler<bool>(on_EventConnectOnDemandChanged);
            // The translation table is static but filled here, so GetUserRight returns 0 for every
            // right until the first instance has been constructed outside MiniView mode.
            initTranslationTable();


            _log.WriteInfo("Completed security manager initialization");
        }

        /// <summary>
        /// When connect-on-demand is switched off, the demand list no longer matters, so it is
        /// emptied and every connected top-level camera that has not logged in yet gets a login
        /// started.
        /// </summary>
        private void on_EventConnectOnDemandChanged(bool connectOnDemand) {
            if (!connectOnDemand) {
                _camerasDemandedToConnect.Clear();
                // Uses _dm, so UpdateDataManager must have run before this event can arrive.
                foreach (UICamera cam in _dm.AllCameras) {
                    if (cam != null && !cam.IsChannel) {
                        // Only cameras in the Connected state are picked, since logged-in ones
                        // already have a session and disconnected ones cannot log in.
                        if (cam.State == (int)UICamera.DeviceState.Connected) {
                            StartGoodMorningCamera(cam.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the subscriptions made in the constructor and UpdateDataManager; a new delegate
        /// built from the same instance and method compares equal, so these removals match the
        /// earlier additions.
        /// </summary>
        ~SecurityManager() {
            
            if (DebugIni.MiniView) { 
                return; 
            }

            _wsw.EventUserModified -= new GenericEventHandler<ServerUser, ServerUserGroup, int>(handleModifiedUser);
            _wsw.EventUserDeleted -= new GenericEventHandler<ServerViqID, ServerViqID>(handleDeletedUser);
            _wsw.EventUserGroupModified -= new GenericEventHandler<ServerUserGroup, int>(handleModifiedUserGroup);
            _wsw.EventRightsModified -= new GenericEventHandler<ServerViqID, long>(handleModifiedRights);
            _wsw.EventReconnectCamera -= new GenericEventHandler<UICamera, CyvitixError>(handleCameraReconnect);
            
            EventBroadcaster.EventCameraLoggedIn -= new GenericEventHandler<ServerViqID, ServerUser, ServerUserGroup>(on_CameraLoggedIn);

            if (_dm != null) { 
                _dm.EventCameraStateChanged -= new GenericEventHandler<UICamera>(handleCameraStateChanged);
            }
        }

        /// <summary>
        /// Double-checked creation under a lock on the type: the outer check skips the lock once
        /// the instance exists, and the inner check stops two threads that both saw null from
        /// building two instances.
        /// </summary>
        public static SecurityManager GetInstance() {

            if (_securityManager == null) {

                lock (typeof(SecurityManager)) {

                    if (_securityManager == null) {
                        _securityManager = new SecurityManager();
                        // init runs right after construction and before the instance is published
                        // to callers that pass the outer check.
                        _securityManager.init();
                    }
                }
            }

            return _securityManager;
        }

        /// <summary>
        /// Clears the logged-in camera list, the cached users, groups and current users, all
        /// credentials and any open modeless error box, returning the manager to a logged-out
        /// state. Login and a synchronous Logoff call it too.
        /// </summary>
        private void init () {
            
            if (DebugIni.MiniView) {
                return;
            }

            _log.WriteInfo ("SecurityManager.init called");

            // The user caches are cleared under the camera list lock so that NumLoggedInCameras
            // never counts cameras whose users are already gone.
            lock(_cameraIds) {
                _log.WriteInfo("Clearing all user_info including _cameraIds");
                _cameraIds.Clear();
                if (_userCollection != null) { 
                    _userCollection.Clear();               
                }
                if (_userGroupCollection != null) {
                    _userGroupCollection.Clear();
                }
                if (_currentCameraUsers != null) {
                    _currentCameraUsers.Clear();
                }
            }

            if (_mainUserCredentials != null) {
                _mainUserCredentials.Clear();
            }

            if (_cameraUserCredentials != null) { 
                _cameraUserCredentials.Clear();
            }
            
            // Resets the gate before closing the box so that a later error can open a new one.
            _messageShown = false;
            if (_modelessMessageBox != null) {
                _modelessMessageBox.Close();
                _modelessMessageBox = null;
            }
        }

        /// <summary>
        /// Each right bit is stored under its OperatorRights index; the array holds 17 slots, so
        /// the indexes used must stay below 17 or the assignment throws.
        /// </summary>
        private void initTranslationTable() {
            _translationTable[(int)OperatorRights.AlarmAck] = (long)0x00000001;
            _translationTable[(int)OperatorRights.FalseAlarms] = (long)0x00000002;
            _translationTable[(int)OperatorRights.HistoricVideo] = (long)0x00000004;
            _translationTable[(int)OperatorRights.AudioListen] = (long)0x00000008;
            _translationTable[(int)OperatorRights.AudioTalk] = (long)0x00000010;
            _translationTable[(int)OperatorRights.RulesRead] = (long)0x00000100;
            _translationTable[(int)OperatorRights.CameraSettingsRead] = (long)0x00002000;
            _translationTable[(int)OperatorRights.CameraSettingsWrite] = (long)0x00000400;
            _translationTable[(int)OperatorRights.Search] = (long)0x000000200;
            _translationTable[(int)OperatorRights.RulesEdit] = (long)0x00000040;
            _translationTable[(int)OperatorRights.GlobalView] = (long)0x00000800;
            _translationTable[(int)OperatorRights.Archive] = (long)0x00040000;
            _translationTable[(int)OperatorRights.AlarmDelete] = (long)0x00080000;
            _translationTable[(int)OperatorRights.BatchAlarmAck] = (long)0x00100000;
            _translationTable[(int)OperatorRights.ExportVideo] = (long)0x00200000;
            _translationTable[(int)OperatorRights.CacheVideo] = (long)0x00400000;
            _translationTable[(int)OperatorRights.Teach] = (long)0x00800000;
        }

        #region Login, Logoff, Relogin

        // Login is through UILogic.DataManager
        public void Login(String name, String password) {

            // Clears all cached state, stores the credentials, then logs in to the server. The
            // credentials are stored before the attempt, and on failure the password is blanked so
            // only the name remains.
            _log.WriteInfo ("Login to server as " + name);

            // Discovering Device's IP address and logging in are 
            // independent actions, so we have to be sure that before logging in
            // the internal cache is cleared.
            _log.WriteInfo("Login: calling init to clear all records.");
            // Cached camera sessions from an earlier login would otherwise mix with the new one,
            // because camera discovery and login happen independently.
            init();

            // save for autologin after disconnect and future re-login
            
            _log.WriteInfo ("Login thread completed: saving _mainUserCredentials: Username: {0}.", name);
            _mainUserCredentials.Name = name;
            _mainUserCredentials.Password = password;

            bool success = _wsw.Login (name, password);
            
            if (!success) {
                _log.WriteError("Login to server failed for user: " + name);
                // Erase the password from memory, so the wrong password we've just tried isn't cached anywhere
                _mainUserCredentials.Password = String.Empty;
            } else {
                _log.WriteInfo("Login to server was OK for user: " + name);
            }

            // Archiving is resumed whatever the login result; Logoff is what pauses it.
            ClipManager.GetInstance().PauseArchiver = false;

            // Listeners learn the outcome only through this event; Login itself returns nothing.
            EventsHelper.Fire (EventUserLoggedOnToServer, success);
        }

        /// <summary>
        /// Pauses archiving, clears the server credentials, stops polling, starts an asynchronous
        /// logoff for every top-level camera that is not disconnected, then logs off the server.
        /// fireEvent only chooses the blocking server logoff; the cleanup event depends on
        /// synchronous alone. Example: Logoff(true, false) blocks on the server logoff but skips
        /// init and EventRequestCleanup.
        /// </summary>
        public void Logoff (bool fireEvent, bool synchronous = true) {
            _log.WriteInfo (string.Format("Logoff: fireEvent: {0}, synchronous: {1}", fireEvent, synchronous));
            try {
                ClipManager.GetInstance().PauseArchiver = true;

                _mainUserCredentials.Clear();
                _wsw.StopPolling();

                // Uses _dm without a null check, so UpdateDataManager must have run first.
                foreach (UICamera cam in _dm.AllCameras) {
                    // Channels are skipped because logoff is sent to their top-level camera.
                    if (cam != null && !cam.IsChannel && cam.State != (int)UICamera.DeviceState.Disconnected) { 
                        _wsw.LogoffCameraAsync (cam.ID);
                    }
                }

                // The blocking server logoff runs when either flag is set; only when both are
                // false is it started asynchronously.
                if (synchronous || fireEvent) { 
                    _log.WriteInfo("Logoff: _wsw.Logoff ();");
                    _wsw.Logoff ();
                } else {
                    _wsw.LogoffAsync();
                } 

                _log.WriteDebugCamera ("Logoff: clearing _camerasDemandedToConnect");
                // Demands belong to the session being closed, so they are dropped whichever path
                // was taken.
                _camerasDemandedToConnect.Clear();
                
                if (synchronous) {

                    // The cache is cleared only in the synchronous case, after the server logoff
                    // has returned, and the cleanup event follows so listeners see empty state.
                    init();

                    _log.WriteInfo("Logoff: firing EventRequestCleanup");
                    EventsHelper.Fire(EventRequestCleanup);
                }
            } catch (CyvitixException e) {
                // The gate is raised while the blocking box is shown so that modeless reports
                // triggered meanwhile do not open a second box.
                _messageShown = true;
                CyvitixMessageBox.Show(e.Error, false);
                _messageShown = false;
            }
        }

        /// <summary>
        /// Clears credentials, starts an asynchronous server logoff and clears the cache at once,
        /// without pausing archiving, logging off cameras or firing events; errors are only logged.
        /// </summary>
        public void LogoffSilent() {
            try {
                _mainUserCredentials.Clear();
                _wsw.LogoffAsync ();
                init();
            } catch (CyvitixException e) { 
                e.Error.LogError();
            }
        }

        /// <summary>
        /// Repeats the server login with the stored credentials; when they are not valid, for
        /// example after a failed login has blanked the password, it only reports failure through
        /// EventUserLoggedOnToServer.
        /// </summary>
        public void ReLogin() {
            
            _log.WriteInfo("Re-Login to server");

            if (!_mainUserCredentials.IsValid) {
                EventsHelper.Fire(EventUserLoggedOnToServer, false);
                return;
            }

            // Login calls init, which clears _mainUserCredentials, but the name and password have
            // already been read into the arguments here.
            Login(_mainUserCredentials.Name, _mainUserCredentials.Password);
        }

        public void ReconnectCameraAsync(UICamera camera) {
            _wsw.ReconnectCameraAsync (camera);
        }

        public void DiscoverCameras() {
            _wsw.DiscoverCameras();
        }
        #endregion

        #region User Right

        /// <summary>
        /// Out-of-range indexes report a failure and return 0, and callers read 0 as no right.
        /// Example: an index of 17 or more returns 0 because the table has 17 slots.
        /// </summary>
        public static long GetUserRight(OperatorRights rightIndex) {
            if ((int)rightIndex < 0 || (int)rightIndex >= _translationTable.Length) {
                Logger.Fail("Invalid user right index: " + rightIndex);
                return 0;
            }

            return _translationTable[(int)rightIndex];
        }

        /// <summary>
        /// Turns the index into its right bit through GetUserRight, then picks the text key by that
        /// bit. Example: AlarmAck maps to bit 0x00000001, which selects the UserRightAlarmAck text.
        /// A bit with no case here returns an empty string after reporting a failure.
        /// </summary>
        public static string GetUserRightString(OperatorRights rightIndex) {
            long rightCode = GetUserRight(rightIndex);
            if (rightCode == 0) {
                return String.Empty;
            }

            switch (rightCode) {
                case 0x00000001: return UIText.Get("UserRightAlarmAck");
                case 0x00080000: return UIText.Get("UserRightBatchAlarmAck");
                case 0x00000002: return UIText.Get("UserRightFalseAlarms");
                case 0x00000004: return UIText.Get("UserRightHistoricVideo");
                case 0x00000008: return UIText.Get("UserRightAudioListen");
                case 0x00000010: return UIText.Get("UserRightAudioTalk");
                case 0x00000020: return UIText.Get("UserRightAudioRecording");
                case 0x00000040: return UIText.Get("UserRightRulesRead");
                case 0x00000080: return UIText.Get("UserRightCameraSettingsRead");
                case 0x00000100: return UIText.Get("UserRightCameraSettingsWrite");
                case 0x00000200: return UIText.Get("UserRightSearch");
                case 0x00000400: return UIText.Get("UserRightCameras");
                case 0x00000800: return UIText.Get("UserRightRulesEdit");
                case 0x00001000: return UIText.Get("UserRightAdmin");
                case 0x00002000: return UIText.Get("UserRightCameraControl");
                case 0x00004000: return UIText.Get("UserRightAddCamera");
                case 0x00008000: return UIText.Get("UserRightLocalPreferences");
                case 0x00020000: return UIText.Get("UserRightDisarmCamera");
                case 0x00010000: return UIText.Get("UserRightLocalCameraDisable");
                case 0x00040000: return UIText.Get("UserRightAccessWebUI");
                case 0x00100000: return UIText.Get("UserRightExportVideo");
                case 0x00200000: return UIText.Get("UserRightCacheVideo");
                case 0x00400000: return UIText.Get("UserRightTeach");
                case 0x00800000: return UIText.Get("UserRightForceLogin");
                default:
                    Logger.Fail("Invalid user right code: " + rightCode);
                    return string.Empty;
            }
        }
        #endregion
        
        #region User Management

        #region Support methods
        /// <summary>
        /// Adds the user to each camera in the list, skipping null cameras and cameras where the
        /// current user is not an administrator. Returns null when nothing failed; the first
        /// failure yields an error naming that camera with an inner already-exists error, and any
        /// later failure replaces it with the multiple-cameras error.
        /// </summary>
        public CyvitixError AddUser(UICameraUser user, bool isAdministrator, List<UICamera> cameras) {

            int numCamerasFailedToAddUser = 0;
            CyvitixError error = null;

            foreach (UICamera camera in cameras) {
                if (camera == null) {
                    Logger.Fail("AddUser: camera is null");
                    continue;
                }

                ServerViqID cameraRawId = camera.ID;

                if (!IsAdministratorOnCamera(cameraRawId)) {
                    Logger.Fail(string.Format("Cannot add user to camera {0}: not an administrator", cameraRawId));
                    continue;
                }
                // A null result also comes back when the user already exists on the camera, in
                // which case AddUserToCamera sends nothing and the loop counts no failure.
                CyvitixError cameraError = AddUserToCamera(user, isAdministrator, camera);
                if (cameraError != null) {
                    numCamerasFailedToAddUser++;
                    if (numCamerasFailedToAddUser == 1) {
                        error = new CyvitixError("ErrAddUserToCamera", camera.Name);
                        error.SetInnerError(new CyvitixError("ErrUserExistsAlready", user.Name));
                    } else {
                        error = new CyvitixError("ErrAddUserToMultipleCameras");
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Adds a copy of the user to one camera unless a user of that name is already cached for
        /// it, in which case it returns null without calling the server. Errors from the server
        /// come back wrapped in an error naming the camera rather than thrown.
        /// </summary>
        public CyvitixError AddUserToCamera(UICameraUser user, bool isAdministrator, UICamera camera) {
            ServerViqID cameraRawId = camera.ID;
            CyvitixError error = null;
         
            if (_userCollection.FindCameraUser(user.Name, cameraRawId) == null) {
                // Create a copy of the UIUser, assign the cameraID.
                UICameraUser newUser = user.Clone();
                // The clone gets its own camera ID, so the template user passed in stays unchanged
                // and can be reused for the next camera.
                newUser.CameraID = cameraRawId;

                // Administrators go to the group named supervisors and everyone else to operators;
                // lower case is used because the group collection is looked up by that form.
                string userGroup = isAdministrator ? "Supervisors".ToLower() : "Operators".ToLower();  
                UIUserGroup grp = _userGroupCollection.FindUserGroup(userGroup);
                // Each shared group holds one raw group per camera, and the raw group of this
                // camera supplies the group ID sent to the server.
                ServerUserGroup serverGroup = grp.GetRawGroup(cameraRawId);

                // Send the user request for addUser returns GlobalID
                try {
                    // The server assigns the user ID, which is stored on the raw user before it is
                    // cached so later updates and deletes can address it.
                    newUser.RawUser.id = _wsw.AddUser(serverGroup, newUser.RawUser);
                    newUser.RawUser.groupId = serverGroup.id;
                    // The cache keeps a hashed password computed from name and password rather
                    // than the clear text, with the flag cleared to match.
                    if (newUser.IsClearTextPassword) {
                        newUser.RawUser.data.clearTextPassword = false;
                        newUser.RawUser.data.password = MiscUtils.ComputeMD5Password(newUser.Name, newUser.Password);
                    }
                    // Cached only after the server call succeeded; on an exception the collection
                    // is left as it was.
                    _userCollection.AddCameraUser(newUser);
                } catch (CyvitixException e) {
                    error = new CyvitixError("ErrAddUserToCamera", camera.Name);
                    error.SetInnerError(e.Error);
                }
            }
            return error;
        }

        /// <summary>
        /// Deletes the named user from each listed camera where the current user is an
        /// administrator and the user is cached. Cameras that fail those checks are skipped without
        /// error; the first server failure gives an error naming user and camera, and later
        /// failures replace it with the multiple-cameras error.
        /// </summary>
        public CyvitixError DeleteUser(String name, List<UICamera> cameras) {
            int numCamerasFailedToDeleteUser = 0;
            CyvitixError error = null;

            foreach (UICamera camera in cameras) {

                ServerViqID cameraRawId = camera.ID;

                // This check shouldn't be necessary since we already filter the list of
                // camera we are trying to delete a user on in WorkspaceSettings.usersDataGridDeleteButton_Click
                // Unfortunately for Multi and Switcher, we can't rely on that check because we don't have
                // user management UI for them.  So we have to make sure this here again.
                // Make sure the current user on the camera is an administrator
                if (!IsAdministratorOnCamera(cameraRawId)) {
                    continue;
                }

                // Find the current user to delete on this camera.
                UICameraUser cameraUser = _userCollection.FindCameraUser(name, cameraRawId);
                if (cameraUser == null) {
                    continue;
                }

                // Send the delete user request
                try {
                    _wsw.DeleteUser(cameraUser.RawUser);
                    // The cached entry is removed only after the server delete has returned
                    // without an exception.
                    _userCollection.RemoveUserForCamera(name, cameraRawId);
                } catch (CyvitixException e) {
                    numCamerasFailedToDeleteUser++;
                    if (numCamerasFailedToDeleteUser == 1) {
                        error = new CyvitixError("ErrDeleteUserOnCamera", name, camera.Name);
                        error.SetInnerError(e.Error);
                    } else {
                        error = new CyvitixError("ErrDeleteUserMultipleCameras");
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Sends changed user data to each user's camera and, when isAdministrator has a value,
        /// moves users whose admin status differs into supervisors or operators. A null
        /// isAdministrator leaves groups unchanged. The first failure keeps a specific error; with
        /// two or more failures the result is replaced by a summary naming the last user processed
        /// and every affected camera.
        /// </summary>
        public CyvitixError UpdateUsers(List<UICameraUser> cameraUsers, bool? isAdministrator) {
            int numCamerasFailedToUpdateUser = 0;
            CyvitixError error = null;
            string errorUserName = "";
            var cameraIdsAffected = new List<ServerViqID>();
            UIUserGroup userGroup = null;
            if (isAdministrator != null) {

                string groupName = "Operators".ToLower();
                if (isAdministrator == true) {
                    groupName = "Supervisors".ToLower();
                }
                // A missing target group stops the whole call before any camera is contacted.
                userGroup = FindUserGroup(groupName);
                if (userGroup == null) {
                    return new CyvitixError("ErrFindUserGroup", groupName);
                }
            }

            // Move users into selected group
            foreach (UICameraUser cameraUser in cameraUsers) {

                ServerViqID cameraId = cameraUser.CameraID;
                UICameraUser knownCameraUser = _userCollection.FindCameraUser(cameraUser.Name, cameraId);
                errorUserName = cameraUser.Name;
                // A user that is not cached for its camera counts as a failure and is skipped,
                // since there is nothing to compare with or update.
                if (knownCameraUser == null) {
                    numCamerasFailedToUpdateUser ++;
                    cameraIdsAffected.Add(cameraId);
                    if (numCamerasFailedToUpdateUser == 1) {
                        error = new CyvitixError("ErrUnknownUser", errorUserName, cameraId);
                    }
                    continue;
                }

                ServerViqID rawGroupId = null;
                // A group move is only planned when a target group was given and the user's
                // current admin status differs from it. Example: isAdministrator true for a user
                // who already is an administrator plans no move.
                if ((userGroup != null) && (isAdministrator != knownCameraUser.IsAdministrator)) {
                    ServerUserGroup rawGroup = userGroup.GetRawGroup(cameraId);
                    if (rawGroup == null) {
                        numCamerasFailedToUpdateUser++;
                        cameraIdsAffected.Add(cameraId);
                        if (numCamerasFailedToUpdateUser == 1) {
                            error = new CyvitixError("ErrFindRawUserGroup", userGroup.Name, cameraId);
                        }
                        continue;
                    }
                    rawGroupId = rawGroup.id;
                }
                
                CyvitixError moveUserError = null;
                // The update is sent only when the edited raw user differs from the cached one, so
                // unchanged users cost no server call.
                if (cameraUser.RawUser.Equals(knownCameraUser.RawUser) == false) {
                    moveUserError = updateCameraUser(cameraUser);
                    if ((moveUserError == null) && cameraUser.IsClearTextPassword) {
                        // When the edited user is the one logged in on that camera, its stored
                        // credentials take the new clear-text password so later logins to the
                        // camera still succeed.
                        if (GetCurrentUserOnCamera(cameraId) == knownCameraUser) {
                            _cameraUserCredentials[cameraId] = new UserCredentials(cameraUser.Name, cameraUser.Password);
                        }
                        // Update the cache
                        cameraUser.RawUser.data.clearTextPassword = false;
                        // The hash is computed from the trimmed password, so the cached hash and
                        // the stored credentials can differ when the password has surrounding
                        // spaces.
                        cameraUser.RawUser.data.password = MiscUtils.ComputeMD5Password(cameraUser.Name, cameraUser.Password.Trim ());
                    } 
                }

                // The move runs only if the data update succeeded or was not needed.
                if ((moveUserError == null) && rawGroupId != null) {
                    try {
                        // Moving returns the user's new ID on the camera, which replaces the old
                        // one together with the new group ID.
                        cameraUser.RawUser.id = _wsw.MoveUserToGroup(cameraUser.RawUser, _userGroupCollection.FindRawGroup(rawGroupId));
                        cameraUser.RawUser.groupId = rawGroupId;
                    } catch (CyvitixException e) {
                        moveUserError = e.Error;
                    }
                }

                if (moveUserError == null) {
                    // The cached entry takes the edited raw user only when every step succeeded,
                    // so a failed user keeps its old cached data.
                    knownCameraUser.RawUser = cameraUser.RawUser;
                } else {
                    numCamerasFailedToUpdateUser++;
                    cameraIdsAffected.Add(cameraId);
                    if (numCamerasFailedToUpdateUser == 1) {
                        error = new CyvitixError("ErrUpdateUserOnCamera", errorUserName, cameraId);
                        error.SetInnerError(moveUserError);
                    }
                }
            }

            // A single failure keeps its detailed error; two or more are summarized with the names
            // of all cameras in cameraIdsAffected.
            if (numCamerasFailedToUpdateUser > 1) {
                string cameraNames = UICamera.GetStringOfCameraNamesFromIDs(cameraIdsAffected);
                error = new CyvitixError("ErrUpdateUserMultipleCameras", errorUserName, cameraNames);
            }

            return error;
        }

        /// <summary>
        /// Sends the user's data with the group ID it already has, so the user's group does not
        /// change here.
        /// </summary>
        private CyvitixError updateCameraUser(UICameraUser user) {
            ServerViqID rawGroupId = user.RawUser.groupId;
            return updateRawUser(user.RawUser, user.CameraID, rawGroupId);
        }

        /// <summary>
        /// Refuses unless the current user on the camera is an administrator, returning a
        /// not-authorized error that names that user, or an empty name when there is none. On
        /// success the cached entry is refreshed; server errors are logged and returned instead of
        /// thrown.
        /// </summary>
        private CyvitixError updateRawUser(ServerUser rawUser, ServerViqID cameraId, ServerViqID rawGroupId) {

            if (!IsAdministratorOnCamera(cameraId)) {

                UICameraUser user = GetCurrentUserOnCamera(cameraId);
                return new CyvitixError("ErrUserNotAuthorized", user != null ? user.Name : "", UIText.Get("FeatureUserManagement"));
            }

            try {
                _wsw.UpdateUser(rawUser, rawGroupId);
                updateKnownUser(rawUser);
            } catch (CyvitixException e) {
                _log.WriteError("UpdateUser error: {0}", e.Message);
                return e.Error;
            }

            return null;
        }

        /// <summary>
        /// Reloads groups and users of a camera from the server, only when the current user there
        /// is an administrator, since others cannot list them. Any exception is logged and the
        /// method returns without rethrowing, so the cache may be left partly refreshed.
        /// </summary>
        public void RefreshCamera(ServerViqID cameraId) {

            try {
                UICameraUser user = GetCurrentUserOnCamera (cameraId);
                if ((user == null) || !user.IsAdministrator) {
                    return;
                }

                ServerUserGroup[] userGroups = _wsw.GetCameraUserGroups(cameraId);
                Logger.Assert(userGroups != null);
                if (userGroups == null) {
                    return;
                }
                
                foreach (ServerUserGroup userGroup in userGroups) {
                    // Groups are stored before users so that users added below can be linked to
                    // groups already in the collection.
                    _userGroupCollection.AddOrUpdateRawGroup(userGroup);
                }
                
                List<ServerUser> serverUsers = _wsw.GetAllCameraUsers(cameraId);
                List<UICameraUser> uiUsers = _userCollection.FindAllCameraUsers(cameraId);
                
                // After the reconnect is down, there must be only one user left
                // - the one who logged in.
                foreach (UICameraUser u in uiUsers) {
                    if ((user == null) || (string.Compare(u.Name, user.Name, true) != 0)) { 
                        _userCollection.RemoveUserForCamera(u.Name, cameraId);
                    }
                }
                
                foreach (ServerUser serverUser in serverUsers) {
                    _userCollection.AddOrUpdateRawUser(serverUser);
                }
                
                _log.WriteInfo("SecurityManager.RefreshCamera: Refreshed users for device: {0}", cameraId.ToStringShort());

                } catch (Exception e) {
                _log.WriteError("SecurityManager.RefreshCamera: Failed to refresh users for device: {0} - Exception: {1}", cameraId.ToStringShort(), e.Message);
            }
        }


        #endregion

        /// <summary>
        /// Changes the password on each listed camera and returns false only when every camera
        /// failed. On a partial failure it still returns true, sets err and shows a message box:
        /// with one failure the error names that camera. Example: three cameras with one failing
        /// return true and name the failing camera. An empty list returns true with no error.
        /// </summary>
        public bool ChangeUserPassword(string newPassword, string oldPassword, List<UICamera> cameras, out CyvitixError err) {

            err = null;
            List<UICamera> camerasFailedToChangePassword = new List<UICamera> ();

            foreach (UICamera camera in cameras) {
                if (!changePasswordOnCamera(newPassword, oldPassword, camera.ID)) {
                    camerasFailedToChangePassword.Add (camera);
                    continue;
                }
            }


            int num = camerasFailedToChangePassword.Count;
            if (num > 0) { 
                if (num == cameras.Count) {
                    err = new CyvitixError("ErrPasswordChangeAll");
                    return false;
                } 

                if (num == 1) {
                    err = new CyvitixError("ErrPasswordChangeCamera", camerasFailedToChangePassword[0].Name);
                } else {
                    err = new CyvitixError("ErrPasswordChange");
                }
                CyvitixMessageBox.Show(err, false);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the camera is not logged in, has no current user, or the server call
        /// fails. The change is sent on a clone, so the cached user is only replaced through
        /// updateKnownUser after the server accepted it.
        /// </summary>
        private bool changePasswordOnCamera(string newPassword, string oldPassword, ServerViqID cameraId) {
            if (!IsCameraLoggedIn (cameraId)) {
                return false;
            }

            UICameraUser currentUser = GetCurrentUserOnCamera(cameraId);
            if (currentUser == null) {
                return false;
            }
            UICameraUser newUser = currentUser.Clone();
            newUser.RawUser.data.password = newPassword;
            // The server expects this value to be equal to true when sending a new password
            newUser.RawUser.data.clearTextPassword = true;
            
            try {
                _wsw.ChangeUserPassword(newUser.RawUser, oldPassword);

                // Stored credentials take the new password before the re-login below reads them,
                // so later logins to this camera use it.
                _cameraUserCredentials[cameraId].Password = newPassword;
                updateKnownUser(newUser.RawUser);

                string name = currentUser.Name;
                string password = newPassword;
                bool reLogin = true;                
                // Logs in again with the new password; reLogin true lets it pass the
                // connect-on-demand filter in StartGoodMorningCamera.
                StartGoodMorningCamera (cameraId, name, password, reLogin);
            } catch (CyvitixException e) {
                _log.WriteError("ChangeUserPassword error: {0}", e.Error.ErrorDescription);
                return false;
            }

            return true;
        }
        #endregion

        #region Camera-specific methods

        /// <summary>
        /// Returns whatever the user collection holds for the camera; no server call is made.
        /// </summary>
        public List<UICameraUser> GetUsersForCamera(ServerViqID cameraId) {
            List<UICameraUser> res = _userCollection.FindAllCameraUsers(cameraId);
            return res;
        }

        /// <summary>
        /// Starts an asynchronous camera login and returns the data manager's result. It returns
        /// false when the camera is in a forced login, unknown, disconnected, or, with
        /// connect-on-demand on, not demanded and not a re-login. A channel is swapped for its
        /// parent, which is then marked as demanded; with connect-on-demand off, channels are
        /// refused. Missing name or password come from the stored credentials.
        /// </summary>
        public bool StartGoodMorningCamera(ServerViqID cameraId, String userName = null, String password = null, bool reLogin = false) {
            lock (_currentForceLoginCameraId) { 
                if (_currentForceLoginCameraId == cameraId) {
                    _log.WriteDebugCamera(String.Format("Ignoring StartGoodMorningCamera {0}: camera in Force Login", cameraId.ToStringShort()));
                    return false;
                }
            }
            _log.WriteDebugCamera(String.Format("StartGoodMorningCamera {0}, reLogin: {1}", cameraId.ToStringShort(), reLogin));
            
            UICamera cam = _dm.FindCamera(cameraId);
            if (cam == null) {
                return false;
            }

            if (cam.State == (int)UICamera.DeviceState.Disconnected) {
                return false;
            }
            
            // With connect-on-demand on, only cameras the user asked for, or re-logins after a
            // password change or cancelled forced login, get past this point.
            if (Config.GetInstance().ConnectOnDemand && !reLogin && !_camerasDemandedToConnect.Contains (cameraId)) {
                return false;
            }
            
            // Channels have no login of their own; the login goes to the parent device, recorded
            // as demanded so the parent is later treated as requested.
            if (cam != null && cam.IsChannel) {
                if (Config.GetInstance().ConnectOnDemand) {
                    _camerasDemandedToConnect.Remove (cameraId);
                    cameraId = cam.ParentID;

                    if (!_camerasDemandedToConnect.Contains (cameraId)) {
                        _camerasDemandedToConnect.Add (cameraId);
                    } 
                } else {
                    return false;
                }
            }
            
            // Explicit arguments win; only the null ones are filled from getUserCredentials, which
            // prefers the camera's own credentials over the server ones. Example: passing only a
            // new password keeps the stored name.
            if ((userName == null) || (password == null)) {
                UserCredentials lastCredentials = getUserCredentials(cameraId);
                if (lastCredentials == null) {
                    _log.WriteError("StartGoodMorningCamera: {0} - User Credentials are null", cameraId.ToStringShort());
                    return false;
                }
                if (userName == null) {
                    userName = lastCredentials.Name;
                }
                if (password == null) {                    
                    password = lastCredentials.Password;
                }
            }

            return _dm.GoodMorningCameraAsync(cameraId, userName, password, reLogin);
        }

        /// <summary>
        /// Stores the credentials before the login call, so they stay even if the call fails, then
        /// makes the cached user of that name current when known. Always returns true; exceptions
        /// from the wrapper pass to the caller.
        /// </summary>
        public bool LoginToCamera(ServerViqID cameraId, String name, String password) {
            _cameraUserCredentials[cameraId] = new UserCredentials(name, password);
            _wsw.LoginToCamera(cameraId, name, password);

            UICameraUser newCurrentUser = _userCollection.FindCameraUser(name, cameraId);
            if (newCurrentUser != null) {
                _currentCameraUsers[cameraId] = newCurrentUser;
            }
            return true;
        }

        /// <summary>
        /// Resets the camera's credentials to empty ones before logging off, so they are cleared
        /// even when the logoff fails; a failure returns false with the error in err.
        /// </summary>
        public bool LogoffFromCamera(ServerViqID cameraID, out CyvitixError err) {
            try {
                _cameraUserCredentials[cameraID] = new UserCredentials();
                err = null;
                _wsw.LogoffFromCamera(cameraID);
                return true;
            } catch (CyvitixException exc) {
                err = exc.Error;
                return false;
            }
        }

        /// <summary>
        /// Clears the camera's credentials at once and returns without waiting for the logoff.
        /// </summary>
        public void LogoffFromCameraAsync(ServerViqID cameraId) {
            _log.WriteInfo(string.Format("Logging off {0} asynchronously", cameraId));
            _cameraUserCredentials[cameraId] = new UserCredentials();
            _wsw.LogoffCameraAsync(cameraId);
        }
        #endregion

        #region force login support

        /// <summary>
        /// Uses the camera's stored credentials, falling back to the server credentials when they
        /// are not valid, and stores the chosen set for the camera before trying.
        /// </summary>
        public CyvitixError ForceLoginToCamera(UICamera camera) {
            UserCredentials credentials = getUserCredentials(camera.ID);
            if (!credentials.IsValid) {
                credentials = _mainUserCredentials;
            }
            _cameraUserCredentials[camera.ID] = credentials;
            return ForceLoginToCamera(camera, credentials.Name, credentials.Password);
        }

        public CyvitixError ForceLoginToCamera(UICamera camera, String name, String password) {
            return ForceLoginToCamera(camera, name, password, false);
        }

        /// <summary>
        /// Trims both values and refuses empty ones before checking the camera. While the attempt
        /// runs the camera is held in _camerasInLogin so that a Connected state change does not
        /// start a second login. Credentials are saved only when the wrapper reports success; an
        /// exception becomes a forced-login error with the cause as inner error.
        /// </summary>
        public CyvitixError ForceLoginToCamera(UICamera camera, String name, String password, bool retrying) {
            
            name = name.Trim();
            password = password.Trim();
            
            if (name == "" || password == "") {
                return new CyvitixError("ErrForceLoginFailed");
            }
            if (camera == null) {
                return new CyvitixError("ErrCameraNull");
            }

            if (!_camerasInLogin.Contains(camera.ID)) {
                _camerasInLogin.Add(camera.ID);
            }

            CyvitixError error = null;
            try {
                if (_wsw.ForceLoginToCamera(camera.ID, name, password)) {
                    _cameraUserCredentials[camera.ID] = new UserCredentials(name, password);
                }
            } catch (CyvitixException e) {
                error = new CyvitixError("ErrForceLoginFailed");
                error.SetInnerError(e.Error);
                error.LogError();
            }

            // Removed after either outcome so that later state changes can start logins for this
            // camera again.
            _camerasInLogin.Remove(camera.ID);

            return error;
        }

        /// <summary>
        /// Drops the camera's cached login state, ends the forced login as failed so its previous
        /// credentials come back, then in a background thread logs off the camera and logs in again
        /// with the server credentials.
        /// </summary>
        public void ProcessForceLoginCancel(ServerViqID cameraId) {

            onCameraRemoved(cameraId);
            // Clearing the forced-login marker first keeps the later login attempts for this
            // camera from being ignored.
            OnForceLoginEnd(cameraId, false);

            string threadName = "LogoffCamera";
            UICamera camera = _dm.FindCamera(cameraId);
            if (camera != null) {
                threadName += "_" + camera.Name;
            }
            MiscUtils.DoThread (threadName, 100000,
                delegate() {
                    CyvitixError logoffError;
                    LogoffFromCamera(cameraId, out logoffError);
                    // reLogin true lets this login through even when connect-on-demand is on and
                    // the camera was never demanded.
                    _dm.GoodMorningCameraAsync(cameraId, CurrentLoginUsername, CurrentLoginPassword, true);
                },
        
                delegate(Exception ex) {}
            );
        }
        #endregion
        #region Copy user information

        #region Copy User Rights
        /// <summary>
        /// Resolves the cameras to their IDs; null cameras throw before any check runs.
        /// </summary>
        public void CopyUserRightsToCamera(UICamera fromCamera, UICamera toCamera) {
            CopyUserRightsToCamera(fromCamera.ID, toCamera.ID);
        }

        /// <summary>
        /// Copies only the operators group's rights from one camera to the other, on a background
        /// thread. A refusal by canCopyUserAccountsAndRights fires the completion event at once;
        /// otherwise it fires from the completion callback with the error taken from any exception,
        /// or null.
        /// </summary>
        public void CopyUserRightsToCamera(ServerViqID fromCameraId, ServerViqID toCameraId) {
            CyvitixError err;
            if (!canCopyUserAccountsAndRights(fromCameraId, toCameraId, out err)) {
                EventsHelper.Fire(EventCopyUserRightsToCameraCompleted, fromCameraId, toCameraId, err);
                return;
            }

            // err is captured by both delegates, so it must start as null for a successful copy to
            // report no error.
            err = null;
            MiscUtils.DoThread ("CopyUserRightsToCamera", 100000,
                delegate() {

                    // only copy the rights, no additions or deletions
                    
                    string operatorGroupName = Constants.UserGroupOperators.ToLower();
                    UIUserGroup localUserGroup = _userGroupCollection.FindUserGroup(operatorGroupName);
                    // CYVITIX-1520 - can only copy operator
                    ServerUserGroup fromRawGroup = localUserGroup.GetRawGroup(fromCameraId);
                    ServerUserGroup toRawGroup = localUserGroup.GetRawGroup(toCameraId);
                    
                    Logger.Assert(fromRawGroup != null, "CopyRightsToCamera: operator not found on source camera");
                    Logger.Assert(toRawGroup != null, "CopyRightsToCamera: operator not found on destination camera");

                    // The destination group is written and pushed to the server only when the
                    // rights differ, and the cached group is updated after the server call
                    // returned.
                    if (toRawGroup.data.rights != fromRawGroup.data.rights) {
                        toRawGroup.data.rights = fromRawGroup.data.rights;
                        _wsw.UpdateUserGroup(toRawGroup);

                        UIUserGroupCollection.GetInstance().UpdateRawGroup(toRawGroup);
                    }
                },
        
                delegate(Exception e) {

                    // A known error exception keeps its error object; any other exception becomes
                    // a new error built from its message.
                    if (e != null) {
                        CyvitixException cyvitixEx = e as CyvitixException;
                        if (cyvitixEx != null) {
                            err = cyvitixEx.Error;
                        } else {
                            err = new CyvitixError (e.Message);
                        }
                    }

                    EventsHelper.Fire(EventCopyUserRightsToCameraCompleted, fromCameraId, toCameraId, err);
                }
           );
        }
        #endregion

        #region Copy User Accounts
        /// <summary>
        /// On a background thread, makes the destination camera's users match the source's
        /// selectable users: missing users are added, differing users updated, and users in another
        /// group moved. With cleanBeforeCopy, selectable destination users absent from the source
        /// are deleted first. The completion event carries the first update error, an error from an
        /// exception, or null.
        /// </summary>
        public void CopyUserAccountsToCamera(ServerViqID fromCameraId, ServerViqID toCameraId, bool cleanBeforeCopy = false) {
            CyvitixError err;
            if (!canCopyUserAccountsAndRights(fromCameraId, toCameraId, out err)) {
                EventsHelper.Fire(EventCopyUsersToCameraCompleted, fromCameraId, toCameraId, err);
                return;
            }

            err = null;
            MiscUtils.DoThread ("CopyUserAccountsToCamera", 100000,
                delegate() {

                    List<UICameraUser> fromCameraUsers = _userCollection.FindAllCameraUsers(fromCameraId);
                    List<UICameraUser> toCameraUsers = _userCollection.FindAllCameraUsers(toCameraId);

                    var usersToAdd = new Dictionary<ServerUser, ServerUserGroup>();
                    var usersToMove = new Dictionary<UICameraUser, ServerUserGroup>();
                    var usersToUpdate = new List<UICameraUser>();

                    UICameraUser currentUserOnFromCamera = GetCurrentUserOnCamera(fromCameraId);
                    UICameraUser currentUserOnToCamera = GetCurrentUserOnCamera(toCameraId);

                    // Non-selectable users are never copied, updated or moved.
                    foreach (UICameraUser fromCameraUser in fromCameraUsers) {
                        if (fromCameraUser.IsSelectable == false) {
                            continue;
                        }
                        ServerUserGroup rawGroup = _userGroupCollection.FindRawGroup(fromCameraUser.RawUser.groupId);
                        // Groups are matched by name between cameras, so a source user's group is
                        // found on the destination through the shared group of the same name.
                        UIUserGroup otherCameraGroup = _userGroupCollection.FindUserGroup(rawGroup.data.name);
                        UICameraUser matchingUser = _userCollection.FindCameraUser(fromCameraUser.Name, toCameraId);

                        if (matchingUser != null) { // Update existing user.
                            UICameraUser updatedUser = matchingUser.Clone();
                            ServerUserGroup matchingUserRawGroup = _userGroupCollection.FindRawGroup(matchingUser.RawUser.groupId);
                            
                            // Group names are compared without regard to case; same name means
                            // only the data may need updating.
                            if (string.Compare(rawGroup.data.name, matchingUserRawGroup.data.name, true) == 0) { // Just update if not group move
                                if (!updatedUser.RawUser.Equals(fromCameraUser.RawUser)) {
                                    updatedUser.RawUser.data.UpdateFrom(fromCameraUser.RawUser.data);
                                    usersToUpdate.Add(updatedUser);
                                }
                            } else { // move and update
                                if (!updatedUser.RawUser.Equals(fromCameraUser.RawUser)) {
                                    updatedUser.RawUser.data.UpdateFrom(fromCameraUser.RawUser.data);
                                    usersToUpdate.Add(updatedUser);
                                }
                                // Keyed by the updated clone, so the move later works on the same
                                // object as the update.
                                usersToMove[updatedUser] = rawGroup;
                            }
                        } else { // Add new user.
                            // The new user copies only the source's data block, so nothing tied to
                            // the source camera is carried over.
                            ServerUser userToAdd = createUserToAdd(fromCameraUser.RawUser);
                            if (userToAdd != null) {
                                usersToAdd[userToAdd] = otherCameraGroup.GetRawGroup(toCameraId);
                            }
                        }

                    }

                    // Deletion runs before additions so that a user of the same name is not added
                    // and then removed.
                    if (cleanBeforeCopy) {
                        wipeOutOddUsers(fromCameraUsers, toCameraUsers);
                    }

                    // Each added user is cached after its server call, so an exception stops the
                    // loop with earlier users already added and cached.
                    foreach (ServerUser serverUser in usersToAdd.Keys) {
                        _wsw.AddUser(usersToAdd[serverUser], serverUser);
                        _userCollection.AddRawUser(serverUser);
                    }
                    
                    foreach (UICameraUser updatedUser in usersToUpdate) {
                        // The first failing update stops all later updates and moves; its error is
                        // kept in the captured err and reported by the completion callback.
                        CyvitixError updateError = updateCameraUser(updatedUser);
                        if (updateError != null) {
                            err = updateError;
                            return;
                        }
                        // When the user being updated is the one logged in on both cameras, the
                        // destination's stored credentials become a copy of the source's so later
                        // logins to the destination use matching credentials.
                        if (string.Compare(updatedUser.Name, currentUserOnFromCamera.Name, true) == 0 &&
                            string.Compare(currentUserOnToCamera.Name, currentUserOnFromCamera.Name, true) == 0) {
                            _cameraUserCredentials[toCameraId] = new UserCredentials(_cameraUserCredentials[fromCameraId]);
                        }
                        updateKnownUser(updatedUser.RawUser);
                    }
                    
                    // Moves run after all updates, each storing the new user ID and group ID
                    // returned for the destination.
                    foreach (UICameraUser userWithGroupMove in usersToMove.Keys) {
                        ServerUserGroup moveGroup = usersToMove[userWithGroupMove];
                        userWithGroupMove.RawUser.id = _wsw.MoveUserToGroup(userWithGroupMove.RawUser, moveGroup);
                        userWithGroupMove.RawUser.groupId = moveGroup.id;
                        updateKnownUser(userWithGroupMove.RawUser);
                    }
                },
        
                delegate(Exception e) {
                    if (e != null) {
                        CyvitixException cyvitixEx = e as CyvitixException;
                        if (cyvitixEx != null) {
                            err = cyvitixEx.Error;
                        } else {
                            err = new CyvitixError (e.Message);
                        }
                    }

                    EventsHelper.Fire(EventCopyUsersToCameraCompleted, fromCameraId, toCameraId, err);
                }
           );
        }
        #endregion

        #region Support methods
        public bool AreAllUserAccountsConsistent(out UIUser inconsistentUser) {
            inconsistentUser = null;
            return true;
        }

        /// <summary>
        /// Pushes the group's raw copy for the camera to the server and wraps any failure in an
        /// error naming the camera.
        /// </summary>
        public CyvitixError UpdateUserGroup(UIUserGroup userGroup, UICamera camera) {
            CyvitixError error = null;
            try {
                ServerUserGroup rawGroup = userGroup.GetRawGroup(camera.ID);
                _wsw.UpdateUserGroup(rawGroup);
            } catch (CyvitixException e) {
                error = new CyvitixError("ErrUpdateUserGroupOnCamera", camera.Name);
                error.SetInnerError(e.Error);
            }
            return error;
        }

        /// <summary>
        /// A group counts as administrators when its rights include bit 0x00001000; the same bit
        /// decides admin in onCameraAdded.
        /// </summary>
        private bool isAdministratorGroup(ServerUserGroup userGroup) {
            return userGroup != null && 
                   userGroup.data != null && 
                   ((userGroup.data.rights & 0x00001000) != 0);
        }

        /// <summary>
        /// Checks in order: administrator on the source, different cameras, destination logged in.
        /// Copying to the same camera returns false with a null error, so callers fire the
        /// completion event with no error. Example: a non-admin source gives
        /// ErrNotAdministratorOnSourceCamera even if both IDs are equal.
        /// </summary>
        private bool canCopyUserAccountsAndRights(ServerViqID fromCameraId, ServerViqID toCameraId, out CyvitixError err) {
            err = null;
            bool can = true;
            if (!IsAdministratorOnCamera (fromCameraId)) {
                err = new CyvitixError("ErrNotAdministratorOnSourceCamera");  
            } else if (fromCameraId == toCameraId) { 
                can = false;
            } else if (!IsCameraLoggedIn (toCameraId)) { 
                err = new CyvitixError ("ErrCameraNotLoggedOn", toCameraId);
            }
            can = can && err == null;
            return can;
        }

        /// <summary>
        /// Builds a fresh user holding only a copy of the source's data, leaving every other field
        /// of the source behind.
        /// </summary>
        private ServerUser createUserToAdd(ServerUser sourceUser) {

            ServerUser newServerUser = new ServerUser ();
            newServerUser.data = new ServerUserData ();
            
            newServerUser.data.UpdateFrom (sourceUser.data);
            
            return newServerUser;
        }

        /// <summary>
        /// For each pair of groups with the same exact name, copies the source rights to the
        /// destination group and pushes it, skipping destination groups with the administrator bit
        /// so their rights are never changed.
        /// </summary>
        private void synchronizeUserGroups(ServerUserGroup[] fromGroups, ServerUserGroup[] toGroups) {

            foreach (ServerUserGroup fromGroup in fromGroups) {
                foreach (ServerUserGroup toGroup in toGroups) {
                    if (toGroup.data.name == fromGroup.data.name && 
                        !isAdministratorGroup(toGroup) && 
                        (toGroup.data.rights != fromGroup.data.rights)) {
                        toGroup.data.rights = fromGroup.data.rights;
                        _wsw.UpdateUserGroup(toGroup);
                    }
                }
            }
            
        }

        /// <summary>
        /// Deletes destination users whose lower-cased name is missing among the source users. Only
        /// selectable destination users are deleted, while every source user's name, selectable or
        /// not, protects a match.
        /// </summary>
        private void wipeOutOddUsers(List<UICameraUser> fromCameraUsers, List<UICameraUser> toCameraUsers) {

            HashSet<string> names = new HashSet<string>();
            foreach (UICameraUser fromCameraUser in fromCameraUsers) {
                names.Add(fromCameraUser.Name.ToLower());
            }

            List<UICameraUser> usersToDelete = new List<UICameraUser> ();
            foreach (UICameraUser toCameraUser in toCameraUsers) {
                if (toCameraUser.IsSelectable && !names.Contains(toCameraUser.Name.ToLower())) {
                    usersToDelete.Add(toCameraUser);
                }
            }

            foreach (UICameraUser user in usersToDelete) {
                // The boolean result is ignored, so users that deleteRawUser refuses stay on the
                // camera without error.
                deleteRawUser(user.RawUser);
            }
        }

        /// <summary>
        /// Returns false for missing data, for a camera where the current user is not an
        /// administrator, and for the user currently logged in; returns true when the user was not
        /// cached or was deleted on the server and from the cache.
        /// </summary>
        private bool deleteRawUser(ServerUser rawUser) {

            if (rawUser == null || rawUser.data == null) {
                return false;
            }

            ServerViqID cameraId = rawUser.cameraId;
            if (!IsAdministratorOnCamera(cameraId)) {
                return false;
            }

            // we have an assumption that all users on a camera are identical when we are logging purely off the cache from DataManager. It's OK.
            UICameraUser user = _userCollection.FindCameraUser(rawUser.data.name, cameraId);
            if (user == null) {
                return true;
            }

            // The logged-in user is never deleted; the map lookup assumes the camera has a current
            // user entry, since the administrator check above already found one.
            if (_currentCameraUsers[cameraId] == user) {
                return false;
            }


            _wsw.DeleteUser(rawUser);
            _userCollection.RemoveUserForCamera(rawUser.data.name, cameraId);

            return true;
        }

        /// <summary>
        /// Reports a camera error according to its ID and then drops the camera's cached login
        /// state. Disconnects are shown with a message picked from the camera's failure subcode;
        /// authentication failures are only logged, with wording chosen by whether the current user
        /// is an administrator; all others show the error's description.
        /// </summary>
        private void processCameraError(ServerViqID cameraId, CyvitixError err) {
            
            Logger.Assert (err != null);
            // The name from the data manager is the default; for disconnects it is replaced by the
            // name the server reports for the raw camera.
            string cameraName = getCameraName(cameraId);
            CyvitixError error;
            ServerCamera rawCam;
            string errId;

            switch (err.ErrorId) {
                case "SrvErrDisconnected":
                    rawCam = _wsw.GetRawCamera(cameraId);
                    if (rawCam != null) {
                        cameraName = rawCam.data.name;
                        switch(rawCam.failure) {
                            case (int) CyvitixError.SystemErrorSubCode.CONN_RESETED: errId = "ErrCameraApiVersionTooNew"; break;
                            case (int) CyvitixError.SystemErrorSubCode.CONN_CLOSED: errId = "ErrCameraConnectionClosed"; break;
                            case (int) CyvitixError.SystemErrorSubCode.TIMEOUT: errId = "ErrCameraNoResponse"; break;
                            default: errId = "ErrCameraDisconnected"; break;
                        }
                    } else {
                        errId = "ErrCameraDisconnected";
                    }

                    error = new CyvitixError(errId, cameraName);
                    error.SetInnerError (err);
                    
                    reportErrorModeless (errId, cameraName);
                    break;

                case "SrvErrNotAuthorized":
                case "SrvErrNotAuthenticated":
                    // some error from C# code
                    reportErrorModelessText(err.ErrorDescription);
                    error = err;
                    break;

                case "SrvErrAuthenticationFailed":
                    if (IsAdministratorOnCamera(cameraId)) {
                        logWarning ("ErrUnknownUserCredentialsOnCameraAdmin", cameraName);
                    } else {
                        logWarning ("ErrUnknownUserCredentialsOnCameraOperator", cameraName);
                    }
                    error = err;
                    break;

                default:
                    reportErrorModelessText(err.ErrorDescription);
                    error = err;
                    break;
            }

            // Runs for every error kind, so the camera always leaves the logged-in list here.
            onCameraRemoved(cameraId);

            _log.WriteInfo ("<--- camera removed: {0}", cameraId.ToStringShort());
        }

        /// <summary>
        /// Shows a modeless message only when none is open; param is formatted into the localized
        /// text, and a null param shows the text unformatted.
        /// </summary>
        private void reportErrorModeless (string errorCode, string param) {
            if (!_messageShown) {
                _messageShown = true;
                string str;
                if (param == null) {
                    str = UIText.Get(errorCode);
                } else {
                    str = string.Format(UIText.Get(errorCode), param);
                }
                _modelessMessageBox = CyvitixMessageBox.ShowModelessText(str, new GenericEventHandler(onModelessBoxClosed));
            }
        }

        /// <summary>
        /// Always formats the text, with a null param replaced by an empty string, and writes it to
        /// the log as a warning without showing anything.
        /// </summary>
        private void logWarning(string errorCode, string param) {
            if (param == null) {
                param = "";
            }
            string errMsg = string.Format(UIText.Get(errorCode), param);
            _log.WriteWarning(errMsg);
        }

        private void reportErrorModelessText (string msg) {
            if (!_messageShown) {
                _messageShown = true;
                _modelessMessageBox = CyvitixMessageBox.ShowModelessText(msg, new GenericEventHandler(onModelessBoxClosed));
            }
        }

        /// <summary>
        /// Called when the modeless box closes, reopening the gate so the next error can be shown.
        /// </summary>
        private void onModelessBoxClosed() {
            _messageShown = false;
            _modelessMessageBox = null;
        }

        private string getCameraName(ServerViqID cameraId) {

            // Falls back to the localized unknown-object text when the data manager does not know
            // the camera.
            UICamera camera = _dm.GetCamera(cameraId, false);
            string cameraName;
            if (camera != null) {
                cameraName = camera.Name;
            } else {
                cameraName = UIText.Get ("UnknownObject");
            }
            return cameraName;
        }

        /// <summary>
        /// Replaces the cached raw user found by name and camera; a user not in the cache is not
        /// added.
        /// </summary>
        private void updateKnownUser(ServerUser rawUser) {
            UICameraUser user = _userCollection.FindCameraUser(rawUser.data.name, rawUser.cameraId);
            if (user != null) {
                user.RawUser = (rawUser);
            }
        }

        /// <summary>
        /// Prefers the camera's own credentials, even empty ones set by a logoff, and falls back to
        /// the server credentials only when the camera has no entry.
        /// </summary>
        private UserCredentials getUserCredentials(ServerViqID cameraId) {
            UserCredentials res = _mainUserCredentials;
            if (_cameraUserCredentials.ContainsKey (cameraId)) {
                res = _cameraUserCredentials[cameraId];
            }
            return res;
        }
        #endregion
        #endregion

        /// <summary>
        /// An unknown right, whose code is 0, counts as not forbidden.
        /// </summary>
        public bool IsForbidden(OperatorRights rightIndex) {
            long right = GetUserRight(rightIndex);
            if (right == 0) {
                return false;
            }

            return IsForbidden(right);
        }

        /// <summary>
        /// A right is forbidden unless it is allowed on at least one logged-in camera; with no
        /// cameras logged in every right is forbidden. Example: two cameras where only the second
        /// allows the right return false.
        /// </summary>
        public bool IsForbidden(long right) {
            lock(_cameraIds) {
                foreach (ServerViqID id in _cameraIds) {
                    if (IsAllowed(right, id)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Decides in order: no top device means false; export and cache rights are granted for
        /// cameras in the listed version ranges; right 0 and the listed bits are always granted;
        /// then the top device must be logged in with a current user, where administrators get
        /// everything and others need the bit in their rights. Example: rights 0x5 allow right 0x4
        /// but not 0x8.
        /// </summary>
        public bool IsAllowed(long right, ServerViqID cameraId) {

            ServerViqID topDeviceID = UICamera.GetTopDeviceID(cameraId);
            if (topDeviceID == null) {
                return false;
            }
            // For these two bits only, cameras reporting a version in one of these ranges grant
            // the right without looking at the user.
            if (right == 0x00100000 ||
                right == 0x00200000) {
                UICamera cam = _dm.FindCamera(cameraId);
                if (cam != null) {
                    if (cam.IsVersion("0.0.0", "2.4.99") || 
                        cam.IsVersion("3.0.0", "3.4.99") || 
                        cam.IsVersion("4.0.0", "4.0.99")) {
                        return true;
                    }
                }
            }
            
            // These codes, and 0, are granted on any camera with a top device, whatever the login
            // state.
            if (right == 0 || 
                right == 0x00000080 ||
                right == 0x00004000 ||
                right == 0x00008000 ||
                right == 0x00010000 ||
                right == 0x00020000)
            {
                return true;
            }


            if (IsCameraLoggedIn (topDeviceID)) {

                UICameraUser user = GetCurrentUserOnCamera(topDeviceID);
                if (user == null) {
                    return false;
                }

                if (user.IsAdministrator) {
                    return true;
                }

                long rights = user.Rights;
                // Zero rights are only diagnosed: the user and, when there is no role name, the
                // group lookup are logged, and the check below then returns false.
                if (rights == 0) {
                    Logger.Fail("### Camera user rights = 0!!!\r\n{0}", user.DumpToString());
                    if (user.RoleName == "") {
                        if (user.RawUser.groupId == null) {
                            _log.WriteError("### Camera user {0} group ID is null", user.Name);
                        } else {
                            var group = _userGroupCollection.FindRawGroup(user.RawUser.groupId);
                            if (group == null) {
                                _log.WriteError("### user group {0} not found", user.RawUser.groupId);
                            }
                        }
                    }
                }
                MiscUtils.DebugDecomposeLong("IsAllowed", rights);
                // Allowed when the right's bit is set in the user's rights; a multi-bit mask
                // passes if any one of its bits is set.
                return (rights & right) != 0;
            }
            return false;
        }

        /// <summary>
        /// Unlike IsForbidden, an unknown right here gives false, so such a right is neither
        /// forbidden nor allowed.
        /// </summary>
        public bool IsAllowed(OperatorRights rightIndex, ServerViqID cameraId) {
            long right = GetUserRight (rightIndex);
            if (right == 0) {
                return false;
            }
            return IsAllowed(right, cameraId);
        }


        /// <summary>
        /// Hands the check to the user collection; no server call is made.
        /// </summary>
        public bool IsKnownUser(string userName, string password) {
            return _userCollection.IsKnownUser(userName, password);
        }

        /// <summary>
        /// Saves the camera's current credentials for restoring on failure and marks the camera as
        /// in forced login. It expects no forced login to be running, since the saved credentials
        /// would be overwritten.
        /// </summary>
        public void OnForceLoginStart(ServerViqID cameraId) {
            Logger.Assert(_credentialsBeforeForceLogin == null, "credentialsBeforeForceLogin mismatch");
            _credentialsBeforeForceLogin = getUserCredentials(cameraId);
            lock (_currentForceLoginCameraId) { 
                _currentForceLoginCameraId = cameraId;
            }
        }

        /// <summary>
        /// On failure the saved credentials go back to the camera; on either outcome the saved copy
        /// is dropped and the forced-login marker reset to an empty ID.
        /// </summary>
        public void OnForceLoginEnd (ServerViqID cameraId, bool success) {
            if (!success && _credentialsBeforeForceLogin != null) {
                _cameraUserCredentials[cameraId] = _credentialsBeforeForceLogin;
            }
            _credentialsBeforeForceLogin = null;
            lock (_currentForceLoginCameraId) { 
                _currentForceLoginCameraId = new ServerViqID ();
            }
        }

        /// <summary>
        /// Like getUserCredentials, but a null entry stored for the camera is reported and replaced
        /// by the server credentials, so callers get a non-null result as long as those exist.
        /// </summary>
        public UserCredentials GetUserCredentialsForCamera(ServerViqID cameraId) {
            UserCredentials res = _mainUserCredentials;
            if (_cameraUserCredentials.ContainsKey (cameraId)) {
                res = _cameraUserCredentials[cameraId];
            }
            if (res == null) {
                Logger.Fail("GetUserCredentialsForCamera: credentials for {0} are null", cameraId.ToStringShort());
                res = _mainUserCredentials;
            }
            return res;
        }

        /// <summary>
        /// Must be called once before any member that uses _dm; calling it again subscribes the
        /// handlers a second time, so each state change would be handled twice.
        /// </summary>
        public void UpdateDataManager() {
            _dm = DataManager.GetInstance();
            _dm.EventCameraStateChanged += new GenericEventHandler<UICamera>(handleCameraStateChanged);
            _dm.EventCameraDeleted += new GenericEventHandler<UICamera>(onCameraDeleted);
        }

        /// <summary>
        /// Returns false at once when no camera is logged in; otherwise true on the first listed
        /// camera where the current user is an administrator.
        /// </summary>
        public bool IsAdministratorInAnyOfTheCameras(List<ServerViqID> cameraIDs) {
            if (NumLoggedInCameras == 0) {
                return false;
            }

            foreach (ServerViqID cameraId in cameraIDs) {
                if (IsAdministratorOnCamera (cameraId)) {
                    return true;
                }
            }

            return false;
        }

        public bool IsAdministratorInAnyOfTheCameras(List<UICamera> cameras) {
            if (NumLoggedInCameras == 0) {
                return false;
            }

            foreach (UICamera camera in cameras) {
                if (camera != null && IsAdministratorOnCamera (camera.ID)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as the camera list overload, but also skips cameras whose own logged-in flag is
        /// false.
        /// </summary>
        public bool IsAdministratorInAnyOfTheLoggedInCameras(List<UICamera> cameras) {
            if (NumLoggedInCameras == 0) {
                return false;
            }

            foreach (UICamera camera in cameras) {
                if (camera != null && camera.IsLoggedIn && IsAdministratorOnCamera (camera.ID)) {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// False when no current user is known for the camera or its top device.
        /// </summary>
        public bool IsAdministratorOnCamera(ServerViqID cameraId) {
            UICameraUser user = GetCurrentUserOnCamera(cameraId);
            return (user != null) && user.IsAdministrator;
        }

        public UIUserGroup FindUserGroup(string groupName) {
            return _userGroupCollection.FindUserGroup(groupName);
        }

        /// <summary>
        /// Looks up the current user under the camera's top device ID, using the camera's own ID
        /// when no top device is known. For a foundation without an entry of its own, the user of
        /// any working blade is used instead.
        /// </summary>
        public UICameraUser GetCurrentUserOnCamera (ServerViqID cameraId) {
            ServerViqID rootCameraId = UICamera.GetTopDeviceID (cameraId);
            if (rootCameraId == null) {
                rootCameraId = cameraId;
            }
            if (_currentCameraUsers.ContainsKey(rootCameraId)) {
                return _currentCameraUsers[rootCameraId];
            }
            if (_dm.IsIdOfFoundation(cameraId)) {
                UICamera foundation = _dm.FindCamera(cameraId);
                if (foundation != null) {
                    UICamera aBlade = foundation.AnyGoodBlade;
                    if (aBlade != null) {
                        rootCameraId = aBlade.ID;
                        if (_currentCameraUsers.ContainsKey(rootCameraId)) {
                            return _currentCameraUsers[rootCameraId];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Judged on the top device, so a channel counts as logged in exactly when its parent does.
        /// </summary>
        public bool IsCameraLoggedIn(ServerViqID cameraId) {
            UICamera camera = _dm.FindCamera(UICamera.GetTopDeviceID(cameraId));
            return camera != null && camera.IsLoggedIn;
        }

        /// <summary>
        /// With connect-on-demand on, marks the camera's parent as demanded, once, and asks the
        /// tree to refresh the parent and all its channels so their display reflects the demand.
        /// The camera passed in must be a channel, since only its parent is looked up.
        /// </summary>
        public void DemandConnectionToCamera (UICamera cam) {
            if (!Config.GetInstance().ConnectOnDemand) {
                return;
            }
            UICamera foundation = _dm.FindCamera(cam.ParentID);
            if (foundation == null) {
                return;
            }
            if (!_camerasDemandedToConnect.Contains (foundation.ID)) {
                _log.WriteInfo("Demanded connection to camera {0}", foundation.ID);
                _camerasDemandedToConnect.Add(foundation.ID);
                EventBroadcaster.FireEventRequestRefreshTreeNode(foundation.ID);
                foreach (var channelID in foundation.ChannelIDs) {
                    EventBroadcaster.FireEventRequestRefreshTreeNode(channelID);
                }
            }
        }

        /// <summary>
        /// A null ID counts as not demanded.
        /// </summary>
        public bool IsCameraDemandedToConnect (ServerViqID cameraId) {
            return cameraId != null && _camerasDemandedToConnect.Contains (cameraId);
        }
        
        #region Event Handlers

        /// <summary>
        /// Applies a user add or update notification to the cache; notifications for cameras not
        /// logged in are ignored, and an update for an unknown user only reports a failure.
        /// </summary>
        private void handleModifiedUser(ServerUser rawUser, ServerUserGroup rawUserGroup, int notifType) {
            Logger.Assert(rawUser != null);
            if (rawUser == null) {
                return;
            }
            
            ServerViqID cameraId = rawUser.cameraId;

            if (!IsCameraLoggedIn (cameraId)) {
                Logger.Fail("Camera is not logged in");
                return;
            }
            
            UIUser knownUser;
            UICameraUser knownCameraUser = _userCollection.FindCameraUser(rawUser.data.name, cameraId, out knownUser);
            
            if (notifType == (int)WebServiceWrapper.NotificationType.NOTIF_ADD) {
                _userCollection.AddRawUser(rawUser, rawUserGroup);
            } else if (notifType == (int)WebServiceWrapper.NotificationType.NOTIF_UPDATE) {
                if (knownCameraUser != null) {
                    knownCameraUser.RawUser = rawUser;
                } else {
                    Logger.Fail("Updated unknown user");
                }
            } else {
                Logger.Fail("Invalid notification type in handleModifiedUser: " + notifType);
            }
        }
        
        /// <summary>
        /// Removes a deleted user from the cache unless it is the current user on that camera,
        /// whose deletion is handled by the server logging the session off. Users are matched by
        /// raw ID and only the first match is removed.
        /// </summary>
        private void handleDeletedUser(ServerViqID userId, ServerViqID cameraId) {
            List<UICameraUser> cameraUsers = _userCollection.FindAllCameraUsers(cameraId);
            if (cameraUsers.Count == 0) {
                // Nothing to delete from
                return;
            }

            UICameraUser currentUser = GetCurrentUserOnCamera(cameraId);
            if (currentUser != null && userId == currentUser.ID) {
                return; // Server has logged us off already
            }

            // Go through the list to find the user
            foreach (UICameraUser u in cameraUsers) {
                if (u.RawUser.id == userId) {
                    // Delete from the list
                    _userCollection.RemoveUserForCamera(u.Name, cameraId);
                    break;
                }
            }
        }

        /// <summary>
        /// Only update notifications are applied; other kinds are ignored.
        /// </summary>
        private void handleModifiedUserGroup(ServerUserGroup rawUserGroup, int notifType) {
            if (notifType == (int)WebServiceWrapper.NotificationType.NOTIF_UPDATE) {
                _userGroupCollection.UpdateRawGroup (rawUserGroup);
            }
        }

        /// <summary>
        /// Stores new rights on a cached group only when they differ, and tells listeners only when
        /// that group's name matches the current user's role on the group's camera, compared
        /// without regard to case.
        /// </summary>
        private void handleModifiedRights(ServerViqID groupId, long newRights) {

            ServerUserGroup rawGroup = _userGroupCollection.FindRawGroup(groupId);

            if (rawGroup != null) {
                if (rawGroup.data.rights != newRights) {
                    
                    rawGroup.data.rights = newRights;

                    UICameraUser user = GetCurrentUserOnCamera(rawGroup.cameraId);
                    if (user != null && string.Compare(user.RoleName, rawGroup.data.name, true) == 0) {
                        EventsHelper.Fire(EventUserRightsChanged, rawGroup.cameraId);
                    }
                }
            }
        }

        /// <summary>
        /// The camera leaves the in-login list whatever the result; only a successful login passes
        /// its credentials to the HTTP helper.
        /// </summary>
        private void on_EventLoginCameraCompleted (ServerViqID cameraId, CyvitixError error) {
            _camerasInLogin.Remove(cameraId);
            if (error != null) {
                return;
            }
            UIHttp.UseKnownCredentialsForCamera(cameraId);
        }

        /// <summary>
        /// Records the camera login, fires the first-camera event when this is the only logged-in
        /// camera, then fires the per-camera event for the camera and each of its channels, which
        /// first take the parent's user-info flag.
        /// </summary>
        private void on_CameraLoggedIn (ServerViqID cameraId, ServerUser currentRawUser, ServerUserGroup userGroup) {
            _log.WriteInfo ("Camera {0} logged in", cameraId);
            onCameraAdded(cameraId, currentRawUser, userGroup);

            if (NumLoggedInCameras == 1) {
                EventsHelper.Fire (EventUserLoggedOnToFirstCamera);
            }

            EventsHelper.Fire (EventUserLoggedOnToCamera, cameraId);

            UICamera foundation = _dm.FindCamera (cameraId);
            if (foundation != null) {
                foreach (var childId in foundation.ChannelIDs) {
                    UICamera channel = _dm.FindCamera(childId);
                    if (channel != null) {
                        channel.UserInfoObtained = foundation.UserInfoObtained;
                        EventsHelper.Fire(EventUserLoggedOnToCamera, childId);
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the camera's new state: logged in clears its demand; disconnected and removed
        /// clear it and drop the login state; connected drops the login state and, in the master
        /// process, starts a login unless a forced or ongoing login is running for it. Any other
        /// state only reports a failure.
        /// </summary>
        private void handleCameraStateChanged(UICamera camera) {
            if (camera == null) {
                Logger.Fail ("handleCameraStateChanged: camera is null.");
                return;
            }
            ServerViqID cameraId = camera.ID;

            
            switch ((UICamera.DeviceState) camera.State) {
                case UICamera.DeviceState.LoggedIn:
                    _camerasDemandedToConnect.Remove (cameraId);
                    break;

                case UICamera.DeviceState.Disconnected:
                    _camerasDemandedToConnect.Remove (cameraId);
                    handleCameraNotLoggedIn (cameraId);
                    break;

                case UICamera.DeviceState.Removed:
                    _camerasDemandedToConnect.Remove (cameraId);
                    onCameraRemoved (cameraId);
                    break;

                case UICamera.DeviceState.Connected:
                    // A Connected camera is not logged in, so it is taken out of the logged-in
                    // list before a new login is tried.
                    handleCameraNotLoggedIn(cameraId);
                    bool forceLoginInCamera = false;
                    lock (_currentForceLoginCameraId) { 
                        forceLoginInCamera = _currentForceLoginCameraId == cameraId;
                    }

                    if (!forceLoginInCamera) {
                        if (!_camerasInLogin.Contains(cameraId)) { 
                            if (MiscUtils.IsMasterProcess) {
                                StartGoodMorningCamera(cameraId);
                            }
                        } else {
                            _log.WriteSysDebug("handleCameraStateChanged for {0}: ignoring  GoodMorningCamera - camera in login already", cameraId);
                        }
                    }
                    break;

                default:
                    Logger.Fail("Invalid camera status");
                    break;
            }
        }

        /// <summary>
        /// A failed reconnect withdraws the camera's demand and sets an unknown failure code; a
        /// successful one asks the data manager to refresh the camera's state.
        /// </summary>
        private void handleCameraReconnect(UICamera camera, CyvitixError err) {
            Logger.Assert (camera != null);
            if (err != null) {
                _camerasDemandedToConnect.Remove (camera.ID);
                camera.FailureCode = (int) CyvitixError.SystemErrorSubCode.UNKNOWN;
                return;
            }
            _log.WriteInfo ("Reconnected to {0}", camera.Name);
            _dm.UpdateCameraStateAsync (camera.ID, true);
        }
        #endregion
        #region helper methods
        /// <summary>
        /// Records a camera login: registers the current user and group, makes the user current,
        /// gives the camera a copy of the server credentials if it has none, and adds it to the
        /// logged-in list. It ends by firing the user-info event; a known error exception is
        /// handled on a background thread by processCameraError.
        /// </summary>
        private void onCameraAdded(ServerViqID cameraId, ServerUser rawCurrentUser, ServerUserGroup rawUserGroup) {

            if (rawCurrentUser == null) {
                _log.WriteError("onCameraAdded {0}: rawCurrentUser is null!!", cameraId.ToStringShort());
                return;
            }

            UICamera camera = _dm.FindCamera (cameraId);
            if (camera != null) {
                camera.UserInfoObtained = true;
            }

            // The ID is removed first and added back below, so the rest of this method runs with
            // this camera not counted.
            lock(_cameraIds) {
                _cameraIds.Remove (cameraId);
            }
            _log.WriteSystem("---> onCameraAdded: {0}", cameraId.ToStringShort());
             
            if (NumLoggedInCameras == 0) {
                _log.WriteVerbose("=================== Fisrt log in notification =================");
            } 
			
            // User and group are stored before the current user is looked up, so the lookup below
            // normally finds the new entry.
            _userCollection.AddRawUser(rawCurrentUser, rawUserGroup);
            _userGroupCollection.AddOrUpdateRawGroup(rawUserGroup);
            
            UICameraUser currentUser = _userCollection.FindCameraUser(rawCurrentUser.data.name, cameraId);
            if (currentUser == null) {
                Logger.Fail("onAddCamera: current user is null");
                // When the lookup misses, a user is built straight from the raw data so the camera
                // still has a current user.
                currentUser = new UICameraUser(rawCurrentUser);
            }
            _currentCameraUsers[cameraId] = currentUser;
            
            // Credentials already set by a forced login or an earlier session are kept; only a
            // camera without an entry gets a copy of the server credentials.
            if (!_cameraUserCredentials.ContainsKey (cameraId)) {
                _cameraUserCredentials[cameraId] = new UserCredentials(_mainUserCredentials);
            }

            lock(_cameraIds) {
                // All of the above code should be idempotent and not add anything twice.  Ensure that is the case in the List of ServerCyvitixIDs
                if (!_cameraIds.Contains (cameraId)) {
                    _log.WriteSystem("Adding camera ID to _cameraIds: {0}", cameraId.ToStringShort());
                    _cameraIds.Add (cameraId);
                } else {
                    Logger.Fail("onCameraAdded: id {0} is in _cameraIds already");
                }
            }

            try {
            
                // The administrator bit is only logged here; admin checks elsewhere go through the
                // current user.
                bool admin = ((rawUserGroup.data.rights & 0x00001000) != 0);
                _log.WriteSystem("admin = {0}", admin);
                fireEventCameraUserInfoObtained(cameraId, null);
            } catch (CyvitixException e) {
                MiscUtils.DoThread ("processCameraError_" + cameraId.ToStringShort(), 120000,
                    () => processCameraError (cameraId, e.Error),
                    (exc) => handleDoThreadException ("processCameraError", cameraId, exc)
                );
            } finally {
                _log.WriteSystem("<--- onCameraAdded");
            }
        }

        /// <summary>
        /// Besides dropping the login state, a deleted camera loses its stored credentials and its
        /// demand, which a plain removal keeps.
        /// </summary>
        private void onCameraDeleted (UICamera camera) {

            if (camera != null) { 
                onCameraRemoved (camera.ID);
                _cameraUserCredentials.Remove (camera.ID);
                _camerasDemandedToConnect.Remove (camera.ID);
            }
        }
        
        /// <summary>
        /// Does nothing for cameras not in the logged-in list. Otherwise removes all cached users
        /// of the camera, its current user and in-login mark, clears its user-info flag and then
        /// lets handleCameraNotLoggedIn update the list and fire events.
        /// </summary>
        private void onCameraRemoved(ServerViqID cameraId) {

            if (!_cameraIds.Contains(cameraId)) {
                return;
            }

            _log.WriteInfo ("---> onCameraRemoved");
            
            List<UICameraUser> cameraUsers = _userCollection.FindAllCameraUsers(cameraId);
            
            foreach (UICameraUser user in cameraUsers) {
                _userCollection.RemoveUserForCamera(user.Name, cameraId);
            }
            
            _currentCameraUsers.Remove (cameraId);
            _camerasInLogin.Remove(cameraId);
            
            UICamera cam = _dm.FindCamera(cameraId);
            if (cam != null) { 
                cam.UserInfoObtained = false;
            }

            handleCameraNotLoggedIn (cameraId);
            _log.WriteInfo("<--- onCameraRemoved");
        }

        /// <summary>
        /// Removes the camera from the logged-in list and fires the logged-off event; when the list
        /// becomes empty, the no-cameras-left event follows. Example: with one camera logged in,
        /// count is 1, the removal leaves 0, and both events fire. Cameras not in the list return
        /// before any event.
        /// </summary>
        private void handleCameraNotLoggedIn (ServerViqID cameraId) {
            
            int count = 0;
            
            lock(_cameraIds) {

                if (!_cameraIds.Contains(cameraId)) {
                    return;
                }

                count = _cameraIds.Count;
                _log.WriteVerbose("Removing camera ID from _cameraIds: {0}", cameraId.ToStringShort());
                _cameraIds.Remove(cameraId);
            }
            
            _camerasInLogin.Remove(cameraId);
            EventsHelper.Fire(EventUserLoggedOffCamera, cameraId);

            if (NumLoggedInCameras == 0) {
                if (count > 0) { 
                    EventsHelper.Fire(EventNoLoggedOnCamerasLeft);
                }
            }
        }

        /// <summary>
        /// A null exception means the background work finished, so success is reported. A thread
        /// abort is logged as a timeout, other exceptions with inner exception and stack trace, and
        /// each is reported through the user-info event with its message.
        /// </summary>
        private void handleDoThreadException (string functionName, ServerViqID cameraId, Exception e) {
            if (e == null) {
                fireEventCameraUserInfoObtained(cameraId, null);
                return;
            }

            if (e is System.Threading.ThreadAbortException) {
                _log.WriteError(string.Format("{0} for camera {1} timed out", functionName, cameraId));
            } else {
                string str = string.Format("Exception during {0} for camera {1}: {2}", functionName, cameraId, e.Message);
                if (e.InnerException != null) {
                    str += "\n" + e.InnerException;
                }
                str += "\n" + e.StackTrace;
                _log.WriteError(str);
            }
            fireEventCameraUserInfoObtained(cameraId, new CyvitixError(e.Message));
        }

        private void fireEventCameraUserInfoObtained (ServerViqID cameraId, CyvitixError error) {
            EventsHelper.Fire (EventCameraUserInfoObtained, cameraId, error);
        }
        #endregion

        /// <summary>
        /// Builds a text dump of the logged-in cameras with their current users, followed by the
        /// group and user collections' own dumps.
        /// </summary>
        public string DumpToString() {
            StringBuilder sb = new StringBuilder("***** _cameraIds ******");
            sb.Append("\r\n");
            sb.Append("Total number of logged in cameras: " + NumLoggedInCameras);
            sb.Append("\r\n");
            foreach (ServerViqID id in _cameraIds) {
                sb.Append("\t** " + id.ToStringShort());
                sb.Append(" Current User:\r\n");
                // A camera in the list without a current user is printed with a null marker.
                UICameraUser user = GetCurrentUserOnCamera(id);
                if (user != null) {
                    sb.Append(user.DumpToString());
                } else {
                    sb.Append("null !!!!!!!!!!!!!!!!");
                }
            }
            sb.Append("\r\n");
            sb.Append(_userGroupCollection.DumpToString());
            sb.Append("\r\n");
            sb.Append(_userCollection.DumpToString());
            return sb.ToString();
        }

        /// <summary>
        /// Writes the dump from DumpToString to the log.
        /// </summary>
        public void DumpUsers() {
            _log.Write("\r\n{0}", DumpToString());
        }
    }
}
