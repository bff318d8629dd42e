namespace TelviTec.WebServiceProxy {
    
    
    /// <summary>
    /// The camera at this address was replaced: the message names the old camera.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerMessageIdChange : ServerMessage {
        
        private string newCameraNameField;
        
        private ServerViqID oldCameraIdField;
        
        private string oldCameraNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string newCameraName {
            get {
                return this.newCameraNameField;
            }
            set {
                this.newCameraNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerViqID oldCameraId {
            get {
                return this.oldCameraIdField;
            }
            set {
                this.oldCameraIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string oldCameraName {
            get {
                return this.oldCameraNameField;
            }
            set {
                this.oldCameraNameField = value;
            }
        }
    }
}
