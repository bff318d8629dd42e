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
    public partial class ServerRecipientData : ServerViqObjectData {
        
        private string addressField;
        
        private int addressTypeField;
        
        private int notificationMaskField;
        
        private int preferredFormatField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        /// <remarks/>
        public int addressType {
            get {
                return this.addressTypeField;
            }
            set {
                this.addressTypeField = value;
            }
        }
        
        /// <remarks/>
        public int notificationMask {
            get {
                return this.notificationMaskField;
            }
            set {
                this.notificationMaskField = value;
            }
        }
        
        /// <remarks/>
        public int preferredFormat {
            get {
                return this.preferredFormatField;
            }
            set {
                this.preferredFormatField = value;
            }
        }
    }
}
