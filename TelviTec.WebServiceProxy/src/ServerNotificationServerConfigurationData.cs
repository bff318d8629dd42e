namespace TelviTec.WebServiceProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public partial class ServerNotificationServerConfigurationData : ServerViqObjectData {
        
        private int dataTypesField;
        
        private bool enabledField;
        
        private int healthStatusIntervalField;
        
        private bool passiveModeField;
        
        private string passwordField;
        
        private bool reliableMessagingField;
        
        private string urlField;
        
        private string usernameField;
        
        /// <remarks/>
        public int dataTypes {
            get {
                return this.dataTypesField;
            }
            set {
                this.dataTypesField = value;
            }
        }
        
        /// <remarks/>
        public bool enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        public int healthStatusInterval {
            get {
                return this.healthStatusIntervalField;
            }
            set {
                this.healthStatusIntervalField = value;
            }
        }
        
        /// <remarks/>
        public bool passiveMode {
            get {
                return this.passiveModeField;
            }
            set {
                this.passiveModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        public bool reliableMessaging {
            get {
                return this.reliableMessagingField;
            }
            set {
                this.reliableMessagingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
    }
}
