namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="FusionLiteServiceSoapBinding", Namespace="http://127.0.0.1:8080/services/FusionLiteService")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerViqObject))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerViqObjectData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerNamedValue))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRuleRecipient))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerRuleSensor))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerScheduleEntry))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerTimeInterval))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerPlaylist))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ArchiverCameraStatus))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerVideoSearchResult))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerIncidentSearchResult))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerCameraSearchStatus))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerSearchAppearanceTargetID))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerCameraSessionCharacteristics))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerError))]
    public partial class FusionService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public event releaseStreamCompletedEventHandler releaseStreamCompleted;

        /// <remarks/>
        public event getAllNotificationServersCompletedEventHandler getAllNotificationServersCompleted;
        
        /// <remarks/>
        public event getNotificationServerCompletedEventHandler getNotificationServerCompleted;
        
        /// <remarks/>
        public event addNotificationServerCompletedEventHandler addNotificationServerCompleted;
        
        /// <remarks/>
        public event updateNotificationServerCompletedEventHandler updateNotificationServerCompleted;
        
        /// <remarks/>
        public event deleteNotificationServerCompletedEventHandler deleteNotificationServerCompleted;

        /// <remarks/>
        public event testNotificationServerCompletedEventHandler testNotificationServerCompleted;

        /// <remarks/>
        public event getAllRecipientsCompletedEventHandler getAllRecipientsCompleted;
        
        /// <remarks/>
        public event addRecipientCompletedEventHandler addRecipientCompleted;
        
        /// <remarks/>
        public event getRecipientCompletedEventHandler getRecipientCompleted;
        
        /// <remarks/>
        public event updateRecipientCompletedEventHandler updateRecipientCompleted;
        
        /// <remarks/>
        public event deleteRecipientCompletedEventHandler deleteRecipientCompleted;
        
        /// <remarks/>
        public event sendTestMessageCompletedEventHandler sendTestMessageCompleted;

        /// <remarks/>
        public event getAllSchedulesCompletedEventHandler getAllSchedulesCompleted;
        
        /// <remarks/>
        public event addScheduleCompletedEventHandler addScheduleCompleted;
        
        /// <remarks/>
        public event getScheduleCompletedEventHandler getScheduleCompleted;
        
        /// <remarks/>
        public event updateScheduleCompletedEventHandler updateScheduleCompleted;
        
        /// <remarks/>
        public event deleteScheduleCompletedEventHandler deleteScheduleCompleted;

        /// <remarks/>
        public event startIncidentSearchCompletedEventHandler startIncidentSearchCompleted;
        
        /// <remarks/>
        public event startVideoSearchCompletedEventHandler startVideoSearchCompleted;

        /// <remarks/>
        public event stopSearchCompletedEventHandler stopSearchCompleted;
        
        /// <remarks/>
        public event getCurrentCameraUserRightsCompletedEventHandler getCurrentCameraUserRightsCompleted;
        
        /// <remarks/>
        public event getCurrentCameraUserCompletedEventHandler getCurrentCameraUserCompleted;

        /// <remarks/>
        public event getAllUsersCompletedEventHandler getAllUsersCompleted;
        
        /// <remarks/>
        public event getAllCameraUsersCompletedEventHandler getAllCameraUsersCompleted;
        
        /// <remarks/>
        public event getUserCompletedEventHandler getUserCompleted;
        
        /// <remarks/>
        public event addUserCompletedEventHandler addUserCompleted;
        
        /// <remarks/>
        public event updateUserCompletedEventHandler updateUserCompleted;
        
        /// <remarks/>
        public event changeUserPasswordCompletedEventHandler changeUserPasswordCompleted;
    }
}
