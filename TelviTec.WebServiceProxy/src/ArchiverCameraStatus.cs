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
    public partial class ArchiverCameraStatus {
        
        private ServerViqID cameraIdField;
        
        private int queueSizeField;
        
        private int statusCodeField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID cameraId {
            get {
                return this.cameraIdField;
            }
            set {
                this.cameraIdField = value;
            }
        }
        
        /// <remarks/>
        public int queueSize {
            get {
                return this.queueSizeField;
            }
            set {
                this.queueSizeField = value;
            }
        }
        
        /// <remarks/>
        public int statusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
    }
}
