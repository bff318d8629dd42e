/*
 * Implements part of a client for a SOAP RPC service. It covers updating users, changing a
 * password, deleting users, reading and updating user groups, and reading, setting, saving and
 * restoring camera and imager settings. Each remote operation has up to three calling styles: a
 * blocking call through Invoke, a Begin/End pair over BeginInvoke and EndInvoke, and an
 * event-based ...Async overload pair that hands a lazily created SendOrPostCallback to
 * InvokeAsync. When an event-based call finishes, the base class calls a private On...Completed
 * method, which unpacks the InvokeCompletedEventArgs and raises the matching completed delegate.
 * Every style sends the operation name plus an object array in parameter order, and the
 * value-returning ones cast the first reply element to the return type.
 */
namespace TelviTec.WebServiceProxy {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    public partial class FusionService : SoapHttpClientProtocol {
        
        /// <remarks/>
        public void updateUserAsync(string sessionId, ServerViqID userId, ServerUserData userData) {
            // Passes null as userState, so the updateUserCompleted handler sees null in UserState
            // and cannot tell overlapping calls made through this overload apart.
            this.updateUserAsync(sessionId, userId, userData, null);
        }
        
        /// <remarks/>
        public void updateUserAsync(string sessionId, ServerViqID userId, ServerUserData userData, object userState) {
            // The callback delegate is built on the first event-based call and kept in the field,
            // so every later call reuses the same instance instead of allocating a new one.
            if ((this.updateUserOperationCompleted == null)) {
                this.updateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateUserOperationCompleted);
            }
            // InvokeAsync returns at once and runs the request in the background. The callback is
            // later posted to the synchronization context that was current when this method ran,
            // for example a UI thread, so handlers run there and not on a worker thread.
            this.InvokeAsync("updateUser", new object[] {
                        sessionId,
                        userId,
                        userData}, this.updateUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called by the base class with the InvokeCompletedEventArgs boxed as object, so the cast
        /// below always matches what InvokeAsync supplies.
        /// </summary>
        private void OnupdateUserOperationCompleted(object arg) {
            // With no handler attached, the reply, including any error, is dropped here without
            // notice.
            if ((this.updateUserCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are all copied across, so a handler can
                // check for failure or cancellation before using the result and can match the
                // reply to the call that started it.
                this.updateUserCompleted(this, new updateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeUserPasswordReturn")]
        public ServerViqID changeUserPassword(string sessionId, ServerViqID userId, ServerUserData userData, string oldPassword) {
            // Blocks until the reply is read. The string must equal this method's own name,
            // because the base class looks up the message layout by that name, and the array must
            // list the arguments in the declared parameter order. A SOAP fault from the server
            // surfaces as an exception thrown from this call.
            object[] results = this.Invoke("changeUserPassword", new object[] {
                        sessionId,
                        userId,
                        userData,
                        oldPassword});
            // results[0] holds the value decoded from the changeUserPasswordReturn element, so the
            // caller gets a ServerViqID back, not the user data that was sent.
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginchangeUserPassword(string sessionId, ServerViqID userId, ServerUserData userData, string oldPassword, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking. The returned IAsyncResult must later be
            // passed to EndchangeUserPassword, and callback, if given, runs once the reply has
            // arrived.
            return this.BeginInvoke("changeUserPassword", new object[] {
                        sessionId,
                        userId,
                        userData,
                        oldPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerViqID EndchangeUserPassword(System.IAsyncResult asyncResult) {
            // EndInvoke waits if the call is still running, and it rethrows any failure of the
            // request here rather than in BeginchangeUserPassword.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        public void changeUserPasswordAsync(string sessionId, ServerViqID userId, ServerUserData userData, string oldPassword) {
            // Same null-userState shortcut as the other short Async overloads;
            // changeUserPasswordCompleted then reports null in UserState.
            this.changeUserPasswordAsync(sessionId, userId, userData, oldPassword, null);
        }
        
        /// <remarks/>
        public void changeUserPasswordAsync(string sessionId, ServerViqID userId, ServerUserData userData, string oldPassword, object userState) {
            // Uses the same build-once rule as every event-based method here; the delegate field
            // is only ever assigned while it is still null.
            if ((this.changeUserPasswordOperationCompleted == null)) {
                this.changeUserPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeUserPasswordOperationCompleted);
            }
            // oldPassword travels fourth, after userData, matching the position it has in the
            // synchronous changeUserPassword signature.
            this.InvokeAsync("changeUserPassword", new object[] {
                        sessionId,
                        userId,
                        userData,
                        oldPassword}, this.changeUserPasswordOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the decoded reply in changeUserPasswordCompletedEventArgs, giving handlers the
        /// same ServerViqID that the blocking call would return.
        /// </summary>
        private void OnchangeUserPasswordOperationCompleted(object arg) {
            if ((this.changeUserPasswordCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.changeUserPasswordCompleted(this, new changeUserPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteUser(string sessionId, ServerViqID userId) {
            // deleteUser declares no return value, so the results array from Invoke is ignored and
            // only an exception signals failure.
            this.Invoke("deleteUser", new object[] {
                        sessionId,
                        userId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BegindeleteUser(string sessionId, ServerViqID userId, System.AsyncCallback callback, object asyncState) {
            // Even without a result, this pair must still be finished with EnddeleteUser, because
            // that is the only place where an error from the request is observed.
            return this.BeginInvoke("deleteUser", new object[] {
                        sessionId,
                        userId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EnddeleteUser(System.IAsyncResult asyncResult) {
            // Finishes the call and rethrows a failure if there was one; nothing is returned.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void deleteUserAsync(string sessionId, ServerViqID userId) {
            // Forwards with null userState, so deleteUser completions from this overload carry no
            // token.
            this.deleteUserAsync(sessionId, userId, null);
        }
        
        /// <remarks/>
        public void deleteUserAsync(string sessionId, ServerViqID userId, object userState) {
            // Builds the deleteUser completion delegate on first use only.
            if ((this.deleteUserOperationCompleted == null)) {
                this.deleteUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteUserOperationCompleted);
            }
            // Only the session id and the user id are sent; nothing describes the user beyond that
            // id.
            this.InvokeAsync("deleteUser", new object[] {
                        sessionId,
                        userId}, this.deleteUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Because deleteUser has no result, completion is reported with the plain
        /// AsyncCompletedEventArgs and Results is not passed on.
        /// </summary>
        private void OndeleteUserOperationCompleted(object arg) {
            // Tests and raises the deleteUserCompletedField delegate directly, so subscribers
            // attached to that delegate are the ones notified.
            if ((this.deleteUserCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.deleteUserCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllUserGroupsReturn")]
        public ServerUserGroup[] getAllUserGroups(string sessionId) {
            // The session id is the only argument; the reply is an array of groups, not a single
            // one.
            object[] results = this.Invoke("getAllUserGroups", new object[] {
                        sessionId});
            // The reply is cast to the array type, so whatever array the server sends, including
            // an empty one, is returned as is.
            return ((ServerUserGroup[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetAllUserGroups(string sessionId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form of getAllUserGroups; pair it with EndgetAllUserGroups to get the
            // array.
            return this.BeginInvoke("getAllUserGroups", new object[] {
                        sessionId}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerUserGroup[] EndgetAllUserGroups(System.IAsyncResult asyncResult) {
            // Waits for the reply if needed and rethrows a request failure before any cast is
            // attempted.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUserGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getAllUserGroupsAsync(string sessionId) {
            // Passes null as userState, leaving the completed handler without a token.
            this.getAllUserGroupsAsync(sessionId, null);
        }
        
        /// <remarks/>
        public void getAllUserGroupsAsync(string sessionId, object userState) {
            // Creates the getAllUserGroups completion delegate once and keeps it for later calls.
            if ((this.getAllUserGroupsOperationCompleted == null)) {
                this.getAllUserGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllUserGroupsOperationCompleted);
            }
            // The same one-element argument array used by the blocking call is sent here, with the
            // stored delegate as the completion route.
            this.InvokeAsync("getAllUserGroups", new object[] {
                        sessionId}, this.getAllUserGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Hands the group array to handlers through getAllUserGroupsCompletedEventArgs.
        /// </summary>
        private void OngetAllUserGroupsOperationCompleted(object arg) {
            // If getAllUserGroupsCompletedField is null, the finished call is dropped without
            // notice.
            if ((this.getAllUserGroupsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.getAllUserGroupsCompletedField(this, new getAllUserGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraUserGroupsReturn")]
        public ServerUserGroup[] getCameraUserGroups(string sessionId, ServerViqID cameraId) {
            // Same reply shape as getAllUserGroups, but the request is narrowed by a camera id,
            // which is sent second.
            object[] results = this.Invoke("getCameraUserGroups", new object[] {
                        sessionId,
                        cameraId});
            // The reply element getCameraUserGroupsReturn is cast to a ServerUserGroup array.
            return ((ServerUserGroup[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetCameraUserGroups(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Starts the camera-scoped group query without blocking; finish it with
            // EndgetCameraUserGroups.
            return this.BeginInvoke("getCameraUserGroups", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerUserGroup[] EndgetCameraUserGroups(System.IAsyncResult asyncResult) {
            // Rethrows any failure of the request before the result is read.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUserGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getCameraUserGroupsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.getCameraUserGroupsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void getCameraUserGroupsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the getCameraUserGroups completion delegate on first use.
            if ((this.getCameraUserGroupsOperationCompleted == null)) {
                this.getCameraUserGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCameraUserGroupsOperationCompleted);
            }
            // sessionId comes first and cameraId second, the same order as in the blocking method.
            this.InvokeAsync("getCameraUserGroups", new object[] {
                        sessionId,
                        cameraId}, this.getCameraUserGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the completed delegate with the group array wrapped in
        /// getCameraUserGroupsCompletedEventArgs.
        /// </summary>
        private void OngetCameraUserGroupsOperationCompleted(object arg) {
            if ((this.getCameraUserGroupsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.getCameraUserGroupsCompletedField(this, new getCameraUserGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserGroupReturn")]
        public ServerUserGroup getUserGroup(string sessionId, ServerViqID groupId) {
            // groupId selects one group, and the reply is a single ServerUserGroup, not an array.
            object[] results = this.Invoke("getUserGroup", new object[] {
                        sessionId,
                        groupId});
            // results[0] is read from the getUserGroupReturn element and cast to one group.
            return ((ServerUserGroup)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetUserGroup(string sessionId, ServerViqID groupId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; the matching EndgetUserGroup returns the single group.
            return this.BeginInvoke("getUserGroup", new object[] {
                        sessionId,
                        groupId}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerUserGroup EndgetUserGroup(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the reply is in and rethrows any error from the request.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUserGroup)(results[0]));
        }
        
        /// <remarks/>
        public void getUserGroupAsync(string sessionId, ServerViqID groupId) {
            // Forwards with a null userState.
            this.getUserGroupAsync(sessionId, groupId, null);
        }
        
        /// <remarks/>
        public void getUserGroupAsync(string sessionId, ServerViqID groupId, object userState) {
            // Creates the getUserGroup completion delegate only when it is still null.
            if ((this.getUserGroupOperationCompleted == null)) {
                this.getUserGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserGroupOperationCompleted);
            }
            // Sends the session id and group id, then routes completion through the stored
            // delegate.
            this.InvokeAsync("getUserGroup", new object[] {
                        sessionId,
                        groupId}, this.getUserGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getUserGroupCompletedField with getUserGroupCompletedEventArgs carrying the
        /// single group.
        /// </summary>
        private void OngetUserGroupOperationCompleted(object arg) {
            if ((this.getUserGroupCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.getUserGroupCompletedField(this, new getUserGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateUserGroupReturn")]
        public ServerViqID updateUserGroup(string sessionId, ServerViqID groupId, ServerUserGroupData groupData) {
            // The group id and the new group data are sent as two separate arguments, in that
            // order.
            object[] results = this.Invoke("updateUserGroup", new object[] {
                        sessionId,
                        groupId,
                        groupData});
            // The reply is the ServerViqID read from updateUserGroupReturn, not the group
            // data.
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginupdateUserGroup(string sessionId, ServerViqID groupId, ServerUserGroupData groupData, System.AsyncCallback callback, object asyncState) {
            // Starts updateUserGroup without blocking; EndupdateUserGroup returns the id.
            return this.BeginInvoke("updateUserGroup", new object[] {
                        sessionId,
                        groupId,
                        groupData}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerViqID EndupdateUserGroup(System.IAsyncResult asyncResult) {
            // Rethrows a request failure here before the ServerViqID cast.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        public void updateUserGroupAsync(string sessionId, ServerViqID groupId, ServerUserGroupData groupData) {
            // Forwards with a null userState.
            this.updateUserGroupAsync(sessionId, groupId, groupData, null);
        }
        
        /// <remarks/>
        public void updateUserGroupAsync(string sessionId, ServerViqID groupId, ServerUserGroupData groupData, object userState) {
            // Creates the updateUserGroup completion delegate on first use.
            if ((this.updateUserGroupOperationCompleted == null)) {
                this.updateUserGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateUserGroupOperationCompleted);
            }
            // Sends the same three arguments as the blocking call, in the same order.
            this.InvokeAsync("updateUserGroup", new object[] {
                        sessionId,
                        groupId,
                        groupData}, this.updateUserGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Gives handlers the resulting ServerViqID through updateUserGroupCompletedEventArgs.
        /// </summary>
        private void OnupdateUserGroupOperationCompleted(object arg) {
            if ((this.updateUserGroupCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.updateUserGroupCompletedField(this, new updateUserGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllCameraSettingsReturn")]
        public ServerTypedNamedValue[] getAllCameraSettings(string sessionId, ServerViqID cameraId) {
            // Takes no filter beyond the camera id, so the reply is the full array of
            // ServerTypedNamedValue entries the server returns for that camera.
            object[] results = this.Invoke("getAllCameraSettings", new object[] {
                        sessionId,
                        cameraId});
            // The getAllCameraSettingsReturn element is cast to the ServerTypedNamedValue array.
            return ((ServerTypedNamedValue[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetAllCameraSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; finish it with EndgetAllCameraSettings.
            return this.BeginInvoke("getAllCameraSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerTypedNamedValue[] EndgetAllCameraSettings(System.IAsyncResult asyncResult) {
            // Waits for the reply if needed and rethrows any failure.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerTypedNamedValue[])(results[0]));
        }
        
        /// <remarks/>
        public void getAllCameraSettingsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.getAllCameraSettingsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void getAllCameraSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the getAllCameraSettings completion delegate once.
            if ((this.getAllCameraSettingsOperationCompleted == null)) {
                this.getAllCameraSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllCameraSettingsOperationCompleted);
            }
            // Sends the session id and camera id, then routes completion through the stored
            // delegate.
            this.InvokeAsync("getAllCameraSettings", new object[] {
                        sessionId,
                        cameraId}, this.getAllCameraSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the settings array in getAllCameraSettingsCompletedEventArgs for handlers.
        /// </summary>
        private void OngetAllCameraSettingsOperationCompleted(object arg) {
            if ((this.getAllCameraSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.getAllCameraSettingsCompletedField(this, new getAllCameraSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraSettingsReturn")]
        public ServerTypedNamedValue[] getCameraSettings(string sessionId, ServerViqID cameraId, string[] names) {
            // names picks which settings to return and is sent exactly as given, so an empty or
            // null array is left to the server to interpret.
            object[] results = this.Invoke("getCameraSettings", new object[] {
                        sessionId,
                        cameraId,
                        names});
            // The reply uses the same ServerTypedNamedValue array type as getAllCameraSettings.
            return ((ServerTypedNamedValue[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetCameraSettings(string sessionId, ServerViqID cameraId, string[] names, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form of the named settings query; names is sent third.
            return this.BeginInvoke("getCameraSettings", new object[] {
                        sessionId,
                        cameraId,
                        names}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerTypedNamedValue[] EndgetCameraSettings(System.IAsyncResult asyncResult) {
            // Rethrows any failure, then casts the reply to the settings array.
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerTypedNamedValue[])(results[0]));
        }
        
        /// <remarks/>
        public void getCameraSettingsAsync(string sessionId, ServerViqID cameraId, string[] names) {
            // Forwards with a null userState.
            this.getCameraSettingsAsync(sessionId, cameraId, names, null);
        }
        
        /// <remarks/>
        public void getCameraSettingsAsync(string sessionId, ServerViqID cameraId, string[] names, object userState) {
            // Creates the getCameraSettings completion delegate on first use.
            if ((this.getCameraSettingsOperationCompleted == null)) {
                this.getCameraSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCameraSettingsOperationCompleted);
            }
            // The names array is sent as the third argument, matching the blocking signature.
            this.InvokeAsync("getCameraSettings", new object[] {
                        sessionId,
                        cameraId,
                        names}, this.getCameraSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getCameraSettingsCompletedField with the requested settings in
        /// getCameraSettingsCompletedEventArgs.
        /// </summary>
        private void OngetCameraSettingsOperationCompleted(object arg) {
            if ((this.getCameraSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.getCameraSettingsCompletedField(this, new getCameraSettingsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setCameraSettings(string sessionId, ServerViqID cameraId, ServerTypedNamedValue[] values) {
            // All entries in values go in one request. No reply value is read, so success is only
            // signalled by the absence of an exception.
            this.Invoke("setCameraSettings", new object[] {
                        sessionId,
                        cameraId,
                        values});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsetCameraSettings(string sessionId, ServerViqID cameraId, ServerTypedNamedValue[] values, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form of setCameraSettings; EndsetCameraSettings must still be called to
            // observe errors.
            return this.BeginInvoke("setCameraSettings", new object[] {
                        sessionId,
                        cameraId,
                        values}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsetCameraSettings(System.IAsyncResult asyncResult) {
            // Finishes the call and rethrows a failure; there is no result to return.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void setCameraSettingsAsync(string sessionId, ServerViqID cameraId, ServerTypedNamedValue[] values) {
            // Forwards with a null userState.
            this.setCameraSettingsAsync(sessionId, cameraId, values, null);
        }
        
        /// <remarks/>
        public void setCameraSettingsAsync(string sessionId, ServerViqID cameraId, ServerTypedNamedValue[] values, object userState) {
            // Creates the setCameraSettings completion delegate once and reuses it.
            if ((this.setCameraSettingsOperationCompleted == null)) {
                this.setCameraSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetCameraSettingsOperationCompleted);
            }
            // Sends the session id, the camera id and the values array, in that order.
            this.InvokeAsync("setCameraSettings", new object[] {
                        sessionId,
                        cameraId,
                        values}, this.setCameraSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// With no result to carry, completion uses the plain AsyncCompletedEventArgs.
        /// </summary>
        private void OnsetCameraSettingsOperationCompleted(object arg) {
            if ((this.setCameraSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.setCameraSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void restoreFactoryCameraSettings(string sessionId, ServerViqID cameraId) {
            // Sends only the session id and camera id, with no settings payload, and reads no
            // reply value.
            this.Invoke("restoreFactoryCameraSettings", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginrestoreFactoryCameraSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; EndrestoreFactoryCameraSettings finishes it.
            return this.BeginInvoke("restoreFactoryCameraSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndrestoreFactoryCameraSettings(System.IAsyncResult asyncResult) {
            // Rethrows any failure of the request; nothing is returned.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void restoreFactoryCameraSettingsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.restoreFactoryCameraSettingsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void restoreFactoryCameraSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the restoreFactoryCameraSettings completion delegate on first use.
            if ((this.restoreFactoryCameraSettingsOperationCompleted == null)) {
                this.restoreFactoryCameraSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrestoreFactoryCameraSettingsOperationCompleted);
            }
            // Sends the two ids and routes completion through the stored delegate.
            this.InvokeAsync("restoreFactoryCameraSettings", new object[] {
                        sessionId,
                        cameraId}, this.restoreFactoryCameraSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Reports completion with plain AsyncCompletedEventArgs, since the operation returns
        /// nothing.
        /// </summary>
        private void OnrestoreFactoryCameraSettingsOperationCompleted(object arg) {
            if ((this.restoreFactoryCameraSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.restoreFactoryCameraSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void restoreCameraSettings(string sessionId, ServerViqID cameraId) {
            // Same two-argument, no-result shape as restoreFactoryCameraSettings, but it uses the
            // restoreCameraSettings operation name.
            this.Invoke("restoreCameraSettings", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginrestoreCameraSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; EndrestoreCameraSettings finishes it.
            return this.BeginInvoke("restoreCameraSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndrestoreCameraSettings(System.IAsyncResult asyncResult) {
            // Rethrows any failure; no value comes back.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void restoreCameraSettingsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.restoreCameraSettingsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void restoreCameraSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the restoreCameraSettings completion delegate only once.
            if ((this.restoreCameraSettingsOperationCompleted == null)) {
                this.restoreCameraSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrestoreCameraSettingsOperationCompleted);
            }
            // Sends the two ids with the stored completion delegate.
            this.InvokeAsync("restoreCameraSettings", new object[] {
                        sessionId,
                        cameraId}, this.restoreCameraSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Reports completion with plain AsyncCompletedEventArgs, carrying only Error, Cancelled
        /// and UserState.
        /// </summary>
        private void OnrestoreCameraSettingsOperationCompleted(object arg) {
            if ((this.restoreCameraSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.restoreCameraSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void saveCameraSettings(string sessionId, ServerViqID cameraId) {
            // Takes the same two ids as the restore operations and returns nothing; the operation
            // name is what tells the server which action to run.
            this.Invoke("saveCameraSettings", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsaveCameraSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; EndsaveCameraSettings finishes it and surfaces errors.
            return this.BeginInvoke("saveCameraSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsaveCameraSettings(System.IAsyncResult asyncResult) {
            // Rethrows any failure of the request.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void saveCameraSettingsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.saveCameraSettingsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void saveCameraSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the saveCameraSettings completion delegate on first use.
            if ((this.saveCameraSettingsOperationCompleted == null)) {
                this.saveCameraSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveCameraSettingsOperationCompleted);
            }
            // Sends the two ids with the stored completion delegate.
            this.InvokeAsync("saveCameraSettings", new object[] {
                        sessionId,
                        cameraId}, this.saveCameraSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Reports completion with plain AsyncCompletedEventArgs; there is no result to pass on.
        /// </summary>
        private void OnsaveCameraSettingsOperationCompleted(object arg) {
            if ((this.saveCameraSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.saveCameraSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void restoreFactoryCameraImagerSettings(string sessionId, ServerViqID cameraId) {
            // Imager-specific counterpart of restoreFactoryCameraSettings, with the same arguments
            // and no result.
            this.Invoke("restoreFactoryCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginrestoreFactoryCameraImagerSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; finish it with EndrestoreFactoryCameraImagerSettings.
            return this.BeginInvoke("restoreFactoryCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndrestoreFactoryCameraImagerSettings(System.IAsyncResult asyncResult) {
            // Rethrows any failure of the request.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void restoreFactoryCameraImagerSettingsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.restoreFactoryCameraImagerSettingsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void restoreFactoryCameraImagerSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the restoreFactoryCameraImagerSettings completion delegate once.
            if ((this.restoreFactoryCameraImagerSettingsOperationCompleted == null)) {
                this.restoreFactoryCameraImagerSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrestoreFactoryCameraImagerSettingsOperationCompleted);
            }
            // Sends the two ids with the stored completion delegate.
            this.InvokeAsync("restoreFactoryCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId}, this.restoreFactoryCameraImagerSettingsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Reports completion with plain AsyncCompletedEventArgs.
        /// </summary>
        private void OnrestoreFactoryCameraImagerSettingsOperationCompleted(object arg) {
            if ((this.restoreFactoryCameraImagerSettingsCompletedField != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.restoreFactoryCameraImagerSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void restoreCameraImagerSettings(string sessionId, ServerViqID cameraId) {
            // Imager-specific counterpart of restoreCameraSettings, with the same two ids and no
            // reply value.
            this.Invoke("restoreCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginrestoreCameraImagerSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; EndrestoreCameraImagerSettings finishes it.
            return this.BeginInvoke("restoreCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndrestoreCameraImagerSettings(System.IAsyncResult asyncResult) {
            // Rethrows any failure; nothing is returned.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void restoreCameraImagerSettingsAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the four-argument restoreCameraImagerSettingsAsync with a null
            // userState.
            this.restoreCameraImagerSettingsAsync(sessionId, cameraId, null);
        }
    }
}
