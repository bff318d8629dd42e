namespace TelviTec.WebServiceProxy {
    
    
    /// <summary>
    /// A server time: the UTC instant and the offset in minutes of the camera's local time.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerDate {
        
        private System.Nullable<System.DateTime> utcDateField;
        
        private int offsetMinutesField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> utcDate {
            get {
                return this.utcDateField;
            }
            set {
                this.utcDateField = value;
            }
        }
        
        /// <remarks/>
        public int offsetMinutes {
            get {
                return this.offsetMinutesField;
            }
            set {
                this.offsetMinutesField = value;
            }
        }
    }
}
