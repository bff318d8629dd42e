namespace TelviTec.WebServiceProxy {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://service.server.fusion.telvitec.com/")]
    public class ServerVideoSearchStatus {
        
        private ServerCameraSearchStatus[] cameraSearchStatusField;
        
        private ServerError[] errorsField;
        
        private ServerVideoSearchResult[] resultsField;
        
        private int resultsLeftField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerCameraSearchStatus[] cameraSearchStatus {
            get {
                return this.cameraSearchStatusField;
            }
            set {
                this.cameraSearchStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerError[] errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ServerVideoSearchResult[] results {
            get {
                return this.resultsField;
            }
            set {
                this.resultsField = value;
            }
        }
        
        /// <remarks/>
        public int resultsLeft {
            get {
                return this.resultsLeftField;
            }
            set {
                this.resultsLeftField = value;
            }
        }
    }
}
