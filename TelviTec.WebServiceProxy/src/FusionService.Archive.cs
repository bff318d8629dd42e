/*
 * Client-side SOAP stubs for a set of remote operations: archive history queries, video file
 * lookup, manual alarm outputs, audio test tones, analytics filters, calibration reset and privacy
 * masks. Most operations come in three forms that share one wire call: a blocking method built on
 * Invoke, a Begin/End pair built on BeginInvoke and EndInvoke, and event-based Async overloads
 * built on InvokeAsync. Each call passes the operation name as a string and the arguments as an
 * object array in parameter order, and reads the decoded return value from the first element of
 * the result array. Async completions go through a private On...OperationCompleted handler that
 * raises the matching completed event. The SendOrPostCallback fields are created on the first
 * async call of each kind and reused afterwards.
 */
namespace TelviTec.WebServiceProxy {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Completion handler for the event-based setArchiverCameraConfiguration call. InvokeAsync
        /// posts it on the synchronization context captured when the call started, so subscribers
        /// run there, for example on a UI thread. The framework hands over an
        /// InvokeCompletedEventArgs typed as object, which is why the cast is needed. The operation
        /// returns nothing, so only Error, Cancelled and UserState are copied into a plain
        /// AsyncCompletedEventArgs. A failed call is reported through Error rather than thrown.
        /// </summary>
        private void OnsetArchiverCameraConfigurationOperationCompleted(object arg) {
            // With no subscriber the outcome is dropped silently, including any error.
            if ((this.setArchiverCameraConfigurationCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setArchiverCameraConfigurationCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// RPC-style binding: each argument is sent as a separate part named after its C#
        /// parameter, and the return value is read from the element named in the return attribute
        /// below. Renaming a parameter or that element therefore changes the messages on the wire.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getArchiveHistoryReturn")]
        public ArchiverCameraHistoryEntry[] getArchiveHistory(string sessionId, System.DateTime start, System.DateTime end) {
            // Invoke looks up this method's SOAP metadata by the name string, so the string must
            // stay equal to the method name. The array lists the arguments in declaration order
            // (sessionId, start, end). The call blocks until the response arrives and throws on a
            // SOAP fault or a transport failure.
            object[] results = this.Invoke("getArchiveHistory", new object[] {
                        sessionId,
                        start,
                        end});
            // results[0] holds the decoded return part. The cast throws InvalidCastException if
            // the response decodes to a different type.
            return ((ArchiverCameraHistoryEntry[])(results[0]));
        }
        
        /// <summary>
        /// BeginInvoke starts the same request without blocking. It returns the IAsyncResult that
        /// must later be passed to EndgetArchiveHistory. The callback runs when the response is in,
        /// and asyncState comes back through IAsyncResult.AsyncState.
        /// </summary>
        public System.IAsyncResult BegingetArchiveHistory(string sessionId, System.DateTime start, System.DateTime end, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getArchiveHistory", new object[] {
                        sessionId,
                        start,
                        end}, callback, asyncState);
        }
        
        public ArchiverCameraHistoryEntry[] EndgetArchiveHistory(System.IAsyncResult asyncResult) {
            // EndInvoke waits if the call is still running and rethrows any fault raised during
            // it, so errors surface here rather than in the Begin call.
            object[] results = this.EndInvoke(asyncResult);
            return ((ArchiverCameraHistoryEntry[])(results[0]));
        }
        
        public void getArchiveHistoryAsync(string sessionId, System.DateTime start, System.DateTime end) {
            // Passes null as userState, so completed events raised for concurrent calls of this
            // kind carry no state that tells them apart.
            this.getArchiveHistoryAsync(sessionId, start, end, null);
        }
        
        public void getArchiveHistoryAsync(string sessionId, System.DateTime start, System.DateTime end, object userState) {
            // The callback delegate is built on first use and cached in the field, so later calls
            // reuse the same instance instead of allocating a new one each time.
            if ((this.getArchiveHistoryOperationCompleted == null)) {
                this.getArchiveHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiveHistoryOperationCompleted);
            }
            // InvokeAsync returns at once. When the request ends, the framework posts the cached
            // callback with an InvokeCompletedEventArgs that carries Results, Error, Cancelled and
            // this userState. The same userState identifies the call for CancelAsync.
            this.InvokeAsync("getArchiveHistory", new object[] {
                        sessionId,
                        start,
                        end}, this.getArchiveHistoryOperationCompleted, userState);
        }
        
        /// <summary>
        /// Unlike the handlers for operations that return nothing, this one passes
        /// invokeArgs.Results into the typed event args so subscribers can read the returned
        /// history array.
        /// </summary>
        private void OngetArchiveHistoryOperationCompleted(object arg) {
            if ((this.getArchiveHistoryCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getArchiveHistoryCompletedField(this, new getArchiveHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same history query as getArchiveHistory, narrowed to one camera. cameraId sits between
        /// sessionId and the time range, and every argument array below follows that order.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getArchiveCameraHistoryReturn")]
        public ArchiverCameraHistoryEntry[] getArchiveCameraHistory(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end) {
            // The order here is sessionId, cameraId, start, end. Swapping start and end in this
            // array would send each value in the other's part.
            object[] results = this.Invoke("getArchiveCameraHistory", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end});
            // The cast expects an array of entries. It throws if the response decodes to some
            // other type.
            return ((ArchiverCameraHistoryEntry[])(results[0]));
        }
        
        public System.IAsyncResult BegingetArchiveCameraHistory(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, System.AsyncCallback callback, object asyncState) {
            // BeginInvoke finds the metadata of the synchronous getArchiveCameraHistory by name,
            // so this array is serialized against that method's parameter list and must match it
            // element for element.
            return this.BeginInvoke("getArchiveCameraHistory", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end}, callback, asyncState);
        }
        
        public ArchiverCameraHistoryEntry[] EndgetArchiveCameraHistory(System.IAsyncResult asyncResult) {
            // Accepts only an IAsyncResult returned by BegingetArchiveCameraHistory on this same
            // proxy instance.
            object[] results = this.EndInvoke(asyncResult);
            return ((ArchiverCameraHistoryEntry[])(results[0]));
        }
        
        public void getArchiveCameraHistoryAsync(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end) {
            // Forwards to the full overload with a null userState.
            this.getArchiveCameraHistoryAsync(sessionId, cameraId, start, end, null);
        }
        
        public void getArchiveCameraHistoryAsync(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, object userState) {
            // Each operation keeps its own cached callback, so the completion for this call is
            // routed to OngetArchiveCameraHistoryOperationCompleted and not to another operation's
            // handler.
            if ((this.getArchiveCameraHistoryOperationCompleted == null)) {
                this.getArchiveCameraHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiveCameraHistoryOperationCompleted);
            }
            this.InvokeAsync("getArchiveCameraHistory", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end}, this.getArchiveCameraHistoryOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps Results together with Error, Cancelled and UserState in
        /// getArchiveCameraHistoryCompletedEventArgs, then raises the event only when it has
        /// subscribers.
        /// </summary>
        private void OngetArchiveCameraHistoryOperationCompleted(object arg) {
            if ((this.getArchiveCameraHistoryCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getArchiveCameraHistoryCompletedField(this, new getArchiveCameraHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches a single history record by its identifier instead of a time range. The result is
        /// one ArchiverCameraHistoryEntry, not an array.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getArchiveHistoryEntryReturn")]
        public ArchiverCameraHistoryEntry getArchiveHistoryEntry(string sessionId, ServerViqID historyId) {
            // Only two arguments are sent: sessionId and historyId, in that order.
            object[] results = this.Invoke("getArchiveHistoryEntry", new object[] {
                        sessionId,
                        historyId});
            // Cast to a single entry. An array-valued response would make this cast throw.
            return ((ArchiverCameraHistoryEntry)(results[0]));
        }
        
        public System.IAsyncResult BegingetArchiveHistoryEntry(string sessionId, ServerViqID historyId, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of the same two-argument request. The IAsyncResult it returns is
            // what EndgetArchiveHistoryEntry needs.
            return this.BeginInvoke("getArchiveHistoryEntry", new object[] {
                        sessionId,
                        historyId}, callback, asyncState);
        }
        
        public ArchiverCameraHistoryEntry EndgetArchiveHistoryEntry(System.IAsyncResult asyncResult) {
            // Blocks until the request finishes, then casts the first result to one entry, exactly
            // as the blocking form does.
            object[] results = this.EndInvoke(asyncResult);
            return ((ArchiverCameraHistoryEntry)(results[0]));
        }
        
        public void getArchiveHistoryEntryAsync(string sessionId, ServerViqID historyId) {
            // Forwards to the full overload with a null userState.
            this.getArchiveHistoryEntryAsync(sessionId, historyId, null);
        }
        
        public void getArchiveHistoryEntryAsync(string sessionId, ServerViqID historyId, object userState) {
            // The callback for this operation is created once and cached.
            if ((this.getArchiveHistoryEntryOperationCompleted == null)) {
                this.getArchiveHistoryEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiveHistoryEntryOperationCompleted);
            }
            // Returns immediately. Completion arrives through
            // OngetArchiveHistoryEntryOperationCompleted on the captured synchronization context.
            this.InvokeAsync("getArchiveHistoryEntry", new object[] {
                        sessionId,
                        historyId}, this.getArchiveHistoryEntryOperationCompleted, userState);
        }
        
        private void OngetArchiveHistoryEntryOperationCompleted(object arg) {
            // Subscribers receive the single entry inside
            // getArchiveHistoryEntryCompletedEventArgs. With no subscriber the result is
            // discarded.
            if ((this.getArchiveHistoryEntryCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getArchiveHistoryEntryCompletedField(this, new getArchiveHistoryEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Query for one camera within a time window that returns a DateTime value rather than a
        /// reference type.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getOldestAvailableVideoTimeReturn")]
        public System.DateTime getOldestAvailableVideoTime(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end) {
            // Arguments follow the same order as getArchiveCameraHistory: sessionId, cameraId,
            // start, end.
            object[] results = this.Invoke("getOldestAvailableVideoTime", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end});
            // results[0] is unboxed to DateTime. A value type cannot hold null, so a response
            // without a value would make the unbox throw here instead of returning null.
            return ((System.DateTime)(results[0]));
        }
        
        public System.IAsyncResult BegingetOldestAvailableVideoTime(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of the same four-argument request.
            return this.BeginInvoke("getOldestAvailableVideoTime", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end}, callback, asyncState);
        }
        
        public System.DateTime EndgetOldestAvailableVideoTime(System.IAsyncResult asyncResult) {
            // EndInvoke rethrows a fault from the call before the unbox is reached.
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }
        
        public void getOldestAvailableVideoTimeAsync(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end) {
            // Forwards to the full overload with a null userState.
            this.getOldestAvailableVideoTimeAsync(sessionId, cameraId, start, end, null);
        }
        
        public void getOldestAvailableVideoTimeAsync(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, object userState) {
            // The callback is created once and cached.
            if ((this.getOldestAvailableVideoTimeOperationCompleted == null)) {
                this.getOldestAvailableVideoTimeOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetOldestAvailableVideoTimeOperationCompleted);
            }
            // Completion is routed to OngetOldestAvailableVideoTimeOperationCompleted.
            this.InvokeAsync("getOldestAvailableVideoTime", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end}, this.getOldestAvailableVideoTimeOperationCompleted, userState);
        }
        
        private void OngetOldestAvailableVideoTimeOperationCompleted(object arg) {
            // Results are passed through untouched; unboxing the DateTime is left to the typed
            // event args.
            if ((this.getOldestAvailableVideoTimeCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getOldestAvailableVideoTimeCompletedField(this, new getOldestAvailableVideoTimeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Lists video files for one camera and time range. videoType is sent as a plain int; no
        /// range check is made here, so any value the caller passes reaches the service.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getVideoFilesReturn")]
        public string[] getVideoFiles(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, int videoType) {
            // Argument order: sessionId, cameraId, start, end, videoType. Inserting a parameter
            // anywhere means updating this array and the two asynchronous arrays below.
            object[] results = this.Invoke("getVideoFiles", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end,
                        videoType});
            // The return part is cast to a string array.
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegingetVideoFiles(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, int videoType, System.AsyncCallback callback, object asyncState) {
            // Must carry the same five arguments, in the same order, as the blocking call.
            return this.BeginInvoke("getVideoFiles", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end,
                        videoType}, callback, asyncState);
        }
        
        public string[] EndgetVideoFiles(System.IAsyncResult asyncResult) {
            // Waits for completion and rethrows any fault before casting to string[].
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void getVideoFilesAsync(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, int videoType) {
            // Forwards to the full overload with a null userState.
            this.getVideoFilesAsync(sessionId, cameraId, start, end, videoType, null);
        }
        
        public void getVideoFilesAsync(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end, int videoType, object userState) {
            // The callback is created once and cached.
            if ((this.getVideoFilesOperationCompleted == null)) {
                this.getVideoFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetVideoFilesOperationCompleted);
            }
            // Returns immediately with the five-element argument array.
            this.InvokeAsync("getVideoFiles", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end,
                        videoType}, this.getVideoFilesOperationCompleted, userState);
        }
        
        private void OngetVideoFilesOperationCompleted(object arg) {
            // Raises getVideoFilesCompleted with the decoded results only when a handler is
            // attached.
            if ((this.getVideoFilesCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getVideoFilesCompletedField(this, new getVideoFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// No return attribute is present because the operation returns nothing.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void activateManualAlarmOutput(string sessionId, ServerViqID cameraId) {
            // The result array is discarded, yet the call still blocks for the response and throws
            // on a fault. A normal return therefore means the service accepted the request.
            this.Invoke("activateManualAlarmOutput", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BeginactivateManualAlarmOutput(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of the same two-argument call.
            return this.BeginInvoke("activateManualAlarmOutput", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EndactivateManualAlarmOutput(System.IAsyncResult asyncResult) {
            // EndInvoke is still required even though nothing is returned, because it is where a
            // fault from the call is rethrown.
            this.EndInvoke(asyncResult);
        }
        
        public void activateManualAlarmOutputAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the full overload with a null userState.
            this.activateManualAlarmOutputAsync(sessionId, cameraId, null);
        }
        
        public void activateManualAlarmOutputAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created once and cached.
            if ((this.activateManualAlarmOutputOperationCompleted == null)) {
                this.activateManualAlarmOutputOperationCompleted = new System.Threading.SendOrPostCallback(this.OnactivateManualAlarmOutputOperationCompleted);
            }
            // Returns immediately. The outcome comes back only through the completed event.
            this.InvokeAsync("activateManualAlarmOutput", new object[] {
                        sessionId,
                        cameraId}, this.activateManualAlarmOutputOperationCompleted, userState);
        }
        
        private void OnactivateManualAlarmOutputOperationCompleted(object arg) {
            // The operation returns nothing, so a plain AsyncCompletedEventArgs without Results is
            // raised.
            if ((this.activateManualAlarmOutputCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.activateManualAlarmOutputCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes the same two arguments as activateManualAlarmOutput and sends them under its own
        /// operation name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deactivateManualAlarmOutput(string sessionId, ServerViqID cameraId) {
            // Blocks until the response arrives; the empty result is ignored and faults are
            // thrown.
            this.Invoke("deactivateManualAlarmOutput", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BegindeactivateManualAlarmOutput(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of the call.
            return this.BeginInvoke("deactivateManualAlarmOutput", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EnddeactivateManualAlarmOutput(System.IAsyncResult asyncResult) {
            // Surfaces any fault raised during the call.
            this.EndInvoke(asyncResult);
        }
        
        public void deactivateManualAlarmOutputAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the full overload with a null userState.
            this.deactivateManualAlarmOutputAsync(sessionId, cameraId, null);
        }
        
        public void deactivateManualAlarmOutputAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created once and cached.
            if ((this.deactivateManualAlarmOutputOperationCompleted == null)) {
                this.deactivateManualAlarmOutputOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeactivateManualAlarmOutputOperationCompleted);
            }
            // Returns immediately. The outcome arrives through the completed event.
            this.InvokeAsync("deactivateManualAlarmOutput", new object[] {
                        sessionId,
                        cameraId}, this.deactivateManualAlarmOutputOperationCompleted, userState);
        }
        
        private void OndeactivateManualAlarmOutputOperationCompleted(object arg) {
            // Forwards only Error, Cancelled and UserState, because there is no return value.
            if ((this.deactivateManualAlarmOutputCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deactivateManualAlarmOutputCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// timeout is forwarded as an int exactly as given; no unit conversion or validation
        /// happens in this stub.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void startAudioTestTone(string sessionId, ServerViqID cameraId, int timeout) {
            // Argument order: sessionId, cameraId, timeout.
            this.Invoke("startAudioTestTone", new object[] {
                        sessionId,
                        cameraId,
                        timeout});
        }
        
        public System.IAsyncResult BeginstartAudioTestTone(string sessionId, ServerViqID cameraId, int timeout, System.AsyncCallback callback, object asyncState) {
            // Same three arguments in the same order as the blocking call.
            return this.BeginInvoke("startAudioTestTone", new object[] {
                        sessionId,
                        cameraId,
                        timeout}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows a fault raised during the call.
        /// </summary>
        public void EndstartAudioTestTone(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void startAudioTestToneAsync(string sessionId, ServerViqID cameraId, int timeout) {
            // Forwards to the full overload with a null userState.
            this.startAudioTestToneAsync(sessionId, cameraId, timeout, null);
        }
        
        public void startAudioTestToneAsync(string sessionId, ServerViqID cameraId, int timeout, object userState) {
            // The callback is created once and cached.
            if ((this.startAudioTestToneOperationCompleted == null)) {
                this.startAudioTestToneOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstartAudioTestToneOperationCompleted);
            }
            // Returns immediately. Completion is routed to OnstartAudioTestToneOperationCompleted.
            this.InvokeAsync("startAudioTestTone", new object[] {
                        sessionId,
                        cameraId,
                        timeout}, this.startAudioTestToneOperationCompleted, userState);
        }
        
        private void OnstartAudioTestToneOperationCompleted(object arg) {
            // Raises the completed event with a plain AsyncCompletedEventArgs, and only when a
            // subscriber exists.
            if ((this.startAudioTestToneCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.startAudioTestToneCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes only sessionId and cameraId; unlike startAudioTestTone, no timeout is sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void stopAudioTestTone(string sessionId, ServerViqID cameraId) {
            // Blocks for the response and throws on a fault.
            this.Invoke("stopAudioTestTone", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BeginstopAudioTestTone(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of the two-argument call.
            return this.BeginInvoke("stopAudioTestTone", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EndstopAudioTestTone(System.IAsyncResult asyncResult) {
            // Rethrows a fault raised during the call.
            this.EndInvoke(asyncResult);
        }
        
        public void stopAudioTestToneAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the full overload with a null userState.
            this.stopAudioTestToneAsync(sessionId, cameraId, null);
        }
        
        public void stopAudioTestToneAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created once and cached.
            if ((this.stopAudioTestToneOperationCompleted == null)) {
                this.stopAudioTestToneOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstopAudioTestToneOperationCompleted);
            }
            // Returns immediately. The outcome arrives through the completed event.
            this.InvokeAsync("stopAudioTestTone", new object[] {
                        sessionId,
                        cameraId}, this.stopAudioTestToneOperationCompleted, userState);
        }
        
        private void OnstopAudioTestToneOperationCompleted(object arg) {
            // Raises the completed event without Results, because the operation returns nothing.
            if ((this.stopAudioTestToneCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.stopAudioTestToneCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns the camera's analytics filter as a single string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAnalyticsFilterReturn")]
        public string getAnalyticsFilter(string sessionId, ServerViqID cameraId) {
            // Two arguments are sent: sessionId and cameraId.
            object[] results = this.Invoke("getAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId});
            // The return part is cast to string.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetAnalyticsFilter(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of the same call.
            return this.BeginInvoke("getAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public string EndgetAnalyticsFilter(System.IAsyncResult asyncResult) {
            // Waits for completion, rethrows any fault, then casts the first result to string.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getAnalyticsFilterAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the full overload with a null userState.
            this.getAnalyticsFilterAsync(sessionId, cameraId, null);
        }
        
        public void getAnalyticsFilterAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created once and cached.
            if ((this.getAnalyticsFilterOperationCompleted == null)) {
                this.getAnalyticsFilterOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAnalyticsFilterOperationCompleted);
            }
            // Returns immediately. Completion is routed to OngetAnalyticsFilterOperationCompleted.
            this.InvokeAsync("getAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId}, this.getAnalyticsFilterOperationCompleted, userState);
        }
        
        private void OngetAnalyticsFilterOperationCompleted(object arg) {
            if ((this.getAnalyticsFilterCompletedField != null)) {
                // Results are passed into getAnalyticsFilterCompletedEventArgs so subscribers can
                // read the string.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAnalyticsFilterCompletedField(this, new getAnalyticsFilterCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends data as an opaque string; the stub does not inspect or validate its contents.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setAnalyticsFilter(string sessionId, ServerViqID cameraId, string data) {
            // Argument order: sessionId, cameraId, data.
            this.Invoke("setAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId,
                        data});
        }
        
        public System.IAsyncResult BeginsetAnalyticsFilter(string sessionId, ServerViqID cameraId, string data, System.AsyncCallback callback, object asyncState) {
            // Same three arguments, in the same order, as the blocking call.
            return this.BeginInvoke("setAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId,
                        data}, callback, asyncState);
        }
        
        public void EndsetAnalyticsFilter(System.IAsyncResult asyncResult) {
            // Surfaces any fault raised during the call.
            this.EndInvoke(asyncResult);
        }
        
        public void setAnalyticsFilterAsync(string sessionId, ServerViqID cameraId, string data) {
            // Forwards to the full overload with a null userState.
            this.setAnalyticsFilterAsync(sessionId, cameraId, data, null);
        }
        
        public void setAnalyticsFilterAsync(string sessionId, ServerViqID cameraId, string data, object userState) {
            // The callback is created once and cached.
            if ((this.setAnalyticsFilterOperationCompleted == null)) {
                this.setAnalyticsFilterOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetAnalyticsFilterOperationCompleted);
            }
            // Returns immediately with the three-element argument array.
            this.InvokeAsync("setAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId,
                        data}, this.setAnalyticsFilterOperationCompleted, userState);
        }
        
        private void OnsetAnalyticsFilterOperationCompleted(object arg) {
            // No return value, so only Error, Cancelled and UserState reach subscribers.
            if ((this.setAnalyticsFilterCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setAnalyticsFilterCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two-argument call whose result array is discarded. It blocks and throws on a fault like
        /// the other calls that return nothing.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void restoreFactoryAnalyticsFilter(string sessionId, ServerViqID cameraId) {
            this.Invoke("restoreFactoryAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BeginrestoreFactoryAnalyticsFilter(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of the call.
            return this.BeginInvoke("restoreFactoryAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EndrestoreFactoryAnalyticsFilter(System.IAsyncResult asyncResult) {
            // Rethrows a fault raised during the call.
            this.EndInvoke(asyncResult);
        }
        
        public void restoreFactoryAnalyticsFilterAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the full overload with a null userState.
            this.restoreFactoryAnalyticsFilterAsync(sessionId, cameraId, null);
        }
        
        public void restoreFactoryAnalyticsFilterAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created once and cached.
            if ((this.restoreFactoryAnalyticsFilterOperationCompleted == null)) {
                this.restoreFactoryAnalyticsFilterOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrestoreFactoryAnalyticsFilterOperationCompleted);
            }
            // Returns immediately. The outcome arrives through the completed event.
            this.InvokeAsync("restoreFactoryAnalyticsFilter", new object[] {
                        sessionId,
                        cameraId}, this.restoreFactoryAnalyticsFilterOperationCompleted, userState);
        }
        
        private void OnrestoreFactoryAnalyticsFilterOperationCompleted(object arg) {
            // Tests and raises restoreFactoryAnalyticsFilterCompleted by that name. The null check
            // keeps the call from running when there are no subscribers.
            if ((this.restoreFactoryAnalyticsFilterCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.restoreFactoryAnalyticsFilterCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two-argument call that returns nothing. Success is signalled only by returning without
        /// an exception.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void resetCalibration(string sessionId, ServerViqID cameraId) {
            // Blocks until the response arrives.
            this.Invoke("resetCalibration", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BeginresetCalibration(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of the call.
            return this.BeginInvoke("resetCalibration", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EndresetCalibration(System.IAsyncResult asyncResult) {
            // Rethrows a fault raised during the call.
            this.EndInvoke(asyncResult);
        }
        
        public void resetCalibrationAsync(string sessionId, ServerViqID cameraId) {
            // Forwards to the full overload with a null userState.
            this.resetCalibrationAsync(sessionId, cameraId, null);
        }
        
        public void resetCalibrationAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created once and cached.
            if ((this.resetCalibrationOperationCompleted == null)) {
                this.resetCalibrationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnresetCalibrationOperationCompleted);
            }
            // Returns immediately. Completion is routed to OnresetCalibrationOperationCompleted.
            this.InvokeAsync("resetCalibration", new object[] {
                        sessionId,
                        cameraId}, this.resetCalibrationOperationCompleted, userState);
        }
        
        private void OnresetCalibrationOperationCompleted(object arg) {
            // Tests and raises resetCalibrationCompleted by that name, carrying no Results.
            if ((this.resetCalibrationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.resetCalibrationCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends the region as a ServerRoiData and returns the ServerViqID decoded from the
        /// addPrivacyMaskReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addPrivacyMaskReturn")]
        public ServerViqID addPrivacyMask(string sessionId, ServerViqID cameraId, ServerRoiData data) {
            // Argument order: sessionId, cameraId, data. The data object is serialized by the SOAP
            // encoder as part of the request.
            object[] results = this.Invoke("addPrivacyMask", new object[] {
                        sessionId,
                        cameraId,
                        data});
            // The first result is cast to ServerViqID. The cast throws if the response decodes to
            // another type.
            return ((ServerViqID)(results[0]));
        }
    }
}
