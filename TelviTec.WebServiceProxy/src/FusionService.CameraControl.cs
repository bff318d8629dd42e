namespace TelviTec.WebServiceProxy
{
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Each server operation here comes in three forms: a blocking call, a Begin/End pair, and
        /// an event-based Async pair. The completion delegate is created on first use and reused
        /// for every later call of this operation. InvokeAsync captures the caller's
        /// synchronization context, so the completed event is raised there, on the UI thread when
        /// started from one. userState is handed back as the event's UserState.
        /// </summary>
        public void restoreCameraImagerSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.restoreCameraImagerSettingsOperationCompleted == null)) {
                this.restoreCameraImagerSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrestoreCameraImagerSettingsOperationCompleted);
            }
            // The name string must equal the name of this class's attributed method for the
            // operation, because the method is looked up by that name.
            this.InvokeAsync("restoreCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId}, this.restoreCameraImagerSettingsOperationCompleted, userState);
        }

        /// <summary>
        /// arg is always the InvokeCompletedEventArgs that InvokeAsync passes, so the cast holds.
        /// With no handler attached, the outcome is dropped without notice, an error included.
        /// Operations with no return value raise plain AsyncCompletedEventArgs because there is no
        /// result to carry.
        /// </summary>
        private void OnrestoreCameraImagerSettingsOperationCompleted(object arg) {
            if ((this.restoreCameraImagerSettingsCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.restoreCameraImagerSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// RPC style: the request element goes out in the request namespace and the reply is read
        /// in the response namespace. The parameter names become the element names on the wire, so
        /// renaming a parameter or changing either namespace changes what the server receives. The
        /// SOAPAction is empty.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void saveCameraImagerSettings(string sessionId, ServerViqID cameraId) {
            // Blocks until the reply arrives, and a server fault comes out as a SoapException.
            // Values are matched to parameters by position, so the array must follow the parameter
            // order.
            this.Invoke("saveCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <summary>
        /// The returned IAsyncResult has to go to EndsaveCameraImagerSettings. Faults of the call
        /// surface from End, not from here.
        /// </summary>
        public System.IAsyncResult BeginsaveCameraImagerSettings(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <summary>
        /// Call once for each Begin; this waits for completion if needed and rethrows any error of
        /// the call.
        /// </summary>
        public void EndsaveCameraImagerSettings(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Same as the overload below with a null userState.
        /// </summary>
        public void saveCameraImagerSettingsAsync(string sessionId, ServerViqID cameraId) {
            this.saveCameraImagerSettingsAsync(sessionId, cameraId, null);
        }
        
        public void saveCameraImagerSettingsAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.saveCameraImagerSettingsOperationCompleted == null)) {
                this.saveCameraImagerSettingsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveCameraImagerSettingsOperationCompleted);
            }
            this.InvokeAsync("saveCameraImagerSettings", new object[] {
                        sessionId,
                        cameraId}, this.saveCameraImagerSettingsOperationCompleted, userState);
        }
        
        private void OnsaveCameraImagerSettingsOperationCompleted(object arg) {
            if ((this.saveCameraImagerSettingsCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveCameraImagerSettingsCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The return element name must match the name the server gives its return value, or the
        /// value is not read into results.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraFirmwareUpgradeURLReturn")]
        public string getCameraFirmwareUpgradeURL(string sessionId, ServerViqID cameraId) {
            object[] results = this.Invoke("getCameraFirmwareUpgradeURL", new object[] {
                        sessionId,
                        cameraId});
            // results[0] is the single return value. A nil reply gives null, which the string cast
            // passes through.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetCameraFirmwareUpgradeURL(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCameraFirmwareUpgradeURL", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        /// <summary>
        /// Same cast as the blocking call; pass only the IAsyncResult from
        /// BegingetCameraFirmwareUpgradeURL.
        /// </summary>
        public string EndgetCameraFirmwareUpgradeURL(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getCameraFirmwareUpgradeURLAsync(string sessionId, ServerViqID cameraId) {
            this.getCameraFirmwareUpgradeURLAsync(sessionId, cameraId, null);
        }
        
        public void getCameraFirmwareUpgradeURLAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getCameraFirmwareUpgradeURLOperationCompleted == null)) {
                this.getCameraFirmwareUpgradeURLOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCameraFirmwareUpgradeURLOperationCompleted);
            }
            this.InvokeAsync("getCameraFirmwareUpgradeURL", new object[] {
                        sessionId,
                        cameraId}, this.getCameraFirmwareUpgradeURLOperationCompleted, userState);
        }
        
        private void OngetCameraFirmwareUpgradeURLOperationCompleted(object arg) {
            if ((this.getCameraFirmwareUpgradeURLCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Unlike the void operations, these typed args carry invokeArgs.Results, so the
                // handler can read the returned string.
                this.getCameraFirmwareUpgradeURLCompletedField(this, new getCameraFirmwareUpgradeURLCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraRebootURLReturn")]
        public string getCameraRebootURL(string sessionId, ServerViqID cameraId) {
            object[] results = this.Invoke("getCameraRebootURL", new object[] {
                        sessionId,
                        cameraId});
            // As with the upgrade URL, a nil reply comes back as null.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetCameraRebootURL(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCameraRebootURL", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public string EndgetCameraRebootURL(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getCameraRebootURLAsync(string sessionId, ServerViqID cameraId) {
            this.getCameraRebootURLAsync(sessionId, cameraId, null);
        }
        
        public void getCameraRebootURLAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getCameraRebootURLOperationCompleted == null)) {
                this.getCameraRebootURLOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCameraRebootURLOperationCompleted);
            }
            this.InvokeAsync("getCameraRebootURL", new object[] {
                        sessionId,
                        cameraId}, this.getCameraRebootURLOperationCompleted, userState);
        }
        
        private void OngetCameraRebootURLOperationCompleted(object arg) {
            if ((this.getCameraRebootURLCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCameraRebootURLCompletedField(this, new getCameraRebootURLCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraFirmwareVersionReturn")]
        public string getCameraFirmwareVersion(string sessionId, ServerViqID cameraId) {
            object[] results = this.Invoke("getCameraFirmwareVersion", new object[] {
                        sessionId,
                        cameraId});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetCameraFirmwareVersion(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCameraFirmwareVersion", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public string EndgetCameraFirmwareVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getCameraFirmwareVersionAsync(string sessionId, ServerViqID cameraId) {
            this.getCameraFirmwareVersionAsync(sessionId, cameraId, null);
        }
        
        public void getCameraFirmwareVersionAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getCameraFirmwareVersionOperationCompleted == null)) {
                this.getCameraFirmwareVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCameraFirmwareVersionOperationCompleted);
            }
            this.InvokeAsync("getCameraFirmwareVersion", new object[] {
                        sessionId,
                        cameraId}, this.getCameraFirmwareVersionOperationCompleted, userState);
        }
        
        private void OngetCameraFirmwareVersionOperationCompleted(object arg) {
            if ((this.getCameraFirmwareVersionCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCameraFirmwareVersionCompletedField(this, new getCameraFirmwareVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void discoverCameras(string sessionId) {
            this.Invoke("discoverCameras", new object[] {
                        sessionId});
        }
        
        public System.IAsyncResult BegindiscoverCameras(string sessionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("discoverCameras", new object[] {
                        sessionId}, callback, asyncState);
        }
        
        public void EnddiscoverCameras(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void discoverCamerasAsync(string sessionId) {
            this.discoverCamerasAsync(sessionId, null);
        }
        
        public void discoverCamerasAsync(string sessionId, object userState) {
            if ((this.discoverCamerasOperationCompleted == null)) {
                this.discoverCamerasOperationCompleted = new System.Threading.SendOrPostCallback(this.OndiscoverCamerasOperationCompleted);
            }
            // The argument array has a single element to match the single parameter.
            this.InvokeAsync("discoverCameras", new object[] {
                        sessionId}, this.discoverCamerasOperationCompleted, userState);
        }
        
        private void OndiscoverCamerasOperationCompleted(object arg) {
            if ((this.discoverCamerasCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Only error and cancellation reach the handler, since there is no result.
                this.discoverCamerasCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setCameraArmedState(string sessionId, ServerViqID cameraId, int armedState) {
            this.Invoke("setCameraArmedState", new object[] {
                        sessionId,
                        cameraId,
                        armedState});
        }
        
        public System.IAsyncResult BeginsetCameraArmedState(string sessionId, ServerViqID cameraId, int armedState, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setCameraArmedState", new object[] {
                        sessionId,
                        cameraId,
                        armedState}, callback, asyncState);
        }
        
        public void EndsetCameraArmedState(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void setCameraArmedStateAsync(string sessionId, ServerViqID cameraId, int armedState) {
            this.setCameraArmedStateAsync(sessionId, cameraId, armedState, null);
        }
        
        public void setCameraArmedStateAsync(string sessionId, ServerViqID cameraId, int armedState, object userState) {
            if ((this.setCameraArmedStateOperationCompleted == null)) {
                this.setCameraArmedStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetCameraArmedStateOperationCompleted);
            }
            this.InvokeAsync("setCameraArmedState", new object[] {
                        sessionId,
                        cameraId,
                        armedState}, this.setCameraArmedStateOperationCompleted, userState);
        }
        
        private void OnsetCameraArmedStateOperationCompleted(object arg) {
            if ((this.setCameraArmedStateCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setCameraArmedStateCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraArmedStateReturn")]
        public int getCameraArmedState(string sessionId, ServerViqID cameraId) {
            object[] results = this.Invoke("getCameraArmedState", new object[] {
                        sessionId,
                        cameraId});
            // The value is unboxed, so the reply must carry an int. A nil there throws
            // NullReferenceException instead of giving 0.
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BegingetCameraArmedState(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCameraArmedState", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public int EndgetCameraArmedState(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            // Same unboxing rule as the blocking getCameraArmedState.
            return ((int)(results[0]));
        }
        
        public void getCameraArmedStateAsync(string sessionId, ServerViqID cameraId) {
            this.getCameraArmedStateAsync(sessionId, cameraId, null);
        }
        
        public void getCameraArmedStateAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.getCameraArmedStateOperationCompleted == null)) {
                this.getCameraArmedStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCameraArmedStateOperationCompleted);
            }
            this.InvokeAsync("getCameraArmedState", new object[] {
                        sessionId,
                        cameraId}, this.getCameraArmedStateOperationCompleted, userState);
        }
        
        private void OngetCameraArmedStateOperationCompleted(object arg) {
            if ((this.getCameraArmedStateCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args carry Results so the handler can read the armed state.
                this.getCameraArmedStateCompletedField(this, new getCameraArmedStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void rebootCamera(string sessionId, ServerViqID cameraId) {
            this.Invoke("rebootCamera", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BeginrebootCamera(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("rebootCamera", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EndrebootCamera(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void rebootCameraAsync(string sessionId, ServerViqID cameraId) {
            this.rebootCameraAsync(sessionId, cameraId, null);
        }
        
        public void rebootCameraAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.rebootCameraOperationCompleted == null)) {
                this.rebootCameraOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrebootCameraOperationCompleted);
            }
            this.InvokeAsync("rebootCamera", new object[] {
                        sessionId,
                        cameraId}, this.rebootCameraOperationCompleted, userState);
        }
        
        private void OnrebootCameraOperationCompleted(object arg) {
            if ((this.rebootCameraCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.rebootCameraCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void eraseCameraStorage(string sessionId, ServerViqID cameraId) {
            this.Invoke("eraseCameraStorage", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BegineraseCameraStorage(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("eraseCameraStorage", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EnderaseCameraStorage(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void eraseCameraStorageAsync(string sessionId, ServerViqID cameraId) {
            this.eraseCameraStorageAsync(sessionId, cameraId, null);
        }
        
        public void eraseCameraStorageAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.eraseCameraStorageOperationCompleted == null)) {
                this.eraseCameraStorageOperationCompleted = new System.Threading.SendOrPostCallback(this.OneraseCameraStorageOperationCompleted);
            }
            this.InvokeAsync("eraseCameraStorage", new object[] {
                        sessionId,
                        cameraId}, this.eraseCameraStorageOperationCompleted, userState);
        }
        
        private void OneraseCameraStorageOperationCompleted(object arg) {
            if ((this.eraseCameraStorageCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.eraseCameraStorageCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setCameraZoom(string sessionId, ServerViqID cameraId, int zoom) {
            this.Invoke("setCameraZoom", new object[] {
                        sessionId,
                        cameraId,
                        zoom});
        }
        
        public System.IAsyncResult BeginsetCameraZoom(string sessionId, ServerViqID cameraId, int zoom, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setCameraZoom", new object[] {
                        sessionId,
                        cameraId,
                        zoom}, callback, asyncState);
        }
        
        public void EndsetCameraZoom(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void setCameraZoomAsync(string sessionId, ServerViqID cameraId, int zoom) {
            this.setCameraZoomAsync(sessionId, cameraId, zoom, null);
        }
        
        public void setCameraZoomAsync(string sessionId, ServerViqID cameraId, int zoom, object userState) {
            if ((this.setCameraZoomOperationCompleted == null)) {
                this.setCameraZoomOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetCameraZoomOperationCompleted);
            }
            this.InvokeAsync("setCameraZoom", new object[] {
                        sessionId,
                        cameraId,
                        zoom}, this.setCameraZoomOperationCompleted, userState);
        }
        
        private void OnsetCameraZoomOperationCompleted(object arg) {
            if ((this.setCameraZoomCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setCameraZoomCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void setCameraFocus(string sessionId, ServerViqID cameraId, int focus) {
            this.Invoke("setCameraFocus", new object[] {
                        sessionId,
                        cameraId,
                        focus});
        }
        
        public System.IAsyncResult BeginsetCameraFocus(string sessionId, ServerViqID cameraId, int focus, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setCameraFocus", new object[] {
                        sessionId,
                        cameraId,
                        focus}, callback, asyncState);
        }
        
        public void EndsetCameraFocus(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void setCameraFocusAsync(string sessionId, ServerViqID cameraId, int focus) {
            this.setCameraFocusAsync(sessionId, cameraId, focus, null);
        }
        
        public void setCameraFocusAsync(string sessionId, ServerViqID cameraId, int focus, object userState) {
            if ((this.setCameraFocusOperationCompleted == null)) {
                this.setCameraFocusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetCameraFocusOperationCompleted);
            }
            this.InvokeAsync("setCameraFocus", new object[] {
                        sessionId,
                        cameraId,
                        focus}, this.setCameraFocusOperationCompleted, userState);
        }
        
        private void OnsetCameraFocusOperationCompleted(object arg) {
            if ((this.setCameraFocusCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setCameraFocusCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void autoFocus(string sessionId, ServerViqID cameraId) {
            this.Invoke("autoFocus", new object[] {
                        sessionId,
                        cameraId});
        }
        
        public System.IAsyncResult BeginautoFocus(string sessionId, ServerViqID cameraId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("autoFocus", new object[] {
                        sessionId,
                        cameraId}, callback, asyncState);
        }
        
        public void EndautoFocus(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void autoFocusAsync(string sessionId, ServerViqID cameraId) {
            this.autoFocusAsync(sessionId, cameraId, null);
        }
        
        public void autoFocusAsync(string sessionId, ServerViqID cameraId, object userState) {
            if ((this.autoFocusOperationCompleted == null)) {
                this.autoFocusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnautoFocusOperationCompleted);
            }
            this.InvokeAsync("autoFocus", new object[] {
                        sessionId,
                        cameraId}, this.autoFocusOperationCompleted, userState);
        }
        
        private void OnautoFocusOperationCompleted(object arg) {
            if ((this.autoFocusCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.autoFocusCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzMove(string sessionId, ServerViqID cameraId, int horzSpeed, int vertSpeed) {
            this.Invoke("ptzMove", new object[] {
                        sessionId,
                        cameraId,
                        horzSpeed,
                        vertSpeed});
        }
        
        public System.IAsyncResult BeginptzMove(string sessionId, ServerViqID cameraId, int horzSpeed, int vertSpeed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ptzMove", new object[] {
                        sessionId,
                        cameraId,
                        horzSpeed,
                        vertSpeed}, callback, asyncState);
        }
        
        public void EndptzMove(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void ptzMoveAsync(string sessionId, ServerViqID cameraId, int horzSpeed, int vertSpeed) {
            this.ptzMoveAsync(sessionId, cameraId, horzSpeed, vertSpeed, null);
        }
        
        public void ptzMoveAsync(string sessionId, ServerViqID cameraId, int horzSpeed, int vertSpeed, object userState) {
            if ((this.ptzMoveOperationCompleted == null)) {
                this.ptzMoveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzMoveOperationCompleted);
            }
            this.InvokeAsync("ptzMove", new object[] {
                        sessionId,
                        cameraId,
                        horzSpeed,
                        vertSpeed}, this.ptzMoveOperationCompleted, userState);
        }
        
        private void OnptzMoveOperationCompleted(object arg) {
            if ((this.ptzMoveCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ptzMoveCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzZoom(string sessionId, ServerViqID cameraId, bool wide) {
            this.Invoke("ptzZoom", new object[] {
                        sessionId,
                        cameraId,
                        wide});
        }
        
        public System.IAsyncResult BeginptzZoom(string sessionId, ServerViqID cameraId, bool wide, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ptzZoom", new object[] {
                        sessionId,
                        cameraId,
                        wide}, callback, asyncState);
        }
        
        public void EndptzZoom(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void ptzZoomAsync(string sessionId, ServerViqID cameraId, bool wide) {
            this.ptzZoomAsync(sessionId, cameraId, wide, null);
        }
        
        public void ptzZoomAsync(string sessionId, ServerViqID cameraId, bool wide, object userState) {
            if ((this.ptzZoomOperationCompleted == null)) {
                this.ptzZoomOperationCompleted = new System.Threading.SendOrPostCallback(this.OnptzZoomOperationCompleted);
            }
            this.InvokeAsync("ptzZoom", new object[] {
                        sessionId,
                        cameraId,
                        wide}, this.ptzZoomOperationCompleted, userState);
        }
        
        private void OnptzZoomOperationCompleted(object arg) {
            if ((this.ptzZoomCompletedField != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ptzZoomCompletedField(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ptzFocus(string sessionId, ServerViqID cameraId, bool near) {
            // near is sent as a SOAP boolean, in the same position that wide takes in ptzZoom.
            this.Invoke("ptzFocus", new object[] {
                        sessionId,
                        cameraId,
                        near});
        }
    }
}
