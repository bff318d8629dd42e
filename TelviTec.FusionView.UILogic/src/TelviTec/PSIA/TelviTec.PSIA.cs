namespace TelviTec.PSIA {
    


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:telvitec-com")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:telvitec-com", IsNullable=false)]
    public class CyvitixEmailNotification {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private AddressingFormat1 addressingFormatTypeField;
        
        private string hostNameField;
        
        private string ipAddressField;
        
        private string ipv6AddressField;
        
        private int portNoField;
        
        private bool portNoFieldSpecified;
        
        private string accountNameField;
        
        private string passwordField;
        
        private string senderEmailAddressField;
        
        private string publicAddressField;
        
        private int publicPortNoField;
        
        private bool publicPortNoFieldSpecified;
        
        private string subjectPrefixField;
        
        private string versionField;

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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool enabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }

        /// <remarks/>
        public AddressingFormat1 addressingFormatType {
            get {
                return this.addressingFormatTypeField;
            }
            set {
                this.addressingFormatTypeField = value;
            }
        }

        /// <remarks/>
        public string hostName {
            get {
                return this.hostNameField;
            }
            set {
                this.hostNameField = value;
            }
        }

        /// <remarks/>
        public string ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }

        /// <remarks/>
        public string ipv6Address {
            get {
                return this.ipv6AddressField;
            }
            set {
                this.ipv6AddressField = value;
            }
        }

        /// <remarks/>
        public int portNo {
            get {
                return this.portNoField;
            }
            set {
                this.portNoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool portNoSpecified {
            get {
                return this.portNoFieldSpecified;
            }
            set {
                this.portNoFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string accountName {
            get {
                return this.accountNameField;
            }
            set {
                this.accountNameField = value;
            }
        }

        /// <remarks/>
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }

        /// <remarks/>
        public string senderEmailAddress {
            get {
                return this.senderEmailAddressField;
            }
            set {
                this.senderEmailAddressField = value;
            }
        }

        /// <remarks/>
        public string publicAddress {
            get {
                return this.publicAddressField;
            }
            set {
                this.publicAddressField = value;
            }
        }

        /// <remarks/>
        public int publicPortNo {
            get {
                return this.publicPortNoField;
            }
            set {
                this.publicPortNoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool publicPortNoSpecified {
            get {
                return this.publicPortNoFieldSpecified;
            }
            set {
                this.publicPortNoFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string subjectPrefix {
            get {
                return this.subjectPrefixField;
            }
            set {
                this.subjectPrefixField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:telvitec-com")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:telvitec-com", IsNullable=false)]
    public class CyvitixVirtualCameraList {
        
        private CyvitixVirtualCamera[] cyvitixVirtualCameraField;
        
        private string versionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CyvitixVirtualCamera")]
        public CyvitixVirtualCamera[] CyvitixVirtualCamera {
            get {
                return this.cyvitixVirtualCameraField;
            }
            set {
                this.cyvitixVirtualCameraField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:telvitec-com")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:telvitec-com", IsNullable=false)]
    public class CyvitixVirtualCamera {
        
        private string idField;
        
        private bool enabledField;
        
        private string channelNameField;
        
        private IdList audioInputChannelIDsField;
        
        private IdList audioOutputChannelIDsField;
        
        private IdList alarmOutputChannelIDsField;
        
        private bool continuousRecordEnabledField;
        
        private bool continuousRecordEnabledFieldSpecified;
        
        private AudioRecordMode audioRecordModeField;
        
        private bool audioRecordModeFieldSpecified;
        
        private string versionField;

        /// <remarks/>
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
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
        public string channelName {
            get {
                return this.channelNameField;
            }
            set {
                this.channelNameField = value;
            }
        }

        /// <remarks/>
        public IdList audioInputChannelIDs {
            get {
                return this.audioInputChannelIDsField;
            }
            set {
                this.audioInputChannelIDsField = value;
            }
        }

        /// <remarks/>
        public IdList audioOutputChannelIDs {
            get {
                return this.audioOutputChannelIDsField;
            }
            set {
                this.audioOutputChannelIDsField = value;
            }
        }

        /// <remarks/>
        public IdList alarmOutputChannelIDs {
            get {
                return this.alarmOutputChannelIDsField;
            }
            set {
                this.alarmOutputChannelIDsField = value;
            }
        }

        /// <remarks/>
        public bool continuousRecordEnabled {
            get {
                return this.continuousRecordEnabledField;
            }
            set {
                this.continuousRecordEnabledField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool continuousRecordEnabledSpecified {
            get {
                return this.continuousRecordEnabledFieldSpecified;
            }
            set {
                this.continuousRecordEnabledFieldSpecified = value;
            }
        }

        /// <remarks/>
        public AudioRecordMode audioRecordMode {
            get {
                return this.audioRecordModeField;
            }
            set {
                this.audioRecordModeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool audioRecordModeSpecified {
            get {
                return this.audioRecordModeFieldSpecified;
            }
            set {
                this.audioRecordModeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
