#pragma warning disable 1591

namespace TelviTec.WebServiceProxy {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        public System.IAsyncResult BeginptzFocus(string sessionId, ServerViqID cameraId, bool near, System.AsyncCallback callback, object asyncState) {
            // Starts ptzFocus without blocking the caller. The returned IAsyncResult must later be
            // passed to EndptzFocus, and the base class calls callback once the reply arrives. The
            // array must stay in the order sessionId, cameraId, near, because the values are bound
            // to the operation's parameters by position.
            return this.BeginInvoke("ptzFocus", new object[] {
                        sessionId,
                        cameraId,
                        near}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzFocus(System.IAsyncResult asyncResult) {
            // Waits until the request started by BeginptzFocus finishes. A SOAP fault or transport
            // error from the call is thrown here rather than in the Begin method. The result array
            // is dropped because nothing is returned.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzFocusAsync(string sessionId, ServerViqID cameraId, bool near) {
            // Passes a null userState, so the completion event's UserState is null and a handler
            // cannot use it to tell overlapping focus calls apart.
            this.ptzFocusAsync(sessionId, cameraId, near, null);
        }
        
        /// <remarks/>
        public void ptzFocusAsync(string sessionId, ServerViqID cameraId, bool near, object userState) {
            // The delegate is created on the first async call and then kept, so later calls reuse
            // one instance instead of allocating one per request.
            if ((this.ptzFocusOperationCompleted == null)) {
                this.ptzFocusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzFocusOperationCompleted);
            }
            // Returns at once. When the reply or error arrives, the base class posts
            // OnptzFocusOperationCompleted through the synchronization context captured for this
            // call, so on a UI thread the handler runs on that thread.
            this.InvokeAsync("ptzFocus", new object[] {
                        sessionId,
                        cameraId,
                        near}, this.ptzFocusOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the completion data that InvokeAsync posts once ptzFocus has ended, whether it
        /// succeeded, failed or was cancelled.
        /// </summary>
        private void OnptzFocusOperationCompleted(object arg) {
            // If no handler is subscribed, the completion is dropped, and any Error it carried is
            // dropped with it.
            if ((this.ptzFocusCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Keeps only Error, Cancelled and UserState and wraps them in a plain
                // AsyncCompletedEventArgs; ptzFocus returns nothing, so invokeArgs.Results is not
                // passed on. A handler should check Error before assuming the request took effect.
                this.ptzFocusCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzStop(string sessionId, ServerViqID cameraId) {
            // Blocks while sessionId and cameraId are sent and the reply is awaited. The object
            // array that Invoke returns is ignored because ptzStop has no value, and a SOAP fault
            // reaches the caller as a thrown exception.
            this.Invoke("ptzStop", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzStop(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of ptzStop with the same two positional arguments as the blocking
            // form; the result must be paired with EndptzStop.
            return this.BeginInvoke("ptzStop", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzStop(System.IAsyncResult asyncResult) {
            // Completes a ptzStop begun with BeginptzStop, blocking until it finishes if it is
            // still running, and rethrows any failure from the call.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzStopAsync(string sessionId, ServerViqID cameraId) {
            // Shorthand overload that leaves userState null.
            this.ptzStopAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void ptzStopAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Creates the completion delegate only on first use; after that, every ptzStopAsync
            // call shares the same cached callback.
            if ((this.ptzStopOperationCompleted == null)) {
                this.ptzStopOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzStopOperationCompleted);
            }
            // Queues the request and returns without waiting. The outcome comes back through
            // OnptzStopOperationCompleted rather than as a return value or an exception.
            this.InvokeAsync("ptzStop", new object[] {
                        sessionId,
                        cameraId}, this.ptzStopOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs on the captured context after ptzStop completes and forwards the outcome to
        /// subscribers.
        /// </summary>
        private void OnptzStopOperationCompleted(object arg) {
            if ((this.ptzStopCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Turns the base-class arguments into AsyncCompletedEventArgs, so a handler sees
                // whether the stop failed (Error) or was cancelled, plus its own UserState.
                this.ptzStopCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("ptzGetPresetsReturn")]
        public ServerPtzPreset[] ptzGetPresets(string sessionId, ServerViqID cameraId) {
            // Invoke returns the reply's return value together with any out parameters in one
            // array. This operation has no out parameters, so the preset list is at index 0, read
            // from the ptzGetPresetsReturn element named by the attribute above.
            object[] results = this.Invoke("ptzGetPresets", new object[] {
                        sessionId,
                        cameraId});
            // This is a reference cast, so if results[0] is null the method returns null instead
            // of throwing. Callers should therefore test for null as well as for an empty array.
            return ((ServerPtzPreset[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzGetPresets(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Starts the preset query without blocking; the presets are read later by
            // EndptzGetPresets, not from the returned IAsyncResult.
            return this.BeginInvoke("ptzGetPresets", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerPtzPreset[] EndptzGetPresets(System.IAsyncResult asyncResult) {
            // EndInvoke waits for the call and rethrows any failure, then returns the same result
            // layout as the blocking form, with the presets in slot 0.
            object[] results = this.EndInvoke(asyncResult);
            // Same cast as the blocking form: a missing array comes back as null rather than an
            // empty array.
            return ((ServerPtzPreset[])(results[0]));
        }
        
        /// <remarks/>
        public void ptzGetPresetsAsync(string sessionId, ServerViqID cameraId) {
            // Delegates with a null userState, so the completion event cannot be linked to a
            // specific request through UserState.
            this.ptzGetPresetsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void ptzGetPresetsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The first async query creates the cached callback; later queries reuse it.
            if ((this.ptzGetPresetsOperationCompleted == null)) {
                this.ptzGetPresetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzGetPresetsOperationCompleted);
            }
            // Returns immediately; the preset array reaches the caller only through the completion
            // event.
            this.InvokeAsync("ptzGetPresets", new object[] {
                        sessionId,
                        cameraId}, this.ptzGetPresetsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for the async preset query, running on the context captured by
        /// InvokeAsync.
        /// </summary>
        private void OnptzGetPresetsOperationCompleted(object arg) {
            // With no subscriber, the returned presets and any error are dropped.
            if ((this.ptzGetPresetsCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Unlike the void operations, this passes invokeArgs.Results into
                // ptzGetPresetsCompletedEventArgs, so the returned presets travel with Error,
                // Cancelled and UserState.
                this.ptzGetPresetsCompletedField(this, new ptzGetPresetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzSetPreset(string sessionId, ServerViqID cameraId, int preset) {
            // The preset is sent as an int in third position; ptzUpdatePreset sends a whole
            // ServerPtzPreset in that position instead.
            this.Invoke("ptzSetPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzSetPreset(string sessionId, ServerViqID cameraId, int preset, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of ptzSetPreset; the argument order must match the blocking call
            // exactly, since the base class binds the values by position.
            return this.BeginInvoke("ptzSetPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzSetPreset(System.IAsyncResult asyncResult) {
            // Waits for completion and rethrows any fault; there is no value to return.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzSetPresetAsync(string sessionId, ServerViqID cameraId, int preset) {
            // Overload that supplies a null userState.
            this.ptzSetPresetAsync(sessionId, cameraId, preset, null);
        }
        
        /// <remarks/>
        public void ptzSetPresetAsync(string sessionId, ServerViqID cameraId, int preset, object userState) {
            // Lazily caches the completion delegate for ptzSetPreset.
            if ((this.ptzSetPresetOperationCompleted == null)) {
                this.ptzSetPresetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzSetPresetOperationCompleted);
            }
            // Sends sessionId, cameraId and the int preset, then returns; the result is reported
            // only through OnptzSetPresetOperationCompleted.
            this.InvokeAsync("ptzSetPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, this.ptzSetPresetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the ptzSetPreset outcome to the Completed handler, if one is subscribed.
        /// </summary>
        private void OnptzSetPresetOperationCompleted(object arg) {
            if ((this.ptzSetPresetCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results are not passed on because the operation is void; only the error,
                // cancellation flag and user state reach the handler.
                this.ptzSetPresetCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzUpdatePreset(string sessionId, ServerViqID cameraId, ServerPtzPreset preset) {
            // Sends the complete ServerPtzPreset object, which the SOAP encoding serializes member
            // by member. No null check is made on preset before sending.
            this.Invoke("ptzUpdatePreset", new object[] {
                        sessionId,
                        cameraId,
                        preset});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzUpdatePreset(string sessionId, ServerViqID cameraId, ServerPtzPreset preset, System.AsyncCallback callback, object asyncState) {
            // Begins ptzUpdatePreset with the preset object as the third positional argument.
            return this.BeginInvoke("ptzUpdatePreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzUpdatePreset(System.IAsyncResult asyncResult) {
            // Blocks until the update finishes and rethrows any SOAP fault or transport error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzUpdatePresetAsync(string sessionId, ServerViqID cameraId, ServerPtzPreset preset) {
            // Forwards with a null userState.
            this.ptzUpdatePresetAsync(sessionId, cameraId, preset, null);
        }
        
        /// <remarks/>
        public void ptzUpdatePresetAsync(string sessionId, ServerViqID cameraId, ServerPtzPreset preset, object userState) {
            // The completion delegate for updates is built once and reused.
            if ((this.ptzUpdatePresetOperationCompleted == null)) {
                this.ptzUpdatePresetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzUpdatePresetOperationCompleted);
            }
            // Starts the update and returns at once; the completion is posted later to
            // OnptzUpdatePresetOperationCompleted.
            this.InvokeAsync("ptzUpdatePreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, this.ptzUpdatePresetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of an async preset update.
        /// </summary>
        private void OnptzUpdatePresetOperationCompleted(object arg) {
            if ((this.ptzUpdatePresetCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Reports the update outcome without a result payload, since the operation returns
                // nothing.
                this.ptzUpdatePresetCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzClearPreset(string sessionId, ServerViqID cameraId, int preset) {
            // Sends the int preset to clear. Nothing is returned, so a failure shows up only as an
            // exception from Invoke.
            this.Invoke("ptzClearPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzClearPreset(string sessionId, ServerViqID cameraId, int preset, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of ptzClearPreset; pair it with EndptzClearPreset.
            return this.BeginInvoke("ptzClearPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzClearPreset(System.IAsyncResult asyncResult) {
            // Completes the clear request, rethrowing any error raised while it ran.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzClearPresetAsync(string sessionId, ServerViqID cameraId, int preset) {
            // Convenience overload with userState left null.
            this.ptzClearPresetAsync(sessionId, cameraId, preset, null);
        }
        
        /// <remarks/>
        public void ptzClearPresetAsync(string sessionId, ServerViqID cameraId, int preset, object userState) {
            // First use creates the cached callback for clear requests.
            if ((this.ptzClearPresetOperationCompleted == null)) {
                this.ptzClearPresetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzClearPresetOperationCompleted);
            }
            // Queues the clear request; its success or failure is reported only through the
            // completion event.
            this.InvokeAsync("ptzClearPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, this.ptzClearPresetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the clear-preset completion event when a handler is attached.
        /// </summary>
        private void OnptzClearPresetOperationCompleted(object arg) {
            if ((this.ptzClearPresetCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies Error, Cancelled and UserState into a plain AsyncCompletedEventArgs.
                this.ptzClearPresetCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzGoToPreset(string sessionId, ServerViqID cameraId, int preset) {
            // Sends the int preset to move to and waits only for the reply to the request; this
            // method returns once that SOAP reply arrives.
            this.Invoke("ptzGoToPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzGoToPreset(string sessionId, ServerViqID cameraId, int preset, System.AsyncCallback callback, object asyncState) {
            // Begins ptzGoToPreset without blocking, using the same argument order as the blocking
            // call.
            return this.BeginInvoke("ptzGoToPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzGoToPreset(System.IAsyncResult asyncResult) {
            // Ends the asynchronous ptzGoToPreset call, blocking if it is still running.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzGoToPresetAsync(string sessionId, ServerViqID cameraId, int preset) {
            // Passes a null userState to the full overload.
            this.ptzGoToPresetAsync(sessionId, cameraId, preset, null);
        }
        
        /// <remarks/>
        public void ptzGoToPresetAsync(string sessionId, ServerViqID cameraId, int preset, object userState) {
            // Caches the completion delegate on first use.
            if ((this.ptzGoToPresetOperationCompleted == null)) {
                this.ptzGoToPresetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzGoToPresetOperationCompleted);
            }
            // Returns immediately; the completion is posted to OnptzGoToPresetOperationCompleted.
            this.InvokeAsync("ptzGoToPreset", new object[] {
                        sessionId,
                        cameraId,
                        preset}, this.ptzGoToPresetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the async move-to-preset call.
        /// </summary>
        private void OnptzGoToPresetOperationCompleted(object arg) {
            if ((this.ptzGoToPresetCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Void operation, so only the status fields are forwarded to subscribers.
                this.ptzGoToPresetCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("ptzIsHomeReturn")]
        public bool ptzIsHome(string sessionId, ServerViqID cameraId) {
            // The boolean answer is at index 0 of the returned array, read from the
            // ptzIsHomeReturn element.
            object[] results = this.Invoke("ptzIsHome", new object[] {
                        sessionId,
                        cameraId});
            // This is an unboxing cast: results[0] must hold a boxed bool, and a null there throws
            // NullReferenceException instead of yielding false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzIsHome(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Starts the ptzIsHome query; the answer is collected by EndptzIsHome.
            return this.BeginInvoke("ptzIsHome", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndptzIsHome(System.IAsyncResult asyncResult) {
            // Waits for the query, rethrows any failure and then reads slot 0 exactly as the
            // blocking form does.
            object[] results = this.EndInvoke(asyncResult);
            // Same unboxing rule as the blocking form.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void ptzIsHomeAsync(string sessionId, ServerViqID cameraId) {
            // Overload that leaves userState null.
            this.ptzIsHomeAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void ptzIsHomeAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Builds the cached completion delegate for ptzIsHome on first use.
            if ((this.ptzIsHomeOperationCompleted == null)) {
                this.ptzIsHomeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzIsHomeOperationCompleted);
            }
            // Sends the query and returns; the boolean arrives only in the completion event.
            this.InvokeAsync("ptzIsHome", new object[] {
                        sessionId,
                        cameraId}, this.ptzIsHomeOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs after the async ptzIsHome call ends.
        /// </summary>
        private void OnptzIsHomeOperationCompleted(object arg) {
            if ((this.ptzIsHomeCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes invokeArgs.Results into ptzIsHomeCompletedEventArgs so the boolean answer
                // goes to the handler together with the status fields.
                this.ptzIsHomeCompletedField(this, new ptzIsHomeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzSetIrisOpen(string sessionId, ServerViqID cameraId, bool open) {
            // open is sent as a bool in third position; the reply carries no value.
            this.Invoke("ptzSetIrisOpen", new object[] {
                        sessionId,
                        cameraId,
                        open});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzSetIrisOpen(string sessionId, ServerViqID cameraId, bool open, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of ptzSetIrisOpen with the same positional arguments as the
            // blocking call.
            return this.BeginInvoke("ptzSetIrisOpen", new object[] {
                        sessionId,
                        cameraId,
                        open}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzSetIrisOpen(System.IAsyncResult asyncResult) {
            // Completes ptzSetIrisOpen and rethrows any error from the call.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzSetIrisOpenAsync(string sessionId, ServerViqID cameraId, bool open) {
            // Convenience overload with a null userState.
            this.ptzSetIrisOpenAsync(sessionId, cameraId, open, null);
        }
        
        /// <remarks/>
        public void ptzSetIrisOpenAsync(string sessionId, ServerViqID cameraId, bool open, object userState) {
            // The completion delegate is created once and then reused.
            if ((this.ptzSetIrisOpenOperationCompleted == null)) {
                this.ptzSetIrisOpenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzSetIrisOpenOperationCompleted);
            }
            // Queues the request and returns; the outcome arrives through
            // OnptzSetIrisOpenOperationCompleted.
            this.InvokeAsync("ptzSetIrisOpen", new object[] {
                        sessionId,
                        cameraId,
                        open}, this.ptzSetIrisOpenOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion of ptzSetIrisOpen.
        /// </summary>
        private void OnptzSetIrisOpenOperationCompleted(object arg) {
            if ((this.ptzSetIrisOpenCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Only Error, Cancelled and UserState are forwarded; nothing is returned.
                this.ptzSetIrisOpenCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzReset(string sessionId, ServerViqID cameraId) {
            // Blocking ptzReset with only the session and camera identifiers; the call returns
            // when the SOAP reply arrives.
            this.Invoke("ptzReset", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginptzReset(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Begins ptzReset; the result must be paired with EndptzReset.
            return this.BeginInvoke("ptzReset", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndptzReset(System.IAsyncResult asyncResult) {
            // Waits for ptzReset to finish and rethrows any fault.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void ptzResetAsync(string sessionId, ServerViqID cameraId) {
            // Forwards with a null userState.
            this.ptzResetAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void ptzResetAsync(string sessionId, ServerViqID cameraId, object userState) {
            // Lazily creates the cached callback for reset requests.
            if ((this.ptzResetOperationCompleted == null)) {
                this.ptzResetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzResetOperationCompleted);
            }
            // Starts the reset and returns without waiting.
            this.InvokeAsync("ptzReset", new object[] {
                        sessionId,
                        cameraId}, this.ptzResetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles the async reset completion on the captured context.
        /// </summary>
        private void OnptzResetOperationCompleted(object arg) {
            if ((this.ptzResetCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the reset outcome in AsyncCompletedEventArgs for subscribers.
                this.ptzResetCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void pauseAnalytics(string sessionId, ServerViqID cameraId, bool pause) {
            // pause is sent as a bool in third position, so one operation serves both directions
            // depending on its value.
            this.Invoke("pauseAnalytics", new object[] {
                        sessionId,
                        cameraId,
                        pause});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginpauseAnalytics(string sessionId, ServerViqID cameraId, bool pause, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of pauseAnalytics; the bool keeps its third position.
            return this.BeginInvoke("pauseAnalytics", new object[] {
                        sessionId,
                        cameraId,
                        pause}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndpauseAnalytics(System.IAsyncResult asyncResult) {
            // Completes pauseAnalytics, blocking if needed, and rethrows any failure.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void pauseAnalyticsAsync(string sessionId, ServerViqID cameraId, bool pause) {
            // Overload with a null userState.
            this.pauseAnalyticsAsync(sessionId, cameraId, pause, null);
        }
        
        /// <remarks/>
        public void pauseAnalyticsAsync(string sessionId, ServerViqID cameraId, bool pause, object userState) {
            // Builds the completion delegate for pauseAnalytics on first use only.
            if ((this.pauseAnalyticsOperationCompleted == null)) {
                this.pauseAnalyticsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpauseAnalyticsOperationCompleted);
            }
            // Returns immediately; the outcome arrives through OnpauseAnalyticsOperationCompleted.
            this.InvokeAsync("pauseAnalytics", new object[] {
                        sessionId,
                        cameraId,
                        pause}, this.pauseAnalyticsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the async pauseAnalytics call.
        /// </summary>
        private void OnpauseAnalyticsOperationCompleted(object arg) {
            if ((this.pauseAnalyticsCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Void result, so the handler receives only the status and its own UserState.
                this.pauseAnalyticsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void learnAndOptimizeAnalytics(string sessionId, ServerViqID cameraId) {
            // Sends only sessionId and cameraId and discards the empty result array.
            this.Invoke("learnAndOptimizeAnalytics", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginlearnAndOptimizeAnalytics(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            // Begins learnAndOptimizeAnalytics without blocking.
            return this.BeginInvoke("learnAndOptimizeAnalytics", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndlearnAndOptimizeAnalytics(System.IAsyncResult asyncResult) {
            // Ends the call and rethrows any SOAP fault or transport error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void learnAndOptimizeAnalyticsAsync(string sessionId, ServerViqID cameraId) {
            // Passes a null userState on to the full overload.
            this.learnAndOptimizeAnalyticsAsync(sessionId, cameraId, null);
        }
        
        /// <remarks/>
        public void learnAndOptimizeAnalyticsAsync(string sessionId, ServerViqID cameraId, object userState) {
            // The callback is created the first time and reused for every later call.
            if ((this.learnAndOptimizeAnalyticsOperationCompleted == null)) {
                this.learnAndOptimizeAnalyticsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlearnAndOptimizeAnalyticsOperationCompleted);
            }
            // Queues the request; completion is reported through
            // OnlearnAndOptimizeAnalyticsOperationCompleted.
            this.InvokeAsync("learnAndOptimizeAnalytics", new object[] {
                        sessionId,
                        cameraId}, this.learnAndOptimizeAnalyticsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the async learnAndOptimizeAnalytics call ends.
        /// </summary>
        private void OnlearnAndOptimizeAnalyticsOperationCompleted(object arg) {
            if ((this.learnAndOptimizeAnalyticsCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards Error, Cancelled and UserState; there is no result to pass on.
                this.learnAndOptimizeAnalyticsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getArchiverStatusReturn")]
        public ArchiverStatus getArchiverStatus(string sessionId) {
            // The only operation here whose argument array holds just sessionId, with no camera
            // identifier, so the status is not tied to one camera.
            object[] results = this.Invoke("getArchiverStatus", new object[] {
                        sessionId});
            // Reference cast of the value read from getArchiverStatusReturn; a null in slot 0
            // gives a null ArchiverStatus rather than an exception.
            return ((ArchiverStatus)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetArchiverStatus(string sessionId, System.AsyncCallback callback, object asyncState) {
            // Begins the status query with a one-element argument array.
            return this.BeginInvoke("getArchiverStatus", new object[] {
                        sessionId}, callback, asyncState);
        }
        
        /// <remarks/>
        public ArchiverStatus EndgetArchiverStatus(System.IAsyncResult asyncResult) {
            // Waits for the query and rethrows any failure before reading slot 0.
            object[] results = this.EndInvoke(asyncResult);
            // Same cast as the blocking form, so the result may be null.
            return ((ArchiverStatus)(results[0]));
        }
        
        /// <remarks/>
        public void getArchiverStatusAsync(string sessionId) {
            // Overload with a null userState.
            this.getArchiverStatusAsync(sessionId, null);
        }
        
        /// <remarks/>
        public void getArchiverStatusAsync(string sessionId, object userState) {
            // Creates the cached completion delegate for the status query on first use.
            if ((this.getArchiverStatusOperationCompleted == null)) {
                this.getArchiverStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetArchiverStatusOperationCompleted);
            }
            // Sends the query and returns; the status arrives only in the completion event.
            this.InvokeAsync("getArchiverStatus", new object[] {
                        sessionId}, this.getArchiverStatusOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for the async status query.
        /// </summary>
        private void OngetArchiverStatusOperationCompleted(object arg) {
            if ((this.getArchiverStatusCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the raw Results array to getArchiverStatusCompletedEventArgs so the
                // handler receives the returned status along with Error, Cancelled and UserState.
                this.getArchiverStatusCompletedField(this, new getArchiverStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setArchiverConfiguration(string sessionId, ArchiverConfiguration archiverConfiguration) {
            // Sends the whole ArchiverConfiguration object as the second positional argument; no
            // null check is made before sending.
            this.Invoke("setArchiverConfiguration", new object[] {
                        sessionId,
                        archiverConfiguration});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsetArchiverConfiguration(string sessionId, ArchiverConfiguration archiverConfiguration, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of setArchiverConfiguration, with the same two arguments in the
            // same order.
            return this.BeginInvoke("setArchiverConfiguration", new object[] {
                        sessionId,
                        archiverConfiguration}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsetArchiverConfiguration(System.IAsyncResult asyncResult) {
            // Completes the configuration update and rethrows any error from the call.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void setArchiverConfigurationAsync(string sessionId, ArchiverConfiguration archiverConfiguration) {
            // Forwards with a null userState.
            this.setArchiverConfigurationAsync(sessionId, archiverConfiguration, null);
        }
        
        /// <remarks/>
        public void setArchiverConfigurationAsync(string sessionId, ArchiverConfiguration archiverConfiguration, object userState) {
            // The completion delegate is built on the first async configuration call.
            if ((this.setArchiverConfigurationOperationCompleted == null)) {
                this.setArchiverConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetArchiverConfigurationOperationCompleted);
            }
            // Queues the update and returns; the outcome arrives through
            // OnsetArchiverConfigurationOperationCompleted.
            this.InvokeAsync("setArchiverConfiguration", new object[] {
                        sessionId,
                        archiverConfiguration}, this.setArchiverConfigurationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion of the configuration update.
        /// </summary>
        private void OnsetArchiverConfigurationOperationCompleted(object arg) {
            if ((this.setArchiverConfigurationCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Only status fields reach the handler, since the operation returns nothing.
                this.setArchiverConfigurationCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setArchiverCameraConfiguration(string sessionId, ArchiverCameraConfiguration archiverCameraConfiguration) {
            // Sends an ArchiverCameraConfiguration rather than a bare cameraId, so the
            // configuration object itself must carry whatever identifies the camera.
            this.Invoke("setArchiverCameraConfiguration", new object[] {
                        sessionId,
                        archiverCameraConfiguration});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsetArchiverCameraConfiguration(string sessionId, ArchiverCameraConfiguration archiverCameraConfiguration, System.AsyncCallback callback, object asyncState) {
            // Begins setArchiverCameraConfiguration without blocking; pair it with
            // EndsetArchiverCameraConfiguration.
            return this.BeginInvoke("setArchiverCameraConfiguration", new object[] {
                        sessionId,
                        archiverCameraConfiguration}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsetArchiverCameraConfiguration(System.IAsyncResult asyncResult) {
            // Waits for completion and rethrows any fault from the call.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void setArchiverCameraConfigurationAsync(string sessionId, ArchiverCameraConfiguration archiverCameraConfiguration) {
            // Overload that leaves userState null.
            this.setArchiverCameraConfigurationAsync(sessionId, archiverCameraConfiguration, null);
        }
        
        /// <remarks/>
        public void setArchiverCameraConfigurationAsync(string sessionId, ArchiverCameraConfiguration archiverCameraConfiguration, object userState) {
            // As with the other operations, the callback is created once and then reused.
            if ((this.setArchiverCameraConfigurationOperationCompleted == null)) {
                this.setArchiverCameraConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetArchiverCameraConfigurationOperationCompleted);
            }
            // Returns at once; the cached OnsetArchiverCameraConfigurationOperationCompleted
            // delegate receives the outcome once the reply arrives.
            this.InvokeAsync("setArchiverCameraConfiguration", new object[] {
                        sessionId,
                        archiverCameraConfiguration}, this.setArchiverCameraConfigurationOperationCompleted, userState);
        }
    }
}

#pragma warning restore 1591
