namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Text;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerSearchAppearanceTargetID {
        
        private ServerViqID cameraIdField;
        
        private int targetIdField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID cameraId {
            get {
                return this.cameraIdField;
            }
            set {
                this.cameraIdField = value;
            }
        }
        
        public int targetId {
            get {
                return this.targetIdField;
            }
            set {
                this.targetIdField = value;
            }
        }

        // The separator for converting to string
        private const char TargetIdSeparator = '#';

        public override bool Equals(object target)
        {
            if (target == null)
                return false;

            if (Object.ReferenceEquals(this, target))
                return true;

            if (this.GetType() != target.GetType())
                return false;

            ServerSearchAppearanceTargetID sataid = target as ServerSearchAppearanceTargetID;
            if (this.cameraId != sataid.cameraId)
                return false;

            return (sataid.targetId == this.targetId);
        }

        public override int GetHashCode()
        {
            return this.cameraId.GetHashCode() + this.targetId;
        }

        // represent this in a string form
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(this.cameraId.ToString());
            // use char to separate the camera ID and target ID
            sb.Append(TargetIdSeparator);
            sb.AppendFormat("{0}", this.targetId);
            return sb.ToString();
        }

        // Create a target ID
        public static ServerSearchAppearanceTargetID Create(ServerViqID cameraId, int targetId)
        {
            ServerSearchAppearanceTargetID sataid = new ServerSearchAppearanceTargetID();
            sataid.cameraId = cameraId;
            sataid.targetId = targetId;

            return sataid;
        }

        // Convert a string into a ServerSearchAppearanceTargetID - opposite of ToString()
        public static ServerSearchAppearanceTargetID CreateFromString(string str)
        {
            if (String.IsNullOrEmpty(str))
                return null;

            try
            {
                // camera ID part
                int i = str.IndexOf(TargetIdSeparator);
                if (i <= 0)
                    return null;

                string strCameraId = str.Substring(0, i);
                string strTargetId = str.Substring(i + 1);

                // camera ID
                ServerViqID camId = ServerViqID.CreateFromString(strCameraId);
                if (!camId.IsValid())
                    return null;

                // target ID
                int targId = Convert.ToInt32(strTargetId);

                return ServerSearchAppearanceTargetID.Create(camId, targId);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerSearchResultConstraints {
        
        private int maxBatchSizeField;
        
        private long maxSearchTimeMinutesField;
        
        private int maxTotalSizeField;
        
        public int maxBatchSize {
            get {
                return this.maxBatchSizeField;
            }
            set {
                this.maxBatchSizeField = value;
            }
        }
        
        public long maxSearchTimeMinutes {
            get {
                return this.maxSearchTimeMinutesField;
            }
            set {
                this.maxSearchTimeMinutesField = value;
            }
        }
        
        public int maxTotalSize {
            get {
                return this.maxTotalSizeField;
            }
            set {
                this.maxTotalSizeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerIncidentSearchCriteria {
        
        private int acknowledgementDelaySecondsField;
        
        private int activityTypeField;
        
        private bool alarmInputStateField;
        
        private ServerViqID[] cameraIDsField;
        
        private int durationSecondsField;
        
        private System.Nullable<System.DateTime> endTimeField;
        
        private int objectTypesField;
        
        private int priorityField;
        
        private string ruleNameField;
        
        private System.Nullable<System.DateTime> startTimeField;
        
        private ServerSearchAppearanceTargetID[] targetIDsField;
        
        private bool useAcknowledgementDelayField;
        
        private bool useActivityTypeField;
        
        private bool useAlarmInputStateField;
        
        private bool useCamerasField;
        
        private bool useDurationField;
        
        private bool useLocalCameraTimeField;
        
        private bool useObjectAppearanceField;
        
        private bool useObjectTypeField;
        
        private bool usePriorityField;
        
        private bool useRuleNameField;
        
        public int acknowledgementDelaySeconds {
            get {
                return this.acknowledgementDelaySecondsField;
            }
            set {
                this.acknowledgementDelaySecondsField = value;
            }
        }
        
        public int activityType {
            get {
                return this.activityTypeField;
            }
            set {
                this.activityTypeField = value;
            }
        }
        
        public bool alarmInputState {
            get {
                return this.alarmInputStateField;
            }
            set {
                this.alarmInputStateField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID[] cameraIDs {
            get {
                return this.cameraIDsField;
            }
            set {
                this.cameraIDsField = value;
            }
        }
        
        public int durationSeconds {
            get {
                return this.durationSecondsField;
            }
            set {
                this.durationSecondsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> endTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }
        
        public int objectTypes {
            get {
                return this.objectTypesField;
            }
            set {
                this.objectTypesField = value;
            }
        }
        
        public int priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ruleName {
            get {
                return this.ruleNameField;
            }
            set {
                this.ruleNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> startTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public ServerSearchAppearanceTargetID[] targetIDs
        {
            get
            {
                return this.targetIDsField;
            }
            set
            {
                this.targetIDsField = value;
            }
        }

        public bool useAcknowledgementDelay {
            get {
                return this.useAcknowledgementDelayField;
            }
            set {
                this.useAcknowledgementDelayField = value;
            }
        }
        
        public bool useActivityType {
            get {
                return this.useActivityTypeField;
            }
            set {
                this.useActivityTypeField = value;
            }
        }
        
        public bool useAlarmInputState {
            get {
                return this.useAlarmInputStateField;
            }
            set {
                this.useAlarmInputStateField = value;
            }
        }
        
        public bool useCameras {
            get {
                return this.useCamerasField;
            }
            set {
                this.useCamerasField = value;
            }
        }
        
        public bool useDuration {
            get {
                return this.useDurationField;
            }
            set {
                this.useDurationField = value;
            }
        }
        
        public bool useLocalCameraTime {
            get {
                return this.useLocalCameraTimeField;
            }
            set {
                this.useLocalCameraTimeField = value;
            }
        }
        
        public bool useObjectAppearance {
            get {
                return this.useObjectAppearanceField;
            }
            set {
                this.useObjectAppearanceField = value;
            }
        }
        
        public bool useObjectType {
            get {
                return this.useObjectTypeField;
            }
            set {
                this.useObjectTypeField = value;
            }
        }
        
        public bool usePriority {
            get {
                return this.usePriorityField;
            }
            set {
                this.usePriorityField = value;
            }
        }
        
        public bool useRuleName {
            get {
                return this.useRuleNameField;
            }
            set {
                this.useRuleNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerCameraSessionCharacteristics {
        
        private string cameraSessionIdField;
        
        private string clientHostnameField;
        
        private string clientIpAddressField;
        
        private string loginNameField;
        
        private string widowsLoginNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string cameraSessionId {
            get {
                return this.cameraSessionIdField;
            }
            set {
                this.cameraSessionIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string clientHostname {
            get {
                return this.clientHostnameField;
            }
            set {
                this.clientHostnameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string clientIpAddress {
            get {
                return this.clientIpAddressField;
            }
            set {
                this.clientIpAddressField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string loginName {
            get {
                return this.loginNameField;
            }
            set {
                this.loginNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string widowsLoginName {
            get {
                return this.widowsLoginNameField;
            }
            set {
                this.widowsLoginNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerPlaylist {
        
        private System.Nullable<System.DateTime> endTimeField;
        
        private System.Nullable<System.DateTime> fileStartTimeField;
        
        private string urlField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> endTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> fileStartTime {
            get {
                return this.fileStartTimeField;
            }
            set {
                this.fileStartTimeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerNotification {
        
        /// <summary>Values of notificationType for changes of an object.</summary>
        public const int OBJECT_ADDED = ServerNotificationType.OBJECT_CREATED;
        public const int OBJECT_MODIFIED = ServerNotificationType.OBJECT_UPDATED;
        public const int OBJECT_DELETED = ServerNotificationType.OBJECT_DELETED;
        public const int OBJECT_MOVED = ServerNotificationType.OBJECT_MOVED;
        
        /// <summary>
        /// Values of objectType that a change notice for a camera's objects carries; those with no
        /// ServerNotificationObjectType counterpart follow its last value.
        /// </summary>
        public static class OBJECT_TYPE {
            public const int CAMERA_GROUP = ServerNotificationObjectType.CAMERA_GROUP;
            public const int CAMERA = ServerNotificationObjectType.CAMERA;
            public const int CAMERA_SETTINGS = ServerNotificationObjectType.CAMERA_CONFIGURATION;
            public const int RULE = ServerNotificationObjectType.RULE;
            public const int ROI = ServerNotificationObjectType.ROI;
            public const int LOI = ServerNotificationObjectType.LOI;
            public const int PTZ_PRESETS = ServerNotificationObjectType.PTZ_PRESET;
            public const int COLOR_BASELINE = 30;
            public const int SCPARAMS_CHANGE = 31;
            public const int BIRTH_TIME_CHANGE = 32;
            public const int WDR_CHANGE = 33;
            public const int PERSONALITY_CHANGE = 34;
            public const int CAMERA_DEVICE_TYPE_CHANGE = 35;
            public const int LAST_MOTION_START_TIME_CHANGE = 36;
            public const int SM_STATE_CHANGE = 37;
        }
        
        private ServerViqID newParentIdField;
        
        private int notificationTypeField;
        
        private ServerViqID objectIdField;
        
        private int objectTypeField;
        
        private string parameterField;
        
        private ServerViqID parentIdField;
        
        private string sessionIdField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID newParentId {
            get {
                return this.newParentIdField;
            }
            set {
                this.newParentIdField = value;
            }
        }
        
        public int notificationType {
            get {
                return this.notificationTypeField;
            }
            set {
                this.notificationTypeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID objectId {
            get {
                return this.objectIdField;
            }
            set {
                this.objectIdField = value;
            }
        }
        
        public int objectType {
            get {
                return this.objectTypeField;
            }
            set {
                this.objectTypeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string parameter {
            get {
                return this.parameterField;
            }
            set {
                this.parameterField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID parentId {
            get {
                return this.parentIdField;
            }
            set {
                this.parentIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string sessionId {
            get {
                return this.sessionIdField;
            }
            set {
                this.sessionIdField = value;
            }
        }

        // Returns the description of the notification i.e. Notification for Camera 100001 Updated
        public override String ToString()
        {
            // Build the notification description
            StringBuilder sb = new StringBuilder("Notification for ");
            String type;

            switch (this.objectType)
            {
                case ServerNotificationObjectType.INCIDENT: type = "Incident "; break;
                case ServerNotificationObjectType.CAMERA_GROUP: type = "Camera group "; break;
                case ServerNotificationObjectType.CAMERA: type = "Camera "; break;
                case ServerNotificationObjectType.CAMERA_CONNECTION: type = "Camera connection state "; break;
                case ServerNotificationObjectType.CAMERA_CONFIGURATION: type = "Camera configuration "; break;
                case ServerNotificationObjectType.RULE: type = "Rule "; break;
                case ServerNotificationObjectType.USER: type = "User "; break;
                case ServerNotificationObjectType.ROI: type = "Roi "; break;
                case ServerNotificationObjectType.LOI: type = "Loi "; break;
                case ServerNotificationObjectType.USER_GROUP: type = "User group "; break;
                case ServerNotificationObjectType.INCIDENT_SEARCH_STATUS: type = "Incident search "; break;
                case ServerNotificationObjectType.VIDEO_SEARCH_STATUS: type = "Video search "; break;
                case ServerNotificationObjectType.CAMERA_STATE: type = "CAMERA_STATE "; break;
                case ServerNotificationObjectType.ARCHIVER_CONFIGURATION: type = "ARCHIVER_CONFIGURATION "; break;
                case ServerNotificationObjectType.ARCHIVER_CAMERA_CONFIGURATION: type = "ARCHIVER_CAMERA_CONFIGURATION "; break;
                case ServerNotificationObjectType.ARCHIVER_CAMERA_HISTORY: type = "ARCHIVER_CAMERA_HISTORY "; break;
                case ServerNotificationObjectType.ARCHIVER_STATUS: type = "ARCHIVER_STATUS "; break;
                case ServerNotificationObjectType.RECIPIENT: type = "RECIPIENT "; break;
                case ServerNotificationObjectType.FTP_SERVER: type = "FTP_SERVER "; break;
                case ServerNotificationObjectType.HTTP_SERVER: type = "HTTP_SERVER "; break;
                case ServerNotificationObjectType.SCHEDULE: type = "SCHEDULE "; break;
                case ServerNotificationObjectType.PTZ_PRESET: type = "PTZ_PRESET "; break;
                case ServerNotificationObjectType.PUSH_SERVER: type = "PUSH_SERVER "; break;
                case ServerNotificationObjectType.PTZ: type = "PTZ "; break;
                case ServerNotificationObjectType.AUDIO: type = "AUDIO "; break;
                case ServerNotificationObjectType.ALARMIO: type = "ALARMIO "; break;
                case ServerNotificationObjectType.RECORDING: type = "RECORDING "; break;
                case ServerNotificationObjectType.TIME: type = "TIME "; break;

                default: type = "Undefined, "; break;
            }
            sb.Append(type);

            // Object ID
            sb.Append(this.objectId.ToString());
            sb.Append(", ");

            switch (this.notificationType)
            {
                case ServerNotificationType.OBJECT_CREATED:      sb.Append("Create");       break;
                case ServerNotificationType.OBJECT_UPDATED:      sb.Append("Updated");      break;
                case ServerNotificationType.OBJECT_DELETED:      sb.Append("Deleted");      break;
                case ServerNotificationType.OBJECT_MOVED:        sb.Append("Moved");        break;
                case ServerNotificationType.CONNECTED:    sb.Append("connected");    break;
                case ServerNotificationType.DISCONNECTED: sb.Append("disconnected"); break;
                case ServerNotificationType.CONNECTED_LOGGED_IN:       sb.Append("Logged in");    break;
                case ServerNotificationType.CONNECTED_LOGIN_FAILED: sb.Append("Login failed"); break;

                default: sb.Append("Undefined"); break;
            }

            return sb.ToString();
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ArchiverCameraConfiguration {
        
        private bool archiveEventsField;

        private bool archiveNonEventsField;
        
        private ServerViqID cameraIdField;
        
        private int periodMinutesField;
        
        private int startDayOfWeekField;
        
        private int startHourField;
        
        private int startMinuteField;
        
        public bool archiveEvents {
            get {
                return this.archiveEventsField;
            }
            set {
                this.archiveEventsField = value;
            }
        }
        
        public bool archiveNonEvents {
            get {
                return this.archiveNonEventsField;
            }
            set {
                this.archiveNonEventsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID cameraId {
            get {
                return this.cameraIdField;
            }
            set {
                this.cameraIdField = value;
            }
        }
        
        public int periodMinutes {
            get {
                return this.periodMinutesField;
            }
            set {
                this.periodMinutesField = value;
            }
        }
        
        public int startDayOfWeek {
            get {
                return this.startDayOfWeekField;
            }
            set {
                this.startDayOfWeekField = value;
            }
        }
        
        public int startHour {
            get {
                return this.startHourField;
            }
            set {
                this.startHourField = value;
            }
        }
        
        public int startMinute {
            get {
                return this.startMinuteField;
            }
            set {
                this.startMinuteField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ArchiverConfiguration {
        
        private int cleanupTypeField;

        private bool enabledField;
        
        private int keepEventDaysField;
        
        private int keepNoneventDaysField;
        
        private int minFreeSpaceMBField;
        
        private string passwordField;
        
        private string storePathField;
        
        private string storeUserPathField;
        
        private string userField;
        
        public int cleanupType {
            get {
                return this.cleanupTypeField;
            }
            set {
                this.cleanupTypeField = value;
            }
        }
        
        public bool enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        public int keepEventDays {
            get {
                return this.keepEventDaysField;
            }
            set {
                this.keepEventDaysField = value;
            }
        }
        
        public int keepNoneventDays {
            get {
                return this.keepNoneventDaysField;
            }
            set {
                this.keepNoneventDaysField = value;
            }
        }
        
        public int minFreeSpaceMB {
            get {
                return this.minFreeSpaceMBField;
            }
            set {
                this.minFreeSpaceMBField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string storePath {
            get {
                return this.storePathField;
            }
            set {
                this.storePathField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string storeUserPath {
            get {
                return this.storeUserPathField;
            }
            set {
                this.storeUserPathField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string user {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerLoginInfo {
        
        private ServerNamedValue[] extensionsField;
        
        private bool successField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerNamedValue[] extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        public bool success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerClientCharacteristics {
        
        private string clientHostnameField;
        
        private string clientIpAddressField;
        
        private string widowsLoginNameField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string clientHostname {
            get {
                return this.clientHostnameField;
            }
            set {
                this.clientHostnameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string clientIpAddress {
            get {
                return this.clientIpAddressField;
            }
            set {
                this.clientIpAddressField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string widowsLoginName {
            get {
                return this.widowsLoginNameField;
            }
            set {
                this.widowsLoginNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerVersion {
        
        private int majorField;
        
        private int minorField;
        
        public int major {
            get {
                return this.majorField;
            }
            set {
                this.majorField = value;
            }
        }
        
        public int minor {
            get {
                return this.minorField;
            }
            set {
                this.minorField = value;
            }
        }

        public override String ToString()
        {
            String strVersion = String.Format("{0}.{1}", this.major, this.minor);
            return strVersion;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerTypedNamedValue : ServerNamedValue {
        
        private int typeField;
        
        public int type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    

}
