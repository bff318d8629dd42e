namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public System.IAsyncResult BegingetAllSchedules(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // The asyncState is handed back through IAsyncResult.AsyncState. Pass the returned
            // IAsyncResult to EndgetAllSchedules to read the outcome; a failure is thrown only
            // there.
            return this.BeginInvoke("getAllSchedules", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public ServerSchedule[] EndgetAllSchedules(System.IAsyncResult asyncResult) {
            // EndInvoke waits until the call finishes and rethrows any SOAP fault or transport
            // failure. On success, the return value sits at index 0 of the array.
            object[] results = this.EndInvoke(asyncResult);
            // This is a reference cast, so a nil return comes back as null without an exception.
            // Callers must handle a null array as well as an empty one.
            return ((ServerSchedule[])(results[0]));
        }
        
        public void getAllSchedulesAsync(string sessionId, ServerViqID cameraId) {
            // This overload passes null as userState. Only one null-state call may be pending per
            // instance at a time, counting every operation on the proxy.
            this.getAllSchedulesAsync(sessionId, cameraId, null);
        }
        
        public void getAllSchedulesAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The completion delegate is built on first use and reused by every later call. If two
            // threads race here, each builds an equivalent delegate, and either one works.
            if ((this.getAllSchedulesOperationCompleted == null)) {
                this.getAllSchedulesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllSchedulesOperationCompleted);
            }
            // InvokeAsync keys each pending call by userState, and it replaces null with one
            // shared token. If two calls overlap on this instance and both pass null, the second
            // is rejected as a duplicate state, even when the operations differ. Give each
            // concurrent call its own state object; CancelAsync also needs that object to pick the
            // call to stop.
            this.InvokeAsync("getAllSchedules", new object[] {
                        sessionId,
                        cameraId}, this.getAllSchedulesOperationCompleted, userState);
        }
        
        /// <summary>
        /// InvokeAsync always hands this callback an InvokeCompletedEventArgs, so the cast below
        /// holds. The callback runs on the context captured when the call started, so a call made
        /// from a UI thread raises the event there.
        /// </summary>
        private void OngetAllSchedulesOperationCompleted(object arg) {
            // With no subscriber, the outcome is dropped without notice, and that includes Error.
            // Failures of the event-based calls are reported only through the event arguments and
            // are never thrown to the caller.
            if ((this.getAllSchedulesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllSchedulesCompleted(this, new getAllSchedulesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The empty action sends an empty SOAPAction header. RequestNamespace qualifies the
        /// request wrapper element, and the server recognises the call only when it matches the
        /// service namespace. The return attribute below names the addScheduleReturn element that
        /// carries the value back. Every operation in this class uses the same pair of namespaces.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addScheduleReturn")]
        public ServerViqID addSchedule(string sessionId, ServerViqID cameraId, ServerSchedule data) {
            // The string must equal the name of this attributed method, because Invoke finds the
            // method by that name on the proxy type to read its SOAP settings; renaming the C#
            // method without changing this literal breaks every call. Items are bound by position,
            // so the array must follow the parameter order: sessionId, cameraId, data.
            object[] results = this.Invoke("addSchedule", new object[] {
                        sessionId,
                        cameraId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        public System.IAsyncResult BeginaddSchedule(string sessionId, ServerViqID cameraId, ServerSchedule data, System.AsyncCallback callback, object asyncState) {
            // Same argument order as the synchronous addSchedule. The asyncState reappears on the
            // IAsyncResult.
            return this.BeginInvoke("addSchedule", new object[] {
                        sessionId,
                        cameraId,
                        data}, callback, asyncState);
        }
        
        /// <summary>
        /// Pass only the IAsyncResult returned by BeginaddSchedule. Any fault from the call is
        /// rethrown here.
        /// </summary>
        public ServerViqID EndaddSchedule(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }
        
        public void addScheduleAsync(string sessionId, ServerViqID cameraId, ServerSchedule data) {
            this.addScheduleAsync(sessionId, cameraId, data, null);
        }
        
        /// <summary>
        /// The same null-userState limit applies: overlapping calls need distinct state objects.
        /// </summary>
        public void addScheduleAsync(string sessionId, ServerViqID cameraId, ServerSchedule data, object userState) {
            if ((this.addScheduleOperationCompleted == null)) {
                this.addScheduleOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddScheduleOperationCompleted);
            }
            this.InvokeAsync("addSchedule", new object[] {
                        sessionId,
                        cameraId,
                        data}, this.addScheduleOperationCompleted, userState);
        }
        
        private void OnaddScheduleOperationCompleted(object arg) {
            if ((this.addScheduleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The result is passed as the whole Results array, so the event args read the
                // return value from index 0.
                this.addScheduleCompleted(this, new addScheduleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getScheduleReturn")]
        public ServerSchedule getSchedule(string sessionId, ServerViqID scheduleId) {
            // The array order is sessionId, then scheduleId; positions must match the parameters
            // of getSchedule.
            object[] results = this.Invoke("getSchedule", new object[] {
                        sessionId,
                        scheduleId});
            return ((ServerSchedule)(results[0]));
        }
        
        public System.IAsyncResult BegingetSchedule(string sessionId, ServerViqID scheduleId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSchedule", new object[] {
                        sessionId,
                        scheduleId}, callback, asyncState);
        }
        
        public ServerSchedule EndgetSchedule(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerSchedule)(results[0]));
        }
        
        public void getScheduleAsync(string sessionId, ServerViqID scheduleId) {
            this.getScheduleAsync(sessionId, scheduleId, null);
        }
        
        /// <summary>
        /// Each concurrent call needs its own userState, as with every event-based call on this
        /// proxy.
        /// </summary>
        public void getScheduleAsync(string sessionId, ServerViqID scheduleId, object userState) {
            if ((this.getScheduleOperationCompleted == null)) {
                this.getScheduleOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetScheduleOperationCompleted);
            }
            this.InvokeAsync("getSchedule", new object[] {
                        sessionId,
                        scheduleId}, this.getScheduleOperationCompleted, userState);
        }
        
        private void OngetScheduleOperationCompleted(object arg) {
            if ((this.getScheduleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getScheduleCompleted(this, new getScheduleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateScheduleReturn")]
        public ServerViqID updateSchedule(string sessionId, ServerViqID scheduleId, ServerSchedule data) {
            // Order is sessionId, scheduleId, data. Swapping the last two would send a schedule
            // where an id is expected.
            object[] results = this.Invoke("updateSchedule", new object[] {
                        sessionId,
                        scheduleId,
                        data});
            // The ServerViqID return is read from the updateScheduleReturn element and may be null
            // if the reply carries none.
            return ((ServerViqID)(results[0]));
        }
        
        public System.IAsyncResult BeginupdateSchedule(string sessionId, ServerViqID scheduleId, ServerSchedule data, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateSchedule", new object[] {
                        sessionId,
                        scheduleId,
                        data}, callback, asyncState);
        }
        
        public ServerViqID EndupdateSchedule(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }
        
        public void updateScheduleAsync(string sessionId, ServerViqID scheduleId, ServerSchedule data) {
            this.updateScheduleAsync(sessionId, scheduleId, data, null);
        }
        
        /// <summary>
        /// The delegate is reused across calls. A distinct userState is still needed for each
        /// overlapping call.
        /// </summary>
        public void updateScheduleAsync(string sessionId, ServerViqID scheduleId, ServerSchedule data, object userState) {
            if ((this.updateScheduleOperationCompleted == null)) {
                this.updateScheduleOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateScheduleOperationCompleted);
            }
            this.InvokeAsync("updateSchedule", new object[] {
                        sessionId,
                        scheduleId,
                        data}, this.updateScheduleOperationCompleted, userState);
        }
        
        private void OnupdateScheduleOperationCompleted(object arg) {
            if ((this.updateScheduleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The result is handed over as the full Results array, with the return value at
                // index 0.
                this.updateScheduleCompleted(this, new updateScheduleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteSchedule(string sessionId, ServerViqID scheduleId) {
            // No return element is expected, so the result array is ignored. A fault still throws
            // from Invoke.
            this.Invoke("deleteSchedule", new object[] {
                        sessionId,
                        scheduleId});
        }
        
        public System.IAsyncResult BegindeleteSchedule(string sessionId, ServerViqID scheduleId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteSchedule", new object[] {
                        sessionId,
                        scheduleId}, callback, asyncState);
        }
        
        public void EnddeleteSchedule(System.IAsyncResult asyncResult) {
            // This runs only to wait for completion and rethrow a failure, since a void operation
            // has no result to read.
            this.EndInvoke(asyncResult);
        }
        
        public void deleteScheduleAsync(string sessionId, ServerViqID scheduleId) {
            this.deleteScheduleAsync(sessionId, scheduleId, null);
        }
        
        /// <summary>
        /// A null userState is shared by every pending null-state call on this instance, so only
        /// one may be outstanding.
        /// </summary>
        public void deleteScheduleAsync(string sessionId, ServerViqID scheduleId, object userState) {
            if ((this.deleteScheduleOperationCompleted == null)) {
                this.deleteScheduleOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteScheduleOperationCompleted);
            }
            this.InvokeAsync("deleteSchedule", new object[] {
                        sessionId,
                        scheduleId}, this.deleteScheduleOperationCompleted, userState);
        }
        
        private void OndeleteScheduleOperationCompleted(object arg) {
            if ((this.deleteScheduleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // deleteSchedule returns nothing, so plain AsyncCompletedEventArgs carries only
                // the error, the cancel flag and the state. invokeArgs.Results is not forwarded.
                this.deleteScheduleCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void startIncidentSearch(string sessionId, ServerIncidentSearchCriteria incidentSearchCrioteria, ServerSearchResultConstraints searchResultConstraints) {
            // In this RPC style the C# parameter names become the part names in the request.
            // Renaming incidentSearchCrioteria or searchResultConstraints therefore changes the
            // message the server receives, even though callers compile unchanged.
            this.Invoke("startIncidentSearch", new object[] {
                        sessionId,
                        incidentSearchCrioteria,
                        searchResultConstraints});
        }
        
        public System.IAsyncResult BeginstartIncidentSearch(string sessionId, ServerIncidentSearchCriteria incidentSearchCrioteria, ServerSearchResultConstraints searchResultConstraints, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("startIncidentSearch", new object[] {
                        sessionId,
                        incidentSearchCrioteria,
                        searchResultConstraints}, callback, asyncState);
        }
        
        public void EndstartIncidentSearch(System.IAsyncResult asyncResult) {
            // This waits for the call and rethrows any failure. There is no result array to read.
            this.EndInvoke(asyncResult);
        }
        
        public void startIncidentSearchAsync(string sessionId, ServerIncidentSearchCriteria incidentSearchCrioteria, ServerSearchResultConstraints searchResultConstraints) {
            this.startIncidentSearchAsync(sessionId, incidentSearchCrioteria, searchResultConstraints, null);
        }
        
        public void startIncidentSearchAsync(string sessionId, ServerIncidentSearchCriteria incidentSearchCrioteria, ServerSearchResultConstraints searchResultConstraints, object userState) {
            if ((this.startIncidentSearchOperationCompleted == null)) {
                this.startIncidentSearchOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstartIncidentSearchOperationCompleted);
            }
            this.InvokeAsync("startIncidentSearch", new object[] {
                        sessionId,
                        incidentSearchCrioteria,
                        searchResultConstraints}, this.startIncidentSearchOperationCompleted, userState);
        }
        
        private void OnstartIncidentSearchOperationCompleted(object arg) {
            if ((this.startIncidentSearchCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // startIncidentSearch is void, so the event reports only completion, error or
                // cancellation. It carries no search result.
                this.startIncidentSearchCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void startVideoSearch(string sessionId, ServerVideoSearchCriteria videoSerachCriteria, ServerSearchResultConstraints searchResultConstraints) {
            // The parameter names are sent as request part names, so videoSerachCriteria must keep
            // this exact spelling to keep the message unchanged.
            this.Invoke("startVideoSearch", new object[] {
                        sessionId,
                        videoSerachCriteria,
                        searchResultConstraints});
        }
        
        public System.IAsyncResult BeginstartVideoSearch(string sessionId, ServerVideoSearchCriteria videoSerachCriteria, ServerSearchResultConstraints searchResultConstraints, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("startVideoSearch", new object[] {
                        sessionId,
                        videoSerachCriteria,
                        searchResultConstraints}, callback, asyncState);
        }
        
        public void EndstartVideoSearch(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void startVideoSearchAsync(string sessionId, ServerVideoSearchCriteria videoSerachCriteria, ServerSearchResultConstraints searchResultConstraints) {
            this.startVideoSearchAsync(sessionId, videoSerachCriteria, searchResultConstraints, null);
        }
        
        public void startVideoSearchAsync(string sessionId, ServerVideoSearchCriteria videoSerachCriteria, ServerSearchResultConstraints searchResultConstraints, object userState) {
            if ((this.startVideoSearchOperationCompleted == null)) {
                this.startVideoSearchOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstartVideoSearchOperationCompleted);
            }
            this.InvokeAsync("startVideoSearch", new object[] {
                        sessionId,
                        videoSerachCriteria,
                        searchResultConstraints}, this.startVideoSearchOperationCompleted, userState);
        }
        
        private void OnstartVideoSearchOperationCompleted(object arg) {
            if ((this.startVideoSearchCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // startVideoSearch is void, so only completion, error or cancellation reaches
                // subscribers.
                this.startVideoSearchCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void stopSearch(string sessionId) {
            // The session is the only argument. No search identifier is sent, so nothing here
            // names which search is being stopped.
            this.Invoke("stopSearch", new object[] {
                        sessionId});
        }
        
        public System.IAsyncResult BeginstopSearch(string sessionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("stopSearch", new object[] {
                        sessionId}, callback, asyncState);
        }
        
        /// <summary>
        /// This completes stopSearch and rethrows any fault from it.
        /// </summary>
        public void EndstopSearch(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void stopSearchAsync(string sessionId) {
            this.stopSearchAsync(sessionId, null);
        }
        
        public void stopSearchAsync(string sessionId, object userState) {
            if ((this.stopSearchOperationCompleted == null)) {
                this.stopSearchOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstopSearchOperationCompleted);
            }
            this.InvokeAsync("stopSearch", new object[] {
                        sessionId}, this.stopSearchOperationCompleted, userState);
        }
        
        private void OnstopSearchOperationCompleted(object arg) {
            if ((this.stopSearchCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Only error, cancel flag and state are passed on, because stopSearch returns
                // nothing.
                this.stopSearchCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCurrentCameraUserRightsReturn")]
        public long getCurrentCameraUserRights(string sessionId, ServerViqID cameraId) {
            // The camera id goes second, after the session, matching the parameter order that
            // Invoke binds by position.
            object[] results = this.Invoke("getCurrentCameraUserRights", new object[] {
                        sessionId,
                        cameraId});
            // This is an unboxing cast, not a reference cast. A null first element throws
            // NullReferenceException here; it does not produce 0.
            return ((long)(results[0]));
        }
        
        public System.IAsyncResult BegingetCurrentCameraUserRights(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCurrentCameraUserRights", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public long EndgetCurrentCameraUserRights(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            // As in the synchronous call, a missing value throws on unboxing; it does not yield 0.
            return ((long)(results[0]));
        }
        
        public void getCurrentCameraUserRightsAsync(string sessionId, ServerViqID cameraId) {
            this.getCurrentCameraUserRightsAsync(sessionId, cameraId, null);
        }
        
        public void getCurrentCameraUserRightsAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getCurrentCameraUserRightsOperationCompleted == null)) {
                this.getCurrentCameraUserRightsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCurrentCameraUserRightsOperationCompleted);
            }
            this.InvokeAsync("getCurrentCameraUserRights", new object[] {
                        sessionId,
                        cameraId}, this.getCurrentCameraUserRightsOperationCompleted, userState);
        }
        
        private void OngetCurrentCameraUserRightsOperationCompleted(object arg) {
            if ((this.getCurrentCameraUserRightsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The event args unbox the long from Results, so a missing value throws only when
                // the Result is read.
                this.getCurrentCameraUserRightsCompleted(this, new getCurrentCameraUserRightsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCurrentCameraUserReturn")]
        public ServerUser getCurrentCameraUser(string sessionId, ServerViqID cameraId) {
            // Parameters are bound by position: sessionId, then cameraId.
            object[] results = this.Invoke("getCurrentCameraUser", new object[] {
                        sessionId,
                        cameraId});
            // This is a reference cast, so a nil user comes back as null.
            return ((ServerUser)(results[0]));
        }
        
        public System.IAsyncResult BegingetCurrentCameraUser(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCurrentCameraUser", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public ServerUser EndgetCurrentCameraUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUser)(results[0]));
        }
        
        public void getCurrentCameraUserAsync(string sessionId, ServerViqID cameraId) {
            this.getCurrentCameraUserAsync(sessionId, cameraId, null);
        }
        
        public void getCurrentCameraUserAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getCurrentCameraUserOperationCompleted == null)) {
                this.getCurrentCameraUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCurrentCameraUserOperationCompleted);
            }
            this.InvokeAsync("getCurrentCameraUser", new object[] {
                        sessionId,
                        cameraId}, this.getCurrentCameraUserOperationCompleted, userState);
        }
        
        private void OngetCurrentCameraUserOperationCompleted(object arg) {
            if ((this.getCurrentCameraUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCurrentCameraUserCompleted(this, new getCurrentCameraUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllUsersReturn")]
        public ServerUser[] getAllUsers(string sessionId) {
            // Only the session is sent, so the result is not narrowed to a camera.
            // getAllCameraUsers narrows it.
            object[] results = this.Invoke("getAllUsers", new object[] {
                        sessionId});
            return ((ServerUser[])(results[0]));
        }
        
        public System.IAsyncResult BegingetAllUsers(string sessionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAllUsers", new object[] {
                        sessionId}, callback, asyncState);
        }
        
        public ServerUser[] EndgetAllUsers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUser[])(results[0]));
        }
        
        public void getAllUsersAsync(string sessionId) {
            this.getAllUsersAsync(sessionId, null);
        }
        
        public void getAllUsersAsync(string sessionId, object userState) {
            if ((this.getAllUsersOperationCompleted == null)) {
                this.getAllUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllUsersOperationCompleted);
            }
            this.InvokeAsync("getAllUsers", new object[] {
                        sessionId}, this.getAllUsersOperationCompleted, userState);
        }
        
        private void OngetAllUsersOperationCompleted(object arg) {
            if ((this.getAllUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllUsersCompleted(this, new getAllUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllCameraUsersReturn")]
        public ServerUser[] getAllCameraUsers(string sessionId, ServerViqID cameraId) {
            // Same shape as getAllUsers, plus cameraId in second position.
            object[] results = this.Invoke("getAllCameraUsers", new object[] {
                        sessionId,
                        cameraId});
            return ((ServerUser[])(results[0]));
        }
        
        public System.IAsyncResult BegingetAllCameraUsers(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAllCameraUsers", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public ServerUser[] EndgetAllCameraUsers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUser[])(results[0]));
        }
        
        public void getAllCameraUsersAsync(string sessionId, ServerViqID cameraId) {
            this.getAllCameraUsersAsync(sessionId, cameraId, null);
        }
        
        public void getAllCameraUsersAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getAllCameraUsersOperationCompleted == null)) {
                this.getAllCameraUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllCameraUsersOperationCompleted);
            }
            this.InvokeAsync("getAllCameraUsers", new object[] {
                        sessionId,
                        cameraId}, this.getAllCameraUsersOperationCompleted, userState);
        }
        
        private void OngetAllCameraUsersOperationCompleted(object arg) {
            if ((this.getAllCameraUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllCameraUsersCompleted(this, new getAllCameraUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserReturn")]
        public ServerUser getUser(string sessionId, ServerViqID userId) {
            // The id sent here is a user id. The array position ties it to the userId parameter.
            object[] results = this.Invoke("getUser", new object[] {
                        sessionId,
                        userId});
            return ((ServerUser)(results[0]));
        }
        
        public System.IAsyncResult BegingetUser(string sessionId, ServerViqID userId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getUser", new object[] {
                        sessionId,
                        userId}, callback, asyncState);
        }
        
        public ServerUser EndgetUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerUser)(results[0]));
        }
        
        public void getUserAsync(string sessionId, ServerViqID userId) {
            this.getUserAsync(sessionId, userId, null);
        }
        
        public void getUserAsync(string sessionId, ServerViqID userId, object userState) {
            if ((this.getUserOperationCompleted == null)) {
                this.getUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserOperationCompleted);
            }
            this.InvokeAsync("getUser", new object[] {
                        sessionId,
                        userId}, this.getUserOperationCompleted, userState);
        }
        
        private void OngetUserOperationCompleted(object arg) {
            if ((this.getUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserCompleted(this, new getUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addUserReturn")]
        public ServerViqID addUser(string sessionId, ServerViqID groupId, ServerUserData userData) {
            // groupId comes before userData. The created user's id comes back as addUserReturn.
            object[] results = this.Invoke("addUser", new object[] {
                        sessionId,
                        groupId,
                        userData});
            return ((ServerViqID)(results[0]));
        }
        
        public System.IAsyncResult BeginaddUser(string sessionId, ServerViqID groupId, ServerUserData userData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("addUser", new object[] {
                        sessionId,
                        groupId,
                        userData}, callback, asyncState);
        }
        
        /// <summary>
        /// Any fault from addUser is thrown here, not from BeginaddUser.
        /// </summary>
        public ServerViqID EndaddUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }
        
        public void addUserAsync(string sessionId, ServerViqID groupId, ServerUserData userData) {
            this.addUserAsync(sessionId, groupId, userData, null);
        }
        
        /// <summary>
        /// Distinct userState objects let several addUser calls run at once and let CancelAsync
        /// target one of them.
        /// </summary>
        public void addUserAsync(string sessionId, ServerViqID groupId, ServerUserData userData, object userState) {
            if ((this.addUserOperationCompleted == null)) {
                this.addUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserOperationCompleted);
            }
            this.InvokeAsync("addUser", new object[] {
                        sessionId,
                        groupId,
                        userData}, this.addUserOperationCompleted, userState);
        }
        
        private void OnaddUserOperationCompleted(object arg) {
            // Without a subscriber, the new id and any error are dropped.
            if ((this.addUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addUserCompleted(this, new addUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateUserReturn")]
        public ServerViqID updateUser(string sessionId, ServerViqID userId, ServerUserData userData) {
            // userId is second and userData third. The call has the same shape as addUser, but the
            // second item means a user rather than a group.
            object[] results = this.Invoke("updateUser", new object[] {
                        sessionId,
                        userId,
                        userData});
            // The returned ServerViqID is read from updateUserReturn. Being a reference cast, a
            // nil reply gives null.
            return ((ServerViqID)(results[0]));
        }
        
        public System.IAsyncResult BeginupdateUser(string sessionId, ServerViqID userId, ServerUserData userData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateUser", new object[] {
                        sessionId,
                        userId,
                        userData}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows a fault from updateUser. The id is at index 0 of the results.
        /// </summary>
        public ServerViqID EndupdateUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerViqID)(results[0]));
        }
    }
}
