namespace TelviTec.WebServiceProxy {
    
    
    /// <summary>
    /// A message the server keeps for a camera; messageType takes the ServerMessageType values.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ServerMessageIdChange))]
    public class ServerMessage {
        
        private ServerViqID cameraIdField;
        
        private int messageTypeField;
        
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
        public int messageType {
            get {
                return this.messageTypeField;
            }
            set {
                this.messageTypeField = value;
            }
        }
    }
}
