/*
 * Calls the remote SOAP service synchronously. Each public method packs its arguments, in
 * parameter order, into an object array and passes it with the operation name to the inherited
 * Invoke of SoapHttpClientProtocol. Invoke serializes an RPC-encoded request as the SoapRpcMethod
 * attribute describes, posts it to Url and blocks until the reply is read. It returns the
 * deserialized reply values, and element 0 is the return value that the non-void methods cast.
 * Nearly every operation takes the caller's sessionId first; connect and getServerInfo are the
 * only ones here that do not. A SOAP fault leaves Invoke as SoapException and a transport failure
 * as WebException, and no method here catches either.
 */
namespace TelviTec.WebServiceProxy {
    
    
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// One slot per operation, of the SendOrPostCallback delegate type that InvokeAsync on
        /// SoapHttpClientProtocol takes to report that a call has finished. Being fields, each
        /// starts null until assigned.
        /// </summary>
        private System.Threading.SendOrPostCallback activateManualAlarmOutputOperationCompleted;
        private System.Threading.SendOrPostCallback addCameraGroupOperationCompleted;
        private System.Threading.SendOrPostCallback addNotificationServerOperationCompleted;
        private System.Threading.SendOrPostCallback addRecipientOperationCompleted;
        private System.Threading.SendOrPostCallback addScheduleOperationCompleted;
        private System.Threading.SendOrPostCallback addUserOperationCompleted;
        private System.Threading.SendOrPostCallback autoFocusOperationCompleted;
        private System.Threading.SendOrPostCallback changeUserPasswordOperationCompleted;
        private System.Threading.SendOrPostCallback deactivateManualAlarmOutputOperationCompleted;
        private System.Threading.SendOrPostCallback deleteArchiverCameraConfigurationOperationCompleted;
        private System.Threading.SendOrPostCallback deleteNotificationServerOperationCompleted;
        private System.Threading.SendOrPostCallback deleteRecipientOperationCompleted;
        private System.Threading.SendOrPostCallback deleteScheduleOperationCompleted;
        private System.Threading.SendOrPostCallback deleteUserOperationCompleted;
        private System.Threading.SendOrPostCallback discoverCamerasOperationCompleted;
        private System.Threading.SendOrPostCallback eraseCameraStorageOperationCompleted;
        private System.Threading.SendOrPostCallback getAllCameraIdsOperationCompleted;
        private System.Threading.SendOrPostCallback getAllCameraSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback getAllCameraUsersOperationCompleted;
        private System.Threading.SendOrPostCallback getAllNotificationServersOperationCompleted;
        private System.Threading.SendOrPostCallback getAllRecipientsOperationCompleted;
        private System.Threading.SendOrPostCallback getAllSchedulesOperationCompleted;
        private System.Threading.SendOrPostCallback getAllUserGroupsOperationCompleted;
        private System.Threading.SendOrPostCallback getAllUsersOperationCompleted;
        private System.Threading.SendOrPostCallback getAnalyticsFilterOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiveCameraHistoryOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiveHistoryEntryOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiveHistoryOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiverCameraConfigurationOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiverCameraConfigurationsOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiverConfigurationOperationCompleted;
        private System.Threading.SendOrPostCallback getArchiverStatusOperationCompleted;
        private System.Threading.SendOrPostCallback getCameraArmedStateOperationCompleted;
        private System.Threading.SendOrPostCallback getCameraFirmwareUpgradeURLOperationCompleted;
        private System.Threading.SendOrPostCallback getCameraFirmwareVersionOperationCompleted;
        private System.Threading.SendOrPostCallback getCameraRebootURLOperationCompleted;
        private System.Threading.SendOrPostCallback getCameraSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback getCameraUserGroupsOperationCompleted;
        private System.Threading.SendOrPostCallback getCamerasOperationCompleted;
        private System.Threading.SendOrPostCallback getCurrentCameraUserOperationCompleted;
        private System.Threading.SendOrPostCallback getCurrentCameraUserRightsOperationCompleted;
        private System.Threading.SendOrPostCallback getNotificationServerOperationCompleted;
        private System.Threading.SendOrPostCallback getOldestAvailableVideoTimeOperationCompleted;
        private System.Threading.SendOrPostCallback getRecipientOperationCompleted;
        private System.Threading.SendOrPostCallback getRootCameraGroupOperationCompleted;
        private System.Threading.SendOrPostCallback getScheduleOperationCompleted;
        private System.Threading.SendOrPostCallback getUserGroupOperationCompleted;
        private System.Threading.SendOrPostCallback getUserOperationCompleted;
        private System.Threading.SendOrPostCallback getVideoFilesOperationCompleted;
        private System.Threading.SendOrPostCallback learnAndOptimizeAnalyticsOperationCompleted;
        private System.Threading.SendOrPostCallback logoffOperationCompleted;
        private System.Threading.SendOrPostCallback moveCameraGroupOperationCompleted;
        private System.Threading.SendOrPostCallback moveCameraOperationCompleted;
        private System.Threading.SendOrPostCallback pauseAnalyticsOperationCompleted;
        private System.Threading.SendOrPostCallback ptzClearPresetOperationCompleted;
        private System.Threading.SendOrPostCallback ptzFocusOperationCompleted;
        private System.Threading.SendOrPostCallback ptzGetPresetsOperationCompleted;
        private System.Threading.SendOrPostCallback ptzGoToPresetOperationCompleted;
        private System.Threading.SendOrPostCallback ptzIsHomeOperationCompleted;
        private System.Threading.SendOrPostCallback ptzMoveOperationCompleted;
        private System.Threading.SendOrPostCallback ptzResetOperationCompleted;
        private System.Threading.SendOrPostCallback ptzSetIrisOpenOperationCompleted;
        private System.Threading.SendOrPostCallback ptzSetPresetOperationCompleted;
        private System.Threading.SendOrPostCallback ptzStopOperationCompleted;
        private System.Threading.SendOrPostCallback ptzUpdatePresetOperationCompleted;
        private System.Threading.SendOrPostCallback ptzZoomOperationCompleted;
        private System.Threading.SendOrPostCallback rebootCameraOperationCompleted;
        private System.Threading.SendOrPostCallback reconnectCameraOperationCompleted;
        private System.Threading.SendOrPostCallback releaseStreamOperationCompleted;
        private System.Threading.SendOrPostCallback removeMessageOperationCompleted;
        private System.Threading.SendOrPostCallback resetCalibrationOperationCompleted;
        private System.Threading.SendOrPostCallback restoreCameraImagerSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback restoreCameraSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback restoreFactoryAnalyticsFilterOperationCompleted;
        private System.Threading.SendOrPostCallback restoreFactoryCameraImagerSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback restoreFactoryCameraSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback saveCameraImagerSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback saveCameraSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback sendTestMessageOperationCompleted;
        private System.Threading.SendOrPostCallback setAnalyticsFilterOperationCompleted;
        private System.Threading.SendOrPostCallback setArchiverCameraConfigurationOperationCompleted;
        private System.Threading.SendOrPostCallback setArchiverConfigurationOperationCompleted;
        private System.Threading.SendOrPostCallback setCameraArmedStateOperationCompleted;
        private System.Threading.SendOrPostCallback setCameraFocusOperationCompleted;
        private System.Threading.SendOrPostCallback setCameraSettingsOperationCompleted;
        private System.Threading.SendOrPostCallback setCameraZoomOperationCompleted;
        private System.Threading.SendOrPostCallback startAudioTestToneOperationCompleted;
        private System.Threading.SendOrPostCallback startIncidentSearchOperationCompleted;
        private System.Threading.SendOrPostCallback startVideoSearchOperationCompleted;
        private System.Threading.SendOrPostCallback stopAudioTestToneOperationCompleted;
        private System.Threading.SendOrPostCallback stopSearchOperationCompleted;
        private System.Threading.SendOrPostCallback testNotificationServerOperationCompleted;
        private System.Threading.SendOrPostCallback updateCameraGroupOperationCompleted;
        private System.Threading.SendOrPostCallback updateNotificationServerOperationCompleted;
        private System.Threading.SendOrPostCallback updateRecipientOperationCompleted;
        private System.Threading.SendOrPostCallback updateScheduleOperationCompleted;
        private System.Threading.SendOrPostCallback updateStreamOperationCompleted;
        private System.Threading.SendOrPostCallback updateUserGroupOperationCompleted;
        private System.Threading.SendOrPostCallback updateUserOperationCompleted;
        
        /// <summary>
        /// Delegate fields, one per operation, each typed by that operation's CompletedEventHandler
        /// and meant to hold subscribers to its completion notice. Like the callback slots above,
        /// each is null until something assigns it.
        /// </summary>
        private addCameraGroupCompletedEventHandler addCameraGroupCompletedField;
        private moveCameraCompletedEventHandler moveCameraCompletedField;
        private moveCameraGroupCompletedEventHandler moveCameraGroupCompletedField;
        private updateCameraGroupCompletedEventHandler updateCameraGroupCompletedField;
        private getArchiverConfigurationCompletedEventHandler getArchiverConfigurationCompletedField;
        private getArchiverCameraConfigurationsCompletedEventHandler getArchiverCameraConfigurationsCompletedField;
        private getArchiverCameraConfigurationCompletedEventHandler getArchiverCameraConfigurationCompletedField;
        private deleteArchiverCameraConfigurationCompletedEventHandler deleteArchiverCameraConfigurationCompletedField;
        private getCamerasCompletedEventHandler getCamerasCompletedField;
        private logoffCompletedEventHandler logoffCompletedField;
        private removeMessageCompletedEventHandler removeMessageCompletedField;
        private reconnectCameraCompletedEventHandler reconnectCameraCompletedField;
        private getAllCameraIdsCompletedEventHandler getAllCameraIdsCompletedField;
        private acknowledgeIncidentCompletedEventHandler acknowledgeIncidentCompletedField;
        private acknowledgeIncidentsCompletedEventHandler acknowledgeIncidentsCompletedField;
        private importCameraCompletedEventHandler importCameraCompletedField;
        private addCameraCompletedEventHandler addCameraCompletedField;
        private updateCameraConnectionCompletedEventHandler updateCameraConnectionCompletedField;
        private addLoiCompletedEventHandler addLoiCompletedField;
        private addRoiCompletedEventHandler addRoiCompletedField;
        private addRuleCompletedEventHandler addRuleCompletedField;
        private sendNotificationCompletedEventHandler sendNotificationCompletedField;
        private deleteLoiCompletedEventHandler deleteLoiCompletedField;
        private deleteRoiCompletedEventHandler deleteRoiCompletedField;
        private deleteRuleCompletedEventHandler deleteRuleCompletedField;
        private getActiveCameraIncidentsCompletedEventHandler getActiveCameraIncidentsCompletedField;
        private getActiveIncidentsCompletedEventHandler getActiveIncidentsCompletedField;
        private getAllRulesCompletedEventHandler getAllRulesCompletedField;
        private deleteUserCompletedEventHandler deleteUserCompletedField;
        private getAllUserGroupsCompletedEventHandler getAllUserGroupsCompletedField;
        private getCameraUserGroupsCompletedEventHandler getCameraUserGroupsCompletedField;
        private getUserGroupCompletedEventHandler getUserGroupCompletedField;
        private updateUserGroupCompletedEventHandler updateUserGroupCompletedField;
        private getAllCameraSettingsCompletedEventHandler getAllCameraSettingsCompletedField;
        private getCameraSettingsCompletedEventHandler getCameraSettingsCompletedField;
        private setCameraSettingsCompletedEventHandler setCameraSettingsCompletedField;
        private restoreFactoryCameraSettingsCompletedEventHandler restoreFactoryCameraSettingsCompletedField;
        private restoreCameraSettingsCompletedEventHandler restoreCameraSettingsCompletedField;
        private saveCameraSettingsCompletedEventHandler saveCameraSettingsCompletedField;
        private restoreFactoryCameraImagerSettingsCompletedEventHandler restoreFactoryCameraImagerSettingsCompletedField;
        private restoreCameraImagerSettingsCompletedEventHandler restoreCameraImagerSettingsCompletedField;
        private saveCameraImagerSettingsCompletedEventHandler saveCameraImagerSettingsCompletedField;
        private getCameraFirmwareUpgradeURLCompletedEventHandler getCameraFirmwareUpgradeURLCompletedField;
        private getCameraRebootURLCompletedEventHandler getCameraRebootURLCompletedField;
        private getCameraFirmwareVersionCompletedEventHandler getCameraFirmwareVersionCompletedField;
        private discoverCamerasCompletedEventHandler discoverCamerasCompletedField;
        private setCameraArmedStateCompletedEventHandler setCameraArmedStateCompletedField;
        private getCameraArmedStateCompletedEventHandler getCameraArmedStateCompletedField;
        private rebootCameraCompletedEventHandler rebootCameraCompletedField;
        private eraseCameraStorageCompletedEventHandler eraseCameraStorageCompletedField;
        private setCameraZoomCompletedEventHandler setCameraZoomCompletedField;
        private setCameraFocusCompletedEventHandler setCameraFocusCompletedField;
        private autoFocusCompletedEventHandler autoFocusCompletedField;
        private ptzMoveCompletedEventHandler ptzMoveCompletedField;
        private ptzZoomCompletedEventHandler ptzZoomCompletedField;
        private ptzFocusCompletedEventHandler ptzFocusCompletedField;
        private ptzStopCompletedEventHandler ptzStopCompletedField;
        private ptzGetPresetsCompletedEventHandler ptzGetPresetsCompletedField;
        private ptzSetPresetCompletedEventHandler ptzSetPresetCompletedField;
        private ptzUpdatePresetCompletedEventHandler ptzUpdatePresetCompletedField;
        private ptzClearPresetCompletedEventHandler ptzClearPresetCompletedField;
        private ptzGoToPresetCompletedEventHandler ptzGoToPresetCompletedField;
        private ptzIsHomeCompletedEventHandler ptzIsHomeCompletedField;
        private ptzSetIrisOpenCompletedEventHandler ptzSetIrisOpenCompletedField;
        private ptzResetCompletedEventHandler ptzResetCompletedField;
        private pauseAnalyticsCompletedEventHandler pauseAnalyticsCompletedField;
        private learnAndOptimizeAnalyticsCompletedEventHandler learnAndOptimizeAnalyticsCompletedField;
        private getArchiverStatusCompletedEventHandler getArchiverStatusCompletedField;
        private setArchiverConfigurationCompletedEventHandler setArchiverConfigurationCompletedField;
        private setArchiverCameraConfigurationCompletedEventHandler setArchiverCameraConfigurationCompletedField;
        private getArchiveHistoryCompletedEventHandler getArchiveHistoryCompletedField;
        private getArchiveCameraHistoryCompletedEventHandler getArchiveCameraHistoryCompletedField;
        private getArchiveHistoryEntryCompletedEventHandler getArchiveHistoryEntryCompletedField;
        private getOldestAvailableVideoTimeCompletedEventHandler getOldestAvailableVideoTimeCompletedField;
        private getVideoFilesCompletedEventHandler getVideoFilesCompletedField;
        private activateManualAlarmOutputCompletedEventHandler activateManualAlarmOutputCompletedField;
        private deactivateManualAlarmOutputCompletedEventHandler deactivateManualAlarmOutputCompletedField;
        private startAudioTestToneCompletedEventHandler startAudioTestToneCompletedField;
        private stopAudioTestToneCompletedEventHandler stopAudioTestToneCompletedField;
        private getAnalyticsFilterCompletedEventHandler getAnalyticsFilterCompletedField;
        private setAnalyticsFilterCompletedEventHandler setAnalyticsFilterCompletedField;
        
        /// <remarks/>
        public FusionService() {
            // Sets the endpoint every Invoke posts to, a service on the local machine at port
            // 8080. Each request reads Url when it is sent, so code that talks to another server
            // assigns Url after construction and before the first call.
            this.Url = "http://127.0.0.1:8080/services/FusionLiteService";
        }
        
        /// <remarks/>
        public event updateStreamCompletedEventHandler updateStreamCompleted;
        
        /// <remarks/>
        public event getCameraGroupsCompletedEventHandler getCameraGroupsCompleted;
        
        /// <remarks/>
        public event getRootCameraGroupCompletedEventHandler getRootCameraGroupCompleted;
        
        /// <remarks/>
        public event resetCalibrationCompletedEventHandler resetCalibrationCompleted;
        
        /// <remarks/>
        public event restoreFactoryAnalyticsFilterCompletedEventHandler restoreFactoryAnalyticsFilterCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void acknowledgeIncident(string sessionId, ServerViqID incidentId, string text, bool isFalseAlarm) {
            // The array order must follow the parameter order, because Invoke writes the values as
            // the RPC parts sessionId, incidentId, text and isFalseAlarm, named after the C#
            // parameters. Renaming a parameter therefore renames its element on the wire. The
            // reply carries no value, so Invoke's result is ignored.
            this.Invoke("acknowledgeIncident", new object[] {
                        sessionId,
                        incidentId,
                        text,
                        isFalseAlarm});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void acknowledgeIncidents(string sessionId, ServerViqID[] incidentIds, string text, bool isFalseAlarm) {
            // Same four parts as acknowledgeIncident, but the ids go as one SOAP-encoded array, so
            // a single request covers every incident in it. An empty array still costs a full
            // round trip.
            this.Invoke("acknowledgeIncidents", new object[] {
                        sessionId,
                        incidentIds,
                        text,
                        isFalseAlarm});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLoiReturn")]
        public ServerViqID addLoi(string sessionId, ServerViqID cameraId, ServerLoiData data) {
            // Invoke finds this operation's SOAP metadata by the string name, which has to match
            // this method's own name. It blocks until the reply arrives and returns the reply
            // values in an object array.
            object[] results = this.Invoke("addLoi", new object[] {
                        sessionId,
                        cameraId,
                        data});
            // Element 0 is the value the return attribute names addLoiReturn. The cast throws
            // InvalidCastException if the reply deserializes to some other type.
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addRoiReturn")]
        public ServerViqID addRoi(string sessionId, ServerViqID cameraId, ServerRoiData data) {
            // Mirrors addLoi with a ServerRoiData in the data part. The cameraId and data values
            // travel under those exact part names.
            object[] results = this.Invoke("addRoi", new object[] {
                        sessionId,
                        cameraId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addRuleReturn")]
        public ServerViqID addRule(string sessionId, ServerViqID cameraId, ServerRuleData data) {
            // Mirrors addLoi with a ServerRuleData. The ServerViqID returned is whatever the reply
            // holds in addRuleReturn; this method does not check it.
            object[] results = this.Invoke("addRule", new object[] {
                        sessionId,
                        cameraId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void calibrateIris(string sessionId, ServerViqID cameraId) {
            // A two-part request with no reply value. Like every void method here, it still waits
            // for the reply to arrive before returning, and a fault in that reply is thrown as
            // SoapException.
            this.Invoke("calibrateIris", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void closeUserConnection(string sessionId, ServerViqID cameraId, string cameraSessionId) {
            // Carries two session strings: the caller's own sessionId first, then cameraSessionId
            // as a separate part, with the ServerViqID cameraId between them.
            this.Invoke("closeUserConnection", new object[] {
                        sessionId,
                        cameraId,
                        cameraSessionId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("connectReturn")]
        public ServerSessionInfo connect(ServerClientCharacteristics clientInfo) {
            // One of the two operations in this class that need no sessionId; only the
            // ServerClientCharacteristics is sent, as the single part clientInfo.
            object[] results = this.Invoke("connect", new object[] {
                        clientInfo});
            // The operation has no out parameters, so the results array holds only the return
            // value, which is cast to ServerSessionInfo.
            return ((ServerSessionInfo)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteCamera(string sessionId, ServerViqID cameraId) {
            // Sends the camera id under the part name cameraId. Nothing comes back, so success
            // shows only as the absence of an exception.
            this.Invoke("deleteCamera", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteCameraGroup(string sessionId, ServerViqID cameraGroupId) {
            // Blocks the calling thread for the whole round trip, up to the proxy's Timeout.
            // Calling this, or any method here, on a UI thread freezes that thread until the reply
            // or the timeout.
            this.Invoke("deleteCameraGroup", new object[] {
                        sessionId,
                        cameraGroupId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteLoi(string sessionId, ServerViqID loiId) {
            // Sends the line id under the part name loiId and reads no reply value.
            this.Invoke("deleteLoi", new object[] {
                        sessionId,
                        loiId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deletePrivacyMask(string sessionId, ServerViqID roiId) {
            // The id goes out under the part name roiId because that is the parameter's name.
            // Changing the parameter name would change the element the server receives.
            this.Invoke("deletePrivacyMask", new object[] {
                        sessionId,
                        roiId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteRoi(string sessionId, ServerViqID roiId) {
            // Same part layout as deletePrivacyMask; the two requests differ only in the operation
            // name passed to Invoke.
            this.Invoke("deleteRoi", new object[] {
                        sessionId,
                        roiId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void deleteRule(string sessionId, ServerViqID ruleId) {
            // Sends ruleId as the second part and reads no reply value.
            this.Invoke("deleteRule", new object[] {
                        sessionId,
                        ruleId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void forceLoginCamera(string sessionId, ServerViqID cameraId, byte[] loginName, byte[] password) {
            // loginName and password are byte arrays, which SOAP encoding writes as base64 text.
            // The bytes are sent exactly as given, so the caller chooses their character encoding.
            this.Invoke("forceLoginCamera", new object[] {
                        sessionId,
                        cameraId,
                        loginName,
                        password});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getActiveCameraIncidentsReturn")]
        public ServerIncident[] getActiveCameraIncidents(string sessionId, ServerViqID cameraId) {
            // Sends sessionId and cameraId and reads one array back.
            object[] results = this.Invoke("getActiveCameraIncidents", new object[] {
                        sessionId,
                        cameraId});
            // An array reference passes through the cast unchanged, so a nil reply reaches the
            // caller as null rather than an empty array. Callers should check before iterating.
            return ((ServerIncident[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAlarmStreamReturn")]
        public ServerPlaylist[] getAlarmStream(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end) {
            // start and end are written as xsd:dateTime, and the offset written follows each
            // value's DateTime Kind. Passing both with the same Kind keeps the range consistent.
            object[] results = this.Invoke("getAlarmStream", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end});
            // The playlists come back as one ServerPlaylist array read from getAlarmStreamReturn.
            return ((ServerPlaylist[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllLoggedInSessionsReturn")]
        public ServerCameraSessionCharacteristics[] getAllLoggedInSessions(string sessionId, ServerViqID cameraId) {
            // Asks about one camera, identified by cameraId, within the caller's session.
            object[] results = this.Invoke("getAllLoggedInSessions", new object[] {
                        sessionId,
                        cameraId});
            // Cast to a ServerCameraSessionCharacteristics array, which may be null if the reply
            // element is nil.
            return ((ServerCameraSessionCharacteristics[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllPrivacyMasksReturn")]
        public ServerRoi[] getAllPrivacyMasks(string sessionId, ServerViqID cameraId) {
            // The privacy masks are typed as ServerRoi, the same type getRoi returns, so code that
            // handles regions can also handle these results.
            object[] results = this.Invoke("getAllPrivacyMasks", new object[] {
                        sessionId,
                        cameraId});
            return ((ServerRoi[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraReturn")]
        public ServerCamera getCamera(string sessionId, ServerViqID cameraId) {
            // Sends sessionId and cameraId; the reply is cast to ServerCamera.
            object[] results = this.Invoke("getCamera", new object[] {
                        sessionId,
                        cameraId});
            return ((ServerCamera)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraGroupReturn")]
        public ServerCameraGroup getCameraGroup(string sessionId, ServerViqID cameraGroupId) {
            // The group id travels under the part name cameraGroupId, the same name
            // deleteCameraGroup uses.
            object[] results = this.Invoke("getCameraGroup", new object[] {
                        sessionId,
                        cameraGroupId});
            return ((ServerCameraGroup)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraGroupsReturn")]
        public ServerCameraGroup[] getCameraGroups(string sessionId, ServerViqID[] cameraGroupIds) {
            // Sends all requested group ids in one array part. This method does not match the
            // returned array to cameraGroupIds by position or count.
            object[] results = this.Invoke("getCameraGroups", new object[] {
                        sessionId,
                        cameraGroupIds});
            return ((ServerCameraGroup[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraLocalReturn")]
        public ServerCamera getCameraLocal(string sessionId, ServerViqID cameraId) {
            // Same parts and result type as getCamera; only the operation name passed to Invoke
            // differs.
            object[] results = this.Invoke("getCameraLocal", new object[] {
                        sessionId,
                        cameraId});
            return ((ServerCamera)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCameraRulesReturn")]
        public ServerRule[] getCameraRules(string sessionId, ServerViqID cameraId) {
            // Returns the rule array from getCameraRulesReturn for the given cameraId.
            object[] results = this.Invoke("getCameraRules", new object[] {
                        sessionId,
                        cameraId});
            return ((ServerRule[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getHistoricalStreamReturn")]
        public ServerPlaylist[] getHistoricalStream(string sessionId, ServerViqID cameraId, System.DateTime start, System.DateTime end) {
            // Same four parts as getAlarmStream, including the Kind rule for start and end, but
            // sent to a different operation.
            object[] results = this.Invoke("getHistoricalStream", new object[] {
                        sessionId,
                        cameraId,
                        start,
                        end});
            return ((ServerPlaylist[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("addCameraReturn")]
        public ServerViqID addCamera(string sessionId, ServerViqID parentGroupId, ServerCameraConnection connection) {
            // Sends the parent group id and a ServerCameraConnection. The reply's ServerViqID is
            // returned as is.
            object[] results = this.Invoke("addCamera", new object[] {
                        sessionId,
                        parentGroupId,
                        connection});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("importCameraReturn")]
        public ServerViqID importCamera(string sessionId, ServerViqID parentGroupId, ServerCamera camera) {
            // Like addCamera but sends a whole ServerCamera in the part named camera instead of a
            // connection.
            object[] results = this.Invoke("importCamera", new object[] {
                        sessionId,
                        parentGroupId,
                        camera});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getVideoSearchResultsReturn")]
        public ServerVideoSearchStatus getVideoSearchResults(string sessionId) {
            // The request names no search, only the session, so the reply is tied to the sessionId
            // alone.
            object[] results = this.Invoke("getVideoSearchResults", new object[] {
                        sessionId});
            return ((ServerVideoSearchStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getIncidentSearchResultsReturn")]
        public ServerIncidentSearchStatus getIncidentSearchResults(string sessionId) {
            // Same single-part request as getVideoSearchResults, sent to the incident operation
            // and cast to ServerIncidentSearchStatus.
            object[] results = this.Invoke("getIncidentSearchResults", new object[] {
                        sessionId});
            return ((ServerIncidentSearchStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLatestErrorsReturn")]
        public ServerError[] getLatestErrors(string sessionId) {
            // Sends only the sessionId and reads a ServerError array.
            object[] results = this.Invoke("getLatestErrors", new object[] {
                        sessionId});
            return ((ServerError[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLatestIncidentsReturn")]
        public ServerIncident[] getLatestIncidents(string sessionId) {
            // Sends only the sessionId and reads a ServerIncident array, the same element type
            // getActiveCameraIncidents returns.
            object[] results = this.Invoke("getLatestIncidents", new object[] {
                        sessionId});
            return ((ServerIncident[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLatestNotificationsReturn")]
        public ServerNotification[] getLatestNotifications(string sessionId) {
            // Sends only the sessionId and reads a ServerNotification array, the type
            // sendNotification sends.
            object[] results = this.Invoke("getLatestNotifications", new object[] {
                        sessionId});
            return ((ServerNotification[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLoiReturn")]
        public ServerLoi getLoi(string sessionId, ServerViqID loiId) {
            // Sends loiId and casts the reply to ServerLoi.
            object[] results = this.Invoke("getLoi", new object[] {
                        sessionId,
                        loiId});
            return ((ServerLoi)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMessageReturn")]
        public ServerMessage getMessage(string sessionId, ServerViqID cameraId, int messageType) {
            // messageType is a plain int sent as the third part. This method does not check it
            // against any set of known values.
            object[] results = this.Invoke("getMessage", new object[] {
                        sessionId,
                        cameraId,
                        messageType});
            return ((ServerMessage)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRoiReturn")]
        public ServerRoi getRoi(string sessionId, ServerViqID roiId) {
            // Sends roiId and casts the reply to ServerRoi.
            object[] results = this.Invoke("getRoi", new object[] {
                        sessionId,
                        roiId});
            return ((ServerRoi)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRuleReturn")]
        public ServerRule getRule(string sessionId, ServerViqID ruleId) {
            // Sends ruleId and casts the reply to ServerRule.
            object[] results = this.Invoke("getRule", new object[] {
                        sessionId,
                        ruleId});
            return ((ServerRule)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getServerInfoReturn")]
        public ServerInfo getServerInfo() {
            // The operation takes no parameters, so an empty array is passed and no sessionId is
            // needed.
            object[] results = this.Invoke("getServerInfo", new object[0]);
            // Element 0 is the only reply value and is cast to ServerInfo.
            return ((ServerInfo)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("loginReturn")]
        public ServerLoginInfo login(string sessionId, byte[] loginName, byte[] password, ServerClientCharacteristics clientInfo) {
            // Sends sessionId, then the name and password bytes (base64 on the wire), then the
            // same ServerClientCharacteristics type that connect sends.
            object[] results = this.Invoke("login", new object[] {
                        sessionId,
                        loginName,
                        password,
                        clientInfo});
            // The reply from loginReturn is cast to ServerLoginInfo.
            return ((ServerLoginInfo)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void loginCamera(string sessionId, ServerViqID cameraId, byte[] loginName, byte[] password) {
            // Same four-part layout as forceLoginCamera; only the operation name differs.
            this.Invoke("loginCamera", new object[] {
                        sessionId,
                        cameraId,
                        loginName,
                        password});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void logoffCamera(string sessionId, ServerViqID cameraId) {
            // Sends sessionId and cameraId and reads no reply value.
            this.Invoke("logoffCamera", new object[] {
                        sessionId,
                        cameraId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("moveUserToGroupReturn")]
        public ServerViqID moveUserToGroup(string sessionId, ServerViqID userId, ServerViqID userGroupId) {
            // Both ids are ServerViqID values sent as the parts userId and userGroupId, in that
            // order.
            object[] results = this.Invoke("moveUserToGroup", new object[] {
                        sessionId,
                        userId,
                        userGroupId});
            // The returned ServerViqID is passed to the caller without any check.
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void ping(string sessionId) {
            // Only sessionId is sent and nothing is read back, so the call's whole result is that
            // it completes or throws.
            this.Invoke("ping", new object[] {
                        sessionId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void releaseStreams(string sessionId, ServerViqID cameraId, string[] urls) {
            // urls travels as a SOAP-encoded string array next to cameraId. An empty array still
            // makes a request.
            this.Invoke("releaseStreams", new object[] {
                        sessionId,
                        cameraId,
                        urls});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void resetOoi(string sessionId, ServerViqID ooiId) {
            // Sends ooiId as the second part and reads no reply value.
            this.Invoke("resetOoi", new object[] {
                        sessionId,
                        ooiId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void sendNotification(string sessionId, ServerNotification notification) {
            // Sends one ServerNotification in the part named notification; no reply value is read.
            this.Invoke("sendNotification", new object[] {
                        sessionId,
                        notification});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void subscribeToNotifications(string sessionId, int[] notificationTypes) {
            // notificationTypes goes out as an int array. This method neither checks nor removes
            // duplicates in it.
            this.Invoke("subscribeToNotifications", new object[] {
                        sessionId,
                        notificationTypes});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateCameraReturn")]
        public ServerViqID updateCamera(string sessionId, ServerViqID cameraId, ServerCameraData data) {
            // Sends the ServerCameraData and returns the ServerViqID from updateCameraReturn.
            object[] results = this.Invoke("updateCamera", new object[] {
                        sessionId,
                        cameraId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        public void updateCameraConnection(string sessionId, ServerViqID cameraId, ServerCameraConnection connection) {
            // Uses the same ServerCameraConnection type as addCamera but returns nothing.
            this.Invoke("updateCameraConnection", new object[] {
                        sessionId,
                        cameraId,
                        connection});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateLoiReturn")]
        public ServerViqID updateLoi(string sessionId, ServerViqID loiId, ServerLoiData data) {
            // Mirrors addLoi, except that the second part is the existing loiId rather than a
            // camera id.
            object[] results = this.Invoke("updateLoi", new object[] {
                        sessionId,
                        loiId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateRoiReturn")]
        public ServerViqID updateRoi(string sessionId, ServerViqID roiId, ServerRoiData data) {
            // Mirrors addRoi, except that the second part is the existing roiId.
            object[] results = this.Invoke("updateRoi", new object[] {
                        sessionId,
                        roiId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateRuleReturn")]
        public ServerViqID updateRule(string sessionId, ServerViqID ruleId, ServerRuleData data) {
            // Mirrors addRule, except that the second part is the existing ruleId.
            object[] results = this.Invoke("updateRule", new object[] {
                        sessionId,
                        ruleId,
                        data});
            return ((ServerViqID)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service.server.fusion.telvitec.com", ResponseNamespace="http://127.0.0.1:8080/services/FusionLiteService")]
        [return: System.Xml.Serialization.SoapElementAttribute("updateStreamReturn")]
        public ServerPlaylist[] updateStream(string sessionId, ServerViqID cameraId, string url, System.DateTime updateTime) {
            // Sends one url and an updateTime, whose written offset follows its DateTime Kind.
            object[] results = this.Invoke("updateStream", new object[] {
                        sessionId,
                        cameraId,
                        url,
                        updateTime});
            // Returns a ServerPlaylist array, the same result type as getAlarmStream and
            // getHistoricalStream.
            return ((ServerPlaylist[])(results[0]));
        }
    }
}
